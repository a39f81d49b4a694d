/*
 * Serializable block id paired with an array of LobbyAssetEntry building assets.
 */
namespace CYNOVIA.UI.Lobby
{
    [System.Serializable]
    public struct LobbyAssetBlock
    {
        public string BlockId;
        public LobbyAssetEntry[] BuildingAssets;
    }
}
