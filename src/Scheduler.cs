/*
 * Runs a countdown for the repeated rewarded video. Schedule stores a reset time 30 minutes ahead
 * in PlayerPrefs and clears isRewardReady. CheckCoroutine then ticks once a second, sending the
 * remaining minutes and seconds to rewardUI until that time passes. At that point the ad counter
 * is zeroed in the profile and in PlayerPrefs, and the reward is marked ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Scheduler : MonoBehaviour
{
    private string rrvaResetTime;
    private const string RRVA_KEY = "rrvaKey";

    [SerializeField] private RepeatedRewardedVideoUI rewardUI;

    [HideInInspector] public bool isRewardReady;

    private void Start()
    {
        Load();
    }

    public void StartCheck()
    {
        StartCoroutine(CheckCoroutine());
    }

    private void Load()
    {
        rrvaResetTime = PlayerPrefs.GetString(RRVA_KEY);
        // A missing or unparsable saved time falls back to yesterday, in memory only, so the first
        // check finds it already past and makes the reward ready.
        if (!DateTime.TryParse(rrvaResetTime, out _))
        {
            DateTime yesterday = DateTime.Now.AddDays(-1);
            rrvaResetTime = yesterday.ToString();
        }
    }

    public void Schedule()
    {
        DateTime addedTime = DateTime.Now.AddMinutes(30);
        rrvaResetTime = addedTime.ToString();
        PlayerPrefs.SetString(RRVA_KEY, rrvaResetTime);
        isRewardReady = false;
        StartCoroutine(CheckCoroutine());
    }

    private void CheckRRVA()
    {
        if (DateTime.TryParse(rrvaResetTime, out DateTime result))
        {
            // Minutes and Seconds are parts of the span, not totals: with 19 min 45 s left they
            // give 19 and 45.
            int min = result.Subtract(DateTime.Now).Minutes;
            int sec = result.Subtract(DateTime.Now).Seconds;
            rewardUI.SetRewardButtonStatus(min, sec);
            if (DateTime.Compare(result, DateTime.Now) < 0)
            {
                GameManager.instance.playerProfile.currentRepeatedRewardedVideosAd = 0;
                PlayerPrefs.SetInt("currentRepeatedRewardedVideoAd", 0);
                // This also ends the loop running this check, so nothing ticks until Schedule or
                // StartCheck starts it again.
                StopAllCoroutines();
                isRewardReady = true;
                rewardUI.SetRewardsAvailable(isRewardReady);
            }
        }
    }

    private IEnumerator CheckCoroutine()
    {
        rewardUI.SetRewardsAvailable(isRewardReady);
        while (true)
        {
            if (!isRewardReady)
            {
                CheckRRVA();
            }
            yield return new WaitForSeconds(1);
        }
    }
}
