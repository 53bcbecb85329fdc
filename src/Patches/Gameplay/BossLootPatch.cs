/*
 * Passes the enemy carried by the final boss defeat event to BossLoot, with the game's elapsed
 * time, before the player's own handler runs. Errors are logged and swallowed, so the defeat is
 * still processed.
 */
using HarmonyLib;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Services;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Extras.Encyclopedia;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppContent.Scripts.Instances.Services;
using Il2CppContent.Scripts.Instances.Services.Battle;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Instances.Spawners.Scenic;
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
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using UnityEngine.UI;

namespace SwarmKit.WaveEditor.Patches.Gameplay;

/// <summary>
/// Butin du boss final vaincu, en solo : le boss est transmis avant que le
/// jeu ne traite sa défaite.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.OnFinalBossDefeated))]
internal static class BossLootPatch
{
    /// <summary>
    /// The enemy comes from the event arguments, not from an instance; there is no server check
    /// here, unlike the co-op boss patches.
    /// </summary>
    private static void Prefix(Il2CppContent.Scripts.Utils.Custom_EventArgs.DeathEventArgs deathEventArgs)
    {
        // Game.ElapsedTime is read at the moment of the defeat and passed as the kill time.
        try { BossLoot.OnBossKilled(deathEventArgs.Enemy, Game.ElapsedTime); }
        catch (Exception ex) { SwarmKitLog.Error(nameof(BossLootPatch), ex); }
    }
}
