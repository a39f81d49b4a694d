/*
 * Pairs a string key with an audio clip for SoundBank's serialized sounds list, and holds the key
 * strings SoundManager looks up. SoundManager throttles the coin flyup key to once per second.
 */
namespace CYNOVIA.Audio
{
	[System.Serializable]
	public class UISound
	{
		public const string BUTTON_CLICK = "buttonclick";
		public const string OPEN_UI = "openui";
		public const string CLOSE_UI = "closeui";
		public const string COIN_FLYUP = "coinflyup";
		public const string LOCKED = "locked";
		public const string DAILY_BONUS = "dailybonus";
		public const string MOVE_TOKEN = "movetoken";
		public const string PROPERTY_CARD_FLIP = "propertycardflip";
		public const string CHANCE_CARD_FLIP = "chancecardflip";
		public const string DAILY_BONUS_TOTAL = "dailybonustotal";
		/// <summary>
		/// Played as a looping sound when a coin count-up starts; COIN_UP_END plays once when the
		/// count-up ends.
		/// </summary>
		public const string COIN_UP_START = "coinupstart";
		public const string COIN_UP_END = "coinupend";
		public const string CHALLENGE_APPEAR = "challengeappear";
		public const string QUEST_APPEAR = "questappear";
		public const string QUEST_COMPLETE = "questcomplete";
		public const string AUTOSPIN_BUILDUP = "autospinbuildup";
		public const string NEGATIVE_DONK = "negativedonk";

		/// <summary>
		/// SoundBank.BuildIndex adds each key to a Dictionary with Add, so two entries with the
		/// same key throw.
		/// </summary>
		public string key;
		public UnityEngine.AudioClip clip;
	}
}
