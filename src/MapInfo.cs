/*
 * Sets up one map piece's level buttons. Each Level entry turns a level number into a hidden,
 * locked or unlocked button, with sprites for normal, small-boss, big-boss and chosen levels.
 * Unlock and chosen state come from the SaveData on the object tagged "Data". A click stores the
 * level in LevelDataJson and passes the button position and number to MapSpawner, which opens the
 * level panel. The click also starts a half-second loop that repaints this piece's buttons from
 * the saved chosen level.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class MapInfo : MonoBehaviour {
    /// <summary>
    /// These sprites are shared by every Level entry of this piece, and each entry reaches them
    /// through refToInst.
    /// </summary>
    public Sprite choosenLevelsprt;
    public Sprite choosenLevelGlow;
    public Sprite unlockedLevel;
    public Sprite unlockedLevelGlow;
    public Sprite sBossLevel;
    public Sprite sBossLevelGlow;
    public Sprite bBossLevel;
    public Sprite bBossLevelGlow;

    /// <summary>
    /// The struct is serializable, so each button is wired in the inspector; writing through
    /// levelsInMap[i] changes the array element itself.
    /// </summary>
    [System.Serializable]
    public struct Level {
        int levelNum;

        [SerializeField]
        TMP_Text levelNumText;

        public Button levelBtn;

        /// <summary>
        /// This must reference the owning MapInfo, because the setters read its sprites through it.
        /// </summary>
        [SerializeField]
        MapInfo refToInst;

        public Image buttonImage;
        public Image glowImage;

        public int LevelNum {
            get { return levelNum; }
            set {
                levelNum = value;
                levelNumText.text = levelNum.ToString();

                // A number below 1 means there is no level (MapSpawner passes 0 past the last
                // level); the button is hidden and no boss, unlock or chosen state is applied.
                if (levelNum < 1) {
                    levelBtn.gameObject.SetActive(false);
                    return;
                }

                // The boss flags must be set before IsUnlocked, because its setter picks sprites
                // from them. Multiples of 10 are big bosses and other multiples of 5 are small
                // bosses: 20 is big, 15 is small, 7 is neither.
                if (levelNum % 10 == 0)
                    IsBigBossLevel = true;
                else if (levelNum % 5 == 0)
                    IsSmallBossLevel = true;

                IsUnlocked = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().IsUnlockedLevel(levelNum);

                levelBtn.gameObject.SetActive(true);

                // This runs after IsUnlocked, so the chosen sprites replace the unlocked ones.
                if (LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel()) {
                    SetChoosenLevel(true);
                }
            }
        }
        bool isUnlocked;

        public bool IsUnlocked {
            get { return isUnlocked; }
            set {
                isUnlocked = value;
                // The button is clickable only while unlocked; a locked button keeps whatever
                // sprites it already had.
                levelBtn.interactable = isUnlocked;

                if (isUnlocked) {
                    if (isBigBossLevel) {
                        buttonImage.sprite = refToInst.bBossLevel;
                        glowImage.sprite = refToInst.bBossLevelGlow;
                    } else if (isSmallBossLevel) {
                        buttonImage.sprite = refToInst.sBossLevel;
                        glowImage.sprite = refToInst.sBossLevelGlow;
                    } else {
                        buttonImage.sprite = refToInst.unlockedLevel;
                        glowImage.sprite = refToInst.unlockedLevelGlow;
                    }
                }
            }
        }

        bool isSmallBossLevel;
        public bool IsSmallBossLevel {
            get { return isSmallBossLevel; }
            set {
                isSmallBossLevel = value;
            }
        }

        bool isBigBossLevel;

        public bool IsBigBossLevel {
            get { return isBigBossLevel; }
            set {
                isBigBossLevel = value;
            }
        }

        /// <summary>
        /// true shows the chosen sprites; false restores the boss or unlocked sprites, but leaves a
        /// locked button unchanged.
        /// </summary>
        public void SetChoosenLevel(bool state) {
            if (state) {
                buttonImage.sprite = refToInst.choosenLevelsprt;
                glowImage.sprite = refToInst.choosenLevelGlow;
            } else if (isUnlocked) {
                if (isBigBossLevel) {
                    buttonImage.sprite = refToInst.bBossLevel;
                    glowImage.sprite = refToInst.bBossLevelGlow;
                } else if (isSmallBossLevel) {
                    buttonImage.sprite = refToInst.sBossLevel;
                    glowImage.sprite = refToInst.sBossLevelGlow;
                } else {
                    buttonImage.sprite = refToInst.unlockedLevel;
                    glowImage.sprite = refToInst.unlockedLevelGlow;
                }
            }
        }
    }

    public Level[] levelsInMap;

    [SerializeField]
    AudioClip buttonClick;

    int choosenLevel;

    public bool isRiver;

    public void GetLevelNumber(Button btn) {

        if (buttonClick != null) {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }

        // Stops the refresh loop an earlier click started, so only one runs.
        StopAllCoroutines();
        StartCoroutine(UpdateButtonsEvery(0.5f));

        choosenLevel = levelsInMap[GetIndexOfButton(btn)].LevelNum;

        // This opens the level panel at the clicked button's world position; false is the
        // time-attack flag.
        GameObject.FindGameObjectWithTag("MapSystem").GetComponent<MapSpawner>().GetLevelNumber(btn.transform.position, choosenLevel, false);
        
        GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().levelNumber = choosenLevel;
    }

    /// <summary>
    /// Buttons are matched by reference against each entry's levelBtn.
    /// </summary>
    int GetIndexOfButton(Button btn) {
        for (int i = 0; i < levelsInMap.Length; i++)
            if (levelsInMap[i].levelBtn == btn)
                return i;
        return -1;
    }

    /// <summary>
    /// Each cycle waits time seconds, then gives the chosen sprites only to buttons whose level
    /// equals SaveData's chosen level; the others get their boss or unlocked sprites back.
    /// </summary>
    IEnumerator UpdateButtonsEvery(float time) {
        yield return new WaitForSeconds(time);

        for (int i = 0; i < levelsInMap.Length; i++) {
            if (levelsInMap[i].LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel())
                levelsInMap[i].SetChoosenLevel(true);
            else
                levelsInMap[i].SetChoosenLevel(false);
        }

        // Starts the next cycle as a new coroutine and ends this one, so nothing nests.
        StartCoroutine(UpdateButtonsEvery(time));
    }
}
