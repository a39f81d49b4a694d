// Stand-in for the Teak SDK for Unity (Teak, TeakNotification with Reply, TeakReward): notifications kept in lists, nothing is shown.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The SDK's singleton: keys, the identified user and the launch/reward events (raised by the device; nothing raises them here).
/// </summary>
public class Teak
{
	private static readonly Teak _instance = new Teak();

	public static string AppId { get; set; }

	public static string APIKey { get; set; }

	public static Teak Instance
	{
		get { return _instance; }
	}

	public event Action<TeakNotification> OnLaunchedFromNotification;

	public event Action<TeakReward> OnReward;

	/// <summary>The user id given to IdentifyUser, or null.</summary>
	public string UserId { get; private set; }

	public void IdentifyUser(string userIdentifier)
	{
		UserId = userIdentifier;
	}
}

/// <summary>
/// A local notification. The static calls are coroutines, as in the SDK; they keep what is scheduled and cancelled.
/// </summary>
public class TeakNotification
{
	public struct Reply
	{
		public enum ReplyStatus
		{
			Ok,
			UnconfiguredKey,
			InvalidDevice,
			InternalError
		}

		public ReplyStatus Status;
		public List<TeakNotification> Notifications;
	}

	private static int _scheduleCount;

	/// <summary>Notifications scheduled and not cancelled, oldest first.</summary>
	public static readonly List<TeakNotification> Scheduled = new List<TeakNotification>();

	/// <summary>Notifications cancelled, oldest first.</summary>
	public static readonly List<TeakNotification> Cancelled = new List<TeakNotification>();

	public bool Incentivized;
	public string ScheduleId;
	public string CreativeId;
	public string DefaultMessage;
	public long DelayInSeconds;

	public static IEnumerator ScheduleNotification(string creativeId, string defaultMessage, long delayInSeconds, Action<Reply> callback)
	{
		_scheduleCount++;
		TeakNotification notification = new TeakNotification
		{
			ScheduleId = _scheduleCount.ToString(),
			CreativeId = creativeId,
			DefaultMessage = defaultMessage,
			DelayInSeconds = delayInSeconds
		};
		Scheduled.Add(notification);
		if (callback != null)
			callback(new Reply { Status = Reply.ReplyStatus.Ok, Notifications = new List<TeakNotification> { notification } });
		yield break;
	}

	public static IEnumerator CancelAllScheduledNotifications(Action<Reply> callback)
	{
		List<TeakNotification> cancelled = new List<TeakNotification>(Scheduled);
		Scheduled.Clear();
		Cancelled.AddRange(cancelled);
		if (callback != null)
			callback(new Reply { Status = Reply.ReplyStatus.Ok, Notifications = cancelled });
		yield break;
	}
}

public class TeakReward
{
	public enum RewardStatus
	{
		GrantReward,
		InternalError
	}

	public RewardStatus Status;
	public string CreativeId;
	public Dictionary<string, object> Reward;
}
