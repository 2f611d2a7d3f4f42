/*
 * Loads a JSON table of words, each an id plus one string per language, and looks strings up by id
 * for the language in currentLocation (0 en, 1 de, 2 es, 3 fr, 4 it, 5 br, 6 ru). Both language
 * setters set that index and pass it to SaveData. The TMP_Text overload writes into a text
 * component and the string overload returns the result. Both fill the [X] and [Y] placeholders.
 */
using UnityEngine;
using TMPro;

public class Location : MonoBehaviour
{
    [SerializeField]
    private TextAsset locales;
    [System.Serializable]
    public struct LangData
    {
        public Stringresources stringresources;
    }
    [System.Serializable]
    public struct Stringresources
    {
        public Strings strings;
    }
    [System.Serializable]
    public struct Strings
    {
        public Word[] word;
    }
    [System.Serializable]
    public struct Word
    {
        public string id;
        public string en;
        public string de;
        public string es;
        public string fr;
        public string it;
        public string br;
        public string ru;
    }
    [SerializeField]
    private LangData langData;

    [SerializeField]
    private int currentLocation;

    private void Awake()
    {
        // Parsing in Awake means lookups start with the table ready. The lookup methods also parse
        // again if the word list is empty.
        langData = JsonUtility.FromJson<LangData>(locales.text);
    }

    public void SetLanguageBySystem()
    {
        if(Application.systemLanguage == SystemLanguage.German)
        {
            currentLocation = 1;
        }
        else if(Application.systemLanguage == SystemLanguage.Spanish)
        {
            currentLocation = 2;
        }
        else if(Application.systemLanguage == SystemLanguage.French)
        {
            currentLocation = 3;
        }
        else if(Application.systemLanguage == SystemLanguage.Italian)
        {
            currentLocation = 4;
        }
        else if(Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian)
        {
            // Ukrainian shares the ru column, and Portuguese maps to br at index 5.
            currentLocation = 6;
        }
        else if(Application.systemLanguage == SystemLanguage.Portuguese)
        {
            currentLocation = 5;
        }
        else
        {
            // Any other system language falls back to en.
            currentLocation = 0;
        }

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetLanguage(currentLocation);
    }

    public void SetLanguage(int langId)
    {    
        // No range check: an index outside 0 to 6 matches no case in the lookups.
        currentLocation = langId;
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetLanguage(currentLocation);
    }

    public void GetStringWithID(TMP_Text text, string id, string X="", string Y="")
    {
        if(langData.stringresources.strings.word.Length == 0)
        {
            langData = JsonUtility.FromJson<LangData>(locales.text);
        }

        // Scans every word without stopping, so with duplicate ids the last match wins. An unknown
        // id leaves the text as it was.
        foreach (Word word in langData.stringresources.strings.word)
        {
            if(word.id == id)
            {
                // An index outside 0 to 6 leaves the old text, which still gets its placeholders
                // replaced.
                switch (currentLocation)
                {
                    case 0:
                    text.text = word.en;
                    break;
                    case 1:
                    text.text = word.de;
                    break;
                    case 2:
                    text.text = word.es;
                    break;
                    case 3:
                    text.text = word.fr;
                    break;
                    case 4:
                    text.text = word.it;
                    break;
                    case 5:
                    text.text = word.br;
                    break;
                    case 6:
                    text.text = word.ru;
                    break;
                }
                if(X != "")
                {
                    // For example, "Level [X]" with X = "5" becomes "Level 5". An empty X leaves
                    // the marker in place.
                    text.text = text.text.Replace("[X]", X);
                }
                if(Y != "")
                {
                    text.text = text.text.Replace("[Y]", Y);
                }
            }
        }
    }

    public string GetStringWithID(string id, string X="", string Y="")
    {
        if(langData.stringresources.strings.word.Length == 0)
        {
            langData = JsonUtility.FromJson<LangData>(locales.text);
        }

        foreach (Word word in langData.stringresources.strings.word)
        {
            // Returns at the first match, so unlike the TMP_Text overload the first duplicate
            // wins.
            if(word.id == id)
            {
                string text = "";
                // An index outside 0 to 6 yields an empty string here.
                switch (currentLocation)
                {
                    case 0:
                    text = word.en;
                    break;
                    case 1:
                    text = word.de;
                    break;
                    case 2:
                    text = word.es;
                    break;
                    case 3:
                    text = word.fr;
                    break;
                    case 4:
                    text = word.it;
                    break;
                    case 5:
                    text = word.br;
                    break;
                    case 6:
                    text = word.ru;
                    break;
                }
                if(X != "")
                {
                    text = text.Replace("[X]", X);
                }
                if(Y != "")
                {
                    text = text.Replace("[Y]", Y);
                }

                return text;
            }
        }

        // An unknown id yields an empty string.
        return "";
    }

    void OnValidate()
    {
        // Re-parses on inspector edits so langData follows the locales asset.
        langData = JsonUtility.FromJson<LangData>(locales.text);
    }
}
