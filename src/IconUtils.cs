/*
 * Makes a tinted copy of an item icon sprite for the home rune. The sprite's texture is blitted
 * into a temporary render texture so its pixels can be read even if the source texture is not
 * readable, and the sprite's rectangle is copied into a new texture. Each pixel is multiplied by
 * the tint, and a new sprite is built over the whole copy. If the source is null the result is an
 * empty array, and if anything throws the original sprite is returned in a one-element array.
 */
using System;
using UnityEngine;

namespace SolviZo
{
    internal static class IconUtils
    {
        // 把图标复制成可读纹理后逐像素乘上色调；失败时沿用原图标
        internal static Sprite[] Tint(Sprite source, Color tint)
        {
            if (source == null || source.texture == null)
            {
                return Array.Empty<Sprite>();
            }

            try
            {
                var rect = source.textureRect;
                var temporary = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0);
                Graphics.Blit(source.texture, temporary);
                var previous = RenderTexture.active;
                RenderTexture.active = temporary;
                // The new texture is the size of the sprite's rectangle only, so a sprite taken
                // from an atlas becomes its own small texture.
                var texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                // ReadPixels reads from the currently active render texture, which is why the
                // temporary one is made active first and the previous one restored afterwards.
                texture.ReadPixels(rect, 0, 0);
                texture.Apply();
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);

                var pixels = texture.GetPixels();
                for (var i = 0; i < pixels.Length; i++)
                {
                    var pixel = pixels[i];
                    // Alpha is kept; white (1, 1, 1) becomes the tint itself.
                    pixels[i] = new Color(pixel.r * tint.r, pixel.g * tint.g, pixel.b * tint.b, pixel.a);
                }
                texture.SetPixels(pixels);
                texture.Apply();

                // The sprite covers the whole new texture, pivots at its centre and keeps the
                // source's pixels per unit, so it draws at the same size as the original.
                var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
                return new[] { sprite };
            }
            catch (Exception e)
            {
                SolviZoPlugin.Log.LogWarning($"图标染色失败，改用原图标（{e.Message}）");
                return new[] { source };
            }
        }
    }
}
