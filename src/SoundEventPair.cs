using System;
using UnityEngine;

/// <summary>
/// An event name and the audio source that SoundEventPlayer3D plays for it.
/// </summary>
[Serializable]
public class SoundEventPair
{
	public string eventName;
	public AudioSource audioSource;
}
