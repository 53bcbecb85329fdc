/*
 * Pays the drops that ElementSpawn tagged an enemy with when that enemy dies, before the game
 * handles the death. Errors are logged and swallowed, so the death is still processed.
 */
using HarmonyLib;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Patches.Gameplay;

/// <summary>Drops a round element's glitches and XP orbs where its enemy dies, solo and co-op.</summary>
[HarmonyPatch(typeof(Enemy), nameof(Enemy.OnDeathTrigger))]
internal static class ElementDrops
{
    private static void Prefix(Enemy __instance)
    {
        try { ElementEffects.Drop(__instance); }
        catch (Exception ex) { SwarmKitLog.Error(nameof(ElementDrops), ex); }
    }
}
