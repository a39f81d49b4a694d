using System;
using System.Collections.Generic;
using CYNOVIA.Utils;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Sends one game server request (by its request name) and is done when the answer has filled the models.
	/// A failed request stays not done: the error is logged (and shown) by the request and handed to the error callback.
	/// </summary>
	public class ServerRequestTrackable : ServerTrackable
	{
		private readonly string _requestName;
		private readonly Dictionary<string, string> _fields;
		private readonly Action _onComplete;
		private readonly Action<string> _onError;

		public ServerRequestTrackable(string requestName, Dictionary<string, string> fields, Action onComplete = null, Action<string> onError = null)
		{
			_requestName = requestName;
			_fields = fields;
			_onComplete = onComplete;
			_onError = onError;
		}

		public override void StartLoad()
		{
			_operation = ServerRequestUtil.Send(_requestName, _fields, OnComplete, OnError);
		}

		private void OnComplete()
		{
			Done();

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
