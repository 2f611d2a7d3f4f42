/*
 * On Awake shows either the bonus items or the chests, depending on whether the saved shop state
 * is 0. The visible set is then filled from saved data if any exists. Otherwise it is generated
 * fresh, with chests numbered by child order and items filled by OpenningItemPanel.
 */
using UnityEngine;

public class Shop : MonoBehaviour
{
    [SerializeField]
    private GameObject bonusItems;
    [SerializeField]
    private GameObject chestItems;

    private void Awake()
    {
        if(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetShopState() == 0)
        {
            bonusItems.SetActive(true);
            chestItems.SetActive(false);
        }
        else
        {
            chestItems.SetActive(true);
            bonusItems.SetActive(false);
        }

        // activeInHierarchy also depends on parent objects. If a parent is inactive, neither
        // branch fills anything.
        if (chestItems.activeInHierarchy)
        {
            if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChests().Count > 0)
            {
                GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadChests();
            }
            else
            {
                // The child order gives each chest its position, and that position indexes the
                // chest's percentage array.
                int i = 0;
                foreach (Transform child in chestItems.transform)
                {
                    child.gameObject.GetComponent<ShopChest>().SetChest(i);
                    i++;
                }
            }
        }
        else if(bonusItems.activeInHierarchy)
        {
            if(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetItems().Count > 0)
            {
                GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadItems();
            }
            else
            {
                bonusItems.GetComponent<OpenningItemPanel>().SetItemsAndValues();
            }
        }
    }
}
