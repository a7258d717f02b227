// Stand-in for the Unity engine's TextMesh Pro text components: they hold their text and settings.
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace TMPro
{
    public enum AtlasPopulationMode { Dynamic }

    public class TMP_FontAsset : Object
    {
        /// <summary>
        /// Only the font's name is kept and no atlas is built, unlike TextMesh Pro, which makes an
        /// atlas texture.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
            => new TMP_FontAsset { name = font?.name };
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable { }
}
