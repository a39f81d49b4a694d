/*
 * Runs a three-tab popup for tasks (challenges), quests and prestige quests. It builds view items
 * from the challenge and quest models, waits for their asynchronous loads, then reveals them, and
 * sends select, claim, view and complete requests to the server. Each created view raises
 * _pendingResourceLoads, and the view's OnResourceLoadCompleted callback lowers it; while the
 * count is above zero, closing and tab switching are refused. Completing a task starts a server
 * claim and a slide animation side by side, and the list is rebuilt only when both report back.
 * BlockTaskSelection gates most input and also sets dashboard input blocking, and FTUE stage
 * checks change the close, tab and slot-loading paths.
 */
using CYNOVIA.AssetBundles;
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.LoadingManagement;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.StateMachine;
using CYNOVIA.ToasterManagement;
using CYNOVIA.UI.Lobby;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using SyneMex.ServerComs.Models;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
    public class QuestLogPopup : Popup
    {
        /// <summary>
        /// Drives the bucks count-up, which needs two signals: the fly effect finishing
        /// (COUNT_UP_BUCKS) and a player model update. The first signal moves QUEUED to READY and
        /// the second starts the count, so the order in which they arrive does not matter. ACTIVE
        /// animates in ManagedUpdate and returns to DISABLED when the count ends.
        /// </summary>
        public enum CoinCountState
        {
            DISABLED,
            QUEUED,
            READY,
            ACTIVE,
        }

        /// <summary>
        /// Cast to int, these values index _tabTitles, _tabObjects and _tabAnimMangers, and the int
        /// passed in from tab buttons. Their order must match those arrays and the add order in
        /// PopupAwake (task, quest, prestige).
        /// </summary>
        public enum QuestLogTab
        {
            CHALLENGES,
            QUESTS,
            PRESTIGE,
        }

        public const string FTUE_LOAD_SLOT = "ftueLoadSlot";

        /// <summary>
        /// Set as the fly effect's OnCompleteEvent in ShowCoinCollectEffect, so it fires when the
        /// bucks arrive, and is handled by OnChallengeCompleteBucks.
        /// </summary>
        public const string COUNT_UP_BUCKS = "questLogCountUpBucks";
        public const string ENABLE_NEW_TASK_BUTTON = "enableNewTaskButton";
        public const string SIMULATE_QUEST_TAB_PRESS = "simulateQuestTabPress";
        public const string SIMULATE_TASK_TAB_PRESS = "simulateTaskTabPress";
        public const string QUEST_COMPLETION_SENT = "questCompleteSent";

        public const string BUNDLE_DATA_LOADER_ID = "questBundleDataLoader";
        public const string BUNDLE_LOADER_ID = "questBundleLoader";
            
        /// <summary>
        /// CreateQuestButtons compares each quest set's type against this to split prestige sets
        /// from normal ones.
        /// </summary>
        public const string TYPE_PRESTIGE = "prestige";

        public const string GET_TAB_SIZE = "getTabSize";

        /// <summary>
        /// Animator parameter names, where the b and t prefixes match the bool and trigger setters
        /// they are passed to.
        /// </summary>
        protected const string AP_TAB_ACTIVE = "bTabActive";

        protected const string AP_NO_QUESTS = "bNoQuests";
        protected const string AP_NO_PRESTIGE = "bNoPrestige";
        protected const string AP_ADD_COINS = "tAddCoins";
        protected const string AP_ADD_BUCKS = "tAddBucks";

        /// <summary>
        /// Static so that a claimed quest set survives destroying and reopening the popup. A value
        /// of -1 means no claim is pending, and CreateQuestButtons shows a completed item for the
        /// matching set.
        /// </summary>
        private static int _completedQuestSetId = -1;
        private static int _completedQuestWorldId = -1;

        /// <summary>
        /// Rebuilt in PopupAwake in tab order, task, quest, prestige, so that index i matches
        /// _tabObjects[i].
        /// </summary>
        [SerializeField]
        protected List<AnimatorManager> _tabAnimMangers = new List<AnimatorManager>();

        [SerializeField]
        public GameObject _prestigeTab;
        [SerializeField]
        public string[] _tabTitles;
        [Space(10)]
        [Header("Animator Managers")]
        [SerializeField] protected Animator _taskTabAnimator;
        /// <summary>
        /// Each AnimatorManager wraps the serialized Animator above it and is created in
        /// PopupAwake, so it is null before Awake.
        /// </summary>
        protected AnimatorManager _taskTabAnimatorManager;
        [SerializeField] protected Animator _questTabAnimator;
        protected AnimatorManager _questTabAnimatorManager;
        [SerializeField] protected Animator _prestigeTabAnimator;
        protected AnimatorManager _prestigeTabAnimatorManager;


        [SerializeField] protected Animator _currencyAnimator;
        protected AnimatorManager _currencyAnimatorManager;

        [SerializeField] protected Animator _questLogAnimator;
        protected AnimatorManager _questLogAnimatorManager;


        [Space(10)]
        [Header("Misc Objects")]
        [SerializeField]
        public GameObject[] _tabObjects;

        [SerializeField] protected GameObject _taskTab;
        [SerializeField] protected GameObject _questTab;

        [SerializeField] protected TmpCreditsTextFormatter _coinsText;
        [SerializeField] protected TmpCreditsTextFormatter _monopolyBucksText;

        [SerializeField] protected TextMeshProUGUI _tabTitleText;

        [SerializeField] protected RectTransform _challengeList;
        [SerializeField] protected ChallengeView _challengePrefab;

        [SerializeField] protected RectTransform _questList;
        [SerializeField] protected QuestView _questPrefab;

        [SerializeField] protected RectTransform _prestigeQuestList;
        [SerializeField] protected QuestView _eventQuestPrefab;

        [SerializeField] protected Button _newTaskButton;
        [SerializeField] protected GameObject _getNewTasksCoin;
        [SerializeField] protected TmpCreditsTextFormatter _getNewTasksCostText;

        [SerializeField] protected Transform _bucksDestination;

        [SerializeField] protected VerticalLayoutGroup _challengeGroup;

        [SerializeField] protected Transform[] _challengeLocations;

        /// <summary>
        /// Length in seconds of the bucks count-up in ManagedUpdate.
        /// </summary>
        [SerializeField] protected float _displayUpdateTime;
        /// <summary>
        /// Length in seconds of the task slide after a completed task is removed.
        /// </summary>
        [SerializeField] protected float _taskSlideTime;
        /// <summary>
        /// Maps linear slide progress from 0 to 1 to the eased lerp factor.
        /// </summary>
        [SerializeField] protected AnimationCurve _slideEasingCurve;

        /// <summary>
        /// Delay in seconds passed to Invoke before GoToActiveTaskSlot runs.
        /// </summary>
        [SerializeField] protected float _goDelay;

        /// <summary>
        /// Set by ShowButtons. Until it is true, ShowTab does not skip the tab that is already
        /// active, which lets the first ShowTab(_activeTab) in OnResourcesLoaded build the list.
        /// </summary>
        protected bool _initializedTabs;

        // After initialization
        protected QuestLogTab _activeTab;
        /// <summary>
        /// List order is display order: featured tasks are inserted at the front, the same as their
        /// sibling index.
        /// </summary>
        protected List<ChallengeView> _challengeItems = new List<ChallengeView>();
        /// Holder for quest items
        protected List<QuestView> _questItems = new List<QuestView>();

        /// <summary>
        /// Slot the popup was opened from, taken from popup parameter 0. GoToSlot compares it with
        /// a task's slot to decide whether a slot load is needed.
        /// </summary>
        protected int _slotId;
        protected bool _slotLoading;

        protected bool _blockTaskSelection;
        /// <summary>
        /// The setter always disables the new task button while blocked. It mirrors the value to
        /// dashboardBlockInput unless FTUE is active and its stage can override blocking but is not
        /// yet finished; then dashboard input is left as the FTUE set it. The field is stored last.
        /// </summary>
        public bool BlockTaskSelection
        {
            get { return _blockTaskSelection; }
            set
            {
                _newTaskButton.enabled = !value;
                if (FTUEManager.IsActive)
                {
                    if (!FTUEManager.CurrentStage.ftueEvent.CanOverrideBlockTaskSelection)
                    {
                        EventManager.TriggerEvent("dashboardBlockInput", value);
                    }
                    else if (FTUEManager.IsCurrentStageFinished)
                    {
                        EventManager.TriggerEvent("dashboardBlockInput", value);
                    }
                }
                else
                {
                    EventManager.TriggerEvent("dashboardBlockInput", value);
                }
                _blockTaskSelection = value;
            }
        }

        /// <summary>
        /// Count of views created but not yet reported loaded. CreateTaskButton, CreateQuestButton
        /// and CreateCompleteQuestButton raise it, and OnResourceLoadCompleted lowers it.
        /// </summary>
        protected int _pendingResourceLoads;
        /// <summary>
        /// Index of the next task view to spawn in the one-at-a-time reveal; -1 stops
        /// OnShowNextItem from chaining.
        /// </summary>
        protected int _nextChallengeDisplayIndex;

        /// <summary>
        /// When set, the load that brings _pendingResourceLoads to zero calls ShowButtons.
        /// </summary>
        protected bool _showButtonsOnLoad;
        protected bool _goToSlotOnTaskSelection;

        protected bool _completeQuestOnTaskSelection;

        /// <summary>
        /// When set, OnCloseAnimationComplete activates the dialog event instead of unblocking
        /// dashboard input.
        /// </summary>
        protected bool _dialogOnExit;

        /// <summary>
        /// Slot held back while the FTUE flag is being set; OnFTUELoadSlot loads it later.
        /// </summary>
        protected int _taskSlotId;
        protected bool _settingFTUEFlag;

        /// <summary>
        /// Bucks value the count-up starts from. It stays fixed during a count, so each frame
        /// interpolates from the same start.
        /// </summary>
        protected int _displayedBucks;

        /// <summary>
        /// Join flags for task completion: OnTasksCompleted runs only after both the server claim
        /// and the slide have finished, in either order.
        /// </summary>
        protected bool _claimComplete;
        protected bool _slidingComplete;

        protected CoinCountState _coinCountState;

        private float _displayUpdateTimer;
        private string _completeTaskId;
        private bool _tasksSliding;
        private float _taskSlideTimer;
        private bool _exitLoadingSlot;
        private bool _taskComplete;
        private bool _dropQuestRewardUpdate;
        /// <summary>
        /// True from CreateTaskButtons until OnShowNextItem steps past the last item. While it is
        /// set, ShowTab and the reroll button are refused so the reveal chain is not torn down
        /// mid-spawn.
        /// </summary>
        private bool _makingTaskButtons;

        /// <summary>
        /// Set when the show animation completes; the reroll button does nothing before that.
        /// </summary>
        protected bool _viewOpened;

        /// <summary>
        /// Task views moving during the current slide, each with its recorded start position and
        /// target slot.
        /// </summary>
        private List<ChallengeView> _toBeSlided = new List<ChallengeView>();

        /// <summary>
        /// Deep copy of the quest being claimed, so the completed item still shows it after the
        /// quest model moves on.
        /// </summary>
        private static QuestDataModel _completedQuestDataModel;

        /// <summary>
        /// Id of the active challenge when resources loaded. Close and go-to-slot compare against
        /// it to decide whether the server must be told of a new selection.
        /// </summary>
        private string _originalActiveTask;
        /// <summary>
        /// Number of newly spawned tasks whose show animation has not yet reported; selection stays
        /// blocked until it reaches zero.
        /// </summary>
        private int _tasksToReplace;
        public int SlotId
        {
            get { return _slotId; }
        }

        private LoadingTracker _dataTracker;
        private LoadingTracker _bundleTracker;

        /// <summary>
        /// True only for the first TriggerFtueEvent after the show animation, because
        /// TriggerFtueEvent clears it every time.
        /// </summary>
        private bool _onPopupShow;
        /// <summary>
        /// Lets OnCloseButton close while an FTUE stage is unfinished, and is set only by
        /// FTUECloseButton.
        /// </summary>
        private bool _ftueOverrideCloseButton;
        /// <summary>
        /// Counts shown task animations during some FTUE stages; every third one spawns an arrow.
        /// </summary>
        private int _taskShown;

        public static int CompletedQuestSet
        {
            get { return _completedQuestSetId; }
        }

        public static int CompletedQuestWorldId
        {
            get { return _completedQuestWorldId; }
        }

        /// <summary>
        /// Clears the pending quest claim so the next popup builds normal quest items.
        /// _completedQuestWorldId is not reset here.
        /// </summary>
        public static void Reset()
        {
            _completedQuestSetId = -1;
            _completedQuestDataModel = null;
        }

        /// <summary>
        /// The tab managers must exist before OnPlayerModelUpdated runs, because that call reaches
        /// OnAlertsUpdated, which sets parameters on them. The add order fixes the index mapping
        /// used by ShowTab.
        /// </summary>
        protected override void PopupAwake()
        {

            _tabAnimMangers.Clear();
            _taskTabAnimatorManager = new AnimatorManager(_taskTabAnimator);
            _tabAnimMangers.Add(_taskTabAnimatorManager);
            _questTabAnimatorManager = new AnimatorManager(_questTabAnimator);
            _tabAnimMangers.Add(_questTabAnimatorManager);
            _prestigeTabAnimatorManager = new AnimatorManager(_prestigeTabAnimator);
            _tabAnimMangers.Add(_prestigeTabAnimatorManager);

            _currencyAnimatorManager = new AnimatorManager(_currencyAnimator);
            _questLogAnimatorManager = new AnimatorManager(_questLogAnimator);
            OnPlayerModelUpdated();
            UpdateRerollCosts();

            // Default tab unless the popup parameters supply one.
            _activeTab = QuestLogTab.CHALLENGES;
        }

        /// <summary>
        /// Parameter 0 is an int slot id and parameter 1 a QuestLogTab. Each is read only if
        /// present, and a value of the wrong boxed type throws on the cast.
        /// </summary>
        protected override void SetPopupParams(object[] paramList)
        {
            if (paramList != null)
            {
                if (paramList.Length > 0)
                {
                    _slotId = (int)paramList[0];
                }
                if (paramList.Length > 1)
                {
                    _activeTab = (QuestLogTab)paramList[1];
                }
            }
        }

        /// <summary>
        /// Model and event listeners live only while the popup is enabled. The FTUE-only listeners
        /// are registered only when FTUE is active at enable time, and OnPopupDisable removes them
        /// under the same check.
        /// </summary>
        protected override void OnPopupEnable()
        {

            BaseModel<PlayerModel>.Instance.AddListener(OnPlayerModelUpdated);
            BaseModel<QuestModel>.Instance.AddListener(OnQuestModelUpdated);
            BaseModel<QuestCompleteModel>.Instance.AddListener(OnQuestCompletelModelUpdated);

            EventManager.StartListening(COUNT_UP_BUCKS, OnChallengeCompleteBucks);
            EventManager.StartListening("backButtonPressed", OnBackButton);
            EventManager.StartListening(SIMULATE_QUEST_TAB_PRESS, OnSimulateQuestTabPress);
            EventManager.StartListening(SIMULATE_TASK_TAB_PRESS, OnSimulateTaskTabPress);
            EventManager.StartListening("dialogBuildingReplaceCompleteEvent", OnBuildingsReplaced);
            EventManager.StartListening(GET_TAB_SIZE, OnGetTabSize);
            if (FTUEManager.IsActive)
            {
                EventManager.StartListening(ENABLE_NEW_TASK_BUTTON, EnableNewTaskButton);
                EventManager.StartListening(FTUE_LOAD_SLOT, OnFTUELoadSlot);
                EventManager.TriggerEvent("updateRenderingOrder");
            }

        }

        protected override void OnPopupDisable()
        {

            BaseModel<PlayerModel>.Instance.RemoveListener(OnPlayerModelUpdated);
            BaseModel<QuestModel>.Instance.RemoveListener(OnQuestModelUpdated);
            BaseModel<QuestCompleteModel>.Instance.RemoveListener(OnQuestCompletelModelUpdated);

            EventManager.StopListening(COUNT_UP_BUCKS, OnChallengeCompleteBucks);
            EventManager.StopListening("backButtonPressed", OnBackButton);
            EventManager.StopListening(SIMULATE_QUEST_TAB_PRESS, OnSimulateQuestTabPress);
            EventManager.StopListening(SIMULATE_TASK_TAB_PRESS, OnSimulateTaskTabPress);
            EventManager.StopListening("dialogBuildingReplaceCompleteEvent", OnBuildingsReplaced);
            EventManager.StopListening(GET_TAB_SIZE, OnGetTabSize);
            if (FTUEManager.IsActive)
            {
                EventManager.StopListening(ENABLE_NEW_TASK_BUTTON, EnableNewTaskButton);
                EventManager.StopListening(FTUE_LOAD_SLOT, OnFTUELoadSlot);
            }

        }

        /// <summary>
        /// Selection is unblocked unless a claimed quest set is pending and the quests tab opens,
        /// since that completed item must finish first, or FTUE is active. The active task is
        /// recorded for later comparison. ShowTab is called with showButtons false, so the items
        /// are built but stay hidden until ShowItems runs, and then the popup animates in.
        /// </summary>
        protected override void OnResourcesLoaded()
        {
            Stat.ChallengePopup();
            if (_completedQuestSetId < 1 || _activeTab != QuestLogTab.QUESTS)
            {
                if (!FTUEManager.IsActive)
                {
                    BlockTaskSelection = false;
                }
            }

            OnAlertsUpdated();
            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();
            _originalActiveTask = activeChallenge == null ? null : activeChallenge.id;
            ShowTab(_activeTab, false);

            _questLogAnimatorManager.SetParameter("bShow", true);
        }

        #region Task Creation
        /// Creates the task buttons from the feature sorted challenge list.
        protected void CreateTaskButtons()
        {
            if (_challengeItems.Count > 0)
            {
                ClearTaskButtons();
            }
            // build the list of tasks
            ChallengeDataModel[] tasks = BaseModel<ChallengeInfoModel>.Instance.featureSortedChallenges;

            // Create the task buttons
            foreach (ChallengeDataModel task in tasks)
            {
                // Set inside the loop, so an empty task list leaves _makingTaskButtons false and
                // does not lock tab switching.
                _makingTaskButtons = true;
                CreateTaskButton(task);
            }
        }

        /// <summary>
        /// By default only the first item spawns, and each later call to OnShowNextItem spawns the
        /// next. showAll spawns every item at once and sets the index to -1 so the chain does
        /// nothing.
        /// </summary>
        protected void ShowTaskButtons(bool showAll = false)
        {
            if (_challengeItems.Count > 0)
            {
                if (showAll)
                {
                    _nextChallengeDisplayIndex = -1;
                    foreach (ChallengeView view in _challengeItems)
                    {
                        view.DisplaySpawn();
                    }
                }
                else
                {
                    _challengeItems[0].DisplaySpawn();
                    _nextChallengeDisplayIndex = 1;
                }
            }
        }

        /// <summary>
        /// Quest items only refresh their data, because they have no staged spawn.
        /// </summary>
        protected void ShowQuestButtons()
        {

            foreach (QuestView view in _questItems)
            {
                view.RefreshData();
            }

        }
        #endregion

        #region Quest Creation
        /// <summary>
        /// Rebuilds quest items for the normal or prestige list and sets the empty-list animator
        /// flag for the tab being built. It returns early, leaving that flag unchanged, when the
        /// model has no quest sets.
        /// </summary>
        protected void CreateQuestButtons(bool prestige = false)
        {
            if (_questItems.Count > 0)
            {
                ClearQuestButtons();
            }

            if (BaseModel<QuestModel>.Instance.questSets == null)
            {
                return;
            }

            bool noActiveQuests = true;

            // build the list of quests
            foreach (QuestSetDataModel questSet in BaseModel<QuestModel>.Instance.questSets)
            {

                // == binds tighter than !=, so this reads (type == "prestige") != prestige and
                // skips sets of the other kind. For example, with prestige false a set typed
                // "prestige" gives true != false and is skipped.
                if (questSet.type == TYPE_PRESTIGE != prestige)
                {
                    continue;
                }

                // The claimed set shows the stored copy instead of its current quest, and
                // selection stays blocked until OnQuestCompleteShown.
                if (questSet.id == _completedQuestSetId)
                {
                    noActiveQuests = false;
                    BlockTaskSelection = true;
                    CreateCompleteQuestButton(prestige);
                }
                else
                {
                    if (questSet.noCurrentQuest)
                    {
                        continue;
                    }


                    // Sets whose current quest is missing or has no name are skipped and do not
                    // count as active.
                    if (questSet.currentQuest != null && questSet.currentQuest.questName != null)
                    {
                        noActiveQuests = false;
                        // Unviewed quests are reported to the server, and its reply marks the
                        // local quests viewed.
                        if (!questSet.currentQuest.viewed)
                        {
                            RequestQuestViewed(questSet.id);
                        }
                        CreateQuestButton(questSet.id, questSet.currentQuest , prestige);
                    }

                }
            }

            if (prestige)
            {
                _questLogAnimatorManager.SetParameter(AP_NO_PRESTIGE, noActiveQuests);
            }
            else
            {
                _questLogAnimatorManager.SetParameter(AP_NO_QUESTS, noActiveQuests);
            }

        }
        #endregion

        #region Pop Up Item Management
        /// <summary>
        /// Updates the task reroll buttons based on cost.
        /// </summary>
        protected void UpdateRerollCosts()
        {
            // The button can be pressed when credits are at least the cost. A cost of 0 hides the
            // coin icon and shows "Free".
            _newTaskButton.interactable = BaseModel<PlayerModel>.Instance.credits >= BaseModel<ChallengeInfoModel>.Instance.rerollCost;

            if (BaseModel<ChallengeInfoModel>.Instance.rerollCost > 0)
            {
                _getNewTasksCoin.SetActive(true);
                _getNewTasksCostText.SetText(BaseModel<ChallengeInfoModel>.Instance.rerollCost);
            }
            else
            {
                _getNewTasksCoin.SetActive(false);
                _getNewTasksCostText.Text.SetText("Free");
            }
        }

        /// <summary>
        /// Clears out any task buttons that were displayed, for rebuilding after getting a new set
        /// </summary>
        protected void ClearTaskButtons()
        {
            // Destroy is deferred to the end of the frame, while the list is cleared right away,
            // so later code never sees the dying views.
            foreach (ChallengeView view in _challengeItems)
            {
                UnityEngine.Object.Destroy(view.gameObject);
            }
            _challengeItems.Clear();
        }

        /// <summary>
        /// Clears out any quest buttons that were displayed, for rebuilding after getting a new set
        /// </summary>
        protected void ClearQuestButtons()
        {
            foreach (QuestView view in _questItems)
            {
                UnityEngine.Object.Destroy(view.gameObject);
            }
            _questItems.Clear();
        }

        /// <summary>
        /// Refused while blocked, while loads are pending, or during an unfinished FTUE stage. If
        /// the active task changed since the popup opened, for example opened with A and B chosen
        /// locally, the selection of B is sent first with goToSlot off, so OnTaskSelectComplete
        /// performs the close.
        /// </summary>
        protected override void OnPopupCloseButtonClicked()
        {
            if (BlockTaskSelection || _pendingResourceLoads > 0)
            {
                return;
            }

            if (FTUEManager.IsActive && !FTUEManager.IsCurrentStageFinished)
            {
                return;
            }

            Stat.ChallengePopupCanceled();

            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();

            if (activeChallenge == null)
            {
                OnCloseButton();
            }
            else if (_originalActiveTask == null || activeChallenge.id != _originalActiveTask)
            {
                _goToSlotOnTaskSelection = false;
                BlockTaskSelection = true;
                RequestTaskSelect(activeChallenge.id);
            }
            else
            {
                OnCloseButton();
            }

        }

        /// <summary>
        /// _exitLoadingSlot is set on the go-to-slot and FTUE close paths.
        /// </summary>
        protected override void OnPopupSoundClose()
        {
            // if close is pressed during the slot loading process don't play the quest log close sound
            if (!_exitLoadingSlot)
            {
                SoundManager.PlayFromSoundBank("closeui");
            }
        }

        /// <summary>
        /// Turns the go and select buttons of every task view on or off together, such as while a
        /// selection request is in flight.
        /// </summary>
        public void EnableTasksButtons(bool enabled)
        {
            foreach (ChallengeView view in _challengeItems)
            {
                view.EnableGoButton(enabled);
                view.EnableSelectButton(enabled);
            }
        }
        #endregion

        #region Close
        /// <summary>
        /// Blocks input, fades the modal and starts the hide animation. OnCloseAnimationComplete
        /// does the teardown, and _slotLoading also refuses the close here.
        /// </summary>
        public void OnCloseButton()
        {
            if (BlockTaskSelection || _pendingResourceLoads > 0 || _slotLoading)
            {
                return;
            }

            if (!FTUEManager.IsActive || _ftueOverrideCloseButton || FTUEManager.IsCurrentStageFinished)
            {
                BlockTaskSelection = true;
                PopupManager.FadeModal();
                _questLogAnimatorManager.SetParameter("bShow", false);
            }
        }

        /// <summary>
        /// Destroy is deferred, so the refresh event below still fires from this instance.
        /// </summary>
        public void OnCloseAnimationComplete()
        {

            if (_dialogOnExit)
            {
                DialogManager.ActivateDialogEvent();
            }
            else
            {
                SyneMex.Events.EventManager.TriggerEvent("dashboardBlockInput", false);
            }
            ToasterManager.RemoveToaster("LoadingContentToasterData");
            Destroy(gameObject);

            EventManager.TriggerEvent("dashboardTaskReferesh");
        }
        #endregion

        #region Updates
        /// <summary>
        /// Advances the bucks count-up and the task slide. The update turns itself off once neither
        /// is running, and StartCoinCount and SlideTasks turn it back on.
        /// </summary>
        public override void ManagedUpdate()
        {

            #region Coin Count
            if (_coinCountState == CoinCountState.ACTIVE)
            {
                _displayUpdateTimer += Time.deltaTime;
                if (_displayUpdateTimer >= _displayUpdateTime)
                {
                    _monopolyBucksText.SetText(BaseModel<PlayerModel>.Instance.MonopolyBucks);
                    _displayedBucks = BaseModel<PlayerModel>.Instance.MonopolyBucks;
                    _coinCountState = CoinCountState.DISABLED;
                }
                else
                {
                    // Linear interpolation from _displayedBucks toward the model value. For
                    // example, displayed 100, model 200, timer 0.25 of 1.0 gives RoundToInt(0.25 ×
                    // 100) + 100 = 125.
                    float progress = _displayUpdateTimer / _displayUpdateTime;

                    if (_displayedBucks != BaseModel<PlayerModel>.Instance.MonopolyBucks)
                    {
                        int newBucks = Mathf.RoundToInt(progress * (BaseModel<PlayerModel>.Instance.MonopolyBucks - _displayedBucks)) + _displayedBucks;

                        _monopolyBucksText.SetText(newBucks);
                    }
                }
            }
            #endregion
            #region Task Slide
            if (_tasksSliding)
            {
                _taskSlideTimer += Time.deltaTime;

                // Snaps the views to their final slots so a frame that overshoots the slide time
                // does not leave them short.
                if (_taskSlideTimer >= _taskSlideTime)
                {

                    foreach (ChallengeView view in _toBeSlided)
                    {
                        view.transform.position = _challengeLocations[view.SlideToIndex].position;
                    }
                    OnSlidingCompleted();
                    _tasksSliding = false;
                    _toBeSlided.Clear();
                }
                else
                {
                    float progress = _taskSlideTimer / _taskSlideTime;

                    progress = _slideEasingCurve.Evaluate(progress);

                    foreach (ChallengeView view in _toBeSlided)
                    {
                        // StartPosition comes from RecordPreSlideData in SlideTasks, so each frame
                        // lerps from the same origin.
                        view.transform.position = Vector3.Lerp(view.StartPosition, _challengeLocations[view.SlideToIndex].position, progress);
                    }
                }
            }
            #endregion

            // Disabling here stops per-frame calls until EnableUpdate.
            if (_coinCountState != CoinCountState.ACTIVE && !_tasksSliding)
            {
                DisableUpdate();
            }
        }

        /// <summary>
        /// OnPopupShowComplete marks the view open and sends the first FTUE event with _onPopupShow
        /// true.
        /// </summary>
        public override void OnPopupShowComplete()
        {
            _onPopupShow = true;
            _viewOpened = true;
            TriggerFtueEvent();
        }
        #endregion

        #region Tab Management
        /// <summary>
        /// If views are still loading, showing is deferred to the last OnResourceLoadCompleted.
        /// </summary>
        public void ShowItems()
        {
            if (_pendingResourceLoads > 0)
            {
                _showButtonsOnLoad = true;
            }
            else
            {
                ShowButtons();
            }
        }

        /// <summary>
        /// Event-style overload; parameter 0 must be a boxed int tab index.
        /// </summary>
        public void ShowTab(object[] paramList)
        {
            int tabIndex = (int)paramList[0];
            ShowTab(tabIndex);

        }

        /// <summary>
        /// Button entry point. It applies the blocking, FTUE and same-tab checks before logging
        /// analytics and playing the click sound, so repeated clicks on the active tab log nothing,
        /// then hands over to the typed overload.
        /// </summary>
        public void ShowTab(int tabIndex)
        {

            if (BlockTaskSelection || _pendingResourceLoads > 0)
            {
                return;
            }

            if (FTUEManager.IsActive && !FTUEManager.CurrentStage.ftueEvent.CanShowTaskManagerTab)
            {
                return;
            }

            QuestLogTab selectedTab = (QuestLogTab)tabIndex;
            if (_activeTab == selectedTab && _initializedTabs)
            {
                return;
            }

            if (tabIndex == 0)
            {
                Stat.ChallengeClick("tasks");
            }
            else if (tabIndex == 1)
            {
                Stat.ChallengeClick("quests");
            }
            else if (tabIndex == 2)
            {
                Stat.ChallengeClick("special");
            }

            if (!FTUEManager.IsActive || FTUEManager.IsCurrentStageFinished)
            {
                PlayButtonClickSound();
            }

            ShowTab(selectedTab);

        }

        /// <summary>
        /// Also refused while the task reveal chain runs. Both item lists are cleared whatever the
        /// tab, because the previous tab may have held either kind.
        /// </summary>
        public void ShowTab(QuestLogTab selectedTab, bool showButtons = true)
        {

            if (BlockTaskSelection || _pendingResourceLoads > 0 || _makingTaskButtons)
            {
                return;
            }

            if (_activeTab == selectedTab && _initializedTabs)
            {
                return;
            }

            _activeTab = selectedTab;
            int tabIndex = (int)_activeTab;
            // hide the existing tabs
            ClearTaskButtons();
            ClearQuestButtons();

            // Logs when no title exists for the index.
            if (_tabTitles.Length <= tabIndex)
            {
                UnityEngine.Debug.LogError("Could not locate tab title for tab " + _activeTab.ToString() + " at index " + tabIndex);
            }
            _tabTitleText.SetText(_tabTitles[tabIndex]);

            // Indexes _tabAnimMangers by the same i, so there must be at least as many managers as
            // tab objects.
            for (int i = 0; i < _tabObjects.Length; i++)
            {
                if (i == tabIndex)
                {
                    _tabAnimMangers[i].SetParameter(AP_TAB_ACTIVE, true);
                    _tabObjects[i].SetActive(true);
                }
                else
                {
                    _tabAnimMangers[i].SetParameter(AP_TAB_ACTIVE, false);
                    _tabObjects[i].SetActive(false);
                }
            }

            // show the new tab
            if (showButtons)
            {
                // The flag makes the last view load call ShowButtons. If the tab creates no items,
                // no load completes and the flag stays set.
                _showButtonsOnLoad = true;
            }
            CreateButtons();
        }

        public void CreateButtons()
        {
            if (_activeTab == QuestLogTab.CHALLENGES)
            {
                CreateTaskButtons();
            }
            else if (_activeTab == QuestLogTab.QUESTS)
            {
                CreateQuestButtons();
            }
            else if (_activeTab == QuestLogTab.PRESTIGE)
            {
                CreateQuestButtons(true);
            }
        }

        /// <summary>
        /// Marks the tabs initialized, so later ShowTab calls for the same tab are skipped.
        /// </summary>
        public void ShowButtons()
        {
            if (_activeTab == QuestLogTab.CHALLENGES)
            {
                ShowTaskButtons();
            }
            else if (_activeTab == QuestLogTab.QUESTS)
            {
                ShowQuestButtons();
            }
            else if (_activeTab == QuestLogTab.PRESTIGE)
            {
                ShowQuestButtons();
            }
            _initializedTabs = true;
        }
        #endregion

        #region Task

        /// <summary>
        /// The pending count rises before the view starts loading, so the close and tab guards hold
        /// until it reports. Featured tasks go to sibling index 0 and list index 0, keeping
        /// hierarchy and list order the same. The name uses the index at creation time and is not
        /// updated after later inserts.
        /// </summary>
        public void CreateTaskButton(ChallengeDataModel taskData, bool playSpawnAnimation = false)
        {
            _pendingResourceLoads++;
            ChallengeView taskView = Instantiate(_challengePrefab, _challengeList);
            taskView.DisplayData(taskData.id, this, playSpawnAnimation);
            // If its a featured task move it to the top of the list
            if (!string.IsNullOrEmpty(taskData.featured))
            {
                RectTransform rect = taskView.transform as RectTransform;
                if (rect != null)
                {
                    rect.SetSiblingIndex(0);
                }
                _challengeItems.Insert(0, taskView);
            }
            else
            {
                _challengeItems.Add(taskView);
            }
            taskView.name = "ChallengeItem" + _challengeItems.IndexOf(taskView);
        }

        public void DisplayTaskSpawn(ChallengeView challengeView)
        {
            challengeView.DisplaySpawn();
        }

        /// <summary>
        /// This function gets called when the quests have all been flagged as viewed.
        /// </summary>
        public void OnQuestViewedComplete()
        {
            BaseModel<QuestModel>.Instance.MarkLocalQuestsViewed();
        }

        /// <summary>
        /// The prestige flag only picks the parent list, and both kinds use _questPrefab.
        /// </summary>
        public void CreateQuestButton(int questSetId, QuestDataModel questData , bool prestige)
        {

            Transform questListTransform = _questList;
            if (prestige)
            {
                questListTransform = _prestigeQuestList;
            }

            _pendingResourceLoads++;
            QuestView questView = Instantiate(_questPrefab, questListTransform);
            questView.DisplayData(questSetId, questData, this);
            _questItems.Add(questView);
        }

        /// <summary>
        /// Shows the stored deep copy from OnQuestClaim instead of live model data.
        /// </summary>
        public void CreateCompleteQuestButton(bool prestige)
        {

            Transform questListTransform = _questList;
            if (prestige)
            {
                questListTransform = _prestigeQuestList;
            }


            _pendingResourceLoads++;
            QuestView questView = Instantiate(_questPrefab , questListTransform);
            questView.DisplayCompleteData(_completedQuestDataModel ,this);
            _questItems.Add(questView);
        }

        /// <summary>
        /// Refused before the show animation ends, while blocked, or during the task reveal. If
        /// credits cover the reroll cost, selection is blocked and a further popup is added. The
        /// click sound plays even when the player cannot afford it.
        /// </summary>
        public void OnGetNewTasksButton()
        {

            if (!_viewOpened || BlockTaskSelection || _makingTaskButtons)
            {
                return;
            }

            Stat.ChallengeGetNewClicked();

            if (BaseModel<PlayerModel>.Instance.credits >= BaseModel<ChallengeInfoModel>.Instance.rerollCost)
            {
                BlockTaskSelection = true;
                PopupManager.AddPopup("QuestLogGetTasksData");
            }
            PlayButtonClickSound();
        }

        /// <summary>
        /// Three cases. A task blocked by its slot and in another slot shows a notice, closes and
        /// requests a cash-out. A task that is not active is either sent to the server at once
        /// (goToSlot) or only switched locally, leaving the server sync to the close path. An
        /// already active task with goToSlot goes straight to its slot if it was the original
        /// selection, or is sent to the server first.
        /// </summary>
        public void OnTaskSelected(string taskId, bool goToSlot, bool blockedBySlot)
        {

            if (_slotLoading || _settingFTUEFlag)
            {
                return;
            }

            _goToSlotOnTaskSelection = goToSlot;

            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();
            ChallengeDataModel selectedTask = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(taskId);

            if (blockedBySlot && selectedTask.slotId != _slotId)
            {
                GenericPopupUtil.AddGenericOneButtonPopup("UpdatePopupData", "Before You Go…", "You’ve made progress in this slot. Please check it before you go.", "OK", null  , true, true);
                OnCloseButton();
                EventManager.TriggerEvent("requestCashOut");
            }
            else if (activeChallenge == null || activeChallenge.id != taskId)
            {
                if (goToSlot)
                {
                    EnableTasksButtons(false);
                    BlockTaskSelection = true;
                    RequestTaskSelect(taskId);
                }
                else
                {
                    // A local switch flips the active flags on the status models directly, and
                    // RefreshAllTasks redraws the views from them.
                    ChallengeStatusDataModel selectedChallenge = BaseModel<ChallengeModel>.Instance.GetStatus(taskId);
                    if (activeChallenge != null)
                    {
                        activeChallenge.active = false;
                    }
                    selectedChallenge.active = true;
                    RefreshAllTasks();
                }
            }
            else if (goToSlot)
            {
                EnableTasksButtons(false);
                if (taskId == _originalActiveTask)
                {
                    BlockTaskSelection = true;
                    GoToSlot(taskId);
                }
                else
                {
                    BlockTaskSelection = true;
                    RequestTaskSelect(taskId);
                }
            }

        }

        /// <summary>
        /// Each new task's show animation counts down _tasksToReplace, and the last one unblocks
        /// selection. In the listed FTUE stages every third shown task spawns an arrow; for
        /// example, the 3rd and 6th calls fire it and reset the counter.
        /// </summary>
        public void OnTaskShowComplete()
        {
            if (_tasksToReplace > 0)
            {
                _tasksToReplace--;
                if (_tasksToReplace <= 0)
                {
                    TriggerFtueEvent();
                    BlockTaskSelection = false;
                }
            }
            if (FTUEManager.IsActive)
            {
                if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_ReachLevelTwo, FTUEFlag.FTUE_SelectFirstTask, FTUEFlag.FTUE_GoToTaskManager, FTUEFlag.FTUE_EndFTUE))
                {

                    _taskShown++;
                    if (_taskShown >= 3)
                    {
                        _taskShown = 0;
                        EventManager.TriggerEvent("spawnArrow");
                    }
                }
            }

        }

        /// <summary>
        /// Server reply to a task selection, which logs a start for the now active task.
        /// BlockTaskSelection is cleared before OnCloseButton because OnCloseButton returns early
        /// while blocked. Invoke finds GoToActiveTaskSlot by its name string.
        /// </summary>
        public void OnTaskSelectComplete()
        {

            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();

            if (activeChallenge != null)
            {
                ChallengeDataModel activeTaskData = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(activeChallenge.id);
                
                StatsManager.SetField("id", activeChallenge.id);
                if (string.IsNullOrEmpty(activeTaskData.featured))
                {
                    Stat.ChallengeStarted(activeTaskData.RewardAmount);
                }
                else
                {
                    Stat.FeaturedChallengeStarted(activeTaskData.RewardAmount);
                }
            }

            RefreshAllTasks();

            if (_goToSlotOnTaskSelection)
            {
                Invoke("GoToActiveTaskSlot"  , _goDelay);
            }
            else
            {
                BlockTaskSelection = false;
                OnCloseButton();
            }
        }

        /// <summary>
        /// Skipped while an FTUE flag is being set; OnFTUELoadSlot then takes over.
        /// </summary>
        public void GoToActiveTaskSlot()
        {
            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();

            if (activeChallenge == null || _settingFTUEFlag)
            {
                return;
            }

            GoToSlot(activeChallenge.id);
        }

        /// <summary>
        /// Undoes the blocking and button disabling done before the request so the player can try
        /// again.
        /// </summary>
        public void OnTaskSelectError(string error)
        {
            UnityEngine.Debug.LogError("An error occured sending Task Selection");
            BlockTaskSelection = false;
            EnableTasksButtons(true);
        }

        /// <summary>
        /// A task in another slot starts a slot load, unless the FTUE select-first-task stage is
        /// unfinished; then only the seen flag is set and the load waits for FTUE_LOAD_SLOT. After
        /// _slotLoading is set, the OnCloseButton call at the end returns early, so only the
        /// same-slot path actually starts the close.
        /// </summary>
        public void GoToSlot(string taskId)
        {

            ChallengeDataModel selectedTask = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(taskId);

            if (_slotId != selectedTask.slotId)
            {
                if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_SelectFirstTask , FTUEFlag.FTUE_EndFTUE) && !FTUEManager.IsCurrentStageFinished)
                {
                    _settingFTUEFlag = true;
                    _taskSlotId = selectedTask.slotId;
                    FTUEManager.SetSeenFlag();
                    return;
                }
                _slotLoading = true;
                SceneStateMachine.ChangeState(States.SlotLoadingState, selectedTask.slotId , StateMachine.State.SlotGameState.TASK_MANAGER);
            }
            // Marks the current unfinished FTUE stage as seen once, and the _settingFTUEFlag guard
            // keeps it from being set again.
            if (!FTUEManager.IsCurrentStageFinished && !_settingFTUEFlag)
            {
                _settingFTUEFlag = true;
                FTUEManager.SetSeenFlag();
            }

            if (!FTUEManager.IsActive || (FTUEManager.IsActive && !_settingFTUEFlag))
            {
                BlockTaskSelection = false;
                _exitLoadingSlot = true;
                OnCloseButton();
            }
        }

        public void RefreshAllTasks()
        {
            foreach (ChallengeView view in _challengeItems)
            {
                view.RefreshData();
            }
        }

        /// <summary>
        /// Join point for the slide; whichever of this and OnTaskClaimCompleted runs second calls
        /// OnTasksCompleted.
        /// </summary>
        public void OnSlidingCompleted()
        {
            _slidingComplete = true;
            if (_claimComplete)
            {
                OnTasksCompleted();
            }
        }

        public void OnTaskNotifyComplete()
        {
            _taskComplete = true;
        }

        /// <summary>
        /// Join point for the server claim, with an FTUE stat logged first during the
        /// complete-first-task stage.
        /// </summary>
        public void OnTaskClaimCompleted()
        {
            if (FTUEManager.IsActive && FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstTask))
            {
                Stat.FTUEStage(FTUEStat.FTUE_Stat_TaskCollectComplete);
            }
            _claimComplete = true;
            if (_slidingComplete)
            {
                OnTasksCompleted();
            }
        }

        public void OnTasksCompleted()
        {
            OnTasksReplaced();
        }

        /// <summary>
        /// Re-enables the layout group that was off during the slide, then removes views whose task
        /// is no longer in the challenge model. i-- keeps the loop from skipping the item that
        /// shifts into the removed slot; for example, removing index 1 of [A,B,C] moves C to 1, and
        /// it is checked next. New task ids are then spawned, with selection blocked until their
        /// shows are counted down.
        /// </summary>
        public void OnTasksReplaced(bool reportAbandoned = false)
        {

            _challengeGroup.enabled = true;

            BlockTaskSelection = true;

            for (int i = 0; i < _challengeItems.Count; i++)
            {
                ChallengeView view = _challengeItems[i];
                if (!BaseModel<ChallengeModel>.Instance.HasChallenge(view.TaskID))
                {
                    // report abandoned tasks to analytics
                    if (reportAbandoned)
                    {
                        StatsManager.SetField("id", view.TaskID);
                        if (view.Featured)
                        {
                            Stat.FeaturedChallengeAbandoned();
                        }
                        else
                        {
                            Stat.ChallengeAbandoned();
                        }
                    }
                    _challengeItems.Remove(view);
                    Destroy(view.gameObject);
                    i--;
                }
            }

            RefreshAllTasks();

            _tasksToReplace = 0;
            if (BaseModel<ChallengeInfoModel>.Instance.newChallengeIds.Length == 0)
            {
                EventManager.TriggerEvent("dashboardBlockInput", false);
                BlockTaskSelection = false;
            }
            else
            {
                foreach (string taskId in BaseModel<ChallengeInfoModel>.Instance.newChallengeIds)
                {
                    // -1 keeps OnShowNextItem from chaining, because each new view spawns with its
                    // own animation.
                    _nextChallengeDisplayIndex = -1;
                    _tasksToReplace++;
                    ChallengeDataModel taskData = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(taskId);
                    CreateTaskButton(taskData, true);
                    // report new task map to analytics
                    StatsManager.SetField("id", taskId);
                    if (string.IsNullOrEmpty(taskData.featured))
                    {
                        Stat.ChallengeRolled();
                    }
                    else
                    {
                        Stat.FeaturedChallengeRolled();
                    }
                }
            }

            UpdateRerollCosts();

            _taskComplete = false;

        }

        /// <summary>
        /// Logs analytics, disables the layout group so the manual slide positions are not
        /// overridden, and blocks input. It then launches the bucks fly effect, resets both join
        /// flags and sends the claim. The count-up is queued and waits for both the effect's end
        /// and the player model update.
        /// </summary>
        public void OnTaskCompleted(string taskId, Vector3 bucksStartPosition)
        {

            ChallengeDataModel taskData = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(taskId);
            ChallengeStatusDataModel statusData = BaseModel<ChallengeModel>.Instance.GetStatus(taskId);
            bool featured = !string.IsNullOrEmpty(taskData.featured);
            string taskType = featured ? "featured_task" : "normal_task";
            StatsManager.SetField("id", taskId);
            StatsManager.SetField("task_type", taskType);
            Stat.ChallengeCollect(taskData.RewardAmount, statusData.bet, statusData.spins);
            Stat.ChallengeCollectMonopolyBucks(taskData.RewardAmount);

            _challengeGroup.enabled = false;

            _completeTaskId = taskId;

            BlockTaskSelection = true;
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            // start the currency flying

            ShowCoinCollectEffect(bucksStartPosition);

            _slidingComplete = false;
            _claimComplete = false;

            // tell server about claim
            RequestTaskClaim();

            _coinCountState = CoinCountState.QUEUED;

        }

        /// <summary>
        /// If any incoming task is featured, the whole list is rebuilt, so the slide is skipped and
        /// marked complete straight away.
        /// </summary>
        public void OnFeaturedTaskComplete()
        {

            // loop to see if any of the new tasks are featured, in which case all tasks need to be replaced
            bool hasNewFeaturedTask = false;
            foreach (string taskId in BaseModel<ChallengeInfoModel>.Instance.newChallengeIds)
            {
                ChallengeDataModel newTaskData = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(taskId);

                if (!string.IsNullOrEmpty(newTaskData.featured))
                {
                    hasNewFeaturedTask = true;
                    break;
                }
            }

            if (hasNewFeaturedTask)
            {
                OnSlidingCompleted();
                return;
            }

            SlideTasks();
        }

        /// <summary>
        /// Every view after the completed one moves up one slot; views before it stay. For example,
        /// with the completed task at index 1 of four, items 2 and 3 record targets 1 and 2. If the
        /// completed id is not found, nothing moves, but the timer still runs and reports
        /// completion.
        /// </summary>
        public void SlideTasks()
        {

            // set up sliding items

            _toBeSlided.Clear();
            bool previousRetrieved = false;
            for (int i = 0; i < _challengeItems.Count; i++)
            {
                ChallengeView view = _challengeItems[i];

                if (view.TaskID == _completeTaskId)
                {
                    previousRetrieved = true;
                }
                else
                {
                    if (previousRetrieved)
                    {
                        if (i == 0)
                        {
                            view.RecordPreSlideData(i);
                        }
                        else
                        {
                            view.RecordPreSlideData(i - 1);
                        }
                        _toBeSlided.Add(view);
                    }

                }
            }

            _taskSlideTimer = 0;
            _tasksSliding = true;

            EnableUpdate();
        }

        /// <summary>
        /// Called once per finished spawn to reveal the next item. After the last one, the reveal
        /// is marked finished, which unlocks tab switching and reroll, and the FTUE is notified.
        /// </summary>
        public void OnShowNextItem()
        {
            if (_nextChallengeDisplayIndex < 0)
            {
                return;
            }

            if (_nextChallengeDisplayIndex < _challengeItems.Count)
            {
                _challengeItems[_nextChallengeDisplayIndex].DisplaySpawn();
                _nextChallengeDisplayIndex++;
            }
            else
            {
                _nextChallengeDisplayIndex = -1;
                _makingTaskButtons = false;
                TriggerFtueEvent();
            }

        }

        /// <summary>
        /// int.Parse throws on a non-numeric id. The world id is chosen in this order: a positive
        /// worldId, else the first entry of worldIds, else the player's current world. The quest is
        /// deep-copied and handed to QuestRewardPopup before the completion request is sent.
        /// </summary>
        public void OnQuestClaim(string questSetId)
        {
            if (_slotLoading)
            {
                return;
            }

            int questSet = int.Parse(questSetId);

            BlockTaskSelection = true;
            // find the actual dataset
            foreach (QuestSetDataModel questSetData in BaseModel<QuestModel>.Instance.questSets)
            {
                if (questSetData.currentQuest != null)
                {
                    if (questSetData.id == questSet)
                    {
                        _completedQuestSetId = questSetData.id;
                        if (questSetData.worldId > 0)
                        {
                            _completedQuestWorldId = questSetData.worldId;
                        }
                        else if (questSetData.worldIds.Length > 0)
                        {
                            _completedQuestWorldId = questSetData.worldIds[0];
                        }
                        else
                        {
                            _completedQuestWorldId = BaseModel<PlayerModel>.Instance.CurrentWorld;
                        }
                        _completedQuestDataModel = questSetData.currentQuest.DeepCopy();
                        QuestRewardPopup.CompletedQuestSetId = _completedQuestSetId;
                        QuestRewardPopup.CompletedQuestName = questSetData.currentQuest.questName;
                        QuestRewardPopup.CompletedQuestId = questSetData.currentQuest.name;
                        break;
                    }
                }
            }

            RequestCompleteQuest(questSetId);
        }

        /// <summary>
        /// Clears the pending claim and rebuilds the quest list from the live model.
        /// </summary>
        public void OnQuestCompleteShown()
        {
            _completedQuestSetId = -1;
            BlockTaskSelection = false;
            OnQuestModelUpdated();
            TriggerFtueEvent();
        }

        /// <summary>
        /// Restarts the count-up timer; the start value stays whatever _displayedBucks held.
        /// </summary>
        public void StartCoinCount()
        {
            _coinCountState = CoinCountState.ACTIVE;
            _displayUpdateTimer = 0;
            EnableUpdate();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Ignored during the FTUE and during slot loading; otherwise it follows the same checks as
        /// the close button.
        /// </summary>
        public void OnBackButton()
        {
            if (FTUEManager.IsActive || _slotLoading)
            {
                return;
            }

            OnPopupCloseButtonClicked();
        }

        /// <summary>
        /// Reply to a quest completion. If the active task changed from the original, that
        /// selection is sent to the server and input stays blocked until its reply.
        /// </summary>
        public void OnQuestClaimComplete()
        {
            ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();

            if (activeChallenge == null || activeChallenge.id == _originalActiveTask)
            {
                OnQuestCompleteTaskCheckComplete();
                return;
            }

            RequestQuestClaim(activeChallenge.id);
            BlockTaskSelection = true;
        }

        public void OnQuestCompleteTaskCheckComplete()
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", false);
        }

        /// <summary>
        /// After a quest completion request, exactly one credit text update is skipped, because the
        /// flag clears on the next call. The coin count state advances in the same way as in
        /// OnChallengeCompleteBucks. The prestige tab shows only while prestige quests exist.
        /// </summary>
        public void OnPlayerModelUpdated()
        {
            
            if (!_dropQuestRewardUpdate)
            {
                _coinsText.SetText(BaseModel<PlayerModel>.Instance.credits);
            }
            _dropQuestRewardUpdate = false;
            if (_coinCountState == CoinCountState.DISABLED)
            {
                _displayedBucks = BaseModel<PlayerModel>.Instance.MonopolyBucks;
                _monopolyBucksText.SetText(BaseModel<PlayerModel>.Instance.MonopolyBucks);
            }
            else if (_coinCountState == CoinCountState.QUEUED)
            {
                _coinCountState = CoinCountState.READY;
            }
            else if (_coinCountState == CoinCountState.READY)
            {
                StartCoinCount();
            }

            UpdateRerollCosts();
            EventManager.TriggerEvent("instantShowBucks");

            if (BaseModel<QuestModel>.Instance.HasPrestigeQuests())
            {
                _prestigeTab.SetActive(true);
            }
            else
            {
                _prestigeTab.SetActive(false);
            }

            OnAlertsUpdated();

        }

        /// <summary>
        /// The visible quest list is rebuilt only when selection is not blocked, so a pending claim
        /// display is left alone.
        /// </summary>
        public void OnQuestModelUpdated()
        {
            QuestSetDataModel[] questSets = BaseModel<QuestModel>.Instance.questSets;

            for (int i = 0; i < questSets.Length; i++)
            {
                QuestSetDataModel questSet = questSets[i];
                Debug.Log("Quest: " + questSet.id+ " type: " + questSet.type);
            }

            if (!BlockTaskSelection)
            {
                if (_activeTab == QuestLogTab.QUESTS)
                {
                    ClearQuestButtons();
                    CreateQuestButtons();
                    ShowQuestButtons();
                }

                if (_activeTab == QuestLogTab.PRESTIGE)
                {
                    ClearQuestButtons();
                    CreateQuestButtons(true);
                    ShowQuestButtons();
                }


            }
            OnAlertsUpdated();
        }

        /// <summary>
        /// Outside the lobby, or for a world other than the current one, a dialog is queued for
        /// exit and the popup hides. Otherwise the world's lobby data bundle is loaded, then the
        /// bundles it lists, and finally a building replace event fires. OnBuildingsReplaced
        /// handles its completion event.
        /// </summary>
        public void OnQuestCompletelModelUpdated()
        {

            BlockTaskSelection = true;


            if (SceneStateMachine.GetCurrentState() != States.LobbyState || _completedQuestWorldId != BaseModel<PlayerModel>.Instance.CurrentWorld)
            {
                _dialogOnExit = true;
                DialogManager.ActivateDialogEvents(false);
                _questLogAnimatorManager.SetParameter("bShow", false);
            }
            else
            {

                WorldDataModel isWorldData = BaseModel<GameListModel>.Instance.GetWorldById(_completedQuestWorldId);

                ToasterManager.AddToaster("LoadingContentToasterData");

                // Skips the download when the lobby data bundle is already on the client.
                if (AssetBundleManager.HasClientAssetBundle(isWorldData.lobbyData))
                {
                    OnLoadedLobbyData();
                }
                else
                {

                    List<string> isBundleList = new List<string>();
                    isBundleList.Add(isWorldData.lobbyData);

                    _dataTracker = LoadingManager.CreateLoadTracker(BUNDLE_DATA_LOADER_ID);
                    _dataTracker.AddTrackable(new LoadClientAssetBundlesTrackable(isBundleList, OnLoadedLobbyData, OnBundleLoadError), 1);
                    _dataTracker.StartLoading();
                }

            }

        }

        /// <summary>
        /// Reads the lobby asset from the loaded data bundle to find which bundles the lobby needs
        /// now.
        /// </summary>
        public void OnLoadedLobbyData()
        {
            WorldDataModel isWorldData = BaseModel<GameListModel>.Instance.GetWorldById(_completedQuestWorldId);
            LobbyAssetData isLobbyData = AssetBundleManager.LoadClientAsset<LobbyAssetData>(isWorldData.lobbyData, "LobbyAssetData");
            List<string> isBundleList = isLobbyData.GetCurrentBundles();

            _bundleTracker = LoadingManager.CreateLoadTracker(BUNDLE_LOADER_ID);
            _bundleTracker.AddTrackable(new LoadClientAssetBundlesTrackable(isBundleList, OnLoadedBundles, OnBundleLoadError), 1);
            _bundleTracker.StartLoading();
        }

        public void OnLoadedBundles()
        {
            _dialogOnExit = true;
            DialogManager.ActivateDialogEvents(false);
            EventManager.TriggerEvent("dialogBuildingReplaceEvent");
        }

        /// <summary>
        /// On failure it falls back to the same hide-and-dialog path as the non-lobby case.
        /// </summary>
        public void OnBundleLoadError(string errorMessage)
        {
            Debug.LogError("Lobby Bundle Error: " + errorMessage);
            ToasterManager.RemoveToaster("LoadingContentToasterData");
            _dialogOnExit = true;
            DialogManager.ActivateDialogEvents(false);
            _questLogAnimatorManager.SetParameter("bShow", false);
        }

        /// <summary>
        /// The task tab alert is always cleared. The prestige alert is set only while that tab is
        /// active in the hierarchy.
        /// </summary>
        public void OnAlertsUpdated()
        {
            _taskTabAnimatorManager.SetParameter("bAlert", false);
            _questTabAnimatorManager.SetParameter("bAlert", BaseModel<QuestModel>.Instance.HasCompletableQuest(false));
            if (_prestigeTab.activeInHierarchy)
            {
                _prestigeTabAnimatorManager.SetParameter("bAlert", BaseModel<QuestModel>.Instance.HasCompletableQuest(true));
            }
        }

        /// <summary>
        /// The last outstanding load shows the items if a show was requested, and clears the flag
        /// so it fires once.
        /// </summary>
        public void OnResourceLoadCompleted()
        {
            _pendingResourceLoads--;
            if (_pendingResourceLoads <= 0 && _showButtonsOnLoad)
            {
                _showButtonsOnLoad = false;
                ShowButtons();
            }
        }


        /// <summary>
        /// The as cast gives null when the asset is not a GameObject, and then no effect plays. The
        /// effect flies from the completed task to the bucks display and raises COUNT_UP_BUCKS when
        /// done.
        /// </summary>
        private void ShowCoinCollectEffect(Vector3 bucksStartPosition)
        {

            Object obj = _resourceManager.GetAsset("fx_buckscollect");
            GameObject spawnedFx = Instantiate(obj) as GameObject;
            if (spawnedFx != null)
            {

                CoinCollectEffect effect = spawnedFx.GetComponent<CoinCollectEffect>();

                effect.UseInputPosition = false;
                effect.StartPosition = bucksStartPosition;
                effect.SetDestinationPosition(_bucksDestination.position);
                effect.CurvePointIndex = 1;
                effect.OnCompleteEvent = COUNT_UP_BUCKS;

                effect.ShowEffect();
            }

        }

        /// <summary>
        /// The result goes to OnTaskSelectComplete on success or OnTaskSelectError on failure.
        /// </summary>
        private void RequestTaskSelect(string taskId)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            paramList.Add("challengeId", taskId);
            ServerRequestUtil.Send("challengeSelect", paramList, OnTaskSelectComplete, OnTaskSelectError);
        }

        /// <summary>
        /// Claims _completeTaskId, which OnTaskCompleted must set first. No error callback is
        /// passed, so OnTaskClaimCompleted runs only on success.
        /// </summary>
        private void RequestTaskClaim()
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            paramList.Add("challengeId", _completeTaskId);
            paramList.Add("worldId", BaseModel<PlayerModel>.Instance.CurrentWorld.ToString());
            ServerRequestUtil.Send("challengeClaim", paramList, OnTaskClaimCompleted);
        }

        /// <summary>
        /// Sends a challengeSelect request, and its reply only re-enables dashboard updates.
        /// </summary>
        private void RequestQuestClaim(string taskId)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            paramList.Add("challengeId", taskId);
            ServerRequestUtil.Send("challengeSelect", paramList, OnQuestCompleteTaskCheckComplete, OnTaskSelectError);
        }

        private void RequestQuestViewed(int questSetId)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            paramList.Add("questSetId", questSetId.ToString());
            ServerRequestUtil.Send("viewedQuest", paramList, OnQuestViewedComplete);
        }

        private void RequestCompleteQuest(string questSetId)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            paramList.Add("questSetId", questSetId);
            paramList.Add("worldId", BaseModel<PlayerModel>.Instance.CurrentWorld.ToString());
            // Makes OnPlayerModelUpdated skip its next credit text update.
            _dropQuestRewardUpdate = true;

            EventManager.TriggerEvent(QUEST_COMPLETION_SENT);

            ServerRequestUtil.Send("completeQuest", paramList, OnQuestClaimComplete);
        }
        #endregion
        #region Animation / Event Callbacks
        /// <summary>
        /// Handles the fly effect's end, plays the add animation and advances the same two-signal
        /// count state as OnPlayerModelUpdated.
        /// </summary>
        private void OnChallengeCompleteBucks()
        {
            _currencyAnimatorManager.SetTrigger(AP_ADD_BUCKS);

            if (_coinCountState == CoinCountState.QUEUED)
            {
                _coinCountState = CoinCountState.READY;
            }
            else if (_coinCountState == CoinCountState.READY)
            {
                StartCoinCount();
            }
        }

        #endregion

        #region FTUE
        /// <summary>
        /// Parameter 0 must be a boxed bool. Disabling the button also releases dashboard input.
        /// </summary>
        private void EnableNewTaskButton(params object[] paramList)
        {
            bool enable = (bool)paramList[0];
            _newTaskButton.enabled = enable;
            if (!enable)
            {
                EventManager.TriggerEvent("dashboardBlockInput", false);
            }
        }

        /// <summary>
        /// With the FTUE flag pending and no load started, it either closes, when already in a slot
        /// game, or loads the stored slot. With no FTUE flag pending it closes. With a load already
        /// running it does nothing.
        /// </summary>
        private void OnFTUELoadSlot()
        {

            if (!_slotLoading && _settingFTUEFlag)
            {
                if (SceneStateMachine.GetCurrentState() == States.SlotGameState)
                {
                    FTUECloseButton();
                }
                else
                {
                    SceneStateMachine.ChangeState(States.SlotLoadingState, _taskSlotId , StateMachine.State.SlotGameState.TASK_MANAGER);
                    _slotLoading = true;
                }
            }
            else if (!_settingFTUEFlag)
            {
                FTUECloseButton();
            }
        }

        /// <summary>
        /// Bypasses the FTUE close guard and marks a slot exit so the close sound is skipped.
        /// </summary>
        private void FTUECloseButton()
        {
            _ftueOverrideCloseButton = true;
            BlockTaskSelection = false;
            _exitLoadingSlot = true;
            OnCloseButton();
            
        }

        /// <summary>
        /// Always clears _onPopupShow, even when FTUE is inactive.
        /// </summary>
        private void TriggerFtueEvent()
        {
            if (FTUEManager.IsActive)
            {
                FTUEManager.CurrentStage.ftueEvent.OnTriggerQuestlogEvent(this , _onPopupShow , _taskComplete);
            }
            _onPopupShow = false;
        }
        #endregion

        /// <summary>
        /// Parameter 0 must be a boxed bool that picks the Pressed or Normal trigger.
        /// </summary>
        private void OnSimulateQuestTabPress(object[] paramList)
        {
            bool pressed = (bool)paramList[0];
            if (pressed)
            {
                _questTabAnimatorManager.SetTrigger("Pressed");
            }
            else
            {
                _questTabAnimatorManager.SetTrigger("Normal");
            }
        }

        private void OnSimulateTaskTabPress(object[] paramList)
        {
            bool pressed = (bool)paramList[0];
            if (pressed)
            {
                _taskTabAnimatorManager.SetTrigger("Pressed");
            }
            else
            {
                _taskTabAnimatorManager.SetTrigger("Normal");
            }
        }

        /// <summary>
        /// Unity's overloaded equality makes this false on a destroyed popup, so only the toaster
        /// is removed then.
        /// </summary>
        private void OnBuildingsReplaced(params object[] paramList)
        {
            ToasterManager.RemoveToaster("LoadingContentToasterData");
            if (this != null)
            {
                _questLogAnimatorManager.SetParameter("bShow", false);
            }
        }

        /// <summary>
        /// Any tab other than challenges, prestige included, reports the quest tab rect. The reply
        /// goes out through setTabSpotlightSize together with whether prestige quests exist.
        /// </summary>
        private void OnGetTabSize(params object[] paramList)
        {
            QuestLogTab questLogTab = (QuestLogTab)paramList[0];
            RectTransform tabRect;
            if (questLogTab == QuestLogTab.CHALLENGES)
            {
                tabRect = _taskTab.GetComponent<RectTransform>();
            }
            else
            {
                tabRect = _questTab.GetComponent<RectTransform>();
            }
            EventManager.TriggerEvent("setTabSpotlightSize", tabRect.sizeDelta.y, tabRect.anchoredPosition.y, BaseModel<QuestModel>.Instance.HasPrestigeQuests());
        }
    }
}
