/*
 * Holds one raw JSON object from a server reply and, when it has a "$type":"..." field, the named
 * type.
 */
using System;
using System.Text.RegularExpressions;

namespace SyneMex.ServerComs.Server
{
	public class Response
	{
		protected const string TYPE_FIELD_REGEX_PATTERN = @"\$type";

		public string typeStr;
		public Type type;
		public string json;

		public Response(string json)
		{
			this.json = json;
			// Only the first match counts; if the name does not resolve, type stays null.
			Match match = Regex.Match(json, TYPE_FIELD_REGEX_PATTERN + "\\\":\\\"[a-zA-Z0-9.,\\-\\s]+");
			if (match.Length > 0)
			{
				typeStr = Regex.Replace(match.Value, TYPE_FIELD_REGEX_PATTERN + "\\\":\\\"", string.Empty);
				type = Type.GetType(typeStr);
			}
		}
	}
}
