// Stand-in for the Adjust SDK for Unity's callback data (com.adjust.sdk.AdjustAttribution, AdjustEventSuccess/Failure, AdjustSessionSuccess/Failure).
using System.Collections.Generic;
using System.Text.Json;

namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string trackerToken;
		public string trackerName;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string clickLabel;
		public string adid;
	}

	public class AdjustEventSuccess
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public string EventToken { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		public string GetJsonResponse()
		{
			return JsonSerializer.Serialize(JsonResponse);
		}
	}

	public class AdjustEventFailure
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public string EventToken { get; set; }
		public bool WillRetry { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		public string GetJsonResponse()
		{
			return JsonSerializer.Serialize(JsonResponse);
		}
	}

	public class AdjustSessionSuccess
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		public string GetJsonResponse()
		{
			return JsonSerializer.Serialize(JsonResponse);
		}
	}

	public class AdjustSessionFailure
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public bool WillRetry { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		public string GetJsonResponse()
		{
			return JsonSerializer.Serialize(JsonResponse);
		}
	}
}
