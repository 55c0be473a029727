/*
 * Fills a scrolling panel, shown in place of the home UI, with video links from a playlist JSON
 * response. GetEntries parses that response, fetching it only when GameManager holds no cached
 * copy, and sets statusMsg for the failure and empty cases. LoadCoroutine then types out that
 * message or builds one prefab row per entry. Each row loads its thumbnail separately and plays
 * its video when clicked. Close stops loading, destroys the rows and restores the home UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UTNotifications;
using DG.Tweening;

public class IntelUI : MonoBehaviour
{
    const string LOADING_TEXT = "System Initializing";
    const string FAILED_TO_LOAD_TEXT = "FAILED TO LOAD INTEL LINKS. CHECK INTERNET CONNECTION.";
    const string NO_LINKS = "STAY TUNED, WE WILL BE POSTING LINKS SOON.";

    /// <summary>
    /// Plain serializable data for one row; thumbnail starts as the default sprite, and the image
    /// at thumbnailURL replaces it later.
    /// </summary>
    [System.Serializable]
    public class IntelEntry
    {
        public Sprite thumbnail;
        public string videoTitle;
        public string videoDescription;
        public string videoURL;
        public string videoID;
        public string thumbnailURL;
    }

    /// <summary>
    /// GetEntries assigns it on each of its paths before LoadCoroutine reads it.
    /// </summary>
    string statusMsg;
    [SerializeField] private Text errorMessage;
    [SerializeField] private ScrollRect scrollrect;
    [SerializeField] private GameObject content;
    [SerializeField] private GameObject intelEntryPrefab;
    [SerializeField] private Sprite defaultThumbnail;

    List<IntelEntry> intelEntries;

    [SerializeField] private HomeUI homeUI;

    public void OpenIntel()
    {
        homeUI.gameObject.SetActive(false);
        gameObject.SetActive(true);
        transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1);
        // The panel is activated first because StartCoroutine does not run on an inactive object.
        StartCoroutine(LoadCoroutine());

        GameManager.instance.analytics.LogIntelLinksVisit();
    }

    IEnumerator LoadCoroutine()
    {
        gameObject.SetActive(true);

        scrollrect.gameObject.SetActive(false);
        errorMessage.gameObject.SetActive(true);
        errorMessage.text = string.Empty;

        // Typing time scales with length, so each character takes about textDuration.
        errorMessage.DOText(LOADING_TEXT.ToUpper(), Constants.Tweening.textDuration * LOADING_TEXT.Length);

        yield return StartCoroutine(GetEntries());

        if (!gameObject.activeSelf) //closed during loading
            yield break;

        // An empty list covers no network, a failed request and a playlist with no items;
        // statusMsg tells them apart.
        if (intelEntries.Count == 0)
        {
            errorMessage.DOText(statusMsg.ToUpper(), Constants.Tweening.textDuration * statusMsg.Length);
            yield break;
        }

        errorMessage.gameObject.SetActive(false);
        scrollrect.gameObject.SetActive(true);

        for (int i = 0; i < intelEntries.Count; i++)
        {
            var intelEntryGO = GameObject.Instantiate(intelEntryPrefab, content.transform);
            intelEntryGO.transform.Find("Thumbnail").GetComponent<Image>().sprite = intelEntries[i].thumbnail;
            intelEntryGO.transform.Find("Title").GetComponent<Text>().text = intelEntries[i].videoTitle.ToUpper();
            intelEntryGO.transform.Find("Description").GetComponent<Text>().text = intelEntries[i].videoDescription.ToUpper();

            // Copied per iteration because a lambda capturing i would see the loop's final value
            // when clicked, indexing past the list.
            var videoID = intelEntries[i].videoID;
            intelEntryGO.GetComponent<Button>().onClick.AddListener(() => ClickIntelEntry(videoID));

            // Rows appear with the default thumbnail at once; each image is swapped in when its
            // own download finishes.
            StartCoroutine(LoadThumbnailCoroutine(intelEntryGO.transform.Find("Thumbnail").GetComponent<Image>(), intelEntries[i].thumbnailURL));
        }
    }

    IEnumerator GetEntries()
    {
        // Reset on every call, so a failed load leaves the list empty, which LoadCoroutine treats
        // as no entries.
        intelEntries = new List<IntelEntry>();
       
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            statusMsg = FAILED_TO_LOAD_TEXT;
            yield break;
        }

        // A non-empty cached response skips the request; only a successful fetch is stored, so a
        // failure retries on the next open.
        var formattedResponse = GameManager.instance.youtubeDataAPIResponse;

        if(string.IsNullOrEmpty(GameManager.instance.youtubeDataAPIResponse))
        {
            string url = "https://www.googleapis.com/youtube/v3/playlistItems?part=snippet&maxResults=4&playlistId=YOUR_PLAYLIST_ID&key=YOUR_YOUTUBE_API_KEY";

            using (WWW www = new WWW(url))
            {
                yield return www;

                if (www.error != null)
                {
                    print("API Failure : " + www.text);
                    statusMsg = FAILED_TO_LOAD_TEXT;
                    yield break;
                }

                formattedResponse = www.text;

                GameManager.instance.youtubeDataAPIResponse = www.text;
            }
        }

        // Set before parsing, for a fresh or a cached response, so that a successful response with
        // no items reports that nothing is posted yet.
        statusMsg = NO_LINKS;
        JSONNode data = JSON.Parse(formattedResponse);

        // Reads snippet fields from each element of items; the request asks for at most four
        // (maxResults=4).
        for (int i = 0; i < data["items"].AsArray.Count; i++)
        {
            var intelEntry = new IntelEntry();
            intelEntry.thumbnail = defaultThumbnail;
            intelEntry.thumbnailURL = data["items"][i]["snippet"]["thumbnails"]["default"]["url"].Value;
            intelEntry.videoTitle = data["items"][i]["snippet"]["title"].Value;
            intelEntry.videoDescription = data["items"][i]["snippet"]["description"].Value;
            intelEntry.videoID = data["items"][i]["snippet"]["resourceId"]["videoId"].Value;
            intelEntries.Add(intelEntry);
        }
    }

    IEnumerator LoadThumbnailCoroutine(Image thumbnail, string url)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;

            if (www.error != null)
            {
                yield break;
            }
            else
            {
                // Each read of www.texture makes a new texture, so it is read once.
                Texture2D texture = www.texture;
                // The pivot (0,0) is the sprite's lower-left corner, and the rect covers the whole
                // texture.
                thumbnail.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            }
        }
    }

    public void Close()
    {
        // Stopping coroutines first keeps pending thumbnail downloads from writing into rows
        // destroyed below.
        StopAllCoroutines();
        AudioManager.instance.PlaySoundEffect("Click");
        gameObject.SetActive(false);

        // Passing true includes inactive children, and the result also holds content itself, which
        // is skipped so only rows are destroyed.
        var contents = content.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < contents.Length; i++)
        {
            if (contents[i] != content.transform)
            {
                Destroy(contents[i].gameObject);
            }
        }

        homeUI.gameObject.SetActive(true);
    }

    public void OnClickClose()
    {
        AudioManager.instance.PlaySoundEffect("Click");
        Close();
    }

    void ClickIntelEntry(string id)
    {
        AudioManager.instance.PlaySoundEffect("Click");
        UIHelper.instance.videoUI.PlayFromID(id);
    }
}
