using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.ProcessManagement
{
	/// <summary>
	/// A singleton for handling tracking and processing of various IProcesses. Not to be used as a singleton in code
	/// </summary>
	public static class ProcessManager
	{
		/// <summary>
		/// Changes are staged in the two lists below and applied at the start of Update, so
		/// processes can add or remove processes from inside ManagedUpdate without altering the
		/// list being enumerated.
		/// </summary>
		private static List<IProcess> _processes = new List<IProcess>();
		private static List<IProcess> _processesToAdd = new List<IProcess>();
		private static List<IProcess> _processesToRemove = new List<IProcess>();

		/// <summary>
		/// Adds a process to the manager.
		/// </summary>
		/// <param name="process">Process.</param>
		public static void AddProcess(IProcess process)
		{
			_processesToAdd.Add(process);
		}

		/// <summary>
		/// Removes a process from the manager.
		/// </summary>
		/// <param name="process">Process.</param>
		public static void RemoveProcess(IProcess process)
		{
			// A process added and removed before the next Update is never run.
			_processesToAdd.Remove(process);
			_processesToRemove.Add(process);
		}

		/// <summary>
		/// Updates all processes handled by the manager.
		/// </summary>
		public static void Update()
		{
			// Removals run before additions, so removing then re-adding in one frame leaves the
			// process registered.
			RemoveProcesses();

			if(_processesToAdd.Count > 0)
			{
				foreach (IProcess process in _processesToAdd)
				{
					_processes.Add(process);
				}
				_processesToAdd.Clear();
			}

			foreach (IProcess process in _processes)
			{
				process.ManagedUpdate();
			}
		}

		/// <summary>
		/// Removes the processes in the staged removal list.
		/// </summary>
		private static void RemoveProcesses()
		{
			if (_processesToRemove.Count > 0)
			{
				foreach (IProcess process in _processesToRemove)
				{
					_processes.Remove(process);
				}
				_processesToRemove.Clear();
			}
		}

		/// <summary>
		/// Resets the process manager.
		/// </summary>
		public static void Reset()
		{
			// Nothing is cleared here; the next Update removes everything.
			foreach (IProcess process in _processesToAdd)
			{
				_processesToRemove.Add(process);
			}
			_processesToAdd.Clear();

			foreach (IProcess process in _processes)
			{
				_processesToRemove.Add(process);
			}
		}
	}
}
