// The Wheel scene: the wheel (Rigidbody2D) with its eight prizes in sector order, the spin button
// (Spin, tag WheelTime) with its label, countdown and glow, the pointer, the reward panel, the coins
// counter and the exit button.
using UnityEngine;
using UnityEngine.UI;

public static class WheelScene
{
    // Prize i: booster type and count. The wheel pays prize z/45 for the angle z it turned counter-clockwise,
    // so prize i is laid clockwise from the pointer at the top, under it while z is 45i..45i+45.
    static readonly int[,] prizes = { { 0, 1 }, { 1, 2 }, { 2, 1 }, { 3, 3 }, { 4, 1 }, { 5, 2 }, { 1, 1 }, { 0, 2 } };

    public static void Build()
    {
        B.Transition();
        var canvas = B.Obj("Canvas").transform;
        B.Coins(canvas);
        var exit = B.SceneButton("Exit", canvas, "MainMenu");

        var boosters = B.Boosters();
        var sprites = B.BoosterSprites(boosters);
        var wheelGo = B.Obj("Wheel", canvas, typeof(Image), typeof(Rigidbody2D));
        var objects = new WheelObject[8];
        for (int i = 0; i < objects.Length; i++)
        {
            var go = B.Obj("Prize" + i, wheelGo.transform);
            go.transform.localRotation = Quaternion.Euler(0f, 0f, -(45f * i + 22.5f));
            var image = go.AddComponent<Image>();
            image.sprite = boosters[prizes[i, 0]];
            objects[i] = go.AddComponent<WheelObject>()
                .Set("sprites", sprites).Set("image", image)
                .Set("indexText", B.Text("Prize" + i + "Count", go.transform, prizes[i, 1] + "x"))
                .Set("type", prizes[i, 0]).Set("index", prizes[i, 1]);
        }

        var spinButton = B.Button("Spin", canvas);
        var win = B.RewardPanel<WinPanel>(canvas).Set("clipToPlay", B.Clip("wheelWin")).gameObject;
        win.SetActive(false);

        var wheel = wheelGo.AddComponent<Wheel>()
            .Set("spinButton", spinButton).Set("winObjects", objects).Set("winPanel", win).Set("exitButton", exit.gameObject);

        var pointerGo = B.Obj("Pointer", canvas, typeof(Image));
        pointerGo.transform.localPosition = new Vector3(0f, 600f, 0f); // over the wheel's top
        var col = pointerGo.AddComponent<BoxCollider2D>();
        col.enabled = false;
        var tick = pointerGo.AddComponent<AudioSource>();
        tick.clip = B.Clip("tick");
        var pointer = pointerGo.AddComponent<Pointer>()
            .Set("spinAudio", tick)
            .Set("col", col);

        var label = B.Text("SpinText", spinButton.transform);
        label.gameObject.AddComponent<GetLocation>();
        var timer = B.Obj("SpinTimer", spinButton.transform);
        var glow = B.Obj("SpinGlow", spinButton.transform, typeof(Image));
        spinButton.gameObject.tag = "WheelTime";
        var spin = spinButton.gameObject.AddComponent<Spin>()
            .Set("wheel", wheel).Set("text", label).Set("button", spinButton).Set("glow", glow)
            .Set("pointer", pointer).Set("timer", timer).Set("timerText", B.Text("SpinTimerText", timer.transform))
            .Set("buttonClick", B.Clip("click"));
        spinButton.OnClick(spin, "SpinWheel");
    }
}
