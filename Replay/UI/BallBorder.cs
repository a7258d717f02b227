using System.Collections.Generic;
using UnityEngine;

namespace Replay.UI
{
    /// <summary>
    /// The input-timing marker: a ring where the planet was when a recorded hit landed, coloured by
    /// its judgement. Playback shows them ahead of the current tile while ShowInputTiming is on and
    /// hides passed ones; hidden markers are reused by the next Create.
    /// </summary>
    public class BallBorder : MonoBehaviour
    {
        /// <summary>
        /// Every marker made since the last Reset, shown or hidden.
        /// </summary>
        public static List<BallBorder> CreatedBallBorders = new List<BallBorder>();
        private static Sprite _ring;

        /// <summary>
        /// Indexed by HitMargin, from TooEarly to TooLate: red, orange, yellow, green, yellow,
        /// orange, red.
        /// </summary>
        private static readonly (float r, float g, float b)[] Colors =
        {
            (1, 0, 0), (1, 0.5f, 0), (1, 1, 0), (0, 1, 0), (1, 1, 0), (1, 0.5f, 0), (1, 0, 0)
        };

        private SpriteRenderer _renderer;

        public static BallBorder Create(Vector2 timing, HitMargin margin, float alpha = 1)
        {
            var border = CreatedBallBorders.Find(b => b != null && !b.gameObject.activeSelf);
            if (border == null)
            {
                border = new GameObject("BallBorder").AddComponent<BallBorder>();
                CreatedBallBorders.Add(border);
            }
            border.gameObject.SetActive(true);
            border.transform.position = new Vector3(timing.x, timing.y, 0);
            // A margin past TooLate (a miss) is drawn grey.
            var color = (int)margin < Colors.Length ? Colors[(int)margin] : (r: 0.5f, g: 0.5f, b: 0.5f);
            border._renderer.color = new Color(color.r, color.g, color.b, alpha);
            return border;
        }

        /// <summary>
        /// Destroys every marker; after a scene reload the list would otherwise hold destroyed
        /// ones.
        /// </summary>
        public static void Reset()
        {
            foreach (var border in CreatedBallBorders)
                if (border != null)
                    Destroy(border.gameObject);
            CreatedBallBorders.Clear();
        }

        private void Awake()
        {
            _renderer = gameObject.AddComponent<SpriteRenderer>();
            _renderer.sprite = _ring ??= CreateRing(32);
        }

        /// <summary>
        /// A white ring one unit wide (size pixels at size pixels per unit), 3 pixels thick, so
        /// the renderer's colour tints it.
        /// </summary>
        private static Sprite CreateRing(int size)
        {
            var pixels = new Color[size * size];
            float r = size / 2f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    double d = System.Math.Sqrt((x + 0.5f - r) * (x + 0.5f - r) + (y + 0.5f - r) * (y + 0.5f - r));
                    pixels[y * size + x] = d <= r && d >= r - 3 ? Color.white : new Color(1, 1, 1, 0);
                }
            var texture = new Texture2D(size, size);
            texture.SetPixels(0, 0, size, size, pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size, 0, SpriteMeshType.Tight, new Vector4(0, 0, 0, 0));
        }
    }
}
