/*
 * Hooks the co-op boss classes so that killing one hands it to BossLoot together with the game's
 * elapsed time, and hooks the co-op spawner so every spawned enemy passes through WaveBoost. The
 * two loot prefixes run before the game handles the death, and do nothing when no server is
 * active. Their errors are logged and swallowed, so the game's death handling still runs.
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
using SwarmKit.WaveEditor.Patches.Balance;
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SwarmKit.WaveEditor.Patches.Net;

/// <summary>
/// Butin des boss en coop : seul le serveur le tire.
/// </summary>
[HarmonyPatch(typeof(BossCoop), nameof(BossCoop.OnDeathTrigger))]
internal static class BossLootPatchCoop
{
    /// <summary>
    /// A prefix, so the boss is passed on while the game has not yet processed its death.
    /// </summary>
    private static void Prefix(BossCoop __instance)
    {
        // NetworkServer.active is false on a pure client, so only the hosting side calls BossLoot,
        // once per kill.
        try { if (NetworkServer.active) { BossLoot.OnBossKilled(__instance, Game.ElapsedTime); } }
        catch (Exception ex) { SwarmKitLog.Error(nameof(BossLootPatchCoop), ex); }
    }
}

/// <summary>
/// Same rule and error handling for the final boss, which has its own co-op class.
/// </summary>
[HarmonyPatch(typeof(FinalBossCoop), nameof(FinalBossCoop.OnDeathTrigger))]
internal static class FinalBossLootPatchCoop
{
    private static void Prefix(FinalBossCoop __instance)
    {
        try { if (NetworkServer.active) { BossLoot.OnBossKilled(__instance, Game.ElapsedTime); } }
        catch (Exception ex) { SwarmKitLog.Error(nameof(FinalBossLootPatchCoop), ex); }
    }
}

/// <summary>
/// Co-op spawns go through EnemySpawnerCoop.Spawn, so wave boosts are applied there too;
/// ElementSpawnCoop patches the same method.
/// </summary>
[HarmonyPatch(typeof(EnemySpawnerCoop), nameof(EnemySpawnerCoop.Spawn))]
internal static class WaveBoostCoop
{
    /// <summary>
    /// Runs after the spawn with the spawn data and the returned enemy; unlike the loot prefixes it
    /// has no server check and no catch.
    /// </summary>
    private static void Postfix(EnemyPool.EnemySpawnData spawnData, Il2CppContent.Scripts.Instances.Entities.Enemies.EnemyTem __result)
        => WaveBoost.Apply(spawnData, __result);
}
