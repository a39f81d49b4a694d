/*
 * Serializable pair of a Transform marker and an asset name.
 */
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    [System.Serializable]
    public struct CameraFocusPosition
    {
        public Transform positionMarker;
        public string assetName;
    }
}
