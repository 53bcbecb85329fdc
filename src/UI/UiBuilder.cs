/*
 * Builds the mod's UI objects: one overlay canvas kept across scenes, child objects laid out as UI
 * rects, background images and TextMeshPro labels.
 */
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SwarmKit.UI.Services;

/// <summary>The parts the mod's windows are made of.</summary>
public static class UiBuilder
{
    private static GameObject? _canvas;

    /// <summary>The overlay canvas above the game's menus, made again if it was destroyed.</summary>
    public static GameObject Canvas
    {
        get
        {
            if (_canvas != null)
            {
                return _canvas;
            }

            _canvas = new GameObject("SwarmKit.Canvas");
            var canvas = _canvas.AddComponent<UnityEngine.Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 500;
            _canvas.AddComponent<GraphicRaycaster>();
            Object.DontDestroyOnLoad(_canvas);
            return _canvas;
        }
    }

    public static GameObject CreateChild(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    public static Image AddBackground(GameObject target, Color color)
    {
        var image = target.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>A label on a child object of its own.</summary>
    public static TextMeshProUGUI AddLabel(Transform parent, string name, string text, Color color, float fontSize, TextAlignmentOptions alignment)
    {
        var label = CreateChild(parent, name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.color = color;
        label.fontSize = fontSize;
        label.alignment = alignment;
        return label;
    }
}
