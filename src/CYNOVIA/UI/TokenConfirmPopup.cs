/*
 * Confirmation popup for a chosen token, given a TokenDataModel and a first-time flag through
 * SetPopupParams. PopupStart fills the title, price and badges, and shows either the OK button or
 * the Buy button. OnResourcesLoaded sets the token sprite and records the token name as a stats
 * field. Cancelling fades out by clearing the bShow flag, while OK or Share plays a celebration
 * trigger. The matching animation event then destroys the popup, and playerTokenUpdated is raised
 * only after the celebration.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using CYNOVIA.PopupManagement;
using CYNOVIA.Audio;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using CYNOVIA.Stats;
using Facebook.Unity;
using System.IO;

namespace CYNOVIA.UI
{
	public class TokenConfirmPopup : Popup
	{
		/// <summary>
		/// Raised when the player closes the popup without confirming.
		/// </summary>
		public const string TOKEN_CONFIRM_CANCELLED = "tokenConfirmCancelled";
		/// <summary>
		/// Raised as the celebration starts; playerTokenUpdated follows only when that animation
		/// ends.
		/// </summary>
		public const string TOKEN_CONFIRMED = "tokenConfirmed";
		
		public const string AP_CELEBRATE = "tCelebrate";

        /// <summary>
        /// Values passed to Stat.TokenSelected to record which action the player took.
        /// </summary>
        private const string CANCEL = "cancel";
        private const string SHARE = "share";
        private const string PURCHASE = "purchase";


		#region exposed fields

		[SerializeField]
		private TMP_Text titleLabel;

		[SerializeField]
		private TMP_Text purchasePriceLabel;

		[SerializeField]
		private Image tokenImage;

		[SerializeField]
		private GameObject specialBackground;

        [SerializeField]
		private GameObject limited;

		[SerializeField]
		private Text lowCurrencyLabel;

		[SerializeField]
		private Button OkButton;
		
		[SerializeField]
		private Button BuyButton;
		
		[SerializeField]
		private Animator _animator;

		#endregion

		#region private fields
		private AnimatorManager _animatorManager;
		private TokenDataModel _tdm;
		private bool _isFirstTime;

		#endregion
		
		#region event handlers

		protected override void PopupAwake()
		{
			// The show flag is set on wake, before the token data has been populated.
			_animatorManager = new AnimatorManager(_animator);
			_animatorManager.SetParameter("bShow", true);
		}

		protected override void SetPopupParams (object[] paramList)
		{
			// Expects the token model at index 0 and the first-time flag at index 1; other types
			// throw an invalid cast.
			_tdm = (TokenDataModel)paramList[0];
			_isFirstTime = (bool)paramList[1];
		}


		protected override void PopupStart()
		{
			base.PopupStart();
			
			ShowAndPopulate ();
		}

		public void ShowAndPopulate()
		{
			PopulateWithToken();
		}

		public void PopulateWithToken()
		{
			PlayerModel player = PlayerModel.Instance;
			
			titleLabel.SetText(_tdm.name.ToUpper());
			
			purchasePriceLabel.SetText(_tdm.cost.ToString());

			// Type 0 is the plain token and any other type shows the special background; type 2
			// also shows the limited badge.
			if(_tdm.type != 0) {
				specialBackground.SetActive(true);
			} else {
				specialBackground.SetActive(false);
			}

            if (_tdm.type == 2)
            {
                limited.SetActive(true);
            }
            else
            {
                limited.SetActive(false);
            }

			//Change the buttons to purchase vs ok based on purchased state of this token since the price isnt updated properly during FTUE
			if(player.HasPurchasedToken(_tdm.id) || _tdm.cost <= 0)
			{
				OkButton.gameObject.SetActive(true);
				BuyButton.gameObject.SetActive(false);
				lowCurrencyLabel.gameObject.SetActive(false);
			}
			else
			{
				OkButton.gameObject.SetActive(false);
				BuyButton.gameObject.SetActive(true);
				lowCurrencyLabel.gameObject.SetActive(false);
			}
		}

		protected override void OnResourcesLoaded ()
		{
			tokenImage.sprite = _resourceManager.GetSprite("TokensSpriteBook", _tdm.asset);
			tokenImage.color = Color.white;

			// Lowercases the name and replaces spaces with underscores, so "Race Car" is stored as
			// "race_car".
			CYNOVIA.Stats.StatsManager.SetField("token_name", _tdm.name.ToLower ().Replace (' ', '_'));
		}

		protected override void OnPopupCloseButtonClicked ()
		{
			EventManager.TriggerEvent (TOKEN_CONFIRM_CANCELLED);

            CYNOVIA.Stats.Stat.TokenSelected(CANCEL);
			
			CloseWindow();
		}

		#endregion
		#region public methods

		public void OnShareButtonClicked()
		{
			// When not logged in, sharing is skipped, but the popup still celebrates and closes.
			if(FB.IsLoggedIn)
			{
              
                string description = string.Format("I just chose to be the {0} in MONOPOLY Slots!", _tdm.name);

                
                // Ids outside the cases below keep the cat image; the file name is then joined
                // onto the configured feed icon location.
                string iconName = "Token_cat.png";
                switch (_tdm.id)
                {
                    case 1:
                        iconName = "Token_dog.png";
                        break;
                    case 2:
                        iconName = "Token_battleship.png";
                        break;
                    case 3:
                        iconName = "Token_car.png";
                        break;
                    case 4:
                        iconName = "Token_hat.png";
                        break;
                    case 5:
                        iconName = "Token_penguin.png";
                        break;
                    case 6:
                        iconName = "Token_duck.png";
                        break;
                    case 7:
                        iconName = "Token_trex.png";
                        break;
                    case 8:
                        iconName = "Token_cat.png";
                        break;
                }

                iconName = Path.Combine(ConfigModel.Instance.feedPostIconsUri, iconName);
                CYNOVIA.Facebook.FacebookManager.FeedPost(description, iconName);
                
                CYNOVIA.Stats.Stat.StreamPost("timeline", "tokenconfirm");

                Stat.TokenSelected(SHARE);
        
				// The first-time flag decides whether the share counts as an initial selection or
				// a change.
				if(_isFirstTime)
				{
					Stat.TokenSelectedShare();
				}
				else
				{
					Stat.TokenUpdatedShare();
				}
			}
			
			FancyCloseWindow ();
		}
		
		public void OnBuyButtonClicked()
		{
			Debug.Log("OnBuyButtonClicked");
			Stat.TokenSelected(PURCHASE);
		}
		
		public void OnOKButtonClicked()
		{	
			FancyCloseWindow();
		}

		#endregion
		#region local methods

		private void FancyCloseWindow()
		{
			// Confirmation fires at once, while removal waits for OnCelebrationAnimationComplete.
			EventManager.TriggerEvent (TOKEN_CONFIRMED);

			_animatorManager.SetTrigger(AP_CELEBRATE);
		}

		private void CloseWindow()
		{
			PopupManager.FadeModal ();

			// Clearing bShow plays the close animation, which ends in OnCloseAnimationComplete.
			_animatorManager.SetParameter("bShow", false);
		}

		#endregion
		#region animation event handlers

		public void OnCloseAnimationComplete()
		{
			CleanUpAndDestroy ();
		}

		public void OnCelebrationAnimationComplete()
		{
			EventManager.TriggerEvent ("playerTokenUpdated");
			CleanUpAndDestroy ();
		}

		#endregion
		#region misc methods
		public void CleanUpAndDestroy()
		{
			GameObject.Destroy (this.gameObject);
		}
		#endregion
	}
}
