using CYNOVIA.FTUE;
using CYNOVIA.ProcessManagement;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI.Lobby;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
	public class ClickblockerHoleView : ManagedMonoBehaviour
	{
		#region events
		public const string DISABLE_CLICKTHROUGH_HOLES = "disableClickthroughHoles";
		public const string FADE_HOLE = "fadeHole";
		public const string USE_HOLE = "useHole";
		public const string SLOT_TILES_CREATED = "slotTileCreated";
        public const string SET_TAB_SPOTLIGHT_SIZE = "setTabSpotlightSize";
		#endregion

		#region animator params
		public const string AP_SHOW_HOLE = "bHole";
        public const string AP_SPOTLIGHT_ON = "bOn";
        #endregion

		private const float ARROW_X_OFFSET = 100;
        private const float QUEST_LOG_TAB_OFFSET = 50;

        [SerializeField] private Camera _camera;
		[SerializeField] private Animator _animator;
		[SerializeField] private CanvasScaler _canvasScaler;
		[SerializeField] private GameObject _clickBlockerHoleSlot;
		[SerializeField] private GameObject _clickBlockerHoleSpin;
		[SerializeField] private GameObject _clickBlockerHoleQuest;
		[SerializeField] private GameObject _clickBlockerHoleTask;
		[SerializeField] private GameObject _clickBlockerHoleChallengeManager;
		[SerializeField] private GameObject _clickBlockerHoleQuestIntro;
        [SerializeField] private GameObject _clickBlockerHoleDiamondMode;
		[SerializeField] private GameObject _clickBlockerHoleIncome;
		[SerializeField] private GameObject _clickBlockerHoleIncomeCollect;

        private AnimatorManager _animatorManager;
		private bool _ignore = false;
        private Vector3 _arrowPosition;
        private static GameObject _currentHole;
		private bool _waitingForSlotTiles = false;
		private bool _spotlightShown;
        private QuestLogPopup.QuestLogTab _questLogTab;


		/// <summary>
		/// Gets the current hole.
		/// </summary>
		/// <value>The current hole.</value>
		public static GameObject CurrentHole
		{
			get { return _currentHole; }
		}


		#region start/stop
		protected override void OnManagedEnable()
		{
			_animatorManager = new AnimatorManager(_animator);

			EventManager.StartListening(DISABLE_CLICKTHROUGH_HOLES, DisableClickthroughHole);
			EventManager.StartListening(FADE_HOLE, FadeHole);
			EventManager.StartListening(USE_HOLE, ShowHole);
			EventManager.StartListening(SLOT_TILES_CREATED, OnSlotTilesCreated);
            EventManager.StartListening(SET_TAB_SPOTLIGHT_SIZE, OnDetermineQuestLogTabSize);

			if (_spotlightShown) 
			{
				_animatorManager.SetParameter(AP_SPOTLIGHT_ON, true);
				OnHoleSpawnComplete();
			}
		}

		protected override void OnManagedDisable()
		{
			EventManager.StopListening(DISABLE_CLICKTHROUGH_HOLES, DisableClickthroughHole);
			EventManager.StopListening(FADE_HOLE, FadeHole);
			EventManager.StopListening(USE_HOLE, ShowHole);
			EventManager.StopListening(SLOT_TILES_CREATED, OnSlotTilesCreated);
            EventManager.StopListening(SET_TAB_SPOTLIGHT_SIZE, OnDetermineQuestLogTabSize);

			if (_spotlightShown) 
			{
				_animatorManager.SetParameter(AP_SPOTLIGHT_ON, false);
			}
		}

		private void ShowHole()
		{
			DetermineHoleType();
			_animatorManager.SetParameter(AP_SHOW_HOLE, true);
			_spotlightShown = true;
		}
		#endregion

		private void DetermineHoleType()
		{
			if (FTUEManager.IsActive && !FTUEManager.IsCurrentStageFinished) 
			{
				switch (FTUEManager.CurrentStage.ftueFlag)
				{
				case FTUEFlag.FTUE_EnterSlot:
					_currentHole = _clickBlockerHoleSlot;
					DetermineSlotPosition();
					break;
				case FTUEFlag.FTUE_FirstSpin:
					_currentHole = _clickBlockerHoleSpin;
					break;
				case FTUEFlag.FTUE_ReachLevelTwo:
					_currentHole = _clickBlockerHoleChallengeManager;
					break;
				case FTUEFlag.FTUE_GoToQuest_One:
                    _questLogTab = QuestLogPopup.QuestLogTab.QUESTS;
                    EventManager.TriggerEvent("getTabSize", _questLogTab);
					break;
				case FTUEFlag.FTUE_CompleteFirstQuest:
					_currentHole = _clickBlockerHoleQuest;
					break;
				case FTUEFlag.FTUE_CompleteFirstTask:
					_currentHole = _clickBlockerHoleChallengeManager;
					break;
				case FTUEFlag.FTUE_GoToIncome:
					_currentHole = _clickBlockerHoleIncome;
					break;
				case FTUEFlag.FTUE_CollectIncome:
					_currentHole = _clickBlockerHoleIncomeCollect;
					break;
				case FTUEFlag.FTUE_GoToTaskManager:
					_currentHole = _clickBlockerHoleChallengeManager;
					break;
				// for pre generic tutorial state ftue stages
				default:
					_ignore = true;
					break;
				}
			}
		}

		private void DetermineSlotPosition()
		{
			BoardTileView firstSlotTile = LobbyView.Instance.GetFirstSlotTile();
			SlotMachineView slotMachineView = firstSlotTile.GetComponentInChildren<SlotMachineView>();
			if (slotMachineView == null) 
			{
				_waitingForSlotTiles = true;
				return;
			}
			Vector3 uiPostion = slotMachineView.WorldCamera.WorldToViewportPoint(slotMachineView.SlotIcon.transform.position);
			Vector3 newWorldPosition = _camera.ViewportToWorldPoint(uiPostion);
			RectTransform rectTransform = _currentHole.GetComponent<RectTransform>();

			rectTransform.anchoredPosition = new Vector2(newWorldPosition.x, newWorldPosition.y);
			_arrowPosition = new Vector3(newWorldPosition.x + ((rectTransform.sizeDelta.x / 2) + ARROW_X_OFFSET), newWorldPosition.y, 0);
		}

        private void OnDetermineQuestLogTabSize(object[] paramList)
        {
            float tabHeight = (float)paramList[0];
            float tabYPosition = (float)paramList[1];
            bool hasPrestigeQuest = (bool)paramList[2];
            
            if (_questLogTab == QuestLogPopup.QuestLogTab.CHALLENGES)
            {
                SetSpotlightTabSize(_clickBlockerHoleTask, tabHeight, tabYPosition, hasPrestigeQuest);
            }
            else
            {
                SetSpotlightTabSize(_clickBlockerHoleQuestIntro, tabHeight, tabYPosition, hasPrestigeQuest);
            }

        }

        private void SetSpotlightTabSize(GameObject spotLight, float tabHeight, float tabYPosition, bool hasPrestigeQuest)
        {
            RectTransform rectTransform = spotLight.GetComponent<RectTransform>();
            float yPosition = tabYPosition - tabHeight/2;
            yPosition = hasPrestigeQuest ? yPosition: yPosition + QUEST_LOG_TAB_OFFSET;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, tabHeight + QUEST_LOG_TAB_OFFSET);
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, yPosition);
            _currentHole = spotLight;
            float xPosition = _currentHole.transform.position.x + ((rectTransform.sizeDelta.x / 2) + ARROW_X_OFFSET);
            float yPos = _currentHole.transform.position.y;

            Vector2 position = new Vector2(xPosition, yPos);
            Vector3 rotation = new Vector3(0, 0, -90);

            UpdateArrowData(position, rotation, true);
        }

        private void UpdateArrowData(Vector2 position, Vector3 rotation, bool canvasMatchHeight)
        {
            ArrowData arrowData = new ArrowData(position, rotation, canvasMatchHeight);
            UIBobbingArrowData.AddArrowData(FTUEAsset.FtueFlagToString(FTUEManager.CurrentStage.ftueFlag), arrowData);
        }


		#region event callbacks
		private void DisableClickthroughHole()
		{
			if (_currentHole != null)
			{
				_currentHole.SetActive(false);
			}
		}

		private void FadeHole()
		{
			_animatorManager.SetParameter(AP_SHOW_HOLE, false);
		}

		private void OnSlotTilesCreated()
		{
			if (_waitingForSlotTiles)
			{
				_waitingForSlotTiles = false;
				DetermineSlotPosition();
				OnHoleSpawn();
			}
		}
		#endregion

		public void OnClick()
		{
			// make FTUE FTUEDialoguePopup to auto progress the FTUE stage
			if (FTUEDialoguePopup.IsActive)
			{
				FTUEDialoguePopup.Instance.OnClick();
			}
		}

		public void OnHoleSpawn()
		{
			if (FTUEManager.CurrentStage != null && !_waitingForSlotTiles)
			{
				if (FTUEManager.CurrentStage.useModalFadeIn)
				{
					EventManager.TriggerEvent("fadeIn");
				}
				if (_currentHole != null)
				{
					_currentHole.SetActive(true);
				}
			}
			else if (!FTUEManager.IsActive && _currentHole != null)
			{
				_currentHole.SetActive(true);
			}
		}

		public void OnHoleSpawnComplete()
		{
			if (!_ignore)
			{
				if (FTUEManager.IsActive)
				{
					if (!FTUEManager.IsCurrentStage(FTUEFlag.FTUE_SelectFirstTask, FTUEFlag.FTUE_EndFTUE))
					{
						if (FTUEManager.CurrentStage.useArrow)
						{
							EventManager.TriggerEvent(FTUEDialoguePopup.SPAWN_ARROW, _arrowPosition);
						}
						EventManager.TriggerEvent(FTUEDialoguePopup.SHOW_POPUP);
					}
				}
                else if (GenericTutorialPopup.IsActive && GenericTutorialPopup.Instance.GenericTutorialPopupData.useArrow)
				{
					EventManager.TriggerEvent(GenericTutorialPopup.SPAWN_ARROW);
				}
			}
		}
	}
}
