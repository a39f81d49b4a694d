/*
 * Drives the lobby dashboard's gift, income, Facebook-connect and slot-preview controls, and
 * coordinates a letterbox animation with dialog and FTUE building-camera events. Mailbox model
 * changes and each enable refresh the gift and income badges, while resource loading and player
 * model updates rebuild the Facebook widget and the preview button. Timers are keyed by string
 * ids: UpdatePreviewButton, UpdatePreviewTime, UpdateIncomeButton and UpdateIncomeTimer cancel and
 * reschedule each other, and disabling removes all of them. Dialog handlers store an event name in
 * _letterBoxEvent, which OnLetterBoxShown fires once the letterbox is up, or which fires at once
 * when it already is.
 */
using System;
using System.Collections.Generic;

namespace CYNOVIA.UI.Dashboard
{
    using DataModels;
    using Models;
    using ProcessManagement;
    using UnityEngine;
    using Widget;
    using UnityEngine.UI;
    using CYNOVIA.Stats;
    using TMPro;
    using UI.Utils;
    using PopupManagement;
    using Utils;
    using SyneMex.Events;
    using Mail;
    using SyneMex.Utils;
    using SyneMex.ServerComs.Models;
    using SyneMex.AnimationManagement;
    using SyneMex.ServerComs.Utils;

    public class LobbyDashboardView : BaseDashboardView
    {
        /// <summary>
        /// Static entry to the revenue UI; unlike OnClickCollectButton it does not return early
        /// while a dialog sequence is active.
        /// </summary>
        public static void ClickCollectButton()
        {
            Stat.ClickedRevenue();
            GiftCenter.ShowRevenueUI();
        }

        private const int ONE_DAY_IN_SECONDS = 86400;
        /// <summary>
        /// Prefix of the has-seen flag key; UpdatePreviewButton appends the slot id, so a slot with
        /// id 42 gives "SeenPreviewSlot_42".
        /// </summary>
        private const string SEEN_PREVIEW_SLOT = "SeenPreviewSlot_";
        public const string ADD_WIDGET_EVENT = "addWidget",
                            REMOVE_WIDGET_EVENT = "removeWidget";
        /// <summary>
        /// PRESS_COLLECT_EVENT and SIMULATE_INCOME_BUTTON_PRESS are the names this view subscribes
        /// to in AddEventListeners.
        /// </summary>
        public const string PLAY_NOW_TEXT = "Play Now!",
                            COMING_SOON_TEXT = "Coming Soon!",
                            EXPIRED_TEXT = "Expired",
                            PRESS_COLLECT_EVENT = "pressCollectEvent",
                            SIMULATE_INCOME_BUTTON_PRESS = "simulateIncomeButtonPress";

        [Space(15f)]
        [Header("LobbyDashboard")]
        [SerializeField] protected TMP_Text _nextRevenueTime;
        [SerializeField] protected TMP_Text _revenueToCollectCount;
        [SerializeField] protected TextMeshProUGUI _previewText;

        [Space(10f)]
        [SerializeField] protected GameObject _facebookConnectRoot;
        [SerializeField] protected FacebookWidget _facebookConnectPrefab;
        [SerializeField] protected Button _comingSoonButton;
        [SerializeField] protected Image _previewImage;
        [SerializeField] protected Image _previewImageBackground;
        [SerializeField] protected Image _previewImageRTBackground;
        [SerializeField] protected Image _lockedBackground;
        [SerializeField] protected Image _lockedLogo;
        [SerializeField] protected TMP_Text _comingSoonLockedLabel;

        [Space(10f)]
        [Header("Lobby Animator Managers")]
        [SerializeField] protected Animator _giftButtonAnimator;
        /// <summary>
        /// Built from the animator above in InitializeAnimatorManagers; the gift and income
        /// managers take a bAlert bool, and the income and preview managers also take the timer
        /// bool.
        /// </summary>
        protected AnimatorManager _giftButtonAnimatorManager;

        [SerializeField] protected Animator _incomeButtonAnimator;
        protected AnimatorManager _incomeButtonAnimatorManager;

        [SerializeField] protected Animator _comingSoonAnimator;
        protected AnimatorManager _comingSoonAnimatorManager;

        /// <summary>
        /// Formatted with minPreviewLevel for the locked preview label, so a required level of 10
        /// gives "Level 10".
        /// </summary>
        private const string COMING_SOON_LOCKED_TEXT = "Level {0}";

        /// <summary>
        /// Process ids for timers and delayed calls; passing the same id to RemoveProcess cancels a
        /// pending call before it is rescheduled, and all four are removed on disable.
        /// </summary>
        private const string PREVIEW_EXPIRE_TIME_ID = "LobbyDashboardPreviewTimeId",
                             COMING_SOON_TIME_ID = "LobbyDashboardComingSoonId",
                             INCOME_TIMER_UPDATE_ID = "lobbyDashboardIncomeTimerUpdateId",
                             LOBBY_DELAY_WIDGET_SPAWN_ID = "lobbyDelayWidgetSpawnId";

        /// <summary>
        /// Animator parameter names: the b-prefixed ones are set as bools and the t-prefixed ones
        /// as triggers, matching the SetParameter and SetTrigger calls below.
        /// </summary>
        private const string AP_TIMER = "bTimer",
                             AP_OFF = "tOff",
                             AP_COMING_SOON = "tComingSoon",
                             AP_LOCKED = "tLocked",
                             AP_SHOW_LETTERBOX = "bShowLetterbox",
                             AP_COMING_SOON_FX = "bComingSoonFX";

        /// <summary>
        /// Event that OnLetterBoxShown fires with the building name; the dialog and FTUE handlers
        /// set it before the letterbox shows, and it is cleared when a dialog ends.
        /// </summary>
        protected string _letterBoxEvent;

        /// <summary>
        /// Single Facebook widget instance, created on demand under _facebookConnectRoot and
        /// destroyed once it should no longer show.
        /// </summary>
        protected FacebookWidget _facebookConnectInstance;
        /// <summary>
        /// Slot returned by GetPreviewSlot on the last UpdatePreviewButton call; the click handler
        /// and the expiry countdown read it.
        /// </summary>
        private SlotDataModel _previewSlot;

        #region Button Events

        public void OnClickCollectButton()
        {
            // Each button handler here returns without acting while a dialog sequence is active.
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            Stat.ClickedRevenue();
            GiftCenter.ShowRevenueUI();
        }

        public void OnClickInviteButton()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }
            Stat.ClickedInvite();
            GiftCenter.ShowInvitesUI();
        }

        public void OnClickGiftButton()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }
            Stat.ClickedGifts();
            GiftCenter.ShowGiftsUI();
        }

        public void OnLeftButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }
            // Only broadcasts a scroll request; the listeners of scrollLeft and scrollRight do the
            // scrolling.
            EventManager.TriggerEvent("scrollLeft");
        }

        public void OnRightButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }
            EventManager.TriggerEvent("scrollRight");
        }

        public void OnComingSoonClicked()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }
            // With no preview slot the click does nothing. Otherwise the popup depends on whether
            // the slot is still in coming-soon mode, and the slot is passed as the popup data.
            if (_previewSlot != null)
            {
                if (_previewSlot.IsComingSoonPreviewMode())
                {
                    Stat.PreviewSlotInactiveClicked();
                    PopupManager.AddPopup("PreviewSlotArrivingPopupData", _previewSlot);
                }
                else
                {
                    Stat.PreviewSlotActiveButtonClicked();
                    PopupManager.AddPopup("PreviewSlotAvailablePopupData", _previewSlot);
                }
            }
        }

        /// <summary>
        /// Rechecks the Facebook widget after the base update, because whether it shows depends on
        /// the player's fbid.
        /// </summary>
        public override void OnPlayerModelUpdated()
        {
            base.OnPlayerModelUpdated();
            UpdateFacebookConnect();
        }

        #endregion Button Events

        #region ManagedMonoBehaviour

        protected override void ManagedStart()
        {
            base.ManagedStart();
        }

        protected override void OnManagedEnable()
        {
            // Refreshes the income and gift badges each time the dashboard is enabled, so they
            // reflect the current mailbox data.
            base.OnManagedEnable();
            UpdateIncomeButton();
            OnGiftListUpdated();
        }

        protected override void OnManagedDisable()
        {
            // Cancels every pending timer and delayed call so none fires while the view is
            // disabled; the base disable runs last.
            RemoveProcess(PREVIEW_EXPIRE_TIME_ID);
            RemoveProcess(INCOME_TIMER_UPDATE_ID);
            RemoveProcess(COMING_SOON_TIME_ID);
            RemoveProcess(LOBBY_DELAY_WIDGET_SPAWN_ID);
            base.OnManagedDisable();
        }

        #endregion ManagedMonoBehaviour

        protected override void OnResourcesLoaded()
        {
            // The preview button takes its sprites from _resourceManager, so it is built only
            // after the resources have loaded.
            base.OnResourcesLoaded();

            UpdateFacebookConnect();
            UpdatePreviewButton();
        }

        protected override void InitializeAnimatorManagers()
        {
            base.InitializeAnimatorManagers();

            // These managers must exist before OnGiftListUpdated, UpdateIncomeButton or
            // UpdatePreviewButton run, because those methods use them directly.
            _giftButtonAnimatorManager = new AnimatorManager(_giftButtonAnimator);
            _incomeButtonAnimatorManager = new AnimatorManager(_incomeButtonAnimator);
            _comingSoonAnimatorManager = new AnimatorManager(_comingSoonAnimator);
        }

        protected override void AddEventListeners()
        {
            // Each subscription here has a matching StopListening with the same handler in
            // RemoveEventListeners; keep the two lists in step.
            EventManager.StartListening(PRESS_COLLECT_EVENT, OnClickCollectButton);
            EventManager.StartListening(SIMULATE_INCOME_BUTTON_PRESS, OnSimulateIncomeButtonPress);
            EventManager.StartListening("dialogActiveEvent", OnDialogEvent);
            EventManager.StartListening("dialogBuildingAnimationEvent", OnDialogBuildingAnimationEvent);
            EventManager.StartListening("dialogBuildingGoToEvent", OnDialogBuildingGotoEvent);
            EventManager.StartListening("ftueLetterBoxEvent", OnFTUELetterBoxEvent);
            EventManager.StartListening(EVENT_DELAYED_LETTERBOX, OnDelayedLetterBox);
            EventManager.StartListening("promoPopupQueueEmpty", OnAllPromoPopupsClosed);
            // The mailbox listener refreshes the gift badge, which in turn refreshes the income
            // button.
            BaseModel<MailboxListModel>.Instance.AddListener(OnGiftListUpdated);
            base.AddEventListeners();
        }

        protected override void RemoveEventListeners()
        {
            EventManager.StopListening(PRESS_COLLECT_EVENT, OnClickCollectButton);
            EventManager.StopListening(SIMULATE_INCOME_BUTTON_PRESS, OnSimulateIncomeButtonPress);
            EventManager.StopListening("dialogActiveEvent", OnDialogEvent);
            EventManager.StopListening("dialogBuildingAnimationEvent", OnDialogBuildingAnimationEvent);
            EventManager.StopListening("dialogBuildingGoToEvent", OnDialogBuildingGotoEvent);
            EventManager.StopListening("ftueLetterBoxEvent", OnFTUELetterBoxEvent);
            EventManager.StopListening(EVENT_DELAYED_LETTERBOX, OnDelayedLetterBox);
            EventManager.StopListening("promoPopupQueueEmpty", OnAllPromoPopupsClosed);
            BaseModel<MailboxListModel>.Instance.RemoveListener( OnGiftListUpdated);
            base.RemoveEventListeners();
        }

        // Private Functions
        private void OnGiftListUpdated()
        {
            List<GiftDataModel> giftList = BaseModel<MailboxListModel>.Instance.Gifts;
            int giftCount = 0;
            // With no gift list, giftCount stays 0, so the text is left as it was and the alert is
            // turned off.
            if (giftList != null)
            {
                var giftingModel = BaseModel<GiftingModel>.Instance;


                // Gifts other than player gifts all count, while player gifts count only up to
                // what is left of today's cap. Example: 10 claimable, 6 player gifts, a daily max
                // of 5 and 2 accepted today give a cap left of 3, so the count is 4 + min(6, 3) =
                // 7.
                int totalGiftsClaimable = GiftCenter.CollectableGiftCount();
                int collectedGifts = BaseModel<MailboxListModel>.Instance.PlayerGiftCount();
                int claimedGiftsToday = giftingModel.giftsAcceptedToday;
                int maxGiftsPerDay = giftingModel.giftsMaxDaily;
                int giftsCapLeftForToday = maxGiftsPerDay-claimedGiftsToday;
                int giftsCollectedWithoutCap = totalGiftsClaimable - collectedGifts;
                int giftsCollectedUpToCap = collectedGifts > giftsCapLeftForToday ? giftsCapLeftForToday : collectedGifts;

                giftCount = giftsCollectedWithoutCap + giftsCollectedUpToCap;

                _giftCountText.SetText(giftCount.ToString());
            }
            // The alert shows only for a positive count.
            _giftButtonAnimatorManager.SetParameter("bAlert", giftCount > 0);
            UpdateIncomeButton();
        }

        private void UpdateFacebookConnect()
        {
            // Facebook connect is on unless the A/B test model has a disableFacebookConnect entry
            // that is enabled; a missing entry counts as on.
            bool facebookConnectEnabled = BaseModel<ABTestModel>.Instance.disableFacebookConnect == null
                                          || !BaseModel<ABTestModel>.Instance.disableFacebookConnect.enabled;

            // The widget shows only for players without an fbid while the feature is on; otherwise
            // any existing instance is destroyed.
            if (string.IsNullOrEmpty(BaseModel<CYNOVIA.Models.PlayerModel>.Instance.facebook.fbid) && facebookConnectEnabled)
            {
                if (_facebookConnectInstance == null)
                {
                    _facebookConnectInstance = Instantiate(_facebookConnectPrefab, _facebookConnectRoot.transform);
                }

                // The label shows the min of the first possible reward entry and is left unchanged
                // when the list is null or empty.
                if (BaseModel<GiftingModel>.Instance.possibleFacebookConnectReward != null
                    && BaseModel<GiftingModel>.Instance.possibleFacebookConnectReward.Length > 0)
                {
                    _facebookConnectInstance.DisplayReward(BaseModel<GiftingModel>.Instance.possibleFacebookConnectReward[0].min);
                }
            }
            else if (_facebookConnectInstance != null)
            {
                // Once the object is destroyed, Unity's overloaded null check reports the field as
                // null, so a later call instantiates a new widget.
                Destroy(_facebookConnectInstance.gameObject);
            }
        }

        private void UpdatePreviewButton()
        {
            // Cancels both preview timers first, because they call back into this method and no
            // stale timer may outlive a change of state.
            RemoveProcess(PREVIEW_EXPIRE_TIME_ID);
            RemoveProcess(COMING_SOON_TIME_ID);

            _previewSlot = BaseModel<GameListModel>.Instance.GetPreviewSlot();

            // With no preview slot the button turns off and is disabled, and the FX bool follows
            // it to false.
            if (_previewSlot == null)
            {
                _comingSoonAnimatorManager.SetParameter(AP_TIMER, false); 
                _comingSoonAnimatorManager.SetTrigger(AP_OFF);
                _comingSoonButton.interactable = false;

                _dashboardAnimatorManager.SetParameter(AP_COMING_SOON_FX, _comingSoonButton.interactable);
                return;
            }

            // The stats fields for slot id and name are set only when a preview slot exists.
            StatsManager.SetField("slot_id", _previewSlot.id);
            StatsManager.SetField("slot_name", _previewSlot.ModifiedSlotName);

            _comingSoonButton.interactable = true;

            // All preview sprites come from one sprite book; the locked visuals reuse the preview
            // background and icon.
            _previewImage.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", _previewSlot.PreviewIcon);
            _previewImageBackground.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", _previewSlot.PreviewIconBackground);
            _previewImageRTBackground.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", _previewSlot.PreviewIconBackground);
            _lockedBackground.sprite = _previewImageBackground.sprite;
            _lockedLogo.sprite = _previewImage.sprite;

            int playerLevel = BaseModel<PlayerModel>.Instance.level;
            int requiredLevel = BaseModel<GameListModel>.Instance.minPreviewLevel;
            // Below the required level the button shows the locked state with its level label and
            // stays disabled. A player at level 9 with minPreviewLevel 10 is locked out; a player
            // at level 10 passes.
            bool levelGate = playerLevel >= requiredLevel;

            _comingSoonLockedLabel.SetText(string.Format(COMING_SOON_LOCKED_TEXT, requiredLevel));

            if (!levelGate)
            {
                _comingSoonAnimatorManager.SetParameter(AP_TIMER, false);
                _comingSoonAnimatorManager.SetTrigger(AP_LOCKED);
                _comingSoonButton.interactable = false;

                _dashboardAnimatorManager.SetParameter(AP_COMING_SOON_FX, _comingSoonButton.interactable);
                return;
            }

            // Set Preview Mode based on Preview State
            SlotDataModel.PreviewStates previewState = _previewSlot.GetPreviewState();
            // Each state picks an animator trigger and the timer bool. Only COMING_SOON and
            // EXPIRING schedule follow-up calls, and any other state turns the button off.
            switch (previewState)
            {
                case SlotDataModel.PreviewStates.COMING_SOON:
                    _comingSoonAnimatorManager.SetParameter(AP_TIMER, false);
                    _comingSoonAnimatorManager.SetTrigger(AP_COMING_SOON);
                    _comingSoonButton.interactable = true;
                    // Runs UpdatePreviewButton again when the preview time arrives, so the button
                    // moves on from coming soon; a non-positive value schedules nothing.
                    float seconds = _previewSlot.SecondsUntilPreviewTime();
                    if (seconds > 0f)
                    {
                        AddTimedCall(COMING_SOON_TIME_ID, seconds, UpdatePreviewButton);
                    }
                    break;
                case SlotDataModel.PreviewStates.ACTIVE:
                    _comingSoonAnimatorManager.SetParameter(AP_TIMER, false);
                    _comingSoonAnimatorManager.SetTrigger("tActive");
                    _comingSoonButton.interactable = true;
                    break;
                case SlotDataModel.PreviewStates.EXPIRING:
                    _comingSoonAnimatorManager.SetParameter(AP_TIMER, true);
                    _comingSoonAnimatorManager.SetTrigger("tActive");
                    _comingSoonButton.interactable = true;
                    // Draws the countdown at once, then schedules UpdatePreviewTime under
                    // PREVIEW_EXPIRE_TIME_ID with a one-second interval.
                    UpdatePreviewTime();
                    AddTimedCall(PREVIEW_EXPIRE_TIME_ID, 1f, UpdatePreviewTime);
                    break;
                default:
                    _comingSoonAnimatorManager.SetParameter(AP_TIMER, false);
                    _comingSoonAnimatorManager.SetTrigger(AP_OFF);
                    _comingSoonButton.interactable = false;
                    break;
            }
            EventManager.TriggerEvent("updateSlotEvent");

            string slotKey = SEEN_PREVIEW_SLOT + _previewSlot.id;
            // Marks the slot as seen only while it is playable, outside the FTUE and any dialog
            // sequence, and when it isn't the slot the player last played; the flag check makes
            // this happen once per slot id.
            if (previewState == SlotDataModel.PreviewStates.ACTIVE || previewState == SlotDataModel.PreviewStates.EXPIRING)
            {
                if (!BaseModel<HasSeenFlagsModel>.Instance.HasSeenFlag(slotKey)
                    && !FTUE.FTUEManager.IsActive
                    && !DialogManager.DialogSequenceActive
                    && BaseModel<PlayerModel>.Instance.lastPlayedSlotId != _previewSlot.id)
                {
                    BaseModel<HasSeenFlagsModel>.Instance.SetSeenFlag(slotKey);
                }
            }

            // On every path that ends here or returns early, the dashboard FX bool is set to the
            // button's final interactable state.
            _dashboardAnimatorManager.SetParameter(AP_COMING_SOON_FX, _comingSoonButton.interactable);
        }

        private void UpdatePreviewTime()
        {
            // Runs as the countdown tick. When the state is no longer EXPIRING, it hands over to
            // UpdatePreviewButton, which cancels this tick and applies the new state.
            if (_previewSlot != null)
            {
                SlotDataModel.PreviewStates previewState = _previewSlot.GetPreviewState();
                if (previewState != SlotDataModel.PreviewStates.EXPIRING) // Only Display On expiring dash (not on comingSoon event)
                {
                    UpdatePreviewButton();
                    return;
                }

                // Both times are in server time: the local UTC clock is converted, and the end
                // time is read as seconds since the Unix epoch. For example, an end 120 seconds
                // ahead gives a two-minute span for FormatTime.
                DateTime timeNow = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                DateTime endTime = ServerTimeUtil.FromSecondsSinceUnixEpoch(_previewSlot.previewEndTime);
                TimeSpan endTimeSpan = endTime - timeNow;

                _previewText.SetText(TimeFormatUtil.FormatTime(endTimeSpan));
            }
        }

        private void UpdateIncomeButton()
        {
            // Cancels the countdown first, so repeated calls from gift updates or from the timer
            // never stack ticks.
            RemoveProcess(INCOME_TIMER_UPDATE_ID);

            MailboxListModel mailModel = BaseModel<MailboxListModel>.Instance;
            if (mailModel != null &&
                mailModel.Revenues != null &&
                mailModel.Revenues.Count > 0)
            {
                // Collectable revenue takes priority over the timer: the count is shown, the alert
                // is on and the timer is off.
                int collectableRevenueCount = mailModel.GetCollectableRevenueCount();
                if (collectableRevenueCount > 0)
                {
                    _revenueToCollectCount.SetText(collectableRevenueCount.ToString());
                    _incomeButtonAnimatorManager.SetParameter("bAlert", true);
                    _incomeButtonAnimatorManager.SetParameter(AP_TIMER, false);
                }
                else
                {
                    _incomeButtonAnimatorManager.SetParameter(AP_TIMER, true);
                    _incomeButtonAnimatorManager.SetParameter("bAlert", false);
                    // With nothing to collect, the timer bool is on, and a countdown starts only
                    // if the next collect is still ahead; it draws at once and then ticks every
                    // second.
                    if (mailModel.GetShortestNextCollectTimeSpan().TotalSeconds > 0)
                    {
                        AddTimedCall(INCOME_TIMER_UPDATE_ID, 1f, UpdateIncomeTimer);
                        UpdateIncomeTimer();
                    }
                }
            }
            else
            {
                // With no revenues at all, both the timer and the alert are off.
                _incomeButtonAnimatorManager.SetParameter(AP_TIMER, false);
                _incomeButtonAnimatorManager.SetParameter("bAlert", false);
            }
        }

        private void UpdateIncomeTimer()
        {
            TimeSpan timeToNextCollect = BaseModel<MailboxListModel>.Instance.GetShortestNextCollectTimeSpan();

            // When the countdown reaches zero it calls UpdateIncomeButton, which cancels this tick
            // and shows the count if revenue is now collectable.
            if (timeToNextCollect.TotalSeconds > 0)
            {
                _nextRevenueTime.SetText(string.Format(TimeFormatUtil.FormatTime(timeToNextCollect)));
            }
            else
            {
                UpdateIncomeButton();
            }
        }

        /// <summary>
        /// Event fired to simulate button press from one of our Editor Tools. Either want to see the button pressed
        /// down or returned to normal
        /// </summary>
        private void OnSimulateIncomeButtonPress(object[] paramList)
        {
            // paramList[0] must be a bool, or the cast throws.
            bool pressed = (bool)paramList[0];

            if (pressed)
            {
                _incomeButtonAnimatorManager.SetTrigger("Pressed");
            }
            else
            {
                _incomeButtonAnimatorManager.SetTrigger("Normal");
            }

        }

        private void OnAllPromoPopupsClosed(object[] paramList)
        {
            // A new event cancels any pending spawn, so only the latest delay counts. Widgets
            // spawn 2.5 s later if popups were shown, or 0.5 s later if none were.
            RemoveProcess(LOBBY_DELAY_WIDGET_SPAWN_ID);

            bool popupsWereShown = (bool)paramList[0];
            if (popupsWereShown)
            {
                AddDelayCall(LOBBY_DELAY_WIDGET_SPAWN_ID, 2.5f, SpawnWidgets);
            }
            else
            {
                AddDelayCall(LOBBY_DELAY_WIDGET_SPAWN_ID, 0.5f, SpawnWidgets);
            }
        }

        protected void OnDelayedLetterBox(object[] paramList)
        {
            bool show = (bool)paramList[0];
            ShowLetterBox(show);
        }

        protected virtual void ShowLetterBox(bool show)
        {
            // Setting a bool that is already true changes nothing, so when the letterbox is
            // already up the stored event fires straight through OnLetterBoxShown; every other
            // case just sets the bool.
            if (show && _dashboardAnimatorManager.GetBoolParameter(AP_SHOW_LETTERBOX))
            {
                OnLetterBoxShown();
            }
            else
            {
                _dashboardAnimatorManager.SetParameter(AP_SHOW_LETTERBOX, show);
            }
        }

        /// <summary>
        /// Reached through DashBoardLetterBoxView when the letterbox shows, and directly from
        /// ShowLetterBox; fires the stored _letterBoxEvent with the building name.
        /// </summary>
        public void OnLetterBoxShown()
        {
            // Fires nothing while the FTUE's current stage matches the FTUEFlag default value.
            if (FTUE.FTUEManager.IsCurrentStage(new FTUE.FTUEFlag[] { default(FTUE.FTUEFlag) }))
            {
                return;
            }

            EventManager.TriggerEvent(_letterBoxEvent, _upgradeBuildingName);
        }

        public void OnLetterBoxHidden()
        {
            // Hiding the letterbox during the FTUE_TokenSelect stage asks the FTUE to show that
            // stage again.
            if (FTUE.FTUEManager.IsCurrentStage(new FTUE.FTUEFlag[] { FTUE.FTUEFlag.FTUE_TokenSelect }))
            {
                EventManager.TriggerEvent("ftueShowCurrentStage");
            }
        }

        private void OnDialogEvent(object[] paramList)
        {
            bool show = (bool)paramList[0];

            // Only the end of a dialog is handled: it drops the stored event so a later show can't
            // fire it, and it hides the letterbox.
            if (!show)
            {
                _letterBoxEvent = string.Empty;

                _dashboardAnimatorManager.SetParameter(AP_SHOW_LETTERBOX, false);
            }
        }

        protected void OnDialogBuildingAnimationEvent(object[] paramList)
        {
            // The parameters are show, building name and spawn, in that order; the name is kept
            // for OnLetterBoxShown.
            bool show = (bool)paramList[0];
            _upgradeBuildingName = (string)paramList[1];
            bool spawn = (bool)paramList[2];

            if (show)
            {
                // Spawn selects buildingUpgrade, otherwise buildingUpgradeCamera. If the letterbox
                // is already up the event fires now; if not, it is stored and fires once the
                // letterbox shows.
                if (spawn)
                {
                    if (_dashboardAnimatorManager.GetBoolParameter(AP_SHOW_LETTERBOX))
                    {
                        EventManager.TriggerEvent("buildingUpgrade", _upgradeBuildingName);
                    }
                    else
                    {
                        _letterBoxEvent = "buildingUpgrade";
                    }
                }
                else
                {
                    if (show && _dashboardAnimatorManager.GetBoolParameter(AP_SHOW_LETTERBOX))
                    {
                        EventManager.TriggerEvent("buildingUpgradeCamera", _upgradeBuildingName);
                    }
                    else
                    {
                        _letterBoxEvent = "buildingUpgradeCamera";
                    }
                }

                // Shows the letterbox only when it isn't already up.
                if (_dashboardAnimatorManager.GetBoolParameter(AP_SHOW_LETTERBOX) != show)
                {
                    ShowLetterBox(show);
                }
            }
            else
            {
                // A hide request doesn't hide the letterbox here; it moves the dialog on to its
                // next event.
                DialogManager.ActivateNextDialogEvent();
            }
        }

        protected void OnDialogBuildingGotoEvent(object[] paramList)
        {
            bool show = (bool)paramList[0];
            _upgradeBuildingName = (string)paramList[1];

            // The go-to event is stored even when hiding.
            _letterBoxEvent = "buildingGotoCamera";

            if (!show)
            {
                DialogManager.ActivateNextDialogEvent();
            }
            else if (CYNOVIA.UI.Lobby.LobbyView.Instance.IsFocusedOnBuilding(_upgradeBuildingName))
            {
                EventManager.TriggerEvent(_letterBoxEvent, _upgradeBuildingName);
            }
            else
            {
                ShowLetterBox(show);
            }
        }

        private void OnFTUELetterBoxEvent(object[] paramList)
        {
            bool shouldShow = (bool)paramList[0];
            if (!shouldShow)
            {
                // Hiding waits one second before OnTriggerFtueEvent lowers the letterbox; showing
                // stores the camera event and raises the letterbox at once.
                AddDelayCall("pauseBeforeTriggeringFtueEvent", 1f, OnTriggerFtueEvent);
            }
            else
            {
                _letterBoxEvent = "buildingUpgradeCamera";
                ShowLetterBox(shouldShow);
            }
        }

        private void OnTriggerFtueEvent()
        {
            ShowLetterBox(false);
        }
    }
}
