/*
 * Builds one on-screen button under a given object, with a generated sliced sprite, a fixed label
 * and a caller-supplied click action, and later removes it. Load builds the texture and sprite on
 * its first call only and reuses them afterwards. Each call replaces the stored button, image and
 * text, so UnLoad removes only the most recent button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Replay.ReplayExport.Core
{
    internal static class CancelButton
    {
        private static Texture2D t2d;
        private static Sprite sprite;

        private static Button button;
        private static Image button_img;
        private static Text button_txt;

        internal static void UnLoad()
        {
            // If Load never ran, reading button.gameObject throws, and the catch ends the call
            // quietly.
            try
            {
                Object.Destroy(button);
                Object.Destroy(button_txt);
                Object.Destroy(button_img);
                Object.Destroy(button.gameObject);
                Object.Destroy(button_txt.gameObject);
            }
            catch { }
        }
        internal static void Load(GameObject base_obj, UnityEngine.Events.UnityAction act)
        {
            if (t2d == null)
            {
                Color clr1 = new Color(0.375f, 0.375f, 0.375f, 0.75f);
                Color clr2 = new Color(0.75f, 0.75f, 0.75f, 0.375f);
                Color clr3 = new Color(1, 1, 1, 0);
                t2d = new Texture2D(12, 12);
                // SetPixels fills the 12 × 12 block row by row from y = 0, so the array holds 144
                // colors and its first row is the bottom row of the texture.
                t2d.SetPixels(0, 0, 12, 12, new Color[]
                {
                    clr3, clr3, clr1, clr1, clr1, clr1, clr1, clr1, clr1, clr1, clr3, clr3,
                    clr3, clr1, clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr1, clr1, clr3,
                    clr1, clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1, clr3,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1,
                    clr1, clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr2, clr1, clr3,
                    clr3, clr1, clr1, clr2, clr2, clr2, clr2, clr2, clr2, clr1, clr1, clr3,
                    clr3, clr3, clr1, clr1, clr1, clr1, clr1, clr1, clr1, clr1, clr3, clr3
                });
                t2d.Apply();

                // The 4-pixel border on every side, with Image.Type.Sliced below, keeps the edges
                // at their size while the middle stretches to the 90 × 45 button.
                sprite = Sprite.Create(t2d, new Rect(0, 0, 12, 12), new Vector2(12, 12), 100, 0, SpriteMeshType.Tight, new Vector4(4, 4, 4, 4));
            }

            GameObject obj = new GameObject();
            obj.transform.SetParent(base_obj.transform);
            button = obj.AddComponent<Button>();
            button_img = obj.AddComponent<Image>();
            button_img.sprite = sprite;
            button_img.type = Image.Type.Sliced;
            button.targetGraphic = button_img;
            button.onClick.AddListener(act);

            var rtf_i = button_img.rectTransform;
            // Integer division halves the screen size: 1920 × 1080 gives (-855, -480). With the
            // default centered anchors and a screen-sized parent, that puts the button centre 105
            // px from the left and 60 px from the bottom.
            rtf_i.anchoredPosition = new Vector2(-Screen.width / 2 + 105, -Screen.height / 2 + 60);
            rtf_i.localScale = new Vector3(1, 1);
            rtf_i.sizeDelta = new Vector2(90, 45);

            GameObject obj2 = new GameObject();
            // worldPositionStays false keeps the text at its default local placement inside the
            // button.
            obj2.transform.SetParent(obj.transform, false);

            button_txt = obj2.AddComponent<Text>();
            button_txt.text = "退出导出";
            button_txt.font = Font.CreateDynamicFontFromOSFont("Consolas", 24);
            button_txt.color = Color.white;
            button_txt.alignment = TextAnchor.MiddleCenter;
        }
    }
}
