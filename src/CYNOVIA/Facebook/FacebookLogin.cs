/*
 * Runs a Facebook login through the Facebook Unity SDK and, on success, looks up the player's IDs
 * in other apps before passing the access token and user id to the caller. Both public entry
 * points store their callbacks in static fields, so a later call replaces an earlier one's
 * callbacks. They then start or reuse the SDK and continue from its init callback. On failure,
 * InvokeError clears the incentivized markers and calls the error callback. LoginMethod is then
 * set to 1 and "reset" is triggered, and every failure except the uninitialized case also logs
 * out.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SyneMex.Events;
using SyneMex.Utils;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;
using UnityEngine;
using CYNOVIA.StateMachine;
using CYNOVIA.Stats;

namespace CYNOVIA.Facebook
{
	public static class FacebookLogin
	{
		public const string INCENTIVIZED = "facebookConnectIncentivized";
		public const string INCENTIVIZED_LOCATION = "facebookConnectIncentivizedLocation";
		public static string ProductsPlayed = string.Empty;
		public static int ProductsPlayedCount = 0;

		private static Action< string, string > _onLoginCompleteCallback;
		private static Action< string > _onErrorCallback;

		private static readonly IEnumerable< string > STANDARD_READ_PERMISSIONS = new List< string >()
			{ "public_profile", "email", "user_friends" };

		private static readonly IEnumerable< string > STANDARD_PUBLISH_PERMISSIONS = new List< string >()
			{ "publish_actions" };

		public static void MarkLoginAsIncentivized()
		{
			// The login counts as incentivized only while the player has no fbid yet, meaning they
			// are not already connected.
			Settings.SetBool( INCENTIVIZED, ( String.IsNullOrEmpty( BaseModel<PlayerModel>.Instance.facebook.fbid ) ) );

			if ( SceneStateMachine.CurrentState == StateMachine.State.SlotGameState.STATE_NAME )
				Settings.SetString( INCENTIVIZED_LOCATION, "slot" );
			else
				Settings.SetString( INCENTIVIZED_LOCATION, "lobby" );
		}

		public static void UnmarkLoginAsIncentivized()
		{
			Settings.DeleteKey( INCENTIVIZED );
			Settings.DeleteKey( INCENTIVIZED_LOCATION );
		}
		/// <summary>
		/// The callbacks stay stored after use and are read later from the asynchronous SDK
		/// handlers.
		/// </summary>
		public static void Login( Action<string,string> onLoginCompleteCallback, Action<string> onErrorCallback = null )
		{
			_onLoginCompleteCallback = onLoginCompleteCallback;
			_onErrorCallback = onErrorCallback;

			// FB.Init calls OnFacebookInit once it finishes. If the SDK is already up, the app is
			// activated and the flow continues directly.
			if( !FB.IsInitialized )
				FB.Init( OnFacebookInit );
			else
			{
				FB.ActivateApp();

				OnFacebookInit();
			}
			
		}

		public static void LoginWithPublishPermissions( Action<string,string> onLoginCompleteCallback, Action<string> onErrorCallback = null )
		{
			_onLoginCompleteCallback = onLoginCompleteCallback;
			_onErrorCallback = onErrorCallback;
			
			if( !FB.IsInitialized )
				FB.Init( OnRequestPublishFacebookInit );
			else
			{
				FB.ActivateApp();
				
				OnRequestPublishFacebookInit();
			}
		}

		private static void OnRequestPublishFacebookInit()
		{
			// A player who is already logged in is asked only for publish permissions. Otherwise
			// read permissions are requested first, and the publish request follows in
			// OnLoginPublishGotReadPermissions.
			if( FB.IsLoggedIn )
				FB.LogInWithPublishPermissions( STANDARD_PUBLISH_PERMISSIONS, OnFacebookLogin );
			else
				FB.LogInWithReadPermissions( STANDARD_READ_PERMISSIONS, OnLoginPublishGotReadPermissions );
		}

		private static void OnLoginPublishGotReadPermissions( ILoginResult result )
		{
			// The read-permission result is not checked, so the publish request is made even after
			// a cancelled or failed read login.
			FB.LogInWithPublishPermissions( STANDARD_PUBLISH_PERMISSIONS, OnFacebookLogin );
		}

		private static void OnFacebookInit()
		{
			// An existing session calls the completion callback at once with the current token.
			// This skips the token refresh and the business-ID lookup, so ProductsPlayed is left
			// as it was.
			if( FB.IsLoggedIn )
			{
				Settings.SetInt( "LoginMethod", 2 );

				// The invocation-list check runs the callback only when at least one handler is
				// attached.
				if ( _onLoginCompleteCallback != null && 0 < _onLoginCompleteCallback.GetInvocationList().Length )
					_onLoginCompleteCallback( AccessToken.CurrentAccessToken.TokenString, AccessToken.CurrentAccessToken.UserId );
			}
			else if( FB.IsInitialized )
			{
				FB.ActivateApp();
				FB.LogInWithReadPermissions( STANDARD_READ_PERMISSIONS, OnFacebookLogin );
			}
			else
			{
				// This branch is reached only when initialization did not succeed.
				Debug.LogWarning("FacebookLogin - Not Initialized!");
				
				if ( Settings.GetBool( INCENTIVIZED, false ) )
				{
					Stat.FacebookConnectFailed( Settings.GetString( INCENTIVIZED_LOCATION, string.Empty ), "Error!  Initialization failed!" );
				}

				InvokeError( "FacebookLogin - Not Initialized!" );
				Settings.SetInt( "LoginMethod", 1 );
				
				EventManager.TriggerEvent( "reset" );
			}
		}

		private static void OnFacebookLogin(ILoginResult loginResult = null )
		{
			// Success needs a result, an access token and no error. The token is then refreshed
			// before the flow completes.
			if ( loginResult != null && loginResult.AccessToken != null && loginResult.Error == null)
			{
				Debug.Log("Facebook Token Expiration: " + loginResult.AccessToken.ExpirationTime );
				FB.Mobile.RefreshCurrentAccessToken( OnRefreshAccessToken );
			}
			else
			{
				string error;
				
				if ( loginResult != null && loginResult.Cancelled )
				{
					error = "Cancelled: User Cancelled Facebook Login";
					// A cancel is reported under the stored incentivized location if one was
					// marked, and under "lobby" otherwise.
					Stat.FacebookConnectClickedCancel( Settings.GetBool( INCENTIVIZED, false ) ? Settings.GetString( INCENTIVIZED_LOCATION, string.Empty ) : "lobby" );
				}
				else
				{
					error = loginResult != null ? loginResult.Error : "Error: Unknown";
					Stat.ErrorMinor(error);
				}
				
				LoginFailed( error );
			}
		}

		private static void OnRefreshAccessToken( IAccessTokenRefreshResult result )
		{
			if ( result == null )
			{
				// A null result is a failure with no error text, so a generic message is reported
				// instead.
				InvokeError( "Error: Unknown" );
				RevertToGuestAndReset();
				return;
			}
			// current access token is available if logged in
			if ( FB.IsLoggedIn )
			{
				Debug.Log("FacebookLogin - Refreshed Access Token");

				CompleteLoginFlow();
			}
			else
			{
				LoginFailed( result.Error );
			}
		}

		private static void CompleteLoginFlow()
		{
			Settings.SetInt( "LoginMethod", 2 );
			RequestAllGames();
		}

		private static void LoginFailed( string reason )
		{
			Debug.LogWarning( "FacebookLogin Failed - " + reason );
			InvokeError( reason );

			RevertToGuestAndReset();
		}

		private static void RevertToGuestAndReset()
		{
			FB.LogOut();
			Settings.SetInt( "LoginMethod", 1 );
			
			EventManager.TriggerEvent( "reset" );
		}

		private static void InvokeError( string message )
		{
			UnmarkLoginAsIncentivized();

			Debug.LogError(message);

			if ( _onErrorCallback != null && 0 < _onErrorCallback.GetInvocationList().Length )
				_onErrorCallback( message );
		}

		private static void RequestAllGames()
		{
			FB.API(  "me/ids_for_business", HttpMethod.GET, OnRecieveIDsForBusiness );
		}

		private static void OnRecieveIDsForBusiness( IGraphResult result )
		{
			// FromJsonOverwrite fills the shared model in place, so any field missing from the
			// response keeps its previous value.
			JsonUtility.FromJsonOverwrite( result.RawResult, BaseModel< FacebookIDsForBusinessModel >.Instance );

			if( BaseModel< FacebookIDsForBusinessModel >.Instance.data != null )
			{
				string productsPlayed = string.Empty;
				int productsPlayedCount = 0;
				
				foreach( FacebookIDsForBusinessDataModel idsForBusiness in BaseModel< FacebookIDsForBusinessModel >.Instance.data )
				{
					// Apps whose name contains " - " are skipped. Each kept app adds "name:id." to
					// the list.
					if( !idsForBusiness.app.name.Contains( " - " ) )
					{
						string idInfo = string.Format( "{0}:{1}.", idsForBusiness.app.name, idsForBusiness.id );
						
						productsPlayed += idInfo;
						productsPlayedCount++;
						Debug.LogFormat( "Other Games: {0} ({1})", idsForBusiness.app.name, idsForBusiness.id );
					}
				}
				
				// If no app was kept, ProductsPlayed and ProductsPlayedCount keep their earlier
				// values.
				if ( 0 < productsPlayed.Length )
				{
					// This drops the final period. For example, "A:1.B:2." becomes "A:1.B:2" with
					// a count of 2.
					string productsPlayedMinusLastBackslash = productsPlayed.Substring( 0, ( productsPlayed.Length - 1 ) );
					
					ProductsPlayed = productsPlayedMinusLastBackslash;
					ProductsPlayedCount = productsPlayedCount;
				}
			}

			// The completion callback runs even when the response had no data list.
			if ( _onLoginCompleteCallback != null && 0 < _onLoginCompleteCallback.GetInvocationList().Length )
				_onLoginCompleteCallback( AccessToken.CurrentAccessToken.TokenString, AccessToken.CurrentAccessToken.UserId );
		}
	}
}
