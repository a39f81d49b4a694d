/*
 * Collects analytics for the game and forwards them to two backends, UpsightService and
 * RedshiftService. Initialize must run first: it starts both services, loads the stat definitions
 * from Resources into a map keyed by stat id string, builds the enum-to-string map and pushes user
 * attributes to both services. Callers stage per-event values with SetField in a shared field
 * dictionary, then call Send with a StatsId. Send looks up the definition and builds an event for
 * each backend whose section is filled in, from the staged fields plus freshly refreshed user
 * attributes and standard counters. A few attributes are also kept in settings so their last
 * values can be restored at the next start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using CYNOVIA.Audio;
using CYNOVIA.Utils;
using CYNOVIA.Models;
using CYNOVIA.AssetBundles;
using SyneMex.Tools;
using SyneMex.Tools.SystemInfoPlus;
using RENNOTIA.Foundation.Slot;
using SyneMex.Tools.IPCountryMapper;

namespace CYNOVIA.Stats
{
    public static class StatsManager
    {
        /// <summary>
        /// Primes used by SetStaticUserAttributes to publish the player id modulo each prime, one
        /// attribute per entry (26 entries, mod_2 through mod_101).
        /// </summary>
        private static readonly int[] MOD_NUMBERS = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97, 101 };
        private const string UPSIGHT = "upsight";
        private const string REDSHIFT = "redshift";
        /// <summary>
        /// Filled once in Initialize with every StatsId value and its name. Until then it is empty,
        /// so every Send logs "Could not find id" and returns.
        /// </summary>
        private static Dictionary<StatsId, string> _enumToStrMap = new Dictionary<StatsId, string>();
        /// <summary>
        /// Stat definitions keyed by their statsId string. The initial set comes from Resources,
        /// and LoadAdditionalStatsData can add or replace entries later.
        /// </summary>
        private static Dictionary<string, StatsDataModel> _statsDataMap = new Dictionary<string, StatsDataModel>();

        private static bool _initialized = false;
        private static CommonStatsDataModel _commonStatsData;
        public static CommonStatsDataModel CommonStatsData { get { return _commonStatsData; } }

        /// <summary>
        /// Attributes whose values SetAttribute also writes to settings under the same key, so
        /// Initialize can read them back on the next launch. session_num is not in this list, so it
        /// is only pushed to the services.
        /// </summary>
        private static List<string> _cachedAttributes = new List<string>(new string[] { CACHED_ATTRIBUTE_PLAYER_ID, CACHED_ATTRIBUTE_COUNTRY_CODE, CACHED_ATTRIBUTE_COUNTRY_NAME });

        private const string ATTRIBUTE_GAME_ID = "game_id";
        private const string ATTRIBUTE_PLATFORM_ID = "platform_id";
        private const string ATTRIBUTE_UNIQUE_ID = "unique_id";
        private const string CACHED_ATTRIBUTE_PLAYER_ID = "player_id";
        private const string CACHED_ATTRIBUTE_SESSION_NUM = "session_num";
        private const string CACHED_ATTRIBUTE_COUNTRY_CODE = "country_code";
        private const string CACHED_ATTRIBUTE_COUNTRY_NAME = "country";
        public const string STAT_SLOT_LOAD = "slot_load";
        public const string STAT_SUBMIT_LATENCY = "submit_latency";
        public const string STAT_SLOT_SPIN = "slot_spin";
        public const string STAT_SLOT_DOWNLOAD = "slot_download";
        public const string STAT_GAME_LOAD = "game_load";
        public const string STAT_LAST_STEP = "last_step";
        public const string GAME_PLAY_STARTED = "game_play_started";

        /// <summary>
        /// Starts as the name of Unity's install mode value and can be overwritten by callers.
        /// </summary>
        private static string _installSource = Application.installMode.ToString();
        public static string InstallSource { get { return _installSource; } set { _installSource = value; } }

        /// <summary>
        /// Default of 1 with the current product name. SetUserAttributes publishes both as
        /// products_played and products on every refresh.
        /// </summary>
        private static int _productsPlayedCount = 1;
        public static int ProductsPlayedCount { get { return _productsPlayedCount; } set { _productsPlayedCount = value; } }

        private static string _productsPlayed = Application.productName;
        public static string ProductsPlayed { get { return _productsPlayed; } set { _productsPlayed = value; } }

        public static bool NotificationsEnabled
        {
            get
            {
                bool notificationEnabled = true;
                return notificationEnabled;
            }
        }

        /// <summary>
        /// Rounds the inverse of Unity's smoothed frame time, e.g. a smoothDeltaTime of 0.0167 s
        /// gives 1 / 0.0167 ≈ 59.9, which rounds to 60.
        /// </summary>
        public static int AverageFPS
        {
            get { return Mathf.RoundToInt(1.0f / Time.smoothDeltaTime); }
        }

        public static int XPMultiplier
        {
            get { return 1; }
        }

        public static int XPTimeRemaining
        {
            get { return 0; }
        }

        /// <summary>
        /// Set by outside code and only read here when building the standard event values for each
        /// backend.
        /// </summary>
        public static int XPPercent { get; set; } //The percentage of level complete

        public static int TycoonXPPercent { get; set; } //The percentage of tycoon level complete

        public static bool IsCheater { get; set; }
        public static string ActiveChallenge { get; set; }
        public static string ChallengeProgress { get; set; }

        /// <summary>
        /// Order matters: both services are initialised before any SetAttribute call, because every
        /// SetAttribute pushes to both of them. The early return makes repeat calls do nothing,
        /// which also keeps the Add calls on _enumToStrMap from meeting duplicate keys. The cached
        /// country code, country name and player id are read back from settings (empty string if
        /// absent) so the services hold the last known values before the player models fill in.
        /// _initialized is set last, so OnStatsAttributesModelUpdated ignores model updates until
        /// setup is done.
        /// </summary>
        public static void Initialize(string identityPoolId, string cognitoRegion, string kinesisRegion, string deliveryStreamName)
        {
            if (_initialized == true) { return; }

            UpsightService.Init();
            RedshiftService.Init(identityPoolId, cognitoRegion, kinesisRegion, deliveryStreamName);
            LoadInitialStatsDataMap();

            foreach (StatsId id in (StatsId[])Enum.GetValues(typeof(StatsId)))
            {
                _enumToStrMap.Add(id, id.ToString());
            }

            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_CODE, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_COUNTRY_CODE, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_NAME, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_COUNTRY_NAME, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_PLAYER_ID, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_PLAYER_ID, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_SESSION_NUM, 0);

            SetStaticUserAttributes();

            BaseModel<StatsAttributesModel>.Instance.AddListener(OnStatsAttributesModelUpdated);
            _initialized = true;
        }

        /// <summary>
        /// Each SetField overload stores the value as a string plus a type tag under the field
        /// name, replacing any earlier value. Staged fields are not cleared by Send, so a field
        /// stays in place for later events until it is overwritten.
        /// </summary>
        public static void SetField(string field, int value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                // StatsField is a struct, so TryGetValue hands back a copy. The changes only reach
                // the dictionary through the assignment after the if/else.
                statsField.value = value.ToString();
                statsField.type = FieldType.Int;
            }
            else
            {
                statsField = new StatsField(value.ToString(), FieldType.Int);
            }

            _fields[field] = statsField;
        }

        public static void SetField(string field, long value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                statsField.value = value.ToString();
                statsField.type = FieldType.Long;
            }
            else
            {
                statsField = new StatsField(value.ToString(), FieldType.Long);
            }

            _fields[field] = statsField;
        }

        public static void SetField(string field, float value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                // Invariant culture keeps the decimal point as '.', whatever the device locale,
                // e.g. 1.5f becomes "1.5".
                statsField.value = value.ToString(CultureInfo.InvariantCulture);
                statsField.type = FieldType.Float;
            }
            else
            {
                statsField = new StatsField(value.ToString(CultureInfo.InvariantCulture), FieldType.Float);
            }

            _fields[field] = statsField;
        }

        public static void SetField(string field, double value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                statsField.value = value.ToString(CultureInfo.InvariantCulture);
                statsField.type = FieldType.Double;
            }
            else
            {
                statsField = new StatsField(value.ToString(CultureInfo.InvariantCulture), FieldType.Double);
            }

            _fields[field] = statsField;
        }

        public static void SetField(string field, bool value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                // Writes lowercase "true"/"false" explicitly instead of bool.ToString, which would
                // give "True"/"False".
                statsField.value = value == true ? "true" : "false";
                statsField.type = FieldType.Bool;
            }
            else
            {
                statsField = new StatsField(value == true ? "true" : "false", FieldType.Bool);
            }

            _fields[field] = statsField;
        }

        public static void SetField(string field, string value)
        {
            StatsField statsField;
            if (_fields.TryGetValue(field, out statsField) == true)
            {
                statsField.value = value;
                statsField.type = FieldType.String;
            }
            else
            {
                statsField = new StatsField(value, FieldType.String);
            }

            _fields[field] = statsField;
        }

        /// <summary>
        /// Does nothing once LogUtil reports an exception. The StatsId is then mapped to its name
        /// and to its definition, and each step logs and returns if it finds nothing. Both backends
        /// can fire for one call: UpsightService when the definition's upsight type value is
        /// non-empty, RedshiftService when its redshift callType is non-empty. If both are empty,
        /// nothing is sent.
        /// </summary>
        public static void Send(StatsId statsId)
        {
            if (LogUtil.ExceptionEncountered) { return; }
            string str;
            if (_enumToStrMap.TryGetValue(statsId, out str) == false)
            {
                Debug.LogFormat("Could not find id for statsId {0}", statsId);
                return;
            }

            StatsDataModel statsDataModel;
            if (_statsDataMap.TryGetValue(str, out statsDataModel) == false)
            {
                Debug.LogFormat("Could not find stats data for id {0}", str);
                return;
            }

            if (string.IsNullOrEmpty(statsDataModel.upsight.type.value) == false)
            {
                UpsightApiDataModel upsight = statsDataModel.upsight;
                SendToUpsight(upsight.GetTypeField(statsId, _fields), upsight.GetFields(_fields), GetStandardUpsightEvents());
            }

            if (string.IsNullOrEmpty(statsDataModel.redshift.callType) == false)
            {
                SendToRedshift(statsId, statsDataModel.redshift);
            }
        }

        /// <summary>
        /// Sends a stat at most once per player or device. A logged-in player's "seen" state lives
        /// in HasSeenFlagsModel under the enum name. Otherwise a local settings key "stat_" + name
        /// is used and saved at once. The flag is written after Send whether or not Send actually
        /// dispatched anything, so a stat that had no definition at that time will not be retried
        /// here.
        /// </summary>
        public static void SendOnce(StatsId id)
        {
            string idStr = id.ToString();
            if (BaseModel<PlayerModel>.Instance.IsLoggedIn)
            {
                if (BaseModel<HasSeenFlagsModel>.Instance.HasSeenFlag(idStr) == true) { return; }
                Send(id);
                BaseModel<HasSeenFlagsModel>.Instance.SetSeenFlag(idStr);
            }
            else
            {
                if (SyneMex.Utils.Settings.HasKey("stat_" + idStr) == true) { return; }
                Send(id);
                SyneMex.Utils.Settings.SetBool("stat_" + idStr, true);
                SyneMex.Utils.Settings.Save();
            }
        }

        public static void Milestone(string scope)
        {
            Debug.Log("Milestone Reached: " + scope);
            UpsightService.RecordMilestone(scope);
        }

        /// <summary>
        /// Only Purchased resolutions with a positive cost go further; cancelled or failed ones and
        /// zero or negative costs are only logged. A qualifying purchase is reported three ways: a
        /// monetization event straight to UpsightService, a monetization stat through Send built
        /// from staged fields, and an Adjust purchase event.
        /// </summary>
        public static void PurchaseEvent(double cost, string product, UpsightPurchaseResolution resolution, string transactionId, bool hasPurchased)
        {
            Debug.LogFormat("Purchase Event - Cost: '{0}' Product: '{1}' Resolution: '{2}' TransID: '{3}'", cost, product, resolution.ToString(), transactionId);

            if (resolution != UpsightPurchaseResolution.Purchased) { return; }

			if (cost * 100 <= 0) {
				return;
			}

            Debug.LogFormat("Sending purchase stat to Upsight - Cost: '{0}' Product: '{1}'", cost, product);
            UpsightService.SendMonetizationEvent(cost, "usd", resolution, product, transactionId);

            // These staged fields stay in the shared field dictionary after this call, like any
            // other SetField value.
            SetField("product", product);
            SetField("currency", "USD");
            SetField("exchange_rate_usd", "1");
            SetField("quantity", "1");
            // Fixed two decimals, e.g. a cost of 5 becomes "5.00" and 4.99 stays "4.99".
            SetField("price", cost.ToString("0.00"));
            SetField("order_id", transactionId);
            SetField("resolution", resolution.ToString());
            Send(StatsId.monetization);

            Debug.LogFormat("Sending purchase stat to Adjust - Cost: {0} First Purchase: {1}", cost, !hasPurchased);
            // hasPurchased tells whether the player bought before, so false marks this one as a
            // first purchase for Adjust.
            AdjustService.Events adjustEvents = hasPurchased ? AdjustService.Events.purchase : AdjustService.Events.firstPurchase;
            AdjustService.TrackPurchaseEvent(adjustEvents, cost, transactionId, BaseModel<PlayerModel>.Instance.id.ToString());
        }

        /// <summary>
        /// Pushes identity, install and social attributes to both services, then Redshift-only
        /// values: session, game, platform and OS details. Facebook-derived values fall back to 0,
        /// "-" or "Unknown" when not logged in, so the access token is only read while logged in.
        /// It runs from Initialize and again on each StatsAttributesModel update.
        /// </summary>
        public static void SetStaticUserAttributes()
        {
            SetAttribute("advertiser_id", SystemInfoService.Instance.Info.AdvertiserId);
            SetAttribute("idfa", SystemInfoService.Instance.Info.AdvertiserId);
            SetAttribute("app_version", VersionUtil.Version);
            SetAttribute("slots_version", SlotAssetsVersion.VERSION);

            // Only carrier data counts as cellular; anything else, including no connection, is
            // reported as "wifi/ethernet".
            SetAttribute("connection_type", Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ? "cellular" : "wifi/ethernet");
            SetAttribute("consecutive_days_played", BaseModel<StatsAttributesModel>.Instance.consecutiveDaysPlayed);
            SetAttribute("facebook_friends", global::Facebook.Unity.FB.IsLoggedIn ? BaseModel<FriendsModel>.Instance.totalFriends : 0);
            SetAttribute("facebook_id", global::Facebook.Unity.FB.IsLoggedIn ? global::Facebook.Unity.AccessToken.CurrentAccessToken.UserId : "-");
            SetAttribute("player_first_name", BaseModel<PlayerModel>.Instance.firstName);
            SetAttribute("player_last_name", BaseModel<PlayerModel>.Instance.lastName);
            RedshiftService.SetAttribute("facebook_first_name", BaseModel<PlayerModel>.Instance.firstName);
            RedshiftService.SetAttribute("facebook_last_name", BaseModel<PlayerModel>.Instance.lastName);
            SetAttribute("gender", global::Facebook.Unity.FB.IsLoggedIn ? BaseModel<StatsAttributesModel>.Instance.gender : "Unknown");
            SetAttribute("install_date", BaseModel<StatsAttributesModel>.Instance.createDate);
            SetAttribute("platform_install_date", BaseModel<StatsAttributesModel>.Instance.platformInstallDate);
            SetAttribute("is_spender", BaseModel<PlayerModel>.Instance.isSpender);
            SetAttribute("is_tester", BaseModel<StatsAttributesModel>.Instance.isTester);
            SetAttribute("level_track", BaseModel<StatsAttributesModel>.Instance.levelTrack);
            SetAttribute("login_type", global::Facebook.Unity.FB.IsLoggedIn ? "Facebook" : "Guest");
            SetAttribute("task_track", BaseModel<StatsAttributesModel>.Instance.taskList);
            SetAttribute("last_logins", BaseModel<StatsAttributesModel>.Instance.lastLogins);
            SetAttribute("last_login_days", BaseModel<StatsAttributesModel>.Instance.lastLoginDays);

            int playerId = BaseModel<PlayerModel>.Instance.id;

            // Example: player id 100 gives mod_2 = 0, mod_3 = 1, mod_7 = 2. C#'s % keeps the sign
            // of the dividend, so a negative id would give zero or negative remainders.
            for (int iterator = 0; iterator < MOD_NUMBERS.Length; iterator++)
            {
                SetAttribute(string.Format("mod_{0}", MOD_NUMBERS[iterator]), playerId % MOD_NUMBERS[iterator]);
            }

            // Stored as a string so the cached copy goes through SetString, matching the GetString
            // read in Initialize.
            SetAttribute(CACHED_ATTRIBUTE_PLAYER_ID, playerId.ToString());
            SetAttribute("global_id", BaseModel<PlayerModel>.Instance.globalId);
            SetAttribute("playing_friends", global::Facebook.Unity.FB.IsLoggedIn ? BaseModel<StatsAttributesModel>.Instance.playingFriends : 0);
            SetAttribute("session_id", BaseModel<PlayerModel>.Instance.totalLifetimeSessions);
            SetAttribute("slot_track", BaseModel<StatsAttributesModel>.Instance.slotTrack);
            SetAttribute("uuid", BaseModel<StatsAttributesModel>.Instance.uuid);

            RedshiftService.SetSession(BaseModel<PlayerModel>.Instance.totalLifetimeSessions);

            RedshiftService.SetAttribute(ATTRIBUTE_GAME_ID, "mc");
            // The subplatform name is lowercased before it is sent.
            RedshiftService.SetAttribute(ATTRIBUTE_PLATFORM_ID, PlatformUtil.GetSubplatformStr().ToLower());
            RedshiftService.SetAttribute("os", SystemInfoService.Instance.Info.OperatingSystem);
            RedshiftService.SetAttribute("os_version", SystemInfoService.Instance.Info.OSVersion);
            RedshiftService.SetAttribute(ATTRIBUTE_UNIQUE_ID, SystemInfoService.Instance.Info.UniqueIdentifier);
        }

        /// <summary>
        /// Refreshes the attributes that change during play. SendToUpsight and SendToRedshift both
        /// call it right before recording, and so does each StatsAttributesModel update. Many
        /// values go to both services, while some are sent to RedshiftService alone under different
        /// names, e.g. lifetime_purchases and lifetime_revenue.
        /// </summary>
        public static void SetUserAttributes()
        {
            SetAttribute("is_cheater", BaseModel<StatsAttributesModel>.Instance.isCheater || IsCheater);
            SetAttribute("current_weekly_spend", CreditsUtil.CreditsToDollarsRoundedUp(BaseModel<StatsAttributesModel>.Instance.currentWeeklySpend));
            SetAttribute("first_purchase_time", BaseModel<StatsAttributesModel>.Instance.firstPurchaseTime);
            RedshiftService.SetAttribute("first_purchase_date", BaseModel<StatsAttributesModel>.Instance.firstPurchaseTime);
            SetAttribute("last_purchase_amount", CreditsUtil.CreditsToDollarsInt(BaseModel<StatsAttributesModel>.Instance.lastPurchaseAmount));
            SetAttribute("last_purchase_time", BaseModel<StatsAttributesModel>.Instance.lastPurchaseTime);
            RedshiftService.SetAttribute("last_purchase_date", BaseModel<StatsAttributesModel>.Instance.lastPurchaseTime);
            SetAttribute("level", BaseModel<StatsAttributesModel>.Instance.level);

            // Local offset from UTC, formatted as hours and minutes, e.g. a device at UTC+2 gives
            // "02:00".
            TimeSpan timeDifference = DateTime.Now - DateTime.UtcNow;
            SetAttribute("location_time", string.Format("{0:D2}:{1:D2}", timeDifference.Hours, timeDifference.Minutes));
            SetAttribute("max_weekly_spend", CreditsUtil.CreditsToDollarsInt(BaseModel<StatsAttributesModel>.Instance.maxWeeklySpend));
            SetAttribute("purchases", BaseModel<StatsAttributesModel>.Instance.purchases);
            RedshiftService.SetAttribute("lifetime_purchases", BaseModel<StatsAttributesModel>.Instance.purchases);
            SetAttribute("revenue", CreditsUtil.CreditsToDollarsString(BaseModel<StatsAttributesModel>.Instance.revenue));
            RedshiftService.SetAttribute("lifetime_revenue", CreditsUtil.CreditsToDollarsString(BaseModel<StatsAttributesModel>.Instance.revenue));
            SetAttribute("sound_muted", SoundManager.MusicMuted);
            SetAttribute("soundfx_muted", SoundManager.SoundMuted);
            RedshiftService.SetAttribute("muted_music", SoundManager.MusicMuted);
            RedshiftService.SetAttribute("muted_fx", SoundManager.SoundMuted);

            SetAttribute("world_id", BaseModel<PlayerModel>.Instance.CurrentWorld);
            // Null task and quest counters are replaced by "1.0" or an empty string before being
            // sent.
            SetAttribute("tasks_completed", BaseModel<StatsAttributesModel>.Instance.tasksCompleted ?? "1.0");
            SetAttribute("quests_completed", BaseModel<StatsAttributesModel>.Instance.standardQuestsCompleted ?? string.Empty);
            SetAttribute("lifetime_mb", BaseModel<StatsAttributesModel>.Instance.lifetimeMonopolyBucks);
            SetAttribute("products_played", _productsPlayedCount);
            SetAttribute("products", _productsPlayed);
	    SetAttribute("prestige_quests_completed", BaseModel<StatsAttributesModel>.Instance.prestigeQuestsCompleted ?? string.Empty);
            SetAttribute("event_quests_completed", BaseModel<StatsAttributesModel>.Instance.eventQuestsCompleted ?? string.Empty);
            SetAttribute("notifications", NotificationsEnabled);
            SetAttribute("current_token", BaseModel<PlayerModel>.Instance.activeTokenId);

            // Joins the token ids with commas, e.g. tokens 3 and 7 give "3,7". A null list gives
            // an empty string.
            string tokenInventoryStr = BaseModel<PlayerModel>.Instance.tokens != null ? string.Join(",", BaseModel<PlayerModel>.Instance.tokens.Select(i => i.ToString()).ToArray()) : string.Empty;
            SetAttribute("token_inventory", tokenInventoryStr);

            string ipAddress = BaseModel<ConfigModel>.Instance.ipAddress;
            SetAttribute("ip_address", ipAddress);
            // The same IP lookup also feeds the cached country_code and country attributes, which
            // are saved to settings for the next launch.
            SetAttribute("ip_address_country", IPCountryInfo.GetCountryCode(ipAddress));
            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_CODE, IPCountryInfo.GetCountryCode(ipAddress));
            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_NAME, IPCountryInfo.GetCountryName(ipAddress));

            // Tycoon values are only filled while a season exists, is active and the player can
            // enter tycoon mode. The season is therefore non-null wherever season.name is read
            // below.
            bool tycoonModeActive = BaseModel<TycoonModeModel>.Instance.season != null && BaseModel<TycoonModeModel>.Instance.SeasonActive == true && BaseModel<TycoonModeModel>.Instance.CanEnterTycoonMode;
            int playerRank = BaseModel<TycoonModeModel>.Instance.GetPlayerRank(BaseModel<TycoonModeLeaderboardModel>.Instance.topPlayers);
            // Only a rank of 0 or more is sent; otherwise, or when tycoon mode is inactive, the
            // value is an empty string.
            SetAttribute("tycoon_place", tycoonModeActive == true && playerRank > -1 ? playerRank.ToString() : string.Empty);
            SetAttribute("tycoon_trophies", tycoonModeActive == true ? BaseModel<TycoonModeModel>.Instance.trophyCount.ToString() : string.Empty);
            SetAttribute("tycoon_name", string.IsNullOrEmpty(BaseModel<PlayerModel>.Instance.anonymousName) == false ? BaseModel<PlayerModel>.Instance.anonymousName : string.Empty);
            // When tycoon mode is not usable or the tier has no name, the tier reads "unranked"
            // during an active season and is empty otherwise.
            string noTierString = BaseModel<TycoonModeModel>.Instance.SeasonActive == true ? "unranked" : string.Empty;
            SetAttribute("tycoon_tier", tycoonModeActive == true && BaseModel<TycoonModeModel>.Instance.currentTier.name != null ? BaseModel<TycoonModeModel>.Instance.currentTier.name : noTierString);
            SetAttribute("tycoon_season", tycoonModeActive == true ? BaseModel<TycoonModeModel>.Instance.season.name : string.Empty);
            SetAttribute("tycoon_bucket", tycoonModeActive == true ? BaseModel<TycoonModeModel>.Instance.bucket : string.Empty);
        }

        //additional stats are ones that have been loaded after initialization. if a new config is loaded that contains stats,
        //they can be loaded into the stats data map with this method and used without having to restart the app
        public static void LoadAdditionalStatsData()
        {
            // Unlike the initial load, this uses the indexer, so a definition with an existing
            // statsId replaces the old one instead of throwing.
            StatsDataModel[] assets = AssetBundleManager.LoadAllClientAssets<StatsDataModel>("stats");

            for (int i = 0; i < assets.Length; ++i)
            {
                _statsDataMap[assets[i].statsId] = assets[i];
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call with the current counters. SendToUpsight merges it
        /// into each event's fields.
        /// </summary>
        public static Dictionary<string, object> GetStandardUpsightEvents()
        {
            return new Dictionary<string, object>
            {
                { "average_fps", AverageFPS },
                { "bankroll", BaseModel<PlayerModel>.Instance.credits },
                { "monopoly_bucks", BaseModel<PlayerModel>.Instance.MonopolyBucks },
                { "lifetime_spins", BaseModel<PlayerModel>.Instance.totalLifetimeSpins },
                { "session_spins", BaseModel<StatsAttributesModel>.Instance.sessionSpins },
                { "xp_multiplier", XPMultiplier },
                { "xp_percent", XPPercent },
                { "xp_time_remaining", XPTimeRemaining },
                { "active_challenge", ActiveChallenge },
                { "challenge_progress", ChallengeProgress },
                { "tycoon_percent", TycoonXPPercent },
                { "tycoon_xp", BaseModel<TycoonModeModel>.Instance.tycoonXP }
            };
        }

        /// <summary>
        /// Same counters as GetStandardUpsightEvents, written as RedshiftService attributes, and
        /// some under different keys (avg_fps, xp_pct).
        /// </summary>
        public static void SetStandardRedshiftEvents()
        {
            RedshiftService.SetAttribute("avg_fps", AverageFPS);
            RedshiftService.SetAttribute("bankroll", BaseModel<PlayerModel>.Instance.credits);
            RedshiftService.SetAttribute("monopoly_bucks", BaseModel<PlayerModel>.Instance.MonopolyBucks);
            RedshiftService.SetAttribute("lifetime_spins", BaseModel<PlayerModel>.Instance.totalLifetimeSpins);
            RedshiftService.SetAttribute("session_spins", BaseModel<StatsAttributesModel>.Instance.sessionSpins);
            RedshiftService.SetAttribute("xp_multiplier", XPMultiplier);
            RedshiftService.SetAttribute("xp_pct", XPPercent);
            RedshiftService.SetAttribute("xp_time_remaining", XPTimeRemaining);
            RedshiftService.SetAttribute("active_challenge", ActiveChallenge);
            RedshiftService.SetAttribute("challenge_progress", ChallengeProgress);
            RedshiftService.SetAttribute("tycoon_percent", TycoonXPPercent);
            RedshiftService.SetAttribute("tycoon_xp", BaseModel<TycoonModeModel>.Instance.tycoonXP);
        }

        /// <summary>
        /// Registers OnStatsAttributesModelUpdated with the attributes model again, but only after
        /// Initialize has completed.
        /// </summary>
        public static void Reset()
        {
            if (_initialized == true)
            {
                BaseModel<StatsAttributesModel>.Instance.AddListener(OnStatsAttributesModelUpdated);
            }
        }

        #region Private

        /// <summary>
        /// Keeps both services in step with the attributes model. The _initialized check skips
        /// updates that arrive before Initialize finishes.
        /// </summary>
        private static void OnStatsAttributesModelUpdated()
        {
            if (_initialized == true)
            {
                SetStaticUserAttributes();
                SetUserAttributes();
            }
        }

        /// <summary>
        /// Clears the map before loading, so only the InitialStats assets remain. Add throws if two
        /// of those assets share a statsId. The common stats data is loaded from the "common_stat"
        /// resource.
        /// </summary>
        private static void LoadInitialStatsDataMap()
        {
            _statsDataMap.Clear();
            _commonStatsData = Resources.Load<CommonStatsDataModel>("common_stat");
            StatsDataModel[] assets = Resources.LoadAll<StatsDataModel>("InitialStats");
            for (int i = 0; i < assets.Length; ++i)
            {
                _statsDataMap.Add(assets[i].statsId, assets[i]);
            }
        }

        /// <summary>
        /// Each SetAttribute overload pushes the value to both services, and also writes it to
        /// settings when the name is one of the cached attributes.
        /// </summary>
        private static void SetAttribute(string attrName, bool attrValue)
        {
            UpsightService.SetAttribute(attrName, attrValue);
            RedshiftService.SetAttribute(attrName, attrValue);
            if (_cachedAttributes.Contains(attrName) == true)
            {
                SyneMex.Utils.Settings.SetBool(attrName, attrValue);
            }
        }

        private static void SetAttribute(string attrName, int attrValue)
        {
            UpsightService.SetAttribute(attrName, attrValue);
            RedshiftService.SetAttribute(attrName, attrValue);
            if (_cachedAttributes.Contains(attrName) == true)
            {
                SyneMex.Utils.Settings.SetInt(attrName, attrValue);
            }
        }

        private static void SetAttribute(string attrName, string attrValue)
        {
            UpsightService.SetAttribute(attrName, attrValue);
            RedshiftService.SetAttribute(attrName, attrValue);
            if (_cachedAttributes.Contains(attrName) == true)
            {
                SyneMex.Utils.Settings.SetString(attrName, attrValue);
            }
        }

        /// <summary>
        /// Deletes every cached key from settings, then pushes values read back with an
        /// empty-string fallback to both services. session_num is pushed as 0.
        /// </summary>
        public static void ResetCachedAttributes()
        {
            foreach (string attr in _cachedAttributes)
            {
                SyneMex.Utils.Settings.DeleteKey(attr);
            }

            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_CODE, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_COUNTRY_CODE, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_COUNTRY_NAME, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_COUNTRY_NAME, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_PLAYER_ID, SyneMex.Utils.Settings.GetString(CACHED_ATTRIBUTE_PLAYER_ID, string.Empty));
            SetAttribute(CACHED_ATTRIBUTE_SESSION_NUM, 0);
        }

        /// <summary>
        /// Standard events are copied into fields and overwrite any field with the same key. User
        /// attributes are refreshed before the event is recorded.
        /// </summary>
        private static void SendToUpsight(string typeField, Dictionary<string, object> fields, Dictionary<string, object> standardEvents)
        {
            AddAllKVPFrom(fields, standardEvents);
            SetUserAttributes();
            UpsightService.RecordCustomEvent(typeField, fields);
        }

        private static void AddAllKVPFrom(Dictionary<string, object> dest, Dictionary<string, object> source)
        {
            foreach (string key in source.Keys)
            {
                dest[key] = source[key];
            }
        }

        /// <summary>
        /// Attributes and standard counters are written to RedshiftService first, because the three
        /// field getters read RedshiftService.Attributes. Calling them earlier would pick up stale
        /// values.
        /// </summary>
        private static void SendToRedshift(StatsId statsId, RedshiftApiDataModel redshift)
        {
            SetUserAttributes();
            SetStandardRedshiftEvents();
            RedshiftService.PutRecord(
                redshift.callType,
                redshift.GetDirectFields(statsId, _fields, RedshiftService.Attributes),
                redshift.GetEventFields(statsId, _fields, RedshiftService.Attributes),
                redshift.GetFeatureFields(statsId, _fields, RedshiftService.Attributes)
            );
        }

        #endregion Private

        /// <summary>
        /// Shared staging area for SetField, read by Send for both backends. Entries live for the
        /// rest of the session unless overwritten.
        /// </summary>
        private static Dictionary<string, StatsField> _fields = new Dictionary<string, StatsField>();
    }

    /// <summary>
    /// A staged event value kept as text, with a tag naming the original type it came from.
    /// </summary>
    [Serializable]
    public struct StatsField
    {
        public StatsField(string value, FieldType type)
        {
            this.value = value;
            this.type = type;
        }

        public string value;
        public FieldType type;
    }
}
