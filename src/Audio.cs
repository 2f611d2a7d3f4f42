/*
 * Restarts the audio source, switching clips when one is given; passing the clip already assigned
 * does nothing.
 */
using UnityEngine;
using UnityEngine.Audio;
public class Audio : MonoBehaviour
{
    [SerializeField] AudioSource audioSource;
    public void PlayInLoop(AudioClip ac = null)
    {
        if (ac == audioSource.clip)
            return;
        if (ac != null)
            audioSource.clip = ac;
        audioSource.Stop();
        audioSource.Play();
    }
}
