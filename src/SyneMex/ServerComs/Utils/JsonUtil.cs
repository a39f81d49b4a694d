/*
 * Parses a server reply with Unity's JsonUtility, then rescans the raw text so that each object
 * nested in an array becomes its own Response on the parsed reply.
 */
using System.Text;
using SyneMex.ServerComs.Server;
using UnityEngine;

namespace SyneMex.ServerComs.Utils
{
	public static class JsonUtil
	{
		public static ServerResponse ParseServerResponse(string json)
		{
			ServerResponse serverResponse;
			try
			{
				serverResponse = JsonUtility.FromJson<ServerResponse>(json);
			}
			catch (System.ArgumentException)
			{
				// Malformed JSON yields null.
				return null;
			}
			StringBuilder builder = new StringBuilder();
			int arrayCount = 0;
			int jsonCount = 0;
			// Braces count only inside brackets, so the outer object is skipped; e.g.
			// {"r":[{"a":1},{"b":{}}]} yields {"a":1} and {"b":{}}.
			foreach (char character in json)
			{
				switch (character)
				{
					case '[': arrayCount++; break;
					case ']': arrayCount--; break;
					case '{':
						if (arrayCount > 0)
							jsonCount++;
						break;
				}

				if (arrayCount > 0)
				{
					if (jsonCount > 0)
						builder.Append(character);

					if (character == '}')
					{
						jsonCount--;
						if (jsonCount == 0)
						{
							serverResponse.responses.Add(new Response(builder.ToString()));
							builder.Length = 0;
						}
					}
				}
			}

			return serverResponse;
		}
	}
}
