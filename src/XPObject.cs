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
        yield return new WaitForSeconds(delay);

        GameObject rankBar = GameObject.FindGameObjectWithTag("Level");
        Vector3 velocity = Vector3.zero;

        // Same easing as CoinObject: a quarter of the flight time as smoothing.
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            transform.position = Vector3.SmoothDamp(transform.position, rankBar.transform.position, ref velocity, time / 4f);
            yield return null;
        }

        Destroy(gameObject);
    }
}
