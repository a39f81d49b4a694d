/*
 * Wraps the Adjust SDK for attribution and event tracking. Initialize configures and starts the
 * SDK once from ConfigModel settings and registers callbacks; these log each result, and on
 * attribution changes also copy the attribution into StatsManager and send an adjust_attribution
 * stat. TrackEvent and TrackPurchaseEvent get a token for an Events value from getEventToken,
 * which picks one of two tables by PlatformUtil.IsKindleDevice, and they send nothing when the
 * token is empty. OnApplicationPause forwards pause and resume to AdjustAndroid outside the
 * editor.
 */
using UnityEngine;

using com.adjust.sdk;
using CYNOVIA.Models;
using CYNOVIA.Utils;

namespace CYNOVIA.Stats
{
    public static class AdjustService
    {
        /// <summary>
        /// Set only after Adjust.start returns, so the SDK is configured at most once. If an
        /// exception escapes before that point, the flag stays false and a later Initialize call
        /// tries again.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// Returns the token from the Kindle table when PlatformUtil.IsKindleDevice is true,
        /// otherwise from the default table. Both tables map all six Events values, so string.Empty
        /// comes back only for a value outside the enum, such as (Events)99. The tracking methods
        /// then skip it.
        /// </summary>
        private static string getEventToken(Events trackEvent)
        {
            string token = string.Empty;

            if (PlatformUtil.IsKindleDevice())
            {
                switch (trackEvent)
                {
                    case Events.coreFunnelCompleted:
                        token = "KINDLE_CORE_FUNNEL_COMPLETED_TOKEN";
                        break;
                    case Events.firstPurchase:
                        token = "KINDLE_FIRST_PURCHASE_TOKEN";
                        break;
                    case Events.firstSpin:
                        token = "KINDLE_FIRST_SPIN_TOKEN";
                        break;
                    case Events.loadedLobbyFirstTime:
                        token = "KINDLE_LOADED_LOBBY_FIRST_TIME_TOKEN";
                        break;
                    case Events.purchase:
                        token = "KINDLE_PURCHASE_TOKEN";
                        break;
                    case Events.reachedLevel5:
                        token = "KINDLE_REACHED_LEVEL5_TOKEN";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (trackEvent)
                {
                    case Events.coreFunnelCompleted:
                        token = "CORE_FUNNEL_COMPLETED_TOKEN";
                        break;
                    case Events.firstPurchase:
                        token = "FIRST_PURCHASE_TOKEN";
                        break;
                    case Events.firstSpin:
                        token = "FIRST_SPIN_TOKEN";
                        break;
                    case Events.loadedLobbyFirstTime:
                        token = "LOADED_LOBBY_FIRST_TIME_TOKEN";
                        break;
                    case Events.purchase:
                        token = "PURCHASE_TOKEN";
                        break;
                    case Events.reachedLevel5:
                        token = "REACHED_LEVEL5_TOKEN";
                        break;
                    default:
                        break;
                }
            }

            return token;
        }

        #region CallBacks

        /// <summary>
        /// Logs the success result. Each optional field is printed only when non-null, so a missing
        /// field produces no line rather than an empty one.
        /// </summary>
        private static void EventSuccessCallback(AdjustEventSuccess eventSuccessData)
        {
            UnityEngine.Debug.Log("[AdjustService] Event tracked successfully!");

            if (eventSuccessData.Message != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Message: " + eventSuccessData.Message);
            }

            if (eventSuccessData.Timestamp != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Timestamp: " + eventSuccessData.Timestamp);
            }

            if (eventSuccessData.Adid != null)
            {
                UnityEngine.Debug.Log("[AdjustService] ADID: " + eventSuccessData.Adid);
            }

            if (eventSuccessData.EventToken != null)
            {
                UnityEngine.Debug.Log("[AdjustService] EventToken: " + eventSuccessData.EventToken);
            }

            if (eventSuccessData.JsonResponse != null)
            {
                // The null test is on JsonResponse, but the logged text comes from
                // GetJsonResponse().
                UnityEngine.Debug.Log("[AdjustService] JsonResponse: " + eventSuccessData.GetJsonResponse());
            }
        }

        /// <summary>
        /// Logs a failed event send the same way as the success callback, except that WillRetry, a
        /// bool, is always printed.
        /// </summary>
        private static void EventFailureCallback(AdjustEventFailure eventFailureData)
        {
            UnityEngine.Debug.Log("[AdjustService] Event tracking failed!");

            if (eventFailureData.Message != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Message: " + eventFailureData.Message);
            }

            if (eventFailureData.Timestamp != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Timestamp: " + eventFailureData.Timestamp);
            }

            if (eventFailureData.Adid != null)
            {
                UnityEngine.Debug.Log("[AdjustService] ADID: " + eventFailureData.Adid);
            }

            if (eventFailureData.EventToken != null)
            {
                UnityEngine.Debug.Log("[AdjustService] EventToken: " + eventFailureData.EventToken);
            }

            UnityEngine.Debug.Log("[AdjustService] WillRetry: " + eventFailureData.WillRetry.ToString());

            if (eventFailureData.JsonResponse != null)
            {
                UnityEngine.Debug.Log("[AdjustService] JsonResponse: " + eventFailureData.GetJsonResponse());
            }
        }

        /// <summary>
        /// Session counterpart of EventSuccessCallback; the session result has no event token, so
        /// only message, timestamp, ADID and JSON response are checked.
        /// </summary>
        private static void SessionSuccessCallback(AdjustSessionSuccess sessionSuccessData)
        {
            UnityEngine.Debug.Log("[AdjustService] Session tracked successfully!");

            if (sessionSuccessData.Message != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Message: " + sessionSuccessData.Message);
            }

            if (sessionSuccessData.Timestamp != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Timestamp: " + sessionSuccessData.Timestamp);
            }

            if (sessionSuccessData.Adid != null)
            {
                UnityEngine.Debug.Log("[AdjustService] ADID: " + sessionSuccessData.Adid);
            }

            if (sessionSuccessData.JsonResponse != null)
            {
                UnityEngine.Debug.Log("[AdjustService] JsonResponse: " + sessionSuccessData.GetJsonResponse());
            }
        }

        /// <summary>
        /// Logs a failed session send. Like EventFailureCallback, it prints WillRetry
        /// unconditionally and every other field only when non-null.
        /// </summary>
        private static void SessionFailureCallback(AdjustSessionFailure sessionFailureData)
        {
            UnityEngine.Debug.Log("[AdjustService] Session tracking failed!");

            if (sessionFailureData.Message != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Message: " + sessionFailureData.Message);
            }

            if (sessionFailureData.Timestamp != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Timestamp: " + sessionFailureData.Timestamp);
            }

            if (sessionFailureData.Adid != null)
            {
                UnityEngine.Debug.Log("[AdjustService] ADID: " + sessionFailureData.Adid);
            }

            UnityEngine.Debug.Log("[AdjustService] WillRetry: " + sessionFailureData.WillRetry.ToString());

            if (sessionFailureData.JsonResponse != null)
            {
                UnityEngine.Debug.Log("[AdjustService] JsonResponse: " + sessionFailureData.GetJsonResponse());
            }
        }

        /// <summary>
        /// Only logs the deferred deeplink URL, or a separate message when it is null; nothing here
        /// opens or routes the link.
        /// </summary>
        private static void DeferredDeeplinkCallback(string deeplinkURL)
        {
            UnityEngine.Debug.Log("[AdjustService] Deferred deeplink reported!");

            if (deeplinkURL != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Deeplink URL: " + deeplinkURL);
            }
            else
            {
                UnityEngine.Debug.Log("[AdjustService] Deeplink URL is null!");
            }
        }

        /// <summary>
        /// Copies eight attribution fields into StatsManager and then sends the adjust_attribution
        /// stat. Every field is written, with null turned into an empty string, so all eight keys
        /// are set before Send even when Adjust leaves some of them out.
        /// </summary>
        private static void AttributionChangedCallback(AdjustAttribution attributionData)
        {
            UnityEngine.Debug.Log("[AdjustService] Attribution changed!");

            if (attributionData.trackerName != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Tracker name: " + attributionData.trackerName);
            }

            // Example: a null trackerName logs nothing but still stores tracker_name as an empty
            // string.
            StatsManager.SetField("tracker_name", attributionData.trackerName != null ? attributionData.trackerName : string.Empty);

            if (attributionData.trackerToken != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Tracker token: " + attributionData.trackerToken);
            }

            StatsManager.SetField("tracker_token", attributionData.trackerToken != null ? attributionData.trackerToken : string.Empty);

            if (attributionData.network != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Network: " + attributionData.network);
            }

            StatsManager.SetField("network", attributionData.network != null ? attributionData.network : string.Empty);

            if (attributionData.campaign != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Campaign: " + attributionData.campaign);
            }

            StatsManager.SetField("campaign", attributionData.campaign != null ? attributionData.campaign : string.Empty);

            if (attributionData.adgroup != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Adgroup: " + attributionData.adgroup);
            }

            StatsManager.SetField("ad_group", attributionData.adgroup != null ? attributionData.adgroup : string.Empty);

            if (attributionData.creative != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Creative: " + attributionData.creative);
            }

            StatsManager.SetField("creative", attributionData.creative != null ? attributionData.creative : string.Empty);

            if (attributionData.clickLabel != null)
            {
                UnityEngine.Debug.Log("[AdjustService] Click label: " + attributionData.clickLabel);
            }

            StatsManager.SetField("click_label", attributionData.clickLabel != null ? attributionData.clickLabel : string.Empty);

            if (attributionData.adid != null)
            {
                UnityEngine.Debug.Log("[AdjustService] ADID: " + attributionData.adid);
            }

            StatsManager.SetField("adid", attributionData.adid != null ? attributionData.adid : string.Empty);

            // Sent only after all eight SetField calls above have run.
            StatsManager.Send(StatsId.adjust_attribution);
        }

        #endregion CallBacks

        #region Public methods

        public static void Initialize()
        {
            // Once _initialized is true, later calls do nothing.
            if (!_initialized)
            {
                // adjustSandbox drives both settings: true gives the Sandbox environment with
                // Verbose logging, false gives Production with Info logging. The app token comes
                // from adjustToken.
                AdjustConfig adjustConfig = new AdjustConfig(SyneMex.ServerComs.Models.BaseModel<ConfigModel>.Instance.adjustToken,
                    SyneMex.ServerComs.Models.BaseModel<ConfigModel>.Instance.adjustSandbox ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production);
                adjustConfig.setLogLevel(
                    SyneMex.ServerComs.Models.BaseModel<ConfigModel>.Instance.adjustSandbox ? AdjustLogLevel.Verbose : AdjustLogLevel.Info);
                // All six callbacks are registered on the config before Adjust.start is called
                // with it.
                adjustConfig.setEventSuccessDelegate(EventSuccessCallback, "Adjust");
                adjustConfig.setEventFailureDelegate(EventFailureCallback, "Adjust");
                adjustConfig.setSessionSuccessDelegate(SessionSuccessCallback, "Adjust");
                adjustConfig.setSessionFailureDelegate(SessionFailureCallback, "Adjust");
                adjustConfig.setDeferredDeeplinkDelegate(DeferredDeeplinkCallback, "Adjust");
                adjustConfig.setAttributionChangedDelegate(AttributionChangedCallback, "Adjust");
                Adjust.start(adjustConfig);
                Debug.LogFormat("[AdjustService] SDK {0}", Adjust.GetSdkPrefix());
                Debug.LogFormat("[AdjustService] Adjust ID: {0}", Adjust.getAdid());
                _initialized = true;
            }
        }

        /// <summary>
        /// Does nothing in the editor. Otherwise, pauseStatus true calls AdjustAndroid.OnPause and
        /// false calls AdjustAndroid.OnResume.
        /// </summary>
        public static void OnApplicationPause(bool pauseStatus)
        {
            if (!Application.isEditor)
            {
                if (pauseStatus)
                {
                    AdjustAndroid.OnPause();
                }
                else
                {
                    AdjustAndroid.OnResume();
                }
            }
        }

        /// <summary>
        /// Sends a plain event with no revenue or parameters. An empty token from getEventToken
        /// means nothing is sent and no error is raised.
        /// </summary>
        public static void TrackEvent(Events trackEvent)
        {
            string token = getEventToken(trackEvent);

            if (!string.IsNullOrEmpty(token))
            {
                Adjust.trackEvent(new AdjustEvent(token));
            }
        }

        /// <summary>
        /// Like TrackEvent, but attaches revenue and two callback parameters. Example:
        /// TrackPurchaseEvent(Events.purchase, 4.99, "A1", "42") with IsKindleDevice false sends
        /// the default purchase token with revenue 4.99 USD, order_id A1 and player_id 42.
        /// </summary>
        public static void TrackPurchaseEvent(Events trackEvent, double amount, string orderId, string playerId)
        {
            string token = getEventToken(trackEvent);

            if (!string.IsNullOrEmpty(token))
            {
                var purchaseEvent = new AdjustEvent(token);
                // The currency is fixed, so amount is always reported as USD.
                purchaseEvent.setRevenue(amount, "USD");
                purchaseEvent.addCallbackParameter("order_id", orderId);
                purchaseEvent.addCallbackParameter("player_id", playerId);

                Adjust.trackEvent(purchaseEvent);
            }
        }

        #endregion Public methods

        #region Events

        /// <summary>
        /// Keys for the two tables in getEventToken. A value added here without a case in both
        /// switches maps to string.Empty and is silently dropped by TrackEvent and
        /// TrackPurchaseEvent.
        /// </summary>
        public enum Events
        {
            // Event that's fired when the whole core funnel has been completed
            coreFunnelCompleted,

            // Event that's fired when the player has completed their first purchase
            firstPurchase,

            // Event that's fired when the user has completed their first spin
            firstSpin,

            // Event that's fired when the user has loaded the lobby for the first time
            loadedLobbyFirstTime,

            // Event that's fired when the user makes a purchase
            purchase,

            // Event that's fired when the user reaches level 5
            reachedLevel5,
        }

        #endregion Events
    }
}
