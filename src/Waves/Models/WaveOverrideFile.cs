/*
 * The wave override file as it is written in JSON, camelCase: a format version, the game version
 * and a description, then by stage name the bundles to merge or to put in place, with their waves,
 * round and summoner elements, and the loot that the stage's bosses drop.
 */
using System.Text.Json.Serialization;

namespace SwarmKit.Waves.Models;

/// <summary>One wave override file.</summary>
public sealed class WaveOverrideFile
{
    public int FormatVersion { get; set; } = 1;

    public string? GameVersion { get; set; }

    public string? Description { get; set; }

    /// <summary>The sections, by stage name (matched ignoring case).</summary>
    public Dictionary<string, StageWaves> Stages { get; set; } = new();
}

/// <summary>One stage's section.</summary>
public sealed class StageWaves
{
    /// <summary>True: the bundles replace all of the stage's own; false: each replaces the one of its id, or is added.</summary>
    public bool Replace { get; set; }

    public List<WaveBundle> Bundles { get; set; } = new();

    /// <summary>Dropped where a boss of the stage dies; nothing when absent.</summary>
    public Loot? BossLoot { get; set; }
}

/// <summary>Glitches and XP orbs dropped at once.</summary>
public sealed class Loot
{
    public int Glitches { get; set; }

    public int Xp { get; set; }
}

/// <summary>A set of waves that the game draws for a run.</summary>
public sealed class WaveBundle
{
    public int Id { get; set; }

    /// <summary>Shown in the picker; a label is made up when absent.</summary>
    public string? Name { get; set; }

    public List<Wave> Waves { get; set; } = new();

    public List<Wave> EndlessWaves { get; set; } = new();
}

public sealed class Wave
{
    /// <summary>From 0 to 999: element ids are made from it.</summary>
    public int Id { get; set; }

    /// <summary>Seconds into the run.</summary>
    public int StartTime { get; set; }

    public int StartIndex { get; set; }

    /// <summary>Health and attack of ordinary enemies from this wave on, as a fraction: 0.25 is +25%; -0.9 at the least.</summary>
    [JsonPropertyName("enemy_boost")]
    public float? EnemyBoost { get; set; }

    public List<RoundElement> Rounds { get; set; } = new();

    public List<SummonerElement> Summoners { get; set; } = new();
}

/// <summary>A salvo of enemies, and what they get on top.</summary>
public sealed class RoundElement
{
    /// <summary>The tem's name or number.</summary>
    public string Tem { get; set; } = "";

    public int Units { get; set; }

    public float Delay { get; set; }

    public bool Powerful { get; set; }

    public bool Active { get; set; } = true;

    public int Repetitions { get; set; }

    public float TimeRate { get; set; }

    public bool IsExtra { get; set; }

    /// <summary>The skin the element's enemies wear; none keeps the game's.</summary>
    public string? Skin { get; set; }

    /// <summary>Added to the health and attack of the element's enemies, as a fraction.</summary>
    public float StatBoost { get; set; }

    /// <summary>Glitches each of the element's enemies drops when it dies.</summary>
    public int GlitchDrops { get; set; }

    /// <summary>XP orbs each of the element's enemies drops when it dies.</summary>
    public int XpDrops { get; set; }
}

/// <summary>Enemies summoned in a formation.</summary>
public sealed class SummonerElement
{
    public string Tem { get; set; } = "";

    public int Units { get; set; }

    public float Delay { get; set; }

    public bool Powerful { get; set; }

    public bool Active { get; set; } = true;

    /// <summary>The formation's name, such as Circle.</summary>
    public string Form { get; set; } = "";

    public float Radius { get; set; }

    public float Angle { get; set; }

    public float Distance { get; set; }

    public float Duration { get; set; }

    public float SpeedMultiplier { get; set; }
}
