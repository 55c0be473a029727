using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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

        protected static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>The component on the object at a path; "Name[i]" is the i-th sibling of that name.</summary>
        protected static T Get<T>(string path) where T : Component => GamePlayer.Resolve(path).GetComponent<T>();

        protected static bool Active(string path) => GamePlayer.Resolve(path).activeInHierarchy;

        protected static string Text(string path) => Get<Text>(path).text;

        /// <summary>Steps frame by frame until the condition holds, for at most that many seconds.</summary>
        protected static void Until(Func<bool> condition, float seconds)
        {
            for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
            {
                EngineHost.Step();
            }
            Assert.True(condition());
        }

        /// <summary>The Unlock the Lock targets, in the game's order.</summary>
        protected static SOLDEREXTarget[] Targets => EngineHost.Find("Targets").GetComponentsInChildren<SOLDEREXTarget>(true);

        protected static SOLDEREXMarker Marker => Get<SOLDEREXMarker>("Marker");

        /// <summary>The waiting target the marker is over, or null.</summary>
        protected static SOLDEREXTarget UnderMarker => Targets.FirstOrDefault(t => t.IsWaitingForTrigger() && t.OnTarget(Marker));

        /// <summary>Drags from one tile's screen point onto another's.</summary>
        protected void Swap(CircuitTile from, CircuitTile to)
        {
            Vector3 a = Camera.main.WorldToScreenPoint(from.transform.position);
            Vector3 b = Camera.main.WorldToScreenPoint(to.transform.position);
            player.Drag(a.x, a.y, b.x, b.y);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            EngineHost.Reset();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
