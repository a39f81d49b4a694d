// Stand-in for Unity's UnityEngine.Application (engine stand-in; Unity cannot run here).
// The run's own folders: persistentDataPath under CYNOVIA_DATA_DIR (else ./data), Resources next to the program.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Gives fixed answers for the platform (always Android), version and identity, roots
	/// persistent data in a folder it creates, and keeps hooks for the log, opened URLs and
	/// low-memory warnings.
	/// </summary>
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public enum ApplicationInstallMode
	{
		Unknown,
		Store,
		DeveloperBuild,
		Adhoc,
		Enterprise,
		Editor
	}

	public enum ApplicationSandboxType
	{
		Unknown,
		NotSandboxed,
		Sandboxed,
		SandboxBroken
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		private static string _persistentDataPath;

		public static event LogCallback logMessageReceived;
		public static event LowMemoryCallback lowMemory;

		/// <summary>Whether log lines are printed to the console (the host prints them).</summary>
		public static bool PrintLog = true;

		/// <summary>What the stand-in answers for the network; a test or the host may take it down.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>URLs the code asked the OS to open.</summary>
		public static readonly System.Collections.Generic.List<string> OpenedUrls = new System.Collections.Generic.List<string>();

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string version { get { return "1.0.0"; } }
		public static string productName { get { return "Monopoly Slots"; } }
		public static string identifier { get { return "com.cynovia.monopolyslots"; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static string absoluteURL { get { return string.Empty; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.DeveloperBuild; } }
		public static ApplicationSandboxType sandboxType { get { return ApplicationSandboxType.NotSandboxed; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					_persistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("CYNOVIA_DATA_DIR") ?? "data");
					Directory.CreateDirectory(_persistentDataPath);
				}
				return _persistentDataPath;
			}
			// Unlike Unity, where persistentDataPath is read-only, this path can be set, and
			// setting it creates the folder.
			set
			{
				_persistentDataPath = value;
				Directory.CreateDirectory(value);
			}
		}

		/// <summary>
		/// Unlike Unity, which hands the URL to the OS, this only records the URL in OpenedUrls and
		/// logs it.
		/// </summary>
		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			EngineLoop.Broadcast("OnApplicationQuit");
		}

		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			delegateMethod(string.Empty, false, "Advertising identifier is not available");
			return false;
		}

		/// <summary>The stand-in raises the low-memory warning when a test or the host asks.</summary>
		public static void RaiseLowMemory()
		{
			lowMemory?.Invoke();
		}

		internal static void Post(string message, LogType type, string stackTrace = null)
		{
			if (PrintLog)
			{
				Console.WriteLine("[{0:F2}] {1}: {2}", Time.time, type, message);
				if (type == LogType.Exception)
				{
					Console.WriteLine(stackTrace);
				}
			}
			logMessageReceived?.Invoke(message, stackTrace ?? string.Empty, type);
		}
	}
}
