/*
 * Covers scene changes with a faded CanvasGroup. On Awake the group starts opaque and fades out,
 * then stops blocking clicks. SetSceneToOpen saves data and then either loads the scene at once or
 * fades the group in, loading the scene when it is nearly opaque. transitionClips needs at least
 * three entries: the opening fade uses index 2, and the closing fade uses 0 or 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransition : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup cg;
    [SerializeField]
    private float smoothTime = 0.33f;

    private string sceneName = "";
    [SerializeField]
    private bool playOnClose = true;

    private float velocityOpen;
    private float velocityClose;

    private bool hasToOpen = false;
    private bool hasToClose = false;

    [SerializeField]
    private AudioClip[] transitionClips;

    void Awake()
    {
        //ожидание перед открытием экрана
        cg.alpha = 1;
        hasToClose = true;
        if (playOnClose)
        {
            var s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            // Index 2 is reserved for this fade-out clip. Open draws only from 0 and 1.
            s.PlayOneShot(transitionClips[2], s.volume);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref velocityOpen, smoothTime);
            if(cg.alpha > 0.99f)
            {
                hasToOpen = false;
                // The fade-in ends here with the load, so alpha stays near 1 until the new scene
                // replaces this object.
                SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            }
        }

        if(hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref velocityClose, smoothTime);
            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0f;
                // Once invisible, the group stops blocking raycasts, so the UI underneath becomes
                // clickable.
                cg.blocksRaycasts = false;
            }
        }
    }

    private void Open()
    {
        hasToOpen = true;
        // Raycasts are blocked at once so that no clicks reach the old scene during the fade.
        cg.blocksRaycasts = true;
        var s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        s.PlayOneShot(transitionClips[Random.Range(0, 2)], s.volume);
    }

    //отобразить черный экран, при его отображении загрузить нужную сцену (по умолчанию openNow = false)
    public void SetSceneToOpen(string scene, bool openNow = false)
    {
        var pd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // Data is written before the scene changes, on both the immediate path and the faded path.
        pd.WriteFile(true);
        sceneName = scene;
        if(openNow)
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        else
            Open();
    }
}
