/*
 * Keeps every stage's wave bundle list either on the game's own bundles or on a merge of them with
 * bundles read from JSON override files. LoadAndApply drives one reload: it empties the shared
 * state, puts every stage back on its retained originals, then reads and validates all files into
 * the catalog. It groups the enabled entries by stage, and ApplyStage builds and installs one
 * merged list per stage. Originals are captured the first time a stage is overridden and pinned in
 * memory, so Restore can reinstate them later. Incidents collect in one list that is logged after
 * each reload.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Managers.Wave_Spawning;
using Il2CppInterop.Runtime;
using MelonLoader;
using SwarmKit.Data.Services;
using SwarmKit.Services;
using SwarmKit.Waves.Models;
using SwarmKit.Waves.Services;
using SwarmKit.WaveEditor.Models;
using UnityEngine;

namespace SwarmKit.WaveEditor.Services;

/// <summary>
/// Service central des vagues : charge les surcharges au démarrage,
/// restaure les vagues d'origine quand on les retire, expose l'état
/// courant aux panneaux et aux autres mods.
/// </summary>
public static class WaveOverrideService
{
    /// <summary>
    /// Resolved once, at type initialization, against the process's current directory.
    /// </summary>
    public static string OverrideDirectory { get; } = Path.Combine(Environment.CurrentDirectory, "UserData", "SwarmKit", "Waves");

    /// <summary>
    /// Read only by LoadAndApply, so a change takes effect on the next reload; when false, every
    /// stage is restored and no file is read.
    /// </summary>
    public static bool Enabled { get; set; } = true;

    /// <summary>Surcharges actuellement appliquées, par stage.</summary>
    private static readonly Dictionary<string, OverrideState> Applied = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Incidents détectés au démarrage, affichés une fois en jeu.</summary>
    private static readonly List<string> Problems = new();

    /// <summary>Tous les bundles lus, activés ou non.</summary>
    private static readonly List<OverrideBundle> AllBundles = new();

    /// <summary>
    /// Live view of the same dictionary, emptied and refilled by each LoadAndApply, so a reference
    /// held across a reload sees the new content; compare Generation to notice the reload.
    /// </summary>
    public static IReadOnlyDictionary<string, OverrideState> AppliedOverrides => Applied;

    /// <summary>Incrémenté à chaque rechargement.</summary>
    public static int Generation { get; private set; }

    /// <summary>
    /// Same list as Problems: emptied at the start of every reload and filled by reading, merging
    /// and plugin reports.
    /// </summary>
    public static IReadOnlyList<string> LastProblems => Problems;

    /// <summary>Tous les bundles trouvés, activés ou non.</summary>
    public static IReadOnlyList<OverrideBundle> Catalog => AllBundles;

    /// <summary>Hook for plugins applying a stage right after Apply. The callback can append problems (shown once in-game). Arguments: the stage, its state and the problem list.</summary>
    public static event Action<StageSo, OverrideState, List<string>>? StageApplied;
    /// <summary>
    /// Lookup is by stage name, ignoring case, so it tracks what Applied holds after the last
    /// reload, not what the stage currently carries.
    /// </summary>
    public static bool IsOverridden(StageSo? stage)
        => stage is not null && Applied.ContainsKey(stage.stageName.ToString());

    /// <summary>Surcharge active d'un stage, ou null si ses vagues sont d'origine.</summary>
    public static OverrideState? StateOf(StageSo? stage)
        => stage is not null && Applied.TryGetValue(stage.stageName.ToString(), out var state) ? state : null;

    // ———————————————————————————————————————————————————— vagues d'origine

    /// <summary>
    /// Empêche Unity de décharger un asset quand plus rien du jeu ne le
    /// référence.
    /// </summary>
    private static void KeepLoaded(UnityEngine.Object? asset)
    {
        // Null assets, for example empty slots in a wave list, are skipped without error.
        if (asset is not null)
        {
            // The flag is OR-ed in, so any hide flags already set on the asset are kept.
            asset.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }
    }

    /// <summary>
    /// Vagues d'origine de chaque stage, en mémoire — jamais sur disque.
    /// </summary>
    private static readonly Dictionary<string, Il2CppSystem.Collections.Generic.List<WaveBundleSo>> Originals = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Vagues d'origine d'un stage. À la première demande, elles sont
    /// retenues avec les bundles et les vagues qu'elles référencent, pour
    /// que la restauration les retrouve intactes.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<WaveBundleSo> Snapshot(StageSo stage)
    {
        var name = stage.stageName.ToString();
        // The first snapshot wins: later calls return it even though the stage then holds a merged
        // list, which is why ApplyStage takes it before its first swap.
        if (Originals.TryGetValue(name, out var retained))
        {
            return retained;
        }

        // Retains the list the stage holds at this moment, keyed by name ignoring case; a failure
        // after this line still leaves it in Originals.
        retained = Originals[name] = stage.waveBundles;
        // Null bundles are skipped; each bundle's normal and endless waves are pinned as well,
        // since a restored bundle is only usable with its waves.
        foreach (var bundle in retained.Enumerate().Where(static b => b is not null))
        {
            KeepLoaded(bundle);
            foreach (var wave in bundle.waves.Enumerate())
            {
                KeepLoaded(wave);
            }

            foreach (var wave in bundle.endlessWaves.Enumerate())
            {
                KeepLoaded(wave);
            }
        }

        SwarmKitLog.Info($"Original waves kept for {name}: {retained.Count} bundle(s).");
        return retained;
    }

    /// <summary>
    /// Remet chaque stage sur ses vagues d'origine, s'il en a de retenues et
    /// qu'il n'y est pas déjà. Sans ça, retirer une surcharge n'aurait aucun
    /// effet tant que le processus tourne.
    /// </summary>
    private static void Restore(IReadOnlyList<StageSo> stages)
    {
        foreach (var stage in stages)
        {
            // Stages that were never overridden in this process have no snapshot and keep whatever
            // they hold.
            if (!Originals.TryGetValue(stage.stageName.ToString(), out var original))
            {
                continue;
            }

            // Comparing native pointers detects that the retained list is already installed, so
            // caches are not reset needlessly; a null waveBundles gives null, which never matches,
            // so the originals go back.
            if (stage.waveBundles?.Pointer == original.Pointer)
            {
                continue;
            }

            stage.waveBundles = original;
            // Both resets follow every assignment of waveBundles, here and in ApplyStage, and run
            // in the same order.
            stage.ResetCachedBundle();
            stage.ResetDynamicSelections();
            SwarmKitLog.Info($"Original waves restored for {stage.stageName}: {original.Count} bundle(s).");
        }
    }

    // ———————————————————————————————————————————————————————————— chargement

    /// <summary>Lit toutes les surcharges du dossier et les pose sur les stages. Retourne le nombre de stages surchargés.</summary>
    public static int LoadAndApply()
    {
        // Generation rises on every call, even when overrides end up disabled or absent; the three
        // collections are emptied, so the public views reflect this reload only.
        Generation++;
        Applied.Clear();
        Problems.Clear();
        AllBundles.Clear();

        ElementEffects.Reset();
        WaveBridge.ResetIds();
        // Every stage returns to its originals before any file is read, so an override deleted
        // from disk or disabled stops applying on this very reload.
        Restore(GameDb.AllStages);

        if (!Enabled)
        {
            SwarmKitLog.Info("Wave overrides disabled (option): original waves.");
            return 0;
        }

        // The folder is created, so players find where to drop files, and Discover gets an
        // existing path.
        Directory.CreateDirectory(OverrideDirectory);
        var files = WaveFile.Discover(OverrideDirectory).ToList();
        if (files.Count == 0)
        {
            SwarmKitLog.Info($"No wave override in {OverrideDirectory}.");
            return 0;
        }

        var stages = GameDb.AllStages;
        // Without loaded stages nothing can be matched; Applied stays empty and nothing is applied
        // until LoadAndApply runs again once stages exist.
        if (stages.Count == 0)
        {
            Problems.Add("No stage loaded: application postponed.");
            return 0;
        }

        // Tous les fichiers sont lus avant de toucher quoi que ce soit : un
        // même stage peut recevoir plusieurs fichiers, et chaque stage
        // s'applique une seule fois avec l'ensemble des entrées.
        foreach (var file in files)
        {
            ReadFile(file, stages);
        }

        // Disabled entries stay in the catalog but are left out here; a stage whose entries are
        // all disabled gets no group and keeps the originals restored above. Example: a.json with
        // Cipanku bundles 0 and 1 and b.json with "cipanku" bundle 2 form one group of three.
        foreach (var group in AllBundles.Where(static b => b.Enabled).GroupBy(b => b.Stage, StringComparer.OrdinalIgnoreCase))
        {
            // First cannot miss: ReadFile only records stage names taken from this same list.
            var stage = stages.First(s => string.Equals(s.stageName.ToString(), group.Key, StringComparison.OrdinalIgnoreCase));
            ApplyStage(stage, group.ToList());
        }

        SwarmKitLog.Info($"Waves overridden on {Applied.Count} stage(s), {files.Count} file(s) read, {AllBundles.Count(b => !b.Enabled)} bundle(s) disabled, {Problems.Count} incident(s).");
        foreach (var problem in Problems)
        {
            SwarmKitLog.Warn($"  {problem}");
        }

        // Counts only stages that applied; a stage whose ApplyStage failed has been removed from
        // Applied.
        return Applied.Count;
    }

    /// <summary>Validation complète puis lecture d'un fichier. Un fichier invalide est ignoré en entier : jamais de comportement à moitié appliqué.</summary>
    private static void ReadFile(string path, IReadOnlyList<StageSo> stages)
    {
        var file = Path.GetFileName(path);

        // A null result means the file could not be read, and issue says why; a non-null result
        // may still carry an issue, which is recorded but does not stop reading.
        var parsed = WaveFile.Load(path, out var issue);
        if (parsed is null)
        {
            Problems.Add($"{file}: {issue}");
            return;
        }

        if (issue is not null)
        {
            Problems.Add($"{file}: {issue}");
        }

        // Structural warnings are always recorded; errors are recorded only when they invalidate
        // the file, which then adds no entry at all.
        var validation = WaveFile.ValidateStructure(parsed);
        foreach (var warning in validation.Warnings)
        {
            Problems.Add($"{file}: {warning}");
        }

        if (!validation.IsValid)
        {
            foreach (var error in validation.Errors)
            {
                Problems.Add($"{file}: {error}");
            }

            Problems.Add($"{file}: skipped, the file has errors.");
            return;
        }

        // Each stage section is matched by name, ignoring case; an unknown name skips only that
        // section, and the file's other stages are still read.
        foreach (var (stageName, waves) in parsed.Stages)
        {
            var stage = stages.FirstOrDefault(s => string.Equals(s.stageName.ToString(), stageName, StringComparison.OrdinalIgnoreCase));
            if (stage is null)
            {
                Problems.Add($"{file}: unknown stage '{stageName}' — possible values: {string.Join(", ", stages.Select(s => s.stageName.ToString()))}");
                continue;
            }

            // Each bundle becomes its own catalog entry, so the options screen can disable one
            // bundle without disabling its file.
            foreach (var b in waves.Bundles)
            {
                var entry = new OverrideBundle
                {
                    Source = file,
                    Stage = stage.stageName.ToString(),
                    Data = waves,
                    Bundle = b,
                };
                // Disabled matches either the bare file name or the entry's key, ignoring case; it
                // is consulted only here, so edits to it apply at the next LoadAndApply.
                entry.Enabled = !Disabled.Contains(file) && !Disabled.Contains(entry.Key);
                AllBundles.Add(entry);
            }
        }
    }

    /// <summary>Matérialise et installe la surcharge d'un stage. Une exception ici ne coupe pas le démarrage : le stage reste sur ses vagues d'origine.</summary>
    private static void ApplyStage(StageSo stage, List<OverrideBundle> entries)
    {
        var stageName = stage.stageName.ToString();
        try
        {
            // Taken before the stage's list is replaced; on later reloads it returns the list from
            // the very first snapshot, never a previously merged one.
            var original = Snapshot(stage);
            // A single entry from a replacing file is enough to drop every original bundle of the
            // stage, even if its other files are meant to extend.
            var replace = entries.Any(e => e.Data.Replace);
            var merged = MergeBundles(stageName, original, entries, replace, out var written);
            stage.waveBundles = merged;
            stage.ResetCachedBundle();
            stage.ResetDynamicSelections();

            // Only entries whose bundle actually built are kept; the state is stored before
            // NotifyApplied, so a subscriber calling StateOf already sees it.
            var state = Applied[stageName] = new OverrideState
            {
                Stage = stageName,
                GameStage = stage,
                Entries = entries.Where(e => e.Built is not null).ToList(),
                Waves = written,
                Replace = replace,
            };
            NotifyApplied(stage, state);
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown by the steps above, leaves the stage without
            // recorded state and back on its originals when a snapshot exists.
            SwarmKitLog.Error($"Applying waves on {stageName}", ex);
            Problems.Add($"{stageName}: application failed, original waves.");
            Applied.Remove(stageName);
            Restore(new[] { stage });
        }
    }

    /// <summary>
    /// Assemble les bundles du stage : ceux d'origine (sauf en mode replace),
    /// chacun remplacé une fois par la surcharge de même id, puis les
    /// nouveaux. Un id déjà pris reçoit le suivant libre.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<WaveBundleSo> MergeBundles(string stageName, Il2CppSystem.Collections.Generic.List<WaveBundleSo> original, List<OverrideBundle> entries, bool replace, out int written)
    {
        // A new list each time: the retained originals are never modified, so Restore always finds
        // them as captured.
        var merged = new Il2CppSystem.Collections.Generic.List<WaveBundleSo>();
        // Ids of original bundles that an override may still replace, each at most once.
        var replaceable = new HashSet<int>();
        // In replace mode the merge starts empty and nothing is replaceable, so every built bundle
        // is appended.
        if (!replace)
        {
            foreach (var bundle in original.Enumerate().Where(static b => b is not null))
            {
                merged.Add(bundle);
                replaceable.Add(bundle.id);
            }
        }

        written = 0;
        foreach (var entry in entries)
        {
            // Build warnings are recorded with source file and stage; written accumulates across
            // all entries through the ref; a bundle that fails to build is skipped and leaves
            // Built unset.
            var built = WaveBridge.BuildBundle(entry.Bundle, w => Problems.Add($"{entry.Source} / {stageName}: {w}"), ref written);
            if (built is null)
            {
                continue;
            }

            entry.Built = built;
            // Ids are recomputed for each entry because merged grows and changes as entries are
            // added.
            var ids = merged.Enumerate().Select(static b => b.id).ToList();
            var index = ids.IndexOf(built.id);
            // Example: originals have ids 0, 1, 2. An entry with id 1 replaces position 1 and uses
            // up id 1; a second entry with id 1 is renumbered to 3 and appended; an entry with id
            // 5 is appended unchanged.
            if (index >= 0 && replaceable.Remove(built.id))
            {
                merged[index] = built;
            }
            else
            {
                if (index >= 0)
                {
                    // The list of ids is non-empty here because the id was found, so Max is
                    // defined.
                    built.id = ids.Max() + 1;
                    Problems.Add($"{entry.Source} / {stageName}: bundle {entry.Bundle.Id} already taken by another file, played under id {built.id}.");
                }

                merged.Add(built);
            }
        }

        return merged;
    }


    /// <summary>Notifie les plugins qu'un stage a été surchargé.</summary>
    private static void NotifyApplied(StageSo stage, OverrideState state)
    {
        // One list is shared by all subscribers and turned into problems after the last one has
        // run.
        var reported = new List<string>();
        // Calling each delegate separately means a throwing subscriber is logged and the remaining
        // ones still run.
        foreach (var subscriber in StageApplied?.GetInvocationList() ?? Array.Empty<Delegate>())
        {
            try
            {
                ((Action<StageSo, OverrideState, List<string>>)subscriber)(stage, state, reported);
            }
            catch (Exception ex)
            {
                SwarmKitLog.Error($"Plug-in on {state.Stage} ({subscriber.Method.DeclaringType?.Name})", ex);
            }
        }

        foreach (var report in reported)
        {
            // Reports are prefixed with the state's Source and shown like the reload's other
            // incidents.
            Problems.Add($"{state.Source}: {report}");
        }
    }
    /// <summary>Exporte les vagues de chaque stage dans un dossier, au format des surcharges.</summary>
    public static string? ExportAll()
    {
        try
        {
            // Export needs loaded stages; without them nothing is written and null is returned.
            var stages = GameDb.AllStages;
            if (stages.Count == 0)
            {
                SwarmKitLog.Warn("No stage loaded: cannot export.");
                return null;
            }

            // A new output folder receives one file per stage, named after the stage, holding only
            // that stage.
            var dir = Exporter.CreateOutputDirectory("Waves");
            foreach (var stage in stages)
            {
                var name = stage.stageName.ToString();
                WaveFile.Save(new WaveOverrideFile
                {
                    GameVersion = Application.version,
                    Description = $"Original waves of {name}, exported by SwarmKit.",
                    Stages = { [name] = WaveBridge.Export(stage) },
                }, Path.Combine(dir, $"{name}.waves.json"));
            }

            SwarmKitLog.Info($"{stages.Count} stages exported to {dir}");
            return dir;
        }
        catch (Exception ex)
        {
            // On failure files already written stay in the folder, and callers get null just as
            // when no stage is loaded.
            SwarmKitLog.Error("Exporting waves", ex);
            return null;
        }
    }

    // ————————————————————————————————————————————————————————— option

    /// <summary>Fichiers ou bundles désactivés sur l'écran d'options (par nom de fichier ou par clé de bundle).</summary>
    public static HashSet<string> Disabled { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Écrit un gabarit dans le dossier s'il est vide, pour montrer le format.
    /// L'extension n'est pas <c>.json</c> exprès : un gabarit ne doit jamais
    /// se charger par erreur. Renommez-le sans le <c>.txt</c> final pour
    /// l'activer — le mod refuse les fichiers en erreur, jamais de
    /// comportement à moitié appliqué.
    /// </summary>
    public static void WriteTemplateIfEmpty()
    {
        try
        {
            Directory.CreateDirectory(OverrideDirectory);
            // Any discoverable override file means the folder is in use, so no template is added.
            if (WaveFile.Discover(OverrideDirectory).Any())
            {
                return;
            }

            var path = Path.Combine(OverrideDirectory, "_exemple.waves.json.txt");
            // An existing template is never overwritten, so edits made to it are kept.
            if (File.Exists(path))
            {
                return;
            }

            File.WriteAllText(path, Template);
            SwarmKitLog.Info($"Template written: {path}");
        }
        catch (Exception ex)
        {
            // Failure is logged at debug level only and never raised, since the template is
            // optional.
            SwarmKitLog.Debug($"Writing the template: {ex.Message}");
        }
    }

    /// <summary>Modèle embarqué.</summary>
    private const string Template = """
        // Gabarit de surcharge de vagues SwarmKit.
        // Renommez ce fichier en « monmod.waves.json » pour l'activer.
        //
        // Validez-le avant de lancer le jeu :
        //   dotnet run --project tools/SwarmKit.WaveForge -- validate <fichier>
        {
          "formatVersion": 1,
          "description": "Exemple : une vague unique de Mimit sur Cipanku.",
          "stages": {
            "Cipanku": {
              // true  = remplace tous les bundles du stage
              // false = ne remplace que les bundles cités ici
              "replace": true,
              "bundles": [
                {
                  "id": 0,
                  "waves": [
                    {
                      "id": 1,
                      "startTime": 0,
                      "startIndex": 0,
                      "rounds": [
                        {
                          "tem": "Mimit",
                          "units": 12,
                          "delay": 0.5,
                          "repetitions": 3,
                          "timeRate": 1.5,
                          "powerful": false
                        }
                      ],
                      "summoners": [
                        {
                          "tem": "Ganki",
                          "units": 6,
                          "delay": 4,
                          "form": "Circle",
                          "radius": 9,
                          "distance": 1.5,
                          "duration": 3,
                          "speedMultiplier": 1
                        }
                      ]
                    }
                  ]
                }
              ]
            }
          }
        }
        """;
}
