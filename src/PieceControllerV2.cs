using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PieceControllerV2 : MonoBehaviour
{

    #region Variables

    [Header("References")]
    [SerializeField] private GridControllerV2 GCv2;

    [Header("Jewel Objects")]
    [SerializeField] private SpriteRenderer sprt;
    [SerializeField] private Animator animator;

    [Header("Jewel Info")]
    public Vector2Int position;
    public Color color;
    public Type type;

    public bool isMoving = false;
    public bool swipe = false;
    public bool move = false;
    public bool destroyAfter = false;
    public bool vase = false;
    private bool isDestroyed = false;

    private Vector3[] movePositions;
    private int positionIndex;
    private Vector3 velocity = Vector3.zero;
    private float swipeTime;
    private float speed;
    [SerializeField] private Vector3 swipeEndPosition;

    private bool animationPlayed = false;

    [Header("Jewel Sprites")]
    [SerializeField] private Sprite[] jewelMainSprites;
    [SerializeField] private JewelTypeSprites[] jewelBombSprites;
    [SerializeField] private Sprite[] jewelSpecialSprites;

    [Header("Audio")]
    [SerializeField] private AudioClip destroyClip;
    [SerializeField] private AudioClip createBombClip;

    [Serializable]
    public struct JewelTypeSprites
    {
        public Sprite bombA;
        public Sprite bombH;
        public Sprite bombV;
    }

    public List<Vector2Int> movePositionsInt = new List<Vector2Int>();

    public enum Color
    {
        None,
        Color_1,
        Color_2,
        Color_3,
        Color_4,
        Color_5,
        Color_6,
        Color_7,
        NumberOfColors
    }

    public enum Type
    {
        None,
        Bomb_A, // Row and column clearer
        Bomb_H, // Horizontal clearer
        Bomb_V, // Vertical clearer
        ColorBomb,
        Dropper,
        NumberOfTypes
    }

    #endregion

    private void Start()
    {
        PlayAnimation("Idle");
    }

    private void Update()
    {
        if (isMoving && swipe)
        {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, swipeEndPosition, ref velocity, swipeTime);

            // The swipe ends once x and y are each within 0.01 of the target. Z is not checked.
            if (transform.localPosition.x > swipeEndPosition.x - 0.01f && transform.localPosition.x < swipeEndPosition.x + 0.01f &&
                    transform.localPosition.y > swipeEndPosition.y - 0.01f && transform.localPosition.y < swipeEndPosition.y + 0.01f)
            {
                swipe = false;
                isMoving = false;
            }
        }
        else if (isMoving && move)
        {
            // The path is finished. A piece flagged destroyAfter counts toward its colour goal and
            // removes itself. Any other piece clears its movement state.
            if (positionIndex >= movePositions.Length)
            {
                if (destroyAfter)
                {
                    GCv2.GS.SubstractJewelGoalByColor((int)color);
                    Destroy(gameObject);

                    move = false;
                }
                else
                {
                    move = false;
                    isMoving = false;
                    movePositions = null;
                }
            }
            else
            {
                // This local float hides the move field inside this block. It is the distance
                // allowed this frame: speed (1 / time) multiplied by deltaTime.
                float move = speed * Time.deltaTime;
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, movePositions[positionIndex], move);

                // FallEnd starts at 0.02 from the last waypoint, which is before the 0.01 arrival
                // check passes. animationPlayed keeps it to one play per Move call, and pieces
                // that destroy themselves after the move never play it.
                if (Vector3.Distance(transform.localPosition, movePositions[positionIndex]) < 0.02f && !animationPlayed &&
                        !destroyAfter && positionIndex == movePositions.Length - 1)
                {
                    animationPlayed = true;
                    PlayAnimation("FallEnd");
                }

                if (Vector3.Distance(transform.localPosition, movePositions[positionIndex]) < 0.01f)
                {
                    positionIndex++;
                }
            }
        }
        else if (isMoving && vase)
        {
            // A vase move works in world position, not local position. Here speed holds the
            // SmoothDamp smoothing time, not a rate.
            transform.position = Vector3.SmoothDamp(transform.position, movePositions[0], ref velocity, speed);
            if (Vector3.Distance(transform.position, movePositions[0]) < 0.01f)
            {
                vase = false;
                isMoving = false;
            }
        }
    }

    /// <summary>
    /// Set the position of the jewel, color and also the type
    /// </summary>
    /// <param name="pos">The position of the jewel in numbers</param>
    /// <param name="color">which type of color</param>
    /// <param name="type">Which type of special jewel</param>
    public void SetJewel(Vector2Int pos, int color, int type)
    {
        position = pos;
        // A colour code of 21 is read as a dropper: it gets no colour, and the type argument is
        // ignored.
        if (color == 21)
        {
            this.color = Color.None;
            this.type = Type.Dropper;
        }
        else
        {
            this.color = (Color)color;
            this.type = (Type)type;
        }

        Refresh();
    }

    /// <summary>
    /// Set the type of a jewel
    /// </summary>
    /// <param name="type">Which type to set</param>
    public void SetType(int type, bool substractGoal = true, bool playAudio = false)
    {
        // Types above Bomb_V (ColorBomb, Dropper) carry no colour. The colour is cleared before
        // the goal is subtracted, so for those types the goal call receives Color.None (0).
        if (type > 3)
        {
            color = Color.None;
        }

        if (substractGoal)
        {
            GCv2.GS.SubstractJewelGoalByColor((int)color);
        }

        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        if (playAudio)
        {
            if (type >= (int)Type.Bomb_A && type <= (int)Type.Bomb_V)
                audioSource.PlayOneShot(createBombClip, audioSource.volume);
        }

        this.type = (Type)type;
        Refresh();
    }

    /// <summary>
    /// Refresh the appearance of the jewel
    /// </summary>
    public void Refresh()
    {
        // Normal color
        if (color > 0)
        {
            // The sprite arrays are indexed by the Color value, with slot 0 for None. They
            // therefore need at least 8 entries for Color_7. A piece with no colour and type None
            // or a bomb type keeps its current sprite.
            if (type == Type.None)
                sprt.sprite = jewelMainSprites[(int)color];
            else if (type == Type.Bomb_A)
                sprt.sprite = jewelBombSprites[(int)color].bombA;
            else if (type == Type.Bomb_H)
                sprt.sprite = jewelBombSprites[(int)color].bombH;
            else if (type == Type.Bomb_V)
                sprt.sprite = jewelBombSprites[(int)color].bombV;
        }
        // Special jewel
        else if (type > Type.Bomb_V)
        {
            // ColorBomb uses special sprite 0 and Dropper uses special sprite 1.
            sprt.sprite = jewelSpecialSprites[(int)type - (int)Type.ColorBomb];
        }
    }

    /// <summary>
    /// Swipe the jewel to a bomb
    /// </summary>
    /// <param name="pos">The position of the underlying grid to swipe to</param>
    /// <param name="localPosition">The local position the jewel needs to move to</param>
    /// <param name="time">How much time it needs to swipe to there</param>
    public void Swipe(Vector2Int pos, Vector3 localPosition, float time)
    {
        // Swipes are ignored while any movement is running. The grid position changes at once,
        // before the animation ends.
        if (isMoving)
            return;

        position = pos;
        swipeEndPosition = localPosition;

        swipeTime = time;
        swipe = true;
        isMoving = true;
    }

    /// <summary>
    /// Move the jewel along its move positions, time per unit
    /// </summary>
    /// <param name="pos">The grid position to move to</param>
    /// <param name="time">How much time per unit</param>
    public void Move(Vector2Int pos, float time, bool animation = true)
    {
        vase = false;
        // Returns when there is no path, or when the target is the current cell and animation is
        // requested. With animation off, a move to the same cell still follows the path.
        if (movePositionsInt.Count == 0 || (pos.x == position.x && pos.y == position.y) && animation)
            return;

        movePositions = new Vector3[movePositionsInt.Count];
        for (int i = 0; i < movePositionsInt.Count; i++)
        {
            movePositions[i] = GCv2.GetWorldPosition(movePositionsInt[i]);
        }

        position = pos;
        // Time is per unit. For example, time 0.1 gives 10 units per second.
        speed = 1.0f / time;
        move = true;
        isMoving = true;

        if (animation)
        {
            animationPlayed = false;
            PlayAnimation("Fall");
        }
        else
            animationPlayed = true;
    }

    public void MoveIntoJewel(Vector2Int pos, float time)
    {
        // A cell with a special foreground loses a state instead of letting this piece move.
        if (GCv2.levelGrid[position.x, position.y].IsForegroundSpecial())
        {
            GCv2.levelGrid[position.x, position.y].SubstractStateFrom(2, false);
            return;
        }

        // The target cell is appended as the last waypoint, so the path ends on the jewel being
        // merged into.
        movePositionsInt.Add(pos);

        movePositions = new Vector3[movePositionsInt.Count];
        for (int i = 0; i < movePositionsInt.Count; i++)
        {
            movePositions[i] = GCv2.GetWorldPosition(movePositionsInt[i]);
        }

        // Lowering the sorting order draws this piece beneath the jewel it moves into.
        sprt.sortingOrder--;

        position = pos;
        speed = 1.0f / time;
        destroyAfter = true;
        move = true;
        isMoving = true;
    }

    public void MoveIntoVase(Vector3 position, float time)
    {
        speed = time;
        movePositions = new Vector3[1];
        movePositions[0] = position;
        vase = true;
        isMoving = true;
    }

    /// <summary>
    /// Set the grid controller for the jewel piece
    /// </summary>
    /// <param name="GCv2">The Grid Controller of the Grid Controller</param>
    public void SetGridController(GridControllerV2 GCv2)
    {
        this.GCv2 = GCv2;
    }

    /// <summary>
    /// Destroy the jewel and apply special effects to it, depends on what type of destroyment we do
    /// </summary>
    public void DestroyThisJewelExceptChangedJewel(PieceControllerV2 exceptJewel = null, bool destroyMainJewel = true, bool playAudio = true)
    {
        // A piece already destroyed this frame (Destroy waits for the frame's end) is not hit again.
        if (isDestroyed)
            return;
        // This needs an object tagged "Sounds" with an AudioSource. It is looked up on every call.
        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // A special foreground absorbs the hit, and the piece itself is left untouched.
        if (GCv2.levelGrid[position.x, position.y].IsForegroundSpecial())
        {
            GCv2.levelGrid[position.x, position.y].SubstractStateFrom(2, false);
            return;
        }
        isDestroyed = type == Type.None || (destroyMainJewel && IsJewelABomb());

        switch (type)
        {
            case Type.Bomb_A:
                // Clearing the type first means a later call on this piece takes the Type.None
                // branch instead of firing the bomb again. When destroyMainJewel is false, the
                // piece keeps its bomb type.
                if (destroyMainJewel)
                    type = Type.None;

                GCv2.ShowWowAnimation();

                GCv2.levelGrid[position.x, position.y].ShowDestroyAnimation("DestroyBig");

                // Call to the Grid Controller to destroy all jewels in the area
                // start point is the current jewel
                GCv2.DestroyJewelsInArea(this, exceptJewel, destroyMainJewel);
                if (playAudio)
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);

                GCv2.GS.SubstractJewelGoalByColor((int)color);
                break;
            case Type.Bomb_H:
                if (destroyMainJewel)
                    type = Type.None;

                GCv2.ShowWowAnimation();

                GCv2.levelGrid[position.x, position.y].ShowDestroyAnimation("DestroyH");

                // Call to the Grid Controller to destroy a line horizontal
                GCv2.DestroyJewelsHorizontal(this, exceptJewel, destroyMainJewel);
                if (playAudio)
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);

                GCv2.GS.SubstractJewelGoalByColor((int)color);
                break;
            case Type.Bomb_V:
                if (destroyMainJewel)
                    type = Type.None;

                GCv2.ShowWowAnimation();

                GCv2.levelGrid[position.x, position.y].ShowDestroyAnimation("DestroyV");
                // Call to the Grid Controller to destroy a line vertical
                GCv2.DestroyJewelsVertical(this, exceptJewel, destroyMainJewel);
                if (playAudio)
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);

                GCv2.GS.SubstractJewelGoalByColor((int)color);
                break;
            // Only plain pieces are destroyed here. ColorBomb and Dropper pieces fall through the
            // switch with no effect.
            case Type.None:
                GCv2.levelGrid[position.x, position.y].ShowDestroyAnimation("Destroy");

                GCv2.GS.SubstractJewelGoalByColor((int)color);
                Destroy(gameObject);
                break;
        }
    }

    public bool IsJewelABomb()
    {
        // This relies on Bomb_A, Bomb_H and Bomb_V being consecutive in the Type enum.
        return type >= Type.Bomb_A && type <= Type.Bomb_V;
    }

    public bool IsJewelAColorBomb()
    {
        return type == Type.ColorBomb;
    }

    public bool IsJewelADropper()
    {
        return type == Type.Dropper;
    }

    /// <summary>
    /// Check if the user has clicked on the jewel
    /// </summary>
    private void OnMouseDown()
    {
        // Return if we are shuffling or the cell is not playable
        if (GCv2.shuffling || !GCv2.levelGrid[position.x, position.y].IsPlayable)
            return;

        GCv2.SetDragPosition(position);

        GCv2.UsePowerIfSelectedOnJewel(this);
    }

    /// <summary>
    /// Returns the debugging information about it
    /// </summary>
    public override string ToString()
    {
        return $"Position: {position}, color: {color}, Type: {type}";
    }

    public void PlayAnimation(string animationName)
    {
        animator.Play(animationName);
    }

    public void ShowPiece(bool value)
    {
        if (value == false)
        {
            // The coroutine is stopped by name, which only matches because it was started by name.
            StopCoroutine("StartShowing");
            PlayAnimation("Idle");
        }
        else
        {
            StartCoroutine("StartShowing");
        }
    }

    private IEnumerator StartShowing()
    {
        // The reveal animation plays 7.5 seconds after showing is requested, unless
        // ShowPiece(false) cancels it first.
        yield return new WaitForSeconds(7.5f);
        PlayAnimation("ShowJewel");
    }

    public void PlayDestroySound()
    {
        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        audioSource.PlayOneShot(destroyClip, audioSource.volume);
    }

    private void OnValidate()
    {
        // Re-applies the sprite in the editor whenever inspector values change.
        Refresh();
    }
}
