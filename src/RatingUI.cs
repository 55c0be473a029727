/*
 * Counts play attempts in memory and, on a new high score, shows a rating panel. This happens only
 * after more than three attempts, with a network connection, and when the player has not opted
 * out. Choosing rate or never stores neverAskToRate both on the profile and in PlayerPrefs, while
 * choosing later resets the count.
 */
using UnityEngine;
using DG.Tweening;

public class RatingUI : MonoBehaviour {

    private const int attemptsRequired = 3;
    /// <summary>
    /// Not saved, so the count restarts every session.
    /// </summary>
    private int playerAttempts;

    [SerializeField]
    private GameObject panel;

    public void MadeAttempt() {
        playerAttempts++;
    }

    /// <summary>
    /// Needs at least four attempts, because the test is strictly greater than attemptsRequired.
    /// </summary>
    public void AchievedHighscore() {
        if(playerAttempts > attemptsRequired && 
            Application.internetReachability != NetworkReachability.NotReachable && 
            !GameManager.instance.playerProfile.neverAskToRate) {
            OpenRatingPrompt();
        }
    }

    public void OpenRatingPrompt() {
        panel.SetActive(true);
        AudioManager.instance.PlaySoundEffect("Notification");
        transform.DOShakePosition(0.5f, 35, 10, 90);
    }

    public void OnClickRateNow() {
        string url = "https://play.google.com/store/apps/details?id=com.example.app";
        Application.OpenURL(url);

        Close();

        // The profile field is set as well as the saved key, so AchievedHighscore sees the opt-out
        // without a reload.
        GameManager.instance.playerProfile.neverAskToRate = true;
        PlayerPrefsX.SetBool("neverAskToRate", true);

        UIHelper.instance.Notify("WE APPRECIATE YOUR FEEDBACK", "THANK YOU");
    }

    public void OnClickRateLater() {
        playerAttempts = 0;

        Close();
    }

    public void OnClickNever() {
        GameManager.instance.playerProfile.neverAskToRate = true;
        PlayerPrefsX.SetBool("neverAskToRate", true);

        Close();
    }

    void Close() {
        panel.SetActive(false);
        AudioManager.instance.PlaySoundEffect("Click");
    }
}
