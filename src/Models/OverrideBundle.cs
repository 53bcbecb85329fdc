/*
 * Wraps one wave bundle of a stage together with its source, stage, the full stage wave data and
 * the scene bundle built from it. Label falls back to a generated description when the bundle has
 * no name. WaveBoostAt builds a start-sorted list of the waves' boosts on first use and returns
 * the latest one that has started. External caches reads of Data per key. Neither cache is ever
 * cleared, so both keep their first results.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using System;
using System.Collections.Generic;
using System.Linq;
using SwarmKit.WaveEditor.Services;

namespace SwarmKit.WaveEditor.Models;

/// <summary>
/// One composed wave bundle of a stage. It holds where the bundle came from, its waves and
/// the scene bundle that was built from it.
/// </summary>
public sealed class OverrideBundle
{
    /// <summary>The waves' <c>enemy_boost</c> values by start time, built on first use.</summary>
    private IReadOnlyList<(int Start, float Boost)>? _boosts;

    /// <summary>
    /// For example, Source "mods", Stage "s1" and bundle id 3 give "mods/s1#3".
    /// </summary>
    public string Key => $"{Source}/{Stage}#{Bundle.Id}";

    /// <summary>The bundle's name, or a generated label when it has none.</summary>
    public string Label
    {
        get
        {
            var name = Bundle.Name;
            if (!string.IsNullOrEmpty(name)) return name;
            // DefaultIfEmpty makes a bundle without waves give a last start of 0 instead of
            // throwing from Max.
            var lastStart = Bundle.Waves.Select(w => w.StartTime).DefaultIfEmpty().Max();
            return WaveEditorTexts.BundleLabel(Bundle.Id, Bundle.Waves.Count, TimeSpan.FromSeconds(lastStart));
        }
    }

    public bool Enabled { get; internal set; }

    /// <summary>The scene bundle built from this one.</summary>
    internal WaveBundleSo? Built { get; set; }

    /// <summary>A value read from <see cref="Data"/> once and cached under <paramref name="key"/>.</summary>
    public T? External<T>(string key, Func<SwarmKit.Waves.Models.StageWaves, T?> read) where T : class
    {
        // A null result is cached too, so read runs only once per key even when it finds nothing.
        if (!_external.TryGetValue(key, out var value))
            _external[key] = value = read(Data);
        return value as T;
    }

    /// <summary>The last <c>enemy_boost</c> that started at or before <paramref name="seconds"/>, or 0.</summary>
    public float WaveBoostAt(float seconds)
    {
        // OrderBy is stable, so waves with the same start keep their list order and the later one
        // wins below.
        _boosts ??= Bundle.Waves
            .Where(w => w.EnemyBoost.HasValue)
            .OrderBy(w => w.StartTime)
            .Select(w => (Start: w.StartTime, Boost: w.EnemyBoost.GetValueOrDefault()))
            .ToList();

        var boost = 0f;
        foreach (var (start, value) in _boosts)
        {
            // The list is sorted, so the loop stops at the first future start; with boosts 0.1 at
            // 0s, 0.3 at 60s and -0.2 at 120s, 90 seconds gives 0.3.
            if (start > seconds) break;
            boost = value;
        }
        return boost;
    }

    public string Source { get; init; } = "";

    public string Stage { get; init; } = "";

    public SwarmKit.Waves.Models.StageWaves Data { get; init; } = new();

    public SwarmKit.Waves.Models.WaveBundle Bundle { get; init; } = new();

    /// <summary>
    /// The cache behind External, keyed by the caller's key and holding values as object until
    /// cast.
    /// </summary>
    private readonly Dictionary<string, object?> _external = new();
}
