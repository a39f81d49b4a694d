using System;
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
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
	/// <summary>Jobs 16, 17 and 18: the popup queue and promos, toasters, the error popup, rate us and the age gate.</summary>
	public class PopupsTests
	{
		private const int DAY = 86400;

		private static double Now
		{
			get { return Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds); }
		}

		/// <summary>A new player in a quiet lobby (out of the FTUE, with a token, no daily bonus due), set up further by the server.</summary>
		private static GameServer.PlayerState QuietPlayer(Action<GameServer.PlayerState> setup = null)
		{
			return TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.ActiveTokenId = 1;
				p.BonusNextTime = Now + DAY;
				setup?.Invoke(p);
			});
		}

		/// <summary>Waits until a popup of the type is open and has started its show animation (when a player can tap it).</summary>
		private static T Shown<T>() where T : Component
		{
			T popup = null;
			Assert.True(TheGame.Until(() => (popup = Object.FindObjectOfType<T>()) != null), typeof(T).Name + " did not show");
			Animator animator = popup.GetComponent<Animator>();
			Assert.True(TheGame.Until(() => animator == null || animator.GetBool("bShow")), typeof(T).Name + " did not play its show animation");
			return popup;
		}

		/// <summary>A player's tap on a button of the popup (the handler that the prefab wires).</summary>
		private static void Click(Component popup, string path)
		{
			popup.transform.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		private static void Closed(Component popup)
		{
			Assert.True(TheGame.Until(() => popup == null), popup.name + " did not close");
		}

		/// <summary>Picks the year in the age gate's list (the dropdown's wired value change) and taps Play.</summary>
		private static void PlayWithYear(AgeGatePopup gate, int yearsAgo)
		{
			TMP_Dropdown years = gate.transform.Find("Panel/Year").GetComponent<TMP_Dropdown>();
			years.value = years.options.FindIndex(o => o.text == (ServerTimeUtil.GetServerDateTime().Year - yearsAgo).ToString());
			Click(gate, "Panel/Play");
		}

		private static GameServer.ReceivedRequest[] Sent(string name, GameServer.PlayerState player)
		{
			return Frames.Server.Requests.Where(r => r.Name == name && r.Fields["playerId"] == player.Id.ToString()).ToArray();
		}

		[Fact]
		public void TwoPopupsQueuedBehindAModalShowByPriorityAndAUniqueOneAddedTwiceShowsOnce()
		{
			GameServer.PlayerState player = QuietPlayer();

			PopupManager.AddPopup("NewQuestPopupData", 0, 1, "The Bank");
			NewQuestPopup first = Shown<NewQuestPopup>();
			PopupManager.AddPopup("RateUsPopupData");
			PopupManager.AddPopup("AgeGatePopupData");
			PopupManager.AddPopup("RateUsPopupData");
			TheGame.Until(() => false, 0.5);

			Assert.True(PopupManager.IsModalShown());
			Assert.Single(Object.FindObjectsOfType(typeof(Modal)));
			Assert.Equal(3, PopupManager.GetPopupCount());
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			Assert.Null(Object.FindObjectOfType<AgeGatePopup>());

			Click(first, "Panel/Close");
			Closed(first);
			AgeGatePopup second = Shown<AgeGatePopup>();
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			PlayWithYear(second, 30);
			Closed(second);
			RateUsPopup third = Shown<RateUsPopup>();
			Click(third, "Panel/Close");
			Closed(third);
			TheGame.Until(() => false, 0.5);

			Assert.Equal("0", Sent("gaveFeedback", player).Single().Fields["stars"]);
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
			Assert.Equal(0, PopupManager.GetPopupCount());
			Assert.False(PopupManager.IsModalShown());
			Assert.Empty(Object.FindObjectsOfType(typeof(Modal)));
		}

		[Fact]
		public void TheEnterGamePromoTheServerListsShowsAndSendsViewPopup()
		{
			GameServer.PlayerState player = QuietPlayer(p =>
			{
				p.NewQuests.Add(JObject.FromObject(new { worldId = 1, newQuestAsset = "NewQuestPopupData", blockDisplayName = "The Bank" }));
				p.Popups.Add(JObject.FromObject(new { id = "promo_1", type = "newQuest", category = "newQuestsAvailable", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } } }));
			});

			NewQuestPopup popup = Shown<NewQuestPopup>();

			GameServer.ReceivedRequest view = Sent("viewPopup", player).Single();
			Assert.Equal("newQuest", view.Fields["type"]);
			Assert.Equal("promo_1", view.Fields["id"]);
			Assert.Equal("The Bank is ready to build!", popup.transform.Find("Panel/Flavor").GetComponent<TextMeshProUGUI>().text);
			Click(popup, "Panel/Close");
			Closed(popup);
		}

		[Fact]
		public void PromosShowOnePerTypeByPriorityWithinTheEventsLimitWhenAvailableAndTriggeredByTheEvent()
		{
			Func<string, string, long, string, int, JObject> promo = (id, type, availableTime, trigger, priority) => JObject.FromObject(new
			{
				id = id, type = type, category = "newQuestsAvailable", availableTime = availableTime, triggers = new[] { new { type = trigger, priority = priority } },
			});
			GameServer.PlayerState player = QuietPlayer(p =>
			{
				p.NewQuests.Add(JObject.FromObject(new { worldId = 1, newQuestAsset = "NewQuestPopupData", blockDisplayName = "The Bank" }));
				p.Popups.Add(promo("later", "q1", (long)Now + DAY, "enter_game", 0));
				p.Popups.Add(promo("lobbyOnly", "q2", 0, "returnToLobby", 0));
				p.Popups.Add(promo("second", "q3", 0, "enter_game", 5));
				p.Popups.Add(promo("sameType", "q3", 0, "enter_game", 0));
				p.Popups.Add(promo("first", "q4", 0, "enter_game", 1));
				p.Popups.Add(promo("overLimit", "q5", 0, "enter_game", 0));
			});

			for (int shown = 1; shown <= 2; shown++)
			{
				NewQuestPopup popup = Shown<NewQuestPopup>();
				Assert.Equal(shown, Sent("viewPopup", player).Length);
				Click(popup, "Panel/Close");
				Closed(popup);
			}
			TheGame.Until(() => false, 1);

			Assert.Equal(new[] { "first", "second" }, Sent("viewPopup", player).Select(r => r.Fields["id"]));
			Assert.Null(Object.FindObjectOfType<NewQuestPopup>());
		}

		[Fact]
		public void FocusWithoutInternetShowsTheToasterOneAtATimeUntilTheConnectionReturns()
		{
			TheGame.StartedInLobby();
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				EngineLoop.Broadcast("OnApplicationFocus", true);
				Toaster toaster = Shown<Toaster>();
				Application.RaiseLowMemory();
				TheGame.Until(() => false, 1);

				Assert.Single(Object.FindObjectsOfType(typeof(Toaster)));
				Assert.Equal("No internet connection.", toaster.GetComponentInChildren<TextMeshProUGUI>().text);
				Assert.True(ToasterManager.ContainsToaster("NoInternetToasterData"));
				Assert.True(ToasterManager.ContainsToaster("LowMemoryToasterData"));

				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				Closed(toaster);
				Toaster next = Shown<Toaster>();
				Assert.Equal("Your device is low on memory.", next.GetComponentInChildren<TextMeshProUGUI>().text);
				Closed(next);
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
			QuietPlayer();

			string[] bodies = new[] { NetworkReachability.ReachableViaLocalAreaNetwork, NetworkReachability.NotReachable }.Select(reachability =>
			{
				Application.internetReachability = reachability;
				try
				{
					Debug.LogError("Something broke in a test");
				}
				finally
				{
					Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				}
				GenericPopup popup = Shown<GenericPopup>();
				string body = popup.transform.Find("Panel/Title").GetComponent<TextMeshProUGUI>().text + ": " + popup.transform.Find("Panel/Body").GetComponent<TextMeshProUGUI>().text;
				// The error popup has no button (the player restarts the app): the test takes it away.
				Object.Destroy(popup.gameObject);
				Closed(popup);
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
			GameServer.PlayerState player = QuietPlayer(p => p.Spins = 50);
			long credits = PlayerModel.Instance.credits;

			ServerRefreshUtil.SendRefreshRequest("rating");
			RateUsPopup popup = Shown<RateUsPopup>();
			Assert.True(TheGame.Until(() => RateUsPopup.IsShowing));
			Assert.Equal("5,000 ", popup.transform.Find("Panel/Amount").GetComponent<TextMeshProUGUI>().text);
			Click(popup, "Panel/Star4");
			Assert.True(TheGame.Until(() => PlayerModel.Instance.credits == credits + 5000));
			Click(popup, "Panel/Ok");
			Closed(popup);

			Assert.Equal("4", Sent("gaveFeedback", player).Single().Fields["stars"]);
			Assert.False(RatingModel.Instance.rateUsPopupUp);
			Assert.False(RateUsPopup.IsShowing);
		}

		[Fact]
		public void WhenTheServerCallsForTheOSRatingRateUsNowAndTheLaterAnswerOpenTheStorePage()
		{
			GameServer.PlayerState player = QuietPlayer(p =>
			{
				p.Spins = 50;
				p.OfferOSRate = true;
			});
			int opened = Application.OpenedUrls.Count;

			ServerRefreshUtil.SendRefreshRequest("rating");
			RateUsPopup popup = Shown<RateUsPopup>();
			Click(popup, "Panel/Star5");
			TheGame.Until(() => false, 0.5);
			Click(popup, "Panel/RateNow");
			Closed(popup);
			Assert.Single(Application.OpenedUrls.Skip(opened));
			Assert.Empty(Sent("apiOffered", player));

			ServerRefreshUtil.SendRefreshRequest("rating");
			Assert.True(TheGame.Until(() => Sent("apiOffered", player).Length == 1));
			Assert.Equal(new[] { "market://details?id=com.nordavo.monopolyslots", "market://details?id=com.nordavo.monopolyslots" }, Application.OpenedUrls.Skip(opened));

			ServerRefreshUtil.SendRefreshRequest("rating");
			TheGame.Until(() => false, 1);
			Assert.Single(Sent("apiOffered", player));
			Assert.Null(Object.FindObjectOfType<RateUsPopup>());
		}

		[Fact]
		public void AtTheAgeGateTwoYoungYearsLockItAndAnOldEnoughYearPasses()
		{
			TheGame.StartedInLobby();
			Frames.Server.AgeGateCountries = new[] { "GB" };
			Frames.Server.ClientIpAddress = "81.2.69.160";
			try
			{
				TheGame.RaiseReset();
				AgeGatePopup gate = Shown<AgeGatePopup>();
				TextMeshProUGUI message = gate.transform.Find("Panel/Error").GetComponent<TextMeshProUGUI>();
				PlayWithYear(gate, 12);
				Assert.True(gate.GetComponent<Animator>().GetBool("bShowText"));
				Assert.Equal("You are not old enough to play MONOPOLY Slots.", message.text);
				Assert.False(Settings.HasKey("ageGateLocked"));
				PlayWithYear(gate, 10);
				TheGame.Until(() => false, 1);

				Assert.Equal("You have been locked out of the app, please try again later.", message.text);
				Assert.InRange(Settings.GetFloat("ageGateLocked", 0) - ServerTimeUtil.serverTimeNow(), 4 * 3600 - 300, 4 * 3600 + 300);
				Assert.False(gate.transform.Find("Panel/Year").GetComponent<TMP_Dropdown>().interactable);
				Assert.False(gate.transform.Find("Panel/Play").GetComponent<Button>().interactable);
				Assert.False(TheGame.InLobby);

				Settings.DeleteKey("ageGateLocked");
				TheGame.RaiseReset();
				Closed(gate);
				gate = Shown<AgeGatePopup>();
				PlayWithYear(gate, 13);
				TheGame.StartedInLobby();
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
