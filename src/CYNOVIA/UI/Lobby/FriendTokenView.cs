/*
 * Displays one friend's token in the lobby and switches it to that friend's portrait together with
 * every other enabled token view. While enabled, each view listens to a shared show/hide event
 * pair, whose handlers set _showingPortrait and the animator's portrait flag. Initialize must run
 * first because clicks and portrait loading read _friend. LoadFriendPortrait fetches the picture
 * asynchronously and marks the portrait as loaded whether or not it arrived.
 */
using UnityEngine;
using UnityEngine.UI;
using SyneMex.Events;
using SyneMex.AnimationManagement;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;
using DataModels = CYNOVIA.DataModels;

namespace CYNOVIA.UI.Lobby
{
	public class FriendTokenView : ManagedMonoBehaviour
	{
		[SerializeField]
		protected Image						_tokenImage						= null;
		[SerializeField]
		protected Image						_friendImage					= null;
		[SerializeField]
		protected float						_maxWidth						= 0;
		[SerializeField]
		protected float						_maxHeight						= 0;
		[SerializeField]
		protected GameObject				_facebookBillboard				= null;
		[SerializeField]
		protected Animator					_animator						= null;

		public const string AP_PORTRAIT = "bShowPortrait";

		// Events
		public const string SHOW_FACEBOOK_PORTRAITS = "showFaceBookPortraits";
		public const string HIDE_FACEBOOK_PORTRAITS = "hideFaceBookPortraits";

		AnimatorManager _animatorManager;

		DataModels.FriendDataModel _friend;

		bool _showingPortrait;
		bool _portraitLoaded;

		#region Monobehaviours
		protected override void OnManagedEnable()
		{
			base.OnManagedEnable();

			// Created on each enable, before the subscriptions below, so the show/hide handlers
			// have an animator manager to drive.
			_animatorManager = new AnimatorManager(_animator);

			EventManager.StartListening(SHOW_FACEBOOK_PORTRAITS, OnShowPortrait);
			EventManager.StartListening(HIDE_FACEBOOK_PORTRAITS, OnHidePortrait);
		}
		protected override void OnManagedDisable()
		{
			base.OnManagedDisable();

			EventManager.StopListening(SHOW_FACEBOOK_PORTRAITS, OnShowPortrait);
			EventManager.StopListening(HIDE_FACEBOOK_PORTRAITS, OnHidePortrait);
		}
		#endregion

		public void Initialize(DataModels.FriendDataModel friend, Transform trans, Sprite token)
		{
			_friend = friend;
			name = _friend.name;
			transform.SetParent(trans, false);

			DataModels.TokenDataModel activeToken = BaseModel<TokenListModel>.Instance.GetTokenById(_friend.activeTokenId);

			if(activeToken != null)
			{
				// Keeps the current width and takes the height from the sprite's rect. If the
				// friend's active token id does not resolve, the image is left untouched.
				_tokenImage.rectTransform.sizeDelta = new Vector2(_tokenImage.rectTransform.sizeDelta.x, token.rect.height);
				_tokenImage.sprite = token;
			}
		}

		#region Interaction
		public void OnTokenClicked()
		{
			// If any dialog is being shown, ignore
			if(DialogManager.DialogSequenceActive)
				return;

			// The first click on any token broadcasts the show event to all views. Once portraits
			// are showing, a click opens the gift popup for this friend.
			if(_showingPortrait)
			{
				PopupManager.AddPopup("FriendSendGiftPopupData", _friend);
			}
			else
				EventManager.TriggerEvent(SHOW_FACEBOOK_PORTRAITS);
		}
		#endregion

		public void LoadFriendPortrait()
		{
			FriendTokenView self = this;

			_resourceManager.LoadTexture(_friend.pictureUrl, self.OnFriendImageLoaded, self.OnErrorFriendImageLoaded);
		}

		void OnFriendImageLoaded(Texture2D texture)
		{
			if(texture != null)
			{
				// Uses the whole texture with a bottom-left pivot.
				_friendImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);

                if(_facebookBillboard != null)
                {
                    _facebookBillboard.SetActive(true);
                }
			}

			// Set even for a null texture, so the flag means the load finished, not that it
			// succeeded.
			_portraitLoaded = true;
		}

		void OnErrorFriendImageLoaded(string error)
		{
			// Failures take the null-texture path, with no sprite or billboard, but the load still
			// counts as finished.
			OnFriendImageLoaded(null);
		}

		void OnShowPortrait()
		{
			_showingPortrait = true;

			_animatorManager.SetParameter(AP_PORTRAIT, true);
		}

		public bool IsPortraitLoaded()
		{
			return _portraitLoaded;
		}

		void OnHidePortrait()
		{
			_showingPortrait = false;

			_animatorManager.SetParameter(AP_PORTRAIT, false);
		}
	}
}
