/*
 * Sets ElementEffects.Current to the current wave's ID while the solo wave coroutine takes a step,
 * so spawns during that step can be tied to their wave.
 */
using HarmonyLib;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Services;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Extras.Encyclopedia;
using Il2CppContent.Scripts.Instances.Services;
using Il2CppContent.Scripts.Instances.Services.Battle;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Instances.Spawners.Scenic;
using Il2CppContent.Scripts.Pooling.Enemies;
using Il2CppContent.Scripts.Pooling.Scenery;
using Il2CppContent.Scripts.SharedLogic.EntityFiltering;
using Il2CppContent.Scripts.UI.Chips;
using Il2CppContent.Scripts.UI.Screens;
using Il2CppContent.Scripts.Utils;
using Il2CppContent.Scripts.Utils.Native_Commons.Themes;
using Il2CppContent.Scripts.Utils.Native_Commons.Snippets;
using Il2CppContent.UI.Widgets.CollectibleButton.Scripts;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.Runtime.Debugger;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Patches.Gameplay;

/// <summary>Pose le contexte d'élément de la vague en cours pendant chaque pas de sa coroutine. Le finalizer restaure la valeur précédente, pour que les coroutines en vol en même temps ne se marchent pas dessus.</summary>
[HarmonyPatch(typeof(EnemySpawner._WaveSpawnCoroutine_d__98), nameof(EnemySpawner._WaveSpawnCoroutine_d__98.MoveNext))]
internal static class ElementContext
{
    /// <summary>
    /// The value in force before the step is saved in __state for the finalizer of the same call.
    /// </summary>
    private static void Prefix(EnemySpawner._WaveSpawnCoroutine_d__98 __instance, out int __state)
    {
        __state = ElementEffects.Current;
        // A missing waveData, or an exception while reading it, leaves -1 for the step.
        try { ElementEffects.Current = __instance.waveData?.ID ?? -1; }
        catch { ElementEffects.Current = -1; }
    }

    /// <summary>
    /// Runs even when MoveNext throws; returning __exception unchanged keeps the game's error as it
    /// would be without the patch.
    /// </summary>
    private static Exception? Finalizer(int __state, Exception? __exception)
    {
        ElementEffects.Current = __state;
        return __exception;
    }
}
