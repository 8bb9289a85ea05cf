/*
 * Records the pieces on the board after each move and rebuilds the board from an earlier record
 * when the player undoes. MoveEnd walks the direct children of the "Level" object. It turns each
 * recognised child into a LevelObject through a Store method chosen by name prefix, then appends
 * the resulting array to MovesList. UndoPressed destroys the current pieces and passes the
 * second-to-last array through RepopulateLikeLastMove, which calls the matching Create method for
 * each entry; it then drops the last array. CurrentMove moves in step with MovesList.Count, and
 * the list is trimmed to six snapshots. LevelTransitionIn has to run at each level start, before
 * the first MoveEnd, to find the container and reset the counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UndoManager : MonoBehaviour
{
    /// <summary>
    /// Tags given to rebuilt objects. Plain and red breakers share MoverBreakerTag, and whole
    /// snakes and snake sections share SnakeTag.
    /// </summary>
    const string MoverYellowTag = "MoverYellow";
    const string MoverRedTag = "MoverRed";
    const string MoverBlueTag = "MoverBlue";
    const string MoverPurpleTag = "MoverPurple";
    const string MoverBreakerTag = "Solid";
    const string MoverChocolateTag = "MoverChocolate";
    const string LinkTag = "Link";
    const string SnakeTag = "MoverSnake";
    const string VampireTag = "MoverVampire";
    const string BatTag = "MoverBat";
    const string GhostTag = "MoverGhost";

    /// <summary>
    /// Starts at -1, so the first MoveEnd after LevelTransitionIn brings it to 0. It is not reduced
    /// when the oldest snapshot is trimmed. After eight MoveEnd calls it reads 7, while CurrentMove
    /// stays capped at 6.
    /// </summary>
    public int TotalMoves = -1;

    /// <summary>
    /// The text shows CurrentMove - 1, the number of undo steps available; its parent object is
    /// what gets shown or hidden.
    /// </summary>
    public Text undoText;
    public Button undoButton;

    /// <summary>
    /// One array per recorded state, oldest first. The last entry is the state currently on screen,
    /// so undo restores the entry before it. At most six arrays are held, giving up to five undo
    /// steps.
    /// </summary>
    List<LevelObject[]> MovesList = new List<LevelObject[]>();

    /// <summary>
    /// Kept equal to MovesList.Count because every add or remove on the list is paired with a
    /// change here. Update and the undo text read this value rather than the list.
    /// </summary>
    public int CurrentMove;
    /// <summary>
    /// Prefabs cloned by the Create methods. Red breakers and chocolates have one prefab per
    /// direction, chosen from the stored shake flags.
    /// </summary>
    public GameObject MoverYellowObj;
    public GameObject MoverRedObj;
    public GameObject MoverBlueObj;
    public GameObject MoverPurpleObj;
    public GameObject MoverBreakerObj;
    public GameObject MoverBreakerRedUpObj;
    public GameObject MoverBreakerRedDownObj;
    public GameObject MoverBreakerRedLeftObj;
    public GameObject MoverBreakerRedRightObj;
    public GameObject MoverChocolateUpObj;
    public GameObject MoverChocolateDownObj;
    public GameObject MoverChocolateLeftObj;
    public GameObject MoverChocolateRightObj;

    public GameObject CountdownLinkObj;
    public GameObject LinkBrokenObj;
    public GameObject SnakeGreenObj;
    public GameObject SnakeBlueObj;
    public GameObject SectionSnakeGreen;
    public GameObject SectionSnakeBlue;
    public GameObject MoverVampireObj;
    public GameObject MoverBatObj;
    public GameObject MoverGhostObj;

    /// <summary>
    /// PlayMaker state machine on this same object. It holds the UndoOrSnapshotInProgress flag and
    /// receives the keyboard undo event.
    /// </summary>
    PlayMakerFSM undoFSM;
    /// <summary>
    /// Looked up by name in LevelTransitionIn. Every scan and every rebuilt object uses only its
    /// direct children.
    /// </summary>
    GameObject levelContainer;
    /// <summary>
    /// Suffix appended to each rebuilt object's name. Nothing in this class resets it, so suffixes
    /// keep rising across undos and levels.
    /// </summary>
    int objectCount = 0;



    /// <summary>
    /// DontDestroyOnLoad keeps this manager and its history object alive across scene loads, so
    /// Start runs once and per-level setup is left to LevelTransitionIn.
    /// </summary>
    void Start()
    {
        undoFSM = this.GetComponent<PlayMakerFSM>();
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Resets the history for a new level: hides the undo counter, disables the button, re-finds
    /// the "Level" object and empties MovesList. The next MoveEnd records the layout as the base
    /// snapshot, giving CurrentMove 1 and TotalMoves 0.
    /// </summary>
    public void LevelTransitionIn()
    {
        undoText.transform.parent.gameObject.SetActive(false);
        undoButton.interactable = false;
        levelContainer = GameObject.Find("Level");
        CurrentMove = 0;
        TotalMoves = -1;
        if (MovesList != null)
        {
            MovesList.Clear();
        }
    }

    private void Update()
    {
        // CurrentMove > 1 means at least two snapshots exist, which is the same condition
        // UndoPressed needs. The key only sends an FSM event and does not call UndoPressed itself.
        if (Input.GetKeyDown(KeyCode.U) && CurrentMove > 1)
        {
            undoFSM.SendEvent("Undo1MoveButton");
        }
    }

    public int GetCurrentMove()
    {
        return CurrentMove;
    }

    public int GetTotalMoves()
    {
        return TotalMoves;
    }

    public void UndoPressed()
    {
        // With one snapshot or none there is no earlier state to return to.
        if (MovesList.Count <= 1)
        {
            return;
        }

        // The flag is raised for the whole delete-and-rebuild and lowered again before returning.
        undoFSM.FsmVariables.GetFsmBool("UndoOrSnapshotInProgress").Value = true;
        // Old pieces are cleared before the earlier state is rebuilt. The newest snapshot is
        // removed only after RepopulateLikeLastMove has read index Count - 2, because removing it
        // first would shift that index.
        DeleteAllLevelObjects();
        RepopulateLikeLastMove();
        MovesList.RemoveAt(MovesList.Count - 1);
        CurrentMove--;
        TotalMoves--;
        // Example: with four snapshots before undo, removal leaves CurrentMove at 3 and the text
        // reads 2.
        undoText.text = (CurrentMove - 1).ToString();
        // Only the base snapshot is left, so the button and counter are hidden until MoveEnd adds
        // another.
        if (MovesList.Count <= 1)
        {
            undoButton.interactable = false;
            undoText.transform.parent.gameObject.SetActive(false);
        }
        undoFSM.FsmVariables.GetFsmBool("UndoOrSnapshotInProgress").Value = false;
    }

    /// <summary>
    /// Mover-layer children whose names lack "Snake" are asked to remove themselves through their
    /// FSM's MoverDestroy event. Names starting with Count, or containing Snake, MoverBat, MoverGh
    /// or Brea, are destroyed directly. One object can match several tests. Unity defers Destroy to
    /// the end of the frame, so the loop over the container is not disturbed. The old objects still
    /// exist while the new ones are added.
    /// </summary>
    void DeleteAllLevelObjects()
    {
        foreach (Transform t in levelContainer.transform)
        {
            if (t.gameObject.layer == 9 && !t.name.Contains("Snake")) // mover layer
            {
                t.GetComponent<PlayMakerFSM>().SendEvent("MoverDestroy");
            }
            if (t.name.StartsWith("Count"))
            {
                Destroy(t.gameObject);
            }
            if (t.name.Contains("Snake"))
            {
                Destroy(t.gameObject);
            }
            if (t.name.Contains("MoverBat"))
            {
                Destroy(t.gameObject);
            }
            if (t.name.Contains("MoverGh"))
            {
                Destroy(t.gameObject);
            }
            if (t.name.Contains("Brea"))
            {
                Destroy(t.gameObject);
            }
        }
    }

    /// <summary>
    /// Rebuilds from MovesList[Count - 2], the snapshot before the current one. UndoPressed only
    /// calls it with Count of at least 2, so the index is valid. Each entry's objectType selects
    /// one Create method; snake kinds pass a colour flag, true for green. A type with no case is
    /// skipped.
    /// </summary>
    void RepopulateLikeLastMove()
    {
        for (int m = 0; m < MovesList[MovesList.Count - 2].Length; m++)
        {
            LevelObject lobj = MovesList[MovesList.Count - 2][m];
            switch (lobj.objectType)
            {
                case LevelObjectType.MoverYellow:
                    CreateMoverYellow(lobj);
                    break;
                case LevelObjectType.MoverRed:
                    CreateMoverRed(lobj);
                    break;
                case LevelObjectType.MoverBlue:
                    CreateMoverBlue(lobj);
                    break;
                case LevelObjectType.MoverPurple:
                    CreateMoverPurple(lobj);
                    break;
                case LevelObjectType.Breaker:
                    CreateMoverBreaker(lobj);
                    break;
                case LevelObjectType.BreakerRed:
                    CreateMoverBreakerRed(lobj);
                    break;
                case LevelObjectType.Chocolate:
                    CreateMoverChocolate(lobj);
                    break;
                case LevelObjectType.CountdownLink:
                    CreateCountdownLink(lobj);
                    break;
                case LevelObjectType.SnakeBlue:
                    CreateSnake(lobj, false);
                    break;
                case LevelObjectType.SnakeGreen:
                    CreateSnake(lobj, true);
                    break;
                case LevelObjectType.SectionSnakeGreen:
                    CreateSectionOfSnake(lobj, true);
                    break;
                case LevelObjectType.SectionSnakeBlue:
                    CreateSectionOfSnake(lobj, false);
                    break;
                case LevelObjectType.MoverVampire:
                    CreateMoverVampire(lobj);
                    break;
                case LevelObjectType.MoverBat:
                    CreateMoverBat(lobj);
                    break;
                case LevelObjectType.MoverGhost:
                    CreateMoverGhost(lobj);
                    break;
            }
        }
    }

    /// <summary>
    /// Clones the prefab at the stored position, parents it to the container, tags it and restores
    /// its scale and FSM variables, plus GhostHaunting. Each of the coloured, vampire and bat
    /// Create methods uses the same sequence.
    /// </summary>
    void CreateMoverGhost(LevelObject lobj)
    {
        GameObject g = (GameObject)Instantiate(MoverGhostObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = GhostTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        // localScale was read from a child of the same container, so it keeps the same meaning
        // after SetParent.
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        // MergedAmount is written by a delayed coroutine. Until that delay passes, the clone's FSM
        // holds the prefab's own value.
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        fsm.FsmVariables.GetFsmBool("GhostHaunting").Value = lobj.ghostHaunting;
        // Appending the counter leaves the name's prefix intact, so MoveEnd's StartsWith tests
        // still recognise the clone.
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Same restore steps as CreateMoverGhost, without the haunting flag.
    /// </summary>
    void CreateMoverVampire(LevelObject lobj)
    {
        GameObject g = (GameObject)Instantiate(MoverVampireObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = VampireTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Same restore steps as CreateMoverVampire, using the bat prefab and tag.
    /// </summary>
    void CreateMoverBat(LevelObject lobj)
    {
        GameObject g = (GameObject)Instantiate(MoverBatObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = BatTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// The shape comes entirely from the stored segment positions handed to SnakeSegments.
    /// lobj.position here is the point StoreSectionOfSnake extrapolated past the last segment.
    /// </summary>
    void CreateSectionOfSnake(LevelObject lobj, bool green)
    {

        GameObject g;
        if (green)
        {
            g = (GameObject)Instantiate(SectionSnakeGreen, lobj.position, Quaternion.identity);
        }
        else
        {
            g = (GameObject)Instantiate(SectionSnakeBlue, lobj.position, Quaternion.identity);
        }
        g.transform.position = lobj.position;
        g.transform.SetParent(levelContainer.transform);
        g.tag = SnakeTag;
        SnakeSegments snake = g.GetComponent<SnakeSegments>();
        snake.PopulateSnakeSegments(lobj.snakeSegmentPositions);
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Same steps as CreateSectionOfSnake but with the whole-snake prefabs. Here lobj.position is
    /// the FSM's MyPos value captured by StoreSnake.
    /// </summary>
    void CreateSnake(LevelObject lobj, bool green)
    {
        GameObject g;
        if (green)
        {
            g = (GameObject)Instantiate(SnakeGreenObj, lobj.position, Quaternion.identity);
        }
        else
        {
            g = (GameObject)Instantiate(SnakeBlueObj, lobj.position, Quaternion.identity);
        }
        g.transform.position = lobj.position;
        g.transform.SetParent(levelContainer.transform);
        g.tag = SnakeTag;
        SnakeSegments snake = g.GetComponent<SnakeSegments>();
        snake.PopulateSnakeSegments(lobj.snakeSegmentPositions);
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// A stored count of 0 rebuilds the broken prefab, which gets no Link tag and no Count written.
    /// Any other count rebuilds the countdown prefab, whose FSM sits on a child, and writes the
    /// count back. Example: count 3 gives a countdown link with Count 3. Rotation is restored in
    /// both cases.
    /// </summary>
    void CreateCountdownLink(LevelObject lobj)
    {
        GameObject g = null;
        if (lobj.countdownLinkCount == 0)
        {
            g = (GameObject)Instantiate(LinkBrokenObj, lobj.position, Quaternion.identity);
            g.transform.position = lobj.position;
            g.transform.rotation = lobj.rotation;
            g.transform.SetParent(levelContainer.transform);
        }
        else
        {
            g = (GameObject)Instantiate(CountdownLinkObj, lobj.position, Quaternion.identity);
            g.transform.position = lobj.position;
            g.transform.rotation = lobj.rotation;
            g.transform.SetParent(levelContainer.transform);
            g.tag = LinkTag;
            PlayMakerFSM fsm = g.GetComponentInChildren<PlayMakerFSM>();
            fsm.FsmVariables.GetFsmInt("Count").Value = lobj.countdownLinkCount;
        }
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// The two stored flags select one of four prefabs. Reverse false with up-down true gives Up;
    /// both true gives Down; both false gives Left; reverse true with up-down false gives Right.
    /// The flags are not written back, so the prefab choice alone carries the direction.
    /// </summary>
    void CreateMoverBreakerRed(LevelObject lobj)
    {
        GameObject g = null;
        if (lobj.moverShakeReverse == false && lobj.moverShakeUpDown == true)
        {
            g = (GameObject)Instantiate(MoverBreakerRedUpObj, lobj.position, Quaternion.identity);
        }
        else if (lobj.moverShakeReverse == true && lobj.moverShakeUpDown == true)
        {
            g = (GameObject)Instantiate(MoverBreakerRedDownObj, lobj.position, Quaternion.identity);
        }
        else if (lobj.moverShakeReverse == false && lobj.moverShakeUpDown == false)
        {
            g = (GameObject)Instantiate(MoverBreakerRedLeftObj, lobj.position, Quaternion.identity);
        }
        else
        {
            g = (GameObject)Instantiate(MoverBreakerRedRightObj, lobj.position, Quaternion.identity);
        }
        g.transform.SetParent(levelContainer.transform);
        g.transform.position = lobj.position;

        g.tag = MoverBreakerTag;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Uses the same four-way prefab choice as CreateMoverBreakerRed and also restores FrozenState.
    /// </summary>
    void CreateMoverChocolate(LevelObject lobj)
    {
        GameObject g = null;
        if (lobj.moverShakeReverse == false && lobj.moverShakeUpDown == true)
        {
            g = (GameObject)Instantiate(MoverChocolateUpObj, lobj.position, Quaternion.identity);
        }
        else if (lobj.moverShakeReverse == true && lobj.moverShakeUpDown == true)
        {
            g = (GameObject)Instantiate(MoverChocolateDownObj, lobj.position, Quaternion.identity);
        }
        else if (lobj.moverShakeReverse == false && lobj.moverShakeUpDown == false)
        {
            g = (GameObject)Instantiate(MoverChocolateLeftObj, lobj.position, Quaternion.identity);
        }
        else
        {
            g = (GameObject)Instantiate(MoverChocolateRightObj, lobj.position, Quaternion.identity);
        }

        g.transform.SetParent(levelContainer.transform);
        g.transform.position = lobj.position;

        g.tag = MoverChocolateTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Plain breakers restore only position and the EyeStunned flag; no scale is stored for them.
    /// </summary>
    void CreateMoverBreaker(LevelObject lobj)
    {

        GameObject g = (GameObject)Instantiate(MoverBreakerObj, lobj.position, Quaternion.identity);


        g.transform.position = lobj.position;
        g.transform.SetParent(levelContainer.transform);
        g.tag = MoverBreakerTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();
        fsm.FsmVariables.GetFsmBool("EyeStunned").Value = lobj.eyeStunned;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// The yellow, red, blue and purple Create methods differ only in prefab and tag.
    /// </summary>
    void CreateMoverYellow(LevelObject lobj)
    {

        GameObject g = (GameObject)Instantiate(MoverYellowObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = MoverYellowTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    void CreateMoverRed(LevelObject lobj)
    {

        GameObject g = (GameObject)Instantiate(MoverRedObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = MoverRedTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    void CreateMoverBlue(LevelObject lobj)
    {

        GameObject g = (GameObject)Instantiate(MoverBlueObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = MoverBlueTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    void CreateMoverPurple(LevelObject lobj)
    {
        GameObject g = (GameObject)Instantiate(MoverPurpleObj, lobj.position, Quaternion.identity);
        g.transform.SetParent(levelContainer.transform);
        g.tag = MoverPurpleTag;
        PlayMakerFSM fsm = g.GetComponent<PlayMakerFSM>();

        g.transform.position = lobj.position;
        g.transform.localScale = lobj.scale;
        fsm.FsmVariables.GetFsmInt("FrozenState").Value = lobj.frozenState;
        StartCoroutine(SetMoverMergedAmount(fsm, lobj.mergedAmount));
        fsm.FsmVariables.GetFsmVector3("MySize").Value = lobj.scale;
        g.name += objectCount;
        objectCount++;
    }

    /// <summary>
    /// Waits 0.1 seconds of scaled game time, then writes MergedAmount. The coroutine runs on this
    /// manager rather than on the clone.
    /// </summary>
    IEnumerator SetMoverMergedAmount(PlayMakerFSM fsm, float amount)
    {
        yield return new WaitForSeconds(0.1f);
        fsm.FsmVariables.GetFsmFloat("MergedAmount").Value = amount;
    }

    /// <summary>
    /// Overwrites the newest snapshot with the current layout. The last array is removed and the
    /// counters stepped back, then MoveEnd records afresh. With Count 3 and CurrentMove 3, removal
    /// gives 2 and MoveEnd brings both back to 3. CurrentMove is at most 5 when MoveEnd checks it,
    /// so no trimming happens.
    /// </summary>
    public void ReplaceLastMoveEnd()
    {
        // With an empty history there is nothing to replace, so the undo UI is hidden and no
        // snapshot is taken.
        if (MovesList.Count <= 0)
        {
            undoButton.interactable = false;
            undoText.transform.parent.gameObject.SetActive(false);
            return;
        }
        MovesList.RemoveAt(MovesList.Count - 1);
        CurrentMove--;
        TotalMoves--;
        undoText.text = (CurrentMove - 1).ToString();
        MoveEnd();
    }

    public void MoveEnd()
    {
        undoFSM.FsmVariables.GetFsmBool("UndoOrSnapshotInProgress").Value = true;
        List<LevelObject> l = new List<LevelObject>();

        foreach (Transform t in levelContainer.transform)
        {
            // Only children on these layers are classified, by name prefix, and the first match
            // wins. "MoverBl" and "MoverBa" are tested separately so blue movers and bats stay
            // apart.
            if (t.gameObject.layer == 9 || t.gameObject.layer == 14 || t.gameObject.layer == 15 || t.gameObject.layer == 16 || t.gameObject.layer == 18)
            {
                if (t.name.StartsWith("MoverY"))
                {
                    l.Add(StoreMoverYellow(t.gameObject));
                }
                else if (t.name.StartsWith("MoverR"))
                {
                    l.Add(StoreMoverRed(t.gameObject));
                }
                else if (t.name.StartsWith("MoverBl"))
                {
                    l.Add(StoreMoverBlue(t.gameObject));
                }
                else if (t.name.StartsWith("MoverP"))
                {
                    l.Add(StoreMoverPurple(t.gameObject));
                }
                else if (t.name.StartsWith("Breaker"))
                {
                    // "Breaker" covers both plain and red breakers, and StoreMoverBreaker splits
                    // them by name.
                    l.Add(StoreMoverBreaker(t.gameObject));
                }
                else if (t.name.StartsWith("MoverC"))
                {
                    l.Add(StoreMoverChocolate(t.gameObject));
                }
                else if (t.name.StartsWith("MoverS"))
                {
                    l.Add(StoreSnake(t.gameObject));
                }
                else if (t.name.StartsWith("Section"))
                {
                    l.Add(StoreSectionOfSnake(t.gameObject));
                }

                else if (t.name.StartsWith("MoverBa"))
                {
                    l.Add(StoreMoverBat(t.gameObject));
                }

                else if (t.name.StartsWith("MoverV"))
                {
                    l.Add(StoreMoverVampire(t.gameObject));
                }

                else if (t.name.StartsWith("MoverG"))
                {
                    l.Add(StoreMoverGhost(t.gameObject));
                }


            }
            // Names starting with Count are stored whatever their layer. None of the prefixes
            // above match them, so they are never stored twice.
            if (t.name.StartsWith("Count"))
            {
                l.Add(StoreCountdownLink(t.gameObject));
            }
        }
        // Six snapshots are already held. The oldest is dropped first, CurrentMove goes 6 to 5,
        // and the add below brings it back to 6, so the list stays at six.
        if (CurrentMove == 6)
        {
            DeleteFirstMoveInMoveList();
        }

        MovesList.Add(l.ToArray());
        CurrentMove++;
        TotalMoves++;

        undoText.text = (CurrentMove - 1).ToString();
        // The button turns on once a second snapshot exists, the first point at which undo has an
        // earlier state to restore.
        if (MovesList.Count > 1)
        {
            undoButton.interactable = true;
            undoText.transform.parent.gameObject.SetActive(true);
        }
        undoFSM.FsmVariables.GetFsmBool("UndoOrSnapshotInProgress").Value = false;
    }

    /// <summary>
    /// Lowers CurrentMove to keep it equal to Count. TotalMoves is left as it is, so it keeps
    /// counting past the cap.
    /// </summary>
    void DeleteFirstMoveInMoveList()
    {
        MovesList.RemoveAt(0);
        CurrentMove--;
    }

    /// <summary>
    /// Store methods read position from the FSM's MyPos variable rather than the transform, and
    /// scale from the transform's localScale. These fields are what the matching Create method
    /// reads back.
    /// </summary>
    LevelObject StoreMoverGhost(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverGhost;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        lobj.ghostHaunting = fsm.FsmVariables.GetFsmBool("GhostHaunting").Value;
        return lobj;
    }

    LevelObject StoreMoverBat(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverBat;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }

    LevelObject StoreMoverVampire(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverVampire;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }

    /// <summary>
    /// Colour comes from whether the name contains "Green"; any other name is stored as blue.
    /// </summary>
    LevelObject StoreSectionOfSnake(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        if (obj.name.Contains("Green"))
        {
            lobj.objectType = LevelObjectType.SectionSnakeGreen;
        }
        else
        {
            lobj.objectType = LevelObjectType.SectionSnakeBlue;
        }

        SnakeSegments snake = obj.GetComponent<SnakeSegments>();

        // Position is set one unit beyond the last segment, along the direction from the
        // second-last segment. Segments ending at (2,0,0) and (3,0,0) give (4,0,0). This needs at
        // least two segments.
        int size = snake.snakeSegments.Count - 1;
        lobj.position = snake.snakeSegments[size].transform.position + (snake.snakeSegments[size].transform.position - snake.snakeSegments[size - 1].transform.position).normalized * 1;

        // Stores the world positions of every segment in list order, which CreateSectionOfSnake
        // passes back to PopulateSnakeSegments.
        Vector3[] posArray = new Vector3[snake.snakeSegments.Count];
        for (int i = 0; i < snake.snakeSegments.Count; i++)
        {
            posArray[i] = snake.snakeSegments[i].transform.position;
        }

        lobj.snakeSegmentPositions = posArray;
        return lobj;
    }

    /// <summary>
    /// Colour is chosen as in StoreSectionOfSnake, but position comes from the FSM's MyPos instead
    /// of being extrapolated.
    /// </summary>
    LevelObject StoreSnake(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        if (obj.name.Contains("Green"))
        {
            lobj.objectType = LevelObjectType.SnakeGreen;
        }
        else
        {
            lobj.objectType = LevelObjectType.SnakeBlue;
        }

        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;

        SnakeSegments snake = obj.GetComponent<SnakeSegments>();
        Vector3[] posArray = new Vector3[snake.snakeSegments.Count];

        for (int i = 0; i < snake.snakeSegments.Count; i++)
        {
            posArray[i] = snake.snakeSegments[i].transform.position;
        }
        lobj.snakeSegmentPositions = posArray;
        return lobj;
    }

    /// <summary>
    /// Names containing "Red" are forwarded to StoreMoverBreakerRed, so a red breaker stores shake
    /// flags instead of EyeStunned.
    /// </summary>
    LevelObject StoreMoverBreaker(GameObject obj)
    {
        if (obj.name.Contains("Red"))
        {
            return StoreMoverBreakerRed(obj);
        }

        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();
        lobj.objectType = LevelObjectType.Breaker;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.eyeStunned = fsm.FsmVariables.GetFsmBool("EyeStunned").Value;
        return lobj;
    }

    LevelObject StoreMoverBreakerRed(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();
        lobj.objectType = LevelObjectType.BreakerRed;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.moverShakeReverse = fsm.FsmVariables.GetFsmBool("MoverShakeReverse").Value;
        lobj.moverShakeUpDown = fsm.FsmVariables.GetFsmBool("MoverShakeUpDown").Value;
        return lobj;
    }

    /// <summary>
    /// The FSM is found on a child, matching CreateCountdownLink, while rotation comes from the
    /// root transform. A stored count of 0 later selects the broken prefab.
    /// </summary>
    LevelObject StoreCountdownLink(GameObject obj)
    {
        LevelObject lobj = new LevelObject();

        PlayMakerFSM fsm = obj.GetComponentInChildren<PlayMakerFSM>();
        lobj.objectType = LevelObjectType.CountdownLink;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.rotation = obj.transform.rotation;
        lobj.countdownLinkCount = fsm.FsmVariables.GetFsmInt("Count").Value;
        return lobj;
    }

    /// <summary>
    /// No scale or MergedAmount is stored. On restore, the shake flags pick the direction prefab.
    /// </summary>
    LevelObject StoreMoverChocolate(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.Chocolate;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.moverShakeReverse = fsm.FsmVariables.GetFsmBool("MoverShakeReverse").Value;
        lobj.moverShakeUpDown = fsm.FsmVariables.GetFsmBool("MoverShakeUpDown").Value;
        return lobj;
    }

    /// <summary>
    /// Stores the same fields as the red, blue and purple movers, and the matching Create methods
    /// restore them in the same way.
    /// </summary>
    LevelObject StoreMoverYellow(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverYellow;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }

    LevelObject StoreMoverRed(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverRed;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }

    LevelObject StoreMoverBlue(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverBlue;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }

    LevelObject StoreMoverPurple(GameObject obj)
    {
        LevelObject lobj = new LevelObject();
        PlayMakerFSM fsm = obj.GetComponent<PlayMakerFSM>();

        lobj.objectType = LevelObjectType.MoverPurple;
        lobj.position = fsm.FsmVariables.GetFsmVector3("MyPos").Value;
        lobj.scale = obj.transform.localScale;
        lobj.frozenState = fsm.FsmVariables.GetFsmInt("FrozenState").Value;
        lobj.mergedAmount = fsm.FsmVariables.GetFsmFloat("MergedAmount").Value;
        return lobj;
    }
}
