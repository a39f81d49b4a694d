/*
 * Plays a clip on the required AudioSource; once it stops, hides the object, returns it to the
 * music or sound pool and runs an optional callback. Enabling registers it with ProcessManager for
 * ManagedUpdate calls; disabling removes it.
 */
using SyneMex.ProcessManagement;
using System;
using UnityEngine;

namespace SyneMex.Audio
{
	[RequireComponent( typeof( AudioSource ) )]
	public class Sound : MonoBehaviour,IProcess
	{
		private AudioSource _audioSource;

		private Action _onComplete;

		[SerializeField] protected bool isMusic;

		[HideInInspector] public string Id;



		////////////////////////////////////////

		public void Play( AudioClip clip )
		{
			Play( clip,null,false,1f );
		}

		public void Play( AudioClip clip,bool loop )
		{
			Play( clip,null,loop,1f );
		}

		public void Play( AudioClip clip,Action onComplete )
		{
			Play( clip,onComplete,false,1f );
		}

		public void Play( AudioClip clip,Action onComplete,bool loop,float volume = 1f )
		{
			gameObject.SetActive( true );
			_onComplete = onComplete;
			_audioSource.volume = volume;
			_audioSource.clip = clip;
			_audioSource.loop = loop;
			_audioSource.Play();
		}

		public void Stop()
		{
			// Clearing the callback means a stopped sound still despawns on the next update but
			// never fires it.
			_onComplete = null;
			_audioSource.Stop();
		}


		public void ManagedUpdate()
		{
			// A looping clip keeps playing, so it only reaches this branch after Stop.
			if ( _audioSource.isPlaying==false )
			{
				_audioSource.clip = null;
				// disable game object so we don't get further updates
				gameObject.SetActive( false );

				// despawn back to master pool 
				if ( isMusic )
				{
					SoundSystem.DespawnMusic( this );
				}
				else
				{
					SoundSystem.DespawnSound( this );
				}

				// fire optional callback
				if ( _onComplete!=null )
				{
					// Cleared before the call, so the callback fires once even if it plays this
					// Sound again.
					Action onComplete = _onComplete;
					_onComplete = null;
					onComplete();
				}
			}
		}




		private void Awake()
		{
			_audioSource = GetComponent<AudioSource>();
		}

		void OnEnable()
		{
			ProcessManager.AddProcess( this );
		}

		void OnDisable()
		{
			ProcessManager.RemoveProcess( this );
		}
	}
}
