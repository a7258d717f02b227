// The game's part of the example host: the level scenes' contents (which the game's scene files
// hold) are built when a level scene loads, and a player presses keys on the beat.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class ModHost
{
    public const int LevelFloors = 8;
    public const double LevelBpm = 120;

    /// <summary>
    /// The custom level's file; playback opens the level it names in the editor.
    /// </summary>
    public static string LevelFile => Path.Combine(Application.dataPath, "Levels", "host.level");

    /// <summary>
    /// scnGame (a custom level played from the level select) and scnEditor get a straight path of
    /// LevelFloors floors, one beat each, with the conductor, controller, UI and camera.
    /// </summary>
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "scnGame" && scene.name != "scnEditor")
            return;
        new GameObject("Camera").AddComponent<scrCamera>();
        new GameObject("UI").AddComponent<scrUIController>();
        new GameObject("PressToStart").AddComponent<scrPressToStart>();
        new GameObject("Sfx").AddComponent<scrSfx>();
        new GameObject("VfxPlus").AddComponent<scrVfxPlus>();
        var maker = new GameObject("LevelMaker").AddComponent<scrLevelMaker>();
        double crotchet = 60.0 / LevelBpm;
        scrFloor last = null;
        for (int i = 0; i < LevelFloors; i++)
        {
            var floor = new GameObject("Floor" + i).AddComponent<scrFloor>();
            floor.seqID = i;
            floor.entryangle = 0;
            floor.exitangle = Math.PI;
            floor.entryTime = floor.entryTimePitchAdj = i * crotchet;
            if (last != null) last.nextfloor = floor;
            maker.listFloors.Add(last = floor);
        }
        new GameObject("Conductor").AddComponent<scrConductor>();
        var controller = new GameObject("Controller").AddComponent<scrController>();
        controller.errorMeter = new GameObject("ErrorMeter").AddComponent<scrHitErrorMeter>();
        // Last, so its Start (which starts play) runs after the controller's.
        var game = new GameObject("Game");
        var level = game.AddComponent<scnGame>();
        level.levelData.songSettings["song"] = "Host Song";
        level.levelData.songSettings["artist"] = "Host Artist";
        level.levelData.songSettings["author"] = "Host Author";
        level.levelData.songSettings["bpm"] = LevelBpm;
        level.levelData.pathData = new string('R', LevelFloors);
        level.levelData.isOldLevel = true;
        if (scene.name == "scnEditor")
            game.AddComponent<scnEditor>();
    }

    /// <summary>
    /// Opens the custom level from the level select, as the player does.
    /// </summary>
    public static void OpenLevel()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LevelFile));
        File.WriteAllText(LevelFile, new string('R', LevelFloors));
        GCS.customLevelPaths = new[] { LevelFile };
        GCS.internalLevelName = null;
        GCS.checkpointNum = 0;
        SceneManager.LoadScene("scnGame");
    }

    /// <summary>
    /// Plays the level in real time (the input thread stamps keys with the clock): a key goes down
    /// when the planet is offsetMs past its exit angle (a floor listed in miss is not pressed), and
    /// up about 20 ms later. Ends on win, fail or after the level's length.
    /// </summary>
    public static States PlayLevel(double offsetMs = 0, params int[] miss)
    {
        const float dt = 1f / 240f;
        var clock = Stopwatch.StartNew();
        double frames = 0, limit = (LevelFloors + 8) * 60.0 / LevelBpm / dt;
        int held = 0;
        while (frames++ < limit)
        {
            var ctrl = scrController.instance;
            if (ctrl == null || ctrl.state == States.Won || ctrl.state == States.Fail)
                break;
            // A key stays down for 5 frames (about 20 ms), long enough for the input thread to see it.
            if (held > 0 && ++held > 5)
                held = 0;
            else if (held == 0 && ctrl.state == States.PlayerControl && Array.IndexOf(miss, ctrl.currentSeqID) < 0)
            {
                double beat = 60.0 / LevelBpm;
                double pastMs = (ctrl.chosenPlanet.angle - ctrl.chosenPlanet.targetExitAngle) / Math.PI * beat * 1000;
                if (pastMs >= offsetMs)
                    held = 1;
            }
            StandIn.SetKey(KeyCode.Space, held > 0);
            Frames(1, dt);
            int wait = (int)(frames * dt * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
        StandIn.SetKey(KeyCode.Space, false);
        Frames(2, dt);
        return scrController.instance?.state ?? States.Idle;
    }
}
