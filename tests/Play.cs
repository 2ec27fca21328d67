using System;
using System.Collections.Generic;
using System.IO;
using DalraVo.TransportLayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game through the start's own session, on a prefs file of its own, played as a user would.
/// </summary>
public sealed class Play
{
    public readonly Session session;
    public readonly string prefs;

    // A fresh install, or one whose saved state is given (in the game's own save format).
    public Play(SaveState saved = null, string prefsPath = null)
    {
        prefs = prefsPath ?? Path.Combine(Path.GetTempPath(), "snake-test-" + Guid.NewGuid() + ".json");
        if (saved != null)
        {
            PlayerPrefs.FilePath = prefs;
            PlayerPrefs.SetString("SaveState", Helper.Encrypt(saved.Serialize()));
            PlayerPrefs.Save();
        }
        session = new Session(prefs, 7);
    }

    public static Play Menu()
    {
        return new Play(new SaveState { isTutorialFinished = true });
    }

    // Quits (the prefs are written, as Unity does on quit) and launches again on the same prefs.
    public Play Restart()
    {
        PlayerPrefs.Save();
        return new Play(null, prefs);
    }

    public GameManager Game
    {
        get { return session.game; }
    }

    public Snake Player
    {
        get { return session.game.player; }
    }

    public SaveState Saved
    {
        get { return SaveManager.Instance.state; }
    }

    public Panel.Type Top
    {
        get { return UIManager.Instance.GetTopPanelOrPopupType(); }
    }

    public static bool Logged(string line)
    {
        return TransportLayer.Log.Contains(line);
    }

    // Play on the Main menu, then the countdown.
    public void StartRound()
    {
        session.Tap("playButton");
        session.Wait(3.2f);
        Assert.Equal(GameManager.GameState.GAME, Game.gameState);
    }

    // Lets the round run out, then the Time Out panel's animation play.
    public void FinishRound(float afterwards = 6f)
    {
        while (Game.gameState == GameManager.GameState.GAME)
        {
            session.Wait(1f);
        }
        session.Wait(afterwards);
    }

    // Scores that put the player at the given place (1 = first); the AIs get 1000000, 2000000, 3000000...
    public void Rank(int place)
    {
        int ais = Game.snakeList.Count - 1, score = 0;
        foreach (Snake snake in Game.snakeList)
        {
            snake.score = snake == Player ? 1000000 * (ais - place + 1) + 500000 : score += 1000000;
        }
    }

    // Drags toward the target and round it until something is captured (a drag steers like the joystick).
    public void Circle(Vector3 target, float radius = 1.8f)
    {
        Vector2 centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        Input.SetTouch(centre);
        session.Wait(0);
        int before = Player.score;
        for (int i = 0; i < 900 && Player.score == before; i++)
        {
            Vector3 away = Player.transform.position - target;
            away.y = 0;
            Vector3 direction = away.magnitude > radius + 0.5f && i < 600 ? -away
                : new Vector3(-away.z, 0, away.x).normalized - away.normalized * ((away.magnitude - radius) * 0.5f);
            Input.SetTouch(centre + new Vector2(direction.x, direction.z).normalized * 200);
            session.Wait(0);
        }
        Input.SetTouch(null);
        session.Wait(0);
    }

    // What the stand-ins print while the action runs.
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
