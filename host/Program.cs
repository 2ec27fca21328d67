/*
 * Runs the game as a text console: reads `--prefs` and `--seed` from the arguments, builds a
 * `Session`, and then reads one command per line. Each line is split into at most three words and
 * passed to `Run`, which maps it onto a `Session` call. After each accepted command the screen is
 * printed again. Bad input prints the error and the help text instead of ending the program. The
 * loop stops on `quit`, at end of input or once the session reports `Quit`, and then the prefs are
 * saved.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: loads the scene on a prefs file and plays it from commands typed one a line; after each command
/// it prints the screen. Options: --prefs FILE (default game.prefs.json in the working folder), --seed N.
/// </summary>
public static class Program
{
    private const string Help = "commands: tap NAME | type NAME TEXT | toggle NAME | key KEY SECONDS | drag DX DY SECONDS | wait SECONDS | screen | quit";

    public static int Main(string[] args)
    {
        string prefs = "game.prefs.json";
        // Without `--seed`, the tick count makes each run's randomness differ.
        int seed = Environment.TickCount;
        // Options are read in name/value pairs. An unknown name is skipped along with the word
        // after it, and a last name with no value is ignored. For example, `--seed 5 --prefs
        // a.json` sets both, while `--seed` alone keeps the tick-count seed.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--prefs")
            {
                prefs = args[i + 1];
            }
            else if (args[i] == "--seed")
            {
                // This parse runs before the command loop's try block, so a non-numeric seed is
                // not caught here.
                seed = int.Parse(args[i + 1]);
            }
        }

        Session session = new Session(prefs, seed);
        Console.WriteLine(Help);
        Console.Write(session.Screen());
        string line;
        while (!session.Quit && (line = Console.ReadLine()) != null)
        {
            // The limit of three pieces keeps everything after the second word together. `type
            // name hello world` becomes `type`, `name` and `hello world`, so typed text keeps its
            // inner spaces. `RemoveEmptyEntries` drops the empty pieces left by repeated spaces.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // `quit` is handled here rather than in `Run`, so the loop ends without printing one
            // more screen.
            if (words[0] == "quit")
            {
                break;
            }
            try
            {
                Run(session, words);
                Console.Write(session.Screen());
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + e.Message + "\n" + Help);
            }
        }
        // Unity writes the prefs when the application quits.
        PlayerPrefs.Save();
        return 0;
    }

    private static float Number(string text)
    {
        // The invariant culture makes `0.5` parse the same way under every system locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private static void Run(Session session, string[] words)
    {
        switch (words[0])
        {
            case "tap":
                session.Tap(words[1]);
                break;
            case "type":
                // If no text is given, an empty string is typed.
                session.Type(words[1], words.Length > 2 ? words[2] : "");
                break;
            case "toggle":
                session.Toggle(words[1]);
                break;
            case "key":
                // `words[2]` holds everything after the key name. Its first token is the duration
                // and any later tokens are ignored. For example, `key Space 0.5` holds the key for
                // 0.5 seconds.
                string[] key = words[2].Split(' ');
                session.Key(Enum.Parse<KeyCode>(words[1], true), Number(key[0]));
                break;
            case "drag":
                // `drag 3 -2 0.5` arrives as `3` plus the rest `-2 0.5`, so `drag[0]` is the
                // second offset and `drag[1]` the seconds. Leaving one out raises
                // `IndexOutOfRangeException`, which `Main` reports.
                string[] drag = words[2].Split(' ');
                session.Drag(Number(words[1]), Number(drag[0]), Number(drag[1]));
                break;
            case "wait":
                session.Wait(Number(words[1]));
                break;
            // Nothing needs doing here, because `Main` prints the screen after every command that
            // succeeds.
            case "screen":
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }
}
