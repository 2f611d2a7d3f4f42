// The level data and the strings the scenes are handed (data/levels.json, data/locales.json).
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void EveryLevelBuildsItsBoardWithAMovesGoal_AndEveryStringTheScriptsAskForHasAllSevenLanguages()
    {
        // The session first runs "wait 2" before SaveData and LevelDataJson are looked up.
        var s = new Session();
        s.Do("wait 2");
        var sd = s.Find<SaveData>();
        var data = s.Find<LevelDataJson>();
        Assert.Equal(21, data.levels.levels.Length);
        // Calls UnlockNextLevel 20 times, once for each level after the first.
        for (int i = 1; i < 21; i++) sd.UnlockNextLevel();
        for (int n = 1; n <= 21; n++)
        {
            sd.ChoosenLevel = data.levelNumber = n;                    // as the map's level button sets them
            Engine.LoadScene("Level");
            s.Do("wait 2");
            var level = data.GetDataOfLevel(n);
            var pieces = s.Find<GridControllerV2>().piecesGrid;
            Assert.Equal((level.rows, level.cols), (pieces.GetLength(0), pieces.GetLength(1)));
            // Every level must have a goal whose goalIndex[0] is 3, the goal this test's name
            // calls the moves goal.
            Assert.Contains(level.goals, g => g.goalIndex[0] == 3);
        }
        // Errors from any of the 21 loads fail the test here, after the loop, not at the level
        // that caused them.
        Assert.Empty(Engine.Errors);

        string[] ids = { "BoostBombDescKey", "BoostBombTitleKey", "BoostHammerDescKey", "BoostHammerTitleKey", "BoostSawDescKey",
            "BoostSawTitleKey", "BoostSlingDescKey", "BoostSlingTitleKey", "BoostSpectrumDescKey", "BoostSpectrumTitleKey",
            "BoostWandDescKey", "BoostWandTitleKey", "ExcellentKey", "GreatKey", "LevelKey", "MissionBlocksKey", "MissionBoxKey",
            "MissionCLearLvlKey", "MissionCarpetKey", "MissionClearStonesKey", "MissionCollectKey", "MissionDailyLogKey",
            "MissionDropperKey", "MissionLocksKey", "MissionMailKey", "MissionPieKey", "MissionSpreaderKey", "MovesKey",
            "NoMoreMovesKey", "NotificationKey", "NotificationTitleKey", "PerfectKey", "SpecialOfferForKey", "SpinKey",
            "TimeAttackKey", "TimeKey" };
        var loc = s.Find<Location>();
        for (int lang = 0; lang < 7; lang++)
        {
            loc.SetLanguage(lang);
            // Each id must give non-blank text in each of the seven languages; text of only spaces
            // counts as missing because of Trim.
            Assert.DoesNotContain(ids, id => loc.GetStringWithID(id).Trim() == "");
        }
        // Language 6, the last one set in the loop, must put its first argument, "20", into the
        // MissionCollectKey text.
        Assert.Contains("20", loc.GetStringWithID("MissionCollectKey", "20", "x"));
    }
}
