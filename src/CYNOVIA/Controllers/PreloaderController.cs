/*
 * Drives the first boot of the game. It builds a staged load tracker, starts it, and shows its
 * progress and stage text until the lobby is up. ManagedAwake registers every loadable by stage
 * number. Several entries are deferred placeholders that completion callbacks fill in or cancel
 * once earlier results are known, such as the manifests after config and the ftue bundle after
 * login. OnStageChange turns stage transitions into timing stats. When the tracker completes, the
 * enter-game animation plays. Its animation events then start music, show intro popups and finally
 * destroy the object, while a reset event destroys it at once without the load stats.
 */
using System.Collections.Generic;
using SyneMex.Utils;
using UnityEngine;
using SyneMex.ServerComs.Models;
using SyneMex.CacheManagement;
using SyneMex.Events;
using SyneMex.AnimationManagement;
using SyneMex.LoadingManagement;
using SyneMex.Tools.SystemInfoPlus;
using SyneMex.Tools.IPCountryMapper;
using SG.Foundation;
using SG.Foundation.Slot;
using SyneMex.ProcessManagement;
using TMPro;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using CYNOVIA.AssetBundles;
using CYNOVIA.StateMachine;
using CYNOVIA.LoadingManagement;
using CYNOVIA.FTUE;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using CYNOVIA.UI.PopupControllers;
using CYNOVIA.PopupManagement;
using CYNOVIA.Audio;
using CYNOVIA.Facebook;
using CYNOVIA.NotificationSvc;
using CYNOVIA.Stores;

namespace CYNOVIA.Controllers
{
	public class PreloaderController : ManagedMonoBehaviour
	{
		public const string PRELOADER_ID = "preloader";
		public const string AP_ENTER_GAME = "tEnterGame";
		private const string FTUE_LOAD_BUNDLE = "loadFtueBundle";
		private const string FB_SOURCE = "fb_source";
		private const string FB_NOTIFICATION = "notification";
		private const string FTUE_NON_FTUE_GROUP = "FTUE_NonFTUEGroup";
		private const string TYCOON_START = "tycoonStart";

		/// <summary>
		/// Static flag read through IsLoading. It is true from ManagedAwake until the tracker
		/// completes, which is before the exit animation finishes.
		/// </summary>
		private static bool _isLoading = false;
		public static bool IsLoading()
		{
			return _isLoading;
		}

		[SerializeField]
		private TMP_Text _progressBarText = null;
		[SerializeField]
		private TMP_Text _baseUriText = null;
		[SerializeField]
		private TMP_Text _playerIDText = null;
		[SerializeField]
		private Animator _animator = null;

		private Animator _progressBar;
		private LoadingTracker _tracker;
		private AnimatorManager _animatorManager;

		protected override void ManagedAwake()
		{
			// So that this object is not removed when we 
			// transfer to another loaded level
			DontDestroyOnLoad(this);

			_isLoading = true;

			AssetBundleManager.SetSuppressBundleUnloadWarnings(false);

			_progressBar = base.gameObject.GetComponent<Animator>();

			// Server requests need the base URI before the first trackable, the config request,
			// can run.
			ServerRequestUtil.Initialize(BaseModel<ConfigModel>.Instance.baseUri);

			StoresManager.Initialize();

			// 1) Create LoadingTracker
			_tracker = LoadingManager.CreateLoadTracker(PRELOADER_ID);

			// 2) Add loadables to the LoadingTracker
			_tracker.AddTrackable(new ServerRequestTrackable("config", new Dictionary<string, string>
				{
					{ "uniqueId", INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "uniqueId", "default") }
				}, OnConfigLoaded, null), 1, 1);
			
			// Deferred entries reserve a stage slot by name without a trackable yet.
			// OnConfigLoaded supplies both manifest loaders once the config holds their URIs.
			_tracker.AddDeferredTrackable("loadClientManifest", 2, 1);
			_tracker.AddDeferredTrackable("loadSlotManifest", 3, 1);
			// Login sits at stage 4, after both manifests, and its callback decides what happens
			// to the ftue bundle entry.
			_tracker.AddTrackable(new MobileLoginTrackable(OnLoginComplete), 4, 1);

			// The stats and popupdata bundles share stage 5; the stats bundle is unloaded again as
			// soon as its data has been read.
			_tracker.AddTrackable(new LoadClientAssetBundleTrackable("stats", OnStatsBundleLoaded), 5, 4);
			_tracker.AddTrackable(new LoadClientAssetBundleTrackable("popupdata"), 5, 4);
			_tracker.AddTrackable(new LoadClientAssetBundleTrackable("common", OnCommonBundleLoaded), 6, 4);
			_tracker.AddTrackable(new LoadClientAssetBundleTrackable("sounds", OnSoundsBundleLoaded), 7, 4);
			// Placeholder that CheckForFtue either fills or cancels after login.
			_tracker.AddDeferredTrackable(FTUE_LOAD_BUNDLE, 7, 4);

			// Stage 8 switches to the lobby state. This class never fills the deferred lobby
			// entries registered from stage 9 onward.
			_tracker.AddTrackable(new ChangeStateTrackable(States.LobbyState), 8, 1);

			_tracker.AddDeferredTrackable("loadLobbyData", 9, 4);
			_tracker.AddDeferredTrackable("loadLobby", 10, 4);
			_tracker.AddDeferredTrackable("loadSlotIcons", 10, 4);

			_tracker.AddTrackable(new VersionCheckTrackable(), 11, 0);
			_tracker.AddTrackable(new AgeGateTrackable(), 12, 0);

			_tracker.AddDeferredTrackable("loadLobbyBundles", 13, 4);

			_tracker.AddDeferredTrackable("loadLobbyScene", 14, 1);
			_tracker.AddDeferredTrackable("lobbyViewLoad", 14, 1);

			// Only stages 1 to 8 and 12 get their own text; stages 9 to 11, 13 and 14 have none
			// set here.
			_tracker.SetStageText(1, "Buying a Ticket");
			_tracker.SetStageText(2, "On Your Way");
			_tracker.SetStageText(3, "Monopoly City!");
			_tracker.SetStageText(4, "All Dressed Up");
			_tracker.SetStageText(5, "Off to the Casino");
			_tracker.SetStageText(6, "Shuffling Cards");
			_tracker.SetStageText(7, "Counting Money");
			_tracker.SetStageText(8, "Placing Bets");
			_tracker.SetStageText(12, "Ready to Win!");

			// Sound stays muted until UnloadPreloaderScreen restores it.
			SoundManager.MuteAllSoundForLevelLoad();
		}

		protected override void OnManagedEnable()
		{
			EventManager.StartListening("reset", UnloadPreloaderScreenOnReset);

			_animatorManager = new AnimatorManager(_animator);

			// Listeners are added on enable and removed on disable, so a disabled preloader
			// receives no tracker callbacks.
			_tracker.AddOnProgressListener(UpdateProgressBar);
			_tracker.AddOnStageChangeListener(OnStageChange);
			_tracker.AddOnStageTextChangeListener(UpdateProgressBarText);
			_tracker.AddOnCompleteListener(UnloadPreloaderScreen);
		}

		protected override void OnManagedDisable()
		{
			EventManager.StopListening("reset", UnloadPreloaderScreenOnReset);

			_tracker.RemoveOnProgressListener(UpdateProgressBar);
			_tracker.RemoveOnStageChangeListener(OnStageChange);
			_tracker.RemoveOnStageTextChangeListener(UpdateProgressBarText);
			_tracker.RemoveOnCompleteListener(UnloadPreloaderScreen);
		}

		protected override void ManagedStart()
		{
			Stat.GameLoadStarted();
			// Loading starts in Start, which Unity runs after OnEnable, so the listeners attached
			// in OnManagedEnable are already in place for the first events.
			_tracker.StartLoading();
		}

		/// <summary>
		/// Each case closes the previous step's timing stat and opens the next one. For example,
		/// entering stage 3 records the client manifest as loaded and starts timing the slot
		/// manifest. Stages 7 and above send nothing here; the lobby stats are sent in
		/// CleanupAndDestroy.
		/// </summary>
		private void OnStageChange(int stage)
		{
			switch(stage)
			{
				case 1:
					Stat.ConfigLoadStarted();
					break;
				case 2:
					Stat.ConfigLoaded();
					Stat.ClientManifestLoadStarted();
					break;
				case 3:
					Stat.ClientManifestLoaded();
					Stat.SlotManifestLoadStarted();
					break;
				case 4:
					Stat.SlotManifestLoaded();
					Stat.LoggingIn();
					break;
				case 5:
					Stat.LoggedIn();
					Stat.AssetsLoadStarted();
					break;
				case 6:
					Stat.AssetsLoaded();
					Stat.LobbyLoadStarted();
					break;
			}
		}

		private void OnConfigLoaded()
		{
			ConfigModel configModel = ConfigModel.Instance;
			string environment = configModel.GetEnvironment();
			// Production shows no environment label; any other environment name is printed on
			// screen.
			_baseUriText.SetText(environment == "PRODUCTION" ? string.Empty : environment);

			AdjustService.Initialize();

			AssetBundleManager.Initialize(
				configModel.clientAssetsUri, configModel.clientCacheExpireTime,
				configModel.slotsAssetsUri, configModel.slotsCacheExpireTime);

			CacheManager.PruneCache();

			// The trailing slash lets the slots base path be used directly as a directory prefix.
			PhantomAssetBundle.PersistentDataRelativePath = AssetBundleManager.SlotsBaseFilePath + '/';
			HydraOnDemandPaychart.CONFIG_StreamingAssetServer = configModel.slotsStreamingAssetServer;

			// Filling these two deferred entries lets stages 2 and 3 proceed with the manifest
			// values just read from the config.
			_tracker.SetDeferredTrackable("loadClientManifest", new LoadClientManifestTrackable(configModel.clientManifest));
			_tracker.SetDeferredTrackable("loadSlotManifest", new LoadSlotsManifestTrackable(configModel.slotsManifest));
		}

		private void OnLoginComplete()
		{
			PlayerModel playerModel = PlayerModel.Instance;
			string uid = playerModel.id.ToString();
			// An empty syslog server stops the syslog client instead of pointing it at a server
			// and player id.
			if(!string.IsNullOrEmpty(playerModel.syslogServer))
			{
				Debug.Log("Using Syslog Server: " + playerModel.syslogServer);
				SyslogClient.Instance.Server = playerModel.syslogServer;
				SyslogClient.Instance.PlayerID = uid;
			}
			else
			{
				SyslogClient.Instance.Stop();
			}

			// With no anonymous name only the id is shown: id 42 gives "Player ID: 42", and the
			// name Guest gives "Player: Guest (42)".
			string displayFormat = string.IsNullOrEmpty(playerModel.anonymousName) ? "Player ID: {1}" : "Player: {0} ({1})";
			string resultText = string.Format(displayFormat, playerModel.anonymousName, uid);
			_playerIDText.SetText(resultText);
			Debug.Log(resultText);

			PlatformPlayerDataModel platformData = playerModel.GetPlatformDataModel();
			Debug.LogFormat("Install: {0} - Last Login: {1} - Last Purchase: {2}", platformData.InstallDate, platformData.LastLoginDate, string.IsNullOrEmpty(platformData.lastPurchaseDate) ? "Never" : platformData.LastPurchaseDate.ToString());

			NotificationService.Instance.IdentifyUser(BaseModel<PlayerModel>.Instance.id.ToString());

			if(FacebookManager.IsLoggedIn())
			{
				string installSource;
				Dictionary<string, string> urlParams = URLQueryUtil.Params;
				// A fb_source URL parameter is stored as the install source; the value
				// notification also counts as an app-to-user click.
				if(urlParams != null && urlParams.TryGetValue(FB_SOURCE, out installSource))
				{
					StatsManager.InstallSource = installSource;
					Debug.LogFormat("Facebook Source: {0}", installSource);

					if(installSource == FB_NOTIFICATION)
					{
						Stat.AppToUserClicked();
					}
				}

				StatsManager.ProductsPlayed = FacebookLogin.ProductsPlayed;
				StatsManager.ProductsPlayedCount = FacebookLogin.ProductsPlayedCount;


				FacebookManager.CheckForLaunchedFromLink();
			}

			Stat.SessionStart(ConfigModel.Instance.GetEnvironment());

			// Runs last so the decision about the ftue bundle entry is made only after login has
			// filled the player models.
			CheckForFtue();
		}

		private void OnCommonBundleLoaded(AssetBundle obj)
		{
			PopupManager.SetModalPrefab((GameObject)AssetBundleManager.LoadClientAsset("common", "Clickblocker"));

			CreditsTextFormatter.Initialize();
		}

		/// <summary>
		/// There are three outcomes for the deferred ftue bundle entry. It is cancelled when ftue
		/// is disabled or the player already carries the non-ftue group flag. It is cancelled when
		/// the end flag is seen. Otherwise it is filled with a loader for the ftue bundle.
		/// </summary>
		private void CheckForFtue()
		{
			FTUEFlags.Initialize();

			if(!FtueModel.Instance.enabled || HasSeenFlagsModel.Instance.HasSeenFlag(FTUE_NON_FTUE_GROUP))
			{
				Debug.Log("FTUE is not enabled for this Player");
				_tracker.CancelDeferredTrackable(FTUE_LOAD_BUNDLE);
				// Once set, the group flag alone sends the player down this branch on later
				// checks, whatever the enabled setting.
				HasSeenFlagsModel.Instance.SetSeenFlag(FTUE_NON_FTUE_GROUP);
			}
			else if(FTUEFlags.HasSeenFlag(FTUEFlag.FTUE_EndFTUE))
			{
				Debug.Log("Player has completed the FTUE");
				_tracker.CancelDeferredTrackable(FTUE_LOAD_BUNDLE);
			}
			else
			{
				Debug.Log("Player is currently in the FTUE");
				_tracker.SetDeferredTrackable(FTUE_LOAD_BUNDLE, new LoadClientAssetBundleTrackable("ftue", OnFtueBundleLoaded));
			}
		}

		private void OnFtueBundleLoaded(AssetBundle obj)
		{
			UIBobbingArrowData.Initialize();

			// Start stats are sent only for players who have not yet seen the intro.
			if(!FTUEFlags.HasSeenFlag(FTUEFlag.FTUE_Intro))
			{
				Stat.FTUEStart();
				Stat.FTUEStage(FTUEStat.FTUE_Stat_LoadScreen);
			}
			FTUEManager.LoadFtueAssets("ftue");
		}

		private void OnStatsBundleLoaded(AssetBundle obj)
		{
			StatsManager.LoadAdditionalStatsData();
			// The stats bundle is freed as soon as its additional data has been loaded.
			AssetBundleManager.UnloadClientAssetBundle("stats");
		}

		private void OnSoundsBundleLoaded(AssetBundle obj)
		{
			SoundManager.SetSoundBank("sounds");
		}

		private void UpdateProgressBar(float progress)
		{
			_progressBar.SetFloat("Blend", progress);
		}

		private void UpdateProgressBarText(string text)
		{
			_progressBarText.text = text;
		}

		//----------Used when the game is resetting,so we do not need to wait for the progress to complete

		private void UnloadPreloaderScreenOnReset()
		{
			CleanupAndDestroy(false);
		}

		/// <summary>
		/// Called when the tracker completes. It does not destroy the screen; that waits for the
		/// enter-game animation to reach OnEnterLobbyAnimationComplete.
		/// </summary>
		private void UnloadPreloaderScreen()
		{
			_isLoading = false;

			SoundManager.RestoreSoundSettings();
			_animatorManager.SetTrigger(AP_ENTER_GAME);

			if(FTUEManager.IsActive)
			{
				EventManager.TriggerEvent("ftueLobbyLoaded");

				if(!FTUEFlags.HasSeenFlag(FTUEFlag.FTUE_Intro))
				{
					Stat.FTUEStage(FTUEStat.FTUE_Stat_LobbyLoad);
				}
			}

			PromoPopupController.ShowPromoPopup("enter_game");
		}

		// anim method
		private void OnStartCameraFlyIn()
		{
			ProcessManager.AddProcess(new DelayCall(0.5f, SoundManager.PlayMusic));
			
			// The fly-in event and its stat fire only while the intro is the current ftue stage.
			if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_Intro))
			{
				Stat.FTUEStage(FTUEStat.FTUE_Stat_PanToHotel);
				EventManager.TriggerEvent("startCameraFlyIn");
			}
		}

		// anim method
		private void OnLobbyShown()
		{
			// Ftue players get the ftue hook. Other players with no active token (id zero or less)
			// get lobby input blocked and the intro popup queued.
			if(FTUEManager.IsActive)
			{
				EventManager.TriggerEvent("ftueOnLobbyShown");
			}
			else if(PlayerModel.Instance.activeTokenId <= 0)
			{
				LobbyView.Instance.BlockInput(true);
				PopupManager.AddPopup("FTUEIntroPopupData");
			}

			// Sends the season-start stat once per season. The stored id is compared with the
			// current season id and then overwritten, so only a new season id sends it again.
			if(TycoonModeModel.Instance.SeasonActive && TycoonModeModel.Instance.CanEnterTycoonMode && Settings.GetString(TYCOON_START, string.Empty) != TycoonModeModel.Instance.season.id)
			{
				Settings.SetString(TYCOON_START, TycoonModeModel.Instance.season.id);
				string seasonName = TycoonModeModel.Instance.season.name ?? string.Empty;
				string bucket = TycoonModeModel.Instance.bucket ?? string.Empty;

				Stat.TycoonModeSeasonStart(seasonName, bucket);
			}
		}

		// anim method
		private void OnEnterLobbyAnimationComplete()
		{
			CleanupAndDestroy(true);
		}

		/// <summary>
		/// Shared end path. The animation exit passes true and sends the lobby and game loaded
		/// stats, while the reset path passes false and skips them. Both paths log system info,
		/// mark the game initialized and destroy the preloader.
		/// </summary>
		private void CleanupAndDestroy(bool sendStats)
		{
			if(sendStats)
			{
				Stat.LobbyLoaded();

				Stat.GameLoaded();
			}

			SystemInfoService.Instance.DebugLogAllValues();
			string ipAddress = ConfigModel.Instance.ipAddress;
			Debug.LogFormat("IP: {0} - Country: {1} ({2})", ipAddress, IPCountryInfo.GetCountryCode(ipAddress), IPCountryInfo.GetCountryName(ipAddress));
			Stat.SystemInfo(ipAddress);

			CYNOVIA.Utils.SystemUtil.CheckForLowPowerMode();

			Game.Instance.Initialized = true;
			Destroy(base.gameObject);
		}
	}
}
