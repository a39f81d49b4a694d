/*
 * Plays music and sound effects through pooled emitter objects, and drives an audio mixer's
 * snapshots and exposed volume parameters. Callers must run the GameObject overload of Initialize
 * first, because every later spawn, fade and mute reads the prefabs, the parent and the four
 * snapshots it stores. A play call takes an emitter from a per-kind stack, or clones a prefab up
 * to a shared cap, and tracks it in an active list. Sounds played by id are also tracked in a map
 * that blocks a second sound under the same id. Mute flags are saved through Settings and applied
 * to the mixer at once, while music switches and ducking run as named delayed calls in one process
 * handler.
 */
using System;
using System.Collections.Generic;
using SyneMex.ProcessManagement;
using SyneMex.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace SyneMex.Audio
{
    public static class SoundSystem
    {
        private const string NO_ID = "";

        private const string MUSIC_SETTING = "musicSetting";
        private const string SOUND_SETTING = "soundSetting";
        
        private const string FADE_MUSIC_DELAY_ID = "fadeMusicDelayId";
        private const string FADE_AND_STOP_MUSIC_DELAY_ID = "fadeAndStopMusicDelayId";
        private const string DUCK_MUSIC_DELAY_ID = "duckMusicDelayId";
        private const string UNDUCK_MUSIC_DELAY_ID = "unduckMusicDelayId";

        /// <summary>
        /// Runs the delayed calls, each keyed by one of the id constants above. Every scheduling
        /// site removes its key before adding it, so at most one call per key is pending and the
        /// newest request wins.
        /// </summary>
        private static ProcessHandler _processHandler = new ProcessHandler();

        /// <summary>
        /// Parent of every cloned emitter; it is set only by the GameObject overload of Initialize.
        /// </summary>
        private static GameObject _main;
        /// <summary>
        /// Prefab cloned for music emitters. Its AudioSource's output group also gives the mixer
        /// whose exposed parameters the Silence and InstantVolume helpers set.
        /// </summary>
        private static GameObject _musicAudioSource;
        private static GameObject _soundAudioSource;

        /// <summary>
        /// Idle emitters pushed back by DespawnMusic and DespawnSound; the spawn methods reuse
        /// these before cloning.
        /// </summary>
        private static Stack<Sound> _musicPool = new Stack<Sound>();
        private static Stack<Sound> _soundPool = new Stack<Sound>();

        private static List<Sound> _activeMusic = new List<Sound>();
        private static List<Sound> _activeSounds = new List<Sound>();

        /// <summary>
        /// Maps an id to the emitter currently playing it. Whenever StopSound, StopAllSounds or
        /// DespawnSound drops an entry, the emitter's Id is cleared too, so a stale emitter cannot
        /// later remove a newer entry.
        /// </summary>
        private static Dictionary<string, Sound> _activeSoundMap = new Dictionary<string, Sound>();
        
        private static AudioMixerSnapshot _musicFaded;
        private static AudioMixerSnapshot _musicFullVolume;
        private static AudioMixerSnapshot _sfxFaded;
        private static AudioMixerSnapshot _musicAndSfxFaded;

        /// <summary>
        /// Caps the emitters ever cloned, counted by _poolCount across music and sound together.
        /// With the default 32, once 30 sound emitters exist, only 2 music emitters can still be
        /// created.
        /// </summary>
        public static uint MaxPoolCount = 32;

        public static float MusicFadeTime = 0.25f;
        /// <summary>
        /// Delay before a duck or unduck snapshot transition starts; the transition itself then
        /// takes MusicFadeTime.
        /// </summary>
        public static float MusicDuckDelayTime = 0.1f;

        public static float SfxFadeTime = 0.25f;

        public static float Nigh_Instant = 0.1f;

        /// <summary>
        /// Counts the clones made by both spawn methods; nothing here decrements it, because
        /// despawned emitters go back to a pool.
        /// </summary>
        private static uint _poolCount;


        /// <summary>
        /// Reapplies the saved mute flags. The setters reach the mixer through _musicAudioSource,
        /// so the GameObject overload of Initialize must run first or this throws a
        /// NullReferenceException.
        /// </summary>
        public static void Initialize()
        {
            RestoreSoundSettings();
        }

        public static void RestoreSoundSettings()
        {
            MusicMuted = SyneMex.Utils.Settings.GetBool(MUSIC_SETTING, false);
            SoundMuted = SyneMex.Utils.Settings.GetBool(SOUND_SETTING, false);
        }

        /// <summary>
        /// Stops every emitter and drops both mixer parameters to -80 dB, the mixer's floor,
        /// without changing the saved mute flags.
        /// </summary>
        public static void MuteAllSound()
        {
            StopAllMusic();
            StopAllSounds();
            SilenceMusicAndSfx();
        }

        /// <summary>
        /// Reads from Settings on every access, so it returns the saved value rather than a cached
        /// one. The setter saves first, then sets the mixer at once, picking the variant that keeps
        /// SFX at its own level; for example, muting music while SoundMuted is true silences both
        /// parameters.
        /// </summary>
        public static bool MusicMuted
        {
            get { return SyneMex.Utils.Settings.GetBool(MUSIC_SETTING, false); }
            set
            {
                SyneMex.Utils.Settings.SetBool(MUSIC_SETTING, value);
                SyneMex.Utils.Settings.Save();

                if (value)
                {
                    // muting
                    StopAllMusic();
                    if (SoundMuted)
                        SilenceMusicAndSfx();
                    else
                        SilenceMusicOnly();
                }
                else
                {
                    // unmuting
                    if (SoundMuted)
                        InstantVolumeMusicOnly();
                    else
                        InstantVolumeMusicAndSfx();
                }
            }
        }
        
        /// <summary>
        /// Writes a raw dB value to the exposed VolumeMusic parameter of the music prefab's mixer;
        /// 0 is unity gain and -80 is the floor the mute helpers use.
        /// </summary>
        public static void OverrideMusicVolume ( float vol )
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat( "VolumeMusic", vol );
        }

        /// <summary>
        /// Works like MusicMuted, but for effects. Muting stops all sounds; unmuting brings SFX to
        /// 0 dB and keeps music at -80 dB if MusicMuted is set.
        /// </summary>
        public static bool SoundMuted
        {
            get { return Settings.GetBool(SOUND_SETTING, false); }
            set
            {
                Settings.SetBool(SOUND_SETTING, value);
                Settings.Save();

                if (value)
                {
                    // muting
                    StopAllSounds();
                    if (MusicMuted)
                        SilenceMusicAndSfx();
                    else
                        SilenceSfxOnly();
                }
                else
                {
                    // unmuting
                    if (MusicMuted)
                        InstantVolumeSfxOnly();
                    else
                        InstantVolumeMusicAndSfx();
                }
            }
        }

        /// <summary>
        /// Only stores references and does not apply the mute settings, which the parameterless
        /// Initialize does. It must run before any member that spawns emitters or touches the
        /// mixer.
        /// </summary>
        public static void Initialize(GameObject main, GameObject musicAudioSource, GameObject soundAudioSource, AudioMixerSnapshot musicFaded, AudioMixerSnapshot musicFullVolume, AudioMixerSnapshot sfxFaded, AudioMixerSnapshot musicAndSfxFaded)
        {
            _main = main;

            _musicAudioSource = musicAudioSource;
            _soundAudioSource = soundAudioSource;

            _musicFaded = musicFaded;
            _musicFullVolume = musicFullVolume;
            _sfxFaded = sfxFaded;
            _musicAndSfxFaded = musicAndSfxFaded;
        }

        public static void PlayMusic(AudioClip clip)
        {
            PlayMusic(clip, null, false);
        }

        public static void PlayMusic(AudioClip clip, bool loop)
        {
            PlayMusic(clip, null, loop);
        }

        public static void PlayMusic(AudioClip clip, Action onComplete)
        {
            PlayMusic(clip, onComplete, false);
        }

        /// <summary>
        /// While music is muted the call is dropped, and onComplete does not fire from here. If
        /// music is already active, it fades for MusicFadeTime and then OnFadeMusicComplete swaps
        /// in this clip. A second call inside that window replaces the pending clip: for
        /// PlayMusic(a) then PlayMusic(b) 0.1 s later, only b plays, starting 0.25 s after the
        /// second call.
        /// </summary>
        public static void PlayMusic(AudioClip clip, Action onComplete, bool loop)
        {
            if (!MusicMuted)
            {
                if (_activeMusic.Count > 0)
                {
                    // When SFX is muted, the combined snapshot keeps effects silent while the
                    // music fades.
                    if (SoundMuted)
                        FadeMusicAndSfx();
                    else
                        FadeMusicOnly();

                    _processHandler.RemoveProcess(FADE_MUSIC_DELAY_ID);
                    // The trailing arguments reach OnFadeMusicComplete as paramList in this order
                    // (clip, onComplete, loop), and its casts rely on that order.
                    _processHandler.AddDelayCall(FADE_MUSIC_DELAY_ID, MusicFadeTime, OnFadeMusicComplete, clip, onComplete, loop);
                }
                else
                {
                    // A null emitter, meaning the pool is empty and the cap is reached, leaves the
                    // clip unplayed with no error.
                    Sound emitter = SpawnMusicSource();
                    if (emitter)
                    {
                        _activeMusic.Add(emitter);
                        emitter.Play(clip, onComplete, loop);
                    }
                }
            }
        }

        /// <summary>
        /// Both delays count from now. With the defaults, the duck transition starts at 0.1 s and
        /// StopAllMusic runs at 0.25 s, partway through the 0.25 s fade.
        /// </summary>
        public static void FadeAndStopAllMusic()
        {
            DuckMusicVolume();

            _processHandler.RemoveProcess(FADE_AND_STOP_MUSIC_DELAY_ID);
            _processHandler.AddDelayCall(FADE_AND_STOP_MUSIC_DELAY_ID, MusicFadeTime, StopAllMusic);
        }

        /// <summary>
        /// Calls Stop on each active emitter; this method does not itself remove them from
        /// _activeMusic or push them to the pool.
        /// </summary>
        public static void StopAllMusic()
        {
            foreach (Sound emitter in _activeMusic)
                emitter.Stop();
        }

        public static void PlaySound(AudioClip clip)
        {
            PlaySound(clip, null, false);
        }

        public static void PlaySound(AudioClip clip, bool loop)
        {
            PlaySound(clip, null, loop);
        }

        public static void PlaySound(AudioClip clip, Action onComplete)
        {
            PlaySound(clip, onComplete, false);
        }

        /// <summary>
        /// Unkeyed sounds may overlap freely, because each call takes its own emitter; volume is
        /// passed to the emitter unchanged.
        /// </summary>
        public static void PlaySound(AudioClip clip, Action onComplete, bool loop, float volume = 1f)
        {
            if (!SoundMuted)
            {
                Sound emitter = SpawnSoundSource();
                if (emitter)
                {
                    _activeSounds.Add(emitter);
                    emitter.Play(clip, onComplete, loop, volume);
                }
            }
        }

        public static void PlaySound(string id, AudioClip clip)
        {
            PlaySound(id, clip, null, false);
        }

        public static void PlaySound(string id, AudioClip clip, bool loop, float volume = 1f)
        {
            PlaySound(id, clip, null, loop, volume);
        }

        public static void PlaySound(string id, AudioClip clip, Action onComplete)
        {
            PlaySound(id, clip, onComplete, false);
        }

        public static void PlaySound(string id, AudioClip clip, Action onComplete, bool loop, float volume = 1f)
        {
            // If we're muted or the id is already playing, do nothing
            if (!SoundMuted && !_activeSoundMap.ContainsKey(id))
            {
                Sound emitter = SpawnSoundSource();
                if (emitter)
                {
                    // Id is set on the emitter and in the map together, so DespawnSound can find
                    // and drop the map entry when the emitter comes back.
                    emitter.Id = id;
                    _activeSounds.Add(emitter);
                    _activeSoundMap.Add(id, emitter);
                    emitter.Play(clip, onComplete, loop, volume);
                }
            }
        }

        /// <summary>
        /// An unknown id is ignored. The entry is removed and the Id cleared before Stop, which
        /// frees the id at once. A later DespawnSound of this emitter then cannot remove a newer
        /// sound registered under the same id.
        /// </summary>
        public static void StopSound(string id)
        {
            Sound emitter;

            if (_activeSoundMap.TryGetValue(id, out emitter))
            {
                _activeSoundMap.Remove(id);
                if (emitter != null)
                {
                    emitter.Id = string.Empty;
                    emitter.Stop();
                }
            }
        }

        /// <summary>
        /// Clears each Id before Stop for the same reason as StopSound, then empties the whole map
        /// in one step.
        /// </summary>
        public static void StopAllSounds()
        {
            foreach (Sound emitter in _activeSounds)
            {
                emitter.Id = string.Empty;
                emitter.Stop();
            }

            _activeSoundMap.Clear();
        }

        /// <summary>
        /// Replaces any pending duck. The snapshot transition starts after MusicDuckDelayTime and
        /// lasts MusicFadeTime.
        /// </summary>
        public static void DuckMusicVolume()
        {
            _processHandler.RemoveProcess(DUCK_MUSIC_DELAY_ID);
            if (SoundMuted)
                _processHandler.AddDelayCall(DUCK_MUSIC_DELAY_ID, MusicDuckDelayTime, FadeMusicAndSfx);
            else
                _processHandler.AddDelayCall(DUCK_MUSIC_DELAY_ID, MusicDuckDelayTime, FadeMusicOnly);
        }

        /// <summary>
        /// Uses its own key, separate from the duck key, so a pending duck and a pending unduck can
        /// coexist; with equal delays, whichever was scheduled last fires last.
        /// </summary>
        public static void UnduckMusicVolume()
        {
            _processHandler.RemoveProcess(UNDUCK_MUSIC_DELAY_ID);
            if (SoundMuted)
                _processHandler.AddDelayCall(UNDUCK_MUSIC_DELAY_ID, MusicDuckDelayTime, FullVolumeMusicOnly);
            else
                _processHandler.AddDelayCall(UNDUCK_MUSIC_DELAY_ID, MusicDuckDelayTime, FullVolumeMusicAndSfx);
        }

        /// <summary>
        /// Moves an emitter from the active list to the idle stack, so the next SpawnMusicSource
        /// reuses it before cloning.
        /// </summary>
        public static void DespawnMusic(Sound source)
        {
            _activeMusic.Remove(source);
            _musicPool.Push(source);
        }

        /// <summary>
        /// Also drops the id mapping when the emitter still has an Id; a cleared Id means StopSound
        /// or StopAllSounds already removed it.
        /// </summary>
        public static void DespawnSound(Sound source)
        {
            _activeSounds.Remove(source);
            if (source.Id != string.Empty)
                _activeSoundMap.Remove(source.Id);
            source.Id = string.Empty;
            _soundPool.Push(source);
        }

        /// <summary>
        /// Stops all emitters but leaves the mixer levels and mute flags as they are.
        /// </summary>
        public static void Reset()
        {
            StopAllMusic();
            StopAllSounds();
        }

        /// <summary>
        /// Prefers a pooled emitter. Otherwise it clones the music prefab under _main while the
        /// shared count is below MaxPoolCount, and returns null once the cap is reached. The clone
        /// takes the prefab's name in place of the name Unity gives clones.
        /// </summary>
        private static Sound SpawnMusicSource()
        {
            Sound source = null;

            if (_musicPool.Count > 0)
                source = _musicPool.Pop();

            if (source == null && _poolCount < MaxPoolCount)
            {
                _poolCount++;
                GameObject go = GameObject.Instantiate(_musicAudioSource);
                go.transform.parent = _main.transform;
                go.name = _musicAudioSource.name;
                source = go.GetComponent<Sound>();
                source.Id = string.Empty;
            }

            return source;
        }

        /// <summary>
        /// Works like SpawnMusicSource with the sound prefab and pool, drawing on the same clone
        /// cap.
        /// </summary>
        private static Sound SpawnSoundSource()
        {
            Sound source = null;

            if (_soundPool.Count > 0)
                source = _soundPool.Pop();

            if (source == null && _poolCount < MaxPoolCount)
            {
                _poolCount++;
                GameObject go = GameObject.Instantiate(_soundAudioSource);
                go.transform.parent = _main.transform;
                go.name = _soundAudioSource.name;
                source = go.GetComponent<Sound>();
                source.Id = string.Empty;
            }

            return source;
        }

        private static void FadeMusicOnly()
        {
            _musicFaded.TransitionTo(MusicFadeTime);
        }

        /// <summary>
        /// Sets the parameter straight to -80 dB with no transition, unlike the snapshot-based Fade
        /// helpers, which take a fade time.
        /// </summary>
        private static void SilenceMusicOnly()
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeMusic", -80f);
        }

        private static void FadeSfxOnly()
        {
            _sfxFaded.TransitionTo(SfxFadeTime);
        }

        private static void SilenceSfxOnly()
        {
            GameObject go = _soundAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeSFX", -80f);
        }

        private static void FadeMusicAndSfx()
        {
            _musicAndSfxFaded.TransitionTo(MusicFadeTime);
        }

        private static void SilenceMusicAndSfx()
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeMusic", -80f);
            go = _soundAudioSource;
            src = go.GetComponent<AudioSource>();
            mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeSFX", -80f);
        }

        private static void FullVolumeSfxOnly()
        {
            _musicFaded.TransitionTo(SfxFadeTime);
        }

        /// <summary>
        /// Sets music to -80 dB and SFX to 0 dB, the state used when SFX is unmuted while music
        /// stays muted.
        /// </summary>
        private static void InstantVolumeSfxOnly()
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeMusic", -80f);
            go = _soundAudioSource;
            src = go.GetComponent<AudioSource>();
            mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeSFX", 0f);
        }

        private static void FullVolumeMusicOnly()
        {
            _sfxFaded.TransitionTo(MusicFadeTime);
        }

        private static void InstantVolumeMusicOnly()
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeMusic", 0f);
            go = _soundAudioSource;
            src = go.GetComponent<AudioSource>();
            mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeSFX", -80f);
        }

        private static void FullVolumeMusicAndSfx()
        {
            _musicFullVolume.TransitionTo(MusicFadeTime);
        }

        private static void InstantVolumeMusicAndSfx()
        {
            GameObject go = _musicAudioSource;
            AudioSource src = go.GetComponent<AudioSource>();
            AudioMixerGroup mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeMusic", 0f);
            go = _soundAudioSource;
            src = go.GetComponent<AudioSource>();
            mixGrp = src.outputAudioMixerGroup;
            mixGrp.audioMixer.SetFloat("VolumeSFX", 0f);
        }

        /// <summary>
        /// Runs once the music fade finishes. It rechecks MusicMuted, since music may have been
        /// muted during the fade, and in that case leaves the mute's silence in place. Otherwise it
        /// raises the mixer back up whether or not an emitter could be spawned.
        /// </summary>
        private static void OnFadeMusicComplete(params object[] paramList)
        {
            if (!MusicMuted)
            {
                StopAllMusic();
                Sound emitter = SpawnMusicSource();
                if (emitter)
                {
                    _activeMusic.Add(emitter);
                    emitter.Play((AudioClip)paramList[0], (Action)paramList[1], (bool)paramList[2]);
                }
                if (SoundMuted)
                    FullVolumeMusicOnly();
                else
                    FullVolumeMusicAndSfx();
            }
        }
    }
}
