// The `export` job: a run of the level is recorded (a save rule switched on in the Record tab), the
// Export tab's settings are chosen as a user chooses them, and the replay is exported from its card
// in the select scene twice (MP4 with H.264; MKV with H.265 and 7.1 sound), each file read back with ffprobe; one
// export is cancelled, and one runs with ffmpeg absent. ffmpeg is Debian's, placed in the mod folder
// under the name the mod runs; the export overlay is the mod's engine asset, built here as its
// bundle holds it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class ModHost
{
    public static string ExportFolder => Path.Combine(Application.dataPath, "HostExports");
    public static string ModFfmpeg => Path.Combine(ModPath, "ffmpeg.exe");

    public static void ExportJob()
    {
        var ui = ExportSetup();

        // One run of the level, saved by the "every play" rule.
        var file = RecordReplay();
        var info = Replay._Core.SaveLoad.SaveLoad.Load(file);
        Console.WriteLine($"replay: {Path.GetFileName(file)}, {info.PlayTime / 1000.0:0.00} s");

        // The Export tab: the folder, the advanced settings, a small size and 30 fps.
        Directory.CreateDirectory(ExportFolder);
        var tab = ExportTab();
        string oldFolder = tab.Split('\n').First(l => l.StartsWith("Export folder: ")).Substring(15).Trim();
        SFB.StandaloneFileBrowser.ScriptedPaths.Enqueue(new[] { ExportFolder });
        ExportTab("Change", "Advanced settings");
        ExportTab("Resolution#2=320", "Resolution#5=180", "Frame rate=30");

        string mp4 = Path.Combine(ExportFolder, Path.GetFileNameWithoutExtension(file) + ".mp4");
        string mkv = Path.ChangeExtension(mp4, ".mkv");
        // The replay's length and the second recorded after its end.
        double length = info.PlayTime / 1000.0 + 1;
        Console.WriteLine($"settings: {ExportSettings(ExportTab("MPEG 4", "X264"))}");
        Console.WriteLine($"  export: {ExportReplay(ui)}");
        Probe(mp4, length);
        // The engine's speaker mode set to 7.1: eight channels reach ffmpeg.
        AudioSettings.speakerMode = AudioSpeakerMode.Mode7point1;
        Console.WriteLine($"settings: {ExportSettings(ExportTab("Matroska"))}, 7.1 speakers");
        Console.WriteLine($"  export: {ExportReplay(ui)}");
        Probe(mkv, length);
        AudioSettings.speakerMode = AudioSpeakerMode.Stereo;

        // Cancelled: the overlay's button, a second into the export; what was recorded is kept.
        File.Delete(mkv);
        Console.WriteLine($"cancelled: {ExportReplay(ui, cancelAfter: 30)}");
        Probe(mkv, 1);

        // ffmpeg absent: the notification tells which commands failed.
        File.Delete(ModFfmpeg);
        ExportReplay(ui);
        Console.WriteLine($"without ffmpeg: {ui.Title.text}: {ui.Message.text}");
        ExportSetup();

        // The settings back to the defaults the job started from.
        SFB.StandaloneFileBrowser.ScriptedPaths.Enqueue(new[] { oldFolder });
        ExportTab("MPEG 4", "X265", "Resolution#2=1920", "Resolution#5=1080", "Frame rate=60", "Change", "Advanced settings");
        File.Delete(file);
        Directory.Delete(ExportFolder, true);
    }

    /// <summary>
    /// What the export needs beside the mod: the select scene and the replay bar (built as the play
    /// job builds them), the overlay prefab "exporingtui" of the mod's bundle (a preview image and
    /// the progress text "ExportText", inactive until the export shows it), and ffmpeg in the mod
    /// folder under the name the mod runs. Returns the replay bar.
    /// </summary>
    public static ReplayUI ExportSetup()
    {
        SceneManager.sceneLoaded -= OnPlaySceneLoaded;
        SceneManager.sceneLoaded += OnPlaySceneLoaded;
        var prefab = ReplayLoader.ReplayAssets.Assets.LoadAsset<GameObject>("assets/prefs/exporingtui.prefab");
        if (prefab.transform.childCount == 0)
        {
            prefab.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            Part<RawImage>(prefab.transform, "Preview");
            Part<TextMeshProUGUI>(prefab.transform, "ExportText");
        }
        if (!File.Exists(ModFfmpeg))
            Process.Start("ln", $"-s /usr/bin/ffmpeg \"{ModFfmpeg}\"").WaitForExit();
        return ReplayUI.Instance != null ? ReplayUI.Instance : BuildReplayUI();
    }

    /// <summary>
    /// The first card's export button in the select scene; frames run as fast as the export allows
    /// (it fixes the frame time) until the save notice or a notification shows, then until the mod
    /// has gone back to the select scene. Returns the notice's text.
    /// </summary>
    public static string ExportReplay(ReplayUI ui, int cancelAfter = -1)
    {
        if (SceneManager.GetActiveScene().name != "scnReplayIntro")
            SceneManager.LoadScene("scnReplayIntro");
        Frames(2);
        ui.SaveLabel.text = "";
        ui.BbiBbiGameobject.SetActive(false);
        Cards().First().Upload.onClick.Invoke();
        var clock = Stopwatch.StartNew();
        for (int f = 0; f < 3000 && ui.SaveLabel.text == "" && !ui.BbiBbiGameobject.activeSelf; f++)
        {
            if (f == cancelAfter)
                GameObject.Find("exporingtui(Clone)").GetComponentInChildren<Button>().onClick.Invoke();
            Frames(1);
        }
        double seconds = clock.Elapsed.TotalSeconds;
        for (int f = 0; f < 300 && SceneManager.GetActiveScene().name != "scnReplayIntro" && !ui.BbiBbiGameobject.activeSelf; f++)
            Frames(1);
        return $"{ui.SaveLabel.text} in {seconds:0.0} s, then {SceneManager.GetActiveScene().name}";
    }

    /// <summary>
    /// ffprobe's streams (codec, size, frame rate; audio codec, rate, channels) and length of the
    /// file, printed with the length expected.
    /// </summary>
    private static void Probe(string path, double expected)
        => Console.WriteLine($"  {Path.GetFileName(path)}: {Probe(path)} s (expected {expected:0.00} s)");

    public static string Probe(string path)
    {
        if (!File.Exists(path))
            return "missing";
        var p = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_name,width,height,r_frame_rate,sample_rate,channels:format=duration"
            + $" -of compact=nokey=1 \"{path}\"") { RedirectStandardOutput = true, UseShellExecute = false });
        var lines = p.StandardOutput.ReadToEnd().Split('\n').Where(l => l.Length > 0).Select(l => l.Split('|').Skip(1).Where(v => v.Length > 0 && v != "0/0" && v != "N/A"));
        p.WaitForExit();
        return string.Join("; ", lines.Select(l => string.Join(" ", l)));
    }

    /// <summary>The Export tab's size, frame rate and chosen options ("[...]"), as drawn.</summary>
    private static string ExportSettings(string tab)
    {
        var line = tab.Split('\n').First(l => l.Contains("Resolution"));
        var size = Regex.Matches(line, @"#\d+\{(\d+)\}").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        var chosen = Regex.Matches(line, @"\[#\d+ \[([^\]]+)\]\]").Cast<Match>().Select(m => m.Groups[1].Value);
        return $"{size[1]}x{size[2]}, {size[3]} fps, " + string.Join(", ", chosen);
    }

    /// <summary>
    /// Opens the options GUI on the Export tab; each action (a label text to click: the control
    /// after it on its line, or "label=value" for its field, "label#n" for the n-th control after
    /// it) runs in a pass of its own. Returns what the last pass drew.
    /// </summary>
    public static string ExportTab(params string[] actions)
    {
        var tab = GuiTab(3, actions.Select(a => (Action<string>)(shown => ExportInput(shown, a))).ToArray());
        Entry.OnSaveGUI(Entry);
        return tab;
    }

    /// <summary>One ExportTab action, found in what the tab has shown.</summary>
    private static void ExportInput(string shown, string action)
    {
        var m = Regex.Match(action, @"^([^=#]+)(?:#(\d+))?(?:=(.*))?$");
        string label = m.Groups[1].Value;
        int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
        // A button is clicked by its text; a labelled control by its number.
        var line = shown.Split('\n').LastOrDefault(l => l.Contains(label + " |") || l.Contains(label + " | "));
        if (line == null)
        {
            // A choice already made shows as "[label]" and takes no click.
            if (!shown.Contains("[" + label + "]"))
                StandIn.Click(label);
        }
        else
        {
            int index = ControlNumbers(line.Substring(line.IndexOf(label + " |") + label.Length))[n - 1];
            if (m.Groups[3].Success) StandIn.Enter(index, m.Groups[3].Value);
            else StandIn.Click(index);
        }
    }
}
