/*
 * Keeps a window of map pieces in mapsOnScreen, with index 0 at the top, and recycles them as the
 * player scrolls. While the trigger is touched and no drag is active, the piece at one end is
 * destroyed and a new one from mapPrefabs is spawned at the other. lastSpawnedLevel carries the
 * level numbering across pieces. Plain pieces cycle through prefabs 0 to 2, and prefab 3 is
 * inserted at multiples of 20 levels as a river. At start the prefilled pieces are numbered from
 * the chosen level's block of 20, then the ScrollRect auto-scrolls until the searched button is
 * near the centre.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapSpawner : MonoBehaviour {

    public List<MapInfo> mapsOnScreen;

    public GameObject[] mapPrefabs;

    /// <summary>
    /// These record the prefab slot, 1 to 3, last used at each end; each spawn steps its slot
    /// around that cycle.
    /// </summary>
    int lastSpawnedMapOnTop = 1;
    int lastSpawnedMapOnDown = 2;

    bool bridgeSpawnedOnTop = true;

    [SerializeField]
    int levelLimit = 200;

    public Transform mapParent;

    Vector2 drag;
    bool isDragging;

    /// <summary>
    /// This is the running level counter. A piece added on top numbers upward from it, and a piece
    /// added at the bottom numbers downward from it minus 20.
    /// </summary>
    int lastSpawnedLevel;

    bool bridgeSpawnedOnDown = false;

    [SerializeField]
    LevelPanel levelPanel;

    [SerializeField]
    ScrollRect scrollRect;

    [SerializeField]
    float speed;

    [SerializeField]
    int levelButtonToFind;

    [SerializeField]
    int indexToFind;

    [SerializeField]
    MapInfo findedMapInfo;

    bool finded;

    [SerializeField]
    Vector3 buttonPosition = Vector3.zero;

    /// <summary>
    /// -999 means the button's starting y has not been recorded yet.
    /// </summary>
    float yOfButton = -999f;

    public void Start() {
        levelLimit = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().levels.levels.Length;

        SetLastSpawnedLevel(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel());

        for (int i = mapsOnScreen.Count - 1; i >= 0; i--) {
            SetLevelOnMap(mapsOnScreen[i]);
        }

        if (findedMapInfo != null) {
            StartCoroutine(SetFindedAfter(0.03f));
        }
    }

    void Update() {
        if (finded) {

            buttonPosition = findedMapInfo.levelsInMap[indexToFind].levelBtn.transform.position;

            if (yOfButton == -999f)
                yOfButton = buttonPosition.y;
                        
            // The direction is chosen once per search from the side of the ±0.55 band the button
            // is on: below gives -3500, above gives +3500.
            if (speed == 0) {
                if (buttonPosition.y < -0.55f)
                    speed = -3500f;
                else if (buttonPosition.y > 0.55f)
                    speed = 3500f;
            }

            float height = scrollRect.content.sizeDelta.y;
            // Dividing by the content height converts the per-second offset into the ScrollRect's
            // 0 to 1 scale.
            float offset = speed * Time.deltaTime;
            scrollRect.verticalNormalizedPosition += offset / height;

            // Scrolling stops once the button is inside the band, or once it has crossed 0 from
            // its starting side, which also catches a frame that jumps over the whole band.
            // Example: starting at y -2, scrolling stops as soon as y rises above -0.55.
            if ((buttonPosition.y > -0.55f && buttonPosition.y < 0.55f) || (yOfButton <= 0 && buttonPosition.y > 0) || (yOfButton >= 0 && buttonPosition.y < 0)) {
                speed = 0;
                finded = false;
            }
                
        }
    }

    IEnumerator SetFindedAfter(float time) {
        yield return new WaitForSeconds(time);
        finded = true;
    }

    public void SetLastSpawnedLevel(int level) {
        // The searched button is at least level 4: levels 1 to 3 map to 4, and level 4 maps to 5.
        if (level < 4)
            levelButtonToFind = 4;
        else if (level == 4)
            levelButtonToFind = 5;
        else
            levelButtonToFind = level;

        // This gives the start of the 20-level block that holds level. For 45, (44/20)*20 = 40, so
        // Start numbers from 41; levels 1 to 20 give 0.
        lastSpawnedLevel = Mathf.FloorToInt((level - 1) / 20) * 20;
    }

    public void GetScrollVector(Vector2 v2) {
        drag = v2;
    }

    public void OnTriggerStay2D(Collider2D col) {
        if (isDragging)
            return;
        
        // A drag.y of at least 0.5 adds a piece on top. Otherwise a piece is added at the bottom,
        // but only while lastSpawnedLevel is above 20.
        if (drag.y >= 0.5f) {

            // Nothing more is added above once the limit is reached and the top piece is a river.
            if (lastSpawnedLevel >= levelLimit && IsRiverSpawnedOnMap(true))
                return;

            lastSpawnedMapOnDown++;
            if (lastSpawnedMapOnDown > 3)
                lastSpawnedMapOnDown = 1;

            mapParent.GetComponent<LayoutGroup>().childAlignment = TextAnchor.LowerCenter;
            GameObject mapToDestroy = mapsOnScreen[5].gameObject;
            mapsOnScreen.Remove(mapsOnScreen[5]);
            Destroy(mapToDestroy);

            mapParent.localPosition = new Vector3(mapParent.localPosition.x, mapParent.localPosition.y + 1030, mapParent.localPosition.z);

            // A river is added at a multiple of 20, but not right after a river on top and not
            // while one is on screen. Example: 40 with a plain piece last on top gives a river.
            // Past the limit, its bridge is hidden.
            if (lastSpawnedLevel % 20 == 0 && !bridgeSpawnedOnTop && !IsRiverSpawnedOnMap()) {
                mapToDestroy = Instantiate(mapPrefabs[3], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                if (lastSpawnedLevel >= levelLimit && mapToDestroy.GetComponent<RiverLogic>() != null)
                    mapToDestroy.GetComponent<RiverLogic>().SetBridgeInvisible();
                bridgeSpawnedOnTop = true;
            } else {
                mapToDestroy = Instantiate(mapPrefabs[lastSpawnedMapOnDown - 1], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                bridgeSpawnedOnTop = false;
            }

            mapToDestroy.transform.SetParent(mapParent);
            mapToDestroy.transform.SetSiblingIndex(0);

            mapsOnScreen.Insert(0, mapToDestroy.GetComponent<MapInfo>());
            SetLevelOnMap(mapsOnScreen[0], true);

            // If the piece just below the new top is a river, the new top becomes its
            // mapAfterBridge.
            if (mapParent.GetChild(1).gameObject.GetComponent<RiverLogic>() != null) {
                mapParent.GetChild(1).gameObject.GetComponent<RiverLogic>().mapAfterBridge = mapToDestroy.GetComponent<MapInfo>();
            }

        } else if (lastSpawnedLevel > 20) {

            lastSpawnedMapOnTop--;
            if (lastSpawnedMapOnTop < 1)
                lastSpawnedMapOnTop = 3;

            mapParent.GetComponent<LayoutGroup>().childAlignment = TextAnchor.UpperCenter;
            GameObject mapToDestroy = mapsOnScreen[0].gameObject;
            mapsOnScreen.Remove(mapsOnScreen[0]);
            Destroy(mapToDestroy);

            mapParent.localPosition = new Vector3(mapParent.localPosition.x, mapParent.localPosition.y - 1030, mapParent.localPosition.z);

            if (lastSpawnedLevel % 20 == 0 && !bridgeSpawnedOnDown && !IsRiverSpawnedOnMap()) {
                mapToDestroy = Instantiate(mapPrefabs[3], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                bridgeSpawnedOnDown = true;
            } else {
                mapToDestroy = Instantiate(mapPrefabs[lastSpawnedMapOnTop - 1], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                bridgeSpawnedOnDown = false;
            }

            mapToDestroy.transform.SetParent(mapParent);
            // Destroy takes effect at the end of the frame, so the removed top piece still holds
            // child 0. That makes 6 the bottom slot, and GetChild(5) below is the piece just above
            // the new one.
            mapToDestroy.transform.SetSiblingIndex(6);

            mapsOnScreen.Insert(5, mapToDestroy.GetComponent<MapInfo>());
            SetLevelOnMap(mapsOnScreen[5], false);

            if (mapToDestroy.GetComponent<RiverLogic>() != null) {
                mapToDestroy.GetComponent<RiverLogic>().mapAfterBridge = mapParent.GetChild(5).gameObject.GetComponent<MapInfo>();
            }
        }
    }

    /// <summary>
    /// A drag cancels any auto-scroll still running.
    /// </summary>
    public void BeginDrag() {
        isDragging = true;

        speed = 0;

        finded = false;
    }

    public void EndDrag() {
        isDragging = false;
    }

    /// <summary>
    /// Rivers are recognised by GameObject name; with needToBeOnTop, only index 0 is checked.
    /// </summary>
    public bool IsRiverSpawnedOnMap(bool needToBeOnTop = false) {
        if (!needToBeOnTop) {
            foreach (MapInfo map in mapsOnScreen) {
                if (map.gameObject.name.Contains("River"))
                    return true;
            }

            return false;
        } else
            return mapsOnScreen[0].gameObject.name.Contains("River");
    }

    public void SetLevelOnMap(MapInfo mi, bool add = true) {
        if (add) {
            // River pieces hold no buttons and leave the counter as it is. With 40, they get
            // beforeLevel 41 and NeedToBeLevel 3.
            if (mi.isRiver) {
                mi.gameObject.GetComponent<RiverLogic>().beforeLevel = lastSpawnedLevel + 1;
                mi.gameObject.GetComponent<RiverLogic>().NeedToBeLevel = Mathf.RoundToInt(lastSpawnedLevel / 20 + 1);
                return;
            }

            for (int i = 0; i < mi.levelsInMap.Length; i++) {
                lastSpawnedLevel += 1;

                // Levels past the limit get 0, which hides their button.
                if (lastSpawnedLevel > levelLimit)
                    mi.levelsInMap[i].LevelNum = 0;
                else {
                    mi.levelsInMap[i].LevelNum = lastSpawnedLevel;

                    // This records the piece and slot of the searched level for Update.
                    if (levelButtonToFind == lastSpawnedLevel) {
                        indexToFind = i;
                        findedMapInfo = mi;
                    }
                }
            }
        } else {
            if (mi.isRiver) {
                // When added at the bottom with 60, a river gets beforeLevel 41 and NeedToBeLevel
                // 3.
                mi.gameObject.GetComponent<RiverLogic>().beforeLevel = lastSpawnedLevel - 20 + 1;
                mi.gameObject.GetComponent<RiverLogic>().NeedToBeLevel = Mathf.RoundToInt(lastSpawnedLevel / 20);
                return;
            }

            // Numbers fall from the last button. With 45 and four buttons, they get 25, 24, 23 and
            // 22 from last to first, and the counter ends at 41.
            for (int i = mi.levelsInMap.Length - 1; i >= 0; i--) {
                mi.levelsInMap[i].LevelNum = lastSpawnedLevel - 20;
                lastSpawnedLevel -= 1;
            }
        }
    }

    public void GetLevelNumber(Vector3 pos, int num, bool timeAttack = false) {
        levelPanel.gameObject.SetActive(true);

        levelPanel.Open(pos, num, timeAttack);
    }

    public void AddCoins() {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value += 30;
    }

    public void UnlockLevels() {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().UnlockNextLevel(-2, false);
    }
}
