/*
 * Plays the Unlock the Lock mini-game inside its scene. Levels are cleared by tapping while the
 * marker is over a waiting target, and a miss ends a level. The tests then check continuing by ad
 * or by bits, the results screen with XP and rank-up rewards, the victory bonus, and the
 * interstitial, rewarded and consent flow for ads. Play seeds progress and starts the game scene
 * directly. Clear and Miss step the engine frame by frame so a tap lands exactly when the marker
 * is, or is not, over a target. Several tests write MiniGameScoring fields, set a private field
 * through Build.Set or call a private GameUI method by reflection, so they reach a state without
 * playing many levels. Ad views are counted per placement from the Firebase ad_view lines in Log.
 */
using System;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 6 (a whole Unlock the Lock run), job 15 (ads and consent), job 18's victory-bonus counter.</summary>
    public class UnlockTheLockTests : PlayerTest
    {
        /// <summary>
        /// Looked up on every access, so it finds the current component after a retry or reload.
        /// </summary>
        static MiniGameScoring Scoring => Get<MiniGameScoring>("SOLDEREXGame");
        /// <summary>
        /// Builds a fresh array on each access from the targets waiting at that moment.
        /// </summary>
        static SOLDEREXTarget[] Waiting => Targets.Where(t => t.IsWaitingForTrigger()).ToArray();
        /// <summary>
        /// Matches by prefix, so further parameters after the placement still count.
        /// </summary>
        int AdViews(string placement) => Log.Split('\n').Count(l => l.StartsWith("Firebase event: ad_view {placement=" + placement));

        /// <summary>The game scene with the intro done, past the first countdown.</summary>
        void Play(int xp = 0, int bits = 0)
        {
            // The intro key keeps the tutorial level from starting, and the bits are written
            // before the scene starts so the game loads them.
            Progress(xp, Tutorial.INTRO_COMPLETE_KEY);
            PlayerPrefs.SetInt("bits", bits);
            player.Start("UnlockTheLock");
            player.Wait(2f);
        }

        /// <summary>Taps whenever the marker is over a waiting target until none waits; check runs before a tap, its result after.</summary>
        void Clear(Func<SOLDEREXTarget, Action> check = null)
        {
            // Each pass either steps one frame, when nothing is under the marker, or taps. 3600
            // passes bound the loop, and the final assertion fails if targets are still waiting
            // then. The action returned by check runs after the tap, so it can compare the state
            // before and after.
            for (int frame = 0; Waiting.Length > 0 && frame < 3600; frame++)
            {
                SOLDEREXTarget target = UnderMarker;
                if (target == null)
                {
                    EngineHost.Step();
                    continue;
                }
                Action after = check?.Invoke(target);
                player.Tap(540, 500);
                after?.Invoke();
            }
            Assert.Empty(Waiting);
        }

        /// <summary>A tap while the marker is over no target, then the fail flash.</summary>
        void Miss()
        {
            // Steps until the marker is clear of every target so the tap cannot hit one; the 2.5 s
            // wait covers the fail flash.
            while (UnderMarker != null)
            {
                EngineHost.Step();
            }
            player.Tap(540, 500);
            player.Wait(2.5f);
        }

        [Fact]
        public void Job6_RunFromMenuPassesLevelThenFailsToResults()
        {
            // The game starts from launch: five seconds reach the menu, and Play loads the scene
            // behind a countdown.
            Progress(0, Tutorial.INTRO_COMPLETE_KEY);
            player.Start();
            player.Wait(5f);
            player.Click("MainMenu/Home/PlayGroup/Play");
            player.Wait(0.5f);
            Assert.Equal("UnlockTheLock", Scene);
            Assert.True(Active("GameUI/countdownGroup"));
            // The marker shows in the frame the countdown ends, before a tap can be judged.
            Until(() => Time.timeScale == 1f, 1.5f);
            Assert.True(Marker.gameObject.activeSelf);
            Vector3 start = Marker.transform.position;
            player.Wait(0.1f);
            Assert.NotEqual(start, Marker.transform.position);

            Clear();
            // pointsInLevel is read before the level ends, because that value becomes the run's
            // score.
            int pool = Scoring.pointsInLevel;
            player.Wait(4f);
            Assert.Equal(2, Scoring.level);
            Assert.Equal(pool, Scoring.runScore);
            // Level 2 starts with a fresh pool of 150 points.
            Assert.Equal(150, Scoring.pointsInLevel);
            Assert.Contains("GameUI/gamePanel/levelNumber: 2", player.Show());

            Miss();
            // The first miss offers an ad continue, and skipping goes straight to results.
            Assert.True(Active("GameUI/continueGroup/WatchAd"));
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(0.5f);
            Assert.True(Active("GameUI/resultGroup"));
            // The score is shown with thousands grouping. It becomes both the high score and the
            // leaderboard total, since both started at 0.
            Assert.Equal(pool.ToString("N0"), Text("GameUI/resultGroup/Score"));
            Assert.Equal(pool, PlayerPrefs.GetInt("unlockTheLockHighscore"));
            Assert.Equal(pool, PlayerPrefs.GetInt("leaderboardScore"));
            player.Wait(1.5f);
            // XP is 15% of the score, truncated: a pool of 150 would give 22.
            Assert.Equal((int)(0.15f * pool), PlayerPrefs.GetInt("xp"));
        }

        [Fact]
        public void TimerRunningOutFailsAndReversalHitTurnsMarkerRound()
        {
            Play();
            // A level starts with 20 seconds. The continue offer appears once they run out,
            // between 19.5 and 22.5 simulated seconds.
            Assert.Equal(20, Scoring.GetSecondsRemaining());
            player.Wait(19.5f);
            Assert.False(Active("GameUI/continueGroup"));
            player.Wait(3f);
            Assert.True(Active("GameUI/continueGroup"));
            // Consent, then the notice, then about 5.5 s of ad and countdown bring the level back
            // with one waiting target.
            player.Click("GameUI/continueGroup/WatchAd");
            player.Click("UIHelper/AdPrivacy/Yes");
            player.Click("UIHelper/Notify/Ok");
            player.Wait(5.5f);

            // The revived level's target, made a reversal one, plus two more on the next segments.
            SOLDEREXTarget first = Waiting.Single();
            // Turns the revived target into a reversal and places two more targets 30% along the
            // next two layout segments, wrapping round the line. With targetIndex 5 on an 8-point
            // line, they go between points 6 and 7 and between points 7 and 0.
            first.SetType(SOLDEREXTarget.Type.reversalAntiClockwise);
            SOLDEREXTarget[] extra = Targets.Where(t => t.IsAvailable()).Take(2).ToArray();
            LineRenderer line = Get<LineRenderer>("Layout");
            for (int i = 0; i < 2; i++)
            {
                int a = (first.targetIndex + 1 + i) % line.positionCount, b = (a + 1) % line.positionCount;
                extra[i].SetPosition(Vector3.Lerp(line.GetPosition(a), line.GetPosition(b), 0.3f), b);
                extra[i].SetSize(0.8f);
                extra[i].PlaceOnLayout();
                extra[i].SetState(SOLDEREXTarget.State.WaitingForTrigger);
                extra[i].SetType(i == 0 ? SOLDEREXTarget.Type.reversalClockwise : SOLDEREXTarget.Type.normal);
            }
            // Three targets must now be cleared to finish the level.
            Build.Set(Get<SOLDEREXGame>("SOLDEREXGame"), "targetsRequired", 3);

            int reversals = 0;
            Clear(target =>
            {
                // Direction and the other reversal's type are captured before the tap. After the
                // tap, a reversal hit must flip the marker's direction and change the type of the
                // other waiting reversal, while a normal hit keeps the direction. Reversal types
                // are the values at or above reversalClockwise.
                bool clockwise = Marker.isMovingClockwise;
                SOLDEREXTarget other = Waiting.FirstOrDefault(t => t != target && t.type >= SOLDEREXTarget.Type.reversalClockwise);
                SOLDEREXTarget.Type otherType = other != null ? other.type : default;
                bool reversal = target.type >= SOLDEREXTarget.Type.reversalClockwise;
                reversals += reversal ? 1 : 0;
                return () =>
                {
                    Assert.Equal(reversal ? !clockwise : clockwise, Marker.isMovingClockwise);
                    if (reversal && other != null)
                    {
                        Assert.NotEqual(otherType, other.type);
                    }
                };
            });
            // Both reversal targets were hit, and the level still ends normally.
            Assert.Equal(2, reversals);
            player.Wait(4f);
            Assert.Equal(2, Scoring.level);
        }

        [Fact]
        public void PauseFreezesUnpauseCountsDownRestartAndQuitAskFirst()
        {
            Play();
            // A run score is written directly so the pause screen has something to show.
            Scoring.runScore = 50;
            player.Click("GameUI/gamePanel/Pause");
            int seconds = Scoring.GetSecondsRemaining();
            player.Wait(2f);
            // While paused the timer does not move, and unpausing goes through a countdown before
            // time scale is 1 again.
            Assert.Equal(seconds, Scoring.GetSecondsRemaining());
            Assert.Equal("50", Text("GameUI/pauseGroup/RunScore"));
            player.Click("GameUI/pauseGroup/Unpause");
            Assert.True(Active("GameUI/countdownGroup"));
            player.Wait(2f);
            Assert.Equal(1f, Time.timeScale);

            foreach (string choice in new[] { "Restart", "Quit" })
            {
                player.Click("GameUI/gamePanel/Pause");
                player.Click("GameUI/pauseGroup/" + choice);
                // Restart and Quit both ask first. The pause screen stays open under the
                // confirmation, and the scene does not change until Yes.
                Assert.True(Active("UIHelper/Confirm") && Active("GameUI/pauseGroup"));
                Assert.Equal("UnlockTheLock", Scene);
                player.Click("UIHelper/Confirm/Yes");
                player.Wait(0.1f);
                if (choice == "Restart")
                {
                    // Restart clears the run score and replays the countdown; Quit returns to the
                    // menu with time scale back at 1.
                    Assert.Equal(0, Scoring.runScore);
                    Assert.True(Active("GameUI/countdownGroup"));
                    player.Wait(2f);
                }
            }
            Assert.Equal("MainMenu", Scene);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ContinueOfferAdFirstThenBitsAtRisingCostElseNone()
        {
            // 40 bits pay for the 10- and 25-bit continues and leave 5.
            Play(bits: 40);
            Vector3 head = Waiting.Single().headPos;
            Miss();
            // The first continue is offered only as an ad, and afterwards the same level resumes
            // with its target at the same head position.
            Assert.True(Active("GameUI/continueGroup/WatchAd"));
            Assert.False(Active("GameUI/continueGroup/PayToContinue"));
            player.Click("GameUI/continueGroup/WatchAd");
            player.Click("UIHelper/AdPrivacy/Yes");
            player.Click("UIHelper/Notify/Ok");
            player.Wait(3.5f);
            Assert.Equal(1, Scoring.continueNumber);
            Assert.Equal(1, Scoring.level);
            Assert.Equal(head, Waiting.Single().headPos);
            player.Wait(2f);

            // Later continues cost bits at rising prices, 40 - 10 = 30 and then 30 - 25 = 5, and
            // each one revives the same target.
            foreach ((string cost, int left) in new[] { ("10", 30), ("25", 5) })
            {
                Miss();
                Assert.False(Active("GameUI/continueGroup/WatchAd"));
                Assert.Equal(cost, Text("GameUI/continueGroup/PayToContinue/Cost"));
                player.Click("GameUI/continueGroup/PayToContinue");
                Assert.Equal(left, PlayerPrefs.GetInt("bits"));
                player.Wait(2f);
                Assert.Equal(head, Waiting.Single().headPos);
            }
            // With 5 bits left, the third miss offers no continue and goes to results.
            Miss();
            Assert.False(Active("GameUI/continueGroup"));
            Assert.True(Active("GameUI/resultGroup"));
            Assert.Equal(3, Scoring.continueNumber);
        }

        [Fact]
        public void HighscoreIsKeptUnlessBeatenAndTheLastCostHoldsPastTheList()
        {
            PlayerPrefs.SetInt("unlockTheLockHighscore", 500);
            Play(bits: 1000);
            Scoring.runScore = 400;
            Scoring.continueNumber = 1;
            // Index 9 is past the last listed price, so the cost shown is the last one, 200.
            Scoring.currentBitCostIndex = 9;
            Miss();
            Assert.Equal("200", Text("GameUI/continueGroup/PayToContinue/Cost"));
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(0.5f);
            // A run of 400 does not beat the stored 500, so the badge stays hidden and 500 is
            // kept.
            Assert.False(Active("GameUI/resultGroup/NewHighscore"));
            Assert.Equal("500", Text("GameUI/resultGroup/Highscore"));
            Assert.Equal(500, PlayerPrefs.GetInt("unlockTheLockHighscore"));
        }

        [Fact]
        public void ResultXpRankUpsClaimBitsThenCrystalsThenVictoryBonus()
        {
            // A score of 2067 gives 15% = 310 XP, so 90 rises to 400 and passes two ranks.
            Play(xp: 90);
            Scoring.level = 5;
            Scoring.runScore = 2067;
            Miss();
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(0.5f);
            player.Click("GameUI/resultGroup/Retry"); // the XP is still counting: neither an ad nor a retry
            Assert.False(Active("UIHelper/AdPrivacy"));
            Assert.Equal(0, AdViews("SOLDEREX-RestartInter"));
            // Each rank up pays bits and then crystals as separate claims. Ranks 2 and 3 give 50 +
            // 75 = 125 bits and 10 + 2 = 12 crystals.
            foreach ((string rank, int bits, int crystals) in new[] { ("2", 50, 10), ("3", 75, 2) })
            {
                player.Wait(1.5f);
                Assert.Equal(rank, Text("GameUI/rewardPopup/LevelUp/Info/Rank"));
                player.Click("GameUI/rewardPopup/LevelUp/Continue");
                Assert.Equal("BITS " + bits, Text("GameUI/rewardPopup/ClaimReward/Info/Title") + " " + Text("GameUI/rewardPopup/ClaimReward/Info/Value"));
                int before = PlayerPrefs.GetInt("bits");
                player.Click("GameUI/rewardPopup/ClaimReward/Claim");
                player.Wait(4f);
                Assert.Equal(before + bits, PlayerPrefs.GetInt("bits"));
                Assert.Equal("CRYSTALS " + crystals, Text("GameUI/rewardPopup/ClaimReward/Info/Title") + " " + Text("GameUI/rewardPopup/ClaimReward/Info/Value"));
                player.Click("GameUI/rewardPopup/ClaimReward/Claim");
                player.Wait(4f);
            }
            Assert.Equal(400, PlayerPrefs.GetInt("xp"));
            Assert.Equal(12, PlayerPrefs.GetInt("shards"));
            Assert.False(Active("GameUI/rewardPopup"));
            // Level 5 offers a victory bonus of 20 bits.
            Assert.Equal("20", Text("GameUI/victoryBonusPopup/MainPanel/Reward/Info/Value"));

            player.Click("GameUI/victoryBonusPopup/MainPanel/Watch");
            player.Click("UIHelper/AdPrivacy/Yes");
            player.Click("UIHelper/Notify/Ok");
            player.Wait(2.5f);
            // After the ad the bits are still 125. The 20 arrive only when the bonus is claimed,
            // and the daily counter then rises to 1.
            Assert.Equal(125, PlayerPrefs.GetInt("bits"));
            player.Wait(1f);
            Assert.Equal("20", Text("GameUI/rewardPopup/ClaimReward/Info/Value"));
            player.Click("GameUI/rewardPopup/ClaimReward/Claim");
            player.Wait(4f);
            Assert.Equal(145, PlayerPrefs.GetInt("bits"));
            Assert.Equal(1, PlayerPrefs.GetInt("currentVictoryBonusAd"));
        }

        [Fact]
        public void VictoryBonusAmountsByLevelAndOneSessionPerResult()
        {
            // The consent prompt is marked as answered so Watch plays the ad straight away.
            PlayerPrefs.SetInt("isPersonlizedAdsPopupShown", 1);
            Play();
            GameUI ui = Get<GameUI>("GameUI");
            MethodInfo display = typeof(GameUI).GetMethod("DisplayVictoryBonus", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each level's bonus is checked by calling the private display method, with the panel
            // hidden first so its state reflects only this call. Level 4 offers nothing, and
            // levels 25 and 34 give the same 57.
            foreach ((int level, string bits) in new[] { (4, null), (5, "20"), (10, "26"), (15, "34"), (20, "44"), (25, "57"), (34, "57"), (35, "67"), (47, "77") })
            {
                EngineHost.Find("GameUI/victoryBonusPopup/MainPanel").SetActive(false);
                display.Invoke(ui, new object[] { level });
                Assert.Equal(bits != null, Active("GameUI/victoryBonusPopup/MainPanel"));
                if (bits != null)
                {
                    Assert.Equal(bits, Text("GameUI/victoryBonusPopup/MainPanel/Reward/Info/Value"));
                }
            }
            // Every result screen logs its session once: with no offer at once, else when the offer is declined or its ad unfinished.
            Func<int> sessions = () => Log.Split('\n').Count(l => l.StartsWith("Firebase event: solderex_session"));
            Assert.Equal(1, sessions());
            player.Click("GameUI/victoryBonusPopup/MainPanel/Close");
            Assert.Equal(2, sessions());
            // skipad leaves the ad unfinished, so the third session is logged and no bits are
            // paid.
            display.Invoke(ui, new object[] { 5 });
            player.Execute("skipad");
            player.Click("GameUI/victoryBonusPopup/MainPanel/Watch");
            player.Wait(3.5f);
            Assert.Equal(3, sessions());
            Assert.Equal(0, PlayerPrefs.GetInt("bits"));
        }

        [Fact]
        public void Job15_InterstitialOncePerAttemptAfterConsent()
        {
            // The consent flag is not set here, so the first Retry asks for consent before any ad.
            Play();
            Miss();
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(0.5f);
            player.Click("GameUI/resultGroup/Retry");
            Assert.True(Active("UIHelper/AdPrivacy"));
            Assert.Equal(0, AdViews("SOLDEREX-RestartInter"));
            player.Click("UIHelper/AdPrivacy/No");
            Assert.Contains("won't collect your data", Text("UIHelper/Notify/Message"));
            // Declining records no personalized ads and marks the prompt as shown, and after the
            // notice one restart interstitial is logged.
            Assert.Equal(0, PlayerPrefs.GetInt("isPersonalizedAdsAllowed"));
            Assert.Equal(1, PlayerPrefs.GetInt("isPersonlizedAdsPopupShown"));
            player.Click("UIHelper/Notify/Ok");
            Assert.Equal(1, AdViews("SOLDEREX-RestartInter"));
            Assert.True(Active("GameUI/resultGroup"));
            // The results stay until the ad ends about 3.5 s later, and then the new attempt
            // starts.
            player.Wait(3.5f);
            Assert.False(Active("GameUI/resultGroup"));
            player.Wait(2f);

            Miss();
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(0.5f);
            player.Click("GameUI/resultGroup/Exit");
            // Consent was already answered, so Exit shows the quit interstitial without asking and
            // then returns to the menu.
            Assert.False(Active("UIHelper/AdPrivacy"));
            Assert.Equal(1, AdViews("SOLDEREX-QuitInter"));
            player.Wait(3.5f);
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void RewardedPaysOnlyWhenFinishedAndAnUnservedAdTimesOut()
        {
            PlayerPrefs.SetInt("isPersonlizedAdsPopupShown", 1);
            Play();
            Miss();
            // An unfinished rewarded ad gives no continue: the run goes to results with
            // continueNumber still 0.
            player.Execute("skipad");
            player.Click("GameUI/continueGroup/WatchAd");
            player.Wait(3.5f);
            Assert.True(Active("GameUI/resultGroup"));
            Assert.Equal(0, Scoring.continueNumber);
            player.Click("GameUI/resultGroup/Retry");
            player.Wait(5.5f);

            Miss();
            // Offline, the rewarded ad is not served. About ten seconds later a connection notice
            // appears, and the results show only once it is dismissed.
            player.Execute("offline");
            player.Click("GameUI/continueGroup/WatchAd");
            player.Wait(9.5f);
            Assert.False(Active("UIHelper/Notify"));
            player.Wait(0.6f);
            Assert.Equal("CONNECTION ISSUE", Text("UIHelper/Notify/Title"));
            Assert.False(Active("GameUI/resultGroup"));
            player.Click("UIHelper/Notify/Ok");
            player.Wait(0.1f);
            Assert.True(Active("GameUI/resultGroup"));
            Assert.Equal(0, Scoring.continueNumber);
        }

        [Fact]
        public void VictoryBonusCounterResetsOnceADay()
        {
            Progress(0, Tutorial.INTRO_COMPLETE_KEY);
            // A stored reset time in the past means the day has turned, so the counter is cleared
            // and the next reset is set about a day ahead.
            PlayerPrefs.SetInt("currentVictoryBonusAd", 3);
            PlayerPrefs.SetString("victoryBonusKey", DateTime.Now.AddMinutes(-1).ToString());
            player.Start("UnlockTheLock");
            player.Wait(0.1f);
            Assert.Equal(0, GameManager.instance.playerProfile.currentVictoryBonusAd);
            Assert.Equal(0, PlayerPrefs.GetInt("currentVictoryBonusAd"));
            Assert.True(DateTime.Parse(PlayerPrefs.GetString("victoryBonusKey")) > DateTime.Now.AddHours(23));

            // The reset time is now in the future, so the saved count of 3 survives the relaunch.
            PlayerPrefs.SetInt("currentVictoryBonusAd", 3);
            PlayerPrefs.Save();
            Restart();
            player.Start("UnlockTheLock");
            player.Wait(0.1f);
            Assert.Equal(3, GameManager.instance.playerProfile.currentVictoryBonusAd);
        }
    }
}
