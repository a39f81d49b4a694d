using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIA.AssetBundles;
using CYNOVIA.Controllers;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.StateMachine.State;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using RENNOTIA.Foundation.Slot;
using CYNOVIA.Utils;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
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
			root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
		}

		/// <summary>The popup once it shows (its animator's bShow set).</summary>
		private static T Shown<T>() where T : Component
		{
			T popup = null;
			Assert.True(TheGame.Until(() => (popup = Object.FindObjectOfType<T>()) != null && popup.GetComponent<Animator>().GetBool("bShow")));
			return popup;
		}

		/// <summary>Taps the play button of the lobby's machine for the slot.</summary>
		private static void TapPlay(int slotId)
		{
			SlotMachineView machine = Object.FindObjectsOfType(typeof(SlotMachineView)).Cast<SlotMachineView>().Single(m => m.SlotId == slotId);
			machine.transform.Find("PlayButton").GetComponent<Button>().onClick.Invoke();
		}

		private static void EnterSlot(int slotId)
		{
			TapPlay(slotId);
			Loaded();
		}

		/// <summary>Runs frames until the slot's loading tracker, caught while it loads, is done and the loading screen gone.</summary>
		private static void Loaded()
		{
			LoadingTracker tracker = null;
			Assert.True(TheGame.Until(() => (tracker = tracker ?? LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID)) != null && tracker.isDone));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void EnteringASlotFromTheLobbyLoadsItsSpinChangesTheDashboardAndHomeReturnsToTheLobby()
		{
			GameServer.PlayerState player = SlotPlayer();

			TapPlay(1);
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LoadingController>() is LoadingController screen
				&& Text(screen, "SlotIcon/FeatureText") == "Free Spins" && screen.transform.Find("SlotIcon").gameObject.activeSelf));
			Loaded();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			GameServer.ReceivedRequest gameLoad = Frames.Server.Requests.Last(r => r.Name == "gameLoad");
			Assert.Equal(player.Id.ToString(), gameLoad.Fields["playerId"]);
			Assert.Equal("1", gameLoad.Fields["slotId"]);
			foreach (string bundle in new[] { "content/client/scenes_slotgame~", "content/client/levelup~", "content/slots/monopolyclassic~" })
			{
				Assert.Contains(Frames.Server.Requests, r => r.Name.StartsWith(bundle));
			}
			Assert.True(AssetBundleManager.HasClientAssetBundle("scenes_slotgame") && AssetBundleManager.HasClientAssetBundle("levelup"));
			Assert.Equal("MonopolyClassic(Clone)", Object.FindObjectOfType<SGSlotGameInterface>().name);
			Assert.Equal("100,000", Text("Dashboard/Currencies/Coins"));

			Frames.Server.Change(player.Id, p => p.NextWins.Enqueue(500));
			Assert.True(Host.GameHost.Click("Spin"));
			Assert.True(TheGame.Until(() => Text("Dashboard/Currencies/Coins") == "100,400"));
			Assert.Equal("100", Frames.Server.Requests.Last(r => r.Name == "spin").Fields["bet"]);

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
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
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void PlayNowOnALevelUpThatUnlockedASlotEntersThatSlot()
		{
			GameServer.PlayerState player = SlotPlayer(p => p.Xp = 950);
			EnterSlot(1);

			Assert.True(Host.GameHost.Click("Spin"));
			LevelUpPopup popup = Shown<LevelUpPopup>();
			Assert.True(popup.GetComponent<Animator>().GetBool("bNewSlot"));
			Assert.Equal("RichUncle_icon", popup.transform.Find("Panel/NewSlot").GetComponent<Image>().sprite.name);
			Click(popup, "Panel/PlayNow");
			Assert.True(TheGame.Until(() => Frames.Server.Requests.Any(r => r.Name == "gameLoad" && r.Fields["playerId"] == player.Id.ToString() && r.Fields["slotId"] == "2")));
			Assert.True(TheGame.Until(() => SceneStateMachine.GetCurrentState() == States.SlotGameState && LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID) == null
				&& Object.FindObjectOfType<SGSlotGameInterface>()?.name == "RichUncle(Clone)"));

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void PlayOnTheLobbysPreviewSlotPopupEntersTheLockedPreviewSlot()
		{
			double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
			GameServer.PlayerState player = SlotPlayer(p => p.SlotPreviews[3] = new[] { now - 200, now - 100, now + 3 * 86400 });

			Assert.True(Host.GameHost.Click("ComingSoonButton"));
			PreviewSlotPopup popup = Shown<PreviewSlotPopup>();
			Assert.Equal("Free Spins", Text(popup, "Panel/Feature"));
			Assert.Equal("BoardwalkBucks_icon", popup.transform.Find("Panel/Slot").GetComponent<Image>().sprite.name);
			Click(popup, "Panel/Play");
			Loaded();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			GameServer.ReceivedRequest gameLoad = Frames.Server.Requests.Last(r => r.Name == "gameLoad");
			Assert.Equal(player.Id.ToString(), gameLoad.Fields["playerId"]);
			Assert.Equal("3", gameLoad.Fields["slotId"]);
			Assert.Null(Object.FindObjectOfType<PreviewSlotPopup>());

			EventManager.TriggerEvent("requestCashOut");
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void AGameLoadTheServerRefusesShowsTheErrorDialogAndTheSlotDoesNotLaunch()
		{
			SlotPlayer();
			Frames.Server.ErrorAnswers["gameLoad"] = "slot closed";
			try
			{
				TapPlay(1);
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<GenericPopup>() != null));
				Assert.Contains(LogUtil.Log, line => line.Contains("slot closed"));
				Assert.False(LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID).isDone);
				Assert.Null(Object.FindObjectOfType<SGSlotGame>());
			}
			finally
			{
				Frames.Server.ErrorAnswers.Remove("gameLoad");
			}
			TheGame.Restart();
		}

		[Fact]
		public void ALockedSlotDoesNotLoadButPlaysLockedAndShowsTheLockedSlotTutorialUnlessItIsInPreview()
		{
			double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
			GameServer.PlayerState player = SlotPlayer(p =>
			{
				p.MinPreviewLevel = 1;
				p.SlotPreviews[2] = new[] { now - 200, now - 100, now + 3 * 86400 };
			});

			TapPlay(3);
			Assert.Contains(EngineLoop.AllObjects.SelectMany(go => go.GetComponents<AudioSource>()), s => s.isPlaying && s.clip.name == "locked");
			GenericTutorialPopup popup = Shown<GenericTutorialPopup>();
			Assert.True(TheGame.Until(() => Text(popup, "Panel/Text") == "This slot unlocks at level 4."));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<GenericTutorialPopup>() == null, 10));
			Assert.Equal(States.LobbyState, SceneStateMachine.GetCurrentState());
			Assert.DoesNotContain(Frames.Server.Requests, r => r.Name == "gameLoad" && r.Fields["playerId"] == player.Id.ToString());

			EnterSlot(2);
			Assert.Equal("2", Frames.Server.Requests.Last(r => r.Name == "gameLoad" && r.Fields["playerId"] == player.Id.ToString()).Fields["slotId"]);
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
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
			EventManager.StartListening(PopupManager.INITIALIZE_POPUP_EVENT, onShown);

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
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown()));
			EventManager.StopListening(PopupManager.INITIALIZE_POPUP_EVENT, onShown);
			Assert.Equal(new[] { "BigWinPopupData", "LevelUpPopupData", "MaxLevelPopupData" }, shown);

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}
	}
}
