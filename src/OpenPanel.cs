/*
 * Activates the Panel's object first, then calls its Open.
 */
using UnityEngine;

public class OpenPanel : MonoBehaviour
{
    [SerializeField] private Panel panel;

    public void Open()
    {
        panel.gameObject.SetActive(true);
        panel.Open();
    }
}
