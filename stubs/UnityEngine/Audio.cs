// Stand-in for Unity's UnityEngine.AudioSource and AudioClip: silent playback on a clock that runs on
// unscaled time (times pitch), so isPlaying lasts as long as the clip unless it loops.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>Host helper: a silent clip of the given length in seconds.</summary>
        public static AudioClip Blank(string name, float length)
        {
            return new AudioClip { name = name, length = length };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float position;

        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>Starts the clip from the beginning; a disabled source or an inactive object does nothing.</summary>
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            position = 0f;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (!playing)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            position += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (position + 1e-4f < clip.length)
            {
                return;
            }
            if (loop && clip.length > 0f)
            {
                position = Mathf.Max(0f, position - clip.length);
            }
            else
            {
                Stop();
            }
        }
    }
}
