using System.Security.Cryptography;
using System.Text;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Hashing helpers.
	/// </summary>
	public static class CryptUtil
	{
		/// <summary>
		/// The MD5 of the text's UTF-8 bytes, as 32 lower-case hex digits.
		/// </summary>
		public static string Md5Sum(string text)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
			StringBuilder builder = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}
	}
}
