/*
 * Walks the tutorial chain lesson by lesson. Each test seeds XP and the lesson keys already done,
 * starts the main menu, and advances the typed-out messages by tapping. It clicks the highlighted
 * copies that a lesson puts under UIHelper/Tutorial/Highlighted. A lesson counts as done when its
 * PlayerPrefs key exists and its finish event appears in Log, and each finish event is expected
 * exactly once. Refused checks that a locked tab or button answers a click with the rank hint
 * instead of opening. Later lessons are reached by seeding the earlier keys rather than playing
 * through them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 8: the tutorial chain, lesson by lesson, as the rank rises.</summary>
    public class TutorialTests : PlayerTest
    {
        /// <summary>
        /// Highlighted copies take the original's name with a (Clone) suffix, and clicking a copy
        /// does what clicking the original would.
        /// </summary>
        const string Copies = "UIHelper/Tutorial/Highlighted/";
        static TutorialUI Lessons => UIHelper.instance.tutorialUI;
        /// <summary>
        /// Returns an empty string when no message panel is showing, so an empty result means no
        /// lesson is speaking.
        /// </summary>
        static string Message => Active("UIHelper/Tutorial/MessagePanel") ? Text("UIHelper/Tutorial/MessagePanel/Message") : "";
        static bool Key(string key) => PlayerPrefs.HasKey(key);
        /// <summary>
        /// Counts whole lines only, so an event logged with parameters is not counted.
        /// </summary>
        int Events(string step) => Log.Split('\n').Count(l => l == "Firebase event: " + step + " {}");

        /// <summary>The menu at the rank of that XP with those lessons done, after its first lesson has started.</summary>
        void Menu(int xp, params string[] done)
        {
            Progress(xp, done);
            player.Start("MainMenu");
            player.Wait(1.5f);
        }

        /// <summary>Taps until the typed-out message holds those words.</summary>
        void TapTo(string words)
        {
            // Stops once the words are there and typing has finished, so a further tap cannot skip
            // past the wanted message. Twelve taps 1.5 s apart bound the search, and a failed
            // assertion carries the UI dump.
            for (int i = 0; i < 12 && !(Message.Contains(words) && Lessons.isMessageComplete); i++)
            {
                player.Tap(540, 500);
                player.Wait(1.5f);
            }
            Assert.True(Message.Contains(words), Message + "\n" + player.Show());
        }

        /// <summary>Closes the lesson's video after it has played.</summary>
        void Video()
        {
            // Waits 5.5 s so the clip has played before the panel is closed.
            player.Wait(5.5f);
            player.Click("UIHelper/Video/Panel/Close");
            player.Wait(1f);
        }

        /// <summary>True when a click refused the tab or button with the rank hint.</summary>
        bool Refused(string path, int rank)
        {
            player.Click(path);
            // The hint is read straight after the click, while it shows; the wait afterwards lets
            // the hint go before the next step.
            bool refused = Active("UIHelper/UnlocksAt") && Text("UIHelper/UnlocksAt/Label") == "UNLOCKS AT RANK " + rank;
            player.Wait(3.5f);
            return refused;
        }

        [Fact]
        public void LessonsComeInRankOrderAndOnlyOnce()
        {
            // At 1000 XP with only the intro done, the first pending lesson is the hacker updates
            // one.
            Menu(1000, Tutorial.INTRO_COMPLETE_KEY);
            TapTo("SECRET MESSAGES");
            // While that lesson runs, the real left group is refused with the rank 2 hint.
            Assert.True(Refused("MainMenu/LeftGroup", 2));
            // The tap after the full message finishes the lesson and logs its event.
            player.Tap(540, 500);
            Assert.True(Key(Tutorial.HACKER_UPDATES_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_hacker_update_tutorial"));

            // The clues lesson follows at once and opens the clues for its tap.
            TapTo("TAP ABOVE");
            player.Click(Copies + "LeftGroup(Clone)");
            player.Wait(0.5f);
            Assert.True(Active("MainMenu/Clues/ChadClues"));
            Assert.True(Key(Tutorial.CLUE_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_clues_tutorial"));
            // Finishing the clues lesson does not also finish the close the circuit lesson.
            Assert.False(Key(Tutorial.CTC_COMPLETE_KEY));

            // The next launch skips both done lessons and starts the next one of the chain.
            Restart();
            player.Start("MainMenu");
            player.Wait(1.5f);
            TapTo("ANOTHER");
            // The event counts are unchanged, so neither finished lesson ran again after the
            // restart.
            Assert.Equal(1, Events("finish_hacker_update_tutorial"));
            Assert.Equal(1, Events("finish_clues_tutorial"));

            // Every lesson done: none starts.
            Restart();
            Progress(1000, AllTutorials);
            player.Start("MainMenu");
            player.Wait(3f);
            Assert.Equal("", Message);
            // With every key set, no message shows and no highlighted copy is made.
            Assert.Empty(Lessons.transform.Find("Highlighted").Cast<Transform>());
        }

        [Fact]
        public void IntroPlaysTheTutorialLevelThenReloadsANormalGame()
        {
            // With no progress at all, the launch opens with the video, and the shop is refused
            // with the rank 5 hint.
            player.Start();
            player.Wait(6f);
            Assert.True(Active("UIHelper/Video/Panel"));
            Assert.True(Refused("MainMenu/BottomGroup/Shop", 5));
            player.Click("UIHelper/Video/Panel/Close");
            player.Wait(1f);
            TapTo("WELCOME");
            TapTo("STOP THE");
            // first_launch is logged only by the tap after the STOP THE message.
            Assert.Equal(0, Events("first_launch"));
            player.Tap(540, 500);
            Assert.Equal(1, Events("first_launch"));
            player.Wait(1f);

            player.Click(Copies + "PlayGroup(Clone)/Play");
            player.Wait(1f);
            // The highlighted Play starts the tutorial level in the UnlockTheLock scene.
            Assert.Equal("UnlockTheLock", Scene);
            Video();
            TapTo("NOW!!");
            // The tutorial level has exactly one waiting target, and the marker is on it when the
            // message ends.
            SOLDEREXTarget target = Assert.Single(Targets, t => t.IsWaitingForTrigger());
            Assert.True(target.OnTarget(Marker));
            player.Tap(540, 500);
            player.Wait(0.5f);
            Assert.False(target.IsWaitingForTrigger());
            // Clearing the target alone does not finish the intro; the tap after KEEP REMOVING
            // does.
            Assert.False(Key(Tutorial.INTRO_COMPLETE_KEY));

            TapTo("KEEP REMOVING");
            player.Tap(540, 500);
            Assert.True(Key(Tutorial.INTRO_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_solderex_tutorial"));
            player.Wait(5f);
            // Five seconds later the tutorial level has given way to a normal game at level 1.
            Assert.False(GameManager.instance.isGameTutorial);
            Assert.True(Active("GameUI/gamePanel"));
            Assert.Equal("1", Text("GameUI/gamePanel/levelNumber"));
        }

        [Fact]
        public void CloseTheCircuitLessonSwapsOnce_AppliesTheHack_AndReloads()
        {
            // 250 XP with the first three lessons done starts the close the circuit lesson at its
            // Play copy.
            Menu(250, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY);
            player.Click(Copies + "PlayGroup(Clone)/Play");
            player.Wait(1f);
            Assert.True(GameManager.instance.isGameTutorial);
            Video();
            TapTo("SWAP TILES");

            Transform board = EngineHost.Find("BoardCanvas/BoardRoot/Board").transform;
            // The tutorial board has four tiles and only the middle two can move, so the one swap
            // is the only possible move.
            Assert.Equal(4, board.childCount);
            CircuitTile[] tiles = board.Cast<Transform>().Select(t => t.GetComponent<CircuitTile>()).ToArray();
            Assert.Equal(new[] { false, true, true, false }, tiles.Select(t => t.isMovable));
            Swap(tiles[1], tiles[2]);
            player.Wait(1f);
            TapTo("APPLY HACK");
            // After the swap every tile is locked until the hack is applied.
            Assert.All(tiles, t => Assert.False(t.isMovable));

            player.Click("BoardCanvas/ApplyHack");
            player.Wait(4f);
            TapTo("THANKS");
            Assert.False(Key(Tutorial.CTC_COMPLETE_KEY));
            player.Tap(540, 500);
            // The key is written only by the tap after the THANKS message.
            Assert.True(Key(Tutorial.CTC_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_ctc_tutorial"));
            player.Wait(1f);
            Assert.False(GameManager.instance.isGameTutorial);
            // Afterwards the tutorial game is replaced by a normal board of nine tiles.
            Assert.Equal(9, EngineHost.Find("BoardCanvas/BoardRoot/Board").transform.childCount);
        }

        [Fact]
        public void RankScreenThenLeaderboardLesson_LeaderboardLockedBefore()
        {
            // At 450 XP with four lessons done, the leaderboard is still refused with the rank 4
            // hint while the rank lesson starts.
            Menu(450, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY, Tutorial.CTC_COMPLETE_KEY);
            Assert.True(Refused("MainMenu/BottomGroup/Leaderboard", 4));
            Assert.False(Active("MainMenu/Leaderboard"));
            TapTo("SPY NINJA RANK");
            player.Click(Copies + "CenterGroup(Clone)/Profile");
            player.Wait(1.5f);
            Assert.True(Active("MainMenu/Profile"));
            // The profile shows a highlighted copy of the future rank panel, and one tap then
            // finishes the lesson.
            Assert.NotNull(EngineHost.Find(Copies + "FutureRankPanel(Clone)"));
            player.Tap(540, 500);
            Assert.True(Key(Tutorial.RANK_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_rank_tutorial"));

            // Closing the profile starts the leaderboard lesson; its copy opens the tab.
            player.Click("MainMenu/Profile/Ok");
            player.Wait(1.5f);
            TapTo("SCORE SECTION");
            player.Click(Copies + "Leaderboard(Clone)");
            Assert.True(Active("MainMenu/Leaderboard"));
            Video();
            TapTo("THE MORE");
            Assert.False(Key(Tutorial.LEADERBOARD_COMPLETE_KEY));
            player.Tap(540, 500);
            Assert.True(Key(Tutorial.LEADERBOARD_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_score_tutorial"));
            // After both lessons, OpX is still refused with the rank 5 hint.
            Assert.True(Refused("MainMenu/BottomGroup/OpX", 5));
        }

        [Fact]
        public void OpXAndShopLessonBuysTheFirstWeapon_ThenFreeRewardsAndEnd()
        {
            // Six crystals pay for exactly one BitPack1 conversion of 6 crystals into 200 bits,
            // and 200 bits buy the first weapon, leaving both balances at 0.
            PlayerPrefs.SetInt("shards", 6);
            Menu(1000, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY,
                Tutorial.CTC_COMPLETE_KEY, Tutorial.RANK_COMPLETE_KEY, Tutorial.LEADERBOARD_COMPLETE_KEY);
            // At this point the reward button is refused with the rank 5 hint.
            Assert.True(Refused("MainMenu/Home/Reward", 5));
            TapTo("SECRET MISSION");
            player.Click(Copies + "OpX(Clone)");
            Assert.True(Active("MainMenu/OpX"));
            Video();
            TapTo("UNLOCKED");
            player.Tap(540, 500);
            player.Wait(1f);
            player.Click(Copies + "Shop(Clone)");
            Assert.True(Active("MainMenu/Shop"));
            Video();
            player.Wait(1f);
            player.Click(Copies + "BitPack1(Clone)");
            player.Wait(0.5f);
            player.Click(Copies + "Yes(Clone)");
            Assert.Equal(200, GameManager.instance.playerProfile.bits);
            Assert.Equal(0, GameManager.instance.playerProfile.shards);

            player.Wait(0.5f);
            player.Click(Copies + "OpX(Clone)");
            player.Wait(1f);
            player.Click(Copies + "Buy(Clone)");
            Assert.True(GameManager.instance.playerProfile.isWeaponBought[0]);
            Assert.Equal(0, GameManager.instance.playerProfile.bits);
            Assert.True(Active("MainMenu/OpX/WeaponPurchased"));
            player.Wait(0.5f);
            player.Click(Copies + "Claim(Clone)");
            player.Wait(0.5f);
            // The lesson's finish event is logged only when the Home copy is clicked, which also
            // writes both keys.
            Assert.Equal(0, Events("finish_opx_shop_tutorial"));
            player.Click(Copies + "Home(Clone)");
            player.Wait(0.5f);
            Assert.True(Key(Tutorial.OPX_COMPLETE_KEY) && Key(Tutorial.SHOP_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_opx_shop_tutorial"));

            // The free rewards lesson follows; its copy opens the rewards.
            TapTo("LOOK OUT");
            player.Click(Copies + "Reward(Clone)");
            player.Wait(0.5f);
            Assert.True(Active("MainMenu/FreeRewards/Panel"));
            Assert.True(Key(Tutorial.FREE_REWARDS_COMPLETE_KEY));
            Assert.Equal(1, Events("finish_free_reward_tutorial"));
            // Opening the rewards finishes that lesson but not the end of the chain.
            Assert.False(Key(Tutorial.END_COMPLETE_KEY));

            // The end (rank 6) comes on the next lesson check: closing the rewards.
            player.Click("MainMenu/FreeRewards/Panel/Close");
            player.Wait(1f);
            TapTo("SPY NINJA TRAINING");
            TapTo("GOOD LUCK");
            player.Tap(540, 500);
            Assert.True(Key(Tutorial.END_COMPLETE_KEY));
            Assert.Equal("", Message);
        }
    }
}
