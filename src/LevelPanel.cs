/*
 * Level start popup. Open records the mode and chosen level in SaveData, sets the title, places
 * the panel at the given position and creates one goal icon per displayable goal. Update then
 * grows and fades the panel in, or shrinks it back to where it opened and deactivates it. Play
 * starts the Level scene, first locking time attack when that mode is shown.
 */
using UnityEngine;
using TMPro;

public class LevelPanel : Panel
{
    [Header("Level Changing objects")]
    [SerializeField]
    private TMP_Text levelText;

    [SerializeField]
    private GameObject goalPrefab;
    [SerializeField]
    private Transform goalsParent;

    [SerializeField]
    private Transform powersPanel;

    [SerializeField]
    private Panel powersInfoPanel;
    [SerializeField]
    private AudioClip buttonClick;

    

    /// <summary>
    /// Separate SmoothDamp velocities for scale and position, because sharing one would mix the two
    /// motions.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;

    /// <summary>
    /// startPos is where Open placed the panel and where closing sends it back.
    /// </summary>
    private Vector3 startPos;
    private Vector3 endPos;

     void OnEnable()
    {
        this.background.alpha = 0;
        this.panel.transform.localScale = Vector3.zero;
        this.panel.alpha = 1f;

        // Clears the icons from the previous opening, so SetGoals does not stack new ones on top
        // of old ones.
        foreach (Transform t in goalsParent)
        {
            Destroy(t.gameObject);
        }
    }

    void Update()
    {
        if(hasToOpen == true)
        {
            this.background.alpha = Mathf.SmoothDamp(this.background.alpha, 1f, ref this.fVelocity, this.smoothTime);
            this.panel.transform.localScale = Vector3.SmoothDamp(this.panel.transform.localScale, Vector3.one, ref this.velocity, this.smoothTime);
            this.panel.transform.position = Vector3.SmoothDamp(this.panel.transform.position, endPos, ref this.velocity2, this.smoothTime);
            

            // Opening ends on alpha alone, so scale and position stop updating once alpha passes
            // 0.99.
            if(this.background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if(hasToClose == true)
        {
            this.background.alpha = Mathf.SmoothDamp(this.background.alpha, 0f, ref this.fVelocity, this.smoothTime);
            this.panel.transform.localScale = Vector3.SmoothDamp(this.panel.transform.localScale, Vector3.zero, ref this.velocity, this.smoothTime);
            this.panel.transform.position = Vector3.SmoothDamp(this.panel.transform.position, startPos, ref this.velocity2, this.smoothTime);

            if(this.background.alpha < 0.01f)
            {
                hasToClose = false;
                this.gameObject.SetActive(false);
            }
        }
    }

    public void Open(Vector3 pos, int num, bool timeAttack = false)
    {
        SaveData s = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        if(!timeAttack)
        {
            s.playingTimeAttack = false;
            // The title is the LevelKey text plus a space and the number. The number is kept as a
            // suffix, so GetLocation.Reload adds it back.
            levelText.gameObject.GetComponent<GetLocation>().SetAndAddText("LevelKey", string.Format(" {0}", num));
        }
        else
        {
            s.playingTimeAttack = true;
            // Plain key with no suffix, which Play relies on when it compares the title.
            levelText.gameObject.GetComponent<GetLocation>().SetText("TimeAttackKey");

        }

        this.startPos = pos;
        this.panel.transform.position = this.startPos;
        this.hasToOpen = true;
        this.hasToClose = false;

        AudioSource s_s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Plays the second transition clip from Panel.
        s_s.PlayOneShot(transitionClips[1], s_s.volume);

        // Goals come from the level's own number, in time attack too.
        this.SetGoals(GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfLevel(num).goals);

        if(!timeAttack)
        {
            // Only normal play updates the chosen level; time attack leaves the previous choice.
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().ChoosenLevel = num;
        }
    }


    public void SetGoals(LevelDataJson.Goal[] goalsData)
    {

        int index = 0;
        for (int i = 0; i < goalsData.Length; i++)
        {
            // Icons are made only for types below 3 and type 5, so types 3 and 4 get none. index
            // counts the icons made.
            if(goalsData[i].goalIndex[0] < 3 || goalsData[i].goalIndex[0] == 5)
            {
                GameObject g = Instantiate(goalPrefab, Vector3.zero, Quaternion.identity, goalsParent);
                g.name = "goal_"+index;
                g.transform.SetParent(goalsParent);
                GoalData data = g.GetComponent<GoalData>();
                data.Index = goalsData[i].goalValue;
                data.Type = goalsData[i].goalIndex;

                index++;
            }
        }
        // Four or more icons scale the goals parent to 0.8; three or fewer reset it to 1.
        if(index > 3)
        {
            this.goalsParent.localScale = Vector3.one * 0.8f;
        }
        else
        {
            this.goalsParent.localScale = Vector3.one;
        }
    }

    public void Play()
    {
        if(buttonClick != null)
        {
            AudioSource s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            s.PlayOneShot(buttonClick, s.volume);
        }
        // Detects time attack from the displayed title. It matches only when Open used SetText
        // with TimeAttackKey in the current language.
        if(levelText.text == levelText.gameObject.GetComponent<GetLocation>().GetTranslate("TimeAttackKey"))
        {
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LockTimeAttack();
        }
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("Level", false);
    }

    public void SavePowers()
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetPower(powersPanel);
    }

    public void OpenInfo()
    {
        if(buttonClick != null)
        {
            AudioSource s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            s.PlayOneShot(buttonClick, s.volume);
        }
        this.powersInfoPanel.gameObject.SetActive(true);
        this.powersInfoPanel.Open();
    }
}
