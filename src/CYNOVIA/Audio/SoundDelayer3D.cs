/*
 * Keeps a set of 3D sound objects switched off while SoundManager.Allow3DSound reports loading or
 * a recent level load. It can optionally switch them back on through a named delayed call, which
 * is removed when the component is disabled.
 */
using UnityEngine;
using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.Audio
{
	// Causes 3d sounds on the attached object(s) to wait until loading is over
	public class SoundDelayer3D : ManagedMonoBehaviour
	{
		private const string DELAY_SOUND_ID = "sndSoundDelay";

		public GameObject[] sndObjects;

		public bool autoStartAfterDelay;

		protected override void OnManagedEnable()
		{
			if (SoundManager.Allow3DSound())
			{
				EnableSoundObjects(true);
			}
			else
			{
				EnableSoundObjects(false);
				// Without autoStartAfterDelay the objects stay off until the component is enabled
				// again at a time when 3D sound is allowed.
				if (autoStartAfterDelay)
				{
					// SOUND_DELAY is 6 seconds, the same window Allow3DSound waits after a level
					// load.
					AddDelayCall(DELAY_SOUND_ID, SoundManager.SOUND_DELAY, DelayedEnableSounds);
				}
			}
		}
		
		protected override void OnManagedDisable()
		{
			RemoveProcess(DELAY_SOUND_ID);
		}
		
		private void DelayedEnableSounds()
		{
			EnableSoundObjects(true);
		}

		private void EnableSoundObjects(bool isEnabled)
		{
			foreach (var sndObject in sndObjects)
			{
				sndObject.SetActive(isEnabled);
			}
		}


	}
}
