/*
 * Builds the main menu hierarchy in code. It first builds the shared managers, then creates a
 * canvas root carrying MainMenuUI. Under that root it adds each panel with its own UI component,
 * wiring child labels, images, buttons and sprites into those components and pointing button
 * clicks at their handlers. Components are linked to each other as they are built, so the builders
 * run in a fixed order: the free-rewards UI is passed into the home builder, home into the intel
 * builder, and the bottom tabs come last. Members are named by string in Set calls, so the
 * compiler does not check those names against the components.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The main menu canvas, root "MainMenu". Buttons a test clicks, all under "MainMenu/":
    ///   BottomGroup/{OpX,Shop,Home,Leaderboard,Settings} (tabs), LeftGroup (Chad clues), RightGroup (Vy clues),
    ///   Home/HackerUpdates (hacker clues), CenterGroup/Profile, Clues/Close,
    ///   Home/{Reward,Intel,PlayGroup/Play,MiniGames/UnlockTheLock,MiniGames/CloseTheCircuit,MiniGames/Locked},
    ///   FreeRewards/Panel/{WatchAd/Watch,ClaimReward/Claim,Close}, Intel/Close, Intel/Scroll/Content/IntelEntry(Clone)[i],
    ///   Shop/{BitPack1..3,ShardPack1..3,Carousel/Content/FeatureBundle,Carousel/Content/Merch},
    ///   OpX/Scroll/Content/WeaponEntry(Clone)[i]/{Normal,ExpandedPopup,ExpandedPopup/Select,ExpandedPopup/Buy}, OpX/WeaponPurchased/Claim,
    ///   Leaderboard/{SignIn,SignOut}, Settings/{Audio (toggle),AdPrivacy,Terms,Privacy,Restore}, Profile/Ok.
    /// </summary>
    public static class MainMenuScene
    {
        /// <summary>
        /// Builds the menu in three stages: the top widgets (clue buttons, rank, XP and the two
        /// currencies), then every panel, then the five bottom tabs.
        /// </summary>
        public static void Build()
        {
            // Managers.Build runs first, so the GameManager, AudioManager and UIHelper objects
            // exist before any menu component is added.
            Managers.Build();
            GameObject root = Obj("MainMenu");
            root.AddComponent<Canvas>();
            root.AddComponent<CanvasGroup>();
            MainMenuUI menu = root.AddComponent<MainMenuUI>();
            Transform t = root.transform;

            // Top group: clues, rank and currencies.
            Button left = Btn(t, "LeftGroup", menu.OnClickChadClues);
            // Each side group is a button holding a Logo image and a Lock image. The menu keeps
            // the Logo as an Image but the Lock only as a GameObject.
            Set(menu, "leftLogo", Img(left.transform, "Logo"));
            Set(menu, "leftLock", Img(left.transform, "Lock").gameObject);
            Button right = Btn(t, "RightGroup", menu.OnClickVyClues);
            Set(menu, "rightLogo", Img(right.transform, "Logo"));
            Set(menu, "rightLock", Img(right.transform, "Lock").gameObject);
            Transform center = Obj("CenterGroup", t).transform;
            Btn(center, "Profile", menu.OnClickProfile);
            // The rank label starts with the text "1" and the currency values start at "0" until
            // the menu components overwrite them.
            Set(menu, "rank", Label(center, "Rank", "1"));
            Set(menu, "rankTitle", Label(center, "RankTitle"));
            GameObject xp = Obj("XP", center);
            Set(menu, "topXpGroup", xp);
            Set(menu, "xpFill", Img(xp.transform, "Fill"));
            Set(menu, "topMaxRank", Label(center, "MaxRank", "MAX RANK").gameObject);
            GameObject bits = Obj("Bits", t);
            Set(menu, "bitsGroup", bits);
            // bitIconRect, bits, shardIconRect and shards are public members assigned directly
            // rather than through Set. Only each icon's RectTransform is kept.
            menu.bitIconRect = Img(bits.transform, "Icon").rectTransform;
            menu.bits = Label(bits.transform, "Value", "0");
            GameObject crystals = Obj("Crystals", t);
            Set(menu, "shardsGroup", crystals);
            menu.shardIconRect = Img(crystals.transform, "Icon").rectTransform;
            menu.shards = Label(crystals.transform, "Value", "0");

            // The free-rewards UI is built before Home because Home's Reward button calls
            // rewardUI.OnClickOpen and stores its icon and status label on rewardUI.
            RepeatedRewardedVideoUI rewardUI = BuildFreeRewards(t, menu);
            HomeUI home = BuildHome(t, menu, rewardUI);
            // Intel links to HomeUI in both directions, so it must follow BuildHome.
            BuildIntel(t, menu, home);
            // BuildShop and BuildOpX return their panel GameObjects, and the menu keeps them as
            // shopGroup and metaGroup. Leaderboard and Settings go in through Set instead.
            menu.shopGroup = BuildShop(t, menu);
            menu.metaGroup = BuildOpX(t, menu);
            Set(menu, "leaderboardGroup", BuildLeaderboard(t));
            Set(menu, "settings", BuildSettings(t));
            menu.playerProfileUI = BuildProfile(t);
            BuildClues(t, menu);

            Transform bottom = Obj("BottomGroup", t).transform;
            // The tab highlight image is a sibling of the tabs inside BottomGroup. The menu keeps
            // only its RectTransform.
            Set(menu, "tabHighlight", Img(bottom, "TabHighlight").rectTransform);
            // Tabs sit 200 units apart on one row, from x = -400 for OpX through 0 for Home to 400
            // for Settings.
            Set(menu, "metaGameButton", Tab(bottom, "OpX", menu.OnClickMetaGame, -400));
            Set(menu, "shopButton", Tab(bottom, "Shop", menu.OnClickShop, -200));
            Set(menu, "homeButton", Tab(bottom, "Home", menu.OnClickHome, 0));
            Set(menu, "leaderboardButton", Tab(bottom, "Leaderboard", menu.OnClickLeaderboard, 200));
            Set(menu, "settingsButton", Tab(bottom, "Settings", menu.OnClickSettings, 400));
        }

        /// <summary>
        /// Turns a new button into a HomeTabUI. The tab gets the button's own Image plus a selected
        /// and a normal sprite named after the tab, so "Shop" yields "ShopSelected" and
        /// "ShopNormal". The button is placed at the given x on the fixed row y = -860, and its
        /// RectTransform is returned for the menu.
        /// </summary>
        static RectTransform Tab(Transform parent, string name, UnityAction onClick, float x)
        {
            Button button = Btn(parent, name, onClick);
            HomeTabUI tab = button.gameObject.AddComponent<HomeTabUI>();
            Set(tab, "image", button.GetComponent<Image>());
            Set(tab, "selectedSprite", Blank(name + "Selected"));
            Set(tab, "normalSprite", Blank(name + "Normal"));
            // The Lock image is created with the false flag and is not handed to the tab
            // component.
            Img(button.transform, "Lock", false);
            RectTransform rt = button.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(x, -860f);
            return rt;
        }

        /// <summary>
        /// Builds a StatusUI with Pointer, Title and Description children. When button is true the
        /// host is a Btn made without a click handler, so the caller must attach one, as BuildHome
        /// does for HackerUpdates.
        /// </summary>
        static StatusUI Status(Transform parent, string name, bool button = false)
        {
            GameObject go = button ? Btn(parent, name).gameObject : Obj(name, parent);
            StatusUI status = go.AddComponent<StatusUI>();
            Set(status, "pointer", Img(go.transform, "Pointer"));
            Set(status, "title", Label(go.transform, "Title"));
            Set(status, "description", Label(go.transform, "Description"));
            return status;
        }

        /// <summary>
        /// Sets the width and height on the RectTransform of the component's GameObject. It is used
        /// here for the weapon entry buttons.
        /// </summary>
        static void Size(Component c, float w, float h)
        {
            c.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        }

        /// <summary>
        /// Creates the FreeRewards object, whose Scheduler and RepeatedRewardedVideoUI point at
        /// each other. Reward data is loaded from freerewards.json. A panel holds two groups:
        /// WatchAd, and ClaimReward, which is created with the false flag. The UI is registered on
        /// the menu and returned for BuildHome.
        /// </summary>
        static RepeatedRewardedVideoUI BuildFreeRewards(Transform parent, MainMenuUI menu)
        {
            GameObject go = Obj("FreeRewards", parent);
            Scheduler scheduler = go.AddComponent<Scheduler>();
            RepeatedRewardedVideoUI ui = go.AddComponent<RepeatedRewardedVideoUI>();
            // The scheduler and the rewards UI hold references to each other, so both are added to
            // the object before either link is set.
            Set(scheduler, "rewardUI", ui);
            Set(ui, "scheduler", scheduler);
            Set(ui, "mainMenuUI", menu);
            Set(ui, "repeatedRewardedAdData", Data.Load<RepeatedRewardedAdData>("freerewards.json"));
            Set(ui, "bitsIcon", Blank("Bits"));
            Set(ui, "shardsIcon", Blank("Crystals"));
            GameObject panel = Managers.Panel(go.transform, "Panel");
            Set(ui, "panel", panel);
            Set(ui, "rewardLabel", Label(panel.transform, "Label"));
            GameObject watch = Obj("WatchAd", panel.transform);
            Set(ui, "watchAdGroup", watch);
            Transform info = Obj("Info", watch.transform).transform;
            Set(ui, "bitPreviewIcon", Img(info, "BitsIcon").transform);
            Set(ui, "bitShardPreviewIcon", Img(info, "BitsShardsIcon", false).transform);
            Label(info, "Quantity");
            // The Watch and Claim buttons call the rewards UI directly, while the Quantity label
            // is made but not stored on any component.
            Btn(watch.transform, "Watch", ui.OnClickWatchAd);
            GameObject claim = Obj("ClaimReward", panel.transform, false);
            Set(ui, "claimRewardGroup", claim);
            Set(ui, "startburst", Img(claim.transform, "Starburst"));
            Set(ui, "rewardIcon", Img(claim.transform, "Icon"));
            Set(ui, "rewardTitle", Label(claim.transform, "Title"));
            Set(ui, "rewardValue", Label(claim.transform, "Value"));
            Btn(claim.transform, "Claim", ui.OnClickClaimRewards);
            Btn(panel.transform, "Close", ui.OnClickClose);
            // The menu gets the same instance that is returned, so the menu and the home panel
            // reach one rewards UI.
            Set(menu, "rewardUI", ui);
            return ui;
        }

        /// <summary>
        /// Builds the Home panel with its HomeUI. The panel holds the reward button, the Play
        /// button, three mini-game buttons, the HackerUpdates status and the Intel button. It
        /// returns the HomeUI for BuildIntel.
        /// </summary>
        static HomeUI BuildHome(Transform parent, MainMenuUI menu, RepeatedRewardedVideoUI rewardUI)
        {
            GameObject go = Managers.Panel(parent, "Home");
            HomeUI home = go.AddComponent<HomeUI>();
            Transform t = go.transform;
            // homePanel is assigned directly. The panel comes from Managers.Panel, so it carries a
            // CanvasGroup.
            menu.homePanel = go;
            Set(home, "miniGameDescription", Status(t, "MiniGameDescription"));
            Button reward = Btn(t, "Reward", rewardUI.OnClickOpen);
            Image icon = Img(reward.transform, "Icon");
            Img(icon.transform, "Lock");
            // The Reward button's icon and status label are stored on rewardUI, not on HomeUI, so
            // the rewards UI updates the button that sits on the home panel.
            Set(rewardUI, "rewardButtonIcon", icon);
            Set(rewardUI, "rewardButtonStatus", Label(reward.transform, "Status", "FREE REWARD"));
            Transform play = Obj("PlayGroup", t).transform;
            Set(home, "playButton", Btn(play, "Play", home.OnClickPlay));
            Transform games = Obj("MiniGames", t).transform;
            Button utl = Btn(games, "UnlockTheLock", home.OnClickUnlockTheLock);
            // Of the three mini-game Selected images, only UnlockTheLock's is made without the
            // false flag. CloseTheCircuit also gets a Lock image kept as ctcLock.
            Set(home, "unlockTheLockSelected", Img(utl.transform, "Selected").gameObject);
            Button ctc = Btn(games, "CloseTheCircuit", home.OnClickCloseTheCircuit);
            Set(home, "closeTheCircuitSelected", Img(ctc.transform, "Selected", false).gameObject);
            Set(home, "ctcLock", Img(ctc.transform, "Lock").gameObject);
            Button locked = Btn(games, "Locked", home.OnClickLockedGame);
            Set(home, "lockedGameSelected", Img(locked.transform, "Selected", false).gameObject);
            Set(home, "hackerUpdates", Status(t, "HackerUpdates", true));
            // Status returns a StatusUI rather than the Button, so the listener is attached by
            // looking the child up by name. Transform.Find takes the first direct child named
            // HackerUpdates, which at this point is the one just made.
            t.Find("HackerUpdates").GetComponent<Button>().onClick.AddListener(menu.OnClickHackerClues);
            Button intel = Btn(t, "Intel", home.OnClickIntelButton);
            // The Intel button's own Rings image goes to HomeUI. A separate Rings object with
            // Ring1 to Ring3 goes to the menu as a three-element array in that order.
            Set(home, "intelRings", Img(intel.transform, "Rings").transform);
            Transform rings = Obj("Rings", t).transform;
            Set(menu, "rings", new[] { Img(rings, "Ring1").transform, Img(rings, "Ring2").transform, Img(rings, "Ring3").transform });
            return home;
        }

        /// <summary>
        /// Builds the Intel panel and links IntelUI, HomeUI and MainMenuUI to one another. It then
        /// builds an IntelEntry template that IntelUI receives as intelEntryPrefab.
        /// </summary>
        static void BuildIntel(Transform parent, MainMenuUI menu, HomeUI home)
        {
            GameObject go = Managers.Panel(parent, "Intel");
            IntelUI intel = go.AddComponent<IntelUI>();
            Set(intel, "homeUI", home);
            Set(home, "intelUI", intel);
            Set(menu, "intelUI", intel);
            Set(intel, "errorMessage", Label(go.transform, "ErrorMessage"));
            ScrollRect scroll = Add<ScrollRect>(go.transform, "Scroll", false);
            Set(intel, "scrollrect", scroll);
            GameObject content = Obj("Content", scroll.transform);
            // A ScrollRect moves only the RectTransform set as its content, so the new Content
            // child is assigned there as well as handed to IntelUI.
            scroll.content = content.GetComponent<RectTransform>();
            Set(intel, "content", content);
            Set(intel, "defaultThumbnail", Blank("Thumbnail"));
            Btn(go.transform, "Close", intel.OnClickClose);

            // The template gets its own RectTransform, Image and Button plus Thumbnail, Title and
            // Description children. IntelUI receives only the root object, so any copies it makes
            // carry these child names.
            GameObject entry = EngineHost.CreatePrefab("IntelEntry");
            entry.AddComponent<RectTransform>();
            entry.AddComponent<Image>();
            entry.AddComponent<Button>();
            Img(entry.transform, "Thumbnail");
            Label(entry.transform, "Title");
            Label(entry.transform, "Description");
            Set(intel, "intelEntryPrefab", entry);
        }

        /// <summary>
        /// Builds the Shop panel with ShopUI. It has three bit packs and three shard packs, a
        /// two-page carousel (FeatureBundle and Merch) with matching page dots, and the dot
        /// sprites. It returns the panel object.
        /// </summary>
        static GameObject BuildShop(Transform parent, MainMenuUI menu)
        {
            GameObject go = Managers.Panel(parent, "Shop");
            ShopUI shop = go.AddComponent<ShopUI>();
            Transform t = go.transform;
            Set(shop, "mainMenuUI", menu);
            // The three arrays hold per-tier numbers indexed by i - 1, since tiers run from 1 to
            // 3. For i = 2, BitPack2 reads "3,000 BITS" (N0 adds the current culture's group
            // separator) at "80 CRYSTALS", and ShardPack2 reads "70 CRYSTALS".
            int[] bits = { 200, 3000, 9000 };
            int[] cost = { 6, 80, 400 };
            int[] crystals = { 10, 70, 200 };
            for (int i = 1; i <= 3; i++)
            {
                // Call produces the click handler from the shop and the pack name, so the handler
                // for each pack is named only by this string.
                Button pack = Btn(t, "BitPack" + i, Call(shop, "BitPack" + i));
                Set(shop, "bitPack" + i + "Icon", Img(pack.transform, "Icon").rectTransform);
                Label(pack.transform, "Value", bits[i - 1].ToString("N0") + " BITS");
                Label(pack.transform, "Cost", cost[i - 1] + " CRYSTALS");
                pack = Btn(t, "ShardPack" + i, Call(shop, "ShardPack" + i));
                Set(shop, "shardPack" + i + "Icon", Img(pack.transform, "Icon").rectTransform);
                Label(pack.transform, "Value", crystals[i - 1] + " CRYSTALS");
                // Bit pack costs are fixed text, but shard pack price labels are left empty and
                // handed to the shop as shardPack1Price to shardPack3Price. The member names are
                // built by concatenation, as with bitPack2Icon.
                Set(shop, "shardPack" + i + "Price", Label(pack.transform, "Price"));
            }
            ScrollRect carousel = Add<ScrollRect>(t, "Carousel");
            Set(shop, "carouselScrollRect", carousel);
            GameObject content = Obj("Content", carousel.transform);
            // As with Intel, the carousel scrolls the Content child assigned here, which holds
            // both carousel pages.
            carousel.content = content.GetComponent<RectTransform>();
            Button bundle = Btn(content.transform, "FeatureBundle", shop.OnClickFeatureBundle);
            Label(bundle.transform, "Value", "300 CRYSTALS + 1,000 BITS");
            Set(shop, "featureBundlePrice", Label(bundle.transform, "Price"));
            Btn(content.transform, "Merch", shop.OnClickMerch);
            Transform dots = Obj("Dots", t).transform;
            Set(shop, "featureDot", Img(dots, "Feature"));
            Set(shop, "merchDot", Img(dots, "Merch"));
            Set(shop, "activeSprite", Blank("DotActive"));
            Set(shop, "inactiveSprite", Blank("DotInactive"));
            return go;
        }

        /// <summary>
        /// Builds the OpX panel with MetaGameUI: a scroll list laid out by
        /// CustomVerticalLayoutGroup, the list icons, a WeaponPurchased popup and a WeaponEntry
        /// template. It returns the panel object.
        /// </summary>
        static GameObject BuildOpX(Transform parent, MainMenuUI menu)
        {
            GameObject go = Managers.Panel(parent, "OpX");
            MetaGameUI meta = go.AddComponent<MetaGameUI>();
            Transform t = go.transform;
            Set(meta, "mainUI", menu);
            // scrollRect and content are public members set directly. content is the same Content
            // transform that the ScrollRect scrolls.
            meta.scrollRect = Add<ScrollRect>(t, "Scroll");
            GameObject content = Obj("Content", meta.scrollRect.transform);
            meta.scrollRect.content = content.GetComponent<RectTransform>();
            meta.content = content.transform;
            // The layout group added here is the same instance fetched back with GetComponent on
            // the next line to set its spacing to 20.
            Set(meta, "customLayout", content.AddComponent<CustomVerticalLayoutGroup>());
            Set(content.GetComponent<CustomVerticalLayoutGroup>(), "spacing", 20f);
            Set(meta, "selectedIcon", Blank("Selected"));
            Set(meta, "unselectedIcon", Blank("Unselected"));
            Set(meta, "lockedIcon", Blank("Locked"));
            // The WeaponPurchased popup is nested inside the OpX panel and starts hidden like
            // every Panel. Its Claim button calls CloseWeaponPurchased.
            GameObject popup = Managers.Panel(t, "WeaponPurchased");
            Set(meta, "weaponPurchasedPopup", popup);
            Set(meta, "starburst", Img(popup.transform, "Starburst").transform);
            Transform info = Obj("Info", popup.transform).transform;
            Img(info, "Icon");
            Label(info, "Title");
            Btn(popup.transform, "Claim", meta.CloseWeaponPurchased);

            // The WeaponEntry template is 1000 by 200. The Normal button matches that size, while
            // ExpandedPopup is 1000 by 450, created with no handler and the false flag. Select and
            // Buy get no handlers here, and MetaGameUI receives only the root object.
            GameObject entry = EngineHost.CreatePrefab("WeaponEntry");
            entry.AddComponent<RectTransform>().sizeDelta = new Vector2(1000f, 200f);
            Transform e = entry.transform;
            Label(e, "WeaponTitle");
            Label(e, "Rarity");
            Label(e, "ComingSoon", "COMING SOON");
            Img(e, "WeaponIcon");
            Img(e, "StatusIcon");
            Size(Btn(e, "Normal"), 1000f, 200f);
            Button expanded = Btn(e, "ExpandedPopup", null, false);
            Size(expanded, 1000f, 450f);
            Label(expanded.transform, "Description");
            Btn(expanded.transform, "Select");
            Button buy = Btn(expanded.transform, "Buy");
            Label(buy.transform, "Text", "BUY");
            Label(buy.transform, "Value");
            // UnlocksAt is a direct child of the entry and holds a single Label.
            Label(Obj("UnlocksAt", e).transform, "Label");
            Set(meta, "weaponEntryPrefab", entry);
            return go;
        }

        /// <summary>
        /// Builds the Leaderboard panel with LeaderboardUI and a LeaderboardEntry template. It
        /// returns the panel object.
        /// </summary>
        static GameObject BuildLeaderboard(Transform parent)
        {
            GameObject go = Managers.Panel(parent, "Leaderboard");
            LeaderboardUI board = go.AddComponent<LeaderboardUI>();
            Transform t = go.transform;
            Set(board, "statusGroup", Status(t, "Status"));
            // The Scores group is created with the false flag while Status is not, and the scroll
            // list lives inside Scores.
            GameObject scores = Obj("Scores", t, false);
            Set(board, "scoreGroup", scores);
            ScrollRect scroll = Add<ScrollRect>(scores.transform, "Scroll");
            Set(board, "scrollRect", scroll);
            GameObject content = Obj("Content", scroll.transform);
            // The content size is fixed at 1000 by 1200 here, about twelve 100-tall entries.
            content.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 1200f);
            scroll.content = content.GetComponent<RectTransform>();
            Set(board, "content", content);
            Btn(t, "SignIn", board.OnClickSignIn);
            Btn(t, "SignOut", board.OnClickSignOut);

            // Each entry is 1000 by 100. Its own Image becomes bg, and it has Rank, Name, Score,
            // Medal and IsPlayer children.
            GameObject entry = EngineHost.CreatePrefab("LeaderboardEntry");
            entry.AddComponent<RectTransform>().sizeDelta = new Vector2(1000f, 100f);
            LeaderboardPlayerEntryUI ui = entry.AddComponent<LeaderboardPlayerEntryUI>();
            Set(ui, "bg", entry.AddComponent<Image>());
            Set(ui, "rank", Label(entry.transform, "Rank"));
            Set(ui, "ninjaName", Label(entry.transform, "Name"));
            Set(ui, "score", Label(entry.transform, "Score"));
            Set(ui, "medal", Img(entry.transform, "Medal"));
            Set(ui, "isPlayer", Img(entry.transform, "IsPlayer").gameObject);
            // c1 and c2 are two dark blue shades, with c2's RGB 1.5 times c1's (0.1 to 0.15, 0.2
            // to 0.3) and both opaque.
            Set(ui, "c1", new Color(0.1f, 0.1f, 0.2f, 1f));
            Set(ui, "c2", new Color(0.15f, 0.15f, 0.3f, 1f));
            Set(ui, "goldSprite", Blank("Gold"));
            Set(ui, "silverSprite", Blank("Silver"));
            Set(ui, "bronzeSprite", Blank("Bronze"));
            Set(board, "playerEntryPrefab", entry);
            return go;
        }

        /// <summary>
        /// Builds the Settings panel: an Audio toggle with separate On and Off labels, plus four
        /// buttons. It returns the panel object.
        /// </summary>
        static GameObject BuildSettings(Transform parent)
        {
            GameObject go = Managers.Panel(parent, "Settings");
            SettingsUI settings = go.AddComponent<SettingsUI>();
            Transform t = go.transform;
            Toggle audio = Add<Toggle>(t, "Audio");
            Set(settings, "audioToggle", audio);
            Set(settings, "audioOn", Label(audio.transform, "On", "AUDIO ON").gameObject);
            Set(settings, "audioOff", Label(audio.transform, "Off", "AUDIO OFF").gameObject);
            Btn(t, "AdPrivacy", settings.OnClickAdPrivacy);
            Btn(t, "Terms", settings.OnClickTOS);
            Set(settings, "privacyBtn", Btn(t, "Privacy", settings.OnClickPrivacyPolicy));
            // Restore looks up GameManager.instance when clicked, not when built, so it reaches
            // whichever GameManager is current at that moment.
            Btn(t, "Restore", () => GameManager.instance.iapManager.RestorePurchases());
            return go;
        }

        /// <summary>
        /// Builds the Profile panel with PlayerProfileUI: rank, XP and high-score labels, a
        /// progress group, a scroll list of future ranks, and two entry templates. It returns the
        /// component.
        /// </summary>
        static PlayerProfileUI BuildProfile(Transform parent)
        {
            GameObject go = Managers.Panel(parent, "Profile");
            PlayerProfileUI profile = go.AddComponent<PlayerProfileUI>();
            Transform t = go.transform;
            Set(profile, "rank", Label(t, "Rank"));
            Set(profile, "rankTitle", Label(t, "RankTitle"));
            Set(profile, "currentXp", Label(t, "XP"));
            Set(profile, "closeTheCircuitHighscore", Label(t, "CloseTheCircuitHighscore"));
            Set(profile, "unlockTheLockHighscore", Label(t, "UnlockTheLockHighscore"));
            GameObject progress = Obj("Progress", t);
            Set(profile, "progressGroup", progress);
            Set(profile, "currentRank", Label(progress.transform, "CurrentRank"));
            Set(profile, "nextRank", Label(progress.transform, "NextRank"));
            Set(profile, "progressFill", Img(progress.transform, "Fill"));
            // MaxRank sits beside the Progress group rather than inside it.
            Set(profile, "maxRank", Label(t, "MaxRank", "MAX RANK").gameObject);
            Transform future = Obj("FutureRankPanel", t).transform;
            ScrollRect scroll = Add<ScrollRect>(future, "Scroll");
            Set(profile, "scrollRect", scroll);
            GameObject content = Obj("Content", scroll.transform);
            scroll.content = content.GetComponent<RectTransform>();
            Set(profile, "futureRanksContent", content);
            Set(profile, "shardIcon", Blank("Crystals"));
            Set(profile, "bitIcon", Blank("Bits"));
            Btn(t, "Ok", profile.OnClickOk);

            // The FutureRankEntry template has a CanvasGroup and Rank, XP and RankTitle labels.
            // Its Rewards group holds shard and bit icons with values, plus a Weapon icon group
            // created with the false flag, and a CLAIMED label sits outside Rewards.
            GameObject entry = EngineHost.CreatePrefab("FutureRankEntry");
            entry.AddComponent<RectTransform>();
            entry.AddComponent<CanvasGroup>();
            Transform e = entry.transform;
            Label(e, "Rank");
            Label(e, "XP");
            Label(e, "RankTitle");
            Transform rewards = Obj("Rewards", e).transform;
            Img(rewards, "ShardIcon");
            Label(rewards, "ShardValue");
            Img(rewards, "BitIcon");
            Label(rewards, "BitValue");
            Img(Obj("Weapon", rewards, false).transform, "Icon");
            Label(e, "RewardClaimed", "CLAIMED");
            Set(profile, "futureRankEntryPrefab", entry);
            // MaxRankEntry is a second, separate template with one fixed label.
            GameObject max = EngineHost.CreatePrefab("MaxRankEntry");
            max.AddComponent<RectTransform>();
            Label(max.transform, "Label", "YOU HAVE REACHED THE MAX RANK");
            Set(profile, "maxRankEntryPrefab", max);
            return profile;
        }

        /// <summary>
        /// Builds the Clues panel with CluesUI and one title label per clue source. The menu gets
        /// the CluesUI as clueGroup.
        /// </summary>
        static void BuildClues(Transform parent, MainMenuUI menu)
        {
            GameObject go = Managers.Panel(parent, "Clues");
            CluesUI clues = go.AddComponent<CluesUI>();
            Set(menu, "clueGroup", clues);
            Set(clues, "chadClues", Label(go.transform, "ChadClues", "CHAD'S CLUES").gameObject);
            Set(clues, "vyClues", Label(go.transform, "VyClues", "VY'S CLUES").gameObject);
            Set(clues, "hackerClues", Label(go.transform, "HackerClues", "HACKER CLUES").gameObject);
            // The Close lambda captures go, so it plays the click sound and hides this Clues panel
            // without going through CluesUI.
            Btn(go.transform, "Close", () =>
            {
                AudioManager.instance.PlaySoundEffect(Constants.Audio.CLICK);
                go.SetActive(false);
            });
        }
    }
}
