/*
 * Plays a chest-opening sequence and then picks a prize. Each enable restarts the sequence, and
 * Update runs its stages through flags that each hand over to the next. The panel fades in. After
 * one second the effect fades in. The opened sprites are then shown, the chest jumps to 1.5 scale
 * and a clip plays. The effect then fades out while the chest shrinks back to 1. After 0.2 s the
 * prize type and amount are drawn against chestPrice and shown in winPanel. chestPrice must be set
 * before that point. GetPrizes hands the last prize out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenningChestPanel : MonoBehaviour
{
    [SerializeField]
    private Image bg;
    [SerializeField]
    private Image chest;
    [SerializeField]
    private CanvasGroup cg;
    [SerializeField]
    private CanvasGroup effect;
    /// <summary>
    /// SmoothDamp state for the chest scale. It must persist across frames, so it is a field rather
    /// than a local.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    [SerializeField]
    private float smoothTime = 1.0f;
    [SerializeField]
    private float smoothTimeChest = 1.0f;
    [SerializeField]
    private float smoothTimeEffect = 1.0f;

    private float fVelocity = 0;
    /// <summary>
    /// The effect fade-in and fade-out share this velocity. That works only because the else-if in
    /// Update never runs both fades in the same frame.
    /// </summary>
    private float fVelocityEffect = 0;

    [SerializeField]
    private AudioClip openClip, pulseClip;

    [SerializeField]
    private Sprite bgOpened;
    [SerializeField]
    private Sprite chestOpened;
    [SerializeField]
    private Sprite chestClosed;
    [SerializeField]
    private GameObject winPanel;
    [System.Serializable]
    public struct Item //структура, содержащая ссылку на изображение объекта, который может выпасть из сундука, и его стандартное значение
    {
        public int defaultValue;
        public Sprite sprite;
    }

    [System.Serializable]
    public struct Prize //структура, содержащая массив призов, тип варианта, выпавшего игроку, и его значение
    {
        public Item[] itemsToWin;
        public int type;
        /// <summary>
        /// Holds the amount granted. OpenWinPanelAfter sets it to chestPrice divided by the item
        /// value chosen in CalculateTypeAndIndex.
        /// </summary>
        public int index;
    }

    [SerializeField]
    private Prize prizeItem;

    //переменные, которые отвечают за работу кода
    private bool hasToOpen = false;
    private bool hasToScale = false;
    private bool hasToOpenEffect = false;
    private bool hasToCloseEffect = false;
    
    /// <summary>
    /// Delay before the next pulse sound. Each pulse multiplies it by 0.75, so the waits run 1.125
    /// s, then 0.84 s, then 0.63 s, and so on.
    /// </summary>
    private float time = 1.5f;
    /// <summary>
    /// Once set, PlayPulseSound leaves its loop at its next wake-up.
    /// </summary>
    private bool stop = false;
    public int chestPrice;

    private void OnEnable()
    {
        cg.alpha = 0.0f;
        chest.sprite = chestClosed;
        hasToOpen = true;
    }

    private void Update()
    {
        if (hasToOpen) //показать панель открытия сундука
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1.0f, ref fVelocity, smoothTime);
            // SmoothDamp only approaches its target, so a 0.99 threshold ends the stage instead of
            // waiting for exactly 1.
            if(cg.alpha > 0.99f)
            {
                hasToOpen = false;
                // The flag is cleared before the coroutine starts, so the delayed effect is
                // scheduled exactly once.
                StartCoroutine(OpenEffectAfter(1.0f));
            }
        }

        if(hasToScale) //показать "вылетающий" сундук
        {
            chest.transform.localScale = Vector3.SmoothDamp(chest.transform.localScale, Vector3.one, ref velocity, smoothTimeChest);
            // Only x is checked because the chest scales uniformly. Once it is within 1.010, the
            // scale is snapped to exactly one and the win panel is scheduled.
            if(chest.transform.localScale.x < 1.010f)
            {
                hasToScale = false;
                chest.transform.localScale = Vector3.one;
                StartCoroutine(OpenWinPanelAfter(0.2f));
            }
        }

        if(hasToOpenEffect) //открыть эффект открытия сундука
        {
            effect.alpha = Mathf.SmoothDamp(effect.alpha, 1.0f, ref fVelocityEffect, smoothTimeEffect);
            if(effect.alpha > 0.99f)
            {
                hasToOpenEffect = false;
                chest.sprite = chestOpened;
                bg.sprite = bgOpened;
                // The chest jumps to 1.5 here so that the hasToScale stage shrinks it back to 1,
                // which gives a pop.
                chest.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                hasToCloseEffect = true;
                hasToScale = true;
                // An object tagged "Sounds" must exist with an AudioSource. FindGameObjectWithTag
                // returns null otherwise, and this line would throw.
                var audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                audio.PlayOneShot(openClip, audio.volume);
            }
        }
        else if(hasToCloseEffect) //закрыть на сундуке эффект открытия сундука
        {
            effect.alpha = Mathf.SmoothDamp(effect.alpha, 0.0f, ref fVelocityEffect, smoothTimeEffect);
            if(effect.alpha < 0.01f)
            {
                effect.alpha = 0.0f;
                hasToCloseEffect = false;
            }
        }
    }

    public IEnumerator OpenEffectAfter(float time)
    {
        yield return new WaitForSeconds(time);
        stop = true;
        hasToOpenEffect = true;
        
    }

    //открыть панель с выигранным призом
    public IEnumerator OpenWinPanelAfter(float time)
    {
        yield return new WaitForSeconds(time);
        //расчитать среднее значение монет за уровень
        float meanValue = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetAvgCoinsValueForCurrnetMaxLevel();
        List<int> indexes = new List<int>(); //список индексов из массива, которые ещё проверялись (чтоб не проверять их и уменьшить нагрузку на CPU)
        int[] props = CalculateTypeAndIndex(meanValue, indexes);
        prizeItem.type = props[0];
        // The prize count is the chest price over the chosen item's value. For example, chestPrice
        // 200 and value 40 give 5.
        prizeItem.index = Mathf.RoundToInt(chestPrice / (float)props[1]);
        winPanel.SetActive(true);
        winPanel.GetComponent<WinPanelShop>().SetItem(prizeItem.itemsToWin[prizeItem.type].sprite, prizeItem.type, prizeItem.index);
    }

    //расчет значения призового объекта. Если выигрыш слишком мал - рекурсивно отбрасывает данный варианта проверяет другие
    private int[] CalculateTypeAndIndex(float mainValue, List<int> indexes)
    {
        // Draws a random type, prices it from mainValue and retries on a new draw whenever that
        // price exceeds chestPrice. Rejected types are collected in indexes.
        int newIndex = 0;
        int type = 0;
        type = Random.Range(0, prizeItem.itemsToWin.Length);
        // A type that was already rejected is redrawn by recursion, and each call makes a fresh
        // random draw. This continues until an unrejected type turns up or every type has been
        // rejected.
        if(indexes.Contains(type) && prizeItem.itemsToWin.Length != indexes.Count)
        {
            return CalculateTypeAndIndex(mainValue, indexes);
        }
        else if(prizeItem.itemsToWin.Length == indexes.Count)
        {
            // When every type has been rejected, the prize falls back to type 1 with value 200.
            type = 1;
            newIndex = 200;
        }
        else
        {
            // The price scales defaultValue by mainValue over 125. For example, 7 × 100 / 125 =
            // 5.6, which rounds to 6.
            newIndex = Mathf.RoundToInt((prizeItem.itemsToWin[type].defaultValue * mainValue) / 125f);
            if (newIndex % 5 != 0)
                newIndex = Mathf.RoundToInt((newIndex / 5) * 5);
        }
        
        // Too expensive a type is remembered and the draw repeats, so the returned value never
        // exceeds chestPrice, apart from the fixed fallback.
        if(newIndex > chestPrice)
        {
            indexes.Add(type);
            return CalculateTypeAndIndex(mainValue, indexes);
        }
        else
            return new int[] { type, newIndex};
    }

    //создание звукового эффекта - сундук готовится к открытию
    private IEnumerator PlayPulseSound()
    {
        time *= 0.75f;
        yield return new WaitForSeconds(time);
        if (stop)
        {
            yield break;
        }
        var audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        audio.PlayOneShot(pulseClip, audio.volume);
        // Unity runs a yielded IEnumerator as a nested coroutine, so each pulse waits for the next
        // one. The chain ends only when stop is set.
        yield return PlayPulseSound();
    }

    //функция, которая отправляет выигранный приз в вызывающий метод
    public Prize GetPrizes()
    {
        // Prize is a struct and is returned as a copy. The itemsToWin array inside it is still the
        // same array.
        return prizeItem;
    }
}
