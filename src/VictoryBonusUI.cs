/*
 * Runs the victory bonus screen's looping animations and resets the victory bonus ad counter once
 * a saved reset time has passed, then schedules the next reset 24 hours later. Start loads the
 * saved time before checking it, and the time is stored as a DateTime string under a private
 * preference key.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class VictoryBonusUI : MonoBehaviour
{
    [SerializeField]
    private Transform victoryBonusStarburst;
    [SerializeField]
    private Transform rewardIcon;

    private string resetTime;

    public const int RESET_LIMIT = 4;
    private const int RESET_AFTER_HOURS = 24;
    private const string KEY = "victoryBonusKey";

    void Start()
    {
        victoryBonusStarburst.transform.DORotate(Vector3.forward * 360, 1.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        rewardIcon.DOScale(Vector3.one * 0.8f, 1).SetLoops(-1, LoopType.Yoyo);
        Load();
        Check();
    }

    private void Load()
    {
        // A missing or unparseable value falls back to one day ago, so Check treats it as expired
        // and resets at once. The fallback is only held in memory; Schedule is what saves a time.
        resetTime = PlayerPrefs.GetString(KEY);
        if (!DateTime.TryParse(resetTime, out DateTime result))
        {
            result = DateTime.Now.AddDays(-1);
            resetTime = result.ToString();
        }
    }

    private void Schedule()
    {
        resetTime = DateTime.Now.AddHours(RESET_AFTER_HOURS).ToString();
        PlayerPrefs.SetString(KEY, resetTime);
    }

    private void Check()
    {
        if (DateTime.TryParse(resetTime, out DateTime result))
        {
            // A negative comparison means the reset time is earlier than now. For example, a time
            // saved as yesterday 10:00 and checked today resets the counter and saves today's time
            // plus 24 hours.
            int comparison = DateTime.Compare(result, DateTime.Now);
            if (comparison < 0)
            {
                GameManager.instance.playerProfile.currentVictoryBonusAd = 0;
                PlayerPrefs.SetInt("currentVictoryBonusAd", 0);

                Schedule();
            }
        }
    }
}
