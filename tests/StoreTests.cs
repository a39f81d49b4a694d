/*
 * Tests the stores and purchases against the shared game and Frames.Server. Helpers open the coin
 * store, buy its second item and read the failure popup; each test starts with
 * RestartAsPlainPlayer, whose setup seeds widgets, offer end times or server-sent popups, then
 * drives a listing or purchase and calls AssertLobbyFree so no popup, paused queue or input
 * blocker carries over to the next test. The purchase outcome is chosen before the buy through
 * GoogleIAB.SetNextPurchaseSucceeds or SetNextPurchaseUnanswered, and verification is judged by
 * the count of verifyPayment requests the server received.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using Newtonsoft.Json.Linq;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The stores that the server lists (dashboard buy button, promo, offer widgets) and purchases through
	/// <c>Purchasing</c> over the Google billing stand-in, which answers unpaid unless a test pays one purchase.
	/// </summary>
	public class StoreTests
	{
		/// <summary>
		/// Seconds in a day, for offer end times.
		/// </summary>
		private const int DAY = 86400;

		/// <summary>Calls the handlers of the button of the name under the root.</summary>
		private static void Click(Component root, string name)
		{
			// Single throws when no button or more than one carries the name, so the name must be
			// unique under the root.
			root.GetComponentsInChildren<Button>().Single(b => b.name == name).onClick.Invoke();
		}

		private static string[] Texts(Component root)
		{
			// By Unity's default only active text components are collected.
			return root.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
		}

		/// <summary>Nothing left open or blocked: no popup, the queue running, no dashboard input blocker.</summary>
		private static void AssertLobbyFree()
		{
			Assert.True(TheGame.Until(() => PopupManager.GetPopupCount() == 0 && !PopupManager.IsModalShown(), 5));
			Assert.False(PopupManager.PausePopupQueue);
			// A leftover blocker would keep later taps from reaching the dashboard.
			Assert.DoesNotContain(EngineLoop.AllObjects, go => go.name.StartsWith("InputBlocker"));
		}

		/// <summary>Opens the coin store from the dashboard; it has shown once its items have their icons.</summary>
		private static SixItemPopup CoinStore()
		{
			Assert.True(Host.GameHost.Click("BuyCoinsButton"));
			SixItemPopup store = TheGame.Shown<SixItemPopup>(5);
			// The store counts as shown only once all six items have an icon sprite named coins_…
			Assert.True(TheGame.Until(() => store.GetComponentsInChildren<StoreItem>().Select(i => i.transform.Find("Icon").GetComponent<Image>().sprite)
				.Count(s => s != null && s.name.StartsWith("coins_")) == 6));
			return store;
		}

		/// <summary>Buys the coin store's second item ($4.99).</summary>
		private static void BuyFromTheCoinStore()
		{
			// Index 1 is the second item, whose product is coins_499.
			Click(CoinStore().GetComponentsInChildren<StoreItem>()[1], "BuyItemButton");
			// The processing popup must appear before any outcome.
			TheGame.Shown<PurchaseProcessingPopup>(5);
		}

		private static GenericPopup PurchaseFailedPopup()
		{
			GenericPopup failed = TheGame.Shown<GenericPopup>(5);
			Assert.Equal("Purchase Failed", TheGame.Text(failed, "Panel/Title"));
			return failed;
		}

		[Fact]
		public void APurchaseThatTheTestPaysIsVerifiedOnceAndShowsTheServersRewards()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			// Counted first, since verifications from earlier tests stay in the server's requests.
			int verified = TheGame.Count("verifyPayment");

			GoogleIAB.SetNextPurchaseSucceeds();
			BuyFromTheCoinStore();

			PurchaseSuccessfulPopup success = TheGame.Shown<PurchaseSuccessfulPopup>(5);
			Assert.Null(Object.FindObjectOfType<SixItemPopup>());
			Assert.Null(Object.FindObjectOfType<PurchaseProcessingPopup>());
			GameServer.ReceivedRequest verify = Frames.Server.Requests.Last(r => r.Name == "verifyPayment");
			Assert.Equal(verified + 1, TheGame.Count("verifyPayment"));
			Assert.Equal("com.nordavo.monopolyslots.coins_499", verify.Fields["productId"]);
			Assert.Equal("store_buy_coins_offer_1", verify.Fields["offerId"]);
			Assert.Equal(player.Id.ToString(), verify.Fields["playerId"]);
			Assert.True(TheGame.Until(() => success.transform.Find("Panel/Coins").gameObject.activeSelf));
			Assert.Equal("110,000", TheGame.Text(success, "Panel/Coins"));
			Assert.Equal(2, PurchaseRewardModel.Instance.status);
			// 100,000 plus the 110,000 bought gives 210,000.
			Assert.Equal(210000, PlayerModel.Instance.credits);

			Click(success, "CollectButton");
			AssertLobbyFree();
			// the collected coins fly to the dashboard, which counts up to the server's credits
			Assert.True(TheGame.Until(() => TheGame.DashboardCoins == "210,000"));
			Assert.Equal(210000, player.Credits);
			Assert.Equal(1, player.Purchases);
			// consumed: the next start has no purchase left to verify
			TheGame.Restart();
			// Still one more than at the start: nothing was verified again on the restart.
			Assert.Equal(verified + 1, TheGame.Count("verifyPayment"));
		}

		[Fact]
		public void APaidStarterPackShowsEachOfTheServersRewards()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p =>
			{
				// An end a day ahead keeps the starter pack live for the whole test.
				p.StarterPackEnd = Frames.Now + DAY;
				p.Widgets.Add("starterPack");
			});

			// Until retries the click because the widget appears some frames after the lobby.
			Assert.True(TheGame.Until(() => Host.GameHost.Click("starterPackWidget(Clone)")));
			StarterPackPopup store = TheGame.Shown<StarterPackPopup>(5);
			Assert.True(TheGame.Until(() => TheGame.Text(store, "Panel/Price") == "4.99 USD"));
			GoogleIAB.SetNextPurchaseSucceeds();
			Click(store, "OfferClaimButton");

			PurchaseSuccessfulPopup success = TheGame.Shown<PurchaseSuccessfulPopup>(5);
			Assert.True(TheGame.Until(() => success.transform.Find("Panel/Item2").gameObject.activeSelf));
			// The expected texts keep the trailing space the popup writes after each amount.
			Assert.Equal(new[] { "500,000 ", "25 " }, new[] { "Panel/Item1/Text", "Panel/Item2/Text" }.Select(path => TheGame.Text(success, path)));
			Assert.False(success.transform.Find("Panel/Coins").gameObject.activeSelf);
			Click(success, "CollectItemsButton");
			AssertLobbyFree();
			// 500,000 added to the plain player's 100,000 gives 600,000.
			Assert.Equal((600000L, 35), (player.Credits, player.Bucks));
			Assert.Equal(35, PlayerModel.Instance.MonopolyBucks);
		}

		[Fact]
		public void APurchaseFromARunEndsUnpaidWithThePurchaseFailedPopup()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			int verified = TheGame.Count("verifyPayment");

			// No purchase was paid, so the billing answer ends unpaid.
			BuyFromTheCoinStore();

			GenericPopup failed = PurchaseFailedPopup();
			Assert.Contains("Billing Unavailable", TheGame.Text(failed, "Panel/Body"));
			Assert.Null(Object.FindObjectOfType<PurchaseProcessingPopup>());
			Click(failed, "Yes");
			AssertLobbyFree();
			// No verification and unchanged credits on both sides show nothing was granted.
			Assert.Equal(verified, TheGame.Count("verifyPayment"));
			Assert.Equal(100000, player.Credits);
			Assert.Equal(100000, PlayerModel.Instance.credits);
		}

		[Fact]
		public void TheProcessingPopupsTimeoutEndsAPurchaseThatNeverAnswers()
		{
			TheGame.RestartAsPlainPlayer();
			int verified = TheGame.Count("verifyPayment");

			GoogleIAB.SetNextPurchaseUnanswered();
			BuyFromTheCoinStore();

			float shown = Time.time;
			float frameTime = EngineLoop.FrameTime;
			// With half-second frames the 61 seconds pass in about 122 frames; the finally block
			// restores the frame time for the tests that follow.
			EngineLoop.FrameTime = 0.5f;
			try
			{
				Assert.True(TheGame.Until(() => Time.time - shown > 61));
				// The popup must still be up past 61 seconds, then close on its own within 10.
				Assert.NotNull(Object.FindObjectOfType<PurchaseProcessingPopup>());
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<PurchaseProcessingPopup>() == null, 10));
			}
			finally
			{
				EngineLoop.FrameTime = frameTime;
			}

			GenericPopup failed = PurchaseFailedPopup();
			Assert.Equal("The purchase timed out.", TheGame.Text(failed, "Panel/Body"));
			Click(failed, "Yes");
			AssertLobbyFree();
			Assert.Equal(verified, TheGame.Count("verifyPayment"));
		}

		[Fact]
		public void ATapOnARowOfTheOutOfCoinsStoreBuysTheItemThatTheRowShows()
		{
			// An out-of-coins store popup with an enter_game trigger, sent by the server, opens
			// the store without a click.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Popups.Add(JObject.FromObject(new
			{
				id = "promo_ooc", type = "out_of_coins", category = "store", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } }
			})));
			ThreeItemPopup store = TheGame.ShownWithItsAnimation<ThreeItemPopup>(5);
			Transform row = null;
			// The row is found by its "$4.99" cost rather than by position, assigned inside the
			// condition once it exists.
			Assert.True(TheGame.Until(() => (row = store.transform.Find("Panel").Cast<Transform>().FirstOrDefault(r => r.Find("Cost") != null && TheGame.Text(r, "Cost") == "$4.99")) != null));
			Assert.Equal("110,000", TheGame.Text(row, "Coins"));

			GoogleIAB.SetNextPurchaseSucceeds();
			row.GetComponentInChildren<Button>().onClick.Invoke();

			PurchaseSuccessfulPopup success = TheGame.Shown<PurchaseSuccessfulPopup>(5);
			// Single also asserts that exactly one verification was sent for this player.
			Assert.Equal("com.nordavo.monopolyslots.coins_499", TheGame.Requests("verifyPayment", player).Single().Fields["productId"]);
			Assert.True(TheGame.Until(() => success.transform.Find("Panel/Coins").gameObject.activeSelf));
			Assert.Equal("110,000", TheGame.Text(success, "Panel/Coins"));
			Click(success, "CollectButton");
			AssertLobbyFree();
		}

		[Theory]
		[InlineData("buy_coins", 6)]
		[InlineData("out_of_coins", 3)]
		[InlineData("starter_pack", 1)]
		[InlineData("hot_offer", 1)]
		public void EachStoreTypeListsTheServersItemsAndPrices(string type, int count)
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				// Both offers are live for a day, so every store type can be opened whichever case
				// runs.
				p.StarterPackEnd = p.HotOfferEnd = Frames.Now + DAY;
				p.Widgets.AddRange(new[] { "starterPack", "hotOffer" });
				if (type == "out_of_coins")
				{
					p.Popups.Add(JObject.FromObject(new { id = "promo_ooc", type = type, category = "store", availableTime = 0, triggers = new[] { new { type = "enter_game", priority = 1 } } }));
				}
			});

			BaseStorePopup store;
			string close;
			switch (type)
			{
				case "buy_coins":
					store = CoinStore();
					close = "StoreCloseButton";
					break;
				case "out_of_coins":
					store = TheGame.Shown<ThreeItemPopup>(5);
					close = "StoreCloseButton";
					break;
				case "starter_pack":
					Assert.True(TheGame.Until(() => Host.GameHost.Click("starterPackWidget(Clone)")));
					store = TheGame.Shown<StarterPackPopup>(5);
					close = "OfferCloseButton";
					break;
				default:
					Assert.True(TheGame.Until(() => Host.GameHost.Click("hotOfferWidget(Clone)")));
					store = TheGame.Shown<OneItemPopup>(5);
					close = "OfferDismissButton";
					break;
			}

			// The server's item list is compared with the screen: each price and each reward's
			// minimum must appear in some text.
			StoreItemDataModel[] items = StoreListModel.Instance.GetStoreByType(type).items;
			Assert.Equal(count, items.Length);
			foreach (StoreItemDataModel item in items)
			{
				// "0.00" renders e.g. 4.99 as "4.99" and 10 as "10.00"; matching by Contains
				// accepts a currency sign or suffix such as "4.99 USD".
				string price = item.cost.ToString("0.00");
				Assert.True(TheGame.Until(() => Texts(store).Any(t => t.Contains(price))), price + " is not listed");
				foreach (PackagePossibilitiesDataModel reward in item.displayPossibilities)
				{
					// "#,#0" renders e.g. 110000 as "110,000".
					Assert.Contains(Texts(store), t => t.Contains(reward.min.ToString("#,#0")));
				}
			}

			Click(store, close);
			AssertLobbyFree();
		}

		[Theory]
		[InlineData("starterPack")]
		[InlineData("hotOffer")]
		public void TheOfferWidgetsAndPopupsCountDownToTheirExpiredState(string widget)
		{
			TheGame.RestartAsPlainPlayer(p =>
			{
				// Offers ending 6 seconds ahead let the timers run out within the test.
				p.StarterPackEnd = p.HotOfferEnd = Frames.Now + 6;
				p.Widgets.Add(widget);
			});

			GameObject view = null;
			Assert.True(TheGame.Until(() => (view = EngineLoop.AllObjects.LastOrDefault(go => go.activeInHierarchy && go.name == widget + "Widget(Clone)")) != null));
			// The pattern accepts "01s" to "06s", the last seconds before the end.
			Assert.True(TheGame.Until(() => Regex.IsMatch(TheGame.Text(view.transform, "Timer"), "^0[1-6]s$")));
			Assert.True(Host.GameHost.Click(widget + "Widget(Clone)"));

			if (widget == "starterPack")
			{
				StarterPackPopup popup = TheGame.Shown<StarterPackPopup>(5);
				Assert.True(TheGame.Until(() => Regex.IsMatch(TheGame.Text(popup, "Panel/Timer/Text"), "^0[1-6]s$")));
				Assert.True(TheGame.Until(() => TheGame.Text(popup, "Panel/Timer/Text") == "EXPIRED", 10));
				// After expiry the card shows its expired mark and the claim button is hidden.
				Assert.True(popup.transform.Find("Panel/Pack2/Card1/Expired").gameObject.activeSelf);
				Assert.False(popup.transform.Find("Panel/OfferClaimButton").gameObject.activeSelf);
				Click(popup, "OfferOkButton");
			}
			else
			{
				OneItemPopup popup = TheGame.Shown<OneItemPopup>(5);
				Assert.True(TheGame.Until(() => Regex.IsMatch(TheGame.Text(popup, "Panel/Timer/Expiration"), "^Ends in 0[1-6]s$")));
				Assert.True(TheGame.Until(() => TheGame.Text(popup, "Panel/Timer/Expiration") == "Expired", 10));
				Assert.Equal("OK", TheGame.Text(popup, "Panel/OfferClaimButton/Text"));
				Assert.Equal("Offer Ended.", TheGame.Text(popup, "Panel/Cost"));
				Click(popup, "OfferDismissButton");
			}

			AssertLobbyFree();
			// the widget ran out with its timer and left the dashboard
			Assert.True(TheGame.Until(() => view == null));
		}
	}
}
