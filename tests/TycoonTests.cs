/*
 * Drives tycoon mode end to end against an in-process game server. Every test restarts as a plain
 * player whose server state is set in a callback, then steps the client by clicks and frame waits.
 * It checks shown text, animator parameters and server-side state. Helpers find the lobby
 * indicator, close popups through their buttons and turn leaderboard rows into "rank name
 * trophies" strings, so lists compare as sequences. Season-end tests follow the popups in order:
 * finished, then top finishers, then the prize popup, which the second-place player gets and the
 * fourth-place one does not.
 */
using System;
using System.Linq;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using CYNOVIA.UI.TycoonMode;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// Tycoon mode: the lobby's indicator and the dashboard's trophy widget of the server's season, the hub's rewards and
	/// leaderboard, the intro, and the season's end through the server's rewards to the finished and top-finisher popups.
	/// </summary>
	public class TycoonTests
	{
		/// <summary>A new player out of the FTUE with a token, at the unlock level unless set otherwise, the server's tycoon widget listed.</summary>
		private static GameServer.PlayerState TycoonPlayer(Action<GameServer.PlayerState> setup = null)
		{
			return TheGame.RestartAsPlainPlayer(p =>
			{
				// Level 5 is the unlock level: the test at level 4 gets the tutorial and the one
				// at level 6 gets the intro.
				p.Level = 5;
				p.Widgets.Add("tycoon");
				// The setup runs after these defaults, so a test can override Level or clear
				// Widgets.
				setup?.Invoke(p);
			});
		}

		/// <summary>Clicks the popup's button once it has shown (its animator's bShow), then runs frames until it has closed.</summary>
		private static void CloseWith(Component popup, string path)
		{
			TheGame.ShowAnimationStarted(popup);
			TheGame.Click(popup, path);
			TheGame.Closed(popup);
		}

		private static GameObject Indicator()
		{
			// Returns the last active match in EngineLoop.AllObjects, or null when none is active,
			// which the widget-leaves test rules out with NotNull.
			return EngineLoop.AllObjects.LastOrDefault(go => go.activeInHierarchy && go.name == "TycoonMode_Indicator(Clone)");
		}

		private static bool Active(Component root, string path)
		{
			// Find returns null for a wrong path, so a bad path fails the test with a
			// NullReferenceException instead of reading as inactive.
			return root.transform.Find(path).gameObject.activeInHierarchy;
		}

		private static void CloseHub(TycoonHubPopup hub)
		{
			CloseWith(hub, "Panel/Close");
			// Waits for the popup manager's count to reach zero, so the next step starts with no
			// popup open.
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0));
		}

		/// <summary>The shown leaderboard rows under the root, top to bottom: rank, name and trophies of each.</summary>
		private static string[] Rows(Component root)
		{
			// Rows whose Contents child is inactive are skipped. Ordering by negative local y puts
			// the highest row first, because y grows upward: rows at 0, -100 and -200 come out in
			// that order.
			return root.GetComponentsInChildren<LeaderboardItemView>().Where(i => i.transform.Find("Contents").gameObject.activeSelf)
				.OrderBy(i => -i.transform.localPosition.y).Select(Row).ToArray();
		}

		private static string Docked(TycoonHubPopup hub, string which)
		{
			// The path ends in "DockedTop" or "DockedBottom". An inactive docked row gives null,
			// which lets Assert.Null check that one is hidden.
			Component item = hub.transform.Find("Panel/Leaderboard/Docked" + which);
			return item.gameObject.activeInHierarchy ? Row(item) : null;
		}

		/// <summary>A leaderboard row's rank, name and trophies.</summary>
		private static string Row(Component item)
		{
			// Yields strings such as "2 Guest (me) 10", the form that every expected row in these
			// tests uses.
			return TheGame.Text(item, "Contents/Rank") + " " + TheGame.Text(item, "Contents/Name") + " " + TheGame.Text(item, "Contents/Trophies");
		}

		[Fact]
		public void TheServersSeasonShowsTheIndicatorAndTheWidgetWhoseHubShowsTheTiersAndTheLeaderboard()
		{
			GameServer.PlayerState player = TycoonPlayer(p => p.Trophies = 40);

			// The indicator sits two levels below the lobby tile named Tile06.
			Assert.Equal("Tile06", Indicator().transform.parent.parent.name);
			TycoonTrophyWidgetView widget = TheGame.Shown<TycoonTrophyWidgetView>();
			Assert.Equal("40", TheGame.Text(widget, "Trophies"));

			Assert.True(Host.GameHost.Click("tycoonWidget(Clone)"));
			TycoonHubPopup hub = TheGame.ShownWithItsAnimation<TycoonHubPopup>();
			Assert.Equal("Rewards", TheGame.Text(hub, "Panel/Title"));
			// The tier thresholds are 3, 10 and 25. At 40 trophies the player is past all three,
			// and the arrow is on Tier3.
			Assert.Equal(new[] { "3", "10", "25" }, new[] { 1, 2, 3 }.Select(t => TheGame.Text(hub, "Panel/Rewards/Tiers/Tier" + t + "/Trophies")));
			Assert.True(Active(hub, "Panel/Rewards/Tiers/Tier3/Arrow"));
			Assert.Equal("10", TheGame.Text(hub, "Panel/Rewards/TierRewards/Reward1/Amount"));
			Assert.False(Active(hub, "Panel/Rewards/Locked"));

			TheGame.Click(hub, "Panel/Tabs/Leaderboard");
			TycoonModeTopPlayerDataModel[] top = TycoonModeLeaderboardModel.Instance.topPlayers;
			Assert.Contains(top, t => t.playerId == player.Id);
			// Builds the first four expected rows from the model. Each rank is index plus one, and
			// the player's own name reads "Guest (me)". For example, a player second with 40
			// trophies gives "2 Guest (me) 40".
			string[] expected = top.Take(4).Select((t, i) => (i + 1) + " " + (t.playerId == player.Id ? "Guest (me)" : t.playerName) + " " + t.trophyCount).ToArray();
			Transform list = hub.transform.Find("Panel/Leaderboard/List/Rows");
			// Until retries while the rows fill in after the tab switch. On failure the message
			// lists the rows actually shown.
			Assert.True(TheGame.Until(() => Rows(list).Take(4).SequenceEqual(expected)), string.Join(", ", Rows(list)));
			// Single also fails unless exactly one row belongs to the player, and that row's
			// animator must be marked selected.
			Assert.True(list.GetComponentsInChildren<LeaderboardItemView>().Single(i => i.Player != null && i.Player.playerId == player.Id).GetComponent<Animator>().GetBool("bSelected"));
			Assert.Equal("Top Tycoons", TheGame.Text(hub, "Panel/Title"));
			Assert.Equal("500,000", TheGame.Text(hub, "Panel/Leaderboard/Prizes/First/Amount"));
			CloseHub(hub);
		}

		[Fact]
		public void BelowTheUnlockLevelTheIndicatorShowsTheTutorialAndNoWidgetSpawns()
		{
			TycoonPlayer(p => p.Level = 4);
			// The indicator's Icon is active below the unlock level; at level 6 it is inactive.
			Assert.True(Indicator().transform.Find("Icon").gameObject.activeSelf);

			Assert.True(Host.GameHost.Click("TycoonMode_Indicator(Clone)"));
			GenericTutorialPopup tutorial = TheGame.Shown<GenericTutorialPopup>();
			Assert.True(TheGame.Until(() => TheGame.Text(tutorial, "Panel/Text") == "Tycoon Mode unlocks at level 5."));
			Assert.Null(Object.FindObjectOfType<TycoonTrophyWidgetView>());
			Assert.Null(Object.FindObjectOfType<TycoonIntroPopup>());
			// Presses and releases the mouse on each try until the destroyed popup compares equal
			// to null through Unity's overloaded equality.
			Assert.True(TheGame.Until(() =>
			{
				Input.SimulateMouseButton(0, true);
				Input.SimulateMouseButton(0, false);
				return tutorial == null;
			}), "the tutorial did not close");
		}

		[Fact]
		public void TheIntroPagesThroughItsFourPagesAndItsPrizePayoutsOpenTheHubOnTheBaseTiersRewards()
		{
			TycoonPlayer(p => p.Level = 6);
			Assert.False(Indicator().transform.Find("Icon").gameObject.activeSelf);

			Assert.True(Host.GameHost.Click("TycoonMode_Indicator(Clone)"));
			TycoonIntroPopup intro = TheGame.ShownWithItsAnimation<TycoonIntroPopup>();
			Assert.False(Active(intro, "Panel/Left"));
			// The asserts after four clicks check that the page stops at nPage 3, the last of four
			// zero-based pages, with Right and Skip hidden there.
			for (int i = 0; i < 4; i++)
			{
				TheGame.Click(intro, "Panel/Right");
			}
			Assert.Equal(3, intro.GetComponent<Animator>().GetInteger("nPage"));
			// Only the fourth dot has bPageDot set.
			Assert.Equal(new[] { false, false, false, true }, new[] { 1, 2, 3, 4 }.Select(d => intro.transform.Find("Panel/Dots/Dot" + d).GetComponent<Animator>().GetBool("bPageDot")));
			Assert.False(Active(intro, "Panel/Right") || Active(intro, "Panel/Skip"));
			TheGame.Click(intro, "Panel/Left");
			Assert.Equal(2, intro.GetComponent<Animator>().GetInteger("nPage"));
			Assert.True(Active(intro, "Panel/Right") && Active(intro, "Panel/Skip") && Active(intro, "Panel/Left"));

			TheGame.Click(intro, "Panel/PrizePayouts");
			// The intro is destroyed before the hub is shown.
			Assert.True(TheGame.Until(() => intro == null));
			TycoonHubPopup hub = TheGame.ShownWithItsAnimation<TycoonHubPopup>();
			Assert.True(Active(hub, "Panel/Rewards"));
			// With no trophies the hub shows the base tier text, every tier's arrow, no Reward1
			// and an empty progress slider.
			Assert.True(Active(hub, "Panel/Rewards/TierRewards/BaseTierText"));
			Assert.True(new[] { 1, 2, 3 }.All(t => Active(hub, "Panel/Rewards/Tiers/Tier" + t + "/Arrow")));
			Assert.False(Active(hub, "Panel/Rewards/TierRewards/Reward1"));
			Assert.Equal(0f, hub.transform.Find("Panel/Rewards/Progress").GetComponent<Slider>().value);

			// Selecting Tier3 shows its reward of 10 and leaves the arrow on that tier alone.
			TheGame.Click(hub, "Panel/Rewards/Tiers/Tier3");
			Assert.Equal("10", TheGame.Text(hub, "Panel/Rewards/TierRewards/Reward1/Amount"));
			Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(t => Active(hub, "Panel/Rewards/Tiers/Tier" + t + "/Arrow")));
			CloseHub(hub);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheIntroPromoPopsTheIntroOnlyWhileTheServerSaysItMayAndItsViewIsCounted(bool seen)
		{
			GameServer.PlayerState player = TycoonPlayer(p =>
			{
				// Widgets is cleared, so no tycoon widget is listed for this player.
				p.Widgets.Clear();
				p.TycoonIntroSeen = seen;
				// A promo popup with availableTime 0 and an enter_game trigger.
				p.Popups.Add(JObject.FromObject(new { id = "promo_intro", type = "tycoonSeasonIntro", category = "tycoonSeasonIntro", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } } }));
			});

			// The popup view is sent exactly once in both cases, whether or not the intro is then
			// shown.
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "viewPopup") == 1));
			if (seen)
			{
				// Until with a limit of 1 is expected to run out, so no intro appears.
				Assert.False(TheGame.Until(() => Object.FindObjectOfType<TycoonIntroPopup>() != null, 1));
				return;
			}
			TycoonIntroPopup intro = TheGame.Shown<TycoonIntroPopup>();
			// Showing the intro requests the leaderboard once, and the server's state then marks
			// the intro as seen.
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "tycoonLeaderboard") == 1));
			Assert.True(player.TycoonIntroSeen);
			CloseWith(intro, "Panel/Close");
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		public void ThePlayersOwnRowIsDockedWhenItIsBelowTheShownRowsOrNotOnTheLeaderboard(int trophies)
		{
			GameServer.PlayerState player = TycoonPlayer(p => p.Trophies = trophies);
			Assert.True(TheGame.Until(() => Host.GameHost.Click("tycoonWidget(Clone)")));
			TycoonHubPopup hub = TheGame.ShownWithItsAnimation<TycoonHubPopup>();
			TheGame.Click(hub, "Panel/Tabs/Leaderboard");

			int rank = Array.FindIndex(TycoonModeLeaderboardModel.Instance.topPlayers, t => t.playerId == player.Id) + 1;
			// With 0 trophies the player is off the leaderboard, and the docked row reads "---
			// Guest <id> 0". With 1 trophy it takes the model's rank and "Guest (me)"; a player
			// ranked 11th gives "11 Guest (me) 1".
			string expected = trophies == 0 ? "--- Guest " + player.Id + " 0" : rank + " Guest (me) 1";
			// Ties the two cases to the model: 0 trophies must give no index, so FindIndex's -1
			// plus one is 0.
			Assert.Equal(trophies == 0, rank == 0);
			Assert.True(TheGame.Until(() => Docked(hub, "Bottom") == expected), Docked(hub, "Bottom"));
			Assert.Null(Docked(hub, "Top"));
			CloseHub(hub);
		}

		[Fact]
		public void AtTheSeasonsEndTheServersRewardsShowInTheFinishedPopupAndATopThreePlayerGetsThePrize()
		{
			GameServer.PlayerState player = TycoonPlayer(p =>
			{
				p.Trophies = 10;
				Frames.Server.EndSeason(8);
			});
			long credits = player.Credits;
			TheGame.Shown<TycoonTrophyWidgetView>();

			// the widget's season timer runs out: the server's refresh pays the season, its model opens the finished popup
			TycoonSeasonFinishedPopup finished = TheGame.ShownWithItsAnimation<TycoonSeasonFinishedPopup>(15);
			Assert.Equal("You finished the season in Silver with 10 trophies!", TheGame.Text(finished, "Panel/Subtitle"));
			Assert.Equal("100,000", TheGame.Text(finished, "Panel/Rewards/Reward1/Amount"));
			Assert.False(Active(finished, "Panel/Rewards/Reward2"));
			// Credits rise by both the Silver reward of 100,000 and the second-place prize of
			// 250,000 before either popup is claimed.
			Assert.Equal(credits + 100000 + 250000, player.Credits);
			CloseWith(finished, "Panel/Claim");

			TycoonTopFinishersPopup top = TheGame.Shown<TycoonTopFinishersPopup>();
			// The player's 10 trophies sit between 12 and 8, so the player is second. Panel/Player
			// stays hidden because the player is already among the shown rows.
			Assert.True(TheGame.Until(() => Rows(top).SequenceEqual(new[] { "1 Rich Uncle 12", "2 Guest (me) 10", "3 Banker Bob 8" })), string.Join(", ", Rows(top)));
			Assert.Equal("250,000", TheGame.Text(top, "Panel/Rewards/Reward1/Amount"));
			Assert.False(Active(top, "Panel/Player"));
			CloseWith(top, "Panel/Continue");

			TycoonTopFinisherPrizePopup prize = TheGame.ShownWithItsAnimation<TycoonTopFinisherPrizePopup>();
			Assert.Equal("2nd Place!", TheGame.Text(prize, "Panel/Place"));
			Assert.Equal("250,000", TheGame.Text(prize, "Panel/Reward/Amount"));
			CloseWith(prize, "Panel/Collect");
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0));
			// After the last popup a season is active again, with the trophy count back at 0.
			Assert.True(TycoonModeModel.Instance.SeasonActive);
			Assert.Equal(0, TycoonModeModel.Instance.trophyCount);
		}
		[Fact]
		public void APlayerBackAfterTheSeasonEndedGetsTheEndPromoAndOutsideTheTopThreeSeesTheirRankButNoPrize()
		{
			GameServer.PlayerState player = TycoonPlayer(p =>
			{
				p.SeasonId = 0;
				p.Trophies = 3;
			});

			// The finished popup is expected right after the restart, with the server's trophies
			// already reset to 0.
			TycoonSeasonFinishedPopup finished = TheGame.ShownWithItsAnimation<TycoonSeasonFinishedPopup>();
			// 3 trophies reaches the 3-trophy threshold, giving Bronze and its reward of 25,000.
			Assert.Equal("You finished the season in Bronze with 3 trophies!", TheGame.Text(finished, "Panel/Subtitle"));
			Assert.Equal("25,000", TheGame.Text(finished, "Panel/Rewards/Reward1/Amount"));
			Assert.Equal(0, player.Trophies);
			CloseWith(finished, "Panel/Claim");

			TycoonTopFinishersPopup top = TheGame.Shown<TycoonTopFinishersPopup>();
			Component zone = top.transform.Find("Panel/Player");
			// The player's fourth place shows in the Player zone. Lucky Lou ranks third with the
			// same 3 trophies.
			Assert.True(TheGame.Until(() => Rows(zone).SequenceEqual(new[] { "4 Guest (me) 3" })), string.Join(", ", Rows(zone)));
			Assert.Equal(new[] { "1 Rich Uncle 12", "2 Banker Bob 8", "3 Lucky Lou 3" }, Rows(top.transform.Find("Panel/Top")));
			// Outside the top three the rewards are hidden, and no prize popup follows Continue.
			Assert.False(Active(top, "Panel/Rewards"));
			CloseWith(top, "Panel/Continue");
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0));
			Assert.Null(Object.FindObjectOfType<TycoonTopFinisherPrizePopup>());
			// The seasonEnded flag is cleared once the flow finishes.
			Assert.False(TycoonModeSeasonRewardModel.Instance.seasonEnded);
		}

		[Fact]
		public void AtTheSeasonsEndAPlayerWithoutATierGetsNoPopupAndTheWidgetLeaves()
		{
			GameServer.PlayerState player = TycoonPlayer(p => Frames.Server.EndSeason(8));
			string season = TycoonModeModel.Instance.season.id;
			TheGame.Shown<TycoonTrophyWidgetView>();

			// The season's end is detected by a change of season id, within the same limit of 15
			// the finished-popup test uses.
			Assert.True(TheGame.Until(() => TycoonModeModel.Instance.season.id != season, 15), "the season did not end");
			// The reward model still receives three top players even though no popup is shown.
			Assert.Equal(3, TycoonModeSeasonRewardModel.Instance.topPlayers.Length);
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<TycoonTrophyWidgetView>() == null));
			Assert.Null(Object.FindObjectOfType<TycoonSeasonFinishedPopup>());
			Assert.False(TycoonModeSeasonRewardModel.Instance.seasonEnded);
			// The widget goes away, but the lobby indicator stays.
			Assert.NotNull(Indicator());
		}

		/// <summary>
		/// In a slot the dashboard's trophy widget comes with a spin's answer (its store list); a spin that earns a trophy shows
		/// it on the widget, and one that moves the player into a new tier opens the tier-changed popup, whose leaderboard
		/// button opens the hub.
		/// </summary>
		[Fact]
		public void ASlotSpinThatEarnsATrophyIntoANewTierShowsItOnTheWidgetAndTheTierChangedPopupOpensTheHub()
		{
			GameServer.PlayerState player = TycoonPlayer(p =>
			{
				p.Trophies = 2;
				p.TycoonXp = 10000;
				// One NextWins entry is queued per spin; the test spins twice.
				p.NextWins.Enqueue(0);
				p.NextWins.Enqueue(0);
			});
			TheGame.TapPlay(1);
			TheGame.SlotLoaded();
			Assert.True(Host.GameHost.Click("Spin"));
			TycoonTrophyWidgetView widget = TheGame.Shown<TycoonTrophyWidgetView>();
			Assert.NotNull(TheGame.Find("Dashboard/Widgets/Widget1/tycoonWidget(Clone)"));
			Assert.Equal("2", TheGame.Text(widget, "Trophies"));
			// The first spin keeps the player at 2 trophies, so no tier-changed popup appears.
			Assert.Null(Object.FindObjectOfType<TierChangedPopup>());

			// Between spins the server's TycoonXp is moved to 100 below 20000. The next spin then
			// brings the trophy count to 3, which the asserts tie to the Bronze tier.
			Frames.Server.Change(player.Id, p => p.TycoonXp = 20000 - 100);
			Assert.True(Host.GameHost.Click("Spin"));
			TierChangedPopup changed = TheGame.ShownWithItsAnimation<TierChangedPopup>();
			// After the tier change the widget's Reward text reads 1,000.
			Assert.Equal("1,000", TheGame.Text(widget, "Reward"));
			Assert.True(TheGame.Until(() => TheGame.Text(widget, "Trophies") == "3"));
			Assert.Equal("Bronze", TycoonModeModel.Instance.currentTier.name);
			Assert.Equal("3", TheGame.Text(changed, "Panel/Trophies"));
			Assert.StartsWith("Season ends in ", TheGame.Text(changed, "Panel/SeasonTime"));

			CloseWith(changed, "Panel/Leaderboard");
			TycoonHubPopup hub = TheGame.ShownWithItsAnimation<TycoonHubPopup>();
			Assert.True(Active(hub, "Panel/Rewards"));
			CloseHub(hub);
			// Leaves the slot and ends back in the lobby.
			TheGame.HomeToTheLobby();
		}
	}
}
