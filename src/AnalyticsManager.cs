/*
 * Each event is sent to three backends: Unity Analytics through AnalyticsEvent, AppsFlyer as a
 * rich event with string values, and Firebase Analytics with typed Parameter values. Every public
 * logging method builds the payload once per backend, so each method calls all three in turn.
 * Player data is read from GameManager.instance.playerProfile when the event is logged. The only
 * automatic logging is in OnApplicationFocus, which records a currency and scene snapshot when the
 * app loses focus. Other callers, such as AdManager.ShowAd, invoke these methods directly.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Snake-case purchase event names, in the same form as the event names built below.
    /// </summary>
    public const string BIT_PACK_1_PURCHASED = "bit_pack_1_purchased";
    public const string BIT_PACK_2_PURCHASED = "bit_pack_2_purchased";
    public const string BIT_PACK_3_PURCHASED = "bit_pack_3_purchased";
    public const string SHARD_PACK_1_PURCHASED = "shard_pack_1_purchased";
    public const string SHARD_PACK_2_PURCHASED = "shard_pack_2_purchased";
    public const string SHARD_PACK_3_PURCHASED = "shard_pack_3_purchased";
    public const string FEATURE_BUNDLE_PURCHASED = "feature_bundle_purchased";

    /// <summary>
    /// LogOnboardingEvent uses ToString() of these members as the Unity and Firebase event name, so
    /// renaming a member changes the name that is reported.
    /// </summary>
    public enum OnboardingStep
    {
        first_launch,
        finish_solderex_tutorial,
        finish_hacker_update_tutorial,
        finish_ctc_tutorial,
        finish_rank_tutorial,
        finish_score_tutorial,
        finish_opx_shop_tutorial,
        finish_free_reward_tutorial,
        finish_clues_tutorial
    }

    /// <summary>
    /// Runs when the app gains or loses focus, but logs only on loss of focus. The snapshot is
    /// skipped entirely, for all three backends, until the Firebase manager reports it is ready.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            if (GameManager.instance.firebaseManager.isFirebaseReady)
            {
                LogNonPremiumCurrency();
                LogPremiumCurrency();
                LogLastActivity();
            }
        }
    }

    /// <summary>
    /// AdManager.ShowAd calls this just after Appodeal.show, once per ad it actually shows, with
    /// the placement tag it was given.
    /// </summary>
    public void LogAdView(string placement)
    {
        string eventName = "ad_view";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "placement", placement } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "placement", placement } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("placement", placement)});
    }

    public void LogLastActivity()
    {
        // Only three scene names are mapped. For example, if the active scene is "MainMenu" the
        // value is "main_menu", and any other scene name is reported as "default".
        string scene = "default";

        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            scene = "main_menu";
        }
        else if (SceneManager.GetActiveScene().name == "CloseTheCircuit")
        {
            scene = "ctc";
        }
        else if (SceneManager.GetActiveScene().name == "UnlockTheLock")
        {
            scene = "solderex";
        }

        string eventName = "last_activity";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "name", scene } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "name", scene } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("name", scene)});
    }

    /// <summary>
    /// Unity receives the boolean itself, while AppsFlyer and Firebase receive its ToString() text,
    /// "True" or "False".
    /// </summary>
    public void LogAudioPreference()
    {
        string eventName = "audio_preference";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "is_on", GameManager.instance.playerProfile.isAudioEnabled } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "is_on", GameManager.instance.playerProfile.isAudioEnabled.ToString() } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("is_on", GameManager.instance.playerProfile.isAudioEnabled.ToString())});
    }

    /// <summary>
    /// Logs the current bits balance. AppsFlyer needs it as text; Unity and Firebase take the value
    /// directly.
    /// </summary>
    public void LogNonPremiumCurrency()
    {
        string eventName = "non_premium_currency";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "count", GameManager.instance.playerProfile.bits } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "count", GameManager.instance.playerProfile.bits.ToString() } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("count", GameManager.instance.playerProfile.bits )});
    }

    /// <summary>
    /// Same shape as LogNonPremiumCurrency, but it reads the shards balance.
    /// </summary>
    public void LogPremiumCurrency()
    {
        string eventName = "premium_currency";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "count", GameManager.instance.playerProfile.shards } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "count", GameManager.instance.playerProfile.shards.ToString() } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("count", GameManager.instance.playerProfile.shards)});
    }

    /// <summary>
    /// Unity records this as its built-in level-complete event, with the rank used as the level
    /// index. Firebase and AppsFlyer log it under "rank_complete".
    /// </summary>
    public void LogRankComplete(int _rank)
    {
        AnalyticsEvent.LevelComplete(_rank);
        FirebaseAnalytics.LogEvent("rank_complete", new Parameter("rank_index", _rank));
        AppsFlyer.trackRichEvent("rank_complete", new System.Collections.Generic.Dictionary<string, string>
        { { "rank_index", _rank.ToString() } });
    }

    /// <summary>
    /// The weapon name is passed to all three backends without change, so null or empty names are
    /// not filtered here.
    /// </summary>
    public void WeaponPurchased(string weaponName)
    {
        string eventName = "weapon_purchased";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>
        { { "weapon_name", weaponName } });
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>
        { { "weapon_name", weaponName } });
        FirebaseAnalytics.LogEvent(eventName, new Parameter("weapon_name", weaponName));
    }

    /// <summary>
    /// The Unity payload keeps native int, float and bool values. The AppsFlyer payload turns each
    /// value into text with ToString().
    /// </summary>
    public void SolderexSession(int levelReached, float score, bool didUserPayToContinue, bool didUserWatchContinueAd, int numOfContinues, bool didUserWatchVictoryBonus)
    {
        string eventName = "solderex_session";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>()
        {
            { "level_reached", levelReached },
            { "score", score },
            { "continue_ad", didUserWatchContinueAd },
            { "continue_pay", didUserPayToContinue },
            { "num_continues", numOfContinues },
            { "victory_bonus", didUserWatchVictoryBonus }
        });

        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
            { "level_reached", levelReached.ToString() },
            { "score", score.ToString() },
            { "continue_ad", didUserWatchContinueAd.ToString() },
            { "continue_pay", didUserPayToContinue.ToString() },
            { "num_continues", numOfContinues.ToString() },
            { "victory_bonus", didUserWatchVictoryBonus.ToString() }
        });

        // Firebase parameters are built from numbers here, so each bool becomes 1 or 0. For
        // example, a player who watched a continue ad but did not pay sends continue_ad 1 and
        // continue_pay 0.
        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("level_reached",levelReached),
            new Parameter("score", score),
            new Parameter("continue_ad", didUserWatchContinueAd ? 1 : 0),
            new Parameter("continue_pay", didUserPayToContinue ? 1 : 0),
            new Parameter("num_continues", numOfContinues),
            new Parameter("victory_bonus", didUserWatchVictoryBonus ? 1 : 0 )});
    }

    /// <summary>
    /// The payload and key names match SolderexSession exactly, and only the event name differs.
    /// Keep the two in step so the sessions of both modes can be compared.
    /// </summary>
    public void CtcSession(int levelReached, float score, bool didUserPayToContinue, bool didUserWatchContinueAd, int numOfContinues, bool didUserWatchVictoryBonus)
    {
        string eventName = "ctc_session";
        AnalyticsEvent.Custom(eventName, new System.Collections.Generic.Dictionary<string, object>()
        {
            { "level_reached", levelReached },
            { "score", score },
            { "continue_ad", didUserWatchContinueAd },
            { "continue_pay", didUserPayToContinue },
            { "num_continues", numOfContinues },
            { "victory_bonus", didUserWatchVictoryBonus }
        });

        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
            { "level_reached", levelReached.ToString() },
            { "score", score.ToString() },
            { "continue_ad", didUserWatchContinueAd.ToString() },
            { "continue_pay", didUserPayToContinue.ToString() },
            { "num_continues", numOfContinues.ToString() },
            { "victory_bonus", didUserWatchVictoryBonus.ToString() }
        });

        FirebaseAnalytics.LogEvent(eventName, new Parameter[]{
            new Parameter("level_reached",levelReached),
            new Parameter("score", score),
            new Parameter("continue_ad", didUserWatchContinueAd ? 1 : 0),
            new Parameter("continue_pay", didUserPayToContinue ? 1 : 0),
            new Parameter("num_continues", numOfContinues),
            new Parameter("victory_bonus", didUserWatchVictoryBonus ? 1 : 0 )});
    }

    /// <summary>
    /// For Unity and Firebase the argument is the event name itself. AppsFlyer gets one shared
    /// "sale" event with the argument as its type. For example, LogSale(BIT_PACK_1_PURCHASED) logs
    /// "bit_pack_1_purchased" to Unity and Firebase, and "sale" with type "bit_pack_1_purchased" to
    /// AppsFlyer.
    /// </summary>
    public void LogSale(string eventName)
    {
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent("sale", new System.Collections.Generic.Dictionary<string, string>()
        {
            { "type", eventName }
        });
    }

    /// <summary>
    /// Logs a visit event with no parameters. AppsFlyer still receives an empty dictionary rather
    /// than no dictionary.
    /// </summary>
    public void LogStoreVisit()
    {
        string eventName = "store_visit";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    /// <summary>
    /// Same parameterless pattern as LogStoreVisit, under a different event name.
    /// </summary>
    public void LogMerchStoreVisit()
    {
        string eventName = "merch_store_visit";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    /// <summary>
    /// Same parameterless pattern, for visits to the intel links.
    /// </summary>
    public void LogIntelLinksVisit()
    {
        string eventName = "intel_links_visit";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    /// <summary>
    /// Pairs with LogStreamingVideoEnd. The two events carry no shared identifier, so a start and
    /// its end can only be matched by order.
    /// </summary>
    public void LogStreamingVideoStart()
    {
        string eventName = "streaming_start";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    public void LogStreamingVideoEnd()
    {
        string eventName = "streaming_end";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    /// <summary>
    /// Parameterless clue-visit event. LogVyClueVisit has the same shape under another name.
    /// </summary>
    public void LogCwcClueVisit()
    {
        string eventName = "cwc_clue_visit";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    public void LogVyClueVisit()
    {
        string eventName = "vy_clue_visit";
        AnalyticsEvent.Custom(eventName);
        FirebaseAnalytics.LogEvent(eventName);
        AppsFlyer.trackRichEvent(eventName, new System.Collections.Generic.Dictionary<string, string>()
        {
        });
    }

    /// <summary>
    /// Unity and Firebase each get one distinct event per step. AppsFlyer gets a single
    /// "onboarding" event whose "step" parameter names the step, such as "first_launch".
    /// </summary>
    public void LogOnboardingEvent(OnboardingStep step)
    {
        AnalyticsEvent.Custom(step.ToString());
        FirebaseAnalytics.LogEvent(step.ToString());
        AppsFlyer.trackRichEvent("onboarding", new System.Collections.Generic.Dictionary<string, string>()
        {
            { "step", step.ToString() }
        });

    }
}
