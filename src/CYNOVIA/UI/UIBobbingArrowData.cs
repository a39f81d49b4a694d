using SyneMex.Events;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.UI
{
    [System.Serializable]
    public struct ArrowData
    {
        public Vector3 arrowPosition; // where in ref frame will arrow be
        public Vector3 arrowRotation;

        public bool canvasMatchHeight;

        [System.NonSerialized]
        public bool isShown;

        public ArrowData(Vector3 position, Vector3 rotation, bool matchHeight)
        {
            this.arrowPosition = position;
            this.arrowRotation = rotation;
            this.canvasMatchHeight = matchHeight;
            this.isShown = false;
        }
    }

    /// <summary>
    /// This class is used to setup arrow data points to base a bobbing arrow on.
    /// 
    /// Example:
    /// ArrowData data = new ArrowData();
    /// data.arrowPosition = new Vector3(838.0f,240.0f,90.0f);
    /// 
    /// UIBobbingArrowData.AddArrowData("testArrow",data);
    /// 
    /// UIBobbingArrowData.SpawnArrows("testArrow", arrow, false, Vector3.zero); 
    /// 
    /// Use RemoveArrowData to remove an arrow data.
    /// Use SetCurrentArrowAsNotShown to make the current arrow available again.
    /// </summary>
    public static class UIBobbingArrowData
    {
        private static Dictionary<string, List<ArrowData>> _arrowData;
        private static bool _isInitialized;

        private static string _currentArrowId;

        public static void Initialize()
        {
            _isInitialized = true;
            _arrowData = new Dictionary<string, List<ArrowData>>();
        }

        public static bool ArrowDataAvailable(string id)
        {
            return _isInitialized && _arrowData.ContainsKey(id);
        }

        public static void AddArrowData(string eventId, ArrowData data)
        {
            if (!_isInitialized) return;

            if (!_arrowData.ContainsKey(eventId))
            {
                _arrowData.Add(eventId, new List<ArrowData>());
            }

            _arrowData[eventId].Add(data);
        }

        public static void RemoveArrowData(string id)
        {
            if (_isInitialized && _arrowData.ContainsKey(id))
            {
                _arrowData.Remove(id);
            }
        }

        public static void SetCurrentArrowAsNotShown()
        {
            if(_currentArrowId != null && _arrowData.ContainsKey(_currentArrowId))
            {
                for (int i = 0, l = _arrowData[_currentArrowId].Count; i < l; i++)
                {
                    ArrowData data = _arrowData[_currentArrowId][i];

                    data.isShown = false;

                    _arrowData[_currentArrowId][i] = data;
                }
            }

            _currentArrowId = string.Empty;
        }

        /// <summary>
        /// Use this method to set up a list of arrows that will appear all at once.
        /// </summary>
        /// <param name="id">Id of event to be triggered.</param>
        /// <param name="arrow">The arrow to be spawned.</param>
        /// <param name="position">The position to place the arrow.</param>
        public static void SpawnArrows(string id, Object arrow, bool adjustForScreenSize, Vector3 position)
        {
            if (!_arrowData.ContainsKey(id)) return;

            _currentArrowId = id;

            for (int i = 0, l = _arrowData[id].Count; i < l; i++)
            {
                ArrowData data = _arrowData[id][i];

                if (!data.isShown)
                {
                    Object.Instantiate(arrow);

                    data.isShown = true;

                    if (position != Vector3.zero)
                    {
                        EventManager.TriggerEvent("setPositionEvent", data, adjustForScreenSize, position);
                    }
                    else
                    {
                        EventManager.TriggerEvent("setPositionEvent", data, adjustForScreenSize);
                    }
                    
                    _arrowData[id][i] = data;
                }
            }
        }
    }
}
