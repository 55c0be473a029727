/*
 * Runs the main menu screen. Start fades the canvas in, opens the home tab without sound, fills
 * the rank, XP and currency displays, picks random spin speeds for the rings that Update turns
 * each frame, and sets the clue logos or locks. Each bottom-bar button goes through ClickTab,
 * which checks the unlock rules in IsTabAllowed, hides the previous group and shows the new one.
 * previousActiveGroup and lastTab together remember the open tab between calls. The three clue
 * buttons share one CluesUI panel and differ only in the type passed to it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Distance in UI units that the highlight sits below the selected tab button's anchored
    /// position.
    /// </summary>
    private const float tabHighlightVerticalOffset = 40f;

    [SerializeField] private RepeatedRewardedVideoUI rewardUI;

    [Header("Top Group")]
    [SerializeField] private Text rank;
    [SerializeField] private Text rankTitle;
    [SerializeField] private Image xpFill;
    [SerializeField] public Text bits;
    [SerializeField] public Text shards;
    [SerializeField] private Image leftLogo;
    [SerializeField] private Image rightLogo;
    [SerializeField] private GameObject leftLock;
    [SerializeField] private GameObject rightLock;
    [SerializeField] private GameObject topXpGroup;
    [SerializeField] private GameObject topMaxRank;
    [SerializeField] private GameObject shardsGroup;
    [SerializeField] private GameObject bitsGroup;
    [SerializeField] private IntelUI intelUI;
    public RectTransform bitIconRect;
    public RectTransform shardIconRect;

    [Header("Center Group")]
    [SerializeField] public GameObject shopGroup;
    [SerializeField] private GameObject settings;
    [SerializeField] public GameObject metaGroup;
    [SerializeField] private CluesUI clueGroup;
    [SerializeField] private GameObject leaderboardGroup;
    [SerializeField] public GameObject homePanel;
    [SerializeField] public PlayerProfileUI playerProfileUI;

    [Header("Bottom Group")]
    [SerializeField] private RectTransform tabHighlight;
    [SerializeField] private RectTransform settingsButton;
    [SerializeField] private RectTransform leaderboardButton;
    [SerializeField] private RectTransform homeButton;
    [SerializeField] private RectTransform metaGameButton;
    [SerializeField] private RectTransform shopButton;
    /// <summary>
    /// HomeTabUI of the selected button, assigned alongside previousActiveGroup and unselected when
    /// another tab replaces it.
    /// </summary>
    private HomeTabUI lastTab;

    [Header("Rings")]
    [SerializeField] private Transform[] rings;
    /// <summary>
    /// Rotation speed per ring in degrees per second, index-aligned with rings and filled by
    /// SetRingSpeeds from Start.
    /// </summary>
    private float[] ringSpeeds;

    /// <summary>
    /// Group shown by the last accepted ClickTab; null only until the Start call opens home.
    /// </summary>
    private GameObject previousActiveGroup;

    private void Start()
    {
        // From() makes the tween start at alpha 0 and animate back to the current alpha, so the
        // whole menu fades in.
        GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();

        // Passing false keeps the first display silent; this call also sets previousActiveGroup
        // and lastTab before any button is pressed.
        ClickTab(homePanel, homeButton, false);

        rank.text = GameManager.instance.playerProfile.GetRank().rank.ToString();
        rankTitle.text = GameManager.instance.playerProfile.GetRank().title.ToUpper();

        // A rank equal to ranks.Length counts as the last one: with 10 ranks, rank 10 shows the
        // max-rank badge instead of the XP bar.
        if(GameManager.instance.playerProfile.GetRank().rank == GameManager.instance.playerProfile.ranks.Length)
        {
            topXpGroup.SetActive(false);
            topMaxRank.SetActive(true);
        }
        else
        {
            topXpGroup.SetActive(true);
            topMaxRank.SetActive(false);
            // Emptied first so the bar animates up from 0 to the progress fraction on every Start.
            xpFill.fillAmount = 0;
            xpFill.DOFillAmount(GameManager.instance.playerProfile.GetProgressToNextRank(), Constants.Tweening.fillAmountDuration);
        }

        UpdateCurrency(false);

        SetRingSpeeds();

        UpdateCluesStatus();
    }

    public void UpdateCluesStatus()
    {
        if(!GameManager.instance.tutorial.AreCluesUnlocked())
        {
            leftLogo.gameObject.SetActive(false);
            rightLogo.gameObject.SetActive(false);
            leftLock.SetActive(true);
            rightLock.SetActive(true);
        }
        else
        {
            leftLogo.gameObject.SetActive(true);
            rightLogo.gameObject.SetActive(true);

            // Endless yoyo pulse between full size and 75%, taking 1 s per half cycle on the left
            // and 0.5 s on the right, so the two logos pulse out of step.
            leftLogo.transform.DOScale(Vector3.one * 0.75f, 1).SetLoops(-1, LoopType.Yoyo);
            rightLogo.transform.DOScale(Vector3.one * 0.75f, 0.5f).SetLoops(-1, LoopType.Yoyo);

            leftLock.SetActive(false);
            rightLock.SetActive(false);
        }
    }

    private void SetRingSpeeds()
    {
        ringSpeeds = new float[rings.Length];
        for(int i = 0; i < rings.Length; i++)
        {
            // The int overload returns a whole number from -100 to 99; the sign sets the spin
            // direction.
            ringSpeeds[i] = Random.Range(-100, 100);
        }
    }

    private void Update()
    {
        //ROTATE HOME RINGS
        for(int i = 0; i < rings.Length; i++)
        {
            // Multiplying by deltaTime keeps the speed in degrees per second whatever the frame
            // rate.
            rings[i].Rotate(Vector3.forward * ringSpeeds[i] * Time.deltaTime);
        }
    }

    public void OnClickMetaGame()
    {
        ClickTab(metaGroup, metaGameButton, true);
    }

    public void OnClickLeaderboard()
    {
        ClickTab(leaderboardGroup, leaderboardButton, true);
    }

    public void OnClickSettings()
    {
        ClickTab(settings, settingsButton, true);
    }

    public void OnClickProfile()
    {
        // The profile opens as an overlay outside ClickTab, so the open tab and the highlight stay
        // as they were.
        playerProfileUI.gameObject.SetActive(true);
        AudioManager.instance.PlaySoundEffect("Click");
        playerProfileUI.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();
    }

    public void OnClickShop()
    {
        ClickTab(shopGroup, shopButton, true);
    }

    public void ClickTab(GameObject group, RectTransform button, bool playSoundEffect = true)
    {
        if(intelUI.gameObject.activeInHierarchy)
        {
            intelUI.Close();
        }
        
        // Lock icons and the reward lock are refreshed on every click, rejected ones included, so
        // they reflect progress made since the last click.
        SetTabLocks();
        rewardUI.SetLock();

        // A locked tab plays the error sound and leaves the current tab open; IsTabAllowed has
        // already shown the unlock popup.
        if(!IsTabAllowed(group))
        {
            if (playSoundEffect)
            {
                AudioManager.instance.PlaySoundEffect("Error");
            }
            return;
        }
        else
        {
            if (playSoundEffect)
            {
                AudioManager.instance.PlaySoundEffect("Click");
            }
        }

        // Clicking the tab that is already open still plays the click sound but does not fade it
        // in again.
        if(previousActiveGroup != null && previousActiveGroup == group)
        {
            return;
        }

        if(previousActiveGroup != null)
        {
            previousActiveGroup.SetActive(false);
            // lastTab is always set together with previousActiveGroup, so it is not null here.
            lastTab.Unselect();
        }

        previousActiveGroup = group;
        lastTab = button.GetComponent<HomeTabUI>();
        group.SetActive(true);

        // Killing any running fade and resetting alpha to 1 makes From() run from 0 back to full
        // opacity even if an earlier fade was cut short.
        group.GetComponent<CanvasGroup>().DOKill();
        group.GetComponent<CanvasGroup>().alpha = 1;
        group.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();

        // A button at (200, 0) puts the highlight at (200, -40).
        tabHighlight.anchoredPosition = button.anchoredPosition + (Vector2.down * tabHighlightVerticalOffset);
        // Setting the scale back to one on completion leaves the highlight at its normal size once
        // the punch ends.
        tabHighlight.DOPunchScale(Vector3.one * 1.25f, 0.25f).OnComplete(() => tabHighlight.localScale = Vector3.one);
        button.GetComponent<HomeTabUI>().Select();
    }

    public void SetTabLocks()
    {
        // Each of these three buttons has a child named "Lock"; false stops IsTabAllowed from
        // raising popups while only icons are being updated.
        shopButton.transform.Find("Lock").gameObject.SetActive(!IsTabAllowed(shopGroup, false));
        metaGameButton.transform.Find("Lock").gameObject.SetActive(!IsTabAllowed(metaGroup, false));
        leaderboardButton.transform.Find("Lock").gameObject.SetActive(!IsTabAllowed(leaderboardGroup, false));
    }

    /// <summary>
    /// Only the leaderboard, meta and shop groups can be refused, and any other group is allowed.
    /// The leaderboard asks the tutorial, while meta and shop only check that their PlayerPrefs key
    /// exists, whatever its stored value.
    /// </summary>
    private bool IsTabAllowed(GameObject group, bool showPopup = true)
    {
        if(group == leaderboardGroup)
        {
            if(!GameManager.instance.tutorial.IsLeaderboardUnlocked())
            {
                if(showPopup) 
                {
                    UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.bottom, Tutorial.LEADERBOARD_UNLOCK_RANK);
                }
                return false;
            }
        }
        else if(group == metaGroup)
        {
            if(!PlayerPrefs.HasKey("OpXTutorialComplete"))
            {
                if(showPopup)
                {
                    UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.bottom, Tutorial.OPX_UNLOCK_RANK);
                }
                return false;
            }
        }
        else if(group == shopGroup)
        {
            if(!PlayerPrefs.HasKey("ShopTutorialComplete"))
            {
                if(showPopup)
                {
                    UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.bottom, Tutorial.OPX_UNLOCK_RANK);
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clues stay locked until the tutorial unlocks them; the popup appears at the top, unlike the
    /// tab popups.
    /// </summary>
    public void OnClickChadClues()
    {
        if(!GameManager.instance.tutorial.AreCluesUnlocked())
        {
            UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.top, Tutorial.CLUES_UNLOCK_RANK);
            AudioManager.instance.PlaySoundEffect("Error");
            return;
        }

        AudioManager.instance.PlaySoundEffect("Click");
        clueGroup.gameObject.SetActive(true);
        clueGroup.SetType(CluesUI.Type.chad);
        GameManager.instance.analytics.LogCwcClueVisit();
        clueGroup.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();
    }

    public void OnClickVyClues()
    {
        if(!GameManager.instance.tutorial.AreCluesUnlocked())
        {
            UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.top, Tutorial.CLUES_UNLOCK_RANK);
            AudioManager.instance.PlaySoundEffect("Error");
            return;
        }

        AudioManager.instance.PlaySoundEffect("Click");
        clueGroup.gameObject.SetActive(true);
        clueGroup.SetType(CluesUI.Type.vy);
        GameManager.instance.analytics.LogVyClueVisit();
        clueGroup.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();
    }

    public void OnClickHackerClues()
    {
        if(!GameManager.instance.tutorial.AreCluesUnlocked())
        {
            UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.top, Tutorial.CLUES_UNLOCK_RANK);
            AudioManager.instance.PlaySoundEffect("Error");
            return;
        }

        AudioManager.instance.PlaySoundEffect("Click");
        clueGroup.gameObject.SetActive(true);
        // Unlike the other two clue handlers, this one logs no analytics visit.
        clueGroup.SetType(CluesUI.Type.hacker);
        clueGroup.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();
    }

    public void UpdateCurrency(bool tween = true)
    {
        // "N0" adds group separators and drops decimals, so 12345 shows as "12,345" under an en-US
        // culture.
        shards.text = GameManager.instance.playerProfile.shards.ToString("N0");
        bits.text = GameManager.instance.playerProfile.bits.ToString("N0");
    }

    public void OnClickHome()
    {
        ClickTab(homePanel, homeButton, true);
    }
}
