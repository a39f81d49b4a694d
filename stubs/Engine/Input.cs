// Stand-in for Unity's UnityEngine.Input and KeyCode (engine stand-in; Unity cannot run here).
// No device: nothing is pressed and nothing moves unless a test or the host says so (SimulateMouseButton, SimulateKeyDown,
// mousePosition); a press or release so made is seen during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32
	}

	public static class Input
	{
		private static readonly bool[] _held = new bool[3];
		private static readonly int[] _downFrame = { -1, -1, -1 };
		private static readonly int[] _upFrame = { -1, -1, -1 };
		private static readonly Dictionary<KeyCode, int> _keyDownFrame = new Dictionary<KeyCode, int>();

		/// <summary>The pointer in screen pixels (a test or the host may move it).</summary>
		public static Vector3 mousePosition { get; set; }

		public static Vector3 acceleration
		{
			get { return Vector3.zero; }
		}

		public static bool GetMouseButton(int button)
		{
			return _held[button] || _downFrame[button] == Time.frameCount;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return _downFrame[button] == Time.frameCount;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return _upFrame[button] == Time.frameCount;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int frame;
			return _keyDownFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
		}

		/// <summary>Presses (true) or releases (false) a mouse button, seen from the next frame on.</summary>
		public static void SimulateMouseButton(int button, bool down)
		{
			_held[button] = down;
			if (down)
			{
				_downFrame[button] = Time.frameCount + 1;
			}
			else
			{
				_upFrame[button] = Time.frameCount + 1;
			}
		}

		/// <summary>Presses a key for the next frame.</summary>
		public static void SimulateKeyDown(KeyCode key)
		{
			_keyDownFrame[key] = Time.frameCount + 1;
		}
	}
}
