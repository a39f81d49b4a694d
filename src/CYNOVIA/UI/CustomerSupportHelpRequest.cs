/*
 * Runs a support request form with name, email and message fields, and fills in name and email
 * from the player model once resources load. The send button stays off until all three fields have
 * text. Pressing it validates each field and shows alerts through animator parameters. It then
 * sends the cleaned message through ZendeskService and also posts the name and email to the
 * server. Either service callback hides the form and opens a CustomerSupportResponse popup.
 * Auto-rotation is allowed while the form is shown and the earlier orientation is put back
 * afterwards.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using MC.Zendesk;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
	public class CustomerSupportHelpRequest : Popup
	{
		private const string CUSTSERV_RESPONSE_POPUP = "CustSuppResponsePopupData";
		private const string REQUEST_ERROR = "An error occurred while submitting your request, please try again later.";
		private const string SELECTED = "bSelected";
		private const string ERROR = "bError";

		private const string NAME_ALERT = "bNameAlert";
		private const string EMAIL_ALERT = "bEmailAlert";
		private const string BODY_ALERT = "bCommentAlert";

		[Header("Customer Support Fields")]
		[Space(10f)]
		[SerializeField]
		protected Animator _animator;
		[SerializeField]
		protected TMP_Text _nameLabel;
		[SerializeField]
		protected TMP_Text _emailLabel;
		[SerializeField]
		protected TMP_Text _textLabel;

		[SerializeField]
		protected TMP_InputField _nameInput;
		[SerializeField]
		protected TMP_InputField _emailInput;
		[SerializeField]
		protected TMP_InputField _textInput;

		[SerializeField]
		protected Button _sendButton;

		[SerializeField]
		protected GameObject _invalidName;
		[SerializeField]
		protected GameObject _invalidEmail;

		/// <summary>
		/// _animManager drives the whole popup, including show and per-field alerts; the other
		/// three drive each input field's own animator for its selected and error states.
		/// </summary>
		private AnimatorManager _animManager;
		private AnimatorManager _nameAnimManager;
		private AnimatorManager _emailAnimManager;
		private AnimatorManager _msgAnimManager;

		/// <summary>
		/// This is the orientation saved when rotation is allowed, so it can be put back when
		/// rotation is turned off.
		/// </summary>
		private ScreenOrientation _orientation;
		private string _userComment;

		protected override void PopupAwake()
		{
			_animManager = new AnimatorManager(_animator);

			_nameAnimManager = new AnimatorManager(_nameInput.GetComponent<Animator>());
			_emailAnimManager = new AnimatorManager(_emailInput.GetComponent<Animator>());
			_msgAnimManager = new AnimatorManager(_textInput.GetComponent<Animator>());
		}

		protected override void OnPopupEnable()
		{
			base.OnPopupEnable();
			AllowScreenRotation(true);
		}

		protected override void OnPopupDisable()
		{
			base.OnPopupDisable();
			AllowScreenRotation(false);
		}

		protected override void OnResourcesLoaded()
		{
			base.OnResourcesLoaded();

			PlayerModel playerModel = PlayerModel.Instance;

			// fullName is used first; otherwise the name is built from firstName plus lastName.
			// For first name Ana and an empty last name the field gets Ana. With no first name the
			// field stays empty even if a last name exists.
			string name = string.Empty;
			if (!string.IsNullOrEmpty(playerModel.fullName))
			{
				name = playerModel.fullName;
			}
			else if (!string.IsNullOrEmpty(playerModel.firstName))
			{
				name = playerModel.firstName;
				if (!string.IsNullOrEmpty(playerModel.lastName))
				{
					name = name + " " + playerModel.lastName;
				}
			}

			_nameInput.text = name;

			string email = string.Empty;
			if (!string.IsNullOrEmpty(playerModel.email))
			{
				email = playerModel.email;
			}

			_emailInput.text = email;

			UpdateSendButton();

			_animManager.SetParameter("bShow", true);

			CYNOVIA.Stats.Stat.ZenDeskTicketDialogImpression();
		}

		protected override void OnPopupCloseButtonClicked()
		{
			AllowScreenRotation(false);

			CYNOVIA.Stats.Stat.ZenDeskTicketDialogClickedClose();

			_animManager.SetParameter("bShow",false);
		}

		public static void LaunchCustomerSupportPopup()
		{
			CYNOVIA.PopupManagement.PopupManager.AddPopup("CustSuppPopupData", new object[]{ });	
		}

		public void OnSendButtonClicked()
		{
			CYNOVIA.Stats.Stat.ZenDeskTicketDialogClickedSubmit();
			PlayButtonClickSound();

			bool evaluateEntries = true;

			// Because && short-circuits, a failed name check skips the email and message checks,
			// so their alerts keep their earlier state.
			if (EvaluateNameInputOk() && EvaluateEmailInputOk() && EvaluateMessageInputOk())
			{
				evaluateEntries = true;
			}
			else
			{
				evaluateEntries = false;
			}

			if (evaluateEntries)
			{
				SendSupportRequest();
			}
			else
			{
				CYNOVIA.Stats.Stat.ZenDeskTicketDialogInvalidInput();
				CYNOVIA.Audio.SoundManager.PlayFromSoundBank("negativedonk");
			}
		}

		/// <summary>
		/// Passing true saves the current orientation before switching to auto-rotation, and
		/// passing false restores that saved value. The four autorotate flags follow the same bool,
		/// so either all directions are allowed or none are.
		/// </summary>
		private void AllowScreenRotation(bool isAllowed)
		{
			if (isAllowed)
			{
				_orientation = Screen.orientation;
				Screen.orientation = ScreenOrientation.AutoRotation;
			}
			else
			{
				Screen.orientation = _orientation;
			}

			Screen.autorotateToLandscapeLeft = isAllowed;
			Screen.autorotateToLandscapeRight = isAllowed;
			Screen.autorotateToPortrait = isAllowed;
			Screen.autorotateToPortraitUpsideDown = isAllowed;
		}

		public void OnTextValuesChanged(string textChanged)
		{
			UpdateSendButton();
		}

		/// <summary>
		/// Only checks that the fields are non-empty. Email format is checked on send and when the
		/// email field loses focus.
		/// </summary>
		private void UpdateSendButton()
		{
			if (string.IsNullOrEmpty(_nameInput.text))
			{
				_sendButton.interactable = false;

				return;
			}

			if (string.IsNullOrEmpty(_emailInput.text))
			{
				_sendButton.interactable = false;

				return;
			}

			if (string.IsNullOrEmpty(_textInput.text))
			{
				_sendButton.interactable = false;

				return;
			}

			_sendButton.interactable = true;
		}

		private void OnCloseAnimationComplete()
		{
			// Unity's overloaded == treats a destroyed object as null, so Destroy is skipped if
			// the popup is already gone.
			if (this != null)
			{
				Destroy(gameObject);
			}
		}

		private void SendSupportRequest()
		{
			string name = _nameInput.text;
			string email = _emailInput.text;
			_userComment = _textInput.text;

			// Zendesk doesn't like double quote characters
			_userComment = _userComment.Replace('"', '\'');

			// Replace remaining special characters
			Regex rgx = new Regex("[^a-zA-Z0-9\\-\\.\\?\\']+");
			// Each run of characters other than letters, digits, hyphen, dot, question mark and
			// apostrophe becomes one space, including spaces and line breaks. After both steps, Hi
			// "there" & co! becomes Hi 'there' co with a trailing space.
			_userComment = rgx.Replace(_userComment, " ");
			
			ZendeskService.SendRequest(name, email, _userComment, OnCustServRequestResponse, OnCustServerError);

			// The name and email as typed, not the cleaned comment, are also saved to the player's
			// server data under the player id.
			Dictionary<string, string> paramList = new Dictionary<string, string>()
			{
				{ "playerId", PlayerModel.Instance.id.ToString() },
				{ "fullName", name },
				{ "email", email }
			};
			
			ServerRequestUtil.Send("userSetData", paramList);

			// The button stays off after sending until a text change calls UpdateSendButton again.
			_sendButton.interactable = false;
		}

		/// <summary>
		/// On success, result is logged with the cleaned comment and then passed on as the ticket
		/// number that the response popup shows.
		/// </summary>
		private void OnCustServRequestResponse(string result)
		{
			AllowScreenRotation(false);
			_animManager.SetParameter("bShow", false);

			CYNOVIA.Stats.Stat.ZenDeskTicketDialogSubmitted(_userComment, result);

			CustomerSupportResponse.LaunchRequestResponse(CustomerSupportResponse.REQUEST_RESPONSE, result);
		}

		/// <summary>
		/// On error, the service's result is logged, but the response popup shows the fixed
		/// REQUEST_ERROR text instead.
		/// </summary>
		private void OnCustServerError(string result)
		{
			AllowScreenRotation(false);
			_animManager.SetParameter("bShow", false);

			CYNOVIA.Stats.Stat.ZenDeskError(result);

			CustomerSupportResponse.LaunchRequestResponse(CustomerSupportResponse.REQUEST_RESPONSE, REQUEST_ERROR);
		}

		/// <summary>
		/// Hides the name and email inputs and their invalid markers while the message field has
		/// focus, and shows them again when it loses focus. Passing true also makes both invalid
		/// markers active.
		/// </summary>
		private void ShowNameEmail(bool showEm)
		{
			_invalidName.SetActive(showEm);
			_invalidEmail.SetActive(showEm);
			_nameInput.gameObject.SetActive(showEm);
			_emailInput.gameObject.SetActive(showEm);
		}

		private bool EvaluateNameInputOk()
		{
			bool isOk = true;

			if (string.IsNullOrEmpty(_nameInput.text))
			{
				isOk = false;

				ShowNameError(true);
			}
			else
			{
				ShowNameError(false);
			}

			return isOk;
		}

		private bool EvaluateEmailInputOk()
		{
			bool isOk = true;

			// An empty address and a malformed one both raise the email alert; the format rules
			// come from EmailUtils.IsValidEmail.
			if (string.IsNullOrEmpty(_emailInput.text) || !EmailUtils.IsValidEmail(_emailInput.text))
			{
				ShowEmailError(true);

				isOk = false;
			}
			else
			{
				ShowEmailError(false);
			}

			return isOk;
		}

		private bool EvaluateMessageInputOk()
		{
			bool isOk = true;

			if (string.IsNullOrEmpty(_textInput.text))
			{
				ShowMessageError(true);

				isOk = false;
			}
			else
			{
				ShowMessageError(false);
			}

			return isOk;
		}

		/// <summary>
		/// Each Show*Error sets the field's own ERROR flag and the matching alert flag on the popup
		/// animator together.
		/// </summary>
		private void ShowNameError(bool isError)
		{
			_nameAnimManager.SetParameter(ERROR, isError);
			_animManager.SetParameter(NAME_ALERT, isError);
		}

		private void ShowEmailError(bool isError)
		{
			Debug.Log("ShowEmailError " + isError);
			_emailAnimManager.SetParameter(ERROR, isError);
			_animManager.SetParameter(EMAIL_ALERT, isError);
		}

		private void ShowMessageError(bool isError)
		{
			_msgAnimManager.SetParameter(ERROR, isError);
			_animManager.SetParameter(BODY_ALERT, isError);
		}

		/// <summary>
		/// Focusing a field clears its error and leaving it re-runs its check, so alerts update as
		/// the user moves between fields.
		/// </summary>
		public void OnSelectNameInput()
		{
			ShowNameError(false);

			_nameAnimManager.SetParameter(SELECTED, true);
		}

		public void OnDeselectNameInput()
		{
			_nameAnimManager.SetParameter(SELECTED, false);

			EvaluateNameInputOk();
		}

		public void OnSelectEmailInput()
		{
			Debug.Log("OnSelectEmailInput");
			ShowEmailError(false);

			_emailAnimManager.SetParameter(SELECTED, true);
		}

		public void OnDeselectEmailInput()
		{
			Debug.Log("OnDeselectEmailInput");
			_emailAnimManager.SetParameter(SELECTED, false);

			EvaluateEmailInputOk();
		}

		public void OnSelectMessageInput()
		{
			ShowMessageError(false);
			_msgAnimManager.SetParameter(SELECTED, true);

			ShowNameEmail(false);
		}

		public void OnDeselectMessageInput()
		{
			_msgAnimManager.SetParameter(SELECTED, false);

			EvaluateMessageInputOk();

			ShowNameEmail(true);
		}
	}
}
