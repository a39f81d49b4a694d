using System.Collections.Generic;
using CYNOVIA.Models;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Server;
using Xunit;

namespace Tests
{
	public class ServerComsTests
	{
		private static Dictionary<string, string> ConfigFields()
		{
			return new Dictionary<string, string> { { "uniqueId", "tests" } };
		}

		[Fact]
		public void AnAnswersTypedModelIsFilledAndItsUpdateFires()
		{
			string uri = Frames.Server.BaseUrl + "api/config";
			bool added = !ModelManager.Has<ConfigModel>();
			if (added)
			{
				ModelManager.Add<ConfigModel>(ConfigModel.Instance);
			}
			try
			{
				ConfigModel.Instance.clientAssetsUri = null;
				bool updated = false;
				bool completed = false;
				ConfigModel.Instance.AddListener(() => updated = true);

				ServerComsManager.SendRequest(HttpRequestMethod.post, uri, ConfigFields(), 0, () => completed = true, null);

				Assert.True(Frames.Until(() => completed, eachFrame: ServerComsManager.Update));
				Assert.True(updated);
				Assert.StartsWith(Frames.Server.BaseUrl, ConfigModel.Instance.clientAssetsUri);
			}
			finally
			{
				// The shared game (TheGame) registers its own models when it starts; a second Add would throw.
				if (added)
				{
					ModelManager.Remove<ConfigModel>();
				}
			}
		}

		[Fact]
		public void AnErrorAnswerCallsTheErrorCallbackWithTheReason()
		{
			string uri = Frames.Server.BaseUrl + "api/config";
			string reason = null;
			Frames.Server.ErrorAnswers["config"] = "down for maintenance";
			try
			{
				ServerComsManager.SendRequest(HttpRequestMethod.post, uri, ConfigFields(), 0, null, r => reason = r);

				Assert.True(Frames.Until(() => reason != null, eachFrame: ServerComsManager.Update));
				Assert.Contains("down for maintenance", reason);
			}
			finally
			{
				Frames.Server.ErrorAnswers.Remove("config");
			}
		}

		[Fact]
		public void ABodyThatIsNotJsonCallsTheErrorCallback()
		{
			string reason = null;

			ServerComsManager.SendRequest(HttpRequestMethod.get, Frames.Server.BaseUrl + "content/facebook_picture.png", new Dictionary<string, string>(), 0, null, r => reason = r);

			Assert.True(Frames.Until(() => reason != null, eachFrame: ServerComsManager.Update));
		}
	}
}
