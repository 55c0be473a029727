// Stand-in for the YoutubePlayer component (LightShaft's Youtube player asset): resolves a video id to its
// watch URL and raises OnYoutubeUrlAreReady on a later frame.
using UnityEngine;
using UnityEngine.Events;

public class YoutubePlayer : MonoBehaviour
{
    public string videoUrl;
    public UnityEvent OnYoutubeUrlAreReady = new UnityEvent();

    public void LoadYoutubeVideo(string id)
    {
        videoUrl = "https://www.youtube.com/watch?v=" + id;
        EngineHost.After(0, () =>
        {
            if (this != null)
            {
                OnYoutubeUrlAreReady.Invoke();
            }
        });
    }
}
