using System;
using System.Collections.Generic;
using System.Text;
using CYNOVIA;
using CYNOVIA.Models;
using CYNOVIA.Utils;
using SyneMex.Utils;
using SyneMex.Zendesk;
using UnityEngine;
using UnityEngine.Networking;

namespace MC.Zendesk
{
	/// <summary>
	/// The game's client of the Zendesk support service: posts a support request (Zendesk's Requests API, JSON)
	/// to the URL the runtime config gives (<c>Startup</c> / <c>zendeskRequestURL</c>) and reads back the created request.
	/// Requests are polled from <see cref="Update"/>, every frame.
	/// Log lines say "ZendeskRequest" so that their errors do not raise the game's error popup (LogUtil skips them).
	/// </summary>
	public static class ZendeskService
	{
		private const string URL_KEY = "zendeskRequestURL";
		private const string SUBJECT_FORMAT = "MONOPOLY Slots support request - Player {0} ({1} {2})";

		private static string _url;
		private static readonly List<PendingRequest> _requests = new List<PendingRequest>();

		/// <summary>
		/// Reads the support service's URL from the runtime config.
		/// </summary>
		public static void Initialize()
		{
			_url = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", URL_KEY, string.Empty);
		}

		/// <summary>
		/// Posts a support request. onSuccess gets the id of the created request, onError the reason of a failure.
		/// </summary>
		public static void SendRequest(string name, string email, string comment, Action<string> onSuccess, Action<string> onError)
		{
			if(string.IsNullOrEmpty(_url))
			{
				InvokeError("ZendeskRequest - No support URL configured", onError);
				return;
			}

			TicketBody body = new TicketBody();
			body.request.requester.name = name;
			body.request.requester.email = email;
			body.request.subject = string.Format(SUBJECT_FORMAT, PlayerModel.Instance.id, PlatformUtil.GetSubplatformStr(), VersionUtil.ShortVersion);
			body.request.comment.body = comment;

			UnityWebRequest webRequest = new UnityWebRequest(_url, "POST");
			webRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
			webRequest.downloadHandler = new DownloadHandlerBuffer();
			webRequest.SetRequestHeader("Content-Type", "application/json");
			webRequest.Send();

			_requests.Add(new PendingRequest(webRequest, onSuccess, onError));
		}

		/// <summary>
		/// Finishes the requests that have an answer.
		/// </summary>
		public static void Update()
		{
			for(int i = _requests.Count - 1; i >= 0; i--)
			{
				PendingRequest request = _requests[i];
				if(request.webRequest.isDone)
				{
					_requests.RemoveAt(i);
					Finish(request);
				}
			}
		}

		/// <summary>
		/// Drops the requests under way, without calling back.
		/// </summary>
		public static void Reset()
		{
			foreach(PendingRequest request in _requests)
			{
				request.webRequest.Abort();
				request.webRequest.Dispose();
			}
			_requests.Clear();
		}

		private static void Finish(PendingRequest request)
		{
			UnityWebRequest webRequest = request.webRequest;

			if(webRequest.isError || HttpStatusCodeUtil.IsErrorStatusCode(webRequest.responseCode))
			{
				string reason = webRequest.isError ? webRequest.error : HttpStatusCodeUtil.GetStatusCodeDescription(webRequest.responseCode);
				InvokeError(string.Format("ZendeskRequest - Error: {0}", reason), request.onError);
			}
			else
			{
				ZendeskResponse response = JsonUtility.FromJson<ZendeskResponse>(webRequest.downloadHandler.text);
				Debug.LogFormat("ZendeskRequest - Created request {0} ({1})", response.request.id, response.request.status);

				if(request.onSuccess != null)
				{
					request.onSuccess(response.request.id);
				}
			}

			webRequest.Dispose();
		}

		private static void InvokeError(string message, Action<string> onError)
		{
			Debug.LogWarning(message);

			if(onError != null)
			{
				onError(message);
			}
		}

		private class PendingRequest
		{
			public readonly UnityWebRequest webRequest;
			public readonly Action<string> onSuccess;
			public readonly Action<string> onError;

			public PendingRequest(UnityWebRequest webRequest, Action<string> onSuccess, Action<string> onError)
			{
				this.webRequest = webRequest;
				this.onSuccess = onSuccess;
				this.onError = onError;
			}
		}

		/// <summary>
		/// The answer of the Requests API: { "request": { "id", "status", "requester_id" } }.
		/// </summary>
		[Serializable]
		private class ZendeskResponse
		{
			public ZendeskResponseRequest request;
		}

		/// <summary>
		/// The body of a new request: { "request": { "requester": { "name", "email" }, "subject", "comment": { "body" } } }.
		/// </summary>
		[Serializable]
		private class TicketBody
		{
			public TicketRequest request = new TicketRequest();
		}

		[Serializable]
		private class TicketRequest
		{
			public TicketRequester requester = new TicketRequester();
			public string subject;
			public TicketComment comment = new TicketComment();
		}

		[Serializable]
		private class TicketRequester
		{
			public string name;
			public string email;
		}

		[Serializable]
		private class TicketComment
		{
			public string body;
		}
	}
}
