// The mods job: other mods' key viewers as the loader hands them to the mod. The options GUI's
// "Key viewers" tab lists each one found, with a toggle that keeps it out of the export (Export's
// NoRenderMod, saved in Data_ReplayExport/Config.json), and a replay played back sends its keys to
// the viewer's replay-input callbacks (the viewer counts each key's presses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ModsTagLib.Win32;
using Replay._Core.SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityModManagerNet;

public static partial class ModHost
{
    public static void Mods(string id)
    {
        Console.WriteLine("key viewers: " + (KeyViewersTab() is var none && none.Length == 0 ? "none" : none));
        if (id == null)
            return;
        var viewer = AddMod(id);
        try
        {
            Console.WriteLine("key viewers: " + KeyViewersTab(id));
            // Off (kept out of the export), then on again; each saved as the loader saves.
            for (int i = 0; i < 2; i++)
            {
                var shown = KeyViewersTab(id, true);
                Entry.OnSaveGUI(Entry);
                Console.WriteLine($"toggled: {shown}; saved NoRenderMod: [{string.Join(", ", SavedNoRenderMod())}]");
            }
            // A play recorded (the Record tab's "Save every play" on) and played back from its card.
            var (recorded, got) = PlayToViewer(id);
            Console.WriteLine($"replayed keys: recorded Space x{recorded}; {id} got " + string.Join(", ", got.Select(k => $"{k.Key} x{k.Value}"))
                + $", held after: {(ViewerKeys(id).held.Count == 0 ? "none" : string.Join(", ", ViewerKeys(id).held))}");
        }
        finally
        {
            RemoveMod(viewer);
        }
    }

    /// <summary>Another mod, installed beside this one as the loader lists it.</summary>
    public static UnityModManager.ModEntry AddMod(string id)
    {
        var entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = id, DisplayName = id }, Path.Combine(ModPath, "..", id) + Path.DirectorySeparatorChar);
        lock (UnityModManager.modEntries)
            UnityModManager.modEntries.Add(entry);
        return entry;
    }

    public static void RemoveMod(UnityModManager.ModEntry entry)
    {
        lock (UnityModManager.modEntries)
            UnityModManager.modEntries.Remove(entry);
    }

    /// <summary>
    /// The Key viewers tab's rows, one line each. With listed, waits (up to 5 s: the mod looks for
    /// other mods every 2 s) until that mod is listed, and with toggle, clicks its toggle first.
    /// </summary>
    public static string KeyViewersTab(string listed = null, bool toggle = false)
    {
        for (int wait = 0; ; wait++)
        {
            string row = null;
            var shown = GuiTab(4, drawn =>
            {
                row = drawn.Split('\n').FirstOrDefault(l => listed != null && l.Contains(listed));
                if (toggle && row != null)
                    StandIn.Click(ControlNumbers(row)[0]);
            });
            if (listed == null || row != null || wait == 50)
                return string.Join(" / ", shown.Split('\n').SkipWhile(l => !l.Contains("is not toggle")).Skip(1)
                    .Select(l => l.Trim()).Where(l => l.Length > 0));
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Records one play of the level and plays it back from its card in the select scene (built as
    /// the play job builds it). Returns the Space presses in the replay file and the presses the
    /// viewer counted during playback.
    /// </summary>
    public static (int recorded, Dictionary<KeyCode, int> got) PlayToViewer(string id)
    {
        SceneManager.sceneLoaded -= OnPlaySceneLoaded;
        SceneManager.sceneLoaded += OnPlaySceneLoaded;
        if (ReplayUI.Instance == null)
            BuildReplayUI();
        var file = RecordReplay();
        try
        {
            SceneManager.LoadScene("scnReplayIntro");
            Frames(2);
            ViewerKeys(id).presses.Clear();
            // Listed by name, the newest last.
            Cards().Last().Play.onClick.Invoke();
            RunReal(8);
            // The last key is sent on the frames after the win.
            RunReal(0.2, false);
            // Quit to the select scene, and leave it (Escape) for the level select.
            scrController.instance.QuitToMainMenu();
            Frames(90);
            StandIn.SetKey(KeyCode.Escape, true);
            Frames(1);
            StandIn.SetKey(KeyCode.Escape, false);
            Frames(1);
            return (SaveLoad.Load(file).Keys.Count(k => k.Key == VirtualKeys.SPACE && k.P_R), ViewerKeys(id).presses);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>The keys a key viewer stand-in shows held and its press counts.</summary>
    public static (HashSet<KeyCode> held, Dictionary<KeyCode, int> presses) ViewerKeys(string id)
        => id == "LineKeyViewer" ? (LineKeyViewer.KeyInputManager.Held, LineKeyViewer.KeyInputManager.Presses)
            : (JipperResourcePack.Keyviewer.KeyViewer.Held, JipperResourcePack.Keyviewer.KeyViewer.Presses);

    /// <summary>Export's NoRenderMod as the mod saved it.</summary>
    public static IEnumerable<string> SavedNoRenderMod()
        => Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(ModPath, "Data_ReplayExport", "Config.json")))["NoRenderMod"].Select(t => (string)t);
}
