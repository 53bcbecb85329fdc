/*
 * The look of the mod's windows (UiSkin) and the colours and text size of the game's own menus
 * (GameStyle), so the mod's controls sit well beside them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SwarmKit.UI.Services;

/// <summary>Tints for the mod's backgrounds.</summary>
public static class UiSkin
{
    /// <summary>A dark, slightly see-through panel.</summary>
    public static readonly Color Window = new(0.07f, 0.09f, 0.13f, 0.94f);

    /// <summary>Gives a background image the skin's tint.</summary>
    public static void Apply(Image image, Color skin) => image.color = skin;
}

/// <summary>The game's menu style.</summary>
public static class GameStyle
{
    public const float FontSize = 22f;

    public static readonly Color Accent = new(1f, 0.75f, 0.2f, 1f);
    public static readonly Color Text = new(0.95f, 0.95f, 0.95f, 1f);
    public static readonly Color TextMuted = new(0.68f, 0.7f, 0.75f, 1f);
}
