/*
 * Starts and runs the app from one persistent MonoBehaviour. Start wires up native plugins,
 * models, server communication, purchasing, sound, analytics, background downloads and the scene
 * state machine, and Update pumps the static managers every frame. The lifecycle callbacks handle
 * pause, focus and quit: they schedule or cancel local notifications, show a no-internet toaster
 * backed by a polling process, and restart the game after too long in the background. Raising the
 * reset event runs Shutdown, which clears the static managers, then a delayed Restart resubscribes
 * and restarts the state machine. The static _initialized flag gates the pause and focus handlers,
 * and this class only ever sets it to false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using RENNOTIA.Foundation;
using RENNOTIA.Foundation.Slot;
using SyneMex.AssetBundles;
using SyneMex.AssetBundles.Bundles;
using SyneMex.Audio;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using SyneMex.ProcessManagement;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Server;
using SyneMex.Utils;
using SyneMex.BackgroundLoaderManagement;
using SyneMex.Tools.MobileUtils;
using SyneMex.Tools.SystemInfoPlus;
using AmazonUnity;
using CYNOVIA.AssetBundles;
using CYNOVIA.Audio;
using CYNOVIA.FTUE;
using MC.IAP;
using CYNOVIA.Mail;
using CYNOVIA.Models;
using CYNOVIA.NotificationSvc;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Stats;
using CYNOVIA.ToasterManagement;
using CYNOVIA.UI;
using CYNOVIA.UI.Utils;
using CYNOVIA.UI.Widget;
using CYNOVIA.Utils;
using CYNOVIA.BackgroundLoaderManagement;
using MC.Zendesk;

namespace CYNOVIA
{
	public class Game : MonoBehaviour
	{
		/// <summary>
		/// Stopwatch key that is started on pause and stopped on resume to measure how long the app
		/// spent in the background.
		/// </summary>
		private const string TIMER_KEY = "appBackgrounded";
		/// <summary>
		/// Raising this event through EventManager runs Reset, which tears the game down and
		/// restarts it.
		/// </summary>
		public const string RESET_EVENT = "reset";
		private static bool _initialized = false;
		/// <summary>
		/// Pending connectivity poll; a non-null value means one is already registered, so repeated
		/// focus events don't add duplicates.
		/// </summary>
		private static TimedCall _checkInternetProcess;

		/// <summary>
		/// Assigned in Start, after the object is marked to survive scene loads.
		/// </summary>
		public static Game Instance;

		[SerializeField]
		protected HttpRequestMethod requestMethod;
		[SerializeField]
		protected States initialState;

		[SerializeField]
		protected GameObject musicAudioSource;
		[SerializeField]
		protected GameObject soundAudioSource;

		[SerializeField]
		protected AudioMixerSnapshot musicFaded;
		[SerializeField]
		protected AudioMixerSnapshot musicFullVolume;
		[SerializeField]
		protected AudioMixerSnapshot sfxFaded;
		[SerializeField]
		protected AudioMixerSnapshot musicAndSfxFaded;

		/// <summary>
		/// Wraps the static field, so every instance shares the value; each change is logged.
		/// </summary>
		public bool Initialized
		{ 
			get { return _initialized; }
			set
			{
				_initialized = value;
				Debug.Log("Game Initialized: " + _initialized);
			}
		}

		/// <summary>
		/// Subscribes the log and low-memory handlers that OnDisable removes again, keeping the
		/// subscriptions balanced across enable and disable cycles.
		/// </summary>
		private void OnEnable()
		{
			SyslogClient.Instance.Start();

			Application.logMessageReceived += LogUtil.HandleLog;
			Application.lowMemory += OnLowMemory;
			Application.runInBackground = true;
			AssetBundleManager.SetSuppressBundleUnloadWarnings(false);
		}

		private void OnDisable()
		{
			Application.logMessageReceived -= LogUtil.HandleLog;
			Application.lowMemory -= OnLowMemory;

			SyslogClient.Instance.Stop();
		}

		private void OnApplicationPause(bool isPaused)
		{
			// Before initialization, pause and resume are ignored entirely: no inactivity timing,
			// orientation reset or notification changes.
			if (!_initialized)
			{
				return;
			}

			Debug.LogFormat("----- Application {0} -----", isPaused ? "Paused" : "Resumed");

			// On resume this may call Reset, but the rest of this method still runs afterwards in
			// the same call.
			InactivityTimer(isPaused);

			// Reset Screen Rotation (Improves Edit-Play Mode Experience)
			// NOTE: Android auto-rotate should be disabled in Settings>Display for complete control here.
			if (!isPaused)
			{
				// AutoRotation with only the two landscape flags enabled limits the screen to
				// landscape left and landscape right.
				Screen.orientation = ScreenOrientation.AutoRotation;

				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
			}

			if (!isPaused)
			{
				SystemUtil.CheckForLowPowerMode();
			}

			// Pausing schedules mailbox and daily bonus reminders and sets the badge. Resuming
			// cancels them and clears the badge, so none fire while the app is in the foreground.
			if (StatsManager.NotificationsEnabled)
			{
				if (isPaused)
				{
					NotificationService.Instance.ScheduleMailboxNotifications();
					NotificationService.Instance.ScheduleDailyBonusNotifications();
					NotificationService.Instance.SetAppBadgeIcon(GetBadgeCount());
				}
				else
				{
					NotificationService.Instance.CancelAllScheduledNotifications();
					NotificationService.Instance.ResetAppBadgeIcon();
				}
			}

			AdjustService.OnApplicationPause(isPaused);
		}

		public void OnApplicationFocus(bool hasFocus)
		{
			// Only gaining focus after initialization does anything; losing focus returns at once.
			if (!hasFocus || !_initialized)
			{
				return;
			}

			Debug.Log("----- Application Received Focus -----");

			// Each focus gain while offline adds the toaster and records another no-internet stat.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				ToasterManager.AddToaster("NoInternetToasterData", null, null);
				Stat.ErrorNoInternet();
			}

			// The toaster may still be showing from an earlier focus even after connectivity
			// returned. In that case it is removed here; otherwise a one-second poll is started.
			if (ToasterManager.ContainsToaster("NoInternetToasterData"))
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					if (_checkInternetProcess == null)
					{
						// CheckInternet removes this process itself once the network is reachable.
						_checkInternetProcess = new TimedCall(1.0f, CheckInternet);
						ProcessManager.AddProcess(_checkInternetProcess);
					}
				}
				else
				{
					ToasterManager.RemoveToaster("NoInternetToasterData");
				}
			}
		}

		private void CheckInternet()
		{
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				ProcessManager.RemoveProcess(_checkInternetProcess);
				// Clearing the field lets a later offline focus event start a new poll.
				_checkInternetProcess = null;

				ToasterManager.RemoveToaster("NoInternetToasterData");
			}
		}

		public void OnApplicationQuit()
		{
			Debug.Log("----- Application Quit -----");

			// Play time is cut to whole seconds; for example, 3725.8 seconds becomes a TimeSpan of
			// 1 hour, 2 minutes and 5 seconds.
			TimeSpan totalPlayTime = new TimeSpan(0, 0, (int)StopwatchUtil.StopInSeconds("game_play_started"));
			Debug.Log(string.Format("Total Play Time: {0}", TimeFormatUtil.FormatTime(totalPlayTime)));

			// On quit, no resume will follow to cancel them, so the reminders and badge are left
			// scheduled.
			if (StatsManager.NotificationsEnabled)
			{
				NotificationService.Instance.ScheduleMailboxNotifications();
				NotificationService.Instance.ScheduleDailyBonusNotifications();
				NotificationService.Instance.SetAppBadgeIcon(GetBadgeCount());
			}
		}

		private void Start()
		{
			// Clear background color to prevent screen flashing of pink between scenes
			GL.Clear(false, true, new Color(0.02745098f, 0.043137256f, 0.07450981f, 1f));

			// Keeps this object, and with it Update and the lifecycle handlers, alive across the
			// scene changes the state machine makes.
			DontDestroyOnLoad(gameObject);
			Instance = this;

			Debug.LogFormat("Running client version: {0} on {1} built on Unity {2}", VersionUtil.Version, Application.platform, Application.unityVersion);
			Debug.LogFormat("Slot Version: {0}", SlotAssetsVersion.VERSION);

			Initialized = false;
			// Stops the device screen from sleeping while the game runs.
			DeviceUtil.SleepDisabled = true;

			// Initialize Native Mobile Plugins
			AndroidUtils.Instance.Initialize();
			Debug.Log("Android " + AndroidUtils.Instance.SystemInfo.VersionString);
			SystemInfoService.Instance.Initialize();

			NotificationService.Instance.Initialize();
			
			BaseBundle.Init();

			// Models are registered before server communication, purchasing and the state machine
			// start.
			InitModels();
			InitSGFoundation();

			ServerComsManager.Initialize(requestMethod);

			Purchasing.Initialize();

			SoundSystem.Initialize(gameObject, musicAudioSource, soundAudioSource, musicFaded, musicFullVolume, sfxFaded, musicAndSfxFaded);
			SoundManager.Initialize();

			UnityInitializer.AttachToGameObject(gameObject);

			// Four values from the Startup section of the runtime config resource; any missing key
			// is passed as an empty string.
			StatsManager.Initialize(INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "redshiftIdentityPoolId", string.Empty),
									INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "redshiftCognitoRegion", string.Empty),
									INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "redshiftKinesisRegion", string.Empty),
									INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "redshiftDeliveryStreamName", string.Empty));

			// The download delegate is set before the download lists are added, so the background
			// loader fetches through the asset bundle manager.
			BackgroundLoaderManager.DownloadRequest = AssetBundleManager.DownloadClientAssetBundle;

			BackgroundLoaderManager.AddDownloadList(Resources.Load<BackgroundLoadList>("BackgroundLoad/UIList"));
			BackgroundLoaderManager.AddDownloadList(Resources.Load<WorldBackgroundLoadList>("BackgroundLoad/World01List"));

			ZendeskService.Initialize();

			GiftCenter.Initialize();

			// Start Scene State Machine
			SceneStateMachine.Initialize(initialState);

			// Shutdown's EventManager.Reset drops this subscription, which is why Restart
			// subscribes again.
			EventManager.StartListening(RESET_EVENT, Reset);
		}
		
		/// <summary>
		/// Static managers have no update loop of their own; this MonoBehaviour drives all of them
		/// once per frame.
		/// </summary>
		private void Update()
		{
			ServerComsManager.Update();
			ZendeskService.Update();
			AssetBundleManager.Update();

			LoadingManager.Update();
			ProcessManager.Update();
		}

		/// <summary>
		/// A lighter teardown than Shutdown, which resets many more managers and passes true to
		/// AssetBundleManager.Reset.
		/// </summary>
		private void OnDestroy()
		{
			ServerComsManager.Reset();
			ZendeskService.Reset();
			AssetBundleManager.Reset(false);
			AssetBundleManager.SetSuppressBundleUnloadWarnings(true);
		}

		// initialize all models.
		private void InitModels()
		{
			// Each singleton is registered under its own type as the key; Shutdown clears these
			// registrations with ModelManager.Reset.
			ModelManager.Add<ServerRequestModel>(ServerRequestModel.Instance);
			ModelManager.Add<ConfigModel>(ConfigModel.Instance);
			ModelManager.Add<BundleMapperModel>(BundleMapperModel.Instance);
            ModelManager.Add<ProductListModel>(ProductListModel.Instance);
            ModelManager.Add<PlayerModel>(PlayerModel.Instance);
            ModelManager.Add<GameListModel>(GameListModel.Instance);
            ModelManager.Add<TokenListModel>(TokenListModel.Instance);
            ModelManager.Add<StoreListModel>(StoreListModel.Instance);
            ModelManager.Add<PurchaseModel>(PurchaseModel.Instance);
            ModelManager.Add<FacebookFriendsModel>(FacebookFriendsModel.Instance);
            ModelManager.Add<DailyBonusModel>(DailyBonusModel.Instance);
            ModelManager.Add<DailyBonusRewardModel>(DailyBonusRewardModel.Instance);
            ModelManager.Add<PurchaseRewardModel>(PurchaseRewardModel.Instance);
            ModelManager.Add<GiftingModel>(GiftingModel.Instance);
            ModelManager.Add<GiftsGivenModel>(GiftsGivenModel.Instance);
            ModelManager.Add<MailboxListModel>(MailboxListModel.Instance);
            ModelManager.Add<FacebookUncollectedGiftsModel>(FacebookUncollectedGiftsModel.Instance);
            ModelManager.Add<GameLoadModel>(GameLoadModel.Instance);
            ModelManager.Add<LevelUpModel>(LevelUpModel.Instance);
            ModelManager.Add<FriendsModel>(FriendsModel.Instance);
            ModelManager.Add<PeriodicCoinBonusModel>(PeriodicCoinBonusModel.Instance);
            ModelManager.Add<StatsAttributesModel>(StatsAttributesModel.Instance);
            ModelManager.Add<RewardsOpenedModel>(RewardsOpenedModel.Instance);
            ModelManager.Add<ChallengeModel>(ChallengeModel.Instance);
            ModelManager.Add<ChallengeInfoModel>(ChallengeInfoModel.Instance);
            ModelManager.Add<UserFacebookModel>(UserFacebookModel.Instance);
            ModelManager.Add<HasSeenFlagsModel>(HasSeenFlagsModel.Instance);
            ModelManager.Add<QuestModel>(QuestModel.Instance);
            ModelManager.Add<QuestCompleteModel>(QuestCompleteModel.Instance);
            ModelManager.Add<ChallengeRewardModel>(ChallengeRewardModel.Instance);
            ModelManager.Add<FtueModel>(FtueModel.Instance);
			ModelManager.Add<AgeGateModel>(AgeGateModel.Instance);
			ModelManager.Add<ABTestModel>(ABTestModel.Instance);
			ModelManager.Add<FacebookIDsForBusinessModel>(FacebookIDsForBusinessModel.Instance);
		    ModelManager.Add<QuestListModel>(QuestListModel.Instance);
		    ModelManager.Add<TaskListModel>(TaskListModel.Instance);
		    ModelManager.Add<PopupManagerModel>(PopupManagerModel.Instance);
		    ModelManager.Add<ReserveOfferModel>(ReserveOfferModel.Instance);
            ModelManager.Add<TycoonModeModel>(TycoonModeModel.Instance);
            ModelManager.Add<TycoonModeTrophiesEarnedModel>(TycoonModeTrophiesEarnedModel.Instance);
            ModelManager.Add<TycoonModeLeaderboardModel>(TycoonModeLeaderboardModel.Instance);
            ModelManager.Add<TycoonModeSeasonRewardModel>(TycoonModeSeasonRewardModel.Instance);
            ModelManager.Add<RatingModel>(RatingModel.Instance);
		    ModelManager.Add<RatingRewardModel>(RatingRewardModel.Instance);
		    ModelManager.Add<WidgetModel>(WidgetModel.Instance);
		}

        private void InitSGFoundation()
        {
            // Routes the slot foundation's bundle path, cache check and loose movie asset lookups
            // through AssetBundleManager.
            PhantomAssetBundle.GetAssetBundlePath = AssetBundleManager.GetSlotsAssetBundlePath;
            PhantomAssetBundle.IsAssetBundleCachedFunc = AssetBundleManager.IsAssetBundleCached;
            PhantomMovieTexture.GetAssetBundlePath = AssetBundleManager.GetSlotsLooseAssetPath;
        }

	    private void Reset()
		{
			// Clearing the flag first makes the pause and focus handlers ignore events during the
			// teardown.
			Initialized = false;

            Shutdown();

			// Add Process for starting back up
			ProcessManager.AddProcess(new DelayCall(0.001f, Restart));
		}

        private void Shutdown()
        {
            // Event listeners go first, so nothing reacts to events raised while the other
            // managers reset.
            EventManager.Reset();
            FTUEManager.Reset();
            ServerComsManager.Reset();
            ZendeskService.Reset();
            AssetBundleManager.Reset(true);
            AssetBundleManager.SetSuppressBundleUnloadWarnings(true);
            LoadingManager.Reset();
            ModelManager.Reset();
            PopupManager.Reset();
            ToasterManager.Reset();
            DialogManager.Reset();
            QuestLogPopup.Reset();
            SoundSystem.Reset();
            SoundManager.Reset();
            StopwatchUtil.Reset();
            StatsManager.Reset();
            WidgetManager.Reset();
            GiftCenter.Reset();
        }

		private void Restart()
		{
			// Clears processes left from before the reset, including this DelayCall that invoked
			// Restart.
			ProcessManager.Reset();
			LogUtil.Reset();

			Purchasing.Restart();

			EventManager.StartListening(RESET_EVENT, Reset);
			SceneStateMachine.Reset();
		}

		private void InactivityTimer(bool isPaused)
		{
			if (isPaused)
			{
				StopwatchUtil.Start(TIMER_KEY);
			}
			else
			{
				double backgroundTime = StopwatchUtil.StopInSeconds(TIMER_KEY);
				// For example, with a timeout of 300 and a background time of 312.4 seconds, the
				// stat reports 300 against 312 seconds and the game resets. A background time of
				// 299.9 seconds resumes normally.
				if (backgroundTime >= ConfigModel.Instance.clientBackgroundTimeout)
				{
					TimeSpan configured = new TimeSpan(0, 0, (int)ConfigModel.Instance.clientBackgroundTimeout);
					TimeSpan reached = new TimeSpan(0, 0, (int)backgroundTime);
                    string details = string.Format("Inactivity Timeout - Configured: {0} - Reached: {1}", TimeFormatUtil.FormatTime(configured), TimeFormatUtil.FormatTime(reached));
					Stat.ErrorInactivity(details);
					Reset();
				}
			}
		}

		private int GetBadgeCount()
		{
			int badgeCount = 0;

			// Quests add at most one to the badge, however many are unviewed or completable.
			if (QuestModel.Instance.HasUnviewedQuest() || QuestModel.Instance.HasCompletableQuest())
			{
				badgeCount++;
			}

			// Adds one per collectable revenue item in the mailbox.
			badgeCount += MailboxListModel.Instance.GetCollectableRevenueCount();

			badgeCount += GetCollectableGiftCount();

			return badgeCount;
		}

		private int GetCollectableGiftCount()
		{
			int openCollectableGiftCount = 0;
			List<CYNOVIA.DataModels.GiftDataModel> gifts = MailboxListModel.Instance.Gifts;
			if (gifts != null) {
				GiftingModel gm = GiftingModel.Instance;
				int totalGifts = GiftCenter.CollectableGiftCount(); // total collectable gifts
				int playerGifts = MailboxListModel.Instance.PlayerGiftCount(); // player gifts
				int giftsAcceptedToday = gm.giftsAcceptedToday; // #gifts the player has collected
				int giftsMaxDaily = gm.giftsMaxDaily; // limit to gifts collected
				// Player gifts count only up to the remaining daily allowance. For example, with
				// 10 total, 6 from players, a limit of 5 and 3 accepted, this gives min(6, 2) = 2,
				// so the result is (10 − 6) + 2 = 6.
				int legitimateOpenPlayerGifts = Mathf.Min(playerGifts, giftsMaxDaily - giftsAcceptedToday);
				openCollectableGiftCount = (totalGifts - playerGifts) + legitimateOpenPlayerGifts;
			}
			// Returns 0 when the mailbox gift list is null, even if the gift center reports
			// collectable gifts.
			return openCollectableGiftCount;
		}

		private void OnLowMemory()
		{
			// Every low-memory callback adds the toaster and records a warning; the two callbacks
			// record its impression and its close.
			ToasterManager.AddToaster("LowMemoryToasterData", OnShowLowMemory, OnCloseLowMemory);
			Stat.LowMemoryWarning();
		}

		private void OnShowLowMemory(string toasterName)
		{
			Stat.LowMemoryImpression();
		}

		private void OnCloseLowMemory(string toasterName)
		{
			Stat.LowMemoryClickedClose();
		}
	}
}
