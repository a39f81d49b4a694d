/*
 * Turns loading, spin, store, feature and UI activity into analytics events. Each static method
 * stages named fields with StatsManager.SetField and then emits a StatsId through
 * StatsManager.Send, or through SendOnce for the new_player_first_events milestones. The loading
 * methods share three pieces of state: the "game_load" and "last_step" stopwatches in
 * StopwatchUtil, and the _startDeltaSubtract total. GameLoadStarted must run first to reset and
 * start them, every later step reads them, and GameLoaded stops the overall timer. Device details
 * come from SystemInfoService, player state comes from BaseModel singletons, and a few first-time
 * milestones are also passed to AdjustService.
 */
namespace CYNOVIA.Stats
{
    using UnityEngine;
    using SyneMex.Utils;
    using SyneMex.ServerComs.Models;
    using SyneMex.Tools.SystemInfoPlus;
    using SyneMex.Tools.IPCountryMapper;

    using CYNOVIA.FTUE;
    using CYNOVIA.Models;

    /// <summary>
    /// The class holds no state of its own apart from _startDeltaSubtract and the named stopwatches
    /// it drives in StopwatchUtil. Calls from anywhere in the game therefore stage fields into the
    /// same StatsManager. Each method stages its own fields immediately before its Send. A method
    /// that reports a shared key such as VALUE, MESSAGE or LOCATION sets that key itself rather
    /// than depending on an earlier call.
    /// </summary>
    public static class Stat
    {
        /// <summary>
        /// These are public field keys, so other classes can stage fields under the same names this
        /// class uses. Of this group, only LOCATION, TOKEN_NAME and SPECIAL_TYPE are also set by
        /// methods in this class.
        /// </summary>
        public const string SLOT_ID = "slot_id";
        public const string SLOT_TYPE = "slot_type";
        public const string SLOT_ACCESS = "slot_access";
        public const string SLOT_NAME = "slot_name";
        public const string LOCATION = "location";
        public const string LEVELS_GAINED = "levels_gained";
        public const string MAX_BET_CHANGED = "max_bet_changed";
        public const string REQUIRED = "required";
        public const string CURRENT = "current";
        public const string NEW = "new";
        public const string STORE_TYPE = "store_type";
        public const string STORE_ID = "store_id";
        public const string SHOP_LOGIC_ID = "shop_logic_id";
        public const string SHOP_EVENT_ID = "shop_event_id";
        public const string THEME = "theme";
        public const string ITEM_ID = "item_id";
        public const string COIN_MULTIPLIER = "coin_multiplier";
        public const string TOKEN_NAME = "token_name";
        public const string ID = "id";
        public const string TASK_TYPE = "task_type";
        public const string SPECIAL_TYPE = "special_type";
        public const string QUEST_ID = "quest_id";
        public const string QUEST_NAME = "quest_name";
        public const string DAY = "day";
        public const string METHOD = "method";

        /// <summary>
        /// These private keys are used only by the methods below. Editing one of these strings
        /// renames that field in every event that uses it. For example, TIME_SINCE_START appears in
        /// every loading step and in the bundle events.
        /// </summary>
        private const string TIME_SINCE_START = "time_since_start";
        private const string TIME_SINCE_LAST_STEP = "time_since_last_step";
        private const string TIME_TO_LOAD = "time_to_load";
        private const string MIN_BET = "min_bet";
        private const string MAX_BET = "max_bet";
        private const string BET_AMOUNT = "bet_amount";
        private const string BET_PER_LINE = "bet_per_line";
        private const string WIN_AMOUNT = "win_amount";
        private const string BONUS_COINS_AWARDED = "bonus_coins_awarded";
        private const string AUTO_SPIN = "auto_spin";
        private const string BONUS_ROUND = "bonus_round";
        private const string FREE_SPINS = "free_spins";
        private const string SPIN_LATENCY = "spin_latency";
        private const string SPIN_LENGTH = "spin_length";
        private const string ERROR_MESSAGE = "error_message";
        private const string MESSAGE = "message";
        private const string WIN_TYPE = "win_type";
        /// <summary>
        /// VALUE carries each event's main figure and is often a copy of a more specific field. The
        /// load steps put time_since_start in it, SpinStarted the total bet, GiftSent the gift
        /// count, and the store methods a string such as a store id or a cost. Its type therefore
        /// differs from event to event.
        /// </summary>
        private const string VALUE = "value";
        private const string POST_TYPE = "post_type";
        private const string POST_DESCRIPTOR = "post_descriptor";
        private const string ON_OFF = "on_off";
        private const string SPINS_TO_COMPLETE = "spins_to_complete";
        private const string BETS_TO_COMPLETE = "bets_to_complete";
        private const string WINS_TO_COMPLETE = "wins_to_complete";
        private const string INVITES_SENT = "invites_sent";
        private const string GIFTS_SENT = "gifts_sent";
        private const string NUM_SENT = "num_sent";
        private const string SENT_TO = "sent_to";
        /// <summary>
        /// Carries the caller's uniqueTag on the gift-collected, gift-sent, invite-sent and
        /// invite-accepted events, so those events share one key.
        /// </summary>
        private const string UNIQUE_TAG = "unique_tag";

        /// <summary>
        /// Seconds spent in the version-check and age-gate dialogs during loading, summed by
        /// VersionCheckClose and AgeGateClose. Every load step subtracts it from the game_load
        /// reading, so time_since_start excludes dialog time. GameLoadStarted resets it to zero, so
        /// a dialog closed before that call is not subtracted. Example: 12.0 s on game_load with an
        /// age gate open for 5.0 s reports 7.0.
        /// </summary>
        private static double _startDeltaSubtract = 0;

        //--------------------------------------------------------------------------------------------------------- Main
        public static void Install(string source, string installParams)
        {
            // The install's source and params strings are staged exactly as the caller passes
            // them, then the install event is sent. Nothing here checks or alters either string.
            StatsManager.SetField("source", source);
            StatsManager.SetField("params", installParams);
            StatsManager.Send(StatsId.install);          
        }

        //--------------------------------------------------------------------------------------------------------- Main
        public static void SessionStart(string env)
        {
            // Logs the environment to the Unity console, then stages a device profile read from
            // SystemInfoService.Instance.Info at the time of the call. Several keys differ from
            // the ones SystemInfo uses for the same data: device_carrier against carrier, dpi
            // against screen_dpi, device_jailbroken against jailbroken. Queries that span both
            // events must use each event's own key names.
            Debug.Log("Environment: " + env);
            StatsManager.SetField("device_os", SystemInfoService.Instance.Info.OperatingSystem);
            StatsManager.SetField("device_os_version", SystemInfoService.Instance.Info.OSVersion);
            StatsManager.SetField("locale", SystemInfoService.Instance.Info.Locale);
            StatsManager.SetField("total_memory", SystemInfoService.Instance.Info.MemoryString);
            StatsManager.SetField("screen_width", SystemInfoService.Instance.Info.ScreenWidth);
            StatsManager.SetField("screen_height", SystemInfoService.Instance.Info.ScreenHeight);
            StatsManager.SetField("environment", env);
            StatsManager.SetField("device_type", SystemInfoService.Instance.Info.DeviceType);
            StatsManager.SetField("dpi", SystemInfoService.Instance.Info.ScreenDPI);

            // This second block adds carrier, hardware, identifier, processor and ad-tracking
            // fields. They are all staged onto the same session_start event as the block above.
            StatsManager.SetField("device_carrier", SystemInfoService.Instance.Info.DeviceCarrier);
            StatsManager.SetField("device_name", SystemInfoService.Instance.Info.DeviceName);
            StatsManager.SetField("device_hardware", SystemInfoService.Instance.Info.DeviceHardware);
            StatsManager.SetField("device_manufacturer", SystemInfoService.Instance.Info.DeviceManufacturer);
            StatsManager.SetField("unique_identifier", SystemInfoService.Instance.Info.UniqueIdentifier);
            StatsManager.SetField("processor", SystemInfoService.Instance.Info.DeviceProcessor);
            StatsManager.SetField("processor_count", SystemInfoService.Instance.Info.ProcessorCount);
            StatsManager.SetField("processor_frequency", SystemInfoService.Instance.Info.ProcessorFrequencyString);
            StatsManager.SetField("mobile_type", SystemInfoService.Instance.Info.MobileType);
            StatsManager.SetField("device_jailbroken", SystemInfoService.Instance.Info.Jailbroken);
            StatsManager.SetField("advertiser_id", SystemInfoService.Instance.Info.AdvertiserId);
            StatsManager.SetField("limit_ad_tracking", SystemInfoService.Instance.Info.LimitAdTracking);
            StatsManager.SetField("android_id", SystemInfoService.Instance.Info.AndroidID);

            StatsManager.Send(StatsId.session_start);
        }

        public static void GameLoadStarted()
        {
            // Starts the loading timeline. The loading event goes out on every call, while the
            // first-events copy uses SendOnce. Every later load step reads game_load and
            // last_step, so this method must run before any of them for the readings to cover the
            // current load.
            StatsManager.Send(StatsId.loading_game_load_started);
            StatsManager.SendOnce(StatsId.new_player_first_events_game_load_started);
            // The reset happens before the stopwatches start, so a second load does not subtract
            // dialog time carried over from an earlier one.
            _startDeltaSubtract = 0;

            StopwatchUtil.Start("game_load");
            StopwatchUtil.Start("last_step");
        }

        public static void ConfigLoadStarted()
        {
            // This is the pattern shared by every ...Started load step. time_since_start is the
            // running game_load reading minus dialog time. time_since_last_step comes from
            // stopping last_step, which is then restarted so the next step measures from here.
            // Example: game_load at 4.2 s, 1.0 s of dialogs and 0.8 s since the previous step give
            // time_since_start 3.2 and time_since_last_step 0.8.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            // game_load is only read here, through DeltaInFractionalSeconds. The Stop call on
            // game_load is left to GameLoaded, the last step, so the overall timer keeps running
            // through every step in between.
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_config_started);

            // Starts the phase stopwatch that ConfigLoaded stops to get time_to_load. The phase
            // name string is the only link between the two calls, so they must stay paired and
            // spelled alike.
            StopwatchUtil.Start("last_step");
            StopwatchUtil.Start("ConfigLoad");
        }

        public static void ConfigLoaded()
        {
            // This is the pattern shared by every ...Loaded load step: the same two timeline
            // readings as the Started step, plus time_to_load from stopping the phase stopwatch.
            // time_to_load is not reduced by _startDeltaSubtract. A dialog shown during the phase
            // therefore counts in time_to_load but not in time_since_start. Example: started at
            // 3.2 s and loaded at 5.0 s, with no dialog between, gives time_to_load 1.8.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("ConfigLoad");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_config_loaded);

            // Only last_step restarts here. The next Started step begins its own phase stopwatch.
            StopwatchUtil.Start("last_step");
        }

        public static void ClientManifestLoadStarted()
        {
            // Same readings as ConfigLoadStarted. None of the load steps checks what was called
            // before it, so time_since_last_step measures from whichever load step or dialog
            // method last restarted last_step.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_client_manifest_started);

            StopwatchUtil.Start("last_step");
            // From this pair on, the phase stopwatch is named after the Loaded method rather than
            // the Started one. ClientManifestLoaded must stop exactly this name.
            StopwatchUtil.Start("ClientManifestLoaded");
        }

        public static void ClientManifestLoaded()
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            // Stops the stopwatch started under this same name in ClientManifestLoadStarted.
            // time_to_load covers only the client-manifest phase.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("ClientManifestLoaded");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_client_manifest_loaded);

            StopwatchUtil.Start("last_step");
        }

        public static void SlotManifestLoadStarted()
        {
            // Same readings as the other Started steps. The slot-manifest phase gets its own
            // stopwatch, started below.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_slot_manifest_started);

            StopwatchUtil.Start("last_step");
            StopwatchUtil.Start("SlotManifestLoaded");
        }

        public static void SlotManifestLoaded()
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            // Ends the slot-manifest phase timer begun in SlotManifestLoadStarted.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("SlotManifestLoaded");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_slot_manifest_loaded);

            StopwatchUtil.Start("last_step");
        }

        public static void LoggingIn()
        {
            // The login phase uses the same adjusted timeline as the other steps.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_logging_in);

            StopwatchUtil.Start("last_step");
            StopwatchUtil.Start("LoggedIn");
        }

        public static void LoggedIn()
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            // time_to_load here spans the interval from LoggingIn to LoggedIn on the LoggedIn
            // stopwatch.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("LoggedIn");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_logged_in);

            StopwatchUtil.Start("last_step");
        }

        public static void AssetsLoadStarted()
        {
            // The assets phase follows the same Started pattern and opens the AssetsLoaded
            // stopwatch.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_assets_started);

            StopwatchUtil.Start("last_step");
            StopwatchUtil.Start("AssetsLoaded");
        }

        public static void AssetsLoaded()
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            // Reads and stops the AssetsLoaded stopwatch. If an asset download shows a dialog,
            // that dialog's time stays in this value.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("AssetsLoaded");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_assets_loaded);

            StopwatchUtil.Start("last_step");
        }

        public static void LobbyLoadStarted()
        {
            // The lobby phase follows the same Started pattern. GameLoaded, not this pair, closes
            // the overall timer.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_lobby_started);

            StopwatchUtil.Start("last_step");
            StopwatchUtil.Start("LobbyLoaded");
        }

        public static void LobbyLoaded()
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");
            // Stops the LobbyLoaded stopwatch. last_step restarts below, so GameLoaded's
            // time_since_last_step measures from here unless another step or dialog comes between.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds("LobbyLoaded");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.loading_lobby_loaded);

            StopwatchUtil.Start("last_step");
        }

        public static void VersionCheckShow()
        {
            // The reading is discarded. The time from the previous load step to the dialog's
            // appearance is not reported in any time_since_last_step, because last_step restarts
            // on the next line.
            StopwatchUtil.StopInFractionalSeconds("last_step");

            StopwatchUtil.Start("last_step");

            // Starts the dialog timer that VersionCheckClose stops and adds to
            // _startDeltaSubtract.
            StopwatchUtil.Start("VersionCheck");
        }

        public static void VersionCheckClose()
        {
            // Discards the last_step reading that covers the dialog, so the next load step's
            // time_since_last_step counts only from the dialog's close.
            StopwatchUtil.StopInFractionalSeconds("last_step");
            // Uses += rather than =, so version-check and age-gate time add up when both dialogs
            // appear. Example: a 2.5 s version check raises the total from 0 to 2.5, so a
            // game_load reading of 9.0 s is reported as 6.5.
            _startDeltaSubtract += StopwatchUtil.StopInFractionalSeconds("VersionCheck");

            StopwatchUtil.Start("last_step");
        }

        public static void AgeGateShow()
        {
            // Same handling as VersionCheckShow, using the AgeGate stopwatch. The AgeGate
            // impression and outcome methods further down send events but leave all timers alone.
            StopwatchUtil.StopInFractionalSeconds("last_step");

            StopwatchUtil.Start("last_step");

            StopwatchUtil.Start("AgeGate");
        }

        public static void AgeGateClose()
        {
            StopwatchUtil.StopInFractionalSeconds("last_step");
            // Adds the age-gate duration to the same running total. Example: a 2.5 s version check
            // followed by a 4.0 s age gate leaves _startDeltaSubtract at 6.5.
            _startDeltaSubtract += StopwatchUtil.StopInFractionalSeconds("AgeGate");

            StopwatchUtil.Start("last_step");
        }

        public static void BundleLoadStarted(string bundleName)
        {
            // Bundle loads sit outside the step chain. They read the adjusted game_load time but
            // never touch last_step, so surrounding steps keep their time_since_last_step.
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(VALUE, time);
            // bundle_name is staged on both the started and loaded events, so the two can be
            // paired per bundle.
            StatsManager.SetField("bundle_name", bundleName);
            StatsManager.Send(StatsId.loading_bundle_started);

            // The stopwatch is keyed by the bundle name. Different bundles get separate timers,
            // and BundleLoaded must receive the identical name to stop this one.
            StopwatchUtil.Start(bundleName);
        }

        public static void BundleLoaded(string bundleName)
        {
            double time = StopwatchUtil.DeltaInFractionalSeconds("game_load") - _startDeltaSubtract;
            // time_to_load covers only this bundle. Like the phase timers, it is not reduced by
            // dialog time.
            double timeToLoad = StopwatchUtil.StopInFractionalSeconds(bundleName);

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_TO_LOAD, timeToLoad);
            StatsManager.SetField(VALUE, time);
            StatsManager.SetField("bundle_name", bundleName);
            StatsManager.Send(StatsId.loading_bundle_loaded);
        }

        public static void GameLoaded()
        {
            // This is the final load step. game_load is stopped here rather than read, and the
            // adjusted total becomes time_since_start, time_to_load and value alike. Example:
            // game_load stops at 20.0 s with 6.5 s of dialogs, so all three fields carry 13.5.
            double time = StopwatchUtil.StopInFractionalSeconds("game_load") - _startDeltaSubtract;
            double timeSinceLast = StopwatchUtil.StopInFractionalSeconds("last_step");

            StatsManager.SetField(TIME_SINCE_START, time);
            StatsManager.SetField(TIME_SINCE_LAST_STEP, timeSinceLast);
            StatsManager.SetField(TIME_TO_LOAD, time);
            StatsManager.SetField(VALUE, time);
            // CurrentWorld goes through string.Format, so world_id is staged as text whatever type
            // CurrentWorld has.
            StatsManager.SetField("world_id", string.Format("{0}", BaseModel<PlayerModel>.Instance.CurrentWorld));
            StatsManager.Send(StatsId.loading_game_loaded);
            // The loading event is sent on every load, while the first-events copy goes through
            // SendOnce.
            StatsManager.SendOnce(StatsId.new_player_first_events_game_loaded);

            // Begins timing from the end of loading under the name game_play_started.
            StopwatchUtil.Start("game_play_started");
        }

        public static void SlotDownloadStarted()
        {
            // The slot download has its own stopwatch, independent of game_load and of the dialog
            // subtraction. The timer starts before the events are sent, so sending them falls
            // inside the measured interval.
            StopwatchUtil.Start("slot_download");
            StatsManager.Send(StatsId.slots_slot_download_started);
            StatsManager.SendOnce(StatsId.new_player_first_events_slot_download_started);
        }

        public static void SlotDownloaded()
        {
            // Stops slot_download. The seconds go into both time_to_download_slot and value.
            double time = StopwatchUtil.StopInFractionalSeconds("slot_download");

            StatsManager.SetField("time_to_download_slot", time);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.slots_slot_downloaded);
            StatsManager.SendOnce(StatsId.new_player_first_events_slot_downloaded);
        }

        public static void SlotLoadStarted()
        {
            // Like the download, the slot load is timed on its own stopwatch and ignores dialog
            // time.
            StopwatchUtil.Start("slot_load");
            StatsManager.Send(StatsId.slots_slot_load_started);
            StatsManager.SendOnce(StatsId.new_player_first_events_slot_load_started);
        }

        public static void SlotLoaded()
        {
            // Stops slot_load. The seconds go into both time_to_load_slot and value.
            double time = StopwatchUtil.StopInFractionalSeconds("slot_load");

            StatsManager.SetField("time_to_load_slot", time);
            StatsManager.SetField(VALUE, time);
            StatsManager.Send(StatsId.slots_slot_loaded);

            // only the first and second slot loads are tracked
            if (BaseModel<HasSeenFlagsModel>.Instance.HasSeenFlag(StatsId.new_player_first_events_slot_loaded.ToString()))
            {
                // This branch runs once the flag named by new_player_first_events_slot_loaded's
                // ToString is seen, so it depends on that flag being set under exactly that name.
                // Example: the first slot load finds no flag and takes the else branch, and a
                // later load finds the flag and sends the second-slot event through SendOnce.
                StatsManager.SendOnce(StatsId.new_player_first_events_second_slot_loaded);
            }
            else
            {
                // Taken while the first-slot flag has not been seen yet.
                StatsManager.SendOnce(StatsId.new_player_first_events_slot_loaded);
            }

            // track when a player gets into a slot for the first time
            if (BaseModel<PlayerModel>.Instance.FirstTimePlay)
            {
                // The only gate is PlayerModel.FirstTimePlay. Every slot load while that flag is
                // true sends this event through AdjustService again.
                AdjustService.TrackEvent(AdjustService.Events.coreFunnelCompleted);
            }
        }

        /// <summary>
        /// Stages the bet side of a spin. The bet flags and amounts come straight from the caller,
        /// while the outcome fields are zeroed because the result is not known yet. SpinComplete
        /// later stages only the outcome fields.
        /// </summary>
        public static void SpinStarted(long totalBet, bool minBetting, bool maxBetting, bool autoSpinning, bool bonusGame, long bonusCoins, long betPerLine)
        {
            StatsManager.SetField(BET_AMOUNT, totalBet);
            // VALUE carries the total bet, matching bet_amount.
            StatsManager.SetField(VALUE, totalBet);
            StatsManager.SetField(MAX_BET, maxBetting);
            StatsManager.SetField(AUTO_SPIN, autoSpinning);
            StatsManager.SetField(BET_PER_LINE, betPerLine);
            StatsManager.SetField(BONUS_ROUND, bonusGame);
            StatsManager.SetField(BONUS_COINS_AWARDED, bonusCoins);
            StatsManager.SetField(MIN_BET, minBetting);
            // The four outcome fields are staged as zero so the spin_started event states
            // explicitly that no outcome exists yet.
            StatsManager.SetField(WIN_AMOUNT, 0);
            StatsManager.SetField(FREE_SPINS, 0);
            StatsManager.SetField(SPIN_LATENCY, 0);
            StatsManager.SetField(SPIN_LENGTH, 0);
            StatsManager.Send(StatsId.slots_spin_started);
            StatsManager.SendOnce(StatsId.new_player_first_events_spin_started);

            // track a player's first spin
            if (BaseModel<PlayerModel>.Instance.FirstTimePlay)
            {
                // Like the event in SlotLoaded, this is gated only on FirstTimePlay, so each spin
                // while that flag is true sends it.
                AdjustService.TrackEvent(AdjustService.Events.firstSpin);
            }
        }

        public static void SpinComplete(int freeSpinsAwarded, long bonusCoins, long winAmount, double latency, double spinLength)
        {
            // Stages only the five outcome fields and leaves VALUE and every bet field unset. The
            // completed event's value and bet fields are whatever StatsManager holds at that
            // point.
            StatsManager.SetField(BONUS_COINS_AWARDED, bonusCoins);
            StatsManager.SetField(WIN_AMOUNT, winAmount);
            StatsManager.SetField(FREE_SPINS, freeSpinsAwarded);
            StatsManager.SetField(SPIN_LATENCY, latency);
            StatsManager.SetField(SPIN_LENGTH, spinLength);

            StatsManager.Send(StatsId.slots_spin_completed);
            StatsManager.SendOnce(StatsId.new_player_first_events_spin_completed);
        }

        public static void SpinWin(long winAmount)
        {
            // Puts the win amount in VALUE. This is separate from SpinComplete, which records its
            // amount under win_amount instead.
            StatsManager.SetField(VALUE, winAmount);
            StatsManager.Send(StatsId.slots_win);
            StatsManager.SendOnce(StatsId.new_player_first_events_win);
        }

        public static void CheatDetected()
        {
            // Sends slots_cheat_detected with no fields. ErrorCheatDetected is the separate method
            // that sends an errors event with a message.
            StatsManager.Send(StatsId.slots_cheat_detected);
        }

        public static void LowCoins(long minBetAmount)
        {
            // Logs to the Unity console and stages the caller's minimum bet under min_bet before
            // sending. OutOfCoins follows the same shape with its own ids.
            Debug.Log("Low Coins");
            StatsManager.SetField(MIN_BET, minBetAmount);
            StatsManager.Send(StatsId.slots_low_coins);
            StatsManager.SendOnce(StatsId.new_player_first_events_low_coins);
        }

        public static void OutOfCoins(long minBetAmount)
        {
            Debug.Log("Out of Coins");
            StatsManager.SetField(MIN_BET, minBetAmount);
            StatsManager.Send(StatsId.slots_out_of_coins);
            StatsManager.SendOnce(StatsId.new_player_first_events_out_of_coins);
        }

        public static void SlotUnlocked(int slotId)
        {
            // The slot id goes in VALUE. LevelUpUnlockedSlot stages the same value under a
            // different event id.
            StatsManager.SetField(VALUE, slotId);
            StatsManager.Send(StatsId.slots_unlocked);
        }

        public static void SlotPayTableImpression()
        {
            StatsManager.Send(StatsId.ux_pays_impression);
        }

        public static void SlotPayTableReturnToGame()
        {
            StatsManager.Send(StatsId.ux_pays_return_to_slot);
        }

        public static void SpinSpecialAward(long specialAwardAmount, double latency)
        {
            // Reports the award under both win_amount and value, along with latency. Unlike
            // SpinComplete, it stages no spin length.
            StatsManager.SetField(SPIN_LATENCY, latency);
            StatsManager.SetField(WIN_AMOUNT, specialAwardAmount);
            StatsManager.SetField(VALUE, specialAwardAmount);            
            StatsManager.Send(StatsId.slots_special_award);
        }

        public static void LockedSlotImpression()
        {
            StatsManager.Send(StatsId.ux_locked_slot_impression);
        }

        //--------------------------------------------------------------------------------------------------------- Currency
        public static void GiftsCollected(long coinAmount, string receivedFrom, string uniqueTag)
        {
            // received_from and unique_tag come straight from the caller, and the coin amount goes
            // in VALUE. This method shares its SendOnce id with GiftCenterCoinGiftCollected and
            // GiftCenterMBGiftCollected.
            StatsManager.SetField("received_from", receivedFrom);
            StatsManager.SetField(UNIQUE_TAG, uniqueTag);
            StatsManager.SetField(VALUE, coinAmount);
            StatsManager.Send(StatsId.coin_source_inflow_gifts_collected);
            StatsManager.SendOnce(StatsId.new_player_first_events_collected_gift);
        }

        public static void IncentivizedClicked()
        {
            StatsManager.Send(StatsId.coin_source_inflow_incentivized_click);
        }

        public static void LevelUpCoins(long rewardAmount)
        {
            // Coin rewards use coin_source_inflow_* ids and the second currency uses
            // mb_source_inflow_* ids. Within each pair below, the methods differ only in that id,
            // with the reward in VALUE.
            StatsManager.SetField(VALUE, rewardAmount);
            StatsManager.Send(StatsId.coin_source_inflow_level_up);
        }

        public static void LevelUpMonopolyBucks(long rewardAmount)
        {
            StatsManager.SetField(VALUE, rewardAmount);
            StatsManager.Send(StatsId.mb_source_inflow_level_up);
        }

        public static void PurchaseCompleteCoins(long rewardAmount)
        {
            StatsManager.SetField(VALUE, rewardAmount);
            StatsManager.Send(StatsId.coin_source_inflow_purchase_completed);
        }

        public static void PurchaseCompleteMonopolyBucks(long rewardAmount)
        {
            StatsManager.SetField(VALUE, rewardAmount);
            StatsManager.Send(StatsId.mb_source_inflow_purchase_completed);
        }

        //--------------------------------------------------------------------------------------------------------- Errors
        public static void ErrorNegativeBankroll()
        {
            // The two bankroll and mb error events carry no fields.
            StatsManager.Send(StatsId.errors_negative_bankroll);
        }

        public static void ErrorMonopolyBucksDropped()
        {
            StatsManager.Send(StatsId.errors_mb_dropped);
        }

        public static void ErrorMajor(string msg)
        {
            // Double quotes become single quotes before staging. Example: Failed "spin" becomes
            // Failed 'spin'. A null msg throws at this Replace call.
            msg = msg.Replace('"', '\'');
            // The same text goes under both error_message and message.
            StatsManager.SetField(ERROR_MESSAGE, msg);
            StatsManager.SetField(MESSAGE, msg);
            StatsManager.Send(StatsId.errors_major);
        }

        public static void ErrorMinor(string msg)
        {
            // Applies the same quote replacement and double staging as ErrorMajor. Only the
            // StatsId differs.
            msg = msg.Replace('"', '\'');
            StatsManager.SetField(ERROR_MESSAGE, msg);
            StatsManager.SetField(MESSAGE, msg);
            StatsManager.Send(StatsId.errors_minor);
        }

        public static void ErrorWarning(string msg)
        {
            // Applies the same handling again, with the warning id.
            msg = msg.Replace('"', '\'');
            StatsManager.SetField(ERROR_MESSAGE, msg);
            StatsManager.SetField(MESSAGE, msg);
            StatsManager.Send(StatsId.errors_warning);
        }

        public static void ErrorNoInternet()
        {
            // Uses a fixed message under both keys, so no replacement step is applied.
            string message = "No Internet Connection Available";
            StatsManager.SetField(ERROR_MESSAGE, message);
            StatsManager.SetField(MESSAGE, message);
            StatsManager.Send(StatsId.errors_noInternet);
        }

        public static void ErrorInactivity(string message)
        {
            // Unlike the three methods above, the message is staged as given, without quote
            // replacement.
            StatsManager.SetField(ERROR_MESSAGE, message);
            StatsManager.SetField(MESSAGE, message);
            StatsManager.Send(StatsId.errors_inactivity);
        }

        public static void ErrorCheatDetected(string message)
        {
            // Also staged without quote replacement. It sends the errors cheat id, not the slots
            // one used by CheatDetected.
            StatsManager.SetField(ERROR_MESSAGE, message);
            StatsManager.SetField(MESSAGE, message);
            StatsManager.Send(StatsId.errors_cheat_detected);
        }

        //--------------------------------------------------------------------------------------------------------- Lobby

        public static void TokenUnlocked(string tokenName, string unlockMethod)
        {
            // Builds a composite event_name from both arguments. Example: tokenName boot and
            // unlockMethod level give ux.token_unlocked.boot.level. Both parts are also staged
            // separately, so either can be queried alone. A dot inside an argument adds extra
            // segments to the composite name.
            StatsManager.SetField("event_name", string.Format("ux.token_unlocked.{0}.{1}", tokenName, unlockMethod));
            StatsManager.SetField(TOKEN_NAME, tokenName);
            StatsManager.SetField("unlock_method", unlockMethod);
            StatsManager.Send(StatsId.ux_token_unlocked);
        }

        //--------------------------------------------------------------------------------------------------------- Big Win

        public static void WinShare(string winType, int winMultiplier)
        {
            // The three win-share methods stage the same win_type and multiplier-as-value pair and
            // differ only in the event id.
            StatsManager.SetField(WIN_TYPE, winType);
            StatsManager.SetField(VALUE, winMultiplier);
            StatsManager.Send(StatsId.ux_win_type_clicked_share);
        }

        public static void WinShareClose(string winType, int winMultiplier)
        {
            StatsManager.SetField(WIN_TYPE, winType);
            StatsManager.SetField(VALUE, winMultiplier);
            StatsManager.Send(StatsId.ux_win_type_clicked_share_x);
        }

        public static void WinShareImpression(string winType, int winMultiplier)
        {
            StatsManager.SetField(WIN_TYPE, winType);
            StatsManager.SetField(VALUE, winMultiplier);
            StatsManager.Send(StatsId.ux_win_type_impression);
            // Only the impression also sends the big-win first event.
            StatsManager.SendOnce(StatsId.new_player_first_events_big_win);
        }

        public static void ClickedBankroll()
        {
            // The click events from here through ClickedRevenue carry no fields, only their id.
            StatsManager.Send(StatsId.ux_clicked_bankroll);
        }

        public static void ClickedFlashsale()
        {
            StatsManager.Send(StatsId.ux_clicked_flashsale);
        }

        public static void ClickedGetCoins()
        {
            StatsManager.Send(StatsId.ux_clicked_getcoins);
        }

        public static void ClickedGifts()
        {
            StatsManager.Send(StatsId.ux_clicked_gifts);
        }

        public static void ClickedHome()
        {
            StatsManager.Send(StatsId.ux_clicked_home);
        }

        public static void ClickedInvite()
        {
            StatsManager.Send(StatsId.ux_clicked_invite);
        }

        public static void ClickedRevenue()
        {
            // The method name and the event id differ: this click is reported as
            // ux_clicked_income.
            StatsManager.Send(StatsId.ux_clicked_income);
        }

        //--------------------------------------------------------------------------------------------------------- Level Up
        public static void LevelUpImpression(int levelsGained, bool maxBetIncrease)
        {
            // The max-bet flag is staged as given. levelsGained goes in VALUE, so a jump of 3
            // levels reports 3.
            StatsManager.SetField("max_bet_increase", maxBetIncrease);
            StatsManager.SetField(VALUE, levelsGained);
            StatsManager.Send(StatsId.ux_level_up_impression);
        }

        public static void LevelUpClickedCollect()
        {
            StatsManager.Send(StatsId.ux_level_up_impression_clicked_collect);
        }

        public static void LevelUpUnlockedSlot(int slotId)
        {
            // The unlocked slot's id goes in VALUE for the impression. The close and play-now
            // methods below send their ids with no fields.
            StatsManager.SetField(VALUE, slotId);
            StatsManager.Send(StatsId.ux_unlocked_slot_impression);
        }

        public static void LevelUpUnlockedSlotClickedClose()
        {
            StatsManager.Send(StatsId.ux_unlocked_slot_clicked_close);
        }
        public static void LevelUpUnlockedSlotPlayNowClicked()
        {
            StatsManager.Send(StatsId.ux_unlocked_slot_clicked_go);
        }
        
        public static void UpgradePopupImpression()
        {
            // The update-flow impression, update and close events carry no fields.
            StatsManager.Send(StatsId.ux_update_flow_impression);
        }

        public static void UpgradePopupClickedUpdate()
        {
            StatsManager.Send(StatsId.ux_update_flow_clicked_update);
        }

        public static void UpgradePopupClickedClose()
        {
            StatsManager.Send(StatsId.ux_update_flow_clicked_close);
        }

        public static void LowPowerImpression()
        {
            // These low-power and low-memory dialog events are separate from LowMemoryWarning and
            // LowPowerMode further down, which report the device conditions themselves.
            StatsManager.Send(StatsId.ux_low_power_impression);
        }

        public static void LowPowerClickedClose()
        {
            StatsManager.Send(StatsId.ux_low_power_clicked_close);
        }

        public static void LowMemoryImpression()
        {
            StatsManager.Send(StatsId.ux_low_memory_impression);
        }

        public static void LowMemoryClickedClose()
        {
            StatsManager.Send(StatsId.ux_low_memory_clicked_close);
        }

        public static void HotOfferWidgetClicked()
        {
            // The two widget clicks carry no fields.
            StatsManager.Send(StatsId.ux_widget_hot_offer_clicked);
        }

        public static void StarterPackWidgetClicked()
        {
            StatsManager.Send(StatsId.ux_widget_starter_pack_clicked);
        }

        //--------------------------------------------------------------------------------------------------------- Store Items
        public static void StoreImpression(string storeId)
        {
            // VALUE here is the store id string, not a number. The following store methods put a
            // cost string there, so value is text on every store event.
            StatsManager.SetField(VALUE, storeId);
            StatsManager.Send(StatsId.stores_impression);
            StatsManager.SendOnce(StatsId.new_player_first_events_store_impression);
        }

        public static void StoreClickedBuy(string cost)
        {
            // The cost arrives as a string and is staged without parsing.
            StatsManager.SetField(VALUE, cost);
            StatsManager.Send(StatsId.stores_clicked_buy);
        }

        public static void StorePurchaseComplete(string cost)
        {
            StatsManager.SetField(VALUE, cost);
            StatsManager.Send(StatsId.stores_purchase_completed);
            // Each completed purchase sends the store event, while the first-purchase event goes
            // through SendOnce.
            StatsManager.SendOnce(StatsId.new_player_first_events_purchase);
        }

        public static void StorePurchaseAwardPopup(string cost)
        {
            StatsManager.SetField(VALUE, cost);
            // The award popup and collect click stage the same cost string as the purchase.
            StatsManager.Send(StatsId.stores_award_impression);
        }

        public static void StorePurchaseAwardCollect(string cost)
        {
            StatsManager.SetField(VALUE, cost);
            StatsManager.Send(StatsId.stores_clicked_collect);
        }

        //--------------------------------------------------------------------------------------------------------- Burger Menu
        public static void StreamClicked(string postType, string postDescriptor)
        {
            // The post type and descriptor are staged as a pair. StreamPost does the same with its
            // own id.
            StatsManager.SetField(POST_TYPE, postType);
            StatsManager.SetField(POST_DESCRIPTOR, postDescriptor);
            StatsManager.Send(StatsId.stream_clicked);
        }

        public static void StreamPost(string postType, string postDescriptor)
        {
            StatsManager.SetField(POST_TYPE, postType);
            StatsManager.SetField(POST_DESCRIPTOR, postDescriptor);
            StatsManager.Send(StatsId.stream_post);
        }

        public static void ClickedBurgerMenu()
        {
            // The burger-menu clicks carry no fields.
            StatsManager.Send(StatsId.ux_burger_menu_click);
        }

        public static void ClickedSettings()
        {
            StatsManager.Send(StatsId.ux_burger_menu_settings_click);
        }

        public static void ClickedWorldMap()
        {
            StatsManager.Send(StatsId.ux_burger_menu_world_map_click);
        }

        public static void SettingsMusic(bool value)
        {
            // The bool is turned into text. Example: true gives on and false gives off. The three
            // settings toggles share on_off and differ only in the id.
            StatsManager.SetField(ON_OFF, value ? "on" : "off");
            StatsManager.Send(StatsId.ux_settings_clicked_sound_music);
        }

        public static void SettingsSoundEffects(bool value)
        {
            StatsManager.SetField(ON_OFF, value ? "on" : "off");
            StatsManager.Send(StatsId.ux_settings_clicked_sound_fx);
        }

        public static void SettingsFullScreen(bool value)
        {
            StatsManager.SetField(ON_OFF, value ? "on" : "off");
            StatsManager.Send(StatsId.ux_settings_clicked_full_screen);
        }

        public static void SettingsSupport()
        {
            // The remaining settings clicks carry no fields.
            StatsManager.Send(StatsId.ux_settings_clicked_customer_support);
        }

        public static void SettingsTOS()
        {
            StatsManager.Send(StatsId.ux_settings_clicked_tos);
        }

        public static void SettingsPrivacy()
        {
            StatsManager.Send(StatsId.ux_settings_clicked_privacy);
        }

        public static void SettingsLogin()
        {
            StatsManager.Send(StatsId.ux_settings_clicked_login);
        }

        public static void SettingsLogout()
        {
            StatsManager.Send(StatsId.ux_settings_clicked_logout);
        }

        public static void SettingsClose()
        {
            StatsManager.Send(StatsId.ux_settings_clicked_x);
        }

        //--------------------------------------------------------------------------------------------------------- Token

        public static void TokenSelectPopup()
        {
            // Sends the token-select impression with no fields.
            StatsManager.Send(StatsId.ux_token_select_impression);
        }

        public static void TokenSelected(string action)
        {
            // The action string is staged unchanged.
            StatsManager.SetField("action", action);
            StatsManager.Send(StatsId.ux_token_select);
        }

        public static void TokenSelectedShare()
        {
            // Both token share methods send stream_post ids with no fields.
            StatsManager.Send(StatsId.stream_post_timeline_token_share);
        }

        public static void TokenUpdatedShare()
        {
            StatsManager.Send(StatsId.stream_post_timeline_token_updated_share);
        }

        public static void TokenSelectCelebrationPopup()
        {
            StatsManager.Send(StatsId.ux_token_celebration_impression);
        }

        public static void TokenUnlock(string receivedFrom)
        {
            // This is distinct from TokenUnlocked above. It sends ux_token_unlock with only the
            // source staged.
            StatsManager.SetField("received_from", receivedFrom);
            StatsManager.Send(StatsId.ux_token_unlock);
        }

        //--------------------------------------------------------------------------------------------------------- Challenge

        public static void ChallengesClicked()
        {
            // Sends the challenges click with no fields.
            StatsManager.Send(StatsId.ux_clicked_challenges);
        }

        public static void ChallengePopup()
        {
            StatsManager.Send(StatsId.feature_challenge_impression);
        }

        public static void ChallengePopupCanceled()
        {
            StatsManager.Send(StatsId.feature_challenge_impression_click_x);
        }

        public static void ChallengeClick(string tabName)
        {
            // The tab name comes straight from the caller.
            StatsManager.SetField("tab_name", tabName);
            StatsManager.Send(StatsId.feature_challenge_tab_click);
        }

        public static void ChallengeStarted(int reward)
        {
            // The reward goes in VALUE. FeaturedChallengeStarted stages the same value under the
            // featured id.
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.feature_challenge_start);
        }

        public static void FeaturedChallengeStarted(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.feature_challenge_start_featured);
        }

        public static void ChallengeComplete(int reward, int bet, int spins)
        {
            // bet and spins go under bets_to_complete and spins_to_complete, with the reward in
            // VALUE. ChallengeCollect stages the same three fields for the collect event.
            StatsManager.SetField(BETS_TO_COMPLETE, bet);
            StatsManager.SetField(SPINS_TO_COMPLETE, spins);
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.feature_challenge_complete);
        }

        public static void ChallengeCollect(int reward, int bet, int spins)
        {
            StatsManager.SetField(BETS_TO_COMPLETE, bet);
            StatsManager.SetField(SPINS_TO_COMPLETE, spins);
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.feature_challenge_collect);
        }

        public static void ChallengeCollectMonopolyBucks(int reward)
        {
            // A challenge's mb reward is reported as an mb inflow.
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.mb_source_inflow_challenge);
        }

        public static void ChallengeGetNewClicked()
        {
            StatsManager.Send(StatsId.feature_challenge_get_new_challenges_click);
        }

        public static void ChallengeGetNewPopup()
        {
            StatsManager.Send(StatsId.feature_challenge_get_new_challenges_impression);
        }

        public static void ChallengeGetNewReplacePopup()
        {
            StatsManager.Send(StatsId.feature_challenge_get_new_challenges_impression_replace);
        }

        public static void ChallengeGetNewPurchase(int cost)
        {
            // Buying new challenges is recorded as a coin outflow, with the cost in VALUE.
            StatsManager.SetField(VALUE, cost);
            StatsManager.Send(StatsId.coin_source_outflow_get_new_tasks);
        }

        public static void ChallengeRolled()
        {
            // The rolled and abandoned events come in plain and featured pairs, none with fields.
            StatsManager.Send(StatsId.feature_challenge_rolled);
        }

        public static void FeaturedChallengeRolled()
        {
            StatsManager.Send(StatsId.feature_challenge_rolled_featured);
        }

        public static void ChallengeAbandoned()
        {
            StatsManager.Send(StatsId.feature_challenge_abandoned);
        }

        public static void FeaturedChallengeAbandoned()
        {
            StatsManager.Send(StatsId.feature_challenge_abandoned_featured);
        }

        public static void ChallengeGetNewReplaceCancel()
        {
            StatsManager.Send(StatsId.feature_challenge_get_new_challenges_impression_cancel);
        }

        //------------------------------------------------------------ Quest
        public static void CanAffordCompleteQuest()
        {
            // Sends the quest-available event with no fields.
            StatsManager.Send(StatsId.feature_quest_available_completion);
        }

        public static void QuestClicked()
        {
            StatsManager.Send(StatsId.feature_quest_click);
        }

        public static void QuestSpentMonopolyBucks(int cost)
        {
            // Quest spending is recorded as an mb outflow, with the cost in VALUE.
            StatsManager.SetField(VALUE, cost);
            StatsManager.Send(StatsId.mb_source_outflow_quest);
        }

        public static void QuestInsufficientBucksPopup()
        {
            StatsManager.Send(StatsId.feature_quest_insufficient_mb_impression);
        }

        public static void QuestCompletePopup()
        {
            StatsManager.Send(StatsId.feature_quest_complete);
        }

        public static void QuestCompleteCollectClicked()
        {
            StatsManager.Send(StatsId.feature_quest_collect);
        }

        public static void QuestCompleteCoinReward(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            // The quest's coin reward is recorded as a coin inflow.
            StatsManager.Send(StatsId.coin_source_inflow_quest);
        }

        //--------------------------------------------------------------------------------------------------------- Bonuses

        public static void DailyBonusPopup()
        {
            // Sends the daily-bonus impression with no fields.
            StatsManager.Send(StatsId.ux_daily_bonus_impression);
        }

        public static void DailyBonusCollectClicked()
        {
            // Each collect click sends the click event, while the bonus-collected first event goes
            // through SendOnce.
            StatsManager.Send(StatsId.ux_daily_bonus_impression_collect);
            StatsManager.SendOnce(StatsId.new_player_first_events_bonus_collected);
        }

        public static void DailyBonusCollectCoins(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            // The daily coin, daily mb and hourly coin rewards each put the amount in VALUE under
            // their own inflow id.
            StatsManager.Send(StatsId.coin_source_inflow_timed_bonus_collect_daily);
        }

        public static void DailyBonusCollectMonopolyBucks(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.mb_source_inflow_timed_bonus_collect_daily);
        }

        public static void HourlyBonusCollectCoins(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.coin_source_inflow_timed_bonus_collect_hourly);
        }

        //--------------------------------------------------------------------------------------------------------- FTUE

        public static void FTUEStart()
        {
            // Sends the FTUE start with no fields.
            StatsManager.Send(StatsId.ftue_start);
        }

        public static void FTUEStage(FTUEStat stat)
        {
            // The FTUEStat enum is cast to its integer, so the step number is the member's numeric
            // value. Renumbering that enum changes the reported steps. step_number and value carry
            // the same integer.
            int stageToReport = (int)stat;
            StatsManager.SetField("step_number", stageToReport);
            StatsManager.SetField(VALUE, stageToReport);
            StatsManager.Send(StatsId.ftue_step);
        }

        public static void FTUEComplete()
        {
            // Sends the FTUE completion with no fields.
            StatsManager.Send(StatsId.ftue_complete);
        }

        //------------------------------------------------------------ Referral
        public static void GiftSent(string sentToList, int giftsSent, string uniqueTag)
        {
            // The count goes under gifts_sent, num_sent and value alike. Example: 3 gifts put 3 in
            // all three. sentToList is staged as a single string.
            StatsManager.SetField(SENT_TO, sentToList);
            StatsManager.SetField(UNIQUE_TAG, uniqueTag);
            StatsManager.SetField(GIFTS_SENT, giftsSent);
            StatsManager.SetField(NUM_SENT, giftsSent);
            StatsManager.SetField(VALUE, giftsSent);
            StatsManager.Send(StatsId.gift_sent);
            StatsManager.SendOnce(StatsId.new_player_first_events_sent_gift);
        }

        public static void InviteSent(string sentToList, int invitesSent, string uniqueTag)
        {
            // Mirrors GiftSent but stages invites_sent, and it has no first-event call.
            StatsManager.SetField(SENT_TO, sentToList);
            StatsManager.SetField(UNIQUE_TAG, uniqueTag);
            StatsManager.SetField(INVITES_SENT, invitesSent);
            StatsManager.SetField(NUM_SENT, invitesSent);
            StatsManager.SetField(VALUE, invitesSent);
            StatsManager.Send(StatsId.invite_sent);
        }

        public static void InviteAccepted(string uniqueTag)
        {
            // Only the tag is staged, to tie the acceptance to the earlier invite_sent event.
            StatsManager.SetField(UNIQUE_TAG, uniqueTag);
            StatsManager.Send(StatsId.invite_accepted);
        }

        //------------------------------------------------------------ UX
        public static void SendGiftClicked()
        {
            // The gift-center clicks and impressions carry no fields.
            StatsManager.Send(StatsId.ux_send_gift_clicked);
        }

        public static void GiftCenterPopup()
        {
            StatsManager.Send(StatsId.ux_gift_center_impression);
        }

        public static void SendGiftPopup()
        {
            StatsManager.Send(StatsId.ux_send_gift_impression);
        }

        public static void GiftCenterGiftsTabClicked()
        {
            StatsManager.Send(StatsId.ux_gift_center_gifts_tab_clicked);
        }

        public static void GiftCenterInviteTabClicked()
        {
            StatsManager.Send(StatsId.ux_gift_center_invite_tab_clicked);
        }

        public static void GiftCenterIncomeTabClicked()
        {
            StatsManager.Send(StatsId.ux_gift_center_income_tab_clicked);
        }

        //------------------------------------------------------------ Facebook
        public static void FacebookConnectCollectCoins(int coinAmount)
        {
            // The connect reward goes in VALUE as a coin inflow.
            StatsManager.SetField(VALUE, coinAmount);
            StatsManager.Send(StatsId.coin_source_inflow_facebook_connect);
        }

        public static void FacebookConnectPopup(string location)
        {
            // location is staged on every connect-dialog event, so impressions, clicks, successes
            // and failures can be grouped by where the dialog opened.
            StatsManager.SetField(LOCATION, location);
            StatsManager.Send(StatsId.ux_facebook_connect_impression);
        }

        public static void FacebookConnectClickedConnect(string location)
        {
            StatsManager.SetField(LOCATION, location);
            StatsManager.Send(StatsId.ux_facebook_connect_clicked_connect);
        }

        public static void FacebookConnectClickedCancel(string location)
        {
            StatsManager.SetField(LOCATION, location);
            StatsManager.Send(StatsId.ux_facebook_connect_clicked_x);
        }

        public static void FacebookConnectSuccess(string location, string guestId, string playerId)
        {
            StatsManager.SetField(LOCATION, location);
            // The success event carries both ids the caller passes, under guestId and playerId.
            StatsManager.SetField("guestId", guestId);
            StatsManager.SetField("playerId", playerId);
            StatsManager.Send(StatsId.ux_facebook_connect_successful_connect);
        }

        public static void FacebookConnectFailed(string location, string reason)
        {
            StatsManager.SetField(LOCATION, location);
            // The failure reason string is staged unchanged.
            StatsManager.SetField("reason", reason);
            StatsManager.Send(StatsId.ux_facebook_connect_failed_connect);
        }

        //------------------------------------------------------------ New Player
        public static void BetChanged()
        {
            // There is only a SendOnce here. No event is sent for later bet changes.
            StatsManager.SendOnce(StatsId.new_player_first_events_bet_changed);
        }

        //------------------------------------------------------------ Age Gate Popup
        public static void AgeGateClickedPlay()
        {
            // These age-gate outcome events are separate from AgeGateShow and AgeGateClose, which
            // only adjust the load timers.
            StatsManager.Send(StatsId.ux_age_gate_clicked_play);
        }

        public static void AgeGateFailed()
        {
            StatsManager.Send(StatsId.ux_age_gate_failed);
        }

        public static void AgeGateImpression()
        {
            StatsManager.Send(StatsId.ux_age_gate_impression);
        }

        public static void AgeGateSuccess()
        {
            StatsManager.Send(StatsId.ux_age_gate_success);
        }

        public static void AgeGateLocked()
        {
            StatsManager.Send(StatsId.ux_age_gate_locked);
        }

        //------------------------------------------------------------ Preview Slot
        public static void PreviewSlotInactiveClicked()
        {
            // The preview-slot events carry no fields, only their ids.
            StatsManager.Send(StatsId.feature_preview_slot_inactive_button_clicked);
        }

        public static void PreviewSlotInactiveDialogImpression()
        {
            StatsManager.Send(StatsId.feature_preview_slot_inactive_dialog_impression);
        }

        public static void PreviewSlotInactiveDialogClickedClose()
        {
            StatsManager.Send(StatsId.feature_preview_slot_inactive_dialog_clicked_close);
        }

        public static void PreviewSlotActiveButtonClicked()
        {
            StatsManager.Send(StatsId.feature_preview_slot_active_button_clicked);
        }

        public static void PreviewSlotActiveDialogImpression()
        {
            StatsManager.Send(StatsId.feature_preview_slot_active_dialog_impression);
        }

        public static void PreviewSlotActiveDialogClickedPlay()
        {
            StatsManager.Send(StatsId.feature_preview_slot_active_dialog_clicked_play);
        }

        public static void PreviewSlotActiveDialogClickedClose()
        {
            StatsManager.Send(StatsId.feature_preview_slot_active_dialog_clicked_close);
        }

        //----------------------------------------------------------- Notifications
        public static void AppToUserClicked()
        {
            // Sends the app-to-user click with no fields.
            StatsManager.Send(StatsId.notification_app_to_user_clicked);
        }

        public static void NotificationNonIncentivizedClicked(string notifId)
        {
            // The notification id is staged unchanged.
            StatsManager.SetField("notif_id", notifId);
            StatsManager.Send(StatsId.notification_clicked_nonincentivized);
        }

        public static void NotificationIncentivizedClicked(string rewardId, string status, string rewards)
        {
            // All three reward details arrive as strings and are staged unchanged.
            StatsManager.SetField("reward_id", rewardId);
            StatsManager.SetField("status", status);
            StatsManager.SetField("rewards", rewards);
            StatsManager.Send(StatsId.notification_clicked_incentivized);
        }

        //------------------------------------------------------------ GiftCenter

        public static void GiftCenterCoinGiftCollected(long coinAmount)
        {
            StatsManager.SetField(VALUE, coinAmount);
            // Sends the general coin_source_inflow id without a source suffix, unlike
            // GiftsCollected.
            StatsManager.Send(StatsId.coin_source_inflow);
            StatsManager.SendOnce(StatsId.new_player_first_events_collected_gift);
        }

        public static void GiftCenterMBGiftCollected(long mbAmount)
        {
            StatsManager.SetField(VALUE, mbAmount);
            // The mb gift shares the same first-gift SendOnce id as the coin gift.
            StatsManager.Send(StatsId.mb_source_inflow);
            StatsManager.SendOnce(StatsId.new_player_first_events_collected_gift);
        }

        //------------------------------------------------------------ Special Quests

        public static void CanAffordCompleteSpecialQuest(string specialType)
        {
            // The special type string is staged under the public SPECIAL_TYPE key.
            StatsManager.SetField(SPECIAL_TYPE, specialType);
            StatsManager.Send(StatsId.feature_special_available_completion);
        }

        public static void SpecialQuestSpentMonopolyBucks(int cost)
        {
            StatsManager.SetField(VALUE, cost);
            // Special-quest spending is recorded as an mb outflow, with the cost in VALUE.
            StatsManager.Send(StatsId.mb_source_outflow_special);
        }

        public static void SpecialQuestInsufficientBucksPopup()
        {
            // The remaining special-quest events carry no fields, apart from the coin reward in
            // VALUE.
            StatsManager.Send(StatsId.feature_special_insufficient_mb_impression);
        }

        public static void SpecialQuestClicked()
        {
            StatsManager.Send(StatsId.feature_special_click);
        }

        public static void SpecialQuestCompletePopup()
        {
            StatsManager.Send(StatsId.feature_special_complete);
        }

        public static void SpecialQuestCompleteCollectClicked()
        {
            StatsManager.Send(StatsId.feature_special_collect);
        }

        public static void SpecialQuestCompleteCoinReward(int reward)
        {
            StatsManager.SetField(VALUE, reward);
            StatsManager.Send(StatsId.coin_source_inflow_special);
        }

        public static void SystemInfo(string ip)
        {
            // Builds a fuller profile than SessionStart. It adds model, system language, the
            // caller's ip, the country name and code looked up from it, and low_power_mode.
            // Several keys are named differently from SessionStart: type, carrier, hardware,
            // manufacturer, jailbroken and screen_dpi.
            StatsManager.SetField("type", SystemInfoService.Instance.Info.DeviceType);
            StatsManager.SetField("model", SystemInfoService.Instance.Info.DeviceModel);
            StatsManager.SetField("operating_system", SystemInfoService.Instance.Info.OperatingSystem);
            StatsManager.SetField("os_version", SystemInfoService.Instance.Info.OSVersion);
            StatsManager.SetField("system_language", SystemInfoService.Instance.Info.SystemLanguage);
            StatsManager.SetField("locale", SystemInfoService.Instance.Info.Locale);
            StatsManager.SetField("total_memory", SystemInfoService.Instance.Info.MemoryString);
            StatsManager.SetField("screen_width", SystemInfoService.Instance.Info.ScreenWidth);
            StatsManager.SetField("screen_height", SystemInfoService.Instance.Info.ScreenHeight);
            // The ip is passed unchanged to both IPCountryInfo lookups. What they return for an
            // unrecognised address is up to IPCountryInfo.
            StatsManager.SetField("ip_address", ip);
            StatsManager.SetField("country", IPCountryInfo.GetCountryName(ip));
            StatsManager.SetField("country_code", IPCountryInfo.GetCountryCode(ip));
            StatsManager.SetField("screen_dpi", SystemInfoService.Instance.Info.ScreenDPI);

            StatsManager.SetField("carrier", SystemInfoService.Instance.Info.DeviceCarrier);
            StatsManager.SetField("device_name", SystemInfoService.Instance.Info.DeviceName);
            StatsManager.SetField("hardware", SystemInfoService.Instance.Info.DeviceHardware);
            StatsManager.SetField("manufacturer", SystemInfoService.Instance.Info.DeviceManufacturer);
            StatsManager.SetField("unique_identifier", SystemInfoService.Instance.Info.UniqueIdentifier);
            StatsManager.SetField("processor", SystemInfoService.Instance.Info.DeviceProcessor);
            StatsManager.SetField("processor_count", SystemInfoService.Instance.Info.ProcessorCount);
            StatsManager.SetField("processor_frequency", SystemInfoService.Instance.Info.ProcessorFrequencyString);
            StatsManager.SetField("mobile_type", SystemInfoService.Instance.Info.MobileType);
            StatsManager.SetField("jailbroken", SystemInfoService.Instance.Info.Jailbroken);
            StatsManager.SetField("advertiser_id", SystemInfoService.Instance.Info.AdvertiserId);
            StatsManager.SetField("limit_ad_tracking", SystemInfoService.Instance.Info.LimitAdTracking);
            StatsManager.SetField("low_power_mode", SystemInfoService.Instance.Info.LowPowerMode);
            StatsManager.SetField("android_id", SystemInfoService.Instance.Info.AndroidID);

            StatsManager.Send(StatsId.system_info);
        }

        public static void LowMemoryWarning()
        {
            // The low-memory and low-power condition events carry no fields.
            StatsManager.Send(StatsId.errors_low_memory);
        }

        public static void LowPowerMode()
        {
            StatsManager.Send(StatsId.low_power_mode);
        }

        //------------------------------------------------------------ TycoonMode

        public static void MaxLevelPopup()
        {
            // The max-level and tycoon dialog events up to the trophy method carry no fields.
            StatsManager.Send(StatsId.ux_max_level_dialog_impression);
        }

        public static void MaxLevelClickedClose()
        {
            StatsManager.Send(StatsId.ux_max_level_dialog_clicked_close);
        }

        public static void TycoonModeIntroPopup()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_intro_dialog_impression);
        }

        public static void TycoonModeIntroClickedClose()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_intro_dialog_clicked_close);
        }

        public static void TycoonModeIntroClickedPayout()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_intro_dialog_clicked_payout);
        }

        public static void TycoonModeWidgetClicked()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_widget_clicked);
        }

        public static void TycoonModeLeaderboardClickedHelp()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_dialog_clicked_help);
        }

        public static void TycoonModeLeaderboardPopup()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_dialog_impression);
        }

        public static void TycoonModeLeaderboardTopTycoons()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_dialog_top_tycoons);
        }

        public static void TycoonModeLeaderboardClickedClose()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_dialog_clicked_close);
        }

        public static void TycoonModeLeaderboardRewards()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_dialog_rewards);
        }

        public static void TycoonModeTrophyEarnedCollected(int trophiesWon, int spinsToCompleteTrophy, long betsToCompleteTrophy, long winsToCompleteTrophy)
        {
            // Trophies won go in VALUE. Spins, bets and wins needed go in their *_to_complete
            // fields, where spins is an int and bets and wins are longs.
            StatsManager.SetField(SPINS_TO_COMPLETE, spinsToCompleteTrophy);
            StatsManager.SetField(BETS_TO_COMPLETE, betsToCompleteTrophy);
            StatsManager.SetField(WINS_TO_COMPLETE, winsToCompleteTrophy);
            StatsManager.SetField(VALUE, trophiesWon);
            StatsManager.Send(StatsId.feature_tycoon_mode_trophy_earned_collected);
        }

        public static void TycoonModeRankUpPopup()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_rank_up_impression);
        }

        public static void TycoonModeRankUpClickedPayout()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_rank_up_clicked_payout);
        }

        public static void TycoonModeRankUpClickedClose()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_rank_up_clicked_close);
        }

        public static void TycoonModeTierUp(string newTier)
        {
            // The new tier string is staged unchanged.
            StatsManager.SetField("tier_up", newTier);
            StatsManager.Send(StatsId.feature_tycoon_mode_tier_up);
        }

        public static void TycoonModeSeasonEndPopup(string tier)
        {
            // The tier string is staged on both the season-end impression and the collect click.
            StatsManager.SetField("tier", tier);
            StatsManager.Send(StatsId.feature_tycoon_mode_season_end_dialog_impression);
        }

        public static void TycoonModesSeasonClickedCollect(string tier)
        {
            StatsManager.SetField("tier", tier);
            StatsManager.Send(StatsId.feature_tycoon_mode_season_end_dialog_clicked_collect);
        }
        
        public static void TycoonModeTopFinisherPopup()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_top_finisher_dialog_impression);
        }

        public static void TycoonModeTopFinisherClickedClose()
        {
            StatsManager.Send(StatsId.feature_tycoon_mode_top_finisher_dialog_clicked_close);
        }

        public static void TycoonModeTopFinisherPrizePopup(string place)
        {
            // The place string is staged on both the prize impression and the collect click.
            StatsManager.SetField("place", place);
            StatsManager.Send(StatsId.feature_tycoon_mode_top_finisher_winner_impression);
        }

        public static void TycoonModeTopFinisherPrizeClickedCollect(string place)
        {
            StatsManager.SetField("place", place);
            StatsManager.Send(StatsId.feature_tycoon_mode_top_finisher_winner_clicked_collect);
        }

        public static void TycoonModeCoinReward(string receivedFrom, long coinAmount)
        {
            // The source string and the coin amount in VALUE go to the tycoon coin inflow id.
            StatsManager.SetField("recieved_from", receivedFrom);
            StatsManager.SetField(VALUE, coinAmount);
            StatsManager.Send(StatsId.coin_source_inflow_tycoon_mode);
        }

        //------------------------------------------------------------ MonopolyBucks

        public static void TycoonModeMonopolyBucksReward(string receivedFrom, long mbAmount)
        {
            // Same shape as TycoonModeCoinReward, but reported as an mb inflow.
            StatsManager.SetField("recieved_from", receivedFrom);
            StatsManager.SetField(VALUE, mbAmount);
            StatsManager.Send(StatsId.mb_source_inflow_tycoon_mode);
        }

        public static void TycoonModeSeasonStart(string seasonName, string bucket)
        {
            // The season name and bucket are staged on both the start and end events, so the two
            // can be paired.
            StatsManager.SetField("tycoon_season", seasonName);
            StatsManager.SetField("tycoon_bucket", bucket);
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_start);
        }

        public static void TycoonModeSeasonEnd(string winners, string seasonName, string bucket)
        {
            // The winners arrive as one string and are staged unchanged.
            StatsManager.SetField("winners", winners);
            StatsManager.SetField("tycoon_season", seasonName);
            StatsManager.SetField("tycoon_bucket", bucket);
            StatsManager.Send(StatsId.feature_tycoon_mode_leaderboard_end);
        }

        public static void RateUsImpression()
        {
            // Sends the rate-us impression with no fields.
            StatsManager.Send(StatsId.ux_rate_us_impression);
        }

        public static void RateUsClickedRateUsNow()
        {
            StatsManager.Send(StatsId.ux_rate_us_clicked_rateusnow);
        }

        public static void RateUsRating(int rating)
        {
            // The rating is reported in VALUE exactly as passed.
            StatsManager.SetField(VALUE, rating);
            StatsManager.Send(StatsId.ux_rate_us_rated);
        }

        public static void RateUsClickedClose()
        {
            StatsManager.Send(StatsId.ux_rate_us_clicked_close);
        }

        public static void RateUsCoinSource(int numCoins)
        {
            // The rate-us reward goes in VALUE as a coin inflow.
            StatsManager.SetField(VALUE, numCoins);
            StatsManager.Send(StatsId.coin_source_inflow_rate_us);
        }

        public static void ZenDeskTicketDialogImpression()
        {
            // The support-ticket dialog events carry no fields except where noted below.
            StatsManager.Send(StatsId.ux_zendesk_ticket_dialog_impression);
        }

        public static void ZenDeskTicketDialogInvalidInput()
        {
            StatsManager.Send(StatsId.ux_zendesk_ticket_dialog_invalid_input);
        }

        public static void ZenDeskTicketDialogClickedSubmit()
        {
            StatsManager.Send(StatsId.ux_zendesk_ticket_dialog_clicked_submit);
        }

        public static void ZenDeskTicketDialogSubmitted(string message, string ticketNumber)
        {
            // The message and ticket number are staged unchanged, without the quote replacement
            // the error methods apply.
            StatsManager.SetField(MESSAGE, message);
            StatsManager.SetField("ticket_number", ticketNumber);
            StatsManager.Send(StatsId.ux_zendesk_ticket_dialog_submitted);
        }

        public static void ZenDeskTicketDialogClickedClose()
        {
            StatsManager.Send(StatsId.ux_zendesk_ticket_dialog_clicked_close);
        }

        public static void ZenDeskError(string message)
        {
            // Uses the same message key as the errors, but stages the text as given.
            StatsManager.SetField(MESSAGE, message);
            StatsManager.Send(StatsId.errors_zendesk_fail);
        }

        public static void ZenDeskConfirmationDialogImpression()
        {
            StatsManager.Send(StatsId.ux_zendesk_confirmation_dialog_impression);
        }

        public static void ZenDeskConfirmationDialogClickedClose()
        {
            StatsManager.Send(StatsId.ux_zendesk_confirmation_dialog_clicked_close);
        }

        public static void ZenDeskRedirect()
        {
            StatsManager.Send(StatsId.ux_zendesk_redirect);
        }

        public static void ZenDeskCorrectionDialogImpression()
        {
            StatsManager.Send(StatsId.ux_zendesk_correction_dialog_impression);
        }

        public static void ZenDeskCorrecttionDialogClickedClose()
        {
            StatsManager.Send(StatsId.ux_zendesk_correction_dialog_clicked_close);
        }

        public static void ZenDeskCoinSourceInflow(long amount)
        {
            // The support reward amounts go in VALUE under coin and mb inflow ids respectively.
            StatsManager.SetField(VALUE, amount);
            StatsManager.Send(StatsId.coin_source_inflow_zendesk);
        }

        public static void ZenDeskMBSourceInflow(long amount)
        {
            StatsManager.SetField(VALUE, amount);
            StatsManager.Send(StatsId.mb_source_inflow_zendesk);
        }

    }
}
