// Stand-in for the slot-game framework's RENNOTIA.Foundation.Slot and SG.Foundation.Slot (SlotAssetsVersion, SGSlotGameInfo, SGSlotGameInterface, HydraOnDemandPaychart) and its SingleSpin.
using System;
using UnityEngine;

namespace RENNOTIA.Foundation.Slot
{
	public static class SlotAssetsVersion
	{
		public const string VERSION = "1.0.0";
	}

	/// <summary>A slot machine's description (a Resources asset): the bundles and loose files it needs.</summary>
	public class SGSlotGameInfo : ScriptableObject
	{
		public string[] AssetBundleNames;
	}

	/// <summary>A running slot machine, as the client's sound settings reach it (volumes 0 to 100).</summary>
	public class SGSlotGameInterface : MonoBehaviour
	{
		public int MusicVolume { get; private set; } = 100;

		public int AmbientMusicVolume { get; private set; } = 100;

		public int AmbientVolume { get; private set; } = 100;

		public int SFXVolume { get; private set; } = 100;

		public void SetMusicVolume(int volume)
		{
			MusicVolume = volume;
		}

		public void SetAmbientMusicVolume(int volume)
		{
			AmbientMusicVolume = volume;
		}

		public void SetAmbientVolume(int volume)
		{
			AmbientVolume = volume;
		}

		public void SetSFXVolume(int volume)
		{
			SFXVolume = volume;
		}
	}
}

namespace SG.Foundation.Slot
{
	/// <summary>Where the slots stream their paytables from; set by the client (PreloaderController).</summary>
	public static class HydraOnDemandPaychart
	{
		public static string CONFIG_StreamingAssetServer;
	}
}

/// <summary>One scripted spin of a slot machine, as the game server's gameLoad answer lists them (GameLoadModel.scriptedSpins).</summary>
[Serializable]
public class SingleSpin
{
}
