// The record job: the save rules are set in the options GUI's Record tab as a user sets them, the
// level is played (completed, failed, late, with autoplay, with the save key) and what each play
// left in the save folder is listed, read back through the mod's public SaveLoad.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Replay._Core.SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class ModHost
{
    /// <summary>The folder the job picks with the Record tab's Change button.</summary>
    public static string RecordFolder => Path.Combine(Application.dataPath, "HostReplays");

    public const KeyCode SaveKey = KeyCode.F5;

    /// <summary>The Record tab's switch labels (English), in the order the tab draws them.</summary>
    public static readonly string[] RecordSwitches = { "completed", "first tile to the end", "every play", "accuracy", "plays with autoplay", "exactly on the beat" };

    public static void RecordJob()
    {
        // The folder holds this run's replays only.
        Directory.CreateDirectory(RecordFolder);
        foreach (var file in Directory.GetFiles(RecordFolder, "*.rgf"))
            File.Delete(file);
        SFB.StandaloneFileBrowser.ScriptedPaths.Enqueue(new[] { RecordFolder });
        var shown = RecordTab(() => StandIn.Click("Change"));
        Console.WriteLine(shown.Split('\n').First(l => l.StartsWith("Save folder")).Trim());

        RecordPlay("every play, completed", new[] { "every play" }, 0, 0, false, false, true);
        RecordPlay("every play, failed", new[] { "every play" }, 0, 0, false, false, true, 4);
        RecordPlay("completed rule, completed", new[] { "completed" }, 0, 0, false, false, true);
        RecordPlay("completed rule, failed", new[] { "completed" }, 0, 0, false, false, false, 4);
        RecordPlay("start to end, completed", new[] { "first tile to the end" }, 0, 0, false, false, true);
        RecordPlay("accuracy below 50, late play", new[] { "accuracy" }, 50, 80, false, false, true);
        RecordPlay("accuracy below 0, late play", new[] { "accuracy" }, 0, 80, false, false, false);
        RecordPlay("every play but not autoplay, autoplay", new[] { "every play", "plays with autoplay" }, 0, 0, true, false, false);
        RecordPlay("save key, failed", new string[0], 0, 0, false, true, true, 3);

        Console.WriteLine("save folder: " + string.Join(", ", Directory.GetFiles(RecordFolder).Select(Path.GetFileName).OrderBy(n => n)));
    }

    /// <summary>
    /// One play under the given rules: the switches named on (the rest off), the accuracy value,
    /// autoplay, the save key pressed in the countdown or not. Prints the end state and the files
    /// the play saved, each read back, and whether that is what the rules say.
    /// </summary>
    private static void RecordPlay(string name, string[] on, int accuracy, double offsetMs, bool auto, bool saveKey, bool expectSave, params int[] miss)
    {
        SetRecordSwitches(on);
        var tab = RecordTab();
        // The key button waits for the next key; Escape leaves no save key.
        RecordTab(() => StandIn.Enter(RecordControl(tab, "accuracy", 1), accuracy.ToString()),
            () => StandIn.Click(RecordControl(tab, "Save key")), () => StandIn.KeyEvent(saveKey ? SaveKey : KeyCode.Escape));
        var before = Directory.GetFiles(RecordFolder);

        RDC.auto = auto;
        OpenLevel();
        if (saveKey)
        {
            // The save key, pressed while the countdown runs.
            Frames(2);
            StandIn.SetKey(SaveKey, true);
            Frames(1);
            StandIn.SetKey(SaveKey, false);
        }
        var end = PlayLevel(offsetMs, miss);
        RDC.auto = false;
        // The player looks at the result a moment (in real time, as the input thread sees the last
        // release) before leaving.
        for (int i = 0; i < 10; i++)
        {
            Frames(1);
            Thread.Sleep(16);
        }
        LeaveLevel();

        var saved = Directory.GetFiles(RecordFolder).Except(before).ToArray();
        Console.WriteLine($"{name}: {end}, {(saved.Length == 0 ? "nothing saved" : "saved")}{(saved.Length > 0 == expectSave ? "" : " (NOT AS CONFIGURED)")}");
        foreach (var file in saved)
        {
            var info = SaveLoad.Load(file);
            Console.WriteLine($"  {Path.GetFileName(file)}: {info.SongName}, tiles {info.StartTile}-{info.EndTile} of {info.AllTile}: "
                + string.Join(" ", info.Tiles.Select(t => $"{t.SeqID}:{t.HitMargin}{(t.AutoMode ? "(auto)" : "")}"))
                + $"; keys: " + string.Join(" ", info.Keys.Select(k => $"{k.Key}{(k.P_R ? "+" : "-")}{k.Time / 10000}ms")));
        }
    }

    /// <summary>As the player leaves a level: the screen wipes to black, then the level select loads.</summary>
    public static void LeaveLevel()
    {
        scrUIController.instance?.WipeToBlack(WipeDirection.FromRight, () => SceneManager.LoadScene("scnLevelSelect"));
        Frames(30);
    }

    /// <summary>Clicks each Record switch whose state differs from wanted (the named ones on, the rest off).</summary>
    private static void SetRecordSwitches(params string[] on)
    {
        var tab = RecordTab();
        foreach (var label in RecordSwitches)
            if (tab.Split('\n').First(l => l.Contains(label)).Contains(" ON]") != on.Contains(label))
                RecordTab(() => StandIn.Click(RecordControl(tab, label)));
    }

    /// <summary>The number of the control on the tab line that holds label (the first, or the n-th on it).</summary>
    private static int RecordControl(string tab, string label, int n = 0)
    {
        var line = tab.Split('\n').First(l => l.Contains(label));
        return int.Parse(Regex.Matches(line, @"#(\d+)")[n].Groups[1].Value);
    }

    /// <summary>
    /// Opens the options GUI on the Record tab, runs each input before a pass of its own, and
    /// returns what the last pass drew.
    /// </summary>
    private static string RecordTab(params Action[] inputs)
    {
        var shown = new StringWriter();
        StandIn.GuiOut = shown;
        try
        {
            Entry.OnShowGUI(Entry);
            StandIn.Click(1);
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
            foreach (var input in inputs)
            {
                StandIn.GuiOut = TextWriter.Null;
                input();
                StandIn.GuiOut = shown;
                StandIn.OnGUI(() => Entry.OnGUI(Entry));
            }
            shown.GetStringBuilder().Clear();
            StandIn.OnGUI(() => Entry.OnGUI(Entry));
            Entry.OnHideGUI(Entry);
        }
        finally
        {
            StandIn.GuiOut = null;
        }
        return shown.ToString();
    }
}
