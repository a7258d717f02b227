/*
 * Plain data for one replay card, filled by the caller; the card shows its fields and invokes
 * OnPlay, OnDelete and OnPlayExp from its buttons.
 */
using System;
using scnReplayIntro;
using UnityEngine;

public sealed class ReplayUIInfo
{
    public string Song = "";
    public string Artist = "";
    public string LevelLength = "";
    public DateTime Time = new DateTime(ticks: 0L);

    public float StartProgress;
    public float EndProgress = 10.0f;
    public Texture2D Preview = null;

    public Action OnPlay;
    public Action OnDelete;

    public Action OnPlayExp;

    public bool Shared;

    public ReplayViewCard replayViewCard;
}
