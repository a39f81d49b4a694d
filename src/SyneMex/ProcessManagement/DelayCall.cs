using System;
using UnityEngine;

namespace SyneMex.ProcessManagement
{
	/// <summary>
	/// A process handling a single, delayed function invocation.
	/// </summary>
	public class DelayCall : IProcess
	{
		private float _elapsedTime;
		private readonly float _delayTime;
		private readonly Action _callback;
		private readonly object[] _paramList;
		private readonly Action<object[]> _callbackWithParams;

		/// <summary>
		/// Initializes a new instance of the <see cref="SyneMex.ProcessManagement.DelayCall"/> class.
		/// </summary>
		/// <param name="delayTime">How long to delay before invoking the function.</param>
		/// <param name="callback">Function to call.</param>
		public DelayCall(float delayTime, Action callback)
		{
			_delayTime = delayTime;
			_callback = callback;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyneMex.ProcessManagement.DelayCall"/> class.
		/// </summary>
		/// <param name="delayTime">How long to delay before invoking the function.</param>
		/// <param name="callback">Function to call.</param>
		/// <param name="paramList">Variable number of parameters to pass to the callback function.</param>
		public DelayCall(float delayTime, Action<object[]> callback, params object[] paramList)
		{
			_delayTime = delayTime;
			_callbackWithParams = callback;
			_paramList = paramList;
		}

		/// <summary>
		/// Update the process. This function should not be called directly, as it is managed internally.
		/// </summary>
		public void ManagedUpdate()
		{
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime >= _delayTime)
			{
				if (_callback != null)
				{
					_callback();
				}
				if (_callbackWithParams != null)
				{
					_callbackWithParams(_paramList);
				}
				ProcessManager.RemoveProcess(this);
			}
		}

		/// <summary>
		/// Resets the elapsed time.
		/// </summary>
		public void Reset()
		{
			_elapsedTime = 0;
		}
	}
}
