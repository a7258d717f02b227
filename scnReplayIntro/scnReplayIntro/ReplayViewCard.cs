/*
 * One card in the replay list. Setup copies a ReplayUIInfo into the labels and wires the Remove
 * and Play buttons to its callbacks; scnReplayIntro.AddReplayCard calls it and adds the Upload
 * wiring. The action flag lets the card carry out only one of those two actions, once.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace scnReplayIntro
{
    public class ReplayViewCard : MonoBehaviour
    {
        public RawImage LevelPreview;

        public TextMeshProUGUI Song;

        public TextMeshProUGUI Artist;

        public TextMeshProUGUI LevelLengthTitle;

        public TextMeshProUGUI ProgressTitle;

        public TextMeshProUGUI LevelLength;

        public TextMeshProUGUI Progress;

        public TextMeshProUGUI PlayButtonTitle;

        public TextMeshProUGUI Time;

        public Button Remove;

        public Button Play;

        public ReplayUIInfo ReplayUIInfo;

        /// <summary>
        /// Set by the first Remove or Play click; later clicks on either button are ignored.
        /// </summary>
        public bool action = false;

        public Button Upload;


        public void Setup(ReplayUIInfo replayUICardInfo)
        {
            LevelLengthTitle.text = GlobalLanguage.LevelLengthTitle;
            ProgressTitle.text = GlobalLanguage.ProgressTitle;
            PlayButtonTitle.text = GlobalLanguage.PlayButtonTitle;

            ReplayUIInfo = replayUICardInfo;
            // Strips rich-text tags; null becomes empty text.
            Song.text = ReplayUIUtils.RemoveHTML(replayUICardInfo.Song ?? "").Trim();
            Artist.text = ReplayUIUtils.RemoveHTML(replayUICardInfo.Artist ?? "").Trim();
            LevelLength.text = replayUICardInfo.LevelLength;
            // The space in each format adds a leading space, e.g. 12.5 and 100 give " 12.50% ~
            // 100.00%".
            Progress.text = string.Format("{0: 0.00}% ~ {1: 0.00}%", replayUICardInfo.StartProgress, replayUICardInfo.EndProgress);
            // No zero padding, so a minute of 5 shows as "5".
            Time.text = string.Format("{0}-{1}-{2} {3}:{4}", replayUICardInfo.Time.Year, replayUICardInfo.Time.Month, replayUICardInfo.Time.Day, replayUICardInfo.Time.Hour, replayUICardInfo.Time.Minute);

            Remove.onClick.AddListener(() =>
            {
                if (!action)
                {
                    action = true;
                    replayUICardInfo.OnDelete();
                    // Slides the card to world x 6 over one second, then drops it from the list
                    // and destroys it.
                    transform.DOMoveX(6f, 1f).OnComplete(() =>
                    {
                        scnReplayIntro.ReplaysInScroll.Remove(this);
                        DestroyImmediate(gameObject);
                    }).SetEase(Ease.OutExpo);
                }
            });

            Play.onClick.AddListener(() =>
            {
                if (!action)
                {
                    action = true;
                    replayUICardInfo?.OnPlay();
                    // Empties the static list without destroying the cards.
                    scnReplayIntro.ReplaysInScroll.Clear();
                }
            });

            // Without a preview, the texture set on the prefab stays.
            if (replayUICardInfo.Preview != null)
            {
                LevelPreview.texture = replayUICardInfo.Preview;
            }
        }
    }
}
