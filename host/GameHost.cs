using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Does the engine's part of the app: registers the scenes built into the app (host/Scenes), loads the main scene
	/// whose GameObject holds <c>Game</c>, and runs frames. The program and the tests start the game through it.
	/// It is also the player's screen and fingers: objects are named by their name or path (from the root object), with
	/// "#N" for the Nth of several active objects sharing one path, as <see cref="Screen"/> prints them.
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

		/// <summary>Registers the built-in scenes and loads the scene (the main one unless named): it starts on the next frame.</summary>
		public static void Start(string scene = MAIN_SCENE)
		{
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Scenes"), "*.json"))
			{
				SceneManager.RegisterBuiltInScene(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
			}
			SceneManager.LoadScene(scene);
		}

		/// <summary>
		/// A player's tap on a button or toggle, as the event system sends it: pointer down, up and click to the object's
		/// handlers (a turned-off control ignores them). False when no such object is on the screen.
		/// </summary>
		public static bool Click(string name)
		{
			GameObject target = Find<IPointerClickHandler>(name);
			if (target == null)
			{
				return false;
			}
			PointerEventData tap = new PointerEventData(EventSystem.current);
			Array.ForEach(target.GetComponents<IPointerDownHandler>(), h => h.OnPointerDown(tap));
			Array.ForEach(target.GetComponents<IPointerUpHandler>(), h => h.OnPointerUp(tap));
			Array.ForEach(target.GetComponents<IPointerClickHandler>(), h => h.OnPointerClick(tap));
			return true;
		}

		/// <summary>A player's typing: the input field's text becomes the text (a turned-off field takes none). False when no such field.</summary>
		public static bool Type(string name, string text)
		{
			InputField field = Find<InputField>(name)?.GetComponent<InputField>();
			if (field != null && field.IsInteractable())
			{
				field.text = text;
			}
			return field != null;
		}

		/// <summary>A player's pick of the dropdown's option with the text (a turned-off dropdown takes none). False when no such dropdown or option.</summary>
		public static bool Choose(string name, string option)
		{
			Dropdown dropdown = Find<Dropdown>(name)?.GetComponent<Dropdown>();
			int index = dropdown == null ? -1 : dropdown.options.FindIndex(o => o.text == option);
			if (index >= 0 && dropdown.IsInteractable())
			{
				dropdown.value = index;
			}
			return index >= 0;
		}

		/// <summary>
		/// What the screen shows now: a line for each active object with a text, button, toggle, input field, dropdown or
		/// slider: its path ("#N" when several share it), its text or value, and "(turned off)" for a control that takes no input.
		/// </summary>
		public static IEnumerable<string> Screen()
		{
			var objects = EngineLoop.AllObjects.Where(go => go.activeInHierarchy).Select(go => new { go, path = PathOf(go.transform) }).ToList();
			ILookup<string, GameObject> byPath = objects.ToLookup(o => o.path, o => o.go);
			foreach (var o in objects)
			{
				string shown = Shown(o.go);
				if (shown != null)
				{
					IEnumerable<GameObject> sharing = byPath[o.path];
					string place = sharing.Count() > 1 ? "#" + (sharing.TakeWhile(other => other != o.go).Count() + 1) : string.Empty;
					yield return o.path + place + ": " + shown;
				}
			}
		}

		private static string Shown(GameObject go)
		{
			List<string> parts = new List<string>();
			foreach (Component component in go.GetComponents<Component>())
			{
				switch (component)
				{
					case Text text: parts.Add(Quoted(text.text)); break;
					case TMP_Text text: parts.Add(Quoted(text.text)); break;
					case Button _: parts.Add("button"); break;
					case Toggle toggle: parts.Add(toggle.isOn ? "toggle on" : "toggle off"); break;
					case InputField field: parts.Add("input " + Quoted(field.text)); break;
					case Dropdown dropdown: parts.Add("dropdown " + Quoted(dropdown.options.ElementAtOrDefault(dropdown.value)?.text)); break;
					case Slider slider: parts.Add("slider " + slider.value); break;
					default: continue;
				}
				if (component is Selectable control && !control.IsInteractable())
				{
					parts.Add("(turned off)");
				}
			}
			return parts.Count == 0 ? null : string.Join(" ", parts);
		}

		private static string Quoted(string text)
		{
			return "\"" + (text ?? string.Empty).Replace("\n", "\\n") + "\"";
		}

		/// <summary>The active object named by its name or path ("#N" for the Nth sharing it; else the last holding a T), or null.</summary>
		private static GameObject Find<T>(string name)
		{
			int hash = name.LastIndexOf('#');
			int place;
			if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out place))
			{
				hash = name.Length;
				place = 0;
			}
			string path = name.Substring(0, hash);
			List<GameObject> named = EngineLoop.AllObjects
				.Where(go => go.activeInHierarchy && ("/" + PathOf(go.transform)).EndsWith("/" + path))
				.ToList();
			GameObject found = place > 0 ? named.ElementAtOrDefault(place - 1) : named.LastOrDefault(go => go.GetComponents<T>().Length > 0);
			return found != null && found.GetComponents<T>().Length > 0 ? found : null;
		}

		/// <summary>The object's path from its root object, as "Dashboard/Currencies/Coins".</summary>
		public static string PathOf(Transform transform)
		{
			return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
		}
	}
}
