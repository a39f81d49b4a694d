/*
 * Plays the intro dialog from the "ftueIntro" asset with a typewriter effect. After the show
 * animation, ManagedUpdate reveals each line at _characterPerSecond. The next button either
 * finishes the current line or advances and logs a stat. After the last line, the seen flag is set
 * once while FTUEManager is active and the popup closes on "ftueFlagSetSeen"; otherwise it closes
 * directly. When the close animation ends, the popup raises "ftueStageDone" or queues the token
 * selector popup.
 */
using CYNOVIA.Audio;
using CYNOVIA.FTUE;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.Dashboard;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
	// an actual intro popup where you can step between lines until it ends
	public class FTUEIntroPopup : Popup
	{
		#region animator params
		public const string AP_TEXT = "bText";
		public const string AP_SHOW_NPC = "bSpeaker2";
		#endregion

		[SerializeField] private Animator _animator;
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private float _characterPerSecond;

		private AnimatorManager _animatorManager;
		private FTUEAsset _ftueIntroAsset;
		private float _lineTimer;
		private int _lineIndex = -1;
		private bool _lineComplete = true;
		private bool _flagSet = false;
		private bool _popupShown;
		private bool _buttonEnabled;
		private string _currentLine;


		#region start/stop
		protected override void OnResourcesLoaded()
		{
			_ftueIntroAsset = _resourceManager.GetAsset<FTUEAsset>("ftueIntro");

			_text.SetText(string.Empty);
			// Relies on _animatorManager having been created in OnPopupEnable.
			_animatorManager.SetParameter(AP_TEXT, true);
			_animatorManager.SetParameter("bShow", true);
		}


		protected override void OnPopupEnable()
		{
			_animatorManager = new AnimatorManager(_animator);
			EventManager.StartListening("ftueFlagSetSeen", OnSetSeenFlagComplete);
		}


		protected override void OnPopupDisable()
		{
			EventManager.StopListening("ftueFlagSetSeen", OnSetSeenFlagComplete);
		}
		#endregion


		private void ShowDialogLine()
		{
			if (_lineComplete)
			{
				if (_lineIndex + 1 < _ftueIntroAsset.dialogLines.Length)
				{
					_lineIndex++;
					_currentLine = _ftueIntroAsset.dialogLines[_lineIndex];
					_text.SetText(_currentLine);
					// Hides every character; ManagedUpdate then reveals them until CompleteLine
					// stops the updates.
					_text.maxVisibleCharacters = 0;
					_lineTimer = 0;
					_lineComplete = false;
					_animatorManager.SetParameter(AP_SHOW_NPC, true);
					EnableUpdate();
				}
				else
				{
					// Disabling the button keeps further presses from re-entering this branch.
					_buttonEnabled = false;
					if (FTUEManager.IsActive)
					{
						if (!_flagSet)
						{
							_flagSet = true;
							FTUEManager.SetSeenFlag();
						}
					}
					else
					{
						EndDialog();
					}
				}
			}
		}


        private void PlayVoiceOver()
        {
            if (_ftueIntroAsset != null && _ftueIntroAsset.voiceLines != null && _ftueIntroAsset.voiceLines.Length > 0)
            {
                AudioClip dialogueVoiceOver = _ftueIntroAsset.voiceLines[0];
                if (dialogueVoiceOver != null)
                {
                    SoundManager.StopSound(FTUEDialoguePopup.FTUE_DIALOG_VOICEOVER_ID);
                    SoundManager.PlaySound(FTUEDialoguePopup.FTUE_DIALOG_VOICEOVER_ID, dialogueVoiceOver);
                }
            }
        }


		private void CompleteLine()
		{
			_text.maxVisibleCharacters = _currentLine.Length;
			_lineComplete = true;
			DisableUpdate();
		}


		private void EndDialog()
		{
			_animatorManager.SetParameter("bShow", false);
			_animatorManager.SetParameter(AP_SHOW_NPC, false);
			_animatorManager.SetParameter(AP_TEXT, false);
		}


		private void OnSetSeenFlagComplete()
		{
			EndDialog();
		}


		#region calls from other classes
		public override void OnPopupShowComplete()
		{
			_popupShown = true;
			_buttonEnabled = true;
			ShowDialogLine();

			PlayVoiceOver();
		}


		public override void ManagedUpdate()
		{
			string currentLine = _ftueIntroAsset.dialogLines[_lineIndex];
			_lineTimer += Time.deltaTime;
			// At 20 characters per second and 0.5 s elapsed, 10 characters show, so a 10-character
			// line completes on that frame.
			int visibleChar = Mathf.RoundToInt(_characterPerSecond * _lineTimer);
			if (visibleChar >= currentLine.Length)
			{
				// line complete
				CompleteLine();
			}
			else
			{
				// line still typing
				_text.maxVisibleCharacters = visibleChar;
			}
		}


		public void OnNextButtonPressed()
		{
			if (!_buttonEnabled)
			{
				return;
			}
			if (_popupShown)
			{
				PlayButtonClickSound();

				if (_lineComplete)
				{
					FTUEStat stat = (FTUEStat)(_lineIndex + 3);
					Stat.FTUEStage(stat);
					ShowDialogLine();
				}
				else
				{
					// A press while the line is still typing shows the whole line instead of
					// advancing.
					CompleteLine();
				}
			}
		}


        public void OnCloseAnimationComplete()
        {
			if (FTUEManager.IsActive)
			{
				EventManager.TriggerEvent("ftueStageDone");
			}
			else
			{
				// Without an active FTUE, the intro leads straight to the token selector popup.
				PopupManager.AddPopup("TokenSelectorPopupData");
			}
			Destroy(gameObject);
        }
		#endregion
	}
}
