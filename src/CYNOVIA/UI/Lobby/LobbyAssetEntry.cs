namespace CYNOVIA.UI.Lobby
{
    [System.Serializable]
    public struct LobbyAssetEntry
    {
        /// <summary>
        /// The building state this asset is meant to represent
        /// </summary>
        public int BuildingState;
        /// <summary>
        /// The name of the prefab in the bundle
        /// </summary>
        public string PrefabName;
        /// <summary>
        /// The name of the bundle to get the asset from
        /// </summary>
        public string bundleName;
    }
}
