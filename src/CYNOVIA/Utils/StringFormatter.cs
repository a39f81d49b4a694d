/*
 * Turns currency amounts into display strings with digit grouping and an optional magnitude
 * suffix. Int overloads widen to long and forward, and FormatByType picks the coin or bucks
 * routine by enum. The instance Format applies a serialized pattern to caller arguments, while the
 * static methods use fixed local patterns.
 */
using UnityEngine;

namespace CYNOVIA.Utils
{
    [System.Serializable]
    public class StringFormatter
    {
        public enum CurrencyTypes { COINS, BUCKS, NONE };

        [SerializeField]
        protected string m_format = "{0:#,#0} {1}";

        public string Format(params object[] a_args)
        {
            return string.Format(m_format, a_args);
        }

        public static string FormatByType(int amount, CurrencyTypes type)
        {
            return FormatByType((long)amount, type);
        }

        public static string FormatByType(long amount, CurrencyTypes type)
        {
            switch (type)
            {
                case CurrencyTypes.COINS:
                    return CoinFormat(amount);
                case CurrencyTypes.BUCKS:
                    return BucksFormat(amount);
                default:
                    // NONE, and any other enum value, prints the grouped number with an empty
                    // suffix, so 1234567 gives "1,234,567 " with a trailing space; grouping
                    // follows the current culture.
                    return string.Format("{0:#,#0} {1}", amount, string.Empty);
            }
        }

        public static string CoinFormat(int credits)
        {
            return CoinFormat((long)credits);
        }

        public static string CoinFormat(long credits)
        {
            string format = "{0:#,#0} {1}";
            string billionsFormat = "{0:#,#.00} {1}";
            long coinToThousands = 100000000;

            long thousandDivisor = 1000000;
            string multiplierDescriptor = "M";
            long minFormattingValue = 10000;

            float newValue;
            float creditFloat;

            // Amounts of one hundred million or more are shown in millions. For example,
            // 250,000,000 gives creditFloat 250, which is below 10,000, so it prints "250.00 M".
            if (credits >= coinToThousands)
            {
                if (thousandDivisor <= 0)
                {
                    thousandDivisor = coinToThousands;
                }

                creditFloat = (float)credits / (float)thousandDivisor;
                // The long division truncates before the value becomes a float, so any fraction of
                // a million is dropped.
                newValue = Mathf.FloorToInt(credits / thousandDivisor);

                if (creditFloat < minFormattingValue)
                {
                    return string.Format(billionsFormat, creditFloat, multiplierDescriptor);
                }
                // Once the million count reaches 10,000, decimals are dropped, and 20,000,000,000
                // prints "20,000 M".
                return string.Format(format, newValue, multiplierDescriptor);
            }
            else
            {
                // Smaller amounts are printed in full with no suffix.
                return string.Format(format, credits, string.Empty);
            }
        }

        public static string BucksFormat(int bucks)
        {
            return BucksFormat((long)bucks);
        }

        public static string BucksFormat(long bucks)
        {
            string format = "{0:#,#0} {1}";
            string millionFormat = "{0:#,#.00} {1}";
            long bucksToThousands = 10000;

            long thousandDivisor = 1000;
            string multiplierDescriptor = "K";
            long minFormattingValue = 0;

            long newValue;
            float creditFloat;


            // From 10,000 up, bucks are shown in thousands. For example, 25,300 divides to 25 and
            // prints "25 K", dropping the remainder.
            if (bucks >= bucksToThousands)
            {
                if (thousandDivisor <= 0)
                {
                    thousandDivisor = bucksToThousands;
                }

                creditFloat = (float)bucks / (float)thousandDivisor;
                newValue = Mathf.FloorToInt(bucks / thousandDivisor);

                if (creditFloat < minFormattingValue)
                {
                    return string.Format(millionFormat, creditFloat, multiplierDescriptor);
                }
                return string.Format(format, newValue, multiplierDescriptor);
            }

            // Amounts below 10,000, such as 9,999, are printed in full with an empty suffix.
            return string.Format(format, bucks, string.Empty);
        }
    }
}
