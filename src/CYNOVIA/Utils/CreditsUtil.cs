using System.Globalization;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Converts the server's spend figures, kept in cents ("credits"), to dollars for stats.
	/// </summary>
	public static class CreditsUtil
	{
		private const int CENTS_PER_DOLLAR = 100;

		/// <summary>
		/// Whole dollars, rounded up (199 -> 2).
		/// </summary>
		public static int CreditsToDollarsRoundedUp(long credits)
		{
			return (int)((credits + CENTS_PER_DOLLAR - 1) / CENTS_PER_DOLLAR);
		}

		/// <summary>
		/// Whole dollars, the cents dropped (199 -> 1).
		/// </summary>
		public static int CreditsToDollarsInt(long credits)
		{
			return (int)(credits / CENTS_PER_DOLLAR);
		}

		/// <summary>
		/// Dollars with two decimals (199 -> "1.99").
		/// </summary>
		public static string CreditsToDollarsString(long credits)
		{
			return ((decimal)credits / CENTS_PER_DOLLAR).ToString("0.00", CultureInfo.InvariantCulture);
		}
	}
}
