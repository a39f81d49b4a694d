/*
 * Keeps the listed AudioSources enabled only while sound is unmuted. It syncs with SoundManager on
 * awake and on every enable, and follows the mute and unmute events only while the component is
 * enabled.
 */
using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;
using SyneMex.Events;
using UnityEngine;

public class SoundTracker3D : ManagedMonoBehaviour
{
	[SerializeField]
	public AudioSource[] audioSources;

	protected override void ManagedAwake()
	{
		base.ManagedAwake();

		EnableAudioSources(!SoundManager.SoundMuted);
	}

	protected override void OnManagedEnable()
	{
		base.OnManagedEnable();

		// Events are only heard while the component is enabled, so the sync below catches any
		// change missed while it was disabled.
		EventManager.StartListening("eventSoundOff", OnSoundMuted);
		EventManager.StartListening("eventSoundOn", OnSoundUnMuted);

		EnableAudioSources(!SoundManager.SoundMuted);
	}

	protected override void OnManagedDisable()
	{
		base.OnManagedDisable();

		EventManager.StopListening("eventSoundOff", OnSoundMuted);
		EventManager.StopListening("eventSoundOn", OnSoundUnMuted);
	}

	private void OnSoundUnMuted()
	{
		EnableAudioSources(true);
	}

	private void OnSoundMuted()
	{
		EnableAudioSources(false);
	}

	/// <summary>
	/// The array, and every element in it, must be non-null.
	/// </summary>
	private void EnableAudioSources(bool enabled)
	{
		foreach (AudioSource audioSource in audioSources)
		{
			audioSource.enabled = enabled;
		}
	}
}
