/*
 * Builds the GameUI canvas in code and wires it both ways to a scene's MiniGameScoring, loading
 * scoring's points-pool and continue-cost data from JSON. Groups are built in turn: the top game
 * panel, menu panel, pause, continue, result, countdown, victory bonus and reward popups. Each
 * object is stored into a GameUI field with Set, and each button gets a GameUI method as its click
 * listener when created. Panels start hidden with a CanvasGroup, so Show lists them only once
 * opened; Place sets each rect's anchored position and size.
 */
using UnityEngine;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The GameUI canvas both mini-game scenes share (an overlay canvas: its root sits at the screen's
    /// centre, so a child's position is its screen point). Objects are named after GameUI's fields;
    /// buttons a test clicks, all under "GameUI/":
    ///   gamePanel/Pause, pauseGroup/{Unpause,Restart,Quit}, continueGroup/{WatchAd,PayToContinue,Skip},
    ///   resultGroup/{Retry,Exit}, rewardPopup/LevelUp/Continue, rewardPopup/ClaimReward/Claim,
    ///   victoryBonusPopup/MainPanel/{Watch,Close}.
    /// </summary>
    public static class GameUIBuilder
    {
        /// <summary>The canvas, wired both ways with the scene's scoring (which gets its data here).</summary>
        public static GameUI Build(MiniGameScoring scoring)
        {
            // The root has no CanvasGroup and no parent, so Show never lists it as a panel.
            GameObject root = Obj("GameUI");
            root.AddComponent<Canvas>();
            // The centre comes from the screen size at build time, so at 1080x1920 it is (540,
            // 960); a later "screen" command does not move it.
            root.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            GameUI ui = root.AddComponent<GameUI>();
            Transform t = root.transform;
            // Both directions are set here, so neither component needs to find the other.
            Set(ui, "scoring", scoring);
            Set(scoring, "gameUI", ui);
            // Data.Load returns a new instance each call, so each built scene gets its own data
            // objects.
            Set(scoring, "pointsPoolData", Data.Load<PointsPoolData>("pointspools.json"));
            Set(scoring, "continueBitCostData", Data.Load<ContinueBitCostData>("continuecosts.json"));

            // Top group: level, run score, points pool and time.
            GameObject gamePanel = Obj("gamePanel", t);
            // With default centre anchors, positions are offsets from the parent's centre: at
            // 1080x1920 the panel's top edge is 860 + 200 / 2 = 960, the top of the screen.
            Place(gamePanel, 0, 860, 1080, 200);
            Transform g = gamePanel.transform;
            // Stored as its RectTransform rather than its GameObject.
            RectTransform pool = Obj("pointsPoolGroup", g).GetComponent<RectTransform>();
            Place(pool.gameObject, 0, 0, 300, 80);
            Set(ui, "gamePanel", gamePanel);
            Set(ui, "pointsPoolGroup", pool);
            Set(ui, "pointsInLevel", Label(pool, "pointsInLevel", "0"));
            Image scoreBG = Img(g, "scoreBG");
            Place(scoreBG.gameObject, -380, 0, 250, 80);
            Set(ui, "scoreBG", scoreBG.gameObject);
            Set(ui, "levelScore", Label(scoreBG.transform, "levelScore", "0"));
            Set(ui, "levelNumber", Label(g, "levelNumber", "1"));
            Set(ui, "time", Label(g, "time", "Time : 0"));
            Set(ui, "bonusTime", Label(g, "bonusTime"));
            ((Text)Get(ui, "bonusTime")).gameObject.SetActive(false);
            // Centred at 440 and 120 wide, the button's right edge sits at 500, inside the half
            // width of 540.
            Place(Btn(g, "Pause", ui.PauseGame).gameObject, 440, 0, 120, 120);

            // Top panel over menus: rank, currencies and XP.
            GameObject menuPanel = Panel("menuPanel", t);
            // Takes the same rect as gamePanel but starts hidden, as a Panel.
            Place(menuPanel, 0, 860, 1080, 200);
            Transform m = menuPanel.transform;
            Set(ui, "menuPanel", menuPanel);
            Set(ui, "menuPanelRank", Label(m, "Rank"));
            Set(ui, "menuPanelRankTitle", Label(m, "RankTitle"));
            Set(ui, "menuPanelShards", Label(m, "Shards", "0"));
            Set(ui, "menuPanelBits", Label(m, "Bits", "0"));
            // The icons are stored as RectTransforms.
            Set(ui, "bitIconRect", Img(m, "BitIcon").rectTransform);
            Set(ui, "shardIconRect", Img(m, "ShardIcon").rectTransform);
            GameObject menuProgress = Obj("progressGroup", m);
            Set(ui, "menuPanelProgressGroup", menuProgress);
            Set(ui, "menuPanelXpFill", Img(menuProgress.transform, "XpFill"));
            // Starts hidden; nothing else is built under it.
            Set(ui, "menuPanelMaxRank", Obj("MaxRank", m, false));

            GameObject pauseGroup = Panel("pauseGroup", t);
            Transform p = pauseGroup.transform;
            Set(ui, "pauseGroup", pauseGroup);
            Label(p, "Title", "PAUSED");
            Set(ui, "pauseRunScore", Label(p, "RunScore", "0"));
            // The three buttons are stacked 200 apart, each 140 tall, leaving 60 between them.
            Place(Btn(p, "Unpause", ui.UnpauseGame).gameObject, 0, 0, 500, 140);
            Place(Btn(p, "Restart", ui.RestartRun).gameObject, 0, -200, 500, 140);
            Place(Btn(p, "Quit", ui.ExitWithWarning).gameObject, 0, -400, 500, 140);

            GameObject continueGroup = Panel("continueGroup", t);
            Transform c = continueGroup.transform;
            Set(ui, "continueGroup", continueGroup);
            Set(ui, "continueRunScore", Label(c, "RunScore"));
            Set(ui, "continueMessage", Label(c, "Message", "CONTINUE?"));
            Set(ui, "continueFill", Img(c, "Fill"));
            // WatchAd and PayToContinue start hidden on the same spot, so neither can be clicked
            // until something activates it.
            Place(Btn(c, "WatchAd", ui.OnClickWatchAdToContinue, false).gameObject, 0, 0, 500, 140);
            Button pay = Btn(c, "PayToContinue", ui.OnClickPayToContinue, false);
            Place(pay.gameObject, 0, 0, 500, 140);
            Set(ui, "payToContinueCost", Label(pay.transform, "Cost"));
            // Active itself, but Click needs the whole hierarchy active, so it works only while
            // continueGroup is shown.
            Place(Btn(c, "Skip", ui.SkipRevive).gameObject, 0, -300, 400, 120);

            GameObject resultGroup = Panel("resultGroup", t);
            Transform r = resultGroup.transform;
            Set(ui, "resultGroup", resultGroup);
            Set(ui, "resultMiniGameTitle", Label(r, "Title"));
            Set(ui, "score", Label(r, "Score", "0"));
            Set(ui, "highscore", Label(r, "Highscore", "0"));
            // Hidden, with a CanvasGroup, so once shown Show lists it as
            // "[GameUI/resultGroup/NewHighscore]".
            GameObject newHighscore = Obj("NewHighscore", r, false);
            Label(newHighscore.transform, "Label", "NEW HIGHSCORE!");
            Set(ui, "newHighscoreGroup", newHighscore.AddComponent<CanvasGroup>());
            GameObject progress = Obj("progressGroup", r);
            Transform pr = progress.transform;
            Set(ui, "progressGroup", progress);
            Set(ui, "currentRank", Label(pr, "CurrentRank"));
            Set(ui, "nextRank", Label(pr, "NextRank"));
            Set(ui, "xpIncreaseFill", Img(pr, "XpIncreaseFill"));
            Set(ui, "xpFill", Img(pr, "XpFill"));
            Set(ui, "xpAwarded", Label(pr, "XpAwarded", "0"));
            Set(ui, "maxRank", Obj("maxRank", r, false));
            // Centres at ±250 with width 400 leave a gap of 100 between Retry and Exit.
            Place(Btn(r, "Retry", ui.OnClickRetry).gameObject, -250, -600, 400, 140);
            Place(Btn(r, "Exit", ui.OnclickExit).gameObject, 250, -600, 400, 140);

            GameObject countdown = Panel("countdownGroup", t);
            Set(ui, "countdownGroup", countdown);
            // The label starts at "3".
            Set(ui, "countdownTime", Label(countdown.transform, "Time", "3"));

            // Victory bonus offer (from level 5): Watch plays a rewarded video for bits.
            GameObject victory = Obj("victoryBonusPopup", t);
            Set(ui, "victoryBonusPopup", victory);
            // Stored as a named blank sprite, not as an object in the tree.
            Set(ui, "victoryBonusBitIcon", Blank("VictoryBonusBits"));
            GameObject mainPanel = Panel("MainPanel", victory.transform);
            Transform vp = mainPanel.transform;
            Image starburst = Img(vp, "Starburst");
            Label(vp, "Title", "VICTORY BONUS");
            // Reward and Info are two nested plain objects, with Info inside Reward.
            GameObject info = Obj("Info", Obj("Reward", vp).transform);
            Image bonusIcon = Img(info.transform, "Icon");
            Label(info.transform, "Value", "0");
            Place(Btn(vp, "Watch", ui.OnClickVictoryBonus).gameObject, 0, -300, 500, 140);
            Place(Btn(vp, "Close", ui.OnClickCloseVictoryBonus).gameObject, 0, -500, 400, 120);
            // Added after its starburst and icon exist, so both references can be filled at once.
            VictoryBonusUI bonus = victory.AddComponent<VictoryBonusUI>();
            Set(bonus, "victoryBonusStarburst", starburst.transform);
            Set(bonus, "rewardIcon", bonusIcon.transform);

            // Rank-up and reward claim popup.
            GameObject reward = Panel("rewardPopup", t);
            Transform rp = reward.transform;
            // rewardPopup starts hidden, and both LevelUp and ClaimReward inside it start hidden
            // too, so Continue or Claim can be clicked only when both the popup and its part are
            // active.
            Set(ui, "rewardPopup", reward);
            Set(ui, "rewardStarburst", Img(rp, "Starburst"));
            GameObject levelUp = Obj("LevelUp", rp, false);
            Transform levelUpInfo = Obj("Info", levelUp.transform).transform;
            // These labels are not stored in any GameUI field.
            Label(levelUpInfo, "Rank");
            Label(levelUpInfo, "Title");
            Place(Btn(levelUp.transform, "Continue", ui.OnClickCloseLevelUpPopup).gameObject, 0, -400, 500, 140);
            GameObject claim = Obj("ClaimReward", rp, false);
            Transform claimInfo = Obj("Info", claim.transform).transform;
            Label(claimInfo, "Title");
            Set(ui, "rewardIcon", Img(claimInfo, "Icon"));
            Label(claimInfo, "Value");
            Place(Btn(claim.transform, "Claim", ui.OnClickClaimReward).gameObject, 0, -400, 500, 140);
            return ui;
        }

        /// <summary>A hidden panel (with a CanvasGroup, so the player's show lists it while open).</summary>
        static GameObject Panel(string name, Transform parent)
        {
            // Built inactive, so it stays out of Show and Click until activated.
            GameObject panel = Obj(name, parent, false);
            panel.AddComponent<CanvasGroup>();
            return panel;
        }

        /// <summary>Sets a RectTransform's local position and size.</summary>
        public static void Place(GameObject go, float x, float y, float w, float h)
        {
            // Every object from Obj has a RectTransform, so the lookup finds one.
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(x, y);
            // sizeDelta equals the rect's size only while both anchors meet at one point, as the
            // default centre anchors do.
            rect.sizeDelta = new Vector2(w, h);
        }
    }
}
