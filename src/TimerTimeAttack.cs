using UnityEngine;

/// <summary>
/// A time-attack countdown label that registers itself with SaveData and shows the remaining time,
/// or hides itself when time attack is locked. When pressed, it plays a click sound and passes this
/// object's position and the time-attack level number to the MapSpawner.
/// </summary>
public class TimerTimeAttack : Timer
{
    [SerializeField]
    private AudioClip buttonClick;

    void Awake()
    {
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        if (isButton)
            sd.SetTimeAttackButton(gameObject);

        if (sd.GetTimeAttack().isUnlocked)
        {
            PrintTime((int)(sd.GetTimeAttack().endUnixTime - sd.GetTimeAttack().currentUnixTime));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OpenTimeAttack()
    {
        if (buttonClick != null)
        {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }

        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // The final argument marks this request as a time-attack request.
        GameObject.FindGameObjectWithTag("MapSystem").GetComponent<MapSpawner>().GetLevelNumber(transform.position, sd.GetLevelNumberForTimeAttack(), true);
    }
}
