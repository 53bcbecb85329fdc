/*
 * Tells whether the pointer is over the picker's button or open window on the stage selector, so
 * that the game's carousel leaves those clicks alone.
 */
using UnityEngine;

namespace SwarmKit.WaveEditor.Services;

/// <summary>Keeps the game's input off the mod's controls.</summary>
internal static class InputBlocker
{
    /// <summary>The picker whose controls block the carousel, set when the mod starts.</summary>
    public static OverridePicker? Picker { get; set; }

    public static bool PointerInside()
        => Picker?.Covered.Any(rect => RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition)) ?? false;
}
