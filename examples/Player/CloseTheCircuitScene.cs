using UnityEngine;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The CloseTheCircuit scene: a camera-space board (world units = canvas units, orthographic
    /// camera of size 255 at the origin), the tile prefab the board is filled with, the start and
    /// end tiles, the current line, Apply Hack, and the GameUI canvas.
    /// Tree: Main Camera, CloseTheCircuit (CloseTheCircuit, CTCInput, MiniGameScoring),
    /// BoardCanvas/{BoardRoot/{Board, StartTile, EndTile}, DraggableTile, SwapTileA, SwapTileB,
    /// Current, WarningGFX, StartingVfx, ApplyHack}, GameUI. Click "BoardCanvas/ApplyHack" to apply the hack.
    ///
    /// Screen point of a tile (default 1080x1920 screen): Camera.main.WorldToScreenPoint(tile.transform.position),
    /// that is screen = (540 + x * 960 / 255, 960 + y * 960 / 255) for world (x, y). Worked out by hand:
    /// the board's tiles are the children of "BoardCanvas/BoardRoot/Board" in row-major order
    /// (index = row * n + col, row 0 at the top), n = the level's board size, cell c = 300 / (n + 2),
    /// spacing = padding = 3, and the board's top-left is at world (-110, 110), so tile (col, row) is at
    /// world x = -110 + 3 + col * (c + 3) + c / 2, y = 110 - 3 - row * (c + 3) - c / 2.
    /// Example: a 3x3 board (c = 60), tile (0, 0) is at world (-77, 77), screen (250.1, 1249.9).
    /// Drag from one movable tile's screen point to another's to swap them; show prints each tile's point.
    /// </summary>
    public static class CloseTheCircuitScene
    {
        static Sprite[] sprites;
        static GameObject tilePrefab;

        public static void Build()
        {
            Managers.Build();
            UnlockTheLockScene.MainCamera(255f);

            // Created first, so its Start (which builds the board) comes before the tiles' ones.
            GameObject gameObject = new GameObject("CloseTheCircuit");
            CloseTheCircuit game = gameObject.AddComponent<CloseTheCircuit>();
            CTCInput input = gameObject.AddComponent<CTCInput>();
            MiniGameScoring scoring = gameObject.AddComponent<MiniGameScoring>();

            if (sprites == null)
            {
                // Named for what the art shows: its shape and the tile's state (fixed, or locked by the current).
                string[] names = { "movable blocker", "movable straight", "movable corner", "fixed blocker", "fixed straight",
                    "fixed corner", "locked straight", "locked corner" };
                sprites = new Sprite[names.Length];
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i] = Blank(names[i]);
                }
            }
            // The prefab is an asset: made once, and again after EngineHost.Reset destroyed it.
            if (tilePrefab == null)
            {
                tilePrefab = EngineHost.CreatePrefab("Tile");
                tilePrefab.AddComponent<RectTransform>();
                Tile(tilePrefab, sprites);
                tilePrefab.AddComponent<BoxCollider>();
            }

            Transform canvas = Obj("BoardCanvas").transform;
            canvas.gameObject.AddComponent<Canvas>();
            Transform boardRoot = Obj("BoardRoot", canvas).transform;
            boardRoot.localPosition = new Vector3(-110f, 110f, 0f);
            GridLayoutGroup board = Obj("Board", boardRoot).AddComponent<GridLayoutGroup>();
            board.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            board.gameObject.AddComponent<Image>().color = Color.clear;
            CircuitTile startTile = Tile(Obj("StartTile", boardRoot), sprites);
            Set(startTile, "timerFill", Img(startTile.transform, "TimerFill"));
            startTile.transform.Find("Image").GetComponent<Image>().sprite = Blank("start");
            CircuitTile endTile = Tile(Obj("EndTile", boardRoot), sprites);
            endTile.transform.Find("Image").GetComponent<Image>().sprite = Blank("end");
            CircuitTile draggable = Tile(Obj("DraggableTile", canvas, false), sprites);
            CircuitTile swapA = Tile(Obj("SwapTileA", canvas, false), sprites);
            CircuitTile swapB = Tile(Obj("SwapTileB", canvas, false), sprites);

            LineRenderer current = Obj("Current", canvas).AddComponent<LineRenderer>();
            current.startColor = current.endColor = Color.cyan;
            current.positionCount = 0;
            GameObject warning = Img(canvas, "WarningGFX", false).gameObject;
            ParticleSystem vfx = Obj("StartingVfx", canvas).AddComponent<ParticleSystem>();
            Button hack = Btn(canvas, "ApplyHack", game.OnClickAutoComplete);
            GameUIBuilder.Place(hack.gameObject, 0f, -200f, 150f, 40f);
            Label(hack.transform, "Label", "APPLY HACK");

            GameUI ui = GameUIBuilder.Build(scoring);

            Set(game, "autocompleteBtn", hack);
            Set(game, "draggableTile", draggable);
            Set(game, "swapTileA", swapA);
            Set(game, "swapTileB", swapB);
            Set(game, "warningGFX", warning);
            Set(game, "scoring", scoring);
            Set(game, "tilePrefab", tilePrefab);
            Set(game, "board", board);
            Set(game, "startTile", startTile);
            Set(game, "endTile", endTile);
            Set(game, "current", current);
            Set(game, "gameUI", ui);
            Set(game, "maxDifficultyLevel", 20);
            Set(game, "minTimeAllocatedForLevel", 30);
            Set(game, "maxTimeAllocatedForLevel", 60);
            // Kept under 60 units/s: the current moves speed * deltaTime a frame and must land
            // within 0.5 of each tile point at 60 frames a second.
            Set(game, "minCurrentSpeed", 50f);
            Set(game, "maxCurrentSpeed", 57.5f);
            Set(game, "minFlippedTilePc", 0.2f);
            Set(game, "maxFlippedTilePc", 0.6f);
            Set(game, "minBlockerTilePc", 0.1f);
            Set(game, "maxBlockerTilePc", 0.4f);
            Set(game, "minBoardSize", 3);
            Set(game, "maxBoardSize", 6);
            Set(game, "startingVfx", vfx);
            Set(game, "ctcInput", input);
            Set(game, "difficultyScaling", Data.Load<CTCDifficultyData>("ctcdifficulty.json"));
            Set(game, "boardPassColor", Color.green);
            Set(game, "boardFailColor", Color.red);

            Set(input, "swapTileA", swapA);
            Set(input, "swapTileB", swapB);
            Set(input, "gameUI", ui);
            Set(input, "draggableTile", draggable);
            Set(input, "highlightColor", Color.yellow);
            Set(input, "startColor", Color.white);
        }

        /// <summary>A circuit tile on the object: its image and its (hidden) outline.</summary>
        static CircuitTile Tile(GameObject go, Sprite[] sprites)
        {
            CircuitTile tile = go.AddComponent<CircuitTile>();
            string[] fields = { "blockerSprite", "straightSprite", "cornerSprite", "lockedBlockerSprite",
                "lockedStraightSprite", "lockedCornerSprite", "highlightedStraightSprite", "highlightedCornerSprite" };
            for (int i = 0; i < fields.Length; i++)
            {
                Set(tile, fields[i], sprites[i]);
            }
            Set(tile, "tileImage", Img(go.transform, "Image"));
            Set(tile, "outline", Img(go.transform, "Outline", false));
            return tile;
        }
    }
}
