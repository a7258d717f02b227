/*
 * Controls the replay list scene. Awake resets the static card list, publishes Instance, fires
 * OnStart so outside code can add cards through AddReplayCard, then starts the shared
 * ReplayUIUtils audio looping. Leaving and loading go through the static OnQuit and OnLoad
 * actions, and ShowPopup offers a yes/no dialog whose callbacks decide whether it closes.
 * CanEscape gates both the Escape key and QuitToMain.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace scnReplayIntro
{
    public class scnReplayIntro : MonoBehaviour
    {
        public AudioClip IntroBGM;

        public AudioClip IntroBGMDLC;

        public Transform ContentView;

        public GameObject ReplayCardView;

        public TextMeshProUGUI ReplayTitle;

        public TextMeshProUGUI ToMenuTitle;

        public static bool CanEscape = true;

        /// <summary>
        /// Static, so it outlives the scene; Awake clears it and each card removes itself when
        /// deleted.
        /// </summary>
        public static List<ReplayViewCard> ReplaysInScroll = new List<ReplayViewCard>();

        public static Action OnStart;

        public static Action OnQuit;

        public Camera mainCamera;
        public static Action OnLoad;
        public static scnReplayIntro Instance;

        public GameObject Popup;

        public TextMeshProUGUI Title;

        public TextMeshProUGUI YesTitle;

        public TextMeshProUGUI NoTitle;

        public Button YesButton;

        public Button NoButton;

        public TMP_InputField InputField;

        public void AddReplayCard(ReplayUIInfo replayUIInfo)
        {
            // The prefab needs a ReplayViewCard component for the Setup call below.
            Instantiate(ReplayCardView, ContentView).TryGetComponent<ReplayViewCard>(out var component);
            component.Setup(replayUIInfo);
            component.Upload.onClick.AddListener(() =>
            {
                replayUIInfo.OnPlayExp();
            });
            component.Upload.gameObject.SetActive(true);

            ReplaysInScroll.Add(component);

            // The link lets whoever holds replayUIInfo reach its card.
            replayUIInfo.replayViewCard = component;
        }

        private void Awake()
        {
            mainCamera = GameObject.Find("Main Camera")?.GetComponent<Camera>() ?? Camera.main;

            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }

            // Clearing before OnStart means only cards added during this visit are listed.
            ReplaysInScroll.Clear();

            Instance = this;

            // Runs before the clip check below, so a clip set by a subscriber decides the pitch.
            OnStart?.Invoke();

            // The intro clip plays at 0.8 pitch; the sceneLoaded hook in ReplayUIUtils restores
            // pitch 1 and turns off looping when another scene loads.
            if (ReplayUIUtils.Audio.clip == IntroBGM)
            {
                ReplayUIUtils.Audio.pitch = 0.8f;
            }

            ReplayUIUtils.Audio.loop = true;
            ReplayUIUtils.Audio.Play();

            ReplayTitle.text = GlobalLanguage.ReplayListTitle;
            ToMenuTitle.text = GlobalLanguage.ToQuit;
        }

        public void QuitToMain()
        {
            // Checked here too, so callers other than Update also respect it.
            if (!CanEscape)
            {
                return;
            }

            OnQuit?.Invoke();
        }

        private void Update()
        {
            // Turns the camera back on in any frame where something else has disabled it.
            if (mainCamera != null && !mainCamera.enabled)
            {
                mainCamera.enabled = true;
            }

            if (Input.GetKeyDown(KeyCode.Escape) && CanEscape)
            {
                QuitToMain();
            }
        }

        public void LoadReplayFromCode()
        {
            OnLoad?.Invoke();
        }

        public void ShowPopup(string title, Func<bool> onClickYes, Func<bool> onClickNo)
        {
            YesTitle.text = GlobalLanguage.OK;
            NoTitle.text = GlobalLanguage.No;

            // Same pattern as ReplayUI.ShowNotification: a null callback hides its button, and a
            // false return keeps the popup open.
            YesButton.gameObject.SetActive(onClickYes != null);
            NoButton.gameObject.SetActive(onClickNo != null);

            YesButton.onClick.RemoveAllListeners();
            YesButton.onClick.AddListener(() =>
            {
                if (onClickYes == null || onClickYes())
                {
                    Popup.SetActive(false);
                }
            });

            NoButton.onClick.RemoveAllListeners();
            NoButton.onClick.AddListener(() =>
            {
                if (onClickNo == null || onClickNo())
                {
                    Popup.SetActive(false);
                }
            });

            Title.text = title;
            Popup.SetActive(true);
        }
    }
}
