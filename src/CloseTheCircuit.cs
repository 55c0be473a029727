/*
 * Runs a tile-swapping puzzle: the player rearranges a square grid of tiles so an animated current
 * can run from a start tile outside one edge to an end tile outside the opposite edge.
 * GameCoroutine drives each level: DifficultyScaling sets size, speed and timing, GenerateBoard
 * lays a random path through blockers, fixes some cells and shuffles the rest, and IsValidBoard
 * rejects solved or repeated boards. MoveCurrentCoroutine then walks the current cell by cell
 * using the shared start and end coordinates, spawnedTiles and flow, and sets gameState to pass or
 * fail for the loop to act on. First launches run TutorialCoroutine on a fixed 2x2 board instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class CloseTheCircuit : MonoBehaviour
{
    /// <summary>
    /// Headings used while carving a path; none is the zero value, and GetPath always picks one of
    /// the four real headings.
    /// </summary>
    public enum Direction
    {
        none,
        up,
        down,
        left,
        right
    }

    /// <summary>
    /// Heading of the current, animated or simulated; unlike Direction, none comes last here, so
    /// the two enums do not share numeric values.
    /// </summary>
    public enum CurrentFlow
    {
        up,
        down,
        left,
        right,
        none
    }

    /// <summary>
    /// Tile kinds with explicit values 1 to 7. Going by IsValidSolution, straights pass one axis,
    /// blocker passes nothing, and corners accept current moving: cornerBL left or down, cornerBR
    /// right or down, cornerTL up or left, cornerTR right or up.
    /// </summary>
    public enum TileType
    {
        none,
        horizontal = 1,
        vertical = 2,
        cornerBL = 3,
        cornerBR = 4,
        cornerTL = 5,
        cornerTR = 6,
        blocker = 7
    }

    public enum TileTypeFlip //Deprecated
    {
        straight,
        corner,
        blocker
    }

    /// <summary>
    /// Axis on which start and end face each other: horizontal puts them beyond the left and right
    /// columns, vertical beyond the top and bottom rows.
    /// </summary>
    enum SolutionPath
    {
        horizontal,
        vertical,
    }

    /// <summary>
    /// Outcome of the level in play; none keeps GameCoroutine waiting, and pass, fail or restart
    /// end that wait.
    /// </summary>
    enum GameState
    {
        none, pass, fail, restart
    }

    private struct ReservedTiles // Deprecated
    {
        public TileTypeFlip tileType;
        public int index;

        public ReservedTiles(TileTypeFlip _tileType, int _index)
        {
            this.tileType = _tileType;
            this.index = _index;
        }
    }

    /// <summary>
    /// Copy of a generated board, one TileData per cell in spawnedTiles order plus the path axis,
    /// used to rebuild the same level after a revive and to reject a new board that repeats it.
    /// </summary>
    private struct LevelSnapshot
    {
        public SolutionPath solutionPath;
        public List<TileData> tilesData;

        public struct TileData
        {
            public TileType type;
            public bool isMovable;

            public TileData(TileType type, bool isMovable)
            {
                this.type = type;
                this.isMovable = isMovable;
            }
        }
    }

    /// <summary>
    /// Extra copies of the current heading added to GetPath's candidate list, which makes the walk
    /// favour going straight.
    /// </summary>
    private const int PATH_INERTIA = 1;
    /// <summary>
    /// Share of the grid a generated path may fill; GetPath discards longer paths, for example
    /// anything over 12 cells on a 4x4 board.
    /// </summary>
    private const float PATH_CONCENTRATION = 0.75f;
    /// <summary>
    /// Current speed during autocomplete; it replaces speedForLevel and is also used for the
    /// tutorial run.
    /// </summary>
    private const float autocompleteCurrentSpeed = 350f;

    /// <summary>
    /// Distance at which a moving line end counts as arrived. The larger one applies in
    /// autocomplete, where 350 units per second moves about 5.8 per frame at 60 frames per second
    /// and could step past a 0.5 window without ever landing inside it.
    /// </summary>
    private const float MOVING_CURRENT_HIGHSPEED_THRESHOLD = 10f;
    private const float MOVING_CURRENT_SLOWSPEED_THRESHOLD = 0.5f;


    #region All Variables
    /// <summary>
    /// Singleton reference, set only by the first instance whose Awake runs.
    /// </summary>
    public static CloseTheCircuit instance;
    private float flippedTilesPc;
    private float blockerTilesPc;
    private int timeAllocatedForLevel;
    int numOfFixedTiles;

    [HideInInspector]
    public bool autoCompleteInProgress;

    /// <summary>
    /// Board cells in grid order; the index y * boardSize + x is used everywhere to find a cell, so
    /// tiles must be spawned row by row.
    /// </summary>
    private List<RectTransform> spawnedTiles;

    [Header("References")]
    [SerializeField]
    private Button autocompleteBtn;

    [SerializeField]
    private CircuitTile draggableTile;
    [SerializeField]
    private CircuitTile swapTileA;
    [SerializeField]
    private CircuitTile swapTileB;

    [SerializeField]
    private GameObject warningGFX;

    public CircuitTile selectedTile;

    [SerializeField]
    private MiniGameScoring scoring;

    [SerializeField]
    private GameObject tilePrefab;

    [SerializeField]
    private GridLayoutGroup board;

    [SerializeField]
    private CircuitTile startTile;
    [SerializeField]
    private CircuitTile endTile;

    [SerializeField]
    private LineRenderer current;

    [SerializeField]
    private GameUI gameUI;

    /// <summary>
    /// Side length the grid is fitted into; recomputed by SetBoardDimensions from the camera's
    /// orthographic size.
    /// </summary>
    float boardScale = 250;
    /// <summary>
    /// Cells per row and column; set each level by DifficultyScaling, or to 2 by the tutorial
    /// board.
    /// </summary>
    int boardSize = 4;

    [Header("Difficulty Scaling")]

    [Tooltip("Difficulty scaling applies to levels below this. After this point it remains constant at max value")]
    [SerializeField]
    private int maxDifficultyLevel;

    [SerializeField]
    private int minTimeAllocatedForLevel;
    [SerializeField]
    private int maxTimeAllocatedForLevel;

    [SerializeField]
    private float minCurrentSpeed;
    [SerializeField]
    private float maxCurrentSpeed;

    /// <summary>
    /// Speed of the current's leading point, read every frame by MoveCurrentCoroutine, so a change
    /// made by OnClickAutoComplete takes effect mid-run.
    /// </summary>
    float currentSpeed = 5;

    [Tooltip("What percentage of tiles should be visible at level start"), Range(0f, 1f)]
    [SerializeField]
    private float minFlippedTilePc;

    [Tooltip("What percentage of tiles should be visible at level start"), Range(0f, 1f)]
    [SerializeField]
    private float maxFlippedTilePc;

    [Tooltip("What percentage of tiles apart from the critical tiles should be blocker"), Range(0f, 1f)]
    [SerializeField]
    private float minBlockerTilePc;

    [Tooltip("What percentage of tiles apart from the critical tiles should be blocker"), Range(0f, 1f)]
    [SerializeField]
    private float maxBlockerTilePc;

    [SerializeField, Range(2,4)]
    private int minBoardSize;

    [SerializeField, Range(5, 8)]
    private int maxBoardSize;

    [SerializeField]
    private ParticleSystem startingVfx;

    private LevelSnapshot levelSnapshot;

    [SerializeField]
    private CTCInput ctcInput;

    [SerializeField]
    private CTCDifficultyData difficultyScaling;

    [SerializeField]
    private Color boardPassColor;

    [SerializeField]
    private Color boardFailColor;

    /// <summary>
    /// Seconds the start-tile timer runs before the current begins, taken from the difficulty
    /// stats.
    /// </summary>
    float delayBeforeFlowStarts;

    IEnumerator checkForValidSolutionCoroutine;
    /// <summary>
    /// Handle to the running current animation, kept so GameCoroutine can stop it when the level
    /// ends, including after a restart mid-run.
    /// </summary>
    IEnumerator moveCurrentCoroutine;

    IEnumerator checkForAlertCoroutine;

    /// <summary>
    /// Normal current speed for this level, copied into currentSpeed when the current starts
    /// without autocomplete.
    /// </summary>
    float speedForLevel;

    /// <summary>
    /// Heading of the animated current, shared by MoveCurrentCoroutine, ChangeFlowDirection and
    /// GetFlowDirection; IsValidSolution keeps its own local copy.
    /// </summary>
    CurrentFlow flow;
    /// <summary>
    /// Grid coordinates of the cells next to the start and end tiles; on a vertical board startY
    /// and endY are 0 and boardSize - 1 in either order.
    /// </summary>
    int startX;
    int startY;
    int endX;
    int endY;

    /// <summary>
    /// Cell the current is in, or -1 while it crosses the start tile and after it clears the end.
    /// </summary>
    int currentTileIndex = 0;

    GameState gameState;

    SolutionPath solutionPath;

    /// <summary>
    /// Cell indices of the generated solution path, start cell first; pathTileTypes holds the piece
    /// each of those cells needs at the same position.
    /// </summary>
    List<int> pathIndices;

    List<TileType> pathTileTypes;

    /// <summary>
    /// True while StartDelayCoroutine's timer tween runs, so autocomplete knows to finish that
    /// tween early.
    /// </summary>
    bool startDelayInProgress = false;

    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        if (instance == null)
        {

            instance = this;
        }
    }

    /// <summary>
    /// Picks the tutorial or the endless level loop from GameManager's flag, then subscribes to the
    /// UI's restart and continue events.
    /// </summary>
    private void Start()
    {
        GameManager.instance.gameType = GameManager.GameType.CloseTheCircuit;
        if(GameManager.instance.isGameTutorial)
        {
            StartCoroutine(TutorialCoroutine());
        }
        else
        {
            StartCoroutine(GameCoroutine());
        }

        gameUI.onRestart += RestartLevel;
        gameUI.onContinue += ResumeLevel;        
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Handler for the UI's continue event: replays the pre-level countdown.
    /// </summary>
    private void ResumeLevel()
    {
        StartCoroutine(gameUI.CountDownCoroutine());
    }

    /// <summary>
    /// Handler for the UI's restart event. Completing the start-tile timer tween lets a pending
    /// StartDelayCoroutine finish at once, and setting restart ends GameCoroutine's wait, so it
    /// skips pass and fail handling and builds a new board.
    /// </summary>
    private void RestartLevel()
    {
        startTile.timerFill.DOComplete();
        scoring.Init();
        gameState = GameState.restart;
    }
    #endregion

    #region All Methods

    /// <summary>
    /// Builds the fixed 2x2 tutorial level with start above the top-left cell and end below the
    /// bottom-right one. Row by row the cells are cornerBL, horizontal then cornerTR, vertical;
    /// swapping the two middle ones solves it: down into cornerBL turning right, right into
    /// cornerTR turning down, then down through vertical. Cells 0 and 3 are fixed, so that swap is
    /// the only one possible.
    /// </summary>
    private void GenerateTutorialBoard()
    {
        boardSize = 2;
        // A negative modifier shrinks boardScale for the small tutorial grid.
        SetBoardDimensions(modifier: -80);
        solutionPath = SolutionPath.vertical;
        List<TileType> tiles = new List<TileType>(boardSize * boardSize);
        
        startY = 0;
        startX = 0;
        endY = 1;
        endX = 1;
        tiles.Add(TileType.cornerBL);
        tiles.Add(TileType.horizontal);
        tiles.Add(TileType.cornerTR);
        tiles.Add(TileType.vertical);


        spawnedTiles = new List<RectTransform>();

        for(int i=0;i<tiles.Count;i++)
        {
            SpawnTile(tiles[i]);
        }

        spawnedTiles[0].GetComponent<CircuitTile>().SetImmovable(false);
        spawnedTiles[3].GetComponent<CircuitTile>().SetImmovable(false);

        PlaceStartAndEndTiles();
    }

    /// <summary>
    /// Builds a level in spawnedTiles, from levelSnapshot or from scratch. From scratch it fills
    /// every cell with a blocker, lays the generated path's pieces over it, marks numOfFixedTiles
    /// random cells immovable and scrambles the rest with 50 random type swaps, so the movable
    /// tiles keep exactly the pieces they had, in new places. Fixed cells keep their solved type,
    /// path piece or blocker. The shuffle can leave the board solved, which GameCoroutine catches
    /// through IsValidBoard.
    /// </summary>
    void GenerateBoard(bool loadFromSnapshot)
    {
        autocompleteBtn.interactable = true;
        int shuffleAmount = 50;
        autoCompleteInProgress = false;

        SetBoardDimensions();

        // DestroyImmediate removes the old cells at once, so they do not sit in the grid alongside
        // the new ones when layout positions are read.
        if (spawnedTiles != null && spawnedTiles.Count > 0)
        {
            for (int i = 0; i < spawnedTiles.Count; i++)
                DestroyImmediate(spawnedTiles[i].gameObject);
        }

        // Revive: tile types and movability come from the snapshot, while the start and end
        // coordinates and the placement of the start and end tiles stay as the generation that
        // made the snapshot left them.
        if(loadFromSnapshot)
        {
            solutionPath = levelSnapshot.solutionPath;
            spawnedTiles = new List<RectTransform>();
            for (int i = 0; i < levelSnapshot.tilesData.Count; i++)
            {
                SpawnTile(levelSnapshot.tilesData[i].type);
            }
            for(int i=0;i<spawnedTiles.Count;i++)
            {
                if (levelSnapshot.tilesData[i].isMovable)
                {
                    spawnedTiles[i].GetComponent<CircuitTile>().SetMovable();
                }
                else
                {
                    spawnedTiles[i].GetComponent<CircuitTile>().SetImmovable(false);
                }                
            }

            return;
        }

        List<TileType> tiles = new List<TileType>(boardSize * boardSize);

        bool chooseHorizontal = false;

        if (chooseHorizontal)
        {
            solutionPath = SolutionPath.horizontal;


            if (Random.value > 0.5f)
            {
                startX = 0;
                endX = boardSize - 1;
            }
            else
            {
                startX = boardSize - 1;
                endX = 0;
            }
            endY = Random.Range(0, boardSize);
            startY = Random.Range(0, boardSize);
        }
        else
        {
            // Start and end sit on opposite rows, top-to-bottom or bottom-to-top at even odds,
            // each in its own random column.
            solutionPath = SolutionPath.vertical;
            if (Random.value > 0.5f)
            {
                startY = 0;
                endY = boardSize - 1;
            }
            else
            {
                startY = boardSize - 1;
                endY = 0;
            }
            endX = Random.Range(0, boardSize);
            startX = Random.Range(0, boardSize);
        }

        // Every cell starts as a blocker; only path cells are overwritten below, so every off-path
        // cell stays a blocker.
        for (int i = 0; i < boardSize * boardSize; i++)
        {
            tiles.Add(TileType.blocker);
        }

        spawnedTiles = new List<RectTransform>();

        for(int i=0;i<tiles.Count;i++)
        {
            SpawnTile(tiles[i]);
        }

        // Needs the spawned cells to exist, because the start and end tiles are positioned next to
        // their edge cells.
        PlaceStartAndEndTiles();

        GeneratePath();

        // pathIndices and pathTileTypes run in parallel, so entry i gives the cell and the piece
        // for the i-th step of the path.
        for (int i=0;i<pathTileTypes.Count;i++)
        {
            spawnedTiles[pathIndices[i]].GetComponent<CircuitTile>().SetTile(pathTileTypes[i], false);
        }

        List<CircuitTile> tilesToSwap = new List<CircuitTile>();
        List<int> immovableIndices = new List<int>();

        // More fixed cells than cells could never be collected by the loop below, so generation
        // stops with an error instead.
        if(numOfFixedTiles > spawnedTiles.Count)
        {
            Debug.LogError("Fatal Error");
            return;
        }

        // Collects distinct random cell indices; a repeated draw is simply ignored, with 10000
        // draws as the upper bound.
        int attempts = 0;
        while(immovableIndices.Count < numOfFixedTiles)
        {
            int randomIndex = Random.Range(0, spawnedTiles.Count);
            if(!immovableIndices.Contains(randomIndex))
            {
                immovableIndices.Add(randomIndex);
            }

            attempts++;
            if(attempts>10000)
            {
                Debug.LogError("Fatal Error");
                return;
            }
        }

        for(int i=0;i<spawnedTiles.Count;i++)
        {
            if(immovableIndices.Contains(i))
            {
                spawnedTiles[i].GetComponent<CircuitTile>().SetImmovable(false);
            }            
            else
            {
                spawnedTiles[i].GetComponent<CircuitTile>().SetMovable();
                tilesToSwap.Add(spawnedTiles[i].GetComponent<CircuitTile>());
            }
        }
        // Each pass swaps the types of two random movable tiles, and drawing the same tile twice
        // leaves it unchanged. Only types move, so the tile objects and the fixed cells stay where
        // they are.
        for (int i = 0; i < shuffleAmount; i++)
        {
            int r1 = Random.Range(0, tilesToSwap.Count);
            int r2 = Random.Range(0, tilesToSwap.Count);
            TileType cache = tilesToSwap[r1].type;
            tilesToSwap[r1].SetTile(tilesToSwap[r2].type, false);
            tilesToSwap[r2].SetTile(cache, false);
        }        
    }

    /// <summary>
    /// Records each cell's type and movability in spawnedTiles order. GameCoroutine calls it right
    /// after a board is built or restored, before the player moves anything, so a revive brings
    /// back the shuffled start rather than the player's edits.
    /// </summary>
    void SetLevelSnapShot()
    {
        levelSnapshot.tilesData = new List<LevelSnapshot.TileData>();
        for(int i=0;i<spawnedTiles.Count;i++)
        {
            LevelSnapshot.TileData tileData = new LevelSnapshot.TileData(spawnedTiles[i].GetComponent<CircuitTile>().type, spawnedTiles[i].GetComponent<CircuitTile>().isMovable);
            levelSnapshot.tilesData.Add(tileData);
        }

        levelSnapshot.solutionPath = solutionPath;
    }

    /// <summary>
    /// Retries GetPath until it returns a path, giving up with an error after 501 attempts and
    /// leaving pathIndices null.
    /// </summary>
    void GeneratePath()
    {
        pathIndices = null;
        int count = 0;
        while (true)
        {
            pathIndices = GetPath();

            count++;
            if (pathIndices != null)
            {
                break;
            }
            if (count > 500)
            {
                Debug.LogError("FATAL ERROR");
                return;
            }
        }
    }

    /// <summary>
    /// Random self-avoiding walk from (startX, startY) to (endX, endY). Each step records the cell,
    /// picks among unvisited in-bounds neighbours with the current heading weighted by
    /// PATH_INERTIA, and records the piece turning from the arrival heading to the leaving one.
    /// Returns null on a dead end or when the finished path exceeds maxPathLength; otherwise
    /// returns the cell list, with pathTileTypes filled in parallel.
    /// </summary>
    private List<int> GetPath()
    {
        List<int> _pathIndices = new List<int>();
        pathTileTypes = new List<TileType>();

        int currentX = startX;
        int currentY = startY;

        Direction currentDirection;

        // The opening heading points from the start tile into the board.
        if (solutionPath == SolutionPath.horizontal)
        {
            if (startX == 0)
            {
                currentDirection = Direction.right;
            }
            else
            {
                currentDirection = Direction.left;
            }
        }
        else
        {
            if (startY == 0)
            {
                currentDirection = Direction.down;
            }
            else
            {
                currentDirection = Direction.up;
            }
        }

        if (currentDirection == Direction.none)
        {
            Debug.LogError("FATAL ERROR");
        }

        // lastDirection keeps the opening heading; since start and end face each other across the
        // board, the current must leave the last cell in this same heading to enter the end tile.
        Direction lastDirection = currentDirection;
        // For a 5x5 board, 25 * 0.75 = 18.75, which rounds to 19 cells.
        int maxPathLength = Mathf.RoundToInt(boardSize * boardSize * PATH_CONCENTRATION);
        while (true)
        {
            _pathIndices.Add(GetIndexFromCoords(currentX, currentY));

            if(currentX == endX && currentY == endY)
            {
                if(_pathIndices.Count > maxPathLength)
                {
                    return null;
                }

                // The last cell's piece turns from its arrival heading to lastDirection; arriving
                // rightward on a top-to-bottom board gives the right-then-down corner.
                AddPathTile(currentDirection, lastDirection);

                return _pathIndices;
            }

            List<Direction> validDirections = GetValidDirection(currentX, currentY, _pathIndices);

            
            // A walk boxed in by its own cells and the edges is abandoned rather than backtracked,
            // and GeneratePath starts over.
            if(validDirections.Count == 0)
            {
                return null;
            }
            
            // With three open neighbours including the current heading, the list grows to four
            // entries, two of them straight ahead, so going straight has odds 1/2 instead of 1/3.
            if(validDirections.Contains(currentDirection))
            {
                for(int i=0;i<PATH_INERTIA;i++)
                {
                    validDirections.Add(currentDirection);
                }
            }

            int r = Random.Range(0, validDirections.Count);

            // The piece for the cell just recorded is chosen here, before moving, from the heading
            // into it and the heading out of it.
            AddPathTile(currentDirection, validDirections[r]);

            currentDirection = validDirections[r];

            // Rows grow downward: up decrements y, since row 0 is the top row.
            switch (validDirections[r])
            {
                case Direction.up:
                    currentY--;
                    break;
                case Direction.down:
                    currentY++;
                    break;
                case Direction.left:
                    currentX--;
                    break;
                case Direction.right:
                    currentX++;
                    break;
            }
        }
    }

    /// <summary>
    /// Appends the piece for one cell from the heading the current enters with and the one it
    /// leaves with: equal headings give a straight, and each of the eight turns maps to one corner,
    /// the same pairing IsValidSolution uses. A reversal never arrives here because the previous
    /// cell is already on the path, so each call adds one entry and keeps pathTileTypes aligned
    /// with pathIndices.
    /// </summary>
    void AddPathTile(Direction currentDir, Direction nextDir)
    {
        if (currentDir == nextDir)
        {
            if (currentDir == Direction.left || currentDir == Direction.right)
            {
                pathTileTypes.Add(TileType.horizontal);
            }
            else if (currentDir == Direction.up || currentDir == Direction.down)
            {
                pathTileTypes.Add(TileType.vertical);
            }
        }
        else if (currentDir == Direction.right && nextDir == Direction.up)
        {
            pathTileTypes.Add(TileType.cornerBR);
        }
        else if (currentDir == Direction.down && nextDir == Direction.left)
        {
            pathTileTypes.Add(TileType.cornerBR);
        }
        else if (currentDir == Direction.left && nextDir == Direction.up)
        {
            pathTileTypes.Add(TileType.cornerBL);
        }
        else if (currentDir == Direction.down && nextDir == Direction.right)
        {
            pathTileTypes.Add(TileType.cornerBL);
        }
        else if (currentDir == Direction.up && nextDir == Direction.right)
        {
            pathTileTypes.Add(TileType.cornerTL);
        }
        else if (currentDir == Direction.left && nextDir == Direction.down)
        {
            pathTileTypes.Add(TileType.cornerTL);
        }
        else if (currentDir == Direction.right && nextDir == Direction.down)
        {
            pathTileTypes.Add(TileType.cornerTR);
        }
        else if (currentDir == Direction.up && nextDir == Direction.left)
        {
            pathTileTypes.Add(TileType.cornerTR);
        }
    }

    /// <summary>
    /// Lists, in up, down, left, right order, the headings from (_x, _y) whose neighbour lies
    /// inside the grid and is not yet in _pathIndices; this excludes the cell just left, so the
    /// walk never reverses.
    /// </summary>
    private List<Direction> GetValidDirection(int _x, int _y, List<int> _pathIndices)
    {
        List<Direction> validDirections = new List<Direction>();

        List<Direction> directionList = new List<Direction> {Direction.up, Direction.down, Direction.left, Direction.right };

        for (int i=0;i<directionList.Count;i++)
        {
            int nextX = _x;
            int nextY = _y;
            switch (directionList[i])
            {
                case Direction.up:
                    nextY--;
                    break;
                case Direction.down:
                    nextY++;
                    break;
                case Direction.left:
                    nextX--;
                    break;
                case Direction.right:
                    nextX++;
                    break;
            }
            if (!IsOutOfBounds(nextX,nextY))
            {
                if (!_pathIndices.Contains(GetIndexFromCoords(nextX, nextY)))
                {
                    validDirections.Add(directionList[i]);
                }
            }
        }

        return validDirections;
    }

    /// <summary>
    /// Places the start and end tiles one cell step outside the grid next to their edge cells, as
    /// straights along the path axis turned to face into the board, then sizes the helper tiles to
    /// the cells. Canvas.ForceUpdateCanvases makes the grid lay out freshly spawned cells first, so
    /// their anchoredPosition is current when read.
    /// </summary>
    private void PlaceStartAndEndTiles()
    {
        Canvas.ForceUpdateCanvases();
        int index = startY * boardSize + startX;
        // One step is a cell width plus the padding; a 40-unit cell with 3 units of padding puts
        // the start tile 43 units beyond its edge cell.
        float distFactor = board.cellSize.x + board.padding.left;
        startTile.SetTileType((solutionPath == SolutionPath.horizontal) ? TileType.horizontal : TileType.vertical);
        endTile.SetTileType((solutionPath == SolutionPath.horizontal) ? TileType.horizontal : TileType.vertical);

        if (solutionPath == SolutionPath.horizontal)
        {
            if (startX == 0)
            {
                startTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.left * distFactor;
                startTile.SetRotation(Direction.right);
            }
            if (startX == boardSize - 1)
            {
                startTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.right * distFactor;
                startTile.SetRotation(Direction.left);
            }
        }
        else if(solutionPath == SolutionPath.vertical)
        {
            // Row 0 is the top row, so a start there goes above it and the current heads down into
            // the board.
            if (startY == 0)
            {
                startTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.up * distFactor;
                startTile.SetRotation(Direction.down);
            }
            if (startY == boardSize - 1)
            {
                startTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.down * distFactor;
                startTile.SetRotation(Direction.up);
            }
        }


        index = endY * boardSize + endX;

        if (solutionPath == SolutionPath.horizontal)
        {
            if (endX == 0)
            {
                endTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.left * distFactor;
                endTile.SetRotation(Direction.right);
            }
            if (endX == boardSize - 1)
            {
                endTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.right * distFactor;
                endTile.SetRotation(Direction.left);
            }
        }
        else if (solutionPath == SolutionPath.vertical)
        {
            if (endY == 0)
            {
                endTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.up * distFactor;
                endTile.SetRotation(Direction.down);
            }
            if (endY == boardSize - 1)
            {
                endTile.GetComponent<RectTransform>().anchoredPosition = spawnedTiles[index].anchoredPosition + Vector2.down * distFactor;
                endTile.SetRotation(Direction.up);
            }
        }

        draggableTile.SetSize(board.cellSize);
        swapTileA.SetSize(board.cellSize);
        swapTileB.SetSize(board.cellSize);

        startTile.SetSize(board.cellSize);
        endTile.SetSize(board.cellSize);
    }


    /// <summary>
    /// Instantiates one cell under the grid and appends it, so call order fixes the cell's index;
    /// every new cell starts movable with its outline hidden, and callers fix some afterwards.
    /// </summary>
    void SpawnTile(TileType type)
    {
        GameObject obj = Instantiate(tilePrefab, board.transform);
        CircuitTile c = obj.GetComponent<CircuitTile>();
        c.SetTile(type);
        c.HideOutline();
        c.SetSize(board.cellSize);
        c.SetMovable();

        spawnedTiles.Add(c.GetComponent<RectTransform>());
    }

    [System.Obsolete("Deprecated Mechanic")]
    void SpawnFlipTile(TileTypeFlip typeFlip)
    {
        GameObject obj = Instantiate(tilePrefab, board.transform);

        CircuitTile c = obj.GetComponent<CircuitTile>();
        if (typeFlip == TileTypeFlip.straight)
        {
            if (Random.value > 0.5f)
                c.SetTile(TileType.horizontal);
            else
                c.SetTile(TileType.vertical);
        }
        else if (typeFlip == TileTypeFlip.corner)
        {
            float r = Random.value;
            if (r < 0.25f)
            {
                c.SetTile(TileType.cornerBL);
            }
            else if (r < 0.5f)
            {
                c.SetTile(TileType.cornerBR);

            }
            else if (r < 0.75f)
            {
                c.SetTile(TileType.cornerTL);

            }
            else
            {
                c.SetTile(TileType.cornerTR);

            }
        }
        else if (typeFlip == TileTypeFlip.blocker)
        {
            c.SetTile(TileType.blocker);
            
        }

        spawnedTiles.Add(c.GetComponent<RectTransform>());
    }

    Vector2 GetGridPosition(int x, int y)
    {
        Vector2 topLeftPosition = spawnedTiles[0].anchoredPosition;
        return topLeftPosition + new Vector2(x * board.cellSize.x + board.spacing.x, -(y * board.cellSize.x + board.spacing.y));
    }

    /// <summary>
    /// Valid coordinates run from 0 to boardSize - 1 on both axes.
    /// </summary>
    bool IsOutOfBounds(int _x, int _y)
    {
        if (_x < 0 || _y < 0 || _x > boardSize - 1 || _y > boardSize - 1)
            return true;

        return false;
    }

    int GetIndexFromCoords(int x, int y)
    {
        return y * boardSize + x;
    }

    /// <summary>
    /// Inverse of GetIndexFromCoords: on a 4x4 board, index 9 gives x = 1, y = 2.
    /// </summary>
    void GetCoordsFromIndex(int index, ref int x, ref int y)
    {
        x = index % boardSize;
        y = index / boardSize;

    }

    /// <summary>
    /// Animates the current as a LineRenderer whose last vertex is pushed along flow each frame
    /// until within GetMovingCurrentDistanceThreshold of its target. It crosses the start tile at
    /// half speed, then each cell in turn: GetTilePositions(flow) gives two points for a
    /// pass-through, three for a turn, or null when the cell cannot take the current, which fails
    /// the level. Each entered cell gets the flow and is marked immovable; after the end cell the
    /// current crosses the end tile and LevelCleared runs.
    /// </summary>
    IEnumerator MoveCurrentCoroutine()
    {
        currentTileIndex = -1;
        float startTileSlowDownMultiplier = 0.5f;
        // In autocomplete, OnClickAutoComplete has already set the fast speed, so the level speed
        // is not applied.
        if (!autoCompleteInProgress)
        {
            currentSpeed = speedForLevel;
        }       

        bool reachedEnd = false;

        int x = startX;
        int y = startY;

        if (solutionPath == SolutionPath.horizontal)
        {
            if (startX == 0)
            {
                flow = CurrentFlow.right;
            }
            else
            {
                flow = CurrentFlow.left;
            }
        }
        else
        {
            if (startY == 0)
            {
                flow = CurrentFlow.down;
            }
            else
            {
                flow = CurrentFlow.up;
            }
        }
        // The start tile's segment begins at its own centre and runs to the next point
        // GetTilePositions returns.
        Vector3[] tilePositions = startTile.GetTilePositions(flow);
        tilePositions[0] = startTile.transform.position;
        current.positionCount = 2;
        current.SetPosition(0, tilePositions[0]);
        current.SetPosition(1, tilePositions[0]);
        Vector3 target = tilePositions[1];
        Vector3 flowDirection = GetFlowDirection();

        
        // No snap follows this loop; the next cell's first vertex is added at that cell's own
        // start point.
        while(Vector3.Distance(current.GetPosition(1), target) > GetMovingCurrentDistanceThreshold())
        {
            current.SetPosition(1, current.GetPosition(1) + flowDirection * currentSpeed * startTileSlowDownMultiplier * Time.deltaTime);
            yield return null;
        }
        

        // (startX, startY) is the first cell, entered straight from the start tile.
        int index = y * boardSize + x;
        currentTileIndex = index;
        tilePositions = spawnedTiles[index].GetComponent<CircuitTile>().GetTilePositions(flow);

        while (true)
        {
            if(tilePositions == null)
            {
                spawnedTiles[index].GetComponent<CircuitTile>().SetOutline(Color.red);
                LevelFailed();
                yield break;
            }

            spawnedTiles[index].GetComponent<CircuitTile>().SetFlow(flow);
            spawnedTiles[index].GetComponent<CircuitTile>().SetImmovable();

            if (tilePositions.Length == 2)
            {
                Vector3 startPos = tilePositions[0];
                Vector3 endPos = tilePositions[1];
                

                // Each segment gets its own vertex, so earlier segments stay drawn while the new
                // end moves.
                current.positionCount++;

                current.SetPosition(current.positionCount - 1, startPos);

                flowDirection = GetFlowDirection();

                while (Vector3.Distance(current.GetPosition(current.positionCount-1), endPos) > GetMovingCurrentDistanceThreshold())
                {
                    current.SetPosition(current.positionCount-1, current.GetPosition(current.positionCount-1) + flowDirection * currentSpeed * Time.deltaTime);
                    yield return null;
                }

                // Snapping to the exact point closes the gap of up to the threshold left by the
                // loop.
                current.SetPosition(current.positionCount - 1, endPos);
            }
            else
            {
                Vector3 startPos = tilePositions[0];
                Vector3 midPos = tilePositions[1];
                Vector3 endPos = tilePositions[2];
                

                current.positionCount++;

                current.SetPosition(current.positionCount - 1, startPos);
                flowDirection = GetFlowDirection();

                while (Vector3.Distance(current.GetPosition(current.positionCount-1), midPos) > GetMovingCurrentDistanceThreshold())
                {
                    current.SetPosition(current.positionCount - 1, current.GetPosition(current.positionCount - 1) + flowDirection * currentSpeed * Time.deltaTime);
                    yield return null;
                }
                current.SetPosition(current.positionCount - 1, midPos);

                // The turn is read from geometry: the new heading is the one from the mid point
                // toward the end point.
                ChangeFlowDirection(midPos, endPos);

                
                current.positionCount++;

                current.SetPosition(current.positionCount - 1, midPos);
                flowDirection = GetFlowDirection();

                while (Vector3.Distance(current.GetPosition(current.positionCount-1), endPos) > GetMovingCurrentDistanceThreshold())
                {
                    current.SetPosition(current.positionCount-1, current.GetPosition(current.positionCount-1) + flowDirection * currentSpeed * Time.deltaTime);
                    yield return null;
                }
                current.SetPosition(current.positionCount - 1, endPos);
            }

            // reachedEnd was set after the end cell, so this pass has just drawn the segment into
            // the end tile.
            if (reachedEnd)
            {
                LevelCleared();
                currentTileIndex = -1;
                yield break;
            }

            // At the end cell the next leg is the end tile, which can also refuse the flow; its
            // target is set to its centre so the line finishes there.
            if (x == endX && y == endY)
            {
                tilePositions = endTile.GetTilePositions(flow);
                if (tilePositions == null)
                {
                    spawnedTiles[index].GetComponent<CircuitTile>().SetOutline(Color.red);
                    LevelFailed();
                    yield break;
                }
                tilePositions[1] = endTile.transform.position;
                reachedEnd = true;
            }
            else
            {
                SetNextTileIndex(ref x, ref y, flow);
                // Only the end cell may lead off the grid; any other exit fails and outlines the
                // last cell red.
                if (x < 0 || y < 0 || x == boardSize || y == boardSize)
                {
                    spawnedTiles[index].GetComponent<CircuitTile>().SetOutline(Color.red);
                    LevelFailed();
                    yield break;
                }

                index = y * boardSize + x;
                tilePositions = spawnedTiles[index].GetComponent<CircuitTile>().GetTilePositions(flow);
                currentTileIndex = index;
            }
        }
    }

    float GetMovingCurrentDistanceThreshold()
    {
        if(autoCompleteInProgress)
        {
            return MOVING_CURRENT_HIGHSPEED_THRESHOLD;
        }

        return MOVING_CURRENT_SLOWSPEED_THRESHOLD;
    }

    /// <summary>
    /// Steps one cell along the flow; y grows downward, and any flow other than right, left or up,
    /// including none, steps down.
    /// </summary>
    void SetNextTileIndex(ref int x, ref int y, CurrentFlow currentFlow)
    {
        if(currentFlow == CurrentFlow.right)
        {
            x = x + 1;
        }
        else if(currentFlow == CurrentFlow.left)
        {
            x = x - 1;
        }
        else if(currentFlow == CurrentFlow.up)
        {
            y = y - 1;
        }
        else
        {
            y = y + 1;
        }
    }

    /// <summary>
    /// Simulates the current without animation to tell whether the board as it stands is already
    /// solved. From the start tile with the opening flow, each pass rejects a tile with no opening
    /// for the flow, turns the flow through corners and moves to the next cell; reaching the end
    /// cell switches to the end tile, which must also accept the flow for a true result. Only tile
    /// types are read, so movability does not matter.
    /// </summary>
    bool IsValidSolution()
    {
        CurrentFlow flow;
        TileType tileType = startTile.type;
        bool hasReachedEnd = false;
        int x = startX;
        int y = startY;
        // The first pass checks the start tile, which lies outside the grid, so the following pass
        // reads (startX, startY) without stepping.
        bool isFirstTile = true;

        if (solutionPath == SolutionPath.horizontal)
        {
            if (startX == 0)
            {
                flow = CurrentFlow.right;
            }
            else
            {
                flow = CurrentFlow.left;
            }
        }
        else
        {
            if (startY == 0)
            {
                flow = CurrentFlow.down;
            }
            else
            {
                flow = CurrentFlow.up;
            }
        }

        int count = 0;
        int index;
        while (true)
        {
            // Straights: vertical takes only up or down flow, horizontal only left or right.
            if (flow == CurrentFlow.right || flow == CurrentFlow.left)
            {
                if (tileType == TileType.vertical)
                {
                    return false;
                }
            }
            if (flow == CurrentFlow.up || flow == CurrentFlow.down)
            {
                if (tileType == TileType.horizontal)
                {
                    return false;
                }
            }
            if (tileType == TileType.blocker)
            {
                
                return false;
            }
            if (tileType == TileType.cornerBL)
            {
                if (flow == CurrentFlow.right || flow == CurrentFlow.up)
                {
                    return false;
                }
            }
            if (tileType == TileType.cornerBR)
            {
                if (flow == CurrentFlow.left || flow == CurrentFlow.up)
                {
                    return false;
                }
            }
            if (tileType == TileType.cornerTL)
            {
                if (flow == CurrentFlow.right || flow == CurrentFlow.down)
                {
                    return false;
                }
            }
            if (tileType == TileType.cornerTR)
            {
                if (flow == CurrentFlow.left || flow == CurrentFlow.down)
                {
                    return false;
                }
            }

            // hasReachedEnd is set once the end tile's type is loaded, so reaching here means that
            // tile accepted the flow.
            if (hasReachedEnd)
            {
                return true;
            }


            // Corner turns match AddPathTile: a cornerBL entered moving left sends the current up,
            // and entered moving down sends it right.
            if (tileType == TileType.cornerBL)
            {
                if (flow == CurrentFlow.left)
                {
                    flow = CurrentFlow.up;
                }
                else if (flow == CurrentFlow.down)
                {
                    flow = CurrentFlow.right;
                }
            }
            else if (tileType == TileType.cornerBR)
            {
                if(flow == CurrentFlow.right)
                {
                    flow = CurrentFlow.up;
                }
                else if (flow == CurrentFlow.down)
                {
                    flow = CurrentFlow.left;
                }
            }
            else if (tileType == TileType.cornerTL)
            {
                if (flow == CurrentFlow.up)
                {
                    flow = CurrentFlow.right;
                }
                else if (flow == CurrentFlow.left)
                {
                    flow = CurrentFlow.down;
                }
            }
            else if (tileType == TileType.cornerTR)
            {
                if (flow == CurrentFlow.right)
                {
                    flow = CurrentFlow.down;
                }
                else if (flow == CurrentFlow.up)
                {
                    flow = CurrentFlow.left;
                }
            }


            if (x == endX && y == endY)
            {
                tileType = endTile.type;
                hasReachedEnd = true;
            }
            else
            {
                if (isFirstTile)
                {
                    isFirstTile = false;
                }
                else
                {
                    if (flow == CurrentFlow.right)
                    {
                        x++;
                    }
                    else if (flow == CurrentFlow.left)
                    {
                        x--;
                    }
                    else if (flow == CurrentFlow.up)
                    {
                        y--;
                    }
                    else
                    {
                        y++;
                    }
                }

                // Stepping off the grid anywhere except past the end cell means the tiles do not
                // connect.
                if (x < 0 || y < 0 || x == boardSize || y == boardSize)
                {
                    return false;
                }
                index = y * boardSize + x;
                tileType = spawnedTiles[index].GetComponent<CircuitTile>().type;
            }            
            count++;
        }
    }

    /// <summary>
    /// Setting fail releases GameCoroutine's wait for the level's outcome; the warning graphic is
    /// hidden as well.
    /// </summary>
    void LevelFailed()
    {
        gameState = GameState.fail;
        warningGFX.SetActive(false);
    }

    /// <summary>
    /// Setting pass releases GameCoroutine's wait, which then runs the pass flash and scoring.
    /// </summary>
    void LevelCleared()
    {
        warningGFX.SetActive(false);
        gameState = GameState.pass;
    }

    /// <summary>
    /// Picks the new heading at a turn by comparing end and mid point on the axis across the old
    /// flow: moving right or left, a higher end means up, otherwise down; moving up or down, an end
    /// further right means right, otherwise left. The points arrive as Vector2, so z is dropped.
    /// </summary>
    private void ChangeFlowDirection(Vector2 midpoint, Vector2 end)
    {
        if (flow == CurrentFlow.right || flow == CurrentFlow.left)
        {
            if (end.y > midpoint.y)
            {
                flow = CurrentFlow.up;
            }
            else
            {
                flow = CurrentFlow.down;
            }
        }
        else
        {
            if (end.x > midpoint.x)
            {
                flow = CurrentFlow.right;
            }
            else
            {
                flow = CurrentFlow.left;
            }
        }
    }

    /// <summary>
    /// World-space unit vector for flow; anything other than right, left or up maps to down.
    /// </summary>
    private Vector3 GetFlowDirection()
    {
        if (flow == CurrentFlow.right)
        {
            return Vector3.right;
        }
        else if (flow == CurrentFlow.left)
        {
            return Vector3.left;
        }
        else if (flow == CurrentFlow.up)
        {
            return Vector3.up;
        }
        else
        {
            return Vector3.down;
        }
    }

    /// <summary>
    /// Switches the current to the fast speed and the larger arrival threshold for the rest of the
    /// level. If the start timer is still running, completing its tween ends StartDelayCoroutine at
    /// once so the current starts immediately. The button stays disabled until GenerateBoard
    /// enables it again.
    /// </summary>
    public void OnClickAutoComplete()
    {
        if(startDelayInProgress)
        {
            startTile.timerFill.DOComplete();
        }
        autocompleteBtn.interactable = false;
        autoCompleteInProgress = true;
        currentSpeed = autocompleteCurrentSpeed;
        AudioManager.instance.PlaySoundEffect("ElectronicClick");
    }

    /// <summary>
    /// Endless level loop. Each pass scales difficulty, sets the time budget, builds or restores
    /// the board, then runs the countdown, contextual tips, start delay and current, and waits
    /// until gameState leaves none. A pass flashes the board, scores it and advances the level; a
    /// fail flashes, then offers a revive that replays the same snapshot with the level's starting
    /// time, or ends the run with a final score; restart just loops to a new board.
    /// </summary>
    IEnumerator GameCoroutine()
    {
        // Seconds the previous level began with; 0 on the first level, which therefore gets no
        // carry-over bonus.
        int timeAtLevelStart = 0;

        scoring.Init();

        bool isRevived = false;
        while (true)
        {
            gameState = GameState.none;
            scoring.LevelInit();
            
            DifficultyScaling();

            if(!isRevived)
            {
                int rankBonus = 0;
                if (timeAtLevelStart > 0)
                {
                    // Bonus of 0 to 5 seconds from the share of last level's time left, truncated:
                    // 30 of 60 seconds left gives Lerp(0, 5, 0.5) = 2.5, so 2.
                    rankBonus = (int)Mathf.Lerp(0, 5, scoring.GetSecondsRemaining() / (float)timeAtLevelStart);
                }
                scoring.timeBonus = rankBonus;
                scoring.SetSecondsRemaining(rankBonus + timeAllocatedForLevel);
                // timeAtLevelStart includes the bonus, so a revive restores the full amount this
                // level began with.
                timeAtLevelStart = scoring.GetSecondsRemaining();
            }

            gameUI.SetLevelStats();
            
            if(isRevived)
            {
                GenerateBoard(loadFromSnapshot: true);
            }
            else
            {
                // Generation repeats while the board is already solved or identical to the
                // previous level's snapshot.
                do
                {                
                    GenerateBoard(loadFromSnapshot: false);
                }
                while (!IsValidBoard());
            }

            // The snapshot is taken before play, so it holds the untouched starting layout.
            SetLevelSnapShot();
            isRevived = false;
            // Clears the previous level's drawn current.
            current.positionCount = 0;

            yield return StartCoroutine(gameUI.CountDownCoroutine());
            AudioManager.instance.SetMusicState(true);
            yield return StartCoroutine(CheckContextualTutorialCoroutine());
            ctcInput.enabled = true;
            scoring.StartPoolCountdown();
            // The current starts only after the start-tile timer empties, or sooner if
            // autocomplete or restart completes that tween.
            yield return StartCoroutine(StartDelayCoroutine());
            moveCurrentCoroutine = MoveCurrentCoroutine();
            StartCoroutine(moveCurrentCoroutine);
            AudioManager.instance.PlaySoundEffect("CTCCurrent");
            yield return new WaitWhile(() => gameState == GameState.none);
            ctcInput.Clear();
            ctcInput.enabled = false;
            gameUI.PointsPoolOutro(gameState == GameState.pass, gameState == GameState.restart);

            // Stopping the animation here also halts a current still running when the level was
            // restarted.
            StopCoroutine(moveCurrentCoroutine);
            AudioManager.instance.SetMusicState(false);
            AudioManager.instance.StopSoundEffect("CTCCurrent");
            scoring.StopPoolCountdown();
            if (gameState != GameState.restart)
            {
                if(gameState == GameState.pass)
                {
                    UIHelper.instance.inputBlocker.SetActive(value: true);

                    Image boardBG = board.GetComponent<Image>();
                    // Six 0.4-second yoyo loops flash the board colour on and off over 2.4
                    // seconds, then the background is cleared; input stays blocked meanwhile.
                    Tween flashBoardTween = boardBG.DOColor(boardPassColor, 0.4f).SetEase(Ease.Linear).SetLoops(6, LoopType.Yoyo).OnComplete(delegate
                    {
                        boardBG.color = Color.clear;
                    });

                    yield return flashBoardTween.WaitForCompletion();

                    UIHelper.instance.inputBlocker.SetActive(value: false);
                    scoring.ComputeLevelScore();
                    // The raised level makes the next pass's DifficultyScaling read the next stats
                    // entry.
                    scoring.level++;
                }
                else if(gameState == GameState.fail)
                {
                    UIHelper.instance.inputBlocker.SetActive(value: true);

                    AudioManager.instance.PlaySoundEffect("CTCShortCircuit");
                    Image boardBG = board.GetComponent<Image>();
                    Tween flashBoardTween = boardBG.DOColor(boardFailColor, 0.4f).SetEase(Ease.Linear).SetLoops(6, LoopType.Yoyo).OnComplete(delegate
                    {
                        boardBG.color = Color.clear;
                    });

                    yield return flashBoardTween.WaitForCompletion();

                    UIHelper.instance.inputBlocker.SetActive(false);
                    

                    gameUI.ActivateContinueGroup();
                    // Waits for the answer to the continue prompt; a declined revive then shows
                    // the result screen and waits again.
                    yield return new WaitUntil(() => gameUI.hasPlayerResponded);

                    if(!gameUI.isReviveAccepted)
                    {
                        scoring.ComputeFinalScore();
                        scoring.Save();
                        gameUI.ActivateResultGroup();
                        yield return new WaitUntil(() => gameUI.hasPlayerResponded);
                        if (gameUI.isRetrySelected)
                        {
                            scoring.Init();
                        }
                    }
                    else
                    {
                        isRevived = true;
                        // A revive reuses this level and its snapshot, resetting the clock to what
                        // the level started with instead of adding a bonus.
                        scoring.SetSecondsRemaining(timeAtLevelStart);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides whether a freshly generated board may be played: false if it matches the previous
    /// snapshot cell for cell, otherwise true only when IsValidSolution finds it unsolved. On the
    /// first level there is no snapshot, so only the solved check applies.
    /// </summary>
    bool IsValidBoard()
    {
        if(levelSnapshot.tilesData != null)
        {
            bool isSameBoard = (levelSnapshot.tilesData.Count == boardSize * boardSize);
            if (isSameBoard)
            {
                for (int i = 0; i < levelSnapshot.tilesData.Count; i++)
                {
                    if (spawnedTiles[i].GetComponent<CircuitTile>().type != levelSnapshot.tilesData[i].type)
                    {
                        isSameBoard = false;
                        break;
                    }
                }
            }
            if (isSameBoard)
            {
                return false;
            }
        }
        return !IsValidSolution();
    }

    /// <summary>
    /// First-launch walkthrough on the 2x2 board. After an intro video it steps through messages
    /// and hand pointers, enables input for the one swap, waits until cell 1 holds cornerTR, then
    /// locks both swapped cells and waits for autocomplete. It runs the current at the fast speed
    /// until the level passes, records completion in PlayerPrefs and analytics, and reloads the
    /// scene, whose Start then takes the normal loop because isGameTutorial is now false.
    /// </summary>
    IEnumerator TutorialCoroutine()
    {
        var tutorial = GameManager.instance.tutorial;
        ctcInput.enabled = false;
        gameState = GameState.none;
        autoCompleteInProgress = false;
        autocompleteBtn.interactable = false;

        gameUI.SetGamepanel(isActive: false);

        GenerateTutorialBoard();

        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstLaunchCTC);
        yield return null;

        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.top);

        string message = "We're ready to do our own " + ColorManager.ApplyColor("Hacking", ColorManager.blue) + "! Time to give the " + ColorManager.ApplyColor("Hacker", ColorManager.red) + " a taste of his own medicine!";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);

        yield return tutorial.WaitForUserCoroutine();

        message = "Electrical Current will start flowing from the " + ColorManager.ApplyColor("start", ColorManager.blue) + " tile.";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);
        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("START TILE");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(startTile.transform.position);

        yield return tutorial.WaitForUserCoroutine();

        message = "The " + ColorManager.ApplyColor("Current", ColorManager.blue) + " must reach the " + ColorManager.ApplyColor("end tile", ColorManager.blue) + ".";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);
        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("END TILE");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(endTile.transform.position);

        yield return tutorial.WaitForUserCoroutine();

        message = "Connect the " + ColorManager.ApplyColor("start", ColorManager.blue) + " and " + ColorManager.ApplyColor("end tiles", ColorManager.blue) + " together.";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);
        UIHelper.instance.tutorialUI.hand.SetActive(value: false);

        yield return tutorial.WaitForUserCoroutine();

        ctcInput.enabled = true;
        message = ColorManager.ApplyColor("Drag", ColorManager.blue) + " and " + ColorManager.ApplyColor("Drop", ColorManager.blue) + " to " + ColorManager.ApplyColor("Swap Tiles.", ColorManager.blue);
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper());

        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("DRAG AND DROP");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(spawnedTiles[1].transform.position);
        UIHelper.instance.tutorialUI.hand.transform.DOKill(complete: true);
        // The hand loops between cell 1 and cell 2 to show the swap that solves the board.
        UIHelper.instance.tutorialUI.hand.transform.DOMove(Camera.main.WorldToScreenPoint(spawnedTiles[2].transform.position), 1.25f).SetLoops(-1, LoopType.Yoyo);

        CircuitTile tile = spawnedTiles[1].GetComponent<CircuitTile>();
        // cornerTR can reach cell 1 only from cell 2, since cells 0 and 3 are fixed.
        yield return new WaitUntil(() => tile.type == TileType.cornerTR);

        tile.SetImmovable(false);
        spawnedTiles[2].GetComponent<CircuitTile>().SetImmovable(false);

        UIHelper.instance.tutorialUI.hand.transform.DOKill();
        yield return null;

        UIHelper.instance.tutorialUI.StartHandScaleTweening();

        autocompleteBtn.interactable = true;

        message = "Awesome! The " + ColorManager.ApplyColor("Circuit", ColorManager.blue) + " is ready! Tap " + ColorManager.ApplyColor("'APPLY HACK'", ColorManager.blue) + "!";

        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper());

        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("TAP HERE");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(autocompleteBtn.transform.position);
        yield return new WaitUntil(() => autoCompleteInProgress);

        UIHelper.instance.tutorialUI.hand.SetActive(value: false);

        speedForLevel = autocompleteCurrentSpeed;
        moveCurrentCoroutine = MoveCurrentCoroutine();
        StartCoroutine(moveCurrentCoroutine);

        yield return new WaitUntil(() => gameState == GameState.pass);

        message = "Thanks " + ColorManager.ApplyColor(GameManager.instance.playerProfile.GetRank().title.ToUpper(), ColorManager.blue) + "! Keep Connecting Circuits to grant us access to " + ColorManager.ApplyColor("Project Zorgo's", ColorManager.red) + " Computer.";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);

        yield return tutorial.WaitForUserCoroutine();

        GameManager.instance.isGameTutorial = false;
        UIHelper.instance.tutorialUI.CloseMessage();

        PlayerPrefs.SetInt("CtcTutorialComplete", 1);

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_ctc_tutorial);

        SceneManager.LoadScene("CloseTheCircuit");
    }

    /// <summary>
    /// Shows at most one one-time tip per level: while the blocker key is missing, the blocker tip
    /// for the first blocker found; only once that key exists, the fixed-tile tip for the first
    /// immovable cell. If the blocker key is missing and the board has no blocker, neither tip
    /// shows that level.
    /// </summary>
    IEnumerator CheckContextualTutorialCoroutine()
    {
        if(!PlayerPrefs.HasKey("CtcBlockerTileTutorialComplete"))
        {
            for(int i=0;i<spawnedTiles.Count;i++)
            {
                if(spawnedTiles[i].GetComponent<CircuitTile>().type == TileType.blocker)
                {
                    yield return StartCoroutine(BlockerTutorialCoroutine(spawnedTiles[i].transform.position));
                    break;
                }
            }
        }
        else if(!PlayerPrefs.HasKey("CtcFixedTileTutorialComplete"))
        {
            for(int i=0;i<spawnedTiles.Count;i++)
            {
                if(!spawnedTiles[i].GetComponent<CircuitTile>().isMovable)
                {
                    yield return StartCoroutine(FixedTileTutorialCoroutine(spawnedTiles[i].transform.position));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Pauses play for the blocker tip: hides the game panel, disables input and the autocomplete
    /// button component, points the hand at the tile, waits for the player, then sets the key so
    /// CheckContextualTutorialCoroutine skips this tip afterwards and restores the controls. The
    /// position arrives as a Vector2, so only x and y reach WorldToScreenPoint.
    /// </summary>
    IEnumerator BlockerTutorialCoroutine(Vector2 tileWorldPos)
    {
        gameUI.SetGamepanel(isActive: false);
        ctcInput.enabled = false;
        autocompleteBtn.enabled = false;

        var tutorial = GameManager.instance.tutorial;

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.bottom);
        string message = "Beware of " + ColorManager.ApplyColor("Blocker Tiles", ColorManager.red) + ", they can't be used as part of your circuit";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);

        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("BLOCKER TILE");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(tileWorldPos);

        yield return tutorial.WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.CloseMessage();
        // Short pause after the message closes before the controls come back.
        yield return new WaitForSeconds(0.25f);

        PlayerPrefs.SetInt("CtcBlockerTileTutorialComplete", 1);
        ctcInput.enabled = true;
        autocompleteBtn.enabled = true;
        gameUI.SetGamepanel(isActive: true);
    }

    /// <summary>
    /// Same flow as the blocker tip, pointing at a fixed tile and setting the fixed-tile key
    /// instead.
    /// </summary>
    IEnumerator FixedTileTutorialCoroutine(Vector2 tileWorldPos)
    {
        gameUI.SetGamepanel(isActive: false);
        ctcInput.enabled = false;
        autocompleteBtn.enabled = false;

        var tutorial = GameManager.instance.tutorial;

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.bottom);
        string message = "Some levels have Fixed Tiles that can't be " + ColorManager.ApplyColor("Dragged", ColorManager.blue) + " or " + ColorManager.ApplyColor("Dropped", ColorManager.blue) + ". They look like this.";
        UIHelper.instance.tutorialUI.SetMessage(message.ToUpper(), true);

        UIHelper.instance.tutorialUI.hand.SetActive(value: true);
        UIHelper.instance.tutorialUI.SetHandLabel("FIXED TILE");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(tileWorldPos);

        yield return tutorial.WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.CloseMessage();
        yield return new WaitForSeconds(0.25f);

        PlayerPrefs.SetInt("CtcFixedTileTutorialComplete", 1);
        ctcInput.enabled = true;
        autocompleteBtn.enabled = true;
        gameUI.SetGamepanel(isActive: true);
    }
    /// <summary>
    /// Drains the start tile's timer fill from 1 to 0 linearly over delayBeforeFlowStarts while the
    /// start effect plays; completing the tween from elsewhere ends the wait early.
    /// startDelayInProgress brackets the wait for OnClickAutoComplete.
    /// </summary>
    IEnumerator StartDelayCoroutine()
    {
        startDelayInProgress = true;
        startingVfx.Play();
        float duration = delayBeforeFlowStarts;
        startTile.timerFill.fillAmount = 1;
        Tween t = startTile.timerFill.DOFillAmount(0f, duration).SetEase(Ease.Linear);
        yield return t.WaitForCompletion();
        startingVfx.Clear();
        startDelayInProgress = false;
    }

    /// <summary>
    /// Sizes the grid from the camera's orthographic size plus modifier, with 3 units of spacing
    /// and padding, fitting boardSize + 2 cell widths into that scale: a scale of 240 on a 6x6
    /// board gives 30-unit cells. constraintCount keeps the row length at boardSize.
    /// </summary>
    void SetBoardDimensions(float modifier = 45)
    {
        int cellSpacing = 3;
        boardScale = Camera.main.orthographicSize + modifier;
        board.spacing = Vector2.one * cellSpacing;
        board.padding = new RectOffset(cellSpacing, cellSpacing, cellSpacing, cellSpacing);
        board.cellSize = Vector2.one * boardScale / (boardSize + 2);
        board.constraintCount = boardSize;
    }

    /// <summary>
    /// Loads the stats for scoring.level from difficultyScaling.levels, one entry per level from
    /// level 1, reusing the last entry beyond the array: level 12 with 10 entries uses entry 9. The
    /// time budget instead interpolates by normalizedLevel, clamped to 0..1 between level 1 and
    /// maxDifficultyLevel, from the maximum time down to the minimum; with maxDifficultyLevel 11,
    /// level 6 gives 0.5 and the rounded midpoint.
    /// </summary>
    void DifficultyScaling()
    {
        float normalizedLevel = Mathf.InverseLerp(1, maxDifficultyLevel, scoring.level);

        CTCDifficultyData.Stats stats;
        if (scoring.level - 1 >= difficultyScaling.levels.Length)
        {
            stats = difficultyScaling.levels[difficultyScaling.levels.Length - 1];
        }
        else
        {
            stats = difficultyScaling.levels[scoring.level - 1];
        }

        boardSize = stats.boardSize;
        // Speed is the stats multiplier applied to minCurrentSpeed.
        speedForLevel = stats.speedMultiplier * minCurrentSpeed;
        numOfFixedTiles = stats.fixedTiles;
        delayBeforeFlowStarts = stats.delayBeforeFlowStarts; 

        flippedTilesPc = Mathf.Lerp(minFlippedTilePc, maxFlippedTilePc, normalizedLevel);
        blockerTilesPc =Mathf.Lerp(minBlockerTilePc, maxBlockerTilePc, normalizedLevel);
        timeAllocatedForLevel = Mathf.RoundToInt(Mathf.Lerp(maxTimeAllocatedForLevel, minTimeAllocatedForLevel, normalizedLevel));
    }

    #endregion
}
