/*
 * Controls a bridge on the level map that blocks travel until the player reaches a required level.
 * Setting NeedToBeLevel writes the requirement on the bridge's button. It also picks the button
 * sprite by comparing the requirement with the player's current level, and chooses the bridge
 * animation from the save progress. UnlockBridge reacts to a button press: it either opens the
 * bridge and unlocks the first level past it, or sends the player to the Missions scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class RiverLogic : MonoBehaviour
{
    [SerializeField]
    private Animator bridgeAnimator;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TMPro.TMP_Text buttonText;

    /// <summary>
    /// Sprite 0 means the level requirement is met and sprite 1 means it is not. UnlockBridge uses
    /// the displayed sprite as its test.
    /// </summary>
    [SerializeField]
    private Sprite[] buttonSprites;

    [SerializeField]
    private int needToBeLevel;

    public MapInfo mapAfterBridge;
    /// <summary>
    /// The map level number that the bridge follows. It must be set before NeedToBeLevel, because
    /// the setter reads it.
    /// </summary>
    public int beforeLevel;

    public int NeedToBeLevel
    {
        get { return needToBeLevel; }
        set
        {
            needToBeLevel = value;
            buttonText.text = needToBeLevel.ToString();

            if (needToBeLevel <= GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetTierSystem().currentLevel)
            {
                button.gameObject.GetComponent<Image>().sprite = buttonSprites[0];
            }
            else
            {
                button.gameObject.GetComponent<Image>().sprite = buttonSprites[1];
            }

            // There are three states. If the bridge lies before the next bridge to unlock, it is
            // already open: the button is hidden and the open animation plays. If its level has
            // been unlocked, the button is hidden and the bridge stays idle. Otherwise the bridge
            // is invisible and the button stays visible.
            if (beforeLevel < GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().nextBridgeToUnlock)
            {
                button.gameObject.SetActive(false);
                bridgeAnimator.Play("BridgeAnim");
            }
            else if (beforeLevel <= GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel())
            {
                button.gameObject.SetActive(false);
                bridgeAnimator.Play("Idle");
            }
            else
            {
                bridgeAnimator.Play("IdleInvis");
            }
        }
    }

    public void UnlockBridge()
    {
        // Relies on the sprite chosen in the NeedToBeLevel setter rather than checking the level
        // again.
        if (button.gameObject.GetComponent<Image>().sprite == buttonSprites[0])
        {
            button.gameObject.SetActive(false);
            bridgeAnimator.Play("BridgeAnim");
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().UnlockNextLevel(beforeLevel, true);

            // UnlockNextLevel has just moved the last unlocked level forward. This loop marks the
            // matching level on the map past the bridge, and only the first match.
            for (int i = 0; i < mapAfterBridge.levelsInMap.Length; i++)
            {
                if (mapAfterBridge.levelsInMap[i].LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel())
                {
                    mapAfterBridge.levelsInMap[i].IsUnlocked = true;
                    break;
                }
            }
        }
        else
        {
            // If the level is too low, opens the Missions scene so the player can earn XP.
            GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("Missions", false);
        }
    }

    public void SetBridgeInvisible()
    {
        button.gameObject.SetActive(false);
    }
}
