using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYNOVIA;
using CYNOVIA.Controllers;
using CYNOVIA.StateMachine;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace Tests
{
	/// <summary>
	/// The one game of the test process, started as the host starts it (<c>Host.GameHost.Start()</c>) against
	/// <see cref="Frames.Server"/>, and shared by every test: <c>SceneStateMachine.Initialize</c> may run only once per
	/// process, so a test never starts a second game nor clears the world (<c>EngineLoop.Reset</c>); it starts from
	/// <see cref="StartedInLobby"/> and, to start over, resets through the game's own <c>reset</c> event (<see cref="Restart"/>).
	/// </summary>
	internal static class TheGame
	{
		private static bool _started;

		/// <summary>The run's own <c>Application.persistentDataPath</c> (player preferences, downloaded bundles): a fresh temp folder.</summary>
		public static string DataPath { get; private set; }

		/// <summary>The preloader's loading tracker of the last start (kept after the tracker finished and left the loading manager).</summary>
		public static LoadingTracker PreloaderTracker { get; private set; }

		/// <summary>The errors and exceptions logged while the last <see cref="StartedInLobby"/> (or <see cref="Restart"/>) ran frames.</summary>
		public static List<string> StartErrors { get; } = new List<string>();

		/// <summary>In the lobby: state <c>LobbyState</c>, the preloader's tracker finished and its screen gone, <c>Game.Instance.Initialized</c>.</summary>
		public static bool InLobby
		{
			get
			{
				return SceneStateMachine.CurrentState != null && SceneStateMachine.GetCurrentState() == States.LobbyState
					&& PreloaderTracker != null && PreloaderTracker.isDone && UnityEngine.Object.FindObjectOfType<PreloaderController>() == null
					&& Game.Instance != null && Game.Instance.Initialized;
			}
		}

		/// <summary>
		/// Starts the game the first time it is asked for (a fresh data folder, <see cref="Frames.Server"/>, the host's main scene),
		/// then runs frames until it is in the lobby. Throws when it does not get there in time.
		/// </summary>
		public static void StartedInLobby(double seconds = 30)
		{
			if (!_started)
			{
				_started = true;
				DataPath = Path.Combine(Path.GetTempPath(), "cynovia-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(DataPath);
				Application.persistentDataPath = DataPath;
				_ = Frames.Server;
				Host.GameHost.Start();
			}
			StartErrors.Clear();
			Application.logMessageReceived += KeepStartError;
			bool inLobby = Until(() => InLobby, seconds);
			Application.logMessageReceived -= KeepStartError;
			if (!inLobby)
			{
				throw new TimeoutException("The game did not reach the lobby; state " + SceneStateMachine.CurrentState);
			}
		}

		private static void KeepStartError(string message, string stackTrace, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
			{
				StartErrors.Add(type + ": " + message);
			}
		}

		/// <summary>
		/// Raises the game's own <c>reset</c> event (as the settings and Facebook flows do), once the popups that the lobby
		/// opened on its own have loaded (up to a second): <c>PopupManager</c> cannot take a reset while a popup's bundle loads.
		/// </summary>
		public static void RaiseReset()
		{
			Frames.Until(() => CYNOVIA.PopupManagement.PopupManager.GetPopupCount() == 0, 1);
			PreloaderTracker = null;
			EventManager.TriggerEvent(Game.RESET_EVENT);
		}

		/// <summary>Resets the game through its <c>reset</c> event and runs frames until it is back in the lobby.</summary>
		public static void Restart(double seconds = 30)
		{
			RaiseReset();
			StartedInLobby(seconds);
		}

		/// <summary>
		/// Restarts the game as a new guest player (a new device id), whom the server stand-in sets up before its login answer;
		/// a test that needs a player of its own starts here, and the tests after it get their own in turn.
		/// </summary>
		public static GameServer.PlayerState RestartAsNewPlayer(Action<GameServer.PlayerState> setup = null, double seconds = 30)
		{
			StartedInLobby(seconds);
			SystemInfo.deviceUniqueIdentifier = "tests-" + Guid.NewGuid().ToString("N");
			Frames.Server.OnNewPlayer = setup;
			try
			{
				Restart(seconds);
			}
			finally
			{
				Frames.Server.OnNewPlayer = null;
			}
			return Frames.Server.Players.Single(p => p.Uuid == SystemInfo.deviceUniqueIdentifier);
		}

		/// <summary>Runs frames (see <see cref="Frames.Until"/>) until the condition holds, keeping the preloader's tracker.</summary>
		public static bool Until(Func<bool> condition, double seconds = 20)
		{
			return Frames.Until(condition, seconds, () => PreloaderTracker = LoadingManager.GetTracker(PreloaderController.PRELOADER_ID) ?? PreloaderTracker);
		}
	}
}
