// The mod's start on this machine: a short console program that does the loader's part (the mod
// folder with the mod's data files, the ModEntry, __Bootstrap, enable, frames, the options GUI,
// save, disable) and the game's part that the chosen job needs.
//   mono ModHost.exe start           start, enable, run frames, disable
//   mono ModHost.exe gui [click...]  open the options GUI; each argument is clicked in its own pass:
//                                    a label, #n (the n-th control), #n=value (a field), F2 (the key)
//   mono ModHost.exe play            record two runs, list them in the select scene, play one back
//   mono ModHost.exe record          set the Record tab's save rules, play the level under each, list the saved replays
//   mono ModHost.exe mods [id]       the Key viewers tab; with a key viewer mod id (LineKeyViewer, JipperResourcePack) installed: toggled, saved, fed a replay's keys
//   mono ModHost.exe edit [file]     the replay file tab: a missing file, a file that is not a replay, then file (else one recorded
//                                    here) edited (a header, a tile, a key field), saved and opened again
//   mono ModHost.exe export          record a run, export it twice (MP4/H.264, MKV) with ffmpeg, cancel one, one without ffmpeg
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
                // What the player sees of the start: the mod's language, its patches, its folders.
                Console.WriteLine($"language: {Replay.Starter.CurrentLanguage.Name}");
                Console.WriteLine($"patched methods: {PatchedMethods()}");
                Console.WriteLine("folders: " + string.Join(", ", Directory.GetDirectories(Application.dataPath).Select(Path.GetFileName).OrderBy(n => n)));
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
            case "record":
                RecordJob();
                break;
            case "mods":
                Mods(args.Length > 1 ? args[1] : null);
                break;
            case "play":
                PlayJob();
                break;
            case "edit":
                Edit(args.Length > 1 ? args[1] : null);
                break;
            case "export":
                ExportJob();
                break;
            default:
                Console.Error.WriteLine("unknown job: " + job);
                return 2;
        }
        Disable();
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

    /// <summary>
    /// Opens the options GUI on tab #tab (1 Record, 2 Replay, 3 Export, 4 Key viewers, 5 Replay
    /// file), runs each input (handed what the passes before it drew) before two passes of its own,
    /// and closes it. Returns what the last pass drew.
    /// </summary>
    public static string GuiTab(int tab, params Action<string>[] inputs)
    {
        var before = StandIn.GuiOut;
        var shown = new StringWriter();
        StandIn.GuiOut = shown;
        try
        {
            Entry.OnShowGUI(Entry);
            StandIn.Click(tab);
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
            foreach (var input in inputs)
            {
                string drawn = shown.ToString();
                shown.GetStringBuilder().Clear();
                input(drawn);
                StandIn.OnGUI(() => Entry.OnGUI(Entry));
                StandIn.OnGUI(() => Entry.OnGUI(Entry));
            }
            shown.GetStringBuilder().Clear();
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
            Entry.OnHideGUI(Entry);
        }
        finally
        {
            StandIn.GuiOut = before;
        }
        return shown.ToString();
    }

    /// <summary>The line of options tab #tab that holds label.</summary>
    public static string TabLine(int tab, string label)
        => GuiTab(tab).Split('\n').First(l => l.Contains(label));

    /// <summary>The numbers of the controls on a drawn line ("#n"), in order.</summary>
    public static int[] ControlNumbers(string line)
        => Regex.Matches(line, @"#(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();

    public static void Disable()
    {
        Entry.Enabled = !Entry.OnToggle(Entry, false);
        Console.WriteLine($"disabled: {Entry.Info.DisplayName} ({Entry.Info.Id}), patched methods left: {PatchedMethods()}");
    }

    /// <summary>
    /// The game's methods that Harmony has patched under the mod's id ("Replay", "*Replay" in debug mode).
    /// </summary>
    public static int PatchedMethods()
        => HarmonyLib.Harmony.GetAllPatchedMethods().Count(m => HarmonyLib.Harmony.GetPatchInfo(m).Owners.Any(o => o.TrimStart('*') == "Replay"));
}
