/*
 * Plays numberOfClipsInClick clips, each picked at random from clips, on the "Sounds" AudioSource.
 */
using UnityEngine;

public class PlayAudioClipsAfterClick : MonoBehaviour
{
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private int numberOfClipsInClick;

    public void PlayAudio()
    {
        var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Picks can repeat, PlayOneShot lets the clips overlap, and a count of zero plays nothing.
        for (int i = 0; i < numberOfClipsInClick; i ++)
        {
            source.PlayOneShot(clips[Random.Range(0,clips.Length)], source.volume);
        }
    }
}
