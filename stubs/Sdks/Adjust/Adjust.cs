// Stand-in for the Adjust SDK for Unity (com.adjust.sdk.Adjust, AdjustAndroid, AdjustConfig, AdjustEvent, AdjustLogLevel): attribution that records what it is sent.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Verbose = 1,
		Debug,
		Info,
		Warn,
		Error,
		Assert,
		Suppress
	}

	/// <summary>
	/// The SDK's calls. Keeps the started config and the tracked events; answers through the config's delegates at once:
	/// a session, an organic attribution on start, a success for each event.
	/// </summary>
	public static class Adjust
	{
		/// <summary>
		/// Made once per run and given even before start, unlike the SDK, whose adid stays null
		/// until its server assigns one.
		/// </summary>
		private static readonly string _adid = Guid.NewGuid().ToString("N");

		/// <summary>The config given to start, or null before.</summary>
		public static AdjustConfig Config { get; private set; }

		/// <summary>Every event tracked, oldest first.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		/// <summary>
		/// Delegates run inside this call and failure delegates never run; the SDK answers later
		/// and can report failures.
		/// </summary>
		public static void start(AdjustConfig adjustConfig)
		{
			Config = adjustConfig;
			if (adjustConfig.sessionSuccessDelegate != null)
				adjustConfig.sessionSuccessDelegate(new AdjustSessionSuccess { Message = "Session tracked", Timestamp = Timestamp(), Adid = _adid });
			if (adjustConfig.attributionChangedDelegate != null)
				adjustConfig.attributionChangedDelegate(new AdjustAttribution { trackerName = "Organic", trackerToken = "organic", network = "Organic", adid = _adid });
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			TrackedEvents.Add(adjustEvent);
			if (Config != null && Config.eventSuccessDelegate != null)
				Config.eventSuccessDelegate(new AdjustEventSuccess { Message = "Event tracked", Timestamp = Timestamp(), Adid = _adid, EventToken = adjustEvent.eventToken });
		}

		public static string getAdid()
		{
			return _adid;
		}

		public static string GetSdkPrefix()
		{
			return "unity4.12.0";
		}

		private static string Timestamp()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		}
	}

	/// <summary>The Android bridge's session calls; the stand-in has no session to pause.</summary>
	public static class AdjustAndroid
	{
		public static void OnPause()
		{
		}

		public static void OnResume()
		{
		}
	}

	public class AdjustConfig
	{
		public readonly string appToken;
		public readonly AdjustEnvironment environment;
		public AdjustLogLevel logLevel;
		internal Action<AdjustEventSuccess> eventSuccessDelegate;
		internal Action<AdjustEventFailure> eventFailureDelegate;
		internal Action<AdjustSessionSuccess> sessionSuccessDelegate;
		internal Action<AdjustSessionFailure> sessionFailureDelegate;
		internal Action<string> deferredDeeplinkDelegate;
		internal Action<AdjustAttribution> attributionChangedDelegate;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		/// <summary>
		/// Only stored: nothing is logged at any level.
		/// </summary>
		public void setLogLevel(AdjustLogLevel logLevel)
		{
			this.logLevel = logLevel;
		}

		/// <summary>
		/// sceneName is ignored by every setter; the SDK uses it to name the object that receives
		/// native callbacks.
		/// </summary>
		public void setEventSuccessDelegate(Action<AdjustEventSuccess> eventSuccessDelegate, string sceneName = "Adjust")
		{
			this.eventSuccessDelegate = eventSuccessDelegate;
		}

		public void setEventFailureDelegate(Action<AdjustEventFailure> eventFailureDelegate, string sceneName = "Adjust")
		{
			this.eventFailureDelegate = eventFailureDelegate;
		}

		public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> sessionSuccessDelegate, string sceneName = "Adjust")
		{
			this.sessionSuccessDelegate = sessionSuccessDelegate;
		}

		public void setSessionFailureDelegate(Action<AdjustSessionFailure> sessionFailureDelegate, string sceneName = "Adjust")
		{
			this.sessionFailureDelegate = sessionFailureDelegate;
		}

		public void setDeferredDeeplinkDelegate(Action<string> deferredDeeplinkDelegate, string sceneName = "Adjust")
		{
			this.deferredDeeplinkDelegate = deferredDeeplinkDelegate;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
		{
			this.attributionChangedDelegate = attributionChangedDelegate;
		}
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public double? revenue;
		public string currency;
		public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}

		public void addCallbackParameter(string key, string value)
		{
			callbackParameters[key] = value;
		}
	}
}
