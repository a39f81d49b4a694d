/*
 * Serializable gift or reward entry. Its type and subType strings drive the classification
 * properties, and its timestamps, read as seconds since the Unix epoch, are compared with the
 * server-adjusted current time. The reward accessors read only the first possible reward, and
 * RewardIconName maps that reward's type to an icon name.
 */
using UnityEngine;
using System;
using SyneMex.ServerComs.Utils;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class GiftDataModel
	{
		public const string FACEBOOK_LOGIN_BUTTON = "facebook_login_button";
		public const string GIFT_TYPE_INCOME = "income";
		public const string GIFT_TYPE_GIFT = "gift";

		public string id;
		public string vendorId;
		public string creativeId;
		public string type;
		public string subType;
		public string bundle;
		public string asset;
		public string message;
		public string defaultMessage;
		public string unavailableMessage;
		/// <summary>
		/// Holds System until deserialized data overwrites it.
		/// </summary>
		public string senderFacebookId = "System";
		public long availableTimestamp;
		public long expirationTimestamp;
		public string name;
		public int periodInterval;
		public bool recentlyCollected;
		public PossibleRewardDataModel[] possibleRewards;

		public const string GIFT_SUBTYPE_GIFT = "gift";
		public const string GIFT_SUBTYPE_GIFTBACK = "gift_back";
		public const string GIFT_SUBTYPE_INVITE_REWARD = "invite_reward";
		public const string GIFT_SUBTYPE_PERIODIC = "periodic";
		public const string GIFT_SUBTYPE_NPC = "npc";
		public const string GIFT_SUBTYPE_FBCONNECT = "fbconnect";
		public const string GIFT_SUBTYPE_TEAK = "teak";
		public const string GIFT_SUBTYPE_CRM = "crm";

		public GiftDataModel()
		{
		}

		/// <summary>
		/// This exists for notifications which were created before we verified they exist on the server.
		/// </summary>
		public GiftDataModel(string _type)
		{
			id = _type;
			type = _type;
		}

		public bool LocalNotificationsEnabled
		{
			// Needs a periodic or npc subtype and a non-empty creative id; for example, subType
			// periodic with an empty creativeId gives false.
			get { return (subType == GIFT_SUBTYPE_PERIODIC || subType == GIFT_SUBTYPE_NPC) && !string.IsNullOrEmpty(creativeId); }
		}
			
		public bool IsRevenue
		{
			get { return type == GIFT_TYPE_INCOME; }
		}

		public bool IsFaceBookLoginButton
		{
			get { return type == FACEBOOK_LOGIN_BUTTON; }
		}

		public bool IsPlayerGift
		{
			get { return type == GIFT_TYPE_GIFT && subType == GIFT_SUBTYPE_GIFT; }
		}

		public bool IsPlayerGiftOrGiftBack
		{
			get { return type == GIFT_TYPE_GIFT && (subType == GIFT_SUBTYPE_GIFT || subType == GIFT_SUBTYPE_GIFTBACK); }
		}

		public int RewardAmount
		{
			get { return possibleRewards != null && possibleRewards.Length > 0 ? possibleRewards[0].min : 0; }
		}

		public string RewardType
		{
			get { return possibleRewards != null && possibleRewards.Length > 0 ? possibleRewards[0].internalName : string.Empty; }
		}

		public string RewardIconName
		{
			get
			{
				const string EMPTY = "";
				const string COINS = "iconCoin";
				const string DOLLARS = "iconBucks";

				// Only the first two cases map to icons. Every other type, including the empty
				// string RewardType returns when there are no rewards, gives an empty name.
				switch(RewardType)
				{
					case "CHIPS": return COINS;
					case "MONOPOLY_BUCKS": return DOLLARS;

					case "DIAMOND":
					case "MULTIPLIER":
					case "SLOT":
					case "TOKEN":
					case "XP":
					default:
						return EMPTY;
				}
			}
		}

		/// <summary>
		/// Same test as IsPlayerGift: only a plain player gift, not a gift-back, calls for a gift
		/// in return.
		/// </summary>
		public bool SendGiftBack
		{
			get { return type == GIFT_TYPE_GIFT && subType == GIFT_SUBTYPE_GIFT; }
		}

		public DateTime ExpireTime
		{
			get { return ServerTimeUtil.FromSecondsSinceUnixEpoch(expirationTimestamp); }
		}

		public DateTime AvailableTime
		{
			get { return ServerTimeUtil.FromSecondsSinceUnixEpoch(availableTimestamp); }
		}

		/// <summary>
		/// Positive while the gift is still locked and negative once its available time has passed;
		/// for example, a gift that becomes available 90 seconds after the server-adjusted now
		/// gives 00:01:30.
		/// </summary>
		public TimeSpan TimeTilAvailable
		{
			get
			{
				//Ensures that this works in circumstances when the device is offline
				DateTime localTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
				TimeSpan timeDifference = AvailableTime - localTime;

				return timeDifference;
			}
		}

		public bool AvailableToClaim
		{
			get
			{
				// Player-to-player gifts are claimable at once whatever their timestamps; every
				// other gift waits until AvailableTime is at or before the server-adjusted now.
				if(type == GIFT_TYPE_GIFT && subType == GIFT_SUBTYPE_GIFT)
				{
					return true;
				}
				DateTime now = ServerTimeUtil.clientToServerDateTime(System.DateTime.UtcNow);
				return AvailableTime <= now;
			}
		}
	}
}
