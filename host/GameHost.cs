using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Does the engine's part of the app: registers the scenes built into the app (host/Scenes), loads the main scene
	/// whose GameObject holds <c>Game</c>, and runs frames. The program and the tests start the game through it.
	/// </summary>
	public static class GameHost
	{
		public const string MAIN_SCENE = "Main";

		/// <summary>Starts the game server stand-in in this process when nothing answers on its port.</summary>
		public static GameServer.Server EnsureServer(int port)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect("127.0.0.1", port);
					return null;
				}
			}
			catch (SocketException)
			{
				GameServer.Server server = new GameServer.Server();
				server.SetUp(null);
				server.Start(port);
				Debug.LogFormat("Started the game server stand-in on {0}", server.BaseUrl);
				return server;
			}
		}

		/// <summary>Registers the built-in scenes and loads the main scene: the game starts on the next frame.</summary>
		public static void Start()
		{
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Scenes"), "*.json"))
			{
				SceneManager.RegisterBuiltInScene(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
			}
			SceneManager.LoadScene(MAIN_SCENE);
		}

		/// <summary>A player's tap on a button: the handler that the prefab wires, found by the button's object name or path.</summary>
		public static bool Click(string nameOrPath)
		{
			Button button = EngineLoop.AllObjects
				.Where(go => go.activeInHierarchy && (go.name == nameOrPath || PathOf(go.transform).EndsWith(nameOrPath)))
				.Select(go => go.GetComponent<Button>())
				.LastOrDefault(b => b != null);
			if (button == null)
			{
				return false;
			}
			button.onClick.Invoke();
			return true;
		}

		private static string PathOf(Transform transform)
		{
			return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
		}
	}
}
