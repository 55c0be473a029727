/*
 * Holds the player's saved progress, currency, high scores, ad counters and settings in public
 * fields. Load, called from Awake, reads all of them from PlayerPrefs, and the add and consume
 * methods write each changed value back at once. The rank lookups scan the ranks array against xp,
 * so that array must be ordered by ascending cumulativeXP. The belt helpers take a rank number and
 * map it to fixed bands of five. Load reads GameManager.instance.weaponsData, so that instance
 * must exist before this component's Awake runs.
 */
using UnityEngine;

public class PlayerProfile : MonoBehaviour {

    /// <summary>
    /// Searched in array order. An entry is the current rank while xp is below its cumulativeXP and
    /// at or above the previous entry's cumulativeXP.
    /// </summary>
    public RankData[] ranks;

    [HideInInspector]
    public int xp;
    [HideInInspector]
    public int bits;
    [HideInInspector]
    public int shards;
    [HideInInspector]
    public int closeTheCircuitHighscore;
    [HideInInspector]
    public int unlockTheLockHighscore;
    [HideInInspector]
    public bool neverAskToRate;
    [HideInInspector]
    public int leaderboardScore;
    [HideInInspector]
    public int currentRepeatedRewardedVideosAd;
    [HideInInspector]
    public int currentVictoryBonusAd;
    [HideInInspector]
    public bool isPersonalizedAdsAllowed;
    [HideInInspector]
    public bool isPersonlizedAdsPopupShown;
    [HideInInspector]
    public int selectedWeaponIndex;
    [HideInInspector]
    public bool[] isWeaponBought;
    [HideInInspector]
    public bool isAudioEnabled;
    [HideInInspector]
    public string hackerUpdate;
    [HideInInspector]
    public string deepLink;

    private void Awake() {
        Load();
    }

    public void Load() {
        // GetInt returns 0 for a missing key, so a fresh install starts with zero xp, zero
        // currency and zero scores.
        xp = PlayerPrefs.GetInt("xp");
        bits = PlayerPrefs.GetInt("bits");
        shards = PlayerPrefs.GetInt("shards");
        closeTheCircuitHighscore = PlayerPrefs.GetInt("closeTheCircuitHighscore");
        unlockTheLockHighscore = PlayerPrefs.GetInt("unlockTheLockHighscore");
        neverAskToRate = PlayerPrefsX.GetBool("neverAskToRate");
        leaderboardScore = PlayerPrefs.GetInt("leaderboardScore");

        currentRepeatedRewardedVideosAd = PlayerPrefs.GetInt("currentRepeatedRewardedVideoAd");
        isPersonalizedAdsAllowed = PlayerPrefsX.GetBool("isPersonalizedAdsAllowed");
        isPersonlizedAdsPopupShown = PlayerPrefsX.GetBool("isPersonlizedAdsPopupShown");
        hackerUpdate = PlayerPrefs.GetString("hackerUpdate");
        currentVictoryBonusAd = PlayerPrefs.GetInt("currentVictoryBonusAd");

        // Keys that need a non-zero default are checked with HasKey. On first run the default is
        // written out, so later loads take the stored branch.
        if(!PlayerPrefs.HasKey("deepLink")) {
            deepLink = "default";
            PlayerPrefs.SetString("deepLink", deepLink);
        }
        else {
            deepLink = PlayerPrefs.GetString("deepLink");
        }

        if(!PlayerPrefs.HasKey("isAudioEnabled")) {
            isAudioEnabled = true;
            PlayerPrefsX.SetBool("isAudioEnabled", true);
        }
        else {
            isAudioEnabled = PlayerPrefsX.GetBool("isAudioEnabled");
        }

        if(!PlayerPrefs.HasKey("selectedWeaponIndex")) {
            selectedWeaponIndex = -1;
            PlayerPrefs.SetInt("selectedWeaponIndex", -1);
        }
        else {
            selectedWeaponIndex = PlayerPrefs.GetInt("selectedWeaponIndex");
        }

        if(!PlayerPrefs.HasKey("isWeaponBought")) {
            // A new bool array is all false, so no weapon starts out owned.
            isWeaponBought = new bool[GameManager.instance.weaponsData.Length];
            PlayerPrefsX.SetBoolArray("isWeaponBought", isWeaponBought);
        }
        else {
            isWeaponBought = PlayerPrefsX.GetBoolArray("isWeaponBought");
            // An array saved before the weapon list grew is lengthened to match it.
            if(isWeaponBought.Length < GameManager.instance.weaponsData.Length) {
                // Array.Resize keeps the saved flags and pads the new slots with false. A saved
                // array longer than the weapon list is left as it is.
                System.Array.Resize(ref isWeaponBought, GameManager.instance.weaponsData.Length);
            }
        }
    }

    /// <summary>
    /// Adds without any bound check and saves the new total straight away.
    /// </summary>
    public void AddXP(int xpGained) {
        xp += xpGained;
        PlayerPrefs.SetInt("xp", xp);
    }

    public void AddBits(int bitsGained) {
        bits += bitsGained;
        PlayerPrefs.SetInt("bits", bits);
    }

    /// <summary>
    /// Spends only when the balance covers the whole cost. With 50 bits, ConsumeBits(80) returns
    /// false and leaves both the field and the saved value untouched, while ConsumeBits(50) leaves
    /// 0 and returns true.
    /// </summary>
    public bool ConsumeBits(int bitsConsumed) {
        if(bits >= bitsConsumed) {
            bits -= bitsConsumed;
            PlayerPrefs.SetInt("bits", bits);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Follows the same all-or-nothing rule as ConsumeBits, applied to shards.
    /// </summary>
    public bool ConsumeShards(int shardsConsumed) {
        if(shards >= shardsConsumed) {
            shards -= shardsConsumed;
            PlayerPrefs.SetInt("shards", shards);
            return true;
        }

        return false;
    }

    public void AddShards(int shardsGained) {
        shards += shardsGained;
        PlayerPrefs.SetInt("shards", shards);
    }

    /// <summary>
    /// Returns the first entry whose cumulativeXP is still above xp. With thresholds 100, 250 and
    /// 500 and 120 xp, that is the second entry. Once xp reaches the last threshold no entry
    /// qualifies, and the last entry is returned.
    /// </summary>
    public RankData GetRank() {
        for(int i = 0; i < ranks.Length; i++) {
            if(ranks[i].cumulativeXP > xp) {
                return ranks[i];
            }
        }

        return ranks[ranks.Length - 1];
    }

    /// <summary>
    /// Runs the same search as GetRank but returns the array index instead of the entry.
    /// </summary>
    public int GetRankIndex() {
        for(int i = 0; i < ranks.Length; i++) {
            if(ranks[i].cumulativeXP > xp) {
                return i;
            }
        }

        return ranks.Length - 1;
    }

    /// <summary>
    /// The belt checks take a rank number and test bands of five: 2–6 is white, 7–11 yellow, and so
    /// on up to 37 and above for black. Ranks below 2 fall in no belt.
    /// </summary>
    public bool IsWhiteBelt(int rank) {
        return rank >= 2 && rank < 7;
    }

    public bool IsYellowBelt(int rank) {
        return rank >= 7 && rank < 12;
    }

    public bool IsOrangeBelt(int rank) {
        return rank >= 12 && rank < 17;
    }

    public bool IsGreenBelt(int rank) {
        return rank >= 17 && rank < 22;
    }

    public bool IsBlueBelt(int rank) {
        return rank >= 22 && rank < 27;
    }

    public bool IsPurpleBelt(int rank) {
        return rank >= 27 && rank < 32;
    }

    public bool IsBrownBelt(int rank) {
        return rank >= 32 && rank < 37;
    }

    public bool IsBlackBelt(int rank) {
        return rank >= 37;
    }

    /// <summary>
    /// True for the first rank of each band used by the belt checks. For example, 7 opens yellow
    /// and returns true, while 6 does not.
    /// </summary>
    public bool IsNewBelt(int rank) {
        if(rank == 2
            || rank == 7
            || rank == 12
            || rank == 17
            || rank == 22
            || rank == 27
            || rank == 32
            || rank == 37) {
            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Gives the fraction of the way from the previous threshold to the current rank's threshold.
    /// With thresholds 100 and 250 and 175 xp it returns 0.5. Before the first rank the previous
    /// threshold is 0, and once xp has passed every threshold it returns -1.
    /// </summary>
    public float GetProgressToNextRank() {
        int prevXPAmount = 0;

        for(int i = 0; i < ranks.Length; i++) {
            if(ranks[i].cumulativeXP > xp) {
                return Mathf.InverseLerp(prevXPAmount, ranks[i].cumulativeXP, xp);
            }
            else {
                prevXPAmount = ranks[i].cumulativeXP;
            }
        }

        return -1;
    }


    /// <summary>
    /// Editor context-menu action that removes every PlayerPrefs key, not only the ones read here.
    /// The in-memory fields keep their values until Load runs again.
    /// </summary>
    [ContextMenu("Delete Player Prefs")]
    void DeletePlayerPrefs() {
        PlayerPrefs.DeleteAll();

        print("<Color=Green>Player Prefs Deleted!</Color>");
    }

    /// <summary>
    /// Editor context-menu action that writes test values straight to PlayerPrefs. They reach the
    /// fields only on the next Load.
    /// </summary>
    [ContextMenu("Set Custom Player Prefs")]
    void SetCustomPlayerPrefs() {
        /// TUTORIAL ///
        PlayerPrefs.SetInt("IntroTutorialComplete", 1);
        PlayerPrefs.SetInt("HackerUpdatesTutorialComplete", 1);
        PlayerPrefs.SetInt("CtcTutorialComplete", 1);
        PlayerPrefs.SetInt("ClueTutorialComplete", 1);
        PlayerPrefs.SetInt("RankTutorialComplete", 1);
        PlayerPrefs.SetInt("LeaderboardTutorialComplete", 1);
        PlayerPrefs.SetInt("OpXTutorialComplete", 1);
        PlayerPrefs.SetInt("ShopTutorialComplete", 1);
        PlayerPrefs.SetInt("FreeRewardsTutorialComplete", 1);
        PlayerPrefs.SetInt("EndTutorialComplete", 1);
        PlayerPrefs.SetInt("CtcFixedTileTutorialComplete", 1);
        PlayerPrefs.SetInt("CtcBlockerTileTutorialComplete", 1);

        /// CURRENCY ///
        PlayerPrefs.SetInt("xp", 900000);
        PlayerPrefs.SetInt("shards", 1000);
        PlayerPrefs.SetInt("bits", 1000);

        /// SETTINGS ///
        PlayerPrefsX.SetBool("isAudioEnabled", false);

        print("<Color=Green>Custom Player Prefs Set!</Color>");
    }
}
