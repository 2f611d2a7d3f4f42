/*
 * Runs an end-of-level panel. Enabling it starts a CanvasGroup fade-in and refreshes the top coin
 * text. SetValues fills the level and coin labels and, after twice the fade time, spawns coin
 * objects that split the reward. SetGoal and RemoveGoals rebuild its goal icons. Update fades the
 * panel in, or fades it out and deactivates it while hasToClose is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
public class FinalPanel : MonoBehaviour
{
    float velocity;
    bool hasToOpen;
    bool hasToClose;
    [SerializeField] float smoothTime = 0.1f;
    public bool openSmooth = true;
    CanvasGroup cg;
    [SerializeField] TMP_Text levelText;
    [SerializeField] TMP_Text coinsText;
    [SerializeField] ReloadValues coinsToptext;
    [SerializeField] Goals goals;
    [System.Serializable]
    public struct Goals
    {
        public GameObject goalPrefab;
        public Transform goalsParent;
    }
    [SerializeField] GameObject coinPrefab;
    [SerializeField] int coinValue;
    private void OnEnable()
    {
        hasToOpen = true;
        cg = GetComponent<CanvasGroup>();
        coinsToptext.Reload();
    }
    private void Update()
    {
        if (hasToOpen)
        {
            // With openSmooth false the panel jumps to full alpha in one frame.
            if (openSmooth)
                cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocity, smoothTime);
            else
                cg.alpha = 1;
            // SmoothDamp only approaches 1, so the 0.99 threshold ends the fade.
            if (cg.alpha > 0.99f)
                hasToOpen = false;
        }
        else if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocity, smoothTime);
            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                gameObject.SetActive(false);
            }
        }
    }
    public void ToMainMenu()
    {
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu");
    }
    public void SetValues(int coinsValue, int levelNumber)
    {
        // Time attack shows a fixed label; other runs append the level number, e.g. level 7 adds "
        // 7".
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().playingTimeAttack)
            levelText.gameObject.GetComponent<GetLocation>().SetText("TimeAttackKey");
        else
            levelText.gameObject.GetComponent<GetLocation>().SetAndAddText("LevelKey", $" {levelNumber}");
        coinsText.text = "+" + coinsValue.ToString();
        StartCoroutine(SetCoinsAfter(smoothTime * 2, coinsValue));
    }
    IEnumerator SetCoinsAfter(float time, int coinsValue)
    {
        yield return new WaitForSeconds(time);
        // Splits the reward into coins of coinValue plus one remainder coin; e.g. 47 with
        // coinValue 10 gives four coins of 10 and one of 7, with the second SetCoin argument
        // growing 0.03 per coin.
        var num = Mathf.FloorToInt((float)coinsValue / (float)coinValue);
        for (int i = 0; i < num; i++)
        {
            var obj = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            obj.transform.position = coinsText.transform.position;
            obj.GetComponent<CoinObject>().SetCoin(coinValue, 0.15f + 0.03f * i, 0.35f);
        }
        var rem = coinsValue - num * coinValue;
        if (rem > 0)
        {
            var obj = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            obj.transform.position = coinsText.transform.position;
            obj.GetComponent<CoinObject>().SetCoin(rem, 0.15f + 0.03f * num, 0.35f);
        }
    }
    public void SetGoal(bool state, int[] type)
    {
        var obj = Instantiate(goals.goalPrefab, Vector3.zero, Quaternion.identity, goals.goalsParent);
        obj.transform.SetParent(goals.goalsParent);
        obj.GetComponent<GoalDataInPanel>().SetGoal(state, type);
        // More than three icons set the parent scale to 0.9; RemoveGoals does not reset it.
        if (goals.goalsParent.childCount > 3)
            goals.goalsParent.localScale = new Vector3(0.9f, 0.9f, 1);
    }
    public void RemoveGoals()
    {
        // Destroy takes effect at frame end, so childCount in a same-frame SetGoal still includes
        // these children.
        foreach (Transform child in goals.goalsParent)
        {
            Destroy(child.gameObject);
        }
    }
}
