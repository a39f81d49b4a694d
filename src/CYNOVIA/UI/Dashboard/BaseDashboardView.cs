/*
 * Drives the main dashboard HUD: the coin and bucks counters, the level and XP bar, the active
 * challenge panel, the nav menu, sale indicators and promo widgets. Model listeners and
 * string-keyed EventManager events are registered in OnManagedEnable and removed in
 * OnManagedDisable; between those calls, the handlers turn model changes into animator parameters
 * and text. A currency gain starts a count-up: OnCoinsAdded or OnBucksAdded sets
 * _displayUpdateActive, then ManagedUpdate calls UpdateDisplay every frame to interpolate the
 * shown numbers toward the real ones until the timer runs out. Store list updates schedule timed
 * shop refreshes at sale ends and can spawn widgets. A tycoon season end sends one guarded server
 * refresh while an input blocker is up. ManagedAwake must run first, because it sets Instance,
 * _player and the animator managers that the other methods use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Utils;

using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.Audio;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI.PopupControllers;
using CYNOVIA.Stats;
using MC.IAP;
using CYNOVIA.Stores;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.UI.Utils;
using CYNOVIA.UI.Widget;
using CYNOVIA.Utils;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.UI.Dashboard
{
    /// <summary>
    /// Base dashboard; most handlers are virtual so subclasses can change them, while the count-up,
    /// blocker and season-request logic stays private here.
    /// </summary>
    public class BaseDashboardView : ManagedMonoBehaviour
    {
        /// <summary>
        /// EventManager event and method names
        /// </summary>
        public const string INSTANT_SHOW_COINS                  = "instantShowCoins";
        public const string INSTANT_SHOW_BUCKS                  = "instantShowBucks";
        public const string UPDATE_COINS                        = "updatecoins";
        public const string CANCEL_COIN_COUNT_UP                = "cancelCoinCountUp";
        public const string SIMULATE_TASK_MANAGER_BUTTON_PRESS  = "simulateTaskManagerButtonPress";
        public const string EVENT_REFRESH_TASKS                 = "dashboardTaskReferesh";
        public const string EVENT_BLOCK_INPUT                   = "dashboardBlockInput";
        public const string EVENT_UPDATE_DASH_ON_DISABLE        = "dashboardUpdateOnDisable";
        public const string EVENT_UNLOCK_QUEST_MANAGER          = "unlockQuestManager";
        public const string EVENT_BACK_BUTTON                   = "backButtonPressed";
        public const string EVENT_REFRESH_ALL                   = "dashboardRefreshAll";
        public const string EVENT_DELAYED_LETTERBOX             = "delayedLetterbox";
        public const string EVENT_DESTROY_TYCOON_TROPHY_WIDGET  = "destroyTycoonTrophyWidget";
        public const string EVENT_TYCOON_SEASON_ENDED           = "tycoonSeasonEnded";
        /// <summary>
        /// Store type used twice: the coin and bankroll buttons open this store, and
        /// OnStoreListUpdated reads the shopEvent flag of the store with this type to switch the
        /// sale animation on the buy button and the dashboard.
        /// </summary>
        public const string SALE_BUTTON_STORE                   = "buy_coins";

        /// <summary>
        /// Animator Parameters
        /// </summary>
        protected const string AP_LEVEL_UP          = "tLevelUp";
        protected const string AP_ADD_COIN          = "tAddCoins";
        protected const string AP_ADD_BUCKS         = "tAddBucks";
        /// <summary>
        /// Bool on the level bar animator, written from IsMaxLevel in InitializePlayerModelDisplay
        /// only; ImmediatePlayerModelDisplay sets the dashboard flag but not this one.
        /// </summary>
        protected const string AP_MAX_LEVEL_MODE    = "bDiamondMode";
        protected const string AP_DIAMOND_BLEND     = "fDiamondBlend";
        protected const string AP_Quest_BLEND       = "Blend";
        protected const string AP_Sale              = "bSale";
        protected const string AP_MAX_LEVEL_FX      = "bMaxLevelFX";

        /// <summary>
        /// Event Keys
        /// </summary>
        protected const string STORE_EVENT_SALE_END = "StoreEventSaleEnd";

        /// <summary>
        /// Display text
        /// </summary>
        protected const string UNLOCK_TASK_AT_LEVEL = "Unlock at\nLevel {0}";
        /// <summary>
        /// Each of these keys is used twice in OnResourcesLoaded: to load the asset from
        /// _resourceManager and as the key under which that prefab is stored in the WidgetModel
        /// map.
        /// </summary>
        protected const string TYCOON_WIDGET_PREFAB = "tycoonWidget";
        protected const string STARTER_PACK_WIDGET_PREFAB = "starterPackWidget";
        protected const string ONE_ITEM_WIDGET_PREFAB = "hotOfferWidget";

        #region Instance

        /// <summary>
        /// Assigned in ManagedAwake and not cleared anywhere in this class, so it refers to the
        /// most recently awakened dashboard; OnStoreListUpdated requires it to be non-null before
        /// spawning widgets.
        /// </summary>
        public static BaseDashboardView Instance;

        #endregion


        #region Variables

        [Space(10), Header("Variables")]
        [SerializeField] protected Button _questManagerButton;
        /// <summary>
        /// Length in seconds of a currency count-up. It is also the moment the whole count-up ends
        /// for both currencies, because UpdateDisplay checks only this value to finish.
        /// </summary>
        [SerializeField] protected float _displayUpdateTime;
        /// <summary>
        /// Divisor for bucks interpolation only. For example, with 2 s here for coins and 4 s for
        /// bucks, at 1 s coins are halfway and bucks a quarter of the way; at 2 s both snap to
        /// their final values.
        /// </summary>
        [SerializeField] protected float _mbdisplayUpdateTime;
        /// <summary>
        /// Formats the challenge goal number, and the result replaces each '#' in the challenge's
        /// description template.
        /// </summary>
        [SerializeField] protected StringFormatter _taskStringFormat;
        [SerializeField] protected string _noTaskSelectedMessage;
        /// <summary>
        /// Copied into _taskProgressDisplayTimer at the end of every UpdateTaskDisplay call.
        /// </summary>
        [SerializeField] protected float _taskProgressDisplayTime;
        [SerializeField] protected float _xpBarStepAmount;

        #endregion


        #region Prefab References

        [Space(10), Header("Prefabs")]
        [SerializeField] protected GameObject _inputBlockerPrefab;
        /// <summary>
        /// Holds at most one blocker: OnBlockInputEvent creates it only when this is null, and
        /// DestroyBlocker destroys it and sets it back to null.
        /// </summary>
        protected GameObject _inputBlockerInstance;
        /// <summary>
        /// Shown and hidden together with the nav menu, in OnBurgerButtonPressed and
        /// CloseBurgerMenu.
        /// </summary>
        [SerializeField] protected GameObject _burgerBlocker;
        /// <summary>
        /// Deactivated on every enable, and the three matching performance text fields are emptied
        /// at the same time.
        /// </summary>
        [SerializeField] protected GameObject _performanceTracker;
        #endregion


        #region Components References

        [Space(10), Header("TextFields")]
        [SerializeField] protected TmpCreditsTextFormatter _coinText;
        [SerializeField] protected TmpCreditsTextFormatter _monopolyBucksText;
        [SerializeField] protected TMPro.TMP_Text _giftCountText;
        [SerializeField] protected TmpTextFormatter _levelText;
        [SerializeField] protected TMPro.TextMeshProUGUI _questDescriptionText;
        [SerializeField] protected TmpTextFormatter _questAmountText;
        [SerializeField] protected TMPro.TextMeshProUGUI _taskMessageText;
        [SerializeField] protected TmpTextFormatter _frameRateText;
        [SerializeField] protected TmpTextFormatter _memoryUsedText;
        [SerializeField] protected TmpTextFormatter _cacheText;

        #endregion


        #region Animator References

        [Space(10), Header("Animator Managers")]
        [SerializeField] protected Animator _dashboardAnimator;
        /// <summary>
        /// Each AnimatorManager is created from its serialized Animator in
        /// InitializeAnimatorManagers during ManagedAwake, and stays null until then.
        /// </summary>
        protected AnimatorManager _dashboardAnimatorManager;

        [SerializeField] protected Animator _navMenuAnimator;
        protected AnimatorManager _navMenuAnimatorManager;

        [SerializeField] protected Animator _levelBarAnimator;
        protected AnimatorManager _levelBarAnimatorManager;

        [SerializeField] protected Animator _currenciesAnimator;
        protected AnimatorManager _currenciesAnimatorManager;

        [SerializeField] protected Animator _questsAnimator;
        protected AnimatorManager _questsAnimatorManager;

        [SerializeField] protected Animator _buyButtonAnimator;
        protected AnimatorManager _buyButtonAnimatorManager;

        #endregion


        #region Button References

        [Space(10), Header("Buttons")]
        [SerializeField] protected Button _settingsButton;
        [SerializeField] protected Button _worldButton;
        [SerializeField] protected Button _homeButton;
        [SerializeField] protected Button _devToolButton;

        #endregion


        #region Misc References

        [Space(10), Header("Misc")]

        [SerializeField] protected Transform[] _effectDestinations;
        /// <summary>
        /// Together with the two fields below, this makes a particle effect follow the pointer:
        /// EffectParticleHandler converts the mouse screen position through this camera into world
        /// space each frame while the effect plays.
        /// </summary>
        [SerializeField] protected Camera _effectsCamera;
        [SerializeField] protected Transform _effectTransform;
        [SerializeField] protected ParticleSystem _effectParticle;

        /// <summary>
        /// Shown by OnCountUp while a count-up runs, and hidden when the count-up completes or is
        /// cancelled.
        /// </summary>
        [SerializeField] protected GameObject _cancelCountUpButton;

        /// <summary>
        /// Handed to WidgetManager.Initialize in OnResourcesLoaded as the slots for dynamically
        /// created widgets.
        /// </summary>
        [SerializeField] protected GameObject[] _widgetPositions;

        #endregion


        #region Private Vars

        /// <summary>
        /// 1 at max level, otherwise the player's LevelProgress; written by both display-refresh
        /// methods.
        /// </summary>
        protected float _targetXPPercent;
        /// <summary>
        /// When true, the display methods leave the XP bar and the XPPercent stat alone. Nothing in
        /// this class sets it.
        /// </summary>
        protected bool _playXPBarAnimation;
        /// <summary>
        /// Passed to every WidgetManager.AddWidget call. SpawnWidgets sets it to false during its
        /// loop so that a single "updateWidgetQueue" event fires at the end instead.
        /// </summary>
        protected bool _updateWidgetQueue = true;
        /// <summary>
        /// Whether the nav menu is open. OnBurgerButtonPressed toggles it and CloseBurgerMenu
        /// forces it to false.
        /// </summary>
        private bool _burgerActive = false;

        /// <summary>
        /// Seconds elapsed in the current count-up. It is reset to 0 when a count-up starts; a
        /// cancel sets it to the full duration so the next frame finishes the count-up.
        /// </summary>
        private float _displayUpdateTimer;
        private AudioClip _questCompleteAlert;

        /// <summary>
        /// Names of the timed calls scheduled for sale ends, kept so ClearSaleExpirations can
        /// remove them with RemoveProcess.
        /// </summary>
        protected List<string> _scheduledSaleExpirations = new List<string>();

        /// <summary>
        /// Id of the last challenge shown. When the active challenge id changes, _taskCompleted is
        /// reset so the completion sound can play again for the new challenge.
        /// </summary>
        private string _lastTaskId;
        /// <summary>
        /// Starts at 0, so the first player model update with a nonzero bucks balance runs the
        /// quest-affordability check.
        /// </summary>
        private int _lastKnownBucks;
        /// <summary>
        /// Set when a season reward refresh is sent and cleared only in
        /// OnSeasonRewardDisplayComplete; while set, further season-end requests are ignored.
        /// </summary>
        private bool _tycoonSeasonEndRequested;

        #endregion


        #region Protected Vars

        protected PlayerModel _player;
        protected bool _displayUpdateActive;
        /// <summary>
        /// These two flags record which currency count-up is running. Both UpdateDisplay and
        /// OnManagedDisable fire "coinCountUpEnd" for them.
        /// </summary>
        protected bool _updatingCoins;
        protected bool _updatingBucks;
        protected bool _questCompleted;
        protected bool _purchaseCompleted;
        protected float _previousTaskProgress;
        /// <summary>
        /// Progress ratio from the previous UpdateTaskDisplay call. The completion stat and
        /// animation fire only when this was below 1 and the new ratio reaches 1.
        /// </summary>
        protected float _previousTaskProgressData;
        protected float _taskProgress;
        protected float _taskProgressDisplayTimer;
        protected string _upgradeBuildingName;
        /// <summary>
        /// Set through the EVENT_UPDATE_DASH_ON_DISABLE event. When true, disabling the view snaps
        /// the display values to the real ones.
        /// </summary>
        protected bool _updateValuesOnDisable;
        /// <summary>
        /// Set by OnQuestsUpdated and never reset here, so the initial UpdateTaskDisplay from
        /// OnResourcesLoaded cannot fire completion stats until a quest update has arrived.
        /// </summary>
        protected bool _taskModelUpdated;
        protected bool _firstTimeMaxLevel;
        /// <summary>
        /// Keeps the completion alert sound to once per challenge id; cleared when _lastTaskId
        /// changes.
        /// </summary>
        protected bool _taskCompleted;
        /// <summary>
        /// True from RefreshShopsFromServer until the next OnStoreListUpdated; the coin and
        /// bankroll buttons ignore clicks during that time.
        /// </summary>
        protected bool _refreshingStore;
        /// <summary>
        /// When true, the next OnPlayerModelUpdated snaps both counters to the real values and then
        /// clears the flag.
        /// </summary>
        protected bool _autoUpdateCurrency = false;
        /// <summary>
        /// Read from the season reward model in ManagedAwake. While true, CheckIfRollbackNeeded
        /// subtracts season rewards from the displayed values, and closing all popups requests the
        /// season reward refresh.
        /// </summary>
        protected bool _tycoonSeasonEnded;
        /// <summary>
        /// prestige/max level related. storing tier in case user upgrades by buying currency, etc. we want to display the tier
        /// at which the user leveled up, not the new current one.
        /// </summary>
        protected string _currentTycoonTier;

        /// <summary>
        /// Set by OnResourcesLoaded so that the OnStoreListUpdated call it makes skips spawning
        /// widgets; OnStoreListUpdated clears it at the end.
        /// </summary>
        protected bool _calledFromResourcesLoaded;

        /// <summary>
        /// Follows the rate-us popup through the "rateUsOpened" and "rateUsClosed" events.
        /// </summary>
        protected bool _rateUsUp;
        #endregion


        #region Properties

        /// <summary>
        /// Write-only access to _autoUpdateCurrency for subclasses.
        /// </summary>
        protected bool AutoUpdateCurrency
        {
            set { _autoUpdateCurrency = value; }
        }

        protected bool _honeyBadgerVisible = true;
        public bool HoneyBadgerVisible
        {
            get
            {
                return _honeyBadgerVisible;
            }
            set
            {
                _honeyBadgerVisible = value;
            }
        }

        /// <summary>
        /// At max level the getter reads the diamond blend, otherwise "fBlend". The setter writes
        /// "fBlend" in both cases and also writes the diamond blend at max level, so both bars hold
        /// the same value there.
        /// </summary>
        protected float XpBarProgess
        {
            get
            {
                return _player.IsMaxLevel ? _levelBarAnimatorManager.GetFloatParameter(AP_DIAMOND_BLEND)
                                          : _levelBarAnimatorManager.GetFloatParameter("fBlend");
            }
            set
            {
                if (_player.IsMaxLevel)
                {
                    _levelBarAnimatorManager.SetParameter("fBlend", value);
                    _levelBarAnimatorManager.SetParameter(AP_DIAMOND_BLEND, value);
                }
                else
                {
                    _levelBarAnimatorManager.SetParameter("fBlend", value);
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Like the other click handlers, this returns at once during a dialog sequence, so no
        /// popup can open in the middle of a dialog. It opens the quest log with a single -1
        /// argument, while OnDialogShowQuest adds a task index after the -1.
        /// </summary>
        public virtual void OnClickQuestButton()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            SoundManager.PlayFromSoundBank("buttonclick");
            object[] popupParams = new object[] { -1 };
            PopupManager.AddPopup("QuestLogData", popupParams);

            Stat.ChallengesClicked();
        }


        /// <summary>
        /// Toggles the menu state and drives both the nav animator's "bShow" flag and the click
        /// blocker from it. The stat is sent only when the menu opens.
        /// </summary>
        public void OnBurgerButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            SoundManager.PlayFromSoundBank("buttonclick");

            _burgerActive = !_burgerActive;
            if (_burgerActive)
            {
                Stat.ClickedBurgerMenu();
            }
            _navMenuAnimatorManager.SetParameter("bShow", _burgerActive);
            _burgerBlocker.SetActive(_burgerActive);
        }


        public virtual void OnSettingsButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            Stat.ClickedSettings();
            SoundManager.PlayFromSoundBank("buttonclick");
            PopupManager.AddPopup("SettingsPopupData");
        }


        public virtual void OnMoverButtonClicked()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            SoundManager.PlayFromSoundBank("buttonclick");
            PopupManager.AddPopup("TokenSelectorPopupData");
        }


        /// <summary>
        /// The nav menu is closed first so it is not left open behind the world view popup.
        /// </summary>
        public virtual void OnWorldMapButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            CloseBurgerMenu();
            Stat.ClickedWorldMap();
            SoundManager.PlayFromSoundBank("buttonclick");
            PopupManager.AddPopup("WorldViewData");
        }


        /// <summary>
        /// This handler and OnBankrollClicked open the same store and differ only in the stat they
        /// send. Both ignore clicks while a shop refresh is pending.
        /// </summary>
        public virtual void OnBuyCoinsButtonClicked()
        {
            if (DialogManager.DialogSequenceActive || _refreshingStore)
            {
                return;
            }
            Stat.ClickedGetCoins();
            SoundManager.PlayFromSoundBank("buttonclick");
            StoresManager.DisplayStoreByType(SALE_BUTTON_STORE);
        }


        public virtual void OnBankrollClicked()
        {
            if (DialogManager.DialogSequenceActive || _refreshingStore)
            {
                return;
            }
            Stat.ClickedBankroll();
            SoundManager.PlayFromSoundBank("buttonclick");
            StoresManager.DisplayStoreByType(SALE_BUTTON_STORE);
        }


        public void OnDevToolButtonClicked()
        {
        }



        /// <summary>
        /// This trigger and the bucks trigger below are fired from ShowGetCurrency.
        /// </summary>
        public void OnGetCoins()
        {
            _currenciesAnimatorManager.SetTrigger(AP_ADD_COIN);
        }

        public void OnGetBucks()
        {
            _currenciesAnimatorManager.SetTrigger(AP_ADD_BUCKS);
        }

        /// <summary>
        /// Starts a coin count-up. The gain animation plays for any currency whose shown value is
        /// below the real one, the timer restarts, the cancel button appears, and
        /// "coinCountUpStart" is sent; only this coin path sends that event.
        /// </summary>
        public void OnCoinsAdded()
        {
            ShowGetCurrency();

            _displayUpdateTimer = 0;
            _displayUpdateActive = true;
            _updatingCoins = true;

            OnCountUp();
            EventManager.TriggerEvent("coinCountUpStart");
        }
        /// <summary>
        /// Starts a bucks count-up with a fresh timer. If the real balance is below the shown one,
        /// a warning and an error stat are logged, but the count-up still runs and will show the
        /// lower value.
        /// </summary>
        public void OnBucksAdded()
        {
            ShowGetCurrency();

            _displayUpdateTimer = 0;
            _displayUpdateActive = true;
            OnCountUp();
            if (PlayerModel.Instance.MonopolyBucks < PlayerModel.Instance.MonopolyBucksDisplay)
            {
                Debug.LogWarning("Irregularity Detected: Monopoly bucks are counting downwards.");
                Stat.ErrorMonopolyBucksDropped();
            }
            _updatingBucks = true;
        }

        /// <summary>
        /// Compares each displayed value with the real one and fires the matching gain trigger only
        /// when the displayed value is lower.
        /// </summary>
        public void ShowGetCurrency()
        {
            if (_player.CreditsDisplay < _player.credits)
            {
                OnGetCoins();
            }
            if (_player.MonopolyBucksDisplay < _player.MonopolyBucks)
            {
                OnGetBucks();
            }
        }



        /// <summary>
        /// Called by the player model listener. If _autoUpdateCurrency is set, both counters snap
        /// once. Every change in the bucks balance then checks each quest set's current quest
        /// against it.
        /// </summary>
        public virtual void OnPlayerModelUpdated()
        {
            // first time the player model is loaded, initialize coin values
            // this may result in countups on FTUE and app starts.
            if (_autoUpdateCurrency)
            {
                InstantShowCoins();
                InstantShowBucks();
                _autoUpdateCurrency = false;
            }

            // when mbucks change a shop may become unlockable, so check the quests' costs
            //  to track if we crossed quest progression gates for stats
            int currentBucks = PlayerModel.Instance.MonopolyBucks;
            // Example: _lastKnownBucks 0, balance 50, a non-prestige quest costing 40 sends
            // CanAffordCompleteQuest. A later change to 60 sends it again, because the check runs
            // on every change of balance, not only when the cost is first reached. The quest id
            // and name stat fields are set for every named quest, affordable or not.
            if (_lastKnownBucks != currentBucks)
            {
                _lastKnownBucks = currentBucks;
                var sets = QuestModel.Instance.questSets;
                foreach(var set in sets)
                {
                    var quest = set.currentQuest;
                    if (quest != null && !string.IsNullOrEmpty(quest.name))
                    {
                        StatsManager.SetField("quest_id", quest.name);
                        StatsManager.SetField("quest_name", quest.questName);
                        if (currentBucks >= quest.cost)
                        {
                            if (set.type == "prestige")
                            {
                                Stat.CanAffordCompleteSpecialQuest("prestige");
                            }
                            else
                            {
                                Stat.CanAffordCompleteQuest();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame: the pointer particle first, then one count-up step while a count-up is
        /// active.
        /// </summary>
        public override void ManagedUpdate()
        {
            //Handles the particle effect that appears behind the mouse when the user clicks down.
            EffectParticleHandler();

            if (_displayUpdateActive) 
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Enabling sets both the component's enabled state and interactable; disabling only clears
        /// interactable.
        /// </summary>
        public void EnableQuestButton()
        {
            _questManagerButton.enabled = true;
            _questManagerButton.interactable = true;
        }

        public void DisableQuestButton()
        {
            _questManagerButton.interactable = false;
        }

        private void OnRateUsOpened()
        {
            _rateUsUp = true;
        }

        private void OnRateUsClosed()
        {
            _rateUsUp = false;
        }
        #endregion


        #region Methods

        /// <summary>
        /// To only be called when something big happens. 
        /// <para>Something like OnScreenChange or AppResume</para>
        /// </summary>
        private void InitializePlayerModelDisplay(bool forceUpdate = false)
        {
            // Only called on big refreshes (start, or forced by OnRefreshAll). Display values are
            // seeded from the real ones when they are 0 or when forceUpdate is set; otherwise a
            // pending count-up keeps its starting point.
            _levelBarAnimatorManager.SetParameter(AP_MAX_LEVEL_MODE, _player.IsMaxLevel);
            _dashboardAnimatorManager.SetParameter(AP_MAX_LEVEL_FX, _player.IsMaxLevel);

            if (_player.CreditsDisplay == 0 || forceUpdate)
                _player.CreditsDisplay = _player.credits;

            if (_player.MonopolyBucksDisplay == 0 || forceUpdate)
                _player.MonopolyBucksDisplay = _player.MonopolyBucks;

            // Rollback runs after seeding and before the texts are drawn. Example: credits 1000,
            // display 0, season ended with a 300-coin reward: the display is seeded to 1000, then
            // lowered to 700, so a later count-up shows the reward.
            CheckIfRollbackNeeded();

            _coinText.SetText(_player.CreditsDisplay);
            _monopolyBucksText.SetText((long)_player.MonopolyBucksDisplay);

            _levelText.SetText(_player.level);
            // Example: LevelProgress 0.456 gives an XPPercent stat of 45, because the cast to int
            // truncates.
            _targetXPPercent = _player.IsMaxLevel ? 1 : _player.LevelProgress;

            if (!_playXPBarAnimation)
            {
                XpBarProgess = _targetXPPercent;
                StatsManager.XPPercent = (int)(_targetXPPercent * 100);
            }
        }

        /// <summary>
        /// Snaps both display values to the real ones with no rollback and redraws. UpdateDisplay
        /// calls it at the end of every count-up. It does not set the level bar's max-level mode.
        /// </summary>
        public virtual void ImmediatePlayerModelDisplay()
        {
            _dashboardAnimatorManager.SetParameter(AP_MAX_LEVEL_FX, _player.IsMaxLevel);

            _player.CreditsDisplay = _player.credits;
            _player.MonopolyBucksDisplay = _player.MonopolyBucks;

            _coinText.SetText(_player.CreditsDisplay);
            _monopolyBucksText.SetText((long)_player.MonopolyBucksDisplay);

            _levelText.SetText(_player.level);
            _targetXPPercent = _player.IsMaxLevel ? 1 : _player.LevelProgress;

            if (!_playXPBarAnimation)
            {
                XpBarProgess = _targetXPPercent;
                StatsManager.XPPercent = (int)(_targetXPPercent * 100);
            }
        }

        /// <summary>
        /// Marks that a quest model update has arrived (which enables completion stats) and then
        /// redraws the challenge panel.
        /// </summary>
        public void OnQuestsUpdated()
        {
            _taskModelUpdated = true;
            UpdateTaskDisplay();
        }

        /// <summary>
        /// Registered for INSTANT_SHOW_BUCKS and also called from OnPlayerModelUpdated; it skips
        /// the count-up and writes the real value straight into the display.
        /// </summary>
        public void InstantShowBucks()
        {
            _player.MonopolyBucksDisplay = _player.MonopolyBucks;
            _monopolyBucksText.SetText((long)_player.MonopolyBucksDisplay);
        }

        /// <summary>
        /// Casts the enum value to an array index, for example a reward type with value 2 returns
        /// _effectDestinations[2].
        /// </summary>
        public Transform FindEffectDestination(RewardDataModel.RewardType rewardType)
        {
            int parentIndex = (int)rewardType;
            return _effectDestinations[parentIndex];
        }
        #endregion

        #region KeyboardEscape handling
        /// <summary>
        /// called by ScreenController, for overriding subclasses
        /// </summary>
        public virtual void OnKeyboardEscape()
        {
            // Called for the keyboard escape or Android back key. It does nothing during a dialog
            // sequence.
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            // Only in the lobby state with no popups and no modal is the app itself sent to the
            // background, using Unity's Android Java bridge to call the current activity's
            // moveTaskToBack; in every other case the back event is broadcast for whichever
            // listener handles it.
            if (SceneStateMachine.CurrentState == "LobbyState"
                && PopupManager.GetPopupCount() == 0
                && !PopupManager.IsModalShown())
            {
                    var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                    activity.Call<bool>("moveTaskToBack", true);
            }
            else
            {
                EventManager.TriggerEvent(EVENT_BACK_BUTTON);
            }
        }
        #endregion

        /// <summary>
        /// Clears _firstTimeMaxLevel; nothing else in this class reads it.
        /// </summary>
        public void EndFirstTimeMaxLevel()
        {
            _firstTimeMaxLevel = false;
        }

        #region Store Listeners

        /// <summary>
        /// IAP
        /// </summary>
        public void OnPurchasePendingSent()
        {
           // Set by the "StorePurchasePending" event and cleared by the cancel and failure
           // callbacks from Purchasing.
           _purchaseCompleted = true;
        }

        /// <summary>
        /// IAP
        /// </summary>
        public void OnPurchasePendingCanceled()
        {
            _purchaseCompleted = false;
        }

        /// <summary>
        /// IAP
        /// </summary>
        /// <param name="errorMessage"></param>
        public void OnPurchasePendingFailed(string errorMessage)
        {
            // Any failure clears the pending flag. Messages that contain either spelling of
            // "canceled" are silent; any other message is shown as-is in a one-button popup.
            _purchaseCompleted = false;
            if (errorMessage.Contains("canceled") || errorMessage.Contains("cancelled"))
            {
                // don't give feedback on cancel
                return;
            }
            GenericPopupUtil.AddGenericOneButtonPopup("UpdatePopupData", "Purchase Failed", errorMessage, "OK", null, true, true);
        }

        #endregion


        #region Listener Methods

        protected virtual void AddEventListeners()
        {
            // Each StartListening here has a matching StopListening in RemoveEventListeners. When
            // adding an event, add it to both methods, or a disabled view will keep receiving
            // callbacks.
            EventManager.StartListening("StorePurchasePending", OnPurchasePendingSent);
            EventManager.StartListening(EVENT_BLOCK_INPUT, OnBlockInputEvent);
            EventManager.StartListening("dialogShowQuest", OnDialogShowQuest);
            EventManager.StartListening(UPDATE_COINS, OnCoinsAdded);
            EventManager.StartListening(CANCEL_COIN_COUNT_UP, OnCancelCountUpButton);
            EventManager.StartListening(EVENT_REFRESH_TASKS, OnQuestsUpdated);
            EventManager.StartListening(INSTANT_SHOW_BUCKS, InstantShowBucks);
            EventManager.StartListening(INSTANT_SHOW_COINS, InstantShowCoins);
            EventManager.StartListening(EVENT_UPDATE_DASH_ON_DISABLE, SetUpdateOnDisable);
            EventManager.StartListening(EVENT_UNLOCK_QUEST_MANAGER, UnlockQuestManager);
            EventManager.StartListening(SIMULATE_TASK_MANAGER_BUTTON_PRESS, OnSimulateTaskManagerButtonPress);
            EventManager.StartListening(EVENT_REFRESH_ALL, OnRefreshAll);
            EventManager.StartListening("clickBlockerClicked", OnClickBlockerClicked);
            EventManager.StartListening("seasonEndDisplayComplete", OnSeasonRewardDisplayComplete);
            EventManager.StartListening(EVENT_TYCOON_SEASON_ENDED, OnTycoonSeasonEnd);
            EventManager.StartListening("allPopupsClosed", OnAllPopupsClosed);
            EventManager.StartListening("rateUsOpened", OnRateUsOpened);
            EventManager.StartListening("rateUsClosed", OnRateUsClosed);
        }

        protected virtual void RemoveEventListeners()
        {
            EventManager.StopListening("StorePurchasePending", OnPurchasePendingSent);
            EventManager.StopListening(EVENT_BLOCK_INPUT, OnBlockInputEvent);
            EventManager.StopListening("dialogShowQuest", OnDialogShowQuest);
            EventManager.StopListening(UPDATE_COINS, OnCoinsAdded);
            EventManager.StopListening(CANCEL_COIN_COUNT_UP, OnCancelCountUpButton);
            EventManager.StopListening(EVENT_REFRESH_TASKS, OnQuestsUpdated);
            EventManager.StopListening(INSTANT_SHOW_BUCKS, InstantShowBucks);
            EventManager.StopListening(INSTANT_SHOW_COINS, InstantShowCoins);
            EventManager.StopListening(EVENT_UPDATE_DASH_ON_DISABLE, SetUpdateOnDisable);
            EventManager.StopListening(EVENT_UNLOCK_QUEST_MANAGER, UnlockQuestManager);
            EventManager.StopListening(SIMULATE_TASK_MANAGER_BUTTON_PRESS, OnSimulateTaskManagerButtonPress);
            EventManager.StopListening(EVENT_REFRESH_ALL, OnRefreshAll);
            EventManager.StopListening("clickBlockerClicked", OnClickBlockerClicked);
            EventManager.StopListening("seasonEndDisplayComplete", OnSeasonRewardDisplayComplete);
            EventManager.StopListening(EVENT_TYCOON_SEASON_ENDED, OnTycoonSeasonEnd);
            EventManager.StopListening("allPopupsClosed", OnAllPopupsClosed);
            EventManager.StopListening("rateUsOpened", OnRateUsOpened);
            EventManager.StopListening("rateUsClosed", OnRateUsClosed);
        }

        protected virtual void AddModelListeners()
        {
            // Three models (challenges, challenge info and quests) all feed OnQuestsUpdated. As
            // with the events, every AddListener has a RemoveListener counterpart below.
            BaseModel<PlayerModel>.Instance.AddListener(OnPlayerModelUpdated);
            BaseModel<ChallengeModel>.Instance.AddListener(OnQuestsUpdated);
            BaseModel<ChallengeInfoModel>.Instance.AddListener(OnQuestsUpdated);
            BaseModel<QuestModel>.Instance.AddListener(OnQuestsUpdated);
            BaseModel<StoreListModel>.Instance.AddListener(OnStoreListUpdated);
            BaseModel<TycoonModeSeasonRewardModel>.Instance.AddListener(OnSeasonRewardModelUpdated);
            BaseModel<RatingModel>.Instance.AddListener(OnRatingsModelUpdated);
            BaseModel<RatingRewardModel>.Instance.AddListener(OnRatingRewardModelUpdated);
        }

        protected virtual void RemoveModelListeners()
        {
            BaseModel<PlayerModel>.Instance.RemoveListener(OnPlayerModelUpdated);
            BaseModel<ChallengeModel>.Instance.RemoveListener(OnQuestsUpdated);
            BaseModel<ChallengeInfoModel>.Instance.RemoveListener(OnQuestsUpdated);
            BaseModel<QuestModel>.Instance.RemoveListener(OnQuestsUpdated);
            BaseModel<StoreListModel>.Instance.RemoveListener(OnStoreListUpdated);
            BaseModel<TycoonModeSeasonRewardModel>.Instance.RemoveListener(OnSeasonRewardModelUpdated);
            BaseModel<RatingModel>.Instance.RemoveListener(OnRatingsModelUpdated);
            BaseModel<RatingRewardModel>.Instance.RemoveListener(OnRatingRewardModelUpdated);
        }

        /// <summary>
        /// The flag is set before OnStoreListUpdated runs, so that first store pass does not spawn
        /// widgets. The widget prefabs are registered before anything tries to create widgets, and
        /// the quest alert clip is loaded after the initial challenge redraw.
        /// </summary>
        protected override void OnResourcesLoaded()
        {
            _calledFromResourcesLoaded = true;

            // need this for dynamically created widgets. not the best place for it
            WidgetManager.Initialize(_widgetPositions);

            BaseModel<WidgetModel>.Instance.UpdateWidgetPrefabMap(TYCOON_WIDGET_PREFAB, _resourceManager.GetAsset(TYCOON_WIDGET_PREFAB));
            BaseModel<WidgetModel>.Instance.UpdateWidgetPrefabMap(STARTER_PACK_WIDGET_PREFAB, _resourceManager.GetAsset(STARTER_PACK_WIDGET_PREFAB));
            BaseModel<WidgetModel>.Instance.UpdateWidgetPrefabMap(ONE_ITEM_WIDGET_PREFAB, _resourceManager.GetAsset(ONE_ITEM_WIDGET_PREFAB));
            UpdateTaskDisplay();
            OnStoreListUpdated();

            _questCompleteAlert = _resourceManager.GetAsset<AudioClip>("QuestCompleteAlert");
        }

        /// <summary>
        /// First full draw of the counters, level text and XP bar from the player model.
        /// </summary>
        protected override void ManagedStart()
        {
            InitializePlayerModelDisplay();
        }
        #endregion

        #region ManagedBehaviour Methods
        /// <summary>
        /// Must run before any other method here. It sets Instance and _player, reads the
        /// season-ended flag and current tier name from their models, creates the animator
        /// managers, and hides the developer tool button.
        /// </summary>
        protected override void ManagedAwake()
        {
            Instance = this;
            _player = BaseModel<PlayerModel>.Instance;
            _tycoonSeasonEnded = BaseModel<TycoonModeSeasonRewardModel>.Instance.seasonEnded;
            _currentTycoonTier = BaseModel<TycoonModeModel>.Instance.currentTier.GetStatFriendlyTierName();
            InitializeAnimatorManagers();

            // this button is solely for testing purposes
            _devToolButton.gameObject.SetActive(false);
        }

        protected override void OnManagedEnable()
        {
            // we may not receive a model update event if a user scrolls between 
            // screens while a model request is in process,
            // or if this screen is opened without a model request
            AddModelListeners();
            // Event listeners and purchase callbacks are attached on every enable, after the model
            // listeners, and are detached again in OnManagedDisable.
            AddEventListeners();
            Purchasing.AddOnPurchaseFailedListener(OnPurchasePendingFailed);
            Purchasing.AddOnPurchaseCanceledListener(OnPurchasePendingCanceled);

            _performanceTracker.SetActive(false);
            _cacheText.SetText(string.Empty);
            _frameRateText.SetText(string.Empty);
            _memoryUsedText.SetText(string.Empty);

            // The quest button is enabled or disabled here only while FTUE is active, following
            // the FTUE lock; outside FTUE its state is left unchanged.
            if (FTUEManager.IsActive)
            {
                if (FTUEManager.ChallengeManagerLocked)
                {
                    DisableQuestButton();
                }
                else
                {
                    EnableQuestButton();
                }
            }
        }

        protected override void OnManagedDisable()
        {
            // Tearing down the view removes the input blocker and cancels all scheduled sale-end
            // refreshes before the display values are snapped.
            DestroyBlocker();
            ClearSaleExpirations();

            if (_updateValuesOnDisable || _displayUpdateActive)
            {
                _displayUpdateActive = false;
                _player.CreditsDisplay = _player.credits;
                _player.MonopolyBucksDisplay = _player.MonopolyBucks;
            }

            // remove after setting the above values so we don't get stuck in a loop
            RemoveModelListeners();
            RemoveEventListeners();

            Purchasing.RemoveOnPurchaseFailedListener(OnPurchasePendingFailed);
            Purchasing.RemoveOnPurchaseCanceledListener(OnPurchasePendingCanceled);

            // If a count-up was still running, "coinCountUpEnd" is sent here, because
            // UpdateDisplay will not run again to send it. The running flags themselves are left
            // as they are.
            if (_updatingCoins || _updatingBucks)
            {
                EventManager.TriggerEvent("coinCountUpEnd");
            }
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Virtual so subclasses can wrap more animators; the base version wraps the six serialized
        /// ones.
        /// </summary>
        protected virtual void InitializeAnimatorManagers()
        {
            _dashboardAnimatorManager = new AnimatorManager(_dashboardAnimator);
            _navMenuAnimatorManager = new AnimatorManager(_navMenuAnimator);
            _levelBarAnimatorManager = new AnimatorManager(_levelBarAnimator);
            _currenciesAnimatorManager = new AnimatorManager(_currenciesAnimator);
            _questsAnimatorManager = new AnimatorManager(_questsAnimator);
            _buyButtonAnimatorManager = new AnimatorManager(_buyButtonAnimator);
        }

        /// <summary>
        /// Does nothing during FTUE or when the widget list is null. Otherwise each listed id is
        /// spawned with queue updates off, and then the queue is updated once.
        /// </summary>
        protected void SpawnWidgets()
        {
            // no widgetsw during FTUE
            if (FTUEManager.IsActive)
            {
                return;
            }

            var widgetModel = BaseModel<WidgetModel>.Instance;
            if (widgetModel.widgets != null)
            {
                _updateWidgetQueue = false;
                foreach (WidgetDataModel widget in widgetModel.widgets)
                {
                    SpawnAvailableWidgets(widget.id);
                }
                _updateWidgetQueue = true;
                EventManager.TriggerEvent("updateWidgetQueue");
            }
        }
        /// <summary>
        /// Only the three known widget ids are spawned; any other id is ignored.
        /// </summary>
        protected void SpawnAvailableWidgets(string widgetId)
        {
            switch (widgetId)
            {
                case "tycoon":
                    SpawnTycoonTrophyWidget();
                    break;
                case "starterPack":
                    SpawnStarterPackWidget();
                    break;
                case "hotOffer":
                    SpawnHotOfferWidget();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unlike OnBurgerButtonPressed, this sets the state to closed, so it is safe to call when
        /// the menu is already shut.
        /// </summary>
        protected void CloseBurgerMenu()
        {
            _burgerActive = false;
            _navMenuAnimatorManager.SetParameter("bShow", _burgerActive);
            _burgerBlocker.SetActive(_burgerActive);
        }

        /// <summary>
        /// Forcing the update reseeds both display values from the real ones before the rollback
        /// check.
        /// </summary>
        protected virtual void OnRefreshAll()
        {
            InitializePlayerModelDisplay(true);
        }

        /// <summary>
        /// A season end that arrived while popups were open is handled here, once all popups have
        /// closed and no dialog is running.
        /// </summary>
        protected virtual void OnAllPopupsClosed()
        {
            if (_tycoonSeasonEnded && !DialogManager.DialogSequenceActive)
            {
                RequestTycoonSeasonRewardModel();
            }
        }

        // Quest
        protected virtual void UpdateTaskDisplay()
        {
            // can happen if we get a refresh of taskIds from a task awarded while
            // in progress of completing current task
            var activeTasks = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();
            // Redraws the challenge panel from the active challenge and its data. With no active
            // challenge, the "none" layout is shown instead.
            if (activeTasks == null)
            {
                // still need to setup the no task message
                SetTaskDisplayToNoneActive();
                return;
            }

            // A new id starts completion tracking over, so the completion sound can play again.
            var activeId = activeTasks.id;
            if (activeId != _lastTaskId)
            {
                // reset on new task Id
                _lastTaskId = activeId;
                _taskCompleted = false;
            }

            var taskModel = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(activeId);
            
            // Without the challenge data, the panel keeps whatever it showed before and only a
            // warning is logged.
            if (taskModel == null)
            {
                Debug.LogWarning("[BaseDashboardView] - Could not find task data model for task with Id = " + activeId);
                return;
            }

            var taskProgress = activeTasks.progress;
            var goalString = _taskStringFormat.Format(taskModel.goal);
            // Example: goal 5 formatted as "5" turns the template "Spin # times" into "Spin 5
            // times". The stat adds the slot id in parentheses.
            var descriptionString = taskModel.descriptionTemplate.Replace("#", goalString);
            StatsManager.ActiveChallenge = string.Format("{0} ({1})", descriptionString, taskModel.slotId);

            // format the html text
            _questDescriptionText.SetText(descriptionString);
            // A goal of 1 or less hides the progress counter, since a single-step challenge needs
            // no "x of y".
            if (taskModel.goal <= 1)
            {
                _questAmountText.Text.gameObject.SetActive(false);
            }
            else
            {
                _questAmountText.Text.gameObject.SetActive(true);
                _questAmountText.SetText(taskProgress, taskModel.goal);
            }

            // Example: progress 3 with goal 5 gives 0.6, so the blend is 0.6 and the
            // ChallengeProgress stat is "60".
            _taskProgress = (float)taskProgress / (float)taskModel.goal;
            StatsManager.ChallengeProgress = string.Format("{0:F0}", _taskProgress * 100);

            if (_taskProgress >= 1)
            {
                // The completion stat and "tComplete" trigger fire only on the update where
                // progress first reaches 1, and only after a quest model update has arrived. The
                // stat reports the minimum of the first possible reward along with the challenge's
                // bet and spins.
                if (_previousTaskProgressData < 1 && _taskModelUpdated)
                {
                    bool featured = !string.IsNullOrEmpty(taskModel.featured);
                    string taskType = featured ? "featured_task" : "normal_task";
                    StatsManager.SetField("id", activeTasks.id);
                    StatsManager.SetField("task_type", taskType);
                    Stat.ChallengeComplete(taskModel.possibleRewards[0].min, activeTasks.bet, activeTasks.spins);
                    _questsAnimatorManager.SetTrigger("tComplete");
                }

                _previousTaskProgressData = _taskProgress;

                _questsAnimatorManager.SetParameter("bComplete", true);
                _questsAnimatorManager.SetParameter("bAlert", true);
                _questsAnimatorManager.SetParameter("bActive", true);

                // Sound and FTUE stat fire once per challenge id, guarded by _taskCompleted.
                if (!_taskCompleted)
                {
                    if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_SelectFirstTask))
                    {
                        Stat.FTUEStage(FTUEStat.FTUE_Stat_CompleteFirstTask);
                    }
                    _taskCompleted = true;

                    SoundManager.PlaySound(_questCompleteAlert);
                }
            }
            else
            {
                // Below completion, the alert depends on the quest model rather than on this
                // challenge.
                SetTaskAlert();
                _previousTaskProgressData = _taskProgress;
                _questsAnimatorManager.SetParameter("bComplete", false);
                _questsAnimatorManager.SetParameter("bActive", true);
            }

            _taskProgressDisplayTimer = _taskProgressDisplayTime;
            // The quests animator's current blend is saved before OnTaskUpdate writes the new one,
            // so overrides can animate from the old value to the new.
            _previousTaskProgress = _questsAnimatorManager.GetFloatParameter("fBlend");

            OnTaskUpdate();
        }

        /// <summary>
        /// The base version jumps the quest bar straight to the new progress.
        /// </summary>
        protected virtual void OnTaskUpdate()
        {
            _questsAnimatorManager.SetParameter("fBlend", _taskProgress);
        }

        /// <summary>
        /// A completable quest shows the alert unless FTUE is active with the challenge manager
        /// locked. An unviewed quest shows it only outside FTUE. Otherwise the alert is off.
        /// </summary>
        private void SetTaskAlert()
        {
            if (QuestModel.Instance.HasCompletableQuest())
            {
                _questsAnimatorManager.SetParameter("bAlert", !FTUEManager.IsActive || !FTUEManager.ChallengeManagerLocked);
            }
            else if (QuestModel.Instance.HasUnviewedQuest())
            {
                _questsAnimatorManager.SetParameter("bAlert", !FTUEManager.IsActive);
            }
            else
            {
                _questsAnimatorManager.SetParameter("bAlert", false);
            }
        }
        /// <summary>
        /// During FTUE, below the tasks level, the message names the unlock level; otherwise it
        /// shows the configured no-task text. Description and counter are blanked with a single
        /// space, and the bar and stats are reset.
        /// </summary>
        private void SetTaskDisplayToNoneActive()
        {
            _questsAnimatorManager.SetParameter("bActive", false);
            _questsAnimatorManager.SetParameter("bComplete", false);
            SetTaskAlert();

            if (FTUEManager.IsActive && PlayerModel.Instance.level < FtueModel.Instance.tasksLevel)
            {
                _taskMessageText.SetText(string.Format(UNLOCK_TASK_AT_LEVEL, FtueModel.Instance.tasksLevel));
            }
            else
            {
                _taskMessageText.SetText(_noTaskSelectedMessage);
            }

            //hide the description and bar
            _questDescriptionText.SetText(" ");
            _questAmountText.Text.SetText(" ");
            _questsAnimatorManager.SetParameter("fBlend", 0);
            StatsManager.ActiveChallenge = "None";
            StatsManager.ChallengeProgress = "0";
        }

        /// <summary>
        /// Removes every scheduled sale-end process by name, then empties the list so the names are
        /// not removed twice.
        /// </summary>
        protected virtual void ClearSaleExpirations()
        {
            for(int i = 0; i < _scheduledSaleExpirations.Count; i++)
            {
                RemoveProcess(_scheduledSaleExpirations[i]);
                
            }

            _scheduledSaleExpirations.Clear();
        }

        /// <summary>
        /// Runs on every store list update and once from OnResourcesLoaded. Any pending refresh is
        /// over, so the flag is cleared and all old sale timers are dropped before they are rebuilt
        /// from the current list.
        /// </summary>
        protected virtual void OnStoreListUpdated()
        {
            _refreshingStore = false;

            // clear all old timers
            ClearSaleExpirations();

            var stores = StoreListModel.Instance.stores;
            var serverTime = ServerTimeUtil.serverTimeNow();
            foreach (StoreDataModel dataModel in stores)
            {
                // trigger sale for coin store in dashboard
                if (dataModel.type == SALE_BUTTON_STORE)
                {
                    _buyButtonAnimatorManager.SetParameter(AP_Sale, dataModel.shopEvent);
                    _dashboardAnimatorManager.SetParameter(AP_Sale, dataModel.shopEvent);
                }

                // set callback for end of sale
                // one each store type, end time should be the same.
                if (dataModel.shopEvent)
                {
                    // add 5 second delay to make sure server has processed event end
                    double timeLeft = (dataModel.durationEnd - serverTime) + 5;
                    // Example: durationEnd 1000 and server time 990 give 15 s, so a timed call
                    // named "StoreEventSaleEnd" plus the store type runs the refresh in 15 s. If
                    // the end is more than 5 s in the past, the refresh is sent now, and that also
                    // clears any timers already added in this loop.
                    if (timeLeft > 0)
                    {
                        _scheduledSaleExpirations.Add(STORE_EVENT_SALE_END + dataModel.type);
                        AddTimedCall(STORE_EVENT_SALE_END + dataModel.type, (float)timeLeft, RefreshShopsFromServer);
                    }
                    else
                    {
                        RefreshShopsFromServer();
                    }
                }
            }

            // Widgets spawn only on real store updates, not on the OnResourcesLoaded pass, and
            // only while no promo popup is open.
            if (Instance != null
                && !_calledFromResourcesLoaded 
                && PromoPopupController.GetPopupCount() < 1)
            {
                SpawnWidgets();
            }
            if (_calledFromResourcesLoaded)
            {
                _calledFromResourcesLoaded = false;
            }
        }

        /// <summary>
        /// Blocks the store buttons and cancels remaining sale timers, then asks the server for the
        /// "shop" and "bundle_mapper" models; the resulting store list update clears the flag.
        /// </summary>
        private void RefreshShopsFromServer()
        {
            _refreshingStore = true;
            ClearSaleExpirations();
            string[] models = { "shop", "bundle_mapper" };
            ServerRefreshUtil.SendRefreshRequest(null, null, true, models);
        }

        /// <summary>
        /// The flag is set right away. If a dialog or popup is up, the request waits for
        /// OnAllPopupsClosed.
        /// </summary>
        protected void OnTycoonSeasonEnd()
        {
            _tycoonSeasonEnded = true;
            if (!DialogManager.DialogSequenceActive && PopupManager.GetPopupCount() <= 0)
            {
                RequestTycoonSeasonRewardModel();
            }
        }

        /// <summary>
        /// Sends end-of-season stats on every update of this model. A player who made a tier gets
        /// the finish popup, and the season flags stay set until that display completes. Otherwise
        /// the flags are cleared here, both locally and on the model. Auto currency snapping is
        /// turned off in both cases.
        /// </summary>
        protected virtual void OnSeasonRewardModelUpdated()
        {
            BaseModel<TycoonModeSeasonRewardModel>.Instance.SendEndOfSeasonStats();
            _autoUpdateCurrency = false;

            if (BaseModel<TycoonModeSeasonRewardModel>.Instance.PlayerMadeTier)
            {
                PopupManager.AddPopup("SeasonFinishPopupData");
            }
            else
            {
                _tycoonSeasonEnded = false;
                BaseModel<TycoonModeSeasonRewardModel>.Instance.seasonEnded = false;
            }
        }

        /// <summary>
        /// Resets everything the season flow set: both flags, the model flag and the input block.
        /// It also arms _autoUpdateCurrency so the next player model update snaps the counters to
        /// the real values.
        /// </summary>
        protected virtual void OnSeasonRewardDisplayComplete()
        {
            //display complete event may get triggered multiple times, do not repeat this logic
            //if we get here after requesting updated rewards, it's because the user tapped elsewhere 
            // and we skipped the popup
            _tycoonSeasonEnded = false;
            _tycoonSeasonEndRequested = false;
            BaseModel<TycoonModeSeasonRewardModel>.Instance.seasonEnded = false;
            EventManager.TriggerEvent(EVENT_BLOCK_INPUT, false);
            _autoUpdateCurrency = true;
        }

        /// <summary>
        /// Sends a coin-source stat with the quantity of each coin reward. A null model or an empty
        /// reward array sends nothing.
        /// </summary>
        private void OnRatingRewardModelUpdated()
        {
            RatingRewardModel model = BaseModel<RatingRewardModel>.Instance;
            if (model != null)
            {
                var rewards = model.rewards;
                if(rewards != null && rewards.Length > 0)
                {
                    foreach(var reward in rewards)
                    {
                        if (reward.IsCoins())
                        {
                            Stat.RateUsCoinSource(reward.quantity);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Private, but still reachable from outside through the INSTANT_SHOW_COINS event and the
        /// auto-update path.
        /// </summary>
        private void InstantShowCoins()
        {
            _player.CreditsDisplay = _player.credits;
            _coinText.SetText(_player.CreditsDisplay);
        }

        /// <summary>
        /// The first event parameter must be a boxed int, since it is cast directly; it is sent
        /// after -1 as the quest log's second argument.
        /// </summary>
        protected virtual void OnDialogShowQuest(object[] paramList)
        {
            var taskIndex = (int)paramList[0];
            object[] popupParams = new object[] { -1, taskIndex };
            PopupManager.AddPopup("QuestLogData", popupParams);
        }

        protected void OnCountUp()
        {
            _cancelCountUpButton.SetActive(true);
        }

        /// <summary>
        /// At the end of a count-up during a dialog sequence, the dialog is advanced to its next
        /// event.
        /// </summary>
        protected void OnCountUpComplete()
        {
            if (DialogManager.DialogSequenceActive)
            {
                DialogManager.ActivateNextDialogEvent();
            }

            _cancelCountUpButton.SetActive(false);
        }

        /// <summary>
        /// A click on the blocker only cancels while a count-up is running.
        /// </summary>
        public void OnClickBlockerClicked()
        {
            if(_displayUpdateActive)
            {
                OnCancelCountUpButton();
            }
        }

        /// <summary>
        /// Cancelling sets the timer to the coin duration, so the next UpdateDisplay sees it as
        /// elapsed and snaps the final values.
        /// </summary>
        public void OnCancelCountUpButton()
        {
            if(_displayUpdateActive)
            {
                _displayUpdateTimer = _displayUpdateTime;
            }

            _cancelCountUpButton.SetActive(false);
        }

        protected void UnlockQuestManager()
        {
            EnableQuestButton();
        }

        /// <summary>
        /// The tycoon widget is added only when the player can enter tycoon mode and a season is
        /// active.
        /// </summary>
        protected void SpawnTycoonTrophyWidget()
        {
            // make sure model interpretation should agree with logic below
            if (!BaseModel<TycoonModeModel>.Instance.CanEnterTycoonMode ||
            !BaseModel<TycoonModeModel>.Instance.SeasonActive)
            {
                return;
            }

            WidgetManager.AddWidget("tycoon", _updateWidgetQueue);
        }

        /// <summary>
        /// When the starter pack store is missing, an event is sent so any existing starter pack
        /// widget removes itself; the hot offer method below follows the same pattern.
        /// </summary>
        protected void SpawnStarterPackWidget()
        {
            if (BaseModel<StoreListModel>.Instance.HasStoreType("starter_pack")) 
            {
                WidgetManager.AddWidget("starterPack", _updateWidgetQueue);

            }
            else
            { 
                // to be used in situations where user moves from achieving starter pack, and the pack is 
                // no longer available, should remove the starter pack widget
                EventManager.TriggerEvent("removeStarterPackWidget");
            }
        }

        protected void SpawnHotOfferWidget()
        {
            if (BaseModel<StoreListModel>.Instance.HasStoreType("hot_offer"))
            {
                WidgetManager.AddWidget("hotOffer", _updateWidgetQueue);
            }
            else
            {
                // to be used in situations where the hot offer is 
                // no longer available, should remove the hot offer widget
                EventManager.TriggerEvent("removeHotOfferWidget");
            }
        }

        /// <summary>
        /// Method will check in with the server response of coins and monopoly bucks when the tycoon season was not made.
        /// PS: Server events increment coin and bmbuck displayed values regardless of what happens.
        /// </summary>
        protected void CheckIfRollbackNeeded()
        {
            // Only while a season end is pending, each displayed value is lowered by the season's
            // total reward, clamped at 0. Example: 50 displayed bucks and an 80-bucks reward give
            // 0. The bucks result is cast to int after a float Max.
            if (_tycoonSeasonEnded)
            {
                _player.CreditsDisplay = Math.Max(_player.CreditsDisplay - BaseModel<TycoonModeSeasonRewardModel>.Instance.TotalCoinReward, 0);
                _player.MonopolyBucksDisplay = (int)Mathf.Max(_player.MonopolyBucksDisplay - BaseModel<TycoonModeSeasonRewardModel>.Instance.TotalMbReward, 0);
            }
        }


        /// <summary>
        /// Mouse button 0 starts the particle on press and stops it on release. While it plays, the
        /// effect transform follows the pointer through the effects camera.
        /// </summary>
        private void EffectParticleHandler()
        {
            if (Input.GetMouseButtonDown(0)) 
            {
                _effectParticle.Play();
            }
            if (Input.GetMouseButtonUp(0)) 
            {
                _effectParticle.Stop();
            }
            if (_effectParticle.isPlaying) {
                _effectTransform.position = _effectsCamera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        /// <summary>
        /// One count-up step per frame. The player's display fields stay at the starting values
        /// during the count-up; only the text is interpolated, and the fields are overwritten with
        /// the real values at the end.
        /// </summary>
        private void UpdateDisplay()
        {
            _displayUpdateTimer += Time.deltaTime;

            if (_displayUpdateTimer >= _displayUpdateTime)
            {
                // On finish, the flags are cleared before the completion callbacks. The display is
                // then snapped, and a separate end event is sent for each currency that was
                // counting.
                _updateValuesOnDisable = false;
                _displayUpdateActive = false;
                OnCountUpComplete();
                ImmediatePlayerModelDisplay();

                if (_updatingCoins) 
                {
                    _updatingCoins = false;
                    EventManager.TriggerEvent("coinCountUpEnd");

                    // when user gets a reward at the end of tycoon mode
                    // routine needs to refresh player model
                    // and immediately trigger tycoon season ended and quests event
                    // race condition, need to re-enable letter box input block when player model is refreshed
                    if (DialogManager.DialogSequenceActive && !FTUEManager.IsActive)
                    {
                        EventManager.TriggerEvent(EVENT_BLOCK_INPUT, false);
                    }
                }

                if(_updatingBucks)
                {
                    _updatingBucks = false;
                    EventManager.TriggerEvent("coinCountUpEnd");
                }

            }
            else
            {
                // Example: credits 1000, display 400, duration 2 s; at 0.5 s the scalar is 0.25,
                // floor(0.25 × 600) = 150, so 550 is shown. If credits are below the display
                // value, the negative step makes Math.Min show the real value at once.
                float coinScalar = _displayUpdateTimer / _displayUpdateTime;
                float mbScalar = _displayUpdateTimer / _mbdisplayUpdateTime;
                if (_player.CreditsDisplay != _player.credits)
                {
                    if (coinScalar > 1.0)
                        coinScalar = 1;

                    long currentCredits = (long)Math.Floor(
                        coinScalar * (double)(_player.credits - _player.CreditsDisplay))
                        + _player.CreditsDisplay;

                    _coinText.SetText(Math.Min(_player.credits, currentCredits));
                }

                if (_player.MonopolyBucksDisplay != _player.MonopolyBucks)
                {
                    if (mbScalar > 1.0)
                        mbScalar = 1;

                    // Same interpolation for bucks, with its own duration, Mathf.FloorToInt and
                    // int arithmetic; the result is capped at the real balance before the cast to
                    // long.
                    int currentBucks = Mathf.FloorToInt(
                        mbScalar * (_player.MonopolyBucks - _player.MonopolyBucksDisplay))
                        + _player.MonopolyBucksDisplay;

                    _monopolyBucksText.SetText((long)Mathf.Min(_player.MonopolyBucks, currentBucks));
                }
            }
        }

        /// <summary>
        /// The first event parameter must be a boxed bool. False removes the blocker; true creates
        /// one only if none exists, so repeated blocks do not stack.
        /// </summary>
        private void OnBlockInputEvent(object[] paramList)
        {
            bool block = (bool)paramList[0];
            if (!block)
            {
                DestroyBlocker();
            }
            else
            {
                // only block if not already blocking
                if (_inputBlockerInstance == null)
                {
                    _inputBlockerInstance = GameObject.Instantiate(_inputBlockerPrefab);
                }
            }
        }

        /// <summary>
        /// The first event parameter must be a boxed bool; it decides whether disabling the view
        /// snaps the display values.
        /// </summary>
        private void SetUpdateOnDisable(object[] paramList)
        {
            bool update = (bool)paramList[0];
            _updateValuesOnDisable = update;
        }

        private void DestroyBlocker()
        {
            if (_inputBlockerInstance != null)
            {
                Destroy(_inputBlockerInstance);
                _inputBlockerInstance = null;
            }
        }

        /// <summary>
        /// True fires the "Pressed" trigger and false fires "Normal" on the quests animator.
        /// </summary>
        private void OnSimulateTaskManagerButtonPress(object[] paramList)
        {
            bool normalized = (bool)paramList[0];
            if (normalized)
            {
                _questsAnimatorManager.SetTrigger("Pressed");
            }
            else
            {
                _questsAnimatorManager.SetTrigger("Normal");
            }
        }

        /// <summary>
        /// Sends at most one request per season end: input is blocked and the "player" and
        /// "tycoon_mode" models are refreshed. The guard stays set until
        /// OnSeasonRewardDisplayComplete, even after success.
        /// </summary>
        private void RequestTycoonSeasonRewardModel()
        {
            // refreshing the player model will trigger this model to update before we finish
            // displaying dialog sequence, so just going to grab the model and display immediately.
            if (!_tycoonSeasonEndRequested)
            {
                _tycoonSeasonEndRequested = true;
                EventManager.TriggerEvent(EVENT_BLOCK_INPUT, true);
                ServerRefreshUtil.SendRefreshRequest(OnRequestTycoonSeasonRewardModelSuccess, new string[] { "player", "tycoon_mode" });
            }
        }

        private void OnRequestTycoonSeasonRewardModelSuccess()
        {
            // Success only lifts the input block; the popup decision is made in
            // OnSeasonRewardModelUpdated.
            EventManager.TriggerEvent(EVENT_BLOCK_INPUT, false);
        }

        private void OnRatingsModelUpdated()
        {
            // Hands every ratings model update to the model's own DoRatingsModel.
            RatingModel.Instance.DoRatingsModel();
        }
        #endregion
    }
}
