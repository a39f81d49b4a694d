// Stand-in for Unity's UnityEngine.Debug and log types (engine stand-in; Unity cannot run here).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Sends each log, warning, error and exception to Application.Post with its LogType.
	/// isDebugBuild is fixed at true here, where Unity gives false in a release build.
	/// </summary>
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message)
		{
			Application.Post(Convert.ToString(message), LogType.Log);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Application.Post(Convert.ToString(message), LogType.Warning);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Application.Post(Convert.ToString(message), LogType.Error);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Application.Post(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
		}
	}
}
