using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Score and timer state of one run of a mini-game. Each level has a points pool that drains from
/// its max to its min while the level's seconds run out; passing the level adds what is left of
/// the pool to the run score.
/// </summary>
public class MiniGameScoring : MonoBehaviour
{
    [SerializeField] private GameUI gameUI;
    [SerializeField] private PointsPoolData pointsPoolData;
    [SerializeField] private ContinueBitCostData continueBitCostData;

    [HideInInspector] public int level;
    [HideInInspector] public int runScore;
    [HideInInspector] public int pointsInLevel;
    [HideInInspector] public int continueNumber;
    [HideInInspector] public int currentBitCostIndex;
    [HideInInspector] public int xpReward;
    [HideInInspector] public int timeBonus;
    [HideInInspector] public bool isHighscore;
    [HideInInspector] public bool isAdWatched;
    [HideInInspector] public bool isPayToContinue;
    [HideInInspector] public bool isVictoryBonusClaimed;

    /// <summary>
    /// Raised when the countdown reaches zero.
    /// </summary>
    public event Action timerExpired;

    private int secondsRemaining;
    private Vector2 pool;
    private IEnumerator countdown;

    /// <summary>
    /// Starts a new run at level 1, with nothing scored, continued or claimed.
    /// </summary>
    public void Init()
    {
        level = 1;
        runScore = 0;
        pointsInLevel = 0;
        continueNumber = 0;
        currentBitCostIndex = 0;
        xpReward = 0;
        timeBonus = 0;
        secondsRemaining = 0;
        isHighscore = false;
        isAdWatched = false;
        isPayToContinue = false;
        isVictoryBonusClaimed = false;
    }

    /// <summary>
    /// Fills the pool for the current level: pointPoolMinMax is indexed from level 1 (x = min,
    /// y = max) and its last entry is reused past the end.
    /// </summary>
    public void LevelInit()
    {
        Vector2[] pools = pointsPoolData.pointPoolMinMax;
        pool = pools[Math.Min(level, pools.Length) - 1];
        pointsInLevel = (int)pool.y;
        timeBonus = 0;
        gameUI.UpdatePointPool(pointsInLevel, false);
    }

    public void SetSecondsRemaining(int seconds)
    {
        secondsRemaining = seconds;
        gameUI.SetTime(secondsRemaining);
    }

    public int GetSecondsRemaining()
    {
        return secondsRemaining;
    }

    public void StartPoolCountdown()
    {
        StopPoolCountdown();
        gameUI.SetBonusTime(timeBonus.ToString());
        countdown = PoolCountdownCoroutine();
        StartCoroutine(countdown);
    }

    public void StopPoolCountdown()
    {
        if (countdown != null)
        {
            StopCoroutine(countdown);
            countdown = null;
        }
    }

    /// <summary>
    /// Ticks once a second of scaled time, so a pause freezes it. The pool falls in step with the
    /// time left: full at the start, its min at zero.
    /// </summary>
    private IEnumerator PoolCountdownCoroutine()
    {
        int secondsAtStart = secondsRemaining;

        while (secondsRemaining > 0)
        {
            yield return new WaitForSeconds(1);
            secondsRemaining--;
            pointsInLevel = (int)Mathf.Lerp(pool.x, pool.y, (float)secondsRemaining / secondsAtStart);
            gameUI.SetTime(secondsRemaining);
            gameUI.UpdatePointPool(pointsInLevel);
        }

        countdown = null;
        if (timerExpired != null)
        {
            timerExpired();
        }
    }

    /// <summary>
    /// Moves what is left of the level's pool into the run score.
    /// </summary>
    public void ComputeLevelScore()
    {
        runScore += pointsInLevel;
        pointsInLevel = 0;
    }

    /// <summary>
    /// A run is a highscore when it beats the stored highscore of the game being played.
    /// </summary>
    public void ComputeFinalScore()
    {
        isHighscore = runScore > GetHighscore();
    }

    private int GetHighscore()
    {
        PlayerProfile profile = GameManager.instance.playerProfile;

        switch (GameManager.instance.gameType)
        {
            case GameManager.GameType.UnlockTheLock:
                return profile.unlockTheLockHighscore;
            case GameManager.GameType.CloseTheCircuit:
                return profile.closeTheCircuitHighscore;
            default:
                // Memory Tracer keeps no highscore.
                return int.MaxValue;
        }
    }

    /// <summary>
    /// Stores a new highscore in the profile and PlayerPrefs, then reports the run's score to the
    /// leaderboard, which adds it to the player's total.
    /// </summary>
    public void Save()
    {
        PlayerProfile profile = GameManager.instance.playerProfile;

        if (isHighscore)
        {
            if (GameManager.instance.gameType == GameManager.GameType.UnlockTheLock)
            {
                profile.unlockTheLockHighscore = runScore;
                PlayerPrefs.SetInt("unlockTheLockHighscore", runScore);
            }
            else if (GameManager.instance.gameType == GameManager.GameType.CloseTheCircuit)
            {
                profile.closeTheCircuitHighscore = runScore;
                PlayerPrefs.SetInt("closeTheCircuitHighscore", runScore);
            }
        }

        GameManager.instance.socialManager.SetLeaderboardScore(runScore);
    }

    /// <summary>
    /// Sets the player's XP to the given total.
    /// </summary>
    public void SaveXP(int xp)
    {
        GameManager.instance.playerProfile.AddXP(xp - GameManager.instance.playerProfile.xp);
    }

    /// <summary>
    /// Price of the next paid continue; past the end of the list the last price holds.
    /// </summary>
    public int GetBitsCost()
    {
        int[] costs = continueBitCostData.list;
        return costs[Math.Min(currentBitCostIndex, costs.Length - 1)];
    }
}
