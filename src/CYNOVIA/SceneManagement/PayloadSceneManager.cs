/*
 * Loads Unity scenes while keeping an argument array in a static field, so code in the newly
 * loaded scene can read it back through Payload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CYNOVIA.SceneManagement
{
	public class PayloadSceneManager : UnityEngine.SceneManagement.SceneManager
	{
		/// <summary>
		/// Every load call overwrites this array and nothing clears it, so Payload keeps the last
		/// call's values until the next load replaces them.
		/// </summary>
		private static object[] _payload;

		public static object[] Payload
		{
			get { return _payload; }
		}

		public static void LoadSceneWithPayload(string sceneName, params object[] payload)
		{
			_payload = payload;
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
		}

		public static void LoadSceneWithPayload(string sceneName, LoadSceneMode mode, params object[] payload)
		{
			_payload = payload;
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsyncWithPayload(string sceneName, params object[] payload)
		{
			_payload = payload;
			return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsyncWithPayload(string sceneName, LoadSceneMode mode, params object[] payload)
		{
			_payload = payload;
			return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, mode);
		}
	}
}
