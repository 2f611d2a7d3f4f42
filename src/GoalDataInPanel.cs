/*
 * Configures one goal icon on the end-of-level panel: state picks the completed or uncompleted
 * background and point sprites, and type selects the icon the same way the board's goal icons do.
 */
using UnityEngine;
using UnityEngine.UI;
public class GoalDataInPanel : MonoBehaviour
{
    [SerializeField] Sprite[] spritesType;
    [SerializeField] Sprite[] spritesJewels;
    [SerializeField] Sprite[] spritesTypeOthers;
    [SerializeField] Image image;
    [SerializeField] Image bgImage;
    [SerializeField] Image pointImage;
    [SerializeField] Sprite[] indexPointBgs = new Sprite[2];
    [SerializeField] Sprite[] bgSprites = new Sprite[2];
    public void SetGoal(bool state, int[] type)
    {
        // true selects index 0 of both sprite pairs and false index 1, so each array must hold two
        // entries.
        if (state)
        {
            bgImage.sprite = bgSprites[0];
            pointImage.sprite = indexPointBgs[0];
        }
        else
        {
            bgImage.sprite = bgSprites[1];
            pointImage.sprite = indexPointBgs[1];
        }
        // Unknown categories leave the prefab's sprite unchanged.
        switch (type[0])
        {
            case 0:
                image.sprite = spritesJewels[type[1]];
                break;
            case 2:
            case 3:
                image.sprite = spritesType[type[0]];
                break;
            case 1:
            case 5:
                image.sprite = spritesTypeOthers[type[1]];
                break;
            case 4:
                image.sprite = spritesType[type[0]];
                break;
            default:
                break;
        }

    }
}
