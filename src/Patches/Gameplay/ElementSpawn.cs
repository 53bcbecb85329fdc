/*
 * A Harmony prefix and postfix around EnemySpawner.Spawn apply the player's current element effect
 * to each spawned enemy. The prefix looks up the effect, may swap the skin in the spawn data
 * before the enemy is built, and parks the effect in the static _fx. The postfix takes it back,
 * clears it, tags the enemy with the drop counts, adds the stat boost and logs the result. The
 * handoff only works when each prefix is followed by its own postfix before the next spawn starts.
 */
using Il2CppContent.Scripts.Data_Management.Tems;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Pooling.Enemies;
using HarmonyLib;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Models;
using SwarmKit.WaveEditor.Services;
using static Il2CppContent.Scripts.Data_Management.Tems.TemSo;

namespace SwarmKit.WaveEditor.Patches.Gameplay;

/// <summary>
/// Stamps an enemy when it spawns with whatever the player's element effect asks for. That
/// can be a different look (<c>Skin</c>), extra stats, extra glitch drops or extra XP orbs.
/// The prefix sets the skin and decides. The postfix reads the result and logs.
/// </summary>
[HarmonyPatch(typeof(EnemySpawner), nameof(EnemySpawner.Spawn))]
internal static class ElementSpawn
{
    /// <summary>
    /// Hands the effect found by the prefix to the matching postfix; null means no effect applies
    /// to this spawn.
    /// </summary>
    private static ElementFx? _fx;

    private static void Prefix(ref EnemyPool.EnemySpawnData spawnData) => Before(ref spawnData);

    private static void Postfix(EnemyTem __result) => After(__result);

    internal static void Before(ref EnemyPool.EnemySpawnData spawnData)
    {
        // Cleared first, so a failed lookup or an exception cannot leave an earlier spawn's effect
        // behind.
        _fx = null;
        try
        {
            if (!ElementEffects.TryGet(ElementEffects.Current, out var fx)) return;
            _fx = fx;
            // The skin name is matched case-insensitively; an empty or unknown name leaves the
            // spawn data's skin unchanged.
            if (!string.IsNullOrEmpty(fx.Skin) && System.Enum.TryParse(fx.Skin, true, out SkinType skin))
                spawnData.Skin = skin;
        }
        catch (System.Exception ex) { SwarmKitLog.Error(nameof(ElementSpawn) + " (prefix)", ex); }
    }

    internal static void After(EnemyTem enemy)
    {
        var fx = _fx;
        // Cleared before any early return, so the next spawn starts without an effect.
        _fx = null;
        if (enemy == null) return;
        try
        {
            // Runs even when fx is null, with zero drops, so every spawned enemy is tagged.
            ElementEffects.Tag(enemy, fx?.GlitchDrops ?? 0, fx?.XpDrops ?? 0);
            if (fx == null) return;
            // The entries in changed are only listed in the log; when it is empty, that part is
            // left out.
            var changed = StatFx.Add(enemy, fx.StatBoost);
            SwarmKitLog.Info(
                $"Round: {enemy.name} (skin {enemy.SkinType}" +
                (changed.Count > 0 ? ", " + string.Join(", ", changed) : "") +
                (fx.GlitchDrops > 0 ? $", {fx.GlitchDrops} glitch(es) on death" : "") +
                (fx.XpDrops > 0 ? $", {fx.XpDrops} XP orb(s) on death" : "") +
                ").");
        }
        catch (System.Exception ex) { SwarmKitLog.Error(nameof(ElementSpawn) + " (postfix)", ex); }
    }
}
