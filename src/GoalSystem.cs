/*
 * Runs a level's goals and end screens. Start reads the goal list from the Data object and sets
 * Moves, plus a timer in time attack. It then spawns one GoalData icon per jewel or tile goal,
 * each paired with a record holding its remaining count. The grid controller reports collected
 * jewels and destroyed tiles through the Substract and Count methods, which lower records, refresh
 * icons and tally mission counters. SetScreen opens the win, lose or extra-moves screen, and
 * SetMissions pushes the tallies into the save data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class GoalSystem : MonoBehaviour
{
    [Header("Parents Transforms")]
    public Transform goalsParent;
    [Header("Prefabs")]
    public GameObject goalPrefab;
    [Header("References")]
    [SerializeField] GridControllerV2 GCv2;
    [SerializeField] TMP_Text movesText;
    [SerializeField] LevelTimer levelTimer;
    [SerializeField] GameObject loseScreen;
    [SerializeField] GameObject winScreen;
    [SerializeField] GameObject moreMovesScreen;
    [Header("Goal Info")]
    [SerializeField] LevelDataJson.Goal[] goals;
    [SerializeField] List<JewelGoal> jewelGoals;
    [SerializeField] List<TileGoal> tileGoals;
    [SerializeField] int moves;
    [Header("Constants")]
    [SerializeField] int timeToMovesRatio = 4;
    [SerializeField] int multiplyRewardTimeAttack = 2;
    [Header("Audio")]
    [SerializeField] AudioClip[] finalPanelClips;
    [Header("For Missions")]
    public int[] collectedJewels = new int[8];
    public int[] normalDestroyedTiles = new int[5];
    public int[] bgDestroyedTiles = new int[2];
    public int[] fgDestroyedTiles = new int[1];
    [Header("Others")]
    bool movesAdded;
    /// <summary>
    /// Set by the first SetScreen call so later calls return early, and cleared only when extra
    /// moves are offered.
    /// </summary>
    bool windowOpened;
    public int Moves
    {
        get { return moves; }
        set
        {
            // Every assignment refreshes the label; in time attack, reaching zero asks the grid to
            // check the goals.
            moves = value;
            movesText.text = moves.ToString();
            if (moves == 0 && GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().playingTimeAttack)
            {
                GCv2.LookForGoalsStarter();
            }
        }
    }
    private void Start()
    {
        var sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // Time attack loads the goals of sd.timeAttacklevel and marks extra moves as already used.
        if (!sd.playingTimeAttack)
            goals = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevelGoals();
        else
        {
            goals = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfLevelGoals(sd.timeAttacklevel);
            movesAdded = true;
        }
        Moves = GetMoves();
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().playingTimeAttack)
        {
            // E.g. 20 moves with a ratio of 4 start the timer at 80 seconds.
            levelTimer.StartingSeconds(Moves * timeToMovesRatio);
        }
        GetGoals();
    }
    public int GetMoves()
    {
        foreach (var goal in goals)
        {
            if (goal.goalIndex[0] == 3)
            {
                return goal.goalValue;
            }
        }
        return -1;
    }
    void GetGoals()
    {
        int goalNum = 0;
        for (int i = 0; i < goals.Length; i++)
        {
            // Only categories 0-2 and 5 get icons; goalNum counts spawned icons only, so names run
            // goal_0, goal_1 and so on without gaps.
            if (goals[i].goalIndex[0] < 3 || goals[i].goalIndex[0] == 5)
            {
                var obj = Instantiate(goalPrefab, Vector3.zero, Quaternion.identity, goalsParent);
                obj.name = "goal_" + goalNum.ToString();
                obj.transform.SetParent(goalsParent);
                GoalData goalScript = obj.GetComponent<GoalData>();
                // Carpet goals and sub-index 6 or 9 tile goals start from the grid's live count
                // rather than goalValue, matching how SubstractTileGoalByColor re-reads the grid.
                if (goals[i].goalIndex[0] == 5)
                {
                    goalScript.Index = GCv2.GetNumberOfCarpetGoal();
                }
                else if (goals[i].goalIndex[0] == 1)
                {
                    if (goals[i].goalIndex[1] == 6)
                    {
                        goalScript.Index = GCv2.GetNumberOfStoneTiles();
                    }
                    else if (goals[i].goalIndex[1] == 9)
                    {
                        goalScript.Index = GCv2.GetNumberOfSpreaderTiles();
                    }
                    else
                    {
                        goalScript.Index = goals[i].goalValue;
                    }
                }
                else
                {
                    goalScript.Index = goals[i].goalValue;
                }
                goalScript.Type = goals[i].goalIndex;
                // Categories 1 and 5 become tile records keyed by sub-index; 0 and 2 become jewel
                // records with the sub-index as colour.
                if (goals[i].goalIndex[0] == 1 || goals[i].goalIndex[0] == 5)
                {
                    TileGoal t = new TileGoal();
                    t.type = goalScript.Type[1];
                    t.index = goalScript.Index;
                    t.goalScript = goalScript;
                    tileGoals.Add(t);
                }
                else
                {
                    JewelGoal t = new JewelGoal();
                    t.color = goalScript.Type[1];
                    t.index = goalScript.Index;
                    t.goalScript = goalScript;
                    jewelGoals.Add(t);
                }
                goalNum++;
            }
        }
        // goals.Length includes the moves entry and other non-icon goals, so e.g. three icons plus
        // moves count as four and get the top-aligned 0.6 scale.
        if (goals.Length < 4)
        {
            goalsParent.GetComponent<GridLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            goalsParent.localScale = new Vector3(0.7f, 0.7f, 1);
        }
        else
        {
            goalsParent.GetComponent<GridLayoutGroup>().childAlignment = TextAnchor.UpperCenter;
            goalsParent.localScale = new Vector3(0.6f, 0.6f, 1);
        }
    }
    [System.Serializable]
    public class JewelGoal
    {
        public int color;
        public int index;
        public GoalData goalScript;
    }
    [System.Serializable]
    public class TileGoal
    {
        public int type;
        public int index;
        public GoalData goalScript;
    }
    public void SubstractJewelGoalByColor(int color)
    {
        // Colour 21 folds into slot 0, so it increments collectedJewels[0] and lowers any colour-0
        // goal. Every matching goal drops, clamped at zero.
        if (color == 0) return;
        if (color == 21) color = 0;

        collectedJewels[color]++;
        for (int i = 0; i < jewelGoals.Count; i++)
        {
            if (jewelGoals[i].color == color)
            {
                jewelGoals[i].index--;
                if (jewelGoals[i].index < 0)
                    jewelGoals[i].index = 0;
                jewelGoals[i].goalScript.Index = jewelGoals[i].index;
            }
        }
    }
    public int GetJewelGoalByColor(int color)
    {
        if (color == 21) color = 0;
        for (int i = 0; i < jewelGoals.Count; i++)
        {
            if (jewelGoals[i].color == color)
            {
                return jewelGoals[i].index;
            }
        }
        return -1;
    }
    public void CountSpecialTileForMission(int type)
    {
        // Maps grid tile kinds to tally slots, e.g. kind 6 increments normalDestroyedTiles[1];
        // unknown kinds are ignored.
        switch (type)
        {
            case 2:
                bgDestroyedTiles[0]++;
                break;
            case 3:
                normalDestroyedTiles[0]++;
                break;
            case 4:
                fgDestroyedTiles[0]++;
                break;
            case 5:
                normalDestroyedTiles[2]++;
                break;
            case 6:
                normalDestroyedTiles[1]++;
                break;
            case 7:
                normalDestroyedTiles[4]++;
                break;
            case 8:
                bgDestroyedTiles[1]++;
                break;
            case 9:
                normalDestroyedTiles[3]++;
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Kinds 6, 8 and 9 re-read the remaining count from the grid instead of decrementing, so the
    /// value follows the board; other kinds drop by one, clamped at zero.
    /// </summary>
    public void SubstractTileGoalByColor(int type)
    {
        for (int i = 0; i < tileGoals.Count; i++)
        {
            if (tileGoals[i].type == type)
            {
                if (type == 6)
                {
                    tileGoals[i].index = GCv2.GetNumberOfStoneTiles();
                }
                else if (type == 8)
                {
                    tileGoals[i].index = GCv2.GetNumberOfCarpetGoal();
                }
                else if (type == 9)
                {
                    tileGoals[i].index = GCv2.GetNumberOfSpreaderTiles();
                    GCv2.wasSpreaderDestroyed = true;
                }
                else
                {
                    tileGoals[i].index--;
                    if (tileGoals[i].index < 0)
                        tileGoals[i].index = 0;
                }
                tileGoals[i].goalScript.Index = tileGoals[i].index;
            }
        }
    }
    /// <summary>
    /// Re-reads the first kind-9 goal's count from the grid and shows it; any later kind-9 goal is
    /// left unchanged.
    /// </summary>
    public void AddSpreaderGoal()
    {
        for (int i = 0; i < tileGoals.Count; i++)
        {
            if (tileGoals[i].type == 9)
            {
                tileGoals[i].index = GCv2.GetNumberOfSpreaderTiles();
                tileGoals[i].goalScript.Index = tileGoals[i].index;
                break;
            }
        }
    }
    public bool AreGoalsCompleted()
    {
        // Starts from all goals and subtracts each finished one, so true means none remain; with
        // no goals at all it also returns true.
        int count = jewelGoals.Count + tileGoals.Count;
        for (int i = 0; i < jewelGoals.Count; i++)
        {
            if (jewelGoals[i].index <= 0)
            {
                count -= 1;
            }
        }
        for (int i = 0; i < tileGoals.Count; i++)
        {
            if (tileGoals[i].index <= 0)
            {
                count -= 1;
            }
        }
        if (count == 0) return true;

        return false;
    }
    public bool AreNoMoreMoves()
    {
        // Only exactly zero counts, so the -1 from a level without a moves goal never reads as out
        // of moves.
        if (Moves != 0) return false;
        else return true;
    }

    public void SetScreen(bool isWin, bool wait = true, bool openSmooth = true)
    {
        // Only the first call proceeds until the coroutine clears windowOpened on the extra-moves
        // path.
        if (windowOpened) return;
        windowOpened = true;
        StartCoroutine(SetScreenAfter(isWin, wait, openSmooth));
    }
    IEnumerator SetScreenAfter(bool isWin, bool wait, bool openSmooth)
    {
        if (!isWin)
        {
            // The sad animation starts before the wait, so it plays during it.
            GCv2.ShowSadAnim();
        }
        if (wait)
        {
            yield return new WaitUntil(() => GCv2.GetNumberOfMovingJewels() == 0);
            yield return new WaitForSeconds(1f);
        }
        var sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        int coinsValue = sd.coins.currentLevelPrize;
        if (sd.playingTimeAttack)
            coinsValue *= multiplyRewardTimeAttack;

        if (isWin)
        {
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoseStreak = 0;
            GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Pause();
            var aud = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            aud.PlayOneShot(finalPanelClips[0], aud.volume);
            winScreen.SetActive(true);
            // Keeps the highest level beaten, so replaying an earlier level leaves the record
            // unchanged.
            if (sd.lastSuccesLevel < GCv2.levelData.levelNumber)
            {
                sd.lastSuccesLevel = GCv2.levelData.levelNumber;
            }
            sd.UnlockNextLevelByLevel(GCv2.levelData.levelNumber + 1);
            winScreen.GetComponent<FinalPanel>().SetValues(coinsValue, GCv2.levelData.levelNumber);
            SetMissions(isWin);
        }
        else if (movesAdded||sd.coins.Value * 0.45 < 150)
        {
            // A loss reaches this screen when extra moves were already offered or when 45% of the
            // coin balance is below 150, i.e. a balance under about 333; otherwise the extra-moves
            // screen opens. The prize is then scaled by mainValueReducerOnLose.
            coinsValue = Mathf.RoundToInt(coinsValue * sd.coins.mainValueReducerOnLose);
            loseScreen.GetComponent<FinalPanel>().RemoveGoals();
            for (int i = 0; i < jewelGoals.Count; i++)
            {
                // A goal shows as done only at exactly zero remaining.
                loseScreen.GetComponent<FinalPanel>().SetGoal(jewelGoals[i].index == 0 ? true : false, jewelGoals[i].goalScript.Type);
            }
            for (int i = 0; i < tileGoals.Count; i++)
            {
                loseScreen.GetComponent<FinalPanel>().SetGoal(tileGoals[i].index == 0 ? true : false, tileGoals[i].goalScript.Type);
            }
            GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Pause();
            var aud = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            aud.PlayOneShot(finalPanelClips[1], aud.volume);
            loseScreen.SetActive(true);
            // Set after SetActive, so OnEnable has already run, but Update reads the value from
            // the next frame on.
            loseScreen.GetComponent<FinalPanel>().openSmooth = openSmooth;
            loseScreen.GetComponent<FinalPanel>().SetValues(coinsValue, GCv2.levelData.levelNumber);
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoseStreak += 1;
            SetMissions(isWin);
        }
        else
        {
            // Clearing windowOpened lets a later SetScreen open a screen again, and movesAdded
            // makes the next loss go to the lose screen.
            windowOpened = false;
            movesAdded = true;
            moreMovesScreen.SetActive(true);
        }
    }
    public void AddMoves()
    {
        // Sets rather than adds: the count becomes exactly 5, and the grid's isEnd flag is
        // cleared.
        Moves = 5;
        GCv2.isEnd = false;
        GCv2.ShowWowAnimation();
    }
    void SetMissions(bool win)
    {
        // Mission targets are pushed on both outcomes; the win-only target and the
        // collectedJewels[0] count use fixed ids.
        var sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        SetCollectedJewelsToMission(sd);
        // ReachALevelTopWithoutBonus
        if (win)
            sd.SetMissionTarget(2, 8, 1);
        //Mine
        sd.SetMissionTarget(4, 10, collectedJewels[0]);
        SetDestroyedTilesToMission(sd);
    }
    void SetCollectedJewelsToMission(SaveData sd)
    {
        // Starts at 1 because slot 0 is reported separately to mission 4.
        for (int i = 1; i < collectedJewels.Length; i++)
        {
            //CollectOnManyJewelTypes
            sd.SetMissionTarget(1, i, collectedJewels[i]);
        }
    }
    /// <summary>
    /// Each tally slot goes to one fixed target id, using the same slots CountSpecialTileForMission
    /// fills.
    /// </summary>
    void SetDestroyedTilesToMission(SaveData sd)
    {
        //DestroyFlowers
        sd.SetMissionTarget(5, 16, bgDestroyedTiles[0]);
        //DestroyPresents
        sd.SetMissionTarget(5, 11, normalDestroyedTiles[0]);
        //DestroyBricks
        sd.SetMissionTarget(5, 18, fgDestroyedTiles[0]);
        //DestroyVases
        sd.SetMissionTarget(5, 13, normalDestroyedTiles[2]);
        //DestroyCocoons
        sd.SetMissionTarget(5, 12, normalDestroyedTiles[1]);
        //DestroyWebs
        sd.SetMissionTarget(5, 15, normalDestroyedTiles[4]);
        //DestroyCarpets
        sd.SetMissionTarget(5, 17, bgDestroyedTiles[1]);
        //DestroyFrogs
        sd.SetMissionTarget(5, 14, normalDestroyedTiles[3]);
    }
}
