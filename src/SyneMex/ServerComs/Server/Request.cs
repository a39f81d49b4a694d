/*
 * Wraps one HTTP call made with UnityWebRequest and reports the outcome through caller-supplied
 * callbacks. The caller calls Send, then polls IsError and IsDone. Either poll may quietly resend
 * through Retry while retries remain, which replaces the underlying request. On success the JSON
 * body is parsed, server time is updated, matching models are refilled and their update events
 * fire before the completion callback. Abort sets a flag that blocks further retries and silences
 * error reporting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using SyneMex.Utils;
using UnityEngine;
using UnityEngine.Networking;
using System.Net;

namespace SyneMex.ServerComs.Server
{
	public class Request
	{
		private HttpRequestMethod _requestMethod;
		private bool _abort;
		/// <summary>
		/// Remaining resends. Each failed check uses one, so 2 allows the first send plus two
		/// resends.
		/// </summary>
		private int _retry;
		private string _uri;
		private Dictionary<string, string> _data;
		private Action _onComplete;
		private Action<string> _onError;
		private UnityWebRequest _request;
		private DateTime _sentTimestamp;
		private double _latency;
		private WebExceptionStatus _webExceptionStatus;

		public Request(HttpRequestMethod requestMethod, string uri, Dictionary<string, string> data, int retry, Action onCompleteCallback, Action<string> onErrorCallback)
		{
			_requestMethod = requestMethod;
			_retry = retry;
			_uri = uri;
			_data = data;

			_onComplete += onCompleteCallback;
			_onError += onErrorCallback;
		}

		public HttpRequestMethod RequestMethod { get { return _requestMethod; } }
		public string Uri { get { return _uri; } }
		public double Latency { get { return _latency; } }
		public ulong DownloadedBytes { get { return _request.downloadedBytes; } }
		public ulong UploadedBytes { get { return _request.uploadedBytes; } }
		public long ResponseCode { get { return _request.responseCode; } }
		public WebExceptionStatus WebExceptionStatus { get { return _webExceptionStatus; } }

		public AsyncOperation Send()
		{
			if (_requestMethod == HttpRequestMethod.get)
			{
				if (_data.Count > 0)
				{
					// Builds the query string from the data. For example, {a: "x y"} appends
					// "?a=x%20y". Any later pairs are joined with "&".
					StringBuilder uri = new StringBuilder(_uri);
					
					bool isFirst = true;
					foreach (KeyValuePair<string, string> item in _data)
					{
						if (isFirst)
						{
							uri.AppendFormat("?{0}={1}", System.Uri.EscapeDataString(item.Key), System.Uri.EscapeDataString(item.Value));
							isFirst = false;
						}
						else
						{
							uri.AppendFormat("&{0}={1}", System.Uri.EscapeDataString(item.Key), System.Uri.EscapeDataString(item.Value));
						}
					}
					
					_request = UnityWebRequest.Get(uri.ToString());
				}
				else
				{
					_request = UnityWebRequest.Get(_uri);
				}
			}
			else
			{
				// Every method other than get is sent as a form-encoded POST.
				WWWForm form = new WWWForm();
				foreach (KeyValuePair<string, string> item in _data)
				{
					form.AddField(item.Key, item.Value);
				}
				
				_request = UnityWebRequest.Post(_uri, form);
			}
			
			// A new request object is built on every Send, including retries. If Abort already
			// ran, the new object has to be aborted too.
			if (_abort)
			{
				_request.Abort();
			}
			
			// The timestamp is reset on each send, so Latency covers only the last attempt.
			_sentTimestamp = DateTime.Now;
			return _request.Send();
		}

		public void Abort()
		{
			_abort = true;

			if (_request != null)
			{
				_request.Abort();
			}
		}

		public bool IsError()
		{
			bool isError = false;
			// Checks for a transport failure first and then an HTTP error status. Both can apply
			// in one call, and each check may use up a retry.
			if (_request.isError)
			{
				if (!Retry())
				{
					isError = true;
					InvokeError(_request.error);
				}
			}

			if (_request.isDone)
			{
				if (HttpStatusCodeUtil.IsErrorStatusCode(_request.responseCode))
				{
					if (!Retry())
					{
						isError = true;
						InvokeError(HttpStatusCodeUtil.GetStatusCodeDescription(_request.responseCode));
					}
				}
			}

			return isError;
		}

		public bool IsDone()
		{
			bool isDone = false;
			if (_request.isDone)
			{
				// Success is decided by the parsed body, not by the HTTP status. A missing or
				// error response counts as a failure and is retried.
				ServerResponse server = JsonUtil.ParseServerResponse(_request.downloadHandler.text);

				if (server == null || server.isError)
				{
					if (!Retry())
					{
						isDone = true;

						if (server != null)
						{
							InvokeError(server.reason);
						}
						else
						{
							InvokeError("Request::IsDone - Server response is null.");
						}
					}
				}
				else
				{
					// Latency is the time since the latest send, in milliseconds.
					_latency = (DateTime.Now - _sentTimestamp).TotalMilliseconds;
					_webExceptionStatus = WebExceptionStatus.Success;
					isDone = true;
					ServerTimeUtil.ServerTime = server.serverTimeUTC;

					List<IModel> models = new List<IModel>();
					foreach (Response response in server.responses)
					{
						IModel model = null;
						
						// The model is looked up by type first, then by typeStr.
						if (ModelManager.Has(response.type))
						{
							model = ModelManager.Get(response.type);
						}
						else if (ModelManager.Has(response.typeStr))
						{
							model = ModelManager.Get(response.typeStr);
						}
						
						if (model != null)
						{
							// FromJsonOverwrite only sets the fields present in the JSON.
							// Resetting first stops values from an earlier response from
							// lingering.
							model.ResetToDefaults();
							JsonUtility.FromJsonOverwrite(response.json, model);
							models.Add(model);
						}
						else
						{
							Debug.LogWarningFormat("Could not find model for type: {0}", response.typeStr);
						}
					}

					// Update events fire only after every model is filled, so listeners see a
					// consistent set.
					foreach (IModel model in models)
					{
						model.TriggerUpdateEvent();
					}

					if (_onComplete != null && _onComplete.GetInvocationList().Length > 0)
					{
						_onComplete();
					}
				}
			}
			
			return isDone;
		}

		public void Dispose()
		{
			_request.Dispose();

			Delegate.RemoveAll(_onComplete, _onComplete);
			Delegate.RemoveAll(_onError, _onError);
		}

		/// <summary>
		/// Disposes the current request and sends a fresh one. Returning true tells the caller to
		/// keep polling instead of reporting an error.
		/// </summary>
		private bool Retry()
		{
			bool retried = false;

			if (!_abort &&
				_retry > 0)
			{
				_retry--;
				_request.Dispose();
				Send();
				retried = true;
			}

			return retried;
		}

		private void InvokeError(string message)
		{
			// Aborted requests record nothing and raise no error callback.
			if (!_abort)
			{
				_latency = (DateTime.Now - _sentTimestamp).TotalMilliseconds;
				_webExceptionStatus = WebExceptionStatus.UnknownError;

				string reason = string.Format("[ServerComs] Error - URL: {0} Reason: {1}", _uri, message);
				Debug.LogError(reason);
				
				if (_onError != null && _onError.GetInvocationList().Length > 0)
				{
					_onError(reason);
				}
			}
		}
	}
}
