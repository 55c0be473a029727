/*
 * Runs the on-screen interface for a mini-game run: the in-game score bar, pause, the 3-2-1
 * countdown, the continue offer, the result screen with its XP animation, the rank-up reward
 * popups and the victory-bonus offer. Buttons talk back to the game loop through the public flags
 * hasPlayerResponded, isReviveAccepted and isRetrySelected, and through the onRestart and
 * onContinue events. Run numbers are read from and written to the shared MiniGameScoring, and the
 * player profile is reached through GameManager.instance. On the result screen AddXPCoroutine
 * animates the XP gain and stops at each rank-up until the reward popups set isRewardRecieved.
 * Only then is XP saved and the victory bonus offered, and every branch of that offer calls
 * LogSession. Pause and countdown set Time.timeScale to 0, so the paths that leave those states
 * set it back to 1.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameUI : MonoBehaviour {

    private const string SOLDEREX_CONTINUE_MESSAGE = "Keep going Spy Ninja!";
    private const string CTC_CONTINUE_MESSAGE = "Don't give up now, Spy Ninja!";
    /// <summary>
    /// Seconds the continue timer takes to fill. When the fill completes it calls SkipRevive, so
    /// this is how long the player has to choose a revive.
    /// </summary>
    private const float CONTINUE_WAIT_DURATION = 5f;

    //--------------------------------------------------------------------
    #region SERIALIZEFIELDS

    [SerializeField]
    private MiniGameScoring scoring;

    /// <summary>
    /// Holds two children, "WatchAd" and "PayToContinue", which ActivateContinueGroup looks up by
    /// name and switches on one at a time.
    /// </summary>
    [SerializeField]
    private GameObject continueGroup;

    [SerializeField]
    private GameObject gamePanel;

    [Header("Top Group")]
    [SerializeField]
    private Text pointsInLevel;

    [SerializeField]
    private RectTransform pointsPoolGroup;

    /// <summary>
    /// Gets a horizontal punch in PointsPoolOutro when a level succeeds.
    /// </summary>
    [SerializeField]
    private GameObject scoreBG;

    [SerializeField]
    private Text levelNumber;

    /// <summary>
    /// Shows the run score. PointsPoolOutro counts it up as the level's points are added.
    /// </summary>
    [SerializeField]
    private Text levelScore;

    [SerializeField]
    private Text time;

    /// <summary>
    /// Shown by SetBonusTime and hidden again by BonusTimeCoroutine.
    /// </summary>
    [SerializeField]
    private Text bonusTime;

    #endregion
    #region HIDEINFO
    //--------------------------------------------------------------------

    [HideInInspector]
    public bool isReviveAccepted;

    /// <summary>
    /// Set to true only by Retry, as the answer to the result screen.
    /// </summary>
    [HideInInspector]
    public bool isRetrySelected;

    /// <summary>
    /// Set to false when the continue or result group opens. AcceptRevive, SkipRevive, Retry and
    /// CloseLevelSummary set it to true, which marks the open prompt as answered. isReviveAccepted
    /// or isRetrySelected then tells which answer was given.
    /// </summary>
    [HideInInspector]
    public bool hasPlayerResponded;

    #endregion
    #region SERIALIZEFIELDS


    //--------------------------------------------------------------------

    [SerializeField]
    private RectTransform bitIconRect;

    /// <summary>
    /// Like bitIconRect above, this is where ClaimRewardsCoroutine flies collected currency to,
    /// here for shards.
    /// </summary>
    [SerializeField]
    private RectTransform shardIconRect;

    [Header("Continue Group")]
    [SerializeField]
    private Text continueRunScore;

    [SerializeField]
    private Text continueMessage;

    /// <summary>
    /// Shows the bit price of a paid continue. ActivateContinueGroup fills it in only when the
    /// player can afford the price.
    /// </summary>
    [SerializeField]
    private Text payToContinueCost;

    /// <summary>
    /// Works as a visible timer. It fills from 0 to 1 over CONTINUE_WAIT_DURATION, and each
    /// continue button kills its tween before acting.
    /// </summary>
    [SerializeField]
    private Image continueFill;

    [Header("ResultGroup")]
    [SerializeField]
    private GameObject resultGroup;

    [SerializeField]
    private Text score;

    [SerializeField]
    private Text highscore;

    /// <summary>
    /// Tweened toward the new progress value, so it lags behind xpIncreaseFill and the gap shows
    /// the XP just earned.
    /// </summary>
    [SerializeField]
    private Image xpFill;

    [SerializeField]
    private Text currentRank;

    [SerializeField]
    private Text nextRank;

    /// <summary>
    /// Counts from 0 up to scoring.xpReward. That value grows with every AddXPCoroutine call, so
    /// the label shows the total awarded, not the last gain.
    /// </summary>
    [SerializeField]
    private Text xpAwarded;

    /// <summary>
    /// Its alpha pulses forever from Start. ActivateResultGroup shows it only when
    /// scoring.isHighscore is set.
    /// </summary>
    [SerializeField]
    private CanvasGroup newHighscoreGroup;

    /// <summary>
    /// Jumps straight to the target fill while xpFill tweens toward it.
    /// </summary>
    [SerializeField]
    private Image xpIncreaseFill;

    /// <summary>
    /// maxRank and progressGroup below are shown one at a time: maxRank once the profile's rank
    /// number equals ranks.Length, progressGroup otherwise.
    /// </summary>
    [SerializeField]
    private GameObject maxRank;

    [SerializeField]
    private GameObject progressGroup;

    /// <summary>
    /// Its "MainPanel" child is the victory-bonus offer. DisplayVictoryBonus opens it, and the
    /// click handlers close it.
    /// </summary>
    [SerializeField]
    private GameObject victoryBonusPopup;

    [SerializeField]
    private Sprite victoryBonusBitIcon;

    [SerializeField]
    private Text resultMiniGameTitle;

    #endregion

    /// <summary>
    /// Selects the branch that ClaimRewardsCoroutine runs. bits and shards pay from
    /// ranks[rewardLevel], while bitsVictoryBonus pays victoryBonusValue.
    /// </summary>
    public enum RewardType {
        bits,shards, bitsVictoryBonus
    }

    /// <summary>
    /// True while AddXPCoroutine runs. It blocks the exit and retry buttons and stops a second XP
    /// animation from starting over the first.
    /// </summary>
    private bool xpChangeInProgress;
    /// <summary>
    /// Set by DisplayVictoryBonus, shown by ApplyVictoryBonus and added to the profile by the
    /// bitsVictoryBonus branch of ClaimRewardsCoroutine.
    /// </summary>
    private int victoryBonusValue;

    #region REWARD_POPUP
    //--------------------------------------------------------------------

    [Header("Reward Popup")]

    [SerializeField]
    private GameObject rewardPopup;

    /// <summary>
    /// Spins without end once Start begins its tween.
    /// </summary>
    [SerializeField]
    private Image rewardStarburst;

    /// <summary>
    /// Pulses in scale without end once Start begins its tween.
    /// </summary>
    [SerializeField]
    private Image rewardIcon;

    /// <summary>
    /// Gate for AddXPCoroutine's WaitUntil after each rank-up. DisplayLevelReward clears it, and
    /// ClaimRewardsCoroutine sets it once the last reward of the chain is claimed.
    /// </summary>
    private bool isRewardRecieved;
    /// <summary>
    /// Index into playerProfile.ranks of the rank just reached. It chooses the bit and shard
    /// amounts and icons.
    /// </summary>
    private int rewardLevel;
    /// <summary>
    /// Set when the popup chain has no page left to show. ClaimRewardsCoroutine then closes the
    /// popup and releases the XP animation.
    /// </summary>
    private bool isLastReward;
    private RewardType rewardType;
    /// <summary>
    /// Kept so that SetBonusTime can stop a pending hide before it starts a new one.
    /// </summary>
    private IEnumerator bonusTimeCoroutine;

    #endregion

    #region PAUSE_GROUP
    //--------------------------------------------------------------------

    [Header("Pause Group")]

    [SerializeField]
    private GameObject pauseGroup;

    [SerializeField]
    private Text pauseRunScore;

    #endregion

    #region COUNTDOWN
    //--------------------------------------------------------------------

    [Header("CountDown")]
    [SerializeField]
    private GameObject countdownGroup;

    /// <summary>
    /// Shows 3, 2, 1 during CountDownCoroutine.
    /// </summary>
    [SerializeField]
    private Text countdownTime;

    #endregion

    #region TOP_PANEL
    //-------------------------------------------------------------------------

    [Header("MenuPanel")]
    [SerializeField]
    private GameObject menuPanel;

    [SerializeField]
    private Text menuPanelRank;

    [SerializeField]
    private Text menuPanelRankTitle;

    [SerializeField]
    private Text menuPanelShards;

    [SerializeField]
    private Text menuPanelBits;

    /// <summary>
    /// The XP progress bar in the top panel. UpdateTopPanel sets it, or zeroes it during a rank-up.
    /// </summary>
    [SerializeField]
    private Image menuPanelXpFill;

    [SerializeField]
    private GameObject menuPanelProgressGroup;

    [SerializeField]
    private GameObject menuPanelMaxRank;


    #endregion

    //--------------------------------------------------------------------

    public event Action onRestart;
    /// <summary>
    /// onContinue is raised by UnpauseGame after the time scale is back to 1. onRestart, above, is
    /// raised after the restart confirmation.
    /// </summary>
    public event Action onContinue;

    #region MAIN
    //--------------------------------------------------------------------

    private void Start() {
        // A loop count of -1 repeats forever. Yoyo fades the alpha down to 0 and back up, 0.6 s
        // each way.
        newHighscoreGroup.DOFade(0f, 0.6f).SetLoops(-1, LoopType.Yoyo);
        // FastBeyond360 lets a full 360-degree turn run instead of taking the shortest path, which
        // would be no turn at all. The Incremental loop adds another 360 each 1.5 s, so the spin
        // never snaps back.
        rewardStarburst.transform.DORotate(Vector3.forward * 360, 1.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        // Scales between its current size and 0.8 and back, one second each way.
        rewardIcon.transform.DOScale(Vector3.one * 0.8f, 1f).SetLoops(-1, LoopType.Yoyo);
    }

    #endregion

    //--------------------------------------------------------------------

    private void ShowMenuPanel() {
        menuPanel.SetActive(true);
        // From() makes the fade run from alpha 0 up to the current alpha. SetUpdate(true) runs it
        // on unscaled time, which it needs because PauseGame freezes Time.timeScale right after
        // calling this.
        menuPanel.GetComponent<CanvasGroup>().DOFade(0f, Constants.Tweening.fadeDuration).From().SetUpdate(true);
        UpdateTopPanel(GameManager.instance.playerProfile.GetRankIndex());
    }

    //--------------------------------------------------------------------

    private void UpdateTopPanel(int _index, bool updateXPfill = true) {
        // _index points into playerProfile.ranks. The panel treats the entry whose rank number
        // equals ranks.Length as the top rank, hides the progress bar for it and shows the
        // max-rank marker instead.
        menuPanelRank.text = GameManager.instance.playerProfile.ranks[_index].rank.ToString();
        menuPanelRankTitle.text = GameManager.instance.playerProfile.ranks[_index].title.ToUpper();
        UpdateCurrency();

        if (GameManager.instance.playerProfile.ranks[_index].rank == GameManager.instance.playerProfile.ranks.Length) {
            menuPanelProgressGroup.SetActive(false);
            menuPanelMaxRank.SetActive(true);
        }
        else {
            menuPanelProgressGroup.SetActive(true);
            menuPanelMaxRank.SetActive(false);
            // During a rank-up animation the profile's XP is not saved yet, so reading its
            // progress would show the old rank. The caller passes false to show an empty bar
            // instead.
            if (updateXPfill)
                menuPanelXpFill.fillAmount = GameManager.instance.playerProfile.GetProgressToNextRank();
            else
                menuPanelXpFill.fillAmount = 0f;
        }
    }

    //--------------------------------------------------------------------

    private void UpdateCurrency() {
        // "N0" adds group separators and drops decimals, so 12345 shows as 12,345 in a culture
        // that uses commas.
        menuPanelShards.text = GameManager.instance.playerProfile.shards.ToString("N0");
        menuPanelBits.text = GameManager.instance.playerProfile.bits.ToString("N0");
    }

    //--------------------------------------------------------------------

    private void HideMenuPanel() {
        menuPanel.SetActive(false);
    }


    //--------------------------------------------------------------------

    public void SetBonusTime(string t) {
        // "0" means no bonus was earned, so nothing is shown. A value such as "5" is shown as
        // "+5".
        if (t == "0") {
            return;
        }

        bonusTime.gameObject.SetActive(true);
        bonusTime.text = "+" + t;
        // An earlier bonus's timer is stopped so it cannot hide this one early.
        if (bonusTimeCoroutine != null) StopCoroutine(bonusTimeCoroutine);
        // A new enumerator is stored so a later call can stop this exact hide.
        bonusTimeCoroutine = BonusTimeCoroutine();
        StartCoroutine(bonusTimeCoroutine);
    }

    //--------------------------------------------------------------------

    public void PauseGame() {
        AudioManager.instance.SetMusicState(false);
        AudioManager.instance.PlaySoundEffect("Notification");
        pauseGroup.SetActive(true);
        // This punch runs on unscaled time, so it still plays after the time scale is set to 0
        // below.
        pauseGroup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration).SetUpdate(true);

        // The menu panel may already be up, for example from another overlay, so it is only faded
        // in when hidden.
        if (!menuPanel.activeInHierarchy) {
            ShowMenuPanel();
        }

        pauseRunScore.text = scoring.runScore.ToString();
        // Freezes scaled time. Tweens without SetUpdate(true) and WaitForSeconds waits stop until
        // the time scale is restored.
        Time.timeScale = 0;
    }

    //--------------------------------------------------------------------

    public void UpdatePointPool(int _points, bool tween = true) {
        pointsInLevel.text = _points.ToString("N0");
        // A 0.1 s shake of strength 15 marks each change of the point pool. Passing tween = false
        // sets the number silently.
        if (tween)
            pointsInLevel.transform.DOShakePosition(0.1f, 15f, vibrato: 10, randomness: 90);
    }

    //--------------------------------------------------------------------

    public void PointsPoolOutro(bool isSuccess, bool isRestart) {
        if (isSuccess) {
            scoreBG.transform.DOPunchPosition(Vector2.right * 30, 0.65f, 30);
            // Both counters read scoring.runScore and scoring.pointsInLevel at call time. The run
            // score counts from runScore to runScore + pointsInLevel while the pool counts down to
            // 0, so the points look as if they move across.
            StartCoroutine(UIHelper.instance.CountTo(scoring.runScore, scoring.runScore + scoring.pointsInLevel, levelScore));
            StartCoroutine(UIHelper.instance.CountTo(scoring.pointsInLevel, 0, pointsInLevel));
        }
    }

    //--------------------------------------------------------------------

    public void UnpauseGame() {
        AudioManager.instance.SetMusicState(true);
        AudioManager.instance.PlaySoundEffect("Click");
        pauseGroup.SetActive(false);

        HideMenuPanel();

        // The time scale is restored before onContinue so that listeners resume at normal speed.
        Time.timeScale = 1;

        if (onContinue != null) {
            onContinue();
        }
    }

    //---------------------------------------------------------------

    public void ExitWithWarning() {
        // The confirm delegate resets the time scale before loading the menu. Time.timeScale is
        // global and would otherwise stay at 0 in the next scene.
        UIHelper.instance.Confirm("You will lose all progress! are you sure you want to quit?".ToUpper(), "Quit".ToUpper(), delegate {
            Time.timeScale = 1;
            SceneManager.LoadScene("MainMenu");
        });
    }

    //--------------------------------------------------------------------

    public void OnclickExit() {

        // Leaving while XP is still animating is refused.
        if (xpChangeInProgress)
            return;

        string placement = GameManager.instance.adManager.GetGamePlacement(AdManager.PlacementType.Quit);
        // Exit is passed as both callbacks, so whichever one the ad manager calls, the game
        // returns to the main menu.
        GameManager.instance.adManager.ShowInterstitialIfReady(Exit,Exit, placement);
    }

    private void Exit() {
        AudioManager.instance.PlaySoundEffect("Click");
        Time.timeScale = 1;
        SceneManager.LoadScene("MainMenu");
    }

    //--------------------------------------------------------------------

    public void ActivateContinueGroup() {

        if (!menuPanel.activeInHierarchy) {
            ShowMenuPanel();
        }

        // Clears any earlier answer so the caller waits for a fresh response to this prompt.
        hasPlayerResponded = false;
        continueGroup.SetActive(true);
        continueGroup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);

        continueFill.fillAmount = 0;
        // If the player does nothing, the fill completes after CONTINUE_WAIT_DURATION and
        // SkipRevive runs.
        continueFill.DOFillAmount(1, CONTINUE_WAIT_DURATION).SetEase(Ease.Linear).OnComplete(SkipRevive);

        // The free revive by ad is offered only while no continue has been used (continueNumber 0)
        // and a rewarded video is loaded. Otherwise the player is offered a paid continue in bits,
        // for example when this is the second continue or no ad is ready.
        if (scoring.continueNumber < 1 && GameManager.instance.adManager.IsRewardedVideoLoaded()) {
            continueGroup.transform.Find("WatchAd").gameObject.SetActive(true);
            continueGroup.transform.Find("PayToContinue").gameObject.SetActive(false);
            AudioManager.instance.PlaySoundEffect("Notification");
        }
        else {
            // If the player cannot afford the bit cost, no offer is shown and the revive is
            // skipped at once.
            if (GameManager.instance.playerProfile.bits >= scoring.GetBitsCost()) {
                continueGroup.transform.Find("WatchAd").gameObject.SetActive(false);
                continueGroup.transform.Find("PayToContinue").gameObject.SetActive(true);
                payToContinueCost.text = scoring.GetBitsCost().ToString("N0");
                payToContinueCost.color = GameManager.instance.playerProfile.bits >= scoring.GetBitsCost() ? Color.black : Color.red;
                AudioManager.instance.PlaySoundEffect("Notification");
            }
            else {
                SkipRevive();
            }
        }

    }

    //--------------------------------------------------------------------

    private void AcceptRevive() {
        // Sets the accepted flags and hides the panels. The callers have already killed the fill
        // tween, so the timer cannot call SkipRevive afterwards.
        hasPlayerResponded = true;
        isReviveAccepted = true;
        continueGroup.SetActive(false);
        HideMenuPanel();
    }

    //--------------------------------------------------------------------

    public void OnClickWatchAdToContinue() {
        AudioManager.instance.PlaySoundEffect("Click");
        // The timer is stopped first so it cannot run out and skip the revive while the ad is
        // playing.
        continueFill.DOKill();
        string placement = GameManager.instance.adManager.GetGamePlacement(AdManager.PlacementType.Revive);
        // If the ad completes, the revive is accepted and the ad use is recorded in scoring. If
        // not, SkipRevive runs.
        GameManager.instance.adManager.ShowRewardedVideo(delegate {
            AcceptRevive();
            scoring.isAdWatched = true;
            scoring.continueNumber++;
        },
        SkipRevive, placement);
    }

    //--------------------------------------------------------------------

    public void OnClickVictoryBonus() {
        AudioManager.instance.PlaySoundEffect("Click");
        // On a completed ad the bonus is paid through the reward popup. The other callback just
        // closes the offer, and in both cases LogSession runs once.
        GameManager.instance.adManager.ShowRewardedVideo(delegate {
            ApplyVictoryBonus();
        },
        delegate {
            victoryBonusPopup.transform.Find("MainPanel").gameObject.SetActive(false);
            LogSession();
        }, AdManager.PLACEMENT_VICTORY);
    }

    //--------------------------------------------------------------------

    public void OnClickCloseVictoryBonus() {
        // Declining the bonus still logs the session. A new high score also notifies the rating
        // prompt here, as it does after a claimed bonus.
        victoryBonusPopup.transform.Find("MainPanel").gameObject.SetActive(false);
        LogSession();
        AudioManager.instance.PlaySoundEffect("Click");
        if (scoring.isHighscore)
            UIHelper.instance.rating.AchievedHighscore();
    }

    //--------------------------------------------------------------------

    private void LogSession() {
        // Sends the run's stats to the analytics call for the current game type. Game types other
        // than these two log nothing.
        if (GameManager.instance.gameType == GameManager.GameType.CloseTheCircuit) {
            GameManager.instance.analytics.CtcSession(scoring.level, scoring.runScore, scoring.isPayToContinue, scoring.isAdWatched, scoring.continueNumber, scoring.isVictoryBonusClaimed);
        }
        else if (GameManager.instance.gameType == GameManager.GameType.UnlockTheLock) {
            GameManager.instance.analytics.SolderexSession(scoring.level, scoring.runScore, scoring.isPayToContinue, scoring.isAdWatched, scoring.continueNumber, scoring.isVictoryBonusClaimed);
        }
    }

    //--------------------------------------------------------------------

    private void ApplyVictoryBonus() {
        victoryBonusPopup.transform.Find("MainPanel").gameObject.SetActive(false);

        rewardType = RewardType.bitsVictoryBonus;
        // The victory-bonus ad counter is increased and written to PlayerPrefs so it persists
        // between sessions.
        GameManager.instance.playerProfile.currentVictoryBonusAd++;
        PlayerPrefs.SetInt("currentVictoryBonusAd", GameManager.instance.playerProfile.currentVictoryBonusAd);

        // Reuses the rank-reward popup and opens its ClaimReward page directly, without the
        // LevelUp page.
        rewardPopup.SetActive(true);
        rewardPopup.transform.Find("ClaimReward").gameObject.SetActive(true);
        rewardPopup.transform.Find("LevelUp").gameObject.SetActive(false);

        rewardPopup.transform.Find("ClaimReward/Info/Title").GetComponent<Text>().text = "BITS";
        rewardPopup.transform.Find("ClaimReward/Info/Icon").GetComponent<Image>().sprite = victoryBonusBitIcon;
        rewardPopup.transform.Find("ClaimReward/Info/Value").GetComponent<Text>().text = victoryBonusValue.ToString();

        // The claimed flag is set before LogSession so the logged session records the bonus.
        scoring.isVictoryBonusClaimed = true;
        LogSession();
    }

    //--------------------------------------------------------------------

    public void OnClickPayToContinue() {
        continueFill.DOKill();
        // ConsumeBits answers whether the bits were taken. Only then is the continue counted and
        // the next cost index used. A failed purchase falls back to skipping.
        if (GameManager.instance.playerProfile.ConsumeBits(scoring.GetBitsCost())) {
            AudioManager.instance.PlaySoundEffect("Purchase");
            scoring.isPayToContinue = true;
            scoring.continueNumber++;
            scoring.currentBitCostIndex++;
            AcceptRevive();
        }
        else {
            SkipRevive();
        }
    }

    //--------------------------------------------------------------------

    public void SkipRevive() {
        // Used by the timer's completion, a failed ad, an unaffordable or failed purchase, and the
        // no-offer case. Unlike AcceptRevive it leaves the menu panel up.
        continueFill.DOKill();
        hasPlayerResponded = true;
        isReviveAccepted = false;
        continueGroup.SetActive(false);
    }

    //--------------------------------------------------------------------

    public void ActivateResultGroup() {

        if (!menuPanel.activeInHierarchy) {
            ShowMenuPanel();
        }


        AudioManager.instance.PlaySoundEffect("Notification");
        hasPlayerResponded = false;
        resultGroup.SetActive(true);
        resultGroup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);
        // The title follows the game type: UnlockTheLock gets one title, and every other type gets
        // the other.
        resultMiniGameTitle.text = GameManager.instance.gameType == GameManager.GameType.UnlockTheLock ? "Destroy the Virus".ToUpper() : "Hack Project Zorgo".ToUpper();

        score.text = scoring.runScore.ToString("N0");

        // Only the non-max-rank branch starts AddXPCoroutine, which goes on to DisplayVictoryBonus
        // and LogSession.
        if (GameManager.instance.playerProfile.GetRank().rank == GameManager.instance.playerProfile.ranks.Length) {
            maxRank.SetActive(true);
            progressGroup.SetActive(false);
        }
        else {
            maxRank.SetActive(false);
            progressGroup.SetActive(true);
            currentRank.text = GameManager.instance.playerProfile.GetRank().rank.ToString();
            nextRank.text = (GameManager.instance.playerProfile.GetRank().rank + 1).ToString();
            xpFill.fillAmount = GameManager.instance.playerProfile.GetProgressToNextRank();
            // The XP award is 15% of the run score, truncated. For example, a score of 1,234 gives
            // 185.1, which becomes 185.
            StartCoroutine(AddXPCoroutine((int)(0.15f * scoring.runScore)));
        }

        if (GameManager.instance.gameType == GameManager.GameType.UnlockTheLock) {
            highscore.text = GameManager.instance.playerProfile.unlockTheLockHighscore.ToString("N0");
        }
        else if (GameManager.instance.gameType == GameManager.GameType.CloseTheCircuit) {
            highscore.text = GameManager.instance.playerProfile.closeTheCircuitHighscore.ToString("N0");
        }


        newHighscoreGroup.gameObject.SetActive(scoring.isHighscore);

        // Both the rating prompt and the ad manager are told that a run was finished.
        UIHelper.instance.rating.MadeAttempt();
        GameManager.instance.adManager.MadeAttempt();

        if (scoring.isHighscore)
            AudioManager.instance.PlaySoundEffect("Highscore");
    }

    //-------------------------------------------------------------------------

    public void DEBUG_XP_INCREASE() {
        // Adds exactly the XP still needed to reach the next rank from the profile's saved XP,
        // which forces one rank-up animation.
        int xp = GetXpRequiredForNextRank(GameManager.instance.playerProfile.xp);
        StartCoroutine(AddXPCoroutine(xp));
    }

    //-------------------------------------------------------------------------

    private IEnumerator AddXPCoroutine(int xp) {
        // Seconds each bar fill takes, both for a partial fill and for each full rank step.
        float fillDuration = 1.25f;

        //No XP's Change to if Max Rank is achieved.
        if (GameManager.instance.playerProfile.GetRank().rank == GameManager.instance.playerProfile.ranks.Length)
            yield break;

        // Refuses to run a second animation over one that is still going.
        if (xpChangeInProgress) {
            Debug.LogError("XP Change Already In Progress");
            yield break;
        }
        xpChangeInProgress = true;

        // GetRank gives the first rank whose cumulativeXP threshold is above the XP value, which
        // is the rank being worked toward. The start and end ranks are compared to find how many
        // thresholds this gain crosses.
        int startXp = GameManager.instance.playerProfile.xp;
        RankData startRank = GetRank(startXp);

        int endXp = GameManager.instance.playerProfile.xp + xp;

        RankData endRank = GetRank(endXp);

        // Added to the run total before the label counts, so repeated awards add up.
        scoring.xpReward += xp;

        StartCoroutine(UIHelper.instance.CountTo(0, scoring.xpReward, xpAwarded));

        //If same rank then tween the fill
        if (startRank.rank == endRank.rank) {
            // No threshold is crossed, so the bar simply tweens to the new progress within the
            // same rank.
            xpIncreaseFill.fillAmount = GetProgressToNextRank(endXp);
            xpFill.DOFillAmount(GetProgressToNextRank(endXp), fillDuration);
        }

        //Else go trvel on progress to next rank and consider it an rank up 
        else {
            // Runs once per threshold crossed. With start rank 3 and end rank 5, i takes the
            // values 3 and 4, giving two rank-up popups.
            for (int i = startRank.rank; i < endRank.rank; i++) {

                // The first step continues from the bar's current fill. Later steps start from
                // empty.
                if (i != startRank.rank) {
                    xpFill.fillAmount = 0;
                }
                xpIncreaseFill.fillAmount = 1;
                xpFill.DOFillAmount(1, fillDuration);
                AudioManager.instance.PlaySoundEffect("Counting");
                // A scaled wait, which matches the fill tween running on scaled time.
                yield return new WaitForSeconds(fillDuration);
                AudioManager.instance.StopSoundEffect("Counting");
                currentRank.text = (i + 1).ToString();
                nextRank.text = (i + 2).ToString();

                if (i + 1 == GameManager.instance.playerProfile.ranks.Length) {
                    maxRank.SetActive(true);
                    progressGroup.SetActive(false);
                }

                xpFill.fillAmount = 0;
                xpIncreaseFill.fillAmount = 0f;
                // Passing false keeps the top bar empty, because the saved XP still belongs to the
                // old rank.
                UpdateTopPanel(i,false);

                // Opens the reward chain for ranks[i], which the loop treats as the rank just
                // reached.
                DisplayLevelReward(i, endXp);
                GameManager.instance.analytics.LogRankComplete(i);


                //Wait for player to accept reward
                yield return new WaitUntil(delegate {
                    return isRewardRecieved;
                });

            }

            // After the last rank-up, the bar fills from empty to the progress inside the new
            // rank.
            xpFill.fillAmount = 0;
            xpIncreaseFill.fillAmount = GetProgressToNextRank(endXp);
            xpFill.DOFillAmount(GetProgressToNextRank(endXp), fillDuration);
        }

        // XP is saved only after the animation ends. Until then the profile keeps the starting XP,
        // which is why the helpers here are given explicit XP values.
        scoring.SaveXP(endXp);
        UpdateTopPanel(GameManager.instance.playerProfile.GetRankIndex());

        // The flag is cleared before the bonus offer, so exit and retry work again while the offer
        // is up.
        xpChangeInProgress = false;
        DisplayVictoryBonus(scoring.level);
    }

    //--------------------------------------------------------------------

    private void DisplayVictoryBonus(int _level) {
        int reward = 0;
        // Below level 5, or when no rewarded video is loaded, no bonus is offered. The session is
        // logged here instead, so every result screen logs exactly once, on this path, in
        // ApplyVictoryBonus or when the offer is declined.
        if (_level < 5 || !GameManager.instance.adManager.IsRewardedVideoLoaded()) {
            scoring.isVictoryBonusClaimed = false;
            LogSession();
            return;
        }

        // Bonus tiers by level: 5–9 pays 20, 10–14 pays 26, 15–19 pays 34 and 20–24 pays 44. From
        // 25 on, the pay is 57 plus 10 for each full ten levels past 25. Level 37 gives 57 + 10 ×
        // (12 / 10 = 1) = 67, and level 45 gives 77.
        if (_level < 10) {
            reward = 20;
        }
        else if (_level < 15) {
            reward = 26;
        }
        else if (_level < 20) {
            reward = 34;
        }
        else if (_level < 25) {
            reward = 44;
        }
        else {
            int factor = _level - 25;
            factor = factor / 10;
            reward = 57 + (factor * 10);
        }

        AudioManager.instance.PlaySoundEffect("Notification");
        // This punch runs on unscaled time.
        victoryBonusPopup.transform.Find("MainPanel").DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration).SetUpdate(true);
        victoryBonusPopup.transform.Find("MainPanel").gameObject.SetActive(true);

        victoryBonusPopup.transform.Find("MainPanel/Reward/Info/Value").GetComponent<Text>().text = reward.ToString("N0");
        // Stored so the value paid matches the value shown.
        victoryBonusValue = reward;
    }

    //--------------------------------------------------------------------

    private void DisplayLevelReward(int level, int endXp) {
        // Clearing isRewardRecieved here is what makes AddXPCoroutine's WaitUntil block until this
        // rank's rewards are claimed.
        isLastReward = false;
        AudioManager.instance.PlaySoundEffect("Success");
        isRewardRecieved = false;
        rewardLevel = level;
        rewardPopup.SetActive(true);
        // Fades in from alpha 0.
        rewardPopup.GetComponent<CanvasGroup>().DOFade(0f, Constants.Tweening.fadeDuration).From();
        rewardPopup.transform.Find("LevelUp").gameObject.SetActive(true);
        rewardPopup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration).SetUpdate(true);

        rewardPopup.transform.Find("ClaimReward").gameObject.SetActive(false);
        // The LevelUp page shows the number and title of ranks[level].
        rewardPopup.transform.Find("LevelUp/Info/Rank").GetComponent<Text>().text = GameManager.instance.playerProfile.ranks[level].rank.ToString();
        rewardPopup.transform.Find("LevelUp/Info/Title").GetComponent<Text>().text = GameManager.instance.playerProfile.ranks[level].title.ToUpper();

        DisplayBeltVideo(endXp);

    }

    //--------------------------------------------------------------------

    private void DisplayBeltVideo(int endXp) {
        // Each belt video plays at most once per install. Its PlayerPrefs key is set after the
        // first play, so repeated calls during a multi-rank climb do not replay it. The check uses
        // the rank at endXp, which is the final rank of the gain, not the step just shown.
        if (GameManager.instance.playerProfile.IsWhiteBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("WhiteBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.RankUpWhite);
            PlayerPrefs.SetInt("WhiteBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsYellowBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("YellowBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.RankUpYellow);
            PlayerPrefs.SetInt("YellowBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsOrangeBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("OrangeBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("OrangeBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsGreenBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("GreenBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("GreenBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsBlueBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("BlueBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("BlueBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsPurpleBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("PurpleBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("PurpleBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsBrownBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("BrownBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("BrownBeltComplete", 1);
        }

        if (GameManager.instance.playerProfile.IsBlackBelt(GetRank(endXp).rank) && !PlayerPrefs.HasKey("BlackBeltComplete")) {
            UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.NewBeltGeneric);
            PlayerPrefs.SetInt("BlackBeltComplete", 1);
        }


    }

    //--------------------------------------------------------------------

    public void OnClickCloseLevelUpPopup() {
        // Moves the popup from the LevelUp page to the ClaimReward page, which always starts with
        // the bit reward.
        AudioManager.instance.PlaySoundEffect("Click");
        rewardPopup.transform.Find("LevelUp").gameObject.SetActive(false);
        rewardPopup.transform.Find("ClaimReward").gameObject.SetActive(true);
        DisplayBitReward();
    }

    //--------------------------------------------------------------------

    private void DisplayBitReward() {
        rewardType = RewardType.bits;
        rewardPopup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration).SetUpdate(true);

        // Fills the ClaimReward page from ranks[rewardLevel]: title, icon and bit amount.
        rewardPopup.transform.Find("ClaimReward/Info/Title").GetComponent<Text>().text = "Bits".ToUpper();
        rewardPopup.transform.Find("ClaimReward/Info/Icon").GetComponent<Image>().sprite = GameManager.instance.playerProfile.ranks[rewardLevel].bitIcon;
        rewardPopup.transform.Find("ClaimReward/Info/Value").GetComponent<Text>().text = GameManager.instance.playerProfile.ranks[rewardLevel].bitValue.ToString();
    }

    //--------------------------------------------------------------------

    private void DisplayShardReward() {
        rewardType = RewardType.shards;
        rewardPopup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration).SetUpdate(true);

        // The shard reward is labelled "CRYSTALS" on screen.
        rewardPopup.transform.Find("ClaimReward/Info/Title").GetComponent<Text>().text = "Crystals".ToUpper();
        rewardPopup.transform.Find("ClaimReward/Info/Icon").GetComponent<Image>().sprite = GameManager.instance.playerProfile.ranks[rewardLevel].shardIcon;
        rewardPopup.transform.Find("ClaimReward/Info/Value").GetComponent<Text>().text = GameManager.instance.playerProfile.ranks[rewardLevel].shardValue.ToString();
    }

    //--------------------------------------------------------------------

    public void OnClickClaimReward() {
        AudioManager.instance.PlaySoundEffect("Purchase");
        // Runs as a coroutine because each claim waits for its currency animation to finish.
        StartCoroutine(ClaimRewardsCoroutine());
    }

    //--------------------------------------------------------------------

    private IEnumerator ClaimRewardsCoroutine() {
        RankData rankData = GameManager.instance.playerProfile.ranks[rewardLevel];

        if (rewardType == RewardType.bits) {

            // The old and new bit totals are read before AddBits, so the top panel counter runs
            // from the old balance to the new one over 0.8 s while the icon flies to bitIconRect.
            UIHelper.instance.CurrencyAnimation(rewardPopup.transform.Find("ClaimReward/Info/Icon").transform.position, bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + rankData.bitValue, menuPanelBits, 0.8f);
            GameManager.instance.playerProfile.AddBits(rankData.bitValue);
            // The popup is hidden while the currency flies and reopened afterwards for the next
            // page.
            rewardPopup.SetActive(false);
            UIHelper.instance.ActivateRewardIcon(UIHelper.CurrencyType.bits);

            // Waits until UIHelper's input blocker is no longer active in the hierarchy, then lets
            // the reward icon close.
            yield return new WaitWhile(delegate {
                return UIHelper.instance.inputBlocker.activeInHierarchy;
            });
            yield return StartCoroutine(UIHelper.instance.DeactivateRewardIconCoroutine());

            rewardPopup.SetActive(true);

            // Shards come second, and only for ranks with a positive shard value. Otherwise the
            // bits were the last reward.
            if (rankData.shardValue > 0) {
                DisplayShardReward();
            }
            else {
                isLastReward = true;
            }
        }
        else if (rewardType == RewardType.shards) {
            // The same flow as for bits, using the shard balance, shardIconRect and
            // menuPanelShards.
            UIHelper.instance.CurrencyAnimation(rewardPopup.transform.Find("ClaimReward/Info/Icon").transform.position, shardIconRect.transform.position, UIHelper.CurrencyType.shards, GameManager.instance.playerProfile.shards, GameManager.instance.playerProfile.shards + rankData.shardValue, menuPanelShards, 0.8f);
            GameManager.instance.playerProfile.AddShards(rankData.shardValue);
            rewardPopup.SetActive(false);
            UIHelper.instance.ActivateRewardIcon(UIHelper.CurrencyType.shards);

            yield return new WaitWhile(delegate {
                return UIHelper.instance.inputBlocker.activeInHierarchy;
            });
            yield return StartCoroutine(UIHelper.instance.DeactivateRewardIconCoroutine());

            rewardPopup.SetActive(true);
            isLastReward = true;
        }
        else if (rewardType == RewardType.bitsVictoryBonus) {

            // Pays the stored victoryBonusValue rather than a rank reward.
            UIHelper.instance.CurrencyAnimation(rewardPopup.transform.Find("ClaimReward/Info/Icon").transform.position, bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + victoryBonusValue, menuPanelBits, 0.8f);
            GameManager.instance.playerProfile.AddBits(victoryBonusValue);
            rewardPopup.SetActive(false);
            UIHelper.instance.ActivateRewardIcon(UIHelper.CurrencyType.bits);

            yield return new WaitWhile(delegate {
                return UIHelper.instance.inputBlocker.activeInHierarchy;
            });
            yield return StartCoroutine(UIHelper.instance.DeactivateRewardIconCoroutine());

            rewardPopup.SetActive(true);

            // The victory bonus is always the only page of its chain.
            isLastReward = true;
            if (scoring.isHighscore)
                UIHelper.instance.rating.AchievedHighscore();
        }
        else {
            Debug.LogError("Invalid Reward Type");
        }

        // Closing the popup and setting isRewardRecieved releases AddXPCoroutine's wait for this
        // rank-up.
        if (isLastReward) {
            rewardPopup.SetActive(false);
            isRewardRecieved = true;
        }
    }


    //--------------------------------------------------------------------

    public void OnClickRetry() {
        // A retry is refused while the XP animation runs.
        if (xpChangeInProgress)
            return;

        AudioManager.instance.PlaySoundEffect("Click");
        string placement = GameManager.instance.adManager.GetGamePlacement(AdManager.PlacementType.Restart);
        // Retry is passed as both callbacks, so the retry happens whichever one the ad manager
        // calls.
        GameManager.instance.adManager.ShowInterstitialIfReady(Retry, Retry, placement);
    }

    /// <summary>
    /// Hides the result UI and sets the flags that answer the result screen with a retry.
    /// </summary>
    private void Retry() {
        HideMenuPanel();
        resultGroup.SetActive(false);
        hasPlayerResponded = true;
        isRetrySelected = true;
    }

    //--------------------------------------------------------------------

    public void RestartRun() {
        // Only after confirmation are the panels hidden, the time scale restored and onRestart
        // raised.
        UIHelper.instance.Confirm("You will lose all progress! are you sure you want to restart?".ToUpper(), "Restart".ToUpper(), delegate {
            HideMenuPanel();
            pauseGroup.SetActive(false);
            Time.timeScale = 1;
            if (onRestart != null) {
                onRestart();
            }
        });
    }

    //--------------------------------------------------------------------

    public void SetLevelStats() {
        levelNumber.text = scoring.level.ToString();
        levelScore.text = scoring.runScore.ToString("N0");
    }

    //--------------------------------------------------------------------

    public void SetTime(int t) {
        time.text = "Time : " + t.ToString();
    }

    //--------------------------------------------------------------------

    public void CloseLevelSummary() {
        // Marks the open prompt as answered without changing the revive or retry flags.
        hasPlayerResponded = true;
    }

    //--------------------------------------------------------------------

    public bool IsMenuActive() {
        // True while any of the four overlays is open. The menu panel, reward popup and
        // victory-bonus popup do not count.
        return resultGroup.gameObject.activeInHierarchy || continueGroup.gameObject.activeInHierarchy || countdownGroup.activeInHierarchy || pauseGroup.gameObject.activeInHierarchy;
    }

    //--------------------------------------------------------------------

    public IEnumerator CountDownCoroutine() {
        // Scaled time is frozen during the countdown, so the waits use real time. Three ticks of
        // 0.6 s take 1.8 s in total.
        Time.timeScale = 0;
        float interval = 0.6f;

        countdownGroup.SetActive(true);

        for (int i = 3; i > 0; i--) {
            countdownTime.text = i.ToString();
            AudioManager.instance.PlaySoundEffect("Countdown");
            yield return new WaitForSecondsRealtime(interval);
        }

        countdownGroup.SetActive(false);
        // The time scale goes back to 1 as soon as the countdown ends.
        Time.timeScale = 1;
    }

    //--------------------------------------------------------------------

    private IEnumerator BonusTimeCoroutine() {
        // A scaled wait, so the label's 2.5 s display pauses while the game is paused.
        yield return new WaitForSeconds(2.5f);
        bonusTime.gameObject.SetActive(false);
    }

    //--------------------------------------------------------------------

    public void SetGamepanel(bool isActive) {
        gamePanel.SetActive(isActive);
    }

    //--------------------------------------------------------------------

    private RankData GetRank(int xp) { 
        // Returns the first rank whose cumulativeXP is above xp. With thresholds 100, 250 and 450,
        // xp 0 gives ranks[0], xp 100 gives ranks[1] because 100 is not above 100, and xp 460
        // falls through to the last rank.
        for (int i = 0; i < GameManager.instance.playerProfile.ranks.Length; i++) {
            if (GameManager.instance.playerProfile.ranks[i].cumulativeXP > xp) {
                return GameManager.instance.playerProfile.ranks[i];
            }
        }

        return GameManager.instance.playerProfile.ranks[GameManager.instance.playerProfile.ranks.Length - 1];
    }

    //--------------------------------------------------------------------

    public float GetProgressToNextRank(int xp) {
        // Returns the fraction between the previous threshold (0 for the first rank) and the next
        // one. With thresholds 100 and 250, xp 175 gives (175 − 100) / 150 = 0.5.
        int _prev = 0;

        for (int i = 0; i < GameManager.instance.playerProfile.ranks.Length; i++) {
            if (GameManager.instance.playerProfile.ranks[i].cumulativeXP > xp) {
                int start = _prev;
                int end = GameManager.instance.playerProfile.ranks[i].cumulativeXP;
                return Mathf.InverseLerp(start, end, xp);
            }
            _prev = GameManager.instance.playerProfile.ranks[i].cumulativeXP;
        }

        // Reached when xp is at or past the last threshold.
        return -1; //Error

    }

    //--------------------------------------------------------------------

    public int GetXpRequiredForNextRank(int xp) {
        // Returns how far xp is below the next threshold. With a next threshold of 250, xp 175
        // gives 75. It returns -1 past the last threshold.
        for (int i = 0; i < GameManager.instance.playerProfile.ranks.Length; i++) {
            if (GameManager.instance.playerProfile.ranks[i].cumulativeXP > xp) {
                int end = GameManager.instance.playerProfile.ranks[i].cumulativeXP;
                return end - xp;
            }
        }

        return -1; //Error

    }

}
