/*
 * Runs the main-menu onboarding one lesson at a time. LoadTutorial looks up the UI objects it
 * needs by hierarchy path. It then walks an ordered chain of PlayerPrefs completion keys and
 * player rank thresholds, and starts the first lesson coroutine whose key is missing and whose
 * rank is reached. Each lesson shows messages and highlights through UIHelper's tutorial UI and
 * waits for the isActionComplete or isMessageComplete flag, often followed by a tap; most lessons
 * then store their key and log an analytics step. Four lessons raise in-progress flags that block
 * LoadTutorial while they run and make the matching unlock queries return true early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Tutorial : MonoBehaviour
{
    /// <summary>
    /// The code checks only whether these PlayerPrefs keys exist (HasKey). Every write in this
    /// class stores 1, so a lesson counts as done once its key exists. In this class the only way a
    /// lesson is reopened is the DeleteKey call in LoadTutorial.
    /// </summary>
    public const string INTRO_COMPLETE_KEY = "IntroTutorialComplete";
    public const string HACKER_UPDATES_COMPLETE_KEY = "HackerUpdatesTutorialComplete";
    public const string CTC_COMPLETE_KEY = "CtcTutorialComplete";
    public const string RANK_COMPLETE_KEY = "RankTutorialComplete";
    public const string LEADERBOARD_COMPLETE_KEY = "LeaderboardTutorialComplete";
    public const string OPX_COMPLETE_KEY = "OpXTutorialComplete";
    public const string SHOP_COMPLETE_KEY = "ShopTutorialComplete";
    public const string FREE_REWARDS_COMPLETE_KEY = "FreeRewardsTutorialComplete";
    public const string CLUE_COMPLETE_KEY = "ClueTutorialComplete";
    public const string END_COMPLETE_KEY = "EndTutorialComplete";
    public const string CTC_FIXED_TILE_COMPLETE_KEY = "CtcFixedTileTutorialComplete";
    public const string CTC_BLOCKER_TILE_COMPLETE_KEY = "CtcBlockerTileTutorialComplete";

    /// <summary>
    /// Rank thresholds used by LoadTutorial. The hacker updates lesson uses a literal 2, which
    /// matches CLUES_UNLOCK_RANK.
    /// </summary>
    public const int CTC_UNLOCK_RANK = 3;
    public const int LEADERBOARD_UNLOCK_RANK = 4;
    public const int OPX_UNLOCK_RANK = 5;
    public const int CLUES_UNLOCK_RANK = 2;
    /// <summary>
    /// The closing lesson starts only once rank is at least 6 and every earlier branch in
    /// LoadTutorial's chain is passed, either because its key is stored or because its rank is not
    /// met.
    /// </summary>
    public const int END_TUTORIAL_RANK = 6;

    /// <summary>
    /// All of these references are assigned by GetReferences, which runs on each LoadTutorial call
    /// that is not blocked. The lesson coroutines read them without null checks, so no lesson can
    /// start before LoadTutorial has resolved them.
    /// </summary>
    private HomeUI homeUI;
    private GameObject miniGameDescription;
    private GameObject playGroup;
    private GameObject hackerUpdates;

    private MainMenuUI mainUI;
    private GameObject centerGroup;

    private PlayerProfileUI playerProfile;
    private GameObject futureRankPanel;

    private GameObject opXButton;

    private GameObject leaderboardButton;

    private GameObject freeRewardsButton;

    private GameObject leftClue;
    private GameObject rightClue;

    private MetaGameUI metaGameUI;

    private GameObject shopButton;
    private GameObject homeButton;

    private ShopUI shopUI;

    private GameObject bitPack1;

    private GameObject homeSOLDEREX;
    private GameObject homeCTC;

    private GameObject confirmYes;

    private RepeatedRewardedVideoUI rewardedVideoUI;

    /// <summary>
    /// Each flag is true only while its own lesson coroutine runs. IsTutorialInProgress reads all
    /// four to block LoadTutorial, and the public unlock queries read three of them.
    /// </summary>
    private bool cluesTutorialInProgress = false;
    private bool leaderboardTutorialInProgress = false;
    private bool rewardsTutorialInProgress = false;
    private bool opxShopTutorialInProgress = false;

    private void OnEnable()
    {
        
    }

    /// <summary>
    /// Looks up every object by a fixed child path under its parent. Transform.Find returns null
    /// for a path that does not exist, and the .gameObject access that follows would then throw, so
    /// each named child must be present in the hierarchy. FindObjectOfType finds active objects
    /// only, so MainMenuUI, UIHelper and RepeatedRewardedVideoUI must be active when this runs.
    /// </summary>
    private void GetReferences()
    {
        mainUI = FindObjectOfType<MainMenuUI>();

        homeUI = mainUI.homePanel.GetComponent<HomeUI>();
        miniGameDescription = homeUI.transform.Find("MiniGameDescription").gameObject;
        freeRewardsButton = homeUI.transform.Find("Reward").gameObject;
        playGroup = homeUI.transform.Find("PlayGroup").gameObject;
        homeSOLDEREX = homeUI.transform.Find("MiniGames/UnlockTheLock").gameObject;
        homeCTC = homeUI.transform.Find("MiniGames/CloseTheCircuit").gameObject;
        hackerUpdates = homeUI.transform.Find("HackerUpdates").gameObject;

        leftClue = mainUI.transform.Find("LeftGroup").gameObject;
        rightClue = mainUI.transform.Find("RightGroup").gameObject;

        centerGroup = mainUI.transform.Find("CenterGroup").gameObject;
        opXButton = mainUI.transform.Find("BottomGroup/OpX").gameObject;
        shopButton = mainUI.transform.Find("BottomGroup/Shop").gameObject;
        homeButton = mainUI.transform.Find("BottomGroup/Home").gameObject;
        leaderboardButton = mainUI.transform.Find("BottomGroup/Leaderboard").gameObject;

        playerProfile = mainUI.playerProfileUI;
        futureRankPanel = playerProfile.transform.Find("FutureRankPanel").gameObject;

        metaGameUI = mainUI.metaGroup.GetComponent<MetaGameUI>();

        shopUI = mainUI.shopGroup.GetComponent<ShopUI>();

        bitPack1 = shopUI.transform.Find("BitPack1").gameObject;

        confirmYes = FindObjectOfType<UIHelper>().transform.Find("Confirm/Yes").gameObject;

        rewardedVideoUI = FindObjectOfType<RepeatedRewardedVideoUI>();
    }

    /// <summary>
    /// Starts at most one lesson per call. It is called again at the end of the hacker updates
    /// lesson and the OpX and shop lesson, so those two lessons can hand off directly to the next
    /// one.
    /// </summary>
    public void LoadTutorial()
    {
        // Only the clues, leaderboard, rewards and OpX/shop lessons set a flag. A call made while
        // intro, hacker updates, CTC, rank or end is running is not blocked by this check.
        if (IsTutorialInProgress())
            return;

        GetReferences();

        // OpXAndShopCoroutine stores both keys together. If the OpX key is present without the
        // shop key, removing the OpX key lets the OPX branch below match again and rerun that
        // combined lesson.
        if (PlayerPrefs.HasKey(OPX_COMPLETE_KEY) && !PlayerPrefs.HasKey(SHOP_COMPLETE_KEY))
        {
            PlayerPrefs.DeleteKey(OPX_COMPLETE_KEY);
        }

        // The branches are tested in order and the first match wins. Example: at rank 4 with the
        // intro, hacker updates, clue and CTC keys stored, the rank branch matches. The
        // leaderboard branch shares the same threshold but is reached only on a later call, after
        // RANK_COMPLETE_KEY exists.
        if (!PlayerPrefs.HasKey(INTRO_COMPLETE_KEY))
        {
            StartCoroutine(IntroCoroutine());
        }
        else if (!PlayerPrefs.HasKey(HACKER_UPDATES_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= 2)
        {
            StartCoroutine(HackerUpdatesCoroutine());
        }
        else if (!PlayerPrefs.HasKey(CLUE_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= CLUES_UNLOCK_RANK)
        {
            StartCoroutine(CluesCoroutine());
        }
        else if (!PlayerPrefs.HasKey(CTC_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= CTC_UNLOCK_RANK)
        {
            StartCoroutine(CtcPlayCoroutine());
        }
        else if (!PlayerPrefs.HasKey(RANK_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= LEADERBOARD_UNLOCK_RANK)
        {
            StartCoroutine(RankScreenCoroutine());
        }
        else if (!PlayerPrefs.HasKey(LEADERBOARD_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= LEADERBOARD_UNLOCK_RANK)
        {
            StartCoroutine(LeaderboardCoroutine());
        }
        else if (!PlayerPrefs.HasKey(OPX_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= OPX_UNLOCK_RANK)
        {
            StartCoroutine(OpXAndShopCoroutine());
        }
        else if (!PlayerPrefs.HasKey(FREE_REWARDS_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= OPX_UNLOCK_RANK)
        {
            StartCoroutine(FreeRewardsCoroutine());
        }
        else if (!PlayerPrefs.HasKey(END_COMPLETE_KEY) && GameManager.instance.playerProfile.GetRank().rank >= END_TUTORIAL_RANK)
        {
            StartCoroutine(EndCoroutine());
        }
    }

    /// <summary>
    /// Plays the first-launch video, shows two greeting messages, logs the first_launch onboarding
    /// step and then hands off to the SOLDEREX lesson. This coroutine stores no completion key.
    /// </summary>
    IEnumerator IntroCoroutine()
    {
        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstLaunch);
        // One frame passes after PlayNative before IsClosed is polled. The short delay afterwards
        // comes before the first message is shown.
        yield return null;
        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);
        yield return new WaitForSeconds(0.15f);

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);
        string msg = "Hey " + ColorManager.ApplyColor("Spy Ninja", ColorManager.blue) + "! It's " + ColorManager.ApplyColor("Max", ColorManager.green) + " and " + ColorManager.ApplyColor("Lia", ColorManager.green) + "! Welcome To The " + ColorManager.ApplyColor("Spy Ninja Network", ColorManager.blue) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        msg = "We need your help to stop the " + ColorManager.ApplyColor("hacker", ColorManager.red) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.first_launch);
        // The next lesson is started rather than yielded, so this coroutine finishes here and the
        // SOLDEREX lesson runs on its own.
        StartCoroutine(SolderexPlayCoroutine());
    }

    /// <summary>
    /// Opens the Unlock The Lock screen with the game-tutorial flag already set. It highlights the
    /// description, the pulsing play group and the game's home entry, then waits until some other
    /// code sets isActionComplete.
    /// </summary>
    IEnumerator SolderexPlayCoroutine()
    {
        GameManager.instance.isGameTutorial = true;
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);
        homeUI.OnClickUnlockTheLock();
        string msg = "The " + ColorManager.ApplyColor("hacker", ColorManager.red) + " has gotten into our " + ColorManager.ApplyColor("Spy Ninja Network", ColorManager.blue) + ", We need to fight back!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(miniGameDescription, pulse: false);
        UIHelper.instance.tutorialUI.HighlightObject(playGroup, pulse: true);
        UIHelper.instance.tutorialUI.HighlightObject(homeSOLDEREX, pulse: false);
        // The flag is reset before waiting, so a true value left over from an earlier step cannot
        // end this wait at once.
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        // The extra frame runs before the highlights are cleared and the message is closed.
        yield return null;
        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();
    }

    /// <summary>
    /// Mirrors the SOLDEREX lesson for Close The Circuit after a 0.2 second delay. It stores no key
    /// and logs no analytics here.
    /// </summary>
    IEnumerator CtcPlayCoroutine()
    {
        yield return new WaitForSeconds(0.2f);
        // Same as the SOLDEREX step: the flag is raised before the Close The Circuit screen opens.
        GameManager.instance.isGameTutorial = true;
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);
        homeUI.OnClickCloseTheCircuit();
        string msg = "Another " + ColorManager.ApplyColor("Spy Ninja Tool", ColorManager.blue) + " has come online! We need your help getting into " + ColorManager.ApplyColor("Project Zorgo's", ColorManager.red) + " computers!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(miniGameDescription, pulse: false);
        UIHelper.instance.tutorialUI.HighlightObject(playGroup, pulse: true);
        UIHelper.instance.tutorialUI.HighlightObject(homeCTC, pulse: false);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();
    }

    /// <summary>
    /// Shows a centered message and, 1.5 seconds later, highlights the hacker updates panel. It
    /// then waits for a plain mouse press rather than WaitForUserCoroutine, so it does not wait for
    /// isMessageComplete.
    /// </summary>
    IEnumerator HackerUpdatesCoroutine()
    {
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        string msg = "Look up here, we can share secret messages to help you take down " + ColorManager.ApplyColor("Project Zorgo", ColorManager.red) + ".";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return new WaitForSeconds(1.5f);

        UIHelper.instance.tutorialUI.HighlightObject(hackerUpdates, pulse: false);

        // The press test starts only after the 1.5 second delay, so taps made before the highlight
        // appears are ignored.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();
        PlayerPrefs.SetInt(HACKER_UPDATES_COMPLETE_KEY, 1);

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_hacker_update_tutorial);

        // The key is stored before this call, so LoadTutorial moves past this branch, usually to
        // the clues lesson at the same rank.
        LoadTutorial();
    }

    /// <summary>
    /// Two steps. First it waits for a tap on the highlighted rank area through isActionComplete.
    /// Then it moves the message panel to the top, highlights the future-rank panel after one
    /// second and waits for a tap through WaitForUserCoroutine.
    /// </summary>
    IEnumerator RankScreenCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        // The reset comes before the message and highlight are shown, so the tap on the rank area
        // is the only thing that can end the wait below.
        UIHelper.instance.tutorialUI.isActionComplete = false;
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        string msg = "Here is your " + ColorManager.ApplyColor("Spy Ninja Rank", ColorManager.blue) + ". Let's take a look.";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(centerGroup);

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);
        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        // The pointing hand is hidden here and in the other lessons after an action step, before
        // the next message appears.
        UIHelper.instance.tutorialUI.hand.SetActive(false);

        msg = "Rank up to unlock NEW " + ColorManager.ApplyColor("Spy Ninja Titles", ColorManager.blue) + " , NEW " + ColorManager.ApplyColor("Weapons", ColorManager.blue) + " and much more!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());

        yield return new WaitForSeconds(1);
        UIHelper.instance.tutorialUI.HighlightObject(futureRankPanel);

        yield return WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();
        PlayerPrefs.SetInt(RANK_COMPLETE_KEY, 1);
        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_rank_tutorial);
    }

    /// <summary>
    /// Leads the player to the leaderboard tab, plays its first-access video and then shows a
    /// points message. The in-progress flag covers the whole sequence.
    /// </summary>
    IEnumerator LeaderboardCoroutine()
    {
        // Once this flag is set, IsLeaderboardUnlocked returns true even though
        // LEADERBOARD_COMPLETE_KEY is not yet stored, and the tab locks are refreshed after that.
        leaderboardTutorialInProgress = true;

        mainUI.SetTabLocks();

        // For one second the transparent blocker is on; it is switched off before the message and
        // the leaderboard highlight appear.
        UIHelper.instance.tutorialUI.SetTransparentBlocker(true);
        yield return new WaitForSeconds(1);
        UIHelper.instance.tutorialUI.SetTransparentBlocker(false);

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        string msg = "Hey " + ColorManager.ApplyColor("Spy Ninja", ColorManager.blue) + " Lets's check out the score section.";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(leaderboardButton);

        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.hand.SetActive(false);
        UIHelper.instance.tutorialUI.CloseMessage();

        // As in the intro, one frame passes after starting the video before IsClosed is polled.
        // The next message waits until the video has closed.
        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstAccessLeaderboard);
        yield return null;
        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);

        msg = "The more you help us defeat " + ColorManager.ApplyColor("Project Zorgo", ColorManager.red) + ",the more " + ColorManager.ApplyColor("points", ColorManager.blue) + " you get!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.CloseMessage();
        PlayerPrefs.SetInt(LEADERBOARD_COMPLETE_KEY, 1);
        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_score_tutorial);
        leaderboardTutorialInProgress = false;
    }

    /// <summary>
    /// Walks through OpX, the weapon list, buying bits in the shop, returning to OpX and buying the
    /// first weapon. Each step waits for an isActionComplete tap or for WaitForUserCoroutine. The
    /// scroll view is disabled for the whole lesson so the highlighted entries stay where they are.
    /// </summary>
    IEnumerator OpXAndShopCoroutine()
    {
        opxShopTutorialInProgress = true;

        metaGameUI.scrollRect.enabled = false;

        // Both keys are written before any interaction. If the lesson is interrupted, LoadTutorial
        // later finds both keys and does not restart it.
        PlayerPrefs.SetInt(OPX_COMPLETE_KEY, 1);
        PlayerPrefs.SetInt(SHOP_COMPLETE_KEY, 1);

        mainUI.SetTabLocks();

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        var msg = "We are preparing for a secret mission " + ColorManager.ApplyColor(GameManager.instance.playerProfile.GetRank().title, ColorManager.blue) + "! Have a look.";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(opXButton);

        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.hand.SetActive(false);
        UIHelper.instance.tutorialUI.CloseMessage();

        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstAccessOpx);
        yield return null;
        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);
        msg = "The " + ColorManager.ApplyColor("hacker", ColorManager.red) + " is becoming increasingly dangerous!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.HighlightObject(metaGameUI.scrollRect.gameObject, pulse: false);
        msg = "We have created a bunch of cool " + ColorManager.ApplyColor("Spy Ninja Weapons", ColorManager.blue) + " to help fight back against the " + ColorManager.ApplyColor("hacker", ColorManager.red) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        // Every weapon step in this lesson uses index 0: weaponsData[0], entries[0],
        // ClickExpand(0) and OnClickBuy(0). The first weapon must exist and its UI entry must sit
        // at the same index.
        msg = "Looks like you have unlocked " + ColorManager.ApplyColor(GameManager.instance.weaponsData[0].title, ColorManager.blue) + ".";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.HighlightObject(metaGameUI.entries[0], pulse: false);
        yield return WaitForUserCoroutine();

        // The entry is expanded by code rather than by the player. This makes its
        // ExpandedPopup/Buy child available for the highlight later in the lesson.
        metaGameUI.ClickExpand(0);
        UIHelper.instance.tutorialUI.ClearHighlightedObjects();

        // Tab locks are refreshed a second time, right before the shop button is highlighted.
        mainUI.SetTabLocks();

        msg = "We need " + ColorManager.ApplyColor("bits", ColorManager.blue) + " to get " + ColorManager.ApplyColor(GameManager.instance.weaponsData[0].title, ColorManager.blue) + ", Let's get more at the " + ColorManager.ApplyColor("Shop", ColorManager.blue) + ".";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(shopButton);

        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.hand.SetActive(false);
        UIHelper.instance.tutorialUI.CloseMessage();

        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstAccessShop);
        yield return null;
        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);

        msg = "Swap " + ColorManager.ApplyColor("crystals", ColorManager.blue) + " to get more " + ColorManager.ApplyColor("bits", ColorManager.blue) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);

        // After a half-second pause the first bit pack is highlighted and the lesson waits for it
        // to be tapped.
        yield return new WaitForSeconds(0.5f);

        UIHelper.instance.tutorialUI.HighlightObject(bitPack1);

        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        // After the pack tap, the Yes button of UIHelper's Confirm dialog is highlighted, and a
        // second isActionComplete reset waits for the confirmation tap.
        UIHelper.instance.tutorialUI.HighlightObject(confirmYes);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();

        msg = "Great! We now have enough " + ColorManager.ApplyColor("bits", ColorManager.blue) + ", let's get that " + ColorManager.ApplyColor("weapon", ColorManager.blue) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(opXButton);

        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.hand.SetActive(false);

        msg = "Sweet! Looks like we can get the " + ColorManager.ApplyColor(GameManager.instance.weaponsData[0].title, ColorManager.blue) + " now!";

        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        yield return new WaitForSeconds(0.3f);
        // A 0.3 second delay runs before this Buy button inside the expanded popup of entry 0 is
        // highlighted.
        UIHelper.instance.tutorialUI.HighlightObject(metaGameUI.entries[0].transform.Find("ExpandedPopup/Buy").gameObject);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        // After the player taps Buy, the purchase for entry 0 is run from here. The
        // WeaponPurchased/Claim button is then highlighted and another tap is awaited.
        metaGameUI.OnClickBuy(0);
        UIHelper.instance.tutorialUI.HighlightObject(metaGameUI.transform.Find("WeaponPurchased/Claim").gameObject);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();

        msg = "Awesome! Let's go back and earn more " + ColorManager.ApplyColor("Rewards", ColorManager.purple) + " for the next " + ColorManager.ApplyColor("Weapon", ColorManager.blue) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(homeButton);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_opx_shop_tutorial);
        // The flag is cleared before LoadTutorial so that IsTutorialInProgress does not block it.
        // With the OpX key already stored, the next call can pick the free rewards lesson at the
        // same rank.
        opxShopTutorialInProgress = false;

        LoadTutorial();
        // Re-enabled only after LoadTutorial returns. The started coroutine has already run up to
        // its first yield by then, for example the free rewards lesson's flag and SetLock.
        metaGameUI.scrollRect.enabled = true;
    }

    /// <summary>
    /// Introduces the free rewards button: a message that waits for a tap, then a highlighted
    /// button that waits for isActionComplete. It then stores its key, logs the step and clears its
    /// flag.
    /// </summary>
    IEnumerator FreeRewardsCoroutine()
    {
        // The flag is set before SetLock, so AreRewardsUnlocked returns true from this point on.
        rewardsTutorialInProgress = true;
        rewardedVideoUI.SetLock();

        yield return new WaitForSeconds(0.15f);
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        string msg = "To help combat the " + ColorManager.ApplyColor("Hacker", ColorManager.red) + " we will give you " + ColorManager.ApplyColor("Rewards", ColorManager.purple) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        msg = "Look out for this icon!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(freeRewardsButton);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();
        PlayerPrefs.SetInt(FREE_REWARDS_COMPLETE_KEY, 1);

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_free_reward_tutorial);
        rewardsTutorialInProgress = false;
    }

    /// <summary>
    /// Highlights both clue groups behind a message, then asks the player to tap the left clue and
    /// waits for isActionComplete. It then stores CLUE_COMPLETE_KEY and logs the step.
    /// </summary>
    IEnumerator CluesCoroutine()
    {
        // The flag is set before UpdateCluesStatus, so AreCluesUnlocked returns true from this
        // point on, before CLUE_COMPLETE_KEY is stored.
        cluesTutorialInProgress = true;
        mainUI.UpdateCluesStatus();

        yield return new WaitForSeconds(0.1f);
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        string msg = "Hey " + ColorManager.ApplyColor("Spy Ninjas", ColorManager.blue) + "! Check up here for secret " + ColorManager.ApplyColor("Clues", ColorManager.blue) + " you can only get on the " + ColorManager.ApplyColor("Spy Ninja Network", ColorManager.blue) + ".";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, true, true);
        UIHelper.instance.tutorialUI.HighlightObject(leftClue, false);
        UIHelper.instance.tutorialUI.HighlightObject(rightClue, false);
        yield return WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();

        msg = "Tap above to view a " + ColorManager.ApplyColor("Clue", ColorManager.blue) + ". Track any clues you see to help us defeat the " + ColorManager.ApplyColor("hacker", ColorManager.red) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), false);
        UIHelper.instance.tutorialUI.HighlightObject(leftClue, pulse: true);
        UIHelper.instance.tutorialUI.isActionComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isActionComplete);
        yield return null;

        UIHelper.instance.tutorialUI.ClearHighlightedObjects();
        UIHelper.instance.tutorialUI.CloseMessage();

        PlayerPrefs.SetInt(CLUE_COMPLETE_KEY, 1);

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_clues_tutorial);
        cluesTutorialInProgress = false;
    }
        
    /// <summary>
    /// Shows two closing messages, each dismissed through WaitForUserCoroutine, then stores
    /// END_COMPLETE_KEY. No analytics step is logged here.
    /// </summary>
    IEnumerator EndCoroutine()
    {
        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.center);
        var msg = "You have completed " + ColorManager.ApplyColor("Spy Ninja Training", ColorManager.blue) + "! Remember guys, The " + ColorManager.ApplyColor("hacker", ColorManager.red) + " is dangerous and we need your help.";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        // The rank title is upper-cased inside the colour markup, and the whole message is
        // upper-cased again when it is passed to SetMessage.
        msg = "Remember try to get " + ColorManager.ApplyColor("High-Scores", ColorManager.blue) + ", find free " + ColorManager.ApplyColor("Rewards", ColorManager.purple)  + ", look for " + ColorManager.ApplyColor("clues", ColorManager.blue) + " and collect awesome " + ColorManager.ApplyColor("Weapons", ColorManager.blue) + ". Good luck " + ColorManager.ApplyColor(GameManager.instance.playerProfile.GetRank().title.ToUpper(), ColorManager.blue) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper());
        yield return WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.CloseMessage();

        PlayerPrefs.SetInt(END_COMPLETE_KEY, 1);
    }

    /// <summary>
    /// Waits in two stages: first until some other code sets isMessageComplete, then for a fresh
    /// mouse press. Lessons yield this coroutine between messages.
    /// </summary>
    public IEnumerator WaitForUserCoroutine()
    {
        // The flag is reset first, so a value of true left over from the previous message cannot
        // skip the first stage.
        UIHelper.instance.tutorialUI.isMessageComplete = false;

        yield return new WaitUntil(() => UIHelper.instance.tutorialUI.isMessageComplete);
        // GetMouseButtonDown is true only in the frame of the press. Skipping a frame here means a
        // press in the same frame that completed the message does not also count as the dismiss
        // tap.
        yield return null;
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        // The trailing frame moves the caller's next step past the dismiss press, so the same
        // press cannot satisfy a later wait.
        yield return null;
    }

    /// <summary>
    /// Returns true while the clues lesson runs or once its key exists. The rewards and leaderboard
    /// queries below follow the same rule with their own flag and key.
    /// </summary>
    public bool AreCluesUnlocked()
    {
        return cluesTutorialInProgress || PlayerPrefs.HasKey(CLUE_COMPLETE_KEY);
    }

    public bool AreRewardsUnlocked()
    {
        return rewardsTutorialInProgress || PlayerPrefs.HasKey(FREE_REWARDS_COMPLETE_KEY);
    }

    public bool IsLeaderboardUnlocked()
    {
        return leaderboardTutorialInProgress || PlayerPrefs.HasKey(LEADERBOARD_COMPLETE_KEY);
    }

    /// <summary>
    /// Only these four flags are checked. They are the lessons that also change the unlock state
    /// through the queries above, SetTabLocks or SetLock.
    /// </summary>
    private bool IsTutorialInProgress()
    {
        return cluesTutorialInProgress || rewardsTutorialInProgress || leaderboardTutorialInProgress || opxShopTutorialInProgress;
    }
}
