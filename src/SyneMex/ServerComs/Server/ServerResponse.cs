/*
 * Serializable envelope for a server reply; isError holds only when status is exactly "error", and
 * JsonUtil appends to responses.
 */
using System;
using System.Collections.Generic;

namespace SyneMex.ServerComs.Server
{
	[Serializable]
	public class ServerResponse
	{
		public const string STATUS_OK = "ok";
		public const string STATUS_ERROR = "error";
		public string status;
		public string reason;
		public double serverTimeUTC;
		public string psl;
		public List<Response> responses = new List<Response>();

		public bool isError
		{
			get { return status == STATUS_ERROR; }
		}
	}
}
