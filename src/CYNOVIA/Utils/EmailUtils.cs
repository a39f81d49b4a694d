using System.Text.RegularExpressions;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// E-mail address checks.
	/// </summary>
	public static class EmailUtils
	{
		private static readonly Regex EMAIL_PATTERN = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

		/// <summary>
		/// Whether the text has the form of an e-mail address: name@domain.tld, no spaces.
		/// </summary>
		public static bool IsValidEmail(string email)
		{
			return !string.IsNullOrEmpty(email) && EMAIL_PATTERN.IsMatch(email);
		}
	}
}
