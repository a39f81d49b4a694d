using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CYNOVIA;
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>Start-up through the preloader's stages into the lobby, and the code's error path when the config fails.</summary>
	public class StartUpTests
	{
		[Fact]
		public void StartUpWalksThePreloaderIntoTheLobbyWithTheServersPlayer()
		{
			TheGame.StartedInLobby();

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
		public void TheHostStopsAtTheEndOfItsInput()
		{
			TheGame.StartedInLobby();
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
			start.ArgumentList.Add("--scene");
			start.ArgumentList.Add("IPLookupExample");
			start.ArgumentList.Add("--seconds");
			start.ArgumentList.Add("60");
			start.Environment["CYNOVIA_DATA_DIR"] = Path.Combine(Path.GetTempPath(), "cynovia-host-" + Guid.NewGuid().ToString("N"));

			using (Process host = Process.Start(start))
			{
				host.StandardInput.Close();
				host.StandardOutput.ReadToEndAsync();
				bool stopped = host.WaitForExit(30000);
				if (!stopped)
				{
					host.Kill();
				}

				Assert.True(stopped, "the host ran on past the end of its input");
			}
		}

		[Fact]
		public void AnErrorAnswerToConfigReachesTheErrorDialog()
		{
			TheGame.StartedInLobby();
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
				Frames.Server.ErrorAnswers.Remove("config");
			}
			TheGame.Restart();
			Assert.Empty(TheGame.StartErrors);
		}
	}
}
