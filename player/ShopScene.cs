// The Shop scene: a root tagged Respawn holding the booster tab (Items) and the chest tab (Chests),
// the chest opening panel, the reward panel, the shopkeeper, the offer timer (tag Time) and the
// sparkles beside the chests.
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static class ShopScene
{
    // Booster types 0..5 (bomb, hammer, saw, sling, spectrum, wand): their worth at 125 coins a level.
    static readonly int[] defaultValues = { 150, 100, 125, 125, 200, 175 };

    public static void Build()
    {
        B.Transition();
        var root = B.Obj("Shop").transform;
        root.gameObject.tag = "Respawn";
        B.Coins(root);
        // The back button goes straight under the root.
        B.SceneButton("Back", root, "MainMenu");

        var keeperGo = B.Obj("Shopkeeper", root);
        var spine = keeperGo.AddComponent<SkeletonAnimation>();
        // The keeper gets three idle animations (idle0 to idle2) and two wow animations (wow0 and
        // wow1). The reward panel holds the keeper as its skeleton.
        var keeper = keeperGo.AddComponent<Skeleton>()
            .Set("skeletonAnimation", spine)
            .Set("skeletonAnimationIdle", Anims("idle", 3))
            .Set("skeletonAnimationWow", Anims("wow", 2));

        // The prize loop below reads boosters[0] to boosters[5], so this set must hold at least
        // six pictures.
        var boosters = B.Boosters();
        var items = B.Obj("Items", root);
        items.tag = "Items";
        var chests = B.Obj("Chests", root);
        chests.tag = "Chests";

        // The reward panel is made before the opening panel and the booster slots, because both
        // point to it as winPanel. It is hidden only after its fields are set.
        var win = B.RewardPanel<WinPanelShop>(root).gameObject;
        var opening = B.Cover(B.Obj("OpenChestPanel", root, typeof(CanvasGroup)));
        win.GetComponent<WinPanelShop>()
            .Set("openChest", opening)
            .Set("skeleton", keeper);
        win.SetActive(false);

        // The flash starts at alpha 0. Player.Visible treats it, and anything under it, as not
        // shown until its alpha rises.
        var flash = B.Obj("OpenChestFlash", opening.transform, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        flash.alpha = 0f;
        var prizes = new OpenningChestPanel.Item[6];
        // Prize t pairs defaultValues[t] with booster picture t. For example, t = 4 gives the
        // spectrum at 200.
        for (int t = 0; t < prizes.Length; t++) prizes[t] = new OpenningChestPanel.Item { defaultValue = defaultValues[t], sprite = boosters[t] };
        var panel = opening.AddComponent<OpenningChestPanel>()
            .Set("bg", B.Add<Image>("OpenChestBackground", opening.transform))
            .Set("chest", B.Add<Image>("OpenChestImage", opening.transform))
            .Set("cg", opening.GetComponent<CanvasGroup>())
            .Set("effect", flash)
            .Set("openClip", B.Clip("chestOpen")).Set("pulseClip", B.Clip("chestPulse"))
            .Set("bgOpened", B.Sprite("chestBackgroundOpened"))
            .Set("chestOpened", B.Sprite("chestOpened")).Set("chestClosed", B.Sprite("chestClosed"))
            .Set("winPanel", win)
            .Set("prizeItem", new OpenningChestPanel.Prize { itemsToWin = prizes });
        // The opening panel starts inactive, after all its fields are set.
        opening.SetActive(false);

        // Three booster slots, Item0 to Item2. Each has a buy button that calls BuyItem, a price
        // text under the button and a name text with GetLocation.
        var slots = new ShopItem[3];
        for (int i = 0; i < slots.Length; i++)
        {
            var go = B.Obj("Item" + i, items.transform, typeof(CanvasGroup));
            var name = B.Text("Item" + i + "Name", go.transform);
            name.gameObject.AddComponent<GetLocation>();
            var buy = B.Button("BuyItem" + i, go.transform);
            slots[i] = go.AddComponent<ShopItem>()
                .Set("itemImage", B.Add<Image>("Item" + i + "Image", go.transform))
                .Set("priceText", B.Text("Item" + i + "Price", buy.transform))
                .Set("itemText", name)
                .Set("buyButton", buy)
                .Set("cg", go.GetComponent<CanvasGroup>())
                .Set("winPanel", win)
                .Set("coinsClip", B.Clips("coins", 3));
            buy.OnClick(slots[i], "BuyItem");
        }
        // OpenningItemPanel sits on the Items tab. It is set after the loop so that sis holds all
        // three slots.
        items.AddComponent<OpenningItemPanel>().Set("winPanel", win).Set("ochp", panel).Set("sis", slots);

        float[] percentage = { 0.1f, 0.2f, 0.3f, 0.45f, 0.6f };
        // Five chests, Chest0 to Chest4. Each is given the same percentage array and the same
        // opening panel.
        for (int i = 0; i < 5; i++)
        {
            var go = B.Obj("Chest" + i, chests.transform, typeof(CanvasGroup));
            var buy = B.Button("BuyChest" + i, go.transform);
            var chest = go.AddComponent<ShopChest>()
                .Set("glowImage", B.Add<Image>("Chest" + i + "Glow", go.transform))
                .Set("chestImage", B.Add<Image>("Chest" + i + "Image", go.transform))
                .Set("priceText", B.Text("Chest" + i + "Price", buy.transform))
                .Set("buyButton", buy)
                .Set("cg", go.GetComponent<CanvasGroup>())
                .Set("openChestPanel", opening)
                .Set("percentage", percentage);
            // The opening's rising pulse: nothing in the scripts starts it, the button does once the panel is on.
            buy.OnClick(chest, "OpenChest").OnClick(panel, "StartCoroutine", "PlayPulseSound");
            // A sparkle drifting up beside the chest; endPosition as the editor's OnValidate stored it.
            var sparkle = B.Obj("Chest" + i + "Sparkle", go.transform, typeof(Image));
            // The offset is set before position is read, so start is the sparkle's world position
            // 60 units to the right of the chest.
            sparkle.transform.localPosition = new Vector3(60f, 0f, 0f);
            Vector3 start = sparkle.transform.position;
            // endPosition is 5 units above start in world space. For example, a start of (x, y, z)
            // ends at (x, y + 5, z).
            sparkle.AddComponent<EffectNearChest>()
                .Set("startPosition", start).Set("endPosition", start + new Vector3(0f, 5f, 0f))
                .Set("direction", EffectNearChest.Direction.Up).Set("hasToOpen", true);
        }

        var timer = B.Obj("Timer", root);
        timer.tag = "Time";
        var timerText = B.Text("TimerText", timer.transform);
        timerText.gameObject.AddComponent<GetLocation>();
        var slider = B.Slider("TimerFill", timer.transform, 1f);
        // A non-interactable slider is skipped by Player.Slide, which only finds interactable
        // sliders. The fill can only be shown, never set by a command.
        slider.interactable = false;
        // The Timer is not a button here. Its OpenScene sits on the same Timer object and carries
        // the click clip.
        timer.AddComponent<Timer>()
            .Set("text", timerText)
            .Set("isButton", false)
            .Set("slider", slider)
            .Set("os", timer.AddComponent<OpenScene>().Set("buttonClick", B.Clip("click")));

        // Shop is added last, on the root, once both tabs are built.
        root.gameObject.AddComponent<Shop>().Set("bonusItems", items).Set("chestItems", chests);
    }

    /// <summary>The booster pictures, types 0..5; the Wheel scene shows them too.</summary>

    static AnimationReferenceAsset[] Anims(string name, int n)
    {
        // Builds n assets named name plus index. For example, Anims("wow", 2) gives wow0 and wow1.
        var a = new AnimationReferenceAsset[n];
        for (int i = 0; i < n; i++) a[i] = new AnimationReferenceAsset(name + i);
        return a;
    }
}
