/*
 * Skips CarouselWidget.Select while the pointer is over the mod's interface, so clicks there don't
 * change the stage.
 */
using HarmonyLib;
using Il2CppContent.UI.Widgets.InfiniteScrollCarousel.Scripts;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Patches.UI;

/// <summary>Ignore la sélection du carrousel tant que le pointeur est sur notre interface.</summary>
[HarmonyPatch(typeof(CarouselWidget), nameof(CarouselWidget.Select))]
internal static class CarouselSelectPatch
{
    private static bool Prefix()
    {
        // Returning false skips the game's method; if the check throws, true lets selection
        // proceed normally.
        try { return !InputBlocker.PointerInside(); }
        catch { return true; }
    }
}
