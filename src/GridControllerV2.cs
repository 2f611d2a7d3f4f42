/*
 * Runs one level of a match-three board. It builds the tile and piece grids from the loaded level
 * data, takes swipes and power taps, resolves matches and bomb combinations, refills the board by
 * simulating falls, and checks for hints, shuffles, goals and the end of the level. levelGrid
 * holds the tile components and piecesGrid the piece components, both indexed [row, col] with row
 * 0 at the top of the screen, and most methods read and write both. A turn runs SwipeJewels, then
 * LookForMatch, the destroy helpers, CalculateJewelPositions, MoveJewels and LookForMatchOnMap;
 * that last step loops through refills while matches keep appearing, then runs spreader growth,
 * the move check and the goal check. Each coroutine is started through a Starter method that stops
 * its previous run, and the flags calculating, calculatingDrop and shuffling, plus the count of
 * moving pieces, decide when the next stage may run.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GridControllerV2 : MonoBehaviour
{
    #region Variables

        #region Components
        [Header("References")]
        [SerializeField] private MatchControllerV2 MCv2;
        public GoalSystem GS;
        /// <summary>
        /// Container animated by ShufflePieces: it is opened, filled with pieces, closed, shaken
        /// and reopened around an animated reshuffle. ShufflePiecesSpeed does not use it.
        /// </summary>
        [SerializeField] private Shuffler shuffler;
        /// <summary>
        /// In normal mode this label gets the moves key; in time attack mode the same label gets
        /// the time key instead, as chosen in Awake.
        /// </summary>
        [SerializeField] private GetLocation movesText;
        [SerializeField] private GetLocation levelText;

        [SerializeField] private GameObject movesPanel;
        [SerializeField] private GameObject timePanel;
        [SerializeField] private GameObject tutorial;


        //Parents, prefabs, grid size, world position
        [Header("Parents Transforms")]
        [SerializeField] private Transform backgroundTilesParent;
        /// <summary>
        /// Every piece GameObject is parented here. GetNumberOfJewels counts this parent's
        /// children, so anything else created under it also changes the refill arithmetic.
        /// </summary>
        [SerializeField] private Transform jewelParent;
        /// <summary>
        /// Banners for a board with no moves go under the top parent; combo banners from
        /// PrintTextIfCombos go under the bottom parent.
        /// </summary>
        [SerializeField] private Transform textOnScreenTopParent;
        [SerializeField] private Transform textOnScreenBottomParent;

        [Header("Prefabs")]
        [SerializeField] private GameObject backGroundTilePrefab;
        [SerializeField] private GameObject jewelPrefab;
        [SerializeField] private GameObject textOnScreenPrefab;

        [Header("Powers")]
        [SerializeField] private Transform powers;
        /// <summary>
        /// Power the player has armed, or null. While it holds a type other than 5,
        /// SetDragDirection turns every swipe into Direction.None, and every bomb combination
        /// branch in LookForMatch requires it to be null.
        /// </summary>
        public PowerInGameV2 selectedPower;
    
        //Tile
        [SerializeField] private float tileSize = 128f;
        /// <summary>
        /// tileSize and gap together set the distance between neighbouring cells in
        /// GetWorldPositionX and GetWorldPositionY; changing either moves every tile and piece.
        /// </summary>
        [Header("Tile Settings")]
        [SerializeField] private float gap;
    
        #endregion
    
        #region bool
        
            #region DragData
        
                /// <summary>
                /// Current swipe state: SetDragPosition writes the start cell on press,
                /// SetDragDirection writes the direction and end cell, and SwipeJewels reads all of
                /// it.
                /// </summary>
                [Header("DragData")]
                //Drag, when we swipe
                public Drag drag;
                //Direction of drag
                public enum Direction
                {
                    /// <summary>
                    /// The integer values are what SetDragDirection receives. Up and Down change
                    /// the row (x of the Vector2Int), Right and Left change the column (y).
                    /// </summary>
                    None = 0,
                    Up = 1,
                    Down = 2,
                    Right = 3,
                    Left = 4,
                }
            
            /// <summary>
            /// start and end hold grid coordinates as [row, col] in x and y, not screen positions.
            /// The value (-1, -1) marks a cleared drag, which SwipeJewels rejects at its first
            /// check.
            /// </summary>
            [System.Serializable]
            public struct Drag
            {
                public Vector2Int start; //x, y
                public Direction direction;
                public Vector2Int end; // x, y

                /// <summary>
                /// Set on press only when no piece is moving, and cleared after each swipe attempt,
                /// so a single press produces at most one swap.
                /// </summary>
                public bool canDrag;
            }
        
            #endregion
        
            // Calculating tile
            //Level
            [Header("Level/Grid")]
            public LevelDataJson.Level levelData;
        
        #endregion

        /// <summary>
        /// Piece at each [row, col], or null for an empty or unplayable cell. Swaps and the fall
        /// simulation move references here first; the visible motion follows later from each
        /// piece's queued movePositionsInt.
        /// </summary>
        public PieceControllerV2[,] piecesGrid;
        /// <summary>
        /// Tile component for every [row, col], playable or not, created once in
        /// SpawnBackGroundTiles. Its flags IsPlayable, CanBeFilled, IsUnderTileThatCantBeFill and
        /// Direction steer the refill simulation.
        /// </summary>
        public TileInfoV2[,] levelGrid;
        /// <summary>
        /// Fillable cells without a piece at the start of a refill, lowered each time the
        /// simulation fills a cell with a new piece or retires an emptied cell. It is serialized,
        /// so its value shows in the Inspector.
        /// </summary>
        [SerializeField] private int emptyTiles;
        /// <summary>
        /// Per column, the row at which the next new piece is created. It starts at the spawn
        /// point's row and is decremented before each spawn, so new pieces stack above the spawn
        /// point (rows -1, -2 and so on for a spawn point in row 0) and fall in through their
        /// waypoints.
        /// </summary>
        int[] spawnedJewelsAbove;
        /// <summary>
        /// Tile roles rebuilt by TransformTilesDirectionToIntBoard after each pass of the fall
        /// simulation: 7 for a playable spawn point, the tile's Direction for a tile flagged
        /// IsUnderTileThatCantBeFill, 0 otherwise.
        /// </summary>
        int[,] tileBoard;
        /// <summary>
        /// True from the start of a refill until LookForMatchOnMap finds no further match. It
        /// blocks swipes, and the move check and the goal check wait for it to clear.
        /// </summary>
        bool calculating = false;
        /// <summary>
        /// True from the start of a refill until SetCalculatingDrop sees every piece stopped.
        /// IsConditionsToContinue waits on it, so most delayed steps do too.
        /// </summary>
        bool calculatingDrop = false;
        /// <summary>
        /// Keeps move checks and shuffles from overlapping. FindOutIfThereIsAnyMatch sets it before
        /// deciding, and it is cleared when a hint is found or a shuffle finishes; LookForGoals
        /// waits while it is set.
        /// </summary>
        public bool shuffling = false;
        /// <summary>
        /// When set, the next ReproduceSpreader call skips growth once and clears the flag again.
        /// </summary>
        public bool wasSpreaderDestroyed = false;

        // Coroutines
        IEnumerator lookForMatch;
        /// <summary>
        /// Each handle keeps the running instance of one coroutine, so its Starter method can stop
        /// that run before starting a fresh one. isAnyMatch is also reset to null when its
        /// coroutine ends, which LookForGoals waits for.
        /// </summary>
        IEnumerator lookForSwipeMatch;
        IEnumerator calculateJewelPos;
        IEnumerator isAnyMatch;
        IEnumerator lookForGoal;
        IEnumerator calculateDrop;

        /// <summary>
        /// How many newly spawned pieces the next refill turns into droppers. CountDroppersOnBoard
        /// sets it and SetDropperJewelOnSpawnedJewels uses it and resets it.
        /// </summary>
        [SerializeField]
        private int hasToSpawnDropper;
        /// <summary>
        /// Counts the droppers placed by the level layout in SpawnJewelsOnBoard;
        /// CountDroppersOnBoard compares the droppers on the board against it.
        /// </summary>
        [SerializeField]
        private int dropperLimitOnMap;
    
        #endregion
    

    #region Parameters that can be modified

        //Speed
        [Header("Other Settings")]
        [SerializeField] private float fillTime = 0.05f;
        /// <summary>
        /// Durations in seconds: swapTime for a swap animation, gapTime before a swipe or a refill
        /// is evaluated, findMatchAfterTime before a cascade step or a move check, shuffleMoveTime
        /// and moveToVaseTime for the animated shuffle; fillTime is passed to Move when pieces
        /// fall.
        /// </summary>
        [SerializeField] private float swapTime = 0.03f;
        public float mijTime = 0.05f;
        [SerializeField] private float gapTime = 0.05f;
        [SerializeField] private float findMatchAfterTime = 0.4f;
        [SerializeField] private float shuffleMoveTime = 0.4f;
        [SerializeField] private float moveToVaseTime = 0.4f;

        /// <summary>
        /// Cells of pieces cleared since the last DestroyNormalAndBackgroundSpecials call. That
        /// method removes duplicates, hits the special under and beside each cell, then empties
        /// this list.
        /// </summary>
        public List<Vector2Int> jewelsListsForTileSpecials = new List<Vector2Int>();
        /// <summary>
        /// Foreground special tiles waiting to be hit. DestroyForegroundSpecials hits each distinct
        /// tile once on layer 2 and then empties the list.
        /// </summary>
        public List<TileInfoV2> jewelsListsForFGTileSpecials = new List<TileInfoV2>();
        /// <summary>
        /// Special tiles swept by line and area blasts. Each blast hits its own share at once
        /// through SubstractStone, and the whole list is later merged into the layer-0 hits of
        /// DestroyNormalAndBackgroundSpecials and cleared there.
        /// </summary>
        public List<TileInfoV2> tilesToSubstract = new List<TileInfoV2>();
        /// <summary>
        /// Pieces created during the current refill; SetDropperJewelOnSpawnedJewels picks droppers
        /// from this pool and then empties it.
        /// </summary>
        List<PieceControllerV2> spawnedJewels = new List<PieceControllerV2>();

        /// <summary>
        /// Stays 1 while no cascade is running. Each match found by LookForMatchOnMap raises it by
        /// one, choosing the combo clip and banner, and the end of the cascade sets it back to 1;
        /// LookForGoals waits for that.
        /// </summary>
        int combo = 1;

        /// <summary>
        /// Colour ids that new pieces may take when the level uses fewer than 8 colours.
        /// GetColorsThatCanBeSpawn builds it once in Awake.
        /// </summary>
        List<int> colorsInLevel = new List<int>();
        /// <summary>
        /// Piece that currently shows the move hint, or null. SetShowJewel keeps at most one piece
        /// highlighted.
        /// </summary>
        PieceControllerV2 showingJewel;

        /// <summary>
        /// Set when the victory or loss screen is shown from LookForGoals, so later goal checks
        /// return at once.
        /// </summary>
        public bool isEnd;
    #endregion

    #region Animations
    //Animation
    [Header("Animations")]
        [SerializeField] private SkeletonAnimation personAnimation;
        /// <summary>
        /// A random entry from one of these arrays is played each time an idle or a wow animation
        /// starts.
        /// </summary>
        [SerializeField] private AnimationReferenceAsset[] animationIdle;
        [SerializeField] private AnimationReferenceAsset[] animationWow;
        /// <summary>
        /// Keeps a second wow animation from replacing one that is still playing;
        /// OnSpineAnimationComplete clears it when an animation on the track finishes.
        /// </summary>
        bool showedWow = false;
        #endregion

    #region Sounds
    //Sounds
    [Header("Audio")]
    [SerializeField] private AudioClip inGameMusic;
    [SerializeField] private AudioClip gameStartSound;

    /// <summary>
    /// Indexed by combo - 1 and clamped to the last clip. combo is at least 2 whenever a clip plays
    /// here, so index 0 is not reached from that path.
    /// </summary>
    [SerializeField] private AudioClip[] comboClips;
    /// <summary>
    /// Index 0 plays for every swap and index 1 when a swap without a match is undone.
    /// </summary>
    [SerializeField] private AudioClip[] swapClips;
    [SerializeField] private AudioClip shuffleClip;
    [SerializeField] private AudioClip spectrumHitClip;
    #endregion

    #region DevTools
    [Header("DevTools")]
    [SerializeField] bool printTiles;
    /// <summary>
    /// Inspector toggles read by Update. printCalculations makes the refill simulation log every
    /// int board it produces through PrintBoard.
    /// </summary>
    [SerializeField] bool printCalculations;
    [SerializeField] bool shuffleJewels;
    #endregion

    #region Awake, Update
    /// <summary>
    /// Builds the whole level before the first frame. The order of the calls matters: tiles must
    /// exist before CenterGrid and the tile flag passes; CanBeTileFilled must run before
    /// SetTileIfUnderCantFilledTile, which reads CanBeFilled; and colorsInLevel must be built
    /// before SpawnJewelsOnBoard draws colours from it.
    /// </summary>
    private void Awake()
    {
        //Find Music object, clear audio, play gameSound
        GameObject.FindGameObjectWithTag("Music").GetComponent<Audio>().PlayInLoop(inGameMusic);
        // The music and sound sources are found by tag, so the scene needs objects tagged Music,
        // Sounds and Data. The start sound plays at the sound source's own volume.
        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        audioSource.PlayOneShot(gameStartSound, audioSource.volume);

        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // Normal mode loads the current level and shows the moves panel. Time attack loads
        // data.timeAttacklevel and shows the time panel, and the same label switches to the time
        // key.
        if (!data.playingTimeAttack)
        {
            levelData = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel();
            movesPanel.SetActive(true);
            movesText.SetText("MovesKey", "", "");
        }
        else
        {
            levelData = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfLevel(data.timeAttacklevel);
            timePanel.SetActive(true);
            movesText.SetText("TimeKey", "", "");
        }
        string space = " ";
        levelText.SetAndAddText("LevelKey", space + levelData.levelNumber.ToString());

        // Children left under the two parents are removed before new ones are built. Unity
        // destroys them at the end of the frame, so they still count as children for the rest of
        // Awake.
        foreach (Transform tile in backgroundTilesParent)
        {
            Destroy(tile.gameObject);
        }
        foreach (Transform jewel in jewelParent)
        {
            Destroy(jewel.gameObject);
        }
        // Tiles are built and flagged before any piece exists, because piece creation reads
        // IsPlayable and IsForegroundSpecial from levelGrid.
        SpawnBackGroundTiles();
        CenterGrid();

        SetSpriteMaskOfTile(levelGrid);

        CanBeTileFilled(levelGrid);
        SetTileIfUnderCantFilledTile(levelGrid);
        GetPowers();
        GetColorsThatCanBeSpawn();

        // Colour ids are rolled first as plain ints and passed through
        // MCv2.LookAtMatchAndChangeItOnBoard; GameObjects are created only afterwards, so each
        // piece is built once from its final id.
        int[,] jewelBoard = SpawnJewelsOnBoard();
        jewelBoard = MCv2.LookAtMatchAndChangeItOnBoard(jewelBoard);
        SpawnPieces(jewelBoard);
        // With isStart true, the move check runs at once, and a board without any move is
        // rearranged instantly by ShufflePiecesSpeed before play starts.
        FindOutIfThereIsAnyMatchStarter(true);
        if (!data.playingTimeAttack)
        {
            // The tutorial panel opens only in normal mode, not in time attack.
            tutorial.SetActive(true);
            tutorial.gameObject.GetComponent<TutorialPanel>().OpenPanel();
        }

        // The surprised animation's completion handler starts the chain of random idle animations.
        ShowSuprisedAnim();
    }
    /// <summary>
    /// Editor helpers: each toggle is switched back off as soon as it is handled, so one tick of
    /// the checkbox acts once.
    /// </summary>
    private void Update()
    {
        //DevTools
        if (printTiles)
        {
            printTiles = false;
            for (int row = 0; row < levelData.rows; row++)
            {
                for (int col = 0; col < levelData.cols; col++)
                {
                    Debug.Log("Tile: " + levelGrid[row, col]);
                }
            }
        }
        if(shuffleJewels)
        {
            shuffleJewels = false;
            shuffling = true;
            StartCoroutine(ShufflePieces(piecesGrid));
            shuffling = false;
        }
    }
    #endregion
    
    #region LoadBoard
    //Spawn Background tiles
    private void SpawnBackGroundTiles()
    {
        // Builds one tile per cell, playable or not, and configures it from the level arrays.
        // Cells are visited column by column, which only affects the order in which tiles are
        // created.
        levelGrid = new TileInfoV2[levelData.rows, levelData.cols];
        // A SaveData mission flag is switched on the first time a loaded level contains that kind
        // of special.
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        for(int col =0;col< levelData.cols; col++)
        {
            for (int row = 0; row < levelData.rows; row++)
            {
                GameObject tile = Instantiate(backGroundTilePrefab, Vector3.zero, Quaternion.identity, backgroundTilesParent);
                tile.name = "tile_" + row + "_" + col;

                tile.transform.SetParent(backgroundTilesParent);
                tile.transform.localPosition = GetWorldPosition(new Vector2Int(row, col));
                levelGrid[row, col] = tile.GetComponent<TileInfoV2>();
                levelGrid[row, col].SetGridController(this);

                // playableTiles codes as read here: 0 is unplayable, 2 is a spawn point, 3 is a
                // tile flagged IsTheLowestTile, where LookForDropper collects droppers; any other
                // non-zero value is a plain playable tile.
                if (levelData.playableTiles[row,col] != 0)
                {
                    if (levelData.playableTiles[row, col] == 2) //spawn point
                    {
                        levelGrid[row, col].SetTileInfo(row, col, true, true);
                    }
                    else
                    {
                        levelGrid[row, col].SetTileInfo(row, col, true, false);
                    }

                    // Layer 0 takes at most one special. Box, stone, cake, spreader and pot are
                    // tried in that order and the first positive count wins; the count is passed
                    // as the third argument of FindAndSetSpecial.
                    if (levelData.box[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(0, 0, levelData.box[row, col]);
                        if(!data.boxMissionUnlocked)
                        {
                            data.boxMissionUnlocked = true;
                        }
                    }
                    else if (levelData.stone[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(0, 1, levelData.stone[row, col]);
                        if (!data.stoneMissionUnlocked)
                        {
                            data.stoneMissionUnlocked = true;
                        }
                    }
                    else if (levelData.cake[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(0, 2, levelData.cake[row, col]);
                        if (!data.cakeMissionUnlocked)
                        {
                            data.cakeMissionUnlocked = true;
                        }
                    }
                    else if (levelData.spreader[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(0, 3, levelData.spreader[row, col]);
                        if (!data.spreaderMissionUnlocked)
                        {
                            data.spreaderMissionUnlocked = true;
                        }
                    }
                    else if (levelData.pot[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(0, 4, levelData.pot[row, col]);
                        if (!data.potMissionUnlocked)
                        {
                            data.potMissionUnlocked = true;
                        }
                    }


                    // Layer 1 takes slime or, failing that, carpet, and layer 2 takes a cage, so
                    // one cell can hold a special on each of the three layers at once.
                    if (levelData.slime[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(1, 0, levelData.slime[row, col]);
                        if (!data.slimeMissionUnlocked)
                        {
                            data.slimeMissionUnlocked = true;
                        }
                    }
                    else if (levelData.carpet[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(1, 1, levelData.carpet[row, col]);
                        if (!data.carpetMissionUnlocked)
                        {
                            data.carpetMissionUnlocked = true;
                        }
                    }

                    if (levelData.cage[row, col] > 0)
                    {
                        levelGrid[row, col].FindAndSetSpecial(2, 0, levelData.cage[row, col]);
                        if (!data.cageMissionUnlocked)
                        {
                            data.cageMissionUnlocked = true;
                        }
                    }

                    //if tile is on lowest type
                    if (levelData.playableTiles[row, col] == 3)
                    {
                        // These tiles are where LookForDropper removes droppers and counts them
                        // against their goal.
                        levelGrid[row, col].IsTheLowestTile = true;
                    }

                    // Mask of which of the eight neighbours are playable, indexed [rowOffset + 1,
                    // colOffset + 1]; the centre [1,1] stays false. Example: at row 0, col 0 only
                    // [1,2], [2,1] and [2,2] can be set, since the other neighbours lie outside
                    // the grid.
                    bool[,] outlines = new bool[3,3];

                    if (row - 1 >= 0)
                    {
                        if(col != 0)
                        {
                            if (levelData.playableTiles[row - 1, col-1]!=0)
                            {
                                outlines[0, 0]=true;
                            }
                        }
                        if (levelData.playableTiles[row - 1, col] != 0)
                        {
                            outlines[0, 1] = true;
                        }
                        if(col+1<levelData.cols)
                        {
                            if (levelData.playableTiles[row - 1, col + 1] != 0)
                            {
                                outlines[0, 2] = true;
                            }
                        }
                    }
                    if (row + 1 < levelData.rows)
                    {
                        if (col != 0)
                        {
                            if (levelData.playableTiles[row + 1, col - 1] != 0)
                            {
                                outlines[2, 0] = true;
                            }
                        }
                        if (levelData.playableTiles[row + 1, col] != 0)
                        {
                            outlines[2, 1] = true;
                        }
                        if (col + 1 < levelData.cols)
                        {
                            if (levelData.playableTiles[row + 1, col + 1] != 0)
                            {
                                outlines[2, 2] = true;
                            }
                        }
                    }
                    if (col != 0)
                    {
                        if (levelData.playableTiles[row, col - 1] != 0)
                        {
                            outlines[1, 0] = true;
                        }
                    }
                    if (col + 1 < levelData.cols)
                    {
                        if (levelData.playableTiles[row, col + 1] != 0)
                        {
                            outlines[1, 2] = true;
                        }
                    }
                    levelGrid[row, col].SetOutlines(outlines);
                }
                else
                {
                    // Unplayable cells still get a tile object, so levelGrid has an entry at every
                    // index; specials and outlines are only applied to playable cells in this
                    // loop.
                    levelGrid[row, col].SetTileInfo(row, col, false, false);
                }
            }
        }
    }

    /// <summary>
    /// Finds the bounding box of cells that are playable or hold a special, scales the board so its
    /// larger side fits, and then positions it. gridSizeX is the number of rows the box spans and
    /// gridSizeY the number of columns; diffStart and diffEnd are the empty columns left and right
    /// of the box.
    /// </summary>
    void CenterGrid()
    {
        // The start values are replaced by the first counted cell. Example: if only rows 1 to 6
        // and columns 2 to 5 hold counted cells, the loops below give gridSizeX 6 and gridSizeY 4.
        int minRow = 10;
        int maxRow = -1;
        int minCol = 10;
        int maxCol = -1;
        int gridSizeX = 0;
        int gridSizeY = 0;
        int diffStart = 0;
        int diffEnd = 0;

        for (int row = 0; row < levelData.rows; row++)
        {
            for (int col = 0; col < levelData.cols; col++)
            {
                if(levelGrid[row,col].IsPlayable || (!levelGrid[row, col].IsPlayable && levelGrid[row,col].IsSpecialTile()))
                {
                    if(row < minRow)
                    {
                        minRow = row;
                    }
                    if (col < minCol)
                    {
                        minCol = col;
                    }
                    if (row > maxRow)
                    {
                        maxRow = row;
                    }
                    if (col > maxCol)
                    {
                        maxCol = col;
                    }
                }

            }
        }

        // These loops amount to maxRow - minRow + 1 and maxCol - minCol + 1.
        for(int i = minRow; i <= maxRow; i++)
        {
            gridSizeX++;
        }
        for (int j = minCol; j <= maxCol;j++)
        {
            gridSizeY++;
        }

        diffStart = minCol;
        // diffEnd is the number of columns right of the box: with 8 columns and maxCol 5 it is 2.
        // gridSizeY + diffStart + diffEnd always adds up to levelData.cols, which CenterGridY
        // relies on.
        diffEnd = levelData.cols - maxCol - 1;

        float result = ResizeGrid(gridSizeX, gridSizeY);
        CenterGridX(gridSizeX, result);
        CenterGridY(gridSizeY, diffStart, diffEnd);
    }

    /// <summary>
    /// Picks one uniform scale from the larger of the two spans; on a tie the column table is used.
    /// Spans 5 to 10 index the tables at span - 5 and anything over 10 takes the last entry.
    /// Example: 8 rows by 6 columns reads the row table at index 3 and gives 1.3; 7 rows by 9
    /// columns reads the column table at index 4 and gives 1.0.
    /// </summary>
    float ResizeGrid(int maxX, int maxY)
    {
        float[] gridSizeX2 = new float[] { 1.8f, 1.4f, 1.4f, 1.3f, 1.1f, 1.0f }; //od 5-10
        float[] gridSizeY2 = new float[] { 1.8f, 1.4f, 1.3f, 1.1f, 1.0f, 1.0f }; //od 5-10

        float val = 0;
        if(maxX > maxY)
        {
            if (maxX > 10)
            {
                val = gridSizeX2[gridSizeX2.Length - 1];
            } else
            { 
                val = gridSizeX2[maxX-5];
            }

        } else
        {
            if (maxY > 10)
            {
                val = gridSizeY2[gridSizeY2.Length - 1];
            } else
            {
                val = gridSizeY2[maxY-5];
            }

        }

        // Only x and y are scaled and the returned value feeds CenterGridX, which picks its offset
        // table by this exact value.
        transform.localScale = new Vector3(val, val, transform.localScale.z);
        return val;
    }

    /// <summary>
    /// Sets the board's vertical local position, the y component, from the number of rows spanned
    /// and the scale chosen by ResizeGrid. Each scale has its own table indexed by rows - 5, and
    /// for boards up to 10 rows each table covers the row spans that ResizeGrid can pair with that
    /// scale; for example 1.8 only arises with at most 5 rows, so its table has one entry.
    /// </summary>
    void CenterGridX(int gridSizeX, float size)
    {
        // X 5, 6, 7, 8, 9, 10
        int[] gridSizeX1 = new int[] { -300, -370, -270, -270, -240, -240};
        int[] gridSizeX2 = new int[] { -320, -370, -320, -270, -240}; //od 5-10
        int[] gridSizeX3 = new int[] { -370, -370, -350, -270 }; //od 5-10
        int[] gridSizeX4 = new int[] { -370, -370, -320 }; //od 5-10
        int[] gridSizeX5 = new int[] { -470 }; //od 5-10

        int val = 0;
        // Spans below 5 are treated as 5, so the smallest boards use index 0.
        if(gridSizeX < 5)
        {
            gridSizeX = 5;
        }

        // Exact float comparison matches here because ResizeGrid returns one of these same
        // literals; a scale not listed leaves val at 0. Example: scale 1.3 with 7 rows reads
        // gridSizeX3[2] and sets y to -350.
        if (size == 1.0f)
        {
            val = gridSizeX1[gridSizeX - 5];
        }
        else if (size == 1.1f)
        {
            val = gridSizeX2[gridSizeX - 5];
        }
        else if (size == 1.3f)
        {
            val = gridSizeX3[gridSizeX - 5];
        }
        else if (size == 1.4f)
        {
            val = gridSizeX4[gridSizeX - 5];
        }
        else if (size == 1.8f)
        {
            val = gridSizeX5[gridSizeX - 5];
        }

        transform.localPosition = new Vector3(transform.localPosition.x, val, transform.localPosition.z);

    }

    /// <summary>
    /// Shifts the board horizontally relative to its current x; sum is the full column count. An
    /// even count with equal margins moves left by 65. With unequal margins, an even count adds
    /// -145 per column of margin difference, plus -65 when the spanned width is even; an odd count
    /// adds +65 and counts the difference only when the left margin is larger. An odd count with
    /// equal margins leaves x unchanged.
    /// </summary>
    void CenterGridY(int gridSizeY, int diffStart, int diffEnd)
    {
        int sum = gridSizeY +diffStart + diffEnd;
        // Example: 8 columns with the box at columns 0 to 5 gives gridSizeY 6, diffStart 0 and
        // diffEnd 2; the even-sum branch with even gridSizeY then moves x by -65 + 290 = +225.
        if (sum % 2 == 0 && diffStart == diffEnd)
        {
            transform.localPosition = new Vector3(transform.localPosition.x - 65, transform.localPosition.y, transform.localPosition.z);
        } 
        else if(diffStart != diffEnd)
        {
            if (sum % 2 == 0)
            {
                if (gridSizeY % 2 == 0)
                {
                    transform.localPosition = new Vector3(transform.localPosition.x - 65 + (-145 * (diffStart - diffEnd)), transform.localPosition.y, transform.localPosition.z);
                }
                else
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + (-145 * (diffStart - diffEnd)), transform.localPosition.y, transform.localPosition.z);
                }
            } else
            {
                // Example: 7 columns with diffStart 0 and diffEnd 2 clamps diff to 0, so x only
                // moves by +65; both parity branches below apply the same shift.
                int diff = (diffStart - diffEnd < 0) ? 0 : diffStart -diffEnd;

                if (gridSizeY % 2 == 0)
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + 65 + (-145 * diff), transform.localPosition.y, transform.localPosition.z);
                }
                else
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + 65 + (-145 * diff), transform.localPosition.y, transform.localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// Walks each column from the bottom row upward; once the first spawn point is reached, the
    /// SpriteMask of every tile above it is disabled, while the spawn tile and all tiles below it
    /// keep theirs. Columns without a spawn point are left unchanged.
    /// </summary>
    void SetSpriteMaskOfTile(TileInfoV2[,] tiles)
    {
        for (int i = 0; i < tiles.GetLength(1); i++)
        {
            bool starter = false;
            for (int j = tiles.GetLength(0) - 1; j >= 0; j--)
            {
                if (!starter && tiles[j, i].IsSpawnPoint)
                {
                    starter = true;
                }
                else if (starter)
                {
                    tiles[j, i].gameObject.GetComponent<SpriteMask>().enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Marks which tiles can ever receive a falling piece. Rows run top to bottom, so the row above
    /// is already final when a row is judged. A playable spawn point is fillable; a plain playable
    /// tile, or an unplayable spawn point, is fillable when any of the up to three tiles directly
    /// or diagonally above it is playable and fillable. Non-spawn tiles in the top row and all
    /// other tiles are not fillable.
    /// </summary>
    void CanBeTileFilled(TileInfoV2[,] tiles)
    {
       
        for (int row = 0; row < tiles.GetLength(0); row++) //for spawn points, filling grid
        {
            for (int col = 0; col < tiles.GetLength(1); col++)
            {
                if(tiles[row,col].IsSpawnPoint && tiles[row, col].IsPlayable)
                {
                    tiles[row, col].CanBeFilled = true;
                }
                else if((!tiles[row, col].IsSpawnPoint && tiles[row, col].IsPlayable) || (tiles[row, col].IsSpawnPoint && !tiles[row, col].IsPlayable))
                {
                    // Inner columns check three parents, while the first and last columns check
                    // only the two that exist. Example: a playable tile under a wall still becomes
                    // fillable when its upper-left neighbour is playable and fillable.
                    if (row > 0) //if not the topTile
                    {
                        if (col > 0 && col < tiles.GetLength(1) - 1)
                        {
                            if ((tiles[row - 1, col - 1].IsPlayable && tiles[row - 1, col - 1].CanBeFilled) || 
                                (tiles[row - 1, col    ].IsPlayable && tiles[row - 1, col    ].CanBeFilled) || 
                                (tiles[row - 1, col + 1].IsPlayable && tiles[row - 1, col + 1].CanBeFilled))
                            {
                                tiles[row, col].CanBeFilled = true;
                            }
                            else
                            {
                                tiles[row, col].CanBeFilled = false;
                                continue;
                            }
                        } else if (col == 0)
                        {
                            if ((tiles[row - 1, col    ].IsPlayable && tiles[row - 1, col    ].CanBeFilled) || 
                                (tiles[row - 1, col + 1].IsPlayable && tiles[row - 1, col + 1].CanBeFilled))
                            {
                                tiles[row, col].CanBeFilled = true;
                            }
                            else
                            {
                                tiles[row, col].CanBeFilled = false;
                                continue;
                            }
                        } 
                        else if(col == tiles.GetLength(1) - 1)
                        {
                            if ((tiles[row - 1, col    ].IsPlayable && tiles[row - 1, col    ].CanBeFilled) || 
                                (tiles[row - 1, col - 1].IsPlayable && tiles[row - 1, col - 1].CanBeFilled))
                            {
                                tiles[row, col].CanBeFilled = true;
                            }
                            else
                            {
                                tiles[row, col].CanBeFilled = false;
                                continue;
                            }
                        }
                        
                    }
                    else
                    {
                        tiles[row, col].CanBeFilled = false;
                        continue;
                    }
                }
                else
                {
                    tiles[row, col].CanBeFilled = false;
                }


            }
        }
    }

    /// <summary>
    /// Flags the tiles that must be fed diagonally. The tile below an unfillable tile gets
    /// IsUnderTileThatCantBeFill when it is fillable or holds a special and is not a spawn point;
    /// the flag is cleared on the tile below a fillable playable tile. Spawn points are cleared on
    /// their own visit, and later rows only write to the rows below them, so spawn points end up
    /// unflagged.
    /// </summary>
    void SetTileIfUnderCantFilledTile(TileInfoV2[,] tiles)
    {
        for (int row = 0; row < tiles.GetLength(0); row++) //for spawn points, filling grid
        {
            for (int col = 0; col < tiles.GetLength(1); col++)
            {
                if (!tiles[row, col].CanBeFilled && row < levelData.rows - 1)
                {
                    if (tiles[row + 1, col].CanBeFilled || tiles[row + 1, col].IsSpecialTile())
                    {
                        if (!tiles[row + 1, col].IsSpawnPoint)
                        {
                            tiles[row + 1, col].IsUnderTileThatCantBeFill = true;
                        } 

                    }
                } else if (tiles[row, col].CanBeFilled && tiles[row, col].IsPlayable && row < levelData.rows - 1)
                {
                    tiles[row + 1, col].IsUnderTileThatCantBeFill = false;
                }


                if (tiles[row, col].IsSpawnPoint)
                {
                    tiles[row, col].IsUnderTileThatCantBeFill = false;
                }
            }
        }
    }

    /// <summary>
    /// Gives the i-th power child the i-th power from SaveData.GetPowersInLevel and hides the
    /// children beyond that count, so the order of the children decides the order of the slots.
    /// </summary>
    void GetPowers()
    {
        SaveData.Power[] powers2 = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPowersInLevel().ToArray();
        for (int i = 0; i < powers.childCount; i++)
        {
            if ( i < powers2.Length)
            {
                powers.GetChild(i).GetComponent<PowerInGameV2>().SetPower(powers2[i].type, powers2[i].index);
            } else
            {
                powers.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds colorsInLevel. Colours named by colour goals, those with goalIndex[0] == 0, come
    /// first, each taking one slot of numberOfColors; ids from 1 upward then fill the remaining
    /// slots, skipping ids already present and extending the range by one for each skip.
    /// </summary>
    void GetColorsThatCanBeSpawn()
    {
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        int colorsIn = levelData.numberOfColors;

        LevelDataJson.Goal[] goals;
        if (!data.playingTimeAttack)
        {
            goals = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevelGoals();
        } else
        {
            goals = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfLevelGoals(data.timeAttacklevel);
        }


        // Goal colours are added once each, because Contains skips a colour already listed.
        for (int i = 0; i < goals.Length; i++)
        {
            if (goals[i].goalIndex[0] == 0 && !colorsInLevel.Contains(goals[i].goalIndex[1]))
            {
                colorsIn--;
                colorsInLevel.Add((goals[i].goalIndex[1]));
            }
        }

        // Example: numberOfColors 5 with colour goals 2 and 6 leaves colorsIn at 3 and the list
        // [2, 6]; i = 1 adds 1, i = 2 is present and raises colorsIn to 4, i = 3 and i = 4 are
        // added, giving [2, 6, 1, 3, 4].
        for (int i = 1; i < colorsIn + 1; i++)
        {
            if(!colorsInLevel.Contains(i))
            {
                colorsInLevel.Add(i);
            } else
            {
                colorsIn++;
            }
        }

    }
    #endregion
    
    #region Move Jewels
    /// <summary>
    /// Rolls an int id for each cell that may hold a piece, which is a playable cell or an
    /// unplayable cell with a foreground special, and leaves 0 elsewhere. A layout value of 1 in
    /// levelData.tiles places a dropper with id 21 and counts it into dropperLimitOnMap.
    /// </summary>
    int[,] SpawnJewelsOnBoard()
    {
        int[,] board = new int[levelData.rows, levelData.cols];

        for (int row = 0; row < levelData.tiles.GetLength(0); row++)
        {
            for (int col = 0; col < levelData.tiles.GetLength(1); col++)
            {
                if(levelGrid[row, col].IsPlayable || (!levelGrid[row, col].IsPlayable && levelGrid[row,col].IsForegroundSpecial()))
                {
                    int num = 0;

                    if (levelData.tiles[row, col] == 1)
                    {
                        board[row, col] = 21;//Dropper
                        dropperLimitOnMap++;
                        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().dropperMissionUnlocked = true;
                    }
                    else
                    {
                        // With fewer than 8 colours the id is drawn from colorsInLevel; otherwise
                        // Random.Range(1, 8) gives 1 to 7, since its int upper bound is excluded.
                        if (levelData.numberOfColors < 8)
                        {
                            num = Random.Range(0, colorsInLevel.Count);
                            board[row, col] = colorsInLevel[num];
                        } else
                        {
                            num = Random.Range(1, 8);
                            board[row, col] =num;
                        }
                    }

                }

            }
        }

        return board;
    }

    /// <summary>
    /// Creates a piece GameObject for each cell SpawnJewelsOnBoard could fill, places it with
    /// GetWorldPosition and registers it in piecesGrid, then highlights the hint piece from
    /// MCv2.isAnyMatch; a null result leaves nothing highlighted.
    /// </summary>
    void SpawnPieces(int[,] board)
    {
        //Get grid size
        piecesGrid = new PieceControllerV2[levelData.rows, levelData.cols];

        //Spawn pieces in holes places
        for (int col = 0; col < levelData.cols; col++)
        {
            for (int row = 0; row < levelData.rows; row++)
            {
                // This test must match the one in SpawnJewelsOnBoard, or a piece would be built
                // from an id of 0 or a rolled id would be skipped.
                if (levelGrid[row, col].IsPlayable || (!levelGrid[row, col].IsPlayable && levelGrid[row, col].IsForegroundSpecial()))
                {
                    GameObject jewel = Instantiate(jewelPrefab, Vector3.zero, Quaternion.identity, jewelParent);
                    int id = board[row, col];
                    jewel.name = "jewel_" + id;

                    jewel.transform.SetParent(jewelParent);
                    jewel.transform.localPosition = GetWorldPosition(new Vector2Int(row, col));
                    piecesGrid[row, col] = jewel.GetComponent<PieceControllerV2>();

                    piecesGrid[row, col].SetJewel(new Vector2Int(row, col), id, 0);
                    piecesGrid[row, col].SetGridController(this);
                }
            }
        }

        PieceControllerV2 jewelToShow = MCv2.isAnyMatch(piecesGrid);
        SetShowJewel(jewelToShow);
    }
    #endregion

    #region Swipe A Pieces
    //Set drag position when player clicked on tile
    public void SetDragPosition(Vector2Int startDragPos)
    {
        // Called on press. The indicator is shown in any case, but the swipe is only allowed if no
        // piece is animating at that moment.
        drag.start = startDragPos;

        levelGrid[startDragPos.x, startDragPos.y].ShowIndicator();

        if (GetNumberOfMovingJewels() == 0)
        {
            drag.canDrag = true;
        }
        else
        {
            drag.canDrag = false;
        }
    }

    //Set drag direction when player starting draging 
    public void SetDragDirection(int dir)
    {
       // Any armed power except type 5 turns the gesture into Direction.None, which resets start
       // and end to (-1, -1) so SwipeJewels returns at its first check.
       if(selectedPower != null && selectedPower.type != 5)
       {
            dir = 0;
       }
        Direction direc = (Direction)dir;

        drag.direction = direc;
        switch (direc)
        {
            case Direction.None:
                drag.start = new Vector2Int(-1, -1);
                drag.end = new Vector2Int(-1, -1);

                break;
            // Row 0 is at the top of the screen, so Up lowers the row in x and Down raises it;
            // Right and Left change the column in y. An end cell outside the grid is rejected in
            // SwipeJewels.
            case Direction.Up:
                drag.end = new Vector2Int(drag.start.x - 1, drag.start.y);

                break;
            case Direction.Down:
                drag.end = new Vector2Int(drag.start.x + 1, drag.start.y);

                break;
            case Direction.Right:
                drag.end = new Vector2Int(drag.start.x, drag.start.y + 1);

                break;
            case Direction.Left:
                drag.end = new Vector2Int(drag.start.x, drag.start.y - 1);

                break;
            default:
                break;
        }

        SwipeJewels();
        // Cleared after every attempt, successful or not, so a second swap needs a new press.
        drag.canDrag = false;
    }

    /// <summary>
    /// Validates the pending drag and, if it passes, swaps the two pieces both on screen and in
    /// piecesGrid before match checking starts; LookForMatch swaps them back when nothing matches.
    /// A swap is refused while a refill is calculated or dropping, while any piece moves, once
    /// GS.AreGoalsCompleted or GS.AreNoMoreMoves returns true, when the target cell is unplayable,
    /// or when either cell has no piece.
    /// </summary>
    void SwipeJewels()
    {
        // Negative coordinates come from a cleared drag or from swiping off the top or left edge,
        // for example Up from row 0 gives an end row of -1.
        if (drag.start.x < 0 || drag.start.y < 0 || 
            drag.end.x < 0 || drag.end.y < 0 ||
            drag.direction == Direction.None ||
            !drag.canDrag ||
            calculatingDrop ||
            calculating)
        {
            return; //not our clicking on the board
        }
        else
        {
            if (drag.end.x >= levelData.rows || drag.end.y >= levelData.cols||
                GetNumberOfMovingJewels() > 0
                || GS.AreGoalsCompleted() || GS.AreNoMoreMoves())
            {
                return; //clicking outside of the board
            }
            else
            {
                if(!levelGrid[drag.end.x, drag.end.y].IsPlayable)
                {
                    return; //clicking on area that is not playable
                }

                int x1 = drag.start.x;
                int y1 = drag.start.y;

                int x2 = drag.end.x;
                int y2 = drag.end.y;

                // Both cells must hold a piece, since both are moved and then inspected by
                // LookForMatch.
                if (piecesGrid[x1, y1] == null || piecesGrid[x2, y2] == null)
                {
                    return;
                }
                else
                {
                    AudioSource playSwapSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                    playSwapSound.PlayOneShot(swapClips[0], playSwapSound.volume);

                    // Both tiles play their move animation before the pieces start moving.
                    levelGrid[x1, y1].ShowMoveAnimation();
                    levelGrid[x2, y2].ShowMoveAnimation();

                    //move pieces
                    piecesGrid[x1, y1].Swipe(drag.end, GetWorldPosition(drag.end), swapTime);
                    piecesGrid[x2, y2].Swipe(drag.start, GetWorldPosition(drag.start), swapTime);

                    // The array entries are exchanged after the animations start, so piecesGrid
                    // already shows where each piece is heading when LookForMatch reads it.
                    PieceControllerV2 pieceCache = piecesGrid[x1, y1];
                    piecesGrid[x1, y1] = piecesGrid[x2, y2];
                    piecesGrid[x2, y2] = pieceCache;

                    // The old hint is removed because the swap may have changed which moves exist.
                    SetShowJewel(null);

                    LookForMatchStarter(drag.start, drag.end);
                }
            }
        }
    }
    #endregion

    #region Find match, Destroy Jewels
    /// <summary>
    /// Stops a still pending swipe evaluation before starting the new one, so only the latest swap
    /// is judged.
    /// </summary>
    void LookForMatchStarter(Vector2Int start, Vector2Int end)
    {
        if (lookForSwipeMatch != null)
        {
            StopCoroutine(lookForSwipeMatch);
            lookForSwipeMatch = null;
        }
        lookForSwipeMatch = LookForMatch(start, end);
        StartCoroutine(lookForSwipeMatch);
    }

    /// <summary>
    /// Decides what a completed swap does. Special combinations are tried first, in this order:
    /// colour bomb at start with a coloured piece, coloured piece at start with a colour bomb, two
    /// colour bombs, two line bombs, line bomb with area bomb either way round, and two area bombs;
    /// each costs one move. Otherwise both cells are checked for ordinary matches, followed by a
    /// hammer use, a match or a swap-back.
    /// </summary>
    IEnumerator LookForMatch(Vector2Int start, Vector2Int end)
    {
        // Waits gapTime, then until no piece moves and calculatingDrop is false, so the match test
        // sees the pieces where they have settled.
        yield return new WaitForSeconds(gapTime);
        yield return new WaitWhile(() => !IsConditionsToContinue());

        int match1 = 0;
        int match2 = 0;
        List<PieceControllerV2> matchedJewels = new List<PieceControllerV2>();

        // A colour bomb swapped with a piece of non-zero colour clears every piece of that colour,
        // the partner included. If the partner has a special type, all those pieces are first
        // given that type through ChangeJewelsInListToSameType.
        if (piecesGrid[start.x, start.y].type == PieceControllerV2.Type.ColorBomb && (int)piecesGrid[end.x, end.y].color != 0 && selectedPower == null)
        {
            GS.Moves -= 1;
            ShowWowAnimation();

            if (piecesGrid[end.x, end.y].type != PieceControllerV2.Type.None)
            {
                matchedJewels = ChangeJewelsInListToSameType(piecesGrid[end.x, end.y], GetJewelsByColor(piecesGrid[end.x, end.y]));
            }
            else
            {
                matchedJewels = GetJewelsByColor(piecesGrid[end.x, end.y]);
            }

            // If either swapped cell carries a carpet, the cleared pieces are passed to
            // MCv2.ChangeTilesWithCarpetInList before they are destroyed.
            if (levelGrid[end.x, end.y].IsSpecialByName(1, "Carpet") || levelGrid[start.x, start.y].IsSpecialByName(1, "Carpet"))
            {
                MCv2.ChangeTilesWithCarpetInList(matchedJewels);
            }
            
            foreach(PieceControllerV2 matchedJewel in matchedJewels)
            {
                jewelsListsForTileSpecials.Add(matchedJewel.position);
            }
            // The bomb's own cell is queued as well, so the specials around it are hit together
            // with those around the cleared pieces.
            jewelsListsForTileSpecials.Add(piecesGrid[start.x, start.y].position);


            AudioSource playBombSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            playBombSound.PlayOneShot(spectrumHitClip, playBombSound.volume);
            // The coloured pieces go through DestroyJewels, which also hits the specials and
            // schedules the refill; the bomb itself is destroyed directly.
            DestroyJewels(matchedJewels, null);
            Destroy(piecesGrid[start.x, start.y].gameObject);




        } else if (piecesGrid[end.x, end.y].type == PieceControllerV2.Type.ColorBomb && (int)piecesGrid[start.x, start.y].color != 0 && selectedPower == null)
        {
            // Mirror of the branch above with start and end exchanged; unlike it, this branch does
            // not show the wow animation.
            GS.Moves -= 1;

            if (piecesGrid[start.x, start.y].type != PieceControllerV2.Type.None)
            {
                matchedJewels = ChangeJewelsInListToSameType(piecesGrid[start.x, start.y], GetJewelsByColor(piecesGrid[start.x, start.y]));
            }
            else
            {
                matchedJewels = GetJewelsByColor(piecesGrid[start.x, start.y]);
            }

            if (levelGrid[end.x, end.y].IsSpecialByName(1, "Carpet") || levelGrid[start.x, start.y].IsSpecialByName(1, "Carpet"))
            {
                MCv2.ChangeTilesWithCarpetInList(matchedJewels);
            }
            
            foreach (PieceControllerV2 matchedJewel in matchedJewels)
            {
                jewelsListsForTileSpecials.Add(matchedJewel.position);
            }
            jewelsListsForTileSpecials.Add(piecesGrid[end.x, end.y].position);


            AudioSource playBombSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            playBombSound.PlayOneShot(spectrumHitClip, playBombSound.volume);
            DestroyJewels(matchedJewels, null);
            Destroy(piecesGrid[end.x, end.y].gameObject);



        }
        else if (piecesGrid[start.x, start.y].type == PieceControllerV2.Type.ColorBomb && piecesGrid[end.x, end.y].type == PieceControllerV2.Type.ColorBomb && selectedPower == null)
        {
            // Reached only when both swapped pieces are colour bombs and the earlier branches did
            // not apply, which means both have colour 0. The whole board is cleared through
            // DestroyAllJewels, with the carpet passed on when either cell has one.
            GS.Moves -= 1;
            ShowWowAnimation();

            AudioSource playBombSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            playBombSound.PlayOneShot(spectrumHitClip, playBombSound.volume);

            if (levelGrid[end.x, end.y].IsSpecialByName(1, "Carpet") || levelGrid[start.x, start.y].IsSpecialByName(1, "Carpet"))
            {
                DestroyAllJewels(true);
            }
            else
            {
                DestroyAllJewels(false);
            }

        } else if ((piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_V || piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_H) &&
            (piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_H || piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_V) && selectedPower==null)
        {
            // Two line bombs: both pieces are passed together to DestroyJewels.
            GS.Moves -= 1;

            // When both have the same type, the start piece is first retyped with SetType: 2 when
            // it is Bomb_V, 3 when it is Bomb_H.
            if (piecesGrid[start.x, start.y].type == piecesGrid[end.x,end.y].type)
            {
                if (piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_V)
                {
                    piecesGrid[start.x, start.y].SetType(2, true, false);
                } else
                {
                    piecesGrid[start.x, start.y].SetType(3, true, false);
                }


            }


            // Only the two bombs are in the list; anything else they clear comes from their own
            // destroy routine.
            List<PieceControllerV2> matchedJewel = new List<PieceControllerV2>
            {
                piecesGrid[start.x, start.y],
                piecesGrid[end.x, end.y]
            };

            DestroyJewels(matchedJewel, null);

        }
        else if ((piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_V || piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_H)
            && piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_A && selectedPower==null)
        {
            // Line bomb at start, area bomb at end: both pieces are reset with SetType(0), then a
            // sweep three rows or columns wide (biggerExplosion true) is centred on the start
            // cell, whose piece is destroyed as well.
            GS.Moves -= 1;

            piecesGrid[start.x, start.y].PlayDestroySound();
            piecesGrid[end.x, end.y].SetType(0, true, false);

            if (piecesGrid[start.x, start.y].type==PieceControllerV2.Type.Bomb_V)
            {
                piecesGrid[start.x, start.y].SetType(0, true, false);
                DestroyJewelsVertical(piecesGrid[start.x, start.y], null, true, true);
            }
            else
            {
                piecesGrid[start.x, start.y].SetType(0, true, false);
                DestroyJewelsHorizontal(piecesGrid[start.x, start.y], null, true, true);
            }
        }
        else if (piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_A &&
            (piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_H || piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_V) && selectedPower==null)
        {
            // Same as the branch above with the area bomb at start; the sweep is centred on the
            // end cell, where the line bomb sits.
            GS.Moves -= 1;

            piecesGrid[start.x, start.y].PlayDestroySound();
            piecesGrid[start.x, start.y].SetType(0, true, false);

            if (piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_V)
            {
                piecesGrid[end.x, end.y].SetType(0, true, false);
                DestroyJewelsVertical(piecesGrid[end.x, end.y], null, true, true);
            }
            else
            {
                piecesGrid[end.x, end.y].SetType(0, true, false);
                DestroyJewelsHorizontal(piecesGrid[end.x, end.y], null, true, true);
            }

        }
        else if (piecesGrid[start.x, start.y].type == PieceControllerV2.Type.Bomb_A &&
            piecesGrid[end.x, end.y].type == PieceControllerV2.Type.Bomb_A && selectedPower==null)
        {
            // Two area bombs: one rectangle covering both cells plus two cells on every side is
            // cleared; DestroyJewelsInArea describes the bounds.
            GS.Moves -= 1;

            piecesGrid[start.x, start.y].PlayDestroySound();
            piecesGrid[start.x, start.y].SetType(0, true, false);
            piecesGrid[end.x, end.y].SetType(0, true, false);
            DestroyJewelsInArea(piecesGrid[start.x, start.y], null, true, true, piecesGrid[end.x,end.y]);
        }
        else
        {

            // Ordinary swap: MCv2.LookForMatch is asked about each moved piece at its new cell,
            // and a non-zero result for either counts as a match.
            match1 = MCv2.LookForMatch(start.x, start.y, piecesGrid[start.x, start.y]);
            match2 = MCv2.LookForMatch(end.x, end.y, piecesGrid[end.x, end.y]);

            // With the type 5 power armed, the swap stands whatever the match results: the power
            // is spent instead of a move, and the specials and the refill run.
            if (selectedPower != null && selectedPower.type == 5)
            {
                selectedPower.UsePower();
                selectedPower.Select();
                DestroyNormalAndBackgroundSpecials();
                CalculateJewelPositionStarter();
            }
            else if (match1 == 0 && match2 == 0) //No match, no Hammer
            {
                // No match and no hammer: the second swap sound plays, both pieces are sent back
                // and exchanged again in piecesGrid, no move is charged, and the hint is
                // recomputed.
                AudioSource playSwapSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                playSwapSound.PlayOneShot(swapClips[1], playSwapSound.volume);

                int x1 = start.x;
                int y1 = start.y;

                int x2 = end.x;
                int y2 = end.y;

                //move pieces
                piecesGrid[x1, y1].Swipe(end, GetWorldPosition(end), swapTime);
                piecesGrid[x2, y2].Swipe(start, GetWorldPosition(start), swapTime);

                PieceControllerV2 pieceCache = piecesGrid[x1, y1];
                piecesGrid[x1, y1] = piecesGrid[x2, y2];
                piecesGrid[x2, y2] = pieceCache;

                SetShowJewel(MCv2.isAnyMatch(piecesGrid));
            }
            else //is match
            {
                // A match costs one move; specials beside the cleared pieces are then hit and the
                // refill is scheduled.
                GS.Moves -= 1;
                DestroyNormalAndBackgroundSpecials();
                CalculateJewelPositionStarter();
            }
        }
    }
    #endregion

    #region Calculate Jewel Position & Drop

    /// <summary>
    /// Entry point for every refill. A pending run is stopped before it passes its first wait, so
    /// several destroy calls in one frame lead to a single refill.
    /// </summary>
    public void CalculateJewelPositionStarter()
    {
        if (calculateJewelPos != null)
        {
            StopCoroutine(calculateJewelPos);
            calculateJewelPos = null;
        }
        calculateJewelPos = CalculateJewelPositions();
        StartCoroutine(calculateJewelPos);
    }

    /// <summary>
    /// Refill pipeline. It waits until the board rests, recomputes the fill flags, encodes the
    /// empty and occupied cells, and runs the fall simulation, which only rewrites piecesGrid and
    /// queues waypoints; MoveJewels then animates everything. calculating and calculatingDrop are
    /// raised here and lowered later by LookForMatchOnMap and SetCalculatingDrop.
    /// </summary>
    IEnumerator CalculateJewelPositions()
    {
        yield return new WaitForSeconds(gapTime);
        yield return new WaitWhile(() => !IsConditionsToContinue());

        // A running drop watcher is stopped here; MoveJewels starts a fresh one when the new fall
        // begins.
        if(calculateDrop != null)
        {
            StopCoroutine(calculateDrop);
        }

        calculating = true;
        calculatingDrop = true;
        // The fill flags are recomputed on every refill, from the tiles' current IsPlayable and
        // IsSpawnPoint values.
        CanBeTileFilled(levelGrid);
        // Fillable cells minus the children of jewelParent.
        emptyTiles = GetNumberOfPlayableTiles() - GetNumberOfJewels();
        SetTileIfUnderCantFilledTile(levelGrid);

        // Pieces whose GameObject was destroyed in an earlier frame compare equal to null through
        // Unity's overloaded ==, so cells cleared with Destroy read as empty here even when the
        // array entry was not reset.
        int[,] boardBlockade = TransformJewelsToIntBoard();
        tileBoard = TransformTilesDirectionToIntBoard();

        if (printCalculations)
        {
            PrintBoard(boardBlockade);
        }

        // Each column's spawn row, from which new pieces are stacked upward.
        spawnedJewelsAbove = GetSpawnPointsColumn();
        // Runs the chain of passes: straight, then diagonal, sometimes the fallback diagonal, then
        // straight again, until fillable cells no longer outnumber pieces.
        boardBlockade = CalculateFirstMovementOfJewels(boardBlockade);
        MoveJewels();
    }
    #endregion

    #region Helper methods

    #region World Position
    /// <summary>
    /// Maps [row, col] to a local position: the column gives x and the row gives y, both centred on
    /// index 3 and spaced by tileSize + gap. Example with tileSize 128 and gap 4: row 0, col 0 is
    /// (-396, 396), and row 5, col 3 is (0, -264).
    /// </summary>
    public Vector2 GetWorldPosition(Vector2Int pos)
    {
        return new Vector2(GetWorldPositionY(pos.y), GetWorldPositionX(pos.x));
    }
    /// <summary>
    /// Converts a row index into the y coordinate. Larger rows lie lower on screen, and negative
    /// rows used for new pieces lie above the board; row -1 gives 4 × (tileSize + gap).
    /// </summary>
    public float GetWorldPositionX(int x)
    {
        return (3 - x) * tileSize + (3 - x) * gap;
    }

    /// <summary>
    /// Converts a column index into the x coordinate; larger columns lie further right, and column
    /// 3 sits at x = 0.
    /// </summary>
    public float GetWorldPositionY(int y)
    {
        return - ((3 - y) * tileSize + (3 - y) * gap);
    }
    #endregion

    #region Get Number of
    /// <summary>
    /// Counts pieces in piecesGrid whose isMoving flag is set; pieces not referenced by the grid
    /// are not counted.
    /// </summary>
    public int GetNumberOfMovingJewels()
    {
        int num = 0;
        for (int x = 0; x < piecesGrid.GetLength(0); x++)
        {
            for (int y = 0; y < piecesGrid.GetLength(1); y++)
            {
                if (piecesGrid[x, y] !=null && piecesGrid[x,y].isMoving)
                {
                    num++;
                }
            }
        }
        return num;
    }
    /// <summary>
    /// The common gate used before evaluating swipes, refills, cascades and powers: no piece
    /// animating and no drop pending.
    /// </summary>
    bool IsConditionsToContinue()
    {
        return (GetNumberOfMovingJewels() == 0 && !calculatingDrop);
    }
    /// <summary>
    /// Counts tiles that are both playable and fillable.
    /// </summary>
    int GetNumberOfCanBeFilledTiles()
    {
        int num = 0;
        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                if (levelGrid[row,col] != null && levelGrid[row,col].IsPlayable && levelGrid[row,col].CanBeFilled)
                {
                    num += 1;
                }
            }
        }
        return num;
    }
    /// <summary>
    /// Counts tiles with CanBeFilled without checking IsPlayable, so unplayable spawn points that
    /// CanBeTileFilled marked fillable are included. The refill compares this number with
    /// GetNumberOfJewels.
    /// </summary>
    int GetNumberOfPlayableTiles()
    {
        int num = 0;
        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                if (levelGrid[row, col] != null && levelGrid[row, col].CanBeFilled)
                {
                    num += 1;
                }
            }
        }
        return num;
    }
    /// <summary>
    /// Counts children of jewelParent rather than piecesGrid entries, so pieces created during the
    /// current simulation are included at once.
    /// </summary>
    int GetNumberOfJewels()
    {
        return jewelParent.childCount;
    }
    #endregion

    #region Transform pieces/tiles into int board
    /// <summary>
    /// For each column, the row of its playable spawn point; with several in one column the lowest
    /// one, with the highest row, wins because later rows overwrite. Columns without one stay 0.
    /// </summary>
    int[] GetSpawnPointsColumn()
    {
        int[] spawned = new int[levelData.cols];
        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                if (levelGrid[row, col] != null)
                {
                    if (levelGrid[row, col].IsSpawnPoint && levelGrid[row, col].IsPlayable)
                    {
                        spawned[col] = row;
                    }
                }
            }
        }
        return spawned;
    }
    /// <summary>
    /// Encodes the board for the fall simulation: 0 for an unplayable or never-fillable cell, 1 for
    /// a fillable empty cell, 2 for a fillable cell with a piece. Example: a fillable cell at [3,
    /// 2] whose piece was destroyed becomes 1, and a piece above it at [2, 2] gives 2, so
    /// CalculateFirstMovementOfJewels drops it.
    /// </summary>
    int[,] TransformJewelsToIntBoard()
    {
        int[,] board = new int[levelData.rows, levelData.cols];
        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                if (levelGrid[row, col] != null )
                {
                    // Pieces standing on unplayable cells are encoded as 0 too, so the simulation
                    // never moves them.
                    if(!levelGrid[row, col].IsPlayable) //not playable
                    {
                        board[row, col] = 0;
                    } else
                    {
                        if(!levelGrid[row, col].CanBeFilled) //cant be filled
                        {
                            board[row, col] = 0;
                        }
                        else 
                        { 
                            if(levelGrid[row,col].IsPlayable && levelGrid[row,col].CanBeFilled && piecesGrid[row, col] == null)
                            {
                                board[row, col] = 1;
                            } else if(piecesGrid[row, col] != null)
                            {
                                board[row, col] = 2;
                            }
                        }
                    }

                }
            }
        }


        return board;
    }

    /// <summary>
    /// The values match PrintBoard's letters: 7 prints as S, 8 as R, 9 as L and 0 as N.
    /// </summary>
    int[,] TransformTilesDirectionToIntBoard()
    {
        int[,] board = new int[levelData.rows, levelData.cols];
        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                if (levelGrid[row, col] != null)
                {
                    if (levelGrid[row, col].IsPlayable && levelGrid[row, col].IsSpawnPoint)
                    {
                        board[row, col] = 7;
                    } else if(levelGrid[row, col].IsUnderTileThatCantBeFill) 
                    {
                        board[row, col] = levelGrid[row, col].Direction;
                    } else
                    {
                        board[row, col] = 0;
                    }
                }
            }
        }

        return board;
    }
    #endregion

    #region Printing
    /// <summary>
    /// Logs an int board one row per line: N for 0, O for 1, C for 2, S for 7, R for 8, L for 9 and
    /// ? for anything else.
    /// </summary>
    void PrintBoard(int[,] board)
    {
        StringBuilder boardString = new StringBuilder();
        for (int i = 0; i < board.GetLength(0); i++)
        {
            boardString.AppendLine();
            for (int j = 0; j < board.GetLength(1); j++)
            {
                string val;

                if (board[i, j] == 0)
                {
                    val = "N";
                }
                else if (board[i, j] == 1)
                {
                    val = "O";
                }
                else if (board[i, j] == 2)
                {
                    val = "C";
                }
                else if (board[i, j] == 7)
                {
                    val = "S";
                }
                else if (board[i, j] == 8)
                {
                    val = "R";
                }
                else if (board[i, j] == 9)
                {
                    val = "L";
                }
                else
                {
                    val = "?";
                }

                boardString.Append(val);
                boardString.Append(' ');
            }
        }
        Debug.Log(boardString);
    }
    #endregion

    #region Calculate
    /// <summary>
    /// Creates a new piece in column col at row y, usually above its spawn point and possibly at a
    /// negative row; it appears there and falls along its queued waypoints. Colours follow the same
    /// rule as SpawnJewelsOnBoard, but no dropper is rolled here; SetDropperJewelOnSpawnedJewels
    /// converts some pieces afterwards.
    /// </summary>
    PieceControllerV2 SpawnJewelInColOnPosition(int col, int y)
    {
        GameObject jewel = Instantiate(jewelPrefab, Vector3.zero, Quaternion.identity, jewelParent);
        int number = 0;
        if (levelData.numberOfColors < 8)
        {
            number = Random.Range(0, colorsInLevel.Count);
            number = colorsInLevel[number];
        }
        else
        {
            number = Random.Range(1, 8);
        }
        jewel.name = "jewel_" + number;

        jewel.transform.SetParent(jewelParent);
        jewel.transform.localPosition = GetWorldPosition(new Vector2Int(y, col));

        PieceControllerV2 jewelController = jewel.GetComponent<PieceControllerV2>();
        jewelController.SetJewel(new Vector2Int(y, col), number, 0);
        jewelController.SetGridController(this);

        return jewelController;
    }

    /// <summary>
    /// Straight-down pass over rows from the bottom up to row 1. An empty cell under a piece takes
    /// that piece and adds the cell to its waypoints; the vacated cell then gets a new piece if it
    /// is a spawn point, becomes empty if fillable, or is retired as 0. Because rows run bottom up,
    /// a gap climbs a whole column in one pass: with pieces at rows 1 and 2 and row 3 empty, row 3
    /// takes row 2's piece, then row 2 takes row 1's.
    /// </summary>
    int[,] CalculateFirstMovementOfJewels(int[,] board)
    {

        for (int row = board.GetLength(0) - 1; row > 0; row--)
        {
            for (int col = 0; col < board.GetLength(1); col++)
            {
                // Empty (1) under occupied (2) is the only case that moves an existing piece; the
                // other branches below create pieces at spawn points.
                if (board[row, col] == 1 && board[row - 1, col] == 2) //when the tile is empty and a jewel is above
                {
                    //move jewel
                    board[row, col] = 2;
                    piecesGrid[row, col] = piecesGrid[row - 1, col];
                    piecesGrid[row - 1, col] = null;
                    piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); //position for fall

                    // The vacated cell is a spawn point, so a new piece is created above it and
                    // queued to fall into it; spawn cells do not stay empty after a pass.
                    if (levelGrid[row - 1, col].IsPlayable && levelGrid[row - 1, col].IsSpawnPoint)
                    {
                        board[row - 1, col] = 2;
                        spawnedJewelsAbove[col] -= 1;
                        piecesGrid[row - 1, col] = SpawnJewelInColOnPosition(col, spawnedJewelsAbove[col]);
                        piecesGrid[row - 1, col].movePositionsInt.Add(new Vector2Int(row - 1, col)); // position for fall
                        spawnedJewels.Add(piecesGrid[row - 1, col]);
                        emptyTiles--;
                    }
                    else if (levelGrid[row - 1, col].CanBeFilled)
                    {
                        board[row - 1, col] = 1;
                    }
                    else
                    {
                        // The vacated cell cannot be refilled, so it is marked 0 and leaves the
                        // search.
                        board[row - 1, col] = 0;
                        emptyTiles--;
                    }
                }
                else if (board[row, col] == 1 && levelGrid[row - 1, col].IsPlayable && levelGrid[row - 1, col].IsSpawnPoint)
                {
                    // Three remaining cases spawn directly: an empty cell under a spawn point
                    // fills the spawn point, an empty spawn point at row - 1 is filled, and an
                    // empty spawn point at row itself is filled. Each new piece has the spawn cell
                    // as its waypoint, and the next straight pass can move it further down.
                    board[row - 1, col] = 2;
                    spawnedJewelsAbove[col] -= 1;

                    piecesGrid[row - 1, col] = SpawnJewelInColOnPosition(col, spawnedJewelsAbove[col]);
                    piecesGrid[row - 1, col].movePositionsInt.Add(new Vector2Int(row - 1, col)); // position for fall

                    spawnedJewels.Add(piecesGrid[row - 1, col]);
                    emptyTiles--;
                }
                else if (board[row - 1, col] == 1 && levelGrid[row - 1, col].IsPlayable && levelGrid[row - 1, col].IsSpawnPoint)
                {
                    board[row - 1, col] = 2;
                    spawnedJewelsAbove[col] -= 1;

                    piecesGrid[row - 1, col] = SpawnJewelInColOnPosition(col, spawnedJewelsAbove[col]);
                    piecesGrid[row - 1, col].movePositionsInt.Add(new Vector2Int(row - 1, col)); // position for fall

                    spawnedJewels.Add(piecesGrid[row - 1, col]);
                    emptyTiles--;
                } else if (board[row,col] == 1 && levelGrid[row, col].IsPlayable && levelGrid[row, col].IsSpawnPoint)
                {
                    board[row, col] = 2;
                    spawnedJewelsAbove[col] -= 1;

                    piecesGrid[row, col] = SpawnJewelInColOnPosition(col, spawnedJewelsAbove[col]);
                    piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); // position for fall

                    spawnedJewels.Add(piecesGrid[row, col]);
                    emptyTiles--;
                }
            }
        }
        // The tile roles are rebuilt after each pass so tileBoard matches the latest Direction
        // values.
        tileBoard = TransformTilesDirectionToIntBoard();
        if (printCalculations)
        {
            PrintBoard(board);
        }

        // The diagonal pass takes over and calls back into this method while work remains, so the
        // passes recurse until the board is full.
        return CalculateSecondMovementOfJewels(board);
    }
    /// <summary>
    /// Diagonal pass for empty cells flagged IsUnderTileThatCantBeFill, from the bottom up.
    /// Direction 8 takes the piece up-right at [row - 1, col + 1] and 9 the one up-left. After one
    /// diagonal move control returns to the straight pass, as it does for an empty cell under a
    /// piece. A source cell without a piece switches to the fallback pass; with nothing left,
    /// another straight pass runs only while fillable cells outnumber pieces.
    /// </summary>
    int[,] CalculateSecondMovementOfJewels(int[,] board)
    {

        for (int row = board.GetLength(0) - 1; row > 0; row--)
        {
            for (int col = 0; col < board.GetLength(1); col++)
            {
                if (board[row, col] == 1 && levelGrid[row, col].IsUnderTileThatCantBeFill && levelGrid[row, col].CanBeFilled) //when the tile is empty
                {
                    // Before moving, the direction flips when its source side is the board edge or
                    // holds no piece (0 or 1). Example: Direction 8 at [4, 2] with board[3, 3] ==
                    // 1 flips to 9 and tries [3, 1]; in the last column 8 flips to 9. Only one
                    // flip happens per visit.
                    if ((col == levelData.cols - 1 || (((board[row - 1, col + 1] == 0 || board[row - 1, col + 1] == 1) 
                        && levelGrid[row, col].CanBeFilled))) && levelGrid[row, col].Direction == 8)
                    {
                        levelGrid[row, col].Direction = 9;
                    }
                    else if ((col == 0 || (((board[row - 1, col - 1] == 0 || board[row - 1, col - 1] == 1)
                        && levelGrid[row, col].CanBeFilled))) && levelGrid[row, col].Direction == 9)
                    {
                        levelGrid[row, col].Direction = 8;
                    }

                    if (levelGrid[row, col].Direction == 8)//Tile can spawn jewels diagonally right-down
                    {

                        if (col < levelData.cols - 1)
                        {
                            // The board value says a piece is there but piecesGrid has none, so
                            // the fallback pass looks for a cell it can feed instead.
                            if(piecesGrid[row - 1, col + 1] == null)
                            {
                                return CalculateThirdMovementOfJewels(board);
                            }
                            //move jewel
                            board[row, col] = 2;
                            board[row - 1, col + 1] = 1;
                            piecesGrid[row, col] = piecesGrid[row - 1, col + 1];
                            piecesGrid[row - 1, col + 1] = null;
                            piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); //position for fall

                            if (levelGrid[row - 1, col + 1].IsPlayable && levelGrid[row - 1, col + 1].IsSpawnPoint)
                            {
                                board[row - 1, col + 1] = 2;
                                spawnedJewelsAbove[col + 1] -= 1;
                                piecesGrid[row - 1, col + 1] = SpawnJewelInColOnPosition(col + 1, spawnedJewelsAbove[col + 1]);
                                piecesGrid[row - 1, col + 1].movePositionsInt.Add(new Vector2Int(row - 1, col + 1)); // position for fall
                                spawnedJewels.Add(piecesGrid[row - 1, col + 1]);
                                emptyTiles--;
                            }
                            else if (levelGrid[row - 1, col + 1].CanBeFilled)
                            {
                                board[row - 1, col + 1] = 1;
                            }
                            else
                            {
                                board[row - 1, col + 1] = 0;
                                emptyTiles--;
                            }

                            // After each diagonal move the direction flips, so such a cell is fed
                            // alternately from its two upper sides.
                            levelGrid[row, col].Direction = 9;
                            tileBoard = TransformTilesDirectionToIntBoard();
                            if (printCalculations)
                            {
                                PrintBoard(board);
                            }

                            return CalculateFirstMovementOfJewels(board);
                        }
                    }
                    else if (levelGrid[row, col].Direction == 9)
                    {
                        if (col > 0)
                        {
                            if (piecesGrid[row - 1, col - 1] == null)
                            {
                                return CalculateThirdMovementOfJewels(board);
                            }
                            //move jewel
                            board[row, col] = 2;
                            board[row - 1, col - 1] = 1;
                            piecesGrid[row, col] = piecesGrid[row - 1, col - 1];
                            piecesGrid[row - 1, col - 1] = null;
                            piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); //position for fall

                            if (levelGrid[row - 1, col - 1].IsPlayable && levelGrid[row - 1, col - 1].IsSpawnPoint)
                            {
                                board[row - 1, col - 1] = 2;
                                spawnedJewelsAbove[col - 1] -= 1;
                                piecesGrid[row - 1, col - 1] = SpawnJewelInColOnPosition(col - 1, spawnedJewelsAbove[col - 1]);
                                piecesGrid[row - 1, col - 1].movePositionsInt.Add(new Vector2Int(row - 1, col - 1)); // position for fall
                                spawnedJewels.Add(piecesGrid[row - 1, col - 1]);
                                emptyTiles--;
                            }
                            else if (levelGrid[row - 1, col - 1].CanBeFilled)
                            {
                                board[row - 1, col - 1] = 1;
                            }
                            else
                            {
                                board[row - 1, col - 1] = 0;
                                emptyTiles--;
                            }
                            levelGrid[row, col].Direction = 8;
                            tileBoard = TransformTilesDirectionToIntBoard();
                            if (printCalculations)
                            {
                                PrintBoard(board);
                            }

                            return CalculateFirstMovementOfJewels(board);
                        }
                    }
                }
                else if(board[row, col] == 1 && row - 1 >= 0 && board[row-1, col] == 2)
                {
                    // An empty cell under a piece is handled by the straight pass, which is
                    // restarted at once.
                    return CalculateFirstMovementOfJewels(board);
                }
            }
        }

        tileBoard = TransformTilesDirectionToIntBoard();
        if (printCalculations)
        {
            PrintBoard(board);
        }

        // GetNumberOfJewels includes the pieces spawned during this simulation, so the comparison
        // reflects the simulated board; while fillable cells still outnumber pieces, another
        // straight pass runs.
        if(GetNumberOfPlayableTiles() - GetNumberOfJewels() > 0)
        {
            return CalculateFirstMovementOfJewels(board);
        } else
        {
            return board;
        }
        
    }

    /// <summary>
    /// Fallback diagonal pass scanning from the top down. The first flagged empty cell whose
    /// diagonal source holds a piece takes it and hands back to the straight pass; unlike the
    /// second pass, an empty source is skipped rather than ending the scan. Any other empty cell,
    /// or reaching the end of the scan, also hands back to the straight pass.
    /// </summary>
    int[,] CalculateThirdMovementOfJewels(int[,] board)
    {

        for (int row = 1; row < board.GetLength(0); row++)
        {
            for (int col = 0; col < board.GetLength(1); col++)
            {
                // The same direction flip as in the second pass is applied before choosing the
                // source cell.
                if (board[row, col] == 1 && levelGrid[row, col].IsUnderTileThatCantBeFill && levelGrid[row, col].CanBeFilled) //when the tile is empty
                {
                    if ((col == levelData.cols - 1 || (((board[row - 1, col + 1] == 0 || board[row - 1, col + 1] == 1) && levelGrid[row, col].CanBeFilled))) && levelGrid[row, col].Direction == 8)
                    {
                        levelGrid[row, col].Direction = 9;
                    }
                    else if ((col == 0 || (((board[row - 1, col - 1] == 0 || board[row - 1, col - 1] == 1) && levelGrid[row, col].CanBeFilled))) && levelGrid[row, col].Direction == 9)
                    {
                        levelGrid[row, col].Direction = 8;
                    }


                    if (levelGrid[row, col].Direction == 8 )//Tile can spawn jewels diagonally right-down
                    {

                        if (col < levelData.cols - 1)
                        {
                            if(piecesGrid[row - 1, col + 1] != null)
                            {
                                //move jewel
                                board[row, col] = 2;
                                board[row - 1, col + 1] = 1;
                                piecesGrid[row, col] = piecesGrid[row - 1, col + 1];
                                piecesGrid[row - 1, col + 1] = null;
                                piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); //position for fall

                                if (levelGrid[row - 1, col + 1].IsPlayable && levelGrid[row - 1, col + 1].IsSpawnPoint)
                                {
                                    board[row - 1, col + 1] = 2;
                                    spawnedJewelsAbove[col + 1] -= 1;
                                    piecesGrid[row - 1, col + 1] = SpawnJewelInColOnPosition(col + 1, spawnedJewelsAbove[col + 1]);
                                    piecesGrid[row - 1, col + 1].movePositionsInt.Add(new Vector2Int(row - 1, col + 1)); // position for fall
                                    spawnedJewels.Add(piecesGrid[row - 1, col + 1]);
                                    emptyTiles--;
                                }
                                else if (levelGrid[row - 1, col + 1].CanBeFilled)
                                {
                                    board[row - 1, col + 1] = 1;
                                }
                                else
                                {
                                    board[row - 1, col + 1] = 0;
                                    emptyTiles--;
                                }

                                levelGrid[row, col].Direction = 9;
                                tileBoard = TransformTilesDirectionToIntBoard();
                                if (printCalculations)
                                {
                                    PrintBoard(board);
                                }


                                return CalculateFirstMovementOfJewels(board);
                            }
                        }
                    }
                    else if (levelGrid[row, col].Direction == 9)
                    {
                        if (col > 0)
                        {
                            if(piecesGrid[row - 1, col - 1] != null)
                            {
                                //move jewel
                                board[row, col] = 2;
                                board[row - 1, col - 1] = 1;
                                piecesGrid[row, col] = piecesGrid[row - 1, col - 1];
                                piecesGrid[row - 1, col - 1] = null;
                                piecesGrid[row, col].movePositionsInt.Add(new Vector2Int(row, col)); //position for fall

                                if (levelGrid[row - 1, col - 1].IsPlayable && levelGrid[row - 1, col - 1].IsSpawnPoint)
                                {
                                    board[row - 1, col - 1] = 2;
                                    spawnedJewelsAbove[col - 1] -= 1;
                                    piecesGrid[row - 1, col - 1] = SpawnJewelInColOnPosition(col - 1, spawnedJewelsAbove[col - 1]);
                                    piecesGrid[row - 1, col - 1].movePositionsInt.Add(new Vector2Int(row - 1, col - 1)); // position for fall
                                    spawnedJewels.Add(piecesGrid[row - 1, col - 1]);
                                    emptyTiles--;
                                }
                                else if (levelGrid[row - 1, col - 1].CanBeFilled)
                                {
                                    board[row - 1, col - 1] = 1;
                                }
                                else
                                {
                                    board[row - 1, col - 1] = 0;
                                    emptyTiles--;
                                }

                                levelGrid[row, col].Direction = 8;
                                tileBoard = TransformTilesDirectionToIntBoard();
                                if (printCalculations)
                                {
                                    PrintBoard(board);
                                }

                                return CalculateFirstMovementOfJewels(board);
                            }
                        }
                    }
                }
                else if (board[row, col] == 1)
                {
                    // An empty cell that is not fed diagonally goes back to the straight pass.
                    return CalculateFirstMovementOfJewels(board);
                }
            }
        }
        tileBoard = TransformTilesDirectionToIntBoard();
        if (printCalculations)
        {
            PrintBoard(board);
        }

        // Nothing was moved in this scan, so control goes back to the straight pass.
        return CalculateFirstMovementOfJewels(board);
    }

    #endregion

    #region Move jewels
    /// <summary>
    /// Starts the animation for the simulated refill. Droppers are picked among the new pieces
    /// first, then Move is called on every piece in bottom-right to top-left order with the cell it
    /// now owns in piecesGrid. Finally the drop watcher, which clears calculatingDrop once all
    /// pieces stop, and the cascade check are started.
    /// </summary>
    void MoveJewels()
    {
        // Droppers are set before Move so new pieces fall in already converted.
        SetDropperJewelOnSpawnedJewels();
        for (int x = piecesGrid.GetLength(0) - 1; x >= 0; x--)
        {
            for (int y = piecesGrid.GetLength(1) - 1; y >= 0; y--)
            {
                if (piecesGrid[x, y] != null)
                {
                    // Every piece gets a Move call, including ones whose cell did not change.
                    piecesGrid[x, y].Move(new Vector2Int(x, y), fillTime, true);
                }
            }
        }
        // Both coroutines start in the same frame; the cascade check waits for calculatingDrop,
        // which the watcher clears.
        SetCalculatingDropStarter();
        LookForMatchOnMapStarter();

    }

    /// <summary>
    /// After a refill, turns hasToSpawnDropper of the newly spawned pieces into droppers, as many
    /// as there are plain ones. A pick that is already a dropper is retried. The spawn list is
    /// emptied only when something was spawned.
    /// </summary>
    void SetDropperJewelOnSpawnedJewels()
    {
        if (spawnedJewels.Count == 0)
        {
            return;
        }
        else
        {
            for (int i = 0; i < hasToSpawnDropper && spawnedJewels.Exists(j => !j.IsJewelADropper()); i++)
            {
                int num = Random.Range(0, spawnedJewels.Count);
                if(spawnedJewels[num].IsJewelADropper())
                {
                    i--;
                } else
                {
                    spawnedJewels[num].SetType(5, false, false);
                }
            }
            // hasToSpawnDropper goes back to 0 even when fewer pieces were converted than
            // requested; CountDroppersOnBoard sets it again after the next dropper is collected.
            hasToSpawnDropper = 0;
            spawnedJewels.Clear();
        }
    }

    /// <summary>
    /// Replaces any running drop watcher, so only the latest fall decides when calculatingDrop is
    /// cleared.
    /// </summary>
    void SetCalculatingDropStarter()
    {
        if (calculateDrop != null)
        {
            StopCoroutine(calculateDrop);
            calculateDrop = null;
        }
        calculateDrop = SetCalculatingDrop();
        StartCoroutine(calculateDrop);
    }

    /// <summary>
    /// Lowers calculatingDrop once the last piece stops; swipes and the cascade check wait for
    /// that.
    /// </summary>
    IEnumerator SetCalculatingDrop()
    {
        yield return new WaitUntil(() => GetNumberOfMovingJewels() == 0);
        calculatingDrop = false;
    }
    #endregion

    #region Find Match On Map
    /// <summary>
    /// Restarting drops a pending cascade check, so only the one scheduled by the latest MoveJewels
    /// runs.
    /// </summary>
    void LookForMatchOnMapStarter()
    {
        if (lookForMatch != null)
        {
            StopCoroutine(lookForMatch);
            lookForMatch = null;
        }
        lookForMatch = LookForMatchOnMap();
        StartCoroutine(lookForMatch);
    }

    /// <summary>
    /// Cascade step after each refill. Once the pieces rest, droppers on lowest tiles are collected
    /// and MCv2.LookForMatchOnMap is asked for new matches. A positive result raises combo, plays
    /// its clip, hits specials and starts another refill, whose MoveJewels leads back here. Zero
    /// ends the cascade: calculating is cleared, the spreader may grow, combo resets, and the move
    /// check, goal check and hint start.
    /// </summary>
    IEnumerator LookForMatchOnMap()
    {
        yield return new WaitForSeconds(findMatchAfterTime);
        yield return new WaitWhile(() => !IsConditionsToContinue());

        // Dropper collection runs before the match test, so a collected dropper's refill starts
        // from here.
        LookForDropper();
        AudioSource playSwapSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();

        // Example: the first cascade match after a swipe makes combo 2 and plays comboClips[1];
        // with 3 clips, combo 4 and above replay comboClips[2].
        if (MCv2.LookForMatchOnMap() > 0)
        {
            combo += 1;

            if (combo - 1 < comboClips.Length)
            {
                playSwapSound.PlayOneShot(comboClips[combo - 1], playSwapSound.volume);
            }
            else
            {
                playSwapSound.PlayOneShot(comboClips[comboClips.Length - 1], playSwapSound.volume);
            }

            DestroyNormalAndBackgroundSpecials();
            CalculateJewelPositionStarter();
            PrintTextIfCombos();
            // The handle is cleared before yield break because this run is finished and a new run
            // will be started by the next MoveJewels.
            lookForMatch = null;
            yield break;
        }
        else
        {
            calculating = false;
            // Spreader growth happens once per finished turn, after all cascades have ended.
            ReproduceSpreader();
            combo = 1;
            FindOutIfThereIsAnyMatchStarter();
            LookForGoalsStarter();
            // One second later a hint is shown if none is showing yet.
            StartCoroutine(CheckShowPiece());
        }

        lookForMatch = null;
    }

    IEnumerator CheckShowPiece()
    {
        yield return new WaitForSeconds(1);
        if(showingJewel == null)
        {
            PieceControllerV2 jewelToShow = MCv2.isAnyMatch(piecesGrid);
            SetShowJewel(jewelToShow); // When destroing/swaping 
        }
    }

    /// <summary>
    /// Collects each dropper standing on a tile flagged IsTheLowestTile: it is taken out of
    /// piecesGrid, destroyed, and GS.SubstractJewelGoalByColor(21) is called for it. If any was
    /// collected, the dropper quota is recomputed and a refill is scheduled.
    /// </summary>
    public void LookForDropper()
    {
        bool wasDestroyed = false;
        for (int row = 0; row < levelData.rows; row++)
        {
            for (int col = 0; col < levelData.cols; col++)
            {
                // All tiles are scanned, so several droppers on lowest tiles are collected in one
                // call.
                if (levelGrid[row,col].IsTheLowestTile)
                {
                    PieceControllerV2 jewel = piecesGrid[row, col];
                    if (jewel != null && jewel.IsJewelADropper())
                    {
                        piecesGrid[row, col] = null;
                        Destroy(jewel.gameObject);
                        GS.SubstractJewelGoalByColor(21);
                        wasDestroyed = true;
                    }
                }
            }
        }

        if (wasDestroyed)
        {
            CountDroppersOnBoard();
            CalculateJewelPositionStarter();
        }
    }

    /// <summary>
    /// Works out how many droppers the next refill creates, from the layout count
    /// dropperLimitOnMap, the droppers now on the board and GS.GetJewelGoalByColor(21).
    /// </summary>
    public void CountDroppersOnBoard()
    {
        int dropperCounter = 0;

        for (int row = 0; row < levelData.rows; row++)
        {
            for (int col = 0; col < levelData.cols; col++)
            {
                PieceControllerV2 jewel = piecesGrid[row, col];
                if (jewel != null && jewel.IsJewelADropper())
                {
                    dropperCounter++;
                }
            }
        }

        // Examples with limit 3 and 1 dropper on the board: a value of 1 from GetJewelGoalByColor
        // gives 1 because 3 - 1 = 2 exceeds it; a value of 3 gives 2. With limit 2, 1 on the board
        // and a value of 1, the count equals the value and the result is 0.
        if (dropperLimitOnMap - dropperCounter > GS.GetJewelGoalByColor(21))
        {
            hasToSpawnDropper = GS.GetJewelGoalByColor(21);
        } else if (dropperCounter != GS.GetJewelGoalByColor(21))
        {
            hasToSpawnDropper = dropperLimitOnMap - dropperCounter;
        } else
        {
            hasToSpawnDropper = 0;
        }
    }

    #endregion

    #region Print Text
    /// <summary>
    /// combo 3 shows GreatKey, 5 PerfectKey, and 7, 9, 11 and 13 ExcellentKey; other values show
    /// nothing. Since combo is 2 after the first cascade match, combo 3 is the second cascade match
    /// in one turn.
    /// </summary>
    void PrintTextIfCombos()
    {
        switch (combo)
        {
            case 3:
                GameObject excellent = Instantiate(textOnScreenPrefab, Vector3.zero, Quaternion.identity, textOnScreenBottomParent);
                excellent.transform.SetParent(textOnScreenBottomParent);
                excellent.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("GreatKey");
                break;
            case 5:
                GameObject perfect = Instantiate(textOnScreenPrefab, Vector3.zero, Quaternion.identity, textOnScreenBottomParent);
                perfect.transform.SetParent(textOnScreenBottomParent);
                perfect.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("PerfectKey");
                break;
            case 7:
            case 9:
            case 11:
            case 13:
                GameObject text = Instantiate(textOnScreenPrefab, Vector3.zero, Quaternion.identity, textOnScreenBottomParent);
                text.transform.SetParent(textOnScreenBottomParent);
                text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("ExcellentKey");
                break;
            default:
                break;
        }
    }
    #endregion

    #region Spreader
    /// <summary>
    /// Grows the spreader by at most one cell per call. If a spreader was destroyed during the
    /// turn, growth is skipped once. Otherwise a random spreader tile is picked; its up, left, down
    /// and right neighbours passing IsTileForSpreader are candidates, and one random candidate
    /// receives the spreader state and loses its piece.
    /// </summary>
    void ReproduceSpreader()
    {
        // The flag is cleared here, so the skip applies only to the turn in which a spreader was
        // destroyed.
        if (wasSpreaderDestroyed == true)
        {
            wasSpreaderDestroyed = false;
            return;
        }
        List<TileInfoV2> tempTiles = GetSpreaderTiles();
        // A spreader without candidates is removed from the list and another is tried, so growth
        // is skipped only when no spreader tile has a candidate or there are none.
        while (tempTiles.Count != 0)
        {

            int num = Random.Range(0, tempTiles.Count);
            List<TileInfoV2> leftTiles = new List<TileInfoV2>();
            // Each neighbour is checked only when it lies inside the grid.
            if (tempTiles[num].position.x > 0 && levelGrid[tempTiles[num].position.x - 1, tempTiles[num].position.y].IsTileForSpreader())
            {
                leftTiles.Add(levelGrid[tempTiles[num].position.x - 1, tempTiles[num].position.y]);
            }
            if (tempTiles[num].position.y > 0 && levelGrid[tempTiles[num].position.x, tempTiles[num].position.y - 1].IsTileForSpreader())
            {
                leftTiles.Add(levelGrid[tempTiles[num].position.x, tempTiles[num].position.y - 1]);
            }
            if (tempTiles[num].position.x < levelGrid.GetLength(0) - 1 && levelGrid[tempTiles[num].position.x + 1, tempTiles[num].position.y].IsTileForSpreader())
            {
                leftTiles.Add(levelGrid[tempTiles[num].position.x + 1, tempTiles[num].position.y]);
            }
            if (tempTiles[num].position.y < levelGrid.GetLength(1) - 1 && levelGrid[tempTiles[num].position.x, tempTiles[num].position.y + 1].IsTileForSpreader())
            {
                leftTiles.Add(levelGrid[tempTiles[num].position.x, tempTiles[num].position.y + 1]);
            }

            if (leftTiles.Count == 0)
            {
                tempTiles.Remove(tempTiles[num]);
            }
            else
            {
                // One candidate is chosen, converted, and the method returns, so a single call
                // adds one spreader cell.
                num = Random.Range(0, leftTiles.Count);
                leftTiles[num].AddStateTo(0,"Spreader");
                if (piecesGrid[leftTiles[num].position.x, leftTiles[num].position.y] != null)
                {
                    Destroy(piecesGrid[leftTiles[num].position.x, leftTiles[num].position.y].gameObject);
                }
                return;
            }
        }

    }

    /// <summary>
    /// Collects every tile whose layer-0 special is Spreader, starting from the bottom-right cell.
    /// </summary>
    List<TileInfoV2> GetSpreaderTiles()
    {
        List<TileInfoV2> allSpreaderTiles = new List<TileInfoV2>();

        for (int row = levelGrid.GetLength(0) - 1; row >= 0; row--)
        {
            for (int col = levelGrid.GetLength(1) - 1; col >= 0; col--)
            {

                if (levelGrid[row, col].IsSpecialByName(0, "Spreader"))
                {
                    allSpreaderTiles.Add(levelGrid[row, col]);
                }
            }
        }

        return allSpreaderTiles;
    }
    #endregion

    #region Destroy Jewels
    /// <summary>
    /// Clears a rectangle around jewelToDestroy. startPosrow and startPoscol hold the first and
    /// last row, endPosrow and endPoscol the first and last column. Normally it is 3×3: a piece at
    /// [4, 3] covers rows 3 to 5 and columns 2 to 4. With biggerExplosion it spans both pieces plus
    /// two cells each side: [3, 3] with [3, 4] covers rows 1 to 5 and columns 1 to 6.
    /// </summary>
    public void DestroyJewelsInArea(PieceControllerV2 jewelToDestroy, PieceControllerV2 exceptJewel = null, bool destroyMainJewel = true, bool biggerExplosion = false, PieceControllerV2 jewelToDestroy2 = null)
    {
        // Marks where this call's entries in tilesToSubstract begin, so only tiles added by this
        // blast go to SubstractStone while the whole list stays queued for
        // DestroyNormalAndBackgroundSpecials.
        int firstTile = tilesToSubstract.Count;
        List<PieceControllerV2> matchedJewels = new List<PieceControllerV2>();

        int startPosrow = jewelToDestroy.position.x - 1;
        int endPosrow = jewelToDestroy.position.y - 1;

        int startPoscol = jewelToDestroy.position.x + 1;
        int endPoscol = jewelToDestroy.position.y + 1;

        // biggerExplosion reads jewelToDestroy2, so callers pass the second piece whenever they
        // set it.
        if (biggerExplosion)
        {
            if (jewelToDestroy.position.x < jewelToDestroy2.position.x)
            {
                startPosrow = jewelToDestroy.position.x - 2;
                startPoscol = jewelToDestroy2.position.x + 2;
            }
            else
            {
                startPosrow = jewelToDestroy2.position.x - 2;
                startPoscol = jewelToDestroy.position.x + 2;
            }

            if (jewelToDestroy.position.y < jewelToDestroy2.position.y)
            {
                endPosrow = jewelToDestroy.position.y - 2;
                endPoscol = jewelToDestroy2.position.y + 2;
            }
            else
            {
                endPosrow = jewelToDestroy2.position.y - 2;
                endPoscol = jewelToDestroy.position.y + 2;
            }
        }

        // Carpet status is read before any piece is removed; a carpet under either bomb counts.
        bool isCarpet = levelGrid[jewelToDestroy.position.x, jewelToDestroy.position.y].IsSpecialByName(1, "Carpet") || (jewelToDestroy2 != null && levelGrid[jewelToDestroy2.position.x, jewelToDestroy2.position.y].IsSpecialByName(1, "Carpet"));

        // Lower bounds are clamped to 0 here, and upper bounds are cut by the loop conditions.
        if (startPosrow < 0)
        {
            startPosrow = 0;
        }
        if (endPosrow < 0)
        {
            endPosrow = 0;
        }
        for (int row = startPosrow; row < piecesGrid.GetLength(0) && row <= startPoscol; row++)
        {
            for (int col = endPosrow; col < piecesGrid.GetLength(1) && col <= endPoscol; col++)
            {
                if (levelGrid[row, col] != null)
                {
                    if (levelGrid[row, col].IsSpecialTile())
                    {
                        tilesToSubstract.Add(levelGrid[row, col]);
                    }
                }

                // exceptJewel and the blast's own piece are never added; the own piece is
                // destroyed separately, and only when destroyMainJewel is set.
                if (piecesGrid[row, col] != null && piecesGrid[row, col] != exceptJewel && piecesGrid[row, col] != jewelToDestroy)
                {
                    matchedJewels.Add(piecesGrid[row, col]);
                }
            }
        }

        // The piece is destroyed but its position is still read below, which the component allows
        // for the rest of this frame.
        if (destroyMainJewel)
        {
            Destroy(jewelToDestroy.gameObject);
        }
        // Specials inside this blast are hit directly here, not only through their neighbours;
        // those of a blast that set this one off are not hit again.
        SubstractStone(tilesToSubstract.GetRange(firstTile, tilesToSubstract.Count - firstTile));

        if (isCarpet)
        {
            MCv2.ChangeTilesWithCarpetInList(matchedJewels);
        }
        foreach (PieceControllerV2 matchedJewel in matchedJewels) //add to lists to handle with tiles later
        {
            jewelsListsForTileSpecials.Add(matchedJewel.position);
        }
        // The blast's own cell is queued even when destroyMainJewel is false, so specials around
        // it are hit in either case.
        jewelsListsForTileSpecials.Add(jewelToDestroy.position);
        DestroyJewels(matchedJewels, exceptJewel);
    }
    /// <summary>
    /// Clears the full width of the piece's row, or rows x - 1 to x + 1 with biggerExplosion,
    /// skipping rows outside the grid. Example: a piece in row 0 with biggerExplosion clears rows 0
    /// and 1. Carpet status comes from the blast's own cell only.
    /// </summary>
    public void DestroyJewelsHorizontal(PieceControllerV2 jewelToDestroy, PieceControllerV2 exceptJewel = null, bool destroyMainJewel = true, bool biggerExplosion = false)
    {
        int firstTile = tilesToSubstract.Count;
        List<PieceControllerV2> matchedJewels = new List<PieceControllerV2>();

        int[] poses;
        bool isCarpet = levelGrid[jewelToDestroy.position.x, jewelToDestroy.position.y].IsSpecialByName(1, "Carpet");

        // Line bombs combined with an area bomb call this with biggerExplosion true, the Candle
        // power with false.
        if (biggerExplosion)
        {
            poses = new int[] { jewelToDestroy.position.x - 1, jewelToDestroy.position.x, jewelToDestroy.position.x + 1 };
        }
        else
        {
            poses = new int[] { jewelToDestroy.position.x };
        }

        for (int x = 0; x < poses.Length; x++)
        {
            // Out-of-range rows from the wider sweep are skipped rather than clamped, so a sweep
            // at the edge covers fewer rows.
            if (poses[x] >= 0 && poses[x] < piecesGrid.GetLength(0))
            {
                for (int y = 0; y < piecesGrid.GetLength(1); y++)
                {
                    if (levelGrid[poses[x], y] != null)
                    {
                        if (levelGrid[poses[x], y].IsSpecialTile())
                        {
                            tilesToSubstract.Add(levelGrid[poses[x], y]);
                        }
                    }

                    if (piecesGrid[poses[x], y] != null && piecesGrid[poses[x], y] != exceptJewel && piecesGrid[poses[x], y] != jewelToDestroy)
                    {
                        matchedJewels.Add(piecesGrid[poses[x], y]);
                    }
                }
            }
        }

        if (destroyMainJewel)
        {
            Destroy(jewelToDestroy.gameObject);
        }
        SubstractStone(tilesToSubstract.GetRange(firstTile, tilesToSubstract.Count - firstTile));

        if (isCarpet)
        {
            MCv2.ChangeTilesWithCarpetInList(matchedJewels);
        }
        foreach (PieceControllerV2 matchedJewel in matchedJewels) //add to lists to handle with tiles later
        {
            jewelsListsForTileSpecials.Add(matchedJewel.position);
        }
        jewelsListsForTileSpecials.Add(jewelToDestroy.position);
        DestroyJewels(matchedJewels, exceptJewel);
    }

    /// <summary>
    /// Column counterpart of DestroyJewelsHorizontal: the piece's column, or columns y - 1 to y + 1
    /// with biggerExplosion, over every row, with the same handling of tiles, carpet and queued
    /// cells.
    /// </summary>
    public void DestroyJewelsVertical(PieceControllerV2 jewelToDestroy, PieceControllerV2 exceptJewel = null, bool destroyMainJewel = true, bool biggerExplosion = false)
    {
        int firstTile = tilesToSubstract.Count;
        List<PieceControllerV2> matchedJewels = new List<PieceControllerV2>();

        int[] poses;
        bool isCarpet = levelGrid[jewelToDestroy.position.x, jewelToDestroy.position.y].IsSpecialByName(1, "Carpet");

        if (biggerExplosion)
        {
            poses = new int[] { jewelToDestroy.position.y - 1, jewelToDestroy.position.y, jewelToDestroy.position.y + 1 };
        }
        else
        {
            poses = new int[] { jewelToDestroy.position.y };
        }

        for (int y = 0; y < poses.Length; y++)
        {
            if (poses[y] >= 0 && poses[y] < piecesGrid.GetLength(1))
            {
                for (int x = 0; x < piecesGrid.GetLength(0); x++)
                {
                    if (levelGrid[x, poses[y]] != null)
                    {
                        if (levelGrid[x, poses[y]].IsSpecialTile())
                        {
                            tilesToSubstract.Add(levelGrid[x, poses[y]]);
                        }
                    }
                    if (piecesGrid[x, poses[y]] != null && piecesGrid[x, poses[y]] != exceptJewel && piecesGrid[x, poses[y]] != jewelToDestroy)
                    {
                        matchedJewels.Add(piecesGrid[x, poses[y]]);
                    }
                }
            }
        }
        if (destroyMainJewel)
        {
            Destroy(jewelToDestroy.gameObject);
        }
        SubstractStone(tilesToSubstract.GetRange(firstTile, tilesToSubstract.Count - firstTile));

        if (isCarpet)
        {
            MCv2.ChangeTilesWithCarpetInList(matchedJewels);
        }
        foreach (PieceControllerV2 matchedJewel in matchedJewels) //add to lists to handle with tiles later
        {
            jewelsListsForTileSpecials.Add(matchedJewel.position);
        }
        jewelsListsForTileSpecials.Add(jewelToDestroy.position);
        DestroyJewels(matchedJewels, exceptJewel);
    }

    /// <summary>
    /// Common end of every clearing path: each piece runs its own destroy routine with exceptJewel
    /// passed on, then the specials are hit and a refill is scheduled.
    /// </summary>
    void DestroyJewels(List<PieceControllerV2> jewelsToDestroy, PieceControllerV2 exceptJewel = null)
    {
        foreach (PieceControllerV2 jewel in jewelsToDestroy)
        {
            jewel.DestroyThisJewelExceptChangedJewel(exceptJewel, true, true);
        }

        DestroyNormalAndBackgroundSpecials();

        CalculateJewelPositionStarter();
    }

    /// <summary>
    /// Returns every piece on the board with the same color value as mainJewel, mainJewel itself
    /// included.
    /// </summary>
    List<PieceControllerV2> GetJewelsByColor(PieceControllerV2 mainJewel)
    {
        List<PieceControllerV2> regionPieces = new List<PieceControllerV2>();
        for (int x = 0; x < piecesGrid.GetLength(0); x++)
        {
            for (int y = 0; y < piecesGrid.GetLength(1); y++)
            {
                if (piecesGrid[x, y] != null && piecesGrid[x, y].color == mainJewel.color)
                {
                    regionPieces.Add(piecesGrid[x, y]);
                }
            }
        }
        return regionPieces;
    }

    /// <summary>
    /// Sets every listed piece to mainJewel's type with SetType and returns the pieces in a new
    /// list in the same order.
    /// </summary>
    List<PieceControllerV2> ChangeJewelsInListToSameType(PieceControllerV2 mainJewel, List<PieceControllerV2> JewelsToChange)
    {
        List<PieceControllerV2> pieceControllers = new List<PieceControllerV2>();
        foreach (PieceControllerV2 piece in JewelsToChange)
        {
            piece.SetType((int)mainJewel.type, false, false);
            pieceControllers.Add(piece);
        }

        return pieceControllers;
    }

    /// <summary>
    /// Double colour bomb effect. Pieces with non-zero colour are cleared through DestroyJewels,
    /// colourless pieces are destroyed directly, and colourless pieces of type Dropper are kept.
    /// Only the coloured pieces' cells are queued for special hits.
    /// </summary>
    void DestroyAllJewels(bool carpet = false)
    {
        List<PieceControllerV2> matchedJewels = new List<PieceControllerV2>();

        for (int x = 0; x < piecesGrid.GetLength(0); x++)
        {
            for (int y = 0; y < piecesGrid.GetLength(1); y++)
            {
                // The colour test comes first, so a dropper with a non-zero colour would be
                // cleared with the rest.
                if (piecesGrid[x, y] != null && (int)piecesGrid[x, y].color != 0)
                {
                    matchedJewels.Add(piecesGrid[x, y]);
                }
                else if (piecesGrid[x, y] != null && piecesGrid[x, y].type != PieceControllerV2.Type.Dropper)
                {
                    Destroy(piecesGrid[x, y].gameObject);
                }
            }
        }

        if (carpet)
        {
            MCv2.ChangeTilesWithCarpetInList(matchedJewels);
        }
        foreach (PieceControllerV2 matchedJewel in matchedJewels) //add to lists to handle with tiles later
        {
            jewelsListsForTileSpecials.Add(matchedJewel.position);
        }
        DestroyJewels(matchedJewels);
    }

    /// <summary>
    /// Applies TileInfoV2.SubstractStone once for each entry in the list.
    /// </summary>
    void SubstractStone(List<TileInfoV2> tiles)
    {
        foreach (TileInfoV2 tileToEdit in tiles)
        {
            tileToEdit.SubstractStone();
        }
    }

    /// <summary>
    /// Resolves special tiles after pieces are cleared: foreground specials first, then for each
    /// distinct queued cell the layer-1 special under it and the special in each orthogonal
    /// neighbour, merged with the tiles swept by blasts. Union removes duplicates, so a stone at
    /// [2, 3] beside cleared cells [2, 2] and [2, 4] loses one state, not two.
    /// </summary>
    public void DestroyNormalAndBackgroundSpecials()
    {
        DestroyForegroundSpecials();
        List<TileInfoV2> tilesToSubstractMainTile = new List<TileInfoV2>();
        List<TileInfoV2> tilesToSubstractState = new List<TileInfoV2>();
        List<Vector2Int> newPositions = new List<Vector2Int>();


        // Union with an empty list yields the distinct positions of the queue.
        newPositions = newPositions.Union(jewelsListsForTileSpecials).ToList();
        jewelsListsForTileSpecials.Clear();
        // With nothing queued the method stops here, and tilesToSubstract is kept for the next
        // call.
        if(newPositions.Count == 0)
        {
            return;
        }

        foreach (Vector2Int position in newPositions)
        {
            // Layer-1 specials are hit only under cleared cells, never beside them.
            if (levelGrid[position.x, position.y].IsBackgroundSpecial())
            {
                tilesToSubstractMainTile.Add(levelGrid[position.x, position.y]);
            }

        }
        // Each neighbour is checked only when it lies inside the grid.
        foreach (Vector2Int position in newPositions)
        {
            if (position.x > 0)
            {
                if (levelGrid[position.x - 1, position.y].IsSpecialTile())
                {
                    tilesToSubstractState.Add(levelGrid[position.x - 1, position.y]);
                }
            }
            if (position.y > 0)
            {
                if (levelGrid[position.x, position.y - 1].IsSpecialTile())
                {
                    tilesToSubstractState.Add(levelGrid[position.x, position.y - 1]);
                }
            }
            if (position.x < levelGrid.GetLength(0)-1)
            {
                if (levelGrid[position.x + 1, position.y].IsSpecialTile())
                {
                    tilesToSubstractState.Add(levelGrid[position.x + 1, position.y]);
                }
            }
            if (position.y < levelGrid.GetLength(1) - 1)
            {
                if (levelGrid[position.x, position.y + 1].IsSpecialTile())
                {
                    tilesToSubstractState.Add(levelGrid[position.x, position.y + 1]);
                }
            }
        }

        // Blast tiles were already hit once by SubstractStone; here they also get
        // SubstractStateFrom(0), merged without duplicates with the neighbour hits.
        tilesToSubstractState = tilesToSubstractState.Union(tilesToSubstract).ToList();
        tilesToSubstract.Clear();

        foreach (TileInfoV2 tile in tilesToSubstractMainTile)
        {
            tile.SubstractStateFrom(1);
        }
        foreach (TileInfoV2 tile in tilesToSubstractState)
        {
            tile.SubstractStateFrom(0);
        }
    }

    /// <summary>
    /// Runs first in DestroyNormalAndBackgroundSpecials, so queued foreground specials are hit
    /// before the other layers.
    /// </summary>
    public void DestroyForegroundSpecials()
    {
        List<TileInfoV2> tilesToSubstractFGspecials = new List<TileInfoV2>();
        tilesToSubstractFGspecials = tilesToSubstractFGspecials.Union(jewelsListsForFGTileSpecials).ToList();

        jewelsListsForFGTileSpecials.Clear();

        foreach (TileInfoV2 tile in tilesToSubstractFGspecials)
        {
            tile.SubstractStateFrom(2);
        }
    }

    #endregion

    #region Find out if there is a match
    /// <summary>
    /// Restarting drops a pending check, so only the latest move check runs.
    /// </summary>
    void FindOutIfThereIsAnyMatchStarter(bool isStart = false)
    {
        if(isAnyMatch != null)
        {
            StopCoroutine(isAnyMatch);
            isAnyMatch = null;
        }
        isAnyMatch = FindOutIfThereIsAnyMatch(isStart);
        StartCoroutine(isAnyMatch);
    }

    /// <summary>
    /// Makes sure the player has a move. At level start a board without one is reshuffled at once
    /// and nothing else runs. Otherwise it waits for the board to settle and the cascade to end,
    /// claims shuffling, and shows a hint if MCv2.isAnyMatch finds one. Without one, the level is
    /// lost when no colour has three pieces; otherwise a banner appears and an animated shuffle
    /// follows.
    /// </summary>
    IEnumerator FindOutIfThereIsAnyMatch(bool isStart)
    {
        // The start check skips the waits below because no animation is running yet.
        if(isStart)
        {
            PieceControllerV2 startJewelToShow = MCv2.isAnyMatch(piecesGrid);
            Debug.Log(startJewelToShow);
            if (startJewelToShow == null)
            {
                Debug.Log($"{piecesGrid.GetLength(0)}, {piecesGrid.GetLength(1)}");
                StartCoroutine(ShufflePiecesSpeed(piecesGrid));
                isAnyMatch = null;
                yield break;
            }
        }

        // The fixed delay comes first, then the wait for rest and for calculating to clear.
        yield return new WaitForSeconds(findMatchAfterTime); //had some main movement
        yield return new WaitUntil(() => IsConditionsToContinue() && !calculating);


        // Another check or a shuffle already holds the flag, so this run ends without acting.
        if(shuffling)
        {
            isAnyMatch = null;
            yield break;
        }

        // Claimed before the result is known; it is cleared when a hint is found or by the shuffle
        // when it finishes.
        shuffling = true;

        PieceControllerV2 jewelToShow = MCv2.isAnyMatch(piecesGrid);
        if (jewelToShow == null)
        {
            Debug.Log("No more moves!");
            // Losing is decided by colour counts only; with three of one colour present, a shuffle
            // is tried instead.
            if(!IsMinimimJewelsForMatchAvailable(piecesGrid))
            {
                Debug.Log("end lose");
                GS.SetScreen(false, true, true);
                isAnyMatch = null;
                yield break;
            }
            

            GameObject text = Instantiate(textOnScreenPrefab, Vector3.zero, Quaternion.identity, textOnScreenTopParent);
            text.transform.SetParent(textOnScreenTopParent);
            text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("NoMoreMovesKey");

            // The banner stays up for 0.65 seconds before the shuffle starts.
            yield return new WaitForSeconds(0.65f);
            StartCoroutine(ShufflePieces(piecesGrid));
        }
        else
        {
            SetShowJewel(jewelToShow);
            shuffling = false;
        }


        isAnyMatch = null;
    }

    /// <summary>
    /// Keeps at most one piece highlighted: null turns the current hint off, and a new piece turns
    /// the old one off, when different, and itself on.
    /// </summary>
    void SetShowJewel(PieceControllerV2 jewel)
    {
        if (jewel == null)
        {
            if(showingJewel != null) //where selected was destroyed
            {
                showingJewel.ShowPiece(false);
                showingJewel = null;
            }
            return;
        }

        if (showingJewel != null && showingJewel != jewel)
        {
            showingJewel.ShowPiece(false);
        }
        jewel.ShowPiece(true);
        showingJewel = jewel;
    }

    /// <summary>
    /// True when any colour index from 0 to 7 has three or more pieces; it counts colours only, not
    /// whether those pieces can be brought together. Colour values must lie between 0 and 7 to fit
    /// the array.
    /// </summary>
    bool IsMinimimJewelsForMatchAvailable(PieceControllerV2[,] jewelsOnMap)
    {
        int[] jewelsInColor = new int[8];

        for (int row = 0; row < jewelsOnMap.GetLength(0); row++)
        {
            for (int col = 0; col < jewelsOnMap.GetLength(1); col++)
            {
                if (jewelsOnMap[row,col] != null)
                {
                    jewelsInColor[(int)jewelsOnMap[row, col].color]++;
                }
            }
        }

        for (int i = 0; i < jewelsInColor.Length; i++)
        {
            if (jewelsInColor[i] >= 3)
            {
                // aspon tri jewels v nejakej farbe su - mozno sa daju bomby spravit, alebo 4 obycajne
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Animated reshuffle. Droppers stay in their cells; every other piece goes to a random cell
    /// that held a non-dropper piece and is still free in the new map, so the set of occupied cells
    /// is unchanged. A map with neither a hint from MCv2.isAnyMatch nor a result from
    /// MCv2.isMatch3Board is shuffled again. An accepted map is played out with the shuffler,
    /// swapped into piecesGrid, and followed by a cascade check.
    /// </summary>
    IEnumerator ShufflePieces(PieceControllerV2[,] jewelsOnMap)
    {
        //Get grid size
        PieceControllerV2[,] jewelsNewMap = new PieceControllerV2[levelData.rows, levelData.cols];

        for (int row = 0; row < jewelsOnMap.GetLength(0); row++)
        {
            for (int col = 0; col < jewelsOnMap.GetLength(1); col++)
            {
                if (jewelsOnMap[row, col] != null)
                {
                    // Droppers keep their cell, so the random placement below never targets a
                    // dropper's cell.
                    if(jewelsOnMap[row, col].IsJewelADropper())
                    {
                        jewelsNewMap[row, col] = jewelsOnMap[row, col];
                    } else
                    {
                        int newRow = 0;
                        int newCol = 0;
                        bool getFreeSpace = true;
                        // Retries random cells until a free target is hit; because targets and
                        // sources are the same set of cells, a free one remains for every piece.
                        while (getFreeSpace)
                        {
                            newRow = Random.Range(0, jewelsOnMap.GetLength(0));
                            newCol = Random.Range(0, jewelsOnMap.GetLength(1));

                            if (jewelsOnMap[newRow, newCol] != null && !jewelsOnMap[newRow, newCol].IsJewelADropper() && jewelsNewMap[newRow, newCol] == null)
                            {
                                jewelsNewMap[newRow, newCol] = jewelsOnMap[row, col];
                                getFreeSpace = false;
                            }
                        }
                        
                    }
                }
            }
        }

        // isMatch3Board works on colour ids from TransformJewelsToBoard; a non-empty result also
        // accepts the map, and the cascade check at the end clears those matches.
        PieceControllerV2 jewetToShow = MCv2.isAnyMatch(jewelsNewMap);
        if (jewetToShow == null && MCv2.isMatch3Board(TransformJewelsToBoard(jewelsNewMap)).Length == 0)
        {
            StartCoroutine(ShufflePieces(jewelsNewMap));
            yield break;
        }
        else
        {
            shuffler.gameObject.SetActive(true);
            // The pieces only move into the vase once the shuffler reports State.OPEN.
            yield return new WaitUntil(() => shuffler.state == Shuffler.State.OPEN);

            for (int row = 0; row < jewelsOnMap.GetLength(0); row++)
            {
                for (int col = 0; col < jewelsOnMap.GetLength(1); col++)
                {
                    // Droppers stay on the board during the animation; only the shuffled pieces
                    // fly into the vase.
                    if (jewelsOnMap[row, col] != null && !jewelsOnMap[row, col].IsJewelADropper())
                    {
                        jewelsOnMap[row, col].MoveIntoVase(shuffler.shufflerBottomTarget.position, moveToVaseTime);
                    }
                }
            }

            // The fixed waits give the vase and shuffle animations their time before the pieces
            // come out.
            yield return new WaitForSeconds(0.6f);
            shuffler.CloseShuffler(false);
            shuffler.Shuffle();
            AudioSource playSwapSound = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            playSwapSound.PlayOneShot(shuffleClip, playSwapSound.volume);

            yield return new WaitForSeconds(1f);
            shuffler.OpenShuffler();

            // Pieces are handed out row by row, and the last one placed is kept to wait on.
            PieceControllerV2 lastJewel = null;
            for (int x = 0; x < jewelsNewMap.GetLength(0); x++)
            {
                for (int y = 0; y < jewelsNewMap.GetLength(1); y++)
                {
                    if (jewelsNewMap[x, y] != null)
                    {
                        jewelsNewMap[x, y].movePositionsInt.Add(new Vector2Int(x, y));
                        jewelsNewMap[x, y].Move(new Vector2Int(x, y), shuffleMoveTime, false);
                        lastJewel = jewelsNewMap[x, y];
                    }
                }
            }
            
            piecesGrid = jewelsNewMap;

            // Only the last piece placed is waited on; every move here uses the same
            // shuffleMoveTime.
            if(lastJewel != null)
            {
                yield return new WaitUntil(() => lastJewel.isMoving == false);
            }


            shuffler.CloseShuffler(true);

            SetShowJewel(jewetToShow);

            shuffling = false;
            // The shuffled layout may already hold matches, so a cascade check runs as after any
            // refill.
            LookForMatchOnMapStarter();
        }
    }

    /// <summary>
    /// Same placement and acceptance rules as ShufflePieces, but without the shuffler and with
    /// zero-time moves; the start-of-level check uses it.
    /// </summary>
    IEnumerator ShufflePiecesSpeed(PieceControllerV2[,] jewelsOnMap)
    {
        //Get grid size
        PieceControllerV2[,] jewelsNewMap = new PieceControllerV2[levelData.rows, levelData.cols];

        for (int row = 0; row < jewelsOnMap.GetLength(0); row++)
        {
            for (int col = 0; col < jewelsOnMap.GetLength(1); col++)
            {
                if (jewelsOnMap[row, col] != null)
                {
                    if (jewelsOnMap[row, col].IsJewelADropper())
                    {
                        jewelsNewMap[row, col] = jewelsOnMap[row, col];
                    }
                    else
                    {
                        int newRow = 0;
                        int newCol = 0;
                        bool getFreeSpace = true;
                        while (getFreeSpace)
                        {
                            newRow = Random.Range(0, jewelsOnMap.GetLength(0));
                            newCol = Random.Range(0, jewelsOnMap.GetLength(1));

                            if (jewelsOnMap[newRow, newCol] != null && !jewelsOnMap[newRow, newCol].IsJewelADropper() && jewelsNewMap[newRow, newCol] == null)
                            {
                                jewelsNewMap[newRow, newCol] = jewelsOnMap[row, col];
                                getFreeSpace = false;
                            }
                        }

                    }
                }
            }
        }

        PieceControllerV2 jewetToShow = MCv2.isAnyMatch(jewelsNewMap);
        if (jewetToShow == null && MCv2.isMatch3Board(TransformJewelsToBoard(jewelsNewMap)).Length == 0)
        {
            StartCoroutine(ShufflePiecesSpeed(jewelsNewMap));
            yield break;
        }
        else
        {
            
            for (int x = 0; x < jewelsNewMap.GetLength(0); x++)
            {
                for (int y = 0; y < jewelsNewMap.GetLength(1); y++)
                {
                    if (jewelsNewMap[x, y] != null)
                    {
                        jewelsNewMap[x, y].movePositionsInt.Add(new Vector2Int(x, y));
                        // A move time of 0 places the pieces in their new cells without a visible
                        // transition.
                        jewelsNewMap[x, y].Move(new Vector2Int(x, y), 0f, false);
                    }
                }
            }

            piecesGrid = jewelsNewMap;

            SetShowJewel(jewetToShow);

            shuffling = false;
            LookForMatchOnMapStarter();
        }
    }

    /// <summary>
    /// Debug helper that logs each cell's colour id, 0 for an empty cell, one row per line.
    /// </summary>
    void PrintBoardOfJewels(PieceControllerV2[,] jewels)
    {
        int[,] result = new int[levelData.rows, levelData.cols];
        for (int i = 0; i < jewels.GetLength(0); i++)
        {
            for (int j = 0; j < jewels.GetLength(1); j++)
            {
                if (jewels[i, j] != null)
                {
                    result[i, j] = (int)jewels[i, j].color;
                }
                else
                {
                    result[i, j] = 0;
                }

            }
        }

        StringBuilder boardString = new StringBuilder();
        for (int i = 0; i < result.GetLength(0); i++)
        {
            boardString.AppendLine();
            for (int j = 0; j < result.GetLength(1); j++)
            {
                boardString.Append(result[i, j]);
                boardString.Append(' ');
            }
        }
        Debug.Log(boardString);
    }

        /// <summary>
        /// Logs an int board as raw numbers, one row per line.
        /// </summary>
        public void PrintBoardOfJewels(int[,] jewels)
    {
        StringBuilder boardString = new StringBuilder();
        for (int i = 0; i < jewels.GetLength(0); i++)
        {
            boardString.AppendLine();
            for (int j = 0; j < jewels.GetLength(1); j++)
            {
                boardString.Append(jewels[i, j]);
                boardString.Append(' ');
            }
        }
        Debug.Log(boardString);
    }
    /// <summary>
    /// Colour id per cell and 0 where there is no piece, in the same [row, col] layout as the piece
    /// grid.
    /// </summary>
    int[,] TransformJewelsToBoard(PieceControllerV2[,] jewels)
    {
        int[,] result = new int[levelData.rows, levelData.cols];
        for (int i = 0; i < jewels.GetLength(0); i++)
        {
            for (int j = 0; j < jewels.GetLength(1); j++)
            {
                if (jewels[i, j] != null)
                {
                    result[i, j] = (int)jewels[i, j].color;
                } else
                {
                    result[i, j] = 0;
                }
                
            }
        }

        return result;
    }
    #endregion

    #region Powers
    /// <summary>
    /// Applies an armed tile power to a tapped tile, only while the board is at rest. Type 0 hits
    /// every tile with the tapped tile's special and is not spent if FindAndSubstractSameTiles
    /// refuses; type 1 takes one state off, from layer 2 when the tile has a foreground special,
    /// else from layer 0; type 2 repeats that until the layer is clear. A refill follows each use.
    /// </summary>
    public void UsePowerIfSelectedOnTile(TileInfoV2 clickedTile)
    {
        // Taps during animation or a pending drop are ignored and the power stays armed.
        if (!IsConditionsToContinue())
        {
            return;
        }

        if (selectedPower != null)
        {
            switch (selectedPower.type)
            {
                case 0: //SameTiles
                    // A refusal leaves the power armed and schedules no refill.
                    if (!FindAndSubstractSameTiles(clickedTile))
                    {
                        break;
                    }
                    selectedPower.UsePower();
                    selectedPower.Select();
                    CalculateJewelPositionStarter();
                    break;
                case 1: //Broomstick
                    selectedPower.UsePower();
                    selectedPower.Select();
                    // The foreground layer is hit first; the layer-0 special is only hit when no
                    // foreground special is present.
                    if (clickedTile.IsForegroundSpecial())
                    {
                        clickedTile.SubstractStateFrom(2);
                    }
                    else
                    {
                        clickedTile.SubstractStateFrom(0, true);
                    }
                    //jewelsListForTileSpecials no need
                    CalculateJewelPositionStarter();
                    break;
                case 2: //BackgroundTileBroomstick
                    selectedPower.UsePower();
                    selectedPower.Select();
                    //foreground tiles
                    if (clickedTile.IsForegroundSpecial())
                    {
                        // Loops until IsForegroundSpecial is false, so the whole foreground layer
                        // goes with one use.
                        while (clickedTile.IsForegroundSpecial())
                        {
                            clickedTile.SubstractStateFrom(2);
                        }
                    }
                    //background 
                    else if (clickedTile.IsNormalSpecial())
                    {
                        while (clickedTile.IsNormalSpecial())
                        {
                            clickedTile.SubstractStateFrom(0, true);
                            // A pot's state is pinned at 9999, so it takes one hit instead of looping forever.
                            if (clickedTile.IsSpecialByName(0, "Pot")) break;
                        }

                    }

                    // The refill runs after tile powers too, since clearing a special can open
                    // cells for falling pieces.
                    CalculateJewelPositionStarter();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Applies an armed power to a tapped piece while the board is at rest. Types 0, 1, 2 and 4 are
    /// refused on special tiles, colour bombs and droppers, type 3 only on special tiles. Type 0
    /// clears the whole colour, types 1 and 2 the piece alone, type 3 its row, and type 4 turns it
    /// into type 4 without a refill.
    /// </summary>
    public void UsePowerIfSelectedOnJewel(PieceControllerV2 clickedJewel)
    {
        if (!IsConditionsToContinue())
        {
            return;
        }

        if (selectedPower != null)
        {
            switch (selectedPower.type)
            {
                case 0: //SameTiles
                    // A refused tap leaves the power armed and spends nothing.
                    if (levelGrid[clickedJewel.position.x, clickedJewel.position.y].IsSpecialTile() ||
                        clickedJewel.IsJewelAColorBomb() || clickedJewel.IsJewelADropper())
                    {
                        break;
                    }
                    List<PieceControllerV2> jewelsToDestroy = GetJewelsByColor(clickedJewel);
                    foreach (PieceControllerV2 jewel in jewelsToDestroy) //add to lists to handle with tiles later
                    {
                        jewelsListsForTileSpecials.Add(jewel.position);
                    }
                    selectedPower.UsePower();
                    selectedPower.Select();
                    // DestroyJewels already schedules a refill; this call restarts that pending
                    // coroutine, so a single refill runs.
                    DestroyJewels(jewelsToDestroy);
                    CalculateJewelPositionStarter();
                    break;
                case 1: //Broomstick
                case 2: //BackgroundTileBroomstick
                    if (levelGrid[clickedJewel.position.x, clickedJewel.position.y].IsSpecialTile() ||
                        clickedJewel.IsJewelAColorBomb() || clickedJewel.IsJewelADropper())
                    {
                        break;
                    }
                    jewelsListsForTileSpecials.Add(clickedJewel.position);
                    clickedJewel.DestroyThisJewelExceptChangedJewel(null, true, true);
                    selectedPower.UsePower();
                    selectedPower.Select();
                    DestroyNormalAndBackgroundSpecials();
                    CalculateJewelPositionStarter();
                    break;
                case 3: //Candle
                    if (levelGrid[clickedJewel.position.x, clickedJewel.position.y].IsSpecialTile())
                    {
                        break;
                    }
                    selectedPower.UsePower();
                    selectedPower.Select();
                    // The tapped piece counts as the row's others do, and a tapped dropper stays as they do.
                    GS.SubstractJewelGoalByColor((int)clickedJewel.color);
                    DestroyJewelsHorizontal(clickedJewel, null, !clickedJewel.IsJewelADropper());
                    DestroyNormalAndBackgroundSpecials();
                    CalculateJewelPositionStarter();
                    break;
                case 4: //ChangeJewel to vibratingSphere
                    if (levelGrid[clickedJewel.position.x, clickedJewel.position.y].IsSpecialTile() ||
                        clickedJewel.IsJewelAColorBomb() || clickedJewel.IsJewelADropper())
                    {
                        break;
                    }
                    // No refill follows, since nothing is removed from the board.
                    clickedJewel.SetType(4, true, false);
                    selectedPower.UsePower();
                    selectedPower.Select();
                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Reads the layer and sub-type from the tapped tile, layer 0 for a normal special and 2
    /// otherwise, and calls SubstractStateFrom with them on every tile of the grid.
    /// </summary>
    bool FindAndSubstractSameTiles(TileInfoV2 tile)
    {
        int stateNumber = 0;
        int subType = 0;
        // A tile without a normal special is treated as a foreground one here.
        if (!tile.IsNormalSpecial())
        {
            stateNumber = 2;
        }
        subType = tile.GetSubType();
        // Sub-type -1 or 4 is refused; returning false keeps the power armed.
        if (subType == -1 || subType == 4)
        {

            return false;
        }

        for (int row = 0; row < levelGrid.GetLength(0); row++)
        {
            for (int col = 0; col < levelGrid.GetLength(1); col++)
            {
                // Every tile receives the call, so tiles with other sub-types or no special also
                // get it.
                levelGrid[row, col].SubstractStateFrom(stateNumber, subType);
            }
        }
        return true;
    }

    #endregion

    #region Goals
    /// <summary>
    /// Restarting drops a pending goal check, so only the latest one decides.
    /// </summary>
    public void LookForGoalsStarter()
    {
        if (lookForGoal != null)
        {
            StopCoroutine(lookForGoal);
            lookForGoal = null;
        }
        lookForGoal = LookForGoals();
        StartCoroutine(lookForGoal);
    }
    /// <summary>
    /// Waits until nothing moves, no refill or shuffle runs, no move check is pending and combo is
    /// back to 1, then checks once. Completed goals show victory; otherwise a lack of remaining
    /// moves shows the loss screen.
    /// </summary>
    IEnumerator LookForGoals()
    {
        yield return new WaitUntil(() => IsConditionsToContinue() && !calculating && !shuffling && isAnyMatch == null && combo == 1 );
        // isEnd makes the first result final; later checks return here.
        if(isEnd)
        {
            yield break;
        }
        else if (GS.AreGoalsCompleted())
        {
            // Goals are checked before moves, so a last move that completes the goals ends in
            // victory.
            Debug.Log("end victory");
            isEnd = true;
            GS.SetScreen(true, true, true);
        } 
        else if(GS.AreNoMoreMoves())
        {
            Debug.Log("end lose");
            isEnd = true;
            GS.SetScreen(false, true, true);
        }

    }

    /// <summary>
    /// Counts the tiles passing IsTileForCarpet.
    /// </summary>
    public int GetNumberOfCarpetGoal()
    {
        int num = 0;
        for (int x = 0; x < levelGrid.GetLength(0); x++)
        {
            for (int y = 0; y < levelGrid.GetLength(1); y++)
            {
                if (levelGrid[x, y].IsTileForCarpet())
                {
                    num++;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Counts the tiles whose layer-0 special is Spreader.
    /// </summary>
    public int GetNumberOfSpreaderTiles()
    {
        int num = 0;
        for (int x = 0; x < levelGrid.GetLength(0); x++)
        {
            for (int y = 0; y < levelGrid.GetLength(1); y++)
            {
                if (levelGrid[x, y].IsSpecialByName(0, "Spreader"))
                {
                    num++;
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Counts the tiles whose layer-0 special is Stone.
    /// </summary>
    public int GetNumberOfStoneTiles()
    {
        int num = 0;
        for (int x = 0; x < levelGrid.GetLength(0); x++)
        {
            for (int y = 0; y < levelGrid.GetLength(1); y++)
            {
                if (levelGrid[x, y].IsSpecialByName(0, "Stone"))
                {
                    num++;
                }
            }
        }
        return num;
    }
    #endregion

    #region Animations
    /// <summary>
    /// Plays a random wow animation on track 0. Further calls are ignored until an animation on the
    /// track completes and clears showedWow; the completion then starts an idle.
    /// </summary>
    public void ShowWowAnimation()
    {
        if (showedWow)
        {
            return;
        }
        showedWow = true;
        // The handler is attached to this entry, so its completion starts the idle chain.
        personAnimation.AnimationState.SetAnimation(0, animationWow[Random.Range(0, animationWow.Length)], false).Complete += OnSpineAnimationComplete;

    }

    /// <summary>
    /// Plays the surprised animation once on track 0; its completion starts the idle chain.
    /// </summary>
    public void ShowSuprisedAnim()
    {
        personAnimation.AnimationState.SetAnimation(0, "usmev_neutralny_prekvapeny", false).Complete += OnSpineAnimationComplete;
    }

    /// <summary>
    /// Loops on track 0 without a completion handler, so it stays until another SetAnimation call
    /// replaces it.
    /// </summary>
    public void ShowSadAnim()
    {
        personAnimation.AnimationState.SetAnimation(0, "smutny", true); 
    }

    /// <summary>
    /// After any animation subscribed here completes, a random idle is set and subscribed again, so
    /// idles keep following one another until another SetAnimation call on track 0 replaces them.
    /// </summary>
    public void OnSpineAnimationComplete(Spine.TrackEntry trackEntry)
    {
        if(showedWow)
        {
            showedWow = false;
        }
        // The trackEntry parameter is reused to hold the new entry, whose completion calls this
        // method again.
        trackEntry = personAnimation.AnimationState.SetAnimation(0, animationIdle[Random.Range(0, animationIdle.Length)], false);
        trackEntry.Complete += OnSpineAnimationComplete;
    }
    #endregion
}
#endregion
