/*
 * Tests the popup manager's queue and modal, the promos the server lists and the viewPopup
 * requests they send, the toaster queue, the error popup, the rating flow and the age gate, each
 * after a start or restart with a server player set up by the test. Popups are awaited with
 * TheGame.ShownWithItsAnimation, closed with pointer clicks followed by TheGame.Closed, and the
 * server's received requests are checked afterwards. PlayWithYear drives the age gate's year
 * dropdown and Play button, and the age gate test changes the test server's settings and restores
 * them in a finally block.
 */
using System;
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.ToasterManagement;
using CYNOVIA.UI;
using CYNOVIA.Utils;
using Newtonsoft.Json.Linq;
using SyneMex.ServerComs.Utils;
using SyneMex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The popup queue and promos, toasters, the error popup, rate us and the age gate.</summary>
	public class PopupsTests
	{
		private const int DAY = 86400;

		/// <summary>Picks the year in the age gate's list (the dropdown's wired value change) and taps Play.</summary>
		private static void PlayWithYear(AgeGatePopup gate, int yearsAgo)
		{
			// Chooses the option whose text is the server's current year minus yearsAgo; with a
			// server year of Y and 30 years ago, that is the option reading Y-30.
			TMP_Dropdown years = gate.transform.Find("Panel/Year").GetComponent<TMP_Dropdown>();
			years.value = years.options.FindIndex(o => o.text == (ServerTimeUtil.GetServerDateTime().Year - yearsAgo).ToString());
			TheGame.PointerClick(gate, "Panel/Play");
		}

		[Fact]
		public void TwoPopupsQueuedBehindAModalShowByPriorityAndAUniqueOneAddedTwiceShowsOnce()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();

			// The first popup is shown as the modal; everything added after it waits in the queue.
			PopupManager.AddPopup("NewQuestPopupData", 0, 1, "The Bank");
			NewQuestPopup first = TheGame.ShownWithItsAnimation<NewQuestPopup>();
			PopupManager.AddPopup("RateUsPopupData");
			PopupManager.AddPopup("AgeGatePopupData");
			PopupManager.AddPopup("RateUsPopupData");
			// Half a second of frames gives the queue the chance to show something it should not.
			TheGame.Until(() => false, 0.5);

			Assert.True(PopupManager.IsModalShown());
			Assert.Single(Object.FindObjectsOfType(typeof(Modal)));
			// Three is the shown popup plus the age gate and one rate us, since the second rate us
			// is not queued again.
			Assert.Equal(3, PopupManager.GetPopupCount());
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			Assert.Null(Object.FindObjectOfType<AgeGatePopup>());

			TheGame.PointerClick(first, "Panel/Close");
			TheGame.Closed(first);
			// The age gate shows before rate us although it was queued after it.
			AgeGatePopup second = TheGame.ShownWithItsAnimation<AgeGatePopup>();
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			// Thirty years ago is old enough, so Play passes the gate and closes it.
			PlayWithYear(second, 30);
			TheGame.Closed(second);
			RateUsPopup third = TheGame.ShownWithItsAnimation<RateUsPopup>();
			TheGame.PointerClick(third, "Panel/Close");
			TheGame.Closed(third);
			TheGame.Until(() => false, 0.5);

			// Closing rate us without picking a star sends gaveFeedback with 0 stars.
			Assert.Equal("0", TheGame.Requests("gaveFeedback", player).Single().Fields["stars"]);
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			Assert.Equal(0, PopupManager.GetPopupCount());
			Assert.False(PopupManager.IsModalShown());
			Assert.Empty(Object.FindObjectsOfType(typeof(Modal)));
		}

		[Fact]
		public void TheEnterGamePromoTheServerListsShowsAndSendsViewPopup()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				// The new-quest entry gives the promo its content, and its block name fills the
				// flavor text checked below.
				p.NewQuests.Add(JObject.FromObject(new { worldId = 1, newQuestAsset = "NewQuestPopupData", blockDisplayName = "The Bank" }));
				// An enter_game trigger makes the promo show when the game starts, with
				// availableTime 0 meaning it is already available.
				p.Popups.Add(JObject.FromObject(new { id = "promo_1", type = "newQuest", category = "newQuestsAvailable", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } } }));
			});

			NewQuestPopup popup = TheGame.ShownWithItsAnimation<NewQuestPopup>();

			GameServer.ReceivedRequest view = TheGame.Requests("viewPopup", player).Single();
			Assert.Equal("newQuest", view.Fields["type"]);
			Assert.Equal("promo_1", view.Fields["id"]);
			Assert.Equal("The Bank is ready to build!", TheGame.Text(popup, "Panel/Flavor"));
			TheGame.PointerClick(popup, "Panel/Close");
			TheGame.Closed(popup);
		}

		[Fact]
		public void ANewQuestPromoWithNoNewQuestsLetsTheOfferWidgetsSpawn()
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				p.StarterPackEnd = Frames.Now + DAY;
				p.Widgets.Add("starterPack");
				// The same promo type with no new quests behind it must not block the starter pack
				// widget.
				p.Popups.Add(JObject.FromObject(new { id = "promo_1", type = "newQuest", category = "newQuestsAvailable", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } } }));
			});

			// Keeps trying to click the widget for up to ten seconds, until it has spawned.
			Assert.True(TheGame.Until(() => Host.GameHost.Click("starterPackWidget(Clone)"), 10));
			StarterPackPopup offer = TheGame.Shown<StarterPackPopup>(5);
			TheGame.TapUntilClosed(offer, "Panel/OfferCloseButton");
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown(), 5));
		}

		[Fact]
		public void PromosShowOnePerTypeByPriorityWithinTheEventsLimitWhenAvailableAndTriggeredByTheEvent()
		{
			Func<string, string, long, string, int, JObject> promo = (id, type, availableTime, trigger, priority) => JObject.FromObject(new
			{
				id = id, type = type, category = "newQuestsAvailable", availableTime = availableTime, triggers = new[] { new { type = trigger, priority = priority } },
			});
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				p.NewQuests.Add(JObject.FromObject(new { worldId = 1, newQuestAsset = "NewQuestPopupData", blockDisplayName = "The Bank" }));
				// The test expects only "first" and "second" to be viewed: "later" is a day from
				// being available, "lobbyOnly" has another trigger, "sameType" shares q3 with
				// "second", and "overLimit" is left out once two have shown.
				p.Popups.Add(promo("later", "q1", Frames.Now + DAY, "enter_game", 0));
				p.Popups.Add(promo("lobbyOnly", "q2", 0, "returnToLobby", 0));
				p.Popups.Add(promo("second", "q3", 0, "enter_game", 5));
				p.Popups.Add(promo("sameType", "q3", 0, "enter_game", 0));
				p.Popups.Add(promo("first", "q4", 0, "enter_game", 1));
				p.Popups.Add(promo("overLimit", "q5", 0, "enter_game", 0));
			});

			for (int shown = 1; shown <= 2; shown++)
			{
				NewQuestPopup popup = TheGame.ShownWithItsAnimation<NewQuestPopup>();
				// The viewPopup count must match the number shown so far, so each promo is
				// reported once as it shows.
				Assert.Equal(shown, TheGame.Requests("viewPopup", player).Length);
				TheGame.PointerClick(popup, "Panel/Close");
				TheGame.Closed(popup);
			}
			// A further second gives a third promo the chance to appear.
			TheGame.Until(() => false, 1);

			Assert.Equal(new[] { "first", "second" }, TheGame.Requests("viewPopup", player).Select(r => r.Fields["id"]));
			Assert.Null(Object.FindObjectOfType<NewQuestPopup>());
		}

		[Fact]
		public void FocusWithoutInternetShowsTheToasterOneAtATimeUntilTheConnectionReturns()
		{
			TheGame.StartedInLobby();
			// Set before the focus event so the game sees no connection; the finally block
			// restores it for later tests.
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				EngineLoop.Broadcast("OnApplicationFocus", true);
				Toaster toaster = TheGame.ShownWithItsAnimation<Toaster>();
				// Low memory queues a second toaster behind the one already shown.
				Application.RaiseLowMemory();
				TheGame.Until(() => false, 1);

				// Only one toaster is on screen, while the manager holds both.
				Assert.Single(Object.FindObjectsOfType(typeof(Toaster)));
				Assert.Equal("No internet connection.", toaster.GetComponentInChildren<TextMeshProUGUI>().text);
				Assert.True(ToasterManager.ContainsToaster("NoInternetToasterData"));
				Assert.True(ToasterManager.ContainsToaster("LowMemoryToasterData"));

				// The connection comes back before the first toaster is closed, so the no-internet
				// toaster is no longer queued once the low-memory one has closed.
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				TheGame.Closed(toaster);
				Toaster next = TheGame.ShownWithItsAnimation<Toaster>();
				Assert.Equal("Your device is low on memory.", next.GetComponentInChildren<TextMeshProUGUI>().text);
				TheGame.Closed(next);
				Assert.False(ToasterManager.ContainsToaster("NoInternetToasterData"));
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
		}

		[Fact]
		public void AnErrorLogShowsTheErrorPopupSayingWhetherTheInternetIsDown()
		{
			TheGame.RestartAsPlainPlayer();

			// Select runs lazily, so ToArray logs one error at a time, in this order; reachability
			// is set only while the error is logged and restored before the popup is awaited.
			string[] bodies = new[] { NetworkReachability.ReachableViaLocalAreaNetwork, NetworkReachability.NotReachable }.Select(reachability =>
			{
				Application.internetReachability = reachability;
				try
				{
					// The popup's text depends on the reachability at the time of this log call.
					Debug.LogError("Something broke in a test");
				}
				finally
				{
					Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				}
				GenericPopup popup = TheGame.ShownWithItsAnimation<GenericPopup>();
				string body = TheGame.Text(popup, "Panel/Title") + ": " + TheGame.Text(popup, "Panel/Body");
				// The error popup has no button (the player restarts the app): the test takes it away.
				Object.Destroy(popup.gameObject);
				TheGame.Closed(popup);
				return body;
			}).ToArray();

			Assert.Equal(new[]
			{
				"ERROR: Uh oh. Something went wrong. Our Engineers are looking into it.\nPlease Restart the App.",
				"ERROR: Uh oh. There is no internet connection.",
			}, bodies);
			Assert.False(PopupManager.IsModalShown());
		}

		[Fact]
		public void ARatingAnswerWithShowFeedbackOpensRateUsAndAStarSendsGaveFeedback()
		{
			// With Spins at 50, the rating refresh shows rate us.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Spins = 50);
			long credits = PlayerModel.Instance.credits;

			ServerRefreshUtil.SendRefreshRequest("rating");
			RateUsPopup popup = TheGame.ShownWithItsAnimation<RateUsPopup>();
			Assert.True(TheGame.Until(() => RateUsPopup.IsShowing));
			// The amount text ends with a space.
			Assert.Equal("5,000 ", TheGame.Text(popup, "Panel/Amount"));
			// Four stars pay 5000 coins into the player model.
			TheGame.PointerClick(popup, "Panel/Star4");
			Assert.True(TheGame.Until(() => PlayerModel.Instance.credits == credits + 5000));
			TheGame.PointerClick(popup, "Panel/Ok");
			TheGame.Closed(popup);

			Assert.Equal("4", TheGame.Requests("gaveFeedback", player).Single().Fields["stars"]);
			Assert.False(RatingModel.Instance.rateUsPopupUp);
			Assert.False(RateUsPopup.IsShowing);
		}

		[Fact]
		public void TheSpinThatMakesTheRatingDueOpensRateUsInTheSlotAndAStarSendsGaveFeedback()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				// 49 spins plus this slot spin make 50, which brings up rate us while the game is
				// still in the slot.
				p.Spins = 49;
				p.NextWins.Enqueue(0);
			});
			TheGame.TapPlay(1);
			TheGame.SlotLoaded();

			Assert.True(Host.GameHost.Click("Spin"));
			RateUsPopup popup = TheGame.ShownWithItsAnimation<RateUsPopup>();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			TheGame.PointerClick(popup, "Panel/Star4");
			// Waits until exactly one gaveFeedback request has reached the server.
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "gaveFeedback") == 1));
			Assert.Equal("4", TheGame.Requests("gaveFeedback", player).Single().Fields["stars"]);
			TheGame.PointerClick(popup, "Panel/Ok");
			TheGame.Closed(popup);

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void WhenTheServerCallsForTheOSRatingRateUsNowAndTheLaterAnswerOpenTheStorePage()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				p.Spins = 50;
				// With this flag, rate us offers Rate Now after the fifth star.
				p.OfferOSRate = true;
			});
			int opened = Application.OpenedUrls.Count;

			ServerRefreshUtil.SendRefreshRequest("rating");
			RateUsPopup popup = TheGame.ShownWithItsAnimation<RateUsPopup>();
			TheGame.PointerClick(popup, "Panel/Star5");
			TheGame.Until(() => false, 0.5);
			// Rate Now opens a single URL and sends no apiOffered.
			TheGame.PointerClick(popup, "Panel/RateNow");
			TheGame.Closed(popup);
			Assert.Single(Application.OpenedUrls.Skip(opened));
			Assert.Empty(TheGame.Requests("apiOffered", player));

			// The next rating refresh sends apiOffered once and opens the same URL again without
			// showing rate us.
			ServerRefreshUtil.SendRefreshRequest("rating");
			Assert.True(TheGame.Until(() => TheGame.Requests("apiOffered", player).Length == 1));
			Assert.Equal(new[] { "market://details?id=com.nordavo.monopolyslots", "market://details?id=com.nordavo.monopolyslots" }, Application.OpenedUrls.Skip(opened));

			// A third refresh sends nothing more and shows no popup.
			ServerRefreshUtil.SendRefreshRequest("rating");
			TheGame.Until(() => false, 1);
			Assert.Single(TheGame.Requests("apiOffered", player));
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
		}

		[Fact]
		public void AtTheAgeGateTwoYoungYearsLockItAndAnOldEnoughYearPasses()
		{
			TheGame.StartedInLobby();
			// The server gates the player's country, looked up from this client address; the
			// finally block restores both settings and removes the lock so later tests start
			// ungated.
			Frames.Server.AgeGateCountries = new[] { "GB" };
			Frames.Server.ClientIpAddress = "81.2.69.160";
			try
			{
				// A reset makes the game start again under these server settings, which brings up
				// the gate.
				TheGame.RaiseReset();
				AgeGatePopup gate = TheGame.ShownWithItsAnimation<AgeGatePopup>();
				TextMeshProUGUI message = gate.transform.Find("Panel/Error").GetComponent<TextMeshProUGUI>();
				// Twelve years ago is too young: the error shows but nothing is locked yet.
				PlayWithYear(gate, 12);
				Assert.True(gate.GetComponent<Animator>().GetBool("bShowText"));
				Assert.Equal("You are not old enough to play MONOPOLY Slots.", message.text);
				Assert.False(Settings.HasKey("ageGateLocked"));
				// A second too-young year locks the gate.
				PlayWithYear(gate, 10);
				TheGame.Until(() => false, 1);

				Assert.Equal("You have been locked out of the app, please try again later.", message.text);
				// The lock stores its end time under ageGateLocked, about four hours (14400 s,
				// within 300 s) past server time.
				Assert.InRange(Settings.GetFloat("ageGateLocked", 0) - ServerTimeUtil.serverTimeNow(), 4 * 3600 - 300, 4 * 3600 + 300);
				Assert.False(gate.transform.Find("Panel/Year").GetComponent<TMP_Dropdown>().interactable);
				Assert.False(gate.transform.Find("Panel/Play").GetComponent<Button>().interactable);
				Assert.False(TheGame.InLobby);

				// With the lock removed, a reset brings up a new gate, where thirteen years ago
				// passes.
				Settings.DeleteKey("ageGateLocked");
				TheGame.RaiseReset();
				TheGame.Closed(gate);
				gate = TheGame.ShownWithItsAnimation<AgeGatePopup>();
				PlayWithYear(gate, 13);
				TheGame.StartedInLobby();
				// The gate has been destroyed, which Unity's equality reports as null.
				Assert.True(gate == null);
			}
			finally
			{
				Settings.DeleteKey("ageGateLocked");
				Frames.Server.AgeGateCountries = new string[0];
				Frames.Server.ClientIpAddress = "127.0.0.1";
			}
		}
	}
}
