using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One chest slot in the shop. Its price is a share of the player's current coins, with a minimum
/// price, and its state is saved through SaveData.
/// </summary>
public class ShopChest : MonoBehaviour
{
    [System.Serializable]
    public struct Chest
    {
        public int value;
        public bool hasMoney;
        public bool isEnabled;
        public int pos;
        public override string ToString()
        {
            return string.Format("value: {0}, isEnabled: {1}, index: {2}", value, isEnabled, pos);
        }
    }

    public Chest chest;
    [SerializeField]
    private Image glowImage;
    [SerializeField]
    private Image chestImage;
    [SerializeField]
    private TMP_Text priceText;
    [SerializeField]
    private Button buyButton;
    [SerializeField]
    private CanvasGroup cg;
    //минимальная цена сундука
    [SerializeField]
    private int minimumChestPrice = 200;
    //ссылка на панель, в которой происходит открытие сундука
    [SerializeField]
    private GameObject openChestPanel;
    [SerializeField]
    private float[] percentage;
    
    //функция, которая устанавливает позицию сундука (их всего 5), и цену
    public void SetChest(int pos)
    {
        chest.pos = pos;
        
        int value = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value;
        //получаем цену сундука относительно записанного процента + вычисляем такую цену, так как все сундуки зависят от предыдущего
        value = (int)(value * percentage[pos]);
        //если цена меньше минимальной - предыдущие сундуки для такой ситуации не годились
        if (value < minimumChestPrice)
        {
            //для первого имеем константную переменную для минимальной цены
            if (pos == 0)
            {
                value = minimumChestPrice;
            }
            else //для остальных вычисляем по формуле
            {
                // Keeps the raised minimum prices in order by position. For example min 200 with
                // percentage[0] 0.5 and percentage[pos] 0.8 gives 280.
                value = (int)(minimumChestPrice + (minimumChestPrice - minimumChestPrice * percentage[0]) * percentage[pos]);
            }
        }
        //округляем для удобства
        if (value % 5 != 0)
            value = Mathf.RoundToInt(value / 5f) * 5;
        
        chest.value = value; //устанавливаем цену сундука

        //если монет больше для его покупке - он становится активным для нажатия
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= value)
            chest.hasMoney = true;
        else
            chest.hasMoney = false;

        if (chest.hasMoney)
        {
            cg.alpha = 1.0f;
            buyButton.interactable = true;
        }
        else
        {
            cg.alpha = 0.5f;
            buyButton.interactable = false;
        }
        chest.isEnabled = true;

        priceText.text = value.ToString();
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetChest(chest); //запись данных о сундуке
    }

    //загрузка настроек сундука из созданной структуры Chest (параметр chest)
    public void SetChest(Chest chest)
    {
        // The checks below write to the parameter, not this.chest, so the stored hasMoney keeps
        // whatever value it was saved with.
        this.chest = chest;
        if (chest.isEnabled)
        {
            if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= chest.value)
                chest.hasMoney = true;
            else
                chest.hasMoney = false;

            if (chest.hasMoney)
            {
                cg.alpha = 1.0f;
                buyButton.interactable = true;
            }
            else
            {
                cg.alpha = 0.5f;
                buyButton.interactable = false;
            }
            priceText.text = chest.value.ToString();
        }
        else
        {
            cg.alpha = 0.0f;
            buyButton.interactable = false;
        }
    }

    //открытие сундука - списание монет и открытие панели открытия сундука
    public void OpenChest()
    {
        // Coins are deducted without checking here, so only the disabled button stops a purchase
        // the player can't afford.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= chest.value;
        StartCoroutine(DisableAfter(4f));
        openChestPanel.SetActive(true);
        // The price is set after SetActive, which is before the coroutine in that panel reads it.
        openChestPanel.GetComponent<OpenningChestPanel>().chestPrice = chest.value;
    }

    //ожидание перед катуркой магазина
    IEnumerator DisableAfter(float time)
    {
        // The slot is marked bought right away. After the delay it is hidden, saved and every
        // chest is reloaded.
        chest.isEnabled = false;
        yield return new WaitForSeconds(time);
        SetChest(chest);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetChest(chest);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadChests();
    }
}
