/*
 * Shows one toaster at a time and queues the rest by priority. AddToaster loads a ToasterData
 * asset by name and either shows it at once or files it under its priority; a name already showing
 * or queued is ignored. Each shown toaster gets OnToasterClosed as a close listener, which clears
 * the active slot and shows the next queued config, so the queue drains one close at a time. Lower
 * priority numbers are shown first, and configs with equal priority keep their insertion order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.ToasterManagement
{
	public class ToasterConfig
	{
		private ToasterData _toasterData;
		private Action<string> _onShowCallback;
		
		//Additional Callbacks
		private Action<string> _onCloseCallback;	

		public ToasterConfig(ToasterData toasterData, Action<string> onShowCallback = null, Action<string> onCloseCallback = null)
		{
			_toasterData = toasterData;
			_onShowCallback = onShowCallback;
			_onCloseCallback = onCloseCallback;
		}

		public ToasterData Data { get { return _toasterData; }}

		public Action<string> OnShowCallback { get { return _onShowCallback; }}
		public Action<string> OnCloseCallback { get { return _onCloseCallback; }}
	}

	public static class ToasterManager
	{
		private static string _prefabPath = "GameMessages/Prefabs/UI_GameMessage";
		
		/// <summary>
		/// Queued priority values, kept sorted ascending so index 0 is the next priority to drain,
		/// and kept in step with the keys of _toasterQueue.
		/// </summary>
		private static List<int> _priorities = new List<int>();
		
		private static readonly Dictionary<int, List<ToasterConfig>> _toasterQueue = new Dictionary<int, List<ToasterConfig>>();

		private static int _currentPriority;
		
		private static string _activeToasterName;
		
		private static Toaster _activeToaster;

		public static void AddToaster(string toasterDataName, Action<string> onShowCallback = null, Action<string> onCloseCallback = null)
		{
			ToasterData toasterData = Resources.Load<ToasterData>("ToasterData/" + toasterDataName);

			if (toasterData == null)
			{
				Debug.LogError("Could not display toaster for " + toasterDataName);
				return;
			}
			
			ToasterConfig config = new ToasterConfig(toasterData, onShowCallback, onCloseCallback);
			AddToasterConfig(config);
		}

		public static void RemoveToaster(string toasterDataName)
		{
			if (!QueueContainsToaster(toasterDataName)) return;
			RemoveFromQueue(toasterDataName);

			// Closing the active toaster fires OnToasterClosed, which moves on to the next queued
			// one.
			if (_activeToasterName == toasterDataName)
				_activeToaster.CloseToaster();
		}

		public static bool ContainsToaster(string toasterDataName)
		{
			return QueueContainsToaster(toasterDataName);
		}

		public static void Reset()
		{
			_priorities.Clear();
			_toasterQueue.Clear();
			_activeToasterName = null;
			// Only references are dropped; a toaster already on screen is not closed here.
			_activeToaster = null;
		}

		private static void AddToasterConfig(ToasterConfig config)
		{
			if (QueueContainsToaster(config.Data.name))
				return;

			if (_activeToaster == null)
			{
				ShowToaster(config);
			}
			
			else
			{
				int priority = config.Data.priority;
				if (!_toasterQueue.ContainsKey(priority))
				{
					_toasterQueue[priority] = new List<ToasterConfig>();
					_priorities.Add(priority);
					_priorities.Sort();
					// Adding priority 2 and then priority 1 leaves the list as [1, 2], so priority
					// 1 is shown next.
					_currentPriority = _priorities[0];
				}
				_toasterQueue[priority].Add(config);
			}
		}

		private static void ShowToaster(ToasterConfig config)
		{
			_activeToasterName = config.Data.name;
			Toaster toasterPrefab = Resources.Load<Toaster>(_prefabPath);
			if (toasterPrefab != null)
			{
				_activeToaster = UnityEngine.Object.Instantiate(toasterPrefab);
				_activeToaster.Initialize(config.Data);
				// OnToasterClosed is added before the caller's callback, so the next toaster is
				// already shown when the caller's close callback runs.
				_activeToaster.AddOnCloseListener(OnToasterClosed);

				if (config.OnCloseCallback != null)
				{
					_activeToaster.AddOnCloseListener(config.OnCloseCallback);
				}
				
				if (config.OnShowCallback != null)
				{
					config.OnShowCallback(_activeToasterName);
				}
			}
		}
		
		private static void OnToasterClosed(string toasterName)
		{
			_activeToasterName = null;
			_activeToaster = null;
			ProcessNextToaster();
		}

		private static void ProcessNextToaster()
		{
			// If nothing is queued at the current priority, no toaster is shown and the active
			// slot stays empty.
			if (_toasterQueue.ContainsKey(_currentPriority))
			{
				ToasterConfig config = _toasterQueue[_currentPriority][0];
				_toasterQueue[_currentPriority].RemoveAt(0);
				if (_toasterQueue[_currentPriority].Count <= 0)
				{
					_toasterQueue.Remove(_currentPriority);
					// Removing index 0 drops the emptied priority, which _currentPriority took
					// from the front of the sorted list.
					_priorities.RemoveAt(0);
					if (_priorities.Count > 0)
					{
						_currentPriority = _priorities[0];
					}
				}
				ShowToaster(config);
			}
		}

		private static bool QueueContainsToaster(string toasterName)
		{
			if (_activeToasterName == toasterName) return true;
			
			foreach (List<ToasterConfig> toasterConfigs in _toasterQueue.Values)
			{
				foreach (ToasterConfig config in toasterConfigs)
				{
					if (config.Data.name == toasterName)
					{
						return true;
					}
				}
			}

			return false;
		}

		private static void RemoveFromQueue(string toasterName)
		{
			foreach (KeyValuePair<int, List<ToasterConfig>> pair in _toasterQueue)
			{
				foreach (ToasterConfig config in pair.Value)
				{
					if (config.Data.name == toasterName)
					{
						// Returning right after Remove matters: continuing a foreach over a list
						// changed during enumeration would throw.
						pair.Value.Remove(config);
						if (pair.Value.Count <= 0)
						{
							_toasterQueue.Remove(pair.Key);
							_priorities.Remove(pair.Key);
							if (_priorities.Count > 0)
							{
								_currentPriority = _priorities[0];
							}
						}
						return;
					}
				}
			}
		}
	}
}
