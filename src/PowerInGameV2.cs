/*
 * Shows one power as a selectable button and keeps the grid controller's selected power in step
 * with it. SetPower stores the type and a remaining count in index, then OnValidate picks the
 * sprite and localisation keys and enables or greys the button. Select toggles Selected, whose
 * setter deselects the sibling buttons, and points GCv2.selectedPower at this button or clears it.
 * UsePower takes one from index and one from the saved data, marks the button used and refreshes
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerInGameV2 : MonoBehaviour {

    [Header("Sprites")]
    [SerializeField] private WheelObject.ObjSprts sprites;
    [SerializeField] private PowerObject.BgSprts bgSprts;

    [Header("Power Info")]
    [SerializeField] private bool selected;
    [SerializeField] private bool used;
    private string id = "";
    private string idTitle = "";
    public int type;
    public int index;

    [Header("References")]
    [SerializeField] private Transform selectedPowersParent;
    [SerializeField] private GridControllerV2 GCv2;
    [SerializeField] private Image bgImage;
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text powerText;
    [SerializeField] private TMP_Text powerTtileText;
    [SerializeField] private Image mapBgImage;

    [SerializeField] private AudioClip buttonClick;


    public bool Selected {
        get{ 
            return selected; 
        } set {
            selected = value;

            if(selected) {
                bgImage.sprite = bgSprts.choosen;

                // Every child of selectedPowersParent must carry a PowerInGameV2. Siblings are
                // cleared through this property rather than through Select, so only their sprite
                // and text change, and the false branch does not recurse.
                foreach (Transform child in selectedPowersParent) {
                    if(child != transform)
                        child.gameObject.GetComponent<PowerInGameV2>().Selected = false;
                }

                powerText.gameObject.GetComponent<GetLocation>().SetText(id, "", "");
                powerTtileText.gameObject.GetComponent<GetLocation>().SetText(idTitle, "", "");
                powerTtileText.gameObject.GetComponent<TitleText>().Show();
            } else {
                bgImage.sprite = bgSprts.idle;
                powerText.text = "";
            }
        }
    }

    public void UsePower() {
        index--;
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().MinusPowerByType(type, 1);
        used = true;

        // Restores the map background that Select greyed. SetPower does not clear used, so the
        // button stays disabled afterwards.
        mapBgImage.color = Color.white;

        OnValidate();
    }

    public void Select() {
        // The setter runs first, so siblings are deselected before GCv2.selectedPower is set; the
        // click sound plays only on selection.
        Selected = !Selected;
        if (Selected) {
            if(buttonClick != null) {
                AudioSource soundsSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                soundsSource.PlayOneShot(buttonClick, soundsSource.volume);
            }
            GCv2.selectedPower = this;
            mapBgImage.color = new Color32(145, 145, 145, 255);
        } else {
            GCv2.selectedPower = null;
            mapBgImage.color = Color.white;
        }
    }

    public void SetPower(int type, int index) {
        this.type = type;
        this.index = index;

        OnValidate();
    }

    public void OnValidate() {
        // Types 0 to 5 each map to a sprite and to description and title keys; any other type
        // keeps the previous ones. Unity also calls OnValidate when the component is edited in the
        // inspector.
        switch (type) {
            case 0:
                image.sprite = sprites.bomb;
                id = "BoostBombDescKey";
                idTitle = "BoostBombTitleKey";
                break;
            case 1:
                image.sprite = sprites.hammer;
                id = "BoostHammerDescKey";
                idTitle = "BoostHammerTitleKey";
                break;
            case 2:
                image.sprite = sprites.saw;
                id = "BoostSawDescKey";
                idTitle = "BoostSawTitleKey";
                break;
            case 3:
                image.sprite = sprites.slingshot;
                id = "BoostSlingDescKey";
                idTitle = "BoostSlingTitleKey";
                break;
            case 4:
                image.sprite = sprites.spectrum;
                id = "BoostSpectrumDescKey";
                idTitle = "BoostSpectrumTitleKey";
                break;
            case 5:
                image.sprite = sprites.wand;
                id = "BoostWandDescKey";
                idTitle = "BoostWandTitleKey";
                break;
        }

        // The button is disabled and greyed when no uses are left or the power was used: index 1
        // becomes 0 after UsePower.
        if(index == 0 || used) {
            bgImage.gameObject.GetComponent<Button>().interactable = false;
            image.color = new Color32(145, 145, 145, 255);
        } else {
            bgImage.gameObject.GetComponent<Button>().interactable = true;
            image.color = new Color32(255, 255, 255, 255);
        }
    }
}
