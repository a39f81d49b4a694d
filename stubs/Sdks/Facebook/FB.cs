// Stand-in for the Facebook SDK for Unity's Facebook.Unity.FB (sign-in, Graph API, app requests): one local test user and a small friend list, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	/// <summary>
	/// The SDK's entry point. Answers at once, from the stand-in's own data: the test user, the friends below and the
	/// app requests sent to the test user.
	/// </summary>
	public static class FB
	{
		public const string TestUserId = "100000000000001";
		public const string TestUserToken = "EAAStandInTestUserToken";
		private const string APP_ID = "100000000000000";
		private const string APP_NAME = "Monopoly Slots";
		// Pictures come from the game server stand-in, which serves content/facebook_picture.png under any folder: no run calls the internet.
		private const string PICTURE_PATH = "content/{0}/facebook_picture.png";

		// Friends who play the game, and friends who may be invited (Graph gives those a token instead of an id).
		private static readonly string[][] _appFriends = { new[] { "100000000000002", "Alice Example" }, new[] { "100000000000003", "Bob Example" } };
		private static readonly string[][] _invitableFriends = { new[] { "AVkStandInInvitable0001", "Carol Example" }, new[] { "AVkStandInInvitable0002", "Dave Example" } };

		// App requests to the test user, as me/apprequests lists them.
		private static readonly List<Dictionary<string, object>> _requests = new List<Dictionary<string, object>>
		{
			new Dictionary<string, object>
			{
				{ "id", "900000000000001_" + TestUserId },
				{ "application", new { name = APP_NAME, id = APP_ID } },
				{ "to", new { name = "Test User", id = TestUserId } },
				{ "from", new { name = _appFriends[0][1], id = _appFriends[0][0] } },
				{ "message", "Here is a gift for you!" },
				{ "data", "type=gift&giftback=False" },
				{ "created_time", "2017-01-01T00:00:00+0000" }
			}
		};

		private static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		private static bool _cancelNextLogin;
		private static int _nextId = 1;

		/// <summary>App requests that the test user sent (gifts, invites): their data and recipients, oldest first.</summary>
		public static readonly List<(string data, string[] to)> SentRequests = new List<(string data, string[] to)>();

		/// <summary>Messages posted to the test user's feed (me/feed POST), oldest first.</summary>
		public static readonly List<string> FeedPosts = new List<string>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return IsInitialized && AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>
		/// Marks the SDK ready and calls back within this call; the SDK loads and answers
		/// asynchronously.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		/// <summary>
		/// Does nothing here; the SDK logs an app activation event.
		/// </summary>
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>Test hook: the next login call answers as if the user closed the login dialog.</summary>
		public static void CancelNextLogin()
		{
			_cancelNextLogin = true;
		}

		/// <summary>
		/// formData is ignored, so a feed message is read only from the query string; the SDK sends
		/// form data as the request body.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Result result = Graph(query, method);
			if (callback != null)
				callback(result);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			// filters, excludeIds, maxRecipients, message and title are ignored and no dialog is
			// shown, so an empty recipient list answers as a cancellation, where the SDK would let
			// the user pick friends.
			string[] recipients = to != null ? to.ToArray() : new string[0];
			Result result;
			if (!IsLoggedIn)
				result = Error(2500, "OAuthException", "An active access token must be used.");
			else if (recipients.Length == 0)
				result = new Result("{\"cancelled\":true}") { Cancelled = true };
			else
			{
				string requestId = NextId();
				SentRequests.Add((data, recipients));
				result = new Result(Json(new { request = requestId, to = string.Join(",", recipients) })) { RequestID = requestId, To = recipients };
			}

			if (callback != null)
				callback(result);
		}

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				AccessToken current = AccessToken.CurrentAccessToken;
				Result result;
				if (current == null)
					result = Error(2500, "OAuthException", "No current access token.");
				else
				{
					// Only the expiry moves, to 60 days from now; no server is asked.
					AccessToken.CurrentAccessToken = new AccessToken(current.TokenString, current.UserId, DateTime.UtcNow.AddDays(60), current.Permissions);
					result = LoginAnswer();
				}

				if (callback != null)
					callback(result);
			}
		}

		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result;
			if (_cancelNextLogin)
			{
				_cancelNextLogin = false;
				result = new Result("{\"cancelled\":true}") { Cancelled = true };
			}
			else
			{
				AccessToken current = AccessToken.CurrentAccessToken;
				// Every permission asked for is granted and added to those already held; the SDK
				// shows a dialog where the user may decline some.
				IEnumerable<string> granted = (current != null ? current.Permissions : new string[0]).Union(permissions ?? new string[0]);
				AccessToken.CurrentAccessToken = new AccessToken(TestUserToken, TestUserId, DateTime.UtcNow.AddDays(60), granted.ToArray());
				result = LoginAnswer();
			}

			if (callback != null)
				callback(result);
		}

		private static Result LoginAnswer()
		{
			AccessToken token = AccessToken.CurrentAccessToken;
			string raw = Json(new
			{
				access_token = token.TokenString,
				user_id = token.UserId,
				permissions = string.Join(",", token.Permissions),
				expiration_timestamp = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString()
			});
			return new Result(raw) { AccessToken = token };
		}

		/// <summary>The friend's picture on the game server stand-in, at the runtime config's baseServerURL as the game reads it (its INIParser).</summary>
		private static string PictureUrl(string id)
		{
			object[] setting = { "Configuration/InitialConfig", "Startup", "baseServerURL", string.Empty };
			string baseUrl = (string)Type.GetType("SyneMex.Utils.INIParser, Assembly-CSharp", true).GetMethod("ReadValueFromResources").Invoke(null, setting);
			return baseUrl + string.Format(PICTURE_PATH, id);
		}

		private static Result Graph(string query, HttpMethod method)
		{
			if (!IsLoggedIn)
				return Error(2500, "OAuthException", "An active access token must be used to query information about the current user.");

			string[] parts = query.Split(new[] { '?' }, 2);
			string path = parts[0].Trim('/');

			if (method == HttpMethod.GET && path == "me/ids_for_business")
				return Page(new[] { new { id = TestUserId, app = new { category = "Games", link = "https://apps.facebook.com/example-app/", name = APP_NAME, id = APP_ID } } });

			if (method == HttpMethod.GET && path == "me/invitable_friends")
				return Page(_invitableFriends.Select(f => new { id = f[0], name = f[1], picture = new { data = new { is_silhouette = false, url = PictureUrl(f[0]) } } }));

			if (method == HttpMethod.GET && path == "me/apprequests")
				return Page(_requests);

			if (method == HttpMethod.POST && path == "me/feed")
			{
				if (!AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
					return Error(200, "OAuthException", "(#200) Requires extended permission: publish_actions");
				string message = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("message=")).Select(p => p.Substring(8)).FirstOrDefault() : null;
				FeedPosts.Add(Uri.UnescapeDataString((message ?? string.Empty).Replace('+', ' ')));
				return new Result(Json(new { id = TestUserId + "_" + NextId() }));
			}

			Dictionary<string, object> request = _requests.Find(r => (string)r["id"] == path || ((string)r["id"]).StartsWith(path + "_"));
			if (request != null && method == HttpMethod.GET)
				return new Result(Json(request));
			if (request != null && method == HttpMethod.DELETE)
			{
				_requests.Remove(request);
				return new Result("{\"success\":true}");
			}

			return Error(100, "GraphMethodException", string.Format("Unsupported {0} request. Object with ID '{1}' does not exist.", method.ToString().ToLowerInvariant(), path));
		}

		private static Result Page(IEnumerable<object> data)
		{
			// The cursors are fixed and no next link is given, so every list is a single page.
			return new Result(Json(new { data = data.ToArray(), paging = new { cursors = new { before = "QVFI", after = "QVFI" } } }));
		}

		private static Result Error(int code, string type, string message)
		{
			return new Result(Json(new { error = new { message = message, type = type, code = code } })) { Error = message };
		}

		private static string NextId()
		{
			return (900000000000100L + _nextId++).ToString();
		}

		private static string Json(object value)
		{
			return JsonSerializer.Serialize(value, JSON_OPTIONS);
		}
	}
}
