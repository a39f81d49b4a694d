/*
 * Queues, loads and shows popups one at a time, each described by a PopupData asset read from the
 * popupdata bundle. A new popup goes to the priority queue when a modal is up; otherwise it joins
 * the loading queue, whose head loads its bundle and then its prefab before the next one starts.
 * Once the prefab is instantiated, INITIALIZE_POPUP_EVENT hands the popup a close callback. That
 * callback later frees the popup's slot and pulls in the next popup. Modal popups also push a
 * blocker onto a stack, and only the top blocker on that stack is active.
 */
using SyneMex.Events;
using System.Collections.Generic;
using UnityEngine;

using SyneMex.AssetLoading;

using CYNOVIA.AssetBundles;
using CYNOVIA.Audio;

namespace CYNOVIA.PopupManagement
{
	public static class PopupManager 
	{
		public const string MODAL_DISPLAYED_EVENT = "modalDisplayed";
		public const string MODAL_REMOVED_EVENT = "modalRemoved";
		public const string INITIALIZE_POPUP_EVENT = "initializePopup";
		public const string ALL_POPUPS_CLOSED_EVENT = "allPopupsClosed";

		/// <summary>
		/// _priorities holds the keys of _popupQueue in ascending order, and _currentPriority is
		/// set to its first entry whenever that list changes and is not empty.
		/// </summary>
		private static List<int> _priorities = new List<int>();
		private static int _currentPriority;

		/// <summary>
		/// Set when a popup starts loading and cleared when its prefab arrives or loading fails;
		/// ProcessNextPopup does nothing while it is set.
		/// </summary>
		private static bool _processingPopup = false;

		public static bool UseIgnoreDepthFilter
		{
			get{ return _useIgnoreDepthFilter; }
			set{ _useIgnoreDepthFilter = value; }
		}

		public static bool PausePopupQueue
		{
			get{ return _pausePopupQueue; }
			set
			{ _pausePopupQueue = value;	  }
		}

		/// <summary>
		/// The queue of popups waiting to be displayed, grouped by priority.
		/// </summary>
		private static readonly Dictionary<int, List<PopupConfig>> _popupQueue = new Dictionary<int, List<PopupConfig>>();
		/// <summary>
		/// The list of popups waiting for assets(bundles/prefabs) to load that are supposed to display next, meaning they are not in the queue.
		/// </summary>
		private static readonly List<PopupConfig> _popupLoadingQueue = new List<PopupConfig>();

		private static GameObject _modalPrefab;
		/// <summary>
		/// The list of modals that are currently active, the last item has visible components and the rest do not.
		/// </summary>
		private static List<GameObject> _modalStack = new List<GameObject>();

		/// <summary>
		/// The list of popups that are currently shown.
		/// </summary>
		private static readonly List<string> _activePopupList = new List<string>();
		private static bool _useIgnoreDepthFilter = true;
		private static bool _pausePopupQueue = false;

		public static void SetModalPrefab(GameObject prefab)
		{
			_modalPrefab = prefab;
		}

		public static void AddPopup(string popupDataName, params object[] popupParams)
		{
			PopupData data = AssetBundleManager.LoadClientAsset<PopupData>("popupdata", popupDataName);
			if(data == null)
			{
				Debug.LogError("Could not display popup for "+popupDataName);
				return;
			}

			PopupConfig config = new PopupConfig(data, popupParams);
			AddPopupConfig(config);
		}

		public static void AddPopup(string popupDataName, int expireTimeInSeconds, params object[] popupParams)
		{
			PopupData data = AssetBundleManager.LoadClientAsset<PopupData>("popupdata", popupDataName);
			if(data == null)
			{
				Debug.LogError("Could not display popup for "+popupDataName);
				return;
			}

			// The override is written into the loaded PopupData object itself before the config is
			// built.
			data.expireTimeInSeconds = expireTimeInSeconds;

			PopupConfig config = new PopupConfig(data, popupParams);
			AddPopupConfig(config);
		}

		public static void AddPopup(string popupDataName, bool isModal, bool isQueuable, bool isQueuedIfExists, bool isUnique, int priority, params object[] popupParams)
		{
			PopupData data = AssetBundleManager.LoadClientAsset<PopupData>("popupdata", popupDataName);
			if(data == null)
			{
				Debug.LogError("Could not display popup for "+popupDataName);
				return;
			}

			data.isModal = isModal;
			data.isQueuable = isQueuable;
			data.isQueuedIfExists = isQueuedIfExists;
			data.isUnique = isUnique;
			data.priority = priority;

			PopupConfig config = new PopupConfig(data, popupParams);
			AddPopupConfig(config);
		}

		public static void AddPopup(string popupDataName, bool isModal, bool isQueuable, bool isQueuedIfExists, bool isUnique, int priority, int expireTimeInSeconds, params object[] popupParams)
		{
			PopupData data = AssetBundleManager.LoadClientAsset<PopupData>("popupdata", popupDataName);
			if(data == null)
			{
				Debug.LogError("Could not display popup for "+popupDataName);
				return;
			}

			data.isModal = isModal;
			data.isQueuable = isQueuable;
			data.isQueuedIfExists = isQueuedIfExists;
			data.isUnique = isUnique;
			data.priority = priority;
			data.expireTimeInSeconds = expireTimeInSeconds;

			PopupConfig config = new PopupConfig(data, popupParams);
			AddPopupConfig(config);
		}

		public static bool IsModalShown()
		{
			return _modalStack.Count > 0;
		}

		public static void FadeModal()
		{
			// Fades only when exactly one blocker remains and the priority queue is empty.
			if(_popupQueue.Count == 0 && _modalStack.Count == 1)
			{
				GameObject modal = _modalStack[0];
				Modal modalComponent = modal.GetComponent<Modal>();

				modalComponent.FadeOut();
			}
		}

		/// <summary>
		/// Empties every queue, the priority list and the modal stack, and restores the
		/// ignore-depth filter to true; the pause flag is left unchanged.
		/// </summary>
		public static void Reset()
		{
			// Clean up cache
			_priorities.Clear();

			_popupQueue.Clear();
			_popupLoadingQueue.Clear();
			_modalStack.Clear();
			_activePopupList.Clear();

			_processingPopup = false;
			_useIgnoreDepthFilter = true;
		}

		public static int GetPopupCount()
		{
			// _popupQueue.Count counts priority groups, not popups, so three queued popups that
			// share a priority add 1. The sum is zero only when nothing is active, queued or
			// loading.
			return _activePopupList.Count + _popupQueue.Count + _popupLoadingQueue.Count;
		}

		#region IMPLEMENTATION
		private static void AddPopupConfig(PopupConfig config)
		{
			// A unique popup whose name is already queued, loading or shown is dropped without any
			// log.
			if(config.Data.isUnique && QueueContainsPopup(config.Data.name))
			{
				return;
			}
			
			// The popup is queued when a modal is showing and it is queuable, or when it asks to
			// queue behind an existing popup of the same name; otherwise it goes straight to
			// loading.
			if((config.Data.isQueuable && IsModalShown()) || (config.Data.isQueuedIfExists && QueueContainsPopup(config.Data.name)))
			{
				int p = config.Data.priority;
				if(!_popupQueue.ContainsKey(p))
				{
					_popupQueue[p] = new List<PopupConfig>();
					_priorities.Add( p );
					// Adding priorities 5 and then 2 leaves [2, 5] and makes 2 current, so lower
					// numbers are dequeued first.
					_priorities.Sort();
					_currentPriority = _priorities[0];
				}
				
				_popupQueue[p].Add(config);
			}
			else
			{
				_popupLoadingQueue.Add(config);
				// Only a popup that is now the sole entry starts loading here. Later entries wait
				// until the head finishes and ProcessNextPopup picks them up.
				if(_popupLoadingQueue.Count <= 1)
				{
					ShowPopup(config);
				}
			}
		}
		
		private static void ShowPopup(PopupConfig config)
		{
			_processingPopup = true;
			
			// The blocker is pushed before the bundle load starts, so it is already up while the
			// popup loads.
			if(config.Data.isModal)
			{
				AddModal();
			}
			
			AssetBundleManager.LoadClientAssetBundle(config.Data.bundleName, OnPopupLoaded, OnError);
		}
        
		private static void OnPopupLoaded(AssetBundle bundle)
		{
			if(_popupLoadingQueue.Count == 0)
			{
				Debug.Log("PopupManager - OnPopupLoaded : Loaded bundle "+bundle.name+" with empty queue.");
			}
			// The head of the loading queue is the popup whose bundle was just requested.
			PopupConfig config = _popupLoadingQueue[0];
			AssetBundleManager.LoadClientAssetAsync(config.Data.bundleName, config.Data.prefabName, OnPopupPrefabLoaded);
		}
        
		private static void OnError(string error)
		{
			PopupConfig config = _popupLoadingQueue[0];
			_processingPopup = false;
			if(config.Data.isModal)
			{
				RemoveModal();
			}
            
			// While the queue is paused, the failed popup stays at the head, so a later
			// ProcessNextPopup tries it again.
			if(!_pausePopupQueue)
			{
				_popupLoadingQueue.RemoveAt(0);
				ProcessNextPopup();
			}
		}
        
		private static void OnPopupPrefabLoaded(Object prefab, AssetRequest request)
		{
			PopupConfig config = _popupLoadingQueue[0];
			string name = config.Data.name;
			
			_activePopupList.Add(name);
			Object.Instantiate(prefab);
			
			System.Action<string> onCloseEvent;
			
			if(config.Data.isModal)
			{
				onCloseEvent = OnModalPopupClosed;
			}
			else
			{
				onCloseEvent = OnPopupClosed;
			}
			
			// The new instance gets its name, expiry time and parameters only through this event,
			// together with a callback that takes the popup name and removes it from the active
			// list.
			EventManager.TriggerEvent(INITIALIZE_POPUP_EVENT, name, config.Data.expireTimeInSeconds, config.Params, onCloseEvent);
            
			// The bundle is unloaded once the instance exists; the next popup loads whatever
			// bundle it needs.
			AssetBundleManager.UnloadClientAssetBundle(config.Data.bundleName);
            
			_popupLoadingQueue.RemoveAt(0);
			_processingPopup = false;

			ProcessNextPopup();
		}
        
		private static void OnPopupClosed(string popupName)
		{
			if(_activePopupList.Contains(popupName))
			{
				_activePopupList.Remove(popupName);
			}
            
			if(!_pausePopupQueue)
			{
				ProcessNextPopup();
			}

			CheckAllPopupsClosed();
		}
        
		private static void OnModalPopupClosed(string popupName)
		{
			if(_activePopupList.Contains(popupName))
			{
				_activePopupList.Remove(popupName);
			}
            
			// Pops the blocker that ShowPopup pushed, before the next popup can push its own.
			RemoveModal();
            
			if(!_pausePopupQueue)
			{
				ProcessNextPopup();
			}

			CheckAllPopupsClosed();
		}

		private static void CheckAllPopupsClosed()
		{
			// Fires ALL_POPUPS_CLOSED_EVENT only when GetPopupCount is zero and the queue is not
			// paused.
			if( GetPopupCount() == 0 && !_pausePopupQueue )
			{
				EventManager.TriggerEvent( ALL_POPUPS_CLOSED_EVENT );
			}
		}
        
		private static void ProcessNextPopup()
		{	
			if(!_processingPopup)
			{
				// Popups already waiting to load go first; priority-queued ones are taken only
				// when no blocker is up.
				if(_popupLoadingQueue.Count > 0)
				{
					ShowPopup(_popupLoadingQueue[0]);
				}
				else if(_popupQueue.ContainsKey(_currentPriority) && !IsModalShown())
				{
					PopupConfig config = _popupQueue[_currentPriority][0];
					_popupQueue[_currentPriority].RemoveAt(0);
					
					// When a priority's list empties, its key and its entry at the front of
					// _priorities are removed, and the next lowest priority becomes current.
					if(_popupQueue[_currentPriority].Count <= 0)
					{
						_popupQueue.Remove(_currentPriority);
						_priorities.RemoveAt(0);
						
						if(_priorities.Count > 0)
						{
							_currentPriority = _priorities[0];
						}
					}
					
					_popupLoadingQueue.Add(config);
					ShowPopup(config);
				}
			}
		}
        
		private static void AddModal()
		{
			if(_modalPrefab != null)
			{
				// Only the top blocker stays active; the one below it is hidden, not destroyed.
				if(_modalStack.Count > 0)
				{
					_modalStack[_modalStack.Count - 1].SetActive(false);
				}
                
				_modalStack.Add(Object.Instantiate(_modalPrefab));
                
				GameObject modal = _modalStack[_modalStack.Count - 1];
				Modal modalComponent = modal.GetComponent<Modal>();
                
				if(_modalStack.Count == 1)
				{
					modalComponent.FadeIn();
				}
				else //This is done to prevent visible flickers for modals loaded within each other.
				{
					modalComponent.ImmediateDisplay();
				}
                
				EventManager.TriggerEvent(MODAL_DISPLAYED_EVENT);
			}
		}
        
		private static void RemoveModal()
		{
			if(_modalStack.Count > 0)
			{
				GameObject modal = _modalStack[_modalStack.Count - 1];
				_modalStack.RemoveAt(_modalStack.Count - 1);

				Object.Destroy(modal);
                
				EventManager.TriggerEvent(MODAL_REMOVED_EVENT);
                
				// The blocker below is reactivated and shown at full colour at once, and
				// MODAL_DISPLAYED_EVENT fires again for it.
				if(_modalStack.Count > 0)
				{
					_modalStack[_modalStack.Count - 1].SetActive(true);
					modal = _modalStack[_modalStack.Count - 1];
					
					Modal modalComponent = modal.GetComponent<Modal>();
					modalComponent.ImmediateDisplay();
					
					EventManager.TriggerEvent(MODAL_DISPLAYED_EVENT);
				}
			}
		}
        
		private static bool QueueContainsPopup(string popupName)
		{
			// Matches by PopupData name across the priority queue, the loading queue and the
			// active list.
			foreach(List<PopupConfig> popups in _popupQueue.Values)
			{
				foreach(PopupConfig data in popups)
				{
					if(data.Data.name == popupName)
					{
						return true;
					}
				}
			}
            
			foreach(PopupConfig data in _popupLoadingQueue)
			{
				if(data.Data.name == popupName)
				{
					return true;
				}
			}
            
			foreach(string name in _activePopupList)
			{
				if(name == popupName)
				{
					return true;
				}
			}
            
			return false;
		} 
		#endregion
	}
}
