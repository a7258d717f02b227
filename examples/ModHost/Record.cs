// The record job: the save rules are set in the options GUI's Record tab as a user sets them, the
// level is played (completed, failed, late, with autoplay, with the save key) and what each play
// left in the save folder is listed, read back through the mod's public SaveLoad.
using System;
using System.IO;
using System.Linq;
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
        var shown = GuiTab(1, _ => StandIn.Click("Change"));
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
        foreach (var label in RecordSwitches)
            SetRecordSwitch(label, on.Contains(label));
        int accuracyField = ControlNumbers(TabLine(1, "accuracy"))[1], keyButton = ControlNumbers(TabLine(1, "Save key"))[0];
        // The key button waits for the next key; Escape leaves no save key.
        GuiTab(1, _ => StandIn.Enter(accuracyField, accuracy.ToString()),
            _ => StandIn.Click(keyButton), _ => StandIn.KeyEvent(saveKey ? SaveKey : KeyCode.Escape));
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

    /// <summary>The Record tab's save folder.</summary>
    public static string RecordSaveFolder => TabLine(1, "Save folder: ").Substring("Save folder: ".Length).Trim();

    /// <summary>Clicks the Record tab's switch on the line that holds label when it shows on != wanted.</summary>
    public static void SetRecordSwitch(string label, bool on)
    {
        var line = TabLine(1, label);
        if (line.Contains(" ON]") != on)
            GuiTab(1, _ => StandIn.Click(ControlNumbers(line)[0]));
    }

    /// <summary>
    /// Plays the level once with the Record tab's "Save every play" on, leaves it, sets the switch
    /// back as it was, and returns the replay the play saved.
    /// </summary>
    public static string RecordReplay()
    {
        bool every = TabLine(1, "Save every play").Contains(" ON]");
        var folder = RecordSaveFolder;
        Directory.CreateDirectory(folder);
        var before = Directory.GetFiles(folder, "*.rgf");
        SetRecordSwitch("Save every play", true);
        OpenLevel();
        Console.WriteLine($"record: {PlayLevel()}");
        // The save waits in the conductor's update until the input thread holds no key.
        RunReal(0.1, false);
        LeaveLevel();
        SetRecordSwitch("Save every play", every);
        return Directory.GetFiles(folder, "*.rgf").Except(before).Single();
    }
}
