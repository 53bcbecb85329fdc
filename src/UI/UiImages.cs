/*
 * Loads the PNG images embedded in an assembly as textures and sprites. A missing or unreadable
 * image is logged and gives null.
 */
using System.Reflection;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.UI.Services;

/// <summary>The mod's embedded images.</summary>
public static class UiImages
{
    /// <summary>The embedded image whose resource name ends with the file name, or null.</summary>
    public static Texture2D? LoadTexture(Assembly assembly, string file)
    {
        try
        {
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + file, StringComparison.OrdinalIgnoreCase));
            using var stream = resource is null ? null : assembly.GetManifestResourceStream(resource);
            if (stream is null)
            {
                SwarmKitLog.Warn($"Image not embedded: {file}");
                return null;
            }

            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var texture = new Texture2D(2, 2) { name = file, hideFlags = HideFlags.HideAndDontSave };
            if (ImageConversion.LoadImage(texture, bytes.ToArray()))
            {
                return texture;
            }

            SwarmKitLog.Warn($"Image unreadable: {file}");
            return null;
        }
        catch (Exception exception)
        {
            SwarmKitLog.Error($"Loading {file}", exception);
            return null;
        }
    }

    /// <summary>The embedded image as a sprite of its whole size, pivot in the middle, or null.</summary>
    public static Sprite? LoadSprite(Assembly assembly, string file)
    {
        var texture = LoadTexture(assembly, file);
        return texture is null ? null : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
