// Stand-in for the Upsight SDK for Unity (Upsight, UpsightPurchaseResolution, UpsightExtensions): analytics that records what it is sent.
using System;
using System.Collections.Generic;

public enum UpsightPurchaseResolution
{
	Buy,
	Purchased
}

/// <summary>
/// The SDK's calls. Keeps the events (custom, milestone, monetization) and the user attributes it is sent.
/// </summary>
public static class Upsight
{
	/// <summary>One event as sent: its kind ("custom", "milestone", "monetization"), its name (event name, scope or product) and its properties.</summary>
	public class Event
	{
		public string Kind;
		public string Name;
		public Dictionary<string, object> Properties;
	}

	/// <summary>Every event sent, oldest first.</summary>
	public static readonly List<Event> Events = new List<Event>();

	/// <summary>The user attributes as last set.</summary>
	public static readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();

	/// <summary>The last location set (latitude, longitude), or null.</summary>
	public static double[] Location;

	/// <summary>
	/// Empty in this stub, so nothing is started and no call here needs it first, unlike the
	/// Upsight SDK, whose init starts its native session.
	/// </summary>
	public static void init()
	{
	}

	public static void recordCustomEvent(string eventName, Dictionary<string, object> properties = null)
	{
		Record("custom", eventName, properties);
	}

	public static void recordMilestoneEvent(string scope, Dictionary<string, object> properties = null)
	{
		Record("milestone", scope, properties);
	}

	public static void recordMonetizationEvent(double totalPrice, string currency, UpsightPurchaseResolution resolution, string product = null, double price = 0, int quantity = 1, Dictionary<string, object> properties = null)
	{
		Event record = Record("monetization", product, properties);
		record.Properties["total_price"] = totalPrice;
		record.Properties["currency"] = currency;
		record.Properties["resolution"] = resolution.ToString();
		record.Properties["price"] = price;
		record.Properties["quantity"] = quantity;
	}

	public static void setUserAttributeBool(string key, bool value)
	{
		Attributes[key] = value;
	}

	public static void setUserAttributeInt(string key, int value)
	{
		Attributes[key] = value;
	}

	public static void setUserAttributeString(string key, string value)
	{
		Attributes[key] = value;
	}

	public static string getUserAttributeString(string key)
	{
		object value;
		return Attributes.TryGetValue(key, out value) ? value as string : null;
	}

	public static void setLocation(double latitude, double longitude)
	{
		Location = new[] { latitude, longitude };
	}

	private static Event Record(string kind, string name, Dictionary<string, object> properties)
	{
		Event record = new Event { Kind = kind, Name = name, Properties = properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>() };
		Events.Add(record);
		return record;
	}
}

public static class UpsightExtensions
{
	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static double ToUnixTimestamp(this DateTime dateTime)
	{
		return (dateTime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
	}
}
