/*
 * Makes a Button on the same object play Sound through the shared ReplayUIUtils audio source when
 * clicked; without a Button or clip nothing plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundEffect : MonoBehaviour
{
    public AudioClip Sound;

    private void Awake()
    {
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(PlaySound);
        }
    }

    private void PlaySound()
    {
        if (Sound != null)
        {
            ReplayUIUtils.Audio.PlayOneShot(Sound);
        }
    }
}
