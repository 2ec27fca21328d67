/*
 * Builds a fresh game from a prefs file and a random seed, then lets a player or a test act on it
 * by control name and read back the screen as text. Tap, Type, Toggle, Key and Drag change one
 * input and then run frames through Wait, so the game has reacted before the next call. Controls
 * are looked up only on the topmost panel, and a missing or unpressable one throws. Screen gathers
 * the visible texts, controls, round results and in-play state into one string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One run of the game: the scene loaded on a prefs file, frames of 1/60 s, and the player's typed commands.
/// Time runs only as a command asks. The tests drive the game through it too.
/// </summary>
public class Session
{
    public const float FrameTime = 1f / 60f;

    public readonly GameManager game;

    public Session(string prefsPath, int seed)
    {
        // The engine is reset before the prefs path and seed are set, so the scene builds on fresh
        // state; Wait(0) then runs exactly one frame.
        Engine.Reset();
        PlayerPrefs.FilePath = prefsPath;
        UnityEngine.Random.InitState(seed);
        game = Scene.Build();
        Wait(0);
    }

    public bool Quit
    {
        get { return Application.quitRequested; }
    }

    // Runs whole frames for the given time (at least one), stopping early when the game quits.
    public void Wait(float seconds)
    {
        // Rounds to whole frames: 0.5 s gives 30 frames, 0.01 s gives 0.6, which rounds to 1, and
        // zero or negative time still gives 1.
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        // Quit is checked before each frame, so a quit in the middle of a wait stops stepping at
        // once.
        for (int i = 0; i < frames && !Quit; i++)
        {
            Engine.Step(FrameTime);
        }
    }

    // The panel the player can touch: the top popup, else the open panel.
    private Panel TopPanel()
    {
        Panel.Type type = UIManager.Instance.GetTopPanelOrPopupType();
        // Null when no panel has that type, which makes OnScreen throw.
        return Array.Find(UIManager.Instance.panels, p => p.panelType == type);
    }

    private T OnScreen<T>(string name) where T : Component
    {
        Panel top = TopPanel();
        // Searches only the top panel's active children, and the first component with a matching
        // name wins.
        T found = top == null ? null : Array.Find(top.GetComponentsInChildren<T>(), c => c.name == name);
        if (found == null)
        {
            throw new ArgumentException("nothing named " + name + " on the screen");
        }
        return found;
    }

    public void Tap(string name)
    {
        // When Press fails, the throw comes before any frame runs.
        if (!OnScreen<Button>(name).Press())
        {
            throw new ArgumentException(name + " can't be pressed now");
        }
        Wait(0);
    }

    public void Type(string name, string text)
    {
        InputField field = OnScreen<InputField>(name);
        field.text = text;
        // The text is set before EndEdit, so end-of-edit handling sees the new value.
        field.EndEdit();
        Wait(0);
    }

    public void Toggle(string name)
    {
        Toggle toggle = OnScreen<Toggle>(name);
        toggle.isOn = !toggle.isOn;
        Wait(0);
    }

    public void Key(KeyCode key, float seconds)
    {
        // The key stays down for at least one frame, even for zero seconds, and one more frame
        // runs after release so the game sees it.
        Input.SetKey(key, true);
        Wait(seconds);
        Input.SetKey(key, false);
        Wait(0);
    }

    // A touch held from the screen's centre, moved by dx, dy pixels, for the given time.
    public void Drag(float dx, float dy, float seconds)
    {
        Vector2 centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        // One frame at the centre comes first so the touch begins there. Drag(100, 0, 0.5) gives
        // one frame at the centre, 30 frames 100 px to the right, then one frame released.
        Input.SetTouch(centre);
        Wait(0);
        Input.SetTouch(centre + new Vector2(dx, dy));
        Wait(seconds);
        Input.SetTouch(null);
        Wait(0);
    }

    // What the screen shows: the open panel and popup with their texts and buttons, on the Main menu the centred
    // preview's skin, and in a round the timer, the player's score, level, place, heading, skin and badge, the
    // nearest targets and the ranking.
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        UIManager ui = UIManager.Instance;
        screen.Append("== ").Append(ui.GetCurrentPanelType());
        if (ui.GetTopPanelOrPopupType() != ui.GetCurrentPanelType())
        {
            // Written only when a popup covers the panel, as "== Main + X ==".
            screen.Append(" + ").Append(ui.GetTopPanelOrPopupType());
        }
        screen.AppendLine(" ==");
        List<string> buttons = new List<string>();
        foreach (Panel panel in ui.panels)
        {
            // Inactive panels add nothing, not even toggles.
            if (!panel.gameObject.activeInHierarchy)
            {
                continue;
            }
            foreach (TMP_Text text in panel.GetComponentsInChildren<TMP_Text>())
            {
                // Leaderboard rows and score gains are left out here; the ranking and results are
                // printed separately below.
                if (text.text.Length > 0 && Shown(text) && text.GetComponentInParent<InGameLeaderboardItem>() == null
                    && text.GetComponentInParent<LevelCompletedLeaderboardItem>() == null && text.transform.parent != ui.gamePanel.gainScoreParent)
                {
                    screen.Append("  ").Append(text.name).Append(": ").AppendLine(text.text);
                }
            }
            foreach (Button button in panel.GetComponentsInChildren<Button>())
            {
                // Buttons are listed only from the top panel and only when interactable, while
                // toggles are listed from every active panel.
                if (button.interactable && panel.panelType == ui.GetTopPanelOrPopupType())
                {
                    buttons.Add(button.name);
                }
            }
            foreach (InputField field in panel.GetComponentsInChildren<InputField>())
            {
                screen.Append("  ").Append(field.name).Append(": [").Append(field.text).AppendLine("]");
            }
            foreach (Toggle toggle in panel.GetComponentsInChildren<Toggle>())
            {
                buttons.Add(toggle.name + (toggle.isOn ? " [on]" : " [off]"));
            }
        }
        AppendResults(screen, ui.timeOutPanel);
        if (ui.GetCurrentPanelType() == Panel.Type.Main)
        {
            // The preview snake nearest the centre (a slide takes 0.3 s).
            MainPanel main = (MainPanel)Array.Find(ui.panels, p => p is MainPanel);
            // The preview whose local x is nearer zero counts as centred, and a tie goes to the
            // first.
            ChooseColor centred = Math.Abs(main.chooseColorSnake1.transform.localPosition.x) <= Math.Abs(main.chooseColorSnake2.transform.localPosition.x) ? main.chooseColorSnake1 : main.chooseColorSnake2;
            screen.Append("  skin: ").AppendLine(centred.meshRenderers[0].material.name);
        }
        if (ui.GetCurrentPanelType() == Panel.Type.Game || ui.GetCurrentPanelType() == Panel.Type.Tutorial)
        {
            Snake player = game.player;
            Vector3 head = player.transform.position, forward = player.headModel.forward;
            SpriteRenderer badge = player.badgeSpriteRenderer;
            // The heading is in degrees clockwise from +z: forward (1, 0, 0) gives 90, and (-1, 0,
            // 0) gives -90 + 360 = 270.
            screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "  you: {0}, score {1}, level {2} ({3}{4}), at ({5:0.0}, {6:0.0}) heading {7:0}, skin {8}{9}",
                player.snakeName, player.score, player.currentLevel, game.gameState, player.isDead ? ", out" : "", head.x, head.z,
                (Math.Atan2(forward.x, forward.z) * 180 / Math.PI + 360) % 360, player.headCube1Renderer.material.name,
                badge.gameObject.activeInHierarchy && badge.sprite != null ? ", badge " + badge.sprite.name : ""));
            // The tutorial shows only its current target; otherwise targets are sorted by distance
            // from the head, and the three nearest live ones are printed.
            IEnumerable<Target> targets = ui.GetCurrentPanelType() == Panel.Type.Tutorial ? new[] { game.tutorialLines.currentTarget }
                : game.GetCurrentLevel().targetArray.OrderBy(t => Vector3.Distance(t.transform.position, head));
            screen.AppendLine("  targets: " + string.Join(", ", targets.Where(t => t != null && !t.isEaten && t.gameObject.activeInHierarchy).Take(3)
                .Select(t => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}) {2}", t.transform.position.x, t.transform.position.z, t.eatScore))));
            for (int i = 0; i < game.listedNames.Count && i < game.scoreStringList.Count; i++)
            {
                // The player's row is marked by comparing ids, not names.
                screen.AppendLine(string.Format("  {0,2}. {1} {2}{3}", i + 1, game.listedNames[i], game.scoreStringList[i], game.listedIds[i] == player.id ? "  <- you" : ""));
            }
        }
        if (buttons.Count > 0)
        {
            screen.Append("  [").Append(string.Join(", ", buttons)).AppendLine("]");
        }
        return screen.ToString();
    }

    // Faded out or scaled to nothing is not on the screen.
    private static bool Shown(TMP_Text text)
    {
        for (Transform t = text.transform; t != null; t = t.parent)
        {
            // A zero x or y scale on the text or any of its ancestors hides it.
            if (t.localScale.x == 0 || t.localScale.y == 0)
            {
                return false;
            }
        }
        // Only the text's own colour alpha is checked.
        return text.color.a > 0;
    }

    private static void AppendResults(StringBuilder screen, TimeOutPanel panel)
    {
        // Results appear only while the time-out panel is active.
        if (!panel.gameObject.activeInHierarchy)
        {
            return;
        }
        foreach (LevelCompletedLeaderboardItem item in panel.GetComponentsInChildren<LevelCompletedLeaderboardItem>())
        {
            screen.AppendLine(string.Format("  result: {0} {1}{2}", item.nameText.text, item.scoreText.text, item.playerIndicatorObject.activeSelf ? "  <- you" : ""));
        }
    }
}
