// Stand-in for the Unity engine's textures, sprites, fonts and GPU readback: nothing is rendered, so a
// texture holds blank pixels of its size and format.
using System;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_SRGB = 8, R16G16B16A16_SFloat = 48 }
    public enum DefaultFormat { LDR, HDR }
    [Flags] public enum TextureCreationFlags { None = 0 }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA = 4165 }
}

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { Tight }

    public static class SystemInfo
    {
        public static bool supportsAsyncGPUReadback { get; set; } = true;
        public static GraphicsFormat GetGraphicsFormat(DefaultFormat format)
            => format == DefaultFormat.HDR ? GraphicsFormat.R16G16B16A16_SFloat : GraphicsFormat.R8G8B8A8_SRGB;
    }

    public class Texture : Object
    {
        private byte[] _pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public GraphicsFormat graphicsFormat { get; protected set; } = GraphicsFormat.R8G8B8A8_SRGB;
        public TextureWrapMode wrapMode { get; set; }

        internal int BytesPerPixel => graphicsFormat switch
        {
            GraphicsFormat.R16G16B16A16_SFloat => 8,
            _ => 4,
        };

        /// <summary>The pixels, row by row from the bottom, all zero until written.</summary>
        internal byte[] Pixels => _pixels ??= new byte[width * height * BytesPerPixel];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags) : this(width, height)
        {
            graphicsFormat = format;
        }

        /// <summary>Stores the colors as 8-bit RGBA (other formats keep blank pixels).</summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (BytesPerPixel != 4) return;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    Color c = colors[j * blockWidth + i];
                    int p = ((y + j) * width + x + i) * 4;
                    Pixels[p] = To8(c.r); Pixels[p + 1] = To8(c.g); Pixels[p + 2] = To8(c.b); Pixels[p + 3] = To8(c.a);
                }
        }

        private static byte To8(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);

        /// <summary>
        /// Does nothing here, since SetPixels writes straight into the pixel array; Unity uploads
        /// the texture to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies the block from RenderTexture.active (blank, since nothing renders) when the formats match.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null || from.BytesPerPixel != BytesPerPixel) return;
            int bpp = BytesPerPixel, w = Math.Min((int)source.width, width - destX), h = Math.Min((int)source.height, height - destY);
            for (int j = 0; j < h; j++)
                Buffer.BlockCopy(from.Pixels, (((int)source.y + j) * from.width + (int)source.x) * bpp, Pixels, ((destY + j) * width + destX) * bpp, w * bpp);
        }

        /// <summary>
        /// mipLevel is ignored and the result is a copy, so writing to it leaves the texture
        /// unchanged, unlike Unity, whose array points at the texture's own memory.
        /// </summary>
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct => new NativeArray<byte>(Pixels).Convert<T>();
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, GraphicsFormat format, int mipCount)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = format;
        }

        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored and the sprite holds none of them, unlike Unity,
        /// which builds the sprite from that part of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => Create(texture, rect, pivot);
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Done at once; the data is the texture's (blank) pixels.</summary>
    public struct AsyncGPUReadbackRequest
    {
        internal Texture source;
        public bool hasError => source == null;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<byte>(source.Pixels).Convert<T>();
    }

    public static class AsyncGPUReadback
    {
        /// <summary>The callback runs before Request returns.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, GraphicsFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { source = src };
            // Unity runs the callback on a later frame, once the GPU has finished; here it runs
            // during Request.
            callback?.Invoke(request);
            return request;
        }
    }
}

namespace Unity.Collections
{
    internal static class NativeConvert
    {
        // A copy of the bytes as T elements.
        internal static NativeArray<T> Convert<T>(this NativeArray<byte> bytes) where T : struct
        {
            var result = new T[bytes.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            Buffer.BlockCopy(bytes.items, 0, result, 0, result.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)));
            return new NativeArray<T>(result);
        }
    }
}
