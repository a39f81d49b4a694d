using CYNOVIA.SceneManagement;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Loads a scene (replacing the current one) with a payload for it through the <see cref="PayloadSceneManager"/>;
	/// done when the scene is loaded.
	/// </summary>
	public class LoadSceneTrackable : ILoadingTrackable
	{
		private readonly string _sceneName;
		private readonly object[] _payload;

		private AsyncOperation _operation;

		public LoadSceneTrackable(string sceneName, params object[] payload)
		{
			_sceneName = sceneName;
			_payload = payload;
		}

		public bool isDone
		{
			get { return _operation != null && _operation.isDone; }
		}

		public float progress
		{
			get { return _operation != null ? _operation.progress : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			_operation = PayloadSceneManager.LoadSceneAsyncWithPayload(_sceneName, _payload);
		}
	}
}
