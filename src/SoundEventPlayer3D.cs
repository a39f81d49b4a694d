/*
 * Plays inspector-configured sounds by event name. ManagedAwake copies the serialized name and
 * source pairs into a dictionary, and TriggerSoundEvent restarts the matching source's GameObject
 * unless sound is muted.
 */
using System.Collections.Generic;
using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;
using UnityEngine;

[System.Serializable]
public class SoundEventPlayer3D : ManagedMonoBehaviour
{
	[SerializeField]
	protected SoundEventPair[] _soundEvents;

	private Dictionary<string, AudioSource> _audioMap = new Dictionary<string, AudioSource>();

	protected override void ManagedAwake()
	{
		base.ManagedAwake();

		// Add the event triggers to a map
		for (int i = 0; i < _soundEvents.Length; i++)
		{
			// Dictionary.Add throws on a repeated or null eventName, so each pair needs a
			// distinct, non-null name.
			_audioMap.Add(_soundEvents[i].eventName, _soundEvents[i].audioSource);
		}
	}

	// Trigger the sound for a given event
	public void TriggerSoundEvent(string eventName)
	{
        if (SoundManager.SoundMuted == false)
        {
		    AudioSource s = null;
		    if (_audioMap.TryGetValue(eventName, out s))
		    {
				GameObject soundObject = s.gameObject;
				if(soundObject != null)
				{
					// Switching the object off and on re-runs its enable logic, so a source set to
					// play on awake starts again even if it is already playing.
					soundObject.SetActive(false);
					soundObject.SetActive(true);
				}
		    }
        }
	}
}
