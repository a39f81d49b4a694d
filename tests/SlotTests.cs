using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.StateMachine.State;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Job 3: entering a slot machine from the lobby, spinning through the server, its popups, and the way back.</summary>
	public class SlotTests
	{
		/// <summary>A new player out of the FTUE, with a token and no daily bonus due (the lobby opens no popup), set up further by the server.</summary>
		private static GameServer.PlayerState SlotPlayer(Action<GameServer.PlayerState> setup = null)
		{
			return TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.ActiveTokenId = 1;
				p.BonusNextTime = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds + 86400;
				setup?.Invoke(p);
			});
		}

		private static string Text(string path)
		{
			return EngineLoop.AllObjects.Last(go => go.activeInHierarchy && PathOf(go.transform) == path).GetComponent<TextMeshProUGUI>().text;
		}

		private static string PathOf(Transform transform)
		{
			return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
		}

		private static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		private static void Click(Component root, string path)
		{
			root.transform.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		}

		/// <summary>The popup once it shows (its animator's bShow set).</summary>
		private static T Shown<T>() where T : Component
		{
			T popup = null;
			Assert.True(TheGame.Until(() => (popup = Object.FindObjectOfType<T>()) != null && popup.GetComponent<Animator>().GetBool("bShow")));
			return popup;
		}

		/// <summary>Taps the play button of the lobby's machine for the slot; its loading tracker, caught while it loads, is returned once done.</summary>
		private static LoadingTracker EnterSlot(int slotId)
		{
			SlotMachineView machine = Object.FindObjectsOfType(typeof(SlotMachineView)).Cast<SlotMachineView>().Single(m => m.SlotId == slotId);
			machine.transform.Find("PlayButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			LoadingTracker tracker = null;
			Assert.True(TheGame.Until(() => (tracker = tracker ?? LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID)) != null && tracker.isDone));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<CYNOVIA.Controllers.LoadingController>() == null));
			return tracker;
		}

		[Fact]
		public void EnteringASlotFromTheLobbyLoadsItsSpinChangesTheDashboardAndHomeReturnsToTheLobby()
		{
			TheGame.StartedInLobby();
			GameServer.PlayerState player = SlotPlayer();

			EnterSlot(1);
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			GameServer.ReceivedRequest gameLoad = Frames.Server.Requests.Last(r => r.Name == "gameLoad");
			Assert.Equal(player.Id.ToString(), gameLoad.Fields["playerId"]);
			Assert.Equal("1", gameLoad.Fields["slotId"]);
			foreach (string bundle in new[] { "content/client/scenes_slotgame~", "content/client/levelup~", "content/slots/monopolyclassic~" })
			{
				Assert.Contains(Frames.Server.Requests, r => r.Name.StartsWith(bundle));
			}
			Assert.NotNull(Object.FindObjectOfType<RENNOTIA.Foundation.Slot.SGSlotGame>().Machine);
			Assert.Equal("100,000", Text("Dashboard/Currencies/Coins"));

			Frames.Server.Change(player.Id, p => p.NextWins.Enqueue(500));
			Assert.True(Host.GameHost.Click("Spin"));
			Assert.True(TheGame.Until(() => Text("Dashboard/Currencies/Coins") == "100,400"));
			Assert.Equal("100", Frames.Server.Requests.Last(r => r.Name == "spin").Fields["bet"]);

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<CYNOVIA.Controllers.LoadingController>() == null));
		}

		[Fact]
		public void ALevelUpAnswerShowsItsRewardsCollectCountsThemUpAndRequestCashOutReturnsToTheLobby()
		{
			SlotPlayer(p =>
			{
				p.Level = 2;
				p.Xp = 1900;
				p.NextWins.Enqueue(0);
			});
			EnterSlot(2);

			Assert.True(Host.GameHost.Click("Spin"));
			LevelUpPopup popup = Shown<LevelUpPopup>();
			Assert.True(TheGame.Until(() => Text(popup, "Panel/Level") == "3"));
			Assert.Equal(30000, LevelUpModel.Instance.CoinReward);
			Assert.Equal("30,000", Text(popup, "Panel/Coins/Amount"));
			Assert.True(popup.transform.Find("Panel/MaxBet").gameObject.activeSelf);
			Assert.False(popup.transform.Find("Panel/Bucks").gameObject.activeSelf);
			Assert.Equal("100,000", Text("Dashboard/Currencies/Coins"));

			Click(popup, "Panel/Collect");
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LevelUpPopup>() == null));
			Assert.True(TheGame.Until(() => Text("Dashboard/Currencies/Coins") != "100,000"));
			Assert.True(TheGame.Until(() => Text("Dashboard/Currencies/Coins") == "129,900"));
			Assert.Equal("3", Text("Dashboard/LevelBar/Level"));

			EventManager.TriggerEvent("requestCashOut");
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<CYNOVIA.Controllers.LoadingController>() == null));
		}

		[Fact]
		public void ALockedSlotDoesNotLoadButPlaysLockedAndShowsTheLockedSlotTutorialForAWhile()
		{
			GameServer.PlayerState player = SlotPlayer();
			SlotMachineView machine = Object.FindObjectsOfType(typeof(SlotMachineView)).Cast<SlotMachineView>().Single(m => m.SlotId == 3);

			machine.transform.Find("PlayButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.Contains(EngineLoop.AllObjects.SelectMany(go => go.GetComponents<AudioSource>()), s => s.isPlaying && s.clip.name == "locked");
			GenericTutorialPopup popup = Shown<GenericTutorialPopup>();
			Assert.True(TheGame.Until(() => Text(popup, "Panel/Text") == "This slot unlocks at level 4."));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<GenericTutorialPopup>() == null, 10));
			Assert.Equal(States.LobbyState, SceneStateMachine.GetCurrentState());
			Assert.DoesNotContain(Frames.Server.Requests, r => r.Name == "gameLoad" && r.Fields["playerId"] == player.Id.ToString());
		}

		[Fact]
		public void AWinOverTheSlotsThresholdShowsBigWinAndTheLastLevelShowsMaxLevelAfterTheLevelUp()
		{
			SlotPlayer(p =>
			{
				p.Level = 99;
				p.Xp = 98900;
				p.NextWins.Enqueue(2000);
			});
			EnterSlot(1);
			var shown = new List<string>();
			Action<object[]> onShown = args => shown.Add((string)args[0]);
			EventManager.StartListening(CYNOVIA.PopupManagement.PopupManager.INITIALIZE_POPUP_EVENT, onShown);

			Assert.True(Host.GameHost.Click("Spin"));
			BigWinPopup bigWin = Shown<BigWinPopup>();
			Assert.Equal("Super Big", Text(bigWin, "Panel/Adjective"));
			Click(bigWin, "Panel/Amount");
			Assert.Equal("2,000", Text(bigWin, "Panel/Amount"));
			Click(bigWin, "Panel/Ok");
			Click(Shown<LevelUpPopup>(), "Panel/Collect");
			MaxLevelPopup maxLevel = Shown<MaxLevelPopup>();
			Assert.Equal("100", Text(maxLevel, "Panel/Level"));
			Click(maxLevel, "Panel/Close");
			Assert.True(TheGame.Until(() => CYNOVIA.PopupManagement.PopupManager.GetPopupCount() == 0 && !CYNOVIA.PopupManagement.PopupManager.IsModalShown()));
			EventManager.StopListening(CYNOVIA.PopupManagement.PopupManager.INITIALIZE_POPUP_EVENT, onShown);
			Assert.Equal(new[] { "BigWinPopupData", "LevelUpPopupData", "MaxLevelPopupData" }, shown);

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<CYNOVIA.Controllers.LoadingController>() == null));
		}
	}
}
