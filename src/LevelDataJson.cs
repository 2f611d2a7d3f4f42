/*
 * Turns a TextAsset of level JSON into per-level grids and goals. LoadDataFromJson parses the text
 * with JsonUtility into the LevelsJson shape. It rebuilds each level's cell list into a grid
 * flipped so the largest y becomes row 0, and writes per-cell values into flat arrays in
 * bufLevels. LoadData then reshapes those arrays into [row, col] arrays in levels. Awake and
 * OnValidate both run the whole parse, so the data is rebuilt at start and on inspector edits. The
 * getters take 1-based level numbers and return empty values when out of range.
 */
using UnityEngine;

public class LevelDataJson : MonoBehaviour
{
    /// <summary>
    /// Final per-level data read by the getters. Its array is replaced on every parse.
    /// </summary>
    public Levels levels;

    /// <summary>
    /// Holds the row-major flat arrays between the two passes.
    /// </summary>
    BufLevels bufLevels;

    [SerializeField]
    private LevelsJson levelsJson;

    [SerializeField]
    private TextAsset levelDataAsset;
    /// <summary>
    /// 1-based number of the current level, used by the GetDataOfCurrent methods.
    /// </summary>
    public int levelNumber;
    /// <summary>
    /// Loading sets this when its bar finishes and checks it later to skip showing itself.
    /// </summary>
    public bool loaded;

    void Awake()
    {
        // Same parse as on inspector edits, so the play-time data matches the asset.
        OnValidate();
    }

    /// <summary>
    /// Second pass: copies each flat array into a [rows, cols] array in reading order, so flat
    /// index i lands at row i / cols, column i % cols. With cols = 4, index 6 goes to [1, 2].
    /// Fields are set one by one on the existing element, which keeps the emptyRows and emptyCols
    /// written by the first pass.
    /// </summary>
    void LoadData()
    {
        for (int level = 0; level < bufLevels.levels.Length; level++)
        {
            int index = 0;
            levels.levels[level].playableTiles = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].tiles = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].slime = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].cage = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].box = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].stone = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].pot = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].cake = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].carpet = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];
            levels.levels[level].spreader = new int[bufLevels.levels[level].rows, bufLevels.levels[level].cols];

            levels.levels[level].levelNumber = bufLevels.levels[level].levelNumber;
            levels.levels[level].cols = bufLevels.levels[level].cols;
            levels.levels[level].rows = bufLevels.levels[level].rows;
            // The goals array is shared between bufLevels and levels, not copied.
            levels.levels[level].goals = bufLevels.levels[level].goals;
            levels.levels[level].numberOfColors = bufLevels.levels[level].numberOfColors;

            for (int x = 0; x < bufLevels.levels[level].rows; x++)
            {
                for (int y = 0; y < bufLevels.levels[level].cols; y++)
                {
                    levels.levels[level].playableTiles[x,y] = bufLevels.levels[level].playableTiles[index];
                    levels.levels[level].tiles[x,y] = bufLevels.levels[level].tiles[index];
                    levels.levels[level].slime[x,y] = bufLevels.levels[level].slime[index];
                    levels.levels[level].cage[x,y] = bufLevels.levels[level].cage[index];
                    levels.levels[level].box[x,y] = bufLevels.levels[level].box[index];
                    levels.levels[level].stone[x,y] = bufLevels.levels[level].stone[index];
                    levels.levels[level].pot[x,y] = bufLevels.levels[level].pot[index];
                    levels.levels[level].cake[x,y] = bufLevels.levels[level].cake[index];
                    levels.levels[level].carpet[x,y] = bufLevels.levels[level].carpet[index];
                    levels.levels[level].spreader[x,y] = bufLevels.levels[level].spreader[index];

                    // Advances together with x and y because the first pass wrote the cells row by
                    // row with the same counter.
                    index++;
                }
            }
        }
    }

    /// <summary>
    /// First pass: reads the JSON into flat arrays, one entry per cell, then LoadData reshapes
    /// them. With no asset set neither pass runs.
    /// </summary>
    public void LoadDataFromJson()
    {
        if(levelDataAsset != null)
        {
            // JsonUtility fills fields by matching their names to the JSON keys, so the nested
            // structs below must keep the JSON's field names.
            levelsJson = JsonUtility.FromJson<LevelsJson>(levelDataAsset.text);
            bufLevels.levels = new BufLevel[levelsJson.levels.Length];
            // Both arrays get one element per JSON level, so element i in each refers to the same
            // level.
            levels.levels = new Level[bufLevels.levels.Length];

            for (int level = 0; level < bufLevels.levels.Length; level++)
            {
                bufLevels.levels[level].levelNumber = levelsJson.levels[level].levelNumber;
                // Counts cells, not rows: each startingState entry is one cell with its own x and
                // y.
                int tileRows = levelsJson.levels[level].grid.startingState.Length;
                
                bufLevels.levels[level].playableTiles = new int[tileRows];
                bufLevels.levels[level].tiles = new int[tileRows];
                bufLevels.levels[level].slime = new int[tileRows];
                bufLevels.levels[level].cage = new int[tileRows];
                bufLevels.levels[level].box = new int[tileRows];
                bufLevels.levels[level].stone = new int[tileRows];
                bufLevels.levels[level].pot = new int[tileRows];
                bufLevels.levels[level].cake = new int[tileRows];
                bufLevels.levels[level].carpet = new int[tileRows];
                bufLevels.levels[level].spreader = new int[tileRows];

                int reverseX = 0;
                int reverseY = 0;

                // Grid size comes from the largest coordinates: entries up to x = 5 and y = 3 give
                // 4 rows and 6 columns.
                for (int starting = 0; starting < levelsJson.levels[level].grid.startingState.Length; starting++)
                {
                    if(levelsJson.levels[level].grid.startingState[starting].x > reverseX)
                    {
                        reverseX = levelsJson.levels[level].grid.startingState[starting].x;
                    }

                    if(levelsJson.levels[level].grid.startingState[starting].y > reverseY)
                    {
                        reverseY = levelsJson.levels[level].grid.startingState[starting].y;
                    }
                }

                bufLevels.levels[level].rows = reverseY + 1;
                bufLevels.levels[level].cols = reverseX + 1;

                // Indexed [x, y], so the first dimension is the column count.
                StartingState[,] backgroundTwoByTwo = new StartingState[bufLevels.levels[level].cols, bufLevels.levels[level].rows];

                int index = 0;

                // Visits cols * rows slots but places entry number index at that entry's own x and
                // y. The list needs at least cols * rows entries; any beyond that are ignored, and
                // a cell no entry names keeps the default StartingState.
                for (int x = 0; x < bufLevels.levels[level].cols; x++)
                {
                    for (int y = 0; y < bufLevels.levels[level].rows; y++)
                    {
                        backgroundTwoByTwo[levelsJson.levels[level].grid.startingState[index].x, levelsJson.levels[level].grid.startingState[index].y] = levelsJson.levels[level].grid.startingState[index];

                        index++;
                    }
                }

                StartingState[,] background = new StartingState[bufLevels.levels[level].rows, bufLevels.levels[level].cols];

                index = 0;
                
                for (int x = 0; x < backgroundTwoByTwo.GetLength(0); x++)
                {
                    for (int y = 0; y < backgroundTwoByTwo.GetLength(1); y++)
                    {
                        // Flips the vertical axis while swapping to [row, col]: with 4 rows, y = 0
                        // goes to row 3 and y = 3 goes to row 0.
                        index = (backgroundTwoByTwo.GetLength(1)-1) - y;
                        background[index, x] = backgroundTwoByTwo[x, y];
                    }
                }

                index = 0;

                // Walks the flipped grid row by row, so index follows the order LoadData reads
                // back.
                for (int x = 0; x < background.GetLength(0); x++)
                {
                    for (int y = 0; y < background.GetLength(1); y++)
                    {
                        // A spawn point gives 2, an exit gives 3 and anything else gives 1. Spawn
                        // wins when a cell has both flags.
                        if(background[x, y].setSpawnPoint == true)
                        {
                            bufLevels.levels[level].playableTiles[index] = 2;
                        }
                        else if(background[x, y].setExit == true)
                        {
                            bufLevels.levels[level].playableTiles[index] = 3;
                        }
                        else
                        {
                            bufLevels.levels[level].playableTiles[index] = 1;
                        }

                        // The background code decides the rest. Code 0 keeps the value above and
                        // code 1 makes the cell unplayable (0). Codes 2 to 9 each fill one layer
                        // array, copying layers, except 7 and 8, which store 1. Any other code
                        // leaves only the playable value and all layers at zero.
                        if(background[x, y].setBackground.background == 0)
                        {
                            if(background[x, y].setSpawnPoint == true)
                            {
                                bufLevels.levels[level].playableTiles[index] = 2;
                            }
                            else if(background[x, y].setExit == true)
                            {
                                bufLevels.levels[level].playableTiles[index] = 3;
                            }
                            else
                            {
                                bufLevels.levels[level].playableTiles[index] = 1;
                            }
                        }
                        else if (background[x, y].setBackground.background == 1)
                        {
                            bufLevels.levels[level].playableTiles[index] = 0;
                        }
                        else if (background[x, y].setBackground.background == 2)
                        {
                            bufLevels.levels[level].slime[index] = background[x, y].setBackground.layers;
                        }
                        else if (background[x, y].setBackground.background == 3)
                        {
                            bufLevels.levels[level].cage[index] = background[x, y].setBackground.layers;
                        }
                        else if (background[x, y].setBackground.background == 4)
                        {
                            bufLevels.levels[level].box[index] = background[x, y].setBackground.layers;
                        }
                        else if (background[x, y].setBackground.background == 5)
                        {
                            // Code 5 fills cake and code 6 fills stone, the reverse of their order
                            // in the arrays above.
                            bufLevels.levels[level].cake[index] = background[x, y].setBackground.layers;
                        }
                        else if (background[x, y].setBackground.background == 6)
                        {
                            bufLevels.levels[level].stone[index] = background[x, y].setBackground.layers;
                        }
                        else if (background[x, y].setBackground.background == 7)
                        {
                            bufLevels.levels[level].pot[index] = 1;
                        }
                        else if (background[x, y].setBackground.background == 8)
                        {
                            bufLevels.levels[level].carpet[index] = 1;
                        }
                        else if (background[x, y].setBackground.background == 9)
                        {
                            bufLevels.levels[level].spreader[index] = background[x, y].setBackground.layers;
                        }
                    
                        // Independent of the background: only foreground code 21 sets the tiles
                        // value to 1. Any other code leaves 0.
                        if(background[x, y].setForeground.foreground == 21)
                        {
                            bufLevels.levels[level].tiles[index] = 1;
                        }

                        index++;
                    }
                }

                index = 0;
                // Written straight into levels, not bufLevels. LoadData does not touch these
                // counts, so they survive the second pass.
                levels.levels[level].emptyRows = 0;
                // A row counts as empty only when every cell in it has background code 1, which
                // makes the whole row unplayable.
                for (int x = 0; x < background.GetLength(0); x++)
                {
                    index = 0;
                    for (int y = 0; y < background.GetLength(1); y++)
                    {
                        if(background[x, y].setBackground.background == 1)
                        {
                            index++;
                        }
                    }
                    if(index == background.GetLength(1))
                    {
                        levels.levels[level].emptyRows++;
                    }
                }

                levels.levels[level].emptyCols = 0;
                // Same test per column: every cell in the column must have background 1.
                for (int y = 0; y < background.GetLength(1); y++)
                {
                    index = 0;
                    for (int x = 0; x < background.GetLength(0); x++)
                    {
                        if(background[x, y].setBackground.background == 1)
                        {
                            index++;
                        }
                    }
                    if(index == background.GetLength(0))
                    {
                        levels.levels[level].emptyCols++;
                    }
                }

                bufLevels.levels[level].numberOfColors = levelsJson.levels[level].levelSettings.maxNrOfColors;


                // One Goal per condition across all triggers: triggers with 2 and 1 conditions
                // give 3 goals.
                index = 0;
                for (int x = 0; x < levelsJson.levels[level].levelSettings.triggers.Length; x++)
                {
                    index += levelsJson.levels[level].levelSettings.triggers[x].conditions.Length;
                }

                bufLevels.levels[level].goals = new Goal[index];

                index = 0;

                for (int x = 0; x < levelsJson.levels[level].levelSettings.triggers.Length; x++)
                {
                    for (int y = 0; y < levelsJson.levels[level].levelSettings.triggers[x].conditions.Length; y++)
                    {
                        // goalIndex[0] holds the condition type. goalIndex[1] holds the first
                        // element's color for type 0, or its background code for types 1 and 5,
                        // and stays 0 for other types.
                        bufLevels.levels[level].goals[index].goalIndex = new int[2];

                        bufLevels.levels[level].goals[index].goalIndex[0] = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].conditionType;

                        if(bufLevels.levels[level].goals[index].goalIndex[0] == 0)
                        {
                            // Types 0, 1 and 5 read elements[0], so their conditions need at least
                            // one element.
                            bufLevels.levels[level].goals[index].goalIndex[1] = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].elements[0].color;
                            bufLevels.levels[level].goals[index].goalValue = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].maxSetting;
                        }
                        else if(bufLevels.levels[level].goals[index].goalIndex[0] == 1 || bufLevels.levels[level].goals[index].goalIndex[0] == 5)
                        {
                            bufLevels.levels[level].goals[index].goalIndex[1] = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].elements[0].background;
                            bufLevels.levels[level].goals[index].goalValue = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].maxSetting;
                        }
                        else if(bufLevels.levels[level].goals[index].goalIndex[0] == 2 || bufLevels.levels[level].goals[index].goalIndex[0] == 3)
                        {
                            // Types 2 and 3 keep only the target value. Any other type also leaves
                            // goalValue at 0.
                            bufLevels.levels[level].goals[index].goalValue = levelsJson.levels[level].levelSettings.triggers[x].conditions[y].maxSetting;
                        }

                        index++;
                    }
                }
            }

            // Runs only after every level's flat arrays are filled.
            LoadData();
        }
    }

    void OnValidate()
    {
        LoadDataFromJson();
    }

    /// <summary>
    /// levelNum is 1-based: 1 returns the first element. 0, or a number past the count, returns a
    /// default Level whose arrays are null.
    /// </summary>
    public Level GetDataOfLevel(int levelNum)
    {
        if(levelNum < 1 || levelNum > levels.levels.Length)
        {
            return new Level();
        }

        return(levels.levels[levelNum-1]);
    }

    public Goal[] GetDataOfLevelGoals(int levelNum)
    {
        // Out of range gives an empty array instead of null, so callers can loop over it.
        if(levelNum < 1 || levelNum > levels.levels.Length)
        {
            return new Goal[0];
        }

        return(levels.levels[levelNum-1].goals);
    }

    public Goal[] GetDataOfCurrentLevelGoals()
    {
        // Same rule as GetDataOfLevelGoals, using the levelNumber field.
        if(levelNumber < 1 || levelNumber > levels.levels.Length)
        {
            return new Goal[0];
        }

        return(levels.levels[levelNumber-1].goals);
    }

    /// <summary>
    /// Same rule as GetDataOfLevel, using the levelNumber field.
    /// </summary>
    public Level GetDataOfCurrentLevel()
    {
        if(levelNumber < 1 || levelNumber > levels.levels.Length)
        {
            return new Level();
        }

        return(levels.levels[levelNumber-1]);
    }

    [System.Serializable]
    public struct BackGround
    {
        /// <summary>
        /// Value copied into the layer array chosen by background, except for codes 7 and 8, which
        /// store 1.
        /// </summary>
        public int layers;
        public int background;
    }

    /// <summary>
    /// Per-cell arrays here are flat with rows * cols entries in row-major order, top row first
    /// after the vertical flip.
    /// </summary>
    [System.Serializable]
    public struct BufLevel
    {
        public int levelNumber;
        public int rows;
        public int cols;
        public int[] playableTiles;
        public int[] tiles;
        public int[] slime;
        public int[] cage;
        public int[] box;
        public int[] stone;
        public int[] pot;
        public int[] cake;
        public int[] carpet;
        public int[] spreader;
        public Goal[] goals;
        public int numberOfColors;
    }

    [System.Serializable]
    public struct BufLevels
    {
        public BufLevel[] levels;
    }
    
    [System.Serializable]
    public struct Condition
    {
        public Element[] elements;
        public int maxSetting;
        public int conditionType;
    }

    [System.Serializable]
    public struct Element
    {
        public int layer;
        public int background;
        public int color;
        public int foreground;
    }

    [System.Serializable]
    public struct ForeGround {
        public int color;
        public int foreground;
    }

    [System.Serializable]
    public struct Goal
    {
        /// <summary>
        /// Two entries: the condition type, then a color or background code depending on that type.
        /// </summary>
        public int[] goalIndex;
        public int goalValue;
    }

    [System.Serializable]
    public struct Grid
    {
        /// <summary>
        /// One entry per cell, each carrying its own x and y.
        /// </summary>
        public StartingState[] startingState;
    }

    /// <summary>
    /// Grids are indexed [row, col], with row 0 holding the largest JSON y. emptyRows and emptyCols
    /// come from the first pass.
    /// </summary>
    [System.Serializable]
    public struct Level
    {
        public int levelNumber;
        public int rows;
        public int cols;
        public int[,] playableTiles;
        public int[,] tiles;
        public int[,] slime;
        public int[,] cage;
        public int[,] box;
        public int[,] stone;
        public int[,] pot;
        public int[,] cake;
        public int[,] carpet;
        public int[,] spreader;
        public Goal[] goals;
        public int numberOfColors;
        public int emptyCols;
        public int emptyRows;
    }

    [System.Serializable]
    public struct LevelJson
    {
        public Grid grid;
        public LevelSettings levelSettings;
        public int levelNumber;
    }

    [System.Serializable]
    public struct LevelSettings
    {
        public Trigger[] triggers;
        public int maxNrOfColors;
    }

    [System.Serializable]
    public struct Levels
    {
        public Level[] levels;
    }

    [System.Serializable]
    public struct LevelsJson
    {
        /// <summary>
        /// Top-level shape of the JSON text: an object with a levels array.
        /// </summary>
        public LevelJson[] levels;
    }

    [System.Serializable]
    public struct StartingState
    {
        /// <summary>
        /// Grid coordinates start at 0. The largest values set the level's size.
        /// </summary>
        public int x;
        public int y;
        public bool setExit;
        public BackGround setBackground;
        public ForeGround setForeground;
        public bool setSpawnPoint;
    }

    [System.Serializable]
    public struct Trigger
    {
        public Condition[] conditions;
    }
}
