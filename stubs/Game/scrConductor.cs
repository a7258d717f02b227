// Stand-in for the host game's conductor: the song clock. songposition (seconds of song) runs with the frame time
// times the song's pitch once the music has started, and stops while the controller's audio is paused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class scrConductor : MonoBehaviour
{
    public static scrConductor instance;
    /// <summary>The player's input offset (calibration).</summary>
    public static CalibrationPreset currentPreset;

    public AudioSource song;
    public double bpm = 100.0;
    /// <summary>Seconds of song per beat (60 / bpm), set by SetupConductorWithLevelData.</summary>
    public double crotchet = 0.6;
    public double crotchetAtStart = 0.6;
    public double addoffset;
    public int countdownTicks = 4;
    public int adjustedCountdownTicks = 4;
    public bool fastTakeoff;
    public bool separateCountdownTime;
    public bool skipOffset;
    public bool hasSongStarted;
    /// <summary>True inside a level (the player can play).</summary>
    public bool isGameWorld = true;
    public double dspTime;
    public double songposition;

    private float buffer = 1f;
    private double dspTimeSong;

    /// <summary>The input offset in seconds.</summary>
    public static float calibration_i
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => currentPreset.inputOffset / 1000f;
    }

    /// <summary>The song position less the input offset.</summary>
    public double songposition_minusi
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => songposition - calibration_i;
    }

    private void Awake()
    {
        instance = this;
        song = GetComponent<AudioSource>();
        if (song == null)
        {
            song = gameObject.AddComponent<AudioSource>();
            song.pitch = 1f;
            song.volume = 1f;
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        dspTime = AudioSettings.dspTime;
        // The song plays from dspTimeSong on, buffer seconds after it was started.
        if (hasSongStarted && dspTime >= dspTimeSong && !(scrController.instance?.audioPaused ?? false))
            songposition += Time.deltaTime * song.pitch;
    }

    /// <summary>Takes the level's bpm ("bpm" in its song settings, when there) and sets the beat length.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupConductorWithLevelData(LevelData levelData)
    {
        if (levelData?.songSettings != null && levelData.songSettings.TryGetValue("bpm", out var value))
            bpm = Convert.ToDouble(value);
        crotchet = crotchetAtStart = 60.0 / bpm;
        adjustedCountdownTicks = countdownTicks;
    }

    /// <summary>Schedules the song buffer seconds ahead and starts the clock.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator StartMusicCo()
    {
        dspTime = AudioSettings.dspTime;
        dspTimeSong = dspTime + buffer;
        song.Play();
        hasSongStarted = true;
        yield break;
    }

    /// <summary>The time (on the audio clock) of countdown tick i.</summary>
    public double GetCountdownTime(int i) => dspTimeSong + i * crotchetAtStart / song.pitch;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScrubMusicToTile(int tileID)
    {
        ScrubMusicToTime(ADOBase.lm.listFloors[tileID].entryTime);
    }

    /// <summary>The song plays on from newTime at once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScrubMusicToTime(double newTime)
    {
        songposition = newTime;
        dspTimeSong = AudioSettings.dspTime;
    }

    public void KillAllSounds()
    {
        song.Stop();
    }
}

/// <summary>A calibration: the input offset in milliseconds.</summary>
public struct CalibrationPreset
{
    public int inputOffset;
}
