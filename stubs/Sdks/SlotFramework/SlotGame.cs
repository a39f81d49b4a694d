// Stand-in for the slot-game framework's running slot game (RENNOTIA.Foundation.Slot) on the app's SlotGame scene, and the
// model its spin answer fills. A plain stand-in: no reels; the game server's spin answer decides every win.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace RENNOTIA.Foundation.Slot
{
	/// <summary>
	/// The framework's slot game: loads the slot that the scene was loaded for (the scene payload's slot id) from its bundle
	/// in the slot cache, tells the app (<c>slotGameInitialized</c> with its <see cref="SGSlotGameInterface"/>, the loading
	/// tracker's deferred <c>slotLoad</c>), spins through the game server's <c>spin</c> request and shows the app's
	/// popups for the answer, the Tycoon trophy widget's events and the tier change, sends the slot and spin stats,
	/// raises the tutorial's stages that are played in a slot, and on a cash-out
	/// (<c>requestCashOut</c>, or its lobby button) goes back to the lobby.
	/// </summary>
	public class SGSlotGame : MonoBehaviour
	{
		private const string POPUP_MANAGER = "CYNOVIA.PopupManagement.PopupManager";
		private const string EVENT_MANAGER = "SyneMex.Events.EventManager";
		private const string STAT = "CYNOVIA.Stats.Stat";

		private int _slotId;
		private AssetBundle _bundle;
		private SGSlotGameInterface _machine;
		private bool _spinning;
		private bool _cashedOut;
		private int _levelBeforeSpin;
		private int _trophiesBeforeSpin;
		private string _tierBeforeSpin;
		private float _spinSentAt;

		private IEnumerator Start()
		{
			object[] payload = App.Get("CYNOVIA.SceneManagement.PayloadSceneManager", "Payload");
			_slotId = Convert.ToInt32(payload[0]);
			SGSlotGameInfo info = App.Get("CYNOVIA.Models.GameListModel", "Instance").GetSlotInfoById(_slotId);

			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(PhantomAssetBundle.GetAssetBundlePath(info.AssetBundleNames[0]));
			yield return request;
			_bundle = request.assetBundle;
			_machine = Instantiate((SGSlotGameInterface)_bundle.LoadAllAssets(typeof(SGSlotGameInterface))[0], transform);

			App.Call(EVENT_MANAGER, "StartListening", "requestCashOut", (Action)CashOut);
			App.Call(EVENT_MANAGER, "StartListening", "levelUpDisplayComplete", (Action)OnLevelUpDisplayComplete);
			App.TriggerEvent("slotGameInitialized", _machine);
			// the tutorial's first-spin stage, when it is the player's next: its line, then a spin
			App.TriggerEvent("FTUE_FirstSpin", (Action)Spin);

			// the slot is ready: its stat, and the deferred entry that the app's loading tracker keeps for it completes
			App.Call(STAT, "SlotLoaded");
			string trackerId = App.Get("CYNOVIA.StateMachine.State.SlotGameState", "SLOT_GAME_STATE_LOADER_ID");
			App.Call("SyneMex.LoadingManagement.LoadingManager", "GetTracker", trackerId).CancelDeferredTrackable("slotLoad");
		}

		private void OnDestroy()
		{
			App.Call(EVENT_MANAGER, "StopListening", "requestCashOut", (Action)CashOut);
			App.Call(EVENT_MANAGER, "StopListening", "levelUpDisplayComplete", (Action)OnLevelUpDisplayComplete);
			if (_bundle != null)
			{
				_bundle.Unload(true);
			}
		}

		/// <summary>
		/// The spin button: bets the game load's default bet through the game server's <c>spin</c> request; a player whose
		/// coins are under it gets the out-of-coins store instead.
		/// </summary>
		public void Spin()
		{
			if (_machine == null || _spinning || _cashedOut)
			{
				return;
			}
			dynamic player = App.Get("CYNOVIA.Models.PlayerModel", "Instance");
			dynamic gameLoad = App.Get("CYNOVIA.Models.GameLoadModel", "Instance");
			long bet = gameLoad.defaultBet;
			// coins under the bet: no spin; the out-of-coins stat and the app's out-of-coins store
			if (player.credits < bet)
			{
				App.Call(STAT, "OutOfCoins", bet);
				App.Call("CYNOVIA.Stores.StoresManager", "DisplayStoreByType", App.Get("CYNOVIA.Stores.StoreTypes", "OUT_OF_COINS"));
				return;
			}
			_spinning = true;
			SlotSpinModel.Register();
			_levelBeforeSpin = player.level;
			dynamic tycoon = App.Get("CYNOVIA.Models.TycoonModeModel", "Instance");
			_trophiesBeforeSpin = tycoon.trophyCount;
			_tierBeforeSpin = tycoon.currentTier.name;
			long[] bets = gameLoad.betsPerLine;
			// one line: the bet is the total bet and the bet per line; no auto spin, bonus game or bonus coins
			App.Call(STAT, "SpinStarted", bet, bet == bets[0], bet == bets[bets.Length - 1], false, false, 0L, bet);
			_spinSentAt = Time.time;
			Dictionary<string, string> fields = new Dictionary<string, string>
			{
				{ "playerId", player.id.ToString() },
				{ "slotId", _slotId.ToString() },
				{ "bet", bet.ToString() }
			};
			App.Call("CYNOVIA.Utils.ServerRequestUtil", "Send", "spin", fields, (Action)OnSpinAnswer, (Action<string>)OnSpinError);
		}

		/// <summary>The answer has filled the app's models: the win's celebration, the level-up, or the dashboard's count-up.</summary>
		private void OnSpinAnswer()
		{
			_spinning = false;
			SlotSpinModel spin = SlotSpinModel.Instance;
			Debug.LogFormat("Slot {0}: bet {1}, win {2}, credits {3}", _slotId, spin.bet, spin.win, spin.credits);
			// no reels: the spin lasts as long as its answer took
			double latency = Time.time - _spinSentAt;
			App.Call(STAT, "SpinComplete", 0, 0L, spin.win, latency, latency);
			dynamic slotData = App.Get("CYNOVIA.Models.GameListModel", "Instance").GetSlotById(_slotId);
			int multiplier = spin.bet > 0 ? (int)(spin.win / spin.bet) : 0;
			int[] thresholds = slotData.BigWinThreshold;
			int tier = Array.FindLastIndex(thresholds, threshold => multiplier >= threshold);
			if (tier >= 0 && !slotData.InternalBigWin)
			{
				App.Call(POPUP_MANAGER, "AddPopup", "BigWinPopupData", new object[] { slotData, tier, spin.win, multiplier });
			}

			dynamic player = App.Get("CYNOVIA.Models.PlayerModel", "Instance");
			if (player.level > _levelBeforeSpin)
			{
				App.Call(POPUP_MANAGER, "AddPopup", "LevelUpPopupData", new object[0]);
				if (player.IsMaxLevel)
				{
					App.Call(POPUP_MANAGER, "AddPopup", "MaxLevelPopupData", new object[0]);
				}
			}
			else
			{
				App.TriggerEvent("updatecoins");
			}
			// the Tycoon trophy widget: the bar for the spin's Tycoon XP; the trophies of the spin's TycoonModeTrophiesEarnedModel,
			// and the tier-changed popup (with the old tier) when they move the player into a new tier
			App.TriggerEvent("refreshTycoonTrophyData");
			dynamic tycoon = App.Get("CYNOVIA.Models.TycoonModeModel", "Instance");
			if (tycoon.trophyCount > _trophiesBeforeSpin)
			{
				App.TriggerEvent("trophiesEarned");
				if (tycoon.currentTier.name != _tierBeforeSpin)
				{
					App.Call(POPUP_MANAGER, "AddPopup", "TierChangedPopupData", new object[] { _tierBeforeSpin });
				}
			}
			// the tutorial's stage for a finished first task, when it is the player's next
			RaiseTaskManagerStage("FTUE_CompleteFirstTask");
		}

		/// <summary>The level-up popup has closed: the tutorial's level-two stage, when it is the player's next.</summary>
		private void OnLevelUpDisplayComplete()
		{
			RaiseTaskManagerStage("FTUE_ReachLevelTwo");
		}

		/// <summary>Raises a tutorial stage whose line, when tapped, opens the task manager (the app's <c>FTUEManager.ActivateQuestManager</c> on its first tab).</summary>
		private static void RaiseTaskManagerStage(string flag)
		{
			Action<object[]> openTaskManager = App.Type("CYNOVIA.FTUE.FTUEManager").GetMethod("ActivateQuestManager").CreateDelegate<Action<object[]>>();
			App.TriggerEvent(flag, openTaskManager, 0);
		}

		private void OnSpinError(string error)
		{
			_spinning = false;
		}

		/// <summary>The lobby button, and the answer to the app's <c>requestCashOut</c>: the slot is disposed and the app loads the lobby.</summary>
		public void CashOut()
		{
			if (_cashedOut)
			{
				return;
			}
			_cashedOut = true;
			App.TriggerEvent("slotGameDisposed");
			object lobbyLoading = Enum.Parse(App.Type("CYNOVIA.StateMachine.States"), "LobbyLoadingState");
			App.Call("CYNOVIA.StateMachine.SceneStateMachine", "ChangeState", lobbyLoading, new object[0]);
		}
	}

	/// <summary>
	/// The framework's model of one spin's outcome, the last entry of the game server's spin answer; the app's request fills
	/// it like its own models. It is the app's <c>IModel</c>, made at run time (DispatchProxy), since the app's assembly
	/// references this one; registered once with the app's ModelManager.
	/// </summary>
	public class SlotSpinModel : DispatchProxy
	{
		public int slotId;
		public long bet;
		public long win;
		public long credits;

		public static SlotSpinModel Instance { get; private set; }

		public static void Register()
		{
			if (Instance == null)
			{
				Instance = (SlotSpinModel)Create(App.Type("SyneMex.ServerComs.Models.IModel"), typeof(SlotSpinModel));
			}
			if (!App.Call("SyneMex.ServerComs.Models.ModelManager", "Has", typeof(SlotSpinModel)))
			{
				App.Call("SyneMex.ServerComs.Models.ModelManager", "Add", typeof(SlotSpinModel), Instance);
			}
		}

		/// <summary>IModel: <c>Reset</c> keeps this model; listeners, update events and defaults are not used.</summary>
		protected override object Invoke(MethodInfo method, object[] args)
		{
			return method.Name == "Reset" ? this : null;
		}
	}
}
