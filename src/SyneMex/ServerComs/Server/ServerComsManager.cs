/*
 * Queues HTTP requests, polls them from Update, tells listeners when each one finishes or fails,
 * then disposes it. New requests go to a pending list and move to the active list at the start of
 * the next Update, so a request started inside a listener never changes the list being iterated.
 * Nothing is reported or disposed unless Update is called. Initialize sets the method used by the
 * shorter overload, which is get until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.ServerComs.Server
{
	public static class ServerComsManager
	{
		private static HttpRequestMethod _requestMethod = HttpRequestMethod.get;
		private static List<Request> _requestsToAdd = new List<Request>();
		private static List<Request> _serverRequests = new List<Request>();
		private static List<Request> _requestsToRemove = new List<Request>();

		private static Action<Request> _onRequestCompleteEvent;

		public static void Initialize(HttpRequestMethod requestMethod)
		{
			_requestMethod = requestMethod;
		}

		public static UnityEngine.AsyncOperation SendRequest(string uri, Dictionary<string, string> data, int retry = 0, Action onCompleteCallback = null, Action<string> onErrorCallback = null)
		{
			return SendRequest(_requestMethod, uri, data, retry, onCompleteCallback, onErrorCallback);
		}

		/// <summary>
		/// Send is called right away, so the request is already in flight while it waits in the
		/// pending list.
		/// </summary>
		public static UnityEngine.AsyncOperation SendRequest(HttpRequestMethod requestMethod, string uri, Dictionary<string, string> data, int retry = 0, Action onCompleteCallback = null, Action<string> onErrorCallback = null)
		{
			Request request = new Request(requestMethod, uri, data, retry, onCompleteCallback, onErrorCallback);
			_requestsToAdd.Add(request);
			return request.Send();
		}

		public static void AbortAll()
		{
			foreach (Request request in _requestsToAdd)
			{
				request.Abort();
			}

			foreach (Request request in _serverRequests)
			{
				request.Abort();
			}
		}

		public static void AddRequestCompleteListener(Action<Request> listener)
		{
			_onRequestCompleteEvent += listener;
		}

		public static void RemoveRequestCompleteListener(Action<Request> listener)
		{
			_onRequestCompleteEvent -= listener;
		}

		/// <summary>
		/// RemoveAll of the delegate with itself clears every listener. Aborted requests are not
		/// removed here; they stay queued until Update sees them as errored or done.
		/// </summary>
		public static void Reset()
		{
			_onRequestCompleteEvent = (Action<Request>)Delegate.RemoveAll(_onRequestCompleteEvent, _onRequestCompleteEvent);
			AbortAll();
			RemoveRequests();
		}

		public static void Update()
		{
			if (_serverRequests.Count > 0 || _requestsToAdd.Count > 0)
			{
				if (_requestsToAdd.Count > 0)
				{
					foreach (Request request in _requestsToAdd)
					{
						_serverRequests.Add(request);
					}
					_requestsToAdd.Clear();
				}

				foreach (Request request in _serverRequests)
				{
					// IsDone is skipped once IsError returns true. Finished requests are collected
					// first because removing from a list during foreach throws.
					if (request.IsError() || request.IsDone())
					{
						if (_onRequestCompleteEvent != null && _onRequestCompleteEvent.GetInvocationList().Length > 0)
						{
							_onRequestCompleteEvent(request);
						}

						_requestsToRemove.Add(request);
					}
				}

				RemoveRequests();
			}
		}

		private static void RemoveRequests()
		{
			if (_requestsToRemove.Count > 0)
			{
				foreach (Request request in _requestsToRemove)
				{
					_serverRequests.Remove(request);
					request.Dispose();
				}

				_requestsToRemove.Clear();
			}
		}
	}
}
