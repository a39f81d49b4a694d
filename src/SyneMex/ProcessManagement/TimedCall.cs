using System;

namespace SyneMex.ProcessManagement
{
	/// <summary>
	/// A process handling repeated calls at a regular interval.
	/// </summary>
	public class TimedCall : IProcess
	{
		private float _elapsedTime;
		private readonly float _intervalTime;
		private readonly Action _callback;

		/// <summary>
		/// Initializes a new instance of the <see cref="SyneMex.ProcessManagement.TimedCall"/> class.
		/// </summary>
		/// <param name="intervalTime">How often to repeat.</param>
		/// <param name="callback">Function to call.</param>
		public TimedCall(float intervalTime, Action callback)
		{
			_intervalTime = intervalTime;
			_callback = callback;
		}

		/// <summary>
		/// Update the process. This function should not be called directly, as it is managed internally.
		/// </summary>
		public void ManagedUpdate()
		{
			_elapsedTime += UnityEngine.Time.deltaTime;
			if (_elapsedTime >= _intervalTime)
			{
				_callback();
				_elapsedTime = 0;
			}
		}
	}
}
