/*
 * Drives the shared game from the lobby into slot machines and back, checking both what
 * Frames.Server received and what the screen shows. Each test starts with
 * TheGame.RestartAsPlainPlayer, whose setup callback seeds the server's player (level, xp,
 * credits, queued wins) before login, so the queued NextWins fix the outcome of the coming spins.
 * Tests enter a slot through TapPlay and SlotLoaded, click through the popups the spin answer
 * brings, and return to the lobby by the home button, a cash-out or a restart, so the next test's
 * restart starts from there.
 */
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
using Prime31;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Entering a slot machine from the lobby, spinning through the server, its popups, and the way back.</summary>
	public class SlotTests
	{
		/// <summary>
		/// Taps the machine's play button and waits for the slot's tracker to finish and the
		/// loading screen to leave; it checks nothing about which slot loaded, so callers read the
		/// gameLoad fields themselves where that matters.
		/// </summary>
		private static void EnterSlot(int slotId)
		{
			TheGame.TapPlay(slotId);
			TheGame.SlotLoaded();
		}

		/// <summary>Raises the slot framework's cash-out event and runs frames until the game is back in the lobby, its loading screen gone.</summary>
		private static void CashOutToTheLobby()
		{
			// Leaves the slot without the home button; waiting also for the loading screen to
			// vanish makes sure the lobby is fully back before the method returns.
			EventManager.TriggerEvent("requestCashOut");
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void EnteringASlotFromTheLobbyLoadsItsSpinChangesTheDashboardAndHomeReturnsToTheLobby()
		{
			// The plain player's 100,000 coins are what the dashboard check below expects.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();

			TheGame.TapPlay(1);
			// The loading screen is caught while it is up: it must show slot 1's feature text and
			// its icon before SlotLoaded waits for it to go.
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LoadingController>() is LoadingController screen
				&& TheGame.Text(screen, "SlotIcon/FeatureText") == "Free Spins" && screen.transform.Find("SlotIcon").gameObject.activeSelf));
			TheGame.SlotLoaded();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			// Last is taken because Frames.Server keeps the requests of earlier tests; the latest
			// gameLoad belongs to this entry.
			GameServer.ReceivedRequest gameLoad = Frames.Server.Requests.Last(r => r.Name == "gameLoad");
			Assert.Equal(player.Id.ToString(), gameLoad.Fields["playerId"]);
			Assert.Equal("1", gameLoad.Fields["slotId"]);
			// Matching by the prefix up to "~" accepts the bundle request whatever follows the
			// name.
			foreach (string bundle in new[] { "content/client/scenes_slotgame~", "content/client/levelup~", "content/slots/monopolyclassic~" })
			{
				Assert.Contains(Frames.Server.Requests, r => r.Name.StartsWith(bundle));
			}
			Assert.True(AssetBundleManager.HasClientAssetBundle("scenes_slotgame") && AssetBundleManager.HasClientAssetBundle("levelup"));
			Assert.Equal("MonopolyClassic(Clone)", Object.FindObjectOfType<SGSlotGameInterface>().name);
			Assert.Equal("100,000", TheGame.Text("Dashboard/Currencies/Coins"));

			// Queues a 500 win for the next spin; with the 100 bet checked below, the coins go
			// from 100,000 to 100,000 − 100 + 500 = 100,400.
			Frames.Server.Change(player.Id, p => p.NextWins.Enqueue(500));
			Assert.True(Host.GameHost.Click("Spin"));
			Assert.True(TheGame.Until(() => TheGame.Text("Dashboard/Currencies/Coins") == "100,400"));
			Assert.Equal("100", Frames.Server.Requests.Last(r => r.Name == "spin").Fields["bet"]);

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void TheOutOfCoinsSpinOpensThatStoreAndSendsNoSpin()
		{
			// With only 50 credits the Spin tap must not reach the server; the out-of-coins store
			// opens instead.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Credits = 50);
			EnterSlot(1);

			Assert.True(Host.GameHost.Click("Spin"));
			ThreeItemPopup store = TheGame.ShownWithItsAnimation<ThreeItemPopup>(5);
			Assert.Equal("Out of Coins", TheGame.Text(store, "Panel/Title"));
			Assert.Equal(new[] { "550,000", "110,000", "250,000" }, new[] { 1, 2, 3 }.Select(i => TheGame.Text(store, "Panel/Item" + i + "/Coins")));
			// Zero spin requests shows the store took the place of the spin rather than following
			// it.
			Assert.Equal(0, TheGame.Sent(player, "spin"));

			// a paid row gives the coins, and the next spin goes through
			GoogleIAB.SetNextPurchaseSucceeds();
			// Item2 is the middle row, the one showing 110,000.
			TheGame.Click(store, "Panel/Item2/BuyBigButton");
			PurchaseSuccessfulPopup success = TheGame.Shown<PurchaseSuccessfulPopup>(5);
			Assert.True(TheGame.Until(() => success.transform.Find("Panel/Coins").gameObject.activeSelf));
			TheGame.Click(success, "Panel/CollectButton");
			// Waiting until no popup is queued and no modal is up lets the second Spin run on a
			// clear screen.
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown()));
			// A queued 0 win keeps the second spin's outcome fixed.
			Frames.Server.Change(player.Id, p => p.NextWins.Enqueue(0));
			Assert.True(Host.GameHost.Click("Spin"));
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "spin") == 1));

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void ALevelUpAnswerShowsItsRewardsCollectCountsThemUpAndRequestCashOutReturnsToTheLobby()
		{
			// Level 2 at 1900 xp with a 0 win sets up the level-up to 3 that the next spin's
			// answer carries.
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.Level = 2;
				p.Xp = 1900;
				p.NextWins.Enqueue(0);
			});
			EnterSlot(2);

			Assert.True(Host.GameHost.Click("Spin"));
			LevelUpPopup popup = TheGame.ShownWithItsAnimation<LevelUpPopup>();
			Assert.True(TheGame.Until(() => TheGame.Text(popup, "Panel/Level") == "3"));
			Assert.Equal(30000, LevelUpModel.Instance.CoinReward);
			Assert.Equal("30,000", TheGame.Text(popup, "Panel/Coins/Amount"));
			Assert.True(popup.transform.Find("Panel/MaxBet").gameObject.activeSelf);
			Assert.False(popup.transform.Find("Panel/Bucks").gameObject.activeSelf);
			// While the popup is open the dashboard still shows the old 100,000; the reward only
			// counts up after Collect.
			Assert.Equal("100,000", TheGame.Text("Dashboard/Currencies/Coins"));

			TheGame.Click(popup, "Panel/Collect");
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LevelUpPopup>() == null));
			Assert.True(TheGame.Until(() => TheGame.Text("Dashboard/Currencies/Coins") != "100,000"));
			// 129,900 is the starting 100,000 plus the 30,000 reward less 100.
			Assert.True(TheGame.Until(() => TheGame.Text("Dashboard/Currencies/Coins") == "129,900"));
			Assert.Equal("3", TheGame.Text("Dashboard/LevelBar/Level"));

			CashOutToTheLobby();
		}

		[Fact]
		public void PlayNowOnALevelUpThatUnlockedASlotEntersThatSlot()
		{
			// 950 xp with a 0 win leads to a level-up whose animator flags a newly unlocked slot.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				p.Xp = 950;
				p.NextWins.Enqueue(0);
			});
			EnterSlot(1);

			Assert.True(Host.GameHost.Click("Spin"));
			LevelUpPopup popup = TheGame.ShownWithItsAnimation<LevelUpPopup>();
			Assert.True(popup.GetComponent<Animator>().GetBool("bNewSlot"));
			Assert.Equal("RichUncle_icon", popup.transform.Find("Panel/NewSlot").GetComponent<Image>().sprite.name);
			TheGame.Click(popup, "Panel/PlayNow");
			// Play Now sends its own gameLoad for slot 2; searching this player's requests with
			// Any finds it whatever loads came before.
			Assert.True(TheGame.Until(() => TheGame.Requests("gameLoad", player).Any(r => r.Fields["slotId"] == "2")));
			// Waits for all three at once: the slot state, the slot tracker gone from the loading
			// manager (null, not merely done), and the RichUncle slot instance.
			Assert.True(TheGame.Until(() => SceneStateMachine.GetCurrentState() == States.SlotGameState && LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID) == null
				&& Object.FindObjectOfType<SGSlotGameInterface>()?.name == "RichUncle(Clone)"));

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void PlayOnTheLobbysPreviewSlotPopupEntersTheLockedPreviewSlot()
		{
			double now = Frames.Now;
			// The preview entry for slot 3 holds two times in the past and one 3 × 86400 seconds
			// (three days) ahead of the captured now.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.SlotPreviews[3] = new[] { now - 200, now - 100, now + 3 * 86400 });

			Assert.True(Host.GameHost.Click("ComingSoonButton"));
			PreviewSlotPopup popup = TheGame.ShownWithItsAnimation<PreviewSlotPopup>();
			Assert.Equal("Free Spins", TheGame.Text(popup, "Panel/Feature"));
			Assert.Equal("BoardwalkBucks_icon", popup.transform.Find("Panel/Slot").GetComponent<Image>().sprite.name);
			TheGame.Click(popup, "Panel/Play");
			TheGame.SlotLoaded();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			GameServer.ReceivedRequest gameLoad = Frames.Server.Requests.Last(r => r.Name == "gameLoad");
			Assert.Equal(player.Id.ToString(), gameLoad.Fields["playerId"]);
			Assert.Equal("3", gameLoad.Fields["slotId"]);
			// Entering the slot must also have closed the preview popup.
			Assert.Null(Object.FindObjectOfType<PreviewSlotPopup>());

			CashOutToTheLobby();
		}

		[Fact]
		public void AGameLoadTheServerRefusesShowsTheErrorDialogAndTheSlotDoesNotLaunch()
		{
			TheGame.RestartAsPlainPlayer();
			// Every gameLoad gets this error until the finally block removes it, which must happen
			// even on a failed assertion because the game and server are shared with later tests.
			Frames.Server.ErrorAnswers["gameLoad"] = "slot closed";
			try
			{
				TheGame.TapPlay(1);
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<GenericPopup>() != null));
				Assert.Contains(LogUtil.Log, line => line.Contains("slot closed"));
				// The slot's tracker stays in the loading manager unfinished, and no slot game
				// object exists.
				Assert.False(LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID).isDone);
				Assert.Null(Object.FindObjectOfType<SGSlotGame>());
			}
			finally
			{
				Frames.Server.ErrorAnswers.Remove("gameLoad");
			}
			// The game never entered the slot, so a restart brings it back to the lobby for the
			// next test.
			TheGame.Restart();
		}

		[Fact]
		public void ALockedSlotDoesNotLoadButPlaysLockedAndShowsTheLockedSlotTutorialUnlessItIsInPreview()
		{
			double now = Frames.Now;
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				// A preview window around now for slot 2 makes it enterable, while slot 3 stays
				// locked.
				p.MinPreviewLevel = 1;
				p.SlotPreviews[2] = new[] { now - 200, now - 100, now + 3 * 86400 };
			});

			TheGame.TapPlay(3);
			// TapPlay runs no frames, so the locked sound must already be playing right after the
			// tap.
			Assert.Contains(EngineLoop.AllObjects.SelectMany(go => go.GetComponents<AudioSource>()), s => s.isPlaying && s.clip.name == "locked");
			GenericTutorialPopup popup = TheGame.ShownWithItsAnimation<GenericTutorialPopup>();
			Assert.True(TheGame.Until(() => TheGame.Text(popup, "Panel/Text") == "This slot unlocks at level 4."));
			// The tutorial closes by itself within 10 seconds; no button is clicked.
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<GenericTutorialPopup>() == null, 10));
			Assert.Equal(States.LobbyState, SceneStateMachine.GetCurrentState());
			Assert.Equal(0, TheGame.Sent(player, "gameLoad"));

			EnterSlot(2);
			Assert.Equal("2", TheGame.Requests("gameLoad", player).Last().Fields["slotId"]);
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void OrdinarySpinsReachAWinPastTheFirstBigWinTierAndItShowsBigWin()
		{
			TheGame.RestartAsPlainPlayer(p => p.Level = 99);
			EnterSlot(1);

			// Each pass waits for the lifetime spin count to reach the pass number, so the win is
			// read only after that spin's answer arrived; the loop stops at a win of ten times the
			// bet or after 300 spins.
			int spins = 0;
			do
			{
				Assert.True(Host.GameHost.Click("Spin"));
				spins++;
				Assert.True(TheGame.Until(() => PlayerModel.Instance.totalLifetimeSpins == spins));
			}
			while (SlotSpinModel.Instance.win < 10 * SlotSpinModel.Instance.bet && spins < 300);
			long win = SlotSpinModel.Instance.win;
			Assert.True(win >= 10 * SlotSpinModel.Instance.bet, "no big win in 300 spins");
			BigWinPopup bigWin = TheGame.ShownWithItsAnimation<BigWinPopup>();
			// Clicking the amount is expected to show the full win; "#,#0" renders e.g. 12500 as
			// "12,500".
			TheGame.Click(bigWin, "Panel/Amount");
			Assert.Equal(win.ToString("#,#0"), TheGame.Text(bigWin, "Panel/Amount"));
			TheGame.Click(bigWin, "Panel/Ok");
			TheGame.Closed(bigWin);

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void AWinOverTheSlotsThresholdShowsBigWinAndTheLastLevelShowsMaxLevelAfterTheLevelUp()
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.Level = 99;
				// Level 99 at 98900 xp with a queued 2000 win gives one spin both a big win and
				// the level-up to 100.
				p.Xp = 98900;
				p.NextWins.Enqueue(2000);
			});
			EnterSlot(1);
			var shown = new List<string>();
			// Records the name each popup initialization is raised with, giving the order the
			// popups were opened in.
			Action<object[]> onShown = args => shown.Add((string)args[0]);
			EventManager.StartListening(PopupManager.INITIALIZE_POPUP_EVENT, onShown);

			Assert.True(Host.GameHost.Click("Spin"));
			BigWinPopup bigWin = TheGame.ShownWithItsAnimation<BigWinPopup>();
			Assert.Equal("Super Big", TheGame.Text(bigWin, "Panel/Adjective"));
			TheGame.Click(bigWin, "Panel/Amount");
			Assert.Equal("2,000", TheGame.Text(bigWin, "Panel/Amount"));
			TheGame.Click(bigWin, "Panel/Ok");
			TheGame.Click(TheGame.ShownWithItsAnimation<LevelUpPopup>(), "Panel/Collect");
			MaxLevelPopup maxLevel = TheGame.ShownWithItsAnimation<MaxLevelPopup>();
			Assert.Equal("100", TheGame.Text(maxLevel, "Panel/Level"));
			TheGame.Click(maxLevel, "Panel/Close");
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown()));
			// Stops listening before the assertion so the handler does not stay on the shared
			// event manager.
			EventManager.StopListening(PopupManager.INITIALIZE_POPUP_EVENT, onShown);
			Assert.Equal(new[] { "BigWinPopupData", "LevelUpPopupData", "MaxLevelPopupData" }, shown);

			TheGame.HomeToTheLobby();
		}
	}
}
