/*
 * Runs two pieces of replay UI: a save notice that slides in and out, and a yes/no notification
 * popup. ShowSaveLabel runs a caller's save action, picks the label and sound from whether it
 * threw, and drives the slide with one sequence kept in the static tween. ShowNotification fills
 * the popup and wires each button to a callback whose result decides whether the popup closes.
 * Awake publishes the component as Instance.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReplayUI : MonoBehaviour
{
    public TextMeshProUGUI ReplayingTitle;


    public TextMeshProUGUI CurrentTime;

    public TextMeshProUGUI EndTime;

    public TextMeshProUGUI PitchText;

    public TextMeshProUGUI SaveLabel;

    public Slider PositionSlider;

    public Button Back10s;

    public Button Pause;

    public Button Go10s;

    public Button PitchDown;

    public Button PitchUp;

    public TextMeshProUGUI Title;

    public TextMeshProUGUI Message;

    public TextMeshProUGUI YesTitle;

    public TextMeshProUGUI NoTitle;

    public Button YesButton;

    public Button NoButton;

    public Image Sans;

    public Sprite SansKr;

    public Sprite SansJp;

    public Sprite SansEn;

    public GameObject BbiBbiGameobject;

    public AudioClip SavedSound;

    public AudioClip SaveFailedSound;

    public Transform SaveGameobject;

    public GameObject InGameUI;

    public static ReplayUI Instance;

    /// <summary>
    /// Static, so the notice sequence is shared across instances and can be killed before a new one
    /// starts.
    /// </summary>
    public static Tween tween;

    private void Awake()
    {
        Instance = this;

        ReplayingTitle.text = GlobalLanguage.ReplayingTitle;
    }

    public void ShowSaveLabel(Action action)
    {
        // Killing the old sequence runs its OnKill, which deactivates SaveGameobject, so this must
        // come before the SetActive(true) below.
        tween?.Kill();
        SaveGameobject.gameObject.SetActive(value: true);

        try
        {
            // A throwing action still shows the notice, with the error label and the failed
            // sound; only the log depends on the exception type.
            action();
            ReplayUIUtils.Audio.PlayOneShot(SavedSound);
            SaveLabel.text = GlobalLanguage.SaveSuccess;
        }
        catch (PathIsNullException)
        {
            ReplayUIUtils.Audio.PlayOneShot(SaveFailedSound);
            SaveLabel.text = GlobalLanguage.SaveError;

            Debug.Log("路径失效");
        }
        catch (Exception e)
        {
            ReplayUIUtils.Audio.PlayOneShot(SaveFailedSound);
            SaveLabel.text = GlobalLanguage.SaveError;

            Debug.Log("!无法保存重播信息!");
            Debug.LogException(e);
        }

        RectTransform rect = SaveLabel.transform.parent.GetComponent<RectTransform>();

        // The panel waits off to the right at x 1100 and slides left to x 750.3, keeping y.
        Vector2 hide = new Vector2(1100.0f, 421.6f);
        Vector2 show = new Vector2(750.3f, 421.6f);

        rect.anchoredPosition = hide;
        // SetUpdate(true) puts the sequence on unscaled time, so it still plays when
        // Time.timeScale is zero. The steps are 0.5 s in, 1.5 s hold, 1.0 s out and 1.5 s wait,
        // 4.5 s in all.
        tween = DOTween.Sequence()
            .SetUpdate(true)
            .Append(rect.DOAnchorPos(show, 0.5f))
            .SetUpdate(true)
            .SetEase(Ease.OutBack)
            .AppendInterval(1.5f)
            .SetUpdate(true)
            .Append(rect.DOAnchorPos(hide, 1.0f))
            .SetUpdate(true)
            .SetEase(Ease.InQuad)
            .AppendInterval(1.5f)
            .OnComplete(() =>
            {
                rect.anchoredPosition = hide;
                SaveGameobject.gameObject.SetActive(value: false);

            })
            .OnKill(() =>
            {
                // Same reset as OnComplete, so a notice cut short by a new call or any other kill
                // still ends hidden and inactive.
                rect.anchoredPosition = hide;
                SaveGameobject.gameObject.SetActive(value: false);

            });
    }

    public void ShowNotification(string title, string message, Func<bool> onClickYes, Func<bool> onClickNo, SystemLanguage language)
    {
        YesTitle.text = GlobalLanguage.OK;
        NoTitle.text = GlobalLanguage.No;

        Sans.sprite = language switch
        {
            SystemLanguage.Korean => SansKr,
            SystemLanguage.Japanese => SansJp,
            _ => SansEn
        };

        // A null callback hides its button; with both null the popup shows no button.
        YesButton.gameObject.SetActive(onClickYes != null);
        NoButton.gameObject.SetActive(onClickNo != null);

        // Clearing first keeps listeners from earlier calls from running on the next click.
        YesButton.onClick.RemoveAllListeners();
        YesButton.onClick.AddListener(() =>
        {
            // A callback that returns false leaves the popup open.
            if (onClickYes == null || onClickYes())
            {
                BbiBbiGameobject.SetActive(false);
            }
        });

        NoButton.onClick.RemoveAllListeners();
        NoButton.onClick.AddListener(() =>
        {
            if (onClickNo == null || onClickNo())
            {
                BbiBbiGameobject.SetActive(false);
            }
        });

        Title.text = title;

        Message.text = message;
        // Sets the auto-size floor to half the current size, e.g. 36 gives 18.
        Message.fontSizeMin = Message.fontSize / 2.0f;

        BbiBbiGameobject.SetActive(true);
    }
}
