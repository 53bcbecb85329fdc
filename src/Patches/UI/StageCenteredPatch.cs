/*
 * Records, after the stage selector centers an entry, which stage sits at that index, for the
 * override banner to read. Errors are logged and swallowed, so the game's own handling of the
 * event is never interrupted.
 */
using HarmonyLib;
using Il2CppContent.Scripts.UI.Menus.LevelSelection;
using Il2CppContent.UI.Menus.StageSelector.Scripts;
using Il2CppContent.UI.Widgets.InfiniteScrollCarousel.Scripts;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Patches.UI;

/// <summary>Retient le stage centré dans le carrousel de sélection, pour le bandeau de surcharge.</summary>
[HarmonyPatch(typeof(StageSelectorMenu), nameof(StageSelectorMenu.OnStageCentered))]
internal static class StageCenteredPatch
{
    private static void Postfix(StageSelectorMenu __instance, int index)
    {
        // Runs after the game's handler has finished with the same index.
        try { OverrideBanner.CenteredStage = OverrideBanner.ResolveStageAt(__instance, index); }
        catch (Exception ex) { SwarmKitLog.Error(nameof(StageCenteredPatch), ex); }
    }
}
