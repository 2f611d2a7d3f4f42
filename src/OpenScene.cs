/*
 * Button handlers: one changes scenes with an optional click sound, the other passes a shop state
 * to SaveData.
 */
using UnityEngine;

public class OpenScene : MonoBehaviour
{
    [SerializeField] private AudioClip buttonClick;

    public void OpenSceneByName(string sceneName)
    {
        // The scene opens through the SceneTransition on the object tagged "Transition", not
        // through a direct load.
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen(sceneName, false);
        if (buttonClick != null)
        {
            var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            source.PlayOneShot(buttonClick, source.volume);
        }
    }

    public void ChangeShopType(int i)
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetShopState(i);
    }
}
