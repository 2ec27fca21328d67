/*
 * Moves and grows one snake, player (PlayerController), AI (Brain) or ghost. FixedUpdate steps its
 * pooled SnakeBody parts. AddEatScore collects the points of eaten objects, and Eat and LevelUp
 * turn them into score, speed, scale and new body parts. Given a new crossing point,
 * CheckJointPoints finds which body orders meet at each stored crossing, SetMeshPoints turns them
 * into an outline, and DrawCollider triangulates head plus outline into a mesh collider that fades
 * out. DrawCollider clears the shared eat totals (totalEatScore, eatScoreList, bodyGainPoint),
 * AddEatScore fills them and EatCoroutine or RandomEat spends them. Die, followed by Respawn or by
 * OnEnable on reactivation, rebuilds the body.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Snake : MonoBehaviour
{
    public PlayerController pController;

    /// <summary>
    /// Matched against SnakeBody.mySnake.id in CheckJointPoints, and against arrow indicators and
    /// leaderboard items in Die.
    /// </summary>
    public int id;
    /// <summary>
    /// Number of normal body parts. It starts at tempLevel.startLevel, LevelUp caps it at
    /// tempLevel.maxLevel, and it drives SetScale, Boost and the player's camera zoom.
    /// </summary>
    public int currentLevel;
    public int score;
    public TextMeshPro nameText, scoreText;
    public MeshRenderer headCube1Renderer, meshColliderRenderer, eyeMeshRenderer;
    public SpriteRenderer badgeSpriteRenderer;
    /// <summary>
    /// Pooled parts in order. The order numbers used by CheckJointPoints and DrawCollider index
    /// into this list, and RemoveBodyPart shifts later myOrder values to keep them matching.
    /// </summary>
    public List<SnakeBody> bodyParts = new List<SnakeBody>();
    /// <summary>
    /// Crossing positions passed to CheckJointPoints. A position is dropped once the overlap probe
    /// there no longer finds two separate strands of this snake.
    /// </summary>
    public List<Vector3> jointPointPosList = new List<Vector3>();
    /// <summary>
    /// Rebuilt by each CheckJointPoints call as pairs of body orders that meet, sorted by first
    /// order. It always holds the pair [0, current order] given in that call.
    /// </summary>
    public List<JointPoint> jointPointList = new List<JointPoint>();

    /// <summary>
    /// meshColliderMaterial is the per-snake copy made in SetSnakeSkin, whose _Alpha
    /// DisableMeshCollider fades.
    /// </summary>
    [HideInInspector]
    public Material snakeMaterial, meshColliderMaterial;
    
    /// <summary>
    /// Outline of body orders that SetMeshPoints fills and DrawCollider turns into polygon vertices
    /// after the head vertex.
    /// </summary>
    private List<int> bodyPartOrderList = new List<int>();
    /// <summary>
    /// One slot per flat copy of the polygon built in DrawCollider.
    /// </summary>
    private CombineInstance[] combineInstance = new CombineInstance[3];
    private string alphaString = "_Alpha";
    
    public Transform headModel;
    [HideInInspector]
    public Transform thisTransform;
    public MeshCollider meshCollider;
    public GameObject goldCrown, silverCrown, bronzeCrown;
    private MeshFilter meshColliderFilter;
    public bool isDead;
    private GameObject tempObject;
    public Collider thisCollider, headTriggerCollider;
    public Brain enemyBrain;
    public string snakeName;
    private Transform parentTransform;
    [HideInInspector]
    public int snakePropertyIndex;
    
    /// <summary>
    /// Time since body parts last got new targets. FixedUpdate compares it with gapOverTime, which
    /// SetGapOverTime derives from speed and scale.
    /// </summary>
    [HideInInspector]
    public float currentGapTime;
    [HideInInspector]
    public float movementSpeed;
    [HideInInspector]
    public float gapOverTime;
    private float respawnTimer;
    /// <summary>
    /// Fractional number of body parts earned by eats. Only its integer part is spent, and the rest
    /// stays until the next DrawCollider resets it.
    /// </summary>
    private float bodyGainPoint;

    private Triangulator tr;
    private Mesh mesh, mesh2, mesh3, combineMesh;
    
    /// <summary>
    /// Ghosts move regardless of game state in FixedUpdate. This class never enables their
    /// thisCollider or mesh collider component, and skips their score text and badge.
    /// </summary>
    public bool isGhost;
    [HideInInspector]
    public bool isStartingFromRevive;
    [HideInInspector]
    public bool isSkippedLevel;
    private Target ghostTarget;

    /// <summary>
    /// Eats other than snake kills since the last ResetValues; SavePlayerValues stores it per
    /// level.
    /// </summary>
    private int eatenObjectCount;
    private MeshRenderer goldCrownMeshRenderer, silverCrownMeshRenderer, bronzeCrownMeshRenderer;
    private SnakeArrowIndicator tempSnakeArrowIndicator;
    private InGameLeaderboardItem tempLeaderboardItem;

    [HideInInspector]
    public GameManager.Level tempLevel;
    
    public enum DieReason
    {
        GAME_FINISHED, REVIVE, NEXT_LEVEL, ELIMINATED
    }
    /// <summary>
    /// Stored by Die when there is no respawn, and read by OnEnable so the next activation resets
    /// according to how the snake left.
    /// </summary>
    public DieReason dieReason;
    
    private Sequence movementSequence;
    private SnakeBody tempSnakeBody;
    private Coroutine respawnCoroutine;
    private Transform tempSpawnPoint;

    private string scoreString;

    /// <summary>
    /// Buffer for Physics.OverlapSphereNonAlloc, sized in ResetValues to twice tempLevel.maxLevel.
    /// CheckJointPoints keeps its non-null entries packed at the front.
    /// </summary>
    private Collider[] overlapColliderArray;
    private JointPoint tempJointPoint, newJointPoint;
    private SnakeBody tempCollidedSnakeBody;
    private int tempOrderNumber, tempIndex, colliderArrayLength, jointPointListIndex, modTwoIndex;

    private Vector2[] vertices2D;
    private Vector3[] vertices;
    private int[] indices;
    private float alpha;
    private Tween meshTween;
    private Coroutine eatCoroutine;
    private int totalEatScore;
    
    /// <summary>
    /// Body orders found at one crossing. Entries that CheckJointPoints adds to jointPointList hold
    /// exactly two orders.
    /// </summary>
    [System.Serializable]
    public class JointPoint
    {
        public List<int> orderNumberList = new List<int>();
    }

    /// <summary>
    /// Score of each single eat since the last DrawCollider. Its count sets the boost strength, and
    /// GainScoreAnim shows its largest entries.
    /// </summary>
    private List<int> eatScoreList = new List<int>();
    /// <summary>
    /// Scores from 5 to 100 map onto popup font sizes 70 to 200, and GainScoreAnim shows at most 20
    /// popups per eat.
    /// </summary>
    private float minGainScoreForScale = 5, maxGainScoreForScale = 100;
    private int scoreListLimit = 20, minFontSize = 70, maxFontSize = 200;
    private int tempPlayerScore;
    private Coroutine gainScoreCoroutine;
    private float gainScoreSpawnTime, fontSizeRatio;
    private Vector3 gainScoreFirstPos = new Vector3(0, 150, 0);
    private Color whiteTransparentColor = new Color(1, 1, 1, 0);
    /// <summary>
    /// Parts added past tempLevel.maxLevel. They are created flagged as fake, at most ten per call.
    /// </summary>
    private int fakeBodyPartCount;
    
    /// <summary>
    /// Caches components and creates the four reusable meshes. isDead starts true, so non-ghost
    /// snakes don't move until ResetValues runs.
    /// </summary>
    private void Awake()
    {
        thisTransform = transform;
        pController = GetComponent<PlayerController>();
        enemyBrain = GetComponent<Brain>();
        parentTransform = transform.parent;
        isDead = true;
        meshColliderFilter = meshCollider.GetComponent<MeshFilter>();
        tr = new Triangulator();
        mesh = new Mesh();
        mesh2 = new Mesh();
        mesh3 = new Mesh();
        combineMesh = new Mesh();

        goldCrownMeshRenderer = goldCrown.GetComponent<MeshRenderer>();
        silverCrownMeshRenderer = silverCrown.GetComponent<MeshRenderer>();
        bronzeCrownMeshRenderer = bronzeCrown.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Runs on each activation, including when a root deactivated by Die is enabled again. The
    /// stored dieReason picks the reset branch, and its default GAME_FINISHED clears the score.
    /// </summary>
    private void OnEnable()
    {
        if (isGhost)
        {
            SetSnakeSkin(0);
        }

        ResetValues(dieReason);
    }

    /// <summary>
    /// Rebuilds the snake at tempLevel.startLevel with that many body parts. Score is cleared only
    /// for GAME_FINISHED; REVIVE keeps it and shows the revive text, and NEXT_LEVEL or ELIMINATED
    /// keep both score and isStartingFromRevive unchanged.
    /// </summary>
    private void ResetValues(DieReason dieReason)
    {
        eatCoroutine = null;
        currentGapTime = 0;

        // For an AI the spawn rotation sits on the parent. It is moved onto headModel and the
        // parent is reset to identity, so only the head carries it.
        if (pController == null)
        {
            headModel.localRotation = parentTransform.localRotation;
            parentTransform.localRotation = Quaternion.identity;
        }

        if (!isGhost)
        {
            thisCollider.enabled = true;
        }
        
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;
        meshCollider.gameObject.SetActive(false);
        tempLevel = GameManager.Instance.GetCurrentLevel();
        
        // Lets one overlap query return up to twice the maximum part count.
        overlapColliderArray = new Collider[tempLevel.maxLevel * 2];
        
        // Restores full opacity on the eyes and every crown.
        eyeMeshRenderer.material.SetFloat(alphaString, 1);
        goldCrownMeshRenderer.material.SetFloat(alphaString, 1);
        silverCrownMeshRenderer.material.SetFloat(alphaString, 1);
        bronzeCrownMeshRenderer.material.SetFloat(alphaString, 1);
        
        if (dieReason == DieReason.GAME_FINISHED)
        {
            isStartingFromRevive = false;
            score = 0;
        }
        else if (dieReason == DieReason.REVIVE)
        {
            isStartingFromRevive = true;

            if (GameManager.Instance.currentLevelCount <= GameManager.Instance.gameConfig.levels.Length)
            {
                UIManager.Instance.gamePanel.StartRevivedTextAnim(snakeName,
                GameManager.Instance.snakeProperties[snakePropertyIndex].targetEatMaterial.color);
            }
        }

        // Clearing does not despawn; Die despawns parts before the snake is deactivated. SetScale
        // runs before CreateNewBodyParts because the spawn offset uses the head's scale.
        eatenObjectCount = 0;
        bodyParts.Clear();
        
        currentLevel = tempLevel.startLevel;
        SetScale();
        CreateNewBodyParts(0, currentLevel, 0);
        isDead = false;

        if (pController != null)
        {
            GameManager.Instance.cameraController.ChangeZoom(currentLevel);
            
            if (gainScoreCoroutine != null)
            {
                StopCoroutine(gainScoreCoroutine);
            }

            if (gainScoreCoroutine != null)
            {
                StopCoroutine(gainScoreCoroutine);
            }
        }

        // Respawn hides these children, and they are shown again here.
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(true);
        }

        // Boost with no eats only sets the base speed. SetGapOverTime must come after it and after
        // SetScale, since it divides by movementSpeed and multiplies by the scale.
        Boost();
        SetGapOverTime();
        DisableCrown();
        
        if (!isGhost)
        {
            UpdateScoreText();
            StartCoroutine(SetBadge());
        }
    }

    /// <summary>
    /// Despawns the ghost's old parts, rebuilds them at the player's current level and re-arms the
    /// head trigger that EatTargetWithGhost turns off.
    /// </summary>
    public void GhostReset()
    {
        for (int i = 0; i < bodyParts.Count; i++)
        {
            PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyParts[i].gameObject);
        }

        bodyParts.Clear();
        currentLevel = GameManager.Instance.player.currentLevel;
        SetScale();
        CreateNewBodyParts(0, currentLevel, 0);
        headTriggerCollider.enabled = true;
    }

    public void SetGhostTarget(Target target)
    {
        ghostTarget = target;
    }

    /// <summary>
    /// The target is eaten by the ghost, and the head trigger is disabled until GhostReset. On the
    /// first such eat, while the tutorial is unfinished, the target indicator, tutorial text and
    /// control hints appear. The counter keeps rising, so later eats skip this.
    /// </summary>
    public void EatTargetWithGhost()
    {
        ghostTarget.EatWithGhost();
        headTriggerCollider.enabled = false;

        GameManager.Instance.tutorialLines.loopStartFinishCounter++;
            
        if (GameManager.Instance.tutorialLines.loopStartFinishCounter == 1 && !SaveManager.Instance.state.isTutorialFinished)
        {
            GameManager.Instance.tutorialLines.targetIndicator.gameObject.SetActive(true);
            UIManager.Instance.tutorialPanel.TutorialTextOpenAnim();
            UIManager.Instance.tutorialPanel.OpenControlsInfo();
        }
    }

    public void ResetTargetForGhost()
    {
        ghostTarget.ResetForGhost();
    }

    public void SetGhostScale()
    {
        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].SetGhostScale();
        }
    }

    /// <summary>
    /// Like ResetValues, but keeps currentLevel, score, speed and gap time, so the snake comes back
    /// with as many parts as it had when it died.
    /// </summary>
    private void ResetValuesForRespawn()
    {
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(true);
        }
        
        eatCoroutine = null;
        currentGapTime = 0;
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;
        meshCollider.gameObject.SetActive(false);
        bodyParts.Clear();
        CreateNewBodyParts(0, currentLevel, 0);
        SetScale();
        isDead = false;

        if (gainScoreCoroutine != null)
        {
            StopCoroutine(gainScoreCoroutine);
        }
        
        if (!isGhost)
        {
            StartCoroutine(SetBadge());
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime is the fixed step. Once the accumulated time passes
    /// gapOverTime, each part gets a new target from SetTargetPos, and the counter restarts at one
    /// step, not zero. Every step then moves each part through CustomFixedUpdate. With gapOverTime
    /// 0.1 and step 0.02, targets refresh about every five or six steps.
    /// </summary>
    private void FixedUpdate()
    {
        if (isGhost || ((GameManager.Instance.gameState == GameManager.GameState.GAME ||
                         GameManager.Instance.gameState == GameManager.GameState.TUTORIAL) && !isDead))
        {
            currentGapTime += Time.deltaTime;

            if (currentGapTime / gapOverTime > 1)
            {
                currentGapTime = Time.deltaTime;
                
                for (int i = 0; i < bodyParts.Count; i++)
                {
                    bodyParts[i].SetTargetPos();
                }
            }

            for (int i = 0; i < bodyParts.Count; i++)
            {
                bodyParts[i].CustomFixedUpdate(Time.deltaTime);
            }
        }
    }

    public void SetSnakeSkin(int materialIndex)
    {
        snakePropertyIndex = materialIndex;
        // Each snake gets its own material copy so its fade alpha and speed don't change other
        // snakes sharing the asset; the copy of an earlier call is destroyed. For example,
        // meshFadeOutTime 0.5 gives _FadeSpeed 2.
        if (meshColliderMaterial != null) Destroy(meshColliderMaterial);
        meshColliderMaterial = new Material(GameManager.Instance.snakeProperties[materialIndex].meshColliderMaterial);
        meshColliderMaterial.SetFloat("_FadeSpeed", 1 / GameManager.Instance.gameConfig.meshFadeOutTime);
        meshColliderRenderer.material = meshColliderMaterial;

        // A ghost keeps its head cube's renderer.material, which Unity instantiates per renderer.
        // Other snakes share the asset material from snakeProperties and take its name color for
        // both labels.
        if (isGhost)
        {
            snakeMaterial = headCube1Renderer.material;
        }
        else
        {
            snakeMaterial = GameManager.Instance.snakeProperties[materialIndex].snakeMaterial;
            headCube1Renderer.material = snakeMaterial;
            nameText.color = GameManager.Instance.snakeProperties[materialIndex].targetEatMaterial.color;
            scoreText.color = nameText.color;
        }
        
        // Only the parts that exist at this moment are recolored here.
        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].skinCubeRenderer.material = snakeMaterial;
        }
    }

    /// <summary>
    /// Sets the base speed for the current level and, after eats, plays a speed burst. Example:
    /// firstSpeed 10, startLevel 3, currentLevel 5 and movementSpeedDifference 0.5 give 9. The
    /// previous burst is killed first, so two sequences never write movementSpeed at once.
    /// </summary>
    private void Boost(int eatenObjectCount = 0)
    {
        if (movementSequence != null)
        {
            movementSequence.Kill();
        }

        movementSpeed = tempLevel.firstSpeed - ((currentLevel - tempLevel.startLevel) * tempLevel.movementSpeedDifference);

        // The burst length grows linearly with the eat count, clamped to
        // maxEatenObjectCountForAcceleration. With snakeMinEatSpeedTime 1,
        // snakeEatAccelerationFactor 2, a maximum of 5 and 3 eats, duration is 1 + (2 - 1) / 4 * 2
        // = 1.5.
        if (eatenObjectCount > 0)
        {
            if (eatenObjectCount > GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration)
            {
                eatenObjectCount = GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration;
            }
            float duration = GameManager.Instance.gameConfig.snakeMinEatSpeedTime +
                             ((GameManager.Instance.gameConfig.snakeEatAccelerationFactor - GameManager.Instance.gameConfig.snakeMinEatSpeedTime) /
                              (GameManager.Instance.gameConfig.maxEatenObjectCountForAcceleration - 1)) * (eatenObjectCount - 1);

            float normalSpeed = movementSpeed;
            float accelerationSpeed = movementSpeed * GameManager.Instance.gameConfig.snakeEatAccelerationFactor;

            // Speed ramps to normal times snakeEatAccelerationFactor over snakeAccelerationTime,
            // then a second tween returns it to normal over duration minus snakeAccelerationTime.
            // The tweens update later, so a SetGapOverTime call right after Boost still reads the
            // unboosted speed.
            movementSequence = DOTween.Sequence()
                              .Append(DOTween.To(() => movementSpeed,
                                     x => movementSpeed = x, accelerationSpeed,
                                     GameManager.Instance.gameConfig.snakeAccelerationTime))
                              .Append(DOTween.To(() => movementSpeed,
                                     x => movementSpeed = x, normalSpeed,
                                     duration - GameManager.Instance.gameConfig.snakeAccelerationTime)
                                            .SetDelay(GameManager.Instance.gameConfig.snakeAccelerationTime));
        }
    }

    /// <summary>
    /// Waits one frame, then hides the badge during the tutorial or places it left of the name.
    /// ForceMeshUpdate refreshes textBounds, so the badge sits half the text width plus 1.1 units
    /// left of center.
    /// </summary>
    private IEnumerator SetBadge()
    {
        yield return null;

        if (!SaveManager.Instance.state.isTutorialFinished)
        {
            badgeSpriteRenderer.gameObject.SetActive(false);
            yield break;
        }
        
        nameText.ForceMeshUpdate();
        badgeSpriteRenderer.transform.localPosition = new Vector3(-(nameText.textBounds.size.x / 2) - 1.1f, badgeSpriteRenderer.transform.localPosition.y, badgeSpriteRenderer.transform.localPosition.z);

        if (pController != null)
        {
            badgeSpriteRenderer.sprite =
                GameManager.Instance.gameConfig.badgeQuestList[
                    SaveManager.Instance.state.equippedBadgeIndex].badgeSprite;
        }
        else
        {
            // For AI snakes, rolls 0 to 6 out of 0 to 9 (70%) pick any badge. Otherwise only
            // indexes from currentLevelCount upward are used, or from 15 upward once
            // currentLevelCount reaches 15. Integer Random.Range excludes its upper bound.
            int rand = Random.Range(0, 10);

            if (rand < 7)
            {
                badgeSpriteRenderer.sprite =
                    GameManager.Instance.gameConfig.badgeQuestList[Random.Range(0, GameManager.Instance.gameConfig.badgeQuestList.Count)]
                        .badgeSprite;
            }
            else if (GameManager.Instance.currentLevelCount < 15)
            {
                badgeSpriteRenderer.sprite =
                    GameManager.Instance.gameConfig.badgeQuestList[
                        Random.Range(GameManager.Instance.currentLevelCount, GameManager.Instance.gameConfig.badgeQuestList.Count)]
                        .badgeSprite;
            }
            else
            {
                badgeSpriteRenderer.sprite =
                    GameManager.Instance.gameConfig.badgeQuestList[Random.Range(15, GameManager.Instance.gameConfig.badgeQuestList.Count)]
                        .badgeSprite;
            }
        }

        badgeSpriteRenderer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Spawns normal parts followed by fake ones, with fake parts capped at ten, numbering orders
    /// from orderIndex. Each part starts scale / 0.9 units behind the head along headModel.forward
    /// and faces the head. Example: orderIndex 8 with 2 normal and 1 fake gives orders 8, 9 and 10,
    /// and only 10 is flagged fake.
    /// </summary>
    private void CreateNewBodyParts(int orderIndex, int normalBodyPartCount, int fakeBodyPartCount)
    {
        if (fakeBodyPartCount > 10)
        {
            fakeBodyPartCount = 10;
        }
        
        for (int i = 0; i < normalBodyPartCount + fakeBodyPartCount; i++)
        {
            tempObject = PoolManager.Instance.Spawn(GameManager.BodyPartPoolName, parentTransform);
            tempObject.transform.localPosition = thisTransform.localPosition - headModel.forward * thisTransform.localScale.x/0.9f;
            tempObject.transform.LookAt(headModel);
            tempSnakeBody = tempObject.GetComponent<SnakeBody>();
            bodyParts.Add(tempSnakeBody);

            if (i >= normalBodyPartCount)
            {
                tempSnakeBody.SetBodyPart(orderIndex + i, i, true, true);
            }
            else
            {
                tempSnakeBody.SetBodyPart(orderIndex + i, i, false, true);
            }
        }
    }

    /// <summary>
    /// Removes a part by list index, lowers myOrder of every later part by one so orders that
    /// matched list indexes still do, then returns the object to the pool.
    /// </summary>
    public void RemoveBodyPart(GameObject bodyPartObject, int bodyPartIndex)
    {
        bodyParts.RemoveAt(bodyPartIndex);

        for (int i = bodyPartIndex; i < bodyParts.Count; i++)
        {
            bodyParts[i].myOrder--;
        }
        
        PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyPartObject);
    }

    /// <summary>
    /// scale = firstScale - (currentLevel - startLevel) * snakeBodyScaleDifference; e.g. 1 - 2 *
    /// 0.05 = 0.9, and local y becomes half of it, 0.45.
    /// </summary>
    private void SetScale()
    {
        float scale = tempLevel.firstScale -
                      ((currentLevel - tempLevel.startLevel) * tempLevel.snakeBodyScaleDifference);
        thisTransform.localScale = Vector3.one * scale;
        thisTransform.localPosition = new Vector3(thisTransform.localPosition.x, scale/2,
            thisTransform.localPosition.z);
    }

    /// <summary>
    /// When resetZoom is set for the player, moves the head to the menu camera position of a random
    /// scene and resets the zoom to it. The snake then dies without respawn.
    /// </summary>
    public void OnGameEnded(bool resetZoom, DieReason dieReason)
    {
        if (pController != null && resetZoom)
        {
            int randSceneIndex = Random.Range(0, GameManager.Instance.gameConfig.levels.Length);
            thisTransform.position = GameManager.Instance.GetRandomCameraMenuPos(randSceneIndex);
            GameManager.Instance.cameraController.ResetZoom(randSceneIndex);
        }

        Die(false, dieReason);
    }
    /// <summary>
    /// Releases all body parts. It then either starts a respawn countdown or parks/despawns the
    /// snake according to dieReason; an AI that leaves the game puts its name back into the pool.
    /// </summary>
    public void Die(bool canRespawn, DieReason dieReason)
    {
        // Set first so that FixedUpdate and ActivateCrown stop acting on this snake.
        isDead = true;

        // Cancels a pending countdown, so a second death doesn't leave two running.
        if (respawnCoroutine != null)
        {
            StopCoroutine(respawnCoroutine);
        }

        if (meshTween != null)
        {
            meshTween.Kill();
        }
        meshCollider.gameObject.SetActive(false);

        for (int i = 0; i < bodyParts.Count; i++)
        {
            PoolManager.Instance.Despawn(GameManager.BodyPartPoolName, bodyParts[i].gameObject);
        }

        bodyParts.Clear();
        
        if (canRespawn)
        {
            respawnCoroutine = StartCoroutine(Respawn());
        }
        else
        {
            // Kept for OnEnable, which reads it when the root object is activated again.
            this.dieReason = dieReason;

            if (dieReason == DieReason.GAME_FINISHED)
            {
                if (GameManager.Instance.snakeList.Contains(this))
                {
                    GameManager.Instance.snakeList.Remove(this);
                }

                if (pController == null)
                {
                    // The name goes back to pNames for SetRandomName. The whole snake root returns
                    // to the snake pool, together with its arrow indicator and leaderboard item,
                    // which are matched by id.
                    GameManager.Instance.pNames.Add(snakeName);
                    PoolManager.Instance.Despawn(GameManager.SnakePoolName, parentTransform.gameObject);
                    tempSnakeArrowIndicator = GameManager.Instance.snakeArrowIndicatorList.Find(x => x.mySnake.id == id);

                    if (tempSnakeArrowIndicator != null)
                    {
                        GameManager.Instance.snakeArrowIndicatorList.Remove(tempSnakeArrowIndicator);
                        PoolManager.Instance.Despawn(GameManager.SnakeArrowIndicatorPoolName, tempSnakeArrowIndicator.gameObject);
                    }

                    tempLeaderboardItem = GameManager.Instance.leaderboardItemList.Find(x => x.mySnake.id == id);

                    if (tempLeaderboardItem != null)
                    {
                        GameManager.Instance.leaderboardItemList.Remove(tempLeaderboardItem);
                        PoolManager.Instance.Despawn(GameManager.InGameLeaderboardItemPoolName, tempLeaderboardItem.gameObject);
                    }
                }
            }
            else if (pController == null)
            {
                // Deactivating the parent also deactivates this object. That stops its coroutines
                // and makes OnEnable run when the parent is reactivated.
                parentTransform.gameObject.SetActive(false);
            }

            if (pController != null)
            {
                parentTransform.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the children and stops the controller or brain, then counts respawnCooldown down frame
    /// by frame while the player sees the remaining time. Finally it moves the parent to a random
    /// spawn point of the current level, copies that point's rotation to the head and rebuilds
    /// through ResetValuesForRespawn.
    /// </summary>
    private IEnumerator Respawn()
    {
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            thisTransform.GetChild(i).gameObject.SetActive(false);
        }

        respawnTimer = GameManager.Instance.gameConfig.respawnCooldown;

        if (pController != null)
        {
            pController.Stop();
            UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        }
        else
        {
            enemyBrain.Stop();
        }

        while (respawnTimer > 0)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;
            
            // The text is updated after the yield, so the last value passed can be zero or
            // negative.
            if (pController != null)
            {
                UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
            }
        }
        
        tempSpawnPoint = GameManager.Instance.GetRandomSpawnPointFromCurrentLevel();
        parentTransform.position = tempSpawnPoint.position;
        headModel.localRotation = tempSpawnPoint.localRotation;
        thisTransform.localPosition = Vector3.zero;
        meshCollider.transform.position = Vector3.zero;

        if (pController != null)
        {
            UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);
        }

        ResetValuesForRespawn();
    }

    /// <summary>
    /// Sets the GameObject name, snakeName and the label to the same string.
    /// </summary>
    public void SetName(string newName)
    {
        name = newName;
        snakeName = newName;
        nameText.text = newName;
    }

    /// <summary>
    /// Shortens the score by truncating, not rounding. 1234 shows "1.2k", 12345 "12k", 123456
    /// "123k", 1234567 "1.2M" and 12345678 "12.3M". Below 1000, or at 9+ digits, the number
    /// shows in full.
    /// </summary>
    public void UpdateScoreText()
    {
        scoreString = score.ToString();

        if (scoreString.Length == 4)
        {
            scoreString = scoreString.Substring(0, 2);
            scoreString = scoreString.Insert(1, ".") + "k";
        }
        else if (scoreString.Length == 5)
        {
            scoreString = scoreString.Substring(0, 2) + "k";
        }
        else if (scoreString.Length == 6)
        {
            scoreString = scoreString.Substring(0, 3) + "k";
        }
        else if (scoreString.Length == 7)
        {
            scoreString = scoreString.Substring(0, 2);
            scoreString = scoreString.Insert(1, ".") + "M";
        }
        else if (scoreString.Length == 8)
        {
            scoreString = scoreString.Substring(0, 3);
            scoreString = scoreString.Insert(2, ".") + "M";
        }

        scoreText.text = scoreString;
    }

    /// <summary>
    /// Removes the chosen name from pNames, so no other AI draws it until Die returns it on
    /// GAME_FINISHED.
    /// </summary>
    public void SetRandomName()
    {
        SetName(GameManager.Instance.pNames[Random.Range(0, GameManager.Instance.pNames.Count)]);
        GameManager.Instance.pNames.Remove(snakeName);
    }

    /// <summary>
    /// Stores a new crossing position and rebuilds jointPointList, starting with the pair [0,
    /// currentJointBodyOrder]. Each older position, newest first, is probed with a sphere of radius
    /// 0.4 times the head scale. A position is dropped if fewer than two separate strands of this
    /// snake remain there; otherwise it adds one pair per neighboring strands. Pairs are then
    /// sorted and passed to SetMeshPoints.
    /// </summary>
    public void CheckJointPoints(Vector3 currentJointPoint, int currentJointBodyOrder)
    {
        jointPointPosList.Add(currentJointPoint);
        jointPointList.Clear();
        
        tempJointPoint = new JointPoint();
        tempJointPoint.orderNumberList.Add(0);
        tempJointPoint.orderNumberList.Add(currentJointBodyOrder);
        jointPointList.Add(tempJointPoint);
        
        if (jointPointPosList.Count >= 2)
        {
            // Walking downward lets RemoveAt(i) run without shifting the positions still to visit.
            for (int i = jointPointPosList.Count - 2; i >= 0; i--)
            {
                // Clears the last query's hits. Stopping at the first null is enough because hits
                // are kept packed at the front.
                for (int j = 0; j < colliderArrayLength; j++)
                {
                    if (overlapColliderArray[j] == null)
                    {
                        break;
                    }

                    overlapColliderArray[j] = null;
                }

                colliderArrayLength = Physics.OverlapSphereNonAlloc(jointPointPosList[i], transform.localScale.x * 0.4f, overlapColliderArray, GameManager.Instance.snakeBodyLayer);

                // A set index 1 means at least two colliders were hit; a single hit cannot be a
                // crossing.
                if (overlapColliderArray[1] != null)
                {
                    tempJointPoint = new JointPoint();
                    
                    for (int j = 0; j < colliderArrayLength; j++)
                    {
                        if (overlapColliderArray[j] == null)
                        {
                            break;
                        }
                        
                        // Only this snake's orders are collected. Hits from other snakes are
                        // nulled, which leaves gaps in the array.
                        tempCollidedSnakeBody = overlapColliderArray[j].GetComponent<SnakeBody>();

                        if (tempCollidedSnakeBody.mySnake.id == id)
                        {
                            tempJointPoint.orderNumberList.Add(tempCollidedSnakeBody.myOrder);
                        }
                        else
                        {
                            overlapColliderArray[j] = null;
                        }
                    }
                    // Compacts the array: each null slot takes the next non-null entry after it.
                    // Own hits end up packed at the front again for the check below and for the
                    // next clearing loop.
                    for (int j = 0; j < colliderArrayLength; j++)
                    {
                        if (overlapColliderArray[j] != null)
                        {
                            continue;
                        }
                        
                        tempIndex = j;
                        
                        for (int k = j + 1; k < colliderArrayLength; k++)
                        {
                            if (overlapColliderArray[k] == null)
                            {
                                continue;
                            }
                            overlapColliderArray[tempIndex] = overlapColliderArray[k];
                            overlapColliderArray[k] = null;
                                    
                            break;
                        }
                    }
                    
                    if (overlapColliderArray[1] != null)
                    {
                        // Consecutive orders belong to one strand passing through the sphere, so
                        // each run is cut to its first order. Example: [3, 4, 5, 12, 13] becomes
                        // [3, 12], because 4 and 5 fall within 3 plus the run length, 12 does not,
                        // and 13 falls within 12 + 1.
                        tempJointPoint.orderNumberList.Sort();
                        
                        tempIndex = 1;
                        tempOrderNumber = tempJointPoint.orderNumberList[0];
                        
                        for (int j = 1; j < tempJointPoint.orderNumberList.Count;)
                        {
                            if (tempOrderNumber + tempIndex >= tempJointPoint.orderNumberList[j])
                            {
                                tempJointPoint.orderNumberList.RemoveAt(j);
                                tempIndex++;
                            }
                            else
                            {
                                tempOrderNumber = tempJointPoint.orderNumberList[j];
                                tempIndex = 1;
                                j++;
                            }
                        }
                        
                        // With one strand left, the body no longer crosses itself here.
                        if (tempJointPoint.orderNumberList.Count <= 1)
                        {
                            jointPointPosList.RemoveAt(i);
                        }
                        else
                        {
                            // Each pair of neighboring strands becomes a JointPoint; e.g. [3, 12,
                            // 20] gives [3, 12] and [12, 20].
                            for (int j = 1; j < tempJointPoint.orderNumberList.Count; j++)
                            {
                                newJointPoint = new JointPoint();
    
                                newJointPoint.orderNumberList.Add(tempJointPoint.orderNumberList[j - 1]);
                                newJointPoint.orderNumberList.Add(tempJointPoint.orderNumberList[j]);
                                jointPointList.Add(newJointPoint);
                            }
                        }
                    }
                    else
                    {
                        jointPointPosList.RemoveAt(i);
                    }
                }
                else
                {
                    jointPointPosList.RemoveAt(i);
                }
            }
        }

        // Orders pairs by their first order; pairs with equal first orders may end up in any
        // order, since List.Sort is not stable.
        jointPointList.Sort((a,b)=>
        {
            if(a.orderNumberList[0] == b.orderNumberList[0]) return 0;
            if(a.orderNumberList[0] < b.orderNumberList[0]) return -1;
            else return 1;
        });
        
        SetMeshPoints();
    }

    /// <summary>
    /// Turns jointPointList into bodyPartOrderList, the orders whose positions follow the head in
    /// the outline. Below, the first pair is [a, b] and the next pair starts at d. Inner loops
    /// between later pairs are skipped. modTwoIndex alternates between a pair's first and second
    /// order while the outline runs back down the body.
    /// </summary>
    private void SetMeshPoints()
    {
        bodyPartOrderList.Clear();

        jointPointListIndex = 1;
        modTwoIndex = 1;

        if (jointPointList.Count > 1)
        {
            // The next crossing starts at or after b, so parts a + 1 to b - 1 are listed, with b
            // excluded. Example: [0, 6] and [8, 15] give 1 to 5.
            if (jointPointList[0].orderNumberList[1] <= jointPointList[1].orderNumberList[0])
            {
                for (int i = jointPointList[0].orderNumberList[0] + 1; i < jointPointList[0].orderNumberList[1]; i++)
                {
                    bodyPartOrderList.Add(i);
                }
            }
            else
            {
                // The next crossing at d lies inside the head's loop, so a + 1 up to d are listed
                // first.
                for (int i = jointPointList[0].orderNumberList[0] + 1;
                    i < jointPointList[1].orderNumberList[0] + 1;
                    i++)
                {
                    bodyPartOrderList.Add(i);
                }
                
                // The next pair's second order is also below b. With two pairs, [0, 10] and [3, 6]
                // give 1, 2, 3 and then 7 to 10, skipping parts 4 and 5 of the inner loop.
                if (jointPointList[1].orderNumberList[1] < jointPointList[0].orderNumberList[1])
                {
                    if (jointPointList.Count > 2)
                    {
                        // Follows later pairs whose first order lies between the current pair's
                        // second order and b. It lists the parts in between and moves on to that
                        // pair.
                        for (int i = 1; i < jointPointList.Count - 1; i++)
                        {
                            if (jointPointList[i + 1].orderNumberList[0] > jointPointList[jointPointListIndex].orderNumberList[1] 
                                && jointPointList[i + 1].orderNumberList[0] < jointPointList[0].orderNumberList[1])
                            {
                                for (int j = jointPointList[jointPointListIndex].orderNumberList[1] + 1;
                                    j < jointPointList[i + 1].orderNumberList[0] + 1;
                                    j++)
                                {
                                    bodyPartOrderList.Add(j);
                                }

                                jointPointListIndex = i + 1;
                            }
                        }
                        
                        // From the last pair used, the outline climbs to b if that pair's second
                        // order is below b. Otherwise it walks down from two below it to just
                        // above b.
                        if (jointPointList[jointPointListIndex].orderNumberList[1] < jointPointList[0].orderNumberList[1])
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[1] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                        else
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[1] - 2;
                                i > jointPointList[0].orderNumberList[1]; i--)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                    }
                    else
                    {
                        for (int i = jointPointList[1].orderNumberList[1] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                        {
                            bodyPartOrderList.Add(i);
                        }
                    }
                }
                else
                {
                    // The next pair's second order is at or past b, so the outline comes back down
                    // the body. With two pairs, [0, 10] and [3, 14] give 1, 2, 3, then 12 and 11.
                    if (jointPointList.Count > 2)
                    {
                        for (int i = 1; i < jointPointList.Count - 1; i++)
                        {
                            // Follows pairs whose order at index modTwoIndex % 2 lies between b
                            // and the current pair's order. It lists downward, and each match
                            // flips which order of a pair is compared.
                            if (jointPointList[i + 1].orderNumberList[modTwoIndex % 2] < jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] 
                     && jointPointList[i + 1].orderNumberList[modTwoIndex % 2] > jointPointList[0].orderNumberList[1])
                            {
                                for (int j = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] - 2;
                                    j > jointPointList[i + 1].orderNumberList[modTwoIndex % 2];
                                    j--)
                                {
                                    bodyPartOrderList.Add(j);
                                }

                                jointPointListIndex = i + 1;
                                modTwoIndex++;
                            }
                        }
                        
                        if (jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] < jointPointList[0].orderNumberList[1])
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                        else
                        {
                            for (int i = jointPointList[jointPointListIndex].orderNumberList[modTwoIndex % 2] - 2;
                                i > jointPointList[0].orderNumberList[1]; i--)
                            {
                                bodyPartOrderList.Add(i);
                            }
                        }
                    }
                    else
                    {
                        for (int i = jointPointList[1].orderNumberList[1] - 2; i > jointPointList[0].orderNumberList[1]; i--)
                        {
                            bodyPartOrderList.Add(i);
                        }
                    }
                }
            }
        }
        else
        {
            // Only the head pair [0, c] exists, so the outline is parts 1 to c; e.g. c = 7 gives 1
            // to 7.
            for (int i = jointPointList[0].orderNumberList[0] + 1; i < jointPointList[0].orderNumberList[1] + 1; i++)
            {
                bodyPartOrderList.Add(i);
            }
        }
        
        DrawCollider();
    }

    /// <summary>
    /// The head's x/z and those of each listed part form a 2D polygon, which the Triangulator
    /// splits into triangles. An empty outline draws nothing.
    /// </summary>
    public void DrawCollider()
    {
        if (bodyPartOrderList.Count <= 0)
        {
            return;
        }

        // Cleared before targets are notified below, so the next Eat counts only eats added after
        // this point.
        totalEatScore = 0;
        bodyGainPoint = 0;
        eatScoreList.Clear();

        vertices2D = new Vector2[bodyPartOrderList.Count + 1];
        vertices2D[0] = new Vector2(thisTransform.position.x, thisTransform.position.z);

        for (int i = 1; i < vertices2D.Length; i++)
        {
            vertices2D[i] = new Vector2(bodyParts[bodyPartOrderList[i - 1]].thisTransform.position.x,
                bodyParts[bodyPartOrderList[i - 1]].thisTransform.position.z);
        }

        indices = tr.Triangulate(vertices2D);

        // The same triangles are laid at three heights around the head's world y: scale/4 below,
        // scale/4 above and scale/2 below. Head y 0.45 with scale 0.9 gives 0.225, 0.675 and 0.
        vertices = new Vector3[vertices2D.Length];

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = new Vector3(vertices2D[i].x, thisTransform.position.y - thisTransform.localScale.y / 4,
                vertices2D[i].y);
        }

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = thisTransform.position.y + thisTransform.localScale.y / 4;
        }

        mesh2.Clear();
        mesh2.vertices = vertices;
        mesh2.triangles = indices;
        mesh2.RecalculateNormals();
        mesh2.RecalculateBounds();
        
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = thisTransform.position.y - thisTransform.localScale.y / 2;
        }
        
        mesh3.Clear();
        mesh3.vertices = vertices;
        mesh3.triangles = indices;
        mesh3.RecalculateNormals();
        mesh3.RecalculateBounds();
        
        // The vertices are world positions. ResetValues, ResetValuesForRespawn and Respawn put the
        // collider object at the world origin, so this matrix adds no offset.
        combineInstance[0].mesh = mesh;
        combineInstance[0].transform = meshColliderFilter.transform.localToWorldMatrix;
        combineInstance[1].mesh = mesh2;
        combineInstance[1].transform = meshColliderFilter.transform.localToWorldMatrix;
        combineInstance[2].mesh = mesh3;
        combineInstance[2].transform = meshColliderFilter.transform.localToWorldMatrix;

        combineMesh.Clear();
        combineMesh.CombineMeshes(combineInstance);
        meshCollider.sharedMesh = combineMesh;
        meshColliderFilter.mesh = combineMesh;

        // Visible, uneaten targets of the level are told that a mesh was drawn. During the
        // tutorial, the tutorial lines save target transforms instead.
        if (SaveManager.Instance.state.isTutorialFinished)
        {
            for (int i = 0; i < tempLevel.targetArray.Length; i++)
            {
                if (!tempLevel.targetArray[i].isEaten && tempLevel.targetArray[i].meshRenderer.isVisible)
                {
                    tempLevel.targetArray[i].OnDrawMesh();
                }
            }
        }
        else
        {
            GameManager.Instance.tutorialLines.SaveTargetTransforms();
        }
        
        // EatCoroutine turns the collider component off, so non-ghost snakes re-enable it here;
        // the object itself is shown for every snake.
        meshCollider.gameObject.SetActive(true);

        if (!isGhost)
        {
            meshCollider.enabled = true;
        }
        
        DisableMeshCollider();
    }

    /// <summary>
    /// Restarts the fade: after a 0.5 s delay, _Alpha runs from 1 to 0 over meshFadeOutTime, then
    /// the collider object is deactivated. Killing the old tween keeps an earlier fade from hiding
    /// the new mesh.
    /// </summary>
    private void DisableMeshCollider()
    {
        if (meshTween != null)
        {
            meshTween.Kill();
        }

        meshColliderMaterial.SetFloat(alphaString, 1);
        meshTween = DOTween.To(x=>alpha = x,1,0, GameManager.Instance.gameConfig.meshFadeOutTime).SetDelay(0.5f).OnUpdate(()=> meshColliderMaterial.SetFloat(alphaString, alpha)).OnComplete(()=>meshCollider.gameObject.SetActive(false));
    }

    /// <summary>
    /// Adds one eaten object to the current batch. The score is eatScore times the level's
    /// scoreFactor, or the last level's factor once currentLevelCount passes 10. Mathf.RoundToInt
    /// rounds halves to even, so 3 * 1.5 = 4.5 gives 4. The Brain may change the score. Body gain
    /// uses the unscaled eatScore.
    /// </summary>
    public void AddEatScore(float eatScore, bool snakeKill = false, bool isExtraScore = false)
    {
        if (!snakeKill)
        {
            eatenObjectCount++;
        }

        int tempEatScore = Mathf.RoundToInt(eatScore * GameManager.Instance.GetCurrentLevel().scoreFactor);

        if (GameManager.Instance.currentLevelCount > 10)
        {
            tempEatScore = Mathf.RoundToInt(eatScore * GameManager.Instance.gameConfig.levels[GameManager.Instance.gameConfig.levels.Length - 1].scoreFactor);
        }

        if (isExtraScore)
        {
            tempEatScore = enemyBrain.CalculateNewEatScore(tempEatScore);
        }
        else if (enemyBrain != null && !enemyBrain.IsTargetOrSnakeVisible(null))
        {
            tempEatScore = enemyBrain.CalculateNewEatScore(tempEatScore);
        }

        totalEatScore += tempEatScore;
        eatScoreList.Add(tempEatScore);

        // Picks the ratio of the first point whose level is above currentLevel, or else the last
        // point. Points {5, 1} and {10, 0.5} at level 7 add eatScore * 0.5 * bodyGainRatioFactor.
        // An empty array adds nothing.
        for (int i = 0; i < tempLevel.bodyGainRatioPoints.Length; i++)
        {
            if (i == tempLevel.bodyGainRatioPoints.Length - 1)
            {
                bodyGainPoint += eatScore * tempLevel.bodyGainRatioPoints[i].ratio * GameManager.Instance.gameConfig.bodyGainRatioFactor;
                break;
            }

            if (currentLevel < tempLevel.bodyGainRatioPoints[i].level)
            {
                bodyGainPoint += eatScore * tempLevel.bodyGainRatioPoints[i].ratio * GameManager.Instance.gameConfig.bodyGainRatioFactor;
                break;
            }
        }

        // Extra scores are spent at once. Other eats share one EatCoroutine, so eats in the same
        // frame level up together.
        if (isExtraScore)
        {
            RandomEat(tempEatScore);
        }
        else if (eatCoroutine == null)
        {
            eatCoroutine = StartCoroutine(EatCoroutine());
        }
    }

    /// <summary>
    /// Waits a frame, so every eat of that frame is summed. Then it spends the integer part of
    /// bodyGainPoint as parts and keeps the fraction; 2.7 gives 2 parts and leaves 0.7. The
    /// collider component is turned off whether or not anything scored, and the handle is cleared
    /// for the next batch.
    /// </summary>
    private IEnumerator EatCoroutine()
    {
        yield return null;

        if (totalEatScore > 0)
        {
            Eat(totalEatScore, (int) bodyGainPoint);
            bodyGainPoint = bodyGainPoint - (int) bodyGainPoint;
        }

        meshCollider.enabled = false;
        eatCoroutine = null;
    }

    /// <summary>
    /// Spends one extra score immediately, rounding body parts the same way as EatCoroutine.
    /// </summary>
    private void RandomEat(int totalScore)
    {
        Eat(totalScore, (int) bodyGainPoint);
        bodyGainPoint = bodyGainPoint - (int) bodyGainPoint;
    }

    /// <summary>
    /// The score before this eat is kept in tempPlayerScore, which GainScoreAnim raises with each
    /// popup.
    /// </summary>
    private void Eat(int eatScore, int bodyPartCount)
    {
        tempPlayerScore = score;
        score += eatScore;
        LevelUp(bodyPartCount);
        UpdateScoreText();
        
        if (pController != null)
        {
            gainScoreCoroutine = StartCoroutine(GainScoreAnim());
        }
    }

    /// <summary>
    /// Shows one popup per eat, largest first and at most 20, spaced 0.2 - 0.125 * count / 20
    /// seconds apart: 0.175 s for 4 popups, 0.075 s for 20. The list is copied because DrawCollider
    /// can clear eatScoreList while this runs.
    /// </summary>
    private IEnumerator GainScoreAnim()
    {
        List<int> tempScoreList = new List<int>(eatScoreList);
        tempScoreList.Sort((a,b)=>
        {
            if(a == b) return 0;
            if(a > b) return -1;
            else return 1;
        });

        if (tempScoreList.Count > scoreListLimit)
        {
            tempScoreList.RemoveRange(scoreListLimit, tempScoreList.Count - scoreListLimit);
        }

        gainScoreSpawnTime = 0.2f - (0.125f) * ((float)tempScoreList.Count/scoreListLimit);
        // An int difference over a float difference: 130 / 95 ≈ 1.37 font points per score point.
        fontSizeRatio = (maxFontSize - minFontSize) / (maxGainScoreForScale - minGainScoreForScale);

        WaitForSeconds wfs = new WaitForSeconds(gainScoreSpawnTime);
        
        for (int i = 0; i < tempScoreList.Count; i++)
        {
            RectTransform tempGainScoreRectTransform = PoolManager.Instance
                .Spawn(GameManager.GainScoreTextPoolName, UIManager.Instance.gamePanel.gainScoreParent).GetComponent<RectTransform>();
            tempGainScoreRectTransform.localScale = Vector3.one;
            
            TextMeshProUGUI tempGainScoreText = tempGainScoreRectTransform.GetComponent<TextMeshProUGUI>();
            tempGainScoreText.text = $"+{tempScoreList[i]}";

            // Rescales to the first level's factor so font sizes compare across levels. Example:
            // 60 at factor 2, with a first-level factor of 1, becomes 30, giving font 70 + 1.37 *
            // 25 ≈ 104.
            int tempScore = (int) (tempScoreList[i] / tempLevel.scoreFactor * GameManager.Instance.gameConfig.levels[0].scoreFactor);
            
            if (tempScore <= minGainScoreForScale)
            {
                tempGainScoreText.fontSize = minFontSize;
            }
            else if (tempScore >= maxGainScoreForScale)
            {
                tempGainScoreText.fontSize = maxFontSize;
            }
            else
            {
                tempGainScoreText.fontSize = (int) (fontSizeRatio * (tempScore - minGainScoreForScale) + minFontSize);
            }

            tempGainScoreRectTransform.anchoredPosition = gainScoreFirstPos;
            tempGainScoreText.color = whiteTransparentColor;
            int tempFontSize = (int) tempGainScoreText.fontSize;

            GameManager.Instance.Vibrate(HapticTypes.LightImpact);
            tempPlayerScore += tempScoreList[i];
            
            // Each popup rises from y 150 to 250 for the smallest font, or up to 600 for the
            // largest. It fades in over 0.5 s, fades out over one second after a one-second delay,
            // then returns to the pool.
            DOTween.Sequence().Append(tempGainScoreRectTransform.DOAnchorPosY(
                        250 + (350f / (maxFontSize - minFontSize)) * (tempFontSize - minFontSize), 1f)).Join(tempGainScoreText.DOFade(1, 0.5f))
                .Join(tempGainScoreText.DOFade(0, 1).SetDelay(1)).OnComplete(() =>
                {
                    PoolManager.Instance.Despawn(GameManager.GainScoreTextPoolName,
                        tempGainScoreRectTransform.gameObject);
                });
            
            yield return wfs;
        }
    }

    /// <summary>
    /// Adds levelCount parts and raises currentLevel up to tempLevel.maxLevel; the excess becomes
    /// fake parts. Level 18 of 20 plus 5 gives level 20 with 2 normal and 3 fake parts; at maxLevel
    /// all 5 are fake. It then boosts by the batch's eat count, rescales head and parts, appends
    /// new parts after the last order, and updates zoom and gap time.
    /// </summary>
    public void LevelUp(int levelCount)
    {
        if (tempLevel.maxLevel > currentLevel)
        {
            if (tempLevel.maxLevel - currentLevel >= levelCount)
            {
                fakeBodyPartCount = 0;
                currentLevel += levelCount;
            }
            else
            {
                fakeBodyPartCount = levelCount - (tempLevel.maxLevel - currentLevel);
                currentLevel += levelCount - fakeBodyPartCount;
            }
        }
        else
        {
            fakeBodyPartCount = levelCount;
        }
        
        Boost(eatScoreList.Count);
        SetScale();

        for (int i = 0; i < bodyParts.Count; i++)
        {
            bodyParts[i].SetScale();
        }

        CreateNewBodyParts(bodyParts.Count, levelCount - fakeBodyPartCount, fakeBodyPartCount);

        if (pController != null)
        {
            GameManager.Instance.cameraController.ChangeZoom(currentLevel);
        }
        
        SetGapOverTime();
    }

    /// <summary>
    /// snakeBodyGap * firstSpeed / movementSpeed * scale; e.g. 0.1 * 10 / 8 * 1.2 = 0.15 s between
    /// target updates.
    /// </summary>
    private void SetGapOverTime()
    {
        gapOverTime = tempLevel.snakeBodyGap;

        gapOverTime *= (tempLevel.firstSpeed / movementSpeed);

        gapOverTime *= thisTransform.localScale.x;
    }

    /// <summary>
    /// Acts only in TIME_OUT: speed drops to zero and the controller or brain is stopped.
    /// </summary>
    public void OnGameStopped()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.TIME_OUT)
        {
            movementSpeed = 0;
            
            if (pController != null)
            {
                pController.OnGameStopped();
            }
            else
            {
                enemyBrain.OnGameStopped();
            }
        }
    }

    /// <summary>
    /// Stores the score as both last and best score. The eaten count is stored only when levelIndex
    /// is within the configured levels.
    /// </summary>
    public void SavePlayerValues(int levelIndex)
    {
        SaveManager.Instance.SetLastScore(score);
        SaveManager.Instance.SetBestScore(score);

        if (levelIndex < GameManager.Instance.gameConfig.levels.Length)
        {
            SaveManager.Instance.SetBestEatenObjectCountInLevel(eatenObjectCount, levelIndex);
        }
    }
    
    /// <summary>
    /// Only on a living snake: shows the gold, silver or bronze crown for placements 1, 2 or 3, and
    /// none for any other value. A crown is toggled only when its state differs.
    /// </summary>
    public void ActivateCrown(int placement)
    {
        if (!isDead)
        {
            if (placement == 1)
            {
                if (!goldCrown.activeSelf)
                {
                    goldCrown.SetActive(true);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }
            else if (placement == 2)
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (!silverCrown.activeSelf)
                {
                    silverCrown.SetActive(true);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }
            else if (placement == 3)
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (!bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(true);
                }
            }
            else
            {
                if (goldCrown.activeSelf)
                {
                    goldCrown.SetActive(false);
                }

                if (silverCrown.activeSelf)
                {
                    silverCrown.SetActive(false);
                }

                if (bronzeCrown.activeSelf)
                {
                    bronzeCrown.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides every crown, also on a dead snake.
    /// </summary>
    public void DisableCrown()
    {
        if (goldCrown.activeSelf)
        {
            goldCrown.SetActive(false);
        }

        if (silverCrown.activeSelf)
        {
            silverCrown.SetActive(false);
        }

        if (bronzeCrown.activeSelf)
        {
            bronzeCrown.SetActive(false);
        }
    }
}
