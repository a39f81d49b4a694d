/*
 * Checks the shared game's start-up: it reaches the lobby logged in as the server's player for
 * this device without logged errors, and an error answer to the config request leaves it in the
 * preloader with the error dialog until a restart clears it.
 */
using System.Linq;
using CYNOVIA;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Start-up through the preloader's stages into the lobby, and the code's error path when the config fails.</summary>
	public class StartUpTests
	{
		[Fact]
		public void StartUpWalksThePreloaderIntoTheLobbyWithTheServersPlayer()
		{
			TheGame.StartedInLobby();

			// The server's player is picked by the device id the game logged in with.
			GameServer.PlayerState player = Frames.Server.Players.Single(p => p.Uuid == SystemInfo.deviceUniqueIdentifier);
			Assert.Equal(States.LobbyState, SceneStateMachine.GetCurrentState());
			Assert.Equal(player.Id, PlayerModel.Instance.id);
			Assert.True(TheGame.PreloaderTracker.isDone);
			Assert.True(Game.Instance.Initialized);
			Assert.Empty(TheGame.StartErrors);
			Assert.NotNull(Object.FindObjectOfType<CYNOVIA.Controllers.LobbyController>());
			Assert.Contains(Frames.Server.Requests, r => r.Name == "refresh" && r.Fields["refreshList"].Contains("mailbox"));
		}

		[Fact]
		public void AnErrorAnswerToConfigReachesTheErrorDialog()
		{
			TheGame.StartedInLobby();
			// Counted before the error is set, so only config requests after the reset are
			// compared.
			int configs = TheGame.Count("config");
			Frames.Server.ErrorAnswers["config"] = "down for maintenance";
			try
			{
				TheGame.RaiseReset();

				Assert.True(TheGame.Until(() => Object.FindObjectOfType<ErrorHandlerView>() != null));
				Assert.Equal(configs + 4, TheGame.Count("config"));
				Assert.Contains(CYNOVIA.Utils.LogUtil.Log, line => line.Contains("down for maintenance"));
				Assert.Equal(States.PreloaderState, SceneStateMachine.GetCurrentState());
			}
			finally
			{
				// Removed in finally so the following restart and later tests get normal config
				// answers.
				Frames.Server.ErrorAnswers.Remove("config");
			}
			TheGame.Restart();
			// The restart after the error must log nothing.
			Assert.Empty(TheGame.StartErrors);
		}
	}
}
