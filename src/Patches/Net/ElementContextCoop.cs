/*
 * Repeats the solo spawn and wave-context patches on the co-op spawner, since co-op spawns through
 * its own methods. While a co-op wave coroutine takes a step, ElementEffects.Current holds that
 * wave's ID, so spawns made during the step can be tied to their wave. Each spawn is wrapped by
 * ElementSpawn.Before and After. The previous Current value is saved in the prefix and put back by
 * the finalizer, even when the step throws.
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
using Il2CppContent.Scripts.Managers.Wave_Spawning;
using Il2CppContent.Scripts.Managers.Wave_Spawning.Arrangement;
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
using Il2CppMirror;
using Il2CppMultiplayer.Scripts.Instances.Enemies;
using Il2CppMultiplayer.Scripts.Instances.Services;
using Il2CppMultiplayer.Scripts.Managers.Multiplayer;
using Il2CppMultiplayer.Scripts.MultiplayerUI.Matchmaking;
using Il2CppMultiplayer.Scripts.MultiplayerUI.Matchmaking.Helpers;
using Il2CppMultiplayer.Scripts.Utils;
using Il2CppMultiplayer.Scripts.Utils.Network;
using Il2CppMultiplayer.Scripts.Utils.Network.Messages;
using Il2CppMultiplayer.ThirdParty.AutoMirror.Mirror;
using MelonLoader;
using SwarmKit.Data.Services;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Patches.Gameplay;
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SwarmKit.WaveEditor.Patches.Net;

/// <summary>Doit rester jumeau de EnemySpawner.Spawn: la coop a son propre chemin de spawn, un effet posé là seulement marche en solo.</summary>
[HarmonyPatch(typeof(EnemySpawnerCoop), nameof(EnemySpawnerCoop.Spawn))]
internal static class ElementSpawnCoop
{
    /// <summary>
    /// spawnData is passed by ref, so changes made by ElementSpawn.Before reach the game's spawn
    /// code.
    /// </summary>
    private static void Prefix(ref EnemyPool.EnemySpawnData spawnData)
        => ElementSpawn.Before(ref spawnData);

    /// <summary>
    /// Receives the enemy the game just spawned, after any change made by Before.
    /// </summary>
    private static void Postfix(Il2CppContent.Scripts.Instances.Entities.Enemies.EnemyTem __result)
        => ElementSpawn.After(__result);
}

/// <summary>Jumelle de <see cref="ElementContext"/> pour la co-op, qui a sa propre coroutine de vagues.</summary>
[HarmonyPatch(typeof(EnemySpawnerCoop._WaveSpawnCoroutine_d__19), nameof(EnemySpawnerCoop._WaveSpawnCoroutine_d__19.MoveNext))]
internal static class ElementContextCoop
{
    /// <summary>
    /// Harmony hands __state from this prefix to the finalizer of the same call, which is how the
    /// previous value survives the step.
    /// </summary>
    private static void Prefix(EnemySpawnerCoop._WaveSpawnCoroutine_d__19 __instance, out int __state)
    {
        __state = ElementEffects.Current;
        try
        {
            // A missing waveData gives -1; CoopScale runs on every step of the coroutine, not once
            // per wave. If either call throws, Current falls back to -1 for this step.
            ElementEffects.Current = __instance.waveData?.ID ?? -1;
            CoopScale.Apply(__instance.__4__this, __instance.waveData);
        }
        catch { ElementEffects.Current = -1; }
    }

    /// <summary>
    /// Runs whether or not MoveNext throws, so the context never leaks past the step. Example:
    /// Current is -1, wave 7's step sets 7, and the finalizer puts back -1.
    /// </summary>
    private static Exception? Finalizer(int __state, Exception? __exception)
    {
        // Returning __exception unchanged lets an error from the step propagate as it would
        // without the patch.
        ElementEffects.Current = __state;
        return __exception;
    }
}
