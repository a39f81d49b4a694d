using UnityEngine;
using SyneMex.Audio;
using System.Collections.Generic;
using CYNOVIA.Audio;

/// <summary>
/// An object that lets you attach sound files and sounds to trigger
/// </summary>
[CreateAssetMenu(fileName = "SoundBank", menuName = "Soundbanks/CreateSoundBank")]
public class SoundBank : ScriptableObject
{
	/// <summary>
	/// Tutorial Theme
	/// </summary>
	public AudioClip tutorialSong;

	/// <summary>
	/// Intro song played when the user first enters the game;
	/// </summary>
	public AudioClip introSong;

	/// <summary>
	/// The list of available songs in this soundbank
	/// </summary>
	public AudioClip[] songs;

		/// <summary>
		/// The list of sounds to associate with an id
		/// </summary>
		public UISound[] sounds;

		private Dictionary<string, AudioClip> _soundIndex;

	public void BuildIndex()
	{
		_soundIndex = new Dictionary<string, AudioClip>();
		for (int i = 0, len = sounds.Length; i < len; i++)
		{
			var sound = sounds[i];
			_soundIndex.Add(sound.key, sound.clip);
		}
	}

	public AudioClip GetSoundByKey(string key)
	{
			AudioClip value = null;
			if (_soundIndex.TryGetValue(key, out value))
			{

			}

		return value;
	}
}
