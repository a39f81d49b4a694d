// Stand-in for the Facebook SDK for Unity's result interfaces (Facebook.Unity.IResult, ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAccessTokenRefreshResult).
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }

		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult
	{
	}

	public interface IAccessTokenRefreshResult : IResult
	{
	}

	/// <summary>One answer of the stand-in; RawResult is the JSON that Facebook would send.</summary>
	internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAccessTokenRefreshResult
	{
		public Result(string rawResult)
		{
			RawResult = rawResult;
		}

		public string Error { get; set; }

		public string RawResult { get; private set; }

		public bool Cancelled { get; set; }

		public AccessToken AccessToken { get; set; }

		public string RequestID { get; set; }

		public IEnumerable<string> To { get; set; }
	}
}
