/*
 * One purchasable store entry with price, multiplier, visual effects and reward possibilities. The
 * amount helpers read only the min value of the first display or strike-through possibility.
 */
using System;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class StoreItemDataModel
    {
        public const string LIMITED = "LIMITED";

        public string id;
        public float multiplier;
        public string multiplierText; // what we visually show in the UI
        public string iconName;
        public PackagePossibilitiesDataModel[] displayPossibilities;
        public PackagePossibilitiesDataModel[] strikeThroughPossibilities;
        public double cost;
        public string[] visualEffect;

        public string platformSpecificIdentifier;
        public string offerId;
        public string percentBonus;

        public float starterPackItemWas;
        public float oneItemPriceWas;

        /// <summary>
        /// visualEffect must be non-null, because Array.IndexOf throws ArgumentNullException on a
        /// null array.
        /// </summary>
        public bool HasEffect(string effect)
        {
            return Array.IndexOf(visualEffect, effect) > -1;
        }

        public string GetMultiplier()
        {
            // Uses the current culture's number format, so the decimal separator can vary by
            // locale.
            return multiplier.ToString();
        }

        /// <summary>
        /// Only the first possibility's min counts. The result is 0 when the array is null or
        /// empty.
        /// </summary>
        public int GetRewardAmount()
        {
            int greed = 0;

            if (displayPossibilities != null && displayPossibilities.Length > 0) {
                PackagePossibilitiesDataModel p = displayPossibilities[0];
                greed = p.min;
            }
            return greed;
        }

        public int GetStrikeThruAmount()
        {
            int greed = 0;

            if (strikeThroughPossibilities != null && strikeThroughPossibilities.Length > 0) 
            {
                PackagePossibilitiesDataModel p = strikeThroughPossibilities[0];
                greed = p.min;
            }
            return greed;
        }

        public string GetIconAsset()
        {
            // A null iconName is returned as an empty string.
            return iconName != null ? iconName : string.Empty;
        }
    }
}
