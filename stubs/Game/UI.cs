// Stand-in for the host game's in-level interface: the UI controller (screen wipes), the press-to-start text, the
// countdown, the fail bar, the hit error meter, the pause menu and its buttons and medals, and the mistakes manager.
using System;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class scrUIController : MonoBehaviour
{
    public static scrUIController instance;
    public static WipeDirection wipeDirection;

    public Canvas canvas;
    public Text txtCountdown;
    public RectTransform difficultyContainer;
    /// <summary>The black panel that covers the screen in a wipe.</summary>
    public Image transitionPanel;

    private Tweener wipeToBlack;

    /// <summary>Makes the canvas, the countdown text (with its scrCountdown) and the hidden transition panel.</summary>
    private void Awake()
    {
        instance = this;
        canvas = gameObject.AddComponent<Canvas>();
        txtCountdown = new GameObject("txtCountdown").AddComponent<Text>();
        txtCountdown.gameObject.AddComponent<scrCountdown>();
        transitionPanel = new GameObject("transitionPanel").AddComponent<Image>();
        transitionPanel.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Covers the screen with the panel in 0.3 s (unscaled), then runs onComplete.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WipeToBlack(WipeDirection direction, Action onComplete = null, Action onStart = null)
    {
        wipeDirection = direction;
        onStart?.Invoke();
        wipeToBlack?.Kill();
        transitionPanel.gameObject.SetActive(true);
        var panel = transitionPanel.rectTransform;
        panel.localScale = new Vector3(0f, 1f, 1f);
        wipeToBlack = panel.DOScaleX(1f, 0.3f).SetUpdate(true).OnComplete(() => onComplete?.Invoke());
    }

    /// <summary>Uncovers the screen in 0.3 s (unscaled), then hides the panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WipeFromBlack()
    {
        var panel = transitionPanel.rectTransform;
        panel.localScale = Vector3.one;
        panel.DOScaleX(0f, 0.3f).SetUpdate(true).OnComplete(() => transitionPanel.gameObject.SetActive(false));
    }

    /// <summary>Moves the difficulty one step on the pause screen.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DifficultyArrowPressed(bool rightPressed)
    {
        int next = (int)GCS.difficulty + (rightPressed ? 1 : -1);
        GCS.difficulty = (Difficulty)Mathf.Clamp(next, (int)Difficulty.Lenient, (int)Difficulty.Strict);
    }
}

/// <summary>The "press a key to start" text: shown when a level starts, hidden once the player has control.</summary>
public class scrPressToStart : MonoBehaviour
{
    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
        if (text == null)
            text = gameObject.AddComponent<Text>();
        text.enabled = false;
    }

    private void Update()
    {
        if (text.enabled && scrController.instance != null && scrController.instance.state == States.PlayerControl)
            HideText();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText()
    {
        text.enabled = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideText()
    {
        text.enabled = false;
    }
}

/// <summary>The countdown before play (on the countdown text).</summary>
public class scrCountdown : MonoBehaviour
{
    public scrController controller;
    public scrConductor conductor;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    /// <summary>The stand-in draws no "Go!", so there is nothing to cancel.</summary>
    public void CancelGo() { }
}

/// <summary>The fail bar: multi-presses and overloads fill it; full is a failure.</summary>
public class scrFailBar : MonoBehaviour
{
    public float multipressCounter;
    public float overloadCounter;

    private scrController controller;

    private void Start()
    {
        controller = scrController.instance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DidFail()
    {
        return !controller.noFail && (multipressCounter >= 1f || overloadCounter >= 1f);
    }
}

/// <summary>The hit error meter: its size and shape come from the settings.</summary>
public class scrHitErrorMeter : MonoBehaviour
{
    public RectTransform wrapperRectTransform;
    public CanvasScaler scaler;

    private void Awake()
    {
        wrapperRectTransform = new GameObject("wrapper").AddComponent<RectTransform>();
        scaler = gameObject.AddComponent<CanvasScaler>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLayout(float size, int shape)
    {
        wrapperRectTransform.localScale = new Vector3(size, size, 1f);
    }
}

/// <summary>The pause menu: its buttons are the GeneralPauseButtons among its children.</summary>
public class PauseMenu : MonoBehaviour
{
    private GeneralPauseButton[] pauseButtons = new GeneralPauseButton[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
        RefreshLayout();
        foreach (var medals in GetComponentsInChildren<PauseMedals>())
            medals.Init();
        UpdateCursorVisibility();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        UpdateCursorVisibility();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshLayout()
    {
        pauseButtons = GetComponentsInChildren<GeneralPauseButton>();
    }

    /// <summary>The cursor shows while the menu is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCursorVisibility()
    {
        Cursor.visible = true;
    }
}

public class GeneralPauseButton : MonoBehaviour { }

/// <summary>A pause menu button; rdString is the key of its label.</summary>
public class PauseButton : GeneralPauseButton
{
    public string rdString;
}

/// <summary>The medals shown in the pause menu.</summary>
public class PauseMedals : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init()
    {
        gameObject.SetActive(true);
    }
}

/// <summary>Counts the judgements of a run.</summary>
public class scrMistakesManager
{
    public readonly int[] hitCounts = new int[(int)HitMargin.CountOfHitMargin];

    public void AddHit(HitMargin margin) => hitCounts[(int)margin]++;

    public void Reset() => Array.Clear(hitCounts, 0, hitCounts.Length);

    /// <summary>
    /// Saves a custom level's result. The stand-in keeps no records, so every clear (endLevelType 1) is a new best
    /// (newBestType 1).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EndLevelInfo SaveCustom()
    {
        return new EndLevelInfo { endLevelType = 1, newBestType = 1 };
    }

    public struct EndLevelInfo
    {
        public int endLevelType;
        public int newBestType;
    }
}
