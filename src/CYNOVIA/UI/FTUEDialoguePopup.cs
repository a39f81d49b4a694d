/*
 * Shows the dialog box for the current first-time-user stage, taken from FTUEManager.CurrentStage.
 * Once resources load, the stage is cached and an optional click-through hole is requested. The
 * box then appears either at once or when a SHOW_POPUP event arrives, and an arrow request that
 * came earlier is replayed. Clicks step through the dialog lines or, for stages with a callback,
 * end the stage on the first click. Closing runs in order: "ftueFlagSetSeen" hides the box and
 * removes arrows, then the end of the close animation runs the stage callback, raises
 * "ftueStageDone" and destroys the object.
 */
using CYNOVIA.Audio;
using CYNOVIA.FTUE;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Stats;
using CYNOVIA.UI.Lobby;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI
{
	public class FTUEDialoguePopup : Popup
    {
        #region events
		public const string SHOW_POPUP = "showPopup";
		public const string SPAWN_ARROW = "spawnArrow";
		public const string FTUE_DIALOG_VOICEOVER_ID = "FTUEDialogVoiceOver";
		#endregion

		#region animator params
        public const string AP_TEXT = "bText";
        public const string AP_POSITION = "nPosition";
		#endregion

		private const string SIMULATE_BUTTON_RELEASE = "simulateButtonrelease";
		private const float BUTTON_RELEASE_TIME = 0.23f;

		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Animator _animator;

		private bool _firstClick = true;
		/// <summary>
		/// Set in PopupAwake and cleared in DestroyAndCleanUp, so Instance and IsActive report a
		/// live popup only between those two points.
		/// </summary>
		private static FTUEDialoguePopup _instance;
		private int _lineIndex;
		private FTUEAsset _currentFTUEStage;
		private bool _dialogShown;
		private Object _bobbingArrow;
		private AnimatorManager _animatorManager;
		private bool _resourcesLoaded;
		/// <summary>
		/// Set when SpawnArrow runs before OnResourcesLoaded; the stored _arrowPosition is reused
		/// once resources are in.
		/// </summary>
		private bool _arrowSpawnPending;
		private Vector3 _arrowPosition;


		public static FTUEDialoguePopup Instance 
		{
			get { return _instance; }
		}


		/// <summary>
		/// Gets a value indicating whether this <see cref="MC.UI.FTUEDialoguePopup" /> is active.
		/// </summary>
		public static bool IsActive
		{
			get { return _instance != null; }
		}


        #region start/stop
		protected override void OnResourcesLoaded() 
		{
			_resourcesLoaded = true;
			_bobbingArrow = _resourceManager.GetAsset("bobbingArrow");
			_currentFTUEStage = FTUEManager.CurrentStage;
			
			if (_currentFTUEStage.hasClickThroughHole) 
			{
				EventManager.TriggerEvent(ClickblockerHoleView.USE_HOLE);
			}
			
			// The box is shown straight away only when IsCurrentStage matches these flags; other
			// stages wait for a SHOW_POPUP event.
			if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_SelectFirstTask, FTUEFlag.FTUE_EndFTUE))
			{
				ShowPopup();
			}

			if (_arrowSpawnPending) {
				SpawnArrow(_arrowPosition);
			}
		}

		protected override void PopupAwake()
		{
			_instance = this;
			_animatorManager = new AnimatorManager(_animator);
		}

		protected override void OnPopupEnable()
		{
			EventManager.StartListening("ftueFlagSetSeen", OnSetSeenFlagComplete);
			EventManager.StartListening(SHOW_POPUP, ShowPopup);
			EventManager.StartListening(SPAWN_ARROW, OnSpawnArrowEvent);
		}

		protected override void OnPopupDisable()
		{
			EventManager.StopListening("ftueFlagSetSeen", OnSetSeenFlagComplete);
			EventManager.StopListening(SHOW_POPUP, ShowPopup);
			EventManager.StopListening(SPAWN_ARROW, OnSpawnArrowEvent);
		}

		protected override void OnPopupMusicBegin()
		{
			if (SceneStateMachine.GetCurrentState() == States.LobbyState && Music != null && CanPlayOverrideMusic())
			{
				SoundManager.PlayOverrideMusic(Music);
			}
		}

		protected override void OnPopupDestroy() 
		{
			// Base teardown runs only in the lobby and only when CanStopOverrideMusic allows it;
			// in other states, or during the listed stages, the base OnPopupDestroy is skipped.
			if (SceneStateMachine.GetCurrentState () == States.LobbyState && CanStopOverrideMusic ())
			{
				base.OnPopupDestroy ();
			}
		}

		protected void ShowPopup()
		{
			_lineIndex = 0;
			_text.text = _currentFTUEStage.dialogLines [_lineIndex];
			// The stage's screen position enum is passed as an int so that the animator's
			// nPosition picks the layout.
			_animatorManager.SetParameter(AP_POSITION, (int)_currentFTUEStage.screenPosition);
			if (_currentFTUEStage.useContinueButton)
			{
				_animatorManager.SetParameter (AP_TEXT, true);
			}

			_animatorManager.SetParameter("bShow", true);
			_dialogShown = true;

            PlayVoiceOver();
		}

        public void OnClick()
        {
			if (_dialogShown)
			{
				// Stages with a callback end on the first click without stepping through later
				// lines. If a simulated button id is set, its press event is raised with true now
				// and with false after BUTTON_RELEASE_TIME via SimulateButtonRelease.
				if (_currentFTUEStage.Callback != null || _currentFTUEStage.CallbackWithParams != null)
				{
					if (_firstClick) 
					{
						_firstClick = false;
						if (!string.IsNullOrEmpty (_currentFTUEStage.ftueEvent.SimulatedButtonPressId)) 
						{
							PlayButtonClickSound ();
							EventManager.TriggerEvent (_currentFTUEStage.ftueEvent.SimulatedButtonPressId, true);
							AddDelayCall (SIMULATE_BUTTON_RELEASE, BUTTON_RELEASE_TIME, SimulateButtonRelease);
						}
						FTUEManager.SetSeenFlag();
					}
				}
				else
				{
					// With three lines, clicks move the index to 1 and then 2, and the third click
					// reaches 3 and sets the seen flag once; later clicks only keep raising the
					// index, because _firstClick is already false.
					_lineIndex++;
					if (_lineIndex < _currentFTUEStage.dialogLines.Length)
					{
						_text.text = _currentFTUEStage.dialogLines[_lineIndex];
					}
					else
					{
						if (_firstClick) 
						{
							PlayButtonClickSound();
							_firstClick = false;
							FTUEManager.SetSeenFlag ();
						}
					}
				}
			}
        }

		public void OnSetSeenFlagComplete()
        {
			EventManager.TriggerEvent(ClickblockerHoleView.FADE_HOLE);
			if (FTUEManager.CurrentStage.useModalFadeOut)
			{
				EventManager.TriggerEvent("fadeOut");
			}
			_animatorManager.SetParameter("bShow", false);
			EventManager.TriggerEvent("destroyArrowEvent");
        }

        public void OnCloseAnimationComplete()
        {
			// CallbackWithParams takes precedence, so at most one of the two callbacks runs before
			// the popup is destroyed.
			if (_currentFTUEStage.CallbackWithParams != null)
			{
				_currentFTUEStage.CallbackWithParams (_currentFTUEStage.ParamList);
			}
			else if(_currentFTUEStage.Callback != null)
			{
				_currentFTUEStage.Callback();
			}
			_animatorManager.SetParameter(AP_TEXT, false);
			DestroyAndCleanUp();
        }
        #endregion


		private bool CanPlayOverrideMusic()
		{
			// The stage's event can force music on; otherwise it is refused for the listed stages,
			// so FTUE_CollectIncome without that setting returns false.
			if (FTUEManager.CurrentStage.ftueEvent.CanPlayOverrideMusic)
			{
				return true;
			}
			return !FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstQuest, FTUEFlag.FTUE_SelectFirstTask, FTUEFlag.FTUE_CollectIncome, FTUEFlag.FTUE_EndFTUE);
		}


		private bool CanStopOverrideMusic()
		{
			return !FTUEManager.IsCurrentStage(FTUEFlag.FTUE_ReachLevelTwo, FTUEFlag.FTUE_GoToQuest_One, FTUEFlag.FTUE_CompleteFirstTask, FTUEFlag.FTUE_GoToIncome, FTUEFlag.FTUE_CollectIncome, FTUEFlag.FTUE_GoToTaskManager);
		}


		private void OnSpawnArrowEvent(params object[] paramList)
		{
			// Defaults to the origin when the event carries no position; the value is kept in the
			// field so that a deferred spawn can reuse it.
			_arrowPosition = new Vector3();
			if (paramList.Length > 0)
			{
				_arrowPosition = (Vector3)paramList[0];
			}
            SpawnArrow(_arrowPosition);
		}


		private void SpawnArrow(Vector3 position = new Vector3()) 
		{
			if (!_resourcesLoaded) {
				_arrowSpawnPending = true;
				return;
			}
			// The flag's string form is the key under which arrow data must already be registered;
			// without that data nothing spawns.
			string ftueFlagName = FTUEAsset.FtueFlagToString(_currentFTUEStage.ftueFlag);
			if (UIBobbingArrowData.ArrowDataAvailable(ftueFlagName))
			{
				UIBobbingArrowData.SpawnArrows(ftueFlagName, _bobbingArrow, _currentFTUEStage.adjustArrowForScreenSize, position);
			}
		}


        private void PlayVoiceOver()
        {
            // Play voice over
            if (_currentFTUEStage != null && _currentFTUEStage.voiceLines != null && _currentFTUEStage.voiceLines.Length > 0)
            {
                // Only the first clip plays, once when the box is shown and not again for each
                // line; stopping the same id first keeps clips from overlapping.
                AudioClip dialogueVoiceOver = _currentFTUEStage.voiceLines[0];
                if(dialogueVoiceOver != null)
                {
                    SoundManager.StopSound(FTUE_DIALOG_VOICEOVER_ID);
                    SoundManager.PlaySound(FTUE_DIALOG_VOICEOVER_ID, dialogueVoiceOver);
                }
            }
        }

		private void SimulateButtonRelease()
		{
			EventManager.TriggerEvent (_currentFTUEStage.ftueEvent.SimulatedButtonPressId, false);
		}


		private void DestroyAndCleanUp()
		{
			EventManager.TriggerEvent("ftueStageDone");
			_instance = null;
			Destroy(gameObject);
		}
	}
}
