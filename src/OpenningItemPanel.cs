using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the booster shop slots with distinct random item types taken from the chest panel's prize
/// list.
/// </summary>
public class OpenningItemPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject winPanel;
    [SerializeField]
    private OpenningChestPanel.Prize prizeItem;
    //слылка на компонент, который отвечает за расчет выигрышей
    [SerializeField]
    private OpenningChestPanel ochp;
    //массив объектов, которые представляет собой позиция объекта, который можно будет купить
    [SerializeField]
    private ShopItem[] sis;
    //список, в котором хранятся индексы выпавших позиций (чтоб не было одинаковых предметов для покупки)
    private List<int> types = new List<int>();

    public void SetItemsAndValues()
    {
        //получаем выигранный приз
        prizeItem = ochp.GetPrizes();
        types.Clear();
        int i = 0;
        foreach (var item in sis)
        {
            int type = 0;
            // Needs at least as many item types as slots. Otherwise this loop never ends.
            do
            {
                //выбираем случайный предмет на позиции объекта
                type = Random.Range(0, prizeItem.itemsToWin.Length);
            } while (types.Contains(type));
            types.Add(type); //добавляем его в список, чтоб больше данный тип выбран не был
            item.SetItem(i, type, prizeItem.itemsToWin[type].defaultValue, prizeItem.itemsToWin[type].sprite); //устанавливаем тип предмета и его количество
            i++;
        }
    }

    //открытие окна с полученным объектом
    public void OpenWinPanel(int type)
    {
        prizeItem.type = type;
        // A purchase from the shop always gives exactly one item.
        prizeItem.index = 1;
        winPanel.SetActive(true);
        winPanel.GetComponent<WinPanelShop>().SetItem(prizeItem.itemsToWin[prizeItem.type].sprite, prizeItem.type, prizeItem.index);
    }
}
