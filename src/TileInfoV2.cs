/*
 * Holds the state of one grid cell: its coordinates, flags that other code reads and writes
 * through the properties, a checkerboard background, outline pieces, and three layers of
 * SpecialTile entries. Hits and additions arrive through SubstractStone, SubstractStateFrom,
 * AddStateTo or FindAndSetSpecial. Each of these changes an entry's State, plays a sound and a
 * debris animation, and reports goals through GCv2.GS. All except SubstractStone then recompute
 * IsPlayable from IsSpecialTile, which also switches the click collider on or off. GCv2 must be
 * assigned, in the inspector or through SetGridController, before any of these paths run or the
 * tile is clicked.
 */
using UnityEngine;

public class TileInfoV2 : MonoBehaviour
{
    bool isPlayable;
    bool isSpawnPoint;
    bool isTheLowestTile;
    bool isUnderTileThatCantBeFill;
    /// <summary>
    /// canBeFilled starts true and direction starts at 8; this class only stores them and hands
    /// them out through the properties below.
    /// </summary>
    bool canBeFilled = true;
    int direction = 8;

    [Header("Tile Info")]
    public Vector2Int position;

    [Header("References")]
    [SerializeField]
    Animator indicator;
    [SerializeField]
    Animator destroyIndicator;
    [SerializeField]
    Animator destroyIndicatorBombHV;
    [SerializeField]
    GameObject fallPart1;
    [SerializeField]
    GameObject fallPart2;
    [SerializeField]
    GameObject arrow;
    [SerializeField]
    BoxCollider2D col;
    [SerializeField]
    GridControllerV2 GCv2;
    [SerializeField]
    SpriteRenderer bg;
    /// <summary>
    /// SetOutlines only ever activates elements of these arrays and never deactivates any, so
    /// repeated calls add pieces and never remove them.
    /// </summary>
    [SerializeField]
    GameObject[] LT;
    [SerializeField]
    GameObject[] RT;
    [SerializeField]
    GameObject[] LB;
    [SerializeField]
    GameObject[] RB;
    [SerializeField]
    GameObject[] HL;
    [SerializeField]
    GameObject[] VL;

    [Header("Others")]
    [SerializeField]
    Sprite bg1;
    [SerializeField]
    Sprite bg2;

    [Header("Special")]
    [SerializeField]
    SpecialTile[] tileSpecialObjects;
    [SerializeField]
    SpecialTile[] backgroundSpecialObjects;
    [SerializeField]
    SpecialTile[] foregroundSpecialObjects;

    public bool IsPlayable{
        get { return isPlayable; }
        set { isPlayable = value; }
    }

    public bool IsSpawnPoint{
        get { return isSpawnPoint; }
        set { isSpawnPoint = value; }
    }

    public bool IsTheLowestTile{
        get { return isTheLowestTile; }
        set {
            isTheLowestTile = value;
            // The arrow object is shown exactly while the tile is flagged as lowest, and hidden
            // when the flag is cleared.
            arrow.SetActive(isTheLowestTile);
        }
    }

    public bool IsUnderTileThatCantBeFill{
        get { return isUnderTileThatCantBeFill; }
        set { isUnderTileThatCantBeFill = value; }
    }

    public bool CanBeFilled{
        get { return canBeFilled; }
        set { canBeFilled = value; }
    }

    public int Direction{
        get { return direction; }
        set { direction = value; }
    }

    public void SetTileInfo(int x, int y, bool isPlayable, bool isSpawnPoint = false){
        position.x = x;
        position.y = y;

        // Picks the background by checkerboard parity: (0,0) and (1,1) get bg1, while (1,0) and
        // (0,1) get bg2. A negative odd coordinate gives a remainder of -1, which the != 0 test
        // still counts as odd.
        bool sameParity = (x % 2 == 0 && y % 2 == 0) || (x % 2 != 0 && y % 2 != 0);
        bg.sprite = sameParity ? bg1 : bg2;

        IsPlayable = isPlayable;
        IsSpawnPoint = isSpawnPoint;

        if(!isPlayable){
            // A non-playable tile hides its own sprite by setting alpha to 0. A playable tile's
            // color is not restored here.
            GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
        }
    }

    public void SetGridController(GridControllerV2 GCv2){
        this.GCv2 = GCv2;
    }

    public void SetOutlines(bool[,] emptyTilesAround){
        // A 3x3 grid of neighbour flags. The centre cell [1,1] is never read. Each piece depends
        // only on the listed cells being true or false.
        var e = emptyTilesAround;

        // Edge pieces need one false cell. The extra HL and VL pieces also need a false corner
        // next to that edge and a true cell on the adjacent side. For example, HL[2] lights when
        // e[0,1] and e[0,2] are false and e[1,2] is true.
        if(!e[0, 1]) HL[0].SetActive(true);
        if(!e[2, 1]) HL[1].SetActive(true);
        if(!e[0, 1] && !e[0, 2] && e[1, 2]) HL[2].SetActive(true);
        if(!e[2, 0] && !e[2, 1] && e[1, 0]) HL[3].SetActive(true);

        if(!e[1, 2]) VL[0].SetActive(true);
        if(!e[1, 0]) VL[1].SetActive(true);
        if(!e[0, 2] && !e[1, 2] && e[0, 1]) VL[2].SetActive(true);
        if(!e[1, 0] && !e[2, 0] && e[2, 1]) VL[3].SetActive(true);

        // Each of these four corners lights only when all three cells around it are false.
        if(!e[0, 0] && !e[0, 1] && !e[1, 0]) LT[0].SetActive(true);
        if(!e[0, 1] && !e[0, 2] && !e[1, 2]) RT[3].SetActive(true);
        if(!e[1, 0] && !e[2, 0] && !e[2, 1]) LB[2].SetActive(true);
        if(!e[2, 1] && !e[2, 2] && !e[1, 2]) RB[1].SetActive(true);

        // Each of these lights when its diagonal cell is false and both cells beside it are true.
        if(!e[0, 0] && e[1, 0] && e[0, 1]) LT[1].SetActive(true);
        if(!e[0, 2] && e[0, 1] && e[1, 2]) RT[2].SetActive(true);
        if(!e[2, 0] && e[1, 0] && e[2, 1]) LB[3].SetActive(true);
        if(!e[2, 2] && e[2, 1] && e[1, 2]) RB[0].SetActive(true);

        // These pair one false cell with a true corner beside it. For example, LT[3] lights when
        // e[1,0] is false and e[0,0] is true.
        if(!e[1, 0] && e[0, 0]) LT[3].SetActive(true);
        if(!e[1, 2] && e[0, 2]) RT[0].SetActive(true);
        if(!e[0, 1] && e[0, 0]) LT[2].SetActive(true);
        if(!e[0, 1] && e[0, 2]) RT[1].SetActive(true);
    }

    public void FindAndSetSpecial(int type, int subtype, int state){
        if(type == 0){
            // subtype indexes straight into the layer array, so a value outside its bounds throws.
            // A type outside 0 to 2 changes nothing but still recomputes IsPlayable below.
            tileSpecialObjects[subtype].State = state;
        }else if(type == 1){
            backgroundSpecialObjects[subtype].State = state;
        }else if(type == 2){
            foregroundSpecialObjects[subtype].State = state;
        }

        // Every state-changing method ends with this recompute, which also keeps the collider in
        // step with the tile and foreground layers.
        IsPlayable = !IsSpecialTile();
    }

    /// <summary>
    /// Each standing Stone entry loses one state per call and reports goal 6 every time, even if it
    /// does not reach zero.
    /// </summary>
    public void SubstractStone(){
        for (int i = 0; i < tileSpecialObjects.Length; i++)
        {
            // Only Stone entries that are still active take part. Other names and spent stones are
            // skipped.
            if(tileSpecialObjects[i].name != "Stone" || !tileSpecialObjects[i].IsSpecial)
                continue;

            // Stones always use the end pieces when the entry has them, whatever state is left
            // after the decrement.
            if(tileSpecialObjects[i].partsEnd.Length == 0)
                PlayFallAnimation(tileSpecialObjects[i].parts);
            else
                PlayFallAnimation(tileSpecialObjects[i].partsEnd);

            // Going through the setter updates the sprite stage. It also hides the renderer once
            // the state reaches 0.
            tileSpecialObjects[i].State--;
            GCv2.GS.SubstractTileGoalByColor(6);
            GCv2.GS.CountSpecialTileForMission(6);
        }
    }

    public void SubstractStateFrom(int type, bool stoneToo = false){
        if(type == 0){
            for (int i = 0; i < tileSpecialObjects.Length; i++)
            {
                if(!tileSpecialObjects[i].IsSpecial)
                    continue;

                // Stones in the tile layer are hit only when stoneToo is true. An unaffected stone
                // still goes through the branches below, but it gets no sound, no animation and no
                // goal report.
                bool affected = tileSpecialObjects[i].name != "Stone" || stoneToo;

                if(affected){
                    tileSpecialObjects[i].State--;
                    PlaySound(tileSpecialObjects[i].clip);
                }

                // A Pot always lands in this branch, because its setter forces the state back to
                // 9999. Each hit therefore reports goal 7 and the Pot is never cleared.
                if(tileSpecialObjects[i].State > 0){
                    if(affected)
                        PlayFallAnimation(tileSpecialObjects[i].parts);

                    if(tileSpecialObjects[i].name == "Pot"){
                        GCv2.GS.SubstractTileGoalByColor(7);
                        GCv2.GS.CountSpecialTileForMission(7);
                    }
                }else{
                    // An entry that reached 0 plays its end pieces if there are any. Otherwise it
                    // falls back to the normal parts.
                    if(affected){
                        if(tileSpecialObjects[i].partsEnd.Length == 0)
                            PlayFallAnimation(tileSpecialObjects[i].parts);
                        else
                            PlayFallAnimation(tileSpecialObjects[i].partsEnd);
                    }

                    // Goals are reported only when an entry is cleared. Box reports mission 3
                    // only, without SubstractTileGoalByColor.
                    string name = tileSpecialObjects[i].name;
                    if(name == "Box"){
                        GCv2.GS.CountSpecialTileForMission(3);
                    }else if(name == "Cake"){
                        GCv2.GS.SubstractTileGoalByColor(5);
                        GCv2.GS.CountSpecialTileForMission(5);
                    }else if(name == "Stone" && stoneToo){
                        GCv2.GS.SubstractTileGoalByColor(6);
                        GCv2.GS.CountSpecialTileForMission(6);
                    }else if(name == "Spreader"){
                        GCv2.GS.SubstractTileGoalByColor(9);
                        GCv2.GS.CountSpecialTileForMission(9);
                    }
                }
            }
        }else if(type == 1){
            for (int i = 0; i < backgroundSpecialObjects.Length; i++)
            {
                // Carpet entries are never reduced here; AddStateTo is the only place that changes
                // them.
                if(!backgroundSpecialObjects[i].IsSpecial || backgroundSpecialObjects[i].name == "Carpet")
                    continue;

                backgroundSpecialObjects[i].State--;
                PlaySound(backgroundSpecialObjects[i].clip);

                if(backgroundSpecialObjects[i].State > 0){
                    PlayFallAnimation(backgroundSpecialObjects[i].parts);
                }else{
                    if(backgroundSpecialObjects[i].partsEnd.Length == 0)
                        PlayFallAnimation(backgroundSpecialObjects[i].parts);
                    else
                        PlayFallAnimation(backgroundSpecialObjects[i].partsEnd);

                    // Example: a Slime at state 2 takes a hit, drops to 1 and plays its parts. The
                    // next hit brings it to 0, plays its end pieces and reports goal 2.
                    if(backgroundSpecialObjects[i].name == "Slime"){
                        GCv2.GS.SubstractTileGoalByColor(2);
                        GCv2.GS.CountSpecialTileForMission(2);
                    }
                }
            }
        }else if(type == 2){
            for (int i = 0; i < foregroundSpecialObjects.Length; i++)
            {
                if(!foregroundSpecialObjects[i].IsSpecial)
                    continue;

                foregroundSpecialObjects[i].State--;
                PlaySound(foregroundSpecialObjects[i].clip);

                if(foregroundSpecialObjects[i].State > 0){
                    PlayFallAnimation(foregroundSpecialObjects[i].parts);
                }else{
                    if(foregroundSpecialObjects[i].partsEnd.Length == 0)
                        PlayFallAnimation(foregroundSpecialObjects[i].parts);
                    else
                        PlayFallAnimation(foregroundSpecialObjects[i].partsEnd);

                    // A cleared Cage counts mission 4, with no color goal.
                    if(foregroundSpecialObjects[i].name == "Cage"){
                        GCv2.GS.CountSpecialTileForMission(4);
                    }
                }
            }
        }

        // Background entries are left out of IsSpecialTile, so clearing a Slime alone does not
        // change IsPlayable or the collider.
        IsPlayable = !IsSpecialTile();
    }

    /// <summary>
    /// Hits a single entry chosen by layer and index, and does nothing if that entry is not active.
    /// Unlike the overload above, Stone gets no special treatment: it takes the hit and reports
    /// goal 6 when it clears.
    /// </summary>
    public void SubstractStateFrom(int type, int subType){
        if(type == 0){
            if(tileSpecialObjects[subType].IsSpecial){
                tileSpecialObjects[subType].State--;
                PlaySound(tileSpecialObjects[subType].clip);

                if(tileSpecialObjects[subType].State > 0){
                    // The Pot report comes before the animation here, but it gives the same result
                    // as in the loop version: goal 7 is reported on every hit.
                    if(tileSpecialObjects[subType].name == "Pot"){
                        GCv2.GS.SubstractTileGoalByColor(7);
                        GCv2.GS.CountSpecialTileForMission(7);
                    }
                    PlayFallAnimation(tileSpecialObjects[subType].parts);
                }else{
                    if(tileSpecialObjects[subType].partsEnd.Length == 0)
                        PlayFallAnimation(tileSpecialObjects[subType].parts);
                    else
                        PlayFallAnimation(tileSpecialObjects[subType].partsEnd);

                    string name = tileSpecialObjects[subType].name;
                    if(name == "Box"){
                        GCv2.GS.CountSpecialTileForMission(3);
                    }else if(name == "Cake"){
                        GCv2.GS.SubstractTileGoalByColor(5);
                        GCv2.GS.CountSpecialTileForMission(5);
                    }else if(name == "Stone"){
                        GCv2.GS.SubstractTileGoalByColor(6);
                        GCv2.GS.CountSpecialTileForMission(6);
                    }else if(name == "Spreader"){
                        GCv2.GS.SubstractTileGoalByColor(9);
                        GCv2.GS.CountSpecialTileForMission(9);
                    }
                }
            }
        }else if(type == 1){
            if(backgroundSpecialObjects[subType].IsSpecial){
                backgroundSpecialObjects[subType].State--;
                PlaySound(backgroundSpecialObjects[subType].clip);

                if(backgroundSpecialObjects[subType].State > 0){
                    PlayFallAnimation(backgroundSpecialObjects[subType].parts);
                }else{
                    if(backgroundSpecialObjects[subType].partsEnd.Length == 0)
                        PlayFallAnimation(backgroundSpecialObjects[subType].parts);
                    else
                        PlayFallAnimation(backgroundSpecialObjects[subType].partsEnd);

                    if(backgroundSpecialObjects[subType].name == "Slime"){
                        GCv2.GS.SubstractTileGoalByColor(2);
                        GCv2.GS.CountSpecialTileForMission(2);
                    }
                }
            }
        }else if(type == 2){
            if(foregroundSpecialObjects[subType].IsSpecial){
                foregroundSpecialObjects[subType].State--;
                PlaySound(foregroundSpecialObjects[subType].clip);

                if(foregroundSpecialObjects[subType].State > 0){
                    PlayFallAnimation(foregroundSpecialObjects[subType].parts);
                }else{
                    if(foregroundSpecialObjects[subType].partsEnd.Length == 0)
                        PlayFallAnimation(foregroundSpecialObjects[subType].parts);
                    else
                        PlayFallAnimation(foregroundSpecialObjects[subType].partsEnd);

                    if(foregroundSpecialObjects[subType].name == "Cage"){
                        GCv2.GS.CountSpecialTileForMission(4);
                    }
                }
            }
        }

        IsPlayable = !IsSpecialTile();
    }

    public void AddStateTo(int type, string name){
        if(type == 0){
            for (int i = 0; i < tileSpecialObjects.Length; i++)
            {
                // Only the first entry whose name matches is raised, because of the break. An
                // entry at state 0 is raised to 1, which makes it active and shows its renderer
                // through the setter.
                if(tileSpecialObjects[i].name == name){
                    tileSpecialObjects[i].State++;
                    PlaySound(tileSpecialObjects[i].clip);
                    // Raising a Spreader adds to the spreader goal instead of reporting a cleared
                    // one.
                    if(name == "Spreader"){
                        GCv2.GS.AddSpreaderGoal();
                    }
                    break;
                }
            }
        }else if(type == 1){
            for (int i = 0; i < backgroundSpecialObjects.Length; i++)
            {
                if(backgroundSpecialObjects[i].name == name){
                    backgroundSpecialObjects[i].State++;
                    PlaySound(backgroundSpecialObjects[i].clip);
                    // Spreading a Carpet counts as progress: goal 8 is reported each time one
                    // grows.
                    if(name == "Carpet"){
                        GCv2.GS.SubstractTileGoalByColor(8);
                        GCv2.GS.CountSpecialTileForMission(8);
                    }
                    break;
                }
            }
        }else if(type == 2){
            for (int i = 0; i < foregroundSpecialObjects.Length; i++)
            {
                if(foregroundSpecialObjects[i].name == name){
                    PlaySound(foregroundSpecialObjects[i].clip);
                    foregroundSpecialObjects[i].State++;
                    break;
                }
            }
        }

        // If no name matched, nothing changes except the IsPlayable and collider recompute.
        IsPlayable = !IsSpecialTile();
    }

    void PlaySound(AudioClip clip){
        // Looks up the object tagged "Sounds" on every call. Such an object must exist, or the
        // chained GetComponent call throws a NullReferenceException.
        var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        source.PlayOneShot(clip, source.volume);
    }

    public void PlayFallAnimation(Sprite[] sprites){
        // An empty sprite array plays no animation.
        if(sprites.Length == 0)
            return;

        if(sprites.Length == 1){
            fallPart1.GetComponent<SpriteRenderer>().sprite = sprites[0];
            // With one sprite, only fallPart1 is used. A sprite whose name contains "parts" plays
            // a random "Fall1" to "Fall4" (the integer Random.Range excludes its upper bound 5).
            // Any other sprite plays "GoesUp".
            if(!sprites[0].name.Contains("parts")){
                fallPart1.GetComponent<Animator>().Play("GoesUp");
            }else{
                fallPart1.GetComponent<Animator>().Play("Fall" + Random.Range(1, 5).ToString());
            }
            return;
        }

        // With two or more sprites, each fall part picks its sprite and its fall clip on its own,
        // so both may show the same sprite.
        fallPart1.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
        fallPart1.GetComponent<Animator>().Play("Fall" + Random.Range(1, 5).ToString());
        fallPart2.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
        fallPart2.GetComponent<Animator>().Play("Fall" + Random.Range(1, 5).ToString());
    }

    public int GetSubType(){
        // Searches the foreground layer first, then the tile layer, and returns the index of the
        // first active entry. The result does not say which layer matched. The background layer is
        // not checked, and -1 means no active entry was found.
        for (int i = 0; i < foregroundSpecialObjects.Length; i++)
        {
            if(foregroundSpecialObjects[i].IsSpecial)
                return i;
        }

        for (int i = 0; i < tileSpecialObjects.Length; i++)
        {
            if(tileSpecialObjects[i].IsSpecial)
                return i;
        }

        return -1;
    }

    public bool IsSpecialByName(int type, string name){
        SpecialTile[] list = null;
        if(type == 0) list = tileSpecialObjects;
        else if(type == 1) list = backgroundSpecialObjects;
        else if(type == 2) list = foregroundSpecialObjects;

        // A type outside 0 to 2 has no layer, so the method answers false.
        if(list == null)
            return false;

        for (int i = 0; i < list.Length; i++)
        {
            if(list[i].name == name && list[i].IsSpecial)
                return true;
        }

        return false;
    }

    public bool IsBackgroundSpecial(){
        // The foreach copies are only read, so iterating by value is fine in these checks.
        foreach (var special in backgroundSpecialObjects)
        {
            if(special.IsSpecial)
                return true;
        }
        return false;
    }

    public bool IsForegroundSpecial(){
        foreach (var special in foregroundSpecialObjects)
        {
            if(special.IsSpecial)
                return true;
        }
        return false;
    }

    public bool IsNormalSpecial(){
        foreach (var special in tileSpecialObjects)
        {
            if(special.IsSpecial)
                return true;
        }
        return false;
    }

    public bool IsSpecialTile(){
        bool special = IsForegroundSpecial() || IsNormalSpecial();
        // Unity only sends OnMouseDown to objects with an enabled collider, so a tile is clickable
        // only while it has a tile-layer or foreground special.
        col.enabled = special;
        return special;
    }

    public bool IsTileForCarpet(){
        // Returns false if a Carpet is already active in the background, true if the tile is
        // playable, and otherwise true if any active tile-layer entry is not a Pot. The first two
        // checks sit inside the loop, so with an empty tile-layer array the result is always
        // false.
        foreach (var special in tileSpecialObjects)
        {
            if(IsSpecialByName(1, "Carpet"))
                return false;

            if(isPlayable)
                return true;

            if(special.IsSpecial && special.name != "Pot")
                return true;
        }
        return false;
    }

    public bool IsTileForSpreader(){
        return isPlayable;
    }

    public void ShowIndicator(){
        indicator.Play("Show");
    }

    public void ShowDestroyAnimation(string animName){
        // Horizontal and vertical destroy clips use their own animator. Every other name goes to
        // destroyIndicator, which ShowMoveAnimation shares.
        if(animName == "DestroyH" || animName == "DestroyV"){
            destroyIndicatorBombHV.Play(animName);
            return;
        }
        destroyIndicator.Play(animName);
    }

    public void ShowMoveAnimation(){
        destroyIndicator.Play("Move");
    }

    void OnMouseDown(){
        // Clicks are ignored while the grid is shuffling.
        if(GCv2.shuffling)
            return;

        GCv2.UsePowerIfSelectedOnTile(this);
    }

    public override string ToString(){
        // cageState reads the first foreground entry, so the foreground array needs at least one
        // element for this to work.
        return string.Format("x: {0}, y: {1}, isPlayable: {2}, isSpawnPoint: {3}, isUnderTileThatCantBeFill: {4}, isTheLowestTile: {5}, canBeFilled: {6}, cageState: {7}",
            position.x, position.y, isPlayable, isSpawnPoint, isUnderTileThatCantBeFill, isTheLowestTile, canBeFilled, foregroundSpecialObjects[0].State);
    }

    // The layer numbers the type arguments take: tile 0, background 1 (Back), foreground 2.
    public enum DefaultSpecialType { Back = 1 }

    /// <summary>
    /// Serializable so the layers can be filled in the inspector. state and isSpecial are private
    /// and not serialized, so they start at 0 and false until State is assigned.
    /// </summary>
    [System.Serializable]
    public struct SpecialTile
    {
        public string name;
        public SpriteRenderer specialRenderer;
        public Sprite specialFull;
        public Sprite specialHalf;
        public Sprite specialeLast;
        public Sprite[] parts;
        public Sprite[] partsEnd;
        public AudioClip clip;
        int state;
        bool isSpecial;

        public int State{
            get { return state; }
            set {
                state = value;
                // Any assignment to a Pot stores 9999, even 0 or a decrement, so once a Pot is
                // active it stays active.
                if(name == "Pot"){
                    state = 9999;
                }

                // Example: states 3 and above show the full sprite, 2 shows the half sprite, and 1
                // shows the last sprite. Zero or a negative value hides the renderer but keeps its
                // current sprite.
                if(state > 0){
                    IsSpecial = true;
                    if(state == 1){
                        specialRenderer.sprite = specialeLast;
                    }else if(state == 2){
                        specialRenderer.sprite = specialHalf;
                    }else{
                        specialRenderer.sprite = specialFull;
                    }
                }else{
                    IsSpecial = false;
                }
            }
        }

        public bool IsSpecial{
            get { return isSpecial; }
            set {
                isSpecial = value;
                // The renderer's GameObject is shown or hidden to match the flag, so
                // specialRenderer must be assigned for every entry.
                specialRenderer.gameObject.SetActive(isSpecial);
            }
        }
    }
}
