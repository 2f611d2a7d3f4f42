/*
 * On each enable, starts the AudioSource tagged "Music" only when it is not already playing, so a
 * running track is not restarted.
 */
using UnityEngine;

public class ReloadAudio : MonoBehaviour
{
    private void OnEnable()
    {
        if (!GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().isPlaying)
        {
            GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Play();
        }    
    }
}
