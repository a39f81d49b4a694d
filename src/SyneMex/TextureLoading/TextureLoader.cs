/*
 * Tracks texture downloads the same way as the server request queue. Each LoadTexture starts a
 * TextureRequest at once and parks it in a pending list. Update moves pending requests into the
 * active list, lets each one fire its own error or completion callback, notifies the loader's
 * listeners and disposes finished ones. The pending list keeps requests started from a callback
 * out of the list Update is iterating. Callbacks only fire while Update is being called.
 */
using System;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Server;
using SyneMex.ServerComs.Utils;
using SyneMex.TextureLoading;
using SyneMex.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace SyneMex.TextureLoading
{
	public static class TextureLoader
	{
		private static readonly List<TextureRequest> _requestsToAdd = new List<TextureRequest>();
		private static readonly List<TextureRequest> _serverRequests = new List<TextureRequest>();
		private static readonly List<TextureRequest> _requestsToRemove = new List<TextureRequest>();
		
		private static Action<TextureRequest> _onRequestCompleteEvent;

		public static AsyncOperation LoadTexture(string uri, Action<Texture2D, string> onCompleteCallback, int retry = 0, Action<string> onErrorCallback = null)
		{
			TextureRequest request = new TextureRequest(uri, retry, onCompleteCallback, onErrorCallback);
			_requestsToAdd.Add(request);
			return request.Send();
		}
		
		/// <summary>
		/// Aborts every request, pending or active, whose uri equals the given string; none are
		/// removed here.
		/// </summary>
		public static void Abort(string uri)
		{
			foreach (TextureRequest request in _requestsToAdd)
			{
				if (uri == request.Uri)
				{
					request.Abort();
				}
			}
			
			foreach (TextureRequest request in _serverRequests)
			{
				if (uri == request.Uri)
				{
					request.Abort();
				}
			}
		}
		
		public static void AbortAll()
		{
			foreach (TextureRequest request in _requestsToAdd)
			{
				request.Abort();
			}

			foreach (TextureRequest request in _serverRequests)
			{
				request.Abort();
			}
		}
		
		public static void AddRequestCompleteListener(Action<TextureRequest> listener)
		{
			_onRequestCompleteEvent += listener;
		}
		
		public static void RemoveRequestCompleteListener(Action<TextureRequest> listener)
		{
			_onRequestCompleteEvent -= listener;
		}
		
		/// <summary>
		/// Clears all listeners and aborts everything; aborted requests stay queued until Update
		/// finds them errored or done.
		/// </summary>
		public static void Reset()
		{
			_onRequestCompleteEvent = (Action<TextureRequest>)Delegate.RemoveAll(_onRequestCompleteEvent, _onRequestCompleteEvent);
			AbortAll();
		}
		
		public static void Update()
		{
			if (_serverRequests.Count > 0 || _requestsToAdd.Count > 0)
			{
				if (_requestsToAdd.Count > 0)
				{
					foreach (TextureRequest request in _requestsToAdd)
					{
						_serverRequests.Add(request);
					}
					_requestsToAdd.Clear();
				}
				
				foreach (TextureRequest request in _serverRequests)
				{
					// IsDone runs only when IsError returns false, so a request that failed never
					// fires its completion callback.
					if (request.IsError() || request.IsDone())
					{
						if (_onRequestCompleteEvent != null && _onRequestCompleteEvent.GetInvocationList().Length > 0)
						{
							_onRequestCompleteEvent(request);
						}
						
						_requestsToRemove.Add(request);
					}
				}

				if (_requestsToRemove.Count > 0)
				{
					foreach (TextureRequest request in _requestsToRemove)
					{
						_serverRequests.Remove(request);
						request.Dispose();
					}
					
					_requestsToRemove.Clear();
				}
			}
		}
	}
}
