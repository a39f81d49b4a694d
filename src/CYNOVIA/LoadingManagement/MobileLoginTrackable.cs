using System;
using System.Collections.Generic;
using CYNOVIA.Facebook;
using CYNOVIA.Models;
using CYNOVIA.Utils;
using SyneMex.Events;
using SyneMex.Utils;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Logs the player in to the game server by the login method kept in the settings:
	/// as a guest (<c>login</c> with the device id, <c>uuid</c>), or through Facebook (<see cref="FacebookLogin.Login"/>, then <c>facebookLogin</c>
	/// with the access token). The config's <c>forceToGuest</c> makes every login a guest login.
	/// Done when the server's answer has filled the player models.
	/// A cancelled or failed Facebook login is handled by <see cref="FacebookLogin"/>: it sets the guest method and resets the game.
	/// </summary>
	public class MobileLoginTrackable : ServerTrackable
	{
		private const string DEVICE_ID = "uuid";
		private const string ACCESS_TOKEN = "accessToken";
		private const string FACEBOOK_ID = "facebookId";

		private readonly Action _onComplete;

		public MobileLoginTrackable(Action onComplete)
		{
			_onComplete = onComplete;
		}

		public override void StartLoad()
		{
			LoginMethodUtil.LoginMethod method = (LoginMethodUtil.LoginMethod)Settings.GetInt(LoginMethodUtil.LOGIN_METHOD_PREF, (int)LoginMethodUtil.LoginMethod.Guest);

			if(method == LoginMethodUtil.LoginMethod.Facebook && !ConfigModel.Instance.forceToGuest)
			{
				Debug.Log("Logging in with Facebook");
				FacebookLogin.Login(OnFacebookLoginComplete, OnFacebookLoginError);
			}
			else
			{
				Debug.Log("Logging in as guest");
				_operation = ServerRequestUtil.Send(ServerRequestUtil.LOGIN, new Dictionary<string, string>
					{
						{ DEVICE_ID, SystemInfo.deviceUniqueIdentifier }
					}, OnLoginComplete);
			}
		}

		private void OnFacebookLoginComplete(string accessToken, string facebookId)
		{
			_operation = ServerRequestUtil.Send(ServerRequestUtil.FACEBOOK_LOGIN, new Dictionary<string, string>
				{
					{ DEVICE_ID, SystemInfo.deviceUniqueIdentifier },
					{ ACCESS_TOKEN, accessToken },
					{ FACEBOOK_ID, facebookId }
				}, OnLoginComplete);
		}

		private void OnFacebookLoginError(string error)
		{
			Settings.SetInt(LoginMethodUtil.LOGIN_METHOD_PREF, (int)LoginMethodUtil.LoginMethod.Guest);
			EventManager.TriggerEvent(Game.RESET_EVENT);
		}

		private void OnLoginComplete()
		{
			Done();

			if(_onComplete != null)
			{
				_onComplete();
			}
		}
	}
}
