/*
 * Wraps one texture download with retries, latency measurement and callbacks. TextureLoader polls
 * it: IsError retries or reports failure, IsDone hands the texture to the completion callback, and
 * Dispose releases the web request. Send creates a fresh UnityWebRequest each time, so a retry
 * replaces the earlier request object.
 */
using System;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using SyneMex.Utils;
using UnityEngine;
using UnityEngine.Networking;
using System.Net;

namespace SyneMex.TextureLoading
{
	public class TextureRequest
	{
		private bool _abort;
		private int _retry;
		private string _uri;
		private Action<Texture2D, string> _onComplete;
		private Action<string> _onError;
		private UnityWebRequest _request;
		private DateTime _sentTimestamp;
		private double _latency;
		private WebExceptionStatus _webExceptionStatus;

		public TextureRequest(string uri, int retry, Action<Texture2D, string> onCompleteCallback, Action<string> onErrorCallback)
		{
			_uri = uri;
			_retry = retry;

			_onComplete += onCompleteCallback;
			_onError += onErrorCallback;
		}

		public string Uri { get { return _uri; } }
		public double Latency { get { return _latency; } }
		/// <summary>
		/// These read the current web request, so Send must have run first.
		/// </summary>
		public ulong DownloadedBytes { get { return _request.downloadedBytes; } }
		public ulong UploadedBytes { get { return _request.uploadedBytes; } }
		public long ResponseCode { get { return _request.responseCode; } }
		public WebExceptionStatus WebExceptionStatus { get { return _webExceptionStatus; } }

		public AsyncOperation Send()
		{
			_request = UnityWebRequest.GetTexture(_uri);
			
			// An Abort made before Send leaves the flag set, so the newly created request is
			// aborted at once.
			if (_abort)
			{
				_request.Abort();
			}
			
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

		/// <summary>
		/// Transport errors and error status codes each spend one retry; true is returned only when
		/// no retries remain or after Abort. An aborted request that reports an error is returned
		/// as failed without calling the error callback.
		/// </summary>
		public bool IsError()
		{
			bool isError = false;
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
				// Latency is in milliseconds since the latest Send, so after retries it covers
				// only the last attempt.
				_latency = (DateTime.Now - _sentTimestamp).TotalMilliseconds;
				_webExceptionStatus = WebExceptionStatus.Success;
				isDone = true;
				
				Texture2D texture = ((DownloadHandlerTexture)_request.downloadHandler).texture;

				if (_onComplete != null && _onComplete.GetInvocationList().Length > 0)
				{
					_onComplete(texture, this.Uri);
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

		private bool Retry()
		{
			bool retried = false;

			// With retry 2 a download is sent at most three times; Abort stops any further
			// attempts.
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
			if (!_abort)
			{
				_latency = (DateTime.Now - _sentTimestamp).TotalMilliseconds;
				_webExceptionStatus = WebExceptionStatus.UnknownError;

				string reason = string.Format("[TextureLoading] Error - URL: {0} Reason: {1}", _uri, message);
				Debug.LogWarning(reason);
				
				if (_onError != null && _onError.GetInvocationList().Length > 0)
				{
					_onError(reason);
				}
			}
		}
	}
}
