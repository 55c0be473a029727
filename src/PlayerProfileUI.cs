/*
 * Fills the profile panel each time it is enabled. Rank, title, XP and high scores come from
 * GameManager.instance.playerProfile, followed by either a max-rank view or a progress bar that
 * animates toward the next rank. It also builds one list entry per rank after the first, marks
 * past rewards as claimed, attaches weapon icons to the ranks that unlock them and scrolls the
 * list toward the current rank. OnClickOk destroys the built entries and hides the panel, so each
 * OnEnable starts from an empty list.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PlayerProfileUI : MonoBehaviour {

    [SerializeField]
    private Text rank, rankTitle, closeTheCircuitHighscore, unlockTheLockHighscore;
    [SerializeField]
    private Text currentXp, currentRank, nextRank;
    [SerializeField]
    private Image progressFill;
    [SerializeField]
    private GameObject maxRank, progressGroup;
    [SerializeField]
    private GameObject futureRankEntryPrefab, maxRankEntryPrefab;
    [SerializeField]
    private GameObject futureRanksContent;
    [SerializeField]
    private Sprite shardIcon, bitIcon;
    [SerializeField]
    private ScrollRect scrollRect;
    private void OnEnable() {
        RankData playerRank = GameManager.instance.playerProfile.GetRank();

        rank.text = playerRank.rank.ToString();
        rankTitle.text = playerRank.title.ToUpper();

        currentXp.text = GameManager.instance.playerProfile.xp.ToString("N0");
        closeTheCircuitHighscore.text = GameManager.instance.playerProfile.closeTheCircuitHighscore.ToString("N0");
        unlockTheLockHighscore.text = GameManager.instance.playerProfile.unlockTheLockHighscore.ToString("N0");

        // Max rank is detected by the rank number equalling the array length. This holds when rank
        // numbers run from 1 to Length in array order.
        if(playerRank.rank == GameManager.instance.playerProfile.ranks.Length) {
            maxRank.SetActive(true);
            progressGroup.SetActive(false);
        }
        else {
            maxRank.SetActive(false);
            progressGroup.SetActive(true);
            currentRank.text = GameManager.instance.playerProfile.GetRank().rank.ToString();
            nextRank.text = (GameManager.instance.playerProfile.GetRank().rank + 1).ToString();
            // The bar is reset to empty before tweening so it animates up from zero on every open.
            progressFill.fillAmount = 0;
            progressFill.DOFillAmount(GameManager.instance.playerProfile.GetProgressToNextRank(), Constants.Tweening.fillAmountDuration);
        }

        if(playerRank.rank == GameManager.instance.playerProfile.ranks.Length) {
            Instantiate(maxRankEntryPrefab, futureRanksContent.transform);
        }
        else {
            // Initial
            for(int i = 1; i < GameManager.instance.playerProfile.ranks.Length; i++) {
                RankData r = GameManager.instance.playerProfile.ranks[i];
                Transform tr = Instantiate(futureRankEntryPrefab, futureRanksContent.transform).transform;

                tr.Find("Rank").GetComponent<Text>().text = r.rank.ToString();
                if(i == 0) {
                    tr.Find("XP").GetComponent<Text>().text = "0";
                }
                else {
                    // An entry's XP label shows the previous rank's cumulativeXP, which is the
                    // total at which this rank is reached.
                    tr.Find("XP").GetComponent<Text>().text = GameManager.instance.playerProfile.ranks[i - 1].cumulativeXP.ToString("N0") + " XP";
                }
                tr.Find("RankTitle").GetComponent<Text>().text = r.title;

                // Entries whose index is below the current rank number are dimmed and have their
                // rewards marked as claimed.
                if(i < playerRank.rank) {
                    tr.Find("Rewards").gameObject.SetActive(false);
                    tr.Find("RewardClaimed").gameObject.SetActive(true);
                    tr.GetComponent<CanvasGroup>().alpha = 0.35f;
                }
                else {
                    tr.GetComponent<CanvasGroup>().alpha = 1;
                    tr.Find("Rewards").gameObject.SetActive(true);
                    tr.Find("RewardClaimed").gameObject.SetActive(false);
                    tr.Find("Rewards/ShardIcon").GetComponent<Image>().sprite = shardIcon;
                    tr.Find("Rewards/ShardValue").GetComponent<Text>().text = r.shardValue.ToString("N0");
                    tr.Find("Rewards/BitIcon").GetComponent<Image>().sprite = bitIcon;
                    tr.Find("Rewards/BitValue").GetComponent<Text>().text = r.bitValue.ToString("N0");
                }
            }

            // weaponsData is walked in step with the ranks, so it must be ordered by
            // unlocksAtRank. A weapon is matched at i = unlocksAtRank - 1; for example,
            // unlocksAtRank 5 turns on the Weapon slot of the entry built from ranks[4].
            int weaponIndex = 0;
            for(int i = 1; i < GameManager.instance.playerProfile.ranks.Length; i++) {
                if(weaponIndex < GameManager.instance.weaponsData.Length && GameManager.instance.weaponsData[weaponIndex].unlocksAtRank - 1 == i) {
                    // GetChild(i - 1) is the entry built by the first loop for the same i.
                    futureRanksContent.transform.GetChild(i - 1).Find("Rewards/Weapon").gameObject.SetActive(true);
                    futureRanksContent.transform.GetChild(i - 1).Find("Rewards/Weapon/Icon").GetComponent<Image>().sprite = GameManager.instance.weaponsData[weaponIndex].icon;
                    weaponIndex++;
                }
                else {
                    futureRanksContent.transform.GetChild(i - 1).Find("Rewards/Weapon").gameObject.SetActive(false);
                }
            }

            // Scroll to Current Rank
            scrollRect.normalizedPosition = new Vector2(0, 1);
            // Maps ranks 1 to Length onto 0 to 1; with 40 ranks at rank 10 that is 9/39, about
            // 0.23. A vertical normalized position of 1 is the top, so 1 - target scrolls further
            // down as rank rises, here to about 0.77 over one second.
            float target = Mathf.InverseLerp(1, GameManager.instance.playerProfile.ranks.Length, GameManager.instance.playerProfile.GetRank().rank);
            scrollRect.DOVerticalNormalizedPos(1 - target, 1);
        }


    }

    public void OnClickOk() {
        // Clears the entries built in OnEnable. Without this, the next open would append a second
        // set and the GetChild lookups would hit the old entries.
        foreach(Transform tr in futureRanksContent.transform) {
            Destroy(tr.gameObject);
        }

        gameObject.SetActive(false);

        AudioManager.instance.PlaySoundEffect("Click");

        // Picks the tutorial flow back up when it is active.
        if(GameManager.instance.tutorial.enabled) {
            GameManager.instance.tutorial.LoadTutorial();
        }
    }
}
