/*
 * One purchasable shop slot. SetItem with a position and type prices the item from the current
 * average coin value, labels it, enables the slot and saves it to SaveData. SetItem with a saved
 * Item restores the display instead. BuyItem deducts coins, plays coin sounds and shows the win
 * panel. Two seconds later it disables the slot, saves it and reloads all items.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    [System.Serializable]
    public struct Item
    {
        public int type;
        public int value;
        public bool hasMoney;
        public bool isEnabled;
        public int pos;
        public Sprite sprite;
        public string id;
        public override string ToString()
        {
            return string.Format("value: {0}, isEnabled: {1}, index: {2}, type: {3}", value, isEnabled, pos, type);
        }
    }

    /// <summary>
    /// The slot state that SaveData stores and later hands back to SetItem(Item).
    /// </summary>
    public Item item;
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private TMP_Text priceText;
    [SerializeField]
    private TMP_Text itemText;
    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private CanvasGroup cg;
    [SerializeField]
    private GameObject winPanel;
    [SerializeField]
    private AudioClip[] coinsClip;
    //установка предмета на позиции объекта
    public void SetItem(int pos, int type, int defaultValue, Sprite sprite)
    {
        item.type = type;
        item.pos = pos;
        item.sprite = sprite;
        itemImage.sprite = sprite;

        //расчет цены предмета (предполагалось сделать на позициях разную цену, но 125 символизирует оптимальную цену монеты)
        var meanValue = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetAvgCoinsValueForCurrnetMaxLevel(); 
        // For example, defaultValue 10 and mean 160 give 12.8, which rounds to 13. 13 / 5f = 2.6
        // rounds to 3, so the price is 15. This rounds to the nearest 5 instead of flooring.
        int value = Mathf.RoundToInt((defaultValue * meanValue) / 125f);
        if (value % 5 != 0)
            value = Mathf.RoundToInt(value / 5f) * 5;
        
        item.value = value;

        //локализация текста
        switch(type)
        {
            case 0:
                item.id = "BoostBombTitleKey";
                break;
            case 1:
                item.id = "BoostHammerTitleKey";
                break;
            case 2:
                item.id = "BoostSawTitleKey";
                break;
            case 3:
                item.id = "BoostSlingTitleKey";
                break;
            case 4:
                item.id = "BoostSpectrumTitleKey";
                break;
            case 5:
                item.id = "BoostWandTitleKey";
                break;
        }
        itemText.gameObject.GetComponent<GetLocation>().SetText(item.id, "", "");


        // Equal coins are enough to buy.
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= value)
            item.hasMoney = true;
        else
            item.hasMoney = false;

        if (item.hasMoney)
        {
            cg.alpha = 1.0f;
            buyButton.interactable = true;
        }
        else
        {
            cg.alpha = 0.5f;
            buyButton.interactable = false;
        }
        item.isEnabled = true;

        priceText.text = value.ToString();
        // Saving happens after every field is set, so the stored copy includes price, id and
        // isEnabled.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetItem(item);
    }

    //выставление предмета на позицию из структуры Item - item
    public void SetItem(Item item)
    {
        this.item = item;
        if (item.isEnabled)
        {
            if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= item.value)
                item.hasMoney = true;
            else
                item.hasMoney = false;

            if (item.hasMoney)
            {
                cg.alpha = 1.0f;
                buyButton.interactable = true;
            }
            else
            {
                cg.alpha = 0.5f;
                buyButton.interactable = false;
            }
            priceText.text = item.value.ToString();
            itemText.gameObject.GetComponent<GetLocation>().SetText(item.id, "", "");
            itemImage.sprite = item.sprite;
        }
        else
        {
            // A disabled slot is fully transparent and cannot be clicked.
            cg.alpha = 0.0f;
            buyButton.interactable = false;
        }
    }

    public void BuyItem()
    {
        StartCoroutine(PlayAudio());
        // No coin check happens here. The button is interactable only when hasMoney was true at
        // setup.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= item.value;
        StartCoroutine(DisableAfter(2f));
        winPanel.SetActive(true);
        // A shop purchase always grants an amount of 1.
        winPanel.GetComponent<WinPanelShop>().SetItem(item.sprite, item.type, 1);
    }

    // ожидание перед окончанием открытия
    IEnumerator DisableAfter(float time)
    {
        // isEnabled is cleared before the wait, so the later SetItem hides the slot and the saved
        // copy records it as disabled.
        item.isEnabled = false;
        yield return new WaitForSeconds(time);
        SetItem(item);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetItem(item);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadItems();
    }

    //вопсроизведение звуков во время звонкого падения монет
    private IEnumerator PlayAudio()
    {
        var audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        for (int i = 0; i < 5; i++)
        {
            // Integer Random.Range excludes its upper bound, so any clip in the array can play.
            // Five clips play 0.075 s apart.
            audio.PlayOneShot(coinsClip[Random.Range(0, coinsClip.Length)], audio.volume);
            yield return new WaitForSeconds(0.075f);
        }
    }
}
