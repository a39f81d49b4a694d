/*
 * Popup shown after a big slot win; it displays the win title and amount and can post the win to
 * Facebook. SetPopupParams expects the slot data, the win level and the amount, and the level
 * indexes the slot's big-win text and threshold arrays. Each close path sets the animator's bShow
 * to false and raises bigWinClosed, and OnCloseAnimationComplete destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SyneMex.Events;
using SyneMex.AnimationManagement;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Facebook;
using CYNOVIA.Utils;
using CYNOVIA.DataModels;

namespace CYNOVIA.UI
{
	public class BigWinSharePopup : Popup 
	{
		//Constants
		public const string BIG_WIN_CLOSED = "bigWinClosed";
		
		//Exposed
		[SerializeField] protected 	Toggle 					_shareToggle;
		[SerializeField] protected 	TMP_Text 				_title;
		[SerializeField] protected 	TmpCreditsTextFormatter coinAmount;
		[SerializeField] protected 	Animator 				_animator;
		
		//Animations
		AnimatorManager _animManager;

		private SlotDataModel _slotData;
		private int _winLevel;
		private long _winAmount;
		private string _winText;
		private string _winType;
		private bool _loggedInViaMail;
		private int _winThreshold;

		protected override void PopupAwake ()
		{
			base.PopupAwake ();
			_animManager = new AnimatorManager(_animator);
		}
		
		protected override void SetPopupParams(object[] paramList) 
		{
			// The casts need exactly SlotDataModel, int and long at indexes 0 to 2; a boxed value
			// of another type makes the cast throw.
			_slotData 		= (SlotDataModel)paramList[0];
			_winLevel 		= (int)paramList[1];
			_winAmount 		= (long)paramList[2];
			_winText  		= _slotData.BigWinText[_winLevel];
			_winType		= _slotData.GetStatName(_winLevel);
			_winThreshold	= _slotData.BigWinThreshold[_winLevel];

			coinAmount.SetText (_winAmount);
			_title.SetText( _winText);
			
			Stat.WinShareImpression(_winType, _winThreshold);
		}

		protected override void PopupStart ()
		{
			_animManager.SetParameter("bShow", true);
		}
		
		#region - Button Click Handlers

		public void OnOkButtonClicked()
		{
			if(_shareToggle.isOn)
			{
				if(!FacebookManager.IsLoggedIn())
				{
					// The popup stays open while login runs; the login callback closes it only if
					// login succeeded, and otherwise it stays up.
					FacebookLogin.Login(OnFacebookLoginComplete);
					return;
				}
				else
				{
					ShareBigWin ();
				}
			}
			
			_animManager.SetParameter("bShow", false);
			EventManager.TriggerEvent(BIG_WIN_CLOSED);
		}
		
		void OnFacebookLoginComplete(string token, string userId)
		{
			if(FacebookManager.IsLoggedIn ())
			{
				_loggedInViaMail = true;
				ShareBigWin ();
				_animManager.SetParameter("bShow", false);
				EventManager.TriggerEvent(BIG_WIN_CLOSED);	
			}
		}
		
		private void ShareBigWin()
		{
			string message = string.Format ("I just won {0} in MONOPOLY Slots!", StringFormatter.CoinFormat (_winAmount));
			string url = _slotData.GetBigWinUrl (_winLevel);
			
			FacebookManager.FeedPost (message, url);
			Stat.StreamPost ("timeline", "bigwin");
		}
		
		
		
		protected override void OnPopupCloseButtonClicked ()
		{
			Stat.WinShareClose(_winType, _winThreshold);
			PopupManager.FadeModal();
			_animManager.SetParameter("bShow", false);
			EventManager.TriggerEvent(BIG_WIN_CLOSED);
		}

		#endregion - Button Click Handlers
		
		void OnCloseAnimationComplete()
		{
			// Set only after a share that needed a login in this popup, in which case a reset
			// event is raised before destroying.
			if(_loggedInViaMail)
			{
				EventManager.TriggerEvent("reset");
			}
			Destroy(gameObject);
		}
		
		
	}
}
