/*
 * Checks what the game sends outward around a pause, a resume and a restart: the Teak
 * notifications it schedules and cancels, the app badge, the stats records appended to the
 * Firehose file and the Upsight events, Adjust's configuration and tracked events, and the log
 * lines sent over UDP syslog. SyslogListener binds a loopback UDP socket to a free port and queues
 * every datagram from a background thread for the tests to read. Pause and Resume broadcast
 * OnApplicationPause and run one frame. FirehoseRecords reads only bytes past an offset taken
 * before the step under test and keeps the current player's records, so records written earlier in
 * the run are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AmazonUnity.KinesisFirehose;
using com.adjust.sdk;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using Newtonsoft.Json.Linq;
using SyneMex.ShortcutBadger;
using SyneMex.Tools.SystemInfoPlus;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The UDP listener that the test server names as the players' syslog server (<c>Frames.Server</c> sets it before the
	/// game's first login, since the client stops its syslog for good when a login names none): it keeps every line it reads.
	/// </summary>
	internal static class SyslogListener
	{
		/// <summary>
		/// Created once, when the class is initialised, and left open for the rest of the process.
		/// </summary>
		private static readonly UdpClient _socket = Listen();
		/// <summary>
		/// A concurrent queue because the receiving thread adds lines while tests read them.
		/// </summary>
		private static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();

		/// <summary>The <c>host:port</c> it listens on.</summary>
		public static string Address
		{
			// The port is whichever one the OS gave the socket bound to port 0.
			get { return "127.0.0.1:" + ((IPEndPoint)_socket.Client.LocalEndPoint).Port; }
		}

		/// <summary>The lines read so far, oldest first.</summary>
		public static string[] Lines
		{
			// A snapshot: lines that arrive later do not change an array already returned.
			get { return _lines.ToArray(); }
		}

		private static UdpClient Listen()
		{
			// Binding the loopback address to port 0 lets the OS choose a free port, so only local
			// senders reach it.
			UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			// A background thread does not keep the process alive; Receive blocks until a datagram
			// arrives, fills in the sender, and each datagram is queued as one UTF-8 line. The
			// loop has no exit, so the thread runs until the process ends or Receive throws.
			new Thread(() =>
			{
				IPEndPoint from = null;
				while (true)
				{
					_lines.Enqueue(Encoding.UTF8.GetString(socket.Receive(ref from)));
				}
			}) { IsBackground = true }.Start();
			return socket;
		}
	}

	/// <summary>
	/// The notifications and app badge of a pause and a resume, and the analytics (the stats that reach
	/// the Firehose file and Upsight, Adjust's start, the log lines that reach the syslog server).
	/// </summary>
	public class NotificationsAndStatsTests
	{
		/// <summary>
		/// Declared as long to match the notification delays they are compared with.
		/// </summary>
		private const long HOUR = 3600, DAY = 86400;

		/// <summary>A gift id of its own (the client remembers collected gift ids across resets).</summary>
		private static string Unique(string id)
		{
			// Format "N" gives 32 hex digits with no hyphens, so an id reads like gift_welcome_
			// followed by those digits.
			return id + "_" + Guid.NewGuid().ToString("N");
		}

		private static GameServer.Gift Income(string id, long availableAt, string creativeId)
		{
			// A periodic income of 2500 every four hours that expires a year ahead; availableAt
			// sets when it becomes due and creativeId picks its notification, with null meaning
			// none is scheduled.
			return new GameServer.Gift { Id = Unique(id), Type = "income", SubType = "periodic", Name = id, Message = id + " is ready!", Amount = 2500, Interval = (int)(4 * HOUR), AvailableAt = availableAt, ExpiresAt = Frames.Now + 365 * DAY, CreativeId = creativeId };
		}

		/// <summary>Pauses the game as the OS does (the host's <c>pause</c>), runs a frame, and gives the notifications it scheduled.</summary>
		private static TeakNotification[] Pause()
		{
			// Counting before the pause and skipping that many returns only the notifications this
			// pause added.
			int scheduled = TeakNotification.Scheduled.Count;
			EngineLoop.Broadcast("OnApplicationPause", true);
			EngineLoop.RunFrame();
			return TeakNotification.Scheduled.Skip(scheduled).ToArray();
		}

		private static void Resume()
		{
			EngineLoop.Broadcast("OnApplicationPause", false);
			EngineLoop.RunFrame();
		}

		/// <summary>The current player's Firehose records (one JSON object a line) written after <paramref name="from"/> bytes of the file.</summary>
		private static List<JObject> FirehoseRecords(long from)
		{
			// OpenOrCreate creates an empty file if none exists, and FileShare.ReadWrite lets the
			// game keep appending while the test reads.
			using (FileStream file = new FileStream(AmazonKinesisFirehoseClient.FilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
			{
				file.Seek(from, SeekOrigin.Begin);
				// Lines that do not start with a brace, such as the empty piece after the final
				// newline, are skipped before parsing; player_id is compared as a string with the
				// model's id.
				return new StreamReader(file).ReadToEnd().Split('\n').Where(l => l.StartsWith("{")).Select(JObject.Parse)
					.Where(r => (string)r["player_id"] == PlayerModel.Instance.id.ToString()).ToList();
			}
		}

		private static long FirehoseLength
		{
			// A missing file counts as length 0, the same start an empty file gives.
			get { return File.Exists(AmazonKinesisFirehoseClient.FilePath) ? new FileInfo(AmazonKinesisFirehoseClient.FilePath).Length : 0; }
		}

		[Fact]
		public void PausingTheLobbySchedulesTheMailboxAndDailyBonusNotificationsAndResumingCancelsThem()
		{
			GameServer.PlayerState player = TheGame.RestartAsNewPlayer(p =>
			{
				p.Inbox.Clear();
				// Boardwalk's income is due in an hour, Park Place's is due now, and the welcome
				// gift has no creative id; of the three, only Boardwalk's gets a notification.
				p.Inbox.Add(Income("income_boardwalk", Frames.Now + HOUR, "income_ready"));
				p.Inbox.Add(Income("income_parkplace", Frames.Now, "income_ready"));
				p.Inbox.Add(new GameServer.Gift { Id = Unique("gift_welcome"), Name = "Welcome Gift", Message = "Welcome!", Amount = 10000, AvailableAt = Frames.Now, ExpiresAt = Frames.Now + 7 * DAY });
			});
			Assert.Equal("000000000000000", Teak.AppId);
			// Teak's user is the server player's id as a string.
			Assert.Equal(player.Id.ToString(), Teak.Instance.UserId);
			// the badge: one for a quest to view or complete, then the Park Place income and the welcome gift (Boardwalk's is not due)
			int questBadge = QuestModel.Instance.HasUnviewedQuest() || QuestModel.Instance.HasCompletableQuest() ? 1 : 0;

			TeakNotification[] scheduled = Pause();
			// The badge is read between the pause and the resume because resuming sets it back to
			// 0.
			int badge = ShortcutBadger.GetBadge();
			Resume();

			// A daily bonus notification follows the income one, a day ahead for this new player.
			Assert.Equal(new[] { "income_ready", "daily_bonus" }, scheduled.Select(n => n.CreativeId));
			// The delays are allowed up to a minute below the target: for one hour, 3540 to 3600
			// s.
			Assert.InRange(scheduled[0].DelayInSeconds, HOUR - 60, HOUR);
			Assert.InRange(scheduled[1].DelayInSeconds, DAY - 60, DAY);
			Assert.Equal("Your Daily Bonus is ready!", scheduled[1].DefaultMessage);
			Assert.Equal(questBadge + 2, badge);
			Assert.Empty(TeakNotification.Scheduled);
			// The resume must cancel exactly the notifications the pause scheduled, in the same
			// order, as the last two cancellations.
			Assert.Equal(scheduled, TeakNotification.Cancelled.Skip(TeakNotification.Cancelled.Count - 2));
			Assert.Equal(0, ShortcutBadger.GetBadge());
			Assert.True(TheGame.InLobby);
			Assert.Equal(0, PopupManager.GetPopupCount());
		}

		[Fact]
		public void OnlyPeriodicAndNpcGiftsWithACreativeIdMoreThanAMinuteAheadAreScheduledAndOnlyOnceInitialized()
		{
			TheGame.RestartAsNewPlayer(p =>
			{
				p.Inbox.Clear();
				// Of these gifts only the NPC one is scheduled: the first is due in 30 s, inside
				// the one-minute margin; the second has no creative id; the last has a creative id
				// but neither the periodic nor the npc subtype.
				p.Inbox.Add(Income("income_soon", Frames.Now + 30, "income_ready"));
				p.Inbox.Add(Income("income_plain", Frames.Now + 2 * HOUR, null));
				p.Inbox.Add(new GameServer.Gift { Id = Unique("gift_npc"), SubType = "npc", Name = "Rich Uncle", Message = "A gift!", Amount = 1000, AvailableAt = Frames.Now + 2 * HOUR, ExpiresAt = Frames.Now + 7 * DAY, CreativeId = "npc_gift" });
				p.Inbox.Add(new GameServer.Gift { Id = Unique("gift_crm"), Name = "News", Message = "News!", Amount = 1000, AvailableAt = Frames.Now + 2 * HOUR, ExpiresAt = Frames.Now + 7 * DAY, CreativeId = "crm_gift" });
			});

			TeakNotification[] scheduled = Pause();
			Resume();
			Assert.Equal(new[] { "npc_gift", "daily_bonus" }, scheduled.Select(n => n.CreativeId));

			// After a reset the game is starting again, and a pause before it reaches the lobby
			// must schedule nothing; StartedInLobby then waits for the lobby.
			TheGame.RaiseReset();
			TeakNotification[] whileStarting = Pause();
			TheGame.StartedInLobby();
			Assert.Empty(whileStarting);
		}

		[Fact]
		public void AStartUpsAndANewPlayersFirstSlotAndSpinsStatsReachTheFirehoseAndUpsightWithTheFieldsTheirStatsDataMaps()
		{
			// The lobby is reached first so the restart below is a full start whose records come
			// after the offset taken next.
			TheGame.StartedInLobby();
			long firehose = FirehoseLength;
			int events = Upsight.Events.Count;
			List<string> unmapped = new List<string>();
			// These log prefixes mark a stat with no mapping in its stats data; the test requires
			// that the restart logs none.
			Application.LogCallback keep = (message, stack, type) =>
			{
				if (message.StartsWith("Could not find stats data") || message.StartsWith("[StatsDataModel]"))
					unmapped.Add(message);
			};
			Application.logMessageReceived += keep;
			try
			{
				TheGame.Restart();
			}
			finally
			{
				Application.logMessageReceived -= keep;
			}

			Assert.Empty(unmapped);
			List<JObject> records = FirehoseRecords(firehose);
			// Single requires exactly one session record for this player in the restart's part of
			// the file.
			JObject session = records.Single(r => (string)r["call_type"] == "session");
			Assert.Equal("start", (string)session["event_data"]["event_name"]);
			Assert.Equal(SystemInfoService.Instance.Info.DeviceName, (string)session["event_data"]["device_name"]);
			Assert.Equal("mc", (string)session["game_id"]);
			JObject lobbyLoaded = records.Single(r => (string)r["event_data"]["event_name"] == "lobby_loaded");
			Assert.Equal("loading", (string)lobbyLoaded["call_type"]);
			Assert.True((double)lobbyLoaded["event_data"]["time_to_load"] > 0);
			Assert.Equal(PlayerModel.Instance.totalLifetimeSessions, (int)session["session_num"]);

			Upsight.Event sessionEvent = Upsight.Events.Skip(events).Single(e => e.Name == "session_start");
			Assert.Equal(SystemInfoService.Instance.Info.DeviceName, sessionEvent.Properties["device_name"]);
			Assert.Equal(PlayerModel.Instance.credits, sessionEvent.Properties["bankroll"]);
			Assert.Contains(Upsight.Events.Skip(events), e => e.Name == "loading_lobby_loaded" && e.Properties.ContainsKey("time_to_load"));
			Assert.Equal(PlayerModel.Instance.id.ToString(), Upsight.Attributes["player_id"]);

			Assert.Equal(ConfigModel.Instance.adjustToken, Adjust.Config.appToken);
			Assert.Equal(AdjustEnvironment.Sandbox, Adjust.Config.environment);
			Assert.Contains(Upsight.Events, e => e.Name == "adjust_attribution" && (string)e.Properties["tracker_name"] == "Organic");

			// NextWins makes the first spin win 200; the offsets and counts are taken again after
			// this restart so only the slot's records are checked.
			GameServer.PlayerState player = TheGame.RestartAsPlainPlayer(p => p.NextWins.Enqueue(200));
			firehose = FirehoseLength;
			events = Upsight.Events.Count;
			int tracked = Adjust.TrackedEvents.Count;
			TheGame.TapPlay(1);
			TheGame.SlotLoaded();
			Assert.True(Host.GameHost.Click("Spin"));
			// Waits until spin_completed is in the file, which can lag behind the spin itself.
			Assert.True(TheGame.Until(() => FirehoseRecords(firehose).Any(r => (string)r["event_data"]["event_name"] == "spin_completed")));

			Assert.Equal(new[] { "CORE_FUNNEL_COMPLETED_TOKEN", "FIRST_SPIN_TOKEN" }, Adjust.TrackedEvents.Skip(tracked).Select(e => e.eventToken));
			records = FirehoseRecords(firehose);
			string[] slotStats = { "slot_loaded", "spin_started", "spin_completed" };
			// The records of one call type whose event is one of the three slot stats, in file
			// order.
			Func<string, JObject[]> sent = callType => records.Where(r => (string)r["call_type"] == callType && slotStats.Contains((string)r["event_data"]["event_name"])).ToArray();
			// Each slot stat is written twice, once as slots and once as new_player_first_events,
			// in the same order both times.
			Assert.Equal(slotStats, sent("slots").Select(r => (string)r["event_data"]["event_name"]));
			Assert.Equal(slotStats, sent("new_player_first_events").Select(r => (string)r["event_data"]["event_name"]));
			Assert.True((double)sent("slots")[0]["event_data"]["time_to_load_slot"] > 0);
			// A 100 bet is the slot's minimum here: min_bet true, max_bet false.
			Assert.Equal(100, (long)sent("slots")[1]["event_data"]["bet_amount"]);
			Assert.True((bool)sent("slots")[1]["event_data"]["min_bet"]);
			Assert.False((bool)sent("slots")[1]["event_data"]["max_bet"]);
			Assert.Equal(200, (long)sent("slots")[2]["event_data"]["win_amount"]);
			Assert.Contains(Upsight.Events.Skip(events), e => e.Name == "slots_spin_completed" && Convert.ToInt64(e.Properties["win_amount"]) == 200);
			Assert.Contains(Upsight.Events.Skip(events), e => e.Name == "new_player_first_events_spin_started");
			Assert.Equal(1, player.Spins);
			// Returns to the lobby so the next test starts there.
			TheGame.HomeToTheLobby();
		}

		[Fact]
		public void AnExceptionMutesTheStatsUntilTheGameResets()
		{
			TheGame.StartedInLobby();
			// A logged exception mutes the stats; the offset is taken after it so that both rounds
			// of pause and resume are read from the same point.
			Debug.LogException(new InvalidOperationException("a test's exception"));
			long firehose = FirehoseLength;

			Pause();
			Resume();

			// The muted round writes nothing for this player, so the last record after the restart
			// comes from the second round.
			Assert.Empty(FirehoseRecords(firehose));
			TheGame.Restart();
			Pause();
			Resume();
			Assert.Equal("low_power_mode", (string)FirehoseRecords(firehose).Last()["event_data"]["event_name"]);
			Assert.Equal(0, PopupManager.GetPopupCount());
		}

		[Fact]
		public void LogLinesReachTheSyslogServerThePlayerModelNamesWithThePlayerAndSeverity()
		{
			TheGame.StartedInLobby();
			Assert.Equal(SyslogListener.Address, PlayerModel.Instance.syslogServer);
			// A fresh mark tells this test's lines apart from every other line the listener has
			// queued.
			string mark = Guid.NewGuid().ToString("N");

			Debug.Log("syslog line " + mark);
			Debug.LogWarning("syslog warning " + mark);

			// UDP delivery reaches the listener's thread asynchronously, so this waits up to five
			// seconds for both lines.
			Assert.True(Frames.Until(() => SyslogListener.Lines.Count(l => l.Contains(mark)) == 2, 5));
			string[] lines = SyslogListener.Lines.Where(l => l.Contains(mark)).ToArray();
			// A syslog priority is facility times 8 plus severity: 15 is facility 1 (user) with
			// severity 7 (debug) for Debug.Log, and 12 is facility 1 with severity 4 (warning) for
			// LogWarning. The info line is expected to arrive first.
			Assert.StartsWith("<15>", lines[0]);
			Assert.StartsWith("<12>", lines[1]);
			Assert.All(lines, l => Assert.Contains("P:" + PlayerModel.Instance.id + " syslog ", l));
			// The client-version line is expected to have been sent at some point in the run.
			Assert.Contains(SyslogListener.Lines, l => l.Contains("Running client version"));
		}
	}
}
