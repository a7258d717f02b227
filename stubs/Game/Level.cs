// Stand-in for the host game's level: the level maker's floor list, the floors, the free-roam areas, the planets and
// their renderer, and the loaded level's data. The host builds a level by filling scrLevelMaker.instance.listFloors.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class scrLevelMaker : MonoBehaviour
{
    public static scrLevelMaker instance;

    /// <summary>The floors in order: listFloors[i].seqID == i, each nextfloor is the one after, the last is the portal.</summary>
    public List<scrFloor> listFloors = new List<scrFloor>();
    public List<FreeroamArea> listFreeroam = new List<FreeroamArea>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>
/// One tile of the path. The planet lands at entryangle (radians) at entryTime (seconds of song) and should be hit
/// when it reaches exitangle: it turns pi per beat, increasing when the controller is clockwise.
/// </summary>
public class scrFloor : MonoBehaviour
{
    public int seqID;
    public scrFloor nextfloor;
    public double entryangle;
    public double exitangle;
    public double entryTime;
    public double entryTimePitchAdj;
    public bool midSpin;
    public bool freeroam;
    public bool freeroamGenerated;
    public bool isLandable = true;
    public float opacity = 1f;
    public Renderer topGlow;
    public Renderer bottomGlow;

    private bool colliderOn = true;
    private float animTime;

    public void ToggleCollider(bool on)
    {
        colliderOn = on;
    }

    /// <summary>The floor's animation runs on the unscaled clock.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        animTime = Time.unscaledTime;
    }
}

/// <summary>A free-roam area: its floors and the floor it hangs from.</summary>
public class FreeroamArea
{
    public scrFloor parentFloor;
    public List<scrFloor> floors = new List<scrFloor>();

    public IEnumerator GetEnumerator() => floors.GetEnumerator();
}

public class scrPlanet : MonoBehaviour
{
    public scrPlanet other;
    public bool isRed;
    public bool isExtra;
    public bool hittable = true;
    public double angle;
    public double cachedAngle;
    public double targetExitAngle;
    public PlanetRenderer planetRenderer;

    public scrController controller => scrController.instance;
    public scrConductor conductor => scrConductor.instance;

    private void Awake()
    {
        planetRenderer = gameObject.AddComponent<PlanetRenderer>();
    }

    /// <summary>The chosen planet turns while the controller has the player in control.</summary>
    private void Update()
    {
        var ctrl = controller;
        if (ctrl != null && ctrl.chosenPlanet == this && ctrl.state == States.PlayerControl && !ctrl.paused)
            Update_RefreshAngles();
    }

    /// <summary>Turns pi per beat of song (times the controller's speed) in the controller's direction.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update_RefreshAngles()
    {
        angle += Time.deltaTime * conductor.song.pitch / conductor.crotchet * System.Math.PI * controller.speed * (controller.isCW ? 1 : -1);
        cachedAngle = angle;
    }

    /// <summary>The other planet becomes the controller's chosen one; returns it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public scrPlanet SwitchChosen()
    {
        controller.chosenPlanet = other;
        return other;
    }
}

/// <summary>The planet's look: its body and tail colours and special looks.</summary>
public class PlanetRenderer : MonoBehaviour
{
    public static readonly Color goldColor = new Color(1f, 0.8f, 0.2f);
    public static readonly Color overseerColor = new Color(0.2f, 0.9f, 0.6f);
    public static readonly Color rainbowColor = new Color(1f, 0f, 1f, 0.5f);
    public static readonly Color transBlueColor = new Color(0.4f, 0.8f, 1f, 0.99f);
    public static readonly Color transPinkColor = new Color(1f, 0.7f, 0.8f, 0.99f);
    public static readonly Color nbYellowColor = new Color(1f, 0.95f, 0.2f, 0.99f);
    public static readonly Color nbPurpleColor = new Color(0.6f, 0.35f, 0.8f, 0.99f);

    public Color planetColor;
    public Color tailColor;
    public bool customColor;
    public bool rainbow;

    public void SetPlanetColor(Color color) => planetColor = color;

    public void SetTailColor(Color color) => tailColor = color;

    public void EnableCustomColor() => customColor = true;

    /// <summary>Back to the default red or blue look.</summary>
    public void DisableCustomColor(bool red, int colorIndex)
    {
        customColor = false;
        planetColor = tailColor = colorIndex == 0 ? Color.red : Color.blue;
    }

    public void SetRainbow(bool on) => rainbow = on;

    public void DisableAllSpecialPlanets() => rainbow = false;

    public void SwitchToGold() => planetColor = tailColor = goldColor;

    public void SwitchToOverseer() => planetColor = tailColor = overseerColor;

    public void ToggleSamurai(bool on, bool red) { }

    public void SetEmojiMode(bool on, bool red) { }
}

/// <summary>The loaded level's data.</summary>
public class LevelData
{
    public Dictionary<string, object> songSettings = new Dictionary<string, object>();
    public bool isOldLevel;
    public string pathData = "";
    public List<float> angleData = new List<float>();
}
