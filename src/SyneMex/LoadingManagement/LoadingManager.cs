using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.LoadingManagement
{
	/// <summary>
	/// A singleton handling trackers. Not to be used as a singleton by end user
	/// </summary>
	public static class LoadingManager
	{
		private static Dictionary<string, LoadingTracker> _trackersToAdd = new Dictionary<string, LoadingTracker>();
		private static Dictionary<string, LoadingTracker> _trackers = new Dictionary<string, LoadingTracker>();
		private static List<string> _trackersToRemove = new List<string>();

		/// <summary>
		/// Creates the load tracker.
		/// </summary>
		/// <returns>The load tracker.</returns>
		/// <param name="id">Identifier.</param>
		/// If the ID already exists, the existing LoadingTracker will be removed and replaced with the new one once processed
		public static LoadingTracker CreateLoadTracker(string id)
		{
			if(_trackers.ContainsKey(id))
			{
				Debug.LogWarningFormat("Removing existing tracker {0}", id);

				_trackersToRemove.Add(id);
			}

			LoadingTracker tracker = null;
			if (!_trackersToAdd.TryGetValue(id, out tracker))
			{
				tracker = new LoadingTracker();
				_trackersToAdd.Add(id, tracker);
			}

			return tracker;
		}

		/// <summary>
		/// Gets the tracker.
		/// </summary>
		/// <returns>The tracker.</returns>
		/// <param name="id">Identifier.</param>
		public static LoadingTracker GetTracker(string id)
		{
			LoadingTracker tracker = null;
			if (!_trackers.TryGetValue(id, out tracker))
			{
				_trackersToAdd.TryGetValue(id, out tracker);
			}
			return tracker;
		}

		/// <summary>
		/// Update and process all LoadingTrackers 
		/// Will update all LoadingTrackers and remove them once completed
		/// </summary>
		public static void Update()
		{
			if(_trackers.Count > 0 || _trackersToAdd.Count > 0)
			{
				if(_trackersToAdd.Count > 0)
				{
					List<string> toRemove = new List<string>();
					foreach(KeyValuePair<string, LoadingTracker> pair in _trackersToAdd)
					{
						if(!_trackers.ContainsKey(pair.Key))
						{
							_trackers.Add(pair.Key, pair.Value);
							toRemove.Add(pair.Key);
						}
					}

					foreach(string reference in toRemove)
					{
						_trackersToAdd.Remove(reference);
					}
				}

				foreach (KeyValuePair<string, LoadingTracker> pair in _trackers)
				{
					pair.Value.Update();

					if(pair.Value.isDone)
					{
						_trackersToRemove.Add(pair.Key);
					}
				}

				RemoveTrackers();
			}
		}

		/// <summary>
		/// Removes the trackers.
		/// </summary>
		private static void RemoveTrackers()
		{
			if (_trackersToRemove.Count > 0)
			{
				foreach (string reference in _trackersToRemove)
				{
					if (_trackers.ContainsKey(reference))
					{
						_trackers[reference].Destory();
						_trackers.Remove(reference);
					}
				}

				_trackersToRemove.Clear();
			}
		}

		/// <summary>
		/// Reset this instance.
		/// </summary>
		public static void Reset()
		{
			foreach (KeyValuePair<string, LoadingTracker> tracker in _trackersToAdd)
			{
				_trackersToRemove.Add(tracker.Key);
			}
			_trackersToAdd.Clear();

			foreach (KeyValuePair<string, LoadingTracker> pair in _trackers)
			{
				_trackersToRemove.Add(pair.Key);
			}
			RemoveTrackers();
		}
	}
}
