// Stand-in for the AWS SDK for Unity's core (AmazonUnity.UnityInitializer, AWSConfigs, RegionEndpoint): no AWS; see KinesisFirehose.cs.
using UnityEngine;

namespace AmazonUnity
{
	public static class UnityInitializer
	{
		/// <summary>
		/// Does nothing here; the SDK uses this to attach its Unity main-thread helper to the
		/// object.
		/// </summary>
		public static void AttachToGameObject(GameObject gameObject)
		{
		}
	}

	public static class AWSConfigs
	{
		public enum HttpClientOption
		{
			UnityWWW,
			UnityWebRequest
		}

		public static HttpClientOption HttpClient { get; set; }
	}

	public class RegionEndpoint
	{
		private RegionEndpoint(string systemName)
		{
			SystemName = systemName;
		}

		public string SystemName { get; private set; }

		public static RegionEndpoint GetBySystemName(string systemName)
		{
			return new RegionEndpoint(systemName);
		}
	}
}

namespace AmazonUnity.CognitoIdentity
{
	/// <summary>Cognito identity-pool credentials; the stand-in asks Cognito for nothing.</summary>
	public class CognitoAWSCredentials
	{
		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			IdentityPoolId = identityPoolId;
		}

		public string IdentityPoolId { get; private set; }
	}
}

namespace AmazonUnity.Runtime
{
	public class AmazonServiceResult<TRequest, TResponse>
	{
		public AmazonServiceResult(TRequest request, TResponse response, System.Exception exception)
		{
			Request = request;
			Response = response;
			Exception = exception;
		}

		public TRequest Request { get; private set; }

		public TResponse Response { get; private set; }

		public System.Exception Exception { get; private set; }
	}
}
