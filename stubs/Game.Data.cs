/*
 * Stand-in for the game's data (the game can't be had here): stages and their wave bundles, waves
 * and their round and summoner elements, tems, stats and modifiers, as plain objects with the
 * members the mod uses, and a small content set that GameContent.Load puts in place of the game's
 * assets: two stages, Cipanku and Tucma, each with its original bundles.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Data_Management.Tems;
using Il2CppContent.Scripts.Instances.Spawners.Enemies.Summoners.Scripts;
using Il2CppContent.Scripts.Utils;
using Il2CppContent.Scripts.Zenject.Systems.Stages.Systems;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using static Il2CppContent.Scripts.Utils.TemEnumHandler;

namespace Il2CppContent.Scripts.Data_Management.Stages
{
    public sealed class StageSo : ScriptableObject
    {
        public enum GameMode { normal, endless }

        private static readonly System.Random Draw = new();
        private WaveBundleSo? _current;

        public string stageName = "";
        public int ID;
        public Il2CppSystem.Collections.Generic.List<WaveBundleSo> waveBundles = new();

        /// <summary>The bundle of this run: drawn from waveBundles on first use, kept until ResetCachedBundle.</summary>
        public WaveBundleSo? CurrentBundle => _current ??= waveBundles.Count == 0 ? null : waveBundles[Draw.Next(waveBundles.Count)];

        public void ResetCachedBundle() => _current = null;

        /// <summary>The game's other per-run picks; the stand-in draws none.</summary>
        public void ResetDynamicSelections() { }
    }

    public sealed class WaveBundleSo : ScriptableObject
    {
        public int id;
        public Il2CppSystem.Collections.Generic.List<WaveSo> waves = new();
        public Il2CppSystem.Collections.Generic.List<WaveSo> endlessWaves = new();
    }

    public sealed class WaveSo : ScriptableObject
    {
        public int id, startTime, startIndex;
        public StageSo.GameMode gameMode;
        public WaveData? waveElements;
    }

    public sealed class WaveData : Il2CppObjectBase
    {
        public Il2CppSystem.Collections.Generic.List<RoundElementData> roundElements = new();
        public Il2CppSystem.Collections.Generic.List<SummonerElementData> summonerElements = new();
    }

    /// <summary>A salvo: units of a tem, repetitions times, delay seconds apart.</summary>
    public sealed class RoundElementData : Il2CppObjectBase
    {
        public int ID, units, repetitions;
        public TemEnum temEnum;
        public float delay, timeRate;
        public bool powerful, active = true, isExtra;
    }

    public sealed class SummonerElementData : Il2CppObjectBase
    {
        public int ID, units;
        public TemEnum temEnum;
        public float delay, radius, angle, distance, duration, speedMultiplier;
        public bool powerful, active = true;
        public EnemySummoner.SummonForm summonForm;
    }
}

namespace Il2CppContent.Scripts.Instances.Spawners.Enemies.Summoners.Scripts
{
    public sealed class EnemySummoner : MonoBehaviour
    {
        public enum SummonForm { Circle, Line }
    }
}

namespace Il2CppContent.Scripts.Utils
{
    public sealed class TemEnumHandler
    {
        public enum TemEnum { Mimit = 1, Ganki = 2 }
    }
}

namespace Il2CppContent.Scripts.Data_Management.Stats
{
    public sealed class StatSo : ScriptableObject
    {
        public enum StatType { HP, ATK }
    }
}

namespace Il2CppContent.Scripts.Data_Management.Modifiers
{
    public sealed class Modifier
    {
        public enum ModifierMode { additive, multiplicative }

        public Stats.StatSo.StatType Stat { get; private init; }
        public float Value { get; private init; }
        public ModifierMode Mode { get; private init; }

        public static Modifier Create(Stats.StatSo.StatType stat, float value, ModifierMode mode) => new() { Stat = stat, Value = value, Mode = mode };
    }
}

namespace Il2CppContent.Scripts.Data_Management.Tems
{
    public class TemSo : ScriptableObject
    {
        public enum SkinType { Normal, Luma }

        public TemEnum temEnum;
    }

    public sealed class EnemyTemSo : TemSo
    {
        public enum EnemyCategory { Enemy, Boss, FinalBoss }

        public EnemyCategory category;
        public float hp, atk;
    }
}

namespace Il2CppContent.Scripts.Zenject.Systems.Stages.Systems
{
    /// <summary>The game's stage system: which stage is being played.</summary>
    public sealed class StagesSystem
    {
        public static StagesSystem? Instance { get; set; }

        public StageSo? CurrentStage { get; set; }
    }
}

namespace Il2CppContent.Scripts.Data_Management.Services
{
    /// <summary>The game's assets, as the stand-in's small content set.</summary>
    public static class GameContent
    {
        public static readonly List<EnemyTemSo> Tems = new();

        /// <summary>Loads the tems and the stages once, as the game does when it starts.</summary>
        public static void Load()
        {
            if (Tems.Count > 0) return;
            AddTem("Mimit", TemEnum.Mimit, EnemyTemSo.EnemyCategory.Enemy, 60, 8);
            AddTem("Ganki", TemEnum.Ganki, EnemyTemSo.EnemyCategory.Enemy, 90, 11);
            AddTem("Ganki Alpha", TemEnum.Ganki, EnemyTemSo.EnemyCategory.Boss, 900, 25);
            AddTem("Mimit Queen", TemEnum.Mimit, EnemyTemSo.EnemyCategory.FinalBoss, 3000, 40);
            AddStage("Cipanku", 1,
                Bundle(0, Wave(1, 0, Round(1, TemEnum.Mimit, 5, 2)), Wave(2, 60, Round(2, TemEnum.Ganki, 4, 2))),
                Bundle(1, Wave(1, 0, Round(3, TemEnum.Ganki, 6, 1))));
            AddStage("Tucma", 2, Bundle(0, Wave(1, 0, Round(1, TemEnum.Mimit, 4, 3))));
            StagesSystem.Instance = new StagesSystem();
        }

        /// <summary>The tem of an enemy enum and category; throws when the game has none.</summary>
        public static EnemyTemSo Tem(TemEnum tem, EnemyTemSo.EnemyCategory category)
            => Tems.First(t => t.temEnum == tem && t.category == category);

        private static void AddTem(string name, TemEnum tem, EnemyTemSo.EnemyCategory category, float hp, float atk)
            => Tems.Add(new EnemyTemSo { name = name, temEnum = tem, category = category, hp = hp, atk = atk });

        private static void AddStage(string name, int id, params WaveBundleSo[] bundles)
        {
            var stage = new StageSo { name = name, stageName = name, ID = id };
            foreach (var bundle in bundles) stage.waveBundles.Add(bundle);
        }

        private static WaveBundleSo Bundle(int id, params WaveSo[] waves)
        {
            var bundle = new WaveBundleSo { id = id };
            foreach (var wave in waves) bundle.waves.Add(wave);
            return bundle;
        }

        private static WaveSo Wave(int id, int start, RoundElementData round)
        {
            var wave = new WaveSo { id = id, startTime = start, waveElements = new WaveData() };
            wave.waveElements.roundElements.Add(round);
            return wave;
        }

        private static RoundElementData Round(int id, TemEnum tem, int units, int repetitions)
            => new() { ID = id, temEnum = tem, units = units, repetitions = repetitions, delay = 2 };
    }
}
