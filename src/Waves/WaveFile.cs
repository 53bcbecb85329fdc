/*
 * Finds, reads, writes and checks wave override files. Reading allows comments and trailing
 * commas. ValidateStructure applies the rules that the merge and WaveBridge's element ids rest on:
 * errors make the mod skip the whole file, warnings are only reported.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SwarmKit.Waves.Models;

namespace SwarmKit.Waves.Services;

/// <summary>What ValidateStructure found.</summary>
public sealed class WaveValidation
{
    public List<string> Errors { get; } = new();

    public List<string> Warnings { get; } = new();

    public bool IsValid => Errors.Count == 0;
}

/// <summary>Wave override files on disk.</summary>
public static class WaveFile
{
    /// <summary>The newest format this mod reads in full.</summary>
    public const int FormatVersion = 1;

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
    };

    /// <summary>The folder's <c>*.json</c> files, by name; a template ending in <c>.json.txt</c> is not one.</summary>
    public static IEnumerable<string> Discover(string dir)
        => Directory.EnumerateFiles(dir, "*.json")
            .Where(path => path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            .OrderBy(path => path, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The file's content, or null with the reason in issue when it can't be read. A file of a
    /// newer format is read, with a note in issue.
    /// </summary>
    public static WaveOverrideFile? Load(string path, out string? issue)
    {
        try
        {
            var file = JsonSerializer.Deserialize<WaveOverrideFile>(File.ReadAllText(path), Options);
            issue = file is null ? "unreadable: the file holds no object."
                : file.FormatVersion > FormatVersion ? $"format version {file.FormatVersion} is newer than {FormatVersion}: what this version doesn't know is ignored."
                : null;
            return file;
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            issue = $"unreadable: {exception.Message}";
            return null;
        }
    }

    public static void Save(WaveOverrideFile file, string path) => File.WriteAllText(path, JsonSerializer.Serialize(file, Options));

    /// <summary>
    /// Errors: a bundle id twice in a stage, a wave id twice in a bundle's list or outside 0 to
    /// 999, a wave of 1000 elements or more, an element without a tem or without units. Warnings:
    /// an enemy_boost below -0.9, which plays as -0.9.
    /// </summary>
    public static WaveValidation ValidateStructure(WaveOverrideFile file)
    {
        var result = new WaveValidation();
        foreach (var (stage, waves) in file.Stages)
        {
            Unique(result, stage, "bundle", waves.Bundles.Select(b => b.Id));
            foreach (var bundle in waves.Bundles)
            {
                CheckWaves(result, $"{stage} / bundle {bundle.Id}", bundle.Waves);
                CheckWaves(result, $"{stage} / bundle {bundle.Id} (endless)", bundle.EndlessWaves);
            }
        }

        return result;
    }

    private static void CheckWaves(WaveValidation result, string where, List<Wave> waves)
    {
        Unique(result, where, "wave", waves.Select(w => w.Id));
        foreach (var wave in waves)
        {
            var at = $"{where} / wave {wave.Id}";
            if (wave.Id is < 0 or > 999)
            {
                result.Errors.Add($"{at}: wave ids go from 0 to 999.");
            }

            if (wave.Rounds.Count + wave.Summoners.Count > 999)
            {
                result.Errors.Add($"{at}: a wave holds 999 elements at most.");
            }

            if (wave.EnemyBoost < -0.9f)
            {
                result.Warnings.Add($"{at}: enemy_boost {wave.EnemyBoost} is below -0.9 and plays as -0.9.");
            }

            var elements = wave.Rounds.Select(r => ("round", r.Tem, r.Units)).Concat(wave.Summoners.Select(s => ("summoner", s.Tem, s.Units)));
            foreach (var ((kind, tem, units), index) in elements.Select((element, i) => (element, i + 1)))
            {
                if (string.IsNullOrWhiteSpace(tem))
                {
                    result.Errors.Add($"{at} / {kind} {index}: no tem named.");
                }

                if (units <= 0)
                {
                    result.Errors.Add($"{at} / {kind} {index}: units must be above 0.");
                }
            }
        }
    }

    private static void Unique(WaveValidation result, string where, string what, IEnumerable<int> ids)
    {
        foreach (var id in ids.GroupBy(id => id).Where(g => g.Count() > 1).Select(g => g.Key))
        {
            result.Errors.Add($"{where}: {what} id {id} is used more than once.");
        }
    }
}
