/*
 * Drops the bossLoot of the current bundle's file section where a boss dies, and logs it with the
 * kill time. Without an override on the current stage, or without a bossLoot, nothing drops.
 */
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using SwarmKit.Services;

namespace SwarmKit.WaveEditor.Services;

/// <summary>The loot that an override file gives its stage's bosses.</summary>
internal static class BossLoot
{
    public static void OnBossKilled(Enemy? boss, float seconds)
    {
        var loot = WaveOverrideService.StateOf(Game.CurrentStage)?.External("bossLoot", waves => waves.BossLoot);
        if (boss == null || loot is null)
        {
            return;
        }

        CollectibleDropper.Drop(boss, loot.Glitches, loot.Xp);
        SwarmKitLog.Info($"Boss loot: {boss.name} killed at {seconds:0}s, {loot.Glitches} glitch(es) and {loot.Xp} XP orb(s) dropped.");
    }
}
