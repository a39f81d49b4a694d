/*
 * Shows the result of a support action in a popup whose mode comes from the first popup parameter.
 * In REQUEST_RESPONSE mode the body is OPEN_TICKET_MSG with the second parameter as the ticket
 * number. In TICKET_RESPONSE mode fixed resolved text is shown. The mode also picks which stats
 * call is logged on show and on close, and any mode other than REQUEST_RESPONSE is logged as the
 * correction dialog. The static Launch methods queue the popup through PopupManager with those
 * parameters.
 */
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
	public class CustomerSupportResponse : Popup
	{
		private const string CUSTSERV_RESPONSE_POPUP = "CustSuppResponsePopupData";

		public static string REQUEST_RESPONSE = "requestresponse";
		public static string TICKET_RESPONSE = "ticketresponse";

		public static string OPEN_TICKET_TITLE = "SUCCESS!";
		public static string OPEN_TICKET_FAILED = "Request Failed";
		public static string OPEN_TICKET_MSG = "Your support ticket has been submitted!\nTicket # {0}";

		public static string TICKET_RESOLVED_TITLE = "GOOD NEWS!";
		public static string TICKET_RESOLVED_MESSAGE = "Customer Service has updated your account!";

		[Header("Customer Support Fields")]
		[Space(10f)]
		[SerializeField]
		protected Animator _animator;
		[SerializeField]
		protected TMP_Text _title;
		[SerializeField]
		protected TMP_Text _bodyText;		

		private AnimatorManager _animManager;

		private string _responseType;

		protected override void PopupAwake()
		{
			_animManager = new AnimatorManager(_animator);
		}

		/// <summary>
		/// For parameters REQUEST_RESPONSE and 48213, the body reads the submitted line, then
		/// Ticket # 48213 on a new line. Without a second entry the ticket number is empty.
		/// </summary>
		protected override void SetPopupParams(object[] paramList)
		{
			if (paramList != null && paramList.Length > 0)
			{
				_responseType = (string)paramList[0];
			}

			if (_responseType == REQUEST_RESPONSE)
			{
				string ticketNumber = string.Empty;

				if (paramList.Length > 1)
				{
					ticketNumber = (string)paramList[1];
				}

				_title.SetText(OPEN_TICKET_TITLE);
				_bodyText.SetText(string.Format(OPEN_TICKET_MSG, ticketNumber));
			}
			else if (_responseType == TICKET_RESPONSE)
			{
				_title.SetText(TICKET_RESOLVED_TITLE);
				_bodyText.SetText(TICKET_RESOLVED_MESSAGE);
			}
		}

		protected override void OnResourcesLoaded()
		{
			base.OnResourcesLoaded();

			_animManager.SetParameter("bShow", true);

			if (_responseType == REQUEST_RESPONSE)
			{
				CYNOVIA.Stats.Stat.ZenDeskConfirmationDialogImpression();
			}
			else
			{
				CYNOVIA.Stats.Stat.ZenDeskCorrectionDialogImpression();
			}
		}

		protected override void OnPopupCloseButtonClicked()
		{
			_animManager.SetParameter("bShow", false);

			if (_responseType == REQUEST_RESPONSE)
			{
				CYNOVIA.Stats.Stat.ZenDeskConfirmationDialogClickedClose();
			}
			else
			{
				CYNOVIA.Stats.Stat.ZenDeskCorrecttionDialogClickedClose();
			}
		}

		public static void LaunchTicketResponse()
		{
			CYNOVIA.PopupManagement.PopupManager.AddPopup(CUSTSERV_RESPONSE_POPUP, new object[] { TICKET_RESPONSE });
		}

		/// <summary>
		/// Always queues the popup in REQUEST_RESPONSE mode, with message as the second parameter
		/// that fills the ticket number slot.
		/// </summary>
		public static void LaunchRequestResponse(string responseType, string message)
		{
			CYNOVIA.PopupManagement.PopupManager.AddPopup(CUSTSERV_RESPONSE_POPUP, new object[] { REQUEST_RESPONSE, message });
		}

		/// <summary>
		/// Runs the same close steps as the close button, and also plays the click sound.
		/// </summary>
		public void OnOkButtonClicked()
		{
			PlayButtonClickSound();

			_animManager.SetParameter("bShow", false);

			if (_responseType == REQUEST_RESPONSE)
			{
				CYNOVIA.Stats.Stat.ZenDeskConfirmationDialogClickedClose();
			}
			else
			{
				CYNOVIA.Stats.Stat.ZenDeskCorrecttionDialogClickedClose();
			}
		}

		private void OnCloseAnimationComplete()
		{
			if (this != null)
			{
				Destroy(gameObject);
			}
		}
	}
}
