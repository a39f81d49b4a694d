/*
 * Maps keyboard keys to UnityEvents set in the inspector: on every managed update, each mapping
 * whose key went down this frame fires its event.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using UnityEngine.Events;

namespace CYNOVIA.Utils
{
    [System.Serializable]
    public class KeyboardShortcuts : ManagedMonoBehaviour
    {
        [SerializeField]
        private KeyboardMapping[] _keyBoardMappings;

        [System.Serializable]
        public class KeyboardMapping
        {
            public KeyCode _keyCode;
            public UnityEvent _onKeyEvent;
        }

        public override void ManagedUpdate()
        {
            // Mappings are checked in array order and are not deduplicated, so two entries with
            // the same key both fire in the same frame.
            for (int i = 0; i < _keyBoardMappings.Length; i++)
            {
                if (Input.GetKeyDown(_keyBoardMappings[i]._keyCode))
                {
                    _keyBoardMappings[i]._onKeyEvent.Invoke();
                }
            }
        }
    }
}
