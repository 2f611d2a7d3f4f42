// The Missions scene: four mission slots under Missions (tag Missions), the rank bar as on the menu,
// the coins counter and the way back to the menu.
using UnityEngine;
using UnityEngine.UI;

public static class MissionsScene
{
    /// <summary>
    /// Builds one MissionData from three arrays matched by position, so entry i of target goes with
    /// entry i of coinsRewart and xpRewart. For example, the first collect entry pairs 20 with 30
    /// coins and 10 XP. Each call here passes three arrays of equal length.
    /// </summary>
    static Missions.MissionData Data(int[] target, int[] coins, int[] xp) =>
        new Missions.MissionData { target = target, coinsRewart = coins, xpRewart = xp };

    public static void Build()
    {
        B.Transition();
        var canvas = B.Obj("Canvas").transform;
        B.Coins(canvas);
        MainMenuScene.RankBar(canvas);
        B.SceneButton("Back", canvas, "MainMenu");

        // The coin prefab gets an Image and a CoinObject. Every slot receives it as coinPrefab,
        // with coinValue 10.
        var coin = Engine.Prefab("Coin");
        coin.AddComponent<Image>();
        coin.AddComponent<CoinObject>();
        var xp = Engine.Prefab("XP");
        // The XP prefab's text field is a text child of the prefab itself, so the text travels
        // with the prefab.
        xp.AddComponent<XPObject>().Set("text", B.Text("XPValue", xp.transform));

        var parent = B.Obj("Missions", canvas);
        parent.tag = "Missions";
        var missions = parent.AddComponent<Missions>();
        // One set of destroy values, with targets 5, 10 and 15, serves all eight destroy kinds set
        // below.
        var destroy = Data(new[] { 5, 10, 15 }, new[] { 40, 60, 80 }, new[] { 15, 20, 25 });
        // The daily entry has a single entry: target 1, 50 coins and 10 XP.
        missions.Set("sprts", B.Sprites("mission", 18))
            .Set("collectMissionData", Data(new[] { 20, 30, 40 }, new[] { 30, 45, 60 }, new[] { 10, 15, 20 }))
            .Set("catchMissionData", Data(new[] { 3, 5, 8 }, new[] { 40, 60, 90 }, new[] { 15, 20, 30 }))
            .Set("clearMissionData", Data(new[] { 1, 2, 3 }, new[] { 40, 70, 100 }, new[] { 15, 25, 35 }))
            .Set("destroyBoxMissionData", destroy).Set("destroyStoneMissionData", destroy)
            .Set("destroyCakeMissionData", destroy).Set("destroySpreaderMissionData", destroy)
            .Set("destroyPotMissionData", destroy).Set("destroySlimeMissionData", destroy)
            .Set("destroyCarpetMissionData", destroy).Set("destroyCageMissionData", destroy)
            .Set("dailyMissionData", Data(new[] { 1 }, new[] { 50 }, new[] { 10 }));

        // Indexed by Mission.SubTypeOfMission: the colours RED..PURPLE at 1..7.
        string[] jewelIds = { "", "RedKey", "OrangeKey", "WhiteKey", "YellowKey", "GreenKey", "BlueKey", "PurpleKey" };
        // Four slots, Mission0 to Mission3. Each is wired with the same fields and the same
        // prefabs; only the names differ.
        var slots = new Mission[4];
        for (int i = 0; i < slots.Length; i++)
        {
            string n = "Mission" + i;
            // The CanvasGroup is added here so the slot's cg can be read from this same object
            // below.
            var go = B.Obj(n, parent.transform, typeof(CanvasGroup));
            var name = B.Text(n + "Name", go.transform);
            name.gameObject.AddComponent<GetLocation>();
            // The coins and XP texts are children of the reward button, not of the slot.
            var reward = B.Button("Reward" + i, go.transform);
            slots[i] = go.AddComponent<Mission>()
                .Set("missionsParent", missions)
                .Set("missionName", name)
                .Set("targetText", B.Text(n + "Progress", go.transform))
                .Set("targetImage", B.Add<Image>(n + "Fill", go.transform))
                .Set("missionImage", B.Add<Image>(n + "Image", go.transform))
                .Set("coinsText", B.Text(n + "Coins", reward.transform))
                .Set("xpText", B.Text(n + "XP", reward.transform))
                .Set("rewardButton", reward)
                .Set("cg", go.GetComponent<CanvasGroup>())
                .Set("jewelIds", jewelIds)
                .Set("coinPrefab", coin).Set("coinValue", 10)
                .Set("xpPrefab", xp).Set("xpValue", 5);
            // Both handlers go on the same button, TakeReward registered before AddXP.
            reward.OnClick(slots[i], "TakeReward").OnClick(slots[i], "AddXP");
        }
        // The array is handed over only after the loop, once all four slots exist.
        missions.Set("missions", new Missions.MissionArray { missions = slots });
    }
}
