/*
 * In-run effects through the patched stand-in game: wave boost, element effects and their drops,
 * boss loot and co-op extra enemies, solo and co-op.
 */
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Data_Management.Stats;
using Il2CppContent.Scripts.Data_Management.Tems;
using Il2CppContent.Scripts.Instances.Services.Battle;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Managers.Wave_Spawning;
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using Xunit;

namespace SwarmKit.WaveEditor.Tests;

/// <summary>
/// Each theory runs once solo and once with two players, starting from the empty waves folder and
/// default options that GameTest's constructor sets up.
/// </summary>
public sealed class RunTests : GameTest
{
    /// <summary>A bundle 0 of waves given as (start, extra wave fields, rounds).</summary>
    private static string Waves(params (int Start, string Extra, string Rounds)[] waves)
        => $$"""{ "id": 0, "waves": [ {{string.Join(", ", waves.Select((w, i) => $$"""{ "id": {{i + 1}}, "startTime": {{w.Start}}, {{w.Extra}} "rounds": [ {{w.Rounds}} ] }"""))}} ] }""";

    /// <summary>
    /// Reads an enemy's HP stat as it stands in the dead pool, so a boost shows as a multiple of
    /// the tem's base health.
    /// </summary>
    private static float Hp(Il2CppContent.Scripts.Instances.Entities.Enemies.EnemyTem enemy) => enemy.GetStatByType(StatSo.StatType.HP);

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void WaveBoost_ScalesOrdinaryEnemiesFromItsWaveUntilTheNext(int players)
    {
        // The first wave starts at 0s with boost 0.5 and the second at 60s with boost -2, which
        // the log reports as -90%, so the boost is expected to be held at -0.9 rather than driving
        // health below zero.
        Write("x.json", Section("Cipanku", Waves(
            (0, "\"enemy_boost\": 0.5,", """{ "tem": "Mimit", "units": 1 }"""),
            (60, "\"enemy_boost\": -2,", """{ "tem": "Ganki", "units": 1 }"""))));
        Reload();

        var dead = BattleRun.Play(Cipanku, players).Pool.Dead;

        // Mimit's base 60 HP, as the Tucma run below shows, times 1.5 gives 90.
        Assert.Equal(90f, Hp(dead.Single(e => e.name == "Mimit")));
        // Ganki's base 90 HP times 0.1 gives 9, compared to three decimal places because of float
        // rounding.
        Assert.Equal(9f, Hp(dead.Single(e => e.name == "Ganki")), 3);
        // The boss is expected to keep its own health, because the boost applies only to ordinary
        // enemies.
        Assert.Equal(3000f, Hp(dead.Single(e => e.name == "Mimit Queen")));
        Assert.Contains("Waves: at 0s, ordinary enemies +50% (health and damage).", Log.ToString());
        Assert.Contains("Waves: at 60s, ordinary enemies -90% (health and damage).", Log.ToString());
        // Tucma has no override, so its Mimit keeps the base 60 HP that the 90 above was scaled
        // from.
        Assert.Equal(60f, Hp(BattleRun.Play(Stage("Tucma"), players).Pool.Dead.First(e => e.name == "Mimit")));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void ElementEffects_ChangeTheirElementsEnemiesAndDropWhenTheyDie(int players)
    {
        // The lowercase skin name is expected to be accepted and is logged as Luma; statBoost 1
        // doubles HP and attack, and each death drops 2 glitches and 3 XP orbs.
        const string effect = """{ "tem": "Mimit", "units": 2, "skin": "luma", "statBoost": 1, "glitchDrops": 2, "xpDrops": 3 }""";
        Write("x.json", Section("Cipanku", Waves(
            (0, "", effect + """, { "tem": "Ganki", "units": 1 }"""),
            (30, "", """{ "tem": "Mimit", "units": 1 }"""))));
        Reload();

        var dead = BattleRun.Play(Cipanku, players).Pool.Dead;

        // Each drop is recorded as (enemy name, glitches, XP orbs).
        Assert.Equal(new[] { ("Mimit", 2, 3), ("Mimit", 2, 3) }, CollectibleDropper.Dropped);
        var mimits = dead.Where(e => e.name == "Mimit").ToList();
        Assert.Equal(new[] { TemSo.SkinType.Normal, TemSo.SkinType.Luma }, mimits.Select(e => e.SkinType).Order());
        // One Mimit is expected at the base 60 HP and one at 120, the effect's statBoost of 1
        // doubling it.
        Assert.Equal(new[] { 60f, 120f }, mimits.Select(Hp).Order());
        // Ganki shares the effect's wave but not its element, so it keeps the Normal skin and its
        // base 90 HP.
        Assert.Equal((TemSo.SkinType.Normal, 90f), (dead.Single(e => e.name == "Ganki").SkinType, Hp(dead.Single(e => e.name == "Ganki"))));
        // The split length minus one counts the occurrences of the log line; two are expected.
        Assert.Equal(2, Log.ToString().Split("Round: Mimit (skin Luma, HP 60 → 120, ATK 8 → 16, 2 glitch(es) on death, 3 XP orb(s) on death).").Length - 1);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void ElementEffects_StayWithTheirElementWhateverOtherFilesAndStagesTheReloadBuilds(int players)
    {
        // Each Mimit of the cipanku.json element drops 3 glitches and no XP orbs.
        var luma = new[] { ("Mimit", 3, 0), ("Mimit", 3, 0) };
        Write("cipanku.json", Section("Cipanku", Bundle(0, """{ "tem": "Mimit", "units": 2, "skin": "Luma", "glitchDrops": 3 }""")));
        Write("tucma.json", Section("Tucma", Bundle(0, """{ "tem": "Ganki", "units": 5 }""")));
        Reload();

        BattleRun.Play(Cipanku, players);
        Assert.Equal(luma, CollectibleDropper.Dropped);
        CollectibleDropper.Dropped.Clear();
        // The Tucma file's Gankis carry no effect, so they stay Normal and drop nothing.
        Assert.All(BattleRun.Play(Stage("Tucma"), players).Pool.Dead.Where(e => e.name == "Ganki"), e => Assert.Equal(TemSo.SkinType.Normal, e.SkinType));
        Assert.Empty(CollectibleDropper.Dropped);

        // A second Cipanku file's bundle 0 is played under id 1; whichever bundle the run draws keeps its own effect.
        Write("other.json", Section("Cipanku", Bundle(0, """{ "tem": "Mimit", "units": 1, "xpDrops": 4 }"""), replace: false));
        Reload();
        BattleRun.Play(Cipanku, players);
        // Bundle 0 is cipanku.json's Luma element; any other id is other.json's single Mimit,
        // which drops no glitches and 4 XP orbs.
        Assert.Equal(Cipanku.CurrentBundle!.id == 0 ? luma : new[] { ("Mimit", 0, 4) }, CollectibleDropper.Dropped);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void ElementContext_IsPutBackAfterAStepThatThrows(int players)
    {
        // A solo or a co-op spawner, depending on the player count, so that both coroutine paths
        // are checked.
        var spawner = players == 1 ? (SpawnerBase)new GameObject("s").AddComponent<EnemySpawner>() : new GameObject("s").AddComponent<EnemySpawnerCoop>();
        // The tem value cast into the enum is expected to make the first step throw.
        var routine = spawner.WaveSpawnCoroutine(new RoundElementData { ID = 3, temEnum = (Il2CppContent.Scripts.Utils.TemEnumHandler.TemEnum)99, units = 1 });
        // A context other than the element's ID 3 is set first, so the assertion shows that the
        // earlier value is put back, not merely cleared.
        ElementEffects.Current = 7;
        try
        {
            Assert.Throws<InvalidOperationException>(() => routine.MoveNext());
            Assert.Equal(7, ElementEffects.Current);
        }
        finally
        {
            // Resetting Current in finally keeps the 7 from leaking into later tests even when an
            // assertion fails.
            ElementEffects.Current = -1;
        }
    }

    [Fact]
    public void BossLoot_DropsAtTheBossesOfAnOverriddenStageOnTheHostOnly()
    {
        Write("x.json", Section("Cipanku", Bundle(0), extra: "\"bossLoot\": { \"glitches\": 5, \"xp\": 4 },"));
        Reload();

        BattleRun.Play(Cipanku);
        // A solo run is expected to drop the loot at its one boss only, Mimit Queen.
        Assert.Equal(new[] { ("Mimit Queen", 5, 4) }, CollectibleDropper.Dropped);
        Assert.Contains("Boss loot: Mimit Queen killed at 0s, 5 glitch(es) and 4 XP orb(s) dropped.", Log.ToString());

        CollectibleDropper.Dropped.Clear();
        BattleRun.Play(Cipanku, players: 2);
        // With two players, both bosses are expected to drop the same 5 glitches and 4 XP orbs.
        Assert.Equal(new[] { ("Ganki Alpha", 5, 4), ("Mimit Queen", 5, 4) }, CollectibleDropper.Dropped);

        CollectibleDropper.Dropped.Clear();
        BattleRun.Play(Cipanku, players: 2, host: false);
        BattleRun.Play(Stage("Tucma"));
        // A run on a client that is not the host, and a run of Tucma, which has no override, are
        // both expected to drop nothing.
        Assert.Empty(CollectibleDropper.Dropped);
    }

    [Fact]
    public void CoopExtraEnemies_ScalesOrdinaryElementsOnceOnTheHost()
    {
        // A value of 0.5 adds half again to each ordinary salvo in co-op: 4 becomes 6, as the log
        // below states.
        Mod.CoopExtraEnemies.Value = 0.5f;
        Write("x.json", Section("Cipanku", Bundle(0, """{ "tem": "Mimit", "units": 4, "repetitions": 2 }, { "tem": "Ganki", "units": 2, "powerful": true }""")));
        Reload();

        // 6 * 2 is Mimit's salvo of 4 raised to 6 over its 2 repetitions; the powerful Ganki's 2
        // is not scaled, and the final 2 is the same in every run below.
        Assert.Equal(6 * 2 + 2 + 2, BattleRun.Play(Cipanku, players: 2).Pool.Spawned);
        Assert.Contains("Co-op: 2 player(s), EnemySpawnerCoop spawns 6 instead of 4 per salvo.", Log.ToString());
        // A client that is not the host is expected to spawn the unscaled 4 per salvo.
        Assert.Equal(4 * 2 + 2 + 2, BattleRun.Play(Cipanku, players: 2, host: false).Pool.Spawned);
        Mod.CoopExtraEnemies.Value = 0;
        // A value of 0 turns the scaling off even on the host.
        Assert.Equal(4 * 2 + 2 + 2, BattleRun.Play(Cipanku, players: 2).Pool.Spawned);
    }
}
