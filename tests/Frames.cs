using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>The game server stand-in shared by the tests, the clock, and frames run until something holds.</summary>
	internal static class Frames
	{
		/// <summary>
		/// Started on first use and shared by every test. The assembly attribute keeps tests from
		/// running in parallel, so they take turns with it.
		/// </summary>
		private static GameServer.Server _server;

		public static GameServer.Server Server
		{
			get
			{
				if (_server == null)
				{
					_server = new GameServer.Server();
					_server.SyslogServer = SyslogListener.Address;
					_server.Start();
				}
				return _server;
			}
		}

		/// <summary>Now in whole seconds since the Unix epoch (UTC), as the game server stand-in counts its times.</summary>
		public static long Now
		{
			// Fractions are dropped: 12.9 s past a whole second counts as that second.
			get { return (long)Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds); }
		}

		/// <summary>Runs frames (with the real time that web requests need) until the condition holds or the seconds run out.</summary>
		public static bool Until(Func<bool> condition, double seconds = 20, Action eachFrame = null)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				// The condition is checked before the clock, so a condition that already holds
				// returns true whatever the seconds.
				if (clock.Elapsed.TotalSeconds > seconds)
				{
					return false;
				}
				EngineLoop.RunFrame();
				eachFrame?.Invoke();
				// The short sleep lets real time pass for web requests between frames.
				Thread.Sleep(2);
			}
			return true;
		}
	}
}
