/*
 * Checks two things: that INIParser reads a key only from the section it is asked for and falls
 * back to the caller's default, and that RequestDataModel.CheckFields accepts only field sets that
 * hold every required field and no undeclared one.
 */
using System.Collections.Generic;
using CYNOVIA.DataModels;
using SyneMex.Utils;
using Xunit;

namespace Tests
{
	/// <summary>The runtime config read through INIParser, and the request fields that RequestDataModel lets through.</summary>
	public class ConfigRulesTests
	{
		private const string CONFIG = "Configuration/InitialConfig";

		[Fact]
		public void AKeyIsFoundInItsOwnSectionOnlyAndAMissingOneGivesTheDefault()
		{
			Assert.Equal("http://127.0.0.1:8471/", INIParser.ReadValueFromResources(CONFIG, "Startup", "baseServerURL", "none"));
			Assert.Equal("none", INIParser.ReadValueFromResources(CONFIG, "Build", "baseServerURL", "none"));
			Assert.Equal("none", INIParser.ReadValueFromResources(CONFIG, "Startup", "noSuchKey", "none"));
			// A resource file that does not exist also gives the default instead of throwing.
			Assert.Equal("none", INIParser.ReadValueFromResources("Configuration/NoSuchFile", "Startup", "baseServerURL", "none"));
		}

		[Fact]
		public void ARequestMissingARequiredFieldOrCarryingAnUnknownOneIsRefused()
		{
			RequestDataModel request = new RequestDataModel
			{
				requestName = "giftSend",
				requiredFields = new[] { "playerId", "friendId" },
				optionalFields = new[] { "message" }
			};

			Assert.True(request.CheckFields(new Dictionary<string, string> { { "playerId", "1" }, { "friendId", "2" }, { "message", "hi" } }));
			Assert.False(request.CheckFields(new Dictionary<string, string> { { "playerId", "1" } }));
			// Both required fields are present here, so the undeclared coins field alone causes
			// the refusal.
			Assert.False(request.CheckFields(new Dictionary<string, string> { { "playerId", "1" }, { "friendId", "2" }, { "coins", "9" } }));
		}
	}
}
