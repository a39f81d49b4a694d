/*
 * Shows a big slot win and counts the coin amount up on screen. The parameters give the tier,
 * amount and multiplier, which set the animator tier, the adjective text and the sound. The popup
 * then registers with the process manager so that each managed update advances the count, over a
 * duration that grows with the tier. Count-up start and end are broadcast as events. Closing only
 * clears the animator's show flag; the close animation's callback then sends the closed event and
 * destroys the object.
 */
using UnityEngine;
using TMPro;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ProcessManagement;
using CYNOVIA.PopupManagement;
using CYNOVIA.Audio;
using CYNOVIA.Facebook;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using CYNOVIA.DataModels;

namespace CYNOVIA.UI
{
	public class BigWinPopup : Popup 
	{
		//Constants
		public const string BIG_WIN_POPUP_CLOSED = "bigWinPopupClosed";
		const string WIN_TIER = "nTier";
		const float COUNT_UP_DURATION = 5f;

		//Assignables
		[SerializeField] protected TMP_Text		_adjectiveText;
		[SerializeField] protected TmpCreditsTextFormatter _coinAmount;
		[SerializeField] protected Animator 		_animator;
		AnimatorManager 							_animManager;
		[SerializeField] protected AudioClip 		_sndLevel1;
		[SerializeField] protected AudioClip 		_sndLevel2;
		[SerializeField] protected AudioClip 		_sndLevel3;
		
		//Private
		private SlotDataModel _slotData;
		private int _winLevel;
		private long _winAmount;
		private string _winText;
		private string _winType;
		private int _winMultiplier;
		private float _duration;
		private float _timeSoFar;
		private bool _skippedToEnd;
		private bool _countingUp;

		protected override void PopupAwake ()
		{
			base.PopupAwake ();
			_animManager = new AnimatorManager(_animator);
		}
		
		protected override void OnResourcesLoaded ()
		{
			_animManager.SetParameter("bShow", true);
		}

		protected override void OnPopupDisable ()
		{
			// Listeners still get the end event if the popup is disabled before counting finishes.
			if(_countingUp)
			{
				EventManager.TriggerEvent ("coinCountUpEnd");
			}
		}

		protected override void SetPopupParams(object[] paramList) 
		{
			_slotData = (SlotDataModel)paramList[0];
			_winLevel = (int)paramList[1];
			_winAmount = (long)paramList[2];
			_winMultiplier = (int)paramList[3];
			_winText = _slotData.BigWinText[_winLevel];
			_winType = _slotData.GetStatName(_winLevel);
			
			// The animator tier is clamped to 0–3, so level 5 gives 3; the text and stat lookups
			// above use the raw level.
			_animManager.SetParameter(WIN_TIER, Mathf.Max(0, Mathf.Min(3, _winLevel)));
			_adjectiveText.SetText(_winText);
			
			Stat.WinShareImpression(_winType, _winMultiplier);
		}
		
		protected override void PopupStart ()
		{
			base.PopupStart ();
			StartWinCountUp();
		}

		protected override void OnPopupSoundOpen()
		{
			// Levels 3 and above share the third sound, while levels 0, 1 and below get the first.
			if(_winLevel >= 3) {
				SoundManager.PlaySound(_sndLevel3);
			}
			else if(_winLevel == 2) {
				SoundManager.PlaySound(_sndLevel2);
			}
			else {
				SoundManager.PlaySound(_sndLevel1);
			}
		}
		
		private void StartWinCountUp()
		{

			// Each level adds 5 seconds, so level 2 counts for 5 + 10 = 15 seconds.
			_duration = COUNT_UP_DURATION + 5.0f * _winLevel;
			_timeSoFar = 0.0f;
			_countingUp = true;
			ProcessManager.AddProcess(this);
			EventManager.TriggerEvent("coinCountUpStart");
		}
		
		public override void ManagedUpdate ()
		{
			_timeSoFar += Time.deltaTime;
			// Capping at 1 makes the last frame show exactly the win; at 7.5 of 15 seconds it
			// shows half.
			float fraction = Mathf.Min(1f,  _timeSoFar / _duration);
			long amount = Mathf.RoundToInt(fraction * _winAmount);
			_coinAmount.SetText(amount);
			
			if(fraction >= 1f)
			{
				EndCountUp();
			}
		}
		
		void EndCountUp()
		{
			 
			_coinAmount.SetText(_winAmount);
			// Removal stops further ManagedUpdate calls, and clearing _countingUp keeps a later
			// disable from sending the end event twice.
			ProcessManager.RemoveProcess(this);
			EventManager.TriggerEvent("coinCountUpEnd");
			_countingUp = false;
		}

		public void OnShareButtonClicked()
		{
			if(FacebookManager.IsLoggedIn())
			{
				ShareBigWin ();
			}
			else
			{
				FacebookLogin.Login(OnFacebookLoginComplete);
			}
		}

		public void OnOkButtonClicked()
		{
			 
			Stat.WinShareClose(_winType, _winMultiplier);
			CloseWindow();
		}

		void OnFacebookLoginComplete(string token, string userId)
		{
			
			if(FacebookManager.IsLoggedIn ())
			{
				ShareBigWin ();
			}
			// The popup closes whether or not login succeeded.
			CloseWindow();
		}

		private void ShareBigWin()
		{
			string message = string.Format ("I just won {0} in MONOPOLY Slots!", StringFormatter.CoinFormat (_winAmount));
			string url = _slotData.GetBigWinUrl (_winLevel);
			
			FacebookManager.FeedPost (message, url);
			Stat.StreamPost ("timeline", "bigwin");
			 
			CloseWindow();
		}

		public void OnClickSkipToTheEnd()
		{
			// The first tap finishes the count-up at once, and a second tap acts as OK.
			if(!_skippedToEnd) 
			{
				_skippedToEnd = true;
				EndCountUp();
			}
			else 
			{
				OnOkButtonClicked();
			}
		}
		
		public void OnCloseAnimationComplete()
		{

			EventManager.TriggerEvent(BIG_WIN_POPUP_CLOSED);
			Destroy(gameObject);
		}

		private void CloseWindow()
		{
			_animManager.SetParameter("bShow", false);
		}
	}
}
