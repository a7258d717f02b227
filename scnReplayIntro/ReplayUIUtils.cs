/*
 * Lazily built, shared UI services: one persistent overlay canvas whose black full-screen image
 * serves as a swipe transition, and one AudioSource for UI sounds. The first use of Audio, DoSwipe
 * or DoSwipeOriginal calls InitUI, which builds the object, hooks scene loads and adds the
 * component whose Instance runs the swipe coroutine. A swipe slides the image in from the right
 * until it covers the screen, runs the caller's action, then slides it out to the left, while
 * _swiping blocks overlapping swipes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class ReplayUIUtils : MonoBehaviour
{
    public static bool _createUI;

    /// <summary>
    /// True from the start of a swipe until the image has left the screen.
    /// </summary>
    public static bool _swiping;

    public static RectTransform _swipeImage;

    private static Canvas _swipeCanvas;

    private static AudioSource _audio;

    public static AudioClip SwipeStart;

    public static AudioClip SwipeEnd;

    /// <summary>
    /// Off-screen distance of 1.2 screen widths, e.g. 2304 on a 1920-pixel-wide screen, so the
    /// one-screen-wide, centered image is fully hidden.
    /// </summary>
    public static float widthow => Screen.width * 1.2f;

    public static AudioSource Audio
    {
        get
        {
            if (!_createUI)
            {
                InitUI();
            }

            return _audio;
        }
    }

    public static Tween _movingTween1;

    public static Tween _movingTween2;

    public static Sprite TextureToSprite(Texture2D t)
    {
        Rect rect = new Rect(0, 0, t.width, t.height);
        return Sprite.Create(t, rect, new Vector2(0.5f, 0.5f));
    }

    public static string RemoveHTML(string html)
    {
        // The lazy pattern removes each tag separately, e.g. "<b>Song</b> " becomes "Song".
        return Regex.Replace(html, "<.*?>", string.Empty).Trim();
    }

    private static void InitUI()
    {
        _createUI = true;

        // Leaving the replay scene resets the looping, pitched intro music that
        // scnReplayIntro.Awake starts.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "scnReplayIntro")
            {
                Audio.Stop();
                Audio.pitch = 1;
                Audio.loop = false;
            }
        };

        GameObject uiObject = new GameObject("SwipeBlackScreen");

        _audio = uiObject.AddComponent<AudioSource>();

        Canvas _swipeCanvas = uiObject.AddComponent<Canvas>();
        _swipeCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Highest sorting order, so the swipe image draws over lower-ordered overlay canvases.
        _swipeCanvas.sortingOrder = short.MaxValue;

        CanvasScaler _swipeScaler = uiObject.AddComponent<CanvasScaler>();
        _swipeScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        _swipeScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        _swipeScaler.referenceResolution = new Vector2(Screen.width, Screen.height);

        RawImage img = new GameObject().AddComponent<RawImage>();
        img.color = Color.black;
        img.transform.parent = _swipeCanvas.transform;
        img.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
        // Starts off-screen to the left, where a finished swipe also leaves it.
        img.rectTransform.anchoredPosition = new Vector2(-widthow, 0);

        ReplayUIUtils._swipeCanvas = _swipeCanvas;
        _swipeImage = img.rectTransform;

        Instance = uiObject.AddComponent<ReplayUIUtils>();

        // Keeps the object, and with it the audio and swipe, alive across scene loads.
        DontDestroyOnLoad(uiObject);
    }

    public static void Hide()
    {
        // Moves the image off-screen right and unblocks swipes; used as the OnKill of the exit
        // tween.
        _swipeImage.anchoredPosition = new Vector2(widthow, 0);
        _swiping = false;
    }

    public static void DoSwipeOriginal(Action onEnd)
    {
        if (!_createUI)
        {
            InitUI();
            _createUI = true;
        }

        // A swipe already running makes this call return without ever running onEnd.
        if (_swiping)
        {
            return;
        }

        // DOKill finds tweens by target, which DOAnchorPos sets to the image.
        _swipeImage.DOKill();

        _swiping = true;
        _swipeImage.anchoredPosition = new Vector2(widthow, 0);

        if (SwipeStart != null)
        {
            Audio.PlayOneShot(SwipeStart);
        }

        // Both tweens here follow Time.timeScale, unlike the unscaled ones in DoSwipeCo.
        _movingTween1 = _swipeImage.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.InOutQuint).OnComplete(() =>
        {
            _swipeImage.anchoredPosition = Vector2.zero;
            onEnd();
            if (SwipeEnd != null)
            {
                Audio.PlayOneShot(SwipeEnd);
            }

            _movingTween2 = _swipeImage.DOAnchorPos(new Vector2(-widthow, 0), 0.5f).OnComplete(() =>
            {
                _swipeImage.anchoredPosition = new Vector2(-widthow, 0);
                _swiping = false;
            }).OnKill(Hide);
        });
    }

    /// <summary>
    /// Coroutine form of the swipe: it waits for any running swipe, covers the screen in 0.3 s,
    /// runs onEnd, waits one frame while still covered, then uncovers in 0.5 s, all on unscaled
    /// time.
    /// </summary>
    private static IEnumerator DoSwipeCo(Action onEnd)
    {
        if (_swiping)
        {
            while (_swiping)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        _swiping = true;

        _swipeImage.DOKill();

        _swiping = true;
        _swipeImage.anchoredPosition = new Vector2(widthow, 0);

        if (SwipeStart != null)
        {
            Audio.PlayOneShot(SwipeStart);
        }

        yield return _swipeImage.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.InOutQuint).SetUpdate(true).WaitForCompletion();

        _swipeImage.anchoredPosition = Vector2.zero;

        if (onEnd != null)
        {
            onEnd();
            yield return null;
        }

        if (SwipeEnd != null)
        {
            Audio.PlayOneShot(SwipeEnd);
        }

        yield return _swipeImage.DOAnchorPos(new Vector2(-widthow, 0), 0.5f).SetUpdate(true).WaitForCompletion();

        _swiping = false;
        _swipeImage.anchoredPosition = new Vector2(-widthow, 0);
    }

    public static void DoSwipe(Action onEnd)
    {
        if (!_createUI)
        {
            InitUI();
            _createUI = true;
        }

        if (_swiping)
        {
            return;
        }

        // Returns at once; onEnd runs once the image fully covers the screen, about 0.3 s later.
        Instance.StartCoroutine(DoSwipeCo(onEnd));
    }

    public static ReplayUIUtils Instance;
}
