/*
 * Drives the quest log through the running game and the test server. Each test restarts as a plain
 * player, opens the log from the dashboard, and checks both what the log draws and which requests
 * reach the server. OpenLog, Items and ViewedQuest wait on the log's animations and input state
 * before any tap, so no test reads or taps a view that is still showing or about to be redrawn.
 * TheGame.Sent and TheGame.Requests count and read what the server received. The player state each
 * restart returns is the server's own record, so assertions on it show what the server stored.
 */
using System.Linq;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>The quest log from the dashboard's quest button: the server's tasks (select, reroll, claim) and quests (complete, dialog sequence, reward).</summary>
	public class QuestTests
	{
		/// <summary>The log's items of the open tab once they have all shown and the log takes input.</summary>
		private static T[] Items<T>(QuestLogPopup log, int count) where T : Component
		{
			// The array is assigned inside the condition, so the method returns exactly the array
			// from the check that passed rather than making a fresh lookup.
			T[] items = null;
			// All three checks must hold together: if three items exist but one is still
			// animating, or the log still blocks task selection, the wait goes on.
			Assert.True(TheGame.Until(() => !log.BlockTaskSelection && (items = log.GetComponentsInChildren<T>()).Length == count
				&& items.All(Shows)), "the log did not show its " + count + " " + typeof(T).Name);
			return items;
		}

		/// <summary>An item has shown: a task once its canvas shows (its show animation's last call), a quest once it shows.</summary>
		private static bool Shows(Component item)
		{
			CanvasGroup canvas = item.GetComponent<CanvasGroup>();
			// A quest view has no CanvasGroup and passes on its animator's bShow flag alone, while
			// a task must also reach an alpha of exactly 1.
			return item.GetComponent<Animator>().GetBool("bShow") && (canvas == null || canvas.alpha == 1);
		}

		/// <summary>Opens the log with the dashboard's quest button; its tasks are the server's.</summary>
		private static QuestLogPopup OpenLog()
		{
			Assert.True(Host.GameHost.Click("QuestButton"));
			QuestLogPopup log = TheGame.Shown<QuestLogPopup>();
			// A plain player gets three tasks from the server, and waiting for them also means the
			// log is ready for taps.
			Items<ChallengeView>(log, 3);
			return log;
		}

		/// <summary>The quest tab's quest once the server has been told it was viewed (its answer redraws the tab).</summary>
		private static QuestView ViewedQuest(QuestLogPopup log)
		{
			// The flag flips only after the server answers viewedQuest, and that answer redraws
			// the tab, so the QuestView is looked up only afterwards.
			Assert.True(TheGame.Until(() => QuestModel.Instance.questSets[0].currentQuest.viewed), "the quest was not marked viewed");
			return Items<QuestView>(log, 1)[0];
		}

		private static void CloseLog(QuestLogPopup log)
		{
			TheGame.TapUntilClosed(log, "Panel/Close");
			// TapUntilClosed waits for the log alone, and this also waits until the popup count is
			// zero, so the next test starts with no popup open.
			Assert.True(TheGame.Until(() => CYNOVIA.PopupManagement.PopupManager.GetPopupCount() == 0));
		}

		private static string[] TaskTexts(QuestLogPopup log)
		{
			// The texts come back in the log's child order, which the first test checks exactly
			// and the reroll test sorts first.
			return log.GetComponentsInChildren<ChallengeView>().Select(v => TheGame.Text(v, "Task")).ToArray();
		}

		[Fact]
		public void CompletingAQuestPlaysTheServersSequenceToItsReward()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			QuestLogPopup log = OpenLog();
			Assert.Equal(new[] { "Bet 20,000 coins", "Spin 10 times", "Win 5 times" }, TaskTexts(log));
			// The reroll cost is the server's 25,000, the same amount the reroll test spends.
			Assert.Equal("25,000", TheGame.Text(log, "Panel/TaskTab/GetNewTasks/Cost"));

			TheGame.Click(log, "Panel/Tabs/Quests");
			QuestView quest = ViewedQuest(log);
			Assert.Equal(1, TheGame.Sent(player, "viewedQuest"));
			Assert.Equal("The Hotel", TheGame.Text(quest, "Title"));
			// The quest costs 5 bucks, and the out-of-bucks test gives the player 4 to fall just
			// short of it.
			Assert.Equal("5", TheGame.Text(quest, "Complete/Cost"));

			TheGame.Click(quest, "Complete");
			DialogPopup dialog = TheGame.Shown<DialogPopup>();
			Assert.Equal(1, TheGame.Sent(player, "completeQuest"));
			// The comparison with null uses Unity's overloaded equality, which is true once the
			// log's object is destroyed, so completing closes the log before the dialog sequence.
			Assert.True(TheGame.Until(() => log == null));
			Assert.True(TheGame.Until(() => TheGame.Text(dialog, "Panel/Text") == "Great work! The Hotel is open for business."));
			// Next is tapped until the dialog closes, which pages through a sequence of any
			// length.
			TheGame.TapUntilClosed(dialog, "Panel/Next");

			QuestRewardPopup reward = TheGame.Shown<QuestRewardPopup>();
			Assert.Equal("The Hotel", TheGame.Text(reward, "Panel/QuestName"));
			QuestRewardItemView item = null;
			// The reward item appears after the popup itself, so the test polls for it.
			Assert.True(TheGame.Until(() => (item = reward.GetComponentInChildren<QuestRewardItemView>()) != null));
			Assert.Equal("20,000", TheGame.Text(item, "Description"));
			// The server records the block's state as 1 once the quest is completed.
			Assert.Equal(1, player.BuildingStates["World01_Block01"]);
			TheGame.TapUntilClosed(reward, "Panel/Collect");

			// Collecting reopens the log on its own, now showing the next quest.
			log = TheGame.Shown<QuestLogPopup>();
			quest = ViewedQuest(log);
			Assert.Equal("The Bank", TheGame.Text(quest, "Title"));
			Assert.False(DialogManager.DialogSequenceActive);
			CloseLog(log);
		}

		[Fact]
		public void AQuestCompletedFromASlotsLogReturnsToTheLobbyForTheSequenceAndItsRewardAndSlotsStillOpen()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			// Slot 1 is entered first, so the log opens over a slot instead of the lobby.
			TheGame.TapPlay(1);
			TheGame.SlotLoaded();
			QuestLogPopup log = OpenLog();
			TheGame.Click(log, "Panel/Tabs/Quests");
			TheGame.Click(ViewedQuest(log), "Complete");

			DialogPopup dialog = TheGame.Shown<DialogPopup>();
			// Completing from a slot has already switched the scene state to the lobby by the time
			// the dialog shows.
			Assert.Equal(States.LobbyState, SceneStateMachine.GetCurrentState());
			Assert.True(TheGame.Until(() => TheGame.Text(dialog, "Panel/Text") == "Great work! The Hotel is open for business."));
			TheGame.TapUntilClosed(dialog, "Panel/Next");
			QuestRewardPopup reward = TheGame.Shown<QuestRewardPopup>();
			Assert.Equal("The Hotel", TheGame.Text(reward, "Panel/QuestName"));
			TheGame.TapUntilClosed(reward, "Panel/Collect");
			// The reward's 20,000 coins are counted into the dashboard total, which reads 120,000
			// here.
			Assert.True(TheGame.Until(() => TheGame.DashboardCoins == "120,000"));

			log = TheGame.Shown<QuestLogPopup>();
			Assert.Equal("The Bank", TheGame.Text(ViewedQuest(log), "Title"));
			Assert.False(DialogManager.DialogSequenceActive);
			CloseLog(log);
			TheGame.TapPlay(1);
			TheGame.SlotLoaded();
			// There are two gameLoad requests, one for each entry into slot 1, which shows that
			// slots still load after the sequence.
			Assert.Equal(2, TheGame.Sent(player, "gameLoad"));
			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void ASelectedTaskIsSentAsChallengeSelectWhenTheLogCloses()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			QuestLogPopup log = OpenLog();
			ChallengeView task = log.GetComponentsInChildren<ChallengeView>()[1];
			string id = task.TaskID;

			TheGame.Click(task, "Select");
			Assert.True(ChallengeModel.Instance.GetStatus(id).active);
			// The condition never holds, so this is a fixed 0.3-second wait that lets frames run
			// before the test checks that nothing was sent.
			TheGame.Until(() => false, 0.3);
			Assert.Equal(0, TheGame.Sent(player, "challengeSelect"));

			CloseLog(log);
			// Closing sends exactly one challengeSelect carrying the task's id, and the server
			// then records it as its only active challenge.
			Assert.Equal(id, TheGame.Requests("challengeSelect", player).Single().Fields["challengeId"]);
			Assert.Equal(id, player.Challenges.Single(c => c.Active).Id);
		}

		[Fact]
		public void GoOnATaskSendsChallengeSelectAtOnceAndEntersTheTasksSlot()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer();
			QuestLogPopup log = OpenLog();
			ChallengeView task = log.GetComponentsInChildren<ChallengeView>()[0];
			string id = task.TaskID;

			TheGame.Click(task, "Go");
			// Go sends the request at once instead of waiting for the log to close.
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "challengeSelect") == 1));
			TheGame.SlotLoaded();
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			Assert.True(log == null);
			Assert.Equal(id, player.Challenges.Single(c => c.Active).Id);
			// The last gameLoad asks for slot "1", the slot the first task leads to.
			Assert.Equal("1", TheGame.Requests("gameLoad", player).Last().Fields["slotId"]);

			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void GetNewTasksOpensOnlyWithTheRerollCostInCoinsAndSendsChallengeReroll()
		{
			// 30,000 coins pay for one reroll at 25,000 and leave 5,000, which is too little for a
			// second reroll.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Credits = 30000);
			QuestLogPopup log = OpenLog();

			TheGame.Click(log, "Panel/TaskTab/GetNewTasks");
			// Replace is tapped until the confirm popup closes, which starts the reroll.
			TheGame.TapUntilClosed(TheGame.Shown<QuestLogGetTasksPopup>(), "Panel/Replace");
			Assert.Equal(1, TheGame.Sent(player, "challengeReroll"));
			Items<ChallengeView>(log, 3);
			// The new tasks are compared sorted, so the check does not depend on the order the log
			// draws them in.
			Assert.Equal(new[] { "Spin 25 times here", "Win 10 times", "Win 10,000 coins" }, TaskTexts(log).OrderBy(t => t));
			Assert.Equal(5000, PlayerModel.Instance.credits);

			// 5,000 coins are short of the 25,000 the server asks: the button is off and its handler opens nothing
			Assert.False(log.transform.Find("Panel/TaskTab/GetNewTasks").GetComponent<Button>().interactable);
			TheGame.Click(log, "Panel/TaskTab/GetNewTasks");
			TheGame.Until(() => false, 0.5);
			Assert.Null(Object.FindObjectOfType<QuestLogGetTasksPopup>());
			Assert.Equal(1, TheGame.Sent(player, "challengeReroll"));
			CloseLog(log);
		}

		[Fact]
		public void AFinishedTaskIsClaimedAndTheServersNextTaskTakesItsPlace()
		{
			// Progress of 10 on the ten-spin task makes it finished before the log even opens.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Challenges.Single(c => c.Id == "task_spin_10").Progress = 10);
			Assert.True(Host.GameHost.Click("QuestButton"));
			QuestLogPopup log = TheGame.Shown<QuestLogPopup>();

			// No tap is made: opening the log claims the finished task by itself, with exactly one
			// challengeClaim request.
			Assert.True(TheGame.Until(() => TheGame.Sent(player, "challengeClaim") == 1));
			Assert.True(TheGame.Until(() => TaskTexts(log).Contains("Win 10,000 coins")));
			// The replacement task first appears in the list, and then the test waits until all
			// three tasks have shown again.
			Items<ChallengeView>(log, 3);
			Assert.DoesNotContain("Spin 10 times", TaskTexts(log));
			Assert.Equal(12, PlayerModel.Instance.MonopolyBucks);
			CloseLog(log);
		}

		[Fact]
		public void AQuestCostingMoreBucksThanThePlayerHasOpensTheOutOfBucksPopup()
		{
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.Bucks = 4);
			QuestLogPopup log = OpenLog();
			TheGame.Click(log, "Panel/Tabs/Quests");
			QuestView quest = ViewedQuest(log);

			TheGame.Click(quest, "Complete");
			// With 4 bucks against a cost of 5, Complete opens this popup instead of sending
			// anything.
			QuestLogOutOfBucksPopup outOfBucks = TheGame.Shown<QuestLogOutOfBucksPopup>();
			TheGame.TapUntilClosed(outOfBucks, "Panel/Close");
			// No completeQuest reached the server, and its bucks stay at 4.
			Assert.Equal(0, TheGame.Sent(player, "completeQuest"));
			Assert.Equal(4, player.Bucks);
			CloseLog(log);
		}
	}
}
