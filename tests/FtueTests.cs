/*
 * Walks the tutorial stage by stage. Each test presets the server player's FTUE_ flags so the game
 * resumes at a chosen stage, restarts, taps through the popups, and checks FTUEManager's current
 * stage. It also checks the setFlag and tokenSet requests that reach the server. Tests left inside
 * the tutorial end with FinishFtue, which marks the player finished on the server and restarts.
 * The last tests choose a token from outside the tutorial, after the intro or from the lobby's
 * token.
 */
using System.Linq;
using CYNOVIA.AssetBundles;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The tutorial (FTUE) stages from the preloader's branch, and choosing a player token.</summary>
	public class FtueTests
	{
		/// <summary>
		/// Fails with the button's name when the host finds no such button to click.
		/// </summary>
		private static void Click(string button)
		{
			Assert.True(Host.GameHost.Click(button), "no button " + button);
		}

		/// <summary>
		/// Clicks on every frame, not once, until the popup object is destroyed. Unity's overloaded
		/// == makes a destroyed popup compare equal to null, which ends the wait.
		/// </summary>
		private static void ClickUntilClosed(Object popup, string button)
		{
			Assert.True(TheGame.Until(() =>
			{
				if (popup == null)
				{
					return true;
				}
				Host.GameHost.Click(button);
				return false;
			}));
		}

		/// <summary>
		/// The given field of each of this player's requests with that name, in the order
		/// TheGame.Requests returns them.
		/// </summary>
		private static string[] Sent(GameServer.PlayerState player, string request, string field)
		{
			return TheGame.Requests(request, player).Select(r => r.Fields[field]).ToArray();
		}

		private static string[] FtueFlagsSent(GameServer.PlayerState player)
		{
			// Keeps only FTUE_ flags, so any other setFlag the game sends doesn't disturb the
			// expected lists.
			return Sent(player, "setFlag", "flag").Where(f => f.StartsWith("FTUE_")).ToArray();
		}

		private static string LobbyTokenSprite
		{
			// Needs a PlayerTokenView in the scene; yields null, not an error, while its Token
			// image has no sprite.
			get { return Object.FindObjectOfType<PlayerTokenView>().transform.Find("Token").GetComponent<Image>().sprite?.name; }
		}

		/// <summary>Ends a test's own tutorial: the player is marked finished on the server and the game starts over for them.</summary>
		private static void FinishFtue(GameServer.PlayerState player)
		{
			// Changes the player's state on the server; the restart after it makes the game read
			// that state again.
			Frames.Server.Change(player.Id, p => p.Flags.Add("FTUE_EndFTUE"));
			TheGame.Restart();
		}

		[Fact]
		public void ANewPlayerGetsTheIntroPicksATokenAndMovesOnToTheFirstSlotStage()
		{
			// Token id 0 matches none of the four grid tokens, which take ids 1 to 4 in grid order
			// (Race Car sends 2, Battleship 4).
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p => p.ActiveTokenId = 0);

			FTUEIntroPopup intro = TheGame.Shown<FTUEIntroPopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_Intro));
			// The ftue bundle is loaded only for a player inside the tutorial; the finished and
			// non-tutorial players below have none.
			Assert.True(AssetBundleManager.HasClientAssetBundle("ftue"));
			ClickUntilClosed(intro, "IntroNext");
			// Closing the intro sends exactly one flag, for the stage just left.
			Assert.Equal(new[] { "FTUE_Intro" }, FtueFlagsSent(player));

			TokenSelectorPopup selector = TheGame.Shown<TokenSelectorPopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_TokenSelect));
			// Inside the tutorial the selector can't be closed without picking; the returning
			// player's selector below shows its close button.
			Assert.False(selector.closeButton.activeSelf);
			// The grid fills after the popup opens, so the names are read only once it has
			// children.
			Assert.True(TheGame.Until(() => selector.tokenGrid.childCount > 0));
			Assert.Equal(new[] { "Top Hat", "Race Car", "Scottie Dog", "Battleship" }, selector.tokenGrid.Cast<Transform>().Select(t => t.name));
			Click("Race Car");

			TheGame.Shown<FTUEDialoguePopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_EnterSlot));
			// Race Car, second in the grid, goes to the server as token id 2, and the server keeps
			// it as the player's ActiveTokenId.
			Assert.Equal(new[] { "2" }, Sent(player, "tokenSet", "tokenId"));
			Assert.Equal(new[] { "FTUE_Intro", "FTUE_TokenSelect" }, FtueFlagsSent(player));
			Assert.Equal(2, player.ActiveTokenId);
			Assert.Equal("token_racecar", LobbyTokenSprite);

			FinishFtue(player);
		}

		[Fact]
		public void InTheFirstSlotTheFirstSpinLineContinuesWithASpinAndSetsItsFlag()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				// These flags put the player past the slot-entry stage, so the first stage to run
				// is FTUE_FirstSpin inside the slot.
				p.Flags.UnionWith(new[] { "FTUE_Intro", "FTUE_TokenSelect", "FTUE_EnterSlot" });
				// Queues the server's result for the one spin this test makes: no win, so no win
				// popup breaks in.
				p.NextWins.Enqueue(0);
			});
			TheGame.TapPlay(1);

			FTUEDialoguePopup line = TheGame.Shown<FTUEDialoguePopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_FirstSpin));
			// The dialogue line is up before any spin; only continuing it spins.
			Assert.Equal(0, TheGame.Sent(player, "spin"));
			ClickUntilClosed(line, "DialogueContinue");

			Assert.True(TheGame.Until(() => TheGame.Sent(player, "spin") == 1));
			Assert.Equal(new[] { "FTUE_FirstSpin" }, FtueFlagsSent(player));
			// Leaves the slot before FinishFtue restarts the game.
			TheGame.HomeToTheLobby();
			FinishFtue(player);
		}

		[Fact]
		public void FromTheFirstSpinsLevelTwoTheTaskStagesRunInTheSlotThroughTheFirstTaskToTheQuestStage()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				// With this XP, the dialogue's first spin takes the player to level 2, as the
				// level-up check below confirms.
				p.Xp = 900;
				p.Flags.UnionWith(new[] { "FTUE_Intro", "FTUE_TokenSelect", "FTUE_EnterSlot" });
				p.NextWins.Enqueue(0);
				// Two no-win results: one for the dialogue's spin, one for the Spin click after
				// the task is chosen.
				p.NextWins.Enqueue(0);
			});
			TheGame.TapPlay(1);
			ClickUntilClosed(TheGame.Shown<FTUEDialoguePopup>(), "DialogueContinue");

			LevelUpPopup levelUp = TheGame.ShownWithItsAnimation<LevelUpPopup>();
			Assert.Equal(2, PlayerModel.Instance.level);
			TheGame.Click(levelUp, "Panel/Collect");
			// The level-up popup needs both taps, Collect then Ok, before it closes.
			TheGame.Click(levelUp, "Panel/Ok");
			TheGame.Closed(levelUp);
			FTUEDialoguePopup line = TheGame.Shown<FTUEDialoguePopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_ReachLevelTwo));
			ClickUntilClosed(line, "DialogueContinue");

			QuestLogPopup log = TheGame.Shown<QuestLogPopup>();
			// Waits for both the stage and all three task views, because the log's tasks fill in
			// after it opens.
			Assert.True(TheGame.Until(() => FTUEManager.IsCurrentStage(FTUEFlag.FTUE_SelectFirstTask) && log.GetComponentsInChildren<ChallengeView>().Length == 3));
			TheGame.Click(log.GetComponentsInChildren<ChallengeView>().Single(t => t.TaskID == "task_spin_10"), "Go");
			TheGame.Closed(log);
			// Sets the chosen task's server progress to 9 so that the single spin below is enough
			// to reach the completion stage.
			Frames.Server.Change(player.Id, p => p.Challenges.Single(c => c.Active).Progress = 9);
			Click("Spin");

			line = TheGame.Shown<FTUEDialoguePopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstTask));
			ClickUntilClosed(line, "DialogueContinue");
			Assert.True(TheGame.Until(() => FTUEManager.IsCurrentStage(FTUEFlag.FTUE_GoToQuest_One) && Object.FindObjectOfType<FTUEDialoguePopup>() != null));
			Assert.Equal(new[] { "task_spin_10" }, Sent(player, "challengeClaim", "challengeId"));
			// Only flags from FTUE_FirstSpin on are sent; the preset ones aren't sent again.
			Assert.Equal(new[] { "FTUE_FirstSpin", "FTUE_ReachLevelTwo", "FTUE_SelectFirstTask", "FTUE_CompleteFirstTask" }, FtueFlagsSent(player));
			FinishFtue(player);
		}

		[Fact]
		public void AtTheIncomeStageTheLinesTapClaimsAnIncomeThatTheGiftCenterShows()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				// Every stage through the first quest is preset, so the lobby opens on the income
				// dialogue line.
				p.Flags.UnionWith(new[] { "FTUE_Intro", "FTUE_TokenSelect", "FTUE_EnterSlot", "FTUE_FirstSpin", "FTUE_ReachLevelTwo", "FTUE_SelectFirstTask", "FTUE_CompleteFirstTask", "FTUE_GoToQuest_One", "FTUE_CompleteFirstQuest" });
			});
			ClickUntilClosed(TheGame.Shown<FTUEDialoguePopup>(), "DialogueContinue");

			TheGame.Shown<GiftCenterPopup>();
			Assert.True(TheGame.Until(() => FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CollectIncome) && Object.FindObjectOfType<FTUEDialoguePopup>() != null));
			ClickUntilClosed(Object.FindObjectOfType<FTUEDialoguePopup>(), "DialogueContinue");

			// Continuing the line at FTUE_CollectIncome claims one income row through a single
			// mailboxClaim.
			Assert.True(TheGame.Until(() => Sent(player, "mailboxClaim", "claimIds").Length == 1));
			// Either income row may be the one claimed.
			Assert.Contains(Sent(player, "mailboxClaim", "claimIds")[0], new[] { "income_boardwalk", "income_parkplace" });
			FinishFtue(player);
		}

		[Fact]
		public void AfterItsLastStageTheFtueIsOff()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				// Every stage but FTUE_EndFTUE is preset, so the final dialogue line shows at
				// start-up.
				p.Flags.UnionWith(new[] { "FTUE_Intro", "FTUE_TokenSelect", "FTUE_EnterSlot", "FTUE_FirstSpin", "FTUE_ReachLevelTwo", "FTUE_SelectFirstTask", "FTUE_CompleteFirstTask", "FTUE_GoToQuest_One", "FTUE_CompleteFirstQuest", "FTUE_GoToIncome", "FTUE_CollectIncome", "FTUE_GoToTaskManager" });
			});
			Assert.True(TheGame.Until(() => FTUEManager.IsCurrentStage(FTUEFlag.FTUE_EndFTUE) && Object.FindObjectOfType<FTUEDialoguePopup>() != null));
			ClickUntilClosed(Object.FindObjectOfType<FTUEDialoguePopup>(), "DialogueContinue");

			// The stage stays active until the line is closed, so the test waits for IsActive to
			// drop.
			Assert.True(TheGame.Until(() => !FTUEManager.IsActive));
			Assert.Equal(new[] { "FTUE_EndFTUE" }, FtueFlagsSent(player));
		}

		[Fact]
		public void APlayerWhoFinishedTheFtueOrIsOutOfItSkipsTheFtueBundle()
		{
			GameServer.PlayerState finished = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				p.Flags.Add("FTUE_EndFTUE");
			});
			Assert.False(FTUEManager.IsActive);
			Assert.False(AssetBundleManager.HasClientAssetBundle("ftue"));
			// A finished player sends no FTUE_ flag at all.
			Assert.Empty(FtueFlagsSent(finished));

			GameServer.PlayerState outOfIt = TheGame.RestartAsNewPlayer(p =>
			{
				p.ActiveTokenId = 1;
				p.FtueEnabled = false;
			});
			Assert.False(FTUEManager.IsActive);
			Assert.False(AssetBundleManager.HasClientAssetBundle("ftue"));
			// A player with the tutorial disabled is marked as outside it by the one
			// FTUE_NonFTUEGroup flag.
			Assert.Equal(new[] { "FTUE_NonFTUEGroup" }, FtueFlagsSent(outOfIt));
		}

		[Fact]
		public void APlayerBackAfterTheIntroResumesAtTheTokenStage()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p => p.Flags.Add("FTUE_Intro"));

			TokenSelectorPopup selector = TheGame.Shown<TokenSelectorPopup>();
			Assert.True(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_TokenSelect));
			// Resuming after the intro skips the intro popup.
			Assert.Null(Object.FindObjectOfType<FTUEIntroPopup>());
			Assert.True(TheGame.Until(() => selector.tokenGrid.childCount > 0));
			Click("Top Hat");

			TheGame.Shown<FTUEDialoguePopup>();
			Assert.Equal(new[] { "FTUE_TokenSelect" }, FtueFlagsSent(player));
			FinishFtue(player);
		}

		[Fact]
		public void APlayerWithoutATokenOutOfTheFtueGetsTheIntroThenPicksOne()
		{
			// The tutorial is off, but the default player still has no token, so the intro and
			// selector still come up.
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p => p.FtueEnabled = false);

			FTUEIntroPopup intro = TheGame.Shown<FTUEIntroPopup>();
			ClickUntilClosed(intro, "IntroNext");
			TokenSelectorPopup selector = TheGame.Shown<TokenSelectorPopup>();
			Assert.True(TheGame.Until(() => selector.tokenGrid.childCount > 0));
			Click("Battleship");

			// Waits for the selector and any TokenFTUEPopup to be gone and the lobby token to show
			// the pick.
			Assert.True(TheGame.Until(() => selector == null && Object.FindObjectOfType<TokenFTUEPopup>() == null && LobbyTokenSprite == "token_battleship"));
			Assert.Equal(new[] { "4" }, Sent(player, "tokenSet", "tokenId"));
			// Picking a token outside the tutorial sends no stage flag, only the group marker.
			Assert.Equal(new[] { "FTUE_NonFTUEGroup" }, FtueFlagsSent(player));
			Assert.Equal(4, PlayerModel.Instance.activeTokenId);
		}

		[Fact]
		public void AReturningPlayerChangesTokenFromTheLobbyTokenAfterConfirming()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.ActiveTokenId = 1;
			});
			Assert.True(TheGame.Until(() => LobbyTokenSprite == "token_tophat"));

			// Invokes the lobby token's click handler directly to open the selector as a returning
			// player.
			Object.FindObjectOfType<PlayerTokenView>().GetComponent<Button>().onClick.Invoke();
			TokenSelectorPopup selector = TheGame.Shown<TokenSelectorPopup>();
			Assert.True(selector.closeButton.activeSelf);
			Assert.True(TheGame.Until(() => selector.tokenGrid.childCount > 0));
			Click("Scottie Dog");
			TokenConfirmPopup confirm = TheGame.Shown<TokenConfirmPopup>();
			Click("TokenConfirmCancel");
			Assert.True(TheGame.Until(() => confirm == null));
			// A cancelled confirm sends no tokenSet.
			Assert.Empty(Sent(player, "tokenSet", "tokenId"));

			// The selector stays open after the cancel, so the same token can be picked again.
			Click("Scottie Dog");
			confirm = TheGame.Shown<TokenConfirmPopup>();
			Click("TokenConfirmOk");

			Assert.True(TheGame.Until(() => confirm == null && selector == null && LobbyTokenSprite == "token_scottie"));
			// Scottie Dog, third in the grid, goes to the server as token id 3.
			Assert.Equal(new[] { "3" }, Sent(player, "tokenSet", "tokenId"));
			Assert.Equal(3, player.ActiveTokenId);
		}
	}
}
