/*
 * Builds the whole game scene in code and returns its `GameManager`. Every root starts inactive,
 * and the component fields are filled before anything runs. The arenas, the snake, the panels and
 * the pool prefabs are made by separate builder methods that share small helpers for nodes, UI
 * elements, cubes and colliders. Order matters inside `Build`: the panels must exist before the
 * color preview and the tutorial, which hang off `MainPanel` and `uiManager.tutorialPanel`.
 * Activation at the end wakes the world before the camera, the managers and the canvas. The prefab
 * holder is left inactive, so the pooled prefabs themselves never wake.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built in code with the values Unity would load with it: the managers, the camera, ten
/// arenas and the tutorial, the player's snake, the pools' prefabs under an inactive holder, and the canvas
/// with its panels. Every object made for a field is named after it.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Layer numbers are used directly for `Physics` and the object layers. `GameManager` gets them
    /// as bit masks, so `SnakeLayer` 8 becomes mask 256.
    /// </summary>
    public const int SnakeLayer = 8, SnakeBodyLayer = 9, TargetLayer = 10;
    /// <summary>
    /// `LevelCount` sizes both `config.levels` and the arena loop. `SpawnHumanCount` plus two gives
    /// the 14 spawn points per arena. `SkinCount` sets the hue step. `LeaderboardSlots` is the slot
    /// count of both leaderboards.
    /// </summary>
    public const int LevelCount = 10, SpawnHumanCount = 12, SkinCount = 14, BadgeCount = 18, LeaderboardSlots = 13;
    /// <summary>
    /// Each arena spans -40 to 40 on x and z around its root. Roots sit 150 apart on x, so arenas
    /// about 84 wide, walls included, never overlap. The tutorial sits at x -150.
    /// </summary>
    public const float ArenaHalfSize = 40f, LevelSpacing = 150f;

    /// <summary>
    /// All materials share this single shader instance.
    /// </summary>
    private static readonly Shader shader = new Shader { name = "Standard" };

    // Builds everything inactive, wires it, then wakes it in the order Unity's scene load would leave it usable:
    // the world first (GameManager reads the arenas in its Awake), then the camera, the managers and the canvas.
    public static GameManager Build()
    {
        // Every root is made inactive so that no component's `Awake` runs while its fields are
        // still unset.
        GameObject world = Node("World", null, false);
        GameObject cameraRoot = Node("gameCamera", null, false);
        GameObject managers = Node("Managers", null, false);
        GameObject canvas = Node("Canvas", null, false, true);
        // The prefab holder is never activated in `Build`. Prefabs built under it keep their own
        // active flag without waking.
        GameObject prefabs = Node("Prefabs", null, false);

        Camera camera = cameraRoot.AddComponent<Camera>();
        cameraRoot.tag = "MainCamera";
        CameraController cameraController = cameraRoot.AddComponent<CameraController>();

        Node("SaveManager", managers.transform).AddComponent<SaveManager>();
        Node("SessionCounter", managers.transform).AddComponent<SessionCounter>();
        PoolManager poolManager = Node("PoolManager", managers.transform).AddComponent<PoolManager>();
        UIManager uiManager = Node("UIManager", managers.transform).AddComponent<UIManager>();
        GameManager gameManager = Node("GameManager", managers.transform).AddComponent<GameManager>();
        Node("InputHandler", managers.transform).AddComponent<InputHandler>();
        Node("UnityMainThreadDispatcher", managers.transform).AddComponent<UnityMainThreadDispatcher>();
        DynamicJoystick joystick = Node("joystick", managers.transform).AddComponent<DynamicJoystick>();

        // For example, 1 << 10 gives 1024 for the target mask.
        gameManager.snakeLayer = 1 << SnakeLayer;
        gameManager.snakeBodyLayer = 1 << SnakeBodyLayer;
        gameManager.targetLayer = 1 << TargetLayer;
        // The project's collision matrix: a snake's own body parts, right behind its head, don't stop it.
        Physics.IgnoreLayerCollision(SnakeLayer, SnakeBodyLayer);
        gameManager.gameCamera = camera;
        gameManager.cameraController = cameraController;
        gameManager.transparentShader = new Shader { name = "Transparent" };
        gameManager.closeToastText = "Press back again to exit";
        gameManager.backButtonCooldown = 2f;
        gameManager.snakeProperties = Skins();
        gameManager.gameConfig = Config();

        RectTransform canvasRect = (RectTransform)canvas.transform;
        // The canvas is sized to a 1080 by 1920 portrait screen.
        canvasRect.sizeDelta = new Vector2(1080, 1920);
        gameManager.canvasRectTransform = canvasRect;

        GameManager.GameConfigs config = gameManager.gameConfig;
        for (int i = 0; i < LevelCount; i++)
        {
            // This fills the array that `Config` allocated with `LevelCount` entries.
            config.levels[i] = BuildLevel(i, world.transform);
        }
        // Child 0 of the first arena's spawn ring lies at angle 0, which is local position (28, 0,
        // 0) in Level 1.
        gameManager.firstSpawnTransform = config.levels[0].spawnPointParent.GetChild(0);

        // The player's root is built inactive, so it stays asleep even after the world is
        // activated below.
        gameManager.player = BuildSnake("Player", world.transform, false, SnakeKind.Player);
        gameManager.player.pController.joystick = joystick;
        gameManager.player.pController.turnSpeed = 720;

        // The panels come before the color preview and the tutorial, because both read objects
        // that only `BuildPanels` creates.
        Panel[] panels = BuildPanels(canvas.transform, uiManager);
        uiManager.panels = panels;
        // `MainPanel` is found by type, so its position in the returned array does not matter.
        MainPanel mainPanel = Array.Find(panels, p => p is MainPanel) as MainPanel;
        BuildColorPreview(world.transform, mainPanel);
        gameManager.tutorialLines = BuildTutorial(world.transform, uiManager.tutorialPanel);

        // The Snake pool gets the snake's parent root rather than the `Snake` object, so each
        // spawned copy brings its capture mesh and steering point along.
        poolManager.pools = new[]
        {
            Pool(GameManager.BodyPartPoolName, BuildBodyPart(prefabs.transform)),
            Pool(GameManager.SnakePoolName, BuildSnake("Snake", prefabs.transform, true, SnakeKind.AI).transform.parent.gameObject),
            Pool(GameManager.GainScoreTextPoolName, Text("GainScoreText", prefabs.transform, "").gameObject),
            Pool(GameManager.SnakeArrowIndicatorPoolName, BuildArrow(prefabs.transform)),
            Pool(GameManager.InGameLeaderboardItemPoolName, BuildInGameItem(prefabs.transform)),
            Pool(GameManager.LevelCompletedLeaderboardItemPoolName, BuildLevelCompletedItem(prefabs.transform)),
        };

        // The world is activated first because the existing comment on `Build` says `GameManager`
        // reads the arenas in its `Awake`.
        world.SetActive(true);
        cameraRoot.SetActive(true);
        managers.SetActive(true);
        canvas.SetActive(true);
        return gameManager;
    }

    // ---- plain building blocks ----

    private static GameObject Node(string name, Transform parent, bool active = true, bool rect = false)
    {
        // UI nodes get a `RectTransform` at creation. This is what makes the later casts of their
        // transforms to `RectTransform` valid.
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Passing `false` keeps local values as set. A null parent makes the object a scene root.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    private static GameObject UI(string name, Transform parent, bool active = true)
    {
        return Node(name, parent, active, true);
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text, bool active = true)
    {
        TextMeshProUGUI label = UI(name, parent, active).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Image Image(string name, Transform parent, bool active = true)
    {
        return UI(name, parent, active).AddComponent<Image>();
    }

    private static Button Button(string name, Transform parent, bool active = true)
    {
        return UI(name, parent, active).AddComponent<Button>();
    }

    private static RectTransform Rect(string name, Transform parent, bool active = true)
    {
        return (RectTransform)UI(name, parent, active).transform;
    }

    private static Material Material(Color color, string name)
    {
        // Each call makes a new material, so changing one object's color never affects another's.
        return new Material(shader) { color = color, name = name };
    }

    private static MeshRenderer Cube(string name, Transform parent, Vector3 localPosition, Vector3 scale, Color color, bool active = true)
    {
        GameObject go = Node(name, parent, active);
        go.transform.localPosition = localPosition;
        // `Box` colliders later use size 1 in local space, so this scale also becomes the
        // collider's world size.
        go.transform.localScale = scale;
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.material = Material(color, name);
        return renderer;
    }

    private static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    private static PoolManager.Pool Pool(string name, GameObject prefab)
    {
        return new PoolManager.Pool { poolName = name, prefab = prefab };
    }

    // ---- configuration ----

    private static GameManager.SnakeProperties[] Skins()
    {
        GameManager.SnakeProperties[] skins = new GameManager.SnakeProperties[SkinCount];
        for (int i = 0; i < skins.Length; i++)
        {
            // `i / 14` runs from 0 to 13/14, so the hues walk once round the wheel without
            // repeating red. For example, skin 0 is red.
            Color color = Hue((float)i / SkinCount);
            skins[i] = new GameManager.SnakeProperties
            {
                snakeMaterial = Material(color, "Skin " + i),
                meshColliderMaterial = Material(color * 0.8f, "Capture " + i),
                targetEatMaterial = Material(color, "Eat " + i),
                leaderboardFrontColor = color,
                leaderboardBottomColor = color * 0.6f,
                explosionLightParticle = color,
                explosionDarkParticle = color * 0.5f,
            };
        }
        return skins;
    }

    private static Color Hue(float h)
    {
        // This is a full-saturation, full-value hue ramp. For h = 0: r = clamp(|−3|−1) = 1, g =
        // clamp(2−2) = 0, b = clamp(2−4) = 0, which is red. For h = 1/3, h·6 = 2, giving r = 0, g
        // = 1, b = 0, which is green.
        float r = Mathf.Clamp01(Mathf.Abs(h * 6 - 3) - 1), g = Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 2)), b = Mathf.Clamp01(2 - Mathf.Abs(h * 6 - 4));
        return new Color(r, g, b, 1);
    }

    private static GameManager.GameConfigs Config()
    {
        // `levels` is only allocated here. `Build` fills its entries afterwards with the built
        // arenas.
        GameManager.GameConfigs config = new GameManager.GameConfigs
        {
            startLevelId = 1,
            levels = new GameManager.Level[LevelCount],
            cameraLerpFactor = 5,
            rotationSpeedFactorMin = 1.5f,
            rotationSpeedFactorMax = 3f,
            meshFadeOutTime = 0.5f,
            respawnCooldown = 3,
            bodyGainRatioFactor = 0.005f,
            multipleTargetsCountFactor = 0.3f,
            multipleTargetingAreaFactor = 1,
            multipleTargetingStartTime = 10,
            maxJoystickSize = 100,
            spawnHumanCount = SpawnHumanCount,
            tipTextArray = new[] { "Close a loop to eat what is inside!", "Bigger loops eat bigger things.", "Don't finish last!" },
            badgeQuestList = new List<GameManager.BadgeQuest>(),
            bodyGainRatioArray = new[] { 1f, 0.75f, 0.5f, 0.25f },
        };
        // Badge names and sprite names count from 1, giving Badge 1 to Badge 18.
        for (int i = 0; i < BadgeCount; i++)
        {
            config.badgeQuestList.Add(new GameManager.BadgeQuest { badgeName = "Badge " + (i + 1), badgeSprite = new Sprite { name = "Badge " + (i + 1) } });
        }
        // The tutorial reuses index 0's values with two overrides. It gets no arena objects of its
        // own here.
        config.tutorialLevel = LevelValues("Tutorial", 0);
        config.tutorialLevel.maxLevel = 25;
        config.tutorialLevel.lastScale = 1.5f;
        return config;
    }

    private static GameManager.Level LevelValues(string name, int index)
    {
        // Values that depend on the index grow per arena. `scoreFactor` runs from 1 at index 0 to
        // 5.5 at index 9, and `roundTime` from 70 to 88 seconds.
        return new GameManager.Level
        {
            levelName = name,
            firstSpeed = 10,
            lastSpeed = 7,
            cameraMenuZoom = 40,
            minZoom = 25,
            maxZoom = 45,
            levelUpZoom = 60,
            snakeBodyGap = 0.1f,
            firstScale = 1,
            lastScale = 2.5f,
            scoreFactor = 1 + 0.5f * index,
            targetParticleFactor = 1,
            // Near what a player who captures now and then has by this level, so that the level's loser stays beatable.
            limitScoreForLoserAI = 600 * (index + 1) * (1 + 0.5f * index),
            roundTime = 70 + 2 * index,
            startLevel = 15,
            maxLevel = 45,
        };
    }

    // ---- the arenas ----

    private static GameManager.Level BuildLevel(int index, Transform world)
    {
        // Arena names count from 1, so index 0 is Level 1.
        GameManager.Level level = LevelValues("Level " + (index + 1), index);
        GameObject root = Node("Level " + (index + 1), world);
        root.transform.position = new Vector3(index * LevelSpacing, 0, 0);

        level.levelParent = Node("levelParent", root.transform);
        // The fixed seed per arena (100 plus the index) gives every run the same layout, whatever
        // `--seed` is.
        System.Random random = new System.Random(100 + index);
        // (footprint, height, score, count); the last kind has two colliders, which makes it an obstacle to the AI.
        (float size, float height, int score, int count)[] kinds = { (0.8f, 0.8f, 100, 30), (1.6f, 1.2f, 300, 15), (3f, 2f, 1000, 6), (5f, 3f, 3000, 3) };
        // Counts of 30, 15, 6 and 3 place 54 targets per arena, smallest kind first.
        for (int k = 0; k < kinds.Length; k++)
        {
            for (int n = 0; n < kinds[k].count; n++)
            {
                // `NextDouble` in [0, 1) maps to [-1, 1), times 36, so targets fall within 36 of
                // the centre, inside walls centred at 40. Nothing here keeps targets apart from
                // each other.
                Vector3 position = new Vector3((float)(random.NextDouble() * 2 - 1) * (ArenaHalfSize - 4), 0, (float)(random.NextDouble() * 2 - 1) * (ArenaHalfSize - 4));
                // Only the largest kind (k = 3) gets the obstacle flag.
                BuildTarget("Target", level.levelParent.transform, position, kinds[k].size, kinds[k].height, kinds[k].score, k == kinds.Length - 1);
            }
        }
        for (int n = 0; n < 2; n++)
        {
            // The two icons sit at local x -5 and 5, five units up.
            Node("TargetIcon", level.levelParent.transform).AddComponent<TargetIcon>().transform.localPosition = new Vector3(n * 10 - 5, 5, 0);
        }

        level.levelStaticObjectsParent = Node("levelStaticObjectsParent", root.transform);
        // Each wall is 2 thick and 84 long, 2 more than the 80 span on either side, so the walls
        // overlap at the corners. The name doubles as the tag.
        Wall("TopEdge", level.levelStaticObjectsParent.transform, new Vector3(0, 1, ArenaHalfSize), new Vector3(ArenaHalfSize * 2 + 4, 2, 2));
        Wall("BottomEdge", level.levelStaticObjectsParent.transform, new Vector3(0, 1, -ArenaHalfSize), new Vector3(ArenaHalfSize * 2 + 4, 2, 2));
        Wall("LeftEdge", level.levelStaticObjectsParent.transform, new Vector3(-ArenaHalfSize, 1, 0), new Vector3(2, 2, ArenaHalfSize * 2 + 4));
        Wall("RightEdge", level.levelStaticObjectsParent.transform, new Vector3(ArenaHalfSize, 1, 0), new Vector3(2, 2, ArenaHalfSize * 2 + 4));

        // More spawn points than snakes, on a ring, each facing the centre.
        level.spawnPointParent = Node("spawnPointParent", root.transform).transform;
        for (int n = 0; n < SpawnHumanCount + 2; n++)
        {
            // Fourteen points spaced 2π/14, about 25.7°, apart on a ring of radius 28.
            float angle = n * Mathf.PI * 2 / (SpawnHumanCount + 2);
            Transform point = Node("SpawnPoint " + n, level.spawnPointParent).transform;
            point.localPosition = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * 28f;
            // Looking along minus the local position points each spawn at the ring's centre. This
            // holds because no parent here is rotated.
            point.rotation = Quaternion.LookRotation(-point.localPosition);
        }

        level.cameraMenuPositionParent = Node("cameraMenuPositionParent", root.transform).transform;
        for (int n = 0; n < 3; n++)
        {
            // The three menu camera positions land at (-12, 0, -6), (0, 0, 0) and (12, 0, 6).
            Node("CameraMenuPosition " + n, level.cameraMenuPositionParent).transform.localPosition = new Vector3(n * 12 - 12, 0, n * 6 - 6);
        }

        // The only hidden object is a flat gray slab, 10 by 10 and 0.1 thick, at the arena centre.
        level.hiddenObjectArray = new[] { Cube("Decor", root.transform, new Vector3(0, 0.05f, 0), new Vector3(10, 0.1f, 10), Color.gray).gameObject };
        return level;
    }

    private static void Wall(string tag, Transform parent, Vector3 position, Vector3 size)
    {
        GameObject wall = Node(tag, parent);
        wall.tag = tag;
        wall.transform.localPosition = position;
        Box(wall, Vector3.zero, size);
    }

    private static Target BuildTarget(string name, Transform parent, Vector3 position, float size, float height, int score, bool obstacle)
    {
        // The cube is lifted by half its height so its base rests on y = 0. `size` sets both
        // footprint sides.
        MeshRenderer renderer = Cube(name, parent, position + Vector3.up * (height / 2), new Vector3(size, height, size), Color.white);
        GameObject go = renderer.gameObject;
        go.tag = "Target";
        go.layer = TargetLayer;
        Target target = go.AddComponent<Target>();
        target.eatScore = score;
        target.meshRenderer = renderer;
        // Collider sizes are local, so the unit box matches the cube's scale. On obstacles the
        // second, thin box runs from local y 0 to 1.5, which reaches above the cube's top at 0.5.
        target.colliderArray = obstacle
            ? new Collider[] { Box(go, Vector3.zero, Vector3.one), Box(go, new Vector3(0, 0.75f, 0), new Vector3(0.4f, 1.5f, 0.4f)) }
            : new Collider[] { Box(go, Vector3.zero, Vector3.one) };
        return target;
    }

    // ---- snakes ----

    private enum SnakeKind
    {
        /// <summary>
        /// `Ghost` is only used for the tutorial's guide snake.
        /// </summary>
        Player, AI, Ghost
    }

    // The root (what the Snake pool spawns, the snake's parent) holds the snake, its capture mesh and, for the AI,
    // its steering point; body parts are spawned under it.
    private static Snake BuildSnake(string name, Transform parent, bool active, SnakeKind kind)
    {
        // `root` is the object the Snake pool spawns. The moving head with the `Snake` component
        // is its child `body`.
        GameObject root = Node(name, parent, active);
        GameObject body = Node("Snake", root.transform);
        body.layer = SnakeLayer;
        Snake snake = body.AddComponent<Snake>();
        if (kind == SnakeKind.Player)
        {
            snake.pController = body.AddComponent<PlayerController>();
        }
        else if (kind == SnakeKind.AI)
        {
            snake.enemyBrain = body.AddComponent<Brain>();
        }
        // The ghost gets no `Rigidbody`, and its collider starts disabled below.
        if (kind != SnakeKind.Ghost)
        {
            body.AddComponent<Rigidbody>();
        }
        snake.isGhost = kind == SnakeKind.Ghost;
        snake.thisCollider = Box(body, Vector3.zero, Vector3.one);
        // The ghost only shows the way: Snake turns the collider on for every other snake.
        snake.thisCollider.enabled = kind != SnakeKind.Ghost;

        snake.headModel = Node("headModel", body.transform).transform;
        snake.headCube1Renderer = Cube("headCube1Renderer", snake.headModel, Vector3.zero, Vector3.one, Color.white);
        snake.eyeMeshRenderer = Cube("eyeMeshRenderer", snake.headModel, new Vector3(0, 0.3f, 0.4f), new Vector3(0.6f, 0.2f, 0.2f), Color.black);

        GameObject headTrigger = Node("HeadTrigger", body.transform);
        headTrigger.tag = "HeadTrigger";
        headTrigger.AddComponent<HeadTrigger>();
        // The head trigger is a little narrower than the head's unit box, at 0.9 on x and z.
        snake.headTriggerCollider = Box(headTrigger, Vector3.zero, new Vector3(0.9f, 1, 0.9f), true);

        snake.nameText = Label3D("nameText", body.transform, 2f);
        snake.scoreText = Label3D("scoreText", body.transform, 1.4f);
        snake.badgeSpriteRenderer = Node("badgeSpriteRenderer", body.transform).AddComponent<SpriteRenderer>();
        snake.badgeSpriteRenderer.transform.localPosition = new Vector3(0, 2f, 0);
        // The three crowns share one spot above the head and start hidden.
        snake.goldCrown = Cube("goldCrown", body.transform, new Vector3(0, 1, 0), Vector3.one * 0.5f, Color.yellow, false).gameObject;
        snake.silverCrown = Cube("silverCrown", body.transform, new Vector3(0, 1, 0), Vector3.one * 0.5f, Color.gray, false).gameObject;
        snake.bronzeCrown = Cube("bronzeCrown", body.transform, new Vector3(0, 1, 0), Vector3.one * 0.5f, new Color(0.8f, 0.5f, 0.2f), false).gameObject;

        // The capture mesh hangs from the root rather than the moving head, and starts inactive.
        GameObject capture = Node("meshCollider", root.transform, false);
        snake.meshCollider = capture.AddComponent<MeshCollider>();
        capture.AddComponent<MeshFilter>();
        snake.meshColliderRenderer = capture.AddComponent<MeshRenderer>();
        capture.AddComponent<MeshColliderDetector>();
        // A kinematic body lets the capture mesh's collider report contacts without being pushed
        // by physics.
        capture.AddComponent<Rigidbody>().isKinematic = true;

        if (kind == SnakeKind.AI)
        {
            // The steering point is a trigger sphere of radius 1, also under the root so it does
            // not ride along with the head.
            GameObject point = Node("pointTrigger", root.transform);
            SphereCollider sphere = point.AddComponent<SphereCollider>();
            sphere.radius = 1f;
            sphere.isTrigger = true;
            snake.enemyBrain.pointTrigger = sphere;
            snake.enemyBrain.ownerSnake = snake;
            snake.enemyBrain.movementDecisionTimer = 1f;
        }
        return snake;
    }

    private static TextMeshPro Label3D(string name, Transform parent, float height)
    {
        TextMeshPro label = Node(name, parent).AddComponent<TextMeshPro>();
        label.transform.localPosition = new Vector3(0, height, 0);
        // Name and score labels sit 2 and 1.4 above the head, both at font size 10.
        label.fontSize = 10;
        return label;
    }

    private static GameObject BuildBodyPart(Transform prefabs)
    {
        // The prefab is named after its pool and put on the body layer, which the snake layer
        // ignores.
        GameObject part = Node(GameManager.BodyPartPoolName, prefabs);
        part.tag = "BodyPart";
        part.layer = SnakeBodyLayer;
        SnakeBody snakeBody = part.AddComponent<SnakeBody>();
        Box(part, Vector3.zero, Vector3.one);
        snakeBody.skinCubeRenderer = Cube("skinCubeRenderer", part.transform, Vector3.zero, Vector3.one, Color.white);
        return part;
    }

    // ---- the tutorial and the skin picker ----

    private static TutorialLines BuildTutorial(Transform world, TutorialPanel panel)
    {
        GameObject root = Node("Tutorial", world);
        // At x -150, the tutorial area sits one spacing to the left of Level 1.
        root.transform.position = new Vector3(-LevelSpacing, 0, 0);

        GameObject lines = Node("tutorialLines", root.transform);
        lines.transform.localPosition = new Vector3(0, 1, 8);
        TutorialLines tutorialLines = lines.AddComponent<TutorialLines>();
        // A trigger box 20 wide and 1 deep stretches across the tutorial path at z 8.
        Box(lines, Vector3.zero, new Vector3(20, 2, 1), true);

        tutorialLines.spawnPoint = Node("spawnPoint", root.transform).transform;
        tutorialLines.targetIndicator = Node("targetIndicator", root.transform).transform;
        // Three targets lie further along the path at z 16, 24 and 32. The last is larger and
        // worth 500 instead of 300.
        tutorialLines.targetArray = new[]
        {
            BuildTarget("Target 1", root.transform, new Vector3(0, 0, 16), 1.2f, 1, 300, false),
            BuildTarget("Target 2", root.transform, new Vector3(10, 0, 24), 1.2f, 1, 300, false),
            BuildTarget("Target 3", root.transform, new Vector3(-6, 0, 32), 1.6f, 1.2f, 500, false),
        };
        Snake ghost = BuildSnake("ghost", root.transform, false, SnakeKind.Ghost);
        // The ghost starts 4 units to the side of the first target, at z 16.
        ghost.transform.parent.localPosition = new Vector3(4, 0, 16);
        tutorialLines.ghost = ghost.transform.parent.gameObject;
        tutorialLines.ghostAnimator = ghost.gameObject.AddComponent<Animator>();
        // The skip button goes under the tutorial panel, which is why `BuildPanels` must run
        // before this method.
        tutorialLines.skipButton = Button("skipButton", panel.transform, false).gameObject;
        return tutorialLines;
    }

    private static void BuildColorPreview(Transform world, MainPanel mainPanel)
    {
        GameObject previews = Node("chooseColorObjects", world, false);
        // The preview snakes are kept far from the arenas at z -200 and start inactive.
        previews.transform.position = new Vector3(0, 0, -200);
        mainPanel.chooseColorObjects = previews;
        mainPanel.chooseColorSnake1 = Preview("chooseColorSnake1", previews.transform);
        mainPanel.chooseColorSnake2 = Preview("chooseColorSnake2", previews.transform);
    }

    private static ChooseColor Preview(string name, Transform parent)
    {
        ChooseColor preview = Node(name, parent).AddComponent<ChooseColor>();
        preview.meshRenderers = new MeshRenderer[4];
        for (int i = 0; i < preview.meshRenderers.Length; i++)
        {
            // The four preview cubes line up backwards along -z, from 0 to -3, like a short snake
            // body.
            preview.meshRenderers[i] = Cube("Part " + i, preview.transform, new Vector3(0, 0.5f, -i), Vector3.one, Color.white);
        }
        return preview;
    }

    // ---- the canvas ----

    private static T PanelNode<T>(string name, Transform canvas, Panel.Type type) where T : Panel
    {
        // Every panel starts inactive, and `panelType` identifies it.
        T panel = UI(name, canvas, false).AddComponent<T>();
        panel.panelType = type;
        return panel;
    }

    private static Panel[] BuildPanels(Transform canvas, UIManager uiManager)
    {
        FirstPanel first = PanelNode<FirstPanel>("firstPanel", canvas, Panel.Type.First);
        first.backgroundImageRectTransform = Rect("backgroundImageRectTransform", first.transform);
        Text("title", first.transform, "SNAKE ARENA");
        first.nameInputField = UI("nameInputField", first.transform).AddComponent<InputField>();
        first.playButton = Button("playButton", first.transform);

        MainPanel main = PanelNode<MainPanel>("mainPanel", canvas, Panel.Type.Main);
        main.bestScoreText = Text("bestScoreText", main.transform, "");
        main.bestLevelText = Text("bestLevelText", main.transform, "");
        main.bestWinStreakText = Text("bestWinStreakText", main.transform, "");
        main.badge = UI("badge", main.transform);
        main.badgeImage = Image("badgeImage", main.badge.transform);
        main.badgeNameText = Text("badgeNameText", main.badge.transform, "");
        main.nameInputField = UI("nameInputField", main.transform).AddComponent<InputField>();
        main.playButton = Button("playButton", main.transform);
        main.chooseColorLeftButton = Button("chooseColorLeftButton", main.transform);
        main.chooseColorRightButton = Button("chooseColorRightButton", main.transform);
        main.settingsButton = Button("settingsButton", main.transform);
        main.noadsButton = Button("noadsButton", main.transform);
        main.rateButton = Button("rateButton", main.transform);
        main.settingsPopup = UI("settingsPopup", main.transform, false);
        Text("settingsTitle", main.settingsPopup.transform, "SETTINGS");
        main.vibrationToggle = UI("vibrationToggle", main.settingsPopup.transform).AddComponent<Toggle>();
        main.rankingsButton = Button("rankingsButton", main.settingsPopup.transform);
        main.restoreIAPButton = Button("restoreIAPButton", main.settingsPopup.transform);
        main.settingsPopupExitButton = Button("settingsPopupExitButton", main.settingsPopup.transform);

        GamePanel game = BuildGamePanel(canvas);
        TimeOutPanel timeOut = BuildTimeOutPanel(canvas);

        TutorialPanel tutorial = PanelNode<TutorialPanel>("tutorialPanel", canvas, Panel.Type.Tutorial);
        tutorial.tutorialText = Text("tutorialText", tutorial.transform, "Draw a loop around the object!");
        tutorial.tutorialFinishText = Text("tutorialFinishText", tutorial.transform, "Well done!");
        tutorial.controlsInfo = UI("controlsInfo", tutorial.transform);
        Text("controlsInfoText", tutorial.controlsInfo.transform, "Swipe to steer");

        RatePanel rate = PanelNode<RatePanel>("ratePanel", canvas, Panel.Type.Rate);
        // The rate and lock panels are marked as pop-ups, each with its own inactive filter image.
        rate.isAlwaysPopup = true;
        rate.filterImage = UI("filterImage", rate.transform, false);
        Text("rateText", rate.transform, "Enjoying the game? Rate us!");
        rate.rateButton = Button("rateButton", rate.transform);
        rate.closeButton = Button("closeButton", rate.transform);

        Panel lockUI = PanelNode<Panel>("lockUIPanel", canvas, Panel.Type.LockUI);
        lockUI.isAlwaysPopup = true;
        lockUI.filterImage = UI("filterImage", lockUI.transform, false);
        Panel empty = PanelNode<Panel>("emptyPanel", canvas, Panel.Type.Empty);

        uiManager.gamePanel = game;
        uiManager.timeOutPanel = timeOut;
        uiManager.tutorialPanel = tutorial;
        // The array holds all eight panels. Only game, time-out and tutorial also get fields on
        // `uiManager`.
        return new Panel[] { first, main, game, timeOut, tutorial, rate, lockUI, empty };
    }

    private static Transform[] Slots(string name, Transform parent)
    {
        Transform[] slots = new Transform[LeaderboardSlots];
        for (int i = 0; i < slots.Length; i++)
        {
            // Slots are named `leaderboardPosition 0` to `12` and built through `Rect`, so each
            // one is a `RectTransform`.
            slots[i] = Rect(name + " " + i, parent);
        }
        return slots;
    }

    private static GamePanel BuildGamePanel(Transform canvas)
    {
        GamePanel game = PanelNode<GamePanel>("gamePanel", canvas, Panel.Type.Game);
        Transform t = game.transform;
        game.timerParent = UI("timerParent", t);
        game.timerBackgroundImage = Image("timerBackgroundImage", game.timerParent.transform);
        game.timerSkullBackgroundImage = Image("timerSkullBackgroundImage", game.timerParent.transform);
        game.skullObject = UI("skullObject", game.timerParent.transform);
        game.timerText = Text("timerText", game.timerParent.transform, "");
        game.timerNameText = Text("timerNameText", game.timerParent.transform, "");
        game.respawnTimerText = Text("respawnTimerText", t, "", false);
        game.playersLeftText = Text("playersLeftText", t, "", false);
        game.revivedText = Text("revivedText", t, "", false);
        game.warningTimeParentRectTransform = Rect("warningTimeParentRectTransform", t);
        Transform warning = game.warningTimeParentRectTransform;
        game.warningTimeImage = Image("warningTimeImage", warning);
        game.warningTimeImage.gameObject.AddComponent<Animator>();
        game.warningTimeBackground = Image("warningTimeBackground", warning);
        game.timeIconImage = Image("timeIconImage", warning);
        game.remainingCountText = Text("remainingCountText", warning, "", false);
        game.warningTimerText = Text("warningTimerText", warning, "", false);
        game.earnedBadgeObject = UI("earnedBadgeObject", t, false);
        game.earnedBadgeImage = Image("earnedBadgeImage", game.earnedBadgeObject.transform);
        game.earnedBadgeNameText = Text("earnedBadgeNameText", game.earnedBadgeObject.transform, "");
        game.controlsInfo = UI("controlsInfo", t, false);
        game.controlsAnimationText = Text("controlsAnimationText", game.controlsInfo.transform, "Swipe to steer");
        game.controlsAnimationImage = Image("controlsAnimationImage", game.controlsInfo.transform);
        game.tipBannerObject = UI("tipBannerObject", t);
        game.tipText = Text("tipText", game.tipBannerObject.transform, "");
        game.backgroundFilter = UI("backgroundFilter", t, false);
        // The leaderboard sits beside the panel, active from the start: its items are spawned into it before the
        // Game panel is shown, and they need their Awake.
        game.leaderboard = UI("leaderboard", canvas).transform;
        game.leaderboardPositionArray = Slots("leaderboardPosition", game.leaderboard);
        // These casts succeed because `Slots` builds every slot with a `RectTransform`.
        game.leaderboardPositionRectTransformArray = Array.ConvertAll(game.leaderboardPositionArray, s => (RectTransform)s);
        game.skullIconRectTransform = Rect("skullIconRectTransform", game.leaderboard);
        game.idleLeaderboardItems = UI("idleLeaderboardItems", t, false).transform;
        game.gainScoreParent = UI("gainScoreParent", t).transform;
        game.snakeArrowIndicators = UI("snakeArrowIndicators", t).transform;
        return game;
    }

    private static TimeOutPanel BuildTimeOutPanel(Transform canvas)
    {
        TimeOutPanel panel = PanelNode<TimeOutPanel>("timeOutPanel", canvas, Panel.Type.TimeOut);
        Transform t = panel.transform;
        panel.particleCameraObject = UI("particleCameraObject", t);
        panel.particleImageObject = UI("particleImageObject", t);
        panel.starParticle = UI("starParticle", panel.particleImageObject.transform);
        panel.rainParticle = UI("rainParticle", panel.particleImageObject.transform);
        panel.snakeRectTransform = Rect("snakeRectTransform", t);
        panel.bannerObject = UI("bannerObject", t);
        panel.bannerLevelText = Text("bannerLevelText", panel.bannerObject.transform, "");
        panel.completedText = Text("completedText", panel.bannerObject.transform, "");
        panel.hiddenBannerObject = UI("hiddenBannerObject", t);
        panel.bannerShineObject = UI("bannerShineObject", t);
        // The cast holds because `UI` builds the node with a `RectTransform`.
        panel.bannerShineRectTransform = (RectTransform)panel.bannerShineObject.transform;
        panel.tipBannerRectTransform = Rect("tipBannerRectTransform", t);
        panel.tipText = Text("tipText", panel.tipBannerRectTransform, "");
        panel.leaderboardParentRectTransform = Rect("leaderboardParentRectTransform", t);
        panel.leaderboardPositionArray = Slots("leaderboardPosition", panel.leaderboardParentRectTransform);
        panel.skullIconRectTransform = Rect("skullIconRectTransform", panel.leaderboardParentRectTransform);
        panel.trophyImage = Image("trophyImage", t);
        panel.skullImage = Image("skullImage", t);
        panel.eliminatedText = Text("eliminatedText", t, "Last place is eliminated!");

        panel.buttonsRectTransform = Rect("buttonsRectTransform", t);
        Transform buttons = panel.buttonsRectTransform;
        panel.nextLevelButtonsObject = UI("nextLevelButtonsObject", buttons);
        panel.nextLevelButton = Button("nextLevelButton", panel.nextLevelButtonsObject.transform);
        panel.nextLevelText = Text("nextLevelText", panel.nextLevelButton.transform, "");
        panel.versusWinsIconObject = UI("versusWinsIconObject", panel.nextLevelButtonsObject.transform);
        panel.versusWinsText = Text("versusWinsText", panel.versusWinsIconObject.transform, "");
        panel.versusIconObject = UI("versusIconObject", panel.nextLevelButtonsObject.transform);
        panel.claimBadgeButton = Button("claimBadgeButton", panel.nextLevelButtonsObject.transform);
        panel.badgeImage = Image("badgeImage", panel.claimBadgeButton.transform);
        Text("claimBadgeText", panel.claimBadgeButton.transform, "CLAIM BADGE");
        panel.claimBadgeButtonAndroidDetails = UI("claimBadgeButtonAndroidDetails", panel.claimBadgeButton.transform);
        panel.claimBadgeButtonIOSDetails = UI("claimBadgeButtonIOSDetails", panel.claimBadgeButton.transform);
        panel.timerObject = UI("timerObject", panel.nextLevelButtonsObject.transform);
        panel.timerStaticText = Text("timerStaticText", panel.timerObject.transform, "");
        panel.timerText = Text("timerText", panel.timerObject.transform, "");
        panel.timerWarningObject = UI("timerWarningObject", panel.timerObject.transform);

        panel.menuButtonsObject = UI("menuButtonsObject", buttons);
        panel.menuButton = Button("menuButton", panel.menuButtonsObject.transform);
        panel.skipLevelButton = Button("skipLevelButton", panel.menuButtonsObject.transform);
        Text("skipLevelText", panel.skipLevelButton.transform, "SKIP LEVEL");
        panel.reviveHeartParent = UI("reviveHeartParent", panel.skipLevelButton.transform).transform;
        panel.reviveHeartImage = Image("reviveHeartImage", panel.reviveHeartParent);
        panel.skipLevelButtonAndroidDetails = UI("skipLevelButtonAndroidDetails", panel.skipLevelButton.transform);
        panel.skipLevelButtonIOSDetails = UI("skipLevelButtonIOSDetails", panel.skipLevelButton.transform);
        return panel;
    }

    // ---- UI prefabs ----

    private static GameObject BuildArrow(Transform prefabs)
    {
        // Each UI prefab is named after its pool and built active under the inactive holder.
        GameObject arrow = UI(GameManager.SnakeArrowIndicatorPoolName, prefabs);
        arrow.AddComponent<Image>();
        arrow.AddComponent<SnakeArrowIndicator>();
        return arrow;
    }

    private static GameObject BuildInGameItem(Transform prefabs)
    {
        GameObject go = UI(GameManager.InGameLeaderboardItemPoolName, prefabs);
        InGameLeaderboardItem item = go.AddComponent<InGameLeaderboardItem>();
        // The bar images share one `RectTransform` parent, so resizing the bar also resizes its
        // front, bottom and hidden layers.
        item.barRectTransform = Rect("barRectTransform", go.transform);
        item.barFrontImage = Image("barFrontImage", item.barRectTransform);
        item.barBottomImage = Image("barBottomImage", item.barRectTransform);
        item.hiddenBarImage = Image("hiddenBarImage", item.barRectTransform);
        item.scoreRectTransform = Rect("scoreRectTransform", go.transform);
        item.scoreShadowText = Text("scoreShadowText", item.scoreRectTransform, "");
        item.scoreText = Text("scoreText", item.scoreRectTransform, "");
        item.playerIndicatorObject = UI("playerIndicatorObject", go.transform);
        return go;
    }

    private static GameObject BuildLevelCompletedItem(Transform prefabs)
    {
        GameObject go = UI(GameManager.LevelCompletedLeaderboardItemPoolName, prefabs);
        LevelCompletedLeaderboardItem item = go.AddComponent<LevelCompletedLeaderboardItem>();
        // The completed-level item has a name and a shadow name instead of a hidden bar and a
        // score shadow.
        item.barRectTransform = Rect("barRectTransform", go.transform);
        item.barFrontImage = Image("barFrontImage", item.barRectTransform);
        item.barBottomImage = Image("barBottomImage", item.barRectTransform);
        item.scoreRectTransform = Rect("scoreRectTransform", go.transform);
        item.scoreText = Text("scoreText", item.scoreRectTransform, "");
        item.nameText = Text("nameText", go.transform, "");
        item.nameShadowText = Text("nameShadowText", go.transform, "");
        item.playerIndicatorObject = UI("playerIndicatorObject", go.transform);
        return go;
    }
}
