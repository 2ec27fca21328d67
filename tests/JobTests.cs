using System;
using System.Linq;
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
        Assert.Equal(Panel.Type.First, new Play().Top);

        Play play = new Play(new SaveState { isTutorialFinished = true, bestScore = 1234567, bestLevel = 7, bestWinStreak = 3, equippedBadgeIndex = 2 });
        string screen = play.session.Screen();
        Assert.Equal(Panel.Type.Main, play.Top);
        Assert.Contains("bestScoreText: Best: 1.234.567", screen);
        Assert.Contains("bestLevelText: Level: 7", screen);
        Assert.Contains("bestWinStreakText: Win Streak: 3", screen);
        Assert.Contains("badgeNameText: Badge 3", screen);
    }

    [Fact]
    public void PlayerName_IsSavedAndWorn_AndEmptyFallsBackAtTheNextStart()
    {
        Play play = new Play();
        play.session.Type("nameInputField", "Ann");
        Assert.Equal("Ann", play.Player.snakeName);
        Assert.Equal("Ann", PlayerPrefs.GetString("PlayerName"));

        play = Play.Menu();
        play.session.Type("nameInputField", "");
        play.StartRound();
        Assert.Equal("boas.io", play.Player.snakeName);
    }

    [Fact]
    public void Tutorial_PausesAtTheTrigger_CapturesEachTarget_ThenStartsTheFirstLevel()
    {
        Play play = new Play();
        TutorialLines tutorial = play.Game.tutorialLines;
        play.session.Tap("playButton");
        play.session.Wait(1.5f);
        Assert.Equal(GameManager.GameState.PAUSED, play.Game.gameState);
        Assert.True(tutorial.ghost.activeSelf);

        foreach (Target target in tutorial.targetArray)
        {
            play.Circle(target.transform.position);
            Assert.True(target.isEaten);
        }
        Assert.True(play.Saved.isTutorialFinished);
        Assert.False(play.Saved.isSkippedTutorial);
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
        Assert.Contains("respawnTimerText: 3", play.session.Screen());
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
    public void Steer_KeysAndDragTurnTheSnake_WhichAlwaysMovesAhead()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.session.Key(KeyCode.D, 0.5f);
        Assert.True(Vector3.Angle(play.Player.headModel.forward, Vector3.right) < 1);

        Vector3 start = play.Player.transform.position;
        play.session.Drag(0, 300, 0.5f);
        Assert.True(Vector3.Angle(play.Player.headModel.forward, Vector3.forward) < 1);
        play.session.Wait(1f);
        Assert.InRange(Vector3.Distance(start, play.Player.transform.position), 12f, 16f);
    }

    [Fact]
    public void Capture_EatsTheTargetInsideTheLoop_WithScoreGrowthBurstPopUpAndHaptic()
    {
        Play play = Play.Menu();
        play.StartRound();
        Target target = play.Game.gameConfig.levels[0].targetArray.OrderBy(t => Vector3.Distance(t.transform.position, play.Player.transform.position)).First(t => t.eatScore == 3);
        float scale = play.Player.transform.localScale.x, speed = play.Player.movementSpeed;
        string printed = Play.Printed(() => play.Circle(target.transform.position));

        Assert.True(target.isEaten);
        Assert.True(play.Player.score >= 3);
        Assert.True(play.Player.currentLevel > play.Game.gameConfig.levels[0].startLevel);
        Assert.Equal(play.Player.currentLevel, play.Player.bodyParts.Count);
        Assert.True(play.Player.transform.localScale.x > scale);
        play.session.Wait(0.1f);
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
        Vector3[] start = ais.Select(s => s.transform.position).ToArray();
        bool targeting = false;
        for (int i = 0; i < 60; i++)
        {
            play.session.Wait(1f);
            targeting |= ais.Any(s => s.enemyBrain.state == Brain.AIState.Targeting);
        }
        Assert.True(targeting);
        Assert.All(ais, s => Assert.True(Vector3.Distance(s.transform.position, start[Array.IndexOf(ais, s)]) > 5));
        Assert.True(ais.Count(s => s.score > 0) >= 3);
        Assert.All(ais, s => Assert.InRange(Mathf.Max(Mathf.Abs(s.transform.position.x), Mathf.Abs(s.transform.position.z)), 0, Scene.ArenaHalfSize + 3));
    }

    [Fact]
    public void LiveRanking_CrownsTheTopThree_TimerShowsTheLast_AndWarns()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.Rank(false);
        play.session.Wait(6f);
        GameManager game = play.Game;
        Snake Listed(int i) => game.snakeList.Find(s => s.id == game.listedIds[i]);
        Assert.Equal(play.Player.id, game.listedIds[0]);
        Assert.True(Listed(0).goldCrown.activeSelf && Listed(1).silverCrown.activeSelf && Listed(2).bronzeCrown.activeSelf);
        Assert.False(Listed(3).goldCrown.activeSelf || Listed(3).silverCrown.activeSelf || Listed(3).bronzeCrown.activeSelf);
        string last = Listed(game.listedIds.Count - 1).snakeName;
        Assert.Contains("timerNameText: " + (last.Length > 7 ? last.Substring(0, 7) + "." : last), play.session.Screen());

        while (game.roundTimer > 59)
        {
            play.session.Wait(0.5f);
        }
        Assert.Contains("remainingCountText: 60", play.session.Screen());
        while (game.roundTimer > 4)
        {
            play.session.Wait(0.5f);
        }
        Assert.Matches(@"warningTimerText: 3\.\d\d !", play.session.Screen());
    }

    [Fact]
    public void LevelCompleted_ShowsResults_ThenNextLevelAfterAnInterstitial()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.FinishRound();
        string screen = play.session.Screen();
        Assert.Equal(Panel.Type.TimeOut, play.Top);
        Assert.Contains("completedText: COMPLETED!", screen);
        Assert.Equal(Scene.SpawnHumanCount + 1, screen.Split("result:").Length - 1);
        int count = play.Game.snakeList.Count;

        play.session.Tap("nextLevelButton");
        Assert.True(Play.Logged("[ads] interstitial shown"));
        Assert.Equal(2, play.Game.currentLevelCount);
        Assert.Equal(1, play.Game.GetCurrentLevelId());
        play.session.Wait(3.2f);
        Assert.Equal(GameManager.GameState.GAME, play.Game.gameState);
        Assert.True(play.Game.snakeList.Count(s => !s.isDead) <= count);
    }

    [Fact]
    public void Failed_SkipLevelRevivesIntoTheNextLevel()
    {
        Play play = Play.Menu();
        play.StartRound();
        play.Rank(true);
        play.FinishRound(8f);
        Assert.Contains("completedText: FAILED!", play.session.Screen());

        play.session.Tap("skipLevelButton");
        Assert.True(Play.Logged("[ads] rewarded shown: revive"));
        play.session.Wait(0.1f);
        Assert.Equal(2, play.Game.currentLevelCount);
        Assert.True(play.Player.isStartingFromRevive);
        Assert.Equal(Panel.Type.Game, play.Top);
    }
}
