/*
 * Checks the game's rules by driving its own code in the scene that Play starts. Most tests open a
 * round via Round, set scores, positions or brain fields directly, then call the method under test
 * or advance the session with Wait so the game's updates see the change. Save and UI tests start
 * from the menu instead. Dispose turns any engine error logged during a test into a failure.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on, through the game's own code in the start's scene.
/// </summary>
public class RuleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so this check runs
    /// once after every test.
    /// </summary>
    public void Dispose()
    {
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The save marks the tutorial finished, so the game opens on the Main menu; StartRound then
    /// waits out the countdown, and the game is in GAME state on return.
    /// </summary>
    private static Play Round()
    {
        Play play = Play.Menu();
        play.StartRound();
        return play;
    }

    [Fact]
    public void CalculateNewEatScore_FollowsTheAIsPlan()
    {
        Play play = Round();
        Brain brain = play.Game.snakeList[1].enemyBrain;
        // The factors are set here so the expected numbers do not depend on the scene's configured
        // values.
        brain.loserAIScoreFactor = 0.5f;
        brain.winnerAIScoreFactor = 1.5f;
        brain.betterAIScoreFactor = 2f;
        brain.isFirstBetter = brain.isSecondBetter = false;
        brain.ownerSnake.score = 0;

        // Loser (fails on this level): its factor, unless the gain would reach the player.
        brain.failLevelId = 0;
        play.Player.score = 100;
        // 80 * 0.5 = 40, which stays below the player's 100.
        Assert.Equal(40, brain.CalculateNewEatScore(80));
        play.Player.score = 40;
        // With the player at 40, the same gain would bring the AI from 0 to 40, so nothing is
        // added.
        Assert.Equal(0, brain.CalculateNewEatScore(80));

        // Winner (fails later): its factor, rounded down to tens, unless it would reach that level's limit (6000).
        brain.failLevelId = 3;
        // 91.7 * 1.5 = 137.55, which rounds down to 130.
        Assert.Equal(130, brain.CalculateNewEatScore(91.7f));
        brain.ownerSnake.score = 5900;
        // 5900 + 130 = 6030 would pass 6000, so the gain is 0.
        Assert.Equal(0, brain.CalculateNewEatScore(91.7f));

        // A better AI on a level with its setting, a survivor of all levels, and any AI in the duels.
        play.Game.betterAISettingsOfLevels[0] = GameManager.BetterAISetting.SINGLE;
        brain.isFirstBetter = true;
        Assert.Equal(200, brain.CalculateNewEatScore(100));
        brain.isFirstBetter = false;
        brain.failLevelId = Scene.LevelCount;
        // With no better flag, a survivor of all levels gets the winner factor: 100 * 1.5.
        Assert.Equal(150, brain.CalculateNewEatScore(100));
        brain.failLevelId = 0;
        play.Game.currentLevelCount = 11;
        // failLevelId is 0 and isFirstBetter is false here, so only currentLevelCount 11 brings
        // back the better factor of 2.
        Assert.Equal(200, brain.CalculateNewEatScore(100));
    }

    [Fact]
    public void FailPlan_OneNormalAIALevelInTheFirstSessions_ThenRandomButOrdered()
    {
        Play play = Round();
        // A fresh install's plan has one AI failing on each level from 0 up, then two entries
        // equal to LevelCount for AIs that fail on no level.
        Assert.Equal(Enumerable.Range(0, Scene.LevelCount).Append(Scene.LevelCount).Append(Scene.LevelCount), play.Game.failLevelIds);
        Brain[] brains = play.Game.snakeList.Skip(1).Select(s => s.enemyBrain).ToArray();
        // The last AI in the list is first-better and the one before it second-better.
        Assert.True(brains[brains.Length - 1].isFirstBetter && brains[brains.Length - 2].isSecondBetter);

        // Play's constructor writes its SaveState into this same prefs file, so SessionCount 5 is
        // kept beside it when the new session reads the file.
        string prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json");
        PlayerPrefs.FilePath = prefs;
        PlayerPrefs.SetInt("SessionCount", 5);
        PlayerPrefs.Save();
        play = new Play(new SaveState { isTutorialFinished = true }, prefs);
        play.StartRound();
        int[] plan = play.Game.failLevelIds;
        Assert.Equal(new[] { 0, 1 }, plan.Take(2));
        Assert.Equal(plan.OrderBy(i => i), plan);
        // From the fifth session the number of survivors varies. It is at least 2 and at most half
        // of SpawnHumanCount + 1.
        Assert.InRange(plan.Count(i => i == Scene.LevelCount), 2, (Scene.SpawnHumanCount + 1) / 2);
        // No AI may fail on the last level; every failing AI fails at LevelCount - 2 or earlier.
        Assert.All(plan, i => Assert.True(i <= Scene.LevelCount - 2 || i == Scene.LevelCount));
    }

    [Fact]
    public void Brain_TurnsAwayFromTheWallsAndFromObstacleTargets()
    {
        Play play = Round();
        Brain brain = play.Game.snakeList[1].enemyBrain;
        Transform head = brain.ownerSnake.transform;
        // half is the head collider's half-width, used to place its edge just past a surface.
        float half = brain.ownerSnake.thisCollider.bounds.extents.x;

        // Into the top wall (its inner face at ArenaHalfSize - 1): only the part into it turns back.
        brain.direction = brain.newDirection = new Vector3(0.6f, 0, 0.8f);
        // The head's edge starts 0.05 inside the wall's face, so one frame must both turn it and
        // push it back.
        head.position = new Vector3(0, head.position.y, Scene.ArenaHalfSize - 1 - half + 0.05f);
        play.session.Wait(0);
        Assert.True(brain.newDirection.z < 0 && brain.newDirection.x > 0);
        // A 0.01 tolerance allows for float error after the push-back.
        Assert.True(head.position.z <= Scene.ArenaHalfSize - 1 - half + 0.01f);

        // Into an obstacle (a target with two colliders): back the way it came.
        Transform obstacle = play.Game.gameConfig.levels[0].targetArray.First(t => t.colliderArray.Length > 1).transform;
        brain.direction = brain.newDirection = Vector3.right;
        // The head's edge overlaps the obstacle's left face by 0.05 while it moves right, toward
        // the obstacle's centre.
        head.position = new Vector3(obstacle.position.x - obstacle.localScale.x / 2 - half + 0.05f, head.position.y, obstacle.position.z);
        play.session.Wait(0);
        Assert.True(brain.newDirection.x < 0);
    }

    [Fact]
    public void PrintScores_RanksByScore_PlayerWinsTies_SeparatesThousands_AndCrowns()
    {
        Play play = Round();
        GameManager game = play.Game;
        foreach (Snake snake in game.snakeList)
        {
            snake.score = 0;
        }
        // tied is given the player's score so the tie-break can be seen; top is the clear leader.
        Snake tied = game.snakeList[1], top = game.snakeList[2];
        play.Player.score = tied.score = 50;
        top.score = 1234567;
        game.PrintScores();

        // The player is listed ahead of the AI with the same 50.
        Assert.Equal(new[] { top.id, play.Player.id, tied.id }, game.listedIds.Take(3));
        Assert.Equal(new[] { "1.234.567", "50", "50", "0" }, game.scoreStringList.Take(4));
        Assert.True(top.goldCrown.activeSelf && play.Player.silverCrown.activeSelf && tied.bronzeCrown.activeSelf);
        // snakeList[3] scores 0 and ranks below the three crowned snakes, so none of its crowns
        // show.
        Assert.False(game.snakeList[3].goldCrown.activeSelf || game.snakeList[3].silverCrown.activeSelf || game.snakeList[3].bronzeCrown.activeSelf);
    }

    [Fact]
    public void ScoreTexts_ShortenToKAndM()
    {
        Play play = Round();
        InGameLeaderboardItem item = play.Game.leaderboardItemList.First(i => i.mySnake == play.Player);
        // Above 10k the k form drops the decimal, but 12345678 keeps one as 12.3M. The largest
        // value is shown in full.
        foreach ((int score, string text) in new[] { (999, "999"), (1234, "1.2k"), (12345, "12k"), (123456, "123k"), (1234567, "1.2M"), (12345678, "12.3M"), (123456789, "123456789") })
        {
            play.Player.score = score;
            play.Player.UpdateScoreText();
            // One frame lets the in-game leaderboard item copy the new text.
            play.session.Wait(0);
            Assert.Equal(text, play.Player.scoreText.text);
            Assert.Equal(text, item.scoreText.text);
        }
    }

    [Fact]
    public void CheckJointPoints_ClosesTheLoopBetweenTheHeadAndTheTouchedPart_AndDropsStaleCrossings()
    {
        Play play = Round();
        // Pausing keeps the snake from moving while its parts are placed by hand.
        play.Game.PauseGame();
        Snake snake = play.Player;
        Target inside = play.Game.gameConfig.levels[0].targetArray.First(t => t.colliderArray.Length == 1);
        // outside is more than 5 from the loop's centre, beyond the loop's 2.5 radius.
        Target outside = play.Game.gameConfig.levels[0].targetArray.First(t => t != inside && Vector3.Distance(t.transform.position, inside.transform.position) > 5);
        Vector3 centre = inside.transform.position;
        centre.y = snake.transform.position.y;
        snake.transform.position = centre + new Vector3(2.5f, 0, 0);
        // The head sits at angle 0 on a circle of radius 2.5. Parts 0 to 10 run round the circle,
        // and part 11 and all later parts land at 2π, on the head, so touching part 11 closes a
        // 12-point loop.
        int loop = 12;
        for (int i = 0; i < snake.bodyParts.Count; i++)
        {
            float angle = Mathf.PI * 2 * Mathf.Min(i + 1, loop) / loop;
            snake.bodyParts[i].transform.position = centre + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * 2.5f;
        }
        int score = snake.score;
        snake.CheckJointPoints(snake.bodyParts[loop - 1].transform.position, loop - 1);
        // Three vertices are expected for each of the 12 loop points.
        Assert.Equal(loop * 3, snake.meshCollider.sharedMesh.vertices.Length);
        // The capture takes effect over the next 0.1 seconds of play rather than inside
        // CheckJointPoints.
        play.session.Wait(0.1f);
        Assert.True(inside.isEaten);
        Assert.False(outside.isEaten);
        Assert.Equal(score + inside.eatScore, snake.score);

        // The first crossing no longer has two strands of the body on it.
        snake.bodyParts[loop - 1].transform.position += Vector3.up * 10;
        // With part 11 lifted away, the crossing recorded for it is dropped, and only the new
        // crossing at part 5 remains.
        snake.CheckJointPoints(snake.bodyParts[5].transform.position, 5);
        Assert.Single(snake.jointPointPosList);
    }

    [Fact]
    public void Triangulator_CoversConvexAndConcaveLoopsInEitherWinding()
    {
        Vector2[] square = { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2) };
        // The L is the 3 by 3 square minus its corner [1,3] x [1,3], so its area is 3 + 2 = 5.
        Vector2[] ell = { new Vector2(0, 0), new Vector2(3, 0), new Vector2(3, 1), new Vector2(1, 1), new Vector2(1, 3), new Vector2(0, 3) };
        foreach (Vector2[] loop in new[] { square, square.Reverse().ToArray(), ell, ell.Reverse().ToArray() })
        {
            int[] triangles = new Triangulator().Triangulate(loop);
            // A simple polygon with n corners splits into n - 2 triangles: 2 for the square and 4
            // for the L.
            Assert.Equal((loop.Length - 2) * 3, triangles.Length);
            float area = 0;
            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector2 a = loop[triangles[i]], b = loop[triangles[i + 1]], c = loop[triangles[i + 2]];
                // Half the absolute cross product gives each triangle's area regardless of
                // winding.
                area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
                Vector2 middle = (a + b + c) / 3;
                // A triangle's centroid lies inside it, so a centroid with x > 1 and y > 1 would
                // put that triangle in the L's cut-out corner.
                Assert.False(middle.x > 1 && middle.y > 1 && loop.Length == 6, "a triangle outside the L");
            }
            // The areas must add up to 4 or 5, to three decimal places, so the triangles can
            // neither overlap nor leave gaps.
            Assert.Equal(loop.Length == 4 ? 4 : 5, area, 3);
        }
    }

    [Fact]
    public void Save_KeepsTheBestValues_AndSurvivesAReloadEncrypted()
    {
        Play play = Play.Menu();
        SaveManager save = SaveManager.Instance;
        save.SetBestScore(300);
        save.SetBestScore(100);
        save.SetBestLevel(4);
        save.SetBestLevel(2);
        // Index 3 gets 7, so the list grows to four entries with zeros before it.
        save.SetBestEatenObjectCountInLevel(7, 3);
        save.AddRewardedCount();
        save.UnlockedBadge(1);
        save.NextBadgeQuest();
        Assert.Equal(2, play.Saved.nextBadgeQuestIndex);
        // The stored value must not contain the field name, so it is not kept as readable text.
        Assert.DoesNotContain("SaveState", PlayerPrefs.GetString("SaveState"));

        // Restart saves the prefs and starts a new session on the same file, so the values below
        // come from a reload.
        play = play.Restart();
        Assert.Equal(300, play.Saved.bestScore);
        Assert.Equal(4, play.Saved.bestLevel);
        Assert.Equal(new[] { 0, 0, 0, 7 }, play.Saved.bestEatenObjectCountInLevelList);
        Assert.Equal(1, play.Saved.rewardedCount);
        Assert.Equal(new[] { 1 }, play.Saved.unlockedBadgeIndexList);
        Assert.False(SaveManager.Instance.IsUnlockedAllBadges());
        for (int i = 2; i < Scene.BadgeCount; i++)
        {
            SaveManager.Instance.UnlockedBadge(i);
        }
        Assert.True(SaveManager.Instance.IsUnlockedAllBadges());
    }

    [Fact]
    public void UIManager_PopupsOpenOverThePanel_AndReturnCloseThemFirst()
    {
        Play play = Play.Menu();
        UIManager ui = UIManager.Instance;
        Panel main = ui.panels.First(p => p.panelType == Panel.Type.Main);
        // Rate opens as a popup: the current panel stays Main, Main stays active, and Rate's
        // filter image shows.
        ui.ShowPanel(Panel.Type.Rate);
        Assert.Equal(Panel.Type.Rate, ui.GetTopPanelOrPopupType());
        Assert.Equal(Panel.Type.Main, ui.GetCurrentPanelType());
        Assert.True(main.gameObject.activeSelf && ui.panels.First(p => p.panelType == Panel.Type.Rate).filterImage.activeSelf);
        ui.ReturnToPreviousPanel();
        Assert.Equal(Panel.Type.Main, ui.GetTopPanelOrPopupType());

        ui.ShowPanel(Panel.Type.LockUI);
        // Empty replaces the panel, so Main is hidden. On return the top goes back to Main, not
        // LockUI.
        ui.ShowPanel(Panel.Type.Empty);
        Assert.Equal(Panel.Type.Empty, ui.GetTopPanelOrPopupType());
        Assert.False(main.gameObject.activeSelf);
        ui.ReturnToPreviousPanelWithDelay(1);
        // At 0.9 s the 1-second delay has not passed; at 1.1 s it has.
        play.session.Wait(0.9f);
        Assert.Equal(Panel.Type.Empty, ui.GetTopPanelOrPopupType());
        play.session.Wait(0.2f);
        Assert.Equal(Panel.Type.Main, ui.GetTopPanelOrPopupType());
        Assert.True(main.gameObject.activeSelf);
    }

    [Fact]
    public void FailedOffer_ExpiringOrMenu_EndsTheGameToTheMainMenu()
    {
        Play play = Round();
        // Rank sets the player to 1000000 * (ais - place + 1) + 500000. When the AIs number
        // SpawnHumanCount, that is 500000, under the lowest AI's 1000000, so the player comes
        // last.
        play.Rank(Scene.SpawnHumanCount + 1);
        play.FinishRound(8f);
        // After the 8 seconds in FinishRound, 7.6 more let the offer run out with no tap, and the
        // round is torn down to an empty snake list.
        play.session.Wait(7.6f);
        Assert.Equal(Panel.Type.Main, UIManager.Instance.GetCurrentPanelType());
        Assert.Empty(play.Game.snakeList);

        play = Round();
        play.Rank(Scene.SpawnHumanCount + 1);
        play.FinishRound(8f);
        // Tapping Menu instead of waiting goes straight back, with the game in MENU state.
        play.session.Tap("menuButton");
        Assert.Equal(Panel.Type.Main, UIManager.Instance.GetCurrentPanelType());
        Assert.Equal(GameManager.GameState.MENU, play.Game.gameState);
    }

    [Fact]
    public void BackButton_SecondPressAfterTheCooldownOnlyShowsTheToastAgain()
    {
        Play play = Play.Menu();
        play.session.Key(KeyCode.Escape, 0);
        // The first press starts the cooldown; the 2.1-second wait lets it expire before the
        // second press.
        play.session.Wait(2.1f);
        Assert.Contains("[toast]", Play.Printed(() => play.session.Key(KeyCode.Escape, 0)));
        Assert.False(play.session.Quit);
    }
}
