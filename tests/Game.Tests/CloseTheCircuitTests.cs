/*
 * Drives the Close the Circuit scene and checks its board, its generated path and the current that
 * runs through the tiles. The static properties read the game's private fields through Build.Get,
 * and Invoke calls its private checks through reflection, so each read sees the live board. Tiles
 * move only by screen drags through Swap, the way a player moves them. One run goes from the menu
 * through a pass on level one and a fail on level two. Another walks three seeds over levels one,
 * two, nine and ten and solves each board. A third checks every tile type's turns on a loose probe
 * tile, then lays a hand-built route that runs off the board edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;
using static CloseTheCircuit;

namespace Game.Tests
{
    /// <summary>Job 7: a Close the Circuit run, and the board and current rules it rests on.</summary>
    public class CloseTheCircuitTests : PlayerTest
    {
        static CloseTheCircuit Game => Get<CloseTheCircuit>("CloseTheCircuit");
        static MiniGameScoring Scoring => Get<MiniGameScoring>("CloseTheCircuit");
        static LineRenderer Current => Get<LineRenderer>("BoardCanvas/Current");
        /// <summary>
        /// gameState is compared by its printed name, such as "pass" or "fail".
        /// </summary>
        static string State => Build.Get(Game, "gameState").ToString();
        /// <summary>
        /// pathIndices and pathTileTypes run in parallel: entry k of the first is a board index and
        /// entry k of the second is the type that belongs there.
        /// </summary>
        static List<int> PathIndices => (List<int>)Build.Get(Game, "pathIndices");
        static List<TileType> PathTypes => (List<TileType>)Build.Get(Game, "pathTileTypes");
        static string Types => string.Join(",", Tiles.Select(t => t.type));
        /// <summary>
        /// Fixed tiles get a trailing "!", so a comparison of two layouts catches a change in
        /// movability as well as in type, which Types alone misses.
        /// </summary>
        static string Layout => string.Join(",", Tiles.Select(t => t.type + (t.isMovable ? "" : "!")));
        /// <summary>
        /// A tile counts as red only when its outline is both shown and colored red.
        /// </summary>
        static bool Red(CircuitTile t) => ((UnityEngine.UI.Image)Build.Get(t, "outline")).gameObject.activeSelf && ((UnityEngine.UI.Image)Build.Get(t, "outline")).color == Color.red;

        /// <summary>The board's tiles, row-major, as the children of Board.</summary>
        static CircuitTile[] Tiles
        {
            get
            {
                // Children are read in sibling order, and the route below indexes them as y * 3 +
                // x on the 3x3 board.
                Transform board = EngineHost.Find("BoardCanvas/BoardRoot/Board").transform;
                return Enumerable.Range(0, board.childCount).Select(i => board.GetChild(i).GetComponent<CircuitTile>()).ToArray();
            }
        }

        /// <summary>
        /// Calls a private parameterless instance method on the game and casts what it returns to
        /// bool.
        /// </summary>
        static bool Invoke(string method) => (bool)typeof(CloseTheCircuit).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null);

        /// <summary>Puts the generated path right by drags; a wrong path tile is always movable and some movable tile has its type.</summary>
        void Solve()
        {
            // Walks the path in order, so every step before k already holds its type when step k
            // is handled.
            CircuitTile[] tiles = Tiles;
            List<int> path = PathIndices;
            List<TileType> types = PathTypes;
            for (int k = 0; k < path.Count; k++)
            {
                CircuitTile target = tiles[path[k]];
                if (target.type == types[k])
                {
                    continue;
                }
                Assert.True(target.isMovable);
                // A donor must be movable and have the needed type, and it must lie off the path
                // or later on it where it isn't already right. Example: path [4,5] with types
                // [vertical, horizontal], tile 4 horizontal and tile 5 vertical; at k = 0 tile 5
                // qualifies because it sits at step 1 and needs horizontal, so one swap fixes
                // both. First throws when no tile qualifies.
                int donor = Enumerable.Range(0, tiles.Length).First(j => tiles[j].isMovable && tiles[j].type == types[k]
                    && (path.IndexOf(j) < 0 || path.IndexOf(j) > k && types[path.IndexOf(j)] != tiles[j].type));
                Swap(tiles[donor], target);
                // Confirms that the drag actually exchanged the two types.
                Assert.Equal(types[k], target.type);
            }
        }

        [Fact]
        public void PlayedFromTheMenuARunPassesLevelOneThenFailsLevelTwo()
        {
            // The blocker and fixed-tile lessons are left unset, so this run shows both of them,
            // and both keys are expected to read 1 at the end.
            Progress(250, Tutorial.INTRO_COMPLETE_KEY, Tutorial.HACKER_UPDATES_COMPLETE_KEY, Tutorial.CLUE_COMPLETE_KEY, Tutorial.CTC_COMPLETE_KEY);
            player.Start();
            player.Wait(12f);
            player.Click("MainMenu/Home/MiniGames/CloseTheCircuit");
            player.Click("MainMenu/Home/PlayGroup/Play");
            player.Wait(3f);
            Assert.Equal("CloseTheCircuit", Scene);
            // Level one opens on the blocker lesson with a 3x3 board in which every tile is
            // movable.
            Assert.Contains("BLOCKER TILES", player.Show());
            Assert.Equal(9, Tiles.Length);
            Assert.All(Tiles, t => Assert.True(t.isMovable));
            // A tap at the center closes the lesson, and the start delay is timed from this
            // moment.
            player.Tap(540f, 300f);
            player.Wait(0.5f);
            float closed = Time.time;

            CircuitTile blocker = Tiles.First(t => t.type == TileType.blocker), other = Tiles.First(t => t.type != TileType.blocker);
            TileType otherType = other.type;
            Swap(blocker, other);
            Assert.Equal((TileType.blocker, otherType), (other.type, blocker.type));
            Solve();
            Until(() => Current.positionCount > 0, 8f);
            // ApplyHack is not clicked on this level: the current starts by itself between 5.5 and
            // 6 seconds after the lesson closed.
            Assert.InRange(Time.time - closed, 5.5f, 6f);
            Until(() => State == "pass", 15f);
            // A pass locks every tile on the path.
            Assert.All(PathIndices, i => Assert.False(Tiles[i].isMovable));
            string first = Types;

            player.Wait(6f);
            // Six seconds after the pass, level two shows the fixed-tiles lesson on a different
            // board.
            Assert.Contains("FIXED TILES", player.Show());
            Assert.NotEqual(first, Types);
            player.Tap(540f, 300f);
            player.Wait(0.5f);
            Assert.Contains("levelNumber: 2", player.Show());
            // Level two has exactly one fixed tile, paired here with the nearest movable tile of
            // another type.
            CircuitTile fixedTile = Tiles.Single(t => !t.isMovable), movable = Tiles.Where(t => t.isMovable && t.type != fixedTile.type)
                .OrderBy(t => Vector3.Distance(t.transform.position, fixedTile.transform.position)).First();
            string layout = Layout;
            Swap(fixedTile, movable);
            Swap(movable, fixedTile);
            // Dragging onto a fixed tile and dragging from it both change nothing, movability
            // included.
            Assert.Equal(layout, Layout);

            Solve();
            // k is the first path step whose tile is still movable, so any fixed tiles before it
            // are skipped.
            int k = Enumerable.Range(0, PathIndices.Count).First(i => Tiles[PathIndices[i]].isMovable);
            CircuitTile wrong = Tiles[PathIndices[k]];
            // A movable blocker is dragged into that step, breaking the solved path.
            Swap(Tiles.First(t => t.isMovable && t.type == TileType.blocker), wrong);
            player.Click("BoardCanvas/ApplyHack");
            Until(() => State == "fail", 1.5f);
            // The fail outlines the wrong tile red and leaves it movable, while the path steps
            // before it are locked.
            Assert.True(Red(wrong));
            Assert.True(wrong.isMovable);
            Assert.All(PathIndices.Take(k), i => Assert.False(Tiles[i].isMovable));
            player.Wait(3f);
            // The continue prompt comes three seconds after the fail, and Skip leads to the result
            // screen.
            Assert.Contains("continueGroup/Message: CONTINUE?", player.Show());
            player.Click("GameUI/continueGroup/Skip");
            player.Wait(3f);
            Assert.Contains("resultGroup/Score: ", player.Show());
            Assert.Equal((1, 1), (PlayerPrefs.GetInt(Tutorial.CTC_BLOCKER_TILE_COMPLETE_KEY), PlayerPrefs.GetInt(Tutorial.CTC_FIXED_TILE_COMPLETE_KEY)));
        }

        [Fact]
        public void BoardsCanBeSolvedBySwapsAndAreNeverSolvedOrTheLastOne()
        {
            // Each seed gets its own player, so every board sequence is generated afresh.
            for (int seed = 1; seed <= 3; seed++)
            {
                player = new GamePlayer(data, seed);
                Progress(250, AllTutorials);
                player.Start("CloseTheCircuit");
                player.Wait(3.5f);
                string previous = null;
                foreach (int level in new[] { 1, 2, 9, 10 })
                {
                    Assert.Equal(level, Scoring.level);
                    // The difficulty stats for a level sit at index level - 1, and they set both
                    // the board side and the number of fixed tiles.
                    CTCDifficultyData.Stats stats = ((CTCDifficultyData)Build.Get(Game, "difficultyScaling")).levels[level - 1];
                    Assert.Equal(stats.boardSize * stats.boardSize, Tiles.Length);
                    Assert.Equal(stats.fixedTiles, Tiles.Count(t => !t.isMovable));
                    // No board repeats the type layout of the board before it.
                    Assert.NotEqual(previous, Types);
                    // A fresh board fails both checks. One swap of two movable tiles of different
                    // types makes IsValidBoard true, and once the board is solved IsValidSolution
                    // is true and IsValidBoard is false again.
                    Assert.False(Invoke("IsValidSolution"));
                    Assert.False(Invoke("IsValidBoard"));
                    CircuitTile a = Tiles.First(t => t.isMovable), b = Tiles.First(t => t.isMovable && t.type != a.type);
                    // Time stands still while the drags put a large board right before its start delay ends.
                    Time.timeScale = 0f;
                    Swap(a, b);
                    Assert.True(Invoke("IsValidBoard"));
                    Solve();
                    Time.timeScale = 1f;
                    Assert.True(Invoke("IsValidSolution"));
                    Assert.False(Invoke("IsValidBoard"));
                    previous = Types;
                    player.Click("BoardCanvas/ApplyHack");
                    // After ApplyHack, the pass must come within five seconds.
                    Until(() => State == "pass", 5f);
                    if (level == 2)
                    {
                        // Setting the level to 8 after the level-two pass makes the next board
                        // level nine, which the check at the top of the loop confirms.
                        Scoring.level = 8;
                    }
                    player.Wait(7f);
                }
            }
        }

        [Fact]
        public void TheCurrentTurnsThroughEveryTileTypeAndFailsAtTheBoardEdge()
        {
            // Entry flow > exit flow of each type; every other entry is refused.
            string[] table = { "horizontal left>left right>right", "vertical up>up down>down", "cornerBL left>up down>right",
                "cornerBR right>up down>left", "cornerTL left>down up>right", "cornerTR right>down up>left", "blocker" };
            // The probe is a tile built outside the board and given a RectTransform, so
            // GetTilePositions can be asked about each type with no board present.
            CircuitTile probe = EngineHost.CreatePrefab("Probe").AddComponent<CircuitTile>();
            probe.gameObject.AddComponent<RectTransform>();
            probe.SetSize(Vector2.one * 2f);
            foreach (string row in table)
            {
                string[] w = row.Split(' ');
                probe.SetTileType(Enum.Parse<TileType>(w[0]));
                foreach (CurrentFlow flow in new[] { CurrentFlow.up, CurrentFlow.down, CurrentFlow.left, CurrentFlow.right })
                {
                    Vector3[] points = probe.GetTilePositions(flow);
                    string turn = w.Skip(1).FirstOrDefault(s => s.StartsWith(flow + ">"));
                    // GetTilePositions returns null exactly for the entry flows the table leaves
                    // out, so a blocker refuses all four.
                    Assert.Equal(turn == null, points == null);
                    if (turn != null)
                    {
                        Vector3 exit = points[points.Length - 1] - points[points.Length - 2];
                        // The exit direction comes from the last two points, and x is checked
                        // before y. Example: a cornerBL entered going left ends on a segment with
                        // x = 0 and y > 0, which reads as up.
                        Assert.Equal(turn.Split('>')[1], exit.x > 0 ? "right" : exit.x < 0 ? "left" : exit.y > 0 ? "up" : "down");
                    }
                }
            }

            Progress(250, AllTutorials);
            player.Start("CloseTheCircuit");
            player.Wait(3.5f);
            // The route is written for a top-edge start at column 0 or 1. A start at column 2 or
            // on the bottom row is mirrored below.
            int startX = (int)Build.Get(Game, "startX"), startY = (int)Build.Get(Game, "startY");
            // Down from the top: each of the six types once, then off the bottom edge.
            string route = startX == 1 ? "1,0,vertical 1,1,cornerBL 2,1,cornerTR 2,2,cornerBR 1,2,horizontal 0,2,cornerTL"
                : "0,0,vertical 0,1,cornerBL 1,1,horizontal 2,1,cornerTR 2,2,cornerBR 1,2,cornerTL";
            foreach (CircuitTile t in Tiles)
            {
                // Every tile becomes a blocker first, so any tile off the route stops the current.
                t.SetTile(TileType.blocker);
            }
            List<CircuitTile> entered = new List<CircuitTile>();
            foreach (string cell in route.Split(' '))
            {
                string[] c = cell.Split(',');
                int x = int.Parse(c[0]), y = int.Parse(c[1]);
                string type = c[2];
                if (startX == 2)
                {
                    x = 2 - x;
                    // Swaps L and R through a placeholder so that a mirrored corner turns the
                    // other way: cornerBL becomes cornerBR. Horizontal and vertical contain
                    // neither capital letter and stay as they are.
                    type = type.Replace("L", "_").Replace("R", "L").Replace("_", "R");
                }
                if (startY == 2)
                {
                    y = 2 - y;
                    // Swaps B and T through a placeholder: cornerBL becomes corner_L and then
                    // cornerTL, and cornerTL becomes cornerBL.
                    type = type.Replace("BL", "_L").Replace("BR", "_R").Replace("TL", "BL").Replace("TR", "BR").Replace("_", "T");
                }
                // Row-major index: column x of row y.
                entered.Add(Tiles[y * 3 + x]);
                entered[entered.Count - 1].SetTile(Enum.Parse<TileType>(type));
            }
            player.Click("BoardCanvas/ApplyHack");
            Until(() => State == "fail", 2f);
            Assert.All(entered, t => Assert.False(t.isMovable));
            // Every entered tile is locked by the fail, and the other 9 - 6 = 3 stay movable.
            Assert.Equal(9 - entered.Count, Tiles.Count(t => t.isMovable));
            // Only the sixth tile is red, the one whose exit leaves the board.
            Assert.Equal(new[] { entered[5] }, Tiles.Where(Red));
            Vector3 head = Current.GetPosition(Current.positionCount - 1);
            // The head of the current stops 30 units past that tile's center in y: below it for a
            // top start and above it for a bottom start, to two decimals.
            Assert.Equal(entered[5].transform.position.y + (startY == 0 ? -30f : 30f), head.y, 2);
        }
    }
}
