/*
 * Shows one goal on the board. Type picks the icon sprite from the category and sub-index. Index
 * displays the remaining count and swaps the number for a check mark at zero or below. Each Index
 * change after the first briefly swaps the background sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
public class GoalData : MonoBehaviour
{
    [SerializeField] Image image;
    [SerializeField] TMP_Text indexText;
    [SerializeField] Sprite[] spritesJewels;
    [SerializeField] Sprite[] spritesType;
    [SerializeField] Sprite[] spritesTypeOthers;
    [SerializeField] GameObject checkObject;
    [SerializeField] Image bgImage;
    [SerializeField] Sprite[] bgSprites = new Sprite[2];
    int index;
    int[] type = new int[2];
    bool firstTime = true;
    public bool isCompleted = false;
    public int Index
    {
        get { return index; }
        set
        {
            if (value != index)
            {
                index = value;
                // The check's active state makes this run once; a later positive value updates the
                // text but leaves the check shown.
                if (index <= 0 && !checkObject.activeInHierarchy)
                {
                    indexText.text = "";
                    checkObject.SetActive(true);
                    StartCoroutine(BlinkBackground(true));
                }
                else if (index > 0)
                {
                    StartCoroutine(BlinkBackground());
                    indexText.text = index.ToString();
                }
            }
        }
    }
    public int[] Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
            // Categories 2-4 index spritesType by the category itself, 0 uses spritesJewels, and 1
            // and 5 use spritesTypeOthers by type[1]; unknown categories keep the sprite.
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
    IEnumerator BlinkBackground(bool longBlink = false)
    {
        // The first blink request, from the initial Index set by GoalSystem, only clears firstTime
        // so setup does not flash.
        if (!firstTime)
        {
            bgImage.sprite = bgSprites[1];
            if (longBlink)
                yield return new WaitForSeconds(1f);
            else
                yield return new WaitForSeconds(0.5f);
            bgImage.sprite = bgSprites[0];
        }
        else
            firstTime = false;
    }
}
