using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYNOVIA;
using CYNOVIA.AssetBundles;
using CYNOVIA.BackgroundLoaderManagement;
using CYNOVIA.Controllers;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.StateMachine.State;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI.Lobby;
using CYNOVIA.Utils;
using Facebook.Unity;
using SyneMex.BackgroundLoaderManagement;
using SyneMex.Events;
using SyneMex.LoadingManagement;
using SyneMex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The one game of the test process, started as the host starts it (<c>Host.GameHost.Start()</c>) against
	/// <see cref="Frames.Server"/>, and shared by every test: <c>SceneStateMachine.Initialize</c> may run only once per
	/// process, so a test never starts a second game nor clears the world (<c>EngineLoop.Reset</c>); it starts from
	/// <see cref="StartedInLobby"/> and, to start over, resets through the game's own <c>reset</c> event (<see cref="Restart"/>).
	/// Here too are the helpers that the tests share to drive it: a new player, popups shown, texts read and buttons clicked.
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
				// CurrentState is checked first, because the machine has no state before the game
				// starts.
				return SceneStateMachine.CurrentState != null && SceneStateMachine.GetCurrentState() == States.LobbyState
					&& PreloaderTracker != null && PreloaderTracker.isDone && UnityEngine.Object.FindObjectOfType<PreloaderController>() == null
					&& Game.Instance != null && Game.Instance.Initialized;
			}
		}

		/// <summary>Every bundle of the background lists (<c>Resources/BackgroundLoad</c>) is in the client cache and the lists are at their end.</summary>
		public static bool BackgroundListsDownloaded
		{
			get
			{
				BackgroundLoadList ui = Resources.Load<BackgroundLoadList>("BackgroundLoad/UIList");
				WorldBackgroundLoadList world = Resources.Load<WorldBackgroundLoadList>("BackgroundLoad/World01List");
				// A bundle counts as cached only when exactly one file starts with its name and
				// "~". None, or two, fail.
				return !ui.HasNext() && !world.HasNext() && ui.list.Concat(world.blocks.SelectMany(b => b.list))
					.All(bundle => Directory.GetFiles(AssetBundleManager.ClientBaseFilePath, bundle + "~*").Length == 1);
			}
		}

		/// <summary>
		/// Starts the game the first time it is asked for (a fresh data folder, <see cref="Frames.Server"/>, the host's main scene),
		/// then runs frames until it is in the lobby. Throws when it does not get there in time. The first time, it then lets the
		/// background lists download (for the seconds at most): a reset aborts a download under way, and they would stop there.
		/// </summary>
		public static void StartedInLobby(double seconds = 30)
		{
			bool first = !_started;
			if (!_started)
			{
				_started = true;
				// Each run gets its own folder, so no preferences or bundles of an earlier run
				// carry over.
				DataPath = Path.Combine(Path.GetTempPath(), "cynovia-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(DataPath);
				// Set before the host starts, so the game reads and writes only there.
				Application.persistentDataPath = DataPath;
				// Creates the server before the game's first request.
				_ = Frames.Server;
				Host.GameHost.Start();
			}
			StartErrors.Clear();
			// Only the logs made while these frames run are kept. The handler is removed before
			// the timeout throws.
			Application.logMessageReceived += KeepStartError;
			bool inLobby = Until(() => InLobby, seconds);
			Application.logMessageReceived -= KeepStartError;
			if (!inLobby)
			{
				throw new TimeoutException("The game did not reach the lobby; state " + SceneStateMachine.CurrentState);
			}
			if (first)
			{
				// Only on the first start. Its result is not checked.
				Until(() => BackgroundListsDownloaded, seconds);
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
			Settle();
			// Forgets the last start's finished tracker. InLobby then stays false until the new
			// preloader's tracker is caught and finished.
			PreloaderTracker = null;
			EventManager.TriggerEvent(Game.RESET_EVENT);
		}

		/// <summary>
		/// Runs frames until no popup is loading or shown, for a second at most: a reset while the lobby still loads a popup's
		/// bundle (PopupManager.OnPopupLoaded with an empty queue) breaks the bundle loader.
		/// </summary>
		public static void Settle()
		{
			// Its result is ignored: after one second the reset goes ahead anyway.
			Until(() => PopupManager.GetPopupCount() == 0, 1);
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
			// Makes sure the game has started before the device id changes.
			StartedInLobby(seconds);
			// A device id the server has not seen makes it create a new player at the next login.
			SystemInfo.deviceUniqueIdentifier = "tests-" + Guid.NewGuid().ToString("N");
			Frames.Server.OnNewPlayer = setup;
			try
			{
				Restart(seconds);
			}
			finally
			{
				// Cleared even on failure, so no later new player gets this setup.
				Frames.Server.OnNewPlayer = null;
			}
			// Exactly one player has the new device id.
			return Frames.Server.Players.Single(p => p.Uuid == SystemInfo.deviceUniqueIdentifier);
		}

		/// <summary>
		/// Restarts the game as a new player in a quiet lobby: out of the FTUE, with a token (else the token pick opens) and no
		/// daily bonus due (the next a day ahead), set up further by the server before its login answer.
		/// </summary>
		public static GameServer.PlayerState RestartAsPlainPlayer(Action<GameServer.PlayerState> setup = null)
		{
			return RestartAsNewPlayer(p =>
			{
				p.FtueEnabled = false;
				p.ActiveTokenId = 1;
				// 86400 seconds puts the next bonus one day after now.
				p.BonusNextTime = Frames.Now + 86400;
				// The test's own setup runs last and may override these values.
				setup?.Invoke(p);
			});
		}

		/// <summary>The login method that the game keeps in its settings (<c>LoginMethodUtil.LoginMethod</c> as a number).</summary>
		public static int LoginMethod
		{
			get { return Settings.GetInt(LoginMethodUtil.LOGIN_METHOD_PREF, 0); }
		}

		/// <summary>Unlinks the Facebook stand-in's test user from the players linked to it before, so that its next login links the player in the game now.</summary>
		public static void UnlinkTheFacebookTestUser()
		{
			foreach (GameServer.PlayerState linked in Frames.Server.Players.Where(p => p.FacebookId == FB.TestUserId))
			{
				Frames.Server.Change(linked.Id, p => p.FacebookId = null);
			}
		}

		/// <summary>Logs out of Facebook as the settings' logout does: the Facebook stand-in's logout and the guest login method.</summary>
		public static void LogOutOfFacebook()
		{
			FB.LogOut();
			Settings.SetInt(LoginMethodUtil.LOGIN_METHOD_PREF, (int)LoginMethodUtil.LoginMethod.Guest);
		}

		/// <summary>The requests of the name that the server stand-in has received for the player, oldest first.</summary>
		public static GameServer.ReceivedRequest[] Requests(string name, GameServer.PlayerState player)
		{
			// Requests without a playerId field are skipped, not looked up.
			return Frames.Server.Requests.Where(r => r.Name == name && r.Fields.ContainsKey("playerId") && r.Fields["playerId"] == player.Id.ToString()).ToArray();
		}

		/// <summary>How many requests of the name the server stand-in has received, from any player.</summary>
		public static int Count(string request)
		{
			return Frames.Server.Requests.Count(r => r.Name == request);
		}

		/// <summary>How many requests of the name the server stand-in has received for the player.</summary>
		public static int Sent(GameServer.PlayerState player, string request)
		{
			return Requests(request, player).Length;
		}

		/// <summary>Runs frames (see <see cref="Frames.Until"/>) until the condition holds, keeping the preloader's tracker.</summary>
		public static bool Until(Func<bool> condition, double seconds = 20)
		{
			// The tracker leaves the loading manager once it is done, so the last one found is
			// kept when the lookup returns null.
			return Frames.Until(condition, seconds, () => PreloaderTracker = LoadingManager.GetTracker(PreloaderController.PRELOADER_ID) ?? PreloaderTracker);
		}

		/// <summary>Runs frames until an object of the type is there (a popup has opened), asserting that it comes within the seconds.</summary>
		public static T Shown<T>(double seconds = 20) where T : Object
		{
			T shown = null;
			Assert.True(Until(() => (shown = Object.FindObjectOfType<T>()) != null, seconds), typeof(T).Name + " did not show");
			return shown;
		}

		/// <summary>Runs frames until the popup has started its show animation (its animator's bShow; at once when it has no animator).</summary>
		public static void ShowAnimationStarted(Component popup)
		{
			Animator animator = popup.GetComponent<Animator>();
			// The animator is looked up once. A popup without one counts as started at once.
			Assert.True(Until(() => animator == null || animator.GetBool("bShow")), popup.GetType().Name + " did not play its show animation");
		}

		/// <summary>Waits until a popup of the type is open (see <see cref="Shown{T}"/>) and has started its show animation (when a player can tap it).</summary>
		public static T ShownWithItsAnimation<T>(double seconds = 20) where T : Component
		{
			T popup = Shown<T>(seconds);
			ShowAnimationStarted(popup);
			return popup;
		}

		/// <summary>Runs frames until the popup has closed (destroyed), asserting that it does.</summary>
		public static void Closed(Component popup)
		{
			// A destroyed Unity object compares equal to null, which ends the wait.
			Assert.True(Until(() => popup == null), popup.name + " did not close");
		}

		/// <summary>Calls the handlers of the button at the path under the root (its <c>onClick</c>, whether or not it takes input).</summary>
		public static void Click(Component root, string path)
		{
			root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
		}

		/// <summary>A player's tap on a button of the popup (the handler that the prefab wires; nothing when the button takes no input).</summary>
		public static void PointerClick(Component popup, string path)
		{
			popup.transform.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		/// <summary>Taps the popup's button until the popup takes it (once its line or its show has finished) and has closed.</summary>
		public static void TapUntilClosed(Component popup, string path)
		{
			Button button = popup.transform.Find(path).GetComponent<Button>();
			Assert.True(Until(() =>
			{
				// Clicks on every frame, because the popup may ignore taps until it is ready.
				button.onClick.Invoke();
				return popup == null;
			}), popup.GetType().Name + " did not close");
		}

		/// <summary>The text of the text component at the path under the root.</summary>
		public static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		/// <summary>The text of the last active object at the full path (from its root object, as "Dashboard/Currencies/Coins").</summary>
		public static string Text(string path)
		{
			return Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		/// <summary>The last active object at the full path from its root object, or null.</summary>
		public static GameObject Find(string path)
		{
			// When several active objects share the path, the last one is taken.
			return EngineLoop.AllObjects.LastOrDefault(go => go.activeInHierarchy && Host.GameHost.PathOf(go.transform) == path);
		}

		/// <summary>The coins that the lobby's dashboard shows.</summary>
		public static string DashboardCoins
		{
			get { return Text(Object.FindObjectOfType<LobbyDashboardView>(), "Currencies/Coins"); }
		}

		/// <summary>Taps the play button of the lobby's machine for the slot.</summary>
		public static void TapPlay(int slotId)
		{
			// Throws unless exactly one machine in the lobby has the slot id.
			SlotMachineView machine = Object.FindObjectsOfType(typeof(SlotMachineView)).Cast<SlotMachineView>().Single(m => m.SlotId == slotId);
			TheGame.Click(machine, "PlayButton");
		}

		/// <summary>Runs frames until the slot's loading tracker, caught while it loads, is done and the loading screen gone.</summary>
		public static void SlotLoaded()
		{
			LoadingTracker tracker = null;
			// The tracker is caught while it is registered and then kept, because it may leave the
			// loading manager once done.
			Assert.True(Until(() => (tracker = tracker ?? LoadingManager.GetTracker(SlotGameState.SLOT_GAME_STATE_LOADER_ID)) != null && tracker.isDone));
			Assert.True(Until(() => Object.FindObjectOfType<LoadingController>() == null));
		}

		/// <summary>Taps the slot's home button and runs frames until the game is back in the lobby, its loading screen gone.</summary>
		public static void HomeToTheLobby()
		{
			Assert.True(Host.GameHost.Click("HomeButton"));
			Assert.True(Until(() => InLobby && Object.FindObjectOfType<LoadingController>() == null));
		}
	}
}
