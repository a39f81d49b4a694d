/*
 * Serializable reward record with string constants for reward types and a numeric RewardType enum
 * whose member names match those strings. GetIconName maps a type string passed in to an icon
 * name, and the Is* helpers test the record's internalName field, not its type field.
 */
using System;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public struct RewardDataModel
    {

        public const string REWARD_TYPE_CHIPS = "CHIPS";
        public const string REWARD_TYPE_MONOPOLY_BUCKS = "MONOPOLY_BUCKS";
        public const string REWARD_TYPE_DIAMOND = "DIAMOND";
        public const string REWARD_TYPE_MULTIPLIER = "MULTIPLIER";
        public const string REWARD_TYPE_SLOT = "SLOT";
        public const string REWARD_TYPE_TOKEN = "TOKEN";
        public const string REWARD_TYPE_XP = "XP";

        /// <summary>
        /// Numeric form of the reward types, starting at CHIPS = 1; each member name equals the
        /// matching REWARD_TYPE_ constant.
        /// </summary>
        public enum RewardType
        {
            CHIPS = 1,
            XP = 2,
            MONOPOLY_BUCKS = 3,
            TOKEN = 4,
            DIAMOND = 5,
            MULTIPLIER = 6,
            SLOT = 7,
        }

        public int id;
        public int unlockId;
        public int quantity;

        public string type;
        public string internalName;
        public string bundle;
        public string asset;
        public string text;

        //converts a client reward type to an appropriate icon
        public string GetIconName(string name)
        {
            string iconURL = string.Empty;
            // Switches on the argument rather than on a field. Only the chips, bucks and diamond
            // types have icons; any other value, such as "XP", returns an empty string.
            switch (name)
            {
                case REWARD_TYPE_CHIPS:
                    iconURL = "Currency_Coin_256";
                    break;
                case REWARD_TYPE_MONOPOLY_BUCKS:
                    iconURL = "Currency_Bucks_256";
                    break;
                case REWARD_TYPE_DIAMOND:
                    iconURL = "Currency_Diamond_256";
                    break;
            }
            return iconURL;
        }

        /// <summary>
        /// Compares internalName, so the type field has no effect on these checks.
        /// </summary>
        public bool IsCoins()
        {
            return internalName == REWARD_TYPE_CHIPS;
        }
        public bool IsBucks()
        {
            return internalName == REWARD_TYPE_MONOPOLY_BUCKS;
        }
        public bool IsToken()
        {
            return internalName == REWARD_TYPE_TOKEN;
        }
    }
}
