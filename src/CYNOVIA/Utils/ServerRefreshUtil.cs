/*
 * Asks the server to resend selected parts of the player's state. Callers pass any of the key
 * constants, and SendRefreshRequest packs them with the player id, an optional force flag and the
 * Facebook access token when logged in, then sends a refresh request through ServerRequestUtil. An
 * empty key list sends nothing and runs the completion callback at once.
 */
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using CYNOVIA.Models;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.Utils
{
    public static class ServerRefreshUtil
    {
        /// <summary>
        /// These are the keys accepted in refreshList, and they are sent to the server exactly as
        /// given.
        /// </summary>
        public const string PLAYER = "player";
        public const string GAME_LIST = "game_list";
        public const string MAILBOX = "mailbox";
        public const string TOKEN = "token";
        public const string STATS_ATTRIBUTES = "stats_attributes";
        public const string PRODUCTS = "products";
        public const string BUNDLE_MAPPER = "bundle_mapper";
        public const string DAILY_BONUS = "daily_bonus";
        public const string FTUE = "ftue";
        public const string GIFTING = "gifting";
        public const string HAS_SEEN_FLAGS = "has_seen_flags";
        public const string PERIODIC_COIN_BONUS = "periodic_coin_bonus";
        public const string QUEST = "quest";
        public const string SHOP = "shop";
        public const string TASK = "task";
        public const string TYCOON_MODE = "tycoon_mode";
        public const string RATE_US = "rating";

        /// <summary>
        /// ToJson reuses this builder instead of allocating one per call, and clears it at the
        /// start of each use.
        /// </summary>
        private static StringBuilder _jsonBuilder = new StringBuilder();


        public static AsyncOperation SendRefreshRequest(params string[] refreshList)
        {
            return SendRefreshRequest(null, null, false, refreshList);
        }

        public static AsyncOperation SendRefreshRequest(System.Action onCompleteCallback, params string[] refreshList)
        {
            return SendRefreshRequest(onCompleteCallback, null, false, refreshList);
        }

        public static AsyncOperation SendRefreshRequest(System.Action onCompleteCallback, System.Action<string> onErrorCallback, bool force, params string[] refreshList)
        {
            AsyncOperation op = null;
            // Returns null when nothing is sent, and also when ServerRequestUtil.Send does not
            // start a request.
            if (refreshList.Length > 0)
            {
                Dictionary<string, string> options = new Dictionary<string, string>()
                {
                	{ "playerId", BaseModel<PlayerModel>.Instance.id.ToString() },
					{ "refreshList", ToJson(refreshList) }
                };

                if (force)
                {
                    options.Add("force", "true");
                }

                if (FB.IsLoggedIn)
                {
                    options.Add("accessToken", AccessToken.CurrentAccessToken.TokenString);
                }

                op = ServerRequestUtil.Send(ServerRequestUtil.REFRESH, options, onCompleteCallback, onErrorCallback);
            }
            else if(onCompleteCallback != null && onCompleteCallback.GetInvocationList().Length > 0)
            {
            	// The callback runs synchronously here, before this method returns.
            	onCompleteCallback.Invoke();
            }

            return op;
        }

        /// <summary>
        /// Example: the keys player and mailbox become ["player","mailbox"]; each value goes
        /// between quotes verbatim, with commas only between items.
        /// </summary>
        private static string ToJson(string[] refreshList)
        {
            _jsonBuilder.Length = 0;
            _jsonBuilder.Append("[");
            for (int i = 0; i < refreshList.Length; i++)
            {
                if (i > 0)
                {
                    _jsonBuilder.Append(",");
                }
                _jsonBuilder.AppendFormat("\"{0}\"", refreshList[i]);
            }
            _jsonBuilder.Append("]");
            return _jsonBuilder.ToString();
        }
    }
}
