/*
 * Sends named server requests. Initialize stores the base URI; Send looks the key up in
 * ServerRequestModel, checks the caller's fields against that request's definition, adds platform
 * and version, and hands the URI and fields to ServerComsManager with three retries. A missing
 * base URI, a failed lookup or a failed field check is logged as an error and passed to the error
 * callback, and every failure path returns null.
 */
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Server;
using UnityEngine;

namespace CYNOVIA.Utils
{
    using Models;
    using DataModels;

    public static class ServerRequestUtil
    {
        /// <summary>
        /// These are the keys for ServerRequestModel.GetRequest; a key the model does not know
        /// produces the "could not be found" error.
        /// </summary>
        public const string CONFIG = "config";
        public const string LOGIN = "login";
        public const string FACEBOOK_LOGIN = "facebookLogin";
        public const string REFRESH = "refresh";
        public const string TOKEN_SET = "tokenSet";
        public const string VERIFY_PAYMENT = "verifyPayment";
        public const string CLAIM_DAILY_BONUS = "claimDailyBonus";
        public const string GIFT_SEND = "giftSend";
        public const string GIFT_DECLINE = "giftDecline";
        public const string VERIFY_FACEBOOK_PAYMENT = "verifyFacebookPayment";
        public const string RESERVE_OFFER = "reserveOffer";
        public const string GAME_LOAD = "gameLoad";
        public const string SPIN = "spin";
        public const string VIEWED_STARTERPACK = "viewedStarterPack";
        public const string PERIODIC_BONUS_ENABLE = "periodicEnable";
        public const string MAILBOX_CLAIM = "mailboxClaim";
        public const string CHALLENGE_CLAIM = "challengeClaim";
        public const string CHALLENGE_REROLL = "challengeReroll";
        public const string CHALLENGE_SELECT = "challengeSelect";
        public const string VIEWED_GAMIFIED_PACK = "viewedGamified";
        public const string SET_SEEN_FLAG = "setFlag";
        public const string COMPLETE_QUEST = "completeQuest";
        public const string QUEST_VIEWED = "viewedQuest";
        public const string INVITE = "invite";
        public const string NOTIFICATION_LAUNCH = "localNotificationsClick";
        public const string INVITE_LAUNCHED = "fromInvite";
        public const string SPECIAL_AWARD = "specialAward";
        public const string CHEAT_TOOL = "cheatTool";
        public const string CHEAT_TOOL_QUEST_LIST = "cheatToolListQuests";
        public const string CHEAT_TOOL_TASK_LIST = "cheatToolListTasks";
        public const string PROMO_POPUP_SHOWN = "viewPopup";
        public const string TYCOON_LEADERBOARD = "tycoonLeaderboard";
        public const string RATE_US_GAVEFEEDBACK = "gaveFeedback";
        public const string RATE_US_APIOFFERED = "apiOffered";
        public const string CUSTOMERSERVICE_USERSETDATA = "userSetData";

        /// <summary>
        /// This is the retry count passed to ServerComsManager.SendRequest.
        /// </summary>
        const int RETRY = 3;

        /// <summary>
        /// This stays null until Initialize runs, and Send reports an error while it is null or
        /// empty.
        /// </summary>
        private static string _baseUri = null;

        public static void Initialize(string baseUri)
        {
            _baseUri = baseUri;
        }

        public static AsyncOperation Send(string uriKey, System.Action onCompleteCallback = null, System.Action<string> onErrorCallback = null)
        {
            // A fresh dictionary is used because Send adds platform and version to the one it
            // receives.
            return Send(uriKey, new Dictionary<string, string>(), onCompleteCallback, onErrorCallback);
        }

        public static AsyncOperation Send(string uriKey, Dictionary<string, string> requestFields, System.Action onCompleteCallback = null, System.Action<string> onErrorCallback = null)
        {
            AsyncOperation op = null;

            // If the request model has not initialized, Send returns null without logging or
            // calling the error callback.
            if (BaseModel<ServerRequestModel>.Instance.Initialized == false)
            {
                return op;
            }

            if (string.IsNullOrEmpty(_baseUri) == false)
            {
                RequestDataModel requestDataModel = BaseModel<ServerRequestModel>.Instance.GetRequest(uriKey);

                if (requestDataModel != null)
                {
                    // CheckFields sees only the caller's fields, because platform and version are
                    // added after it passes.
                    if (requestDataModel.CheckFields(requestFields))
                    {
                        // The endpoint is appended to the base URI as is, so the base must carry
                        // any separator that is needed.
                        string uri = _baseUri + requestDataModel.requestEndpoint;
                        // These Add calls change the caller's dictionary, and Dictionary.Add
                        // throws if it already holds platform or version, so a dictionary must not
                        // be reused across sends or pre-filled with these keys.
                        requestFields.Add("platform", PlatformUtil.GetSubplatformStr());
                        requestFields.Add("version", VersionUtil.ShortVersion);
                        op = ServerComsManager.SendRequest(uri, requestFields, RETRY, onCompleteCallback, onErrorCallback);
                    }
                    else
                    {
                        InvokeError(string.Format("Invalid fields for request {0}", uriKey), onErrorCallback);
                    }
                }
                else
                {
                    InvokeError(string.Format("Request for {0} could not be found", uriKey), onErrorCallback);
                }
            }
            else
            {
                InvokeError("Server request list not initialized", onErrorCallback);
            }

            return op;
        }

        /// <summary>
        /// Prefixes the reason, logs it through Debug.LogError and, when a callback is given,
        /// passes the same text to it.
        /// </summary>
        private static void InvokeError(string message, System.Action<string> errorCallback = null)
        {
            string error = string.Format("ServerRequestUtil Error: Reason: {0}", message);

            Debug.LogError(error);

            if (errorCallback != null && errorCallback.GetInvocationList().Length > 0)
            {
                errorCallback(error);
            }
        }
    }
}
