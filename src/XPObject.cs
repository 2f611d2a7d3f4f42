using System.Collections;
using UnityEngine;

/// <summary>
/// One piece of a mission's XP reward, shown flying to the rank bar (tag "Level"). It only shows
/// the value: the XP itself is added by Mission.AddXP.
/// </summary>
public class XPObject : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text text;

    [SerializeField]
    private float time = 0.35f;

    public void SetXP(int value, float delay)
    {
        text.text = value.ToString();
        StartCoroutine(FlyToRankBar(delay));
    }

    private IEnumerator FlyToRankBar(float delay)
    {
        yield return CoinObject.FlyTo(transform, "Level", delay, time);
        Destroy(gameObject);
    }
}
