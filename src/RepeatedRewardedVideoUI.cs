/*
 * Runs the repeated rewarded-ad flow from the main menu. Opening checks the tutorial lock, whether
 * an ad is loaded and how many rewards remain, then previews the configuration picked by the
 * profile's currentRepeatedRewardedVideosAd. After a watched ad the reward is claimed in one step
 * for bits only, or in two steps, bits then shards, when the configuration has shards. Claiming
 * the last step advances and saves the index; when every configuration is used the scheduler is
 * told to wait, otherwise the next preview opens if another ad is loaded. rewardType and
 * isLastReward carry the claim state between GetRewards and ClaimRewardCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RepeatedRewardedVideoUI : MonoBehaviour {

    [SerializeField]
    private MainMenuUI mainMenuUI;
    [SerializeField]
    private GameObject watchAdGroup, claimRewardGroup;
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Text rewardLabel;
    [SerializeField]
    private Image rewardIcon;
    [SerializeField]
    private Transform bitPreviewIcon;
    [SerializeField]
    private Transform bitShardPreviewIcon;
    [SerializeField]
    private Text rewardValue, rewardTitle;
    [SerializeField]
    private RepeatedRewardedAdData repeatedRewardedAdData;
    [SerializeField]
    private Image startburst;
    [SerializeField]
    private Sprite bitsIcon, shardsIcon;
    private RepeatedRewardedAdData.AdConfiguration adConfig;

    [SerializeField]
    private Image rewardButtonIcon;
    [SerializeField]
    private Text rewardButtonStatus;
    [SerializeField]
    private Scheduler scheduler;

    private bool isLastReward;

    enum RewardType {
        Bits,
        Shards
    }

    private RewardType rewardType;

    void Start() {
        // The scheduler starts out ready only while configurations remain past the saved index.
        scheduler.isRewardReady = GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd < repeatedRewardedAdData.adConfigs.Length;
        scheduler.StartCheck();

        // Starts endless decorative tweens: a steady full spin plus three yoyo pulses on the
        // icons.
        startburst.transform.DORotate(Vector3.forward * 360, 1.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

        rewardIcon.transform .DOScale(Vector3.one * 0.8f, 1).SetLoops(-1, LoopType.Yoyo);
        bitPreviewIcon.transform.DOScale(Vector3.one * 0.8f, 1).SetLoops(-1, LoopType.Yoyo);
        bitShardPreviewIcon.transform.DOScale(Vector3.one * 0.8f, 1).SetLoops(-1, LoopType.Yoyo);
    }
    bool AreRewardsAvailable() {
        return GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd < repeatedRewardedAdData.adConfigs.Length;
    }

    public void SetLock() {
        rewardButtonIcon.transform.Find("Lock").gameObject.SetActive(!GameManager.instance.tutorial.AreRewardsUnlocked());
    }

    /// <summary>
    /// The checks run in order and each failure returns early. Locked rewards show the unlock rank,
    /// a missing ad shows a connection notice, and an exhausted list only plays the error sound.
    /// </summary>
    public void OnClickOpen() {
        SetLock();

        if (!GameManager.instance.tutorial.AreRewardsUnlocked()) {
            UIHelper.instance.SetUnlocksAt(UIHelper.PanelLocation.bottom, Tutorial.OPX_UNLOCK_RANK);

            AudioManager.instance.PlaySoundEffect("Error");

            return;
        }

        if (!GameManager.instance.adManager.IsRewardedVideoLoaded()) {
            UIHelper.instance.Notify("PLEASE RECONNECT AND TRY AGAIN", "NO CONNECTION", delegate () {
                if (GameManager.instance.tutorial.enabled) {
                    GameManager.instance.tutorial.LoadTutorial();
                }
            });

            return;
        }

        if(!AreRewardsAvailable()) {
            AudioManager.instance.PlaySoundEffect("Error");

            return;
        }

        AudioManager.instance.PlaySoundEffect("Click");
        PreviewRewards();
    }

    void PreviewRewards() {
        panel.SetActive(true);

        panel.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1).SetUpdate(true);
        panel.GetComponent<CanvasGroup>().DOFade(0, Constants.Tweening.fadeDuration).From();

        // Indexed by the saved counter. OnClickOpen and ClaimRewardCoroutine both check that it is
        // below adConfigs.Length before this runs.
        adConfig = repeatedRewardedAdData.adConfigs[GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd];

        watchAdGroup.SetActive(true);

        // Zero shards selects the bits-only layout; otherwise the label lists both, for example
        // "100 BITS + 5 CRYSTALS".
        if(adConfig.shardsValue == 0) {
            watchAdGroup.transform.Find("Info/BitsIcon").gameObject.SetActive(true);
            watchAdGroup.transform.Find("Info/BitsShardsIcon").gameObject.SetActive(false);
            watchAdGroup.transform.Find("Info/Quantity").GetComponent<Text>().text = adConfig.bitsValue + " " + "Bits".ToUpper();
        }
        else {
            watchAdGroup.transform.Find("Info/BitsIcon").gameObject.SetActive(false);
            watchAdGroup.transform.Find("Info/BitsShardsIcon").gameObject.SetActive(true);
            watchAdGroup.transform.Find("Info/Quantity").GetComponent<Text>().text = adConfig.bitsValue
                + " "
                + "Bits".ToUpper()
                + " + "
                + adConfig.shardsValue
                + " "
                + "Crystals".ToUpper();
        }

        // Every preview restarts the claim sequence at its bits step.
        isLastReward = false;
        rewardType = RewardType.Bits;
        claimRewardGroup.SetActive(false);
        rewardLabel.text = adConfig.awardLabel.ToUpper();
    }

    public void OnClickClose() {
        AudioManager.instance.PlaySoundEffect("Click");

        Close();
    }

    void Close() {
        panel.SetActive(false);

        if (GameManager.instance.tutorial.enabled) {
            GameManager.instance.tutorial.LoadTutorial();
        }
    }

    public void OnClickWatchAd() {
        // GetRewards and Close are handed to the ad manager as callbacks, and that manager decides
        // which one runs.
        GameManager.instance.adManager.ShowRewardedVideo(GetRewards, Close, AdManager.PLACEMENT_Home);
    }

    /// <summary>
    /// Shows the claim view for the current rewardType. The ad callback calls it for the bits step,
    /// and ClaimRewardCoroutine calls it again for the shards step.
    /// </summary>
    void GetRewards() {
        AudioManager.instance.PlaySoundEffect("Success");

        watchAdGroup.SetActive(false);
        claimRewardGroup.SetActive(true);

        if(rewardType == RewardType.Bits) {
            panel.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1).SetUpdate(true);
            rewardIcon.sprite = bitsIcon;
            rewardTitle.text = "Bits".ToUpper();
            rewardValue.text = adConfig.bitsValue.ToString();
        }
        else if(rewardType == RewardType.Shards) {
            panel.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1).SetUpdate(true);
            rewardIcon.sprite = shardsIcon;
            rewardTitle.text = "Crystals".ToUpper();
            rewardValue.text = adConfig.shardsValue.ToString();
        }
    }

    public void OnClickClaimRewards() {
        AudioManager.instance.PlaySoundEffect("Click");

        StartCoroutine(ClaimRewardCoroutine());
    }

    IEnumerator ClaimRewardCoroutine() {
        if(rewardType == RewardType.Bits) {
            // The animation counts up from the balance before the reward, so it has to start
            // before AddBits changes bits.
            UIHelper.instance.CurrencyAnimation(rewardIcon.transform.position,
                mainMenuUI.bitIconRect.transform.position,
                UIHelper.CurrencyType.bits, 
                GameManager.instance.playerProfile.bits, 
                GameManager.instance.playerProfile.bits + adConfig.bitsValue, 
                mainMenuUI.bits, 0.8f);

            GameManager.instance.playerProfile.AddBits(adConfig.bitsValue);
            // The panel stays hidden while the currency animation plays. It reappears once the
            // input blocker clears and the reward icon has been put away.
            panel.SetActive(false);

            UIHelper.instance.ActivateRewardIcon(UIHelper.CurrencyType.bits);
            yield return new WaitWhile(() => UIHelper.instance.inputBlocker.activeInHierarchy);
            yield return StartCoroutine(UIHelper.instance.DeactivateRewardIconCoroutine());

            panel.SetActive(true);

            // A bits-only configuration ends here; otherwise the shards step follows.
            if(adConfig.shardsValue == 0) {
                isLastReward = true;
            }
        }
        else if(rewardType == RewardType.Shards) {
            UIHelper.instance.CurrencyAnimation(rewardIcon.transform.position,
                mainMenuUI.shardIconRect.transform.position,
                UIHelper.CurrencyType.shards, 
                GameManager.instance.playerProfile.shards, 
                GameManager.instance.playerProfile.shards + adConfig.shardsValue,
                mainMenuUI.shards, 0.8f);

            GameManager.instance.playerProfile.AddShards(adConfig.shardsValue);

            panel.SetActive(false);
            UIHelper.instance.ActivateRewardIcon(UIHelper.CurrencyType.shards);
            yield return new WaitWhile(() => UIHelper.instance.inputBlocker.activeInHierarchy);
            yield return StartCoroutine(UIHelper.instance.DeactivateRewardIconCoroutine());

            panel.SetActive(true);

            isLastReward = true;
        }

        mainMenuUI.UpdateCurrency(true);

        // Take configurations {50 bits, 0 shards} and {100 bits, 5 shards}. The first ad needs one
        // claim and moves the index from 0 to 1. The second needs two claims, bits then shards,
        // and moves the index to 2, which equals Length and triggers Schedule.
        if(isLastReward) {
            GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd++;
            // Uses the same key that PlayerProfile.Load reads, so progress survives a restart.
            PlayerPrefs.SetInt("currentRepeatedRewardedVideoAd", GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd);

            claimRewardGroup.SetActive(false);

            if(GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd >= repeatedRewardedAdData.adConfigs.Length) {
                scheduler.isRewardReady = false;
                scheduler.Schedule();
                Close();
            }
            else {
                if(GameManager.instance.adManager.IsRewardedVideoLoaded()) {
                    PreviewRewards();
                }
                else {
                    Close();
                }
            }
        }
        else {
            // This is the second step of a bits-plus-shards reward: no new ad is shown, only the
            // shards claim view.
            rewardType = RewardType.Shards;
            GetRewards();
        }
    }

    /// <summary>
    /// When rewards are unavailable this only dims the icon. The status text is left for
    /// SetRewardButtonStatus to overwrite with a time.
    /// </summary>
    public void SetRewardsAvailable(bool isAvailable) {
        if(isAvailable) {
            rewardButtonIcon.DOFade(1, 0.5f);
            rewardButtonStatus.text = "FREE REWARD";
        }
        else {
            rewardButtonIcon.DOFade(0.5f, 0.5f);
        }
    }

    public void SetRewardButtonStatus(int mins, int secs) {
        rewardButtonStatus.text = GetFormattedTime(mins, secs);
    }

    /// <summary>
    /// Pads each part to two digits: 5 and 7 give "05:07", and 12 and 30 give "12:30". 100 minutes
    /// or more give three digits.
    /// </summary>
    string GetFormattedTime(int mins, int secs) {
        string formatted = string.Empty;

        if(mins < 10) {
            formatted += "0" + mins;
        }
        else {
            formatted += mins;
        }

        formatted += ":";

        if(secs < 10) {
            formatted += "0" + secs;
        }
        else {
            formatted += secs;
        }

        return formatted;
    }
}
