using System;
using System.Collections.Generic;
using CYNOVIA.Utils;
using SyneMex.LoadingManagement;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Sends one game server request (by its request name) and is done when the answer has filled the models.
	/// A failed request stays not done: the error is logged (and shown) by the request and handed to the error callback.
	/// </summary>
	public class ServerRequestTrackable : ILoadingTrackable
	{
		private readonly string _requestName;
		private readonly Dictionary<string, string> _fields;
		private readonly Action _onComplete;
		private readonly Action<string> _onError;

		private AsyncOperation _operation;
		private bool _isDone;

		public ServerRequestTrackable(string requestName, Dictionary<string, string> fields, Action onComplete = null, Action<string> onError = null)
		{
			_requestName = requestName;
			_fields = fields;
			_onComplete = onComplete;
			_onError = onError;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _isDone ? 1f : _operation != null ? _operation.progress : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			_operation = ServerRequestUtil.Send(_requestName, _fields, OnComplete, OnError);
		}

		private void OnComplete()
		{
			_isDone = true;

			if(_onComplete != null)
			{
				_onComplete();
			}
		}

		private void OnError(string error)
		{
			if(_onError != null)
			{
				_onError(error);
			}
		}
	}
}
