/*
 * Describes one stage's composed waves: its bundles, their sources, counts and whether they
 * replaced the stock bundles. Current matches the stage's live CurrentBundle to an entry through
 * the native pointer of that entry's built scene bundle. The wave boost and External lookups
 * forward to whichever entry is current, and they resolve it again on every call. When no entry is
 * current, they return 0 or null.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using System;
using System.Collections.Generic;
using System.Linq;
using SwarmKit.Services;

namespace SwarmKit.WaveEditor.Models;

/// <summary>
/// What the mod knows about one stage's waves: the composed <see cref="OverrideBundle"/>s,
/// where they came from and whether they replace the stock bundles.
/// </summary>
public sealed class OverrideState
{
    /// <summary>The stage's id.</summary>
    public string Stage { get; init; } = "";

    /// <summary>
    /// Defaults to an empty array, so Bundles is 0 and Current is null when nothing was set.
    /// </summary>
    public IReadOnlyList<OverrideBundle> Entries { get; init; } = Array.Empty<OverrideBundle>();

    /// <summary>Where it came from, the distinct sources of <see cref="Entries"/> joined for display.</summary>
    public string Source => string.Join(", ", Entries.Select(e => e.Source).Distinct());

    /// <summary>
    /// Counted from Entries, while Waves is a stored value and is not recomputed from them.
    /// </summary>
    public int Bundles => Entries.Count;

    /// <summary>Total waves across <see cref="Entries"/>.</summary>
    public int Waves { get; init; }

    /// <summary>True iff the resulting sequence replaced the stock bundles outright.</summary>
    public bool Replace { get; init; }

    /// <summary>The entry the stage's own <c>CurrentBundle</c> resolves to in <see cref="Entries"/>
    /// (identity through the Il2Cpp pointer). A single entry is always current. With more
    /// than one entry, null means the stage's current bundle matches none of them.</summary>
    public OverrideBundle? Current
    {
        get
        {
            // With zero or one entry, the stage is never consulted, so a single entry is returned
            // even when GameStage is null.
            if (Entries.Count <= 1) return Entries.Count == 1 ? Entries[0] : null;
            try
            {
                // Reading the live stage can throw; the catch below turns that into "no current
                // entry".
                var picked = GameStage?.CurrentBundle;
                // Matched by native pointer rather than by wrapper reference; entries whose Built
                // is still null never match.
                return picked == null ? null : Entries.FirstOrDefault(e => e.Built?.Pointer == picked.Pointer);
            }
            catch (Exception ex)
            {
                // Logged only at debug level, and the caller then sees no current bundle.
                SwarmKitLog.Debug($"Current bundle of {Stage}: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>The stage this state composes.</summary>
    public StageSo? GameStage { get; init; }

    /// <summary>A cached value read from the current bundle's waves, or null when there is no
    /// current bundle.</summary>
    public T? External<T>(string key, Func<SwarmKit.Waves.Models.StageWaves, T?> read) where T : class
        => Current?.External(key, read);

    /// <summary>
    /// The ordinary-enemy adjustment at <paramref name="seconds"/>, from the current composed
    /// wave bundle. Each wave's <c>enemy_boost</c> carries forward until the next one. The
    /// value is 0 when there is no current bundle or no boost has started yet.
    /// </summary>
    public float WaveBoostAt(float seconds) => Current?.WaveBoostAt(seconds) ?? 0f;
}
