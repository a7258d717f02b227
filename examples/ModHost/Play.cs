// The `play` job: two runs of the level are recorded (a save rule switched on in the Record tab),
// the replay select scene is opened from the pause menu and lists them, one is played back (its
// keys and judgements compared with the recording), paused, moved and left, and one is deleted.
// The select scene and the replay bar are the mod's engine assets: the host builds the objects
// their scripts use, as the game builds a level's scene.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ModsTagLib.Win32;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class ModHost
{
    /// <summary>
    /// What the player sees of a run: the song position (ms) of each Space press (a live key or one
    /// the mod replays) and the judgement of each hit by floor.
    /// </summary>
    public class PlayLog : MonoBehaviour
    {
        public static readonly List<double> Keys = new List<double>();
        public static readonly List<(int seq, HitMargin margin)> Hits = new List<(int, HitMargin)>();
        private bool _down;
        private int[] _counts;
        private int _seq;

        public static void Clear() { Keys.Clear(); Hits.Clear(); }

        private void LateUpdate()
        {
            var ctrl = scrController.instance;
            if (ctrl == null || scrConductor.instance == null) return;
            bool down = Input.GetKey(KeyCode.Space) || ModsTagLib.Unity.InputManager.GetForce(VirtualKeys.SPACE);
            if (down && !_down) Keys.Add(scrConductor.instance.songposition * 1000);
            _down = down;
            var counts = ctrl.mistakesManager.hitCounts;
            if (_counts != null && counts.Sum() >= _counts.Sum())
                for (int m = 0; m < counts.Length; m++)
                    for (int n = _counts[m]; n < counts[m]; n++) Hits.Add((_seq, (HitMargin)m));
            _counts = (int[])counts.Clone();
            _seq = ctrl.currentSeqID;
        }
    }

    private static T Part<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The replay bar (ReplayUI), kept across scenes: the labels, slider and buttons of the bar,
    /// the save notice and the notification box.
    /// </summary>
    public static ReplayUI BuildReplayUI()
    {
        var go = new GameObject("ReplayUI");
        go.SetActive(false);
        var ui = go.AddComponent<ReplayUI>();
        var t = go.transform;
        ui.InGameUI = new GameObject("InGameUI");
        ui.InGameUI.transform.SetParent(t);
        var bar = Part<RectTransform>(ui.InGameUI.transform, "Bar");
        ui.ReplayingTitle = Part<TextMeshProUGUI>(bar, "Replaying");
        ui.CurrentTime = Part<TextMeshProUGUI>(bar, "CurrentTime");
        ui.EndTime = Part<TextMeshProUGUI>(bar, "EndTime");
        ui.PitchText = Part<TextMeshProUGUI>(bar, "PitchText");
        ui.PositionSlider = Part<Slider>(bar, "PositionSlider");
        ui.PositionSlider.gameObject.AddComponent<ReplaySlider>();
        ui.Back10s = Part<Button>(bar, "Back10s");
        ui.Pause = Part<Button>(bar, "Pause");
        ui.Go10s = Part<Button>(bar, "Go10s");
        ui.PitchDown = Part<Button>(bar, "PitchDown");
        ui.PitchUp = Part<Button>(bar, "PitchUp");
        ui.SaveGameobject = Part<RectTransform>(t, "SaveNotice");
        ui.SaveLabel = Part<TextMeshProUGUI>(Part<RectTransform>(ui.SaveGameobject, "Panel"), "SaveLabel");
        ui.BbiBbiGameobject = new GameObject("Notification");
        ui.BbiBbiGameobject.transform.SetParent(t);
        var box = ui.BbiBbiGameobject.transform;
        ui.Title = Part<TextMeshProUGUI>(box, "Title");
        ui.Message = Part<TextMeshProUGUI>(box, "Message");
        ui.YesTitle = Part<TextMeshProUGUI>(box, "YesTitle");
        ui.NoTitle = Part<TextMeshProUGUI>(box, "NoTitle");
        ui.YesButton = Part<Button>(box, "Yes");
        ui.NoButton = Part<Button>(box, "No");
        ui.Sans = Part<Image>(box, "Sans");
        ui.BbiBbiGameobject.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.SetActive(true);
        return ui;
    }

    /// <summary>
    /// The select scene: the card list, its card prefab (ReplayViewCard and its labels and
    /// buttons), the titles and the popup; the scene's script wakes up last and lists the replays.
    /// </summary>
    public static void OnPlaySceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "scnGame" || scene.name == "scnEditor")
            new GameObject("PlayLog").AddComponent<PlayLog>();
        if (scene.name != "scnReplayIntro")
            return;
        var go = new GameObject("scnReplayIntro");
        go.SetActive(false);
        var s = go.AddComponent<scnReplayIntro.scnReplayIntro>();
        var t = go.transform;
        s.IntroBGM = new AudioClip();
        s.ContentView = Part<RectTransform>(t, "Content");
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var card = Part<scnReplayIntro.ReplayViewCard>(prefabs.transform, "ReplayCard");
        var c = card.transform;
        card.LevelPreview = Part<RawImage>(c, "Preview");
        card.Song = Part<TextMeshProUGUI>(c, "Song");
        card.Artist = Part<TextMeshProUGUI>(c, "Artist");
        card.LevelLengthTitle = Part<TextMeshProUGUI>(c, "LevelLengthTitle");
        card.ProgressTitle = Part<TextMeshProUGUI>(c, "ProgressTitle");
        card.LevelLength = Part<TextMeshProUGUI>(c, "LevelLength");
        card.Progress = Part<TextMeshProUGUI>(c, "Progress");
        card.PlayButtonTitle = Part<TextMeshProUGUI>(c, "PlayButtonTitle");
        card.Time = Part<TextMeshProUGUI>(c, "Time");
        card.Remove = Part<Button>(c, "Remove");
        card.Play = Part<Button>(c, "Play");
        card.Upload = Part<Button>(c, "Upload");
        s.ReplayCardView = card.gameObject;
        s.ReplayTitle = Part<TextMeshProUGUI>(t, "ReplayTitle");
        s.ToMenuTitle = Part<TextMeshProUGUI>(t, "ToMenuTitle");
        s.Popup = new GameObject("Popup");
        s.Popup.transform.SetParent(t);
        s.Title = Part<TextMeshProUGUI>(s.Popup.transform, "Title");
        s.YesTitle = Part<TextMeshProUGUI>(s.Popup.transform, "YesTitle");
        s.NoTitle = Part<TextMeshProUGUI>(s.Popup.transform, "NoTitle");
        s.YesButton = Part<Button>(s.Popup.transform, "Yes");
        s.NoButton = Part<Button>(s.Popup.transform, "No");
        s.Popup.SetActive(false);
        go.SetActive(true);
    }

    /// <summary>
    /// The cards on screen, in list order.
    /// </summary>
    public static List<scnReplayIntro.ReplayViewCard> Cards()
    {
        var content = scnReplayIntro.scnReplayIntro.Instance?.ContentView;
        var cards = new List<scnReplayIntro.ReplayViewCard>();
        for (int i = 0; content != null && i < content.childCount; i++)
            if (content.GetChild(i).GetComponent<scnReplayIntro.ReplayViewCard>() is { } card && card)
                cards.Add(card);
        return cards;
    }

    private static void PrintCards()
    {
        var cards = Cards();
        Console.WriteLine($"select scene: {cards.Count} replay(s)");
        foreach (var c in cards)
            Console.WriteLine($"  {c.Song.text} | {c.Artist.text} | {c.LevelLength.text} | {c.Progress.text} | {c.Time.text}");
    }

    /// <summary>
    /// Frames in real time (the input thread stamps and plays keys by the clock) until the
    /// controller wins or fails, or seconds pass.
    /// </summary>
    public static void RunReal(double seconds, bool untilEnd = true)
    {
        const float dt = 1f / 240f;
        var clock = Stopwatch.StartNew();
        for (int f = 1; f <= seconds / dt; f++)
        {
            var st = scrController.instance?.state;
            if (untilEnd && (st == States.Won || st == States.Fail))
                break;
            Frames(1, dt);
            int wait = (int)(f * dt * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
    }

    public static void PlayJob()
    {
        SceneManager.sceneLoaded -= OnPlaySceneLoaded;
        SceneManager.sceneLoaded += OnPlaySceneLoaded;
        var replayUI = BuildReplayUI();
        SetRecordSwitch("Save every play", true);
        var folder = new DirectoryInfo(RecordSaveFolder);
        // The cards are in file name (recording) order, or newest first with this switch on.
        bool newestFirst = TabLine(2, "Sort replays by last write time").Contains(" ON]");
        var before = folder.Exists ? folder.GetFiles("*.rgf").Select(f => f.FullName).ToList() : new List<string>();

        // Two runs: one on the beat, one 30 ms late.
        var recorded = new List<(List<double> keys, List<(int, HitMargin)> hits)>();
        foreach (var offset in new[] { 0.0, 30.0 })
        {
            OpenLevel();
            PlayLog.Clear();
            Console.WriteLine($"record ({offset} ms late): {PlayLevel(offset)}");
            RunReal(0.1, false);
            recorded.Add((PlayLog.Keys.ToList(), PlayLog.Hits.ToList()));
        }
        var made = folder.GetFiles("*.rgf").Select(f => f.FullName).Except(before).ToList();
        Console.WriteLine($"saved: {made.Count} file(s)");

        // The pause menu's entry opens the select scene.
        StandIn.SetKey(KeyCode.Escape, true);
        Frames(1);
        StandIn.SetKey(KeyCode.Escape, false);
        var entry = scrController.instance.pauseMenu.GetComponentsInChildren<Button>()
            .First(b => b.GetComponent<Text>()?.text == "Replay");
        entry.onClick.Invoke();
        Frames(2);
        Console.WriteLine($"scene: {SceneManager.GetActiveScene().name}");
        PrintCards();

        // The card of the late run plays back in the editor.
        PlayLog.Clear();
        (newestFirst ? Cards().First() : Cards().Last()).Play.onClick.Invoke();
        RunReal(8);
        RunReal(0.3, false);
        Console.WriteLine($"played in {SceneManager.GetActiveScene().name}: {scrController.instance?.state} on tile {scrController.instance?.currentSeqID}");
        Compare(recorded[1].keys, recorded[1].hits, 0);

        // Again, paused for half a second on the way, then moved to tile 4.
        PlayLog.Clear();
        StandIn.SetKey(KeyCode.Space, false);
        replayUI.PositionSlider.value = 0;
        replayUI.PositionSlider.GetComponent<ReplaySlider>().OnPointerUp(null);
        RunReal(4, false);
        replayUI.Pause.onClick.Invoke();
        double at = scrConductor.instance.songposition;
        RunReal(0.5, false);
        Console.WriteLine($"paused at {at * 1000:0} ms, after 0.5 s: {scrConductor.instance.songposition * 1000:0} ms, bar {replayUI.CurrentTime.text} / {replayUI.EndTime.text}");
        replayUI.Pause.onClick.Invoke();
        RunReal(0.3, false);
        Console.WriteLine($"resumed: {scrConductor.instance.songposition * 1000:0} ms");
        PlayLog.Clear();
        replayUI.PositionSlider.value = 4;
        replayUI.PositionSlider.GetComponent<ReplaySlider>().OnPointerUp(null);
        RunReal(8);
        RunReal(0.3, false);
        Console.WriteLine($"moved to tile 4, played: {scrController.instance?.state} on tile {scrController.instance?.currentSeqID}");
        // The keys before the new tile are all due at the key clock's start and come as one burst.
        Compare(recorded[1].keys, recorded[1].hits, 4);

        // The pause menu's quit leaves playback for the select scene.
        scrController.instance.QuitToMainMenu();
        Frames(90);
        Console.WriteLine($"quit to: {SceneManager.GetActiveScene().name}");
        PrintCards();
        Cards().Last().Remove.onClick.Invoke();
        Frames(90);
        Console.WriteLine($"deleted one: {made.Count(File.Exists)} of {made.Count} file(s) left");
        PrintCards();

        // Cleaning up: the files, the save rule, and back to the level select.
        made.ForEach(File.Delete);
        SetRecordSwitch("Save every play", false);
        StandIn.SetKey(KeyCode.Escape, true);
        Frames(1);
        StandIn.SetKey(KeyCode.Escape, false);
        Frames(1);
        Console.WriteLine($"left to: {SceneManager.GetActiveScene().name}");
        SceneManager.sceneLoaded -= OnPlaySceneLoaded;
    }

    /// <summary>
    /// Prints the recorded and the replayed Space presses and judgements from floor on (the song
    /// position of a press within 20 ms counts as the same time; the floor's own press may come a
    /// little before its entry time).
    /// </summary>
    private static void Compare(List<double> keys, List<(int seq, HitMargin margin)> hits, int floor)
    {
        double from = floor * 60000 / LevelBpm - 100;
        var rec = keys.Where(k => k >= from).ToList();
        var got = PlayLog.Keys.Where(k => k >= from).ToList();
        for (int i = 0; i < Math.Max(rec.Count, got.Count); i++)
            Console.WriteLine($"  key {i}: recorded {At(rec, i)} ms, replayed {At(got, i)} ms" + (i < rec.Count && i < got.Count && Math.Abs(rec[i] - got[i]) <= 20 ? "" : "  MISMATCH"));
        foreach (var (seq, margin) in hits.Where(h => h.seq >= floor))
        {
            var judged = PlayLog.Hits.Where(h => h.seq == seq).Select(h => h.margin).ToList();
            Console.WriteLine($"  tile {seq}: recorded {margin}, judged {string.Join(",", judged)}" + (judged.SequenceEqual(new[] { margin }) ? "" : "  MISMATCH"));
        }
    }

    private static string At(List<double> list, int i) => i < list.Count ? list[i].ToString("0") : "-";
}
