/*
 * On entry, LobbyState looks up the player's current world to get the lobby data bundle, the scene
 * bundle and the scene name. It then loads them, either through its own staged tracker or by
 * filling named deferred slots in the preloader's tracker. Once the lobby data bundle is loaded,
 * OnLobbyDataLoaded reads the extra lobby bundle list and fills the "loadLobbyBundles" slot of
 * whichever tracker exists. OnExit unloads every bundle loaded here and stops the background
 * loader, which OnComplete starts.
 */
using System.Collections.Generic;
using CYNOVIA.AssetBundles;
using UnityEngine;
using CYNOVIA.UI.Lobby;
using SyneMex.BackgroundLoaderManagement;
using SyneMex.LoadingManagement;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;
using CYNOVIA.LoadingManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;

namespace CYNOVIA.StateMachine.State
{
	public class LobbyState : BaseState
	{
		public const string STATE_NAME = "LobbyState";
		public const string LOBBY_STATE_LOADER_ID = "LobbyState_loader";
		private const string INSTALLED = "Installed";

		/// <summary>
		/// Kept from OnEntered so that OnLobbyDataLoaded and OnExit use the same bundle names.
		/// </summary>
		private string _lobbyData, _lobbyScene;
		/// <summary>
		/// Set only in OnLobbyDataLoaded, and each bundle in it is unloaded by OnExit.
		/// </summary>
		private List<string> _lobbyBundles;

		public LobbyState()
		{
			stateName = STATE_NAME;
			string[] validStates = 
			{
				PreloaderState.STATE_NAME,
				LobbyLoadingState.STATE_NAME,
			};
			InitializeStates(validStates);
		}

		public override void OnEntered(string fromState, object[] payload)
		{
			WorldDataModel worldModel = GameListModel.Instance.GetWorldById(PlayerModel.Instance.CurrentWorld);
			_lobbyData = worldModel.lobbyData;
			_lobbyScene = worldModel.sceneBundle;
			string sceneName = worldModel.sceneName;

			StatsManager.SetField("location", "lobby");

			List<string> endpoints = new List<string>();
			endpoints.Add("mailbox");

			// When coming from the preloader, that tracker is already set up with named deferred
			// slots, so the lobby fills those slots instead of building its own three-stage
			// tracker.
			if(fromState != PreloaderState.STATE_NAME)
			{
				LoadingTracker tracker = LoadingManager.CreateLoadTracker(LOBBY_STATE_LOADER_ID);
				
				// The second argument matches the stage numbers that SetStageText labels below:
				// data first, then assets, then the lobby scene.
				tracker.AddTrackable(new LoadClientAssetBundleTrackable(_lobbyData, OnLobbyDataLoaded), 1, 4);
				tracker.AddTrackable(new LoadClientAssetBundleTrackable(_lobbyScene), 2, 4);
				tracker.AddTrackable(new LoadClientAssetBundleTrackable("sloticons"), 2, 4);

				tracker.AddTrackable(new ServerRefreshTrackable(new string[] { "game_list", "shop" }), 2, 1);

				// This deferred slot is filled later by OnLobbyDataLoaded, because the list of
				// bundles is only known after the lobby data bundle has been read.
				tracker.AddDeferredTrackable("loadLobbyBundles", 2, 4);
				tracker.AddTrackable(new LoadSceneTrackable(sceneName), 3, 1);
				tracker.AddDeferredTrackable("lobbyViewLoad", 3, 1);

				tracker.SetStageText(1, "Loading Data...");
				tracker.SetStageText(2, "Loading Assets...");
				tracker.SetStageText(3, "Loading Lobby...");
				tracker.AddOnCompleteListener(OnComplete);
				
				tracker.StartLoading();

				// Only this path adds "rating" to the refresh request, so entering from the
				// preloader refreshes "mailbox" alone.
				endpoints.Add("rating");
			}
			else
			{
				LoadingTracker tracker = LoadingManager.GetTracker("preloader");
				tracker.SetDeferredTrackable("loadLobbyData", new LoadClientAssetBundleTrackable(_lobbyData, OnLobbyDataLoaded));
				tracker.SetDeferredTrackable("loadLobby", new LoadClientAssetBundleTrackable(_lobbyScene));
				tracker.SetDeferredTrackable("loadSlotIcons", new LoadClientAssetBundleTrackable("sloticons"));
				tracker.SetDeferredTrackable("loadLobbyScene", new LoadSceneTrackable(sceneName));

				tracker.AddOnCompleteListener(OnComplete);

				if (PlayerModel.Instance.FirstTimePlay)
				{
					AdjustService.TrackEvent(AdjustService.Events.loadedLobbyFirstTime);
					CheckForNewInstall();
				}
			}

			ServerRefreshUtil.SendRefreshRequest(endpoints.ToArray());
		}

		public void OnLobbyDataLoaded(AssetBundle bundle)
		{
			LobbyAssetData lobbyAssetData = AssetBundleManager.LoadClientAsset<LobbyAssetData>(_lobbyData, "LobbyAssetData");
			_lobbyBundles = lobbyAssetData.GetCurrentBundles();

			// A tracker with this id is created only on the non-preloader path, so when the lookup
			// returns null the slot is filled in the preloader's tracker instead.
			LoadingTracker tracker = LoadingManager.GetTracker(LOBBY_STATE_LOADER_ID);
			if(tracker == null)
			{
				tracker = LoadingManager.GetTracker("preloader");
			}
			tracker.SetDeferredTrackable("loadLobbyBundles", new LoadClientAssetBundlesTrackable(_lobbyBundles, OnLoadedDebug, OnErrorDebug));
		}

		public void OnLoadedDebug()
		{
			Debug.Log("Loaded the Lobby Bundles.");
		}

		public void OnErrorDebug(string errorMessage)
		{
			Debug.LogError(string.Format("Lobby Bundle Error: {0}", errorMessage));
		}

		public override void OnExit (string toState, object[] payload)
		{
			// Unloads the three fixed bundles first, then each bundle from the list read out of
			// the lobby data.
			AssetBundleManager.UnloadClientAssetBundle(_lobbyData);
			AssetBundleManager.UnloadClientAssetBundle(_lobbyScene);
			AssetBundleManager.UnloadClientAssetBundle("sloticons");

			foreach (string bundleName in _lobbyBundles)
			{
				AssetBundleManager.UnloadClientAssetBundle(bundleName);
			}

			BackgroundLoaderManager.Stop();
		}

		private void OnComplete()
		{
			BackgroundLoaderManager.Start();
		}

		private void CheckForNewInstall()
		{
			// The "Installed" setting makes the install stat fire only once, because after the
			// first run it is true and this branch is skipped.
			if(!SyneMex.Utils.Settings.GetBool(INSTALLED, false))
			{
				SyneMex.Utils.Settings.SetBool(INSTALLED, true);
				CYNOVIA.Stats.Stat.Install(CYNOVIA.Stats.StatsManager.InstallSource, "no_params");
			}
		}
	}
}
