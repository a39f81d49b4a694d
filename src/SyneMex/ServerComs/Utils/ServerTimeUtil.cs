/*
 * Tracks the gap between the client clock and the server clock, both as seconds since the Unix
 * epoch. Setting ServerTime stores the server's value and its offset from the current client time.
 * The conversion methods shift by that offset, which is zero until ServerTime is first set.
 */
using System;
using UnityEngine;

namespace SyneMex.ServerComs.Utils
{
	public static class ServerTimeUtil
	{
		private static double _serverTime = UpsightExtensions.ToUnixTimestamp(DateTime.UtcNow);
		private static double _serverTimeOffset = 0;
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double ServerTime
		{
			get { return _serverTime; }
			set
			{
				_serverTime = value;
				// Example: with the client at 1000 s and the server reporting 990 s, the offset is
				// 10, so serverTimeNow five seconds later returns 995.
				_serverTimeOffset = (DateTime.UtcNow - UnixEpoch).TotalSeconds - _serverTime;
			}
		}

		public static double ServerTimeOffset { get { return _serverTimeOffset; } }

		public static double serverTimeNow()
		{
			return clientToServerTime((DateTime.UtcNow - UnixEpoch).TotalSeconds);
		}

		public static double clientToServerTime(double clientTime)
		{
			return clientTime - _serverTimeOffset;
		}

		public static DateTime clientToServerDateTime(DateTime clientDateTime)
		{
			return clientDateTime.AddSeconds(-_serverTimeOffset);
		}

		public static double serverToClientTime(double serverTime)
		{
			return serverTime + _serverTimeOffset;
		}

		public static DateTime serverToClientDateTime(DateTime serverDateTime)
		{
			return serverDateTime.AddSeconds(_serverTimeOffset);
		}

		public static DateTime FromSecondsSinceUnixEpoch(double seconds)
		{
			return UnixEpoch.AddSeconds(seconds);
		}

		public static DateTime GetServerDateTime()
		{
			return FromSecondsSinceUnixEpoch(ServerTime);
		}
	}
}
