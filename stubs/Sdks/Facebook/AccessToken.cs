// Stand-in for the Facebook SDK for Unity's Facebook.Unity.AccessToken (the signed-in user's token).
using System;

namespace Facebook.Unity
{
	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, string[] permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}

		/// <summary>The token of the signed-in user, or null when nobody is signed in.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public DateTime ExpirationTime { get; private set; }

		/// <summary>The granted permissions (the SDK gives an IEnumerable; FacebookSharing reads it as an array).</summary>
		public string[] Permissions { get; private set; }
	}
}
