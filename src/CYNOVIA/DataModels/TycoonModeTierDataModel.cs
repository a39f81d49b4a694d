/*
 * One tycoon tier with its trophy requirement and rewards. Index helpers return reward data with 0
 * or empty fallbacks, and GetStatFriendlyTierName gives the lower-case name used in stats.
 */
using System;
using System.Text;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class TycoonModeTierDataModel
    {
        // This TYCOON_UNRANKED constant is uploaded to stats as the value for "premium_status" field.
        // So changing this string will break things.
        public const string TYCOON_UNRANKED = "unranked";

        public string name;
        public string icon;
        public int requiredTrophies;
        public PossibleRewardDataModel[] rewards;

        public int RewardAmount(int index)
        {
            // Out-of-range high indexes and a null or empty array give 0. A negative index is not
            // guarded and throws.
            return rewards != null && rewards.Length > 0 && index < rewards.Length ? rewards[index].min : 0;
        }

        public string RewardType(int index)
        {
            return rewards != null && rewards.Length > 0 && index < rewards.Length ? rewards[index].internalName : string.Empty;
        }

        public string RewardIconName(int index)
        {
            // "TOKEN" and any unknown type both yield an empty icon name.
            switch (RewardType(index))
            {
                case "CHIPS":
                    return "iconCoin";

                case "MONOPOLY_BUCKS":
                    return "iconBucks";

                case "TOKEN":
                    return "";
            }
            return "";
        }

        public string GetStatFriendlyTierName()
        {
            if (string.IsNullOrEmpty(name))
            {
                return TYCOON_UNRANKED;
            }

            // For example, "Gold" becomes "gold_tier". ToLower uses the current culture.
            var builder = new StringBuilder(name.ToLower());

            builder.Append("_tier");

            return builder.ToString();
        }
    }
}
