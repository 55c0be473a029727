/*
 * Drives the game end to end through a scripted player that launches it, clicks UI paths, waits
 * simulated seconds, toggles connectivity and runs console commands. Each test then checks the UI
 * text dumped by player.Show(), the saved PlayerPrefs and the captured Log. Menu writes progress,
 * currencies and the ad-consent flag into PlayerPrefs before Launch, because the game reads them
 * as it starts. Restart followed by Launch checks what a relaunch keeps, and anything written
 * between the two calls is what the new launch finds. The tests cover the intel links, the
 * first-launch video, the shop, weapons, the leaderboard, score reporting, free rewards and the
 * analytics services.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 5, 9, 10, 11, 12, 17, 19: intel, shop, weapons, leaderboard, free rewards, video, services.</summary>
    public class ServicesJobsTests : PlayerTest
    {
        /// <summary>
        /// Reaches the menu with no lesson in the way: 5000 XP by default, every tutorial key set,
        /// the given bits and shards, and the personalized-ads prompt marked as already shown so no
        /// consent dialog is raised over the menu.
        /// </summary>
        void Menu(int xp = 5000, int bits = 0, int shards = 0)
        {
            Progress(xp, AllTutorials);
            PlayerPrefs.SetInt("bits", bits);
            PlayerPrefs.SetInt("shards", shards);
            PlayerPrefs.SetInt(Constants.PlayerPrefs.IS_PERSONLIZED_ADS_POPUP_SHOWN, 1);
            Launch();
        }

        void Launch()
        {
            // Gives start-up eight simulated seconds before any click, so the menu is ready when
            // the test begins clicking.
            player.Start();
            player.Wait(8f);
        }

        [Fact]
        public void IntelLinksListThePlaylistAndPlayTheTappedStream()
        {
            // An empty JSON object defines no playlist, so the Intel panel has nothing to list and
            // shows its stay-tuned message.
            string playlists = Path.Combine(data, "playlists.json");
            File.WriteAllText(playlists, "{}");
            YouTubeDataApi.YouTubeDataApiServer.PlaylistFile = playlists;
            Menu();
            player.Click("MainMenu/Home/Intel");
            player.Wait(3f);
            Assert.Contains("MainMenu/Intel/ErrorMessage: STAY TUNED, WE WILL BE POSTING LINKS SOON.", player.Show());
            player.Click("MainMenu/Intel/Close");
            // One open while offline and another after reconnecting must still end on the
            // stay-tuned message, not on the connection-failure text used when a playlist exists.
            player.Execute("offline");
            player.Click("MainMenu/Home/Intel");
            player.Wait(3f);
            player.Click("MainMenu/Intel/Close");
            player.Execute("online");
            player.Click("MainMenu/Home/Intel");
            player.Wait(3f);
            Assert.Contains("MainMenu/Intel/ErrorMessage: STAY TUNED, WE WILL BE POSTING LINKS SOON.", player.Show());

            // Builds five entries under one playlist key using single quotes and swaps them for
            // double quotes afterwards; for n = "two" the entry is {"title": "Title two",
            // "description": "About two", "videoId": "id-two"}.
            File.WriteAllText(playlists, ("{'YOUR_PLAYLIST_ID': [" + string.Join(",", Array.ConvertAll(new[] { "one", "two", "three", "four", "five" },
                n => "{'title': 'Title " + n + "', 'description': 'About " + n + "', 'videoId': 'id-" + n + "'}")) + "]}").Replace('\'', '"'));
            Restart();
            // The path is set again after Restart and before Launch so the relaunched game reads
            // the five-entry file.
            YouTubeDataApi.YouTubeDataApiServer.PlaylistFile = playlists;
            Launch();
            player.Execute("offline");
            player.Click("MainMenu/Home/Intel");
            player.Wait(3f);
            // With a playlist defined, opening the panel while offline gives the
            // connection-failure text instead of the stay-tuned one.
            Assert.Contains("MainMenu/Intel/ErrorMessage: FAILED TO LOAD INTEL LINKS. CHECK INTERNET CONNECTION.", player.Show());
            player.Click("MainMenu/Intel/Close");
            player.Execute("online");
            player.Click("MainMenu/Home/Intel");
            player.Wait(3f);
            string shown = player.Show();
            // Entries are cloned in playlist order with zero-based indexes and upper-cased text:
            // [1] holds "two" and [3] holds "four". The fifth entry is absent, so at most four are
            // listed.
            Assert.Contains("Content/IntelEntry(Clone)[1]/Title: TITLE TWO", shown);
            Assert.Contains("Content/IntelEntry(Clone)[3]/Description: ABOUT FOUR", shown);
            Assert.DoesNotContain("FIVE", shown);

            // Tapping the second entry plays its video in the shared UIHelper panel, with the URL
            // built from the watch address plus the entry's videoId.
            player.Click("MainMenu/Intel/Scroll/Content/IntelEntry(Clone)[1]");
            player.Wait(2f);
            VideoPlayer video = Get<VideoPlayer>("UIHelper/Video");
            Assert.True(Active("UIHelper/Video/Panel") && video.isPlaying);
            Assert.Equal("https://www.youtube.com/watch?v=id-two", video.url);

            player.Click("UIHelper/Video/Panel/Close");
            player.Click("MainMenu/Intel/Close");
            // Closing the panel removes the cloned entries, leaving the scroll content empty for
            // the next open.
            Assert.Equal(0, EngineHost.Find("MainMenu/Intel/Scroll/Content").transform.childCount);
        }

        [Fact]
        public void VideoPanelPlaysTheFirstLaunchClipFollowsTheDeviceRestartsAndCloses()
        {
            // No progress is seeded, so this is a first launch and the FirstLaunch clip plays by
            // itself.
            player.Start();
            VideoPlayer video = null;
            // The lambda assigns video as it polls, so the later checks reuse the same
            // VideoPlayer; the null-conditional covers frames before the UIHelper object exists.
            Until(() => (video = EngineHost.Find("UIHelper/Video")?.GetComponent<VideoPlayer>()) != null
                && video.clip != null && video.clip.name == "FirstLaunch" && video.isPlaying, 15f);
            Assert.True(Active("UIHelper/Video/Panel/Close") && !Active("UIHelper/Video/Panel/Restart"));

            // Rotating swaps the portrait Close button for LandscapeClose and back, so only the
            // button matching the orientation is active.
            player.Rotate("landscape");
            player.Wait(0.1f);
            Assert.True(Active("UIHelper/Video/Panel/LandscapeClose") && !Active("UIHelper/Video/Panel/Close"));
            player.Rotate("portrait");
            player.Wait(0.1f);
            Assert.True(Active("UIHelper/Video/Panel/Close") && !Active("UIHelper/Video/Panel/LandscapeClose"));

            // Restart appears only once the clip has ended; clicking it replays the clip and hides
            // the button until the clip ends again.
            Until(() => Active("UIHelper/Video/Panel/Restart"), 6f);
            player.Click("UIHelper/Video/Panel/Restart");
            Assert.True(video.isPlaying && !Active("UIHelper/Video/Panel/Restart"));
            Until(() => Active("UIHelper/Video/Panel/Restart"), 6f);

            player.Click("UIHelper/Video/Panel/Close");
            // Close hides the panel and also stops playback.
            Assert.False(Active("UIHelper/Video/Panel") || video.isPlaying);
        }

        [Fact]
        public void ShopConvertsCrystalsAndTheStoreAnswersUnpaid()
        {
            // 300 shards are enough for the first two bit packs but not for the third.
            Menu(bits: 100, shards: 300);
            player.Click("MainMenu/BottomGroup/Shop");
            player.Wait(1f);
            // The carousel dots start on Merch and move to Feature about seven seconds later.
            // Reopening the shop starts again from Merch.
            Assert.Equal("DotActive", Get<Image>("MainMenu/Shop/Dots/Merch").sprite.name);
            player.Wait(7f);
            Assert.Equal("DotActive", Get<Image>("MainMenu/Shop/Dots/Feature").sprite.name);
            Assert.Equal("DotInactive", Get<Image>("MainMenu/Shop/Dots/Merch").sprite.name);
            player.Click("MainMenu/BottomGroup/Home");
            player.Click("MainMenu/BottomGroup/Shop");
            player.Wait(1f);
            Assert.Equal("DotActive", Get<Image>("MainMenu/Shop/Dots/Merch").sprite.name);
            player.Click("MainMenu/Shop/BitPack1");
            // Conversions need a confirmation; BitPack1 turns 6 crystals into 200 bits.
            Assert.Contains("UIHelper/Confirm/Message: CONVERT 6 CRYSTALS INTO 200 BITS?", player.Show());
            player.Click("UIHelper/Confirm/Yes");
            player.Wait(3f);
            player.Click("MainMenu/Shop/BitPack2");
            player.Click("UIHelper/Confirm/Yes");
            player.Wait(3f);
            // BitPack1 leaves 100 + 200 = 300 bits and 300 - 6 = 294 shards. BitPack2 therefore
            // added 3000 bits for 80 shards, giving 3300 and 214.
            Assert.Equal((3300, 214), (PlayerPrefs.GetInt("bits"), PlayerPrefs.GetInt("shards")));
            player.Click("MainMenu/Shop/BitPack3");
            // BitPack3 costs more than the 214 shards left, so a notice replaces the confirmation.
            Assert.Contains("UIHelper/Notify/Message: NOT ENOUGH <color=#00C8FF>CRYSTALS</color>!", player.Show());
            Assert.False(Active("UIHelper/Confirm"));
            player.Click("UIHelper/Notify/Ok");

            // The shard packs and the feature bundle go through the store, which declines payment
            // here; each shows the failure notice, and neither balance changes.
            foreach (string pack in new[] { "ShardPack1", "Carousel/Content/FeatureBundle", "ShardPack3" })
            {
                player.Click("MainMenu/Shop/" + pack);
                player.Wait(1f);
                Assert.Contains("UIHelper/Notify/Title: PURCHASE FAILURE\nUIHelper/Notify/Message: PAYMENTDECLINED", player.Show());
                player.Click("UIHelper/Notify/Ok");
            }
            Assert.Equal((3300, 214), (PlayerPrefs.GetInt("bits"), PlayerPrefs.GetInt("shards")));
            // Offline, a store purchase fails at once with the network notice, while the Merch
            // tile still opens the shop web page through OpenURL.
            player.Execute("offline");
            player.Click("MainMenu/Shop/ShardPack2");
            Assert.Contains("UIHelper/Notify/Message: NETWORK FAILURE. PLEASE RECONNECT AND TRY AGAIN.", player.Show());
            player.Click("MainMenu/Shop/Carousel/Content/Merch");
            Assert.Contains("OpenURL: https://shop.publisher.example/collections/creator-merch", Log);
        }

        /// <summary>
        /// Path of the cloned weapon rows; a bracketed index picks one row, and the bare path
        /// matches the first row.
        /// </summary>
        const string Weapons = "MainMenu/OpX/Scroll/Content/WeaponEntry(Clone)";

        /// <summary>
        /// Clicking the row's Normal view expands it, and then the named button is clicked in the
        /// expanded popup.
        /// </summary>
        void Weapon(int i, string button)
        {
            player.Click(Weapons + "[" + i + "]/Normal");
            player.Click(Weapons + "[" + i + "]/ExpandedPopup/" + button);
        }

        [Fact]
        public void WeaponsAreBoughtSelectedAndKeptAfterARestart()
        {
            // 1300 bits cover weapons 0 and 1 but not weapon 2.
            Menu(bits: 1300);
            player.Click("MainMenu/BottomGroup/OpX");
            Weapon(0, "Buy");
            Assert.Contains("MainMenu/OpX/WeaponPurchased/Info/Title: THROWING STARS", player.Show());
            player.Click("MainMenu/OpX/WeaponPurchased/Claim");
            Weapon(2, "Buy");
            Assert.Contains("UIHelper/Notify/Message: NOT ENOUGH BITS", player.Show());
            player.Click("UIHelper/Notify/Ok");
            Weapon(1, "Buy");
            player.Click("MainMenu/OpX/WeaponPurchased/Claim");
            // Buying weapon 1 spent 1200 bits in all, leaving 100, and buying also selected that
            // weapon.
            Assert.Equal((100, 1), (PlayerPrefs.GetInt("bits"), PlayerPrefs.GetInt("selectedWeaponIndex")));
            Weapon(0, "Select");
            // The string holds one character per weapon, with 1 for bought: nine weapons, the
            // first two owned.
            Assert.Equal("110000000", PlayerPrefs.GetString("isWeaponBought"));
            // As saved before the weapon list grew.
            PlayerPrefs.SetString("isWeaponBought", "11");

            // After the relaunch the shortened string must still load. Weapon 0 stays selected,
            // weapon 1 is owned and only needs Select, and weapon 2, past the end of the string,
            // is still for sale.
            Restart();
            Launch();
            player.Click("MainMenu/BottomGroup/OpX");
            Assert.Equal("Selected", Get<Image>(Weapons + "/StatusIcon").sprite.name);
            Assert.Equal("Unselected", Get<Image>(Weapons + "[1]/StatusIcon").sprite.name);
            Weapon(2, "Buy");
            Assert.Contains("UIHelper/Notify/Message: NOT ENOUGH BITS", player.Show());
            player.Click("UIHelper/Notify/Ok");
            Weapon(1, "Select");
            Assert.Equal(1, PlayerPrefs.GetInt("selectedWeaponIndex"));
            Assert.Equal("Selected", Get<Image>(Weapons + "[1]/StatusIcon").sprite.name);
        }

        /// <summary>
        /// Scroll content that holds the cloned leaderboard rows.
        /// </summary>
        const string Scores = "MainMenu/Leaderboard/Scores/Scroll/Content";

        /// <summary>
        /// Going through Home first closes the leaderboard so the next click opens it afresh, and
        /// two seconds let its scores load.
        /// </summary>
        void OpenLeaderboard()
        {
            player.Click("MainMenu/BottomGroup/Home");
            player.Click("MainMenu/BottomGroup/Leaderboard");
            player.Wait(2f);
        }

        [Fact]
        public void LeaderboardShowsTheWeeklyTopWithThePlayerAndPagesOnScroll()
        {
            Menu();
            OpenLeaderboard();
            // No score has been posted yet, so the empty-board status shows.
            Assert.Contains("MainMenu/Leaderboard/Status/Description: LOOKS LIKE NO ONE IS HERE", player.Show());
            // Posts 45 scores from 1000 down to 560 in steps of 10, with Ninja0 highest.
            for (int i = 0; i < 45; i++)
            {
                player.Execute("score u" + i + " Ninja" + i + " " + (1000 - i * 10));
            }
            OpenLeaderboard();
            Transform content = EngineHost.Find(Scores).transform;
            // The first page holds 20 rows, rank 1 first, with the score grouped by thousands.
            Assert.Equal(20, content.childCount);
            Assert.Contains("(Clone)/Rank: 1\n" + Scores + "/LeaderboardEntry(Clone)/Name: Ninja0\n" + Scores + "/LeaderboardEntry(Clone)/Score: 1,000", player.Show());
            // Scrolling near the bottom loads the next 20 rows at once. Later the last five rows
            // and the player's own row arrive, 46 in all, with the player ranked 46th and marked
            // by IsPlayer.
            player.Scroll("MainMenu/Leaderboard/Scores/Scroll", -0.1f);
            player.Wait(0.1f);
            Assert.Equal(40, content.childCount);
            player.Wait(2f);
            Assert.Equal(46, content.childCount);
            Assert.Contains("[45]/Rank: 46\n" + Scores + "/LeaderboardEntry(Clone)[45]/Name: Player", player.Show());
            Assert.True(Active(Scores + "/LeaderboardEntry(Clone)[45]/IsPlayer"));

            // When signed out, the board asks for a Play Games login; signing in again reloads the
            // first 20 rows.
            player.Click("MainMenu/Leaderboard/SignOut");
            OpenLeaderboard();
            Assert.Contains("MainMenu/Leaderboard/Status/Description: YOU MUST BE LOGGED INTO GOOGLE PLAY GAMES", player.Show());
            player.Click("MainMenu/Leaderboard/SignIn");
            OpenLeaderboard();
            Assert.Equal(20, content.childCount);
        }

        [Fact]
        public void ARunIsReportedOnTopOfTheStoredTotal()
        {
            // The score command runs before Menu so the stored total of 400 is in place when the
            // game starts and loads it into leaderboardScore.
            player.Execute("score local Player 400");
            Menu();
            Assert.Equal(400, PlayerPrefs.GetInt("leaderboardScore"));
            player.Click("MainMenu/Home/PlayGroup/Play");
            player.Wait(1f);
            MiniGameScoring scoring = Get<MiniGameScoring>("SOLDEREXGame");
            // Taps only while a target is under the marker. Once level 2 is reached the lambda
            // stops tapping, so the run ends and the continue offer appears.
            Until(() =>
            {
                if (UnderMarker != null)
                {
                    player.Tap(540f, 600f);
                }
                return scoring.level == 2;
            }, 60f);
            Until(() => Active("GameUI/continueGroup"), 60f);
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(1f);
            Assert.True(scoring.runScore > 0);
            // After skipping, the run's score is added to the stored 400 and reported.
            Assert.Equal(400 + scoring.runScore, PlayerPrefs.GetInt("leaderboardScore"));
            Assert.Contains("Reported score successfully", Log);
        }

        [Fact]
        public void FreeRewardsPayBitsThenCrystalsThenCoolDown()
        {
            // At 0 XP with only the intro done, the reward button is refused with the rank 5 hint
            // and its panel stays shut.
            Progress(0, Tutorial.INTRO_COMPLETE_KEY);
            Launch();
            player.Click("MainMenu/Home/Reward");
            Assert.Contains("UIHelper/UnlocksAt/Label: UNLOCKS AT RANK 5", player.Show());
            Assert.False(Active("MainMenu/FreeRewards/Panel"));

            Restart();
            Menu();
            // Offline, the reward button shows a no-connection notice instead of the panel.
            player.Execute("offline");
            player.Click("MainMenu/Home/Reward");
            Assert.Contains("UIHelper/Notify/Title: NO CONNECTION", player.Show());
            player.Click("UIHelper/Notify/Ok");
            player.Execute("online");
            player.Wait(2f);
            player.Click("MainMenu/Home/Reward");
            // The three ads pay in a set order, each watched for six seconds and then claimed: 50
            // + 100 + 150 = 300 bits. The third ad's five crystals come as a separate claim.
            foreach ((string label, string quantity) in new[] { ("FREE", "50 BITS"), ("BONUS", "100 BITS"), ("SUPER", "150 BITS + 5 CRYSTALS") })
            {
                Assert.Contains("Panel/Label: " + label + " REWARD\nMainMenu/FreeRewards/Panel/WatchAd/Info/Quantity: " + quantity, player.Show());
                player.Click("MainMenu/FreeRewards/Panel/WatchAd/Watch");
                player.Wait(6f);
                player.Click("MainMenu/FreeRewards/Panel/ClaimReward/Claim");
                player.Wait(4f);
            }
            Assert.Equal((300, 0), (PlayerPrefs.GetInt("bits"), PlayerPrefs.GetInt("shards")));
            Assert.Contains("ClaimReward/Title: CRYSTALS\nMainMenu/FreeRewards/Panel/ClaimReward/Value: 5", player.Show());
            player.Click("MainMenu/FreeRewards/Panel/ClaimReward/Claim");
            player.Wait(4f);
            // After the third reward the counter stands at 3 and the button shows a countdown
            // starting with 29:5. Clicking the button opens nothing while the countdown runs.
            Assert.Equal((300, 5, 3), (PlayerPrefs.GetInt("bits"), PlayerPrefs.GetInt("shards"), PlayerPrefs.GetInt("currentRepeatedRewardedVideoAd")));
            Assert.Matches("MainMenu/Home/Reward/Status: 29:5\\d\n", player.Show());
            player.Click("MainMenu/Home/Reward");
            Assert.False(Active("MainMenu/FreeRewards/Panel"));

            // The Scheduler keeps the reset time on the wall clock (DateTime.Now): no simulated wait ends it,
            // so the stored reset time is moved into the past and the game relaunched.
            PlayerPrefs.SetString("rrvaKey", DateTime.Now.AddSeconds(-1).ToString());
            Restart();
            Launch();
            // Once the reset time has passed, the relaunch puts the counter back to 0 and offers
            // the first tier again.
            Assert.Contains("MainMenu/Home/Reward/Status: FREE REWARD", player.Show());
            Assert.Equal(0, PlayerPrefs.GetInt("currentRepeatedRewardedVideoAd"));
            player.Click("MainMenu/Home/Reward");
            Assert.Contains("MainMenu/FreeRewards/Panel/Label: FREE REWARD", player.Show());
        }

        [Fact]
        public void ServicesLogEventsKeepTheDynamicLinkAndStartAttribution()
        {
            // Launching logs the attribution launch and leaves Firebase ready. Opening the shop
            // logs store_visit to Unity Analytics, Firebase and AppsFlyer, in that order.
            Menu();
            Assert.Contains("AppsFlyer app launch: com.example.app", Log);
            Assert.True(Get<FirebaseManager>("GameManager").isFirebaseReady);
            player.Click("MainMenu/BottomGroup/Shop");
            Assert.Contains("Unity Analytics event: store_visit {}\nFirebase event: store_visit {}\nAppsFlyer event: store_visit {}", Log);

            const string url = "https://example.page.link/promo?src=yt";
            // A received dynamic link is saved in PlayerPrefs, copied to the player profile and
            // set as a Firebase user property.
            player.Execute("link " + url);
            Assert.Equal(url, PlayerPrefs.GetString("deepLink"));
            Assert.Equal(url, GameManager.instance.playerProfile.deepLink);
            Assert.Contains("Firebase user property: DeepLink=" + url, Log);

            player.Click("MainMenu/BottomGroup/Settings");
            // Restoring purchases is refused on Android and only logs the failure.
            player.Click("MainMenu/Settings/Restore");
            Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = Android", Log);
        }
    }
}
