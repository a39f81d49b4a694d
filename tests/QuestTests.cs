using System;
using System.Linq;
using CYNOVIA.Controllers;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.StateMachine.State;
using SyneMex.LoadingManagement;
using CYNOVIA.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Job 7: the quest log from the dashboard's quest button: the server's tasks (select, reroll, claim) and quests (complete, dialog sequence, reward).</summary>
	public class QuestTests
	{
		/// <summary>A new player out of the FTUE, with a token (no daily bonus is due yet), set up further by the server.</summary>
		private static GameServer.PlayerState QuestPlayer(Action<GameServer.PlayerState> setup = null)
		{
			return TheGame.RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.ActiveTokenId = 1;
				setup?.Invoke(p);
			});
		}

		private static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		private static void Click(Component root, string path)
		{
			root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
		}

		/// <summary>Taps the popup's button until the popup takes it (once its line or its show has finished) and has closed.</summary>
		private static void TapUntilClosed(Component popup, string path)
		{
			Button button = popup.transform.Find(path).GetComponent<Button>();
			Assert.True(TheGame.Until(() =>
			{
				button.onClick.Invoke();
				return popup == null;
			}), popup.GetType().Name + " did not close");
		}

		private static int Sent(GameServer.PlayerState player, string request)
		{
			return Frames.Server.Requests.Count(r => r.Name == request && r.Fields["playerId"] == player.Id.ToString());
		}

		private static T Shown<T>() where T : Object
		{
			T shown = null;
			Assert.True(TheGame.Until(() => (shown = Object.FindObjectOfType<T>()) != null), typeof(T).Name + " did not show");
			return shown;
		}

		/// <summary>The log's items of the open tab once they have all shown and the log takes input.</summary>
		private static T[] Items<T>(QuestLogPopup log, int count) where T : Component
		{
			T[] items = null;
			Assert.True(TheGame.Until(() => !log.BlockTaskSelection && (items = log.GetComponentsInChildren<T>()).Length == count
				&& items.All(Shows)), "the log did not show its " + count + " " + typeof(T).Name);
			return items;
		}

		/// <summary>An item has shown: a task once its canvas shows (its show animation's last call), a quest once it shows.</summary>
		private static bool Shows(Component item)
		{
			CanvasGroup canvas = item.GetComponent<CanvasGroup>();
			return item.GetComponent<Animator>().GetBool("bShow") && (canvas == null || canvas.alpha == 1);
		}

		/// <summary>Opens the log with the dashboard's quest button; its tasks are the server's.</summary>
		private static QuestLogPopup OpenLog()
		{
			Assert.True(Host.GameHost.Click("QuestButton"));
			QuestLogPopup log = Shown<QuestLogPopup>();
			Items<ChallengeView>(log, 3);
			return log;
		}

		/// <summary>The quest tab's quest once the server has been told it was viewed (its answer redraws the tab).</summary>
		private static QuestView ViewedQuest(QuestLogPopup log)
		{
			Assert.True(TheGame.Until(() => QuestModel.Instance.questSets[0].currentQuest.viewed), "the quest was not marked viewed");
			return Items<QuestView>(log, 1)[0];
		}

		private static void CloseLog(QuestLogPopup log)
		{
			TapUntilClosed(log, "Panel/Close");
			Assert.True(TheGame.Until(() => CYNOVIA.PopupManagement.PopupManager.GetPopupCount() == 0));
		}

		private static string[] TaskTexts(QuestLogPopup log)
		{
			return log.GetComponentsInChildren<ChallengeView>().Select(v => Text(v, "Task")).ToArray();
		}

		[Fact]
		public void CompletingAQuestPlaysTheServersSequenceToItsReward()
		{
			GameServer.PlayerState player = QuestPlayer();
			QuestLogPopup log = OpenLog();
			Assert.Equal(new[] { "Bet 20,000 coins", "Spin 10 times", "Win 5 times" }, TaskTexts(log));
			Assert.Equal("25,000", Text(log, "Panel/TaskTab/GetNewTasks/Cost"));

			Click(log, "Panel/Tabs/Quests");
			QuestView quest = ViewedQuest(log);
			Assert.Equal(1, Sent(player, "viewedQuest"));
			Assert.Equal("The Hotel", Text(quest, "Title"));
			Assert.Equal("5", Text(quest, "Complete/Cost"));

			Click(quest, "Complete");
			DialogPopup dialog = Shown<DialogPopup>();
			Assert.Equal(1, Sent(player, "completeQuest"));
			Assert.True(TheGame.Until(() => log == null));
			Assert.True(TheGame.Until(() => Text(dialog, "Panel/Text") == "Great work! The Hotel is open for business."));
			TapUntilClosed(dialog, "Panel/Next");

			QuestRewardPopup reward = Shown<QuestRewardPopup>();
			Assert.Equal("The Hotel", Text(reward, "Panel/QuestName"));
			QuestRewardItemView item = null;
			Assert.True(TheGame.Until(() => (item = reward.GetComponentInChildren<QuestRewardItemView>()) != null));
			Assert.Equal("20,000", Text(item, "Description"));
			Assert.Equal(1, player.BuildingStates["World01_Block01"]);
			TapUntilClosed(reward, "Panel/Collect");

			log = Shown<QuestLogPopup>();
			quest = ViewedQuest(log);
			Assert.Equal("The Bank", Text(quest, "Title"));
			Assert.False(DialogManager.DialogSequenceActive);
			CloseLog(log);
		}

		[Fact]
		public void ASelectedTaskIsSentAsChallengeSelectWhenTheLogCloses()
		{
			GameServer.PlayerState player = QuestPlayer();
			QuestLogPopup log = OpenLog();
			ChallengeView task = log.GetComponentsInChildren<ChallengeView>()[1];
			string id = task.TaskID;

			Click(task, "Select");
			Assert.True(ChallengeModel.Instance.GetStatus(id).active);
			TheGame.Until(() => false, 0.3);
			Assert.Equal(0, Sent(player, "challengeSelect"));

			CloseLog(log);
			Assert.Equal(id, Frames.Server.Requests.Single(r => r.Name == "challengeSelect" && r.Fields["playerId"] == player.Id.ToString()).Fields["challengeId"]);
			Assert.Equal(id, player.Challenges.Single(c => c.Active).Id);
		}

		[Fact]
		public void GoOnATaskSendsChallengeSelectAtOnceAndEntersTheTasksSlot()
		{
			GameServer.PlayerState player = QuestPlayer();
			QuestLogPopup log = OpenLog();
			ChallengeView task = log.GetComponentsInChildren<ChallengeView>()[0];
			string id = task.TaskID;

			Click(task, "Go");
			Assert.True(TheGame.Until(() => Sent(player, "challengeSelect") == 1));
			LoadingTracker slotLoad = null;
			Assert.True(TheGame.Until(() => (slotLoad = slotLoad ?? LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID)) != null && slotLoad.isDone));
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<LoadingController>() == null));
			Assert.Equal(States.SlotGameState, SceneStateMachine.GetCurrentState());
			Assert.True(log == null);
			Assert.Equal(id, player.Challenges.Single(c => c.Active).Id);
			Assert.Equal("1", Frames.Server.Requests.Last(r => r.Name == "gameLoad" && r.Fields["playerId"] == player.Id.ToString()).Fields["slotId"]);

			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(TheGame.Until(() => TheGame.InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}

		[Fact]
		public void GetNewTasksOpensOnlyWithTheRerollCostInCoinsAndSendsChallengeReroll()
		{
			GameServer.PlayerState player = QuestPlayer(p => p.Credits = 30000);
			QuestLogPopup log = OpenLog();

			Click(log, "Panel/TaskTab/GetNewTasks");
			TapUntilClosed(Shown<QuestLogGetTasksPopup>(), "Panel/Replace");
			Assert.Equal(1, Sent(player, "challengeReroll"));
			Items<ChallengeView>(log, 3);
			Assert.Equal(new[] { "Spin 25 times here", "Win 10 times", "Win 10,000 coins" }, TaskTexts(log).OrderBy(t => t));
			Assert.Equal(5000, PlayerModel.Instance.credits);

			// 5,000 coins are short of the 25,000 the server asks: the button is off and its handler opens nothing
			Assert.False(log.transform.Find("Panel/TaskTab/GetNewTasks").GetComponent<Button>().interactable);
			Click(log, "Panel/TaskTab/GetNewTasks");
			TheGame.Until(() => false, 0.5);
			Assert.Null(Object.FindObjectOfType<QuestLogGetTasksPopup>());
			Assert.Equal(1, Sent(player, "challengeReroll"));
			CloseLog(log);
		}

		[Fact]
		public void AFinishedTaskIsClaimedAndTheServersNextTaskTakesItsPlace()
		{
			GameServer.PlayerState player = QuestPlayer(p => p.Challenges.Single(c => c.Id == "task_spin_10").Progress = 10);
			Assert.True(Host.GameHost.Click("QuestButton"));
			QuestLogPopup log = Shown<QuestLogPopup>();

			Assert.True(TheGame.Until(() => Sent(player, "challengeClaim") == 1));
			Assert.True(TheGame.Until(() => TaskTexts(log).Contains("Win 10,000 coins")));
			Items<ChallengeView>(log, 3);
			Assert.DoesNotContain("Spin 10 times", TaskTexts(log));
			Assert.Equal(12, PlayerModel.Instance.MonopolyBucks);
			CloseLog(log);
		}

		[Fact]
		public void AQuestCostingMoreBucksThanThePlayerHasOpensTheOutOfBucksPopup()
		{
			GameServer.PlayerState player = QuestPlayer(p => p.Bucks = 4);
			QuestLogPopup log = OpenLog();
			Click(log, "Panel/Tabs/Quests");
			QuestView quest = ViewedQuest(log);

			Click(quest, "Complete");
			QuestLogOutOfBucksPopup outOfBucks = Shown<QuestLogOutOfBucksPopup>();
			TapUntilClosed(outOfBucks, "Panel/Close");
			Assert.Equal(0, Sent(player, "completeQuest"));
			Assert.Equal(4, player.Bucks);
			CloseLog(log);
		}
	}
}
