// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioListener; UnityEngine.Audio mixers and snapshots) (engine stand-in; Unity cannot run here).
// Nothing is heard: a source keeps its settings and whether it plays. A looping source plays until Stop; any other ends on the next frame.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[SerializeField]
		private AudioClip _clip;
		[SerializeField]
		private bool _loop;
		[SerializeField]
		private float _volume = 1f;
		[SerializeField]
		private AudioMixerGroup _outputAudioMixerGroup;

		private bool _playing;
		private int _playFrame;

		public AudioClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public bool loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}

		public AudioMixerGroup outputAudioMixerGroup
		{
			get { return _outputAudioMixerGroup; }
			set { _outputAudioMixerGroup = value; }
		}

		public bool isPlaying
		{
			get { return _playing && isActiveAndEnabled && (_loop || Time.frameCount <= _playFrame); }
		}

		public void Play()
		{
			_playing = _clip != null;
			_playFrame = Time.frameCount;
		}

		public void Stop()
		{
			_playing = false;
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			_values[name] = value;
			return true;
		}
	}

	public class AudioMixerGroup : Object
	{
		[SerializeField]
		private AudioMixer _audioMixer;

		/// <summary>The group's mixer (a blank one when content names none).</summary>
		public AudioMixer audioMixer
		{
			get { return _audioMixer ?? (_audioMixer = new AudioMixer()); }
		}
	}

	public class AudioMixerSnapshot : Object
	{
		/// <summary>Unity fades the mixer to this snapshot; nothing is heard here, so nothing changes.</summary>
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
