/*
 * Keeps a queue of widget ids and fills a fixed set of slot objects from it, lowest priority value
 * first. Initialize stores the slots and, only on its first run, subscribes to the queue-update
 * and dialog-active events. While a dialog sequence is active, queue updates are held back, and
 * the queue is applied when the dialog ends. Reset empties the queue and marks the manager
 * uninitialized, so every call is ignored until Initialize runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.Events;
using CYNOVIA.Models;

namespace CYNOVIA.UI.Widget
{
	public static class WidgetManager
	{
		public const string UPDATE_WIDGET_QUEUE = "updateWidgetQueue";
		
		private static GameObject[] _widgetPositions;
		private static List<string> _widgetQueue;
		private static bool _dialogSequenceActive;
		private static bool _initialized;

	    /// <summary>
	    /// Slots are replaced on every call. Subscribing and creating the queue happen only once.
	    /// </summary>
	    public static void Initialize(GameObject[] widgetPositions)
		{
		    _widgetPositions = widgetPositions;
			if (!_initialized)
			{
				_initialized = true;
				
				EventManager.StartListening(UPDATE_WIDGET_QUEUE, UpdateQueue);
		        EventManager.StartListening(DialogManager.EVENT_DIALOG_ACTIVE, OnDialogEvent);
				
		        _widgetQueue = new List<string>();
			}
		}
		
		/// <summary>
		/// Empty ids and ids already queued are ignored. With updateQueue false, several ids can be
		/// added and then shown with one later update.
		/// </summary>
		public static void AddWidget(string widgetId, bool updateQueue = true)
		{
			if (!_initialized || _widgetQueue == null || string.IsNullOrEmpty(widgetId) || _widgetQueue.Contains(widgetId))
			{
				return;
			}
			
			_widgetQueue.Add(widgetId);
			
            if (updateQueue)
            {
                UpdateQueue();
            }
		}
		
		/// <summary>
		/// parentObject is hidden even if the id was not queued. Slots are refreshed only when an
		/// id was actually removed.
		/// </summary>
		public static void RemoveWidget(string id, Transform parentObject = null)
		{
			if (!_initialized || _widgetQueue == null || string.IsNullOrEmpty(id))
			{
				return;
			}
			
			if (parentObject != null)
			{
				parentObject.gameObject.SetActive(false);
			}
			
			if (_widgetQueue.Remove(id))
			{
				UpdateQueue();
			}
		}
		
		public static void Reset()
		{
			_initialized = false;
			_widgetQueue = new List<string>();
		}
		
		/// <summary>
		/// Example: with 3 slots and queue [a, b], slot 0 shows a and slot 1 shows b. Slot 2 is
		/// closed and hidden if it is active, and then the loop stops. Any slots after that first
		/// empty one are left as they are.
		/// </summary>
		private static void UpdateQueue()
		{
			if (!_initialized || _dialogSequenceActive || _widgetQueue == null)
			{
				return;
			}
			
			_widgetQueue.Sort(SortWidgetsByPriority);
	        for (var posIndex = 0; posIndex < _widgetPositions.Length; posIndex++)
			{
				if (posIndex < _widgetQueue.Count)
                {
                    var widgetId = _widgetQueue[posIndex];
                    UpdateWidgetSlot(_widgetPositions[posIndex], widgetId);
                }
                else
                {
                    if (_widgetPositions[posIndex].activeInHierarchy == true)
                    {
                        var view = _widgetPositions[posIndex].GetComponentInChildren<BaseWidgetView>();
                        
                        if (view != null)
                        {
                            view.CloseWidget();
                        }
                        
                        _widgetPositions[posIndex].SetActive(false);
                    }

                    break;
                }
			}
		}
		
	    /// <summary>
	    /// A slot that already shows the same id is left alone. Otherwise the old view is closed,
	    /// an inactive slot is activated, and the new prefab is instantiated under the slot if the
	    /// model has one.
	    /// </summary>
	    private static void UpdateWidgetSlot(GameObject widgetPosition, string widgetId)
		{
			if (!_initialized || string.IsNullOrEmpty(widgetId))
			{
				return;
			}
			
			var isActive = widgetPosition.activeInHierarchy;
			if (isActive == true)
			{
				var view = widgetPosition.GetComponentInChildren<BaseWidgetView>();
				if (view != null)
				{
					if (view.widgetId == widgetId)
					{
						return;
					}
					
					view.CloseWidget();
				}
			}
			else
			{
			    widgetPosition.SetActive(true);
			}
			
		    var widgetPrefab = WidgetModel.Instance.GetWidgetPrefab(widgetId);
            if (widgetPrefab != null)
            {
                Object.Instantiate(widgetPrefab, widgetPosition.transform);
            }
		}
		
	    /// <summary>
	    /// Sorts ascending by priority. If either id is empty or has no data, the result is -1
	    /// whatever the order.
	    /// </summary>
	    private static int SortWidgetsByPriority(string widgetIdOne, string widgetIdTwo)
	    {
	        if (!string.IsNullOrEmpty(widgetIdOne) && !string.IsNullOrEmpty(widgetIdTwo))
	        {
	            if (WidgetModel.Instance.GetWidgetData(widgetIdOne, out WidgetDataModel widgetOne)
	                && WidgetModel.Instance.GetWidgetData(widgetIdTwo, out WidgetDataModel widgetTwo))
	            {
	                return widgetOne.priority.CompareTo(widgetTwo.priority);
	            }
	        }
	        
            return -1;
	    }
		
		/// <summary>
		/// paramList[0] is the bool sent with DialogManager's EVENT_DIALOG_ACTIVE. The hideWidget
		/// event is raised once per queued id, each time with the same flag.
		/// </summary>
		private static void OnDialogEvent(object[] paramList)
		{
			if (!_initialized || _widgetQueue == null)
			{
				return;
			}
			
			_dialogSequenceActive = (bool)paramList[0];
			foreach (var widgetId in _widgetQueue)
		    {
                EventManager.TriggerEvent("hideWidget", _dialogSequenceActive);
			}
			
			if (_dialogSequenceActive == false)
			{
				UpdateQueue();
			}
		}
	}
}
