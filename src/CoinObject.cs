using System.Collections;
using UnityEngine;

/// <summary>
/// One coin of a reward: waits, flies to the coins counter (tag "Coins"), pays its value into
/// SaveData there and destroys itself. The callers pay the reward only through these coins.
/// </summary>
public class CoinObject : MonoBehaviour
{
    private int value;

    public void SetCoin(int value, float delay, float time)
    {
        this.value = value;
        StartCoroutine(FlyToCounter(delay, time));
    }

    private IEnumerator FlyToCounter(float delay, float time)
    {
        yield return FlyTo(transform, "Coins", delay, time);

        // The setter refreshes every coins counter.
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value += value;
        Destroy(gameObject);
    }

    /// <summary>Waits, then flies the mover to the object tagged so over the given time.</summary>
    public static IEnumerator FlyTo(Transform mover, string tag, float delay, float time)
    {
        yield return new WaitForSeconds(delay);

        GameObject target = GameObject.FindGameObjectWithTag(tag);
        Vector3 velocity = Vector3.zero;

        // A quarter of the flight time as smoothing brings the mover within a fraction of a
        // percent of the target by the end of the flight, easing out as it arrives.
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            mover.position = Vector3.SmoothDamp(mover.position, target.transform.position, ref velocity, time / 4f);
            yield return null;
        }
    }
}
