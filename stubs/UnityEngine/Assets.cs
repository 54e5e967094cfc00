// 替身（stand-in）：Unity 引擎的资源类（Sprite、Texture2D、RenderTexture、Graphics、Material、Font、Mesh、渲染组件、Light、ColorUtility）。不是真品，只有本插件调用到的成员。
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        internal Color[] pixels = Array.Empty<Color>();

        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }

        internal Color Pixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? pixels[y * width + x] : Color.clear;

        internal void Allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            Allocate(width, height);
            RegisterAsset(this);
        }

        /// <summary>
        /// The format and mipChain arguments are ignored. Every texture here is a single level of
        /// Color values, unlike Unity, which also allocates mipmap levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        /// <summary>
        /// This does nothing here because SetPixel and SetPixels already write into the array that
        /// Pixel and GetPixels read. Unity's Apply uploads those changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        // 从当前激活的 RenderTexture 读取 source 区域，写到本纹理的 (destX, destY)。
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color c = rt != null ? rt.Pixel((int)source.x + x, (int)source.y + y) : Color.clear;
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// This always makes a fresh texture. depthBuffer is ignored and nothing is pooled, unlike
        /// Unity, which hands back earlier released temporaries of a matching size.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            var rt = new RenderTexture();
            rt.Allocate(width, height);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp.destroyed = true;
        }

        internal void CopyFrom(Texture source)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = source.Pixel(x * source.width / Math.Max(1, width), y * source.height / Math.Max(1, height));
                }
            }
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            dest.CopyFrom(source);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var s = new Sprite
            {
                texture = texture,
                textureRect = rect,
                pixelsPerUnit = pixelsPerUnit
            };
            RegisterAsset(s);
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
            RegisterAsset(this);
        }

        public Material()
        {
            RegisterAsset(this);
        }
    }

    public class Font : Object
    {
        public Font()
        {
            RegisterAsset(this);
        }

        // 系统字体：建一个以第一个字体名为名的字体。
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            // The size is ignored and only the first name is kept. Unity tries the names in order
            // and renders glyphs at the given size.
            return new Font { name = fontnames.Length > 0 ? fontnames[0] : "" };
        }
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = Array.Empty<Material>();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
    }

    public class ParticleSystemForceField : Behaviour
    {
        public float endRange = 5f;
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b);

        public static string ToHtmlStringRGBA(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a);

        private static string Hex(float channel) => ((int)Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
    }
}
