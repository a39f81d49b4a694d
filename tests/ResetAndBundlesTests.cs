using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CYNOVIA;
using CYNOVIA.AssetBundles;
using CYNOVIA.Controllers;
using CYNOVIA.Models;
using CYNOVIA.ResourceManagement;
using CYNOVIA.Utils;
using SyneMex.Tools.IPCountryMapper;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The reset after a long time in the background; bundles downloaded once as <c>name~hash</c> and then
	/// loaded from the cache; the country of an IP address from the shipped table.
	/// </summary>
	public class ResetAndBundlesTests
	{
		/// <summary>The OS sends the app to the background and brings it back after the seconds (real time, as the stopwatch counts).</summary>
		private static void PauseFor(double seconds)
		{
			EngineLoop.Broadcast("OnApplicationPause", true);
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
			EngineLoop.Broadcast("OnApplicationPause", false);
		}

		private static int Sent(string stat)
		{
			return Upsight.Events.Count(e => e.Name == stat);
		}

		/// <summary>The bundles (and manifests) fetched from the server stand-in during the action, by name without area or hash.</summary>
		private static string[] Downloads(Action action)
		{
			int before = Frames.Server.Requests.Length;
			action();
			return Frames.Server.Requests.Skip(before).Where(r => r.Name.StartsWith("content/"))
				.Select(r => Path.GetFileName(r.Name).Split('~')[0]).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		private static string ClientCache
		{
			get { return AssetBundleManager.ClientBaseFilePath; }
		}

		private static string CachedFile(string bundle)
		{
			return Directory.GetFiles(ClientCache, bundle + "~*").Single();
		}

		[Fact]
		public void APausePastTheTimeoutResetsThroughThePreloaderIntoTheLobbyAndAShorterOneDoesNot()
		{
			TheGame.StartedInLobby();
			Frames.Server.ClientBackgroundTimeout = 1;
			try
			{
				TheGame.Restart();
			}
			finally
			{
				Frames.Server.ClientBackgroundTimeout = 600;
			}
			Assert.Equal(1, ConfigModel.Instance.clientBackgroundTimeout);
			int configs = TheGame.Count("config");
			int inactivity = Sent("errors_inactivity");

			PauseFor(0);

			Assert.False(TheGame.Until(() => !Game.Instance.Initialized, 0.5));
			Assert.True(TheGame.InLobby);
			Assert.Equal(configs, TheGame.Count("config"));
			Assert.Equal(inactivity, Sent("errors_inactivity"));

			PauseFor(1.1);

			Assert.False(Game.Instance.Initialized);
			Upsight.Event sent = Upsight.Events.Last(e => e.Name == "errors_inactivity");
			Assert.StartsWith("Inactivity Timeout - Configured: 01s - Reached: ", (string)sent.Properties["message"]);
			Assert.True(TheGame.Until(() => Object.FindObjectOfType<PreloaderController>() != null));
			TheGame.StartedInLobby();
			Assert.Equal(configs + 1, TheGame.Count("config"));
			Assert.Equal(600, ConfigModel.Instance.clientBackgroundTimeout);
		}

		[Fact]
		public void ASecondStartUpLoadsTheBundlesFromTheCacheAndAChangedHashDownloadsThatBundleAgain()
		{
			TheGame.StartedInLobby();
			string original = Frames.Server.ContentRoot;
			string copy = Path.Combine(Path.GetTempPath(), "cynovia-content-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(original, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(copy, Path.GetRelativePath(original, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			Frames.Server.ContentRoot = copy;
			try
			{
				Assert.Empty(Downloads(() => TheGame.Restart()));

				string old = CachedFile("sloticons");
				File.AppendAllText(Path.Combine(copy, "sloticons.json"), "\n");
				Assert.Equal(new[] { "client_manifest", "sloticons" }, Downloads(() => TheGame.Restart()));

				Assert.False(File.Exists(old));
				Assert.Equal(File.ReadAllBytes(Path.Combine(copy, "sloticons.json")), File.ReadAllBytes(CachedFile("sloticons")));
				Assert.True(AssetBundleManager.HasClientAssetBundle("sloticons"));
			}
			finally
			{
				Frames.Server.ContentRoot = original;
				Directory.Delete(copy, true);
			}
			TheGame.Restart();
		}

		[Fact]
		public void ACachedFileThatFailsToLoadOrIsUnusedPastTheExpiryDownloadsAgain()
		{
			TheGame.StartedInLobby();
			string corrupt = CachedFile("sounds");
			File.WriteAllText(corrupt, "not a bundle");
			File.SetLastAccessTime(CachedFile("sloticons"), DateTime.Now.AddDays(-15));
			File.SetLastAccessTime(CachedFile("common"), DateTime.Now.AddDays(-13));

			Assert.Equal(new[] { "sloticons", "sounds" }, Downloads(() => TheGame.Restart()));

			Assert.Equal(File.ReadAllBytes(Path.Combine(Frames.Server.ContentRoot, "sounds.json")), File.ReadAllBytes(corrupt));
		}

		[Fact]
		public void AfterTheLobbyLoadsTheBackgroundListsDownloadEachOfTheirBundlesToTheEnd()
		{
			TheGame.StartedInLobby();

			Assert.True(TheGame.Until(() => TheGame.BackgroundListsDownloaded), "the background lists stopped before their end");
		}

		[Fact]
		public void AResourceListLoadsToItsEndPastAMissingAssetAndFindsAnAssetAskedForByItsBaseType()
		{
			TheGame.StartedInLobby();
			ResourceData data = ScriptableObject.CreateInstance<ResourceData>();
			data.assetBundles = new[] { "dailybonus" };
			data.assets = new[]
			{
				new AssetData { id = "book", bundleName = "dailybonus", assetName = "DailyBonusSpriteBook", assetType = "UnityEngine.ScriptableObject, UnityEngine" },
				new AssetData { id = "missing", bundleName = "dailybonus", assetName = "NoSuchAsset" }
			};
			bool loaded = false;

			ResourceManager resources = new ResourceManager(data, () => loaded = true);

			Assert.True(TheGame.Until(() => loaded), "the resource list never finished loading");
			Assert.IsType<SpriteBook>(resources.GetAsset("book"));
			Assert.Null(resources.GetAsset("missing"));
		}

		[Fact]
		public void TheAddressTheServerSeesGivesItsCountryInTheStartUpLogAndStats()
		{
			TheGame.StartedInLobby();
			Frames.Server.ClientIpAddress = "81.2.69.160";
			try
			{
				TheGame.Restart();
			}
			finally
			{
				Frames.Server.ClientIpAddress = "127.0.0.1";
			}

			Assert.Contains(LogUtil.Log, line => line.Contains("IP: 81.2.69.160 - Country: GB (United Kingdom)"));
			Upsight.Event systemInfo = Upsight.Events.Last(e => e.Name == "system_info");
			Assert.Equal("GB", systemInfo.Properties["country_code"]);
			Assert.Equal("United Kingdom", systemInfo.Properties["country"]);
		}

		[Fact]
		public void TheLookupGivesATableAddressItsCountryAndAnyOtherTheUnknownAnswer()
		{
			TheGame.StartedInLobby();
			IPLookupExample lookup = new GameObject("IPLookup").AddComponent<IPLookupExample>();
			lookup.IPAddress = new GameObject("Address").AddComponent<InputField>();
			lookup.CountryCode = new GameObject("Code").AddComponent<Text>();
			lookup.CountryName = new GameObject("Name").AddComponent<Text>();
			try
			{
				var answers = new List<string>();
				foreach (string address in new[] { "202.12.27.0", "24.31.255.255", "24.32.0.0", "127.0.0.1", "not an address" })
				{
					lookup.IPAddress.text = address;
					lookup.OnLookupClicked();
					answers.Add(lookup.CountryCode.text + " " + lookup.CountryName.text);
				}

				Assert.Equal(new[] { "JP Japan", "US United States", "ZZ Unknown", "ZZ Unknown", "ZZ Unknown" }, answers);
			}
			finally
			{
				foreach (Component part in new Component[] { lookup, lookup.IPAddress, lookup.CountryCode, lookup.CountryName })
				{
					Object.Destroy(part.gameObject);
				}
			}
		}
	}
}
