/*
 * Runs the tap-timing minigame: a marker travels around a closed line path, and the player taps
 * while a target reports the marker on it, until every target is cleared or the timer ends. Start
 * launches either the scripted tutorial or GameCoroutine, which loops forever over levels: scale
 * difficulty, set the time, build the level through Setup and PlaceTargets, count down, move the
 * marker, then wait for Update, the timer event or a restart to move gameState off none. The
 * level's layout and target placements are kept in levelSnapshot so that a revive replays the same
 * level. Pass and fail each flash the path, then either advance the level or offer revive and
 * results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class SOLDEREXGame : MonoBehaviour
{
    /// <summary>
    /// Holds what is needed to rebuild the current level on a revive: the layout picked in Setup
    /// and one entry per target placed by PlaceTargets. It is overwritten only when a new level is
    /// generated, so a revive reloads it unchanged.
    /// </summary>
    struct LevelSnapshot
    {
        public SOLDEREX.LayoutData layout;
        public List<TargetData> targetsData;

        public struct TargetData
        {
            public float size;
            public Vector3 headPos;
            public int nextIndex;
            /// <summary>
            /// Recorded at placement; reversal flips made during play change the target, not this
            /// copy held in the list, so a revive restores the original types.
            /// </summary>
            public SOLDEREXTarget.Type type;

            public TargetData(float size, Vector3 headPos, int nextIndex, SOLDEREXTarget.Type type)
            {
                this.size = size;
                this.headPos = headPos;
                this.nextIndex = nextIndex;
                this.type = type;
            }
        }
    }

    /// <summary>
    /// none means the level is in play; any other value ends the wait in GameCoroutine, and taps
    /// are ignored unless the state is none.
    /// </summary>
    enum GameState
    {
        none,
        pass,
        fail,
        restart
    }

    [Header("Difficulty Scaling")]
    [Tooltip("Difficulty scaling applies to levels below this. After this point it remains constant at max value")]
    [SerializeField] private int maxDifficultyLevel;
    /// <summary>
    /// DifficultyScaling runs the minimum target size from y at the easiest level down to x at the
    /// hardest.
    /// </summary>
    [SerializeField] private Vector2 minMaxMinTargetSize;
    [SerializeField] private float maxTargetSize;
    /// <summary>
    /// Only x is read, as the base marker speed; see DifficultyScaling.
    /// </summary>
    [SerializeField] private Vector2 minMaxMarkerSpeed;
    [SerializeField] private Vector2 minMaxTargetSpeed;
    /// <summary>
    /// Targets set up through SetMovingTarget get a speed up to this far either side of
    /// targetSpeed.
    /// </summary>
    [SerializeField] private float targetSpeedVariance;
    /// <summary>
    /// Seconds given per level, from x at the easiest level to y at the hardest.
    /// </summary>
    [SerializeField] private Vector2 minMaxTimeAllocated;

    [Header("References")]
    [SerializeField] private SOLDEREXLayout layout;
    [SerializeField] private SOLDEREXMarker marker;
    /// <summary>
    /// Pool of target objects reused every level; its length caps how many targets one level can
    /// hold, since GetTarget returns null once all are taken.
    /// </summary>
    [SerializeField] private SOLDEREXTarget[] targets;
    [SerializeField] private MiniGameScoring scoring;
    [SerializeField] private GameUI gameUI;
    [Header("Parameters")]
    [SerializeField] private SOLDEREX.LayoutData[] layouts;
    [SerializeField] private SOLDEREX.LayoutData tutorialLayout;
    private int timeAllocated;
    private float minTargetSize;
    private float targetSpeed;

    /// <summary>
    /// Set by PlaceTargets; the level passes when targetsTriggered reaches it.
    /// </summary>
    private int targetsRequired;
    private int targetsTriggered;

    private float difficultyPercent;
    /// <summary>
    /// Cleared only by the tutorial, which moves forward through its own prompts instead of through
    /// Update.
    /// </summary>
    private bool isInputEnabled = true;

    private LevelSnapshot levelSnapshot;
    [SerializeField] private int DEBUG_LEVEL;

    private GameState gameState;

    void Start()
    {
        GameManager.instance.gameType = GameManager.GameType.UnlockTheLock;
        if (GameManager.instance.isGameTutorial)
        {
            StartCoroutine(TutorialCoroutine());
        }
        else
        {
            StartCoroutine(GameCoroutine());
        }

        // The timer running out counts as a fail, the same as a missed tap, unless the level has
        // already ended.
        scoring.timerExpired += () => { if (gameState == GameState.none) gameState = GameState.fail; };
        gameUI.onRestart += RestartLevel;
        gameUI.onContinue += ResumeLevel;
    }

    void Update()
    {
        // A tap counts only during play; each waiting target under the marker is triggered, so one
        // tap can clear several overlapping targets.
        if (IsLockTapped())
        {
            bool missed = true;
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].IsWaitingForTrigger() && targets[i].OnTarget(marker))
                {
                    targets[i].SetState(SOLDEREXTarget.State.Triggered);
                    targetsTriggered++;
                    missed = false;
                    //If Current Target is Reversal Type, Switch Marker Direction and All other Targets that are not Triggered...
                    if (targets[i].type == SOLDEREXTarget.Type.reversalClockwise || targets[i].type == SOLDEREXTarget.Type.reversalAntiClockwise)
                    {
                        // SwitchDirection flips the marker and restarts its movement toward the
                        // point behind it.
                        marker.SwitchDirection();
                        //Check all other Targets...
                        for (int j = 0; j < targets.Length; j++)
                        {
                            if (targets[j].IsWaitingForTrigger())
                            {
                                //If that Target is Clockwise Reversal, Set it to Anti-Clockwise and Vice Versa
                                if (targets[j].type == SOLDEREXTarget.Type.reversalClockwise)
                                {
                                    targets[j].SetType(SOLDEREXTarget.Type.reversalAntiClockwise);
                                }
                                else if (targets[j].type == SOLDEREXTarget.Type.reversalAntiClockwise)
                                {
                                    targets[j].SetType(SOLDEREXTarget.Type.reversalClockwise);
                                }
                            }
                        }
                        AudioManager.instance.PlaySoundEffect("SOLDEREXReversal");
                    }
                }
            }
            // A tap with no waiting target under the marker fails the level at once, and the
            // marker freezes where it is.
            if (missed)
            {
                gameState = GameState.fail;
                marker.StopMarker();
            }
        }

        // Checked every frame after the taps, so the tap that clears the last target passes the
        // level in the same frame; the none check keeps a fail or restart from being overwritten.
        if (targetsRequired == targetsTriggered && gameState == GameState.none)
        {
            gameState = GameState.pass;
        }
    }

    void ResumeLevel()
    {
        // Starts a countdown only; it does not change gameState or the marker.
        StartCoroutine(gameUI.CountDownCoroutine());
    }

    void RestartLevel()
    {
        // Resets scoring, then sets restart, which ends GameCoroutine's wait and makes it start a
        // fresh level with a new layout.
        scoring.Init();
        gameState = GameState.restart;
    }

    /// <summary>
    /// Set the Level. Optional Param for Tutorial Scene Override
    /// </summary>
    /// <param name="_tutorialLayout"></param>
    void Setup(SOLDEREX.LayoutData _tutorialLayout = null, bool loadFromSnapshot = false)
    {   
        //Set up the Layout, Marker and Target for the Level...
        if (_tutorialLayout == null)
        {
            // A new layout is recorded in the snapshot; a revive reloads the recorded one so the
            // path matches the saved target positions.
            if (!loadFromSnapshot)
            {
                var _layout = layouts[Random.Range(0, layouts.Length)];

                levelSnapshot.layout = _layout;
                layout.Load(_layout);
            }
            else
            {
                layout.Load(levelSnapshot.layout);
            }
        }
        else
        {
            layout.Load(_tutorialLayout);
        }

        marker.Init(layout);
        // Hidden until the countdown in GameCoroutine finishes.
        marker.gameObject.SetActive(false);

        for (int i = 0; i < targets.Length; i++)
        {
            // Each target is bound to the newly loaded layout before any is placed.
            targets[i].Init(layout);
        }

        // The tutorial places its single target itself, so PlaceTargets runs only for normal
        // levels.
        if (_tutorialLayout == null)
        {
            PlaceTargets(loadFromSnapshot);
        }
    }

    IEnumerator GameCoroutine()
    {
        // Seconds given at the start of the current level; used for the carry-over bonus and
        // restored on a revive.
        int timeAtLevelStart = 0;
        bool isRevived = false;
        scoring.Init();

        while (true)
        {
            //Level Always Starts with no State...
            gameState = GameState.none;

            //Difficulty Scaling...
            DifficultyScaling();
            scoring.LevelInit();

            //If there was a Revive, Don't Config a New Layout!
            if (!isRevived)
            {
                int reduction = 0;

                if (timeAtLevelStart > 0)
                {
                    // Carries over up to 5 bonus seconds in proportion to time left from the
                    // previous level: started with 20, 10 left gives Lerp(0, 5, 0.5) = 2.5,
                    // truncated to 2, so the new level gets timeAllocated + 2. The first level
                    // gets no bonus since timeAtLevelStart is 0.
                    reduction = (int)Mathf.Lerp(0, 5, scoring.GetSecondsRemaining() / (float)timeAtLevelStart);
                }

                scoring.SetSecondsRemaining(reduction + timeAllocated);
                timeAtLevelStart = scoring.GetSecondsRemaining();
            }

            // A revive reloads the snapshot level; isRevived is cleared right after so the next
            // level is generated fresh.
            Setup(null, isRevived);
            isRevived = false;
            gameUI.SetLevelStats();

            //Initial CountDown...
            yield return StartCoroutine(gameUI.CountDownCoroutine());

            //Marker Setup and Movement...
            marker.gameObject.SetActive(true);
            // SetupMarker picks a random start on the path and stops any old movement before
            // StartMarker launches the new one.
            marker.SetupMarker();
            marker.StartMarker();
            scoring.StartPoolCountdown();

            AudioManager.instance.PlaySoundEffect("Heartbeat");
            AudioManager.instance.SetMusicState(true);
            //Game Waits until state changed by player input...
            yield return new WaitWhile(() => gameState == GameState.none);
            AudioManager.instance.SetMusicState(false);
            AudioManager.instance.StopSoundEffect("Heartbeat");


            //State Change
            scoring.StopPoolCountdown();
            marker.StopMarker();
            // Called for pass, fail and restart alike, with the two flags telling it which.
            gameUI.PointsPoolOutro(gameState == GameState.pass, gameState == GameState.restart);

            if (gameState == GameState.restart)
            {
                // A restart skips the pass and fail handling; isRevived is false, so a new layout
                // is generated.
                continue;
            }

            //Level Pass
            if (gameState == GameState.pass)
            {
                UIHelper.instance.inputBlocker.SetActive(true);
                // Flashes the path toward the pass color in 0.5 second legs over 4 yoyo loops, 2
                // seconds in all, with input blocked; OnComplete restores the default color the
                // layout captured at Start.
                yield return layout.lr.DOColor(
                    new Color2(layout.defaultLayoutColor, layout.defaultLayoutColor),
                    new Color2(layout.passColor, layout.passColor), 0.5f).SetEase(Ease.InFlash).SetLoops(4, LoopType.Yoyo)
                    .OnComplete(() =>
                    {
                        layout.lr.startColor = layout.defaultLayoutColor;
                        layout.lr.endColor = layout.defaultLayoutColor;
                    }).WaitForCompletion();
                UIHelper.instance.inputBlocker.SetActive(false);
                scoring.ComputeLevelScore();
                // Raising the level makes the next DifficultyScaling call harder.
                scoring.level++;
            }
            //Level Fail
            else if (gameState == GameState.fail)
            {
                AudioManager.instance.PlaySoundEffect("Failure");
                UIHelper.instance.inputBlocker.SetActive(true);
                yield return layout.lr.DOColor(
                    new Color2(layout.defaultLayoutColor, layout.defaultLayoutColor),
                    new Color2(layout.failColor, layout.failColor), 0.5f).SetEase(Ease.InFlash).SetLoops(4, LoopType.Yoyo).OnComplete(
                    () =>
                    {
                        layout.lr.startColor = layout.defaultLayoutColor;
                        layout.lr.endColor = layout.defaultLayoutColor;
                    }).WaitForCompletion();
                UIHelper.instance.inputBlocker.SetActive(false);
                // The player chooses between revive and giving up; the WaitUntil below waits for
                // that choice.
                gameUI.ActivateContinueGroup();

                yield return new WaitUntil(() => gameUI.hasPlayerResponded);

                if (!gameUI.isReviveAccepted)
                {
                    // Giving up computes and saves the final score, then shows results; a retry
                    // resets scoring before the loop builds the next level.
                    scoring.ComputeFinalScore();
                    scoring.Save();

                    gameUI.ActivateResultGroup();

                    yield return new WaitUntil(() => gameUI.hasPlayerResponded);

                    if (gameUI.isRetrySelected)
                    {
                        scoring.Init();
                    }
                }
                else
                {
                    // Revive restores the full time the level started with and, through isRevived,
                    // replays the same layout and targets.
                    isRevived = true;
                    scoring.SetSecondsRemaining(timeAtLevelStart);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first pooled target that reports itself available, or null with an error when
    /// the pool is used up.
    /// </summary>
    SOLDEREXTarget GetTarget()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].IsAvailable())
            {
                return targets[i];
            }
        }
        Debug.LogError("No Targets Available");
        return null;
    }

    void PlaceTargets(bool loadFromSnapshot)
    {
        // The snapshot path resets the counters and restores each stored target with its saved
        // position, next index, size and type.
        if (loadFromSnapshot)
        {
            targetsRequired = levelSnapshot.targetsData.Count;
            targetsTriggered = 0;
            for (int i = 0; i < levelSnapshot.targetsData.Count; i++)
            {
                var target = GetTarget();
                target.SetPosition(levelSnapshot.targetsData[i].headPos, levelSnapshot.targetsData[i].nextIndex);
                target.SetSize(levelSnapshot.targetsData[i].size);
                target.PlaceOnLayout();
                target.SetState(SOLDEREXTarget.State.WaitingForTrigger);
                target.SetType(levelSnapshot.targetsData[i].type);
            }
        }
        else
        {
            targetsRequired = 0;
            targetsTriggered = 0;
            // Target count grows with difficulty from 1 to one less than the path's point count:
            // with 6 points and difficultyPercent 0.5, Lerp(1, 5, 0.5) = 3.
            int targetsCount = Mathf.RoundToInt(Mathf.Lerp(1, layout.lr.positionCount - 1, difficultyPercent));
            List<int> segmentStarts = new List<int>();
            for (int i = 0; i < targetsCount; i++)
            {
                // Each target gets its own segment, named by its start point; a duplicate pick is
                // retried by stepping i back. For a path of two or more points the count is below
                // the point count, so enough distinct starts exist.
                int segmentStart = Random.Range(0, layout.lr.positionCount);
                if (!segmentStarts.Contains(segmentStart))
                {
                    segmentStarts.Add(segmentStart);
                }
                else
                {
                    i--;
                }
            }
            // Sorting places and records the targets in path order.
            segmentStarts.Sort();
            levelSnapshot.targetsData = new List<LevelSnapshot.TargetData>();
            for (int i = 0; i < segmentStarts.Count; i++)
            {
                bool noPlacement = false;
                int p1 = segmentStarts[i];
                int p2 = p1 + 1;
                // The last point's segment wraps to point 0, closing the loop.
                if (p2 == layout.lr.positionCount) p2 = 0;

                //Get Distance Availability...
                Vector2 a = layout.lr.GetPosition(p1);
                Vector2 b = layout.lr.GetPosition(p2);
                float maxDist = Vector2.Distance(a, b);
                // A target may span at most three quarters of the segment.
                maxDist *= 0.75f;

                float size = Mathf.Clamp(Random.Range(minTargetSize, maxTargetSize), minTargetSize, maxDist);
                // Half the slack between the target size and the usable length; the target center
                // may slide this far either side of the midpoint. Example: a segment 4 long gives
                // maxDist 3, and size 2 gives boundDist 0.5.
                float boundDist = (Mathf.Abs(size - maxDist) * 0.5f);

                Vector2 pt = Vector2.Lerp(a, b, 0.5f);
                // dir points from p2 back toward p1.
                Vector2 dir = (layout.lr.GetPosition(p1) - layout.lr.GetPosition(p2)).normalized;

                Vector2 point = Vector2.Lerp(pt + dir * boundDist, pt + dir * -boundDist, Random.value);

                // Shifts the point by half the size toward p1: in the example, a center within 0.5
                // of the midpoint moves 1 further toward p1.
                point += dir * size * 0.5f;


                if (!noPlacement)
                {
                    var target = GetTarget();
                    // p2, the segment's end, is passed as the next index and is the value stored
                    // in the snapshot.
                    target.SetPosition(point, p2);
                    target.SetSize(size);
                    target.PlaceOnLayout();
                    target.SetState(SOLDEREXTarget.State.WaitingForTrigger);

                    targetsRequired++;

                    SOLDEREXTarget.Type type = SOLDEREXTarget.Type.normal;
                    // The first placed target is always normal; later ones become reversal targets
                    // with about a 37 percent chance, every one starting as the anticlockwise
                    // type.
                    if (targetsRequired > 1 && Random.value > 0.63f)
                    {
                        type = SOLDEREXTarget.Type.reversalAntiClockwise;
                    }
                    target.SetType(type);

                    LevelSnapshot.TargetData data = new LevelSnapshot.TargetData(size, point, p2, type);
                    levelSnapshot.targetsData.Add(data);
                }
            }
        }
    }

    /// <summary>
    /// Turns a target into a moving one at a random speed within targetSpeedVariance of targetSpeed
    /// and a random direction, stopping any previous movement first.
    /// </summary>
    void SetMovingTarget(SOLDEREXTarget _target)
    {
        _target.SetType(SOLDEREXTarget.Type.moving);
        _target.SetSpeed(Random.Range(targetSpeed - targetSpeedVariance, targetSpeed + targetSpeedVariance));
        _target.StopMovingTarget();
        _target.StartMovingTarget(Random.value > 0.5f);
    }

    /// <summary>
    /// Turns a target into a scaling one between the current minimum and maximum target sizes, with
    /// a random value from 0.5 to 0.8 as the last argument.
    /// </summary>
    void SetScalingTarget(SOLDEREXTarget _target)
    {
        _target.SetType(SOLDEREXTarget.Type.scaling);
        _target.StopScaling();
        _target.StartScaling(minTargetSize, maxTargetSize, Random.Range(0.5f, 0.8f));
    }

    void DifficultyScaling()
    {
        // InverseLerp clamps to 0..1: level 1 gives 0, maxDifficultyLevel gives 1, and higher
        // levels stay at 1. With maxDifficultyLevel 11, level 6 gives 0.5.
        float difficultyPercent = Mathf.InverseLerp(1, maxDifficultyLevel, scoring.level);

        // The local shadows the field, so it is copied back for PlaceTargets to read.
        this.difficultyPercent = difficultyPercent;

        // Marker speed ignores difficultyPercent: it rises by 10 percent of the base for every
        // full 5 levels, using integer division, so level 12 gives 12 / 5 = 2 and the base times
        // 1.2.
        marker.speed = minMaxMarkerSpeed.x + (minMaxMarkerSpeed.x * 0.1f * (scoring.level / 5));

        targetSpeed = Mathf.Lerp(minMaxTargetSpeed.x, minMaxTargetSpeed.y, difficultyPercent);

        // Arguments run from y to x, so the minimum target size shrinks as difficulty rises.
        minTargetSize = Mathf.Lerp(minMaxMinTargetSize.y, minMaxMinTargetSize.x, difficultyPercent);

        timeAllocated = Mathf.RoundToInt(Mathf.Lerp(minMaxTimeAllocated.x, minMaxTimeAllocated.y, difficultyPercent));
    }

    /// <summary>
    /// Returns true only for a fresh left press during play, and plays the tap sound only then.
    /// </summary>
    bool IsLockTapped()
    {
        if (gameUI.IsMenuActive() || !isInputEnabled || gameState != GameState.none) return false;

        if (Input.GetMouseButtonDown(0))
        {
            // Presses in the top fifth of the screen are ignored: with a height of 1920 pixels,
            // anything above 1536 does not count.
            if (Input.mousePosition.y > Screen.height * 0.8f) return false;
            //For Tutorial
            if (Time.timeScale < 0.1f)
            {
                return false;
            }

            AudioManager.instance.PlaySoundEffect("SOLDEREXTap");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Scripted tutorial on one fixed target: it shows prompts, runs the marker until it reaches
    /// the target, and triggers the target itself after the player confirms, then marks the
    /// tutorial complete and loads the game scene.
    /// </summary>
    IEnumerator TutorialCoroutine()
    {
        Tutorial tutorial = GameManager.instance.tutorial;

        gameUI.SetGamepanel(false);

        // Update ignores taps for the whole tutorial; each step moves on through
        // WaitForUserCoroutine.
        isInputEnabled = false;
        //Setup Level
        Setup(tutorialLayout);

        SOLDEREXTarget target = GetTarget();

        // The tutorial layout needs at least four points: the target sits midway between points 2
        // and 3, and SetupMarker starts the marker midway between points 0 and 1.
        Vector2 _pos = Vector2.Lerp(layout.lr.GetPosition(2), layout.lr.GetPosition(3), 0.5f);

        target.SetPosition(_pos, 3);
        target.SetSize(1.25f);
        target.PlaceOnLayout();
        target.SetState(SOLDEREXTarget.State.WaitingForTrigger);
        target.SetType(SOLDEREXTarget.Type.normal);

        marker.speed = minMaxMarkerSpeed.x;
        marker.gameObject.SetActive(true);
        marker.SetupMarker(true);

        UIHelper.instance.videoUI.PlayNative(VideoUI.NativeClips.FirstLaunchSOLDEREX);
        yield return null;
        yield return new WaitUntil(UIHelper.instance.videoUI.IsClosed);

        UIHelper.instance.tutorialUI.SetMessagePanelLocation(TutorialUI.PanelLocation.bottom);

        string msg = "The " + ColorManager.ApplyColor("hacker", ColorManager.red) + " has placed " + ColorManager.ApplyColor("viruses", ColorManager.red)
            + " in our " + ColorManager.ApplyColor("network", ColorManager.blue) + "! we need to remove the "
            + ColorManager.ApplyColor("viruses", ColorManager.red) + "!";

        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();


        Color startColor = layout.lr.startColor;
        Color fadedOutColor = layout.lr.startColor;
        // The path is dimmed to quarter alpha while the hand points at the target, then restored
        // from startColor.
        fadedOutColor.a = 0.25f;
        layout.lr.startColor = fadedOutColor;
        layout.lr.endColor = fadedOutColor;

        UIHelper.instance.tutorialUI.hand.SetActive(true);
        UIHelper.instance.tutorialUI.SetHandLabel("VIRUS");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(target.headPos);

        msg = "We must remove these " + ColorManager.ApplyColor("viruses", ColorManager.red) + "!";

        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        layout.lr.startColor = startColor;
        layout.lr.endColor = startColor;

        msg = "This is your " + ColorManager.ApplyColor("removal gadget", ColorManager.blue) + ".";

        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);
        UIHelper.instance.tutorialUI.SetHandLabel("REMOVAL GADGET");
        UIHelper.instance.tutorialUI.hand.transform.position = Camera.main.WorldToScreenPoint(marker.transform.position);

        yield return tutorial.WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.hand.SetActive(false);
        UIHelper.instance.tutorialUI.SetHandLabel("TAP HERE");

        msg = ColorManager.ApplyColor("Tap", ColorManager.blue) + " when your " + ColorManager.ApplyColor("removal gadget", ColorManager.blue)
            + " is above the " + ColorManager.ApplyColor("virus", ColorManager.red) + ".";

        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        UIHelper.instance.tutorialUI.CloseMessage();

        AudioManager.instance.PlaySoundEffect("Heartbeat");
        marker.StartMarker();
        bool onTarget = false;
        SOLDEREXTarget _target = null;
        // Polls once per frame until a waiting target reports the marker on it, then lets the
        // marker run 0.05 seconds more before freezing it for the tap prompt.
        while (!onTarget)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].IsWaitingForTrigger() && targets[i].OnTarget(marker))
                {
                    onTarget = true;
                    _target = targets[i];
                }
            }
            yield return null;
        }
        yield return new WaitForSeconds(0.05f);
        marker.StopMarker();
        AudioManager.instance.StopSoundEffect("Heartbeat");

        UIHelper.instance.tutorialUI.SetMessage(ColorManager.ApplyColor("TAP", ColorManager.blue) + " NOW!!", true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        // The tutorial triggers the target itself once the prompt is answered, since Update's tap
        // handling is off.
        _target.SetState(SOLDEREXTarget.State.Triggered);
        msg = "Good job, you removed the " + ColorManager.ApplyColor("hacker's virus", ColorManager.red) + "!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        msg = "Don't rush! If your " + ColorManager.ApplyColor("removal gadget", ColorManager.blue) +
            " goes past the " + ColorManager.ApplyColor("virus", ColorManager.red) + ", "
            + "you can get it when it comes back around!";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        msg = "Keep removing " + ColorManager.ApplyColor("viruses", ColorManager.red)
            + " to keep the " + ColorManager.ApplyColor("hacker", ColorManager.red)
            + " out of the " + ColorManager.ApplyColor("BrisaRo Network", ColorManager.blue) + ".";
        UIHelper.instance.tutorialUI.SetMessage(msg.ToUpper(), true, false, false);

        yield return tutorial.WaitForUserCoroutine();

        GameManager.instance.isGameTutorial = false;
        UIHelper.instance.tutorialUI.CloseMessage();
        // Records completion in PlayerPrefs; isGameTutorial is cleared above, so when Start runs
        // again it takes the GameCoroutine path.
        PlayerPrefs.SetInt("IntroTutorialComplete", 1);

        GameManager.instance.analytics.LogOnboardingEvent(AnalyticsManager.OnboardingStep.finish_solderex_tutorial);

        SceneManager.LoadScene("UnlockTheLock");

        yield break;
    }
}
