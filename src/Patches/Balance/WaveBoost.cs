/*
 * A second postfix on EnemySpawner.Spawn scales enemies of the ordinary category by the boost of
 * the stage's current wave bundle at the elapsed time. The boost is looked up through the stage's
 * override state, clamped from below and added to the enemy's stats through StatFx. The static
 * _logged value, which Reset returns to 0, makes the log line appear only when the boost changes.
 */
using Il2CppContent.Scripts.Data_Management.Tems;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Pooling.Enemies;
using HarmonyLib;
using System;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Patches.Balance;

/// <summary>
/// Scales every ordinary enemy by how far into the round it is. Below-zero percentages thin
/// them out (less health, less damage). Above-zero ones thicken them. What the waves say is
/// not touched. Other enemy categories are left alone.
/// </summary>
[HarmonyPatch(typeof(EnemySpawner), nameof(EnemySpawner.Spawn))]
internal static class WaveBoost
{
    /// <summary>The last applied value, so the log only speaks when it changes.</summary>
    private static float _logged;

    /// <summary>
    /// Putting the baseline back to 0 makes the next non-zero boost log again.
    /// </summary>
    internal static void Reset() => _logged = 0f;

    private static void Postfix(EnemyPool.EnemySpawnData spawnData, EnemyTem __result) => Apply(spawnData, __result);

    internal static void Apply(EnemyPool.EnemySpawnData spawnData, EnemyTem enemy)
    {
        try
        {
            if (enemy == null || spawnData.Tem == null) return;
            if (spawnData.Tem.category != EnemyTemSo.EnemyCategory.Enemy) return;    // common only
            var state = WaveOverrideService.StateOf(Game.CurrentStage);
            if (state == null) return;
            // Clamped from below, so a wave value of -1.5 is applied as -0.9, while positive
            // values pass through unchanged.
            var boost = System.Math.Max(-0.9f, state.WaveBoostAt(Game.ElapsedTime));
            // A zero boost changes nothing and skips both the log and the stat change.
            if (boost == 0f) return;

            // The small tolerance ignores float noise: with _logged 0.25, a boost of 0.25 stays
            // silent, while 0.3 logs and becomes the new baseline.
            if (System.Math.Abs(boost - _logged) > 0.0001f)
            {
                _logged = boost;
                // The format writes 0.25 as "+25%" and -0.5 as "-50%".
                SwarmKitLog.Info($"Waves: at {Game.ElapsedTime:0}s, ordinary enemies {boost * 100:+0.#;-0.#}% (health and damage).");
            }
            StatFx.Add(enemy, boost);
        }
        catch (Exception ex) { SwarmKitLog.Error(nameof(WaveBoost), ex); }
    }
}
