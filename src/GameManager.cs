/*
 * Runs the match loop of a multi-level snake game as a single scene-wide instance. Awake
 * precomputes per-level data, and StartGame spawns the player and AI snakes from pools, assigns
 * each AI its difficulty factors and places everyone on spawn points. Update counts down the round
 * while PrintScores ranks snakes every frame into listedIds, whose last entry is the lowest-ranked
 * snake and decides who is eliminated when time runs out. The next round is chosen by NextLevel,
 * Revive or GameOver, and these are reached either directly or through interstitial and
 * rewarded-ad callbacks. Shared progress lives in gameState, currentlevelId (an index into
 * gameConfig.levels) and currentLevelCount (a 1-based round counter, where values above the level
 * count mean head-to-head rounds).
 */
using DalraVo.TransportLayer;
using DG.Tweening;
using Facebook.Unity;
using MoreMountains.NiceVibrations;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Claimed in Awake by the first GameManager to wake; any later one removes its own component
    /// and skips setup.
    /// </summary>
    public static GameManager Instance;

    public LayerMask snakeLayer;
    public LayerMask snakeBodyLayer;
    public LayerMask targetLayer;
    public Camera gameCamera;
    public RectTransform canvasRectTransform;

    /// <summary>
    /// Holds one pooled arrow indicator per AI snake spawned by StartGame. The entries stay across
    /// levels and go back to the pool only in GameOver.
    /// </summary>
    [HideInInspector]
    public List<SnakeArrowIndicator> snakeArrowIndicatorList = new List<SnakeArrowIndicator>();
    /// <summary>
    /// Holds the leaderboard items of the AI snakes and the player. StartGame moves them to the
    /// idle leaderboard each round, and GameOver despawns them and clears the list.
    /// </summary>
    [HideInInspector]
    public List<InGameLeaderboardItem> leaderboardItemList = new List<InGameLeaderboardItem>();

    [Header("Configs")]
    public GameConfigs gameConfig;

    [Space]
    public Snake player;

    [HideInInspector]
    public PlayerController playerController;


    /// <summary>
    /// Seconds left in the current round. StartGameTimer sets it, and Update counts it down only
    /// while gameState is GAME. Reaching zero ends the round.
    /// </summary>
    [HideInInspector]
    public float roundTimer;
    /// <summary>
    /// Countdown of the pre-round delay run by StartGameTimer, starting from
    /// gameConfig.respawnCooldown.
    /// </summary>
    [HideInInspector]
    public float respawnTimer;

    private GameObject tempObject;
    /// <summary>
    /// Next id to hand out to a spawned snake. The player always gets 0, classic AIs get 1 to
    /// spawnHumanCount, and a head-to-head opponent gets 1.
    /// </summary>
    private int nextId;
    /// <summary>
    /// The player's 1-based position in the ranking, written by PrintScores whenever the player's
    /// id lands at a sorted index.
    /// </summary>
    private int playerRank;
    /// <summary>
    /// Index into gameConfig.levels for the round being played. NextLevel and Revive increment it,
    /// and head-to-head starts replace it with a random index.
    /// </summary>
    private int currentlevelId;

    /// <summary>
    /// Sized to spawnHumanCount in Awake. A classic start fills it, position for position, from
    /// each AI brain's failLevelId.
    /// </summary>
    public int[] failLevelIds;
    public CameraController cameraController;

    /// <summary>
    /// Indexed by skin id. Update reads leaderboardFrontColor through a snake's snakePropertyIndex,
    /// and StartGame picks AI skins from this range.
    /// </summary>
    public SnakeProperties[] snakeProperties;


    [HideInInspector]
    public List<Snake> snakeList;

    /// <summary>
    /// Keys passed to PoolManager.Spawn and Despawn to select an object pool.
    /// </summary>
    public static readonly string BodyPartPoolName = "BodyPart";
    public static readonly string SnakePoolName = "Snake";
    public static readonly string GainScoreTextPoolName = "GainScoreText";
    public static readonly string SnakeArrowIndicatorPoolName = "SnakeArrowIndicator";
    public static readonly string JoinedTextPoolName = "JoinedText";
    public static readonly string InGameLeaderboardItemPoolName = "InGameLeaderboardItem";
    public static readonly string LevelCompletedLeaderboardItemPoolName = "LevelCompletedLeaderboardItem";
    public static readonly string TargetParticlePoolName = "TargetParticle";

    /// <summary>
    /// Copied from playerRank at the moment the round timer reaches zero.
    /// </summary>
    [HideInInspector] public int playerPlacement;
    [HideInInspector] public int revivedAICount;
    [HideInInspector] public int lastEarnedBadgeIndex;
    /// <summary>
    /// Round counter that a classic start sets to 1 and that NextLevel and Revive increment. Once
    /// it exceeds gameConfig.levels.Length, rounds are head-to-head, use versusModeRoundTime and
    /// add to the win streak.
    /// </summary>
    [HideInInspector] public int currentLevelCount;
    /// <summary>
    /// Reset at a classic start and incremented by PrepareNextLevel for each finished head-to-head
    /// round.
    /// </summary>
    [HideInInspector] public int tempWinStreak;
    /// <summary>
    /// Persisted under "PlayCount" and incremented on each classic or post-tutorial start. Reaching
    /// 2 makes the notification permission eligible.
    /// </summary>
    [HideInInspector] public int playCount;
    /// <summary>
    /// Read by head-to-head starts to set the new opponent's score below the player's.
    /// </summary>
    [HideInInspector] public int lastScoreDifference;

    [HideInInspector] public bool canShowClaimReward;
    [HideInInspector] public bool canShowEarnedBadge;
    [HideInInspector] public bool isRated;

    /// <summary>
    /// Nickname lines appended in Start from the "nickNames" text resource.
    /// </summary>
    [HideInInspector] public List<string> pNames;

    public WaitForSeconds pieceSlideWFS;
    public WaitForSeconds reflectCooldownWFS;

    /// <summary>
    /// GAME is the only state in which the round timer runs. PAUSED covers setup and the pre-round
    /// countdown, and TIME_OUT is set by StopGame.
    /// </summary>
    public enum GameState
    {
        MENU, TUTORIAL, GAME, TIME_OUT, PAUSED
    }
    public GameState gameState;

    /// <summary>
    /// HEAD_TO_HEAD picks a random level and spawns one opponent. CLASSIC and FROM_TUTORIAL rebuild
    /// the whole field, while FOR_NEXT_LEVEL and FOR_REVIVE reuse the surviving snakes.
    /// </summary>
    public enum StartGameType
    {
        CLASSIC, FROM_TUTORIAL, FOR_NEXT_LEVEL, FOR_REVIVE, HEAD_TO_HEAD
    }

    //Shaders
    public Shader transparentShader;

    public TutorialLines tutorialLines;
    public Transform firstSpawnTransform;

    /// <summary>
    /// backButtonTimer runs from 0 up to backButtonCooldown after the first Escape press. While it
    /// is below the cooldown and backButtonPressed is set, a second press quits.
    /// </summary>
    private float backButtonTimer;
    private float tempTimer;
    private bool backButtonPressed;

    /// <summary>
    /// Persisted as 0 or 1 under "IsNotificationPermissionShown", so the permission step happens
    /// once.
    /// </summary>
    private bool isNotificationPermissionShown;
    /// <summary>
    /// Once set during a head-to-head start, each later opponent gets the player's score plus a
    /// random offset, until the next classic start clears it.
    /// </summary>
    private bool randomScoreDiffEnabled;

    public string closeToastText;
    public float backButtonCooldown;
    /// <summary>
    /// One entry per level, sized in Awake and filled at each classic start. Neighbouring levels
    /// never share a value.
    /// </summary>
    public BetterAISetting[] betterAISettingsOfLevels;

    [System.Serializable]
    public class GameConfigs
    {
        /// <summary>
        /// A 1-based level number. StartGame subtracts 1 to get the array index when no level id is
        /// passed.
        /// </summary>
        [Range(1, 10)]
        public int startLevelId;

        public Level[] levels;
        public Level tutorialLevel;

        public float cameraLerpFactor;
        public float rotationSpeedFactorMin;
        public float rotationSpeedFactorMax;
        public float meshFadeOutTime;
        public float respawnCooldown;
        public float bodyGainRatioFactor;
        public float multipleTargetsCountFactor;
        public float multipleTargetingAreaFactor;
        public float multipleTargetingStartTime;
        public float maxJoystickSize;

        public int spawnHumanCount;
        public string[] tipTextArray;

        /// <summary>
        /// Round length in seconds used instead of the level's roundTime once currentLevelCount
        /// exceeds the number of levels.
        /// </summary>
        public float versusModeRoundTime = 50;

        public float betterAIMinFactor = 1.8f;
        public float betterAIMaxFactor = 2.2f;
        public float winnerAIMinFactor = 1.25f;
        public float winnerAIMaxFactor = 1.75f;
        public float loserAIMinFactor = 0.6f;
        public float loserAIMaxFactor = 0.9f;

        public float AIRandomScoreMinFactor = 0.5f;
        public float AIRandomScoreMaxFactor = 1f;
        public float AIRandomScoreIntervalMinFactor = 0.1f;
        public float AIRandomScoreIntervalMaxFactor = 0.3f;
        public float AIReviveScoreRate = 0.3f;

        public float AIReviveChance = 0.6f;
        public float loserAIRandomScoreFactor = 0.75f;

        /// <summary>
        /// These pairs are the two ends of the range that head-to-head opponents draw their
        /// betterAIScoreFactor from. StartGame moves both ends toward their Max values over
        /// totalVersusLevelToReachMaxAI rounds, starting at round versusAIIncreaseStartLevel.
        /// </summary>
        public float versusAILowLimitMin = 1.6f;
        public float versusAILowLimitMax = 1.85f;
        public float versusAIHighLimitMin = 2.1f;
        public float versusAIHighLimitMax = 2.6f;
        public int totalVersusLevelToReachMaxAI = 15;
        public int versusAIIncreaseStartLevel = 20;
        public int maxRevivedAICount = 2;

        public float snakeEatAccelerationFactor = 1.6f;
        public float snakeMinEatSpeedTime = 0.5f;
        public float snakeMaxEatSpeedTime = 2.5f;
        public float snakeAccelerationTime = 0.05f;
        public int maxEatenObjectCountForAcceleration = 5;

        public List<BadgeQuest> badgeQuestList;
        /// <summary>
        /// Supplies one ratio per gain point, so it sets how many BodyGainRatioPoint entries
        /// InitializeLevels builds for every level.
        /// </summary>
        public float[] bodyGainRatioArray;

        [HideInInspector] public readonly int ConfigVersion = 1;
    }
    [System.Serializable]
    public class SnakeProperties
    {
        public Material snakeMaterial;
        public Material meshColliderMaterial;
        public Material targetEatMaterial;

        public Color leaderboardFrontColor;
        public Color leaderboardBottomColor;

        public Color explosionLightParticle;
        public Color explosionDarkParticle;
    }
    /// <summary>
    /// A level threshold paired with a body gain ratio. It isn't serialized; InitializeLevels
    /// builds these at Awake.
    /// </summary>
    public class BodyGainRatioPoint
    {
        public int level;
        public float ratio;
    }

    /// <summary>
    /// Holds designer-set tuning plus scene references for one playable level. The HideInInspector
    /// fields are derived or collected by InitializeLevels.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public string levelName;
        public float firstSpeed;
        public float lastSpeed;
        public float cameraMenuZoom;
        public float minZoom;
        public float maxZoom;
        public float levelUpZoom;
        public float snakeBodyGap;
        public float firstScale;
        public float lastScale;
        public float scoreFactor;
        public float targetParticleFactor;
        public float limitScoreForLoserAI;

        /// <summary>
        /// Round length in whole seconds, read by StartGameTimer for non-head-to-head rounds.
        /// </summary>
        public int roundTime;
        /// <summary>
        /// startLevel and maxLevel bound the range of snake levels that the speed, zoom, scale and
        /// gain-point derivations span.
        /// </summary>
        public int startLevel;
        public int maxLevel;

        /// <summary>
        /// Derived in InitializeLevels as per-level steps between the first and last speed, the
        /// zoom range and the first and last scale.
        /// </summary>
        [HideInInspector] public float movementSpeedDifference;
        [HideInInspector] public float cameraOffsetFactorIncrease;
        [HideInInspector] public float snakeBodyScaleDifference;

        /// <summary>
        /// targetEatScoreMean is totalTargetEatScore divided by the number of targets found under
        /// levelParent.
        /// </summary>
        [HideInInspector] public float targetEatScoreMean;
        [HideInInspector] public float totalTargetEatScore;

        public GameObject levelParent;
        public GameObject levelStaticObjectsParent;
        public Transform spawnPointParent;
        public Transform cameraMenuPositionParent;
        /// <summary>
        /// Filled from spawnPointParent's children in sibling order. SetRandomPositionAndRotation
        /// and the first-play spawn both index into this order.
        /// </summary>
        [HideInInspector] public Transform[] spawnPoints;
        [HideInInspector] public Transform[] cameraMenuPositions;
        public Target[] targetArray;
        /// <summary>
        /// Disabled for every level at Awake. StartGame enables them only for the level being
        /// played, and ClearCurrentLevel disables them again.
        /// </summary>
        [HideInInspector] public Collider[] staticObjectsColliderArray;
        public BodyGainRatioPoint[] bodyGainRatioPoints;
        public GameObject[] hiddenObjectArray;
        /// <summary>
        /// Enabled by StartGame and GameOver, and disabled for the current level once
        /// StartGameTimer's countdown ends.
        /// </summary>
        [HideInInspector] public List<MeshRenderer> hiddenMeshRendererList;
        [HideInInspector] public TargetIcon[] targetIconArray;
    }

    [System.Serializable]
    public class BadgeQuest
    {
        public string badgeName;
        public Sprite badgeSprite;
    }
    /// <summary>
    /// StartGame casts a random 0 to 2 into this enum, so the order of the values matters.
    /// </summary>
    public enum BetterAISetting
    {
        NONE, SINGLE, DOUBLE
    }
   

    /// <summary>
    /// The level being played. GetRandomCameraMenuPos also overwrites it when it picks a menu
    /// backdrop.
    /// </summary>
    private Level currentLevel;
    private Snake tempSnake;
    /// <summary>
    /// Output fields of SetRandomPositionAndRotation, read right after each call.
    /// </summary>
    private Vector3 spawnPosition;
    private Quaternion spawnRotation;

    private SnakeArrowIndicator tempSnakeArrowIndicator;
    private InGameLeaderboardItem tempLeaderboardItem;

    /// <summary>
    /// listedIds, listedScores and listedNames are parallel lists rebuilt by PrintScores and sorted
    /// by descending score. Index 0 is the leader and the last index is the snake that gets
    /// eliminated.
    /// </summary>
    [HideInInspector]
    public List<int> listedIds = new List<int>();
    [HideInInspector]
    public List<int> listedScores = new List<int>();
    [HideInInspector]
    public List<string> listedNames = new List<string>();
    [HideInInspector]
    public List<string> scoreStringList = new List<string>();

    /// <summary>
    /// Scratch variables for the selection sort in PrintScores.
    /// </summary>
    int max;
    int maxIndex;
    int tempScore;
    int tempId;
    string tempName;

    /// <summary>
    /// JNI handles that ShowToast reassigns on every call.
    /// </summary>
    private AndroidJavaObject currentActivity;
    private AndroidJavaObject context;
    private AndroidJavaObject javaString;
    private AndroidJavaObject toast;

    private AndroidJavaClass UnityPlayer;
    private AndroidJavaClass Toast;

    /// <summary>
    /// Subscribed in Awake for the object's lifetime. It queues AdUtility's rewarded-ad handling on
    /// the main-thread dispatcher so it runs on Unity's main thread rather than on the thread that
    /// raised the ad event.
    /// </summary>
    private void HandleRewardedAdShowCall(string unitId, string from, AdResult result)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            AdUtility.HandleRewardedAdShow(unitId, from, result);
        });
    }

    /// <summary>
    /// Subscribed only while the component is enabled. It queues OnRewardedVideoShowEvent_Handler
    /// on the main-thread dispatcher, because that handler touches UI and scene objects.
    /// </summary>
    private void AdManager_OnRewardedAdResultCall(string unitId, string from, AdResult result)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            OnRewardedVideoShowEvent_Handler(unitId, from, result);
        });
    }

    /// <summary>
    /// Configures frame pacing, haptics and ad events, then precomputes level data.
    /// InitializeLevels must run here, before Start reads cameraMenuPositions and before StartGame
    /// uses spawn points and targets.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy(this) removes only this component. The return skips all setup so the
            // existing Instance keeps its event subscriptions alone.
            Destroy(this);
            return;
        }
        // Unity ignores targetFrameRate while vSyncCount is nonzero, so vSync is turned off first
        // to make the 60 fps cap apply.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        // Preallocates room for 500 tweeners and 312 sequences, so DOTween doesn't have to grow
        // its pools during play.
        DOTween.SetTweensCapacity(500, 312);
        MMVibrationManager.iOSInitializeHaptics();
        playerController = player.GetComponent<PlayerController>();
        // Reading "PlayCount" here lets Start and CheckAndInitializeNotification compare it
        // against 2.
        failLevelIds = new int[gameConfig.spawnHumanCount];
        betterAISettingsOfLevels = new BetterAISetting[gameConfig.levels.Length];
        playCount = PlayerPrefs.GetInt("PlayCount", 0);
        isNotificationPermissionShown = PlayerPrefs.GetInt("IsNotificationPermissionShown", 0) == 0 ? false : true;

        // Interstitial results go both to this class, which decides whether to advance a level,
        // and to AdUtility's handler.
        TransportLayer.AdManager.OnInterstitialShowEvent += OnInterstitialShowEvent_Handler;
        TransportLayer.AdManager.OnInterstitialShowEvent += AdUtility.HandleInterstitialAdShow;
        TransportLayer.AdManager.OnRewardedVideoShowEvent += HandleRewardedAdShowCall;

        // Each level's spawn points, targets, colliders, hidden renderers and icons are cached
        // once here and reused for every round.
        InitializeLevels();
    }

    /// <summary>
    /// For each level, collects child transforms and components under its parent objects, then
    /// derives per-level step sizes and gain points from the designer values. The tutorial level
    /// gets only the derivations. This must run once, because totalTargetEatScore is accumulated
    /// with += and would double on a second call.
    /// </summary>
    private void InitializeLevels()
    {
        for (int i = 0; i < gameConfig.levels.Length; i++)
        {
            // Spawn points keep the children's sibling order, which SetRandomPositionAndRotation
            // and firstSpawnTransform.GetSiblingIndex rely on.
            gameConfig.levels[i].spawnPoints = new Transform[gameConfig.levels[i].spawnPointParent.childCount];
            for (int j = 0; j < gameConfig.levels[i].spawnPoints.Length; j++)
            {
                gameConfig.levels[i].spawnPoints[j] = gameConfig.levels[i].spawnPointParent.GetChild(j);
            }

            gameConfig.levels[i].cameraMenuPositions = new Transform[gameConfig.levels[i].cameraMenuPositionParent.childCount];
            for (int j = 0; j < gameConfig.levels[i].cameraMenuPositions.Length; j++)
            {
                gameConfig.levels[i].cameraMenuPositions[j] = gameConfig.levels[i].cameraMenuPositionParent.GetChild(j);
            }

            // Gathers every Target under levelParent, including inactive objects only if
            // GetComponentsInChildren is asked to, which it is not here.
            gameConfig.levels[i].targetArray = gameConfig.levels[i].levelParent.GetComponentsInChildren<Target>();

            //Target eat score mean
            for (int j = 0; j < gameConfig.levels[i].targetArray.Length; j++)
            {
                gameConfig.levels[i].totalTargetEatScore += gameConfig.levels[i].targetArray[j].eatScore;
            }
            // Example: targets worth 10, 20 and 30 give a total of 60 and a mean of 20. A level
            // with no targets divides by zero, which in float arithmetic gives NaN rather than an
            // exception.
            gameConfig.levels[i].targetEatScoreMean = gameConfig.levels[i].totalTargetEatScore / gameConfig.levels[i].targetArray.Length;


            // Per-snake-level speed step. Example: firstSpeed 10, lastSpeed 5 and maxLevel 6 give
            // (10 − 5) / 5 = 1 per level.
            gameConfig.levels[i].movementSpeedDifference = (gameConfig.levels[i].firstSpeed - gameConfig.levels[i].lastSpeed) / (gameConfig.levels[i].maxLevel - 1);
            // Zoom step per snake level. Example: maxZoom 20, minZoom 10, startLevel 1 and
            // maxLevel 6 give 10 / 5 = 2.
            gameConfig.levels[i].cameraOffsetFactorIncrease = (gameConfig.levels[i].maxZoom - gameConfig.levels[i].minZoom) / (gameConfig.levels[i].maxLevel - gameConfig.levels[i].startLevel);
            gameConfig.levels[i].snakeBodyScaleDifference = (gameConfig.levels[i].firstScale - gameConfig.levels[i].lastScale) / (gameConfig.levels[i].maxLevel - 1);

            // Spreads the gain ratios across snake levels in even integer steps starting one step
            // above startLevel, and pins the last point to maxLevel. Example: startLevel 1,
            // maxLevel 11 and four ratios give a step of 10 / 3 = 3, so the points fall at levels
            // 4, 7, 10 and 11.
            gameConfig.levels[i].bodyGainRatioPoints = new BodyGainRatioPoint[gameConfig.bodyGainRatioArray.Length];
            for (int j = 0; j < gameConfig.levels[i].bodyGainRatioPoints.Length; j++)
            {
                gameConfig.levels[i].bodyGainRatioPoints[j] = new BodyGainRatioPoint();
                if (j == gameConfig.levels[i].bodyGainRatioPoints.Length - 1)
                {
                    gameConfig.levels[i].bodyGainRatioPoints[j].level = gameConfig.levels[i].maxLevel;
                }
                else
                {
                    gameConfig.levels[i].bodyGainRatioPoints[j].level = gameConfig.levels[i].startLevel + ((gameConfig.levels[i].maxLevel - gameConfig.levels[i].startLevel) / (gameConfig.levels[i].bodyGainRatioPoints.Length - 1)) * (j + 1);
                }

                gameConfig.levels[i].bodyGainRatioPoints[j].ratio = gameConfig.bodyGainRatioArray[j];
            }

            // Disabling every static collider here means only the level that StartGame enables
            // takes part in physics.
            gameConfig.levels[i].staticObjectsColliderArray = gameConfig.levels[i].levelStaticObjectsParent.GetComponentsInChildren<Collider>();
            for (int j = 0; j < gameConfig.levels[i].staticObjectsColliderArray.Length; j++)
            {
                gameConfig.levels[i].staticObjectsColliderArray[j].enabled = false;
            }

            // Collects the renderers on each hidden object and on its children so the whole group
            // can be toggled as one list.
            for (int j = 0; j < gameConfig.levels[i].hiddenObjectArray.Length; j++)
            {
                gameConfig.levels[i].hiddenMeshRendererList.AddRange(gameConfig.levels[i].hiddenObjectArray[j].GetComponents<MeshRenderer>());
                gameConfig.levels[i].hiddenMeshRendererList.AddRange(gameConfig.levels[i].hiddenObjectArray[j].GetComponentsInChildren<MeshRenderer>());
            }

            gameConfig.levels[i].targetIconArray = gameConfig.levels[i].levelParent.GetComponentsInChildren<TargetIcon>();
        }

        //tutorial level
        gameConfig.tutorialLevel.movementSpeedDifference = (gameConfig.tutorialLevel.firstSpeed - gameConfig.tutorialLevel.lastSpeed) / (gameConfig.tutorialLevel.maxLevel - 1);
        // The tutorial level gets the same speed, zoom, scale and gain-point derivations as the
        // levels above, but no spawn points, targets, colliders, hidden renderers or icons are
        // collected for it.
        gameConfig.tutorialLevel.cameraOffsetFactorIncrease = (gameConfig.tutorialLevel.maxZoom - gameConfig.tutorialLevel.minZoom) / (gameConfig.tutorialLevel.maxLevel - gameConfig.tutorialLevel.startLevel);
        gameConfig.tutorialLevel.snakeBodyScaleDifference = (gameConfig.tutorialLevel.firstScale - gameConfig.tutorialLevel.lastScale) / (gameConfig.tutorialLevel.maxLevel - 1);

        gameConfig.tutorialLevel.bodyGainRatioPoints = new BodyGainRatioPoint[gameConfig.bodyGainRatioArray.Length];
        for (int j = 0; j < gameConfig.tutorialLevel.bodyGainRatioPoints.Length; j++)
        {
            gameConfig.tutorialLevel.bodyGainRatioPoints[j] = new BodyGainRatioPoint();
            if (j == gameConfig.tutorialLevel.bodyGainRatioPoints.Length - 1)
            {
                gameConfig.tutorialLevel.bodyGainRatioPoints[j].level = gameConfig.tutorialLevel.maxLevel;
            }
            else
            {
                gameConfig.tutorialLevel.bodyGainRatioPoints[j].level = gameConfig.tutorialLevel.startLevel + ((gameConfig.tutorialLevel.maxLevel - gameConfig.tutorialLevel.startLevel) / (gameConfig.tutorialLevel.bodyGainRatioPoints.Length - 1)) * (j + 1);
            }

            gameConfig.tutorialLevel.bodyGainRatioPoints[j].ratio = gameConfig.bodyGainRatioArray[j];
        }
    }

    /// <summary>
    /// Returns the tutorial level until SaveManager records the tutorial as finished. After that it
    /// returns the level at currentlevelId.
    /// </summary>
    public Level GetCurrentLevel()
    {
        if(!SaveManager.Instance.state.isTutorialFinished)
        {
            return gameConfig.tutorialLevel;
        }

        return gameConfig.levels[currentlevelId];
    }

    public int GetCurrentLevelId()
    {
        return currentlevelId;
    }

    /// <summary>
    /// Paired with OnDisable, so the rewarded-result handler fires only while this component is
    /// enabled.
    /// </summary>
    public void OnEnable()
    {
        TransportLayer.AdManager.OnRewardedVideoShowEvent += AdManager_OnRewardedAdResultCall;
    }

    public void OnDisable()
    {
        TransportLayer.AdManager.OnRewardedVideoShowEvent -= AdManager_OnRewardedAdResultCall;
    }

    /// <summary>
    /// Runs the notification permission step once, after at least two plays, and persists the flag
    /// so it isn't repeated on later launches.
    /// </summary>
    private void CheckAndInitializeNotification()
    {
        if (!isNotificationPermissionShown && playCount >= 2)
        {
            TransportLayer.Instance.InitializeNotificationManager();
            isNotificationPermissionShown = true;
            PlayerPrefs.SetInt("IsNotificationPermissionShown", 1);
        }
    }

    /// <summary>
    /// Loads nicknames, places the menu camera over a random level, requests ads and opens the main
    /// panel, or the first-run panel if the tutorial hasn't been finished.
    /// </summary>
    void Start()
    {
        // On launch, a player who qualifies but hasn't had the flag set gets the notification
        // manager initialized. Unlike CheckAndInitializeNotification, this path doesn't persist
        // the flag.
        if (playCount >= 2 && !isNotificationPermissionShown)
        {
            TransportLayer.Instance.InitializeNotificationManager();
        }

        // Requests the first configured banner unit at bottom center and preloads the first
        // rewarded unit, so a revive or badge ad can be ready before the first round ends.
        TransportLayer.AdManager.CreateBanner(TransportLayer.MoPubAdManagerConfig.BannerAdUnits[0].id, AdPosition.BottomCenter, BannerType.Size320x50);

        TransportLayer.AdManager.RequestRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id);

        TextAsset tempNickNames = Resources.Load<TextAsset>("nickNames");
        // Splits on any of the three line-ending styles and drops blank lines, so the file works
        // whatever line endings it was saved with.
        string[] linesNick = tempNickNames.text.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < linesNick.Length; i++)
        {
            pNames.Add(linesNick[i]);
        }

        // Random.Range with integer arguments excludes the maximum, so this picks a valid level
        // index. GetRandomCameraMenuPos also sets currentLevel to that level.
        int level = UnityEngine.Random.Range(0, gameConfig.levels.Length);
        player.transform.position = GetRandomCameraMenuPos(level);
        cameraController.ResetZoom(level);

        isRated = PlayerPrefs.GetInt("GameRated", 0) == 0 ? false : true;

        gameState = GameState.MENU;
        if (SaveManager.Instance.state.isTutorialFinished)
        {
            UIManager.Instance.ShowPanel(Panel.Type.Main);
            TransportLayer.AdManager.CreateBanner(TransportLayer.MoPubAdManagerConfig.BannerAdUnits[0].id, AdPosition.BottomCenter, BannerType.Size320x50);
        }
        else
        {
            UIManager.Instance.ShowPanel(Panel.Type.First);
        }

        // Starting the timer at the cooldown means no Escape press is pending at launch.
        backButtonTimer = backButtonCooldown;
    }

    /// <summary>
    /// Interstitials are shown from GameOver, over the main panel, and from
    /// CloseTimeOutPanelForNextLevel, over the time-out panel. The top panel tells which flow to
    /// continue, whatever the ad result.
    /// </summary>
    private void OnInterstitialShowEvent_Handler(string adUnitId, AdResult adResult)
    {
        UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();

        if (UIManager.Instance.GetTopPanelOrPopupType() == Panel.Type.TimeOut)
        {
            NextLevel();
        }
        else
        {
            CheckAndInitializeNotification();
        }
    }

    void Update()
    {
        // Ranking runs in PAUSED too, so listedIds is current when StartGame, PrepareNextLevel or
        // StopGame read its last entry.
        if (gameState == GameState.GAME || gameState == GameState.PAUSED)
        {
            PrintScores();
        }

        if (gameState == GameState.GAME && roundTimer > 0)
        {
            roundTimer -= Time.deltaTime;
            if (roundTimer <= 0)
            {
                roundTimer = 0;

                // When time runs out, the player's placement and best level are saved before the
                // round is resolved.
                playerPlacement = playerRank;
                SaveManager.Instance.SetBestLevel(currentLevelCount);
                player.SavePlayerValues(currentLevelCount - 1);

                // The snake at the end of listedIds is the one eliminated. Example: a ranking of
                // AI 2, player, AI 1 ends with AI 1, so the player advances through
                // PrepareNextLevel. If the player is last, StopGame ends the run.
                if (player.id != listedIds[listedIds.Count - 1])
                {
                    player.isSkippedLevel = true;
                    PrepareNextLevel();
                }
                else
                {
                    player.isSkippedLevel = false;
                    StopGame();
                }

                Vibrate();
            }

            // Every half second, the timer label shows the name and color of the snake currently
            // in last place. StartGameTimer sets this countdown to 5.5, so the first refresh comes
            // 5.5 seconds into play.
            tempTimer -= Time.deltaTime;
            if (tempTimer <= 0)
            {
                tempTimer = 0.5f;

                // Falls back to the player when no snake in snakeList has the last-ranked id.
                tempSnake = snakeList.Find(x => x.id == listedIds[listedIds.Count - 1]);
                if (tempSnake == null)
                {
                    tempSnake = player;
                }

                UIManager.Instance.gamePanel.SetTimerNameTextAndColor(tempSnake.snakeName, snakeProperties[tempSnake.snakePropertyIndex].leaderboardFrontColor, tempSnake.id);
            }
            UIManager.Instance.gamePanel.SetTimerText(roundTimer);
        }

        // The first Escape press shows a toast and opens a window of backButtonCooldown seconds. A
        // second press inside that window quits.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (backButtonPressed)
            {
                Application.Quit();
            }
            else
            {
                backButtonPressed = true;
                backButtonTimer = 0;
                ShowToast(closeToastText);
            }
        }

        // When the window expires, the pending press is cleared, so the next Escape shows the
        // toast again instead of quitting.
        if (backButtonTimer < backButtonCooldown)
        {
            backButtonTimer += Time.deltaTime;
            if (backButtonTimer >= backButtonCooldown)
            {
                backButtonTimer = backButtonCooldown;
                backButtonPressed = false;
            }
        }
    }

    private void SendSocialPlatformEvents()
    {
    }

    #region Game State Methods
    /// <summary>
    /// Stores the name under "PlayerName", which StartGame reads on every start.
    /// </summary>
    public void SavePlayerName(string name)
    {
        player.SetName(name);

        PlayerPrefs.SetString("PlayerName", name);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Uses the TUTORIAL state, in which Update's round timer doesn't run but PauseGame still
    /// works. The player's name, score and badge are hidden for the tutorial.
    /// </summary>
    public void StartTutorial()
    {
        gameState = GameState.TUTORIAL;

        player.SetSnakeSkin(SaveManager.Instance.state.defaultSkinColorId);

        player.transform.parent.position = tutorialLines.spawnPoint.position;
        player.transform.parent.gameObject.SetActive(true);
        player.nameText.gameObject.SetActive(false);
        player.scoreText.gameObject.SetActive(false);
        player.badgeSpriteRenderer.gameObject.SetActive(false);


        tutorialLines.CustomStart();
        tutorialLines.transform.parent.gameObject.SetActive(true);

        UIManager.Instance.ShowPanel(Panel.Type.Tutorial);
    }

    /// <summary>
    /// Does nothing while a round is running. Otherwise it sets PAUSED at once so Update's timer
    /// stays still during setup, chooses the level, resets targets and colliders, and places the
    /// player. It then spawns or repositions the AIs according to startGameType and launches
    /// StartGameTimer, which switches to GAME after the countdown.
    /// </summary>
    public void StartGame(int levelId = 0, StartGameType startGameType = StartGameType.CLASSIC)
    {
        TransportLayer.AdManager.RequestInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
        TransportLayer.AdManager.RequestRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id);

        if (gameState != GameState.GAME)
        {
            gameState = GameState.PAUSED;

            if (startGameType != StartGameType.HEAD_TO_HEAD)//not head to head level
            {
                // A levelId of 0 means no level was chosen, so index 0 can only be reached through
                // startLevelId 1. Example: startLevelId 3 gives index 2.
                if (levelId == 0) //level id not set
                {
                    currentlevelId = gameConfig.startLevelId - 1;
                }
                else// if level is set
                {
                    currentlevelId = levelId; // sets level id
                }
            }
            else
            {
                // Picks a random index from 0 to 4 that differs from the current one. Example:
                // with six levels and currentlevelId 5, the value is first treated as 4, so the
                // draw comes from 0 to 3.
                if (currentlevelId == gameConfig.levels.Length - 1)
                {
                    currentlevelId = 4;
                }
                int randomInt = Random.Range(0, 5);
                while (randomInt == currentlevelId)
                {
                    randomInt = Random.Range(0, 5);
                }
                currentlevelId = randomInt;
            }

            currentLevel = gameConfig.levels[currentlevelId];

            // Every level's targets are reset and its hidden renderers shown before only the
            // chosen level's target colliders and static colliders are enabled.
            for (int i = 0; i < gameConfig.levels.Length; i++)
            {
                for (int j = 0; j < gameConfig.levels[i].targetArray.Length; j++)
                {
                    gameConfig.levels[i].targetArray[j].OnGameEnded();
                }

                for (int j = 0; j < gameConfig.levels[i].hiddenMeshRendererList.Count; j++)
                {
                    gameConfig.levels[i].hiddenMeshRendererList[j].enabled = true;
                }
            }

            for (int i = 0; i < gameConfig.levels[currentlevelId].targetArray.Length; i++)
            {
                gameConfig.levels[currentlevelId].targetArray[i].ActivateColliders();
            }

            for (int i = 0; i < gameConfig.levels[currentlevelId].staticObjectsColliderArray.Length; i++)
            {
                gameConfig.levels[currentlevelId].staticObjectsColliderArray[i].enabled = true;
            }

            // Resetting nextId makes the player id 0 on every start, which PrintScores and the id
            // checks elsewhere compare against.
            nextId = 0;

            player.id = nextId;
            player.SetSnakeSkin(SaveManager.Instance.state.defaultSkinColorId);

            // With no stored name, or an empty one, a fixed default is used and saved, so later
            // starts read it back.
            if (!PlayerPrefs.HasKey("PlayerName") || string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerName")))
            {
                player.SetName("boas.io");

                PlayerPrefs.SetString("PlayerName", "boas.io");
                PlayerPrefs.Save();
            }
            else
            {
                player.SetName(PlayerPrefs.GetString("PlayerName"));
            }

            player.nameText.gameObject.SetActive(true);
            player.scoreText.gameObject.SetActive(true);

            nextId++;

            // On the first round of the first or second play, the player starts at
            // firstSpawnTransform. Its sibling index lines up with spawnPoints only when
            // firstSpawnTransform is a child of this level's spawnPointParent.
            int randSpawnId = UnityEngine.Random.Range(0, currentLevel.spawnPoints.Length);
            if (playCount <= 1 && currentLevelCount == 0)
            {
                randSpawnId = firstSpawnTransform.GetSiblingIndex();
            }

            player.transform.parent.position = currentLevel.spawnPoints[randSpawnId].position;
            player.headModel.rotation = currentLevel.spawnPoints[randSpawnId].rotation;

            player.transform.parent.gameObject.SetActive(true);

            // Head-to-head spawns a single opponent next to the player. Its score is set from
            // lastScoreDifference, its skin differs from the player's, and its betterAIScoreFactor
            // grows with the round count.
            if (startGameType == StartGameType.HEAD_TO_HEAD)//start next level
            {
                SetRandomPositionAndRotation(randSpawnId, 0);

                tempObject = PoolManager.Instance.Spawn(SnakePoolName, spawnPosition, spawnRotation);
                tempSnake = tempObject.GetComponentInChildren<Snake>();
                tempSnake.id = nextId;
                if (currentLevelCount <= 20)
                {
                    // Integer division truncates before the percentage is applied. Example: a
                    // lastScoreDifference of 20000 gives 200 × 75 = 15000, so the opponent starts
                    // 15000 behind. A difference of 4000 gives 3000, which isn't above 5000, so
                    // the opponent starts 5000 behind.
                    int scoreDiff = (lastScoreDifference / 100) * 75;
                    if (scoreDiff > 5000)
                    {
                        tempSnake.score = player.score - scoreDiff;
                    }
                    else
                    {
                        tempSnake.score = player.score - 5000;
                    }
                }
                else
                {
                    // After round 20, the opponent starts 40% of lastScoreDifference behind while
                    // that exceeds 10000. The first time it doesn't, randomScoreDiffEnabled is set
                    // and stays on.
                    if (!randomScoreDiffEnabled)
                    {
                        int scoreDiff = (lastScoreDifference / 100) * 40;

                        if (scoreDiff > 10000)
                        {
                            tempSnake.score = player.score - scoreDiff;
                        }
                        else
                        {
                            randomScoreDiffEnabled = true;
                        }
                    }

                    if (randomScoreDiffEnabled)
                    {
                        // The integer Random.Range excludes its maximum, so the offset runs from
                        // −5000 to 4999.
                        tempSnake.score = player.score + Random.Range(-5000, 5000);
                    }
                }

                tempSnake.UpdateScoreText();
                tempSnake.SetRandomName();

                // Redraws until the skin differs from the player's default skin, so
                // snakeProperties needs at least two entries for the loop to end.
                int skinRandomInt = Random.Range(0, snakeProperties.Length);
                while (skinRandomInt == SaveManager.Instance.state.defaultSkinColorId)
                {
                    skinRandomInt = Random.Range(0, snakeProperties.Length);
                }
                tempSnake.SetSnakeSkin(skinRandomInt);

                // Set far above any level index.
                tempSnake.enemyBrain.failLevelId = 10000000;

                // Example: with start round 20, 15 rounds to maximum and round 26, the factor
                // level is 6. The low end is 1.6 + (0.25 / 15) × 6 = 1.7 and the high end is 2.1 +
                // (0.5 / 15) × 6 = 2.3. From round 35 on, the clamp holds the ends at 1.85 and
                // 2.6.
                if (currentLevelCount >= gameConfig.versusAIIncreaseStartLevel)
                {
                    int difficultyFactorLevel = Mathf.Clamp(currentLevelCount - gameConfig.versusAIIncreaseStartLevel, 0, gameConfig.totalVersusLevelToReachMaxAI);

                    float lowLimit = gameConfig.versusAILowLimitMin + (((gameConfig.versusAILowLimitMax - gameConfig.versusAILowLimitMin) / gameConfig.totalVersusLevelToReachMaxAI) * difficultyFactorLevel);
                    float highLimit = gameConfig.versusAIHighLimitMin + (((gameConfig.versusAIHighLimitMax - gameConfig.versusAIHighLimitMin) / gameConfig.totalVersusLevelToReachMaxAI) * difficultyFactorLevel);

                    tempSnake.enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(lowLimit, highLimit);
                }
                else
                {
                    tempSnake.enemyBrain.betterAIScoreFactor = gameConfig.versusAILowLimitMin;
                }

                snakeList.Add(tempSnake);

                CreateSnakeArrowIndicator(tempSnake);
                CreateInGameLeaderboardItem(tempSnake, 0);
            }
            else if (startGameType != StartGameType.FOR_NEXT_LEVEL && startGameType != StartGameType.FOR_REVIVE) //classic mode or from tutorial
            {
                // Only CLASSIC and FROM_TUTORIAL reach this branch. It counts a play, resets the
                // win streak, randomScoreDiffEnabled and the round counter, and rebuilds snakeList
                // from freshly spawned AIs.
                playCount++;
                PlayerPrefs.SetInt("PlayCount", playCount);

                randomScoreDiffEnabled = false;

                tempWinStreak = 0;

                currentLevelCount = 1;

                snakeList.Clear();
                // Spawns spawnHumanCount AIs with ids 1 upward on spawn points chosen to avoid the
                // player's. Each AI is given an arrow indicator and a leaderboard slot matching
                // its spawn order.
                for (int i = 0; i < gameConfig.spawnHumanCount; i++)
                {
                    SetRandomPositionAndRotation(randSpawnId, i);

                    tempObject = PoolManager.Instance.Spawn(SnakePoolName, spawnPosition, spawnRotation);
                    tempSnake = tempObject.GetComponentInChildren<Snake>();
                    tempSnake.id = nextId;
                    // The chance of targeting several objects rises with id. Ids 1 and 2 draw from
                    // 0 to 0.3, ids 3 to 8 from 0.3 to 0.7, and higher ids from 0.7 to 1.
                    if (nextId <= 2)
                    {
                        tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(0f, .3f);
                    }
                    else if (nextId <= 8)
                    {
                        tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(.3f, .7f);
                    }
                    else
                    {
                        tempSnake.enemyBrain.multipleTargetingChance = UnityEngine.Random.Range(.7f, 1f);
                    }

                    tempSnake.SetRandomName();

                    nextId++;

                    // Skips the player's skin index. Example: with default skin 2, AIs 0 and 1 get
                    // skins 0 and 1, AI 2 gets skin 3 and AI 3 gets skin 4. snakeProperties
                    // therefore needs at least spawnHumanCount + 1 entries.
                    if (i < SaveManager.Instance.state.defaultSkinColorId)
                    {
                        tempSnake.SetSnakeSkin(i);
                    }
                    else
                    {
                        tempSnake.SetSnakeSkin(i + 1);
                    }

                    snakeList.Add(tempSnake);
                    CreateSnakeArrowIndicator(tempSnake);
                    CreateInGameLeaderboardItem(tempSnake, i);
                }

                if (startGameType == StartGameType.CLASSIC || startGameType == StartGameType.FROM_TUTORIAL)
                {
                    if (gameConfig.spawnHumanCount > 0)
                    {
                        revivedAICount = 0;

                        // Splits the AIs into a tail of basic ones and a head of normal ones.
                        // Example: 10 AIs give a draw from 2 to 5, because the integer maximum (11
                        // / 2) + 1 = 6 is excluded. In sessions 1 to 3 the tail is the AI count
                        // minus the level count, such as 10 − 6 = 4, leaving 6 normal AIs.
                        int basicLostLoopCount = Random.Range(2, (gameConfig.spawnHumanCount + 1) / 2 + 1);
                        if (SessionCounter.SessionCount <= 3)
                        {
                            basicLostLoopCount = gameConfig.spawnHumanCount - gameConfig.levels.Length;
                        }
                        int normalAiCount = gameConfig.spawnHumanCount - basicLostLoopCount;

                        // A repeat of the previous level's value is bumped by one modulo 3.
                        // Example: SINGLE followed by a rolled SINGLE becomes DOUBLE, and DOUBLE
                        // followed by DOUBLE becomes NONE.
                        for (int i = 0; i < gameConfig.levels.Length; i++)
                        {
                            betterAISettingsOfLevels[i] = (BetterAISetting)Random.Range(0, 3);
                            if (i > 0 && betterAISettingsOfLevels[i] == betterAISettingsOfLevels[i - 1])
                            {
                                betterAISettingsOfLevels[i] = (BetterAISetting)(((int)betterAISettingsOfLevels[i] + 1) % 3);
                            }
                        }

                        // The last two AIs in spawn order get the better flags. These fall in the
                        // basic tail, which later gets failLevelId equal to the level count.
                        snakeList[snakeList.Count - 1].enemyBrain.isFirstBetter = true;
                        if (gameConfig.spawnHumanCount > 1)
                            snakeList[snakeList.Count - 2].enemyBrain.isSecondBetter = true;
                        int normalAiIndex = 0;
                        int endOfNormalAiIndex = normalAiCount - 1;
                        int firstMaxLevel = 0;
                        // Sets the most normal AIs any later level can take. Example: 6 normal AIs
                        // and 6 levels give 6 / 5 = 1, so a level draws from 0 to 2.
                        int extraForFirstMaxLevel = normalAiCount / (gameConfig.levels.Length - 1);
                        int lastMaxLevel = extraForFirstMaxLevel + 1;

                        // Walks the levels and gives the next rand normal AIs this level's index
                        // as failLevelId. Sessions 1 to 3 and levels 0 and 1 take exactly one AI
                        // each. Example: with 6 normal AIs and draws of 1, 1, 2, 0, 1 and 2,
                        // indices 0 to 5 get 0, 1, 2, 2, 4 and 5. The final draw stops at the end
                        // of the normal range while normalAiCount still drops by the full draw.
                        for (int i = 0; i < gameConfig.levels.Length; i++)
                        {
                            int startLevel;
                            int endLevel;
                            if (SessionCounter.SessionCount <= 3 || i < 2)
                            {
                                startLevel = 1;
                                endLevel = 1;
                            }
                            else
                            {
                                startLevel = firstMaxLevel;
                                endLevel = lastMaxLevel;
                            }
                            int rand = UnityEngine.Random.Range(startLevel, endLevel + 1);
                            if (rand > 0)
                            {
                                int lastIndex = normalAiIndex + rand - 1;
                                for (int j = normalAiIndex; j <= lastIndex; j++)
                                {
                                    if (j <= endOfNormalAiIndex && normalAiIndex < snakeList.Count)
                                    {
                                        snakeList[normalAiIndex].enemyBrain.failLevelId = i;
                                        normalAiIndex++;
                                    }
                                    else
                                        break;
                                }
                                normalAiCount -= rand;
                            }
                        }
                        // Normal AIs that no level claimed fail at the second-to-last level index.
                        if (normalAiCount > 0)
                        {
                            for (int i = normalAiIndex; i <= endOfNormalAiIndex; i++)
                            {
                                snakeList[i].enemyBrain.failLevelId = gameConfig.levels.Length - 2;
                                normalAiIndex++;
                            }
                        }

                        // Every AI after the normal range, meaning the basic tail including both
                        // better AIs, gets the level count as failLevelId, one past the last level
                        // index.
                        for (int i = normalAiIndex; i < snakeList.Count; i++)
                        {
                            snakeList[i].enemyBrain.failLevelId = gameConfig.levels.Length;
                        }

                        // Copies the final fail levels into failLevelIds and draws fresh loser,
                        // winner and better factors for every AI.
                        for (int i = 0; i < snakeList.Count; i++)
                        {
                            failLevelIds[i] = snakeList[i].enemyBrain.failLevelId;

                            snakeList[i].enemyBrain.loserAIScoreFactor = UnityEngine.Random.Range(gameConfig.loserAIMinFactor, gameConfig.loserAIMaxFactor);

                            snakeList[i].enemyBrain.winnerAIScoreFactor = UnityEngine.Random.Range(gameConfig.winnerAIMinFactor, gameConfig.winnerAIMaxFactor);

                            snakeList[i].enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(gameConfig.betterAIMinFactor, gameConfig.betterAIMaxFactor);
                        }
                    }
                }
                // The player is inserted at index 0 only after all AI setup, so snakeList indices
                // matched spawn order during the loops above. The player's leaderboard item takes
                // the last slot of leaderboardPositionArray.
                snakeList.Insert(0, player);
                CreateInGameLeaderboardItem(player, UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1);
            }
            else //start next level or invoke revive
            {
                // On a next level or revive, each AI that wasn't eliminated draws new factors, is
                // moved to a spawn point chosen against the player's, and is reactivated.
                // Eliminated snakes stay out.
                for (int i = 0; i < snakeList.Count; i++)
                {
                    if (snakeList[i].id != player.id && snakeList[i].dieReason != Snake.DieReason.ELIMINATED)
                    {
                        snakeList[i].enemyBrain.loserAIScoreFactor = UnityEngine.Random.Range(gameConfig.loserAIMinFactor, gameConfig.loserAIMaxFactor);
                        snakeList[i].enemyBrain.winnerAIScoreFactor = UnityEngine.Random.Range(gameConfig.winnerAIMinFactor, gameConfig.winnerAIMaxFactor);
                        snakeList[i].enemyBrain.betterAIScoreFactor = UnityEngine.Random.Range(gameConfig.betterAIMinFactor, gameConfig.betterAIMaxFactor);

                        SetRandomPositionAndRotation(randSpawnId, i);

                        snakeList[i].transform.parent.localPosition = spawnPosition;
                        snakeList[i].transform.parent.localRotation = spawnRotation;

                        snakeList[i].transform.parent.gameObject.SetActive(true);
                    }
                }
            }

            //Reset Leaderboard
            for (int i = 0; i < leaderboardItemList.Count; i++)
            {
                // Every leaderboard item goes back to the idle leaderboard before the round.
                // Positions beyond the number of snakes are then disabled.
                leaderboardItemList[i].SetParentToIdleLeaderboard();
            }
            UIManager.Instance.gamePanel.DisableEmptyLeaderboardPosition(snakeList.Count);
            // Player input stays off until StartGameTimer finishes the countdown.
            playerController.Stop();
            playerController.DisableInput();

            PauseGame();

            UIManager.Instance.gamePanel.CloseInGameUI();

            // Zooms to the level-up offset, then tweens the camera. The tutorial lines are hidden
            // only once that tween completes, and only when coming from the tutorial.
            cameraController.SetOffsetFactor(gameConfig.levels[currentlevelId].levelUpZoom);
            cameraController.TweenHorizontalMovement(() =>
            {
                if (startGameType == StartGameType.FROM_TUTORIAL)
                {
                    tutorialLines.transform.parent.gameObject.SetActive(false);
                }
            });

            // Round-start analytics carry the 1-based round counter, not the level index.
            AnalyticUtility.SendEvent($"GD_Player_Level{currentLevelCount}", new AnalyticPlatform[1]);

            AnalyticUtility.LogGD_PlayerEvent($"Level{currentLevelCount}");
            AppTrackingAnalyticUtility.LevelEvent(currentLevelCount);

            cameraController.ChangeZoom(player.currentLevel);

            // The coroutine runs the countdown and switches the state to GAME. StopAllCoroutines
            // in StopGame cancels it.
            StartCoroutine(StartGameTimer());
        }
    }

    /// <summary>
    /// Spawns a pooled arrow indicator under the game panel's indicator parent, records it for
    /// GameOver to despawn, and binds it to the snake.
    /// </summary>
    private void CreateSnakeArrowIndicator(Snake snake)
    {
        tempObject = PoolManager.Instance.Spawn(SnakeArrowIndicatorPoolName, UIManager.Instance.gamePanel.snakeArrowIndicators);
        tempObject.transform.localScale = Vector3.one;
        tempSnakeArrowIndicator = tempObject.GetComponent<SnakeArrowIndicator>();
        snakeArrowIndicatorList.Add(tempSnakeArrowIndicator);
        tempSnakeArrowIndicator.SetSnake(snake);
    }

    /// <summary>
    /// index selects the slot in leaderboardPositionArray that the new item is parented to, so it
    /// must be below that array's length.
    /// </summary>
    private void CreateInGameLeaderboardItem(Snake snake, int index)
    {
        tempObject = PoolManager.Instance.Spawn(InGameLeaderboardItemPoolName, UIManager.Instance.gamePanel.leaderboardPositionArray[index]);
        tempObject.transform.localScale = Vector3.one;
        tempLeaderboardItem = tempObject.GetComponent<InGameLeaderboardItem>();
        leaderboardItemList.Add(tempLeaderboardItem);
        tempLeaderboardItem.SetSnake(snake);
    }

    /// <summary>
    /// Picks the spawn point for the spawn number iteration while avoiding index, the player's
    /// spawn point, and writes the result to spawnPosition and spawnRotation. spawnPoints must be
    /// long enough for the highest index each case reaches.
    /// </summary>
    private void SetRandomPositionAndRotation(int index, int iteration)
    {
        // With the player on the first point, spawn numbers 0 and 1 both map to point 1, and spawn
        // number k ≥ 1 takes point k + 1.
        if (index == 0)
        {
            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[1].position;
                spawnRotation = currentLevel.spawnPoints[1].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration + 1].position;
                spawnRotation = currentLevel.spawnPoints[iteration + 1].rotation;
            }
        }
        else if (index == currentLevel.spawnPoints.Length - 1)
        {
            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[currentLevel.spawnPoints.Length - 2].position;
                spawnRotation = currentLevel.spawnPoints[currentLevel.spawnPoints.Length - 2].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration - 1].position;
                spawnRotation = currentLevel.spawnPoints[iteration - 1].rotation;
            }
        }
        else if (index >= gameConfig.spawnHumanCount)
        {

            if (iteration == 0)
            {
                spawnPosition = currentLevel.spawnPoints[index - 1].position;
                spawnRotation = currentLevel.spawnPoints[index - 1].rotation;
            }
            else if (iteration == 1)
            {
                spawnPosition = currentLevel.spawnPoints[index + 1].position;
                spawnRotation = currentLevel.spawnPoints[index + 1].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration - 2].position;
                spawnRotation = currentLevel.spawnPoints[iteration - 2].rotation;
            }
        }
        else
        {
            // Otherwise spawns before the player's point keep their own index and the rest shift
            // up by one. Example: with the player on point 3, spawn numbers 0 to 4 take points 0,
            // 1, 2, 4 and 5.
            if (iteration < index)
            {
                spawnPosition = currentLevel.spawnPoints[iteration].position;
                spawnRotation = currentLevel.spawnPoints[iteration].rotation;
            }
            else
            {
                spawnPosition = currentLevel.spawnPoints[iteration + 1].position;
                spawnRotation = currentLevel.spawnPoints[iteration + 1].rotation;
            }
        }
    }

    /// <summary>
    /// Sets the round length, shows the game panel with the controls hint, and counts
    /// respawnCooldown down while updating its label. It then enables input, hides the level's
    /// target icons and hidden renderers, and switches to GAME.
    /// </summary>
    public IEnumerator StartGameTimer()
    {
        roundTimer = gameConfig.levels[currentlevelId].roundTime;
        // Rounds past the last level are head-to-head and use the fixed versus round time instead.
        if (currentLevelCount > gameConfig.levels.Length)
        {
            roundTimer = gameConfig.versusModeRoundTime;
        }
        tempTimer = 5.5f;

        UIManager.Instance.ShowPanel(Panel.Type.Game);
        UIManager.Instance.gamePanel.OpenControlsInfo();

        UIManager.Instance.gamePanel.SetRespawnTimerText(gameConfig.respawnCooldown);
        UIManager.Instance.gamePanel.ActiveRespawnTimerText(true);
        // The label is refreshed after each yield, so it shows the remaining time once per frame
        // until it drops to zero or below.
        respawnTimer = gameConfig.respawnCooldown;
        while (respawnTimer > 0)
        {
            respawnTimer -= Time.deltaTime;
            yield return null;
            UIManager.Instance.gamePanel.SetRespawnTimerText(respawnTimer);
        }
        UIManager.Instance.gamePanel.ActiveRespawnTimerText(false);

        UIManager.Instance.gamePanel.CloseControlsInfo();
        UIManager.Instance.gamePanel.OpenInGameUI();

        playerController.EnableInput();
        player.isSkippedLevel = false;

        for (int i = 0; i < gameConfig.levels[currentlevelId].targetIconArray.Length; i++)
        {
            gameConfig.levels[currentlevelId].targetIconArray[i].Deactivate(1);
        }

        // ResumeGame only changes a PAUSED state. If GameOver has set MENU during the countdown,
        // the round doesn't start.
        ResumeGame(GameState.GAME);

        for (int i = 0; i < gameConfig.levels[currentlevelId].hiddenMeshRendererList.Count; i++)
        {
            gameConfig.levels[currentlevelId].hiddenMeshRendererList[i].enabled = false;
        }
    }

    private int AlivePlayerCount()
    {
        int count = 0;

        for (int i = 0; i < snakeList.Count; i++)
        {
            if (!snakeList[i].isDead)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Sets currentLevel to the given level as a side effect. Returns a random menu camera position
    /// from it, or Vector3.zero when the level has none.
    /// </summary>
    public Vector3 GetRandomCameraMenuPos(int level)
    {
        currentLevel = gameConfig.levels[level];
        int randomId = UnityEngine.Random.Range(0, gameConfig.levels[level].cameraMenuPositions.Length);
        if (currentLevel.cameraMenuPositions.Length > 0)
        {
            return currentLevel.cameraMenuPositions[randomId].position;
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Draws uniformly over the current level's spawn points. The integer Random.Range excludes its
    /// maximum, so the index always stays in range.
    /// </summary>
    public Transform GetRandomSpawnPointFromCurrentLevel()
    {
        return gameConfig.levels[currentlevelId].spawnPoints[UnityEngine.Random.Range(0, gameConfig.levels[currentlevelId].spawnPoints.Length)];
    }

    /// <summary>
    /// Logs the round counter and the player's score when the player dies.
    /// </summary>
    public void SendDeadEvents()
    {
        AnalyticUtility.SendEvent("GD_Player_Dead_Level", currentLevelCount);
        AnalyticUtility.LogGD_PlayerEvent("Dead", "Level", currentLevelCount);
        AnalyticUtility.SendEvent("GD_Player_Dead_Score", player.score);
        AnalyticUtility.LogGD_PlayerEvent("Dead", "Score", player.score);
    }

    #endregion

    #region Rate Methods
    /// <summary>
    /// Records the game as rated both in PlayerPrefs and in memory. The previous panel is restored
    /// only when the native popup path is taken.
    /// </summary>
    public void RateGame(bool showNativePopup)
    {
        TransportLayer.RatingSystem.Rate(showNativePopup);
        PlayerPrefs.SetInt("GameRated", 1);
        isRated = true;

        if (showNativePopup)
            UIManager.Instance.ReturnToPreviousPanel();
    }

    /// <summary>
    /// Only the in-memory flag is cleared here. "GameRated" in PlayerPrefs is left as it was.
    /// </summary>
    public void CloseRatePopup()
    {
        isRated = false;
        UIManager.Instance.ReturnToPreviousPanel();
    }

    #endregion

    #region Ad Methods
    /// <summary>
    /// Ends the round with the player advancing. Head-to-head rounds add to the total wins and the
    /// win streak. Each snake is stopped, the last-ranked snake is eliminated and the rest, player
    /// included, end with NEXT_LEVEL. Then either the time-out panel opens or, after the tutorial,
    /// the next start follows at once.
    /// </summary>
    public void PrepareNextLevel(bool fromTutorial = false)
    {
        gameState = GameState.PAUSED;

        // Only head-to-head rounds, where the count exceeds the level count, count toward wins and
        // the streak.
        if (currentLevelCount > gameConfig.levels.Length)
        {
            tempWinStreak++;
            SaveManager.Instance.AddWinToTotalWins();
            SaveManager.Instance.SetBestWinStreak(tempWinStreak);
        }

        for (int i = snakeList.Count - 1; i >= 0; i--)
        {
            snakeList[i].OnGameStopped();

            if (snakeList[i].id == player.id)
            {
                player.OnGameEnded(false, Snake.DieReason.NEXT_LEVEL);
            }
            else if (snakeList[i].id == listedIds[listedIds.Count - 1])
            {
                snakeList[i].OnGameEnded(false, Snake.DieReason.ELIMINATED);
            }
            else
            {
                snakeList[i].OnGameEnded(false, Snake.DieReason.NEXT_LEVEL);
            }
        }

        if (!fromTutorial)
        {
            UIManager.Instance.ShowPanel(Panel.Type.TimeOut);
        }
        else
        {
            // gameState is PAUSED here, so StartGame's guard lets this call through. A
            // currentlevelId of 0 falls back to startLevelId − 1.
            StartGame(currentlevelId, StartGameType.FROM_TUTORIAL);
        }
    }

    /// <summary>
    /// Advances to the next round. Example: with six levels, finishing round 5 makes the count 6
    /// and plays index +1 as the last classic level, which also clears isStartingFromRevive.
    /// Finishing round 6 makes the count 7, which starts head-to-head.
    /// </summary>
    public void NextLevel()
    {
        ClearCurrentLevel();
        currentLevelCount++;

        if (currentLevelCount <= gameConfig.levels.Length)
        {
            if (currentLevelCount == gameConfig.levels.Length)
            {
                player.isStartingFromRevive = false;
            }

            currentlevelId++;
            StartGame(currentlevelId, StartGameType.FOR_NEXT_LEVEL);
        }
        else
        {
            // As in Revive: the next round is head-to-head with a new opponent, so every AI ends.
            for (int i = snakeList.Count - 1; i >= 0; i--)
            {
                if (snakeList[i].id != player.id)
                {
                    snakeList[i].OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
                }
            }
            StartGame(0, StartGameType.HEAD_TO_HEAD);
        }
    }

    /// <summary>
    /// Disables the static colliders of the level at currentlevelId, so it must run before
    /// currentlevelId is changed.
    /// </summary>
    private void ClearCurrentLevel()
    {
        for (int i = 0; i < gameConfig.levels[currentlevelId].staticObjectsColliderArray.Length; i++)
        {
            gameConfig.levels[currentlevelId].staticObjectsColliderArray[i].enabled = false;
        }
    }

    /// <summary>
    /// Returns to the menu. It resets every level's targets and hidden renderers, ends every snake
    /// with GAME_FINISHED and despawns all indicators and leaderboard items. When an interstitial
    /// is ready and allowed, it shows the ad behind a lock panel; otherwise it runs the
    /// notification check directly.
    /// </summary>
    public void GameOver(bool resetZoom, bool canShowInterstitial = true)
    {
        gameState = GameState.MENU;

        player.transform.localRotation = Quaternion.identity;

        for (int i = 0; i < gameConfig.levels.Length; i++)
        {
            for (int j = 0; j < gameConfig.levels[i].targetArray.Length; j++)
            {
                gameConfig.levels[i].targetArray[j].OnGameEnded();
            }
            
            for (int j = 0; j < gameConfig.levels[i].hiddenMeshRendererList.Count; j++)
            {
                gameConfig.levels[i].hiddenMeshRendererList[j].enabled = true;
            }
        }

        for (int i = snakeList.Count - 1; i >= 0; i--)
        {
            snakeList[i].OnGameEnded(resetZoom, Snake.DieReason.GAME_FINISHED);
        }

        for (int i = 0; i < snakeArrowIndicatorList.Count; i++)
        {
            PoolManager.Instance.Despawn(SnakeArrowIndicatorPoolName, snakeArrowIndicatorList[i].gameObject);
        }
        snakeArrowIndicatorList.Clear();

        for (int i = 0; i < leaderboardItemList.Count; i++)
        {
            PoolManager.Instance.Despawn(InGameLeaderboardItemPoolName, leaderboardItemList[i].gameObject);
        }
        leaderboardItemList.Clear();

        UIManager.Instance.ShowPanel(Panel.Type.Main);
        UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();

        if (TransportLayer.AdManager.IsInterstitialReady(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id) && canShowInterstitial)
        {
            UIManager.Instance.ShowPanel(Panel.Type.LockUI);
            // The lock panel is removed one second later. Once the ad finishes,
            // OnInterstitialShowEvent_Handler finds no time-out panel on top and runs the
            // notification check.
            TransportLayer.AdManager.ShowInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
            UIManager.Instance.ReturnToPreviousPanelWithDelay(1);
        }
        else
        {
            CheckAndInitializeNotification();
        }
    }

    /// <summary>
    /// Ends the round with the player out. Update calls it when the player is last-ranked. Stopping
    /// coroutines cancels a pending StartGameTimer countdown, and the call does nothing from the
    /// menu.
    /// </summary>
    public void StopGame()
    {
        if (gameState == GameState.MENU)
        {
            return;
        }

        StopAllCoroutines();

        for (int i = snakeList.Count - 1; i >= 0; i--)
        {
            // Here the last-ranked snake, which may be the player, is eliminated, and every other
            // snake ends with NEXT_LEVEL.
            if (snakeList[i].id == listedIds[listedIds.Count - 1])
            {
                snakeList[i].OnGameEnded(false, Snake.DieReason.ELIMINATED);
            }
            else
            {
                snakeList[i].OnGameEnded(false, Snake.DieReason.NEXT_LEVEL);
            }
        }

        gameState = GameState.TIME_OUT;
        // Opening the time-out panel is skipped when it is already current, which avoids pushing
        // it twice.
        if (UIManager.Instance.GetCurrentPanelType() != Panel.Type.TimeOut)
           UIManager.Instance.ShowPanel(Panel.Type.TimeOut);

        for (int i = 0; i < snakeList.Count; i++)
        {
            snakeList[i].OnGameStopped();
        }
    }

    /// <summary>
    /// Only a running round or the tutorial can be paused.
    /// </summary>
    public void PauseGame()
    {
        if (gameState == GameState.GAME || gameState == GameState.TUTORIAL)
        {
            gameState = GameState.PAUSED;
        }
    }

    /// <summary>
    /// Resumes only from PAUSED, into whichever state the caller passes.
    /// </summary>
    public void ResumeGame(GameState gameStateType)
    {
        if (gameState == GameState.PAUSED)
        {
            gameState = gameStateType;
        }
    }

    /// <summary>
    /// A rewarded revive continues the run, and a rewarded badge claim grants the badge and
    /// advances. Without a reward, a revive attempt becomes a game over without an interstitial,
    /// while a badge attempt still advances. Other sources only clear the time-out leaderboard.
    /// </summary>
    private void OnRewardedVideoShowEvent_Handler(string adUnitId, string from, AdResult adResult)
    {
        UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();

        if (adResult == AdResult.REWARD)
        {
            if (from == AdUtility.Revive)
            {
                Revive();
            }
            else if (from == AdUtility.ClaimBadge)
            {
                EarnBadge();
            }
        }
        else
        {
            if (from == AdUtility.Revive)
            {
                CloseRevive(false);
            }
            else if (from == AdUtility.ClaimBadge)
            {
                NextLevel();
            }
        }
    }

    /// <summary>
    /// The index is read before NextBadgeQuest advances it, so lastEarnedBadgeIndex names the badge
    /// just unlocked and equipped.
    /// </summary>
    private void EarnBadge()
    {
        canShowEarnedBadge = true;

        lastEarnedBadgeIndex = SaveManager.Instance.state.nextBadgeQuestIndex;

        SaveManager.Instance.UnlockedBadge(SaveManager.Instance.state.nextBadgeQuestIndex);
        SaveManager.Instance.SetEquippedNextBadge(SaveManager.Instance.state.nextBadgeQuestIndex);
        SaveManager.Instance.NextBadgeQuest();

        canShowClaimReward = false;
        NextLevel();
    }

    /// <summary>
    /// Moves past the current badge quest without unlocking it.
    /// </summary>
    public void SkipBadgeQuest()
    {
        SaveManager.Instance.NextBadgeQuest();
    }

    /// <summary>
    /// When an interstitial is ready, NextLevel is left to OnInterstitialShowEvent_Handler, which
    /// sees the time-out panel on top. Otherwise the level advances immediately.
    /// </summary>
    public void CloseTimeOutPanelForNextLevel()
    {
        if (TransportLayer.AdManager.IsInterstitialReady(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id))
        {
            TransportLayer.AdManager.ShowInterstitialAd(TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits[0].id);
        }
        else
        {
            UIManager.Instance.timeOutPanel.DeleteAllLevelCompletedLeaderboardItems();
            NextLevel();
        }
    }

    /// <summary>
    /// Brings the player back into the next level. The level index moves on first. If the coming
    /// round will be head-to-head, every AI is ended, because StartGame's head-to-head path spawns
    /// a fresh opponent and ignores the passed level id.
    /// </summary>
    private void Revive()
    {
        player.isStartingFromRevive = true;

        canShowClaimReward = false;

        ClearCurrentLevel();
        currentlevelId++;

        // The check uses the count before it is incremented. Example: with six levels, reviving at
        // count 6 makes the next count 7, so the AIs end here.
        if (currentLevelCount >= gameConfig.levels.Length)
        {
            for (int i = snakeList.Count - 1; i >= 0; i--)
            {
                if (snakeList[i].id != player.id)
                {
                    snakeList[i].OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
                }
            }
        }

        currentLevelCount++;
        player.OnGameEnded(false, Snake.DieReason.REVIVE);

        if (currentLevelCount <= gameConfig.levels.Length)
        {
            StartGame(currentlevelId, StartGameType.FOR_REVIVE);
        }
        else
        {
            StartGame(currentlevelId, StartGameType.HEAD_TO_HEAD);
        }
    }

    /// <summary>
    /// A declined revive becomes a game over that resets the zoom.
    /// </summary>
    public void CloseRevive(bool canShowInterstitial)
    {
        GameOver(true, canShowInterstitial);
    }

    /// <summary>
    /// Rebuilds the three parallel lists from snakeList, sorts them by descending score with a
    /// selection sort, formats the scores and hands crowns to the top three. Update calls it every
    /// frame in GAME and PAUSED.
    /// </summary>
    public void PrintScores()
    {
        listedIds.Clear();
        listedScores.Clear();
        listedNames.Clear();

        for (int i = 0; i < snakeList.Count; i++)
        {
            listedScores.Add(snakeList[i].score);
            listedIds.Add(snakeList[i].id);
            listedNames.Add(snakeList[i].snakeName);
        }

        for (int i = 0; i < listedScores.Count; i++)
        {
            max = listedScores[i];
            maxIndex = i;

            // On equal scores the player's entry wins the slot. Example: with the player and an AI
            // both at 100, the player sorts ahead, so a tie never leaves the player last when
            // another snake shares the score.
            for (int j = i; j < listedScores.Count; j++)
            {
                if (listedScores[j] > max)
                {
                    max = listedScores[j];
                    maxIndex = j;
                }
                else if (listedScores[j] == max)
                {
                    if (listedIds[j] == player.id)
                    {
                        max = player.score;
                        maxIndex = j;
                    }
                }
            }

            // The same swap is applied to all three lists to keep them aligned by index.
            tempScore = listedScores[i];
            listedScores[i] = listedScores[maxIndex];
            listedScores[maxIndex] = tempScore;

            tempId = listedIds[i];
            listedIds[i] = listedIds[maxIndex];
            listedIds[maxIndex] = tempId;

            tempName = listedNames[i];
            listedNames[i] = listedNames[maxIndex];
            listedNames[maxIndex] = tempName;

            if (listedIds[i] == player.id)
            {
                playerRank = i + 1;
            }
        }
        scoreStringList.Clear();
        for (int i = 0; i < listedScores.Count; i++)
        {
            scoreStringList.Add(listedScores[i].ToString());

            // Inserts a dot every three digits from the right. Example: "1234567" has length 7, so
            // k runs 2 then 1, giving "1.234567" and then "1.234.567".
            for (int k = (scoreStringList[i].Length - 1) / 3; k >= 1; k--)
            {
                scoreStringList[i] = scoreStringList[i].Insert(scoreStringList[i].Length - k * 3, ".");
            }
        }

        // Ranks 1 to 3 get crowns 1 to 3 and every other snake has its crown removed.
        for (int i = 0; i < snakeList.Count; i++)
        {
            if (snakeList[i].id == listedIds[0])
            {
                snakeList[i].ActivateCrown(1);
            }
            else if (snakeList[i].id == listedIds[1])
            {
                snakeList[i].ActivateCrown(2);
            }
            else if (snakeList[i].id == listedIds[2])
            {
                snakeList[i].ActivateCrown(3);
            }
            else
            {
                snakeList[i].DisableCrown();
            }
        }
    }

    #endregion

    #region Haptic Methods
    /// <summary>
    /// Activates built-in vibration
    /// </summary>
    public void Vibrate()
    {
        if (SaveManager.Instance.state.isActiveVibration)
        {
            MMVibrationManager.Vibrate();
        }
    }

    /// <summary>
    /// Plays the given haptic pattern, but only when vibration is enabled in the saved state.
    /// </summary>
    public void Vibrate(HapticTypes hapticType)
    {
        if (SaveManager.Instance.state.isActiveVibration)
        {
            MMVibrationManager.Haptic(hapticType);
        }
    }

    #endregion

    /// <summary>
    /// Android-only toast built through JNI, with the message shown for the short duration. It is
    /// made and shown on the activity's UI thread, which has the message loop a toast needs.
    /// </summary>
    private void ShowToast(string toastText)
    {
        // The JNI objects are created again on every call and kept in fields.
        UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        Toast = new AndroidJavaClass("android.widget.Toast");
        // The message is wrapped as a Java string so it can be passed to makeText as its text
        // argument.
        javaString = new AndroidJavaObject("java.lang.String", toastText);
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate
        {
            // LENGTH_SHORT is read from the Java Toast class rather than hard-coded.
            toast = Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, Toast.GetStatic<int>("LENGTH_SHORT"));
            toast.Call("show");
        }));
    }
}
