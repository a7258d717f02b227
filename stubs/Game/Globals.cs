// Stand-in for the host game's global settings, static helpers and shared enums: plain static fields that the
// game's scenes set and read, with the names the mod uses.
using System;
using UnityEngine;

/// <summary>Global, scene-crossing settings of the game.</summary>
public static class GCS
{
    public static int checkpointNum;
    public static bool practiceMode;
    public static float currentSpeedTrial = 1f;
    public static float nextSpeedRun = 1f;
    public static bool speedTrialMode;
    public static string sceneToLoad;
    public static string internalLevelName;
    public static string worldEntrance;
    public static string[] customLevelPaths;
    public static Difficulty difficulty = Difficulty.Normal;
    public static HitMarginLimit hitMarginLimit = HitMarginLimit.None;
    public static bool d_forceGoldPlanets;
    public static bool d_oldConductor;
    /// <summary>Intros longer than this many seconds may be skipped (Persistence.skipIntroBehavior).</summary>
    public static double longIntroThresholdSec = 10.0;
}

/// <summary>The player's saved settings; the stand-in keeps them in memory only.</summary>
public static class Persistence
{
    public static float hitErrorMeterSize = 1f;
    public static int hitErrorMeterShape;
    public static SkipIntroBehavior skipIntroBehavior = SkipIntroBehavior.Disabled;

    /// <summary>No planet of the stand-in has the samurai look.</summary>
    public static bool GetSamuraiMode(bool red) => false;

    /// <summary>No planet of the stand-in has the emoji look.</summary>
    public static bool GetEmojiMode(bool red) => false;
}

/// <summary>The game's text tables: only the current language.</summary>
public static class RDString
{
    public static SystemLanguage language = SystemLanguage.English;
}

/// <summary>Developer cheats; data.auto is autoplay.</summary>
public static class RDC
{
    public static RDCData data = new RDCData();

    public static bool auto
    {
        get => data.auto;
        set => data.auto = value;
    }
}

public class RDCData
{
    public bool auto;
}

/// <summary>Input mappings: the stand-in only remembers the active one.</summary>
public static class RDInput
{
    private static string mapping = "Gameplay";

    public static void SetMapping(string name) => mapping = name;
}

public static class RDUtils
{
    /// <summary>The stand-in's DLC world levels are named "T" followed by the world and level, e.g. "T1-1".</summary>
    public static bool IsTaro(string levelName)
        => !string.IsNullOrEmpty(levelName) && levelName.Length > 1 && levelName[0] == 'T' && char.IsDigit(levelName[1]);
}

/// <summary>The game's small helpers.</summary>
public static class scrMisc
{
    /// <summary>
    /// Judges a hit from how far the planet is past (or before) its exit angle: the planet turns pi per beat, so the
    /// angle difference is a time in beats. Within 30 ms is Perfect, 60 ms Early/LatePerfect, 100 ms VeryEarly/VeryLate,
    /// else TooEarly/TooLate.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static HitMargin GetHitMargin(double hitAngle, double refAngle, bool isCW, double bpmTimesSpeed, double conductorPitch)
    {
        double beats = (hitAngle - refAngle) * (isCW ? 1 : -1) / Math.PI;
        double ms = beats * 60000.0 / (bpmTimesSpeed * conductorPitch);
        double a = Math.Abs(ms);
        if (a <= 30) return HitMargin.Perfect;
        if (a <= 60) return ms < 0 ? HitMargin.EarlyPerfect : HitMargin.LatePerfect;
        if (a <= 100) return ms < 0 ? HitMargin.VeryEarly : HitMargin.VeryLate;
        return ms < 0 ? HitMargin.TooEarly : HitMargin.TooLate;
    }

    /// <summary>A hit moves the planet on from VeryEarly to VeryLate.</summary>
    public static bool IsValidHit(HitMargin margin) => margin >= HitMargin.VeryEarly && margin <= HitMargin.VeryLate;

    public static Vector3 setX(Vector3 v, float x) => new Vector3(x, v.y, v.z);

    public static Vector3 setY(Vector3 v, float y) => new Vector3(v.x, y, v.z);
}

public enum HitMargin
{
    TooEarly,
    VeryEarly,
    EarlyPerfect,
    Perfect,
    LatePerfect,
    VeryLate,
    TooLate,
    CountOfHitMargin
}

public enum HitMarginLimit
{
    None
}

public enum Difficulty
{
    Lenient,
    Normal,
    Strict
}

public enum SkipIntroBehavior
{
    Disabled,
    Enabled,
    ContinueFromFail
}

/// <summary>States of the controller's state machine (MonsterLove.StateMachine.StateBehaviour).</summary>
public enum States
{
    Idle,
    Checkpoint,
    CountdownN3,
    CountdownN2,
    CountdownN1,
    PlayerControl,
    Fail,
    Won
}

public enum WipeDirection
{
    Right,
    FromLeft,
    FromRight,
    FromRightCorner
}

public enum HitSound
{
    Shaker
}

public enum SfxSound
{
    ProgressDisplayer
}
