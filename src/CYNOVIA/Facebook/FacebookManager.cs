using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using CYNOVIA.DataModels;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using SyneMex.ServerComs;
using UnityEngine;
using CYNOVIA.Models;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Facebook
{
	/// <summary>
	/// Handles all Facebook specific API calls
	/// </summary>
	public class FacebookManager
	{
		#region Constants

		public const string APP_URL = "https://apps.facebook.com/example-app/";
		public const string PERMISSION_PUBLICPROFILE = "public_profile";
		public const string PERMISSION_FRIENDLIST = "user_friends";
		public const string PERMISSION_EMAIL = "email";
		public const string PERMISSION_PUBLISH = "publish_actions";

		public static List<string> STANDARD_READ_PERMISSIONS = new List<string>{ PERMISSION_PUBLICPROFILE, PERMISSION_EMAIL, PERMISSION_FRIENDLIST };


		public static List<string> STANDARD_PUBLISH_PERMISSIONS = new List<string>{ PERMISSION_PUBLISH };


		#endregion

		public delegate void FBDelegate<T>(T result);

		public delegate void FBLoginDelegate();

		public delegate void FBPermissionDelegate();

		public delegate void FBInviteBackDelegate(IAppRequestResult response);

		public delegate void FBSendGiftDelegate(IAppRequestResult response);

		private static FBDelegate<FacebookFriendDataModel[]> _invitableFriendsCallback;


		private static FBLoginDelegate _responseCallback;

		private static FBPermissionDelegate _permissionRequestCallback;

		private static FBInviteBackDelegate _inviteCallback;

		private static FBSendGiftDelegate _sendGiftCallback;

		private static string _title;

		private static string _desc;

		private static string _picUrl;


		private static List<string> _recentInvites = new List<string>();

		#region PublicInterface

		public static bool IsLoggedIn()
		{
			// FB.IsLoggedIn is only read once the SDK is initialized, so this returns false until
			// then.
			return (FB.IsInitialized ? FB.IsLoggedIn : false);
		}

		public static bool HasPermission( string permission )
		{
			// The current access token is only consulted when logged in; otherwise the answer is
			// false.
			if( !FB.IsInitialized || !FB.IsLoggedIn )
				return false;

			return AccessToken.CurrentAccessToken.Permissions.Contains( permission );
		}

		public static void RequestPermission( string permission, FBPermissionDelegate callback )
		{
			// There is only one pending permission callback, so a second request made before the
			// first answers replaces it.
			_permissionRequestCallback = callback;

			List<string> permissions = new List<string>();
			// The requested permission is always asked for together with public_profile, through
			// the read-permission login flow.
			permissions.Add( FacebookManager.PERMISSION_PUBLICPROFILE );
			permissions.Add( permission );

			FB.LogInWithReadPermissions( permissions, OnFBPermissionRequestCallback );
		}

		/// <summary>
		/// Facebook only passes a deep link URL on first load... we do a seamless request to FB to detect if there were any
		/// requests attached. All we really want to know right now is if the player was referred...
		/// </summary>
		public static void CheckForLaunchedFromLink()
		{
			string requestIds = null;
			// This only runs when the page was opened with a request_ids query parameter. The
			// value is used directly as the Graph path.
			if( URLQueryUtil.Params != null && URLQueryUtil.Params.TryGetValue( "request_ids", out requestIds ) )
			{
				FB.API( requestIds, HttpMethod.GET, OnGetLinkRequest );
			}
		}


		/// <summary>
		/// Registers for friends list.
		/// </summary>
		/// <param name="callback">Friends list callback.</param>
		public static void RegisterForInvitableFriends( FBDelegate<FacebookFriendDataModel[]> callback )
		{
			// Removing first keeps a callback from being subscribed twice when registration
			// repeats. Removing one that was never added does nothing.
			_invitableFriendsCallback -= callback;
			_invitableFriendsCallback += callback;
		}


		public static void UnRegisterForInvitableFriends( FBDelegate<FacebookFriendDataModel[]> callback )
		{
			_invitableFriendsCallback -= callback;
		}


		/// <summary>
		/// Requests the invitable friends list
		/// </summary>
		public static void RequestInvitableFriends()
		{
            FacebookFriendsDataModel friendsData = FacebookFriendsModel.Instance.invitableFriends;

			// Once the list has been fetched it is reused. Only an empty cache triggers a Graph
			// call, and its handler then invokes the callback.
			if( friendsData == null || friendsData.data == null )
			{
				FB.API( "me/invitable_friends?limit=200&fields=name,picture.type(large)", HttpMethod.GET, OnRecieveInvitableFriendsList );
			}
			else if( _invitableFriendsCallback != null )
			{
				FacebookFriendDataModel[] filteredInvitables = GetFilteredInvitables().ToArray();

				_invitableFriendsCallback( filteredInvitables );
			}
		}

		/// <summary>
		/// Sends the invite, uses advanced APIv2 flow
		/// </summary>
		/// <param name="inviteIds">Friend identifiers.</param>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		/// <param name="callback">Callback.</param>
		public static void SendInvite( List<string> inviteIds, string title, string message, FBInviteBackDelegate callback )
		{
			_inviteCallback = callback;

			// The data payload "type=invite" is what OnGetLinkRequest looks for when the recipient
			// later launches from the request.
			FB.AppRequest( message, inviteIds, null, null, null, "type=invite", title, OnInviteResponse);
		}

		/// <summary>
		/// Sends the gift.
		/// http://developers.facebook.com/docs/games/requests/v2.2#send
		/// http://developers.facebook.com/docs/games/requests/v2.2#faqgiftsrequests
		/// Implemented as per current guidelines, if they change we should update accordingly
		/// http://developers.facebook.com/docs/games/requests/v2.2#faqsinglerequest
		/// </summary>
		/// <param name="friendIds">Friend identifiers.</param>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		/// <param name="callback">Callback.</param>
		public static void SendGift(List<string> friendIds, string title, string message, bool giftBack, FBSendGiftDelegate callback)
		{
			_sendGiftCallback = callback;

			var giftCode = GetGiftDataString("gift", false);

			FB.AppRequest(message, friendIds, null, null, null, giftCode, title, OnSendGiftRecieved);
		}

		public static void RemoveAllGifts()
		{
			if (FacebookManager.IsLoggedIn())
			{
				FB.API("me/apprequests", HttpMethod.GET, OnRecieveAllGiftsList);
			}
		}

		public static void DismissGift(string giftId)
		{
			FB.API(giftId,HttpMethod.DELETE);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns>True if there's been too many invites recently</returns>
		public static bool InviteLimitReached()
		{
			// True once 200 or more entries are held.
			return _recentInvites.Count >= 200;
		}

		/// <summary>
		/// Posts a feed message.
		/// Prompts the player to sign in if they haven't authenticated yet
		/// http://developers.facebook.com/docs/graph-api/reference/v2.3/user/feed#publish
		/// 
		/// This method of posting to Facebook has been deprecated by Facebook.
		/// </summary>
		/// <param name="message">Message.</param>
		public static void FeedPost( string message )
		{
			// Escaping keeps characters such as & or = in the message from breaking the query
			// string.
			var endpoint = string.Format( "me/feed?message={0}", WWW.EscapeURL( message ) );
			DoFeedPost(endpoint);
		}

		/// <summary>
		/// Posts a feed message with a link attachment.
		/// Prompts the player to sign in if they haven't authenticated yet
		/// http://developers.facebook.com/docs/graph-api/reference/v2.3/user/feed#publish
		/// 
		/// This method of posting to Facebook has been deprecated by Facebook.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="link">Link.</param>
		public static void FeedPost(string message, string link)
		{
			var endpoint = string.Format( "me/feed?message={0}&link={1}", 
				WWW.EscapeURL(message), WWW.EscapeURL(link));
			DoFeedPost(endpoint);
		}
		#endregion

		#region Private Methods


        private static void LoginWithReadPermissions(FBLoginDelegate callback)
		{
            _responseCallback = callback;

            FacebookLogin.Login(LoginCallback, null);
		}

        private static void LoginCallback(string token, string userId)
        {
            // The callback is only invoked when at least one handler is attached.
            if(_responseCallback != null && _responseCallback.GetInvocationList().Length > 0) {
                _responseCallback();
            }
        }

		/// <summary>
		/// Raises the FBL ogin callback event.
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnFBPermissionRequestCallback( ILoginResult result )
		{
            if (_permissionRequestCallback != null)
			{
				// This runs whether the permission was granted or declined, and then clears itself
				// so it fires only once. Callers should check HasPermission.
				_permissionRequestCallback();
				_permissionRequestCallback = null;
			}
		}

		private static void RequestPublishPermissions( FBPermissionDelegate callback )
		{
            _permissionRequestCallback = callback;

            var permissions = new List<string> { PERMISSION_PUBLISH };
			FB.LogInWithPublishPermissions( permissions, OnFBPermissionRequestCallback );
		}

		/// <summary>
		/// Raises the get link request event, this will fire if the player has been launched from the FB Stream
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnGetLinkRequest( IGraphResult result )
		{
			PlayerModel playerModel = PlayerModel.Instance;
			string rawResult = result.RawResult;

			FacebookLinkDataModel linkModel = JsonUtility.FromJson<FacebookLinkDataModel>( rawResult );
            // A request needs both data and id to count as an invite or gift. Anything else is
            // treated as a possible feed click.
            if ( !string.IsNullOrEmpty(linkModel.data) && !string.IsNullOrEmpty(linkModel.id) )
			{
				if( linkModel.data.Contains("type=invite") )
				{
					// The inviter is reported to the server before the request is deleted, so each
					// request is only acted on once.
					Stat.InviteAccepted( linkModel.id );

					Dictionary<string,string> data = new Dictionary<string, string>();
					data.Add("playerId", playerModel.id.ToString());
					data.Add("inviterFacebookId", linkModel.from.id);
					ServerRequestUtil.Send("fromInvite", data, null,null);
					
					FB.API(linkModel.id,HttpMethod.DELETE);
				}
				else if( linkModel.data.Contains("type=gift") )
				{
					Stat.IncentivizedClicked();

					FB.API(linkModel.id,HttpMethod.DELETE);
				}
			}
			else
			{
				string installSource = StatsManager.InstallSource;
				// Only the "feed" install source is reported as a seamless stream click.
				if (installSource == "feed")
					Stat.StreamClicked(installSource, "seamless");
			}
		}

		/// <summary>
		/// Raises the recieve invitable friends list event.
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnRecieveInvitableFriendsList( IGraphResult result )
		{
			string rawResult = result.RawResult;
			FacebookFriendsModel friendsModel = FacebookFriendsModel.Instance;

			// Overwriting the existing instance keeps the cached reference that
			// RequestInvitableFriends checks for data.
			JsonUtility.FromJsonOverwrite( rawResult, friendsModel.invitableFriends );

			if( _invitableFriendsCallback != null )
			{
				FacebookFriendDataModel[] filteredInvitables = GetFilteredInvitables().ToArray();

				_invitableFriendsCallback( filteredInvitables );
			}
		}


		private static List<FacebookFriendDataModel> GetFilteredInvitables()
		{
			FacebookFriendDataModel[] friendDataModels = FacebookFriendsModel.Instance.invitableFriends.data;
			List<FacebookFriendDataModel> invitables = new List<FacebookFriendDataModel>();

			if( friendDataModels == null )
			{
				return invitables;
			}

			FacebookFriendDataModel currentFriend;
			InvitedFriendsDataModel recentlyInvitedDataModel = GiftingModel.Instance.invitesSentToday;

			for( int i = 0; i < friendDataModels.Length; i++ )
			{
				currentFriend = friendDataModels[i];

				// exclude any recently invited friends
				if( !recentlyInvitedDataModel.RecentlyInvited( currentFriend.name ) )
				{
					invitables.Add( currentFriend );
				}
			}
			return invitables;
		}


		/// <summary>
		/// Raises the invite response event.
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnInviteResponse( IAppRequestResult result)
		{
			if (result != null)
			{
				Debug.Log("InviteResponse: " + result.RawResult);
			}

			if (_inviteCallback != null)
			{
				_inviteCallback(result);
				_inviteCallback = null;
			}
		}

		/// <summary>
		/// Raises the send gift recieved event.
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnSendGiftRecieved( IAppRequestResult result )
		{
			if (_sendGiftCallback != null)
			{
				_sendGiftCallback(result);
				_sendGiftCallback = null;
			}
		}

		/// <summary>
		/// Raises the recieve all gifts list event.
		/// </summary>
		/// <param name="result">Result.</param>
		private static void OnRecieveAllGiftsList( IGraphResult result )
		{
			// The response is parsed onto the shared singleton, and every uncollected request it
			// lists is deleted with its own call.
			JsonUtility.FromJsonOverwrite( result.RawResult, FacebookUncollectedGiftsModel.Instance );

			FacebookUncollectedGiftDataModel[] uncollectedGifts = FacebookUncollectedGiftsModel.Instance.data;
			if( uncollectedGifts != null )
			{
				for ( int i = 0; i < uncollectedGifts.Length; i++) 
				{
					DismissGift(uncollectedGifts[i].id);
				}				
			}
		}

		private static string GetGiftDataString( string type, bool giftback )
		{
			var tracking = GenerateTrackingTag ();

			// Example: type "gift" with giftback false gives
			// "type=gift&tracking=<tag>&st1=gift&st2=standard&st3=social_center&giftback=False".
			// The leading "type=gift" is what OnGetLinkRequest matches.
			return string.Format("type={0}&tracking={1}&st1={2}&st2={3}&st3={4}&giftback={5}", 
				type, tracking, type, "standard", "social_center", giftback );
		}

		private static string GenerateTrackingTag()
		{
			// Range(0,1000) with ints yields 0 to 999. The tag is the local time text followed by
			// the first 16 characters of that number's MD5 sum.
			var id = CryptUtil.Md5Sum (UnityEngine.Random.Range(0,1000).ToString()).Substring (0,16);
			return DateTime.Now.ToString () + id;
		}

		private static void DoFeedPost(string apiCall)
		{
			// If not logged in, the steps run as read login, then publish login, then the post.
			// The early return stops the post from being sent before login finishes.
			if (!FacebookManager.IsLoggedIn())
			{
				LoginWithReadPermissions(() =>
				{
					FacebookLogin.LoginWithPublishPermissions((token, userId) => FB.API(apiCall, HttpMethod.POST, OnPostComplete), null);
				});
				return;
			}

			if (!FacebookManager.HasPermission(FacebookManager.PERMISSION_PUBLISH))
			{
				// The permission callback fires even if publish is declined, so the post is
				// attempted either way.
				RequestPublishPermissions(() => FB.API(apiCall, HttpMethod.POST, OnPostComplete));
				return;
			}

			FB.API(apiCall, HttpMethod.POST, OnPostComplete);
		}

		private static void OnPostComplete( IGraphResult result)
		{
			Debug.Log ("Facebook Post Complete");
		}

		#endregion
	}
}
