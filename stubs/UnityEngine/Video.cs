// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip, VideoSource): nothing is decoded; a
// prepared player holds a blank texture of the video's size and its clock runs on unscaled time.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public sealed class VideoClip : Object
    {
        public double length { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }

        /// <summary>Host helper: a blank clip of the given length in seconds.</summary>
        public static VideoClip Blank(string name, double length, uint width = 1920, uint height = 1080)
        {
            return new VideoClip { name = name, length = length, width = width, height = height };
        }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        /// <summary>Host setting: length in seconds of any stream played from a url.</summary>
        public static float UrlClipLength = 10f;

        static VideoPlayer()
        {
            EngineHost.OnReset += () => UrlClipLength = 10f;
        }

        [field: NonSerialized] public event EventHandler loopPointReached;
        [field: NonSerialized] public event ErrorEventHandler errorReceived;

        public bool isLooping;
        public bool playOnAwake = true;
        VideoSource videoSource;
        VideoClip videoClip;
        string videoUrl = "";
        [NonSerialized] bool prepared, preparing, playing;
        [NonSerialized] int generation;
        [NonSerialized] double position;
        [NonSerialized] Texture frameTexture;

        public VideoSource source
        {
            get { return videoSource; }
            set { Change(ref videoSource, value); }
        }

        public VideoClip clip
        {
            get { return videoClip; }
            set { Change(ref videoClip, value); }
        }

        public string url
        {
            get { return videoUrl; }
            set { Change(ref videoUrl, value ?? ""); }
        }

        public bool isPrepared
        {
            get { return prepared; }
        }

        public bool isPlaying
        {
            get { return playing && prepared; }
        }

        public Texture texture
        {
            get { return frameTexture; }
        }

        public double length
        {
            get
            {
                if (videoSource == VideoSource.VideoClip)
                {
                    return videoClip != null ? videoClip.length : 0.0;
                }
                return prepared ? UrlClipLength : 0.0;
            }
        }

        /// <summary>Prepares on a later frame: then isPrepared and texture, or errorReceived for a url that cannot be played.</summary>
        public void Prepare()
        {
            // Unity also raises prepareCompleted when preparation ends; this stub has no such
            // event, so callers must poll isPrepared.
            if (prepared || preparing)
            {
                return;
            }
            preparing = true;
            int token = ++generation;
            EngineHost.After(0f, () => FinishPrepare(token));
        }

        /// <summary>Plays from the current time, preparing first when needed.</summary>
        public void Play()
        {
            playing = true;
            Prepare();
        }

        /// <summary>Like the engine: stops, rewinds and releases the texture (isPrepared becomes false).</summary>
        public void Stop()
        {
            generation++;
            prepared = preparing = playing = false;
            position = 0.0;
            frameTexture = null;
        }

        void Change<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                Stop();
            }
        }

        void FinishPrepare(int token)
        {
            if (this == null || token != generation)
            {
                return;
            }
            preparing = false;
            string problem = Problem();
            if (problem != null)
            {
                playing = false;
                errorReceived?.Invoke(this, problem);
                return;
            }
            if (videoSource == VideoSource.VideoClip && videoClip == null)
            {
                playing = false;
                return;
            }
            prepared = true;
            // A url always gets a 1920x1080 texture here, whereas Unity sizes it to the stream's
            // real frames.
            frameTexture = videoSource == VideoSource.VideoClip
                ? new RenderTexture((int)videoClip.width, (int)videoClip.height, 0)
                : new RenderTexture(1920, 1080, 0);
        }

        string Problem()
        {
            if (videoSource != VideoSource.Url)
            {
                return null;
            }
            Uri uri;
            if (!Uri.TryCreate(videoUrl, UriKind.Absolute, out uri))
            {
                return "Cannot read file " + videoUrl;
            }
            if (uri.Scheme != Uri.UriSchemeFile && !EngineHost.Online)
            {
                return "Cannot resolve destination host: " + uri.Host;
            }
            return null;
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
            if (!isPlaying)
            {
                return;
            }
            position += Time.unscaledDeltaTime;
            double end = length;
            if (position + 1e-4 < end)
            {
                return;
            }
            position = isLooping && end > 0.0 ? position % end : 0.0;
            playing = isLooping;
            loopPointReached?.Invoke(this);
        }
    }
}
