using UnityEngine;
using System.Collections.Generic;

using SyneMex;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using SyneMex.Utils;

using CYNOVIA.Stats;
using CYNOVIA.DataModels;
using CYNOVIA.Models;

using SyneMex.ShortcutBadger;

namespace CYNOVIA.NotificationSvc
{
    public class NotificationService : MonoBehaviour
    {
         
        // Singleton Instance of NotificationService
        private static volatile NotificationService _instance;
        public static NotificationService Instance { get { return _instance; } }

        private void Awake()
        {
            _instance = this;
        }

        #region COMMON_METHODS

        /// <summary>
        /// Registers callback functions and initializes Teak using app ID and Api Key, which are obtained from the RuntimeConfig.
        /// </summary>
        public void Initialize()
        {
            // Obtain the teak appId and api key from the RuntimeConfig.
            string teakAppId = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "teakAppId", string.Empty);
            string teakApiKey = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", "teakApiKey", string.Empty);

            Debug.Log("[NotificationService] Initialize - Teak App ID: " + teakAppId);

            // Init the specific Teak Appid and ApiKey properties.
            Teak.AppId = teakAppId;
            Teak.APIKey = teakApiKey;

            // Set the callback events single listener.
            Teak.Instance.OnReward  += OnReward;
            Teak.Instance.OnLaunchedFromNotification += OnLaunchedFromNotification;

            Debug.Log("Notifications Enabled: " + StatsManager.NotificationsEnabled);
        }

        /// <summary>
        /// Register the current unique player id with Teak.
        /// </summary>
        /// <param name="playerId">The unique app-specific player ID for the current player.</param>
        public void IdentifyUser( string playerId )
        {
            Teak.Instance.IdentifyUser(playerId);
        }

        /// <summary>
        /// Schedules any available, non-dismissed and unread notifications that are usable on a resume/startup event.
        /// </summary>
        public void ScheduleMailboxNotifications()
        {
            var gift = MailboxListModel.Instance.inbox;
            if(gift == null){ return; }

            foreach (GiftDataModel g in gift) {
                if(!g.LocalNotificationsEnabled){ continue; }
                long pushOffset = g.availableTimestamp - (long) ServerTimeUtil.serverTimeNow();
                if (pushOffset > 60) {
                    DoScheduleNotification ("GiftCenter", pushOffset, g.creativeId, g.defaultMessage);
                }
            }
        }

        /// <summary>
        /// Schedules any available, non-dismissed and unread notifications that are usable on a resume/startup event.
        /// </summary>
        public void ScheduleDailyBonusNotifications()
        {
            var model = DailyBonusModel.Instance;
            if(!model.LocalNotificationsEnabled){ return; }

            long pushOffset = model.nextTime - (long) ServerTimeUtil.serverTimeNow();
            if (pushOffset > 60)
            {
                DoScheduleNotification("DailyBonus", pushOffset, model.creativeId, model.defaultMessage);
            }
        }

        /// <summary>
        /// Cancels all scheduled notifications the user has not yet seen. 
        /// </summary>
        public void CancelAllScheduledNotifications()
        {
            Debug.Log("[NotificationService] Trying to Cancel All Scheduled Local Notifications");
            this.StartCoroutine(TeakNotification.CancelAllScheduledNotifications(OnCancelAllScheduledNotifications));
        }
        
        /// <summary>
        /// Resets the application badge icon.
        /// </summary>
        public void ResetAppBadgeIcon()
        {
            Debug.Log("[ResetAppBadgeIcon] - Clearing App Badge");
            ShortcutBadger.SetBadge(0);
        }

        /// <summary>
        /// Sets the application badge icon.
        /// </summary>
        /// <param name="count">The number that will show up in the badge icon.</param>
        public void SetAppBadgeIcon( int count )
        {
            Debug.Log("Application Badge Value: " + count);
            ShortcutBadger.SetBadge(count);
        }

        #endregion

        #region CALLBACKS
        /// <summary>
        /// Launched from notification callback method.
        /// </summary>
        /// <param name="notif">The notification (of type TeakNotification) which launched the application.</param>
        private void OnLaunchedFromNotification(TeakNotification notif)
        {
            Debug.Log("[NotificationService] OnLaunchedFromNotification");
            if(!notif.Incentivized)
            {
                Debug.Log("[NotificationService] Sending NotificationNonIncentivizedClicked STAT");
                Stat.NotificationNonIncentivizedClicked(notif.CreativeId ?? "Unknown");
            }
        }

        /// <summary>
        /// Callback invoked by the Teak SDK when an incentivized notification is clicked.
        /// </summary>
        /// <param name="teakReward">The reward that was created.</param>
        private void OnReward(TeakReward teakReward)
        {
            Debug.Log("[NotificationService] OnReward");

            string myDebug = string.Format("[NotificationService]  Status: {0}", teakReward.Status);
            string rewardStr = "None";

            if (teakReward.Reward != null) {
                foreach (KeyValuePair<string, object> pair in teakReward.Reward) {
                    rewardStr += string.Format("{0}:{1} ", pair.Key, pair.Value);
                    myDebug += string.Format(" Reward: {0}", rewardStr);
                }

                Debug.Log("[NotificationService] Sending NotificationIncentivizedClicked STAT");
                Stat.NotificationIncentivizedClicked(teakReward.CreativeId ?? "Unknown", teakReward.Status.ToString(), rewardStr);
            }

            Debug.Log(myDebug);
        }
        #endregion

        #region PRIVATE_METHODS
        /// <summary>
        /// Schedules a local notification for the current user to see at the specified date and time.
        /// </summary>
        /// <param name="delayInSeconds">The number of seconds from NOW to schedule the notification.</param>
        /// <param name="defaultMessage">The default message if the Teak Dashboard does not return any message.</param>
        private void DoScheduleNotification( string notifType, long delayInSeconds, string creativeId, string defaultMessage)
        {
            Debug.LogFormat("[NotificationService] Scheduling {0} Notification: \"{1}\" at {2}", notifType, creativeId, System.DateTime.Now.AddSeconds(delayInSeconds).ToString("MM/dd/yyyy HH:mm:ss tt"));
            this.StartCoroutine(TeakNotification.ScheduleNotification(creativeId, defaultMessage, delayInSeconds, OnScheduleNotification));
        }

        /// <summary>
        /// Schedule notification callback handler.
        /// </summary>
        /// <param name="reply">The reply containing status info for the schedule notification request.</param>
        private void OnScheduleNotification(TeakNotification.Reply reply)
        {
            switch(reply.Status)
            {
                case TeakNotification.Reply.ReplyStatus.Ok:
                    Debug.Log("[NotificationService] Successfully scheduled notification.");
                    break;
                case TeakNotification.Reply.ReplyStatus.UnconfiguredKey:
                case TeakNotification.Reply.ReplyStatus.InvalidDevice:
                case TeakNotification.Reply.ReplyStatus.InternalError:
                    Debug.LogWarningFormat("[NotificationService] Error when scheduling a notification. Error: {0}", reply.Status);
                    break;
                default:
                    break;
            }
        }
            

        /// <summary>
        /// Cancel All scheduled notifications callback handler.
        /// </summary>
        /// <param name="reply">The reply containing status info for the cancel all notifications request.</param>
        private void OnCancelAllScheduledNotifications(TeakNotification.Reply reply)
        {
            switch(reply.Status)
            {
                case TeakNotification.Reply.ReplyStatus.Ok:
                    Debug.Log("[NotificationService] Successfully canceled all notifications.");
                    break;
                case TeakNotification.Reply.ReplyStatus.UnconfiguredKey:
                case TeakNotification.Reply.ReplyStatus.InvalidDevice:
                case TeakNotification.Reply.ReplyStatus.InternalError:
                    Debug.LogWarningFormat("[NotificationService] Error canceling all notifications. Error: {0}", reply.Status);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
