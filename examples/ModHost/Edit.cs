// The edit job: the options GUI's replay file tab opens a replay (the game's file panel answers
// with its path), a header, a tile and a key field are changed through the tab's fields, Save
// writes it, and the saved file is opened again. A missing path and a file that is not a replay
// are opened first: the tab shows the load's message and stays usable.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static partial class ModHost
{
    /// <summary>
    /// Edits the replay at path (null: one recorded here, deleted at the end) and prints the tab
    /// at each step; returns the saved file.
    /// </summary>
    public static string Edit(string path)
    {
        bool recorded = path == null;
        if (recorded)
            path = RecordReplay();
        Console.WriteLine("replay: " + path);

        var missing = Path.Combine(Path.GetDirectoryName(path), "missing.rgf");
        var bad = Path.Combine(Path.GetDirectoryName(path), "not a replay.rgf");
        File.WriteAllText(bad, "not a replay");
        Console.Write("open a missing file:\n" + EditOpen(missing));
        Console.Write("open a file that is not a replay:\n" + EditOpen(bad));
        File.Delete(bad);

        var saved = EditReplay(path);
        EditOpenDebug(saved, tab =>
        {
            Console.Write("the saved file opened again:\n" + tab);
            EditGui("Close");
        });
        if (recorded)
            File.Delete(saved);
        return saved;
    }

    /// <summary>
    /// Opens path in the tab, sets Song, the first tile's Angle and the first key's Time (1 ms
    /// later), and saves. The tab saves into the Record save folder under the same name: that
    /// file is returned.
    /// </summary>
    public static string EditReplay(string path)
    {
        var folder = RecordSaveFolder;
        EditOpenDebug(path, tab =>
        {
            long time = long.Parse(Regex.Match(tab, @"(?m)^Time \| #\d+\{(-?\d+)\}").Groups[1].Value);
            EditGui("#" + EditField(tab, "Song") + "=Edited Song",
                "#" + EditField(tab, "Angle") + "=0.125",
                "#" + EditField(tab, "Time") + "=" + (time + 10000));
            EditGui("Save");
        });
        return Path.Combine(folder, Path.GetFileName(path));
    }

    /// <summary>
    /// Opens path in the tab in debug mode, which shows the tile and key rows (F2 turns it on
    /// and, after use, off again), and hands use what the tab shows.
    /// </summary>
    private static void EditOpenDebug(string path, Action<string> use)
    {
        var tab = EditOpen(path);
        bool debug = !tab.Contains("Tiles[");
        if (debug)
            tab = EditGui("F2");
        use(tab);
        if (debug)
            EditGui("F2");
    }

    /// <summary>Picks path in the replay file tab's file panel; returns what the tab then shows.</summary>
    public static string EditOpen(string path)
    {
        SFB.StandaloneFileBrowser.ScriptedPaths.Enqueue(new[] { path });
        return EditGui("#5", "Select a replay file");
    }

    /// <summary>The number of the last field on the tab's row labelled label.</summary>
    private static int EditField(string tab, string label)
        => int.Parse(Regex.Match(tab, @"(?m)^" + Regex.Escape(label) + @" \|.*#(\d+)\{").Groups[1].Value);

    /// <summary>
    /// Gui with the actions (#5 is the replay file tab); returns the last pass
    /// drawn, without the tab bar.
    /// </summary>
    private static string EditGui(params string[] actions)
    {
        var before = StandIn.GuiOut;
        var shown = new StringWriter();
        StandIn.GuiOut = shown;
        try
        {
            Gui(actions);
        }
        finally
        {
            StandIn.GuiOut = before;
        }
        var pass = shown.ToString();
        pass = pass.Substring(pass.LastIndexOf("Base With Replay"));
        return string.Join("\n", pass.Split('\n').Skip(3).SkipWhile(string.IsNullOrWhiteSpace));
    }
}
