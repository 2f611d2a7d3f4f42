/*
 * Keeps a TMP_Text showing the localized string for id, taken from the Location component on the
 * object tagged "Localisation", with optional [X] and [Y] values and a remembered suffix. Each
 * setter looks Location up lazily, stores id and its arguments, and redraws the text. Reload
 * redraws with the same id, X, Y and suffix, so it can be called again after the language changes.
 */
using TMPro;
using UnityEngine;

public class GetLocation : MonoBehaviour
{
    private Location location;
    [SerializeField]
    private string id;
    [SerializeField]
    private string X;
    [SerializeField]
    private string Y;

    /// <summary>
    /// Suffix appended after the localized text. SetText and SetTextByID clear it, so Reload won't
    /// add back an old one.
    /// </summary>
    private string toAdd = "";

    private void OnEnable()
    {
        location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        // Skips redrawing when the text already contains the raw translation, so a suffix added by
        // SetAndAddText survives disabling and re-enabling.
        if(id != "" && !GetComponent<TMP_Text>().text.Contains(GetTranslate(id)))
        {
            location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
        }
    }

    public void SetText(string ID, string X="", string Y="")
    {
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;
        this.X = X;
        this.Y = Y;
        toAdd = "";

        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
    }

    public void SetAndAddText(string ID, string addToEnd)
    {
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;

        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
        GetComponent<TMP_Text>().text += addToEnd;
        toAdd = addToEnd;
    }

    public void SetTextByID(string ID)
    {
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;
        toAdd = "";

        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
    }

    public string GetTranslate(string id)
    {
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        return location.GetStringWithID(id,"","");
    }

    public void Reload()
    {
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
        GetComponent<TMP_Text>().text += toAdd;
    }
}
