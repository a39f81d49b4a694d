/*
 * Serializable snapshot of one store: id, theme, items, roll data and an end time held as seconds
 * since the Unix epoch. The expiry helpers compare that end time against ServerTimeUtil's server
 * clock.
 */
using System;
using SyneMex.ServerComs.Utils;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class StoreDataModel
    {
        public string id;
        public string type;
        public double durationEnd;
        public int shopThemeId;
        public string shopLogicId;
        public string shopEventId;

        public StoreThemeDataModel shopTheme;
        public StoreItemDataModel[] items;

        public int roll;
        public bool fromFreshRoll;

        public bool shopEvent;

        /// <summary>
        /// Linear search returning the first item with a matching id, or null if none match. items
        /// must be non-null.
        /// </summary>
        public StoreItemDataModel GetItemById(string id)
        {
            StoreItemDataModel item = null;
            for (int i = 0; i < items.Length; ++i)
            {
                item = items[i];
                if (item.id == id)
                    return item;
            }
            return null;
        }

        public string GetThemeStoreName()
        {
            // shopTheme must be non-null; a null title or asset is returned as an empty string.
            return shopTheme.title != null ? shopTheme.title : string.Empty;
        }

        public string GetThemeAssetName()
        {
            return shopTheme.asset != null ? shopTheme.asset : string.Empty;
        }

        public string GetShopeEventId()
        {
            return shopEventId != null ? shopEventId : string.Empty;
        }

        public DateTime GetExpireTime()
        {
            return ServerTimeUtil.FromSecondsSinceUnixEpoch(durationEnd);
        }

        public bool HasExpired()
        {
            // Strictly greater, so the store still counts as open at exactly durationEnd.
            return ServerTimeUtil.serverTimeNow() > durationEnd;
        }
    }
}
