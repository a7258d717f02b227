// Stand-in for the host game's camera, visual effects, background bars, logo text and sound effects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;

/// <summary>The level camera (camobj) with the background, static background and overlay cameras and the overlay quad.</summary>
public class scrCamera : MonoBehaviour
{
    public static scrCamera instance;

    public Camera camobj;
    public Camera BGcam;
    public Camera Bgcamstatic;
    public Camera Overlaycam;
    public GameObject quad;
    public float zoomSize = 1f;
    /// <summary>Time since the camera last moved.</summary>
    public float timer;
    /// <summary>The screen is redrawn at its own frame rate.</summary>
    public bool enableCustomFPS;

    private void Awake()
    {
        instance = this;
        camobj = GetComponent<Camera>();
        if (camobj == null)
            camobj = gameObject.AddComponent<Camera>();
        BGcam = new GameObject("BGcam").AddComponent<Camera>();
        Bgcamstatic = new GameObject("Bgcamstatic").AddComponent<Camera>();
        Overlaycam = new GameObject("Overlaycam").AddComponent<Camera>();
        quad = new GameObject("quad");
        quad.AddComponent<MeshRenderer>();
        quad.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (enableCustomFPS)
            UpdateCustomFrameRateScreen();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCustomFrameRateScreen() { }
}

/// <summary>Base of the level's timed effects.</summary>
public class ffxPlusBase : MonoBehaviour
{
    public bool triggered;

    public virtual void StartEffect()
    {
        triggered = true;
    }
}

/// <summary>The camera effect: turns and zooms the level camera to its targets.</summary>
public class ffxCameraPlus : ffxPlusBase
{
    private static Tween moveTween;
    private static Tween rotationTween;
    private static Tween zoomTween;

    public float targetRot;
    public float targetZoom = 1f;

    public scrVfxPlus vfx => scrVfxPlus.instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartEffect()
    {
        triggered = true;
        var cam = scrCamera.instance;
        if (cam == null)
            return;
        cam.transform.localEulerAngles = new Vector3(0f, 0f, targetRot + (vfx != null ? vfx.camAngle : 0f));
        cam.zoomSize = targetZoom;
    }
}

public class scrVfx : MonoBehaviour
{
    public static scrVfx instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>Runs the level's effects.</summary>
public class scrVfxPlus : MonoBehaviour
{
    public static scrVfxPlus instance;

    public List<ffxPlusBase> effects = new List<ffxPlusBase>();
    public float camAngle;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Every effect can trigger again; the camera angle is back to zero.</summary>
    public void Reset()
    {
        foreach (var effect in effects)
            effect.triggered = false;
        camAngle = 0f;
    }
}

/// <summary>The title text, coloured like the planets.</summary>
public class scrLogoText : MonoBehaviour
{
    public static scrLogoText instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The stand-in draws no logo: nothing to recolour.</summary>
    public void UpdateColors() { }
}

/// <summary>Makes the background bars that move with the music.</summary>
public class scrBarMaker : MonoBehaviour
{
    public AudioSource conductoraudio;
    public scrController controller;
    public Camera staticcam;
    public GameObject objBar;
    public float barwidth = 1f;
    public float barborder;
    public List<scrBgbarnew> listBgbars = new List<scrBgbarnew>();
    public List<GameObject> listObjbars = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        conductoraudio = scrConductor.instance?.song;
        controller = scrController.instance;
        staticcam = scrCamera.instance?.Bgcamstatic;
    }
}

/// <summary>One background bar, moving at its frequency.</summary>
public class scrBgbarnew : MonoBehaviour
{
    public int freq;
    public scrBarMaker barmaker;
}

public class scrParallax : MonoBehaviour
{
    private Vector3 startPosition;

    public void SetNewStartPosition(Vector3 position)
    {
        startPosition = position;
    }
}

/// <summary>Plays the interface sounds; the stand-in has no audio.</summary>
public class scrSfx : MonoBehaviour
{
    public static scrSfx instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void PlaySfx(HitSound sound) { }

    public void PlaySfx(SfxSound sound) { }
}
