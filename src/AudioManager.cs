/*
 * Plays the game's sound effects and music from one AudioManager that persists across scenes.
 * Awake keeps the first instance and gives every configured effect its own AudioSource, and later
 * copies destroy themselves. Callers look effects up by name through PlaySoundEffect and
 * StopSoundEffect, whose behaviour depends on each effect's SoundEffectType, while
 * StartLoopStopCoroutine moves through the start, loop and end clips. Update watches
 * Time.timeScale: it stops looped effects that are playing when time nearly stops and replays them
 * when time resumes, and OnSceneLoaded stops any that are still listed. The music source is
 * switched on and off together with the effects by the player's preference, and is tweened between
 * normal and background pitch and volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Newtonsoft.Json.Linq;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Chooses how PlaySoundEffect and StopSoundEffect treat an effect. StartLoopEnd uses clips 0,
    /// 1 and 2 as its start, loop and end. Random picks any clip, and PitchShift raises the pitch
    /// on quick repeats. PlayOnce and Loop just play clips[0], with looping turned on for Loop.
    /// </summary>
    public enum SoundEffectType
    {
        PlayOnce,
        Loop,
        StartLoopEnd,
        Random,
        PitchShift,
    }
    [System.Serializable]
    public class SoundEffect
    {
        public string name;
        public SoundEffectType type;
        public AudioClip[] clips;
        [Range(0.0f, 2.0f)]
        public float volume;
        [Range(0.1f, 3.0f)]
        public float pitch; 
        [HideInInspector]
        public AudioSource source;
        /// <summary>
        /// Time.time of the last PitchShift play. It starts at 0, so a play within the first 1.5
        /// seconds of the game already counts as a repeat and raises the pitch.
        /// </summary>
        [HideInInspector]
        public float lastPitchShiftTime;
    }

    public AudioSource musicSource;
    private const float musicSourceLowPitch = 0.3f;
    private const float musicSourceLowVolume = 0.05f;
    private const float musicSourceNormalVolume = 0.3f;
    private const float musicSourceNormalPitch = 1f;
    /// <summary>
    /// Window in seconds within which a repeated PitchShift play keeps raising the pitch instead of
    /// resetting it.
    /// </summary>
    private const float PITCH_SHIFT_THRESHOLD = 1.5f;
    private const float PITCH_SHIFT = 0.05f;
    
    public static AudioManager instance;

    public SoundEffect[] soundEffects;
    /// <summary>
    /// Set when Time.timeScale drops below 0.1 and cleared when it rises above 0.15. The gap keeps
    /// a value between the two, such as 0.12, from toggling the pause back and forth.
    /// </summary>
    bool isTimescaleStopped;
    /// <summary>
    /// Names of the looped effects that were stopped at the pause, replayed by name when time
    /// resumes.
    /// </summary>
    List<string> SFXToResume;

    void Awake()
    {
        // Only the first instance survives. Later copies destroy themselves immediately, so the
        // persistent object and its sources stay the only ones.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;

            foreach (SoundEffect s in soundEffects)
            {
                // Each effect gets its own AudioSource on this object. Reading clips[0] needs
                // every effect to have at least one clip.
                s.source = gameObject.AddComponent<AudioSource>();
                s.source.clip = s.clips[0];
                s.source.volume = s.volume;
                s.source.pitch = s.pitch;
                
                if (s.type == SoundEffectType.Loop)
                {
                    s.source.loop = true;
                } 
                else
                {
                    s.source.loop = false;
                }
                s.source.playOnAwake = false;
            }
        }
        else
        {
            DestroyImmediate(gameObject);
            return;
        }
    }

    void Start()
    {
        // Reads GameManager.instance, so GameManager and its player profile must be set up before
        // this Start runs.
        SetSoundEffectsActive(GameManager.instance.playerProfile.isAudioEnabled);

        musicSource.volume = musicSourceNormalVolume;
        musicSource.pitch = musicSourceNormalPitch;
    }

    // Update is called once per frame
    void Update()
    {
        // Detect if timescale is stopped
        if (Time.timeScale < 0.1f && !isTimescaleStopped)
        {
            SFXToResume = new List<string>();
            // if timeScale == 0, pause all SFX depending on sound type
            foreach (SoundEffect s in soundEffects)
            {
                if (s.type == SoundEffectType.Loop || s.type == SoundEffectType.StartLoopEnd)
                {
                    if (s.source.isPlaying)
                    {
                        // For StartLoopEnd this plays the end clip rather than cutting the sound
                        // off. A name is remembered only when its source was actually playing.
                        StopSoundEffect(s.name);
                        SFXToResume.Add(s.name);
                    }
                }
            }

            // do not do this second time, this frame forward
            isTimescaleStopped = true;
        }

        // reset when curent timescale is changed from 0
        if (Time.timeScale > 0.15f && isTimescaleStopped)
        {
            if (SFXToResume != null) {
                for (int i = 0; i < SFXToResume.Count; i++)
                {
                    // Replaying restarts StartLoopEnd effects from their start clip rather than
                    // from the loop.
                    PlaySoundEffect(SFXToResume[i]);
                }
            }
            // allow this at first frame at timescale > 0
            isTimescaleStopped = false;
        }
        else if (!isTimescaleStopped)
        {
            // Kept one frame after the resume, for a scene load in that frame; later loads find
            // nothing waiting.
            SFXToResume = null;
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Stops the effects still listed, so a scene loaded while time is stopped, or in the
        // resume frame, does not keep their sounds going. The list itself is left unchanged.
        if (SFXToResume != null) {
            for (int i = 0; i < SFXToResume.Count; i++)
            {
                StopSoundEffect(SFXToResume[i]);
            }
        }
    }

    public void SetAudioPreference(bool isEnabled)
    {
        // Only a real change is stored in the profile, saved to PlayerPrefs and logged. The
        // sources are switched either way.
        if (isEnabled != GameManager.instance.playerProfile.isAudioEnabled)
        {
            GameManager.instance.playerProfile.isAudioEnabled = isEnabled;
            PlayerPrefsX.SetBool("isAudioEnabled", isEnabled);
            GameManager.instance.analytics.LogAudioPreference();
        }

        // If SFX is not enabled, disable SFX
        SetSoundEffectsActive(isEnabled);
    }
    
    public void PlaySoundEffect(string name)
    {
        // Array.Find returns the first effect with a matching name, so with duplicate names only
        // the first one is ever used. The same lookup is repeated in the methods below.
        SoundEffect s = System.Array.Find(soundEffects, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound : " + name + " not found.");
            return;
        }

        if (s.type == SoundEffectType.StartLoopEnd)
        {
            if (!s.source.isPlaying)  // not started yet
            {
                StartCoroutine(StartLoopStopCoroutine(s));
            }
            else //  currently playing or just didnt start?, reset over again
            {
                s.source.Stop();
                StartCoroutine(StartLoopStopCoroutine(s));
            }
        } 
        else if (s.type == SoundEffectType.Random)
        {
            // The int overload of Random.Range excludes its maximum. With three clips, for
            // example, it picks index 0, 1 or 2.
            s.source.clip = s.clips[UnityEngine.Random.Range(0, s.clips.Length)];
            s.source.Play();
        }
        else if (s.type == SoundEffectType.PitchShift)
        {
            // Example: with pitch 1, plays at t=2, 3 and 4 give pitch 1, 1.05 and 1.10. A play at
            // t=6 is 2 seconds after the last one, so it resets to 1.
            if (Time.time >= s.lastPitchShiftTime + PITCH_SHIFT_THRESHOLD) {
                s.source.pitch = s.pitch;
            } else {
                s.source.pitch += PITCH_SHIFT;
            }
            s.lastPitchShiftTime = Time.time;
            s.source.Play();
        }
        else
        {
            s.source.Play();
        }
    }

    /// <summary>
    /// Plays clips[0] once, then switches to clips[1] on loop when the start clip has finished.
    /// StopSoundEffect later checks source.loop to tell that the loop phase has begun.
    /// </summary>
    IEnumerator StartLoopStopCoroutine(SoundEffect s)
    {
        s.source.clip = s.clips[0];
        s.source.loop = false;
        s.source.Play();

        yield return new WaitWhile(() => s.source.isPlaying);
        // A start clip that ends while time is stopped waits for the resume, which starts it over.
        if (isTimescaleStopped) yield break;

        s.source.loop = true;
        s.source.clip = s.clips[1];
        s.source.Play();
    }

    public void StopSoundEffect(string name)
    {
        SoundEffect s = System.Array.Find(soundEffects, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound : " + name + " not found.");
            return;
        }

        // Only in the loop phase is the end clip, clips[2], played in place of the loop. If this
        // is called during the start clip, the warning is logged, nothing stops, and the coroutine
        // still moves on to the loop.
        if (s.type == SoundEffectType.StartLoopEnd)
        {
            if (s.source.loop)
            {
                s.source.clip = s.clips[2];
                s.source.loop = false;
                s.source.Play();
            } 
            else 
            {
                Debug.LogWarning("Failed to Stop SoundEffect");
            }
        }
        else
        {
            s.source.Stop();
        }
    }

    /// <summary>
    /// Returns null with a warning for an unknown name, so callers must check the result.
    /// </summary>
    public AudioSource GetSoundEffectSource(string name)
    {
        SoundEffect s = System.Array.Find(soundEffects, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound : " + name + " not found.");
            return null;
        }
        return s.source;
    }

    /// <summary>
    /// Returns the whole configuration, including its source, or null with a warning for an unknown
    /// name.
    /// </summary>
    public SoundEffect GetSoundEffect(string name)
    {
        SoundEffect s = System.Array.Find(soundEffects, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound : " + name + " not found.");
            return null;
        }
        return s;
    }

    public void SetSoundEffectsActive(bool isActive)
    {
        for (int i = 0; i < soundEffects.Length; i++)
        {
            // A disabled source component does not play. This needs Awake to have created every
            // source first.
            soundEffects[i].source.enabled = isActive;
        }

        musicSource.enabled = isActive;
    }

    public void SetMusicState(bool isBackground)
    {
        float duration = 1f;
        // SetUpdate(true) makes the tweens ignore Time.timeScale, so the music still fades while
        // the game is paused. Example: going to the background takes pitch from 1 to 0.3 and
        // volume from 0.3 to 0.05 over one second.
        if (isBackground)
        {
            musicSource.DOPitch(musicSourceLowPitch, duration).SetUpdate(true);
            musicSource.DOFade(musicSourceLowVolume, duration).SetUpdate(true);
        }
        else
        {
            musicSource.DOPitch(musicSourceNormalPitch, duration).SetUpdate(true);
            musicSource.DOFade(musicSourceNormalVolume, duration).SetUpdate(true);
        }
    }
}
