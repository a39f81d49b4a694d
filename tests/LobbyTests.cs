/*
 * Drives the game through its lobby after restarting it with a test-server player set up by each
 * test, then checks the dashboard's texts and animator flags, where the lobby camera stops, the
 * board tokens, the preview button and machine, the widgets and the popups the lobby asks for.
 * Scroll taps a dashboard button and reads the camera's x once it stops moving. PopupsAskedFor
 * collects popup requests from the popup event, from refusal log lines and from popup objects left
 * in the scene, then destroys every popup so the next step starts with an empty queue and no
 * modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using CYNOVIA.UI.TycoonMode;
using CYNOVIA.Utils;
using SyneMex.Events;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The lobby (world scene, slot machines, scrolling) and its dashboard, from the server's player.</summary>
	public class LobbyTests
	{
		/// <summary>
		/// Seconds in a day, used to place the slot preview's times one or more days around the
		/// test server's now.
		/// </summary>
		private const int DAY = 86400;

		/// <summary>
		/// The Animator on the object at a scene path, so tests can read the flags the UI sets on
		/// it (bAlert, bTimer, fBlend, the preview triggers).
		/// </summary>
		private static Animator Animator(string path)
		{
			return TheGame.Find(path).GetComponent<Animator>();
		}

		/// <summary>
		/// The lobby camera's x, which the scroll buttons move; a freshly started lobby sits at 10.
		/// </summary>
		private static float CameraX
		{
			get { return TheGame.Find("LobbyCamera").transform.position.x; }
		}

		/// <summary>Taps a dashboard button and runs frames until the camera stops.</summary>
		private static float Scroll(string button)
		{
			// Fails the test if no clickable button with this name is found.
			Assert.True(Host.GameHost.Click(button));
			float x;
			int frames = 0;
			// Samples x before each frame and compares it with x after it, so the loop ends on the
			// first frame that leaves the camera where it was; the 300-frame cap ends it if the
			// camera never settles. Example: moving from 10 to 20, frames carry x towards 20, and
			// the first frame that starts and ends at 20 returns 20.
			do
			{
				x = CameraX;
				EngineLoop.RunFrame();
			}
			while (x != CameraX && ++frames < 300);
			return x;
		}

		/// <summary>The popups the game asks for while the action and a second of frames run (shown, or refused when their data is missing), then closes those that opened.</summary>
		private static List<(string name, object[] args)> PopupsAskedFor(Action action)
		{
			// Each entry is a popup name with its arguments; the arguments are null for a refused
			// popup and for one found only as an object in the scene.
			var asked = new List<(string, object[])>();
			// The popup event's payload carries the popup name at index 0 and its argument array
			// at index 2, as these casts expect.
			Action<object[]> shown = p => asked.Add(((string)p[0], (object[])p[2]));
			// A popup that cannot be shown because its data is missing is known only from this log
			// line; the name is whatever follows the prefix.
			Application.LogCallback refused = (message, stack, type) =>
			{
				if (message.StartsWith("Could not display popup for "))
				{
					asked.Add((message.Substring("Could not display popup for ".Length), null));
				}
			};
			// Listening starts before the action so popups requested during it are caught; the
			// finally block unhooks both listeners even when the action throws, so later steps do
			// not write into this list.
			EventManager.StartListening(PopupManager.INITIALIZE_POPUP_EVENT, shown);
			Application.logMessageReceived += refused;
			try
			{
				action();
				// A predicate that is never true makes Until run frames for the full second,
				// giving popups requested a few frames late time to surface.
				TheGame.Until(() => false, 1);
			}
			finally
			{
				EventManager.StopListening(PopupManager.INITIALIZE_POPUP_EVENT, shown);
				Application.logMessageReceived -= refused;
			}
			foreach (Popup popup in EngineLoop.AllObjects.SelectMany(go => go.GetComponents<Popup>()))
			{
				// a reset drops the event's listeners: a popup shown during a restart is known by its own name
				string name = (string)typeof(Popup).GetField("_popupName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(popup);
				// A name already recorded from the event or the log is not added twice.
				if (!asked.Any(a => a.Item1 == name))
				{
					asked.Add((name, null));
				}
			}
			// Destroys every popup on each pass until the manager reports an empty queue and no
			// modal, failing the test if that does not happen in Until's time.
			Assert.True(TheGame.Until(() =>
			{
				foreach (Popup popup in EngineLoop.AllObjects.SelectMany(go => go.GetComponents<Popup>()).ToList())
				{
					Object.Destroy(popup.gameObject);
				}
				return PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown();
			}));
			return asked;
		}

		[Fact]
		public void TheDashboardShowsTheServersPlayerCountsCoinsUpAndTheLobbyScrolls()
		{
			// The returned state is the server's copy of the player, which later steps change
			// through Frames.Server by its id.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				p.Credits = 123456;
				p.Bucks = 42;
				p.Level = 3;
				p.Xp = 1500;
			});

			Assert.Equal("123,456", TheGame.Text("Dashboard/Currencies/Coins"));
			Assert.Equal("42", TheGame.Text("Dashboard/Currencies/Bucks"));
			Assert.Equal("3", TheGame.Text("Dashboard/LevelBar/Level"));
			Assert.Equal(0.5f, Animator("Dashboard/LevelBar").GetFloat("fBlend"));
			// Two matches the two income gifts the plain player's inbox holds, income_boardwalk
			// and income_parkplace, which the timer test below pushes into the future.
			Assert.Equal("2", TheGame.Text("Dashboard/CollectButton/Count"));
			Assert.True(Animator("Dashboard/CollectButton").GetBool("bAlert"));
			Assert.NotNull(TheGame.Find("Buildings/World01_Block05/World01_Block05_State0(Clone)"));

			// Changes the balance on the server only; the refresh then pulls it into the player
			// model.
			Frames.Server.Change(player.Id, p => p.Credits += 100000);
			ServerRefreshUtil.SendRefreshRequest("player");
			Assert.True(TheGame.Until(() => PlayerModel.Instance.credits == 223456));
			// A model update alone leaves the dashboard showing the old balance; the count-up
			// starts only with the updatecoins event below.
			Assert.Equal("123,456", TheGame.Text("Dashboard/Currencies/Coins"));
			EventManager.TriggerEvent("updatecoins");
			Assert.True(TheGame.Until(() => TheGame.Text("Dashboard/Currencies/Coins") != "123,456"));
			// Just after the count-up starts, the display shows a value between the two balances
			// rather than jumping straight to the new one, and the cancel button exists only while
			// the count runs.
			Assert.NotEqual("223,456", TheGame.Text("Dashboard/Currencies/Coins"));
			Assert.NotNull(TheGame.Find("Dashboard/CancelCountUpButton"));
			Assert.True(TheGame.Until(() => TheGame.Text("Dashboard/Currencies/Coins") == "223,456"));
			Assert.Null(TheGame.Find("Dashboard/CancelCountUpButton"));

			Assert.Equal(10f, CameraX);
			Assert.Equal(20f, Scroll("RightButton"));

			// Tapping Collect must ask for the gift center; its arguments can be null when it was
			// refused or found only in the scene, otherwise the first one is the income mode.
			List<(string name, object[] args)> asked = PopupsAskedFor(() => Assert.True(Host.GameHost.Click("CollectButton")));
			Assert.Equal("GiftCenterPopupData", asked[0].name);
			Assert.True(asked[0].args == null || GiftCenterMode.INCOME.Equals(asked[0].args[0]));
		}

		[Fact]
		public void ACoinCountUpPastSixteenMillionShowsOnlyTheBalancesItPasses()
		{
			// Above 2^24 (16,777,216) a float cannot hold every integer; near 50 million its step
			// is 4, so a balance interpolated as a float would show 50,000,000 or 50,000,004,
			// which the subset check below rejects.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Credits = 50000001);
			Frames.Server.Change(player.Id, p => p.Credits += 2);
			ServerRefreshUtil.SendRefreshRequest("player");
			Assert.True(TheGame.Until(() => PlayerModel.Instance.credits == 50000003));

			HashSet<string> shown = new HashSet<string>();
			EventManager.TriggerEvent("updatecoins");
			// Records the displayed balance on every frame until it reaches the final value and
			// the cancel button is gone, so every value shown in between is checked.
			Assert.True(TheGame.Until(() =>
			{
				shown.Add(TheGame.DashboardCoins);
				return TheGame.DashboardCoins == "50,000,003" && TheGame.Find("Dashboard/CancelCountUpButton") == null;
			}));
			Assert.Subset(new HashSet<string> { "50,000,001", "50,000,002", "50,000,003" }, shown);
		}

		[Fact]
		public void ScrollingMovesBetweenTheMachinesAndStopsAtTheEnds()
		{
			TheGame.RestartAsPlainPlayer();

			// Left at the first stop (10) leaves the camera there; the stops run 10, 20, 40, 80,
			// and Right at 80 stays at 80. The array elements are evaluated left to right, so the
			// taps happen in that order.
			Assert.Equal(10f, Scroll("LeftButton"));
			Assert.Equal(new[] { 20f, 40f, 80f, 80f }, new[] { Scroll("RightButton"), Scroll("RightButton"), Scroll("RightButton"), Scroll("RightButton") });
			Assert.Equal(new[] { 40f, 20f, 10f, 10f }, new[] { Scroll("LeftButton"), Scroll("LeftButton"), Scroll("LeftButton"), Scroll("LeftButton") });
		}

		[Fact]
		public void TokensStandOnTheTilesOfTheirLevelsAndAFriendOnThePlayersTileIsLeftOut()
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.Level = 2;
				// linked to a Facebook user of its own (not the stand-in's test user, whom the Facebook tests link)
				p.FacebookId = "100000000000077";
			});

			// At level 2 the player's token stands on Tile02, a friend on Tile03 is shown by name,
			// the friend whose tile is also Tile02 is left out, and Tile06 carries the tycoon
			// indicator.
			Assert.NotNull(TheGame.Find("Board/Tile02/Friend/PlayerToken(Clone)"));
			Assert.NotNull(TheGame.Find("Board/Tile03/Friend/Bob Example"));
			Assert.Null(TheGame.Find("Board/Tile02/Friend/Alice Example"));
			Assert.NotNull(TheGame.Find("Board/Tile06/Friend/TycoonMode_Indicator(Clone)"));
		}

		[Fact]
		public void TheIncomeButtonShowsTheTimeToTheNextCollectWhenNothingIsCollectable()
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				// Both incomes are pushed into the future so nothing is collectable; the timer
				// shows the nearer one, 9030 s, which is 2 h and 1830 s, that is 30.5 min, shown
				// as 2h 30m with the seconds dropped.
				p.Inbox.Single(g => g.Id == "income_boardwalk").AvailableAt = Frames.Now + 9030;
				p.Inbox.Single(g => g.Id == "income_parkplace").AvailableAt = Frames.Now + 20000;
			});

			Assert.True(Animator("Dashboard/CollectButton").GetBool("bTimer"));
			Assert.False(Animator("Dashboard/CollectButton").GetBool("bAlert"));
			Assert.Equal("2h 30m", TheGame.Text("Dashboard/CollectButton/Timer"));
		}

		[Theory]
		[InlineData("none", 0, "tOff", false, false, "tLocked", null)]
		[InlineData("comingSoon", 0, "tComingSoon", true, false, "tComingSoon", "PreviewSlotArrivingPopupData")]
		[InlineData("active", 0, "tActive", true, false, "tPreview", "PreviewSlotAvailablePopupData")]
		[InlineData("expiring", 0, "tActive", true, true, "tPreview", "PreviewSlotAvailablePopupData")]
		[InlineData("active", 5, "tLocked", false, false, "tLocked", null)]
		public void ThePreviewButtonAndMachineFollowThePreviewStateAndLevel(string state, int minPreviewLevel, string buttonTrigger, bool interactable, bool timer, string machineTrigger, string popup)
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.MinPreviewLevel = minPreviewLevel;
				double now = Frames.Now;
				// The three times for slot 3 bound its preview window: coming soon has only the
				// first in the past; active has the first two in the past and an end ten days
				// ahead; expiring ends in an hour, which brings up the timer whose text ends in
				// seconds. "none" adds no entry for slot 3.
				switch (state)
				{
					case "comingSoon": p.SlotPreviews[3] = new[] { now - DAY, now + DAY, now + 10 * DAY }; break;
					case "active": p.SlotPreviews[3] = new[] { now - 2 * DAY, now - DAY, now + 10 * DAY }; break;
					case "expiring": p.SlotPreviews[3] = new[] { now - 2 * DAY, now - DAY, now + 3600 }; break;
				}
			});

			Animator button = Animator("Dashboard/ComingSoonButton");
			Assert.True(button.GetBool(buttonTrigger));
			Assert.Equal(interactable, TheGame.Find("Dashboard/ComingSoonButton").GetComponent<UnityEngine.UI.Button>().interactable);
			Assert.Equal(timer, button.GetBool("bTimer"));
			Assert.Equal(timer, TheGame.Text("Dashboard/ComingSoonButton/Timer").EndsWith("s"));
			// Single fails unless exactly one machine view in the scene has SlotId 3.
			CYNOVIA.UI.Lobby.SlotMachineView machine = EngineLoop.AllObjects.Select(go => go.GetComponent<CYNOVIA.UI.Lobby.SlotMachineView>()).Single(m => m != null && m.SlotId == 3);
			Assert.True(machine.GetComponent<Animator>().GetBool(machineTrigger));
			// Only rows whose button is interactable tap it; the first popup asked for must be the
			// row's preview popup.
			if (popup != null)
			{
				Assert.Equal(popup, PopupsAskedFor(() => Host.GameHost.Click("ComingSoonButton")).First().name);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheWidgetsThatTheServerListsAndOffersSpawnOutsideTheFtue(bool ftue)
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.FtueEnabled = ftue;
				p.Level = 5;
				// starterPack is listed but StarterPackEnd is not set here; in the popups tests
				// the same widget spawns once that end time lies a day ahead.
				p.Widgets.AddRange(new[] { "starterPack", "tycoon" });
			});

			// Waits up to three seconds for the tycoon widget; in the FTUE rows the whole three
			// seconds pass and nothing spawns.
			bool spawned = TheGame.Until(() => Object.FindObjectOfType<TycoonTrophyWidgetView>() != null, 3);
			Assert.Equal(!ftue, spawned);
			Assert.Equal(!ftue, TheGame.Find("Dashboard/Widgets/Widget1") != null);
			Assert.Null(TheGame.Find("Dashboard/Widgets/Widget2"));
			Assert.Null(Object.FindObjectOfType<CYNOVIA.UI.Widget.StarterPackWidgetView>());
		}

		[Theory]
		[InlineData(true, false, true)]
		[InlineData(false, false, false)]
		[InlineData(true, true, false)]
		public void TheLobbyAsksForTheDailyBonusPopupWhenTheBonusIsAvailableOutsideTheFtue(bool available, bool ftue, bool asked)
		{
			// The restart itself runs inside PopupsAskedFor, so popups asked for while the lobby
			// starts are counted.
			List<(string name, object[] args)> popups = PopupsAskedFor(() => TheGame.RestartAsPlainPlayer(p =>
			{
				p.FtueEnabled = ftue;
				// A BonusNextTime of 0 makes the bonus available at once; a day ahead makes it
				// unavailable.
				p.BonusNextTime = available ? 0 : Frames.Now + DAY;
			}));

			Assert.Equal(asked, popups.Any(p => p.name == "DailyBonusPopupData"));
		}
	}
}
