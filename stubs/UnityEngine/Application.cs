// Stand-in for Unity's Application, Debug, Time and Screen: simulated time, console logging, host-set reachability and screen size.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ReachableViaCarrierDataNetwork is not defined, so an online host always reads as a
    /// local area network.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        /// <summary>
        /// Always Android here.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;

        public static NetworkReachability internetReachability =>
            EngineHost.Online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message ?? "Null");
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            string trace = e.StackTrace ?? "";
            int nl = trace.IndexOf('\n');
            // Only the top stack frame is printed, where Unity logs the whole trace.
            LogError(e.GetType().Name + ": " + e.Message + (trace.Length > 0 ? Environment.NewLine + (nl < 0 ? trace : trace.Substring(0, nl)).TrimEnd() : ""));
        }
    }

    public static class Time
    {
        static float scale = 1f;

        internal static double clock, unscaledClock, fixedClock;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)clock;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            unscaledClock += dt;
            clock += deltaTime;
        }

        internal static void Clear()
        {
            scale = 1f;
            deltaTime = unscaledDeltaTime = 0f;
            clock = unscaledClock = fixedClock = 0.0;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// 1080 by 1920 unless the host sets them, rather than the device's real screen size.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }
}
