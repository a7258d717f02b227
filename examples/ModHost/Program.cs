// The mod's start on this machine: a short console program that does the loader's part (the mod
// folder with the mod's data files, the ModEntry, __Bootstrap, enable, frames, the options GUI,
// save, disable) and the game's part that the chosen job needs.
//   mono ModHost.exe start           start, enable, run frames, disable
//   mono ModHost.exe gui [click...]  open the options GUI; each argument is clicked in its own pass:
//                                    a label, #n (the n-th control), #n=value (a field), F2 (the key)
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityModManagerNet;

public static partial class ModHost
{
    public static UnityModManager.ModEntry Entry;

    /// <summary>
    /// The mod folder is Mods/Replay beside the program (its data files are built there), or MOD_PATH.
    /// </summary>
    public static string ModPath
        => Environment.GetEnvironmentVariable("MOD_PATH") is string p && p.Length > 0
            ? p : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mods", "Replay");

    public static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : "start";
        Load();
        switch (job)
        {
            case "start":
                Frames(3);
                break;
            case "level":
                // The game alone: the level is opened and played on the beat.
                OpenLevel();
                Console.WriteLine($"level: {PlayLevel()}");
                break;
            case "gui":
                Gui(args.Skip(1).ToArray());
                Entry.OnSaveGUI(Entry);
                break;
            default:
                Console.Error.WriteLine("unknown job: " + job);
                return 2;
        }
        Disable();
        // The mod's lookup of other mods runs on a thread of its own until they are all found.
        Environment.Exit(0);
        return 0;
    }

    /// <summary>
    /// The loader's start: the entry under the id "Replay", __Bootstrap, then enable.
    /// </summary>
    public static void Load()
    {
        var sep = Path.DirectorySeparatorChar.ToString();
        Entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = "Replay", DisplayName = "Replay" }, ModPath);
        UnityModManager.modEntries.Add(Entry);
        SceneManagerStart();
        Replay.Starter.__Bootstrap(Entry);
        Entry.Enabled = Entry.OnToggle(Entry, true);
        Console.WriteLine($"loaded: {Entry.Info.DisplayName}");
    }

    private static void SceneManagerStart()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        UnityEngine.SceneManagement.SceneManager.LoadScene("scnLevelSelect");
    }

    /// <summary>
    /// Frames as the engine runs them, each followed by the loader's update call.
    /// </summary>
    public static void Frames(int n, float dt = 1f / 60f)
    {
        for (int i = 0; i < n; i++)
        {
            StandIn.Frame(dt);
            Entry.OnUpdate(Entry, dt);
        }
    }

    /// <summary>
    /// Opens the options GUI, draws it once, then once more after each scripted action, and closes it.
    /// </summary>
    public static void Gui(params string[] actions)
    {
        Entry.OnShowGUI(Entry);
        StandIn.OnGUI(() => Entry.OnGUI(Entry));
        foreach (var a in actions)
        {
            Console.WriteLine("> " + a);
            if (Enum.TryParse(a, out KeyCode key) && a.Length > 1 && char.IsUpper(a[0]) && a.Skip(1).All(char.IsDigit))
            {
                // A function key: held for one frame, as the player presses it.
                StandIn.SetKey(key, true);
                Frames(1);
                StandIn.OnGUI(() => Entry.OnGUI(Entry));
                StandIn.SetKey(key, false);
                Frames(1);
            }
            else
            {
                if (a.StartsWith("#") && a.Contains("="))
                    StandIn.Enter(int.Parse(a.Substring(1, a.IndexOf('=') - 1)), a.Substring(a.IndexOf('=') + 1));
                else if (a.StartsWith("#"))
                    StandIn.Click(int.Parse(a.Substring(1)));
                else
                    StandIn.Click(a);
                StandIn.OnGUI(() => Entry.OnGUI(Entry));
            }
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
        }
        Entry.OnHideGUI(Entry);
    }

    public static void Disable()
    {
        Entry.Enabled = !Entry.OnToggle(Entry, false);
        Console.WriteLine($"disabled: {Entry.Info.DisplayName} ({Entry.Info.Id})");
    }
}
