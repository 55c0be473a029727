/// <summary>
/// Groups the game's shared string and float constants into nested static classes by purpose:
/// currency names, sound effect names, saved-preference keys, scene names and animation timings.
/// All members are const, so each value is compiled into every place that uses it, and callers in
/// another assembly must be rebuilt to see a change.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Top-level values used across the game: the YouTube API key and the names of the normal and
    /// premium currencies.
    /// </summary>
    public const string YOUTUBE_API_KEY = "YOUR_YOUTUBE_API_KEY";
    public const string NORMAL_CURRENCY = "Bits";
    public const string PREMIUM_CURRENCY = "Crystals";

    /// <summary>
    /// Sound effect names; VideoUI passes CLICK to AudioManager.PlaySoundEffect. Some constant
    /// names differ from their values (REWARD is "Success"), so search by the value when tracing a
    /// sound.
    /// </summary>
    public static class Audio
    {
        public const string CLICK = "Click";
        public const string ERROR = "Error";
        public const string ELECTRONIC_CLICK = "ElectronicClick";
        public const string REWARD = "Success";
        public const string NOTIFICATION = "Notification";
        public const string PURCHASE = "Purchase";
        public const string COUNTDOWN = "Countdown";
        public const string SOLDEREX_TAP = "SOLDEREXTap";
        public const string FAILURE = "Failure";
        public const string HIGH_SCORE = "Highscore";
        public const string CTC_SWAP = "CTCSwap";
        public const string HEART_BEAT = "Heartbeat";
        public const string SOLDEREX_REVERSAL = "SOLDEREXReversal";
        public const string CTC_CURRENT = "CTCCurrent";
        public const string CTC_SHORTCIRCUIT = "CTCShortCircuit";
        public const string COUNTING = "Counting";
    }

    /// <summary>
    /// Keys for saved preferences. Inside Constants this nested class hides
    /// UnityEngine.PlayerPrefs, so code here must fully qualify Unity's class. VictoryBonusUI
    /// writes the same string as CURRENT_VICTORY_BONUS_AD as a literal, so changing this value
    /// alone would split that setting across two keys.
    /// </summary>
    public static class PlayerPrefs
    {
        public const string XP = "xp";
        public const string BITS = "bits";
        public const string SHARDS = "shards";
        public const string CLOSE_THE_CIRCUIT_HIGHSCORE = "closeTheCircuitHighscore";
        public const string UNLOCK_THE_LOCK_HIGHSCORE = "unlockTheLockHighscore";
        public const string NEVER_ASK_TO_RATE = "neverAskToRate";
        public const string LEADERBOARD_SCORE = "leaderboardScore";
        public const string CURRENT_REPEATED_REWARDED_VIDEO_AD = "currentRepeatedRewardedVideoAd";
        public const string IS_PERSONALIZED_ADS_ALLOWED = "isPersonalizedAdsAllowed";
        public const string IS_PERSONLIZED_ADS_POPUP_SHOWN = "isPersonlizedAdsPopupShown";
        public const string SELECTED_WEAPON_INDEX = "selectedWeaponIndex";
        public const string IS_WEAPON_BROUGHT = "isWeaponBought";
        public const string IS_AUDIO_ENABLED = "isAudioEnabled";
        public const string HACKER_UPDATE = "hackerUpdate";
        public const string CURRENT_VICTORY_BONUS_AD = "currentVictoryBonusAd";
        public const string DEEP_LINK = "deepLink";
    }

    /// <summary>
    /// Scene names, which must match the names of the scenes in the project to load them by name.
    /// </summary>
    public static class Scenes
    {
        public const string MAIN_MENU = "MainMenu";
        public const string UNLOCK_THE_LOCK = "UnlockTheLock";
        public const string CLOSE_THE_CIRCUIT = "CloseTheCircuit";
    }

    /// <summary>
    /// Shared tween timings and a punch-scale strength.
    /// </summary>
    public static class Tweening
    {
        public const float fadeDuration = 0.5f;

        public const float punchScaleStrength = 0.25f;

        public const float punchScaleDuration = 0.2f;

        public const float fillAmountDuration = 0.5f;

        public const float textDuration = 0.025f;

        public const float countDuration = 0.65f;

        public const float rewardAnimationDuration = 1.25f;
    }
}
