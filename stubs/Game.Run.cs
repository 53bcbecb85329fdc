/*
 * Stand-in for the game's part of a run (the game can't be had here): spawners whose wave
 * coroutines step round elements and call Spawn, enemies with stats, modifiers, a pool that reuses
 * dead ones, deaths and the final boss's defeat, drops that are recorded, the battle clock and
 * Mirror's server state. BattleRun.Play plays a short run as the host or a player would.
 */
using System.Runtime.CompilerServices;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Modifiers;
using Il2CppContent.Scripts.Data_Management.Services;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Data_Management.Stats;
using Il2CppContent.Scripts.Data_Management.Tems;
using Il2CppContent.Scripts.Instances.Entities.Allies.Players;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using Il2CppContent.Scripts.Instances.Spawners.Enemies;
using Il2CppContent.Scripts.Managers.Wave_Spawning;
using Il2CppContent.Scripts.Pooling.Enemies;
using Il2CppContent.Scripts.Utils.Custom_EventArgs;
using Il2CppContent.Scripts.Zenject.Systems.Stages.Systems;
using Il2CppMirror;
using Il2CppMultiplayer.Scripts.Instances.Enemies;
using UnityEngine;
using static Il2CppContent.Scripts.Data_Management.Tems.EnemyTemSo;

namespace Il2CppContent.Scripts.Instances.Entities.Enemies
{
    public class Enemy : MonoBehaviour
    {
        internal EnemyPool? Pool;

        public float Health { get; internal set; }

        internal virtual float MaxHealth => Health;

        public void Heal(float amount) => Health = Math.Min(MaxHealth, Health + amount);

        /// <summary>The enemy dies and goes back to its pool.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDeathTrigger()
        {
            Health = 0;
            Pool?.Return(this);
        }
    }

    public class EnemyTem : Enemy
    {
        private readonly List<Modifier> _modifiers = new();

        public EnemyTemSo Tem { get; private set; } = null!;

        public TemSo.SkinType SkinType { get; private set; }

        internal override float MaxHealth => GetStatByType(StatSo.StatType.HP);

        /// <summary>The tem's base stat, plus the additive modifiers, times the multiplicative ones.</summary>
        public float GetStatByType(StatSo.StatType stat)
        {
            var value = stat == StatSo.StatType.HP ? Tem.hp : Tem.atk;
            var mine = _modifiers.Where(m => m.Stat == stat).ToList();
            return (value + mine.Where(m => m.Mode == Modifier.ModifierMode.additive).Sum(m => m.Value))
                * (1 + mine.Where(m => m.Mode == Modifier.ModifierMode.multiplicative).Sum(m => m.Value));
        }

        public void AddModifier(Modifier modifier) => _modifiers.Add(modifier);

        /// <summary>Built from the spawn data, as new or out of the pool.</summary>
        internal void Build(EnemyPool.EnemySpawnData data)
        {
            (Tem, SkinType, name) = (data.Tem, data.Skin, data.Tem.name);
            _modifiers.Clear();
            Health = MaxHealth;
        }
    }
}

namespace Il2CppContent.Scripts.Pooling.Enemies
{
    /// <summary>A spawner's enemies: the alive ones, and the dead ones kept for reuse.</summary>
    public sealed class EnemyPool
    {
        public struct EnemySpawnData
        {
            public EnemyTemSo Tem;
            public TemSo.SkinType Skin;
        }

        public List<EnemyTem> Alive { get; } = new();

        public List<EnemyTem> Dead { get; } = new();

        /// <summary>How many enemies were spawned, reused ones included.</summary>
        public int Spawned { get; private set; }

        /// <summary>A dead enemy of the same tem, built anew, else a new one.</summary>
        internal EnemyTem Take<T>(EnemySpawnData data) where T : EnemyTem, new()
        {
            var enemy = Dead.FirstOrDefault(e => e.Tem == data.Tem) ?? new GameObject(data.Tem.name).AddComponent<T>();
            Dead.Remove(enemy);
            enemy.Pool = this;
            enemy.Build(data);
            Alive.Add(enemy);
            Spawned++;
            return enemy;
        }

        internal void Return(Enemy enemy)
        {
            if (enemy is EnemyTem tem && Alive.Remove(tem)) Dead.Add(tem);
        }

        public void KillAll() => Alive.ToList().ForEach(e => e.OnDeathTrigger());
    }
}

namespace Il2CppContent.Scripts.Instances.Spawners.Enemies
{
    public abstract class SpawnerBase : MonoBehaviour
    {
        public EnemyPool Pool { get; } = new();

        public abstract EnemyTem Spawn(EnemyPool.EnemySpawnData spawnData);

        public abstract SpawnRoutine WaveSpawnCoroutine(RoundElementData waveData);
    }

    /// <summary>A round element's coroutine: each step spawns one salvo of its units, repetitions times; an inactive element spawns nothing.</summary>
    public abstract class SpawnRoutine
    {
        private int _salvos;

        public RoundElementData? waveData;

        public abstract bool MoveNext();

        protected bool Step(SpawnerBase spawner)
        {
            if (waveData is not { active: true } || _salvos >= Math.Max(1, waveData.repetitions)) return false;
            var tem = GameContent.Tem(waveData.temEnum, EnemyCategory.Enemy);
            for (var i = 0; i < waveData.units; i++) spawner.Spawn(new EnemyPool.EnemySpawnData { Tem = tem });
            _salvos++;
            return true;
        }
    }

    public sealed class EnemySpawner : SpawnerBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EnemyTem Spawn(EnemyPool.EnemySpawnData spawnData) => Pool.Take<EnemyTem>(spawnData);

        public override SpawnRoutine WaveSpawnCoroutine(RoundElementData waveData) => new _WaveSpawnCoroutine_d__98 { __4__this = this, waveData = waveData };

        public sealed class _WaveSpawnCoroutine_d__98 : SpawnRoutine
        {
            public EnemySpawner __4__this = null!;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool MoveNext() => Step(__4__this);
        }
    }
}

namespace Il2CppContent.Scripts.Managers.Wave_Spawning
{
    /// <summary>The co-op spawner, with its own spawn path; bosses spawn as their co-op classes.</summary>
    public sealed class EnemySpawnerCoop : SpawnerBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EnemyTem Spawn(EnemyPool.EnemySpawnData spawnData) => spawnData.Tem.category switch
        {
            EnemyCategory.Boss => Pool.Take<BossCoop>(spawnData),
            EnemyCategory.FinalBoss => Pool.Take<FinalBossCoop>(spawnData),
            _ => Pool.Take<EnemyTem>(spawnData),
        };

        public override SpawnRoutine WaveSpawnCoroutine(RoundElementData waveData) => new _WaveSpawnCoroutine_d__19 { __4__this = this, waveData = waveData };

        public sealed class _WaveSpawnCoroutine_d__19 : SpawnRoutine
        {
            public EnemySpawnerCoop __4__this = null!;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool MoveNext() => Step(__4__this);
        }
    }
}

namespace Il2CppMultiplayer.Scripts.Instances.Enemies
{
    public sealed class BossCoop : EnemyTem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnDeathTrigger() => base.OnDeathTrigger();
    }

    public sealed class FinalBossCoop : EnemyTem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnDeathTrigger() => base.OnDeathTrigger();
    }
}

namespace Il2CppContent.Scripts.Utils.Custom_EventArgs
{
    public sealed class DeathEventArgs : EventArgs
    {
        public Enemy? Enemy { get; init; }
    }
}

namespace Il2CppContent.Scripts.Instances.Entities.Allies.Players
{
    public sealed class Player : MonoBehaviour
    {
        public bool Won { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinalBossDefeated(DeathEventArgs deathEventArgs) => Won = deathEventArgs.Enemy != null;
    }
}

namespace Il2CppContent.Scripts.Data_Management.Collectibles
{
    public static class CollectibleDropper
    {
        /// <summary>Every drop: at which enemy, how many glitches and XP orbs.</summary>
        public static readonly List<(string At, int Glitches, int XpOrbs)> Dropped = new();

        public static void Drop(Enemy at, int glitches, int xpOrbs) => Dropped.Add((at.name, glitches, xpOrbs));
    }
}

namespace Il2CppMirror
{
    public sealed class NetworkConnectionToClient
    {
        public NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;

        public int connectionId { get; }
    }

    public static class NetworkServer
    {
        /// <summary>True on the hosting side of a co-op game.</summary>
        public static bool active { get; set; }

        /// <summary>The connected players, the host's own included.</summary>
        public static Dictionary<int, NetworkConnectionToClient> connections { get; } = new();
    }
}

namespace Il2CppContent.Scripts.Instances.Services.Battle
{
    /// <summary>A short run: the current bundle's waves in start order, each round element's coroutine stepped to its end, the clock moving on by the element's delay at each step, the wave's enemies killed at its end, then the bosses.</summary>
    public static class BattleRun
    {
        /// <summary>The battle clock.</summary>
        public static float ElapsedSeconds { get; private set; }

        /// <summary>Plays the stage alone, or in co-op with that many players, as the host or as a pure client.</summary>
        public static SpawnerBase Play(StageSo stage, int players = 1, bool host = true)
        {
            StagesSystem.Instance!.CurrentStage = stage;
            stage.ResetCachedBundle();
            NetworkServer.active = players > 1 && host;
            NetworkServer.connections.Clear();
            for (var i = 0; NetworkServer.active && i < players; i++) NetworkServer.connections[i] = new NetworkConnectionToClient(i);

            var spawner = players > 1
                ? (SpawnerBase)new GameObject("EnemySpawnerCoop").AddComponent<EnemySpawnerCoop>()
                : new GameObject("EnemySpawner").AddComponent<EnemySpawner>();
            var bundle = stage.CurrentBundle!;
            var waves = Enumerable.Range(0, bundle.waves.Count).Select(i => bundle.waves[i]).OrderBy(w => w.startTime);
            ElapsedSeconds = 0;
            foreach (var wave in waves)
            {
                ElapsedSeconds = Math.Max(ElapsedSeconds, wave.startTime);
                var rounds = wave.waveElements?.roundElements;
                for (var i = 0; i < (rounds?.Count ?? 0); i++)
                {
                    var routine = spawner.WaveSpawnCoroutine(rounds![i]);
                    while (routine.MoveNext()) ElapsedSeconds += rounds[i].delay;
                }
                spawner.Pool.KillAll();
            }

            if (players > 1) spawner.Spawn(new EnemyPool.EnemySpawnData { Tem = GameContent.Tem(Il2CppContent.Scripts.Utils.TemEnumHandler.TemEnum.Ganki, EnemyCategory.Boss) }).OnDeathTrigger();
            var boss = spawner.Spawn(new EnemyPool.EnemySpawnData { Tem = GameContent.Tem(Il2CppContent.Scripts.Utils.TemEnumHandler.TemEnum.Mimit, EnemyCategory.FinalBoss) });
            boss.OnDeathTrigger();
            if (players == 1) new GameObject("Player").AddComponent<Player>().OnFinalBossDefeated(new DeathEventArgs { Enemy = boss });
            return spawner;
        }
    }
}
