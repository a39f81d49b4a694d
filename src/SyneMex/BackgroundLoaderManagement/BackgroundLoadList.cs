/*
 * Serves the names in a serialized array in order: HasNext holds while the position is below the
 * array length, and GetNext returns the next name and advances.
 */
using System;
using UnityEngine;

namespace SyneMex.BackgroundLoaderManagement
{
    [Serializable]
    [CreateAssetMenu(menuName = "BackgroundLoad/List", fileName = "BackgroundLoadList")]
    public class BackgroundLoadList : ScriptableObject, IBackgroundLoadList
    {
        [NonSerialized]
        private uint _index;

        public string[] list;

        public bool HasNext()
        {
            return _index < list.Length;
        }

        public string GetNext()
        {
            string next = list[_index++];
            return next;
        }
    }
}
