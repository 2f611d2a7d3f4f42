/*
 * A settings panel that fades in and out with its background, using SmoothDamp on alpha. The
 * volume sliders write to SaveData and swap on/off icons at zero. The speaker buttons mute to zero
 * or restore a stored volume, tracked through mutedByButton and lastVolume. The language arrows
 * cycle through langImage, pass the index to Location and reload the localised texts. Start
 * applies the saved language and volumes, each volume only if its slider is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : Panel
{
    //ползунки (слайдеры) для регуляции громкости
    [SerializeField]
    private Slider soundSlider;
    [SerializeField]
    private Slider musicSlider;
    //иконки для громкости звуков и музыки
    [SerializeField]
    private Sprite soundOn, soundOff;
    [SerializeField]
    private Sprite musicOn, musicOff;
    [SerializeField]
    private Image soundImage, musicImage;

    [System.Serializable]
    public struct Language
    {
        public int langIndex;
        public Sprite[] langImage;
    }

    //языки
    [SerializeField]
    private Language lang;
    [SerializeField]
    private Image langImage;
    [SerializeField]
    private GetLocation gl;
    [SerializeField]
    private GetLocation gl2;

    private void Start()
    {
        background.alpha = 0;
        panel.alpha = 0;
        // The saved language is applied at startup, so the icon and the localised texts match it
        // before the panel is ever opened.
        SetLangByID(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLanguage(), false);
        if (musicSlider != null)
            LoadMusicVolume();
        if (soundSlider != null)
            LoadSoundVolume();
    }

    private void Update()
    {
        //плавное открытие панели
        if(hasToOpen)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 1, ref fVelocity, smoothTime);
            // panel copies background's alpha, so both fade as one.
            panel.alpha = background.alpha;
            if(background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if(hasToClose) //плавное закрытие панели
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 0, ref fVelocity, smoothTime);
            panel.alpha = background.alpha;
            if (background.alpha < 0.01f)
            {
                hasToClose = false;
                // After fading out, the object deactivates itself, so opening it again needs the
                // object re-enabled.
                this.gameObject.SetActive(false);
            }
        }
    }

    //функция срабатывает при изменении громкости музыки
    public void OnMusicSchange()
    {
        var data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // Zero still writes the volume. Only the icon differs from the nonzero branch.
        if (musicSlider.value == 0) //выключить музыку
        {
            musicImage.sprite = musicOff;
            data.SetMusicVolume(musicSlider.value);
        }
        else //включить музыку
        {
            musicImage.sprite = musicOn;
            // When the button muted the music, the first nonzero slider value also clears that
            // flag.
            if(data.GetMusic().mutedByButton)
                data.SetMusicMutedByButton(false);
            data.SetMusicVolume(musicSlider.value);
        }
    }

    //загружает сохранённое значение громкости музыки
    public void LoadMusicVolume()
    {
        musicSlider.value = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetMusic().volume;
        // The handler is called directly after setting the slider, so the icon and the muted flag
        // follow the loaded value.
        OnMusicSchange();
    }

    //функция срабатывает при изменении громкости звуков
    public void OnSoundSchange()
    {
        var data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (soundSlider.value == 0) //выключить звуки
        {
            soundImage.sprite = soundOff;
            data.SetSoundVolume(soundSlider.value);
        }
        else //включить звуки
        {
            soundImage.sprite = soundOn;
            if (data.GetSound().mutedByButton)
                data.SetSoundMutedByButton(false);
            data.SetSoundVolume(soundSlider.value);
        }
    }

    //загружает сохранённое значение громкости звуков
    public void LoadSoundVolume()
    {
        soundSlider.value = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetSound().volume;
        OnSoundSchange();
    }

    //при нажатии на спиикер - музыка либо включается, либо выключается
    public void ToggleMusic()
    {
        var data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // Restoring uses the volume saved at mute time. For example, muting at 0.6 stores 0.6,
        // sets 0, and a second press brings back 0.6.
        if(data.GetMusic().mutedByButton)
        {
            data.SetMusicVolume(data.GetMusic().lastVolume);
            data.SetMusicMutedByButton(false);
        }
        else
        {
            // The current volume must be stored before it is set to 0, or the restore would bring
            // back 0.
            data.SetMusicLastVolume();
            data.SetMusicVolume(0);
            data.SetMusicMutedByButton(true);
        }
        // The slider is synced last, then the handler runs. In the muted case the slider reads 0
        // and the off icon shows.
        musicSlider.value = data.GetMusic().volume;
        OnMusicSchange();
    }

    //при нажатии на спиикер - звуки либо включается, либо выключается
    public void ToggleSound()
    {
        var data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // The sound toggle mirrors the music toggle: the last volume is saved before zeroing, and
        // it is restored when the button-mute flag is set.
        if (data.GetSound().mutedByButton)
        {
            data.SetSoundVolume(data.GetSound().lastVolume);
            data.SetSoundMutedByButton(false);
        }
        else
        {
            data.SetSoundLastVolume();
            data.SetSoundVolume(0);
            data.SetSoundMutedByButton(true);
        }
        soundSlider.value = data.GetSound().volume;
        OnSoundSchange();
    }

    public void NextLang()
    {
        lang.langIndex++;
        // Wraps forward. With 3 images, index 2 becomes 3 and then resets to 0.
        if (lang.langIndex >= lang.langImage.Length)
            lang.langIndex = 0;
        langImage.sprite = lang.langImage[lang.langIndex];
        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(lang.langIndex);
        gl.Reload();
        gl2.Reload();
        FindAndChangeText();
    }

    public void PrevLang()
    {
        lang.langIndex--;
        // Wraps backward. Index 0 goes to the last image, Length − 1.
        if (lang.langIndex < 0)
            lang.langIndex = lang.langImage.Length - 1;
        langImage.sprite = lang.langImage[lang.langIndex];
        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(lang.langIndex);
        gl.Reload();
        gl2.Reload();
        FindAndChangeText();
    }

    public void SetLangByID(int id, bool reWrite = true)
    {
        // Without a language image nothing is applied, including the call to Location.
        if (langImage == null)
            return;
        // An id at or above the number of images falls back to language 0.
        if (id >= lang.langImage.Length)
            id = 0;
        lang.langIndex = id;
        langImage.sprite = lang.langImage[id];
        var data = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        data.SetLanguage(id);
        gl.Reload();
        gl2.Reload();
        FindAndChangeText();
    }

    private void FindAndChangeText()
    {
        // FindGameObjectsWithTag returns only active objects, so texts on inactive objects are not
        // reloaded here. Every tagged object needs a GetLocation component.
        var texts = GameObject.FindGameObjectsWithTag("TextToChange");
        foreach (var text in texts)
        {
            var t = text.GetComponent<GetLocation>();
            t.Reload();
        }
    }
}
