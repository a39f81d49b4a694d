/*
 * Runs first when a slot is opened. It shows the slots loading screen, hands the slot id to its
 * LoadingController, fills the slot stats fields, records the load start and then switches
 * straight to SlotGameState with the same payload. The payload must hold a boxed int slot id at
 * index 0 and the access string at index 1.
 */
using CYNOVIA.Controllers;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using SyneMex;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.Utils;
using UnityEngine;
using Logger = CYNOVIA.Models.Logger;

namespace CYNOVIA.StateMachine.State
{
    public class SlotLoadingState : BaseState
    {
        public static readonly string STATE_NAME = "SlotLoadingState";

        public SlotLoadingState()
        {
            stateName = STATE_NAME;
            string[] denyActionStates = new[] {"LobbyState", SlotGameState.STATE_NAME};
            InitializeStates(denyActionStates);
        }

        public override void OnEntered(string fromState, object[] payload)
        {
            Object loading_slotsPrefab = Resources.Load("SlotsLoadingScreen/Prefabs/SlotsLoading");
            GameObject loading_slots = (GameObject) Object.Instantiate(loading_slotsPrefab);

            LoadingController loadingController = loading_slots.GetComponent<LoadingController>();
            // The direct (int) unbox throws InvalidCastException for anything but a boxed int,
            // unlike the Convert.ToInt32 used in SlotGameState.
            loadingController.slotGameId = (int) payload[0];
            string slotAccess = (string) payload[1];

            SlotDataModel slotData = GameListModel.Instance.GetSlotById(loadingController.slotGameId);
            StatsManager.SetField("slot_id", loadingController.slotGameId);
            StatsManager.SetField("slot_type", slotData.Brand);
            StatsManager.SetField("slot_name", slotData.ModifiedSlotName);
            StatsManager.SetField("slot_access", slotAccess);

            Stat.SlotLoadStarted();

            // The payload is forwarded unchanged, so SlotGameState reads the same slot id. The
            // loadingSlot event is raised only after ChangeState returns.
            SceneStateMachine.ChangeState(States.SlotGameState, payload);

            EventManager.TriggerEvent("loadingSlot");
        }
    }
}
