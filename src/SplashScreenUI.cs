/*
 * Plays a splash video chosen by screen shape, starts the audio half a second later and loads the
 * MainMenu scene once the clip's length has elapsed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class SplashScreenUI : MonoBehaviour 
{
    [SerializeField] private VideoPlayer player;
    [SerializeField] private VideoClip clipWide;
    [SerializeField] private VideoClip clipNormal;
    [SerializeField] private VideoClip clipLong;
    [SerializeField] private AudioSource audioSource;

    private void Start()
    {
        StartCoroutine(LoadCoroutine());
    }

    private IEnumerator LoadCoroutine()
    {
        // Width over height: 1080x1920 gives 0.5625 and picks clipNormal, 1080x2400 gives 0.45 and
        // picks clipLong, and anything above 0.7 picks clipWide.
        float ratio = (float)Screen.width / (float)Screen.height;
        if (ratio > 0.7f)
        {
            player.clip = clipWide;
        }
        else if (ratio > 0.5f)
        {
            player.clip = clipNormal;
        }
        else
        {
            player.clip = clipLong;
        }
        
        player.Play();

        Invoke("Load", (float)player.clip.length);
        yield return new WaitForSeconds(0.5f);
        audioSource.Play();
    }

    private void Load()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
