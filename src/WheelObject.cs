/*
 * One prize slot on the wheel: type picks one of six sprites and index is the amount shown as
 * "Nx", and WinPanel reads both to award power.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WheelObject : MonoBehaviour
{
    [SerializeField] private ObjSprts sprites;
    [System.Serializable] public struct ObjSprts {
        public Sprite bomb,
                        hammer,
                        saw,
                        slingshot,
                        spectrum,
                        wand;
    }
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text indexText;
    public Sprite ObjectSprite => image.sprite;
    [SerializeField] private int type;
    public int Type => type;
    [SerializeField] private int index;
    public int Index => index;
    
    /// <summary>
    /// Runs in the editor when serialized values change, keeping the icon and label in step; a type
    /// outside 0 to 5 leaves the sprite as it was.
    /// </summary>
    private void OnValidate() {
        switch (type)
        {
            case 0:
                image.sprite = sprites.bomb; break;
            
            case 1:
                image.sprite = sprites.hammer; break;
            
            case 2:
                image.sprite = sprites.saw; break;
            
            case 3:
                image.sprite = sprites.slingshot; break;
            
            case 4:
                image.sprite = sprites.spectrum; break;
            
            case 5:
                image.sprite = sprites.wand; break;
        }

        indexText.text = index.ToString()+"x";
    }
}
