/*
 * Shows videos in a panel, either bundled clips picked by the NativeClips enum or streams from a
 * direct URL or a YouTube ID. Each play path opens the panel, shows a spinner until the
 * VideoPlayer is prepared, then sizes the render target to the video's aspect ratio and plays.
 * Update rotates the layout when the device turns, but not while the spinner shows. When playback
 * ends, a restart button appears, and for URL sources analytics log start and end. Close stops the
 * player and every pending coroutine.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoUI : MonoBehaviour
{
    [SerializeField]
    private YoutubePlayer youtubePlayer;
    [SerializeField]
    private GameObject loading;
    [SerializeField]
    private Button potraitCloseButton;
    [SerializeField]
    private Button landscapeCloseButton;
    [SerializeField]
    private Sprite wideFrame;
    [SerializeField]
    private Sprite normalFrame;
    [SerializeField]
    private Sprite longFrame;
    [SerializeField]
    private Image frame;
    [SerializeField]
    private GameObject mainPanel;
    [SerializeField]
    private VideoPlayer player;
    [SerializeField]
    private RawImage target;
    [SerializeField]
    private Button restartButton;
    [SerializeField]
    private RectTransform container;
    /// <summary>
    /// Indexed by the int value of NativeClips, so inserting or reordering enum members shifts
    /// which clip plays.
    /// </summary>
    [SerializeField, Tooltip("The order must exactly match the order of Enum NativeClips")]
    private VideoClip[] nativeClips;

    /// <summary>
    /// Set true by the URL and ID coroutines while they wait for preparation, and cleared by
    /// Player_ErrorReceived.
    /// </summary>
    [HideInInspector]
    public bool isVideoStreamLoading;
    [HideInInspector]
    public bool isVideoStreamReady;

    /// <summary>
    /// Current layout; Update compares it to the device orientation so the layout is only rebuilt
    /// on a change.
    /// </summary>
    private Orientation orientation;

    /// <summary>
    /// Filled by SetFrame from the screen's aspect ratio and applied to the container by
    /// SetOrientation.
    /// </summary>
    private Vector2 potraitContainerSize;
    private Vector2 landscapeContainerSize;

    /// <summary>
    /// Set by YoutubeUrlReadyCallback and polled by PlayFromIDCoroutine, which clears it first so a
    /// URL from an earlier load is not reused.
    /// </summary>
    private bool youtubeUrlReady;
    private string youtubeVideoUrl;

    public enum NativeClips
    {
        FirstLaunch,
        FirstLaunchSOLDEREX,
        FirstLaunchCTC,
        RankUpWhite,
        FirstAccessOpx,
        FirstAccessShop,
        FirstAccessLeaderboard,
        RankUpYellow,
        NewBeltGeneric
    }

    public const string YELLOW_BELT_COMPLETE_KEY = "YellowBeltComplete";
    public const string WHITE_BELT_COMPLETE_KEY = "WhiteBeltComplete";
    public const string ORANGE_BELT_COMPLETE_KEY = "OrangeBeltComplete";
    public const string GREEN_BELT_COMPLETE_KEY = "GreenBeltComplete";
    public const string BLUE_BELT_COMPLETE_KEY = "BlueBeltComplete";
    public const string PURPLE_BELT_COMPLETE_KEY = "PurpleBeltComplete";
    public const string BROWN_BELT_COMPLETE_KEY = "BrownBeltComplete";
    public const string BLACK_BELT_COMPLETE_KEY = "BlackBeltComplete";

    public const string CWC_CHANNEL_ID = "YOUR_CHANNEL_ID";
    public const string CWC_PLAYLIST_ID = "YOUR_PLAYLIST_ID";

    private enum Orientation
    {
        potrait,
        landscape
    }
    void Start()
    {
        // Spins the loading icon a full turn every two seconds, forever, at constant speed.
        loading.transform.Find("Icon").DORotate(Vector3.forward * 360, 2, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetRelative().SetEase(Ease.Linear);

        player.errorReceived += Player_ErrorReceived;
        player.loopPointReached += Player_LoopPointReached;
        youtubePlayer.OnYoutubeUrlAreReady.AddListener(YoutubeUrlReadyCallback);

        // Must run before any play call, because SetOrientation reads the container sizes that
        // SetFrame fills.
        SetFrame();
    }

    private void YoutubeUrlReadyCallback()
    {
        youtubeUrlReady = true;
        youtubeVideoUrl = youtubePlayer.videoUrl;
    }

    /// <summary>
    /// Fired when playback reaches the end. Only URL sources, the streams, log a streaming end;
    /// bundled clips do not.
    /// </summary>
    private void Player_LoopPointReached(VideoPlayer source)
    {
        restartButton.gameObject.SetActive(true);

        if (player.source == VideoSource.Url)
        {
            GameManager.instance.analytics.LogStreamingVideoEnd();
        }
    }

    public void OnClickRestart()
    {
        if (player.source == VideoSource.Url)
        {
            GameManager.instance.analytics.LogStreamingVideoStart();
        }

        player.Play();

        restartButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears both flags so outside code sees the stream as neither loading nor ready.
    /// </summary>
    private void Player_ErrorReceived(VideoPlayer source, string message)
    {
        isVideoStreamLoading = false;
        isVideoStreamReady = false;
    }

    public void PlayNative(NativeClips clip)
    {
        OpenVideo();

        StartCoroutine(PlayCoroutine(clip));
    }

    /// <summary>
    /// SetOrientation runs twice. Before preparation, SetTargetSize returns early while
    /// player.texture is null, so the second call after preparation is the one that can size the
    /// target to the clip.
    /// </summary>
    private IEnumerator PlayCoroutine(NativeClips clip)
    {
        SetOrientation(true);

        restartButton.gameObject.SetActive(false);

        player.clip = nativeClips[(int)clip];
        player.source = VideoSource.VideoClip;
        player.Prepare();

        loading.gameObject.SetActive(true);
        target.gameObject.SetActive(false);

        // While the spinner is active, Update skips orientation changes, so the layout stays
        // portrait until the clip is ready.
        yield return new WaitUntil(() => player.isPrepared);

        loading.gameObject.SetActive(false);
        target.gameObject.SetActive(true);

        SetOrientation(true);

        player.Play();
    }

    /// <summary>
    /// Fits the target to the container at the video's aspect ratio. Portrait uses the container
    /// width: a 1920x1080 video (ratio 1.78) in a 1108-wide container becomes 1108x623. Landscape
    /// uses the container height as the target width because the target is then rotated -90
    /// degrees: a container 1505 high gives 1505x847.
    /// </summary>
    private void SetTargetSize(bool isPotrait)
    {
        if (player.texture == null)
        {
            return;
        }

        int height = player.texture.height;
        int width = player.texture.width;

        if (isPotrait)
        {
            float videoRatio = (float)width / (float)height;

            target.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, container.rect.width);
            target.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, container.rect.width / videoRatio);
        }
        else
        {
            float videoRatio = (float)width / (float)height;

            target.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, container.rect.height);
            target.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, container.rect.height / videoRatio);
        }

        target.texture = player.texture;
    }

    /// <summary>
    /// activeInHierarchy is also false when a parent is inactive, so this reports closed in that
    /// case too.
    /// </summary>
    public bool IsClosed()
    {
        return !mainPanel.activeInHierarchy;
    }

    public void PlayFromUrl(string url)
    {
        StartCoroutine(PlayFromURLCoroutine(url));
    }

    public void PlayFromID(string id)
    {
        StartCoroutine(PlayFromIDCoroutine(id));
    }

    /// <summary>
    /// Shows the spinner and hides the target before preparing, marks the stream as loading, and
    /// logs the streaming start only once playback begins.
    /// </summary>
    private IEnumerator PlayFromURLCoroutine(string url)
    {
        loading.SetActive(true);
        restartButton.gameObject.SetActive(false);

        OpenVideo();
        target.gameObject.SetActive(false);

        isVideoStreamLoading = true;
        isVideoStreamReady = false;

        player.url = url;
        player.source = VideoSource.Url;
        player.Prepare();

        SetOrientation(true);

        yield return new WaitUntil(() => player.isPrepared);

        loading.SetActive(false);
        target.gameObject.SetActive(true);

        isVideoStreamLoading = false;
        isVideoStreamReady = true;

        SetOrientation(true);

        isVideoStreamReady = true;
        target.texture = player.texture;

        player.Play();

        GameManager.instance.analytics.LogStreamingVideoStart();
    }

    /// <summary>
    /// Same path as PlayFromURLCoroutine, but it first has YoutubePlayer resolve the ID and waits
    /// for its ready callback. If the panel is closed first, Close's StopAllCoroutines ends these
    /// waits.
    /// </summary>
    private IEnumerator PlayFromIDCoroutine(string id)
    {
        loading.SetActive(true);
        restartButton.gameObject.SetActive(false);

        OpenVideo();
        target.gameObject.SetActive(false);

        isVideoStreamLoading = true;
        isVideoStreamReady = false;

        youtubeUrlReady = false;
        youtubePlayer.LoadYoutubeVideo(id);

        // wait until url is ready
        yield return new WaitUntil(() => youtubeUrlReady);

        player.url = youtubeVideoUrl;
        player.source = VideoSource.Url;
        player.Prepare();

        SetOrientation(true);

        yield return new WaitUntil(() => player.isPrepared);

        loading.SetActive(false);
        target.gameObject.SetActive(true);

        isVideoStreamLoading = false;
        isVideoStreamReady = true;

        SetOrientation(true);

        isVideoStreamReady = true;
        target.texture = player.texture;

        player.Play();

        GameManager.instance.analytics.LogStreamingVideoStart();
    }

    /// <summary>
    /// Paired with SetMusicState(false) in Close.
    /// </summary>
    private void OpenVideo()
    {
        mainPanel.gameObject.SetActive(true);
        AudioManager.instance.SetMusicState(true);
    }

    /// <summary>
    /// Stopping all coroutines keeps a pending wait from later hiding the spinner and starting
    /// playback on a closed panel.
    /// </summary>
    public void Close()
    {
        player.Stop();
        StopAllCoroutines();
        AudioManager.instance.PlaySoundEffect(Constants.Audio.CLICK);
        mainPanel.gameObject.SetActive(false);
        AudioManager.instance.SetMusicState(false);
    }

    /// <summary>
    /// The container is resized before SetTargetSize, since the target size is derived from
    /// container.rect. Landscape turns the target and restart button -90 degrees about the z axis
    /// and shows the landscape close button instead of the portrait one.
    /// </summary>
    private void SetOrientation(bool isPotrait)
    {
        if (isPotrait)
        {
            target.rectTransform.localRotation = Quaternion.identity;

            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, potraitContainerSize.x);
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, potraitContainerSize.y);

            SetTargetSize(true);

            restartButton.transform.rotation = Quaternion.identity;

            potraitCloseButton.gameObject.SetActive(true);
            landscapeCloseButton.gameObject.SetActive(false);

            orientation = Orientation.potrait;
        }
        else
        {
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, landscapeContainerSize.x);
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, landscapeContainerSize.y);

            SetTargetSize(false);

            target.rectTransform.localRotation = Quaternion.Euler(Vector3.forward * -90);

            restartButton.transform.rotation = Quaternion.Euler(Vector3.forward * -90);

            potraitCloseButton.gameObject.SetActive(false);
            landscapeCloseButton.gameObject.SetActive(true);

            orientation = Orientation.landscape;
        }
    }

    /// <summary>
    /// Chooses the frame sprite and both container sizes by width/height ratio: above 0.7 is wide,
    /// above 0.5 normal, otherwise long. For example, 1080x1920 (0.5625) gets the normal frame,
    /// 1080x2340 (0.46) the long one, and 1536x2048 (0.75) the wide one.
    /// </summary>
    private void SetFrame()
    {
        float aspectRatio = (float)Screen.width / (float)Screen.height;

        if (aspectRatio > 0.7f)
        {
            frame.sprite = wideFrame;
            potraitContainerSize = new Vector2(1108, 784);
            landscapeContainerSize = new Vector2(1097, 1505);
        }
        else if (aspectRatio > 0.5)
        {
            frame.sprite = normalFrame;
            potraitContainerSize = new Vector2(974, 784);
            landscapeContainerSize = new Vector2(960, 1560);
        }
        else
        {
            frame.sprite = longFrame;
            potraitContainerSize = new Vector2(877, 784);
            landscapeContainerSize = new Vector2(873, 1550);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only the two landscape and two portrait device states trigger a change; FaceUp, FaceDown
        // and Unknown leave the current layout as it is.
        if (!loading.activeInHierarchy)
        {
            DeviceOrientation deviceOrientation = Input.deviceOrientation;

            if (orientation == Orientation.potrait)
            {
                if (deviceOrientation == DeviceOrientation.LandscapeLeft || deviceOrientation == DeviceOrientation.LandscapeRight)
                {
                    SetOrientation(false);
                }
            }

            if (orientation == Orientation.landscape)
            {
                if (deviceOrientation == DeviceOrientation.Portrait || deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    SetOrientation(true);
                }
            }
        }
    }
}
