using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.ProcessManagement
{
	/// <summary>
	/// A utility class for adding processes and handling them
	/// </summary>
	public class ProcessHandler
	{
		private Dictionary<string, IProcess> _processes = new Dictionary<string, IProcess>();

		/// <summary>
		/// Adds a delayed function call.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="delayTime">Delay time.</param>
		/// <param name="callback">Callback.</param>
		/// Use an ID and not a hash because it needs to track it's process internally
		public void AddDelayCall(string id, float delayTime, Action callback)
		{
			if (!_processes.ContainsKey(id))
			{
				DelayCall delay = new DelayCall(delayTime, DelayCallCallback, id, callback);
				_processes.Add(id, delay);
				ProcessManager.AddProcess(delay);
			}
			else
			{
				Debug.LogErrorFormat("ProcessHandler: Process with ID {0} already exists.", id);
			}
		}

		/// <summary>
		/// Adds a delayed function call.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="delayTime">Delay time.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="paramList">Parameter list.</param>
		/// Use an ID and not a hash because it needs to track it's process internally
		public void AddDelayCall(string id, float delayTime, Action<object[]> callback, params object[] paramList)
		{
			if (!_processes.ContainsKey(id))
			{
				DelayCall delay = new DelayCall(delayTime, DelayCallCallback, id, callback, paramList);
				_processes.Add(id, delay);
				ProcessManager.AddProcess(delay);
			}
			else
			{
				Debug.LogErrorFormat("ProcessHandler: Process with ID {0} already exists.", id);
			}
		}

		/// <summary>
		/// Adds a timed function call.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="intervalTime">Interval time.</param>
		/// <param name="callback">Callback.</param>
		/// Use an ID and not a hash because it needs to track it's process internally
		public void AddTimedCall(string id, float intervalTime, Action callback)
		{
			if (!_processes.ContainsKey(id))
			{
				TimedCall delay = new TimedCall(intervalTime, callback);
				_processes.Add(id, delay);
				ProcessManager.AddProcess(delay);
			}
			else
			{
				Debug.LogErrorFormat("ProcessHandler: Process with ID {0} already exists.", id);
			}
		}

		/// <summary>
		/// Removes a process
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void RemoveProcess(string id)
		{
			if(_processes.ContainsKey(id))
			{
				ProcessManager.RemoveProcess(_processes[id]);
				_processes.Remove(id);
			}
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public void Dispose()
		{
			foreach(KeyValuePair<string, IProcess> pair in _processes)
			{
				ProcessManager.RemoveProcess(pair.Value);
			}

			_processes.Clear();
		}

		/// <summary>
		/// Handles callbacks for delay call processes managed by this handler to remove the process from the collection once invoked.
		/// </summary>
		/// <param name="paramList">Parameter list.</param>
		private void DelayCallCallback(object[] paramList)
		{
			RemoveProcess((string)paramList[0]);

			if(paramList.Length > 2)
			{
				(paramList[1] as Action<object[]>)((object[])paramList[2]);
			}
			else
			{
				(paramList[1] as Action)();
			}
		}
	}
}
