using UnityEngine;
using Facebook.Unity;
using CYNOVIA.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Utils;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using CYNOVIA.Facebook;
using CYNOVIA.Stats;


namespace CYNOVIA.Mail
{
	public static class GiftCenter
	{
		#region Public Members

		public delegate void GiftDelegate();
		public delegate void GiftDelegate<T>(T result);
		public delegate void UnCollectedGiftsDelegate();

		public const int DAILY_MAX_ACCEPTED_GIFTS = 50;
		public const int DAILY_MAX_COIN_REQUESTS = 10;
		public const int DAILY_MAX_SYSTEM_MESSAGES = 10;

		public const int MAX_COINS_PER_GIFT = 1000000;
		public const int MAX_SENDTO_PER_CALL = 50; // Facebook can't take more than 50 people per base SendTo call

		public const string	GIFT_ORIGIN_GIFTCENTER = "gift_center";
		public const string	GIFT_ORIGIN_TOKEN = "token";
		public const string	ACCEPT_ALL_REWARD_EVENT = "acceptAllRewardEvent";

		public const string INVITE_TITLE = "Play MONOPOLY Slots!";
		public const string INVITE_MESSAGE = " invites you to come play MONOPOLY Slots with them!";

		public const string RECENTLY_INVITED = "giftCenterRecentlyInvited";

		public const string SOMEONE = "Someone"; // using this name when the player has no name even after connecting to facebook

		#endregion

		#region Private Members

		private static List<string> _checkedFriends = new List<string>();
		private static List<string> _batchedGiftCollects = new List<string>(); // when a player taps multiple buttons
		private static List<string> _batchedGiftBacks = new List<string>(); // when a player taps multiple buttons

		private static List<string> recentlyCollectedGifts = new List<string>();
		private static List<string> _idsToInvite = new List<string>();
		private static List<string> _inviteNames = new List<string>();

		// since we never get all of our gifts back at once, we need to count the number of gifts we have requested.
		private static int recentPlayerGiftCount = 0;

		// Register for a callback when gifts are received from the server
		private static GiftDelegate _OnRecievedGiftListCallback;

		public static UnCollectedGiftsDelegate onUnCollectedGiftsRecieved;

		#endregion

		#region Public Interface
		public static void Initialize()
		{
			// Listen for when the mailbox model updates
			// After a "newItems" request
			MailboxListModel.Instance.AddListener( OnMailboxUpdated );
		}

		public static void Reset()
		{
			MailboxListModel.Instance.AddListener( OnMailboxUpdated );
		}

		#region UI
		private static void DoGiftCenterPopup( GiftCenterMode mode )
		{
			_waitingToAcceptAndSendAll = false;
			_waitingToAcceptAndSendAllRevenues = false;
			_waitingForGiftCollectResponse = false;

			PopupManager.AddPopup( "GiftCenterPopupData", mode );
		}

		public static void ShowRevenueUI()
		{
			DoGiftCenterPopup( GiftCenterMode.INCOME );
		}

		public static void ShowGiftsUI()
		{
			DoGiftCenterPopup( GiftCenterMode.GIFTS );
		}

		public static void ShowInvitesUI()
		{
			DoGiftCenterPopup( GiftCenterMode.INVITES );
		}

		// Just clear the checked friends for now
		public static void GiftsClosed()
		{
			_checkedFriends.Clear();
		}

		// Had to break this out into its own function since GiftCenterPopup may not be loaded when the response comes back
		public static void ShowReward( RewardsOpenedModel rewardModel )
		{
			EventManager.TriggerEvent( ACCEPT_ALL_REWARD_EVENT, rewardModel );
		}
		#endregion
		#endregion

		#region Fb Friends
		/// <summary>
		/// Gets the gift able game friends. Giftable friends will not include friends whom we have recenlty sent gifts to.
		/// </summary>
		/// <returns>The gift able game friends.</returns>
		public static FriendDataModel[] GetGiftableGameFriends()
		{
			FriendDataModel[] giftableFriends = null;
			FriendDataModel[] gameFriends = FriendsModel.Instance.friendList;
			List<FriendDataModel> checkedGiftableFriends = new List<FriendDataModel>();
			string[] recentGiftRecipients = GiftingModel.Instance.recentGiftRecipients;

			if( gameFriends != null )
			{
				// If we have a list of people we have recently given gifts to, always exclude then from the gift list
				if( recentGiftRecipients != null )
				{
					FriendDataModel friend;
					for( int i = 0; i < gameFriends.Length; i++ )
					{
						friend = gameFriends[ i ];
						if( !recentGiftRecipients.Contains( friend.id ) )
							checkedGiftableFriends.Add( friend );
					}

					giftableFriends = checkedGiftableFriends.ToArray();
				}
				else
				{
					giftableFriends = gameFriends;
				}					
			}

			return giftableFriends;
		}

		#endregion

		#region Gifts / Mail
		// used to register a callback which can update the dynamic / external UI (Specifically Iphone X)
		public static void RegisterForRequestGiftsCallback( GiftDelegate callback )
		{
			_OnRecievedGiftListCallback -= callback;
			_OnRecievedGiftListCallback += callback;
		}

		public static void UnRegisterForRequestGiftsCallback( GiftDelegate callback )
		{
			_OnRecievedGiftListCallback -= callback;
		}

		/// <summary>
		/// Requests a refresh of the mailbox from the server.
		/// </summary>
		public static void RequestGifts()
		{
			ServerRefreshUtil.SendRefreshRequest( "mailbox" );
		}

		/// <summary>
		/// Called when the MailboxListModel changes. This includes on RequestGifts() calls.
		/// </summary>
		private static void OnMailboxUpdated()
		{
			// Notify listener
			if( _OnRecievedGiftListCallback != null )
				_OnRecievedGiftListCallback();
		}
		#endregion

		#region Collect / Dismiss
		private static bool _waitingForGiftCollectResponse;
		private static bool _waitingToAcceptAndSendAll;
		private static bool _waitingToAcceptAndSendAllRevenues;

		public static void CollectGift( string giftId )
		{
			_waitingForGiftCollectResponse = true;

			RewardsOpenedModel.Instance.AddListener( OnGiftCollected );
			// Queue request to collect it on our server
			Dictionary<string,string> parameters = new Dictionary<string,string>() { 
				{ "playerId", PlayerModel.Instance.id.ToString() },
				{ "securityHash", "SECURITY HASH OVERRIDE OVERRIDE OVERRIDE" },
				{ "claimIds", giftId }
			};
			if( FB.IsLoggedIn ) parameters.Add( "accessToken", AccessToken.CurrentAccessToken.TokenString );

			// Send to server
			ServerRequestUtil.Send( "mailboxClaim", parameters );
		}

		public static void BatchCollect( string giftId, string giftBackId )
		{
			_batchedGiftCollects.Add( giftId );

			RecentFacebookFriendDataModel giftsGivenHistory = GiftingModel.Instance.giftsGivenToday;
			if( !string.IsNullOrEmpty(giftBackId) && !giftsGivenHistory.RecentlyTracked( giftBackId ) )
			{
				_batchedGiftBacks.Add( giftBackId );
			}
		}

		public static void SendBatchedCollects()
		{
			// NOTE - it is important that this happens first since it tries to send things straight away
			if( _batchedGiftBacks.Count > 0 )
			{
				SendGiftToFriends( _batchedGiftBacks, "giftback", true );
				_batchedGiftBacks.Clear();
			}

			if( _batchedGiftCollects.Count > 0 )
			{
				string allGiftIds = string.Join( ",", _batchedGiftCollects.ToArray() );
				_batchedGiftCollects.Clear();

				CollectGift( allGiftIds );
			}
		}

		private static void OnGiftCollected()
		{
			_waitingForGiftCollectResponse = false;
			RewardsOpenedModel.Instance.RemoveListener( OnGiftCollected );

			// This needs to happen after the server is updated
			EventManager.TriggerEvent( "instantShowCoins" );
			EventManager.TriggerEvent( "instantShowBucks" );

			if( _waitingToAcceptAndSendAll )
			{
				AcceptAndSendAllEverything( MailboxListModel.Instance.Gifts );
			}
			else if( _waitingToAcceptAndSendAllRevenues )
			{
				AcceptAndSendAllEverything( MailboxListModel.Instance.Revenues );
			}
		}

		// Queue this Gift to be dismissed
		// We store this locally in Facebook since we still need the information whether it's "accepted" or not
		// Saving to the server is just extra overhead
		public static void DismissGift( string giftId )
		{
			if( FB.IsLoggedIn )
				FacebookManager.DismissGift( giftId );
		}

		#endregion

		#region Accept / Dismiss / Send All
		/// <summary>
		/// Accepts(dismisses) all facebook invites and accepts all system messages, and sends a "giftback" to all recipients who have not flagged us as spam
		/// </summary>
		public static void AcceptAndSendAllGifts()
		{
			// Refresh coins first if we haven't already
			if( _waitingForGiftCollectResponse ){
				_waitingToAcceptAndSendAll = true;
				return;
			}

			AcceptAndSendAllEverything( MailboxListModel.Instance.Gifts );
		}

		/// <summary>
		/// Accepts all revenue notifications, and sends a "giftback" to all recipients who have not flagged us as spam
		/// </summary>
		public static void AcceptAllRevenueCollects()
		{
			// Refresh coins first if we haven't already
			if( _waitingForGiftCollectResponse ){
				_waitingToAcceptAndSendAllRevenues = true;
				return;
			}

			AcceptAndSendAllEverything( MailboxListModel.Instance.Revenues );
		}

		private static void AcceptAndSendAllEverything( List<GiftDataModel> gifts )
		{
			// Refresh coins first if we haven't already
			if( _waitingForGiftCollectResponse ){
				_waitingToAcceptAndSendAll = true;
				return;
			}

			_waitingToAcceptAndSendAll = false;
			_waitingToAcceptAndSendAllRevenues = false;

			RecentFacebookFriendDataModel giftsGivenHistory = GiftingModel.Instance.giftsGivenToday;
			List<string> userIdsToGiftBack = new List<string>();
			List<string> allGiftIdsToCollect = new List<string>();

			// First, add all the batched gifts,
			if( _batchedGiftCollects.Count > 0 )
			{
				for( int i = 0; i < _batchedGiftCollects.Count; i++ )
				{
					string givenGiftId =  _batchedGiftCollects[ i ];

					allGiftIdsToCollect.Add( givenGiftId );
					recentlyCollectedGifts.Add( givenGiftId );
				}

				_batchedGiftCollects.Clear();
				_batchedGiftBacks.Clear();
			}			

			for( int i = 0; i < gifts.Count; i++ )
			{
				GiftDataModel gift = gifts[ i ];
				string giftId = gift.id;

				// Skip over our special facebook login gift
				if( gift.IsFaceBookLoginButton )
				{
					continue;
				}

				// add to list of gifts to collect
				if( !HasCollectedGift(giftId) ) 
				{
					allGiftIdsToCollect.Add( giftId );
					recentlyCollectedGifts.Add( giftId );
				}

				// Is this a gift we should gift back?
				// if it's friendly, and it hasn't been sent a gift back by our local tracking, we will send a gift back
				if( gift.SendGiftBack && !giftsGivenHistory.RecentlyTracked(gift.senderFacebookId) )
				{
					userIdsToGiftBack.Add( gift.senderFacebookId );
				}

				// Send a gift has been collected - no matter how you get it, we always want to send a stat about it..
				SendGiftCollectedStat( gift );
			}

			// Make sure we update the player's gift rewards when these are received
			RewardsOpenedModel.Instance.AddListener( OnAcceptAndSendAllResponseReceived );

			// Send the "Accept" statuses off to our server for record keeping
			string ids = string.Join( ",", allGiftIdsToCollect.ToArray() );
			// Queue request to collect it on our server
			Dictionary<string,string> parameters = new Dictionary<string,string>() { 
				{ "playerId", PlayerModel.Instance.id.ToString() },
				{ "securityHash", "SECURITY HASH OVERRIDE OVERRIDE OVERRIDE" },
				{ "claimIds", ids }
			};
			if( FB.IsLoggedIn ) parameters.Add( "accessToken", AccessToken.CurrentAccessToken.TokenString );

			// Send to server
			ServerRequestUtil.Send( "mailboxClaim", parameters );

			// Send gift back to people we reward
			if( userIdsToGiftBack.Count > 0 )
			{
				SendGiftToFriends( userIdsToGiftBack, "giftback", true );
			}
		}

		public static void SendGiftCollectedStat( GiftDataModel gift )
		{
			StatsManager.SetField( "type", gift.type );
			StatsManager.SetField( "subtype", gift.subType );
			StatsManager.SetField( "received_from", gift.senderFacebookId );
			StatsManager.SetField( "unique_tag", gift.vendorId );

			// Coins only
			switch( gift.RewardType )
			{
			case "CHIPS":
				Stat.GiftCenterCoinGiftCollected( gift.RewardAmount );
				break;
			case "MONOPOLY_BUCKS":
				Stat.GiftCenterMBGiftCollected( gift.RewardAmount );
				break;
			case "DIAMOND":
			case "MULTIPLIER":
			case "SLOT":
			case "TOKEN":
			case "XP":
			default:
				break;
			}
		}

		private static void OnAcceptAndSendAllResponseReceived()
		{
			RewardsOpenedModel rewardsModel = RewardsOpenedModel.Instance;
			rewardsModel.RemoveListener( OnAcceptAndSendAllResponseReceived );

			// calculate rewards - don't show it if there are none
			RewardDataModel[] rewards = rewardsModel.rewards;
			if( rewards != null && rewards.Length > 0 ){

				ShowReward( rewardsModel );
			}
		}
		#endregion

		#region Gift Status
		public static int GetCanCollectAmount()
		{
			return DAILY_MAX_ACCEPTED_GIFTS - GiftsSentToday();
		}

		public static int GiftsSentToday()
		{
			return 0;
		}

		public static int CollectableRevenueCount()
		{
			int revenueCount = 0;
			List<GiftDataModel> revenues = MailboxListModel.Instance.Revenues;
			for( int i = 0; i < revenues.Count; i++ )
			{
				GiftDataModel revenue = revenues[ i ];

				if( revenue.AvailableToClaim && !_batchedGiftCollects.Contains( revenue.id ) )
				{
					revenueCount++;
				}
			}

			return revenueCount;
		}

		public static int CollectableGiftCount()
		{
			GiftDataModel gift;
			List<GiftDataModel> gifts = MailboxListModel.Instance.Gifts;
			int nonRewardedGifts = gifts.Count;
			for( int i = 0; i < gifts.Count; i++ )
			{
				gift = gifts[ i ];

				if( recentlyCollectedGifts.Contains( gift.id ) || _batchedGiftCollects.Contains( gift.id ) || !gift.AvailableToClaim )
				{
					nonRewardedGifts--;
				}
			}

			nonRewardedGifts = Mathf.Max( 0, nonRewardedGifts );

			return nonRewardedGifts;
		}

		public static int CollectableGiftAndRevenuesCount()
		{
			GiftDataModel gift;
			GiftDataModel[] inboxGifts = MailboxListModel.Instance.inbox;
			int nonRewardedGifts = inboxGifts.Length;
			for( int i = 0; i < inboxGifts.Length; i++ )
			{
				gift = inboxGifts[ i ];

				if( recentlyCollectedGifts.Contains( gift.id ) || !gift.AvailableToClaim )
				{
					nonRewardedGifts--;
				}
			}

			nonRewardedGifts = Mathf.Max( 0, nonRewardedGifts );

			return nonRewardedGifts;
		}

		public static int GetMaxCoinsPerGift()
		{
			return MAX_COINS_PER_GIFT;
		}
		#endregion

		#region Send Gifts
		public static void SendGiftToAllFriends( string startingFriendId = "", string origin = GIFT_ORIGIN_TOKEN )
		{
			RecentFacebookFriendDataModel giftsThisWeek = GiftingModel.Instance.giftsGivenToday;
			FriendDataModel[] friends = FriendsModel.Instance.friendList;
			List<string> newGiftRecipients = new List<string>();

			// Add the initial friend so the client doesn't have to regather remote data
			if( !string.IsNullOrEmpty(startingFriendId) )
			{
				newGiftRecipients.Add( startingFriendId );
			}

			// Go through and grab all the friends
			for( int i = 0; i < friends.Length; i++ )
			{
				string friendId = friends[ i ].id;

				if( !giftsThisWeek.RecentlyTracked( friendId ) && friendId != startingFriendId )
					newGiftRecipients.Add( friendId );

				if( newGiftRecipients.Count >= MAX_SENDTO_PER_CALL )
					break;
			}

			SendGiftToFriends( newGiftRecipients, origin );
		}

		/// <summary>
		/// Sends the gift to all game friends. This includes recently given gifts.
		/// </summary>
		public static void SendGiftToAllGameFriends( string origin )
		{
			FriendDataModel[] friends = FriendsModel.Instance.friendList;
			List<string> giftRecipients = new List<string>();

			// Go through and grab all the friends
			for( int i = 0; i < friends.Length; i++ )
			{
				string friendId = friends[ i ].id;
				giftRecipients.Add( friendId );
			}

			SendGiftToFriends( giftRecipients, origin );
		}

		/// <summary>
		/// Sends the gift to friend.
		/// </summary>
		/// <param name="friendId">Friend identifier.</param>
		/// <param name="origin">Origin.</param>
		public static void SendGiftToFriend( string friendId, string origin )
		{
			List<string> friendList = new List<string>();
			friendList.Add( friendId );
			SendGiftToFriends( friendList, origin );
		}

		/// <summary>
		/// Sends gifts to given friends
		/// </summary>
		public static void SendGiftToFriends( List<string> friendsList, string origin, bool giftBack = false )
		{
			if( FacebookManager.IsLoggedIn() )
			{
				GiftingModel giftModel = GiftingModel.Instance;

				StatsManager.SetField( "method", origin );

				string sendGiftTitle = giftModel.sendGiftTitle;
				string sendGiftMessage = giftModel.sendGiftMessage;

				// Let's check if they have a name first before sending with it		
				string name = SOMEONE;
				string firstname = PlayerModel.Instance.firstName;
				if( !string.IsNullOrEmpty( firstname ) )
					name = firstname;

				// Generate placeholder text
				sendGiftMessage = sendGiftMessage.Replace( "#", name );
				sendGiftTitle = sendGiftTitle.Replace( "#", name );
				FacebookManager.SendGift( friendsList, sendGiftTitle, sendGiftMessage, giftBack, OnSendGiftFacebookResultRecieved );
			}
		}

		private static void OnSendGiftFacebookResultRecieved( IAppRequestResult result )
		{
			// Now actually send send gift messages			
			if( result != null && !result.Cancelled && result.To != null )
			{
				string[] friendsGifted = result.To.ToArray();
				if( friendsGifted != null && friendsGifted.Length > 0 )
				{
					// Compare to friends gifted to recently given friends
					RecentFacebookFriendDataModel giftsThisWeek = GiftingModel.Instance.giftsGivenToday;
					List<string> newRecipients = new List<string>();
					for( int i = 0; i < friendsGifted.Length; i++ )
					{
						string faceBookId = friendsGifted[ i ];
						if( !giftsThisWeek.RecentlyTracked( faceBookId ) )
							newRecipients.Add( faceBookId );
					}

					// Send gifts over to the server
					if( newRecipients.Count > 0 )
					{
						string newRecipientsString;
						if( newRecipients.Count > 1 ) {
							newRecipientsString = string.Join( ",", newRecipients.ToArray() );
						}
						else {
							newRecipientsString = newRecipients [0];
						}

						// Queue request to send the gift on our server
						Dictionary<string,string> parameters = new Dictionary<string,string>() { 
							{ "playerId", PlayerModel.Instance.id.ToString() },
							{ "recipients", newRecipientsString }
						};

						// Send to server
						ServerRequestUtil.Send( "giftSend", parameters, OnSendGiftResponseReceived );
					}
				}
			}
		}

		private static void OnSendGiftResponseReceived()
		{
			if( GiftsGivenModel.Instance.giftIds == null )
				return;
			
			foreach( GiftGivenDataModel giftGiven in GiftsGivenModel.Instance.giftIds )
			{
				Stat.GiftSent( giftGiven.facebookId, 1, giftGiven.id );
			}
		}
		#endregion

		#region Invite Friends
		public static void SendInvites( FacebookFriendDataModel[] inviteFriends, bool inviteAll )
		{
			_inviteNames.Clear ();
			_idsToInvite.Clear();

			// Store locally so we don't spam people with invites
			// NOTE - BACKEND Is storing these for 24 hour periods
			int i = 0;
			for( i = 0; i < inviteFriends.Length; i++ )
			{
				FacebookFriendDataModel currFriend = inviteFriends [i];

				// If the user clicked "Send Invite to all" or this user has been checked out
				if( inviteAll || IsFriendChecked( currFriend.id ) ) {
					_inviteNames.Add( currFriend.name );
					_idsToInvite.Add( currFriend.id );
				}

				// Only send up to 50 requests per invite
				if (_inviteNames.Count >= MAX_SENDTO_PER_CALL) {
					break;
				}
			}

			// Queue request to send the gift on our server
			Dictionary<string,string> parameters = new Dictionary<string,string>() { 
				{ "playerId", PlayerModel.Instance.id.ToString() },
				{ "recipients", string.Join( ",", _inviteNames.ToArray() ) }
			};

			// Keep this notification message here for other listeners
			EventManager.TriggerEvent( RECENTLY_INVITED, _inviteNames );

			// Send to server
			ServerRequestUtil.Send( "invite", parameters );

			// Show facebook UI
			FacebookManager.SendInvite( _idsToInvite, INVITE_TITLE, PlayerModel.Instance.firstName + INVITE_MESSAGE, OnInviteSendResponse ); 
		}

		// Handle facebook response
		private static void OnInviteSendResponse( IAppRequestResult result )
		{
			if( result != null && !result.Cancelled && result.To != null )
			{
				string[] friendsInvited = result.To.ToArray();
				if( friendsInvited != null && friendsInvited.Length > 0 )
				{				
					string invitedIds = string.Join( ",", friendsInvited );

					StatsManager.SetField( "method", GIFT_ORIGIN_GIFTCENTER );
					Stat.InviteSent( invitedIds, friendsInvited.Length, result.RequestID );
				}
			}
		}

		#endregion

		#region Checked Friends
		/// <summary>
		/// Gets the checked friends. These are friends that have their check box flipped.
		/// </summary>
		/// <value>The checked friends.</value>
		public static List<string> CheckedFriends
		{
			get{ return _checkedFriends; }
		}

		/// <summary>
		/// Gets how many gifts have been collected today
		/// </summary>
		/// <value>The collected gift count.</value>
		public static int CollectedGiftCount
		{
			get { return recentlyCollectedGifts.Count; }
		}

		/// <summary>
		/// Max number of gifts that can be accepted today
		/// </summary>
		public static int MaxCollects
		{
			get { return GiftingModel.Instance.giftsMaxDaily; }
		}

		/// <summary>
		/// Returns whether the player can collect gifts
		/// </summary>
		public static bool CanCollectGifts
		{
			get { return CollectedToday < MaxCollects; }
		}

		/// <summary>
		/// The number of the player's gifts (user sent gifts) that have been collected
		/// </summary>
		public static int CollectedToday
		{
			get
			{
				GiftingModel model = GiftingModel.Instance;
				int maxGifts = model.giftsMaxDaily;
				int gifts = maxGifts - model.giftsThatCanBeAccepted + recentPlayerGiftCount;

				return Mathf.Min( maxGifts, gifts );
			}
		}

		public static void AddCheckedFriend( string id )
		{
			_checkedFriends.Add( id );
		}

		public static void RemoveCheckedFriend( string id )
		{
			_checkedFriends.Remove( id );
		}

		public static bool IsFriendChecked( string id )
		{
			return _checkedFriends.Contains( id );
		}

		public static void ClearCheckedFriends()
		{
			_checkedFriends.Clear();
		}
		#endregion

		#region Collected Gifts
		public static bool HasCollectedGift( string id )
		{
			return recentlyCollectedGifts.Contains( id );
		}

		public static void AddCollectedGift( GiftDataModel gift )
		{
			recentlyCollectedGifts.Add( gift.id );
			if (gift.IsPlayerGift) {
				recentPlayerGiftCount++;
			}
		}

		public static void ClearCollectedGifts()
		{
			recentPlayerGiftCount = 0;
			recentlyCollectedGifts.Clear();
		}
		#endregion

		public static GiftDataModel GetLoginFacebookGift()
		{
			GiftDataModel facebookGift = GiftingModel.FacebookLoginRequest;
			GiftingModel gModel = GiftingModel.Instance;

			int facebookConnectFlag = gModel.facebookFirstConnectFlag;
			if( facebookConnectFlag < 2 )
			{
				// Server shouldn't be sending us remote gifts without telling us about it - but just in case
				if( gModel.possibleFacebookConnectReward != null && gModel.possibleFacebookConnectReward.Length > 0 )
				{
					facebookGift.possibleRewards = gModel.possibleFacebookConnectReward;
				}
			}
			else
			{
				facebookGift.possibleRewards = null;
			}

			return facebookGift;
		}

		#region Unseen UI Helpers
		// Used to show different notification indicators
		public static bool HasUnseenGifts()
		{
			List<GiftDataModel> gifts = MailboxListModel.Instance.Gifts;
			if( gifts != null && gifts.Count > 0 )
			{
				return true;
			}
			return false;
		}

		// Used to show different notification indicators
		public static bool HasUnseenRevenues()
		{
			List<GiftDataModel> revenues = MailboxListModel.Instance.Revenues;
			if( revenues != null && revenues.Count > 0 )
			{
				foreach( GiftDataModel revenue in revenues )
				{
					if( revenue.AvailableToClaim )
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
	}
}
