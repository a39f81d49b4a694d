using System.Collections.Generic;
using System.Linq;
using CYNOVIA.Controllers;
using CYNOVIA.DataModels;
using CYNOVIA.Facebook;
using CYNOVIA.Mail;
using CYNOVIA.Models;
using CYNOVIA.UI;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI.Lobby;
using CYNOVIA.Utils;
using Facebook.Unity;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The dashboard's Facebook connect (login method, reset, the preloader's Facebook login, <c>facebookLogin</c>), a cancelled
	/// login back to guest, the invitable friends, and the big-win share's feed post. Each test ends as a new guest, logged out of Facebook.
	/// </summary>
	public class FacebookTests
	{
		/// <summary>Taps the dashboard's connect widget and runs the reset through the preloader into the lobby again.</summary>
		private static void ConnectFromTheDashboard()
		{
			FacebookWidget widget = TheGame.Shown<FacebookWidget>();
			// The tap comes only once the lobby has settled.
			TheGame.Settle();
			TheGame.Click(widget, "ConnectButton");
			// The connect restarts through the preloader. Without this wait, StartedInLobby could
			// accept the lobby that is about to be torn down.
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<PreloaderController>() != null));
			TheGame.StartedInLobby();
		}

		/// <summary>Restarts as a new guest player whom the server sets up before its login answer.</summary>
		private static GameServer.PlayerState NewGuest(System.Action<GameServer.PlayerState> setup = null)
		{
			// The game is brought to a settled lobby before restarting, whatever state the
			// previous test left.
			TheGame.StartedInLobby();
			TheGame.Settle();
			return TheGame.RestartAsNewPlayer(setup);
		}

		/// <summary>Logs out of Facebook as the settings' logout does, and restarts as a new guest.</summary>
		private static void BackToGuest()
		{
			// Logging out comes first; otherwise the next start-up could log in through Facebook
			// again instead of as a guest.
			TheGame.LogOutOfFacebook();
			NewGuest();
		}

		[Fact]
		public void ConnectingRestartsThroughThePreloaderLogsInTheStandInsUserAndTheServerLinksIt()
		{
			// The FTUE is off, so no tutorial popup stands between the lobby and the dashboard
			// widget.
			GameServer.PlayerState guest = NewGuest(p => p.FtueEnabled = false);
			try
			{
				ConnectFromTheDashboard();

				Assert.Equal((int)LoginMethodUtil.LoginMethod.Facebook, TheGame.LoginMethod);
				Assert.Equal(FB.TestUserId, AccessToken.CurrentAccessToken.UserId);
				GameServer.ReceivedRequest login = Frames.Server.Requests.Last(r => r.Name == "facebookLogin");
				// The guest's uuid travels with the token and the Facebook id, which is what lets
				// the server link the two.
				Assert.Equal(new[] { guest.Uuid, FB.TestUserToken, FB.TestUserId }, new[] { login.Fields["uuid"], login.Fields["accessToken"], login.Fields["facebookId"] });
				// the server links the Facebook user to a player (this guest, or the one it was linked to before) and answers with it
				Assert.Equal(Frames.Server.Players.First(p => p.FacebookId == FB.TestUserId).Id, PlayerModel.Instance.id);
				Assert.Equal(FB.TestUserId, PlayerModel.Instance.facebook.fbid);
				Assert.Equal("Test User", UserFacebookModel.Instance.name);
				Assert.Equal(new[] { "100000000000002", "100000000000003" }, FriendsModel.Instance.friendList.Select(f => f.id));
				// the lobby shows the game friends' tokens and loads the player's picture; the connect widget is gone
				Assert.True(TheGame.Until(() => Object.FindObjectsOfType(typeof(FriendTokenView)).Select(t => t.name).OrderBy(n => n).SequenceEqual(new[] { "Alice Example", "Bob Example" })));
				Assert.True(TheGame.Until(() => Frames.Server.Requests.Any(r => r.Name == "content/pictures/facebook_picture.png")));
				Assert.Null(Object.FindObjectOfType<FacebookWidget>());
			}
			finally
			{
				// This runs in finally, so that even after a failure the next test starts as a
				// logged-out guest.
				BackToGuest();
			}
		}

		[Fact]
		public void ACancelledLoginComesBackAsTheSameGuest()
		{
			GameServer.PlayerState guest = NewGuest(p => p.FtueEnabled = false);
			// Only requests sent after this point are checked.
			int before = Frames.Server.Requests.Length;
			try
			{
				FB.CancelNextLogin();
				ConnectFromTheDashboard();

				Assert.Equal((int)LoginMethodUtil.LoginMethod.Guest, TheGame.LoginMethod);
				Assert.False(FB.IsLoggedIn);
				// After a cancel only a plain login follows; no facebookLogin is ever sent.
				Assert.Equal(new[] { "login" }, Frames.Server.Requests.Skip(before).Select(r => r.Name).Where(n => n == "login" || n == "facebookLogin"));
				Assert.Equal(guest.Id, PlayerModel.Instance.id);
				Assert.Null(guest.FacebookId);
				Assert.True(TheGame.Until(() => Object.FindObjectOfType<FacebookWidget>() != null));
			}
			finally
			{
				BackToGuest();
			}
		}

		[Fact]
		public void TheInvitableFriendsComeFromTheStandInAndLeaveOutThoseInvitedToday()
		{
			NewGuest(p => p.FtueEnabled = false);
			var lists = new List<string[]>();
			FacebookManager.FBDelegate<FacebookFriendDataModel[]> listed = friends => lists.Add(friends.Select(f => f.name).ToArray());
			// The callback is removed in finally, so that later tests never add to this test's
			// list.
			FacebookManager.RegisterForInvitableFriends(listed);
			try
			{
				ConnectFromTheDashboard();

				FacebookManager.RequestInvitableFriends();

				// There is no wait here: the delegate must have run before RequestInvitableFriends
				// returns.
				Assert.Equal(new[] { "Carol Example", "Dave Example" }, lists.Last());
				FacebookFriendDataModel carol = FacebookFriendsModel.Instance.invitableFriends.getFriend("AVkStandInInvitable0001");
				Assert.Equal("Carol Example", carol.name);
				Assert.EndsWith("/content/AVkStandInInvitable0001/facebook_picture.png", carol.pictureURL);

				GiftCenter.SendInvites(new[] { carol }, true);
				// The invite has to be recorded before the list is asked for again; otherwise
				// Carol could still be listed.
				Assert.True(TheGame.Until(() => GiftingModel.Instance.invitesSentToday.RecentlyInvited("Carol Example")));
				FacebookManager.RequestInvitableFriends();

				Assert.Equal(new[] { "Dave Example" }, lists.Last());
			}
			finally
			{
				FacebookManager.UnRegisterForInvitableFriends(listed);
				BackToGuest();
			}
		}

		[Fact]
		public void AGuestsBigWinShareLogsInToFacebookPostsToTheStandInsFeedAndComesBackToTheLobbyWithoutAnError()
		{
			// Logging out makes the share start from a guest.
			TheGame.LogOutOfFacebook();
			TheGame.RestartAsPlainPlayer(p =>
			{
				// Each of the two spins below takes one queued win of 2,000, and each is expected
				// to bring up the big-win popup.
				p.NextWins.Enqueue(2000);
				p.NextWins.Enqueue(2000);
			});
			var errors = new List<string>();
			// Errors and exceptions logged from here on are collected, and the test fails if there
			// are any.
			UnityEngine.Application.LogCallback keep = (message, stack, type) =>
			{
				if (type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Exception)
				{
					errors.Add(message + stack);
				}
			};
			UnityEngine.Application.logMessageReceived += keep;
			try
			{
				TheGame.TapPlay(1);
				TheGame.SlotLoaded();
				string message = string.Format("I just won {0} in MONOPOLY Slots!", StringFormatter.CoinFormat(2000));

				// a guest's share logs in to Facebook first, and the login's callback posts; logged in, the next share posts at once
				foreach (int posts in new[] { FB.FeedPosts.Count + 1, FB.FeedPosts.Count + 2 })
				{
					Assert.True(Host.GameHost.Click("Spin"));
					BigWinPopup bigWin = TheGame.ShownWithItsAnimation<BigWinPopup>();
					TheGame.Click(bigWin, "Panel/Share");
					Assert.Equal(posts, FB.FeedPosts.Count);
					Assert.Equal(message, FB.FeedPosts.Last());
					TheGame.Closed(bigWin);
				}
				Assert.True(FacebookManager.IsLoggedIn());

				// back in the lobby the player's token reads the Facebook user's picture (none for a guest)
				TheGame.HomeToTheLobby();
				// This waits up to 1 s for a late error and stops as soon as one is logged.
				TheGame.Until(() => errors.Count > 0, 1);
				Assert.True(errors.Count == 0, string.Join("\n", errors));
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= keep;
				BackToGuest();
			}
		}
	}
}
