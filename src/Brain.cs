/*
 * Drives a computer-controlled snake by steering a Rigidbody and choosing things to eat. Update
 * counts stateTimer up to movementDecisionTimer and then runs MovementAI (wander or pick a target)
 * or TargetAI (circle the target's corners); code elsewhere sets stateTimer to
 * movementDecisionTimer minus a delay to schedule the next decision that many seconds ahead.
 * SearchNewTarget picks a target and unlocks four corner waypoints around its bounds. A trigger
 * placed on the active corner reports arrival through OnTriggerEnter. ResetTargeting clears all of
 * this per-target state and, when asked, credits the snake with an off-screen target it never
 * reached. A coroutine and CalculateNewEatScore also adjust the score based on level settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Brain : MonoBehaviour
{
    #region Internal Classes and Enums
    /// <summary>
    /// Idle makes each decision tick run MovementAI; Targeting makes it run TargetAI.
    /// </summary>
    public enum AIState { Idle, Targeting }
    /// <summary>
    /// Corners in the x-z plane around a target: in SetPositionOfPoint, Top is +z and Right is +x.
    /// </summary>
    public enum PointType { TopRight, TopLeft, BottomRight, BottomLeft };

    [System.Serializable]
    public class TargetPoint
    {
        public Vector3 position;
        public PointType type;
        public bool reached = true;

        public TargetPoint(PointType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Rejects the corner diagonally opposite the current one, so the path moves to an adjacent
        /// corner instead of cutting across the target. For example, from TopLeft, BottomRight is
        /// refused, while TopRight or BottomLeft pass if they are not yet reached. With no current
        /// point, any unreached corner qualifies.
        /// </summary>
        public bool IsSuitableAsNext(TargetPoint currentPoint)
        {
            if (currentPoint != null)
            {
                if (currentPoint.type == PointType.TopLeft && type == PointType.BottomRight) return false;
                else if (currentPoint.type == PointType.TopRight && type == PointType.BottomLeft) return false;
                else if (currentPoint.type == PointType.BottomLeft && type == PointType.TopRight) return false;
                else if (currentPoint.type == PointType.BottomRight && type == PointType.TopLeft) return false;
            }
            if (this.reached) return false;
            return true;
        }
    }
    #endregion

    #region Variables
    public AIState state;
    public Snake ownerSnake;
    public Collider pointTrigger;
    /// <summary>
    /// Seconds between decision ticks; every scheduling write to stateTimer is measured back from
    /// this value.
    /// </summary>
    public float movementDecisionTimer;
    public float rotationSpeedFactor;
    /// <summary>
    /// Probability used twice: to trigger MultipleTargeting, and to try widening currentMargin in
    /// SearchNewTarget.
    /// </summary>
    public float multipleTargetingChance;
    public float winnerAIScoreFactor;
    public float betterAIScoreFactor;
    public float loserAIScoreFactor;

    public Vector3 direction;
    public Vector3 newDirection;

    Target currentTarget;
    TargetPoint currentPoint;
    List<TargetPoint> currentTargetPoints;
    /// <summary>
    /// Up to two corners already reached on this target, replayed oldest first when no new corner
    /// qualifies.
    /// </summary>
    List<TargetPoint> currentTargetPreviousPoints;

    float stateTimer = 0;
    float rotateLerpT;
    float targetingTimer;
    /// <summary>
    /// targetingTimer runs up to this deadline; once it is passed, Update abandons the target.
    /// </summary>
    float targetingDuration;
    float velocityTimer;
    /// <summary>
    /// velocityTimer measures continuous time spent below movementSpeed - 3; after velocityDuration
    /// (1.5 s) the target is dropped as a stall.
    /// </summary>
    float velocityDuration;
    /// <summary>
    /// Extra clearance added around the target bounds when corners are placed; 0.5 unless a
    /// neighbour is found nearby.
    /// </summary>
    float currentMargin;

    /// <summary>
    /// Index into gameConfig.levels. Comparing it with the current level id chooses between the
    /// loser and winner scoring paths.
    /// </summary>
    [HideInInspector] public int failLevelId;
    [HideInInspector] public bool isFirstBetter;
    [HideInInspector] public bool isSecondBetter;

    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc. It is nulled before each query so entries from an
    /// earlier, larger result are not read again. Hits beyond 30 are dropped.
    /// </summary>
    Collider[] overlappedColliders = new Collider[30];
    List<Collider> targetColliders = new List<Collider>();

    Vector3 startDirection;
    Vector3 lastDirection;
    Vector3 lastNewDirection;
    Vector3 lastPosition;

    Rigidbody rgbd;

    /// <summary>
    /// Widens the target search radius from 30 to 50 for one decision. Update clears it after every
    /// decision tick.
    /// </summary>
    bool isOnEdge;
    bool isTargetingPreviousPoints;
    /// <summary>
    /// Set after a target is abandoned, so the next MovementAI wanders once instead of searching
    /// again right away.
    /// </summary>
    bool skipTargetSearch;
    /// <summary>
    /// Set when the trigger fires, so TargetAI skips steering for one pass after it switches
    /// corners.
    /// </summary>
    bool reachedToCurrentPoint;

    Coroutine randomScoreCoroutine;

    /// <summary>
    /// When true, visibility is judged against the game camera's frustum instead of
    /// renderer.isVisible, and corner debug lines are drawn.
    /// </summary>
    bool showExtraScoringOnScene;
    #endregion

    #region Cached Components
    private Transform thisTransform;
    #endregion

    #region Cached Variables
    private Target tempTarget;
    private Target randomTarget;
    private WaitForSeconds randomScoreWFS;
    private TargetPoint tempPoint;
    #endregion

    #region Unity Events

    /// <summary>
    /// The list order TopLeft, TopRight, BottomLeft, BottomRight matters: SetNewCurrentPoint takes
    /// the first suitable corner as its starting candidate, and a later corner replaces it only if
    /// strictly better.
    /// </summary>
    void Awake()
    {
        rgbd = GetComponent<Rigidbody>();

        currentTargetPoints = new List<TargetPoint>();

        currentTargetPoints.Add(new TargetPoint(PointType.TopLeft));
        currentTargetPoints.Add(new TargetPoint(PointType.TopRight));
        currentTargetPoints.Add(new TargetPoint(PointType.BottomLeft));
        currentTargetPoints.Add(new TargetPoint(PointType.BottomRight));

        currentTargetPreviousPoints = new List<TargetPoint>();

        velocityDuration = 1.5f;

        thisTransform = transform;
    }

    /// <summary>
    /// Starting stateTimer at movementDecisionTimer - 0.3 makes the first decision come 0.3 s into
    /// the GAME state. ResetTargeting is called without eating, so any leftover target from an
    /// earlier life is dropped, not scored.
    /// </summary>
    void OnEnable()
    {
        stateTimer = movementDecisionTimer - 0.3f;
        direction = ownerSnake.headModel.forward;
        ownerSnake.meshCollider.transform.rotation = Quaternion.identity;
        ownerSnake.meshCollider.transform.position = Vector3.zero;
        lastDirection = Vector3.zero;
        newDirection = direction;
        rotationSpeedFactor = Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax);

        state = AIState.Idle;
        rgbd.velocity = Vector3.zero;

        ResetTargeting();

        randomScoreCoroutine = StartCoroutine(RandomScoreCoroutine());
    }

    void OnDisable()
    {
        StopCoroutine(randomScoreCoroutine);
    }

    /// <summary>
    /// Adds score on a timer, but only while neither the snake's head is on screen. Each tick draws
    /// randomFactor between 1 + roundTimer*minFactor and 1 + roundTimer*maxFactor. This value is
    /// both the wait in seconds and a multiplier on the score, so the score per second stays tied
    /// to the gap rather than to the interval.
    /// </summary>
    IEnumerator RandomScoreCoroutine()
    {
        yield return new WaitUntil(() => GameManager.Instance.gameState == GameManager.GameState.GAME);

        yield return new WaitForSeconds(Random.Range(2f, 5f));

        while (true)
        {
            if (GameManager.Instance.gameState == GameManager.GameState.GAME)
            {
                if (!IsTargetOrSnakeVisible())
                {
                    // roundTimer is the remaining round time, since MultipleTargeting treats
                    // roundTime - roundTimer as elapsed time.
                    float randomFactor = Random.Range(1f + GameManager.Instance.roundTimer * GameManager.Instance.gameConfig.AIRandomScoreIntervalMinFactor, 1f + GameManager.Instance.roundTimer * GameManager.Instance.gameConfig.AIRandomScoreIntervalMaxFactor);
                    if (failLevelId < GameManager.Instance.gameConfig.levels.Length)
                    {
                        float winScore = GameManager.Instance.gameConfig.levels[failLevelId].limitScoreForLoserAI;
                        if (winScore > ownerSnake.score)
                        {
                            float finalAIScoreFactor = loserAIScoreFactor;
                            float timerToTarget = GameManager.Instance.roundTimer;
                            // When the fail level lies ahead, the time budget covers the rest of
                            // this round plus the round times of levels current+1 through
                            // failLevelId. For example, remaining 30 s with two later rounds of 60
                            // s gives 150 s.
                            if (failLevelId > GameManager.Instance.GetCurrentLevelId())
                            {
                                finalAIScoreFactor = winnerAIScoreFactor;
                                for (int i = GameManager.Instance.GetCurrentLevelId() + 1; i <= failLevelId; i++)
                                {
                                    timerToTarget += GameManager.Instance.gameConfig.levels[i].roundTime;
                                }
                            }
                            // Spreads the remaining gap over the time budget. For example, limit
                            // 1000, score 400, budget 60 s, randomFactor 2, and the other factors
                            // at 1 gives 600/60*2 = 20 points every 2 s.
                            ownerSnake.AddEatScore((winScore - ownerSnake.score) / timerToTarget * randomFactor * GameManager.Instance.gameConfig.loserAIRandomScoreFactor / GameManager.Instance.GetCurrentLevel().scoreFactor / finalAIScoreFactor, false, true);
                        }
                    }
                    else
                    {
                        float randomScoreMinFactor = GameManager.Instance.gameConfig.AIRandomScoreMinFactor;
                        // Levels 5 to 10 inclusive double the lower bound of the random score.
                        if (5 <= GameManager.Instance.currentLevelCount && GameManager.Instance.currentLevelCount <= 10) randomScoreMinFactor *= 2;
                        ownerSnake.AddEatScore(Random.Range(GameManager.Instance.GetCurrentLevel().targetEatScoreMean * randomScoreMinFactor,
                                                            GameManager.Instance.GetCurrentLevel().targetEatScoreMean * GameManager.Instance.gameConfig.AIRandomScoreMaxFactor), false, true);
                    }

                    randomScoreWFS = new WaitForSeconds(randomFactor);
                }
                else
                {
                    // While visible, no score is added and the check repeats every 0.5 s.
                    randomScoreWFS = new WaitForSeconds(0.5f);
                }
            }
            else
            {
                randomScoreWFS = new WaitForSeconds(Random.Range(2f, 5f));
            }

            yield return randomScoreWFS;
        }
    }

    /// <summary>
    /// Returns true if the given target (when not null) or the snake's head is visible. The
    /// &amp;&amp; binds tighter than ||, so the head check always applies. Renderer.isVisible
    /// counts any camera, including the scene view, which is why the frustum option exists.
    /// </summary>
    public bool IsTargetOrSnakeVisible(Target target = null)
    {
        if (showExtraScoringOnScene)
        {
            var planes = GeometryUtility.CalculateFrustumPlanes(GameManager.Instance.gameCamera);
            if (target && GeometryUtility.TestPlanesAABB(planes, target.meshRenderer.bounds) || GeometryUtility.TestPlanesAABB(planes, ownerSnake.headCube1Renderer.bounds)) return true;
            return false;
        }
        return (target && target.meshRenderer.isVisible) || ownerSnake.headCube1Renderer.isVisible;
    }

    /// <summary>
    /// Only after the elapsed round time passes multipleTargetingStartTime, and with a random roll,
    /// does this eat up to currentLevel*multipleTargetsCountFactor neighbours. They must lie within
    /// currentLevel*multipleTargetingAreaFactor of the current target. For example, level 10 with a
    /// factor of 0.35 gives (int)3.5 = 3 targets.
    /// </summary>
    void MultipleTargeting()
    {
        if (ownerSnake.tempLevel.roundTime - GameManager.Instance.roundTimer > GameManager.Instance.gameConfig.multipleTargetingStartTime && Random.value < multipleTargetingChance)
        {
            int targetCount = (int)(ownerSnake.currentLevel * GameManager.Instance.gameConfig.multipleTargetsCountFactor);
            for (int i = 0; i < overlappedColliders.Length; i++) overlappedColliders[i] = null;
            Physics.OverlapSphereNonAlloc(currentTarget.thisTransform.position, ownerSnake.currentLevel * GameManager.Instance.gameConfig.multipleTargetingAreaFactor, overlappedColliders, GameManager.Instance.targetLayer);
            for (int i = 0; i < overlappedColliders.Length; i++)
            {
                if (targetCount > 0 && overlappedColliders[i])
                {
                    Target target = overlappedColliders[i].GetComponent<Target>();
                    // Only other uneaten off-screen targets whose footprint (x + z) is smaller than
                    // currentLevel times scale are eaten here: ResetTargeting eats the current one,
                    // and a target with two colliders is found twice.
                    if (target != currentTarget && !target.isEaten && !IsTargetOrSnakeVisible(target) && target.colliderArray[0].bounds.size.x + target.colliderArray[0].bounds.size.z < ownerSnake.currentLevel * ownerSnake.thisTransform.localScale.x)
                    {
                        ownerSnake.AddEatScore(target.eatScore, false, true);
                        target.Despawn(ownerSnake.snakePropertyIndex, showExtraScoringOnScene);
                        targetCount--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With eatBeforeTargetChange set and the current target uneaten and off screen, it scores and
    /// despawns the target (after MultipleTargeting) without the snake reaching it. It then wipes
    /// the per-target state: every corner is marked reached so none qualifies, and the trigger is
    /// disabled so an old waypoint cannot fire OnTriggerEnter. Callers choose the state afterwards.
    /// </summary>
    void ResetTargeting(bool eatBeforeTargetChange = false)
    {
        if (eatBeforeTargetChange && currentTarget != null && !currentTarget.isEaten && !IsTargetOrSnakeVisible(currentTarget))
        {
            MultipleTargeting();
            ownerSnake.AddEatScore(currentTarget.eatScore, false, true);
            currentTarget.Despawn(ownerSnake.snakePropertyIndex, showExtraScoringOnScene);
        }

        lastPosition = thisTransform.position;

        currentTarget = null;
        for (int i = 0; i < currentTargetPoints.Count; i++) currentTargetPoints[i].reached = true;
        isTargetingPreviousPoints = false;

        currentPoint = null;
        targetingTimer = 0f;
        targetingDuration = 0f;

        skipTargetSearch = false;
        reachedToCurrentPoint = false;

        currentTargetPreviousPoints.Clear();

        pointTrigger.enabled = false;

        velocityTimer = 0f;

        randomTarget = null;
    }

    /// <summary>
    /// All steering and timers run only while the snake is alive and the game is in the GAME state.
    /// </summary>
    void Update()
    {
        if (!ownerSnake.isDead && GameManager.Instance.gameState == GameManager.GameState.GAME)
        {
            stateTimer += Time.deltaTime;
            if (stateTimer >= movementDecisionTimer)
            {
                stateTimer = 0;
                switch (state)
                {
                    case AIState.Idle: MovementAI(); break;
                    case AIState.Targeting: TargetAI(); break;
                    default: MovementAI(); break;
                }
                isOnEdge = false;
            }

            // Stall detection: it applies only while a target is held and the snake has a heading.
            // Being slower than movementSpeed - 3 for 1.5 s in a row abandons the target.
            // ResetTargeting zeroes velocityTimer again.
            if (lastDirection != Vector3.zero && currentTarget != null && rgbd.velocity.magnitude < ownerSnake.movementSpeed - 3f)
            {
                velocityTimer += Time.deltaTime;
                if (velocityTimer >= velocityDuration)
                {
                    ResetTargeting(true);
                    state = AIState.Idle;
                    // The next decision comes in 0.2 s, and skipTargetSearch makes that decision a
                    // wander.
                    stateTimer = movementDecisionTimer - 0.2f;
                    skipTargetSearch = true;
                }
            }
            else velocityTimer = 0f;

            if (direction != Vector3.zero) lastDirection = direction;
            // lastNewDirection changes only in SetNewDirection, so after a turn this branch keeps
            // firing every frame. Each frame then lerps from the previous frame's heading, which
            // eases the turn. For example, rotationSpeedFactor 3 at 60 fps gives t = 0.05 per
            // frame, covering 5% of the remaining angle.
            if (newDirection != lastNewDirection)
            {
                if (direction == Vector3.zero) startDirection = Vector3.zero;
                else startDirection = lastDirection;
                rotateLerpT = 0f;
            }
            if (newDirection != Vector3.zero)
            {
                if (rotateLerpT < 1f)
                {
                    rotateLerpT += Time.deltaTime * rotationSpeedFactor;
                    startDirection.y = 0f;
                    startDirection.Normalize();
                    newDirection.y = 0f;
                    newDirection.Normalize();

                    direction = Vector3.Lerp(startDirection, newDirection, rotateLerpT);
                    direction.y = 0f;
                    direction.Normalize();
                }
            }
            else
            {
                direction = Vector3.zero;
            }

            // Speed is constant; only the heading changes. A zero direction stops the snake.
            rgbd.velocity = direction.normalized * ownerSnake.movementSpeed;

            ownerSnake.headModel.transform.LookAt(thisTransform.position + direction);

            targetingTimer += Time.deltaTime;
            // Gives up on the target once someone eats it or the deadline from SearchNewTarget
            // passes.
            if (currentTarget != null && (currentTarget.isEaten || targetingTimer >= targetingDuration))
            {
                ResetTargeting(true);
                state = AIState.Idle;
                stateTimer = movementDecisionTimer - 0.2f;
                skipTargetSearch = true;
            }
        }

        if (lastPosition != thisTransform.position)
        {
            lastPosition = thisTransform.position;
        }
    }

    #endregion

    #region Artificial Intelligence

    void MovementAI()
    {
        if (skipTargetSearch) skipTargetSearch = false;
        else SearchNewTarget();

        if (currentTarget)
        {
            TargetAI();
        }
        else SetNewDirection(GetRandomAroundDirection(direction));
    }

    /// <summary>
    /// Calls ResetTargeting(true) first, so an off-screen old target is eaten before the search.
    /// Candidates must have exactly one collider and lie at least 5 units away (0 at the start
    /// level). Their x+z footprint must fit within currentLevel*scale*2. The scan starts at a
    /// random index and wraps around. Half the time above the start level, the first candidate is
    /// kept. Otherwise the lowest distance - 2*eatScore wins: A at 20 with eatScore 5 scores 10 and
    /// beats B at 12 with eatScore 0.
    /// </summary>
    void SearchNewTarget()
    {
        ResetTargeting(true);

        targetColliders.Clear();
        for (int i = 0; i < overlappedColliders.Length; i++) overlappedColliders[i] = null;
        Physics.OverlapSphereNonAlloc(thisTransform.position, isOnEdge ? 50f : 30f, overlappedColliders, GameManager.Instance.targetLayer);

        for (int i = 0; i < overlappedColliders.Length; i++)
        {
            if (overlappedColliders[i])
            {
                targetColliders.Add(overlappedColliders[i]);
            }
        }

        float targetRandomFactor = Random.value;

        int randomIndex = Random.Range(0, targetColliders.Count), iteration;

        for (iteration = 0; iteration < targetColliders.Count; iteration++)
        {
            tempTarget = targetColliders[randomIndex].GetComponent<Target>();
            if (tempTarget && tempTarget.colliderArray != null && tempTarget.colliderArray.Length == 1
                && (Vector3.Distance(tempTarget.thisTransform.position, thisTransform.position) >= (ownerSnake.currentLevel == ownerSnake.tempLevel.startLevel ? 0f : 5f))
                && ownerSnake.currentLevel * ownerSnake.thisTransform.localScale.x * 2f >= tempTarget.colliderArray[0].bounds.size.x + tempTarget.colliderArray[0].bounds.size.z)
            {
                if (currentTarget == null)
                {
                    currentTarget = tempTarget;
                    if (ownerSnake.currentLevel != ownerSnake.tempLevel.startLevel && targetRandomFactor < 0.5f)
                    {
                        randomTarget = tempTarget;
                        break;
                    }
                }
                else
                {
                    if (Vector3.Distance(tempTarget.thisTransform.position, thisTransform.position) - tempTarget.eatScore * 2f
                        < Vector3.Distance(currentTarget.thisTransform.position, thisTransform.position) - currentTarget.eatScore * 2f)
                    {
                        currentTarget = tempTarget;
                    }
                }
            }
            randomIndex = randomIndex == targetColliders.Count - 1 ? 0 : randomIndex + 1;
        }

        if (randomTarget != null) currentTarget = randomTarget;

        if (currentTarget != null)
        {
            // Moving the target to layer 0 for the check keeps CheckSphere from finding the target
            // itself, as long as targetLayer leaves out layer 0. The layer is restored right
            // after.
            int targetLayer = currentTarget.gameObject.layer;
            currentTarget.gameObject.layer = 0;
            currentMargin = 0.5f;
            if (Random.value < multipleTargetingChance)
            {
                // The range grows with level progress. For example, with start 1, max 11 and
                // current 6, InverseLerp gives 0.5, so the range is 2 to 6.
                float checkSphereRange = Random.Range(2, 2 + Mathf.InverseLerp(ownerSnake.tempLevel.startLevel, ownerSnake.tempLevel.maxLevel, ownerSnake.currentLevel) * 8f);
                if (Physics.CheckSphere(currentTarget.thisTransform.position, checkSphereRange, GameManager.Instance.targetLayer))
                {
                    currentMargin = checkSphereRange;
                }
            }
            currentTarget.gameObject.layer = targetLayer;

            for (int i = 0; i < currentTargetPoints.Count; i++) currentTargetPoints[i].reached = false;

            SetNewCurrentPoint();

            // The time allowed is travel time plus slack. For example, distance 20, level 5, speed
            // 10 and margin 0.5 give (25/10) + 1 = 3.5 s.
            targetingDuration =
                (Vector3.Distance(currentTarget.thisTransform.position, thisTransform.position) + ownerSnake.currentLevel) / ownerSnake.movementSpeed +
                currentMargin * 2f;
        }
    }

    /// <summary>
    /// Places a corner at the target's bounds center, pushed out by the half-extent, half the
    /// snake's scale and the margin. The 1.05, 1.1 and 1.15 multipliers stagger each corner's
    /// distance slightly. y is set to the snake's height so the trigger sits in its plane.
    /// </summary>
    TargetPoint SetPositionOfPoint(TargetPoint point)
    {
        if (currentTarget)
        {
            Bounds targetBounds = currentTarget.colliderArray[0].bounds;
            switch (point.type)
            {
                case PointType.TopRight: point.position = targetBounds.center + new Vector3(targetBounds.extents.x + ownerSnake.thisTransform.localScale.x / 2f + currentMargin, 0, targetBounds.extents.z + ownerSnake.thisTransform.localScale.z / 2f + currentMargin); break;
                case PointType.TopLeft: point.position = targetBounds.center + new Vector3(-targetBounds.extents.x - ownerSnake.thisTransform.localScale.x / 2f - currentMargin * 1.05f, 0, targetBounds.extents.z + ownerSnake.thisTransform.localScale.z / 2f + currentMargin * 1.05f); break;
                case PointType.BottomRight: point.position = targetBounds.center + new Vector3(targetBounds.extents.x + ownerSnake.thisTransform.localScale.x / 2f + currentMargin * 1.15f, 0, -targetBounds.extents.z - ownerSnake.thisTransform.localScale.z / 2f - currentMargin * 1.15f); break;
                case PointType.BottomLeft: point.position = targetBounds.center + new Vector3(-targetBounds.extents.x - ownerSnake.thisTransform.localScale.x / 2f - currentMargin * 1.1f, 0, -targetBounds.extents.z - ownerSnake.thisTransform.localScale.z / 2f - currentMargin * 1.1f); break;
            }
            point.position.y = thisTransform.position.y;
        }
        if (showExtraScoringOnScene) Debug.DrawLine(point.position, point.position + Vector3.up * 10, Color.magenta, 0.1f);
        return point;
    }

    /// <summary>
    /// First moves every corner to the target's current bounds. It takes the first suitable corner,
    /// then compares it with later suitable ones. With no current point, the corner nearest the
    /// snake wins. Otherwise the one needing the smallest turn from the current heading wins. If
    /// none qualifies (all reached, or only the opposite diagonal is left), it clears currentPoint
    /// and returns false.
    /// </summary>
    bool SetNewCurrentPoint()
    {
        tempPoint = null;
        if (currentTarget)
        {
            int i;
            for (i = 0; i < currentTargetPoints.Count; i++) SetPositionOfPoint(currentTargetPoints[i]);

            for (i = 0; i < currentTargetPoints.Count; i++)
            {
                if (currentTargetPoints[i].IsSuitableAsNext(currentPoint))
                {
                    tempPoint = currentTargetPoints[i];
                    break;
                }
            }
            // Continues after the first hit. If none was found, i already equals Count and this
            // loop does not run.
            for (i = i + 1; i < currentTargetPoints.Count; i++)
            {
                if (currentTargetPoints[i].IsSuitableAsNext(currentPoint))
                {
                    if (currentPoint == null)
                    {
                        if (Vector3.Distance(thisTransform.position, currentTargetPoints[i].position) < Vector3.Distance(thisTransform.position, tempPoint.position)) tempPoint = currentTargetPoints[i];
                    }
                    else if (Vector3.Angle(direction, currentTargetPoints[i].position - thisTransform.position) < Vector3.Angle(direction, tempPoint.position - thisTransform.position)) tempPoint = currentTargetPoints[i];
                }
            }
        }
        if (tempPoint != null)
        {
            currentPoint = tempPoint;
            lastPosition = thisTransform.position;
            SetPositionOfPoint(currentPoint);
            pointTrigger.transform.position = currentPoint.position;
            pointTrigger.enabled = true;
            return true;
        }
        currentPoint = null;
        return false;
    }

    /// <summary>
    /// Setting stateTimer to movementDecisionTimer means Update calls this again on the very next
    /// frame. The SetNewDirection call below keeps that with a duration of 0. So while targeting,
    /// steering is re-evaluated every frame.
    /// </summary>
    void TargetAI()
    {
        stateTimer = movementDecisionTimer;

        if (currentTarget)
        {
            if (currentPoint == null || currentPoint.reached)
            {
                bool newPointFound = SetNewCurrentPoint();
                if (!newPointFound)
                {
                    // Nothing left to try: it drops the target and wanders 0.2 s from now.
                    if (currentTargetPreviousPoints.Count == 0)
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        stateTimer = movementDecisionTimer - 0.2f;
                        skipTargetSearch = true;
                        return;
                    }
                    else
                    {
                        // Replays the oldest remembered corner. isTargetingPreviousPoints keeps it
                        // from being recorded again when reached.
                        isTargetingPreviousPoints = true;
                        currentPoint = currentTargetPreviousPoints[0];
                        currentTargetPreviousPoints.RemoveAt(0);
                        SetPositionOfPoint(currentPoint);
                        pointTrigger.transform.position = currentPoint.position;
                        pointTrigger.enabled = true;
                        currentPoint.reached = false;
                        lastPosition = thisTransform.position;
                    }
                }
            }
            else
            {
                // The corner is still pending; it is re-placed in case the target's bounds moved.
                SetPositionOfPoint(currentPoint);
                pointTrigger.transform.position = currentPoint.position;
                pointTrigger.enabled = true;
            }

            // Steers at the corner with a new random turn speed. Right after a corner switch, this
            // one pass skips steering and clears the flag.
            if (!reachedToCurrentPoint) SetNewDirection(currentPoint.position - thisTransform.position, 0f, false, Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax));
            else reachedToCurrentPoint = false;

            state = AIState.Targeting;
        }
        else
        {
            state = AIState.Idle;
        }
    }

    #endregion

    #region External Events

    /// <summary>
    /// Returns the score for eating, scaled by a factor chosen in priority order and rounded down
    /// to a multiple of 10. For example, eatScore 37 with factor 1.5 gives 55.5, minus the
    /// remainder 5.5, which returns 50.
    /// </summary>
    public int CalculateNewEatScore(float eatScore)
    {
        float finalAIScoreFactor;

        // After ten levels, the better factor always applies.
        if (GameManager.Instance.currentLevelCount > 10)
        {
            finalAIScoreFactor = betterAIScoreFactor;
        }
        else if (failLevelId <= GameManager.Instance.GetCurrentLevelId())
        {
            // For a loser, eating yields 0 once adding the scaled score would reach or pass the
            // player's score.
            float scoreToAdd = eatScore * loserAIScoreFactor;
            if (ownerSnake.score + scoreToAdd >= GameManager.Instance.player.score)
            {
                finalAIScoreFactor = 0f;
            }
            else finalAIScoreFactor = loserAIScoreFactor;
        }
        else if (isFirstBetter && GameManager.Instance.betterAISettingsOfLevels[GameManager.Instance.GetCurrentLevelId()] == GameManager.BetterAISetting.SINGLE)
        {
            finalAIScoreFactor = betterAIScoreFactor;
        }
        else if (isSecondBetter && GameManager.Instance.betterAISettingsOfLevels[GameManager.Instance.GetCurrentLevelId()] == GameManager.BetterAISetting.DOUBLE)
        {
            finalAIScoreFactor = betterAIScoreFactor;
        }
        else if (failLevelId < GameManager.Instance.gameConfig.levels.Length)
        {
            // For a winner, eating yields 0 once the scaled score would reach the fail level's
            // limitScoreForLoserAI.
            float scoreToAdd = eatScore * winnerAIScoreFactor;
            float winScore = GameManager.Instance.gameConfig.levels[failLevelId].limitScoreForLoserAI;
            if (ownerSnake.score + scoreToAdd >= winScore)
            {
                finalAIScoreFactor = 0f;
            }
            else finalAIScoreFactor = winnerAIScoreFactor;
        }
        else
        {
            finalAIScoreFactor = winnerAIScoreFactor;
        }

        float scoreToEat = eatScore * finalAIScoreFactor;
        float scoreToEatRemainder = scoreToEat % 10;
        return (int)(scoreToEat - scoreToEatRemainder);
    }

    #endregion

    #region Movement

    /// <summary>
    /// Reacts only to this AI's own waypoint trigger. It disables the trigger, marks the corner
    /// reached, and schedules a decision within 0 to 0.05 s. It records at most two fresh corners
    /// for later replay.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other == pointTrigger)
        {
            pointTrigger.enabled = false;
            currentPoint.reached = true;
            reachedToCurrentPoint = true;
            stateTimer = movementDecisionTimer - Random.Range(0f, 0.05f);
            if (!isTargetingPreviousPoints && currentTargetPreviousPoints.Count < 2)
            {
                currentTargetPreviousPoints.Add(currentPoint);
            }
        }
    }

    /// <summary>
    /// Targets with exactly one collider are ignored here. Multi-collider targets act as obstacles.
    /// If visible, the snake turns around a reversed heading, snapping at once only when its head
    /// is off screen, with the next decision in 1 s. Once the snake is past halfway between the
    /// start and max level, an unseen obstacle has a 10% chance to be eaten. Otherwise it eats the
    /// current target if allowed and turns back.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("Target"))
        {
            Target target = collision.collider.GetComponent<Target>();
            if (target.colliderArray.Length != 1)
            {
                if (IsTargetOrSnakeVisible(target))
                {
                    ResetTargeting();
                    state = AIState.Idle;
                    SetNewDirection(GetRandomAroundDirection(-direction), 1f, showExtraScoringOnScene || !ownerSnake.headCube1Renderer.isVisible);
                }
                else if (ownerSnake.currentLevel >= ownerSnake.tempLevel.startLevel + (ownerSnake.tempLevel.maxLevel - ownerSnake.tempLevel.startLevel) / 2 && Random.value < 0.1f)
                    {
                        ownerSnake.AddEatScore(target.eatScore, false, true);
                        target.Despawn(ownerSnake.snakePropertyIndex, showExtraScoringOnScene);
                    }
                    else
                    {
                        ResetTargeting(true);
                        state = AIState.Idle;
                        SetNewDirection(GetRandomAroundDirection(-direction), 1f, showExtraScoringOnScene || !ownerSnake.headCube1Renderer.isVisible);
                    }
            }
        }
        else if (collision.gameObject.CompareTag("TopEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            // Each edge forces the matching component to point back inward, applied at once, with
            // 2.5 to 5 s before the next decision. For example, (0.6, 0, 0.8) hitting TopEdge
            // becomes (0.6, 0, -0.8).
            newDirection.z = -Mathf.Abs(newDirection.z);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("BottomEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.z = Mathf.Abs(newDirection.z);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("LeftEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.x = Mathf.Abs(newDirection.x);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
        else if (collision.gameObject.CompareTag("RightEdge"))
        {
            state = AIState.Idle;
            newDirection = direction;
            newDirection.x = -Mathf.Abs(newDirection.x);
            newDirection.Normalize();
            SetNewDirection(newDirection, Random.Range(2.5f, 5f), true);
        }
    }
    
    Vector3 GetRandomDirection()
    {
        // x and z come from two separate sphere samples, so the length varies; SetNewDirection
        // normalizes it.
        return new Vector3(Random.onUnitSphere.x, 0, Random.onUnitSphere.z);
    }

    Vector3 GetRandomAroundDirection(Vector3 direction)
    {
        // Adds up to 0.5 per axis to the given heading before normalization, which gives a
        // moderate random bend.
        return direction == Vector3.zero ?
            GetRandomDirection() :
            direction + new Vector3(Random.onUnitSphere.x / 2f, 0, Random.onUnitSphere.z / 2f);
    }

    /// <summary>
    /// Keeps the previous target heading in lastNewDirection, which Update compares against to
    /// restart the turn. It picks a new turn speed and schedules the next decision after
    /// currentLevel*0.01 to 0.02 s; level 20 gives 0.2 to 0.4 s.
    /// </summary>
    void SetNewDirection(Vector3 directionToSet, bool setImmediately = false)
    {
        lastNewDirection = newDirection;
        newDirection = directionToSet;
        newDirection.Normalize();
        if (setImmediately) direction = newDirection;
        rotationSpeedFactor = Random.Range(GameManager.Instance.gameConfig.rotationSpeedFactorMin, GameManager.Instance.gameConfig.rotationSpeedFactorMax);
        stateTimer = movementDecisionTimer - Random.Range(ownerSnake.currentLevel * 0.01f, ownerSnake.currentLevel * 0.02f);
    }

    /// <summary>
    /// Replaces the base delay with duration (0 means the next frame). A positive rotationLerp
    /// overrides the random turn speed.
    /// </summary>
    void SetNewDirection(Vector3 directionToSet, float duration, bool setImmediately = false, float rotationLerp = 0)
    {
        SetNewDirection(directionToSet, setImmediately);
        if (rotationLerp > 0) rotationSpeedFactor = rotationLerp;
        stateTimer = movementDecisionTimer - duration;
    }

    /// <summary>
    /// Turns toward the given heading with up to 1/3 jitter. The turn speed is drawn from the upper
    /// half of the configured range. isOnEdge makes the next search use the 50-unit radius.
    /// </summary>
    void ReturnToMap(Vector3 directionToTurn)
    {
        Vector3 randomDirection = Random.onUnitSphere / 3f;
        directionToTurn = directionToTurn.normalized + new Vector3(randomDirection.x, 0, randomDirection.z);
        SetNewDirection(directionToTurn, Random.Range(2.5f, 5f), false, Random.Range((GameManager.Instance.gameConfig.rotationSpeedFactorMax + GameManager.Instance.gameConfig.rotationSpeedFactorMin) / 2f, GameManager.Instance.gameConfig.rotationSpeedFactorMax));
        isOnEdge = true;
    }

    public void Stop()
    {
        // Only zeroes velocity; Update assigns it again on the next frame in which the snake is
        // alive and the game is in GAME.
        rgbd.velocity = Vector3.zero;
    }

    #endregion

    #region Events

    public void OnGameStopped()
    {
        rgbd.velocity = Vector3.zero;
    }

    #endregion
}
