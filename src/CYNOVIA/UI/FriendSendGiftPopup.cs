/*
 * Asks whether to send a gift to the friend passed in paramList[0], shows their picture, and
 * disables OK if GiftingModel reports they were recently tracked. PopupStart reads _friend, so
 * SetPopupParams must have run first. Closing, OK and send-to-all each start the hide animation.
 * OnCloseAnimationComplete then destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CYNOVIA.Utils;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Mail;
using MC.IAP;
using UnityEngine.Assertions;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using SyneMex.AnimationManagement;

namespace CYNOVIA.UI
{
	public class FriendSendGiftPopup : PopupManagement.Popup
	{
		[SerializeField] protected Animator _popupAnimator;
		protected AnimatorManager _popupAnimatorManager;

		[SerializeField] protected Image _friendImage;
		[SerializeField] protected TMP_Text _descriptionLabel;
		[SerializeField] protected Button _okButton;

		private FriendDataModel _friend;

		protected override void SetPopupParams( object[] paramList )
        {
            // A null or empty paramList, or a non-FriendDataModel entry, throws here.
            _friend = (FriendDataModel)paramList[ 0 ];
		}

		protected override void PopupAwake()
        {
            _popupAnimatorManager = new AnimatorManager( _popupAnimator );
        }

        protected override void PopupStart()
        {
			Stat.SendGiftPopup();

            _popupAnimatorManager.SetParameter( "bShow", true );

			var giftsGiven = BaseModel<GiftingModel>.Instance.giftsGivenToday;

			// This check only sets the label and the OK button; the send-to-all path never
			// consults it.
			if ( !giftsGiven.RecentlyTracked( _friend.id ) )
			{
				_descriptionLabel.SetText( string.Format( "Would you like to send a gift to {0}?", _friend.name ) );
				_okButton.interactable = true;
			}
			else
			{
				_descriptionLabel.SetText( string.Format( "{0} has already been sent a gift recently.", _friend.name ) );
				_okButton.interactable = false;
			}

            // The picture loads asynchronously, and OnFriendImageLoaded applies it once it
            // arrives.
            _resourceManager.LoadTexture( _friend.pictureUrl, OnFriendImageLoaded );
        }

		private void OnFriendImageLoaded( Texture2D texture )
		{
			// A null texture leaves the prefab's sprite in place.
			if ( texture != null )
			{
                // The sprite spans the whole texture, with its pivot at the bottom-left corner.
                _friendImage.sprite = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), Vector2.zero );
            }
		}

        protected override void OnPopupCloseButtonClicked()
        {
            // Only the close path fades the modal here; the send handlers just hide the popup.
            PopupManager.FadeModal();
            _popupAnimatorManager.SetParameter( "bShow", false );
        }

        public void OnOkButtonClicked()
		{
            Stat.SendGiftClicked();
            _popupAnimatorManager.SetParameter( "bShow", false );

            // The gift is sent right away, while the hide animation plays.
            GiftCenter.SendGiftToFriend( _friend.id, "token" );
		}

        public void OnSendGiftToAllButtonClicked()
		{
            Stat.SendGiftClicked();
            _popupAnimatorManager.SetParameter( "bShow", false );

            GiftCenter.SendGiftToAllFriends( string.Empty, "token" );
        }

        private void OnCloseAnimationComplete() => CloseWindow();

        private void CloseWindow() => Destroy( gameObject );
    }
}
