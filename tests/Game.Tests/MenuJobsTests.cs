/*
 * Plays the main menu and Unlock the Lock through the player to check start-up, tab and clue
 * locks, the home panel, settings, audio and the rating prompt. Menu stores progress, starts the
 * game from the beginning and waits five seconds. Restart makes a new player on the same data
 * folder, and the audio test relies on saved settings carrying over that way. PlayTo and Attempts
 * play Unlock the Lock by tapping when the marker is or isn't over a waiting target, and the
 * rating test builds its attempt counts from them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 1-4, 13, 14 and 16: start-up, main menu, clues, home, settings, rating and audio.</summary>
    public class MenuJobsTests : PlayerTest
    {
        static AudioSource Sound(string name) => AudioManager.instance.GetSoundEffectSource(name);

        void Menu(int xp, params string[] keys)
        {
            Progress(xp, keys);
            player.Start();
            player.Wait(5f);
        }

        [Fact]
        public void StartUpPicksClipByAspectThenKeepsOneSetOfManagers()
        {
            // Each screen size picks a splash clip by height over width: 1600/1300 ≈ 1.23 is wide,
            // 1920/1080 ≈ 1.78 is normal and 2100/1000 = 2.1 is long.
            foreach ((int w, int h, string clip) in new[] { (1300, 1600, "SplashWide"), (1080, 1920, "SplashNormal"), (1000, 2100, "SplashLong") })
            {
                // A fresh player for each size, so the size is set before Start.
                Restart();
                player.Execute($"screen {w} {h}");
                player.Start();
                player.Wait(0.05f);
                Assert.Equal(clip, Get<VideoPlayer>("Splash").clip.name);
            }
            GameManager first = GameManager.instance;
            // At 3.9 seconds the splash is still showing; by 4.1 seconds the main menu has loaded.
            player.Wait(3.85f);
            Assert.Equal("Splash", Scene);
            player.Wait(0.2f);
            Assert.Equal("MainMenu", Scene);
            foreach (string manager in new[] { "GameManager", "AudioManager", "UIHelper" })
            {
                // The managers carry over into the main menu as one root object each, and
                // GameManager.instance is still the same object.
                Assert.Single(EngineHost.Roots(), r => r.name == manager);
            }
            Assert.Same(first, GameManager.instance);
            // Defaults written on a first start: deep link "default", audio on, no weapon selected
            // and nine weapon flags.
            Assert.Equal("default", PlayerPrefs.GetString("deepLink"));
            Assert.Equal(1, PlayerPrefs.GetInt("isAudioEnabled"));
            Assert.Equal(-1, PlayerPrefs.GetInt("selectedWeaponIndex"));
            Assert.Equal(9, PlayerPrefsX.GetBoolArray("isWeaponBought").Length);
        }

        [Fact]
        public void MainMenuRefusesLockedTabsThenOpensThemAndListsRanks()
        {
            // 300 XP gives the rank title WHITE BELT II, which is below the ranks the three tabs
            // need.
            Menu(300, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY, Tutorial.CTC_COMPLETE_KEY);
            Assert.Contains("MainMenu/CenterGroup/RankTitle: WHITE BELT II", player.Show());
            foreach ((string tab, int rank) in new[] { ("OpX", 5), ("Shop", 5), ("Leaderboard", 4) })
            {
                Assert.True(Active($"MainMenu/BottomGroup/{tab}/Lock"));
                player.Click("MainMenu/BottomGroup/" + tab);
                // A locked tab shows its unlock rank (5 for OpX and Shop, 4 for Leaderboard),
                // plays the Error sound and leaves Home open.
                Assert.Contains("UIHelper/UnlocksAt/Label: UNLOCKS AT RANK " + rank, player.Show());
                Assert.True(Sound("Error").isPlaying);
                Assert.False(Active("MainMenu/" + tab));
                Assert.True(Active("MainMenu/Home"));
                player.Wait(3.2f);
            }

            Restart();
            Menu(1000, AllTutorials);
            foreach (string tab in new[] { "OpX", "Shop", "Leaderboard", "Settings" })
            {
                player.Click("MainMenu/BottomGroup/" + tab);
                Assert.True(Active("MainMenu/" + tab));
                Assert.False(Active("MainMenu/Home"));
            }
            Assert.False(Active("MainMenu/BottomGroup/Shop/Lock"));
            player.Click("MainMenu/CenterGroup/Profile");
            Transform content = EngineHost.Find("MainMenu/Profile/FutureRankPanel/Scroll/Content").transform;
            // Going by the rank notes on the weapon rows, child i is rank i + 2. At 1000 XP, rank
            // 6 (child 4) is faded to 0.35 with its reward claimed, and rank 7 (child 5) is at
            // full alpha.
            Assert.Equal(39, content.childCount);
            Assert.Equal(0.35f, content.GetChild(4).GetComponent<CanvasGroup>().alpha);
            Assert.True(content.GetChild(4).Find("RewardClaimed").gameObject.activeSelf);
            Assert.Equal(1f, content.GetChild(5).GetComponent<CanvasGroup>().alpha);
            Assert.True(content.GetChild(3).Find("Rewards/Weapon").gameObject.activeSelf); // Throwing Stars at rank 5
            Assert.True(content.GetChild(6).Find("Rewards/Weapon").gameObject.activeSelf); // Smoke Bomb at rank 8

            Restart();
            // With very high XP the XP bar gives way to the max-rank marker, and Profile says so.
            Menu(1000000, AllTutorials);
            Assert.True(Active("MainMenu/CenterGroup/MaxRank"));
            Assert.False(Active("MainMenu/CenterGroup/XP"));
            player.Click("MainMenu/CenterGroup/Profile");
            Assert.Contains("YOU HAVE REACHED THE MAX RANK", player.Show());
        }

        [Fact]
        public void CluesAreLockedUntilRankTwoThenOpenEachTypeAndLogTheVisit()
        {
            Menu(0, Tutorial.INTRO_COMPLETE_KEY);
            player.Click("MainMenu/RightGroup");
            // At 0 XP the clue button shows the rank 2 notice and leaves Clues closed.
            Assert.Contains("UIHelper/UnlocksAt/Label: UNLOCKS AT RANK 2", player.Show());
            Assert.False(Active("MainMenu/Clues"));
            Assert.True(Active("MainMenu/RightGroup/Lock"));

            Restart();
            Menu(150, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY);
            Assert.False(Active("MainMenu/RightGroup/Lock"));
            // Each button opens Clues with only its own panel active. The two character buttons
            // log a Firebase visit event, and the hacker updates button logs none.
            foreach ((string button, string panel, string logged) in new[] {
                ("LeftGroup", "ChadClues", "cwc_clue_visit"), ("RightGroup", "VyClues", "vy_clue_visit"), ("Home/HackerUpdates", "HackerClues", null) })
            {
                player.Click("MainMenu/" + button);
                Assert.True(Active("MainMenu/Clues"));
                foreach (string type in new[] { "ChadClues", "VyClues", "HackerClues" })
                {
                    Assert.Equal(type == panel, Active("MainMenu/Clues/" + type));
                }
                if (logged != null)
                {
                    Assert.Contains("Firebase event: " + logged, Log);
                }
                player.Click("MainMenu/Clues/Close");
            }
        }

        [Fact]
        public void HomeDescribesGamesGatesPlayAndShowsHackerUpdates()
        {
            Menu(150, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY);
            player.Wait(1f);
            Assert.Contains("HackerUpdates/Description: GET POINTS WITH EACH TOOL TO HELP US TAKE DOWN PROJECT ZORGO!", player.Show());
            Assert.True(Active("MainMenu/Home/MiniGames/CloseTheCircuit/Lock"));
            // The Locked mini game shows COMING SOON, and clicking Play afterwards throws
            // InvalidOperationException from the player.
            player.Click("MainMenu/Home/MiniGames/Locked");
            Assert.Contains("MiniGameDescription/Title: COMING SOON", player.Show());
            Assert.Throws<InvalidOperationException>(() => player.Click("MainMenu/Home/PlayGroup/Play"));
            player.Click("MainMenu/Home/MiniGames/CloseTheCircuit");
            Assert.Contains("MiniGameDescription/Description: BUILD CIRCUITS INTO PROJECT ZORGO'S", player.Show());
            // At 150 XP Close the Circuit is still locked: Play keeps the main menu and shows the
            // rank 3 notice.
            player.Click("MainMenu/Home/PlayGroup/Play");
            player.Wait(0.1f);
            Assert.Equal("MainMenu", Scene);
            Assert.Contains("UNLOCKS AT RANK 3", player.Show());

            // A pushed message replaces the hacker update text. After the Restart below it is
            // still shown, so it is kept across starts.
            player.Execute("push AGENTS, ZORGO IS MOVING");
            player.Wait(1f);
            Assert.Contains("HackerUpdates/Description: AGENTS, ZORGO IS MOVING", player.Show());
            player.Click("MainMenu/Home/MiniGames/UnlockTheLock");
            player.Click("MainMenu/Home/PlayGroup/Play");
            Assert.Equal("UnlockTheLock", Scene);

            Restart();
            // 300 XP with the three Close the Circuit lessons done lifts its lock and lets Play
            // load the scene.
            Menu(300, Tutorial.CTC_COMPLETE_KEY, Tutorial.CTC_FIXED_TILE_COMPLETE_KEY, Tutorial.CTC_BLOCKER_TILE_COMPLETE_KEY);
            Assert.Contains("HackerUpdates/Description: AGENTS, ZORGO IS MOVING", player.Show());
            Assert.False(Active("MainMenu/Home/MiniGames/CloseTheCircuit/Lock"));
            player.Click("MainMenu/Home/MiniGames/CloseTheCircuit");
            player.Click("MainMenu/Home/PlayGroup/Play");
            Assert.Equal("CloseTheCircuit", Scene);
        }

        /// <summary>
        /// True only when the music source and every sound-effect source all match the given state.
        /// </summary>
        static bool AllSourcesEnabled(bool enabled) =>
            AudioManager.instance.soundEffects.All(s => s.source.enabled == enabled) && AudioManager.instance.musicSource.enabled == enabled;

        [Fact]
        public void SettingsTurnAudioOffAcrossRestartsAndOpenConsentAndLinks()
        {
            Menu(0, Tutorial.INTRO_COMPLETE_KEY);
            Assert.True(AllSourcesEnabled(true));
            player.Click("MainMenu/BottomGroup/Settings");
            player.Click("MainMenu/Settings/Audio");
            // The Audio toggle disables every source at once and logs the new preference as a
            // Firebase event.
            Assert.True(AllSourcesEnabled(false));
            Assert.Contains("Firebase event: audio_preference {is_on=False}", Log);
            player.Click("MainMenu/BottomGroup/Home");
            Assert.False(Sound("Click").isPlaying);

            Restart();
            player.Start();
            player.Wait(5f);
            // Audio stays off after a restart, and toggling it back saves 1.
            Assert.True(AllSourcesEnabled(false));
            player.Click("MainMenu/BottomGroup/Settings");
            Assert.Contains("MainMenu/Settings/Audio/Off: AUDIO OFF", player.Show());
            player.Click("MainMenu/Settings/Audio");
            Assert.True(AllSourcesEnabled(true));
            Assert.Equal(1, PlayerPrefs.GetInt("isAudioEnabled"));

            player.Click("MainMenu/Settings/AdPrivacy");
            Assert.True(Active("UIHelper/AdPrivacy"));
            player.Click("UIHelper/AdPrivacy/No");
            // Declining personalised ads shows a notice and records that the popup was shown.
            Assert.Contains("UIHelper/Notify/Message: We won't collect your data", player.Show());
            Assert.True(PlayerPrefsX.GetBool("isPersonlizedAdsPopupShown"));
            player.Click("UIHelper/Notify/Ok");
            player.Click("MainMenu/Settings/Terms");
            player.Click("MainMenu/Settings/Privacy");
            Assert.Contains("OpenURL: https://www.publisher.example/terms-of-service", Log);
            Assert.Contains("OpenURL: https://www.publisher.example/privacy-policy", Log);
        }

        [Fact]
        public void AudioPlaysByNameWarnsOnUnknownPausesLoopsAndRaisesPitch()
        {
            // With every lesson done, Unlock the Lock starts directly and plays its heartbeat once
            // the countdown ends.
            Progress(0, AllTutorials);
            player.Start("UnlockTheLock");
            player.Wait(4f);
            Assert.True(Sound("Heartbeat").isPlaying);
            player.Click("GameUI/gamePanel/Pause");
            player.Wait(0.1f);
            Assert.False(Sound("Heartbeat").isPlaying);
            player.Click("GameUI/pauseGroup/Unpause");
            player.Wait(1f);
            Assert.False(Sound("Heartbeat").isPlaying); // the countdown freezes time again
            player.Wait(1f);
            Assert.True(Sound("Heartbeat").isPlaying);

            AudioManager.instance.PlaySoundEffect("Heartbeet");
            // An unknown sound name logs a warning instead of playing.
            Assert.Contains("Warning: Sound : Heartbeet not found.", Log);
            AudioSource tap = Sound("SOLDEREXTap");
            float[] pitches = new float[4];
            for (int i = 0; i < 3; i++)
            {
                AudioManager.instance.PlaySoundEffect("SOLDEREXTap");
                pitches[i] = tap.pitch;
                player.Wait(0.5f);
            }
            player.Wait(1.5f);
            AudioManager.instance.PlaySoundEffect("SOLDEREXTap");
            pitches[3] = tap.pitch;
            // Plays half a second apart raise the pitch by 0.05 each time, giving 1, 1.05 and 1.1.
            // After a longer gap the next play is back at 1.
            Assert.Equal(new[] { 1f, 1.05f, 1.1f, 1f }, pitches.Select(p => (float)Math.Round(p, 2)));
        }

        /// <summary>
        /// The game counts as running only with no countdown, time running, the marker shown and no
        /// continue prompt.
        /// </summary>
        bool Running => !Active("GameUI/countdownGroup") && Time.timeScale > 0.5f && Active("Marker") && !Active("GameUI/continueGroup");

        // Taps over waiting targets until the level is reached, then misses once and skips the continue.
        void PlayTo(int level)
        {
            // Waits up to ten seconds for the countdown to appear.
            for (int i = 0; i < 100 && !Active("GameUI/countdownGroup"); i++)
            {
                player.Wait(0.1f);
            }
            // Gives up after 200 seconds of frames.
            for (int frame = 0; frame < 60 * 200; frame++)
            {
                bool reached = Text("GameUI/gamePanel/levelNumber") == level.ToString();
                // Before the level is reached, a tap is made only when the marker is over a
                // waiting target, a hit. Once the level is reached, a tap is made only when it is
                // over none, a miss that ends the run.
                if (Running && (reached ? UnderMarker == null : UnderMarker != null))
                {
                    player.Tap(540f, 500f);
                    if (reached)
                    {
                        // Waits up to five seconds for the continue prompt, then skips it.
                        for (int i = 0; i < 20 && !Active("GameUI/continueGroup"); i++)
                        {
                            player.Wait(0.25f);
                        }
                        player.Click("GameUI/continueGroup/Skip");
                        return;
                    }
                }
                player.Wait(1f / 60f);
            }
            throw new InvalidOperationException("level " + level + " not reached");
        }

        // A session of score-0 attempts, then one more to the level, through its result screen's rank-up popups.
        void Attempts(int lost, int level)
        {
            // The personalised-ads popup flag is stored before the scene starts.
            PlayerPrefsX.SetBool("isPersonlizedAdsPopupShown", true);
            player.Start("UnlockTheLock");
            for (int attempt = 0; attempt < lost; attempt++)
            {
                // Each lost attempt misses on level one, scores 0 and is retried.
                PlayTo(1);
                player.Wait(1f);
                Assert.Contains("GameUI/resultGroup/Score: 0", player.Show());
                player.Click("GameUI/resultGroup/Retry");
                player.Wait(6f);
            }
            PlayTo(level);
            // Clicks through any level-up and claim popups for up to twenty seconds, or until the
            // victory bonus panel appears.
            for (int i = 0; i < 40 && !Active("GameUI/victoryBonusPopup/MainPanel"); i++)
            {
                foreach (string button in new[] { "GameUI/rewardPopup/LevelUp/Continue", "GameUI/rewardPopup/ClaimReward/Claim" })
                {
                    if (Active(button))
                    {
                        player.Click(button);
                    }
                }
                player.Wait(0.5f);
            }
            Assert.True(Active("GameUI/resultGroup/NewHighscore"));
        }

        [Fact]
        public void RatingAsksWhenTheVictoryBonusOfferClosesOnlyPastThreeAttemptsOnlineAndNotOptedOut()
        {
            Progress(0, AllTutorials);
            // A highscore with no victory-bonus offer (below level 5) asks nothing, on the 5th result screen too.
            Attempts(4, 2);
            Assert.False(Active("GameUI/victoryBonusPopup/MainPanel"));
            Assert.False(Active("UIHelper/Rating/Panel"));

            Restart();
            // Three lost attempts plus one reaching level 5 make four. The prompt waits until the
            // victory bonus panel is closed.
            Attempts(3, 5);
            Assert.False(Active("UIHelper/Rating/Panel"));
            player.Click("GameUI/victoryBonusPopup/MainPanel/Close");
            Assert.True(Active("UIHelper/Rating/Panel"));
            player.Click("UIHelper/Rating/Panel/Later");
            Assert.False(Active("UIHelper/Rating/Panel"));

            RatingUI rating = UIHelper.instance.rating;
            rating.AchievedHighscore();
            // Later resets the attempt count, so a highscore right after it asks nothing.
            Assert.False(Active("UIHelper/Rating/Panel")); // Later reset the attempts
            for (int i = 0; i < 4; i++)
            {
                rating.MadeAttempt();
            }
            player.Execute("offline");
            // Four attempts pass the threshold, yet no prompt appears while offline; back online,
            // the same call shows it.
            rating.AchievedHighscore();
            Assert.False(Active("UIHelper/Rating/Panel"));
            player.Execute("online");
            rating.AchievedHighscore();
            player.Click("UIHelper/Rating/Panel/RateNow");
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.app", Log);
            Assert.Contains("UIHelper/Notify/Title: THANK YOU", player.Show());
            // Rate Now opens the store page, thanks the player and stores the never-ask flag, and
            // later highscores are then ignored.
            Assert.True(PlayerPrefsX.GetBool("neverAskToRate"));
            rating.AchievedHighscore();
            Assert.False(Active("UIHelper/Rating/Panel"));

            PlayerPrefsX.SetBool("neverAskToRate", false);
            // Both the stored flag and the profile field are cleared, so the next highscore asks
            // again.
            GameManager.instance.playerProfile.neverAskToRate = false;
            rating.AchievedHighscore();
            player.Click("UIHelper/Rating/Panel/Never");
            // Never stores the flag as well.
            Assert.True(PlayerPrefsX.GetBool("neverAskToRate"));
        }
    }
}
