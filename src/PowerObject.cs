/*
 * Shows one power in the power picker. With canBeChoose it is an item in the power list; otherwise
 * it is a slot in the row under selectedPowersParent, where type -1 is an empty slot. Selecting an
 * item puts its type and count into the first selected slot and frees the slot's previous power.
 * Deselecting an item empties the slot that holds its type. OnEnable restores state from SaveData,
 * and OnValidate redraws the icon, background and count from type, index and selected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerObject : MonoBehaviour {

    [System.Serializable]
    public struct BgSprts {
        public Sprite idle, idlePlus, choosen, choosenPlus;
    }
    [SerializeField]
    WheelObject.ObjSprts sprites;
    [SerializeField]
    BgSprts bgSprts;
    [SerializeField]
    Transform selectedPowersParent;
    [SerializeField]
    Transform canBeChoosenPowersParent;
    [SerializeField]
    Image bgImage;
    [SerializeField]
    Image image;
    [SerializeField]
    Sprite[] indexSprts;
    [SerializeField]
    Image indexImage;
    [SerializeField]
    TMP_Text indexText;
    [SerializeField]
    AudioClip buttonClick;
    /// <summary>
    /// This stays true until OnEnable finishes, so restoring a saved selection does not write into
    /// slots.
    /// </summary>
    [SerializeField]
    bool loading = true;
    [SerializeField]
    bool selected;
    public bool Selected {
        get { return selected; }
        set {
            selected = value;
            if (selected) {
                if (type == -1) {
                    bgImage.sprite = bgSprts.choosenPlus;

                } else {
                    bgImage.sprite = bgSprts.choosen;
                }

                // Selecting a slot deselects every other slot.
                if (!canBeChoose) {
                    foreach (Transform selectedPower in selectedPowersParent) {
                        if (selectedPower != transform) {
                            selectedPower.gameObject.GetComponent<PowerObject>().Selected = false;
                        }
                    }
                } else {
                    if (!loading) {
                        int k = 0;
                        // k counts slots to find the first selected one, which receives this
                        // power; its position is stored in pos.
                        foreach (Transform selectedPower in selectedPowersParent) {
                            if (selectedPower.GetComponent<PowerObject>().Selected) {
                                // If that slot already held a power, the list item of that type is
                                // deselected, and that empties the slot before it is refilled.
                                if (selectedPower.GetComponent<PowerObject>().type != -1) {
                                    foreach (Transform canBeChoosenPower in canBeChoosenPowersParent) {
                                        if (selectedPower.GetComponent<PowerObject>().type == canBeChoosenPower.GetComponent<PowerObject>().type) {
                                            canBeChoosenPower.gameObject.GetComponent<PowerObject>().Selected = false;
                                            break;
                                        }
                                    }
                                }
                                selectedPower.GetComponent<PowerObject>().SetPower(type, index, Selected);
                                pos = k;
                                break;
                            }
                            k++;
                        }
                    }
                    // A selected item shows the second index sprite and no count.
                    indexImage.sprite = indexSprts[1];
                    indexText.text = "";
                }
            } else {
                if (type == -1) {
                    bgImage.sprite = bgSprts.idlePlus;
                } else {
                    bgImage.sprite = bgSprts.idle;
                }

                if (canBeChoose) {
                    // Deselecting an item empties the slot that holds its type and shows the
                    // item's count again.
                    foreach (Transform selectedPower in selectedPowersParent) {
                        if (selectedPower.GetComponent<PowerObject>().type == type) {
                            selectedPower.GetComponent<PowerObject>().SetPower(-1, 0);
                            pos = -1;
                            break;
                        }
                    }
                    indexImage.sprite = indexSprts[0];
                    indexText.text = index.ToString();
                }

            }
        }
    }

    [SerializeField]
    bool canBeChoose;
    public int type;
    public int index;
    public int pos = -1;

    public void OnEnable() {
        // A slot without a stored position takes its sibling index.
        if (!canBeChoose && pos == -1)
            pos = transform.GetSiblingIndex();

        if (canBeChoose) {
            SaveData.Power p = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPower(type);
            SetPower(type, p.index, p.inUseInLevel);
        } else {
            // Each slot loads the saved power whose pos matches its own.
            foreach (SaveData.Power p in GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPowersInLevel().ToArray()) {
                if (p.pos == pos) {
                    SetPower(p.type, p.index);
                }
            }          
        }

        loading = false;
    }

    /// <summary>
    /// Selected changes only for list items, and only on a real change, so the setter's slot
    /// updates run only then; OnValidate then redraws.
    /// </summary>
    public void SetPower(int type, int index, bool selected = false) {
        this.type = type;
        this.index = index;

        if (Selected != selected && canBeChoose)
            Selected = selected;

        OnValidate();
    }

    /// <summary>
    /// This is used as the button action; the click sound plays only if one is set.
    /// </summary>
    public void ToggleSelect() {
        Selected = !Selected;

        if (buttonClick != null) {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }
    }

    public void Select() {
        Selected = true;
    }

    /// <summary>
    /// Unity also calls this when inspector values change. Types 0 to 5 choose the bomb, hammer,
    /// saw, slingshot, spectrum and wand icons; any other type leaves the icon as it is.
    /// </summary>
    void OnValidate() {
        switch (type) {
            case -1:
                bgImage.sprite = bgSprts.idlePlus;
                break;
            case 0:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.bomb;
                break;
            case 1:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.hammer;
                break;
            case 2:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.saw;
                break;
            case 3:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.slingshot;
                break;
            case 4:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.spectrum;
                break;
            case 5:
                indexImage.gameObject.SetActive(true);
                image.color = new Color(1, 1, 1, 1);
                image.sprite = sprites.wand;
                break;
        }

        // An empty slot stays clickable, with a transparent icon and no count.
        if (type == -1 && !canBeChoose) {
            if (selected) {
                bgImage.sprite = bgSprts.choosenPlus;
            } else {
                bgImage.sprite = bgSprts.idlePlus;
            }
            bgImage.gameObject.GetComponent<Button>().interactable = true;
            image.color = new Color32(255, 255, 255, 0);
            indexImage.gameObject.SetActive(false);
        } else if (index == 0 && type != -1) {
            if (selected) {
                bgImage.sprite = bgSprts.choosen;
            } else {
                bgImage.sprite = bgSprts.idle;
            }
            bgImage.gameObject.GetComponent<Button>().interactable = false;
            image.color = new Color32(145, 145, 145, 255);
            indexText.text = "0";
        } else {
            // The colour and clickability are restored only when the icon was greyed or hidden.
            if (image.color != new Color32(255, 255, 255, 255)) {
                bgImage.gameObject.GetComponent<Button>().interactable = true;
                image.color = new Color32(255, 255, 255, 255);
            }
            // Only a selected list item keeps the chosen background here; every other case shows
            // the idle background with the count.
            if (selected && canBeChoose) {
                bgImage.sprite = bgSprts.choosen;
                indexText.text = "";
            }
            else {
                bgImage.sprite = bgSprts.idle;
                // Counts up to 99 use font size 50. Counts of 100 or more show 99+ at size 40, so
                // 150 shows 99+.
                if (index < 100) {
                    if (indexText.fontSize != 50) indexText.fontSize = 50;
                    indexText.text = index.ToString();
                } else {
                    if (indexText.fontSize != 40) indexText.fontSize = 40;
                    indexText.text = "99+";
                }
            }
        }
    }

}
