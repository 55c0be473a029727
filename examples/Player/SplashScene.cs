/*
 * Builds the splash scene. The shared managers are built first. Then one object gets a
 * SplashScreenUI, wired through Set to a VideoPlayer, three blank clips of ClipLength seconds and
 * an AudioSource holding a blank sound of the same length.
 */
using UnityEngine;
using UnityEngine.Video;
using static Player.Build;

namespace Player
{
    /// <summary>The first scene: the managers and the splash clip (wide, normal or long by aspect ratio).</summary>
    public static class SplashScene
    {
        public const float ClipLength = 4f;

        public static void Build()
        {
            Managers.Build();
            GameObject splash = Obj("Splash");
            SplashScreenUI ui = splash.AddComponent<SplashScreenUI>();
            VideoPlayer player = splash.AddComponent<VideoPlayer>();
            Set(ui, "player", player);
            Set(ui, "clipWide", VideoClip.Blank("SplashWide", ClipLength));
            Set(ui, "clipNormal", VideoClip.Blank("SplashNormal", ClipLength));
            Set(ui, "clipLong", VideoClip.Blank("SplashLong", ClipLength));
            AudioSource audio = splash.AddComponent<AudioSource>();
            // Stops the sound from playing by itself when the object wakes.
            audio.playOnAwake = false;
            audio.clip = AudioClip.Blank("SplashSound", ClipLength);
            Set(ui, "audioSource", audio);
        }
    }
}
