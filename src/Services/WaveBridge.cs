/*
 * Converts between the mod's wave model and the game's bundle and wave objects, in both
 * directions. BuildBundle creates a bundle object, then its normal and endless wave lists, then
 * each wave's round and summoner elements. Each element gets a computed numeric ID. Elements whose
 * enemy or formation cannot be parsed are reported through the warn callback and dropped, and the
 * rest of the bundle is still built. Export walks a stage's live bundles the other way, producing
 * model objects that can be saved as a wave file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Instances.Spawners.Enemies.Summoners.Scripts;
using Il2CppContent.Scripts.Utils;
using SwarmKit.Services;
using SwarmKit.Waves.Models;
using UnityEngine;
using Wave = SwarmKit.Waves.Models.Wave;

namespace SwarmKit.WaveEditor.Services;

/// <summary>
/// Pont entre le modèle et WaveSo / StageSo. Le nom des membres du jeu peut bouger à une mise à
/// jour de Temtem Swarm : touchez ici seulement. Les objets construits sont HideAndDontSave.
/// </summary>
public static class WaveBridge
{
    /// <summary>Bundles built since the reload began; each one's number gives its elements their own IDs.</summary>
    private static int _built;

    /// <summary>Numbers bundles from 0 again, when a reload forgets every element's effect.</summary>
    internal static void ResetIds() => _built = 0;

    /// <summary>
    /// Returns null when the bundle object cannot be created, leaving written untouched. Otherwise
    /// written grows by one for every wave object created across both lists.
    /// </summary>
    internal static WaveBundleSo BuildBundle(WaveBundle bundle, Action<string> warn, ref int written)
    {
        var content = ScriptableObject.CreateInstance<WaveBundleSo>();
        if (content == null) { warn($"bundle {bundle.Id}: cannot create."); return null; }
        var number = _built++;
        content.hideFlags = HideFlags.HideAndDontSave;
        content.name = $"SwarmKit_Bundle_{bundle.Id}";
        content.id = bundle.Id;
        content.waves = BuildWaves(bundle.Waves, StageSo.GameMode.normal, warn, ref written, number);
        content.endlessWaves = BuildWaves(bundle.EndlessWaves, StageSo.GameMode.endless, warn, ref written, number);
        return content;
    }

    /// <summary>
    /// The mode passed in is stamped on every wave and also feeds the element ID. This keeps normal
    /// and endless waves of the same bundle in separate ID ranges.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<WaveSo> BuildWaves(
        List<Wave> source, StageSo.GameMode mode, Action<string> warn, ref int written, int bundleNumber)
    {
        var waves = new Il2CppSystem.Collections.Generic.List<WaveSo>();
        foreach (var wave in source)
        {
            var content = ScriptableObject.CreateInstance<WaveSo>();
            // A wave that fails to be created is skipped and not counted, and the remaining waves
            // are still built.
            if (content == null) { warn($"wave {wave.Id}: cannot create."); continue; }
            content.hideFlags = HideFlags.HideAndDontSave;
            content.name = $"SwarmKit_Wave_{wave.Id}";
            content.id = wave.Id;
            content.startTime = wave.StartTime;
            content.startIndex = wave.StartIndex;
            content.gameMode = mode;

            var data = new WaveData
            {
                roundElements = new Il2CppSystem.Collections.Generic.List<RoundElementData>(),
                summonerElements = new Il2CppSystem.Collections.Generic.List<SummonerElementData>()
            };

            // Every bundle built in one reload, whatever its file, stage or id, has its own number,
            // from 0; every number/mode pair gets its own block of one million, each wave a block
            // of 1000 inside it, and elements count up from 1. Rounds come first, then summoners,
            // all sharing one counter. For example, bundle number 2, endless, wave 3 gives
            // (2×2 + 1 + 1) × 1000000 + 3 × 1000 + 1 = 6003001, and the next element 6003002. IDs
            // stay distinct over the reload while wave ids are below 1000, a wave has fewer than
            // 1000 elements and the reload builds fewer than 1000 bundles.
            int id = (bundleNumber * 2 + (mode == StageSo.GameMode.endless ? 1 : 0) + 1) * 1000000 + wave.Id * 1000 + 1;
            foreach (var round in wave.Rounds)
            {
                // The counter advances even when the element is rejected, so dropped elements
                // leave gaps in the IDs.
                var element = BuildRound(round, id++, warn);
                if (element != null) data.roundElements.Add(element);
            }
            foreach (var summoner in wave.Summoners)
            {
                var element = BuildSummoner(summoner, id++, warn);
                if (element != null) data.summonerElements.Add(element);
            }

            content.waveElements = data;
            waves.Add(content);
            // Counts the wave even if every one of its elements was dropped.
            written++;
        }
        return waves;
    }

    private static RoundElementData BuildRound(RoundElement source, int id, Action<string> warn)
    {
        if (!TryParseTem(source.Tem, out var tem)) { warn($"unknown Temtem: '{source.Tem}'"); return null; }
        var element = new RoundElementData
        {
            ID = id,
            temEnum = tem,
            units = source.Units,
            delay = source.Delay,
            powerful = source.Powerful,
            active = source.Active,
            repetitions = source.Repetitions,
            timeRate = source.TimeRate,
            isExtra = source.IsExtra
        };
        // Passes the source element to ElementEffects under the same ID the game element carries,
        // so the two can be matched later.
        ElementEffects.Register(id, source);
        return element;
    }

    private static SummonerElementData BuildSummoner(SummonerElement source, int id, Action<string> warn)
    {
        if (!TryParseTem(source.Tem, out var tem)) { warn($"unknown Temtem: '{source.Tem}'"); return null; }
        // The formation is matched by enum name, ignoring case. This accepts the strings that
        // ExportSummoner writes.
        if (!Enum.TryParse(source.Form, ignoreCase: true, out EnemySummoner.SummonForm form))
        { warn($"unknown formation: '{source.Form}'"); return null; }

        return new SummonerElementData
        {
            ID = id,
            temEnum = tem,
            units = source.Units,
            delay = source.Delay,
            powerful = source.Powerful,
            active = source.Active,
            summonForm = form,
            radius = source.Radius,
            angle = source.Angle,
            distance = source.Distance,
            duration = source.Duration,
            speedMultiplier = source.SpeedMultiplier
        };
    }

    /// <summary>Temtem du jeu par son nom (enum) ou son id numérique.</summary>
    public static bool TryParseTem(string value, out TemEnumHandler.TemEnum tem)
    {
        // Enum.TryParse takes the enum name, ignoring case, or a plain number; either is accepted
        // only if it is a defined enum value. On failure, tem is left at its default value.
        if (Enum.TryParse(value, ignoreCase: true, out tem) && Enum.IsDefined(tem)) return true;
        tem = default;
        return false;
    }

    /// <summary>Vagues du stage telles qu'elles courent, pour la création d'un fichier de vagues.</summary>
    public static StageWaves Export(StageSo stage)
    {
        // Null bundles and null waves are skipped and everything else is copied as is. Element IDs
        // are not exported, because BuildBundle assigns new ones.
        var store = new StageWaves { Replace = true };
        foreach (var bundle in stage.waveBundles.Enumerate())
        {
            if (bundle == null) continue;
            store.Bundles.Add(new WaveBundle
            {
                Id = bundle.id,
                Waves = bundle.waves.Enumerate().Where(w => w != null).Select(ExportWave).ToList(),
                EndlessWaves = bundle.endlessWaves.Enumerate().Where(w => w != null).Select(ExportWave).ToList()
            });
        }
        return store;
    }

    /// <summary>
    /// A wave with no element data exports with empty round and summoner lists rather than null.
    /// The game mode is not stored on the wave and comes only from which list the wave sits in.
    /// </summary>
    private static Wave ExportWave(WaveSo wave) => new Wave
    {
        Id = wave.id,
        StartTime = wave.startTime,
        StartIndex = wave.startIndex,
        Rounds = wave.waveElements?.roundElements.Enumerate().Where(r => r != null).Select(ExportRound).ToList() ?? new(),
        Summoners = wave.waveElements?.summonerElements.Enumerate().Where(s => s != null).Select(ExportSummoner).ToList() ?? new()
    };

    private static RoundElement ExportRound(RoundElementData data) => new RoundElement
    {
        Tem = data.temEnum.ToString(),
        Units = data.units,
        Delay = data.delay,
        Powerful = data.powerful,
        Active = data.active,
        Repetitions = data.repetitions,
        TimeRate = data.timeRate,
        IsExtra = data.isExtra
    };

    private static SummonerElement ExportSummoner(SummonerElementData data) => new SummonerElement
    {
        Tem = data.temEnum.ToString(),
        Units = data.units,
        Delay = data.delay,
        Powerful = data.powerful,
        Active = data.active,
        Form = data.summonForm.ToString(),
        Radius = data.radius,
        Angle = data.angle,
        Distance = data.distance,
        Duration = data.duration,
        SpeedMultiplier = data.speedMultiplier
    };
}
