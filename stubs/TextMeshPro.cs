// Stand-in for TextMeshPro (TMPro): a text component holding its string, colour and size; the
// player prints the text. Not Unity's or TextMeshPro's code; written from the game's calls.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize = 36f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
