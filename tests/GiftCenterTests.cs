/*
 * Covers the gift center, opened from the dashboard's Gift, Collect and Invite buttons, with its
 * mailbox seeded on the server per test. The Player helpers restart as a plain player whose inbox
 * keeps its two income rows but holds only the given gifts. Tests tap rows and buttons, then check
 * the mailboxClaim, giftSend and invite requests, the client models and the server's player state.
 * Facebook tests start logged in through FacebookPlayer and always end in BackToGuest, so the next
 * test begins as a logged-out guest.
 */
using System;
using System.Linq;
using CYNOVIA.Mail;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using CYNOVIA.Utils;
using Facebook.Unity;
using SyneMex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The gift center that the dashboard's gift, collect and invite buttons open (the server's mailbox as gift and
	/// income rows, collects batched into <c>mailboxClaim</c>, the daily cap on player gifts, income cooldowns, invites), and
	/// gifts sent to friends from the lobby's friend tokens.
	/// </summary>
	public class GiftCenterTests
	{
		/// <summary>
		/// Seconds in a day; a gift stays claimable for 7 × 86400 = 604,800 s.
		/// </summary>
		private const int DAY = 86400;
		private const string ALICE = "100000000000002", BOB = "100000000000003";

		/// <summary>
		/// Defaults give a System crm gift of 10,000 CHIPS, available now, whose row text is its id
		/// followed by " for you".
		/// </summary>
		private static GameServer.Gift Gift(string id, string subType = "crm", string sender = "System", string reward = "CHIPS", long amount = 10000)
		{
			return new GameServer.Gift { Id = id, SubType = subType, Sender = sender, Reward = reward, Amount = amount, Message = id + " for you", AvailableAt = Frames.Now, ExpiresAt = Frames.Now + 7 * DAY };
		}

		/// <summary>A new player in the lobby (no FTUE, a token, no daily bonus due) whose mailbox holds the given gifts besides the two income rows.</summary>
		private static GameServer.PlayerState Player(params GameServer.Gift[] gifts)
		{
			// No setup beyond the inbox.
			return Player(p => { }, gifts);
		}

		private static GameServer.PlayerState Player(Action<GameServer.PlayerState> setup, params GameServer.Gift[] gifts)
		{
			return TheGame.RestartAsPlainPlayer(p =>
			{
				// Removes only entries of type "gift", which keeps the income rows such as
				// income_boardwalk and income_parkplace in place.
				p.Inbox.RemoveAll(g => g.Type == "gift");
				p.Inbox.AddRange(gifts);
				// Runs after the gifts are added, so a setup may also change them.
				setup(p);
			});
		}

		/// <summary>A new player linked to the Facebook stand-in's test user (logged in through it at start-up), set up as <see cref="Player"/>.</summary>
		private static GameServer.PlayerState FacebookPlayer(params GameServer.Gift[] gifts)
		{
			TheGame.StartedInLobby();
			// Unlinking first lets the Facebook test user link to the new player made below, which
			// the FacebookId check confirms.
			TheGame.UnlinkTheFacebookTestUser();
			// Sets the saved login method to Facebook, so the restart logs in through FB and not
			// as a guest.
			Settings.SetInt(LoginMethodUtil.LOGIN_METHOD_PREF, (int)LoginMethodUtil.LoginMethod.Facebook);
			GameServer.PlayerState player = Player(gifts);
			Assert.True(FB.IsLoggedIn);
			Assert.Equal(FB.TestUserId, player.FacebookId);
			return player;
		}

		private static void BackToGuest()
		{
			TheGame.LogOutOfFacebook();
			// Restarts as a plain player with no extra gifts, now logged out of Facebook.
			Player();
		}

		/// <summary>Taps a dashboard button and waits for the gift center to have opened.</summary>
		private static GiftCenterPopup Open(string dashboardButton)
		{
			Assert.True(Host.GameHost.Click(dashboardButton));
			GiftCenterPopup popup = TheGame.Shown<GiftCenterPopup>();
			// The condition never holds, so this runs frames for half a second to let the rows
			// settle.
			TheGame.Until(() => false, 0.5);
			return popup;
		}

		private static void Close(Component popup)
		{
			TheGame.Click(popup, "Panel/Close");
			// Also waits for the popup queue to empty, so a popup queued behind this one can't
			// open during the next step.
			Assert.True(TheGame.Until(() => popup == null && PopupManager.GetPopupCount() == 0));
		}

		/// <summary>The gift rows that show an item, by gift id.</summary>
		private static string[] GiftRows(GiftCenterPopup popup)
		{
			// Rows whose item is inactive hold no gift and are left out.
			return popup.GetComponentsInChildren<GiftCenterGiftView>().Where(v => v.enableItem.activeSelf).Select(v => v.GetMessage().id).ToArray();
		}

		private static GiftCenterGiftView GiftRow(GiftCenterPopup popup, string id)
		{
			return popup.GetComponentsInChildren<GiftCenterGiftView>().Single(v => v.enableItem.activeSelf && v.GetMessage().id == id);
		}

		private static GiftCenterIncomeView IncomeRow(GiftCenterPopup popup, string id)
		{
			// Income views with no message are skipped before their id is read.
			return popup.GetComponentsInChildren<GiftCenterIncomeView>().Single(v => v.GetMessage() != null && v.GetMessage().id == id);
		}

		/// <summary>The names on the invite rows that show a friend.</summary>
		private static string[] InviteNames(GiftCenterPopup popup)
		{
			return popup.GetComponentsInChildren<GiftCenterInviteView>().Where(v => v.enableContent.activeSelf).Select(v => v.friendNameLabel.text).ToArray();
		}

		/// <summary>The <c>claimIds</c> of the player's <c>mailboxClaim</c> requests, oldest first.</summary>
		private static string[] Claims(GameServer.PlayerState player)
		{
			// Each entry is one request's claimIds field, which may batch several ids.
			return TheGame.Requests("mailboxClaim", player).Select(r => r.Fields["claimIds"]).ToArray();
		}

		[Fact]
		public void TheServersMailboxShowsAsRowsAndCollectingOneThenAllReachesTheServerWhichEmptiesThem()
		{
			// A 10,000 CHIPS gift and a 5 MONOPOLY_BUCKS gift besides the income rows.
			GameServer.PlayerState player = Player(Gift("gift_welcome"), Gift("gift_bucks", reward: "MONOPOLY_BUCKS", amount: 5));

			GiftCenterPopup popup = Open("GiftButton");

			Assert.True(popup.giftsPanel.activeSelf);
			Assert.False(popup.incomePanel.activeSelf);
			Assert.True(TheGame.Until(() => GiftRows(popup).SequenceEqual(new[] { "gift_welcome", "gift_bucks" })));
			Assert.Equal("gift_welcome for you", GiftRow(popup, "gift_welcome").msgText.text);
			// The reward text carries a trailing space.
			Assert.Equal("+10,000 ", GiftRow(popup, "gift_welcome").rewardAmount.text);
			Assert.True(popup.bottomButton.interactable);

			// one row: sent alone once the 2 s batch is up, and the server's answer leaves it out
			TheGame.Click(GiftRow(popup, "gift_welcome"), "Item/Claim");
			// Waits past the batching for the single claim to be sent.
			Assert.True(TheGame.Until(() => Claims(player).Length == 1));
			Assert.Equal(new[] { "gift_welcome" }, Claims(player));
			Assert.True(TheGame.Until(() => MailboxListModel.Instance.Gifts.Select(g => g.id).SequenceEqual(new[] { "gift_bucks" })));
			Assert.True(TheGame.Until(() => GiftRows(popup).SequenceEqual(new[] { "gift_bucks" })));

			// claim all: the rest, the server's rewards in the reward panel, and no rows left
			TheGame.Click(popup, "Panel/ClaimAll");
			Assert.True(TheGame.Until(() => Claims(player).Length == 2));
			// The second claim holds only gift_bucks, as gift_welcome was already claimed.
			Assert.Equal("gift_bucks", Claims(player)[1]);
			Assert.True(TheGame.Until(() => popup.rewardPanel1.activeSelf));
			Assert.Equal("5 ", popup.rewardAmount1.text);
			Assert.True(TheGame.Until(() => GiftRows(popup).Length == 0 && popup.noGiftsPanel.activeSelf));
			Assert.Empty(MailboxListModel.Instance.Gifts);
			// 110,000 is gift_welcome's 10,000 on top of the starting credits, and the 5 bucks of
			// gift_bucks bring the player to 15.
			Assert.Equal(110000, PlayerModel.Instance.credits);
			Assert.Equal(15, PlayerModel.Instance.MonopolyBucks);

			// the income tab lists the server's income rows
			TheGame.Click(popup, "Panel/IncomeTab");
			Assert.True(popup.incomePanel.activeSelf);
			Assert.Equal("Your Boardwalk income is ready!", TheGame.Text(IncomeRow(popup, "income_boardwalk"), "Main/Description"));
			Close(popup);
		}

		[Fact]
		public void AnIncomeRowCollectedShowsItsTimerAndTheServerKeepsItOnCooldown()
		{
			GameServer.PlayerState player = Player();

			// The Collect button opens the center on the income tab, not the gift tab.
			GiftCenterPopup popup = Open("CollectButton");

			Assert.True(popup.incomePanel.activeSelf);
			GiftCenterIncomeView row = IncomeRow(popup, "income_boardwalk");
			Button claim = row.transform.Find("Main/Claim").GetComponent<Button>();
			Assert.True(claim.interactable);
			Assert.False(row.transform.Find("Main/Waiting").gameObject.activeSelf);

			// Invokes the claim handler directly on the income row.
			claim.onClick.Invoke();

			// The row changes at once, before the server answers: claim disabled and the timer
			// shown.
			Assert.False(claim.interactable);
			Assert.True(row.transform.Find("Main/Waiting").gameObject.activeSelf);
			Assert.Equal("3h 59m", TheGame.Text(row, "Main/Waiting/Timer"));
			Assert.True(IncomeRow(popup, "income_parkplace").transform.Find("Main/Claim").GetComponent<Button>().interactable);
			Assert.True(TheGame.Until(() => Claims(player).Length == 1));
			Assert.Equal(new[] { "income_boardwalk" }, Claims(player));
			// 102,500 is the boardwalk income's 2,500 on top of the starting 100,000.
			Assert.True(TheGame.Until(() => !MailboxListModel.Instance.GetGiftById("income_boardwalk").AvailableToClaim && PlayerModel.Instance.credits == 102500));
			Assert.Equal("3h 59m", TheGame.Text(IncomeRow(popup, "income_boardwalk"), "Main/Waiting/Timer"));
			// The server puts the row back 4 × 3600 = 14,400 s from now, with up to 5 s allowed
			// for time since the claim; the timer's 3h 59m reflects that.
			Assert.InRange(player.Inbox.Single(g => g.Id == "income_boardwalk").AvailableAt, Frames.Now + 4 * 3600 - 5, Frames.Now + 4 * 3600);
			// Only the park place income is left to collect.
			Assert.Equal(1, GiftCenter.CollectableRevenueCount());
			Close(popup);
		}

		[Fact]
		public void APlayerGiftPastTheServersDailyCapCannotBeCollected()
		{
			GameServer.PlayerState player = Player(p =>
			{
				p.Today = DateTime.UtcNow.ToString("yyyy-MM-dd");
				// 20 player gifts already accepted today equals the daily cap of 20 the model
				// reports, so no player gift can be collected.
				p.GiftsAcceptedToday = 20;
			}, Gift("gift_from_alice", "gift", ALICE, amount: 1000), Gift("gift_welcome"));

			GiftCenterPopup popup = Open("GiftButton");

			Assert.True(TheGame.Until(() => GiftRows(popup).Length == 2));
			Assert.Equal(20, GiftingModel.Instance.giftsMaxDaily);
			Assert.False(GiftCenter.CanCollectGifts);
			// Claim-all is disabled and so is the capped row, but a System gift is not a player
			// gift and stays claimable.
			Assert.False(popup.bottomButton.interactable);
			Assert.True(GiftRow(popup, "gift_welcome").claimButton.interactable);
			GiftCenterGiftView capped = GiftRow(popup, "gift_from_alice");
			Assert.False(capped.claimButton.interactable);

			// Calls the disabled button's handler directly to show that even then no claim goes
			// out.
			capped.claimButton.onClick.Invoke();
			// The condition never holds, so this runs frames for 3 s, longer than a batch waits,
			// before the checks.
			TheGame.Until(() => false, 3);

			Assert.Empty(Claims(player));
			Assert.Contains(player.Inbox, g => g.Id == "gift_from_alice");
			Close(popup);
		}

		/// <summary>Taps a friend's token in the lobby (the first tap shows the portraits) until the send-gift popup opens.</summary>
		private static FriendSendGiftPopup TapFriend(string name)
		{
			FriendTokenView token = null;
			// Waits for the named friend's token to exist in the lobby.
			Assert.True(TheGame.Until(() => (token = Object.FindObjectsOfType(typeof(FriendTokenView)).Cast<FriendTokenView>().FirstOrDefault(t => t.name == name)) != null));
			FriendSendGiftPopup popup = null;
			Assert.True(TheGame.Until(() =>
			{
				// Taps only while no popup is open, so the tap that shows the portraits and the
				// one that opens the popup aren't repeated over an open popup.
				if (PopupManager.GetPopupCount() == 0)
				{
					token.GetComponent<Button>().onClick.Invoke();
				}
				return (popup = Object.FindObjectOfType<FriendSendGiftPopup>()) != null;
			}));
			// Runs frames for half a second so the popup's texts are set before they are read.
			TheGame.Until(() => false, 0.5);
			return popup;
		}

		[Fact]
		public void GiftsToFriendsGoThroughTheFacebookStandInAndGiftSendOncePerDay()
		{
			GameServer.PlayerState player = FacebookPlayer(Gift("gift_from_alice", "gift", ALICE, amount: 1000));
			try
			{
				// a friend's gift collected in the gift center sends one back (beside it, the server's gift for connecting)
				GiftCenterPopup center = Open("GiftButton");
				Assert.True(TheGame.Until(() => GiftRows(center).SequenceEqual(new[] { "gift_from_alice", "gift_fbconnect" })));
				TheGame.Click(GiftRow(center, "gift_from_alice"), "Item/Claim");
				// Collecting a friend's gift both claims it and sends that friend a gift back.
				Assert.True(TheGame.Until(() => TheGame.Requests("giftSend", player).Length == 1 && Claims(player).Length == 1));
				Assert.Equal("gift_from_alice", Claims(player)[0]);
				Assert.Equal(ALICE, TheGame.Requests("giftSend", player)[0].Fields["recipients"]);
				Assert.Equal(new[] { ALICE }, FB.SentRequests.Last().to);
				// The FB request's data starts with the request type; the invite test below checks
				// "type=invite".
				Assert.StartsWith("type=gift", FB.SentRequests.Last().data);
				Assert.True(TheGame.Until(() => GiftingModel.Instance.giftsGivenToday.RecentlyTracked(ALICE)));
				Close(center);

				// from the lobby: a friend given a gift today is refused, another gets one
				FriendSendGiftPopup popup = TapFriend("Alice Example");
				Assert.Equal("Alice Example has already been sent a gift recently.", TheGame.Text(popup, "Panel/Description"));
				// A friend already given a gift today can't get another: the popup says so and its
				// Ok is disabled.
				Assert.False(popup.transform.Find("Panel/Ok").GetComponent<Button>().interactable);
				Close(popup);

				popup = TapFriend("Bob Example");
				Assert.Equal("Would you like to send a gift to Bob Example?", TheGame.Text(popup, "Panel/Description"));
				TheGame.Click(popup, "Panel/Ok");
				Assert.True(TheGame.Until(() => TheGame.Requests("giftSend", player).Length == 2 && popup == null));
				Assert.Equal(BOB, TheGame.Requests("giftSend", player)[1].Fields["recipients"]);
				Assert.Equal(new[] { BOB }, FB.SentRequests.Last().to);
				Assert.True(TheGame.Until(() => GiftingModel.Instance.giftsGivenToday.RecentlyTracked(BOB)));
				// The server records both friends as given a gift today, in the order sent.
				Assert.Equal(new[] { ALICE, BOB }, player.GiftsGivenToday);
			}
			finally
			{
				BackToGuest();
			}
		}

		[Fact]
		public void TheInvitesTabListsTheStandInsInvitableFriendsAndSendsInvitesThroughItAndTheServer()
		{
			GameServer.PlayerState player = FacebookPlayer();
			try
			{
				// The Invite button opens the center on the invites tab.
				GiftCenterPopup popup = Open("InviteButton");

				Assert.True(popup.invitesPanel.activeSelf);
				Assert.True(TheGame.Until(() => InviteNames(popup).SequenceEqual(new[] { "Carol Example", "Dave Example" })));
				Assert.True(TheGame.Until(() => Frames.Server.Requests.Any(r => r.Name == "content/AVkStandInInvitable0002/facebook_picture.png")));
				// On the invites tab the bottom button, Panel/ClaimAll, reads Send All and invites
				// every listed friend.
				Assert.Equal("Send All", popup.bottomButtonLabel.text);

				TheGame.Click(popup, "Panel/ClaimAll");

				Assert.True(TheGame.Until(() => TheGame.Requests("invite", player).Length == 1));
				// One invite request carries all names joined by commas, while the FB request goes
				// to the friends' ids.
				Assert.Equal("Carol Example,Dave Example", TheGame.Requests("invite", player)[0].Fields["recipients"]);
				Assert.Equal("type=invite", FB.SentRequests.Last().data);
				Assert.Equal(new[] { "AVkStandInInvitable0001", "AVkStandInInvitable0002" }, FB.SentRequests.Last().to);
				// Invited friends leave the list.
				Assert.True(TheGame.Until(() => InviteNames(popup).Length == 0));
				Close(popup);
			}
			finally
			{
				BackToGuest();
			}
		}

		[Fact]
		public void TypingInTheInvitesSearchListsTheFriendsWhoseNamesStartWithIt()
		{
			FacebookPlayer();
			try
			{
				GiftCenterPopup popup = Open("InviteButton");
				Assert.True(TheGame.Until(() => InviteNames(popup).Length == 2));

				// Lower-case "dav" still finds Dave Example, so the search doesn't depend on case.
				Assert.True(Host.GameHost.Type("GiftCenterPopup(Clone)/Panel/Invites/Search", "dav"));
				Assert.True(TheGame.Until(() => InviteNames(popup).SequenceEqual(new[] { "Dave Example" })));
				// Clearing the search brings back the whole list.
				Assert.True(Host.GameHost.Type("GiftCenterPopup(Clone)/Panel/Invites/Search", ""));
				Assert.True(TheGame.Until(() => InviteNames(popup).SequenceEqual(new[] { "Carol Example", "Dave Example" })));
				Close(popup);
			}
			finally
			{
				BackToGuest();
			}
		}

		[Fact]
		public void AGiftClaimedWithTheNetworkDownReachesNoServerAndEndsInTheNoInternetErrorPopup()
		{
			GameServer.PlayerState player = Player(Gift("gift_welcome"));
			GiftCenterPopup popup = Open("GiftButton");
			Assert.True(TheGame.Until(() => GiftRows(popup).Length == 1));

			// Only the claim is made with the network marked unreachable; the finally restores it
			// even when a check fails, so later tests have a network.
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				TheGame.Click(GiftRow(popup, "gift_welcome"), "Item/Claim");
				// Waits until the client has logged its failed mailboxClaim call.
				Assert.True(TheGame.Until(() => LogUtil.Log.Any(l => l.Contains("api/mailboxClaim"))));
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}

			// the error popup waits in the queue behind the gift center
			TheGame.Click(popup, "Panel/Close");
			GenericPopup error = TheGame.ShownWithItsAnimation<GenericPopup>();
			Assert.Equal("Uh oh. There is no internet connection.", TheGame.Text(error, "Panel/Body"));
			// No claim reached the server, which still holds the gift.
			Assert.Empty(Claims(player));
			Assert.Contains(player.Inbox, g => g.Id == "gift_welcome");
			// The error popup has no button (the player restarts the app): the test takes it away.
			Object.Destroy(error.gameObject);
			// Waits for the destroyed popup to be gone before the next test.
			TheGame.Closed(error);
		}
	}
}
