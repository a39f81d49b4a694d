/*
 * Shows a short tutorial dialog described by a GenericTutorialPopupData asset whose id arrives as
 * the first popup parameter. Loading resources shows the box, registers arrow data if needed, and
 * either opens a spotlight hole or blocks lobby and dashboard input. After the show animation,
 * each mouse release or expiry advances one line. Past the last line the box hides, the spotlight
 * or block is undone and arrows are removed, and the end of the close animation destroys the
 * object.
 */
using CYNOVIA.Audio;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI.Lobby;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI
{
	public class GenericTutorialPopup : Popup
	{
        #region events
		public const string GENERIC_TUTORIAL_POPUP_DATA = "GenericTutorialPopupData";
		public const string SPAWN_ARROW = "spawnArrow";
		public const string DIAMOND_MODE = "diamondMode";
		public const string MAX_LEVEL = "maxLevel";
        public const string LOCKED_SLOT = "lockedSlot";
		public const string TYCOON_MODE = "tycoonMode";
		#endregion

		#region animator params
        private const string POSITION = "nPosition";
        #endregion

        [Header("Other")]
        [SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Animator _animator;

		private static GenericTutorialPopup _instance;
		private Object _arrow;
        private bool _dialogShown;
        private int _lineIndex;
        private string _popupId;
		private GenericTutorialPopupData _data;
		private int _lineInsertNumber;
		private AnimatorManager _animatorManager;


        public static GenericTutorialPopup Instance
        {
			get { return _instance; }
        }


		/// <summary>
		/// Gets a value indicating whether this <see cref="MC.UI.GenericTutorialPopup" /> is active.
		/// </summary>
		public static bool IsActive
		{
			get { return _instance != null; }
		}


		public GenericTutorialPopupData GenericTutorialPopupData
		{
			get { return _data; }
		}


		#region start/stop
		protected override void SetPopupParams(object[] paramList)
		{
			// The first parameter is the asset id; an optional int second parameter is inserted
			// into the first line, and -1 marks that none was given.
			_popupId = (string)paramList[0];
			if (paramList.Length > 1) 
			{
				_lineInsertNumber = (int)paramList[1];
			}
			else 
			{
				_lineInsertNumber = -1;
			}
		}

		protected override void OnResourcesLoaded()
		{
			_data = (GenericTutorialPopupData)_resourceManager.GetAsset(_popupId);
			if (_data.useArrow) 
			{
				_arrow = _resourceManager.GetAsset("arrow");
				UIBobbingArrowData.AddArrowData(_data.popupId, _data.arrowData);
			}
			_animatorManager.SetParameter(POSITION, (int)_data.screenPosition);
			_animatorManager.SetParameter("bShow", true);
			_lineIndex = 0;
			if (_lineInsertNumber >= 0) 
			{
				// For example, a first line "Reach level {0}" with 5 becomes "Reach level 5";
				// later lines are shown without formatting.
				_text.text = string.Format(_data.dialog [_lineIndex], _lineInsertNumber);
			}
			else 
			{
				_text.text = _data.dialog [_lineIndex];
			}
			// Spotlight and input blocking are alternatives, and UpdateOrDestroyPopup undoes
			// whichever one was chosen.
			if (_data.useSpotlight) 
			{
				EventManager.TriggerEvent (ClickblockerHoleView.USE_HOLE);
			}
			else 
			{
				BlockAllInput (true);
			}
		}

		protected override void PopupAwake()
		{
			_instance = this;
			_animatorManager = new AnimatorManager(_animator);
		}

		protected override void OnPopupEnable()
		{
			EventManager.StartListening(SPAWN_ARROW, SpawnArrow);
		}

		protected override void OnPopupDisable()
		{
			EventManager.StopListening(SPAWN_ARROW, SpawnArrow);
		}

		protected override void OnPopupMusicBegin()
		{
			if (Music != null && SceneStateMachine.CurrentState == "LobbyState")
			{
				SoundManager.PlayOverrideMusic(Music);
			}
		}

		protected override void OnPopupDestroy ()
		{
			if (Music != null && SceneStateMachine.CurrentState == "LobbyState")
			{
				SoundManager.StopOverrideMusic();
			}
			// Clears the arrow data that OnResourcesLoaded registered under the same popup id.
			UIBobbingArrowData.RemoveArrowData(_data.popupId);
		}

		protected override void OnExpireTimeClose ()
		{
			// Expiry counts as one click: it moves to the next line and closes only if that passes
			// the last one.
			UpdateOrDestroyPopup ();
		}
		#endregion


		public override void OnPopupShowComplete()
		{
			_dialogShown = true;
			EnableUpdate();
		}


		public override void ManagedUpdate()
        {
            // Any left-button release advances the dialog wherever it lands, but only after the
            // show animation has finished.
            if (_dialogShown && Input.GetMouseButtonUp(0))
            {
				UpdateOrDestroyPopup();
            }
        }


        public void OnCloseAnimationComplete()
        {
			DestroyAndCleanUp();
        }
		
		
		private void UpdateOrDestroyPopup()
		{
			_lineIndex++;
			if (_lineIndex < _data.dialog.Length)
			{
				_text.text = _data.dialog[_lineIndex];
			}
			else
			{
				_animatorManager.SetParameter("bShow", false);
				if (_data.useSpotlight)
				{
					EventManager.TriggerEvent(ClickblockerHoleView.FADE_HOLE);
				}
				else 
				{
					BlockAllInput (false);
				}
				if (_data.useArrow) 
					EventManager.TriggerEvent ("destroyArrowEvent");
				DisableUpdate();
			}
		}


		private void BlockAllInput(bool block)
		{
			// The lobby view is blocked only when one exists, while the dashboard is told through
			// an event either way.
			if (LobbyView.Instance != null) 
			{
				LobbyView.Instance.BlockInput(block);
			}
			EventManager.TriggerEvent("dashboardBlockInput", block);
		}


		private void SpawnArrow()
		{
			if (UIBobbingArrowData.ArrowDataAvailable(_data.popupId))
			{
				UIBobbingArrowData.SpawnArrows(_data.popupId, _arrow, _data.adjustArrowForScreenSize, Vector3.zero);
			}
		}


		private void DestroyAndCleanUp()
		{
			// Leaving the max-level tutorial resumes auto spin and ends the dashboard's first-time
			// max-level state.
			if (_data.popupId == MAX_LEVEL) 
			{
				EventManager.TriggerEvent ("slotGameResumeAutoSpin");
				BaseDashboardView.Instance.EndFirstTimeMaxLevel ();
			}

			_instance = null;
			Destroy(gameObject);
		}
	}
}
