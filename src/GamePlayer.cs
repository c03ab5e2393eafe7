/*
 * Drives one sliding-block puzzle stage from loading to completion: it builds block objects under
 * a fresh stage parent, animates them in, tracks which grid cells are filled, and turns drag input
 * into whole-cell moves that are pushed to a move history. State moves from StartAnimation to
 * BeforePlay, then between Play and Pause, and ends at Finish; most public calls check this state
 * before acting. Each stage build increments MadeIdx, and the delayed animation coroutines compare
 * it against the value they captured so an outdated coroutine stops touching the current stage.
 * Hints come from a solver run on a snapshot of the current block positions, and releasing a block
 * is then limited to the hinted step. Finishing records progress and analytics and shows the
 * result popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GamePlayer : MonoBehaviour
{
    private StageAsset stageFile = null;
    private StageSkin skin = null;
    private StageData stageData = null;
    public StageSkin skinForTest = null;
    public GameObject BlockPrefab_2_1 = null;
    public GameObject BlockPrefab_3_1 = null;
    public GameObject BlockPrefab_T = null;
    public Wall WallPrefab = null;
    private Wall wall = null;
    private GameStatus gameStatus = null;
    private Background background = null;

    /// <summary>
    /// Cells currently occupied by any block. Select, move and undo remove a block's cells and add
    /// them back after it moves, so the set always matches the blocks' current positions.
    /// </summary>
    private HashSet<Int3> filledPositions = null;
    /// <summary>
    /// Block components whose index matches stageData.blocks, because createBlockObj appends them
    /// in that order. Move.index, hint indices and CurrentStateStageData all rely on this shared
    /// index.
    /// </summary>
    private List<Block> blocks = null;
    /// <summary>
    /// The target block, which finishBlockAnimation slides away when the stage is cleared.
    /// </summary>
    private Block targetblock = null;
    public StageInfo StageInfo { get; private set; }

    private MainUI mainUI = null;
    /// <summary>
    /// Resolves the MainUI on first use and caches it. If none exists yet, it tries again on the
    /// next access.
    /// </summary>
    private MainUI MainUI
    {
        get
        {
            if (mainUI == null)
            {
                mainUI = FindObjectOfType<MainUI>();
            }

            return mainUI;
        }
    }

    /// <summary>
    /// Found in Awake; LoadStage calls its ResetRotation for each newly loaded stage.
    /// </summary>
    private CameraController cc = null;

    public enum State
    {
        None,

        StartAnimation,
        BeforePlay,
        Play,
        Pause,
        Finish
    }
    private State state = State.None;

    /// <summary>
    /// Root transform of the current stage; blocks, wall and hint object are all parented here. It
    /// is replaced on each load, and the previous root is detached before its exit animation.
    /// </summary>
    private Transform stageParent = null;
    private int MadeIdx = 0;  // 0 invalid

    public float ElapsedTime { get; private set; }
    public int RotateCount { get; private set; }
    public bool IsFirstDaily { get; private set; }

    // in game
    public bool IsFinish => state == State.Finish;
    public bool IsPlay => state == State.Play;
    public bool IsBeforePlay => state == State.BeforePlay;
    public bool IsPause => state == State.Pause;
    public bool IsAnimation => state == State.StartAnimation;
    /// <summary>
    /// Grid dimensions of the loaded stage, or Int3.Zero when no stage data is loaded.
    /// </summary>
    public Int3 Size
    {
        get
        {
            if (stageData != null)
            {
                return stageData.size;
            }
            return Int3.Zero;
        }
    }
    public string Title
    {
        get
        {
            if (stageFile)
            {
                return stageFile.name;
            }
            return string.Empty;
        }
    }
    public int MoveCount
    {
        get
        {
            if (gameStatus != null)
            {
                return gameStatus.MoveCount;
            }
            return 0;
        }
    }
    public int BestMove
    {
        get
        {
            if (stageData != null)
            {
                return stageData.BestMove;
            }
            return 0;
        }
    }

    /// <summary>
    /// Stage scale while waiting to start or paused. ZoomOut and BanishTo's 0.8 threshold compare
    /// against it.
    /// </summary>
    private float BeforePlayScale { get { return ARManager.Instance.IsOnAR ? 0.9f : 0.6f; } }
    private float PlayScale { get { return ARManager.Instance.IsOnAR ? 0.95f : 0.95f; } }
    /// <summary>
    /// Local offset of the stage root before play. Outside AR it is lifted a little more when ads
    /// are shown (0.15 instead of 0.12).
    /// </summary>
    private Vector3 BeforePlayPosition
    {
        get
        {
            if (ARManager.Instance.IsOnAR)
            {
                return new Vector3(0f, 0f, 0f);
            }
            return GameIAPManager.IsAdFree ? new Vector3(0f, 0.12f, 0f) : new Vector3(0f, 0.15f, 0f);
        }
    }
    private Vector3 PlayPosition
    {
        get
        {
            if (ARManager.Instance.IsOnAR)
            {
                return new Vector3(0f, 0f, 0f);
            }
            return GameIAPManager.IsAdFree ? new Vector3(0f, 0.03f, 0f) : new Vector3(0f, 0.05f, 0f);
        }
    }
    /// <summary>
    /// Collections are created here, not at field declaration, because Clear and ClearAll call
    /// Clear on them without null checks.
    /// </summary>
    private void Awake()
    {
        blocks = new List<Block>();
        filledPositions = new HashSet<Int3>();
        selectedBlockPositions = new List<Int3>();

        background = FindObjectOfType<Background>();
        cc = FindObjectOfType<CameraController>();
    }

    private void Start()
    {
        state = State.None;
    }

    /// <summary>
    /// Rebuilds the same stage in place for Restart. Unlike LoadStage it starts at the play
    /// position and scale, keeps the current rotation, and skips skin, camera reset and last-stage
    /// bookkeeping.
    /// </summary>
    private void RestartStage(StageInfo info)
    {
        StageInfo = info;

        // Name is the set name followed by the stage index, for example "Basic" and 4 give
        // "Basic4".
        string name = info.SetName + info.StageIdx;
        GameObject parent = new GameObject(name);
        // A new root means a new stage, so coroutines that captured the previous MadeIdx will skip
        // their remaining work.
        MadeIdx++;

        parent.transform.parent = transform;
        parent.transform.localPosition = PlayPosition;
        parent.transform.localRotation = rotation;
        parent.transform.localScale = Vector3.one * PlayScale;
        stageParent = parent.transform;

        stageFile = info.stage;
        InitStage();
    }

    /// <summary>
    /// Builds a new stage root at the before-play transform, applies the skin and creates the
    /// blocks. When data is given (a saved daily state), blocks come from it instead of the stage
    /// asset.
    /// </summary>
    private void LoadStage(StageInfo info, StageData data = null)
    {
        StageInfo = info;

        StageManager.Instance.SetLastStage(info);

        if (info.mode == GameMode.Challenge && !UserData.Instance.ChallengeOpened)
        {
            UserData.Instance.ChallengeOpened = true;
        }

        string name = info.SetName + info.StageIdx;
        GameObject parent = new GameObject(name);

        MadeIdx++;
        parent.transform.parent = transform;
        parent.transform.localPosition = BeforePlayPosition;
        parent.transform.localRotation = Quaternion.identity;
        parent.transform.localScale = Vector3.one * BeforePlayScale;
        stageParent = parent.transform;

        // Must run after stageParent is assigned so that the new root gets the identity rotation.
        InitRotation();

        bool isFirst = false;
        if (info.mode == GameMode.Tutorial && info.StageIdx == 0)
        {
            isFirst = true;
        }

        cc.ResetRotation(isFirst);

        stageFile = info.stage;

        // A skin set in the inspector replaces the stage's own skin, and it is written back into
        // info so createBlockObj picks the skinned prefabs.
        if (skinForTest != null)
        {
            info.skin = skinForTest;
        }
        if (info.skin != null)
        {
            skin = info.skin;

            if (background)
            {
                background.ChangeBackground(info.skin.backgroundTexture);
            }

            AudioManager.Instance.BlockBlockSFXs = skin.BlockSounds;
        }

        if (data != null)
        {
            InitStageFromData(data);
        }
        else if (stageFile)
        {
            InitStage();
        }
    }

    /// <summary>
    /// Loads the first stage with no exit animation for a previous one, then runs the block drop-in
    /// after half a second.
    /// </summary>
    public void LoadFirst(StageInfo info, voidDelNoArg del = null)
    {
        LoadStage(info);

        iTween.Init(stageParent.gameObject);
        this.StartCoroutine(PlayStartAnimationB(0.5f, true, del));
    }

    /// <summary>
    /// Each Load* variant detaches the old root first so the following Clear, which destroys Block
    /// children of this object, leaves the old blocks alone for their exit animation.
    /// </summary>
    public void LoadNext(StageInfo info, voidDelNoArg del)
    {
        if (stageParent != null)
        {
            stageParent.parent = null;
            BanishLeft(stageParent);
        }

        Clear();
        LoadStage(info);

        AppearRight(stageParent, del);
    }

    /// <summary>
    /// Reloads the stage with a fresh asset build. The old blocks fall with physics, and the start
    /// animation waits longer in AR (1.2 s instead of 0.5 s).
    /// </summary>
    public void LoadRestart(StageInfo info, voidDelNoArg del)
    {
        if (stageParent != null)
        {
            stageParent.parent = null;
            this.StartCoroutine(BanishDown(stageParent, false, 1));
        }

        Clear();
        LoadStage(info);

        float startdelay = ARManager.Instance.IsOnAR ? 1.2f : 0.5f;
        this.StartCoroutine(PlayStartAnimationB(startdelay, true, del));
    }

    public void LoadPrev(StageInfo info, voidDelNoArg del)
    {
        if (stageParent != null)
        {
            stageParent.parent = null;
            BanishRight(stageParent);
        }

        Clear();
        LoadStage(info);

        AppearLeft(stageParent, del);
    }

    /// <summary>
    /// Same slide transition as LoadNext, but the blocks are restored from remainData instead of
    /// the stage asset.
    /// </summary>
    public void LoadDailyRemain(StageInfo info, StageData remainData, voidDelNoArg del)
    {
        if (stageParent != null)
        {
            stageParent.parent = null;
            BanishLeft(stageParent);
        }

        Clear();
        LoadStage(info, remainData);

        AppearRight(stageParent, del);
    }

    /// <summary>
    /// Switches stage with the drop-in animation. The delay is 0.5 s only when an old stage is
    /// leaving, and the optional false argument is passed to PlayStartAnimationB.
    /// </summary>
    public void ChangeStage(StageInfo info, voidDelNoArg del)
    {
        float startdelay = 0f;
        if (stageParent != null)
        {
            stageParent.parent = null;
            BanishLeft(stageParent);
            startdelay = 0.5f;
        }

        Clear();
        LoadStage(info);

        StartCoroutine(PlayStartAnimationB(startdelay, false, del));
    }

    public void DoBanishDown()
    {
        if (stageParent != null)
        {
            StartCoroutine(BanishDown(stageParent));
        }
    }

    /// <summary>
    /// Drops the stage's blocks with physics, then destroys the root after 1.2 seconds. Callers run
    /// Clear right after starting this coroutine, so the block list is copied before the first
    /// yield, while it still holds the old blocks.
    /// </summary>
    private IEnumerator BanishDown(Transform tm, bool exceptTarget = false, int delayFrame = 0)
    {
        // Detaching here, before the first yield, takes the old blocks out of the hierarchy that
        // Clear searches.
        tm.parent = null;

        if (wall != null)
        {
            wall.gameObject.SetActive(false);
            if (wall.GoalObj != null)
            {
                wall.GoalObj.SetActive(false);
            }
        }

        List<Block> prevBlocks = new List<Block>();
        for (int i = 0; i < blocks.Count; i++)
        {
            prevBlocks.Add(blocks[i]);
        }

        // With delayFrame 1, physics starts one end-of-frame later; with 0, it starts immediately.
        while (delayFrame > 0)
        {
            yield return new WaitForEndOfFrame();
            delayFrame--;
        }

        for (int i = 0; i < prevBlocks.Count; i++)
        {
            // When exceptTarget is true, the target block keeps its current kinematic state and
            // does not fall.
            if (exceptTarget && prevBlocks[i].IsTarget)
            {
                continue;
            }

            Rigidbody rigid0 = prevBlocks[i].GetComponent<Rigidbody>();
            rigid0.isKinematic = false;
            rigid0.useGravity = true;

            float randoff = 2f;
            float magni = 1f;

            rigid0.AddTorque(new Vector3(Random.Range(-randoff, randoff), Random.Range(-randoff, randoff), Random.Range(-randoff, randoff)), ForceMode.Acceleration);

            // In AR each block is pushed straight out from the stage centre at triple strength.
            // Otherwise a random jitter in each axis from -1 to 1 is added to the outward offset.
            if (ARManager.Instance.IsOnAR)
            {
                rigid0.AddForce((prevBlocks[i].transform.position - stageParent.transform.position) * 3, ForceMode.Acceleration);
            }
            else
            {
                rigid0.AddForce(new Vector3(Random.Range(-magni, magni), Random.Range(-magni, magni), Random.Range(-magni, magni)) + (prevBlocks[i].transform.position - stageParent.transform.position), ForceMode.Acceleration);
            }

            BoxCollider box0 = prevBlocks[i].GetComponent<BoxCollider>();
            box0.isTrigger = false;
        }

        StartCoroutine(CallBlurNeedUpdateForTime(1));
        yield return new WaitForSeconds(1.2f);  // physic time

        Destroy(tm.gameObject);
    }

    /// <summary>
    /// The exit direction is the camera's left. In AR it is flattened to horizontal and scaled to
    /// 2.5 times this object's x scale; for example, scale 0.4 gives length 1.0.
    /// </summary>
    private void BanishLeft(Transform tm)
    {
        Camera camera = Camera.main;
        Vector3 direction = -camera.transform.right;
        if (ARManager.Instance.IsOnAR)
        {
            direction.y = 0;
            direction = direction.normalized;

            direction *= transform.localScale.x * 2.5f;
        }

        StartCoroutine(BanishTo(tm, direction));
    }

    private void BanishRight(Transform tm)
    {
        Camera camera = Camera.main;
        Vector3 direction = camera.transform.right;
        if (ARManager.Instance.IsOnAR)
        {
            direction.y = 0;
            direction = direction.normalized;

            direction *= transform.localScale.x * 2.5f;
        }

        StartCoroutine(BanishTo(tm, direction));
    }

    /// <summary>
    /// Appears from the camera's right. In AR the same flattening and 2.5 × scale sizing as the
    /// banish helpers applies.
    /// </summary>
    private void AppearRight(Transform tm, voidDelNoArg del = null)
    {
        Camera camera = Camera.main;
        Vector3 direction = camera.transform.right;
        if (ARManager.Instance.IsOnAR)
        {
            direction.y = 0;
            direction = direction.normalized;

            direction *= transform.localScale.x * 2.5f;
        }

        StartCoroutine(AppearFrom(tm, direction, del));
    }

    private void AppearLeft(Transform tm, voidDelNoArg del = null)
    {
        Camera camera = Camera.main;
        Vector3 direction = -camera.transform.right;
        if (ARManager.Instance.IsOnAR)
        {
            direction.y = 0;
            direction = direction.normalized;

            direction *= transform.localScale.x * 2.5f;
        }

        StartCoroutine(AppearFrom(tm, direction, del));
    }

    /// <summary>
    /// If the root is still at play scale (above 0.8), it first zooms out for 0.5 s and waits 0.3
    /// s. It then tweens to 1.3 × direction from the before-play spot and is destroyed after one
    /// second.
    /// </summary>
    private IEnumerator BanishTo(Transform tm, Vector3 direction)
    {
        if (tm.transform.localScale.x > 0.8f)
        {
            ZoomOut(0.5f);
            StartCoroutine(CallBlurNeedUpdateForTime(0.3f));

            yield return new WaitForSeconds(0.3f);
        }

        // Stops any running tween so the zoom tween does not fight the exit move.
        iTween.Stop(tm.gameObject);
        iTween.MoveTo(tm.gameObject, iTween.Hash(
            "position", transform.position + BeforePlayPosition + direction * 1.3f,
            "time", 1f,
            "easeType", iTween.EaseType.easeOutExpo,
            "loopType", iTween.LoopType.none
        ));

        StartCoroutine(CallBlurNeedUpdateForTime(1));
        yield return new WaitForSeconds(1f);
        Destroy(tm.gameObject);
    }

    /// <summary>
    /// Keeps the UI blur refreshing every frame for the given number of seconds while something
    /// moves behind it. A positive time always gives at least one call.
    /// </summary>
    private IEnumerator CallBlurNeedUpdateForTime(float time)
    {
        while (time > 0)
        {
            UIBlur.NeedUpdate();

            time -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Slides the new root in from 1.3 × direction. If no newer stage has been built meanwhile, it
    /// reveals the blocks and creates the wall without the drop-in animation.
    /// </summary>
    private IEnumerator AppearFrom(Transform tm, Vector3 direction, voidDelNoArg del)
    {
        // Captured before the waits; later checks compare against it to see whether another load
        // has started.
        int NowMadeIdx = MadeIdx;

        StartCoroutine(CallBlurNeedUpdateForTime(0.3f));

        yield return new WaitForSeconds(0.3f);

        iTween.MoveFrom(tm.gameObject, iTween.Hash(
            "position", transform.position + BeforePlayPosition + direction * 1.3f,
            "time", 1f,
            "easeType", iTween.EaseType.easeOutExpo,
            "loopType", iTween.LoopType.none
        ));

        if (NowMadeIdx == this.MadeIdx)
        {
            bool hasTarget = false;
            for (int i = 0; i < blocks.Count; i++)
            {
                blocks[i].gameObject.SetActive(true);
                if (blocks[i].IsTarget)
                {
                    hasTarget = true;
                }
            }

            // A wall and goal are created only when the stage has a target block.
            if (hasTarget)
            {
                wall = CreateWall(tm);
                if (wall)
                {
                    wall.Init(stageData);
                    wall.CreateGoal();
                }
            }
            else
            {
                wall = null;
            }
        }

        StartCoroutine(CallBlurNeedUpdateForTime(1));
        yield return new WaitForSeconds(1f);

        // Play becomes possible only for the stage that started this animation, but del is called
        // in either case.
        if (NowMadeIdx == MadeIdx)
        {
            state = State.BeforePlay;
        }

        if (del != null)
        {
            del();
        }
    }

    /// <summary>
    /// Creates empty stage data when none exists, so the grid size can be set before any stage is
    /// loaded.
    /// </summary>
    public void SetSize(Int3 size)
    {
        if (stageData == null)
        {
            stageData = new StageData();
        }
        stageData.size = size;
    }

    /// <summary>
    /// Scales and moves the root to play size and position over time. In AR only the scale changes.
    /// finishDel is scheduled for when the tween ends.
    /// </summary>
    public void ZoomIn(float time, voidDelNoArg finishDel = null)
    {
        StartCoroutine(CallBlurNeedUpdateForTime(time));

        iTween.ScaleTo(stageParent.gameObject, iTween.Hash(
            "scale", Vector3.one * PlayScale,
            "time", time,
            "easeType", iTween.EaseType.easeOutExpo,
            "loopType", iTween.LoopType.none));
        if (!ARManager.Instance.IsOnAR)
        {
            iTween.MoveTo(stageParent.gameObject, iTween.Hash(
                "position", PlayPosition,
                "time", time,
                "easeType", iTween.EaseType.easeOutExpo,
                "loopType", iTween.LoopType.none));
        }

        if (finishDel != null)
        {
            GameManager.Instance.DoAfterSecond(time, () => finishDel());
        }
    }

    /// <summary>
    /// The reverse of ZoomIn: back to before-play scale and position, with no completion callback.
    /// </summary>
    public void ZoomOut(float time)
    {
        StartCoroutine(CallBlurNeedUpdateForTime(time));

        iTween.ScaleTo(stageParent.gameObject, iTween.Hash(
            "scale", Vector3.one * BeforePlayScale,
            "time", time,
            "easeType", iTween.EaseType.easeOutExpo,
            "loopType", iTween.LoopType.none));
        if (!ARManager.Instance.IsOnAR)
        {
            iTween.MoveTo(stageParent.gameObject, iTween.Hash(
                "position", BeforePlayPosition,
                "time", time,
                "easeType", iTween.EaseType.easeOutExpo,
                "loopType", iTween.LoopType.none));
        }
    }

    /// <summary>
    /// Snaps the root to the scale and position of the current state without tweening. Outside AR
    /// it also resets this object's transform, then reapplies its rotation through SetRotation.
    /// </summary>
    public void ResetTransform()
    {
        if (stageParent)
        {
            if (state == State.Play)
            {
                stageParent.transform.localScale = Vector3.one * PlayScale;

                stageParent.transform.localPosition = PlayPosition;
            }
            else
            {
                stageParent.transform.localScale = Vector3.one * BeforePlayScale;

                stageParent.transform.localPosition = BeforePlayPosition;
            }
        }

        if (!ARManager.Instance.IsOnAR)
        {
            transform.position = Vector3.zero;
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;
        }

        SetRotation(transform.rotation);
    }

    /// <summary>
    /// True when the Basic or Challenge stage had not been played before the latest start. Restart
    /// sets it false.
    /// </summary>
    public bool IsFirstPlay { get; private set; }

    /// <summary>
    /// Starts play from BeforePlay or resumes it from Pause, returning true. In any other state it
    /// does nothing and returns false.
    /// </summary>
    public bool Play()
    {
        if (state == State.BeforePlay)
        {
            state = State.Play;
            voidDelNoArg del = null;
            // For tutorial stages the delegate runs when the zoom-in ends and opens the drag or
            // camera tutorial step matching this stage index.
            if (StageInfo.mode == GameMode.Tutorial)
            {
                del = delegate ()
                {
                    if (StageInfo.StageIdx == TutorialManager.StepDragStageIdx)
                    {
                        MainUI.Instance.TutorialUI.ShowStepDrag();
                    }
                    else if (StageInfo.StageIdx == TutorialManager.StepCameraStageIdx)
                    {
                        MainUI.Instance.TutorialUI.ShowStepCamera();
                        // Resets the accumulated rotation that SetRotation counts toward the
                        // 45-degree camera step.
                        tutorialCameraMove = 0;
                    }
                };
            }
            ZoomIn(0.5f, del);

            ElapsedTime = 0f;
            RotateCount = 0;

            IsFirstDaily = false;

            if (this.MainUI)
            {
                this.MainUI.GameUI.Init(StageInfo);
                this.MainUI.GameUI.ShowAnim();

                this.MainUI.ChallengeUI.HideTitle();
            }

            AudioManager.Instance.PlayGameBGM(StageInfo.mode);

            if (StageInfo.mode == GameMode.Tutorial)
            {
                AnalyticsManager.Instance.StageStartTutorialEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1);

                AnalyticsManager.Instance.ScreenEventFirebase("stage_play", StageInfo.analyticsKey);

                // The path shows a three-digit, one-based stage number; for example analytics key
                // "basic" and stage index 6 give "/basic/007".
                AnalyticsManager.Instance.ScreenEventGoogleAnalytics("stage", string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1));
            }
            else if (StageInfo.mode == GameMode.Basic)
            {
                AnalyticsManager.Instance.StageStartBasicEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1);
                if (UserData.Instance.GetBasicClear(StageInfo.stage.name))
                {
                    AnalyticsManager.Instance.StageRestartBasicEvent(StageInfo.analyticsKey, StageInfo.StageIdx + 1);
                }

                // Read before PlayStageBasic marks the stage as played below; reversing the order
                // would always give false.
                IsFirstPlay = !UserData.Instance.IsStagePlayedBasic(StageInfo.stage.name);

                AnalyticsManager.Instance.ScreenEventFirebase("stage_play_basic", StageInfo.analyticsKey);
                AnalyticsManager.Instance.ScreenEventGoogleAnalyticsWithDimension(
                    "stage_basic",
                    string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1),
                    3,
                    IsFirstPlay.ToString()
                );

                ReviewPopupManager.CheckShowPopup();

                UserData.Instance.PlayStageBasic(StageInfo.stage.name);
            }
            else if (StageInfo.mode == GameMode.Challenge)
            {
                AnalyticsManager.Instance.StageStartChallengeEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1);
                if (UserData.Instance.GetChallengeClear(StageInfo.stage.name))
                {
                    AnalyticsManager.Instance.StageRestartChallengeEvent(StageInfo.analyticsKey, StageInfo.StageIdx + 1);
                }

                IsFirstPlay = !UserData.Instance.IsStagePlayedChallenge(StageInfo.stage.name);

                AnalyticsManager.Instance.ScreenEventFirebase("stage_play", StageInfo.analyticsKey);

                AnalyticsManager.Instance.ScreenEventGoogleAnalyticsWithDimension(
                    "stage",
                    string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1),
                    3,
                    IsFirstPlay.ToString()
                );

                ReviewPopupManager.CheckShowPopup();

                UserData.Instance.PlayStageChallenge(StageInfo.stage.name);
            }
            else if (StageInfo.mode == GameMode.Daily)
            {
                AnalyticsManager.Instance.StageStartDailyEvent(StageInfo.SetName, StageInfo.StageIdx + 1, StageInfo.dateStr, StageInfo.stage.move);

                AnalyticsManager.Instance.ScreenEventFirebase("daily_play", StageInfo.dateStr);

                AnalyticsManager.Instance.ScreenEventGoogleAnalytics("daily", string.Format("/{0}", StageInfo.dateStr));

                // Only a first-daily state of Ignored or Not_Shown is moved to Failed here. Finish
                // moves it to Cleared if this daily stage is completed.
                if (UserData.Instance.FirstDailyState == FirstDailyState.Ignored || UserData.Instance.FirstDailyState == FirstDailyState.Not_Shown)
                {
                    IsFirstDaily = true;
                    UserData.Instance.SetDailyFirstState(FirstDailyState.Failed);
                }
            }

            if (GifManager.IsOn)
            {
                if (StageInfo.mode == GameMode.Daily)
                {
                    GifManager.Instance.StartRecord(true, string.Empty);
                }
                else if(ARManager.Instance.IsOnAR)
                {
                    GifManager.Instance.StartRecord(false, StageInfo.GetTitleStr());
                }
            }

            // Resets the idle timer that Update uses to shine the hint button.
            lastMoveBlockTime = 0;
            return true;
        }
        else if (state == State.Pause)
        {
            state = State.Play;
            ZoomIn(0.5f);

            if (this.MainUI)
            {
                this.MainUI.GameUI.UpdateUI();
                this.MainUI.GameUI.ShowAnim();

                this.MainUI.ChallengeUI.HideTitle();
            }

            if (IsHintNow)
            {
                ShowHintObj();
            }

            AudioManager.Instance.PlayGameBGM(StageInfo.mode);

            if (StageInfo.mode == GameMode.Tutorial)
            {
                AnalyticsManager.Instance.ScreenEventFirebase("stage_play", StageInfo.analyticsKey);
                AnalyticsManager.Instance.ScreenEventGoogleAnalytics("stage", string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1));
            }
            else if (StageInfo.mode == GameMode.Basic)
            {

                AnalyticsManager.Instance.ScreenEventFirebase("stage_play_basic", StageInfo.analyticsKey);
                AnalyticsManager.Instance.ScreenEventGoogleAnalyticsWithDimension(
                    "stage_basic",
                    string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1),
                    3,
                    IsFirstPlay.ToString()
                );
            }
            else if (StageInfo.mode == GameMode.Challenge)
            {
                AnalyticsManager.Instance.ScreenEventFirebase("stage_play", StageInfo.analyticsKey);
                AnalyticsManager.Instance.ScreenEventGoogleAnalyticsWithDimension(
                    "stage",
                    string.Format("/{0}/{1:000}", StageInfo.analyticsKey, StageInfo.StageIdx + 1),
                    3,
                    IsFirstPlay.ToString()
                );

                ReviewPopupManager.CheckShowPopup();
            }
            else if (StageInfo.mode == GameMode.Daily)
            {
                AnalyticsManager.Instance.ScreenEventFirebase("daily_play", StageInfo.dateStr);
                AnalyticsManager.Instance.ScreenEventGoogleAnalytics("daily", string.Format("/{0}", StageInfo.dateStr));
            }

            if ((ARManager.Instance.IsOnAR || StageInfo.mode == GameMode.Daily) && GifManager.IsOn)
            {
                GifManager.Instance.StartRecord(StageInfo.mode == GameMode.Daily, StageInfo.GetTitleStr());
            }

            lastMoveBlockTime = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only acts during Play. Hint visuals are hidden but the hint state is kept, so Play can show
    /// them again.
    /// </summary>
    public void Pause()
    {
        if (state == State.Play)
        {
            AudioManager.Instance.PlayUIBGM(StageInfo.mode);

            ZoomOut(0.5f);

            if (IsHintNow)
            {
                HideHintObj();
            }

            if (GifManager.IsOn)
            {
                if (StageInfo.mode == GameMode.Daily)
                {
                    GifManager.Instance.PauseRecord();
                }
                else if (ARManager.Instance.IsOnAR)
                {
                    GifManager.Instance.PauseRecord();
                }
            }

            if (this.MainUI)
            {
                this.MainUI.ChallengeUI.ShowTitle();
            }

            state = State.Pause;
        }
    }

    /// <summary>
    /// Clears block data and destroys Block components still under this object. It also drops hint
    /// state, and because StageInfo is set to null, callers that need it must read it first.
    /// </summary>
    public void Clear()
    {
        StageInfo = null;
        stageData = null;

        filledPositions.Clear();
        blocks.Clear();

        Block[] bs = GetComponentsInChildren<Block>();
        for (int i = 0; i < bs.Length; i++)
        {
            Destroy(bs[i].gameObject);
        }

        if (gameStatus != null)
        {
            gameStatus.Clear();
        }

        // Checked before hintState is set to null, because IsHintNow reads hintState.
        if (IsHintNow)
        {
            MainUI.GameUI.HideHints();
        }
        hintState = null;
        ClearHintObj();
    }

    // on GameScene End
    public void ClearAll()
    {
        StageInfo = null;
        stageData = null;

        filledPositions.Clear();
        blocks.Clear();

        if (stageParent)
        {
            Destroy(stageParent.gameObject);
        }

        if (gameStatus != null)
        {
            gameStatus.Clear();
        }
    }

    /// <summary>
    /// Only allowed during Play. The old blocks fall while the stage is rebuilt at play scale, and
    /// play resumes directly without going through BeforePlay.
    /// </summary>
    public void Restart()
    {
        if (state != State.Play)
        {
            return;
        }

        if (StageInfo.mode == GameMode.Basic)
        {
            AnalyticsManager.Instance.StageResetBasicEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
            IsFirstPlay = false;
        }
        else if (StageInfo.mode == GameMode.Challenge)
        {
            AnalyticsManager.Instance.StageResetChallengeEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
            IsFirstPlay = false;
        }

        // Kept here because Clear sets StageInfo to null.
        StageInfo info = StageInfo;

        StartCoroutine(BanishDown(stageParent, false, 1));

        Clear();
        RestartStage(info);

        float startDelay = ARManager.Instance.IsOnAR ? 1.2f : 0.5f;
        // PlayStartAnimationB ends in BeforePlay and then runs this delegate, which returns
        // straight to Play.
        StartCoroutine(PlayStartAnimationB(startDelay, true, () =>
        {
            state = State.Play;
        }));
    }

    /// <summary>
    /// Parses the stage asset into fresh StageData, creates one hidden block object per block, and
    /// marks each block's cells as filled. Play is not possible until the start animation ends.
    /// </summary>
    private void InitStage()
    {
        stageData = new StageData();
        stageData.Load(stageFile.stage);
        stageData.BestMove = stageFile.move;
        targetblock = null;

        for (int i = 0; i < stageData.blocks.Count; i++)
        {
            BlockData data = stageData.blocks[i];
            createBlockObj(stageData, data, i);
            if (data.isTarget)
            {
                targetblock = blocks[i];
            }

            for (int p = 0; p < data.positions.Count; p++)
            {
                filledPositions.Add(data.positions[p]);
            }
        }

        gameStatus = new GameStatus();

        state = State.StartAnimation;
        ElapsedTime = 0f;
        RotateCount = 0;
        IsFirstDaily = false;
    }

    /// <summary>
    /// Uses the given data directly instead of parsing the asset, so BestMove is whatever that data
    /// already holds.
    /// </summary>
    private void InitStageFromData(StageData data)
    {
        stageData = data;

        for (int i = 0; i < stageData.blocks.Count; i++)
        {
            BlockData bdata = stageData.blocks[i];

            createBlockObj(stageData, bdata, i);
            if (bdata.isTarget)
            {
                targetblock = blocks[i];
            }

            for (int p = 0; p < bdata.positions.Count; p++)
            {
                filledPositions.Add(bdata.positions[p]);
            }
        }

        gameStatus = new GameStatus();

        state = State.StartAnimation;
        ElapsedTime = 0;
        RotateCount = 0;
        IsFirstDaily = false;
    }

    /// <summary>
    /// Drops each block in from three units above, ordered by score, then creates the wall with a
    /// wave and a sound and switches to BeforePlay. It stops early if a newer stage is built during
    /// any wait.
    /// </summary>
    private IEnumerator PlayStartAnimationB(float delay = 0f, bool preExistTargetBlock = true, voidDelNoArg del = null)
    {
        int nowMadeIdx = MadeIdx;
        yield return new WaitForSeconds(delay);

        int xScore = 1;
        int yScore = 3;
        int zScore = -1;

        var blockAnims = new List<BlockAnimUnit>();
        for (int i = 0; i < stageData.blocks.Count; i++)
        {
            BlockData data = stageData.blocks[i];

            // The reference cell is the last cell for blocks whose direction has a positive z, and
            // the first cell otherwise.
            Int3 pos = data.Direction.z > 0 ? data.positions[data.positions.Count - 1] : data.positions[0];

            // score = x + 3y − z, so lower rows come first, then smaller x, then larger z. For
            // example, (2,0,1) scores 1 and (0,1,0) scores 3.
            int score = pos.x * xScore + pos.y * yScore + pos.z * zScore;

            blockAnims.Add(new BlockAnimUnit(i, score));
        }

        blockAnims.Sort((BlockAnimUnit A, BlockAnimUnit B) =>
        {
            return A.score - B.score;
        });

        float totalTime = this.BlockAppearTotalTime;

        Vector3 Dir = new Vector3(0, 1, 0);

        for (int i = 0; i < blockAnims.Count; i++)
        {
            if (nowMadeIdx != MadeIdx)
            {
                yield break;
            }

            int idx = blockAnims[i].idx;

            Block block = blocks[idx];

            block.transform.localPosition += Dir * 3;

            block.gameObject.SetActive(true);
            block.TweenPosition(stageData.size, BlockScale, blockMargin, BlockStartAnimCurve);

            // The gap per block is the total time split across blocks, capped at
            // BlockAppearIntervalMax. For example, 0.8 s over 12 blocks gives 0.067 s, and over 5
            // blocks it is capped to 0.1 s.
            float waitTime = Mathf.Min(totalTime / blockAnims.Count, this.BlockAppearIntervalMax);
            StartCoroutine(CallBlurNeedUpdateForTime(waitTime));

            yield return new WaitForSeconds(waitTime);
        }

        StartCoroutine(CallBlurNeedUpdateForTime(this.WallAppearWaitTime));
        yield return new WaitForSeconds(this.WallAppearWaitTime);

        if (nowMadeIdx != MadeIdx)
        {
            yield break;
        }

        wall = CreateWall(stageParent);
        if (wall)
        {
            wall.Init(stageData);

            // The wave starts at the grid centre; a 6×6×6 grid gives block coordinates (2.5, 2.5,
            // 2.5).
            Vector3 waveCenterPositionInBlockSystem = BlockHelper.blockPosToWorldPos(stageData.size, (stageData.size - Int3.One).ToVec3() / 2, BlockScale);
            wall.createWave(waveCenterPositionInBlockSystem, 1, Color.white, true);
            AudioManager.Instance.PlayCubeMakeSound(transform.TransformPoint(waveCenterPositionInBlockSystem), AudioManager.SEVolume);

            wall.CreateGoal();
        }

        state = State.BeforePlay;
        if (del != null)
        {
            del();
        }
    }

    /// <summary>
    /// Chooses the target prefab, or a 2- or 3-cell prefab (from the skin when one is set). Any
    /// other length logs an error and adds no block.
    /// </summary>
    private void createBlockObj(StageData stageData, BlockData data, int index)
    {
        GameObject prefab = null;
        if (data.isTarget)
        {
            prefab = BlockPrefab_T;
        }
        else if (data.positions.Count == 2)
        {
            prefab = (this.StageInfo != null && this.StageInfo.skin != null) ? this.StageInfo.skin.Block2 : BlockPrefab_2_1;
        }
        else if (data.positions.Count == 3)
        {
            prefab = (this.StageInfo != null && this.StageInfo.skin != null) ? this.StageInfo.skin.Block3 : BlockPrefab_3_1;
        }

        if (prefab == null)
        {
            Debug.LogError("null prefab");
            return;
        }

        GameObject obj = Instantiate(prefab);

        // The prefab's own Block and Collider are removed right away, and a new Block is added to
        // the wrapper object instead, so the mesh is only a visual child.
        Block original = obj.GetComponent<Block>();
        if (original)
        {
            DestroyImmediate(original);
        }
        Collider col = obj.GetComponent<Collider>();
        if (col)
        {
            DestroyImmediate(col);
        }

        GameObject obj2 = new GameObject(string.Format("Block {0}", index));
        obj.transform.parent = obj2.transform;
        Block block = obj2.AddComponent<Block>();
        obj2.transform.parent = stageParent;

        block.Init(index, data, obj);
        block.ResetTransform(stageData.size, BlockScale, blockMargin);

        // Blocks stay hidden until the start or appear animation turns them on.
        block.gameObject.SetActive(false);

        blocks.Add(block);
    }

    public static float BlockSpeed { get; private set; }

    /// <summary>
    /// During Play it adds to ElapsedTime. In Basic and Challenge, when no hint is active, the hint
    /// button shines after more than 15 s without a counted move.
    /// </summary>
    void Update()
    {
        if (state == State.Play)
        {
            ElapsedTime += Time.deltaTime;

            if (StageInfo != null)
            {
                if (StageInfo.mode == GameMode.Challenge || StageInfo.mode == GameMode.Basic)
                {
                    lastMoveBlockTime += Time.deltaTime;

                    if (!IsHintNow && lastMoveBlockTime > hintShineTimeCut)
                    {
                        MainUI.Instance.GameUI.ShineHintButton(true);
                    }
                    else
                    {
                        MainUI.Instance.GameUI.ShineHintButton(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gap between blocks as a fraction of a cell. checkSelectedBlock also adds twice this amount
    /// to each drag limit.
    /// </summary>
    public static float blockMargin = 0.05f;
    /// <summary>
    /// Size of one grid cell in stage-local units. Drag distances divided by it give cell counts.
    /// </summary>
    public static float BlockScale = 0.2f;

    private Block selectedBlock = null;
    /// <summary>
    /// Cells of the selected block, ordered from the low end to the high end along its direction.
    /// </summary>
    private List<Int3> selectedBlockPositions;
    /// <summary>
    /// Drag limits and current drag offset, in stage-local units along the selected block's
    /// direction.
    /// </summary>
    private float movableMin = 0f;
    private float movableMax = 0f;
    private float moved = 0f;
    private float lastMoveBlockTime = 0;
    private int selectedBlockIdx = -1;
    private Int3 selectedBlockDirection = Int3.Zero;
    private static readonly float hintShineTimeCut = 15f;

    public GameObject HintPrefab_2 = null;
    public GameObject HintPrefab_3 = null;
    private static readonly string FindSolutionStrKey = "HINT_FIND_SOLUTION";
    private static readonly string FailHintStrKey = "ERROR_FAIL_HINT";
    private GameObject hintObj = null;
    private HintState hintState = null;
    private Block shineBlock = null;
    /// <summary>
    /// Remaining solution length last reported for the tutorial hint. It starts at 3, and
    /// TutorialHint lowers it as the solution shortens.
    /// </summary>
    private int hintStep = 3;

    private float tutorialCameraMove = 0f;

    public bool newHintSystem = true;

    public float BlockAppearTotalTime = 0.8f;
    public float WallAppearWaitTime = 0.6f;
    public float BlockAppearIntervalMax = 0.1f;

    public AnimationCurve BlockStartAnimCurve = null;
    public AnimationCurve BlockFinishAnimCurve = null;

    public bool IsBlockSelected()
    {
        return selectedBlock != null;
    }

    /// <summary>
    /// The selected block's move axis converted to world space, for matching drag input to the
    /// block.
    /// </summary>
    public Vector3 BlockMovableDirection()
    {
        return stageParent.TransformVector(selectedBlockDirection.ToVec3());
    }

    /// <summary>
    /// Rejects a new selection while one is held, when the block is null, outside Play, or during
    /// the tutorial camera step. Otherwise it computes the block's movable range.
    /// </summary>
    public bool SelectBlock(Block block)
    {
        if (selectedBlock)
        {
            return false;
        }

        if (!block)
        {
            return false;
        }

        if (!IsPlay)
        {
            return false;
        }

        if (StageInfo != null && StageInfo.mode == GameMode.Tutorial && StageInfo.StageIdx == TutorialManager.StepCameraStageIdx && MainUI.Instance.TutorialUI.IsStepCamera)
        {
            return false;
        }

        selectedBlock = block;
        selectedBlock.Selected = true;
        checkSelectedBlock();

        return true;
    }

    /// <summary>
    /// Adds a drag to the selected block, clamped to the range from checkSelectedBlock. Requires a
    /// selected block.
    /// </summary>
    public void MoveBlock(float magnitude)
    {
        // transform system on play screen
        magnitude /= (PlayScale * transform.localScale.x);

        float newMoved = Mathf.Clamp(moved + magnitude, movableMin, movableMax);

        // Drag speed per second divided by 5; for example, 0.2 in a 0.02 s frame gives 2.
        BlockSpeed = Mathf.Abs(magnitude / Time.deltaTime / 5f);

        selectedBlock.transform.localPosition += (newMoved - moved) * selectedBlockDirection.ToVec3();
        moved = newMoved;
    }

    /// <summary>
    /// Reverts the last recorded move during Play when no hint is active. Basic stages undo for
    /// free; other modes need free undo or a remaining undo count, and one undo is used.
    /// </summary>
    public void UndoBlock()
    {
        if (!IsPlay)
        {
            return;
        }

        if (IsHintNow)
        {
            return;
        }

        if (gameStatus.MoveCount > 0)
        {
            if (StageInfo.mode == GameMode.Basic || GameIAPManager.IsUndoFree || UserData.Instance.UndoCount > 0)
            {
                if (StageInfo.mode == GameMode.Basic)
                {
                    AnalyticsManager.Instance.StageUndoOkay(true, StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
                }
                else if (StageInfo.mode == GameMode.Challenge)
                {
                    AnalyticsManager.Instance.StageUndoOkay(false, StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
                }
                if (StageInfo.mode != GameMode.Basic)
                {
                    UserData.Instance.UseUndo();
                }

                Move move = gameStatus.PopMove();
                Block block = blocks[move.index];
                List<Int3> poses = block.GetPositions();
                for (int p = 0; p < poses.Count; p++)
                {
                    filledPositions.Remove(poses[p]);
                }

                // Move.delta counts cells along the block's direction, so its negation times
                // Direction gives the reverse step; a delta of 2 becomes −2 cells.
                Int3 delta = -move.delta * block.Direction;
                block.Move(delta);

                block.TweenPosition(stageData.size, BlockScale, blockMargin);

                poses = block.GetPositions();
                for (int p = 0; p < poses.Count; p++)
                {
                    filledPositions.Add(poses[p]);
                }
            }
        }
    }

    /// <summary>
    /// Snapshot of the live board: a copy of each original block with its cells shifted by that
    /// block's Moved offset. This depends on blocks and stageData.blocks sharing indices. The
    /// target can be left out.
    /// </summary>
    public StageData CurrentStateStageData(bool addTargetblock = true)
    {
        StageData current = new StageData();
        current.size = stageData.size;

        for (int b = 0; b < stageData.blocks.Count; b++)
        {
            BlockData blockdata = new BlockData(stageData.blocks[b]);
            for (int p = 0; p < blockdata.positions.Count; p++)
            {
                blockdata.positions[p] = blockdata.positions[p] + blocks[b].Moved;
            }

            if (!addTargetblock && blockdata.isTarget)
            {
                continue;
            }

            current.blocks.Add(blockdata);
        }

        return current;
    }

    public bool IsHintNow { get { return hintState != null; } }

    /// <summary>
    /// Solves again from the live board after each tutorial move, so the hint always shows the next
    /// step. It sends a design event the first time the remaining solution length drops below
    /// hintStep; for example, 2 steps left gives stage 002.
    /// </summary>
    private void TutorialHint()
    {
        StageData current = CurrentStateStageData();
        SolveResult result = StageSolver.SolveStage(current);

        if (hintState != null)
        {
            if (result.solution.Count > 0 && result.solution.Count < hintStep)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("tutorial:stage_002:stage_{0:000}", 4 - result.solution.Count));
                hintStep = result.solution.Count;
            }
        }

        // Tutorial hints allow 10 steps, and the HintState constructor adjusts the last step.
        hintState = new HintState(result, 10);
        MakeHintObj();
    }

    /// <summary>
    /// Requires Play, no active hint, and either free hints or a positive hint count. The solver
    /// runs as a coroutine with a progress indicator, and a hint is used only when a solution is
    /// found.
    /// </summary>
    public void Hint()
    {
        if (!IsPlay)
        {
            return;
        }

        if (IsHintNow)
        {
            return;
        }

        if (!GameIAPManager.IsHintFree && UserData.Instance.HintCount <= 0)
        {
            return;
        }

        StageData current = CurrentStateStageData();

        MainUI.Instance.IndicatorUI.SetDesc(LanguageManager.Instance.GetText(FindSolutionStrKey));
        MainUI.Instance.IndicatorUI.ShowUI();

        StartCoroutine(StageSolver.SolveStageInGame(current, newHintSystem ? this.StageInfo.stage : null, (SolveResult result) =>
        {
            MainUI.Instance.IndicatorUI.HideUI();

            if (!result.isClear)
            {
                MainUI.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(FailHintStrKey));
                return;
            }

            UserData.Instance.UseHint();

            if (StageInfo.mode == GameMode.Basic)
            {
                AnalyticsManager.Instance.StageHintOkay(true, StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
            }
            else if (StageInfo.mode == GameMode.Challenge)
            {
                AnalyticsManager.Instance.StageHintOkay(false, StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, MoveCount, (int)ElapsedTime, IsFirstPlay);
            }

            // The number of guided steps comes from the helper's HintMoveCount applied to the
            // stage's best move count.
            hintState = new HintState(result, RushHourHelper.HintMoveCount(stageData.BestMove));
            MakeHintObj();

            MainUI.GameUI.ShowHint();

            MainUI.GameUI.UpdateHintButton();
        }));
    }

    /// <summary>
    /// Rebuilds the hint marker for the first step of the solution: a ghost of the hinted block
    /// that loops from its current spot to its destination while the real block shines. Nothing is
    /// shown when there is no solution or no steps remain.
    /// </summary>
    private void MakeHintObj()
    {
        ClearHintObj();

        if (hintState == null)
        {
            return;
        }

        if (hintState.result.solution.Count == 0)
        {
            return;
        }

        int index = hintState.result.solution[0].index;
        int delta = hintState.result.solution[0].delta;
        // Offset in stage units; for example, direction (1,0,0) with delta −2 gives (−0.4, 0, 0).
        Vector3 dis = blocks[index].Direction.ToVec3() * delta * BlockScale;

        if (blocks[index].Length == 2)
        {
            hintObj = Instantiate(HintPrefab_2);
        }
        else
        {
            hintObj = Instantiate(HintPrefab_3);
        }

        hintObj.transform.parent = stageParent;

        Vector3 prePos = blocks[index].GetWorldPosition(Size, BlockScale);
        hintObj.transform.localPosition = prePos;
        hintObj.transform.rotation = blocks[index].MeshObj.transform.rotation;
        hintObj.transform.localScale = blocks[index].transform.localScale * 0.9f * Block.blockModelScaleFactor;
        if (blocks[index].IsTarget)
        {
            // For the target block the ghost is also flattened to 80% on y.
            hintObj.transform.localScale = new Vector3(hintObj.transform.localScale.x, hintObj.transform.localScale.y * 0.8f, hintObj.transform.localScale.z);
        }

        shineBlock = blocks[index];
        shineBlock.HintShine();

        iTween.MoveTo(hintObj, iTween.Hash(
            "position", prePos + dis,
            "islocal",true,
            "time", 1f,
            "easeType", "easeInOutExpo",
            "loopType", iTween.LoopType.loop,
            "delay", 0.1
            ));
    }

    private void ClearHintObj()
    {
        if (hintObj != null)
        {
            Destroy(hintObj);
            hintObj = null;
        }

        if (shineBlock != null)
        {
            shineBlock.StopShine();
            shineBlock = null;
        }
    }

    /// <summary>
    /// Hides the marker and stops the shine but keeps both objects, so ShowHintObj can bring them
    /// back after a pause.
    /// </summary>
    private void HideHintObj()
    {
        if (hintObj)
        {
            hintObj.SetActive(false);
        }

        if (shineBlock != null)
        {
            shineBlock.StopShine();
        }
    }

    private void ShowHintObj()
    {
        if (hintObj)
        {
            hintObj.SetActive(true);
        }

        if (shineBlock != null)
        {
            shineBlock.HintShine();
        }
    }

    /// <summary>
    /// Moves on to the next hint step after the hinted move is made. In the tutorial it solves
    /// again instead. Hint mode ends when the step budget or the solution runs out.
    /// </summary>
    private void HintMove(Move move)
    {
        if (!IsHintNow)
        {
            return;
        }

        if (hintState.result.solution.Count == 0)
        {
            hintState = null;
            return;
        }

        if (StageInfo.mode == GameMode.Tutorial)
        {
            TutorialHint();
            return;
        }

        hintState.result.solution.RemoveAt(0);

        hintState.remainCount--;

        if (hintState.remainCount == 0 || hintState.result.solution.Count == 0)
        {
            ClearHintObj();
            MainUI.GameUI.UseHint(hintState.remainCount);
            hintState = null;
            MainUI.GameUI.HideHints();
            return;
        }

        MainUI.GameUI.UseHint(hintState.remainCount);
        MakeHintObj();
    }

    /// <summary>
    /// Commits the drag as whole cells: frees the old cells, moves and tweens the block unless the
    /// stage is finished, records a nonzero move, and fills the new cells. Requires a selected
    /// block; checkSelectedBlock must have filled selectedBlockPositions.
    /// </summary>
    public void DoMove()
    {
        for (int i = 0; i < selectedBlockPositions.Count; i++)
        {
            filledPositions.Remove(selectedBlockPositions[i]);
        }

        // The drag is converted to cells; moved 0.4 along (1,0,0) gives about (2,0,0), rounded by
        // the Int3 Vector3 constructor.
        Int3 delta = new Int3(selectedBlockDirection.ToVec3() * moved / BlockScale);
        if (!IsFinish)
        {
            selectedBlock.Move(delta);
            selectedBlock.TweenPosition(stageData.size, BlockScale, blockMargin);
        }

        // Signed cell count along the block's direction, which is what the history and undo store.
        int value = Int3.Dot(delta, selectedBlockDirection);
        if (value != 0)
        {
            Move move = new Move(selectedBlockIdx, value);
            gameStatus.PushMove(move);

            lastMoveBlockTime = 0f;
        }

        List<Int3> poses = selectedBlock.GetPositions();
        for (int i = 0; i < poses.Count; i++)
        {
            filledPositions.Add(poses[i]);
        }
    }

    /// <summary>
    /// Ends a drag. With an active non-tutorial hint, only a drag of the hinted block in the hinted
    /// direction counts; anything else springs back. The target block then wins when its far end
    /// reaches the last cell along its axis.
    /// </summary>
    public void ReleaseSelectedBlock()
    {
        if (!selectedBlock)
        {
            return;
        }

        // need hint?
        if (IsHintNow && StageInfo.mode != GameMode.Tutorial)
        {
            if (selectedBlockIdx == hintState.result.solution[0].index)
            {
                Int3 delta = new Int3(selectedBlockDirection.ToVec3() * moved / BlockScale);
                int value = Int3.Dot(delta, selectedBlockDirection);

                Move hintMove = hintState.result.solution[0];
                // Only the sign has to match; the distance is then set to exactly the hinted
                // delta. For example, hint −2 with a 1-cell drag toward negative still moves 2
                // cells.
                if (hintMove.delta * value > 0)
                {
                    moved = BlockScale * hintMove.delta;
                    DoMove();
                    HintMove(hintMove);
                }
                else
                {
                    selectedBlock.TweenPosition(stageData.size, BlockScale, blockMargin);
                }
            }
            else
            {
                selectedBlock.TweenPosition(stageData.size, BlockScale, blockMargin);
            }
        }
        else
        {
            DoMove();
            if (StageInfo != null && StageInfo.mode == GameMode.Tutorial && IsHintNow)
            {
                TutorialHint();
            }
        }

        bool isWin = false;

        if (selectedBlock.IsTarget)
        {
            // Win check: with grid length 6 along the target's axis, the target's last cell must
            // reach index 5.
            int last = Int3.Dot(selectedBlock.Direction, Size);

            List<Int3> poses = selectedBlock.GetPositions();
            int end = Int3.Dot(selectedBlock.Direction, poses[poses.Count - 1]);

            if (end >= last - 1)
            {
                isWin = true;
            }
        }

        // Selection state is reset before Finish, because Finish calls this method again when a
        // block is still selected.
        selectedBlockPositions.Clear();
        selectedBlockIdx = -1;
        selectedBlock.Selected = false;
        selectedBlock = null;
        movableMin = 0f;
        movableMax = 0f;

        if (isWin)
        {
            Finish();
        }
    }

    /// <summary>
    /// Finds the block whose cells contain the given world point. The point is rotated by the
    /// inverse of the root's rotation and offset by its position before being mapped to a grid
    /// cell. Returns null when no block fills that cell.
    /// </summary>
    public Block GetBlockAtPosition(Vector3 position)
    {
        // inverse Dot position param for ARApplying
        position = Quaternion.Inverse(stageParent.rotation) * position - stageParent.position;

        Int3 pos = BlockHelper.WorldPosToblockpos(stageData.size, position, BlockScale);
        for (int i = 0; i < blocks.Count; i++)
        {
            List<Int3> poses = blocks[i].GetPositions();
            if (poses.Contains(pos))
            {
                return blocks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Rotation applied to the stage root. RestartStage copies it so a rebuilt stage keeps the
    /// player's view.
    /// </summary>
    private Quaternion rotation = Quaternion.identity;
    public void InitRotation()
    {
        rotation = Quaternion.identity;
        if (stageParent)
        {
            stageParent.rotation = rotation;
        }
    }

    /// <summary>
    /// Stores and applies the root rotation. During the tutorial camera step it adds up the angle
    /// moved, and once the total passes 45 degrees it hides the step and starts a tutorial hint.
    /// </summary>
    public void SetRotation(Quaternion rotation)
    {
        if (StageInfo != null && StageInfo.mode == GameMode.Tutorial && StageInfo.StageIdx == TutorialManager.StepCameraStageIdx && MainUI.Instance.TutorialUI.IsStepCamera)
        {
            float angleDif = Quaternion.Angle(this.rotation, rotation);
            tutorialCameraMove += angleDif;
            if (tutorialCameraMove > 45f)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tutorial:stage_002:stage_001");
                MainUI.Instance.TutorialUI.HideStepCamera();
                TutorialHint();
            }
        }

        this.rotation = rotation;
        if (stageParent)
        {
            stageParent.rotation = rotation;
        }
    }

    /// <summary>
    /// For AR: resets the root's local rotation and stores its resulting world rotation, or this
    /// object's own rotation when there is no root.
    /// </summary>
    public void InitRotationAR()
    {
        rotation = this.transform.rotation;
        if (stageParent)
        {
            stageParent.localRotation = Quaternion.identity;
            rotation = stageParent.rotation;
        }
    }

    public Quaternion GetRotation()
    {
        return rotation;
    }

    public void RotateEvent()
    {
        RotateCount++;
    }

    /// <summary>
    /// Finds the selected block's index, orders its cells along its direction, and counts free
    /// cells on each side up to the grid bounds or the first filled cell.
    /// </summary>
    private void checkSelectedBlock()
    {
        if (!selectedBlock)
        {
            return;
        }

        selectedBlockIdx = -1;
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] == selectedBlock)
            {
                selectedBlockIdx = i;
                break;
            }
        }

        // head to tail order
        selectedBlockPositions.Clear();

        selectedBlockPositions = selectedBlock.GetPositions();
        selectedBlockDirection = selectedBlock.Direction;

        // Reverses the cells when the first one lies further along the direction than the last, so
        // index 0 is always the low end.
        if (Int3.Dot(selectedBlockPositions[0], selectedBlockDirection) > Int3.Dot(selectedBlockPositions[selectedBlockPositions.Count - 1], selectedBlockDirection))
        {
            selectedBlockPositions.Reverse();
        }

        // Example: cells (2,1,0),(3,1,0) on axis (1,0,0) in a 6-wide grid with empty neighbours
        // give toSmallCount −2 and toBigCount 2.
        int toSmallCount = 0;
        Int3 checkPosition = selectedBlockPositions[0] + (toSmallCount - 1) * selectedBlockDirection;
        while (Int3.Dot(checkPosition, selectedBlockDirection) >= 0 && !filledPositions.Contains(checkPosition))
        {
            toSmallCount--;
            checkPosition = selectedBlockPositions[0] + (toSmallCount - 1) * selectedBlockDirection;
        }

        int toBigCount = 0;
        checkPosition = selectedBlockPositions[selectedBlockPositions.Count - 1] + (toBigCount + 1) * selectedBlockDirection;
        while (Int3.Dot(checkPosition, selectedBlockDirection) < Int3.Dot(stageData.size, selectedBlockDirection) && !filledPositions.Contains(checkPosition))
        {
            toBigCount++;
            checkPosition = selectedBlockPositions[selectedBlockPositions.Count - 1] + (toBigCount + 1) * selectedBlockDirection;
        }

        // The same example gives the range −0.42 to 0.42: two cells plus 0.1 of a cell of slack on
        // each side, times 0.2.
        movableMin = (toSmallCount - blockMargin * 2) * BlockScale;
        movableMax = (toBigCount + blockMargin * 2) * BlockScale;
        moved = 0f;
    }

    /// <summary>
    /// Ends the stage once. The state is set to Finish before releasing a held block, so that
    /// release skips moving the block and its nested Finish call returns at once. It then records
    /// progress per mode, animates the target out, and schedules the result popup.
    /// </summary>
    public void Finish()
    {
        if (IsFinish)
        {
            return;
        }

        wall.CreateClearEffect(transform.localScale.x);

        state = State.Finish;

        int fromStar = 0;
        if (selectedBlock != null)
        {
            ReleaseSelectedBlock();
        }

        int movecount = gameStatus.MoveCount;

        bool beforeOpen = DailyPuzzleManager.IsDailyPuzzleOpen;

        if (StageInfo == null)
        {
            return;
        }

        if (StageInfo.mode == GameMode.Tutorial)
        {
            UserData.Instance.SetTutorialStep(StageInfo.StageIdx + 1);

            AnalyticsManager.Instance.StageCompleteTutorialEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, movecount, RotateCount, (int)ElapsedTime);

            MainUI.Instance.TutorialUI.HideAll();
        }
        else if (StageInfo.mode == GameMode.Basic)
        {
            UserData.Instance.ClearBasic(stageFile.name);

            string tierStr = UserData.Instance.AverageStarTier;
            AnalyticsManager.Instance.StageCompleteBasicEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, movecount, (int)ElapsedTime, IsFirstPlay, tierStr);
        }
        else if (StageInfo.mode == GameMode.Challenge)
        {
            // Read before ClearChallenge stores the new result, so it is the star count from
            // before this clear.
            fromStar = StageManager.ChallengeStar(StageInfo);

            UserData.Instance.ClearChallenge(stageFile.name, movecount);
            int star = StageManager.ChallengeStar(StageInfo.stage.move, movecount);

            string tierStr = UserData.Instance.AverageStarTier;
            AnalyticsManager.Instance.StageCompleteChallengeEvent(StageInfo.SetName, StageInfo.analyticsKey, StageInfo.StageIdx + 1, movecount, fromStar, star, (int)ElapsedTime, IsFirstPlay, tierStr);
        }
        else if (StageInfo.mode == GameMode.Daily)
        {
            int totalScore = DailyPuzzleManager.TimeToScore(ElapsedTime);

            AnalyticsManager.Instance.StageCompleteDailyEvent(StageInfo.SetName, StageInfo.StageIdx + 1, StageInfo.stage.move, StageInfo.dateStr, totalScore, movecount, (int)ElapsedTime);

            string dateStr = StageInfo.dateStr;
            // Both the success and failure callbacks show the result; only success also checks the
            // record achievement.
            DailyPuzzleManager.SendRankAndUpdateRank(StageInfo.dailyPuzzleDateTime.DayOfWeek, totalScore,
                delegate ()
                {
                    showResultPopup(fromStar, movecount, this.ElapsedTime);

                    DailyPuzzleManager.CheckRecordAchievement();
                },
                delegate ()
                {
                    showResultPopup(fromStar, movecount, this.ElapsedTime);
                }
            );

            DailyPuzzleManager.ClearDailyPuzzle(StageInfo.dateStr);
            if (IsFirstDaily)
            {
                UserData.Instance.SetDailyFirstState(FirstDailyState.Cleared);
                IsFirstDaily = false;
            }
        }

        StageManager.Instance.CheckAchievement(StageInfo);
        AudioManager.Instance.PlayGameClear();

        StartCoroutine(finishBlockAnimation());

        if (wall)
        {
            wall.HideAnim();
        }

        MainUI.Instance.HideForFinish();

        // Compares daily-puzzle availability before and after this clear and flags the moment it
        // first becomes open.
        bool afterOpen = DailyPuzzleManager.IsDailyPuzzleOpen;
        if (!beforeOpen && afterOpen)
        {
            DailyPuzzleManager.DailyPuzzleOpenNow = true;
        }

        // Daily results come from the rank callbacks; other modes show the popup after 2 s.
        if (StageInfo.mode != GameMode.Daily)
        {
            StartCoroutine(showResultPopupAfterSeconds(fromStar, movecount, ElapsedTime, 2f));
        }

        if (StageInfo.mode == GameMode.Tutorial)
        {
            GameAdManager.Instance.ClearTuto();
        }
        else
        {
            if (StageInfo.SetName == "THE EARTH")
            {
                GameAdManager.Instance.ClearStage(true);
            }
            else
            {
                GameAdManager.Instance.ClearStage(false);
            }
        }

        AudioManager.Instance.StopBGM();

        if (IsHintNow)
        {
            ClearHintObj();
            hintState = null;
        }
    }

    /// <summary>
    /// Waits one frame, moves the target 12 cells along x with the finish curve, and hides it when
    /// the curve's last key time has passed. Daily and AR recordings then end.
    /// </summary>
    private IEnumerator<object> finishBlockAnimation()
    {
        yield return null;


        targetblock.Move(new Int3(12, 0, 0));
        targetblock.TweenPosition(Size, BlockScale, blockMargin, BlockFinishAnimCurve, false);

        float waitTime = BlockFinishAnimCurve.keys[BlockFinishAnimCurve.length - 1].time;
        yield return new WaitForSeconds(waitTime);

        targetblock.gameObject.SetActive(false);

        yield return null;

        if (GifManager.IsOn)
        {
            if (StageInfo.mode == GameMode.Daily)
            {
                GifManager.Instance.EndRecord(0.2f);
            }
            else if(ARManager.Instance.IsOnAR)
            {
                GifManager.Instance.EndRecord(0.2f);
            }
        }
    }

    private IEnumerator<object> showResultPopupAfterSeconds(int fromStar, int moveCount, float clearTime, float seconds)
    {
        yield return new WaitForSeconds(seconds);

        showResultPopup(fromStar, moveCount, clearTime);
    }

    /// <summary>
    /// Daily mode saves the recording when there is no valid last score (zero or less, or at least
    /// the maximum), or when the last score is higher than this one, then zooms out and shows the
    /// daily result. AR with recording saves the AR recording before the normal result.
    /// </summary>
    private void showResultPopup(int fromStar, int moveCount, float clearTime)
    {
        if (this.MainUI)
        {
            if (StageInfo.mode == GameMode.Daily)
            {
                if (GifManager.IsOn)
                {
                    int score = DailyPuzzleManager.TimeToScore(clearTime);
                    bool save = false;
                    if (DailyPuzzleManager.LastScore <= 0 || DailyPuzzleManager.LastScore >= DailyPuzzleManager.DailyPuzzleScoreMax)
                    {
                        save = true;
                    }
                    else if (DailyPuzzleManager.LastScore > score)
                    {
                        save = true;
                    }

                    if (save)
                    {
                        string filename = string.Format(RushHourHelper.DailyGifFilenameFormat, StageInfo.dateStr);
                        GifManager.Instance.SaveRecord(filename, true, lazy: true);
                    }
                }

                ZoomOut(0.5f);
                this.MainUI.ShowResultDaily(clearTime);
            }
            else if (ARManager.Instance.IsOnAR && GifManager.IsOn)
            {
                GifManager.Instance.SaveRecord(RushHourHelper.ARGifFilenameName, false, lazy: true);
                this.MainUI.ShowResult(StageInfo, fromStar, moveCount);
            }
            else
            {
                this.MainUI.ShowResult(StageInfo, fromStar, moveCount);
            }
        }
    }

    /// <summary>
    /// Places a new wall at the parent's origin with identity rotation and unit scale, so it lines
    /// up with the block grid.
    /// </summary>
    private Wall CreateWall(Transform parent)
    {
        Wall wall = Instantiate(WallPrefab);

        var t = wall.transform;
        t.parent = parent;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;

        return wall;
    }

    public void SaveDailyRemain()
    {
    }

    public void HideGame()
    {
        if (stageParent != null)
        {
            stageParent.gameObject.SetActive(false);
        }
    }

    public void ShowGame()
    {
        if (stageParent != null)
        {
            stageParent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Pairs a block index with its drop-in order score for sorting in PlayStartAnimationB.
    /// </summary>
    private class BlockAnimUnit
    {
        public int idx;
        public int score;

        public BlockAnimUnit(int idx, int score)
        {
            this.idx = idx;
            this.score = score;
        }
    }

    /// <summary>
    /// Active hint: the solver result, used as a queue of steps, and the number of guided steps
    /// left.
    /// </summary>
    private class HintState
    {
        public int remainCount;
        public SolveResult result;
        public HintState (SolveResult result, int count)
        {
            this.result = result;
            this.remainCount = count;

            // Modifies the shared result in place: the final step's delta grows by one, so a final
            // delta of 3 becomes 4.
            if (result.solution.Count > 0)
            {
                result.solution[result.solution.Count - 1] = new Move(result.solution[result.solution.Count - 1].index, result.solution[result.solution.Count - 1].delta + 1);
            }
        }
    }

    /// <summary>
    /// Parameterless callback used for animation-complete and zoom-complete notifications.
    /// </summary>
    public delegate void voidDelNoArg();
}
