namespace CYNOVIA.Utils
{
    /// <summary>
    /// All bundle IDs used throughout the game by the IAsset system
    /// </summary>
    public static class BundleIds
    {
        public const string COMMON = "common";
        public const string COMMON_DIALOG = "commondialog";
        public const string FTUE = "ftue";
        public const string LEVEL_UP = "levelup";
        public const string POPUP_DATA = "popupdata";
        public const string SCENES_SLOT_GAME = "scenes_slotgame";
        public const string SLOT_ICONS = "sloticons";
        public const string SOUNDS = "sounds";
        public const string STATS = "stats";
        public const string IP_COUNTRY_INFO = "ipcountryinfo";
    }
}
