/*
 * Plays the game's jobs through a Play object, whose session taps named buttons, types, toggles,
 * holds keys, drags and waits in simulated seconds. After acting, each test reads back the top
 * panel, the session's screen text, the saved state, PlayerPrefs, live game objects, printed
 * console lines and logged SDK calls. A few tests set GameManager or Brain fields directly, some
 * of them private ones by reflection, to force a case that normal play reaches only by chance.
 * xUnit builds a new instance for each fact and disposes it afterwards, so every test ends by
 * checking that Engine gathered no script errors.
 */
using System;
using System.Linq;
using System.Reflection;
using DalraVo.TransportLayer;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md, played from the start's own scene.
/// </summary>
public class JobTests : IDisposable
{
    // No script threw along the way (Unity would have logged it and gone on).
    public void Dispose()
    {
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Launch_ShowsFirstPanel_ThenMainMenuWithProgress()
    {
        // With no save the first panel opens; once the tutorial is marked finished, the game
        // starts on the main menu instead.
        Assert.Equal(Panel.Type.First, new Play().Top);

        Play play = new Play(new SaveState { isTutorialFinished = true, bestScore = 1234567, bestLevel = 7, bestWinStreak = 3, equippedBadgeIndex = 2 });
        string screen = play.session.Screen();
        Assert.Equal(Panel.Type.Main, play.Top);
        // Numbers are grouped with dots, so 1234567 reads 1.234.567.
        Assert.Contains("bestScoreText: Best: 1.234.567", screen);
        Assert.Contains("bestLevelText: Level: 7", screen);
        Assert.Contains("bestWinStreakText: Win Streak: 3", screen);
        // The badge name is the saved index plus one: index 2 shows as Badge 3.
        Assert.Contains("badgeNameText: Badge 3", screen);
    }

    [Fact]
    public void PlayerName_IsSavedAndWorn_AndEmptyFallsBackAtTheNextStart()
    {
        Play play = new Play();
        play.session.Type("nameInputField", "Ann");
        Assert.Equal("Ann", play.Player.snakeName);
        // Typing stores the name at once, both on the player's snake and in PlayerPrefs, with no
        // confirm step.
        Assert.Equal("Ann", PlayerPrefs.GetString("PlayerName"));

        play = Play.Menu();
        play.session.Type("nameInputField", "");
        play.StartRound();
        // An empty entry still leaves the snake with a non-empty name, the same one that
        // PlayerPrefs then holds.
        Assert.NotEqual("", play.Player.snakeName);
        Assert.Equal(PlayerPrefs.GetString("PlayerName"), play.Player.snakeName);
    }

    [Fact]
    public void Tutorial_PausesAtTheTrigger_CapturesEachTarget_ThenStartsTheFirstLevel()
    {
        Play play = new Play();
        TutorialLines tutorial = play.Game.tutorialLines;
        play.session.Tap("playButton");
        play.session.Wait(1.5f);
        // About 1.5 s into the tutorial run the game pauses and the ghost hint appears.
        Assert.Equal(GameManager.GameState.PAUSED, play.Game.gameState);
        Assert.True(tutorial.ghost.activeSelf);

        for (int i = 0; i < tutorial.targetArray.Length; i++)
        {
            play.Circle(tutorial.targetArray[i].transform.position);
            Assert.True(tutorial.targetArray[i].isEaten);
            if (i + 1 < tutorial.targetArray.Length)
            {
                // Wait(0) runs a single update, so the indicator has moved on to the next target's
                // z before the check.
                play.session.Wait(0);
                Assert.Equal(tutorial.targetArray[i + 1].transform.localPosition.z, tutorial.targetIndicator.localPosition.z);
            }
        }
        Assert.True(play.Saved.isTutorialFinished);
        Assert.False(play.Saved.isSkippedTutorial);
        // Saved only after the last target is eaten, and marked as played rather than skipped.
        Assert.True(play.Saved.tutorialTime > 0);

        play.session.Wait(1.5f);
        Assert.Equal(Panel.Type.Game, play.Top);
        Assert.Equal(1, play.Game.currentLevelCount);
    }

    [Fact]
    public void SkipTutorial_AppearsAfterTwentySeconds_AndStartsTheFirstLevel()
    {
        Play play = new Play();
        play.session.Tap("playButton");
        play.session.Wait(19f);
        // At 19 s the skip button is not yet tappable, so tapping it throws; after 1.5 s more, at
        // 20.5 s, it works.
        Assert.Throws<ArgumentException>(() => play.session.Tap("skipButton"));
        play.session.Wait(1.5f);
        play.session.Tap("skipButton");
        Assert.True(play.Saved.isTutorialFinished && play.Saved.isSkippedTutorial);

        play.session.Wait(1.5f);
        Assert.Equal(Panel.Type.Game, play.Top);
        Assert.Equal(1, play.Game.currentLevelCount);
    }

    [Fact]
    public void StartMatch_SpawnsNamedSkinnedOpponents_CountsDown_ThenRuns()
    {
        Play play = Play.Menu();
        play.session.Tap("playButton");
        Assert.Equal(GameManager.GameState.PAUSED, play.Game.gameState);
        // A new match starts paused behind a 3 second countdown, and the 3.2 s wait below lets
        // that countdown run out.
        Assert.Contains("respawnTimerText: 3", play.session.Screen());
        // One snake per spawned opponent plus the player; arrows point only at opponents, while
        // the leaderboard lists everyone.
        Assert.Equal(Scene.SpawnHumanCount + 1, play.Game.snakeList.Count);
        Assert.All(play.Game.snakeList.Where(s => s != play.Player), s =>
        {
            Assert.NotEqual("", s.snakeName);
            Assert.NotEqual(play.Player.snakePropertyIndex, s.snakePropertyIndex);
        });
        Assert.Equal(Scene.SpawnHumanCount, play.Game.snakeArrowIndicatorList.Count);
        Assert.Equal(Scene.SpawnHumanCount + 1, play.Game.leaderboardItemList.Count);

        play.session.Wait(3.2f);
        Assert.Equal(GameManager.GameState.GAME, play.Game.gameState);
    }

    [Fact]
    public void Steer_KeysAndDragTurnTheSnake_WhichAlwaysMovesAhead_InsideTheWalls()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.session.Key(KeyCode.D, 0.5f);
        Assert.True(Vector3.Angle(play.Player.headModel.forward, Vector3.right) < 1);
        // The right wall's inner face is at ArenaHalfSize - 1; the head is a unit wide.
        play.session.Key(KeyCode.D, 10f);
        // Ten more seconds of D drive the head into the right wall, where it stays; the x is
        // compared to one decimal place.
        Assert.Equal(Scene.ArenaHalfSize - 1.5f, play.Player.transform.position.x, 1);

        Vector3 start = play.Player.transform.position;
        play.session.Drag(0, 300, 0.5f);
        Assert.True(Vector3.Angle(play.Player.headModel.forward, Vector3.forward) < 1);
        play.session.Wait(1f);
        // Measured from before the drag, so the distance covers the 0.5 s drag plus the 1 s with
        // no input, during which the snake still moves.
        Assert.InRange(Vector3.Distance(start, play.Player.transform.position), 12f, 16f);
    }

    [Fact]
    public void Capture_EatsTheTargetInsideTheLoop_WithScoreGrowthBurstPopUpAndHaptic()
    {
        Play play = Play.Menu();
        play.StartRound();
        // The nearest level-0 target worth 300 points.
        Target target = play.Game.gameConfig.levels[0].targetArray.OrderBy(t => Vector3.Distance(t.transform.position, play.Player.transform.position)).First(t => t.eatScore == 300);
        float scale = play.Player.transform.localScale.x, speed = play.Player.movementSpeed;
        // Printed captures console output during the action, which is where the haptic line
        // appears.
        string printed = Play.Printed(() => play.Circle(target.transform.position));

        Assert.True(target.isEaten);
        Assert.True(play.Player.score >= 300);
        Assert.True(play.Player.currentLevel > play.Game.gameConfig.levels[0].startLevel);
        // The body grows one part per level, so the count of parts tracks currentLevel.
        Assert.Equal(play.Player.currentLevel, play.Player.bodyParts.Count);
        Assert.True(play.Player.transform.localScale.x > scale);
        play.session.Wait(0.1f);
        // Speed is read 0.1 s after the capture, not straight after it.
        Assert.True(play.Player.movementSpeed > speed);
        Assert.Contains(UIManager.Instance.gamePanel.gainScoreParent.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text.StartsWith("+"));
        Assert.Contains("[haptics] LightImpact", printed);
    }

    [Fact]
    public void AIOpponents_WanderEatAndGainHiddenScore_AndStayInsideTheWalls()
    {
        Play play = Play.Menu();
        play.StartRound();
        Snake[] ais = play.Game.snakeList.Where(s => s != play.Player).ToArray();

        // A target dropped off screen is credited once, though the multiple targeting round it finds it too.
        Brain brain = ais[0].enemyBrain;
        // These three settings make the AI enter multiple targeting at once, rather than by chance
        // and later on.
        play.Game.gameConfig.multipleTargetingStartTime = 0;
        brain.failLevelId = Scene.LevelCount;
        brain.multipleTargetingChance = 1;
        Target[] targets = play.Game.GetCurrentLevel().targetArray;
        // The farthest uneaten 100-point target from the player; the AI is then set on top of it,
        // keeping its own height.
        Target target = targets.Where(t => !t.isEaten && t.eatScore == 100).OrderBy(t => Vector3.Distance(t.transform.position, play.Player.transform.position)).Last();
        ais[0].transform.position = new Vector3(target.transform.position.x, ais[0].transform.position.y, target.transform.position.z);
        Assert.False(brain.IsTargetOrSnakeVisible(target));
        bool[] eaten = targets.Select(t => t.isEaten).ToArray();
        int score = ais[0].score;
        // Sets the private currentTarget and calls the private ResetTargeting(true) by reflection,
        // the path that credits the dropped target.
        typeof(Brain).GetField("currentTarget", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(brain, target);
        typeof(Brain).GetMethod("ResetTargeting", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(brain, new object[] { true });
        Assert.True(target.isEaten && targets.Count(t => t.isEaten) - eaten.Count(e => e) > 1);
        // The score gained must equal one credit per newly eaten target: for eatScore 100 and a
        // scoreFactor of 1.5, CalculateNewEatScore gets RoundToInt(150) = 150. A target counted
        // twice would make the gain larger.
        Assert.Equal(targets.Where((t, i) => t.isEaten && !eaten[i]).Sum(t => brain.CalculateNewEatScore(Mathf.RoundToInt(t.eatScore * play.Game.GetCurrentLevel().scoreFactor))), ais[0].score - score);

        Vector3[] start = ais.Select(s => s.transform.position).ToArray();
        float[] farthest = new float[ais.Length];
        bool targeting = false;
        // Sixty one-second steps record whether any AI was ever Targeting and how far each one got
        // from its start.
        for (int i = 0; i < 60; i++)
        {
            play.session.Wait(1f);
            targeting |= ais.Any(s => s.enemyBrain.state == Brain.AIState.Targeting);
            for (int a = 0; a < ais.Length; a++)
            {
                farthest[a] = Mathf.Max(farthest[a], Vector3.Distance(ais[a].transform.position, start[a]));
            }
        }
        Assert.True(targeting);
        Assert.All(farthest, d => Assert.True(d > 5));
        Assert.True(ais.Count(s => s.score > 0) >= 3);
        // The larger of |x| and |z| bounds the square arena, so it must stay within the walls'
        // inner face at ArenaHalfSize - 1.
        Assert.All(ais, s => Assert.InRange(Mathf.Max(Mathf.Abs(s.transform.position.x), Mathf.Abs(s.transform.position.z)), 0, Scene.ArenaHalfSize - 1));
    }

    [Fact]
    public void LiveRanking_CrownsTheTopThree_TimerShowsTheLast_AndWarns()
    {
        Play play = Play.Menu();
        play.StartRound();
        GameManager game = play.Game;
        // Equal scores put the middle bars at the top, not at NaN.
        game.snakeList.ForEach(s => s.score = 500);
        play.session.Wait(0.05f);
        Assert.All(game.leaderboardItemList, i => Assert.False(float.IsNaN(i.barRectTransform.anchoredPosition.y)));

        play.Rank(1);
        play.session.Wait(6f);
        // Finds the snake shown at leaderboard position i by matching its id.
        Snake Listed(int i) => game.snakeList.Find(s => s.id == game.listedIds[i]);
        Assert.Equal(play.Player.id, game.listedIds[0]);
        Assert.True(Listed(0).goldCrown.activeSelf && Listed(1).silverCrown.activeSelf && Listed(2).bronzeCrown.activeSelf);
        Assert.False(Listed(3).goldCrown.activeSelf || Listed(3).silverCrown.activeSelf || Listed(3).bronzeCrown.activeSelf);
        string last = Listed(game.listedIds.Count - 1).snakeName;
        // Names longer than seven characters are cut to seven and given a dot, so Snakeling shows
        // as Snakeli.
        Assert.Contains("timerNameText: " + (last.Length > 7 ? last.Substring(0, 7) + "." : last), play.session.Screen());

        // Half-second steps until the round timer drops to 59 or below, when the remaining count
        // reads 60.
        while (game.roundTimer > 59)
        {
            play.session.Wait(0.5f);
        }
        Assert.Contains("remainingCountText: 60", play.session.Screen());
        while (game.roundTimer > 4)
        {
            play.session.Wait(0.5f);
        }
        // Once the timer is at 4 or below, the warning shows seconds with two decimals and a
        // trailing " !".
        Assert.Matches(@"warningTimerText: 3\.\d\d !", play.session.Screen());
    }

    [Fact]
    public void LevelCompleted_ShowsResults_ThenNextLevelAfterAnInterstitial()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.Rank(5);
        play.FinishRound();
        string screen = play.session.Screen();
        Assert.Equal(Panel.Type.TimeOut, play.Top);
        Assert.Contains("completedText: COMPLETED!", screen);
        // Splitting on "result:" gives one more piece than there are matches, so Length - 1 counts
        // the result rows: one per snake.
        Assert.Equal(Scene.SpawnHumanCount + 1, screen.Split("result:").Length - 1);
        int count = play.Game.snakeList.Count;

        play.session.Tap("nextLevelButton");
        Assert.True(Play.Logged("[ads] interstitial shown"));
        Assert.Equal(2, play.Game.currentLevelCount);
        // The second level played has id 1.
        Assert.Equal(1, play.Game.GetCurrentLevelId());
        play.session.Wait(3.2f);
        Assert.Equal(GameManager.GameState.GAME, play.Game.gameState);
        // The next level never brings back more live snakes than the previous one had.
        Assert.True(play.Game.snakeList.Count(s => !s.isDead) <= count);
    }

    [Fact]
    public void Failed_SkipLevelRevivesIntoTheNextLevel()
    {
        Play play = Play.Menu();
        play.StartRound();
        // Last place fails the level, while fifth place in the test above still completes it.
        play.Rank(Scene.SpawnHumanCount + 1);
        play.FinishRound(8f);
        Assert.Contains("completedText: FAILED!", play.session.Screen());

        play.session.Tap("skipLevelButton");
        // Skipping a failed level plays a rewarded ad tagged revive, then moves on to the next
        // level.
        Assert.True(Play.Logged("[ads] rewarded shown: revive"));
        play.session.Wait(0.1f);
        Assert.Equal(2, play.Game.currentLevelCount);
        Assert.True(play.Player.isStartingFromRevive);
        Assert.Equal(Panel.Type.Game, play.Top);
    }

    [Fact]
    public void BadgeQuest_ClaimedInTheTopThree_IsEquippedAndShown()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.Rank(1);
        play.FinishRound();
        play.session.Tap("claimBadgeButton");
        Assert.True(Play.Logged("[ads] rewarded shown: claimBadge"));
        play.session.Wait(0.5f);
        // A first-place finish lets the player claim the badge through a rewarded ad; it is then
        // unlocked and equipped as index 1, shown as Badge 2.
        Assert.Equal(1, play.Saved.equippedBadgeIndex);
        Assert.Contains(1, play.Saved.unlockedBadgeIndexList);
        Assert.Contains("earnedBadgeNameText: Badge 2", play.session.Screen());
        Assert.Same(play.Game.gameConfig.badgeQuestList[1].badgeSprite, play.Player.badgeSpriteRenderer.sprite);

        // Still equipped after a restart.
        Assert.Contains("badgeNameText: Badge 2", play.Restart().session.Screen());
    }

    [Fact]
    public void HeadToHead_FollowsTheLastLevel_AndAWinCountsInTheStreak()
    {
        Play play = Play.Menu();
        play.StartRound();
        // Marking the current level as the last one makes the result screen offer a duel next.
        play.Game.currentLevelCount = Scene.LevelCount;
        play.Rank(5);
        play.FinishRound();
        Assert.Contains("nextLevelText: NEXT DUEL", play.session.Screen());

        play.session.Tap("nextLevelButton");
        play.session.Wait(3.2f);
        Assert.Equal(Scene.LevelCount + 1, play.Game.currentLevelCount);
        // Right after the countdown, the duel's timer still equals versusModeRoundTime when
        // rounded to whole seconds.
        Assert.Equal(play.Game.gameConfig.versusModeRoundTime, play.Game.roundTimer, 0);
        Assert.Equal(2, play.Game.snakeList.Count);
        play.Rank(1);
        play.FinishRound();
        Assert.Equal(1, play.Saved.totalWinsCount);
        // Winning the duel counts as both a win and a streak of one.
        Assert.Equal(1, play.Saved.bestWinStreak);
        Assert.Contains("versusWinsText: 1", play.session.Screen());
    }

    [Fact]
    public void Rate_OpensOnceOverLevelCompletedFromLevelFive_AndTheMenuButtonRates()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.Game.currentLevelCount = 5;
        play.Rank(1);
        play.FinishRound(8f);
        // From level five on, a first-place finish puts the rate panel over the results; rating
        // closes it and leaves TimeOut on top.
        Assert.Equal(Panel.Type.Rate, play.Top);
        play.session.Tap("rateButton");
        Assert.True(Play.Logged("[rating] rate (native popup: True)"));
        Assert.Equal(Panel.Type.TimeOut, play.Top);

        play = Play.Menu();
        play.session.Tap("rateButton");
        // The menu's rate button logs that no native popup was used, and it still stores GameRated
        // as 1.
        Assert.True(Play.Logged("[rating] rate (native popup: False)"));
        Assert.Equal(1, PlayerPrefs.GetInt("GameRated"));
    }

    [Fact]
    public void SkinColour_SlidesThePreviewsAndSaves_AndThePlayerWearsIt()
    {
        Play play = Play.Menu();
        MainPanel main = (MainPanel)UIManager.Instance.panels.First(p => p is MainPanel);
        GameManager.SnakeProperties[] skins = play.Game.snakeProperties;
        play.session.Tap("chooseColorRightButton");
        Assert.Equal(1, play.Saved.defaultSkinColorId);
        // Tapping right saves skin 1 and puts its material on the second preview straight away;
        // after 0.4 s that preview has slid to the centre.
        Assert.Same(skins[1].snakeMaterial, main.chooseColorSnake2.meshRenderers[0].material);
        play.session.Wait(0.4f);
        Assert.Equal(Vector3.zero, main.chooseColorSnake2.transform.localPosition);
        play.session.Tap("chooseColorLeftButton");
        play.session.Wait(0.4f);
        play.session.Tap("chooseColorLeftButton");
        // Starting from 1, two left taps pass through 0 and wrap round to the last skin.
        Assert.Equal(skins.Length - 1, play.Saved.defaultSkinColorId);

        play.StartRound();
        Assert.Same(skins[skins.Length - 1].snakeMaterial, play.Player.headCube1Renderer.material);
        // The round's snake wears the saved skin on its head and on its body parts.
        Assert.Same(skins[skins.Length - 1].snakeMaterial, play.Player.bodyParts[0].skinCubeRenderer.material);
    }

    [Fact]
    public void Settings_OpenAndClose_VibrationGatesHaptics_AndPressesAreReported()
    {
        Play play = Play.Menu();
        play.session.Tap("settingsButton");
        Assert.Contains("vibrationToggle [on]", play.session.Screen());
        play.session.Toggle("vibrationToggle");
        Assert.False(play.Saved.isActiveVibration);
        // Once vibration is off, Vibrate prints nothing, unlike the capture test, which prints a
        // LightImpact haptic.
        Assert.Equal("", Play.Printed(() => play.Game.Vibrate(MoreMountains.NiceVibrations.HapticTypes.LightImpact)));

        int logged = TransportLayer.Log.Count;
        play.session.Tap("rankingsButton");
        // The rankings button adds nothing to the transport log, while noads and restore add
        // analytics events.
        Assert.Equal(logged, TransportLayer.Log.Count);
        play.session.Tap("noadsButton");
        play.session.Tap("restoreIAPButton");
        Assert.True(Play.Logged("[analytics] UI_Button_MainMenu_NoAds") && Play.Logged("[analytics] UI_Button_Settings_RestoreIAP"));
        play.session.Tap("settingsPopupExitButton");
        // Closing the popup takes the toggle off the screen.
        Assert.DoesNotContain("vibrationToggle", play.session.Screen());
    }

    [Fact]
    public void ProgressKept_AcrossARestart()
    {
        Play play = Play.Menu();
        play.session.Tap("chooseColorRightButton");
        play.session.Tap("settingsButton");
        play.session.Toggle("vibrationToggle");
        play.StartRound();
        play.Rank(1);
        play.FinishRound();

        play = play.Restart();
        // A first place in level 1 saves this best score, and the skin and vibration choices made
        // before the round are kept as well.
        Assert.Equal(12500000, play.Saved.bestScore);
        Assert.Equal(1, play.Saved.bestLevel);
        Assert.Equal(1, play.Saved.defaultSkinColorId);
        Assert.False(play.Saved.isActiveVibration);
        Assert.True(play.Saved.isTutorialFinished);
        Assert.Contains("bestScoreText: Best: 12.500.000", play.session.Screen());
    }

    [Fact]
    public void BackButton_OnceShowsTheToast_TwiceQuits()
    {
        Play play = Play.Menu();
        Assert.Contains("[toast] Press back again to exit", Play.Printed(() => play.session.Key(KeyCode.Escape, 0)));
        // One Escape only shows the toast; a second one quits.
        Assert.False(play.session.Quit);
        play.session.Key(KeyCode.Escape, 0);
        Assert.True(play.session.Quit);
    }

    [Fact]
    public void SdkReports_ReachTheSdk()
    {
        Play play = Play.Menu();
        Assert.True(Play.Logged("[ads] banner created") && Play.Logged("[ads] rewarded requested"));
        // At the menu the banner and rewarded ads are set up, but notifications are not.
        Assert.False(Play.Logged("[notifications] initialized"));
        play.StartRound();
        Assert.True(Play.Logged("[ads] interstitial requested") && Play.Logged("[analytics] UI_Button_MainMenu_Play") && Play.Logged("[tracking] afdou5 {level=1}"));
        play.Rank(Scene.SpawnHumanCount + 1);
        play.FinishRound(8f);
        play.session.Tap("menuButton");
        Assert.True(Play.Logged("[ads] interstitial shown") && Play.Logged("[tracking] ivpypo {mediation=mopub, network=na, lineItem=na}"));
        Assert.Equal(1, play.Saved.interstitialCount);
        // Going back to the menu after a failed round shows an interstitial and raises the saved
        // count to 1, with the lock panel on top; the 1.1 s wait lets that lock clear before the
        // next round.
        Assert.Equal(Panel.Type.LockUI, play.Top);
        play.session.Wait(1.1f);

        play.StartRound();
        play.Rank(Scene.SpawnHumanCount + 1);
        play.FinishRound(8f);
        play.session.Tap("menuButton");
        // Notifications are set up only after the second trip back to the menu.
        Assert.True(Play.Logged("[notifications] initialized"));
    }
}
