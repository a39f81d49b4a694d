using CYNOVIA.AssetBundles;
using CYNOVIA.Models;
using CYNOVIA.ProcessManagement;
using SyneMex.AssetLoading;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    ///<summary>
    ///This class is the view component for the building upgrades in the lobby world view.
    ///Manages the data to upgrades (prefab) mapping and placement of upgrades based on GameList.
    ///Manages computation of building state as view loads and based on triggers
    ///Is a MonoBehaviour entity attached to the static building (in scene)
    ///</summary>
    public class WorldBuildingsView : ManagedMonoBehaviour
    {
        /// <summary>
        /// Serializable so that the entries of _worldBuildingData can be filled in the inspector on
        /// the scene object.
        /// </summary>
        [Serializable]

        private class WorldBuildingData
        {
            ///<summary>
            ///Upgrade unique id (as assigned by server)
            ///</summary>
            public string BuildingId;
            ///<summary>
            ///Static placement transform in scene
            ///</summary>
            public Transform BuildingParentTransform;
            ///<summary>
            ///Instance of the upgrade (prefab) in scene
            ///</summary>
            public GameObject BuildingObjectInstance;
            ///<summary>
            ///Animation controller attached to the upgrade (prefab) GameObject 
            ///</summary>
            public UpgradeTrigger BuildingAnimationInstance;
            ///<summary>
            ///Name of the upgrade prefab to pulled from resource manager
            ///only used for replaces internally currently
            ///</summary>
            public string PrefabName;
            ///<summary>
            ///Name of the bundle the prefab is found in
            ///only used for replaces internally currently
            ///</summary>
            public string BundleName;

            WorldBuildingsView _owner;

            ///<summary>
            ///Asynchronous call to the bundle manager to load the upgrade prefab
            ///</summary>
            public void Load(WorldBuildingsView owner, string prefabName, string bundleName)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }

                // The previous instance is destroyed before the new prefab is requested. The stale
                // trigger reference is cleared so it is not used on a destroyed object.
                if (BuildingObjectInstance != null)
                {
                    UnityEngine.Object.Destroy(BuildingObjectInstance);
                    BuildingAnimationInstance = null;
                }

                PrefabName = prefabName;
                BundleName = bundleName;
                // Kept for the asynchronous callback, which needs the owner to report completion
                // and to parent the trigger.
                _owner = owner;

                AssetBundleManager.LoadClientAssetAsync(bundleName, prefabName, OnBuildingLoaded);
            }

            ///<summary>
            ///Callback to handle loading of the upgrade prefab
            ///sets parent transform of upgrade to static scene object
            ///</summary>
            void OnBuildingLoaded(System.Object asset, AssetRequest request)
            {
                GameObject buildingInstance = UnityEngine.Object.Instantiate(asset as GameObject, BuildingParentTransform);
                if (buildingInstance == null)
                {
                    Debug.LogError("Unable to instantiate object " + request.AssetName + " from bundle " + request.BundleName);
                    return;
                }

                BuildingObjectInstance = buildingInstance;

                UpgradeTrigger animationController = buildingInstance.GetComponent<UpgradeTrigger>();
                if (animationController == null)
                {
                    // A prefab without UpgradeTrigger has no animation state to set, so it counts
                    // as done immediately.
                    _owner.OnBuildingStateSet();
                    return;
                }

                animationController.SetParent(_owner);
                // Read from the quest model when the load completes, not when it was requested.
                int buildingState = QuestModel.Instance.GetBuildingState(BuildingId);

                BuildingAnimationInstance = animationController;

                if (DialogManager.EventsContainAsset(BuildingId) &&
                    DialogManager.DialogSequenceActive &&
                    DialogManager.SequenceContainsUpgrade())
                {
                    // While an active dialog sequence still holds upgrades for this building, it
                    // shows the state before those upgrades. For example, state 4 with 1 pending
                    // upgrade shows 3.
                    animationController.SetAnimationState(buildingState - DialogManager.UpgradeCount(BuildingId));
                }
                else
                {
                    animationController.SetAnimationState(buildingState);
                }
            }
        }

        /// <summary>
        /// Event names shared with other listeners and triggers. Changing a value breaks every
        /// party that uses the old string.
        /// </summary>
        public const string BUILDING_UPGRADE_CAMERA_EVENT = "buildingUpgradeCamera";
        public const string BUILDING_GOTO_CAMERA_EVENT = "buildingGotoCamera";
        public const string BUILDING_UPGRADE_EVENT = "buildingUpgrade";
        public const string BUILDING_GOTO_EVENT = "buildingGoto";

        [SerializeField] protected LobbyAssetData _lobbyAssetData;
        [SerializeField] private WorldBuildingData[] _worldBuildingData;

        private Dictionary<string, WorldBuildingData> _buildingTable = new Dictionary<string, WorldBuildingData>();

        protected bool buildingStateInitialized;
        protected int buildingStatesToSet;
        protected int buildingStatesSet;

        protected string onBuildingStateSetEvent = string.Empty;


        ///<summary>
        ///Returns transform of location in scene for building
        ///</summary>
        public Transform GetBuildingPositionTransform(string buildingId)
        {
            if (_buildingTable.ContainsKey(buildingId))
            {
                return _buildingTable[buildingId].BuildingParentTransform;
            }
            // Null means the id has no placement in this scene.
            return null;
        }

        ///<summary>
        ///Places a new upgrade prefab from asset table into scene
        ///</summary>
        private void PlaceBuilding(WorldBuildingData buildingData, int lobbyBlockDataIndex, int assetIndex)
        {
            string prefabName = this._lobbyAssetData.LobbyBlockData[lobbyBlockDataIndex].BuildingAssets[assetIndex].PrefabName;
            string bundleName = this._lobbyAssetData.LobbyBlockData[lobbyBlockDataIndex].BuildingAssets[assetIndex].bundleName;
            buildingData.Load(this, prefabName, bundleName);
        }

        ///<summary>
        ///Handles replacement of upgrades - delete the older upgrade and place the newer one
        ///Used for replacements after upgrade sequence/tutorial is played
        ///</summary>
        protected void ReplaceBuilding(string buildingId)
        {
            if (!_buildingTable.ContainsKey(buildingId))
            {
                OnBuildingStateSet();
                return;
            }

            WorldBuildingData buildingData = _buildingTable[buildingId];
            int buildingState = QuestModel.Instance.GetBuildingState(buildingId);

            for (int i = 0; i < _lobbyAssetData.LobbyBlockData.Length; i++)
            {
                if ((_lobbyAssetData.LobbyBlockData[i].BlockId == buildingId))
                {
                    // -1 means the current state has not reached any asset tier.
                    int prefabIndex = -1;
                    for (int j = 0; j < _lobbyAssetData.LobbyBlockData[i].BuildingAssets.Length; j++)
                    {
                        if (buildingState >= _lobbyAssetData.LobbyBlockData[i].BuildingAssets[j].BuildingState)
                        {
                            prefabIndex = j;
                        }
                    }

                    if (prefabIndex > -1)
                    {
                        string prefabBundleName = _lobbyAssetData.LobbyBlockData[i].BuildingAssets[prefabIndex].bundleName;
                        string prefabName = _lobbyAssetData.LobbyBlockData[i].BuildingAssets[prefabIndex].PrefabName;
                        // The tier already shown needs no reload, but the building still counts
                        // toward the replace total.
                        if (prefabBundleName == buildingData.BundleName && prefabName == buildingData.PrefabName)
                        {
                            //No change
                            OnBuildingStateSet();
                            return;
                        }
                        PlaceBuilding(buildingData, i, prefabIndex);
                    }
                    else
                    {
                        OnBuildingStateSet();
                    }

                    // Only the first block whose id matches is used. An id with no reached tier
                    // still reports once.
                    return;
                }
            }

            // No asset block matches this id, so it is counted as done without loading anything.
            OnBuildingStateSet();
        }

        ///<summary>
        ///Handles setting the state of all upgrades based on current player building state
        ///</summary>
        protected void SetBuildingStates()
        {
            for (int i = 0; i < QuestModel.Instance.questSets.Length; i++)
            {
                for (int j = 0; j < QuestModel.Instance.questSets[i].buildingStates.Length; j++)
                {
                    Models.BuildingDataModel buildingData = QuestModel.Instance.questSets[i].buildingStates[j];
                    int state = buildingData.buildingState;

                    if (DialogManager.EventsContainAsset(buildingData.asset) &&
                         DialogManager.DialogSequenceActive &&
                         DialogManager.SequenceContainsUpgrade())
                    {
                        // Same rule as on load: pending sequence upgrades are subtracted. For
                        // example, state 5 with 2 pending gives 2.
                        SetBuildingState(buildingData.asset, state - DialogManager.UpgradeCount(buildingData.asset));
                    }
                    else
                    {
                        SetBuildingState(buildingData.asset, state);
                    }
                }
            }
        }

        protected override void OnManagedEnable()
        {
            EventManager.StartListening(BUILDING_UPGRADE_EVENT, TriggerUpgrade);
            EventManager.StartListening(BUILDING_GOTO_EVENT, OnGotoComplete);
            // The replace event is subscribed here and removed in OnManagedDisable with the same
            // handler, so the pairs must stay matched.
            EventManager.StartListening("dialogBuildingReplaceEvent", OnReplaceBuildings);
        }
        protected override void OnManagedDisable()
        {
            EventManager.StopListening(BUILDING_UPGRADE_EVENT, TriggerUpgrade);
            EventManager.StopListening(BUILDING_GOTO_EVENT, OnGotoComplete);
            EventManager.StopListening("dialogBuildingReplaceEvent", OnReplaceBuildings);
        }
        protected override void OnResourcesLoaded()
        {
            // Cleared first because Dictionary.Add throws on a key that is already present, which
            // would happen when resources load again.
            _buildingTable.Clear();

            buildingStatesSet = 0;
            // Every LobbyBlockData entry must report once through OnBuildingStateSet, either
            // directly below or after its prefab loads; the count is reached only when all of them
            // have reported.
            buildingStatesToSet = _lobbyAssetData.LobbyBlockData.Length;

            for (int i = 0; i < _worldBuildingData.Length; i++)
            {
                // BuildingId values in _worldBuildingData must be unique, or Add throws.
                _buildingTable.Add(_worldBuildingData[i].BuildingId, _worldBuildingData[i]);
            }

            for (int i = 0; i < _lobbyAssetData.LobbyBlockData.Length; i++)
            {
                int buildingState = QuestModel.Instance.GetBuildingState(_lobbyAssetData.LobbyBlockData[i].BlockId);
                int prefabIndex = -1;

                if (_buildingTable.ContainsKey(_lobbyAssetData.LobbyBlockData[i].BlockId))
                {
                    for (int j = 0; j < _lobbyAssetData.LobbyBlockData[i].BuildingAssets.Length; j++)
                    {
                        // Keeps the last asset whose threshold the state meets, so assets are
                        // expected in ascending BuildingState order. For example, thresholds 0, 2,
                        // 5 with state 3 give index 1.
                        if (buildingState >= _lobbyAssetData.LobbyBlockData[i].BuildingAssets[j].BuildingState)
                        {
                            prefabIndex = j;
                        }
                    }

                    if (prefabIndex > -1)
                    {
                        WorldBuildingData buildingData = _buildingTable[_lobbyAssetData.LobbyBlockData[i].BlockId];
                        PlaceBuilding(buildingData, i, prefabIndex);
                    }
                }

                // prefabIndex stays -1 when the block id has no scene placement or no asset tier
                // is reached yet. Such a block is counted at once so the total can still be met.
                if (prefabIndex < 0)
                {
                    OnBuildingStateSet();
                }
            }
        }

        ///<summary>
        ///Counts upgrades whose state has been set
        ///and notifies once all of them are set
        ///</summary>
        public void OnBuildingStateSet()
        {
            // After the count completes, further calls are ignored until OnReplaceBuildings resets
            // the flag and counters.
            if (this.buildingStateInitialized)
            {
                return;
            }

            this.buildingStatesSet++;
            // Uses >= rather than ==, so extra reports after the target still complete the count.
            if (this.buildingStatesSet >= this.buildingStatesToSet)
            {
                this.buildingStateInitialized = true;
                // Once OnReplaceBuildings has set this name it is never cleared, so every later
                // completion fires the replace-complete event instead of the dialog handler.
                if (onBuildingStateSetEvent.Length > 0)
                {
                    EventManager.TriggerEvent(onBuildingStateSetEvent, new object[] { });
                }
                else if (DialogManager.DialogSequenceActive)
                {
                    UnityEngine.Debug.Log("All Buildings Initialized - Activating Next Dialog Event");
                    DialogManager.HandleBuildingStateComplete();
                }
            }
        }

        ///<summary>
        ///Upgrade triggered by buildingId, used only for replacements currently
        ///</summary>
        public void TriggerUpgrade(object[] paramList)
        {

            // paramList[0] must be the building id as a string. Any other type makes the cast
            // throw.
            string buildingId = (string)paramList[0];

            if (_buildingTable.ContainsKey(buildingId))
            {
                WorldBuildingData buildingData = _buildingTable[buildingId];
                buildingData.BuildingAnimationInstance.PlayUpgradeAnimation();
            }

        }

        ///<summary>
        ///Goto upgrade complete event, triggers dialog montage to view upgrades
        ///</summary>
        public void OnGotoComplete()
        {
            EventManager.TriggerEvent("dialogBuildingGoToEvent", false, string.Empty);
        }

        ///<summary>
        ///Replaces an upgrade after a montage/star event
        ///</summary>
        public void OnReplaceBuildings()
        {
            // Set before the empty check so that the completion event still fires when there is
            // nothing to replace.
            onBuildingStateSetEvent = "dialogBuildingReplaceCompleteEvent";
            List<string> buildingsToReplace = DialogManager.GetAllUpgrades();
            if (buildingsToReplace.Count == 0)
            {
                EventManager.TriggerEvent(onBuildingStateSetEvent);
                return;
            }

            // Counters are reset before the loop because ReplaceBuilding can call
            // OnBuildingStateSet synchronously on any of its early exits.
            this.buildingStateInitialized = false;
            this.buildingStatesSet = 0;
            this.buildingStatesToSet = buildingsToReplace.Count;
            for (int i = 0; i < buildingsToReplace.Count; i++)
            {
                ReplaceBuilding(buildingsToReplace[i]);
            }

        }

        ///<summary>
        ///Sets state of the upgrade by buildingId to buildingState
        ///</summary>
        public void SetBuildingState(string buildingId, int buildingState)
        {
            if (_buildingTable.ContainsKey(buildingId))
            {
                WorldBuildingData buildingData = _buildingTable[buildingId];
                buildingData.BuildingAnimationInstance.SetAnimationState(buildingState);
            }
        }

        ///<summary>
        ///Returns current state of the upgrade by buildingId
        ///</summary>
        public int GetBuildingState(string buildingId)
        {
            if (_buildingTable.ContainsKey(buildingId))
            {
                WorldBuildingData buildingData = _buildingTable[buildingId];
                return buildingData.BuildingAnimationInstance.GetAnimationState();
            }

            // -1 marks an id that has no placement in this scene.
            return -1;
        }

        ///<summary>
        ///Returns name of upgrade from asset table
        ///Used primarily for sound naming
        ///</summary>
        public string GetBuildingName(int buildingIndex)
        {
            // Indexes the serialized placement array, not the asset table. Any index outside its
            // range returns null.
            if (buildingIndex < _worldBuildingData.Length && buildingIndex > -1)
            {
                return _worldBuildingData[buildingIndex].BuildingId;
            }

            return null;
        }
    }
}
