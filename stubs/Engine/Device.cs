// Stand-in for Unity's device and platform classes: Screen, SystemInfo, SleepTimeout, GUIUtility, GL, Profiler (engine stand-in; Unity cannot run here).
// The stand-in device is a landscape 1920x1080 phone; the clipboard and the screen settings are kept.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
		public static float dpi { get { return 326f; } }
		public static bool fullScreen { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Phone"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		/// <summary>The device id the login sends: CYNOVIA_DEVICE_ID, else a fixed one; a test may set its own.</summary>
		public static string deviceUniqueIdentifier { get; set; } = Environment.GetEnvironmentVariable("CYNOVIA_DEVICE_ID") ?? "standin-device-0001";
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 2000; } }
		public static string processorType { get { return "ARMv7 VFPv3 NEON"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	public static class GUIUtility
	{
		/// <summary>The clipboard.</summary>
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}

	public static class GL
	{
		/// <summary>Nothing is drawn here.</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static long GetTotalAllocatedMemoryLong()
		{
			return GC.GetTotalMemory(false);
		}
	}
}
