// Stand-in for Unity's UnityEngine.Time (engine stand-in; Unity cannot run here): the clock moves by EngineLoop's frames.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// These return the scaled clock here, unlike Unity, where unscaled time and delta ignore
		/// timeScale.
		/// </summary>
		public static float unscaledTime { get { return time; } }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float frameTime)
		{
			deltaTime = frameTime * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
