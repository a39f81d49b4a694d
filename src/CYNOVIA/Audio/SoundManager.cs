using CYNOVIA.Controllers;
using CYNOVIA.StateMachine;
using UnityEngine;
using SyneMex.Audio;
using SyneMex.Events;
using SyneMex.AssetLoading;
using RENNOTIA.Foundation.Slot;
using CYNOVIA.AssetBundles;
using CYNOVIA.FTUE;

namespace CYNOVIA.Audio
{
	public static class SoundManager
	{
		public const float SOUND_DELAY = 6.0f;

		private const string COIN_COUNT_UP_ID = "coinCountUpId";
		private const string DIALOG_LOOP_ID = "dialogLoopId";
		private const string AUTOSPINBUILDUP_ID = "autoSpinBuildUpId";

		public const string EVENT_SOUND_ON = "eventSoundOn";
		public const string EVENT_SOUND_OFF = "eventSoundOff";

		public const string COIN_COUNTUP_START = "coinCountUpStart";
		public const string COIN_COUNTUP_END = "coinCountUpEnd";

		private static SGSlotGameInterface _slotGame;

		private static SoundBank _soundBank;
		private static bool _soundBankLoaded;

		private static int _lastMusicIndex = -1;
		
		private static AudioClip _musicToPlay;
		
		private static float _lastCoinFlyup;
		
		// stores the last time a level was loaded
		// this lets 3D sound objects (Slots, power up fountain) delay their sound calls so that they don't clash with a level load transition sound
		// also lets mute all happen post level load and then restore happen pre level load
		private static float _lastLevelLoadTime;

		public static bool MusicMuted
		{
			get
			{
				return SoundSystem.MusicMuted;
			}
			set
			{
				SoundSystem.MusicMuted = value;
				
				// we should play music after unmute
				if (!value && SceneStateMachine.GetCurrentState() == States.LobbyState)
				{
					PlayMusic();
				}
				
				if (_slotGame != null)
				{
					_slotGame.SetMusicVolume(value ? 0 : 100);
					_slotGame.SetAmbientMusicVolume(value ? 0 : 100);
				}
			}
		}

		public static bool SoundMuted
		{
			get
			{
				return SoundSystem.SoundMuted;
			}
			set
			{
				SoundSystem.SoundMuted = value;

				if (_slotGame != null)
				{
					_slotGame.SetAmbientVolume(value ? 0 : 100);
					_slotGame.SetSFXVolume(value ? 0 : 100);
				}
				
				if (value)
				{
					EventManager.TriggerEvent(EVENT_SOUND_OFF);
				}
				else
				{
					EventManager.TriggerEvent(EVENT_SOUND_ON);
				}
			}
		}

		public static void Initialize()
		{
			StopListeners();
			StartListeners();
			SoundSystem.Initialize();
			
			_lastLevelLoadTime = Time.time;
		}

		private static void StartListeners()
		{
			EventManager.StartListening("slotGameInitialized", OnSlotGameInitialized);
			EventManager.StartListening("slotGameDisposed", OnSlotGameDisposed);
			EventManager.StartListening("slotGameAutoSpinBuildUpBegin", OnAutoSpinBuildUpStarted);
			EventManager.StartListening("slotGameAutoSpinBuildUpEnd", OnAutoSpinBuildUpEnded);
			EventManager.StartListening(COIN_COUNTUP_START, OnCoinCountUpStarted);
			EventManager.StartListening(COIN_COUNTUP_END, OnCoinCountUpEnded);
		}

		private static void StopListeners()
		{
			EventManager.StopListening("slotGameInitialized", OnSlotGameInitialized);
			EventManager.StopListening("slotGameDisposed", OnSlotGameDisposed);
			EventManager.StopListening("slotGameAutoSpinBuildUpBegin", OnAutoSpinBuildUpStarted);
			EventManager.StopListening("slotGameAutoSpinBuildUpEnd", OnAutoSpinBuildUpEnded);
			EventManager.StopListening(COIN_COUNTUP_START, OnCoinCountUpStarted);
			EventManager.StopListening(COIN_COUNTUP_END, OnCoinCountUpEnded);
		}
		
		// sometimes 3D sound objects need to be delayed from playing (for instance when game loads heavy scene they may click at the same time)
		public static void MuteAllSoundForLevelLoad()
		{
			_lastLevelLoadTime = Time.time;
			SoundSystem.MuteAllSound();
		}
		
		public static void RestoreSoundSettings()
		{
			_lastLevelLoadTime = Time.time;
			SoundSystem.RestoreSoundSettings();
		}
		
		// determines if 3D sounds should sound. Accounts for if a load is going on, and if were so recent into a new level.
		public static bool Allow3DSound()
		{
			// only want to allow sound if we are not doing any loading, and has been some time after load
			if (PreloaderController.IsLoading() || LoadingController.IsLoading())
			{
				return false;
			}
			
			return (Time.time > _lastLevelLoadTime + SOUND_DELAY);
		}

		/// <summary>
		/// Sets the sound bank to use
		/// </summary>
		/// <param name="bundleName">Name of the bundle holding the sound bank.</param>
		public static void SetSoundBank(string bundleName)
		{
			_soundBankLoaded = false;
			
			AssetBundleManager.LoadClientAssetAsync<SoundBank>(bundleName, "soundBank", OnSoundBankLoaded);
		}

		/// <summary>
		/// Plays the music.
		/// </summary>
		public static void PlayMusic() 
		{
			if (_soundBankLoaded && _soundBank.songs != null && _soundBank.songs.Length > 0)
			{
				_lastMusicIndex++;
				if (_lastMusicIndex >= _soundBank.songs.Length)
				{
					_lastMusicIndex = 0;
				}
				_musicToPlay = _soundBank.songs[_lastMusicIndex];

				if(FTUEManager.CanPlayIntroMusic)
				{
					SoundSystem.PlayMusic(_soundBank.introSong, OnIntroMusicComplete);
				}
				else
				{
					Debug.Log("THE FTUE SAID WE CANNOT PLAY MUSIC NOW");
				}
			}
		}

		public static void PlayMusic(AudioClip clip)
		{
			SoundSystem.PlayMusic(clip);
		}

		/// <summary>
		/// This method is not generally recommended for use, but used by 
		/// specialized situations like slots "accumulate song look" music system
		/// which has a specific start and end song, along with MAIN LOOP song.
		/// </summary>
		public static void PlayMusic(AudioClip clip, AudioClip introClip)
		{
			_musicToPlay = clip;
			SoundSystem.PlayMusic(introClip, OnIntroMusicComplete);
		}

		public static void PlayLoopSound(string loopId, AudioClip clip, float volume=1f)
		{
			SoundSystem.PlaySound(loopId, clip, true, volume);
		}

		public static void StopLoopSound(string loopId)
		{
			SoundSystem.StopSound(loopId);
		}

		public static void PlayDialogueLoop(AudioClip clip)
		{
			SoundSystem.PlaySound(DIALOG_LOOP_ID, clip, true);
		}

		public static void StopDialogueLoop()
		{
			SoundSystem.StopSound(DIALOG_LOOP_ID);
		}

		public static void PlayOverrideMusic(AudioClip clip)
		{
			SoundSystem.PlayMusic(clip, true);
		}

		public static void StopOverrideMusic()
		{
			if(_musicToPlay)
			{
				SoundSystem.PlayMusic(_musicToPlay, true);
			}
		}

		public static void StopAllMusic()
		{
			_musicToPlay = null;
			SoundSystem.FadeAndStopAllMusic();
		}

		public static void PlaySound(AudioClip clip)
		{
			SoundSystem.PlaySound(clip);
		}

		public static void PlaySound(string soundID, AudioClip clip)
		{
			SoundSystem.PlaySound(soundID, clip);
		}

		public static void StopSound(string soundID)
		{
			SoundSystem.StopSound(soundID);
		}
		
		public static void StopAllSound()
		{
			SoundSystem.StopAllSounds();
		}

		public static void PlayFromSoundBank(string soundID)
		{
			if(_soundBankLoaded)
			{
				if (soundID == UISound.COIN_FLYUP)
				{
					if (_lastCoinFlyup != 0 && Time.time - _lastCoinFlyup < 1f) // hard coded 1 second for now, can be adjusted to be a parameter
						return;

					_lastCoinFlyup = Time.time;
				}

				AudioClip clip = _soundBank.GetSoundByKey(soundID);
				if(clip != null)
				{
					SoundSystem.PlaySound(clip);
				}
			}
		}

		public static void DuckMusic()
		{
			SoundSystem.DuckMusicVolume();
		}

		public static void UnDuckMusic()
		{
			SoundSystem.UnduckMusicVolume();
		}

		public static void Reset()
		{
			_soundBankLoaded = false;
			_soundBank = null;
		}
		
		private static void OnSoundBankLoaded(object asset, AssetRequest request)
		{
			_soundBank = (SoundBank)asset;
			_soundBank.BuildIndex();
			_soundBankLoaded = true;
		}

		private static void OnSlotGameInitialized(object[] paramList)
		{
			_slotGame = (SGSlotGameInterface)paramList[0];
			var soundMuted = SoundSystem.SoundMuted;
			_slotGame.SetSFXVolume(soundMuted ? 0 : 100);
			_slotGame.SetAmbientVolume(soundMuted ? 0 : 100);
			var musicMuted = SoundSystem.MusicMuted;
			_slotGame.SetMusicVolume(musicMuted ? 0 : 100);
			_slotGame.SetAmbientMusicVolume(musicMuted ? 0 : 100);
		}

		private static void OnSlotGameDisposed(object[] paramList)
		{
			_slotGame = null;
		}

		private static void OnCoinCountUpStarted()
		{
			if(_soundBankLoaded)
			{
				AudioClip clip = _soundBank.GetSoundByKey(UISound.COIN_UP_START);
				if(clip != null)
				{
					SoundSystem.PlaySound(COIN_COUNT_UP_ID, clip, true);
				}
			}
		}

		private static void OnCoinCountUpEnded()
		{
			SoundSystem.StopSound(COIN_COUNT_UP_ID);
			PlayFromSoundBank(UISound.COIN_UP_END);
		}

		private static void OnAutoSpinBuildUpStarted()
		{
			if(_soundBankLoaded)
			{
				AudioClip clip = _soundBank.GetSoundByKey(UISound.AUTOSPIN_BUILDUP);
				if(clip != null)
				{
					SoundSystem.StopSound(AUTOSPINBUILDUP_ID);
					SoundSystem.PlaySound(AUTOSPINBUILDUP_ID, clip, false);
				}
			}
		}

		private static void OnAutoSpinBuildUpEnded()
		{
			SoundSystem.StopSound(AUTOSPINBUILDUP_ID);
		}
		
		private static void OnIntroMusicComplete()
		{
			States currentState = SceneStateMachine.GetCurrentState();
			if(currentState == States.SlotLoadingState || currentState == States.SlotGameState)
				return;
			
			SoundSystem.PlayMusic(_musicToPlay, true);
		}
	}
}
