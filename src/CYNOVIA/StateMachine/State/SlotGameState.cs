/*
 * Runs the slot game state. On entry it reads a slot id from the payload and builds a
 * LoadingTracker with three stages: the gameLoad server request and all downloads first, then the
 * SlotGame scene load, then a deferred slotLoad step. It then starts the tracker. Stage changes
 * are reported to stats, and completion starts the background loader. OnExit unloads the two
 * client bundles loaded on entry and stops that background loader, so entry and exit work as a
 * pair.
 */
using CYNOVIA.AssetBundles;
using CYNOVIA.Controllers;
using CYNOVIA.LoadingManagement;
using SyneMex;
using SyneMex.BackgroundLoaderManagement;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using SyneMex.ServerComs.Models;
using RENNOTIA.Foundation.Slot;
using System.Collections.Generic;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using SyneMex.ServerComs;
using SyneMex.Utils;
using UnityEngine;
using Logger = CYNOVIA.Models.Logger;
using System.IO;

namespace CYNOVIA.StateMachine.State
{
    public class SlotGameState : BaseState
    {
        public static readonly string STATE_NAME = "SlotGameState";

        public static readonly string SLOT_GAME_STATE_LOADER_ID = "SlotGameState_loader";
        public static readonly string SLOT_TRACK = "slot_track";
        public static readonly string PREVIEW_SLOT = "preview";
        public static readonly string LEVEL_UP = "level_up";
        public static readonly string TASK_MANAGER = "task_manager";
        public static readonly string WORLD_VIEW = "world_view";

        public SlotGameState()
        {
            stateName = STATE_NAME;
            // SlotLoadingState is the only entry in the deny list handed to InitializeStates.
            string[] denyActionStates = new[] {SlotLoadingState.STATE_NAME};
            InitializeStates(denyActionStates);
        }


        public override void OnEntered(string fromState, object[] payload)
        {
            // Convert.ToInt32 accepts a boxed int or a numeric string, so 12 and "12" both give
            // slot 12. The whole payload is later passed unchanged to the SlotGame scene load.
            int slotId = System.Convert.ToInt32(payload[0]);
            SGSlotGameInfo slotInfo = GameListModel.Instance.GetSlotInfoById(slotId);
            StatsManager.SetField("location", "slot");
            LoadingTracker loadingTracker = LoadingManager.CreateLoadTracker(SLOT_GAME_STATE_LOADER_ID);
            // The gameLoad request and every download added below belong to stage 1;
            // OnGameLoadComplete runs when the request finishes.
            loadingTracker.AddTrackable(
                new ServerRequestTrackable("gameLoad",
                    new Dictionary<string, string>()
                    {
                        {"playerId", PlayerModel.Instance.id.ToString()},
                        {"slotId", slotId.ToString()}
                    },
                    OnGameLoadComplete),
                1);

            loadingTracker.AddTrackable(new LoadClientAssetBundleTrackable("scenes_slotgame"), 1, 4);
            loadingTracker.AddTrackable(new LoadClientAssetBundleTrackable("levelup"), 1, 4);

            // Each slot asset name is routed by its extension, compared in lower case.
            // "reels.unity3d" or "reels.UNITY3D" becomes an asset bundle download, while
            // "paytable.json" or a name with no extension becomes a loose asset download.
            foreach (var t in slotInfo.AssetBundleNames)
            {
                if (Path.GetExtension(t).ToLower() != ".unity3d")
                {
                    loadingTracker.AddTrackable(new DownloadSlotLooseAssetTrackable(t), 1, 4);
                }
                else
                {
                    loadingTracker.AddTrackable(new DownloadSlotAssetBundleTrackable(t), 1, 4);
                }
            }

            // The scene load is stage 2. The slotLoad step of stage 3 is registered by name only,
            // with no trackable object supplied here.
            loadingTracker.AddTrackable(new LoadSceneTrackable("SlotGame", payload), 2);
            loadingTracker.AddDeferredTrackable("slotLoad", 3);

            loadingTracker.SetStageText(1, "Downloading Slot...");
            loadingTracker.SetStageText(2, "Loading Slot...");
            loadingTracker.SetStageText(3, "Launching Slot...");

            // Listeners are attached before StartLoading so that any notification raised once
            // loading begins reaches them.
            loadingTracker.AddOnStageChangeListener(OnLoadingStageChanged);
            loadingTracker.AddOnCompleteListener(OnComplete);

            loadingTracker.StartLoading();
        }

        public override void OnExit(string toState, object[] payload)
        {
            // Releases the two client bundles that OnEntered loaded.
            AssetBundleManager.UnloadClientAssetBundle("scenes_slotgame");
            AssetBundleManager.UnloadClientAssetBundle("levelup");
            // Pairs with BackgroundLoaderManager.Start in OnComplete.
            BackgroundLoaderManager.Stop();
        }

        private void OnLoadingStageChanged(int stage)
        {
            // Stage 1 is recorded as the download start and stage 2 as the download end; stage 3
            // records nothing.
            switch (stage)
            {
                case 1:
                    Stat.SlotDownloadStarted();
                    break;
                case 2:
                    Stat.SlotDownloaded();
                    break;
            }
        }

        private void OnComplete()
        {
            BackgroundLoaderManager.Start();
        }

        private void OnGameLoadComplete()
        {
            Debug.Log("GameLoad Server Call complete...");
        }
    }
}
