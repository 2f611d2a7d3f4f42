/*
 * Plays the spin sound on each trigger entry once EnableSound has turned the collider on.
 */
using UnityEngine;

public class Pointer : MonoBehaviour
{
    [SerializeField] private AudioSource spinAudio;
    [SerializeField] private BoxCollider2D col;
    public void EnableSound() => col.enabled = true;
    public void OnTriggerEnter2D(Collider2D col) => spinAudio.Play();
}
