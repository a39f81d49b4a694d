/*
 * Season data whose start and end dates arrive as strings and are parsed again on every property
 * access. The remaining-time properties subtract
 * ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow) from EndDate. Tier lookups search the
 * tiers array by index or by name.
 */
using System;
using SyneMex.ServerComs.Utils;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class TycoonModeSeasonDataModel
    {
        public string name;
        public string id;
        public TycoonModeTierDataModel[] tiers;
        public string startDate;
        public string endDate;
        public bool playerInSeason;

        public DateTime StartDate
        {
            // A null string falls back to the Unix epoch. Convert.ToDateTime parses with the
            // current culture and throws FormatException on text it cannot read.
            get { return Convert.ToDateTime(startDate != null ? startDate : "1970-01-01 00:00:00"); }
        }
        public DateTime EndDate
        {
            get { return Convert.ToDateTime(endDate != null ? endDate : "1970-01-01 00:00:00"); }
        }
        public int RemainingTimeInDays
        {
            get
            {
                var serverTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                // TimeSpan.Days truncates toward zero: 2 days 23 hours left gives 2. After the end
                // date the result is negative.
                return (EndDate - serverTime).Days;
            }
        }

        public long RemainingTimeInSeconds
        {
            get
            {
                DateTime serverTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                // The cast drops fractional seconds, and the result is negative once the season
                // has ended.
                return (long)(EndDate - serverTime).TotalSeconds;
            }
        }

        public TimeSpan TimeTilSeasonEnd
        {
            get
            {
                var serverTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                var timeSpan = EndDate - serverTime;
                return timeSpan;
            }
        }

        /// <summary>
        /// Picks the tier with strictly the most requiredTrophies. Ties keep the earlier tier, and
        /// a tier needing 0 or fewer trophies is never picked. With no such tier the result is
        /// empty. tiers must be non-null.
        /// </summary>
        public string TopTierName
        {
            get
            {
                string retVal = string.Empty;
                int minTrophyCount = 0;
                foreach (TycoonModeTierDataModel tier in tiers)
                {
                    if (tier.requiredTrophies > minTrophyCount)
                    {
                        retVal = tier.name;
                        minTrophyCount = tier.requiredTrophies;
                    }
                }
                return retVal;
            }
        }

        public TycoonModeTierDataModel GetTierDataByIndex(int tierIndex)
        {
            // A negative tierIndex is not checked here and throws IndexOutOfRangeException.
            if (tiers == null || tierIndex >= tiers.Length)
            {
                return null;
            }
            return tiers[tierIndex];
        }

        public TycoonModeTierDataModel GetTierDataByName(string name)
        {
            // "unranked" matches TycoonModeTierDataModel.TYCOON_UNRANKED, so the unranked state
            // never resolves to a tier.
            if (tiers == null || string.IsNullOrEmpty(name) ||  name == "unranked")
            {
                return null;
            }

            foreach (TycoonModeTierDataModel tier in tiers)
            {
                // Accepts either the raw name or its stat form, so "Gold" and "gold_tier" both
                // find the same tier.
                if (tier.name == name || tier.GetStatFriendlyTierName() == name)
                {
                    return tier;
                }
            }
            return null;
        }
    }
}
