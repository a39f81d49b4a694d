using System.Collections.Generic;
using System.Diagnostics;

namespace SyneMex.Utils
{
	/// <summary>
	/// Named stopwatches for timing (load steps, time in the background, play time).
	/// A name that was never started reads as 0.
	/// </summary>
	public static class StopwatchUtil
	{
		private static readonly Dictionary<string, Stopwatch> _stopwatches = new Dictionary<string, Stopwatch>();

		/// <summary>
		/// Starts timing under the name, from zero again if it was already running.
		/// </summary>
		public static void Start(string name)
		{
			Stopwatch stopwatch;
			if (!_stopwatches.TryGetValue(name, out stopwatch))
			{
				stopwatch = new Stopwatch();
				_stopwatches.Add(name, stopwatch);
			}
			stopwatch.Restart();
		}

		/// <summary>
		/// The seconds since the name was started, without stopping it.
		/// </summary>
		public static double DeltaInFractionalSeconds(string name)
		{
			Stopwatch stopwatch;
			return _stopwatches.TryGetValue(name, out stopwatch) ? stopwatch.Elapsed.TotalSeconds : 0;
		}

		/// <summary>
		/// Stops the name and returns the seconds it ran.
		/// </summary>
		public static double StopInFractionalSeconds(string name)
		{
			Stopwatch stopwatch;
			if (!_stopwatches.TryGetValue(name, out stopwatch))
			{
				return 0;
			}
			_stopwatches.Remove(name);
			stopwatch.Stop();
			return stopwatch.Elapsed.TotalSeconds;
		}

		/// <summary>
		/// Stops the name and returns the whole seconds it ran.
		/// </summary>
		public static double StopInSeconds(string name)
		{
			return System.Math.Floor(StopInFractionalSeconds(name));
		}

		/// <summary>
		/// Forgets every name.
		/// </summary>
		public static void Reset()
		{
			_stopwatches.Clear();
		}
	}
}
