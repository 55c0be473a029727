using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A fresh data folder and player per test, with the printed output captured.
    /// </summary>
    public abstract class PlayerTest : IDisposable
    {
        protected readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        protected GamePlayer player;

        protected PlayerTest()
        {
            Directory.CreateDirectory(data);
            Console.SetOut(output);
            player = new GamePlayer(data);
        }

        /// <summary>Marks the named tutorials done and sets the XP before the game starts.</summary>
        protected void Progress(int xp, params string[] tutorialKeys)
        {
            foreach (string key in tutorialKeys)
            {
                PlayerPrefs.SetInt(key, 1);
            }
            PlayerPrefs.SetInt("xp", xp);
        }

        /// <summary>Every lesson done, as after the whole tutorial chain.</summary>
        protected static readonly string[] AllTutorials =
        {
            Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CTC_COMPLETE_KEY,
            Tutorial.CLUE_COMPLETE_KEY, Tutorial.RANK_COMPLETE_KEY, Tutorial.LEADERBOARD_COMPLETE_KEY,
            Tutorial.OPX_COMPLETE_KEY, Tutorial.SHOP_COMPLETE_KEY, Tutorial.FREE_REWARDS_COMPLETE_KEY,
            Tutorial.END_COMPLETE_KEY, Tutorial.CTC_FIXED_TILE_COMPLETE_KEY, Tutorial.CTC_BLOCKER_TILE_COMPLETE_KEY
        };

        protected void Restart()
        {
            player = new GamePlayer(data);
        }

        protected string Log => output.ToString();

        public void Dispose()
        {
            Console.SetOut(console);
            EngineHost.Reset();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
