/*
 * Runs the gift center popup, a window with three tabs (income collects, friend gifts and friend
 * invites) that share one bottom button and one coin and bucks counter. The current GiftCenterMode
 * decides which panel, animator flags, button label and list refresh apply, and every Show method
 * sets it first. Lists come from the mailbox model and Mail.GiftCenter through callbacks
 * registered in OnPopupEnable, while row views report collects, toggles and vanishing rows back
 * through handlers wired in PopupStart. A collect raises the local credit or bucks target at once,
 * starts a fly-in effect whose completion event restarts the count-up in ManagedUpdate, and joins
 * a server batch. That batch is sent after two seconds, on switching to the gifts tab, or on
 * close. SetPopupParams must set the mode before PopupStart reads it.
 */
using SyneMex.AnimationManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using CYNOVIA.DataModels;
using CYNOVIA.Facebook;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using Mail= CYNOVIA.Mail;

using SyneMex.Events;
using SyneMex.ServerComs.Models;
using TMPro;
using SyneMex.Utils;

namespace CYNOVIA.UI
{
    //CLASS SUMMARY:  calss for gift center popup. .
    public class GiftCenterPopup : Popup
    {
        #region CONSTANTS
        /// <summary>
        /// Key of the delayed call that OnGiftCollected registers; SendBatchedCollects removes the
        /// call under the same key, so a manual flush cancels the pending timer.
        /// </summary>
        public const string TIMED_CALL_ID = "batchedGiftCollect";
        /// <summary>
        /// Event names that the fly-in effects raise on completion; the popup listens for them to
        /// restart the matching count-up.
        /// </summary>
        public const string UPDATE_MAILCENTER_COINS = "updateMailCenterCoins";
        public const string UPDATE_MAILCENTER_BUCKS = "updateMailCenterBucks";
        /// <summary>
        /// Names of animator bool parameters and triggers set through the AnimatorManager fields;
        /// they must match the parameters in the animator controllers.
        /// </summary>
        private const string TAB_ACTIVE = "bTabActive";
        private const string MSG_FRIEND = "bMsgFriend";
        private const string MSG_INVITE = "bMsgInvite";
        private const string SELECT_ALL = "bSelected";
        private const string CLAIM_ALL = "tClaimAll";
        private const string ALERT = "bAlert";
        private const string ADD_COINS = "tAddCoins";
        private const string ADD_BUCKS = "tAddBucks";
        private const string SHOW_FACEBOOK = "bShowFacebook";
        private const string COLLECT_LIMIT_TEXT = "You've exceeded your daily friends gifts collect limit. Comeback tomorrow to collect more!";
        private const string NO_GIFTS_TEXT = "You have collected all available gifts. Check back soon for more gifts to claim.";
        #endregion
        #region GAME DATA
        /// <summary>
        /// Set to zero when their tab is shown and incremented on each list refresh in that tab;
        /// being static, they are shared by all instances of the popup.
        /// </summary>
        public static int revenueRefreshCount;
        public static int giftRefreshCount;
        /// <summary>
        /// Each scroller is given six pooled rows in PopupAwake; the child transforms of each
        /// scroller are the row views that the Initialize callback methods subscribe to.
        /// </summary>
        [Header("Scrollers")]
        public IncomeVirtualScroller revenueVirtualScroller;
        public GiftVirtualScroller messageVirtualScroller;
        public FriendsVirtualScroller friendVirtualScroller;
        #endregion //GAME DATA
        #region TEXT FIELDS
        /// <summary>
        /// coinsAmount and bucksAmount show the animated display values, not the model values, so
        /// they can lag the player's balance while a count-up runs.
        /// </summary>
        [Space(15)]
        [Header("Text Fields")]
        public TMP_Text coinsAmount;
        public TMP_Text bucksAmount;
        public TMP_Text bottomButtonLabel;
        public TMP_Text inviteFBRewardLabel;
        public TMP_Text facebookText;
        #endregion //TEXT FIELDS
        #region PANELS
        /// <summary>
        /// Only one of incomePanel, giftsPanel and invitesPanel is active at a time; each Show
        /// method switches all three.
        /// </summary>
        [Space(15)]
        [Header("Panels")]
        public GameObject incomePanel;
        public GameObject giftsPanel;
        public GameObject invitesPanel;
        public GameObject enableFriendsPanel;
        public GameObject enableSelectAllPanel;
        public GameObject enableSearchPanel;
        public GameObject inviteLimitReachedPanel;
        public GameObject noGiftsPanel;
        public GameObject nothingToCollect;
        public GameObject inviteFbRewardPanel;
        #endregion //PANELS
        #region BUTTONS
        /// <summary>
        /// Its interactable state comes from UpdateClaimButtonStatus in the claim tabs and from
        /// UpdateSendButtonText in the invites tab.
        /// </summary>
        [Space(15)]
        [Header("Buttons")]
        public Button bottomButton; // claim all or invite depending on mode
        #endregion //BUTTONS
        #region REWARD PANELS
        /// <summary>
        /// The three slots are filled in reward order by OnAcceptAllRewardRecieved; a reward after
        /// the third gets no slot.
        /// </summary>
        [Space(15)]
        [Header("AcceptAllRewards")]
        public GameObject rewardPanel1;
        public GameObject rewardPanel2;
        public GameObject rewardPanel3;
        public Image rewardImage1;
        public Image rewardImage2;
        public Image rewardImage3;
        public TMP_Text rewardAmount1;
        public TMP_Text rewardAmount2;
        public TMP_Text rewardAmount3;
        #endregion //REWARD PANELS
        #region ANIMATORS
        /// <summary>
        /// Each serialized Animator is wrapped in the private AnimatorManager beside it in
        /// PopupAwake, and the rest of the class sets parameters only through the managers.
        /// </summary>
        [Space(15)]
        [Header("Animators")]
        [SerializeField]
        protected Animator _GiftCenterAnimator;
        private AnimatorManager _AmGiftCenter;

        [SerializeField]
        protected Animator _IncomeTabAnimator;
        private AnimatorManager _AmIncomeTab;

        [SerializeField]
        protected Animator _GiftTabAnimator;
        private AnimatorManager _AmGiftTab;

        [SerializeField]
        protected Animator _InviteTabAnimator;
        private AnimatorManager _AmInviteTab;

        [SerializeField]
        protected Animator _FacebookLoginAnimator;
        private AnimatorManager _AmFBLogin;

        [SerializeField]
        protected Animator _CurrencyAnimator;
        private AnimatorManager _AmCurrency;

        [SerializeField]
        protected Animator _SelectAnimator;
        private AnimatorManager _AmSelectAll;
        #endregion //ANIMATORS
        #region PREFABS
        /// <summary>
        /// The prefabs are handed to the scrollers' Initialize calls as the templates for their
        /// pooled rows.
        /// </summary>
        [Space(15)]
        [Header("Prefabs")]
        public GameObject collectPrefab;
        public GameObject messagePrefab;
        public GameObject friendPrefab;
        #endregion //PREFABS
        #region MISC
        /// <summary>
        /// claimAllT is where claim-all fly-in effects start; coinT and buckT are where every
        /// effect ends.
        /// </summary>
        [Space(15)]
        [Header("Misc")]
        public InputField searchInput;
        public Transform claimAllT;
        public Transform coinT;
        public Transform buckT;
        /// <summary>
        /// A count-up takes three seconds, whatever the size of the change.
        /// </summary>
        private float _creditsDuration = 3f;
        private float _bucksDuration = 3f;
        /// <summary>
        /// True while a batch of collects is waiting for the delayed send; it keeps a second timer
        /// from being started.
        /// </summary>
        private bool _batchedCollects;
        /// <summary>
        /// Invitable friends with recently invited names removed; null until a friends list arrives
        /// or after the outbox first resets it.
        /// </summary>
        private FacebookFriendDataModel[] _inviteFriends;
        /// <summary>
        /// Names gathered from giftCenterRecentlyInvited events; FilterInviteFriends matches them
        /// against friend names, not ids.
        /// </summary>
        private readonly List<string> _recentlyInvited = new List<string>();
        private GiftCenterMode _currentMode;
        /// <summary>
        /// Counts rows that have reported going invisible; OnSlideAnimationComplete compares it
        /// with Mail.GiftCenter.CollectedGiftCount.
        /// </summary>
        private int claimAnimCount;
        /// <summary>
        /// _openAnimComplete is set once the open animation finishes; until then a requested start
        /// animation is deferred through _doForceShow.
        /// </summary>
        private bool _openAnimComplete;
        private bool _doForceShow;
        private bool _selectAllOn;
        private bool _hasShownOutboxAlready;
        private bool _updatingCoins;
        private bool _updatingBucks;
        /// <summary>
        /// Elapsed count-up time in seconds; OnUpdateCoins and OnUpdateBucks reset it to zero.
        /// </summary>
        private float _creditsTimeSoFar;
        private float _bucksTimeSoFar;
        /// <summary>
        /// _credits and _bucks are target values, and the Display fields are what the counters
        /// show; ManagedUpdate moves the counters from display to target.
        /// </summary>
        private long _credits;
        private long _creditsDisplay;
        private int _bucks;
        private int _bucksDisplay;
        /// <summary>
        /// Coins and bucks from single-gift collects in the current batch;
        /// OnAcceptAllRewardRecieved subtracts them from the server totals so they are not added
        /// twice.
        /// </summary>
        private int _batchedGiftDeltaCoins;
        private int _batchedGiftDeltaBucks;
        #endregion //MISC
        #region UNITY AND INIT

        // handle setting up data and UI
        protected override void PopupAwake()
        {
            _AmGiftCenter = new AnimatorManager(_GiftCenterAnimator);
            _AmIncomeTab = new AnimatorManager(_IncomeTabAnimator);
            _AmGiftTab = new AnimatorManager(_GiftTabAnimator);
            _AmInviteTab = new AnimatorManager(_InviteTabAnimator);
            _AmFBLogin = new AnimatorManager(_FacebookLoginAnimator);
            _AmCurrency = new AnimatorManager(_CurrencyAnimator);
            _AmSelectAll = new AnimatorManager(_SelectAnimator);
            // Each scroller gets six pooled rows; the collect, message and friend rows use
            // separate prefabs.
            revenueVirtualScroller.Initialize(collectPrefab, 6);
            messageVirtualScroller.Initialize(messagePrefab, 6);
            friendVirtualScroller.Initialize(friendPrefab, 6);
            // bShow is cleared again by OnPopupCloseButtonClicked.
            _AmGiftCenter.SetParameter("bShow", true);
        }

        // the first parameter is the mode the popup opens in
        protected override void SetPopupParams(object[] paramList)
        {
            // The cast throws if the list is empty or its first item is not a GiftCenterMode.
            _currentMode = (GiftCenterMode)paramList[0];
        }

        protected override void PopupStart()
        {
            // A fresh popup starts with no pending batch and an empty collected list, so
            // FilterGifts hides nothing from an earlier session.
            _batchedCollects = false;
            Mail.GiftCenter.ClearCollectedGifts();
            // Row callbacks are wired before any tab is shown, because showing a tab can render
            // rows and start their animations.
            InitializeRevenueCallbacks();
            InitializeMessageCallbacks();
            InitializeFriendToggledCallbacks();
            // Seeds the counters; their display values start equal to the targets, so opening the
            // popup does not count up from zero.
            UpdatePlayerCurrency();
            switch (_currentMode)
            {
                case GiftCenterMode.INVITES:
                    ShowOutbox();
                    break;
                case GiftCenterMode.INCOME:
                    ShowRevenueTab();
                    break;
                default:
                    // Covers GIFTS and any other mode; passing true skips the immediate render,
                    // and the list is drawn when the gifts requested in ShowGIFTS arrive through
                    // OnReceiveGifts.
                    ShowGIFTS(true);
                    if (FacebookManager.IsLoggedIn())
                    {
                        FacebookManager.RemoveAllGifts();
                    }
                    break;
            }
            Stats.Stat.GiftCenterPopup();
        }

        // Will auto enable event handlers 
        protected override void OnPopupEnable()
        {
            // Each listener registered here has a matching removal in OnPopupDisable; the two
            // lists must be changed together.
            BaseModel<GiftingModel>.Instance.AddListener(OnGiftingModelUpdated);
            EventManager.StartListening("acceptAllRewardEvent", OnAcceptAllRewardRecieved);
            EventManager.StartListening(UPDATE_MAILCENTER_COINS, OnUpdateCoins);
            EventManager.StartListening(UPDATE_MAILCENTER_BUCKS, OnUpdateBucks);
            // The back button goes through the close handler, so it respects the same FTUE stages
            // that block closing.
            EventManager.StartListening("backButtonPressed", OnPopupCloseButtonClicked);
            Mail.GiftCenter.RegisterForRequestGiftsCallback(OnReceiveGifts);
            FacebookManager.RegisterForInvitableFriends(OnRecieveInvitableFriends);
            EventManager.StartListening("giftCenterRecentlyInvited", RememberInvitedFriends);
            if (FTUEManager.IsActive)
            {
                EventManager.TriggerEvent("updateRenderingOrder");
            }
        }

        // Will auto disable event handlers
        protected override void OnPopupDisable()
        {
            BaseModel<GiftingModel>.Instance.RemoveListener(OnGiftingModelUpdated);
            EventManager.StopListening("acceptAllRewardEvent", OnAcceptAllRewardRecieved);
            EventManager.StopListening(UPDATE_MAILCENTER_COINS, OnUpdateCoins);
            EventManager.StopListening(UPDATE_MAILCENTER_BUCKS, OnUpdateBucks);
            EventManager.StopListening("backButtonPressed", OnPopupCloseButtonClicked);
            Mail.GiftCenter.UnRegisterForRequestGiftsCallback(OnReceiveGifts);
            FacebookManager.UnRegisterForInvitableFriends(OnRecieveInvitableFriends);
            EventManager.StopListening("giftCenterRecentlyInvited", RememberInvitedFriends);
            // If a count-up was running, coinCountUpEnd is raised so that listeners which got
            // coinCountUpStart also get its end.
            if (_updatingCoins || _updatingBucks)
            {
                EventManager.TriggerEvent("coinCountUpEnd");
            }
        }
          
        // CountUp coinsAmount and bucksAmount whenever value changes
        public override void ManagedUpdate()
        {
            // Interpolates linearly from the display value toward the target. _creditsDisplay
            // stays fixed until t reaches 1, so each frame measures from the same start. Example:
            // display 1000, target 1600, 1.5 s into a 3 s run: t = 0.5, diff = 600, increase =
            // 300, and the counter shows 1300.
            bool animateCoins = false;
            if (_creditsDisplay != _credits)
            {
                _creditsTimeSoFar += Time.deltaTime;
                float t = _creditsTimeSoFar / _creditsDuration;
                long diff = _credits - _creditsDisplay;
                // The product is a float, and rounding it to int limits the step to the int range
                // before it is widened to long.
                long increase = Mathf.RoundToInt(t * diff);
                long creditsDisplay = increase + _creditsDisplay;
                coinsAmount.SetText(CYNOVIA.Utils.StringFormatter.CoinFormat(creditsDisplay));
                // Once the duration has passed, the counter snaps to the exact target so rounding
                // leaves no gap.
                if (t >= 1.0f)
                {
                    _creditsDisplay = _credits;
                    coinsAmount.SetText(CYNOVIA.Utils.StringFormatter.CoinFormat(_creditsDisplay));
                    animateCoins = true;
                    _updatingCoins = false;
                }
            }

            bool animateBucks = false;
            if (_bucksDisplay != _bucks)
            {
                _bucksTimeSoFar += Time.deltaTime;
                float t = _bucksTimeSoFar / _bucksDuration;
                // Same interpolation for bucks, with the rounded step and the start value added in
                // one expression.
                long increase = Mathf.RoundToInt(t * (_bucks - _bucksDisplay)) + _bucksDisplay;
                bucksAmount.SetText(CYNOVIA.Utils.StringFormatter.BucksFormat(increase));
                if (t >= 1.0f)
                {
                    _bucksDisplay = _bucks;
                    bucksAmount.SetText(CYNOVIA.Utils.StringFormatter.BucksFormat(_bucksDisplay));
                    animateBucks = true;
                    _updatingBucks = false;
                }
            }

            // With both counters settled, the popup is removed from the ProcessManager, which
            // OnUpdateCoins and OnUpdateBucks add it to.
            if (_creditsDisplay == _credits && _bucksDisplay == _bucks)
            {
                SyneMex.ProcessManagement.ProcessManager.RemoveProcess(this);
            }

            // Raised in the frame a count-up finishes, to pair with the coinCountUpStart raised
            // when it began.
            if (animateCoins || animateBucks)
            {
                EventManager.TriggerEvent("coinCountUpEnd");
            }
        }

        /// <summary>
        /// The alert shows only while another tab is open and Mail.GiftCenter reports unseen
        /// revenues; the open tab never shows its own alert.
        /// </summary>
        private void UpdateIncomeTabIcon()
        {
            if (_currentMode != GiftCenterMode.INCOME
                && Mail.GiftCenter.HasUnseenRevenues())
            {
                _AmIncomeTab.SetParameter(ALERT, true);
            }
            else
            {
                _AmIncomeTab.SetParameter(ALERT, false);
            }
        }

        private void UpdateGiftsTabIcon()
        {
            if (_currentMode != GiftCenterMode.GIFTS
                && Mail.GiftCenter.HasUnseenGifts())
            {
                _AmGiftTab.SetParameter(ALERT, true);
            }
            else
            {
                _AmGiftTab.SetParameter(ALERT, false);
            }
        }

        /// <summary>
        /// Targets always follow the player model, but a display value is seeded only while it is
        /// zero. On the first call the counters therefore show the balance outright, and any later
        /// difference is animated by ManagedUpdate.
        /// </summary>
        private void UpdatePlayerCurrency()
        {
            PlayerModel player = BaseModel<PlayerModel>.Instance;
            _credits = player.credits;
            _bucks = player.MonopolyBucks;
            if (_creditsDisplay == 0)
            {
                _creditsDisplay = _credits;
            }
            if (_bucksDisplay == 0)
            {
                _bucksDisplay = _bucks;
            }
            coinsAmount.SetText(CYNOVIA.Utils.StringFormatter.CoinFormat(_creditsDisplay));
            bucksAmount.SetText(CYNOVIA.Utils.StringFormatter.BucksFormat(_bucksDisplay));
        }

        /// <summary>
        /// Any gifting model change refreshes the bottom button's label and interactable state for
        /// the current tab.
        /// </summary>
        private void OnGiftingModelUpdated()
        {
            UpdateSendButtonText();
        }

        /// <summary>
        /// Clicking the tab already open does nothing: no refresh, no sound and no stat.
        /// </summary>
        public void OnRevenueTabClicked()
        {
            if (_currentMode != GiftCenterMode.INCOME)
            {
                ShowRevenueTab();
                PlayButtonClickSound();
                Stats.Stat.GiftCenterIncomeTabClicked();
            }
        }

        public void OnGIFTSTabClicked()
        {
            if (_currentMode != GiftCenterMode.GIFTS)
            {
                ShowGIFTS(false);
                PlayButtonClickSound();
                Stats.Stat.GiftCenterGiftsTabClicked();
            }
        }

        public void OnOutBoxTabClicked()
        {
            if (_currentMode != GiftCenterMode.INVITES)
            {
                ShowOutbox();
                PlayButtonClickSound();
                Stats.Stat.GiftCenterInviteTabClicked();
            }
        }

        /// <summary>
        /// Clearing MSG_FRIEND hides the collect-limit message.
        /// </summary>
        public void OnCollectLimitOkButtonClicked()
        {
            _AmGiftCenter.SetParameter(MSG_FRIEND, false);
            PlayButtonClickSound();
        }

        /// <summary>
        /// Closing is blocked for the whole GoToIncome stage, and for the CollectIncome stage while
        /// collectable revenue remains. Otherwise the modal fades and bShow is cleared, and
        /// teardown happens later in CleanUpAndDestroy.
        /// </summary>
        protected override void OnPopupCloseButtonClicked()
        {
            if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_GoToIncome))
            {
                return;
            }
            if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CollectIncome) && Mail.GiftCenter.CollectableRevenueCount() > 0)
            {
                return;
            }
            PopupManager.FadeModal();
            _AmGiftCenter.SetParameter("bShow", false);
        }

        /// <summary>
        /// In the claim tabs, the bottom button and every row claim button are disabled before the
        /// accept-all request to stop repeat claims. The result comes back as acceptAllRewardEvent,
        /// and later refreshes restore the button through UpdateClaimButtonStatus.
        /// </summary>
        public void OnClaimAllButtonClicked()
        {
            PlayButtonClickSound();
            switch (_currentMode)
            {
                case GiftCenterMode.GIFTS:
                    if (Mail.GiftCenter.CollectableGiftCount() > 0 && Mail.GiftCenter.CanCollectGifts)
                    {
                        bottomButton.interactable = false;
                        messageVirtualScroller.DisableAllClaimButtons();
                        Mail.GiftCenter.AcceptAndSendAllGifts();
                    }
                    break;
                case GiftCenterMode.INCOME:
                    if (Mail.GiftCenter.CollectableRevenueCount() > 0)
                    {
                        bottomButton.interactable = false;
                        revenueVirtualScroller.DisableAllClaimButtons();
                        Mail.GiftCenter.AcceptAllRevenueCollects();
                    }
                    break;
                case GiftCenterMode.INVITES:
                    if (FacebookManager.InviteLimitReached())
                    {
                        inviteLimitReachedPanel.SetActive(true);
                        return;
                    }
                    // The second argument is true when no friend is checked.
                    Mail.GiftCenter.SendInvites(_inviteFriends, GetCountOfSelectedFriends() == 0);
                    break;
            }
        }

        /// <summary>
        /// The first parameter is a list of friend names. Names already known are skipped, so the
        /// invite list is refiltered and redrawn only when at least one name is new; for example,
        /// [Ann, Bob] with Ann known adds only Bob.
        /// </summary>
        private void RememberInvitedFriends(object[] parameters)
        {
            var invitedFriends = (List<string>)parameters[0];
            var anyInvitesAdded = false;
            foreach (var name in invitedFriends)
            {
                if (!_recentlyInvited.Contains(name))
                {
                    _recentlyInvited.Add(name);
                    anyInvitesAdded = true;
                }
            }
            if (anyInvitesAdded)
            {
                _inviteFriends = FilterInviteFriends(_inviteFriends);
                friendVirtualScroller.SetFriends(_inviteFriends);
            }
        }

        /// <summary>
        /// Paging applies only to the gifts and invites lists; in the income tab the arrows only
        /// play the click sound.
        /// </summary>
        public void OnLeftArrowButtonClicked()
        {
            PlayButtonClickSound();
            switch (_currentMode)
            {
                case GiftCenterMode.GIFTS:
                    messageVirtualScroller.PrevPage();
                    break;
                case GiftCenterMode.INVITES:
                    friendVirtualScroller.PrevPage();
                    break;
            }
        }

        public void OnRightArrowButtonClicked()
        {
            PlayButtonClickSound();
            switch (_currentMode)
            {
                case GiftCenterMode.GIFTS:
                    messageVirtualScroller.NextPage();
                    break;
                case GiftCenterMode.INVITES:
                    friendVirtualScroller.NextPage();
                    break;
            }
        }

        private List<string> GetAllFriendIds()
        {
            List<string> selectedIds = new List<string>();
            for (int i = 0; i < _inviteFriends.Length; i++)
            {
                selectedIds.Add(_inviteFriends[i].id);
            }
            return selectedIds;
        }

        private void OnCloseAnimationComplete()
        {
            CleanUpAndDestroy();
        }

        /// <summary>
        /// Pending collects are flushed first so they reach the server before the object is
        /// destroyed. Scroller data is then cleared, the scrollers disabled and Mail.GiftCenter
        /// told the gifts are closed. Finally the dashboard counters are told to show instantly,
        /// and in the CollectIncome stage, outside a dialog sequence, the task-manager FTUE step is
        /// triggered.
        /// </summary>
        public void CleanUpAndDestroy()
        {
            if (_batchedCollects)
            {
                SendBatchedCollects();
            }

            revenueVirtualScroller.SetRevenueCollects(null);
            messageVirtualScroller.SetUnCollectedGifts(null);

            revenueVirtualScroller.enabled = false;
            messageVirtualScroller.enabled = false;

            Mail.GiftCenter.GiftsClosed();

            EventManager.TriggerEvent("instantShowCoins");
            EventManager.TriggerEvent("instantShowBucks");

            if (!DialogManager.DialogSequenceActive && FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CollectIncome))
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToTaskManager), new Action<object[]>(FTUEManager.ActivateQuestManager), 0);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Removing the timed call first stops the delayed send from firing again after a manual
        /// flush. Zeroing the deltas means a later accept-all total is not reduced by coins or
        /// bucks already sent in this batch.
        /// </summary>
        private void SendBatchedCollects()
        {
            RemoveProcess(TIMED_CALL_ID);
            if (_batchedCollects)
            {
                _batchedCollects = false;
                _batchedGiftDeltaBucks = 0;
                _batchedGiftDeltaCoins = 0;
                Mail.GiftCenter.SendBatchedCollects();
            }
        }

        private void ShowRevenueTab()
        {
            // The mode is set before UpdateClaimButtonStatus and OnReceiveGifts, because both
            // branch on it.
            _currentMode = GiftCenterMode.INCOME;
            revenueRefreshCount = 0;

            _AmIncomeTab.SetParameter(TAB_ACTIVE, true);
            _AmGiftTab.SetParameter(TAB_ACTIVE, false);
            _AmInviteTab.SetParameter(TAB_ACTIVE, false);

            incomePanel.SetActive(true);
            giftsPanel.SetActive(false);
            invitesPanel.SetActive(false);
            enableSelectAllPanel.SetActive(false);

            UpdateClaimButtonStatus();
            bottomButton.gameObject.SetActive(true);
            _AmGiftCenter.SetParameter(MSG_FRIEND, false);
            OnReceiveGifts();
            UpdateSendButtonText();
            UpdateIncomeTabIcon();
            UpdateGiftsTabIcon();
        }

        /// <summary>
        /// justOpened skips the immediate render on first open. Any pending collect batch is always
        /// flushed before RequestGifts is called.
        /// </summary>
        private void ShowGIFTS(bool justOpened)
        {
            _currentMode = GiftCenterMode.GIFTS;
            giftRefreshCount = 0;
            _AmGiftTab.SetParameter(TAB_ACTIVE, true);
            _AmInviteTab.SetParameter(TAB_ACTIVE, false);
            _AmIncomeTab.SetParameter(TAB_ACTIVE, false);

            incomePanel.SetActive(false);
            giftsPanel.SetActive(true);
            invitesPanel.SetActive(false);
            enableSelectAllPanel.SetActive(false);

            UpdateClaimButtonStatus();
            bottomButton.gameObject.SetActive(true);
            _AmGiftCenter.SetParameter(MSG_FRIEND, false);
            UpdateSendButtonText();
            if (!justOpened)
            {
                OnReceiveGifts();
            }
            SendBatchedCollects();
            Mail.GiftCenter.RequestGifts();
            // Before the open animation ends, the start animation is deferred;
            // OnOpenAnimationComplete plays it.
            if (_openAnimComplete)
            {
                messageVirtualScroller.DoStartAnimation();
            }
            else
            {
                _doForceShow = true;
            }
            UpdateIncomeTabIcon();
            UpdateGiftsTabIcon();
        }

        /// <summary>
        /// In the gifts tab the button needs both CanCollectGifts and at least one collectable
        /// gift; in the income tab it needs collectable revenue. Invites fall to false here and are
        /// set by UpdateSendButtonText.
        /// </summary>
        private void UpdateClaimButtonStatus()
        {
            switch (_currentMode)
            {
                case GiftCenterMode.GIFTS:
                    bool canColGifts = Mail.GiftCenter.CanCollectGifts;
                    int collGiftsCount = Mail.GiftCenter.CollectableGiftCount();
                    bottomButton.interactable = canColGifts && collGiftsCount > 0;
                    break;
                case GiftCenterMode.INCOME:
                    bottomButton.interactable = Mail.GiftCenter.CollectableRevenueCount() > 0;
                    break;
                default:
                    bottomButton.interactable = false;
                    break;
            }
        }

        /// <summary>
        /// Subscribes to every pooled row under the gift scroller, so each child must carry a
        /// GiftCenterGiftView. Handlers are added with +=, so the method is meant to run once per
        /// popup, as PopupStart does.
        /// </summary>
        private void InitializeMessageCallbacks()
        {
            GiftCenterGiftView gc;
            Transform t = messageVirtualScroller.transform;
            foreach (Transform c in t)
            {
                gc = c.GetComponent<GiftCenterGiftView>();
                gc.onCollectButtonClicked += OnGiftCollected;
                gc.onConnectToFaceBookClicked += OnGIFTSConnectToFacebook;
                gc.OnElementInvisible += OnMailMessageInvisible;
            }
            // Both scrollers share OnSlideAnimationComplete, which decides when to refresh the
            // list.
            messageVirtualScroller.OnSlideAnimationComplete += OnSlideAnimationComplete;
        }

        /// <summary>
        /// Income rows report collects through OnRevenueCollected, which marks the revenue before
        /// taking the common gift path.
        /// </summary>
        private void InitializeRevenueCallbacks()
        {
            GiftCenterIncomeView gc;
            Transform t = revenueVirtualScroller.transform;
            foreach (Transform c in t)
            {
                gc = c.GetComponent<GiftCenterIncomeView>();
                gc.onCollectButtonClicked += OnRevenueCollected;
                gc.OnElementInvisible += OnMailMessageInvisible;
            }
            revenueVirtualScroller.OnSlideAnimationComplete += OnSlideAnimationComplete;

    }

        private void OnRevenueCollected(GiftDataModel gift, Vector3 pos)
        {
            // The revenue is flagged and marked collected in the mailbox model before
            // OnGiftCollected records it in the batch.
            gift.recentlyCollected = true;
            BaseModel<MailboxListModel>.Instance.MarkRevenueCollected(gift.id);
            OnGiftCollected(gift, pos);
        }

        /// <summary>
        /// A null gift is ignored. The Facebook login placeholder row starts a connect instead of
        /// being collected.
        /// </summary>
        private void OnGiftCollected(GiftDataModel gift, Vector3 pos)
        {
            if (gift == null)
            {
                return;
            }

            if (gift.IsFaceBookLoginButton)
            {
                OnGIFTSConnectToFacebook();
                return;
            }

            Mail.GiftCenter.AddCollectedGift(gift);
            // The sender's Facebook id goes with the collect only when the gift is to be sent
            // back; otherwise an empty string is passed.
            Mail.GiftCenter.BatchCollect(gift.id, (gift.SendGiftBack ? gift.senderFacebookId : string.Empty));
            Mail.GiftCenter.SendGiftCollectedStat(gift);

            // Only chips and bucks raise local totals, batch deltas and fly-in effects; other
            // reward types are still batched and recorded.
            int giftAmount = gift.RewardAmount;
            switch (gift.RewardType)
            {
                case "CHIPS":
                    AddLocalCredits(giftAmount);
                    _batchedGiftDeltaCoins += giftAmount;
                    // The target rises at once, but the counter starts moving only when the fly-in
                    // finishes and raises UPDATE_MAILCENTER_COINS.
                    DoFlyingCoins(pos);
                    break;

                case "MONOPOLY_BUCKS":
                    AddLocalBucks(giftAmount);
                    _batchedGiftDeltaBucks += giftAmount;
                    DoFlyingBucks(pos);
                    break;

                case "TOKEN":
                case "SLOT":
                case "DIAMOND":
                case "XP":
                case "MULTIPLIER":
                    //not currently handled
                    break;
            }

            // The first collect starts a two-second timer, and later collects join the pending
            // batch. Example: collects at 0 s and 1.5 s are both sent at about 2 s.
            if (!_batchedCollects)
            {
                _batchedCollects = true;
                AddDelayCall(TIMED_CALL_ID, 2.0f, SendBatchedCollects);
            }
            UpdateClaimButtonStatus();
            // noGiftsPanel follows the collectable count after each collect.
            noGiftsPanel.SetActive(Mail.GiftCenter.CollectableGiftCount() == 0);

        }

        /// <summary>
        /// Counts each row that goes invisible and starts a slide on the gift scroller if one is
        /// not already running.
        /// </summary>
        private void OnMailMessageInvisible(Transform t)
        {
            ++claimAnimCount;

            if (!messageVirtualScroller.IsSliding())
            {
                messageVirtualScroller.BeginSlideElements();
            }
        }

        /// <summary>
        /// The list is refreshed only when the number of vanished rows equals the number of
        /// collected gifts. Example: after three collects with two rows gone, the refresh waits for
        /// the third.
        /// </summary>
        private void OnSlideAnimationComplete()
        {
            if (Mail.GiftCenter.CollectedGiftCount != claimAnimCount)
            {
                return;
            }

            OnReceiveGifts();
        }

        /// <summary>
        /// Acts only when not logged in to Facebook. It marks the login as incentivized and sends
        /// the connect stat only when the player has no stored Facebook id. It then saves the login
        /// method, resets cached attributes and raises the reset event.
        /// </summary>
        private void SendFBConnectStatAndReset()
        {
            if (!FacebookManager.IsLoggedIn())
            {
                FacebookLogin.MarkLoginAsIncentivized();

                //We only send the Feature event for new or "adhoc" users try to connect outside of onboarding
                if (String.IsNullOrEmpty(BaseModel<PlayerModel>.Instance.facebook.fbid))
                {
                    Stats.Stat.FacebookConnectClickedConnect(Settings.GetString("facebookConnectIncentivizedLocation", string.Empty));
                }

                //Save Login Method as Facebook
                Settings.SetInt("LoginMethod", 2);

                //Reset CachedAttributes so that new login attributes can be sent
                Stats.StatsManager.ResetCachedAttributes();

                EventManager.TriggerEvent("reset");
            }
        }

        /// <summary>
        /// The gift-row, outbox and invites connect buttons all run the same handler.
        /// </summary>
        private void OnGIFTSConnectToFacebook()
        {
            SendFBConnectStatAndReset();
        }

        public void OnConnectToFaceBookClickedFromOutBox()
        {
            SendFBConnectStatAndReset();
        }

        public void OnConnectToFaceBookFromInvites()
        {
            SendFBConnectStatAndReset();
        }

        /// <summary>
        /// With revenues, the list shows and the bottom button stays visible. With none, the
        /// scroller is cleared, nothingToCollect appears and the button's interactable state is
        /// refreshed.
        /// </summary>
        private void UpdateRevenueCollects(List<GiftDataModel> revs)
        {
            if (revs != null && revs.Count > 0)
            {
                nothingToCollect.SetActive(false);
                revenueVirtualScroller.SetRevenueCollects(revs);
                bottomButton.gameObject.SetActive(true);
                return;
            }
            UpdateClaimButtonStatus();
            revenueVirtualScroller.SetRevenueCollects(null);
            nothingToCollect.SetActive(true);
        }

        /// <summary>
        /// Connect counts as enabled when the A/B flag is absent or not enabled.
        /// </summary>
        private bool FacebookConnectEnabled()
        {
            return (BaseModel<ABTestModel>.Instance.disableFacebookConnect == null || !BaseModel<ABTestModel>.Instance.disableFacebookConnect.enabled);
        }

        /// <summary>
        /// There are three cases. With gifts, the filtered list is shown. With no gifts and not
        /// logged in, only the login placeholder is shown (if connect is enabled) and the bottom
        /// button is hidden. With no gifts and logged in, the list is cleared.
        /// </summary>
        private void UpdateGiftsList(List<GiftDataModel> gifts)
        {
            noGiftsPanel.SetActive(Mail.GiftCenter.CollectableGiftCount() == 0);
            if (gifts != null && gifts.Count > 0)
            {
                List<GiftDataModel> filteredGifts = FilterGifts(gifts);
                messageVirtualScroller.SetUnCollectedGifts(filteredGifts);
                bottomButton.gameObject.SetActive(true);
                return;
            }
            if (!FacebookManager.IsLoggedIn())
            {
                List<GiftDataModel> list = new List<GiftDataModel>();
                if (FacebookConnectEnabled())
                {
                    list.Add(GetFaceBookLoginRequestGift());
                }
                messageVirtualScroller.SetUnCollectedGifts(list);
                bottomButton.gameObject.SetActive(false);
                return;
            }
            UpdateClaimButtonStatus();
            messageVirtualScroller.SetUnCollectedGifts(null);
        }

        /// <summary>
        /// Renders whichever claim tab is open and plays its start animation, or defers it until
        /// the open animation ends; in the invites tab only the tab alerts are updated.
        /// </summary>
        private void OnReceiveGifts()
        {
            if (_currentMode == GiftCenterMode.GIFTS)
            {
                List<GiftDataModel> gifts = BaseModel<MailboxListModel>.Instance.Gifts;
                UpdateGiftsList(gifts);
                giftRefreshCount++;
                if (_openAnimComplete)
                {
                    messageVirtualScroller.DoStartAnimation();
                }
                else
                {
                    _doForceShow = true;
                }
            }
            else if (_currentMode == GiftCenterMode.INCOME)
            {
                UpdateRevenueCollects(BaseModel<MailboxListModel>.Instance.Revenues);
                revenueRefreshCount++;
                if (_openAnimComplete)
                {
                    revenueVirtualScroller.DoStartAnimation();
                }
                else
                {
                    _doForceShow = true;
                }
            }
            UpdateIncomeTabIcon();
            UpdateGiftsTabIcon();
        }

        /// <summary>
        /// Drops gifts already collected this session. When not logged in and connect is enabled, a
        /// login placeholder is put first unless the first item already is one. Example: [A
        /// collected, B] becomes [login, B]. A null or empty input is returned unchanged.
        /// </summary>
        private List<GiftDataModel> FilterGifts(List<GiftDataModel> gifts)
        {
            if (gifts != null && gifts.Count > 0)
            {
                var filteredGifts = new List<GiftDataModel>();
                GiftDataModel item;
                for (int i = 0; i < gifts.Count; i++)
                {
                    item = gifts[i];
                    if (!Mail.GiftCenter.HasCollectedGift(item.id))
                    {
                        filteredGifts.Add(item);
                    }
                }
                item = null;
                if (!FacebookManager.IsLoggedIn() && FacebookConnectEnabled())
                {
                    if (filteredGifts.Count > 0)
                    {
                        item = filteredGifts[0];
                        if (!item.IsFaceBookLoginButton)
                        {
                            filteredGifts.Insert(0, GetFaceBookLoginRequestGift());
                        }
                    }
                    else
                    {
                        filteredGifts.Insert(0, GetFaceBookLoginRequestGift());
                    }
                }
                return filteredGifts;
            }
            return gifts;
        }

        private GiftDataModel GetFaceBookLoginRequestGift()
        {
            return GiftingModel.FacebookLoginRequest;
        }

        /// <summary>
        /// Fills up to three panels from the server's accept-all rewards, then plays the claim-all
        /// trigger, requests fresh gifts and flies coins and bucks from claimAllT.
        /// </summary>
        private void OnAcceptAllRewardRecieved(object[] paramList)
        {
            RewardsOpenedModel model = (RewardsOpenedModel)paramList[0];
            RewardDataModel[] rewards = model.rewards;
            rewardPanel1.SetActive(false);
            rewardPanel2.SetActive(false);
            rewardPanel3.SetActive(false);
            RewardDataModel rewardInfo;
            string currText = String.Empty;

            string commonSprite = "CommonSpriteBook";
            bool coins = false;
            bool bucks = false;
            for (int i = 0; i < rewards.Length; ++i)
            {
                rewardInfo = rewards[i];
                string amount = rewardInfo.quantity.ToString();
                if (rewardInfo.internalName == "CHIPS")
                {
                    coins = true;
                    int quantity = rewardInfo.quantity;
                    // Single collects in the current batch already raised the local target, so
                    // they are subtracted. Example: server total 500 chips with a batched delta of
                    // 200 adds 300 and shows 300.
                    quantity -= _batchedGiftDeltaCoins;
                    AddLocalCredits(quantity);
                    amount = CYNOVIA.Utils.StringFormatter.CoinFormat(quantity);

                }
                if (rewardInfo.internalName == "MONOPOLY_BUCKS")
                {
                    bucks = true;
                    int quantity = rewardInfo.quantity;
                    quantity -= _batchedGiftDeltaBucks;
                    AddLocalBucks(quantity);
                    amount = CYNOVIA.Utils.StringFormatter.BucksFormat(quantity);
                }
                // The panel sprite is replaced only when an icon name is found; otherwise the slot
                // keeps whatever sprite it had.
                currText = rewardInfo.GetIconName(rewardInfo.internalName);
                switch (i)
                {
                    case 0:
                        rewardPanel1.SetActive(true);
                        if (!String.IsNullOrEmpty(currText))
                        {
                            rewardImage1.sprite = _resourceManager.GetSprite(commonSprite, currText);
                        }
                        rewardAmount1.SetText(amount);
                        break;
                    case 1:
                        rewardPanel2.SetActive(true);
                        if (!String.IsNullOrEmpty(currText))
                        {
                            rewardImage2.sprite = _resourceManager.GetSprite(commonSprite, currText);
                        }
                        rewardAmount2.SetText(amount);
                        break;
                    case 2:
                        rewardPanel3.SetActive(true);
                        if (!String.IsNullOrEmpty(currText))
                        {
                            rewardImage3.sprite = _resourceManager.GetSprite(commonSprite, currText);
                        }
                        rewardAmount3.SetText(amount);
                        break;
                }
            }
            _AmGiftCenter.SetTrigger(CLAIM_ALL);
            Mail.GiftCenter.RequestGifts();
            if (coins)
            {
                DoFlyingCoins();
            }
            if (bucks)
            {
                DoFlyingBucks();
            }
        }

        //when opened the second time, Outbox will not request new friends from Facebook
        private void ShowOutbox()
        {
            _currentMode = GiftCenterMode.INVITES;
            // On the first visit, checked friends, search text and the list are reset and friends
            // are requested when logged in; later visits keep the list and selection.
            if (!_hasShownOutboxAlready)
            {
                Mail.GiftCenter.ClearCheckedFriends();
                searchInput.text = string.Empty;
                _inviteFriends = null;
                friendVirtualScroller.SetFriends(_inviteFriends);
                if (FacebookManager.IsLoggedIn())
                {
                    FacebookManager.RequestInvitableFriends();
                }
            }
            _AmIncomeTab.SetParameter(TAB_ACTIVE, false);
            _AmGiftTab.SetParameter(TAB_ACTIVE, false);
            incomePanel.SetActive(false);
            giftsPanel.SetActive(false);
            enableFriendsPanel.SetActive(false);
            _AmInviteTab.SetParameter(TAB_ACTIVE, true);
            invitesPanel.SetActive(true);
            enableSelectAllPanel.SetActive(true);
            enableSearchPanel.SetActive(true);
            // When not logged in, search, select-all and the bottom button are hidden and the
            // connect prompt is shown. While facebookFirstConnectFlag is below 1, the prompt also
            // shows the login reward amount.
            if (!FacebookManager.IsLoggedIn())
            {
                enableSearchPanel.SetActive(false);
                enableSelectAllPanel.SetActive(false);
                bottomButton.gameObject.SetActive(false);
                GiftingModel model = BaseModel<GiftingModel>.Instance;
                if (model.facebookFirstConnectFlag < 1)
                {
                    facebookText.text = "Connect to Facebook and get:";
                    inviteFbRewardPanel.SetActive(true);
                    inviteFBRewardLabel.SetText("+" + CYNOVIA.Utils.StringFormatter.CoinFormat(model.GetFacebookLoginRewardAmount()));
                }
                else
                {
                    facebookText.text = "Connect to Facebook";
                    inviteFbRewardPanel.SetActive(false);
                }
                _AmFBLogin.SetParameter(SHOW_FACEBOOK, true);
                return;
            }
            bottomButton.gameObject.SetActive(true);
            // Without the user_friends permission, the enable-friends panel replaces search,
            // select-all and the bottom button.
            if (!FacebookManager.HasPermission("user_friends"))
            {
                enableSearchPanel.SetActive(false);
                enableFriendsPanel.SetActive(true);
                enableSelectAllPanel.SetActive(false);
                bottomButton.gameObject.SetActive(false);
                return;
            }
            _AmFBLogin.SetParameter(SHOW_FACEBOOK, false);
            UpdateSendButtonText();

            // Row checkboxes are synced with the checked set kept in Mail.GiftCenter, and the
            // select-all animator with _selectAllOn.
            UpdateCheckedFriends();
            _AmSelectAll.SetParameter(SELECT_ALL, _selectAllOn);
        }

        /// <summary>
        /// Filters out recently invited names and renders the rest; the limit panel shows when
        /// nothing is left. On the first arrival, _selectAllOn is set false and then toggled, so
        /// every friend starts checked.
        /// </summary>
        private void OnRecieveInvitableFriends(FacebookFriendDataModel[] inviteFriends)
        {
            if (this.gameObject == null)
            {
                return;
            }

            _inviteFriends = FilterInviteFriends(inviteFriends);
            friendVirtualScroller.SetFriends(_inviteFriends);
            if (!FacebookManager.HasPermission("user_friends"))
            {
                enableSearchPanel.SetActive(false);
                enableFriendsPanel.SetActive(true);
                enableSelectAllPanel.SetActive(false);
                bottomButton.gameObject.SetActive(false);
                return;
            }
            if (_inviteFriends != null && _inviteFriends.Length > 0)
            {
                inviteLimitReachedPanel.SetActive(false);
            }
            else
            {
                inviteLimitReachedPanel.SetActive(true);
            }
            if (!_hasShownOutboxAlready)
            {
                _hasShownOutboxAlready = true;
                _selectAllOn = false;
                OnSelectAllClicked();
            }
        }

        /// <summary>
        /// Any search turns select-all off first. Matching is a case-insensitive prefix test, so
        /// "jo" matches "John Smith" but not "Mary Jo". Only the displayed list is filtered;
        /// _inviteFriends is unchanged.
        /// </summary>
        public void OnSearchFieldValueChanged()
        {
            if (_selectAllOn)
            {
                UnSelectAllFriends();
            }
            string filter = searchInput.text.ToLower();
            if (string.IsNullOrEmpty(filter) || _inviteFriends == null)
            {
                friendVirtualScroller.SetFriends(_inviteFriends);
            }
            else
            {
                FacebookFriendDataModel[] filtered = _inviteFriends.Where(
                    (FacebookFriendDataModel c) => c.name.ToLower().IndexOf(filter, StringComparison.Ordinal) == 0
                ).ToArray<FacebookFriendDataModel>();
                friendVirtualScroller.SetFriends(filtered);
            }
            UpdateSendButtonText();
        }

        /// <summary>
        /// In the invites tab the label follows the checked count. Example with 5 friends: 5
        /// checked shows an active "Send All", 2 shows an active "Send", and 0 shows "Send All"
        /// disabled.
        /// </summary>
        private void UpdateSendButtonText()
        {
            int count;
            switch (_currentMode)
            {
                case GiftCenterMode.GIFTS:
                    bottomButtonLabel.SetText("Claim All");
                    UpdateClaimButtonStatus();
                    break;
                case GiftCenterMode.INCOME:
                    bottomButtonLabel.SetText("Claim All");
                    UpdateClaimButtonStatus();
                    break;
                case GiftCenterMode.INVITES:
                    count = GetCountOfSelectedFriends();
                    if (count > 0)
                    {
                        if (_inviteFriends != null && count == _inviteFriends.Length)
                        {
                            bottomButton.interactable = true;
                            bottomButtonLabel.SetText("Send All");
                        }
                        else
                        {
                            bottomButton.interactable = true;
                            bottomButtonLabel.SetText("Send");
                        }
                    }
                    else
                    {
                        bottomButtonLabel.SetText("Send All");
                        bottomButton.interactable = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts the checked set in Mail.GiftCenter, which can hold friends not visible under the
        /// current search.
        /// </summary>
        public int GetCountOfSelectedFriends()
        {
            return Mail.GiftCenter.CheckedFriends.Count;
        }

        /// <summary>
        /// Every pooled friend row reports checkbox changes to OnFriendToggled; as with the other
        /// row wiring, it runs once from PopupStart.
        /// </summary>
        private void InitializeFriendToggledCallbacks()
        {
            GiftCenterInviteView gc;
            Transform t = friendVirtualScroller.transform;
            foreach (Transform c in t)
            {
                gc = c.GetComponent<GiftCenterInviteView>();
                gc.onValueChanged += OnFriendToggled;
            }
        }

        /// <summary>
        /// Unchecking any friend turns select-all off but leaves the other checked friends as they
        /// are.
        /// </summary>
        private void OnFriendToggled(string id, bool isChecked)
        {
            if (isChecked)
            {
                Mail.GiftCenter.AddCheckedFriend(id);
            }
            else
            {
                Mail.GiftCenter.RemoveCheckedFriend(id);
                if (_selectAllOn)
                {
                    _selectAllOn = false;
                    _AmSelectAll.SetParameter(SELECT_ALL, false);
                }
            }
            UpdateSendButtonText();
        }

        /// <summary>
        /// Clears the set and the flag, then OnSelectAllFriends unchecks every row.
        /// </summary>
        private void UnSelectAllFriends()
        {
            Mail.GiftCenter.ClearCheckedFriends();
            _selectAllOn = false;
            _AmSelectAll.SetParameter(SELECT_ALL, false);
            OnSelectAllFriends();
        }

        /// <summary>
        /// Toggles select-all and applies it to both the rows and the checked set.
        /// </summary>
        public void OnSelectAllClicked()
        {
            _selectAllOn = !_selectAllOn;
            _AmSelectAll.SetParameter(SELECT_ALL, _selectAllOn);
            OnSelectAllFriends();
            PlayButtonClickSound();
        }

        /// <summary>
        /// Rows are pooled, so each row's checkbox is set from whichever friend id it currently
        /// holds.
        /// </summary>
        private void UpdateCheckedFriends()
        {
            GiftCenterInviteView view;
            foreach (Transform c in friendVirtualScroller.transform)
            {
                view = c.GetComponent<GiftCenterInviteView>();
                bool isChecked = Mail.GiftCenter.IsFriendChecked(view.GetFriendId());
                if (isChecked)
                {
                    view.SetIsOn(true);
                    continue;
                }
                view.SetIsOn(false);
            }
        }

        /// <summary>
        /// Rows are toggled first and the set is cleared afterwards, so the final set depends only
        /// on _inviteFriends and _selectAllOn. It is the full filtered list when on and empty when
        /// off, regardless of any search.
        /// </summary>
        public void OnSelectAllFriends()
        {
            GiftCenterInviteView view;
            foreach (Transform c in friendVirtualScroller.transform)
            {
                view = c.GetComponent<GiftCenterInviteView>();
                view.SetIsOn(_selectAllOn);
            }
            Mail.GiftCenter.ClearCheckedFriends();
            if (_inviteFriends != null && _selectAllOn)
            {
                for (int i = 0; i < _inviteFriends.Length; i++)
                {
                    Mail.GiftCenter.AddCheckedFriend(_inviteFriends[i].id);
                }
            }
            UpdateSendButtonText();
        }

        /// <summary>
        /// Once permission is granted, the player data is refreshed, and after that the popup
        /// switches to the gifts tab.
        /// </summary>
        public void OnRequestFriendPermissions()
        {
            FacebookManager.RequestPermission("user_friends", OnRequestPermissionsComplete);
        }

        private void OnRequestPermissionsComplete()
        {
            CYNOVIA.Utils.ServerRefreshUtil.SendRefreshRequest(OnGetPlayerInfo, new string[]
            {
                "player"
            });
        }

        private void OnGetPlayerInfo()
        {
            ShowGIFTS(false);
        }

        /// <summary>
        /// Plays the start animation that was deferred while the popup was still opening, for the
        /// claim tab now open.
        /// </summary>
        private void OnOpenAnimationComplete()
        {
            _openAnimComplete = true;
            if (_doForceShow)
            {
                _doForceShow = false;
                if (_currentMode == GiftCenterMode.GIFTS)
                {
                    messageVirtualScroller.DoStartAnimation();
                }
                if (_currentMode == GiftCenterMode.INCOME)
                {
                    revenueVirtualScroller.DoStartAnimation();
                }
            }
        }

        /// <summary>
        /// Flies coins from a collected row's position to coinT; the effect raises
        /// UPDATE_MAILCENTER_COINS on completion, which starts the count-up.
        /// </summary>
        private void DoFlyingCoins(Vector3 startPos)
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);
            GameObject asset = (GameObject)_resourceManager.GetAsset("fx_coincollect");
            GameObject go = Instantiate(asset);
            if (go != null)
            {
                CoinCollectEffect ef = go.GetComponent<CoinCollectEffect>();
                ef.UseInputPosition = false;
                ef.StartPosition = startPos;
                ef.SetDestinationPosition(coinT.position);
                ef.CurvePointIndex = 1;
                ef.OnCompleteEvent = UPDATE_MAILCENTER_COINS;
                ef.ShowEffect();
            }
        }

        /// <summary>
        /// The claim-all variant starts from claimAllT instead of a row.
        /// </summary>
        private void DoFlyingCoins()
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);
            GameObject asset = (GameObject)_resourceManager.GetAsset("fx_coincollect");
            GameObject go = Instantiate(asset);
            if (go != null)
            {
                CoinCollectEffect ef = go.GetComponent<CoinCollectEffect>();
                ef.UseInputPosition = false;
                ef.StartPosition = claimAllT.position;
                ef.CurvePointIndex = 1;
                ef.SetDestinationPosition(coinT.position);
                ef.OnCompleteEvent = UPDATE_MAILCENTER_COINS;
                ef.ShowEffect();
            }
        }

        /// <summary>
        /// Flies bucks from a collected row to buckT and raises UPDATE_MAILCENTER_BUCKS on
        /// completion.
        /// </summary>
        private void DoFlyingBucks(Vector3 startPos)
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);
            GameObject asset = (GameObject)_resourceManager.GetAsset("fx_buckscollect");
            GameObject go = Instantiate(asset);
            if (go != null)
            {
                CoinCollectEffect ef = go.GetComponent<CoinCollectEffect>();
                ef.UseInputPosition = false;
                ef.StartPosition = startPos;
                ef.CurvePointIndex = 1;
                ef.SetDestinationPosition(buckT.position);
                ef.OnCompleteEvent = UPDATE_MAILCENTER_BUCKS;
                ef.ShowEffect();
            }
        }

        /// <summary>
        /// The claim-all bucks variant starts from claimAllT.
        /// </summary>
        private void DoFlyingBucks()
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);
            GameObject asset = (GameObject)_resourceManager.GetAsset("fx_buckscollect");
            GameObject go = Instantiate(asset);
            if (go != null)
            {
                CoinCollectEffect ef = go.GetComponent<CoinCollectEffect>();
                ef.UseInputPosition = false;
                ef.StartPosition = claimAllT.position;
                ef.CurvePointIndex = 1;
                ef.SetDestinationPosition(buckT.position);
                ef.OnCompleteEvent = UPDATE_MAILCENTER_BUCKS;
                ef.ShowEffect();
            }
        }

        /// <summary>
        /// Only the target moves here; the counter follows when a count-up is started.
        /// </summary>
        private void AddLocalCredits(long amount)
        {
            _credits += amount;
        }

        private void AddLocalBucks(int amount)
        {
            _bucks += amount;
        }

        /// <summary>
        /// Restarts the count-up timer. Removing before adding keeps the popup registered with the
        /// ProcessManager only once when several effects land.
        /// </summary>
        private void OnUpdateCoins()
        {
            _creditsTimeSoFar = 0;
            _updatingCoins = true;
            _AmCurrency.SetTrigger(ADD_COINS);
            EventManager.TriggerEvent("coinCountUpStart");
            SyneMex.ProcessManagement.ProcessManager.RemoveProcess(this);
            SyneMex.ProcessManagement.ProcessManager.AddProcess(this);
        }

        /// <summary>
        /// Same restart for bucks; both counters share the one process registration.
        /// </summary>
        private void OnUpdateBucks()
        {
            _bucksTimeSoFar = 0;
            _updatingBucks = true;
            _AmCurrency.SetTrigger(ADD_BUCKS);
            EventManager.TriggerEvent("coinCountUpStart");
            SyneMex.ProcessManagement.ProcessManager.RemoveProcess(this);
            SyneMex.ProcessManagement.ProcessManager.AddProcess(this);
        }

        /// <summary>
        /// Keeps friends whose name is not among the recently invited names, and returns null for
        /// null input. Example: [Ann, Bob] with Ann invited gives [Bob].
        /// </summary>
        private FacebookFriendDataModel[] FilterInviteFriends(FacebookFriendDataModel[] inviteFriends)
        {
            if (inviteFriends != null)
            {
                var filteredFriends = new List<FacebookFriendDataModel>();

                foreach (var inviteFriend in inviteFriends)
                {
                    if (!_recentlyInvited.Contains(inviteFriend.name))
                    {
                        filteredFriends.Add(inviteFriend);
                    }
                }

                return filteredFriends.ToArray();
            }

            return null;
        }

        #endregion //UNITY AND INIT
    }
}
