/*
 * Wave override files through the mod: load and merge, restore, export, the plug-in surface, the
 * validate tool, and the rules of WaveFile.
 */
using System.Reflection;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Instances.Services.Battle;
using SwarmKit.Services;
using SwarmKit.Waves.Models;
using SwarmKit.Waves.Services;
using SwarmKit.WaveEditor.Models;
using SwarmKit.WaveEditor.Services;
using Xunit;

namespace SwarmKit.WaveEditor.Tests;

/// <summary>
/// Exercises the wave override pipeline from file to game state. Most tests write JSON into the
/// override folder, call Reload, then check the stage's bundle list, the log, and what
/// WaveOverrideService exposes: problems, catalog, per-stage state and generation. Others call
/// WaveFile.Load and WaveFile.ValidateStructure directly, and one runs the WaveForge tool's entry
/// point through reflection. Write, Section, Bundle, Reload, Stage, Log and Cipanku come from the
/// GameTest base.
/// </summary>
public sealed class WaveFileTests : GameTest
{
    /// <summary>
    /// Builds a path inside the folder that Reload scans for override files.
    /// </summary>
    private static string InWaves(string file) => Path.Combine(WaveOverrideService.OverrideDirectory, file);

    [Fact]
    public void Template_RenamedToJson_ReplacesCipankuAndItsRoundSpawns()
    {
        // The template is written with a .txt suffix, and the start test shows that it does not
        // load as is. Copying it under a .json name is what makes Reload pick it up.
        File.Copy(InWaves("_exemple.waves.json.txt"), InWaves("monmod.waves.json"));
        Reload();

        Assert.Contains("Waves overridden on 1 stage(s), 1 file(s) read, 0 bundle(s) disabled, 0 incident(s).", Log.ToString());
        Assert.Equal(new[] { 0 }, BundleIds(Cipanku));
        // The played battle must spawn exactly 37 units, which shows the replacement reaches the
        // spawn pool and not only the bundle list.
        Assert.Equal(12 * 3 + 1, BattleRun.Play(Cipanku).Pool.Spawned);
    }

    [Fact]
    public void Load_ExtendsReplacesOnceRenumbersAndSkipsWhatIsWrong()
    {
        // a.json extends Cipanku with bundles 1, 5 and 7. In bundle 7, the rounds naming 'Nobody'
        // and '7' are reported and dropped, while the round naming '2' stays; the file itself
        // still loads.
        Write("a.json", Section("Cipanku", $$"""{{Bundle(1)}}, {{Bundle(5)}}, {{Bundle(7, """{ "tem": "Nobody", "units": 1 }, { "tem": "7", "units": 1 }, { "tem": "2", "units": 1 }""")}}""", replace: false));
        // a.json already holds id 1, so b.json's bundle takes the next id after the highest in use
        // (0, 1, 5, 7), which is 8.
        Write("b.json", Section("Cipanku", Bundle(1), replace: false));
        // The unknown stage is reported without skipping the file, and 'tucma' still matches the
        // Tucma stage.
        Write("c.json", Section("Atlantis", Bundle(0)), Section("tucma", Bundle(3)));
        // Units of 0 is a structure error, so all of d.json is skipped, including its bundle 9.
        Write("d.json", Section("Cipanku", Bundle(9, """{ "tem": "Mimit", "units": 0 }""")));
        Reload();

        // Id 0 is the stage's original bundle, kept because a.json and b.json use replace: false.
        Assert.Equal(new[] { 0, 1, 5, 7, 8 }, BundleIds(Cipanku));
        Assert.Equal("SwarmKit_Bundle_1", Cipanku.waveBundles[1].name);
        // Index 3 is bundle 7, where only one of its three rounds survived.
        Assert.Single(Cipanku.waveBundles[3].waves[0].waveElements!.roundElements.Enumerate());
        Assert.Equal(new[] { 3 }, BundleIds(Stage("Tucma")));
        Assert.Equal(new[]
        {
            "a.json / Cipanku: unknown Temtem: '7'",
            "a.json / Cipanku: unknown Temtem: 'Nobody'",
            "b.json / Cipanku: bundle 1 already taken by another file, played under id 8.",
            "c.json: unknown stage 'Atlantis' — possible values: Cipanku, Tucma",
            "d.json: Cipanku / bundle 9 / wave 1 / round 1: units must be above 0.",
            "d.json: skipped, the file has errors.",
        }, WaveOverrideService.LastProblems.OrderBy(p => p));
        // d.json counts as read even though it was skipped, giving four files.
        Assert.Contains("Waves overridden on 2 stage(s), 4 file(s) read", Log.ToString());
    }

    [Fact]
    public void Restore_PutsOriginalsBackWhenDisabledOrRemoved()
    {
        // Holds the original array reference so Assert.Same can prove that the same object is put
        // back, not a rebuilt copy.
        var original = Cipanku.waveBundles;
        Write("x.json", Section("Cipanku", Bundle(4)));
        Reload();
        Assert.Equal(new[] { 4 }, BundleIds(Cipanku));

        Mod.EnableOverrides.Value = false;
        Reload();
        Assert.Same(original, Cipanku.waveBundles);
        Assert.Contains("Wave overrides disabled (option): original waves.", Log.ToString());

        Mod.EnableOverrides.Value = true;
        Reload();
        Assert.Equal(new[] { 4 }, BundleIds(Cipanku));
        // Removing the last file restores the originals just as the option does.
        File.Delete(InWaves("x.json"));
        Reload();
        Assert.Same(original, Cipanku.waveBundles);
    }

    [Fact]
    public void Export_WritesEachStageOnceAndTheCopyApplies()
    {
        Mod.ExportOnStart.Value = true;
        // The second Reload checks that the export is not repeated; a repeat would show more than
        // the two expected files.
        Reload();
        Reload();

        var exported = Directory.GetFiles(Path.Combine(Folder, "Documents", "TemtemSwarm Modding"), "*.waves.json", SearchOption.AllDirectories);
        Assert.Equal(new[] { "Cipanku.waves.json", "Tucma.waves.json" }, exported.Select(Path.GetFileName).Order());
        var cipanku = WaveFile.Load(exported.First(f => f.EndsWith("Cipanku.waves.json")), out var issue);
        Assert.Null(issue);
        // The exported Cipanku holds its two original bundles, so copying it into the folder
        // yields ids 0 and 1 with Replace set.
        Assert.Equal(2, cipanku!.Stages["Cipanku"].Bundles.Count);

        File.Copy(exported.First(f => f.EndsWith("Cipanku.waves.json")), InWaves("Cipanku.waves.json"));
        Reload();
        Assert.Contains("Waves overridden on 1 stage(s)", Log.ToString());
        Assert.Equal(new[] { 0, 1 }, BundleIds(Cipanku));
        Assert.True(WaveOverrideService.StateOf(Cipanku)!.Replace);
    }

    [Fact]
    public void StageApplied_RunsEverySubscriberAndKeepsTheirReports()
    {
        var seen = new List<(string, OverrideState?)>();
        // Registered first, so the test shows that its exception is logged as a plug-in error and
        // the next subscriber still runs.
        Action<StageSo, OverrideState, List<string>> throwing = (_, _, _) => throw new InvalidOperationException("boom");
        Action<StageSo, OverrideState, List<string>> reporting = (stage, state, problems) =>
        {
            seen.Add((stage.stageName, WaveOverrideService.StateOf(stage)));
            // A subscriber's report lands in LastProblems prefixed with the file's name, as in
            // "x.json: checked".
            problems.Add("checked");
        };
        WaveOverrideService.StageApplied += throwing;
        WaveOverrideService.StageApplied += reporting;
        try
        {
            var generation = WaveOverrideService.Generation;
            Write("x.json", Section("Cipanku", $"{Bundle(0)}, {Bundle(1)}"));
            Reload();

            Assert.Equal("Cipanku", Assert.Single(seen).Item1);
            Assert.Equal(2, seen[0].Item2!.Bundles);
            Assert.Contains("x.json: checked", WaveOverrideService.LastProblems);
            Assert.Contains("[ERROR] Plug-in on Cipanku", Log.ToString());
            Assert.True(WaveOverrideService.IsOverridden(Cipanku));
            Assert.False(WaveOverrideService.IsOverridden(Stage("Tucma")));
            // Catalog keys have the form file/stage#bundle id.
            Assert.Equal(new[] { "x.json/Cipanku#0", "x.json/Cipanku#1" }, WaveOverrideService.Catalog.Select(b => b.Key));
            // One Reload that applies files raises Generation by exactly one.
            Assert.Equal(generation + 1, WaveOverrideService.Generation);
        }
        finally
        {
            // StageApplied is static, so the handlers are removed in finally to keep them out of
            // later tests.
            WaveOverrideService.StageApplied -= throwing;
            WaveOverrideService.StageApplied -= reporting;
        }
    }

    [Fact]
    public void ValidateTool_PrintsTheFindingsAndExitsByValidity()
    {
        // WaveForge is a top-level program, so its entry point takes the argument array and
        // returns the exit code as an object.
        var tool = Assembly.Load("SwarmKit.WaveForge").EntryPoint!;
        Write("bad.json", Section("Cipanku", Bundle(0, """{ "tem": "", "units": 1 }""")));
        Write("good.json", Section("Cipanku", Bundle(0)));

        Assert.Equal(1, tool.Invoke(null, new object[] { new[] { "validate", InWaves("bad.json") } }));
        Assert.Contains("error: Cipanku / bundle 0 / wave 1 / round 1: no tem named.", Log.ToString());
        Assert.Equal(0, tool.Invoke(null, new object[] { new[] { "validate", InWaves("good.json") } }));
        Assert.Contains("good.json: 1 stage(s), 0 error(s), 0 warning(s).", Log.ToString());
    }

    [Fact]
    public void Load_AllowsCommentsAndTrailingCommasAndSaysWhatItCannotRead()
    {
        // Comments and trailing commas are accepted. A formatVersion above 1 yields a note while
        // the file still loads.
        File.WriteAllText(InWaves("a.json"), """
            // a comment
            { "formatVersion": 2, "stages": { "Cipanku": { "bundles": [ { "id": 3, "waves": [ { "id": 1, "enemy_boost": 0.5, }, ], }, ], }, }, }
            """);
        // Truncated JSON makes Load return null, with an issue that starts with "unreadable: ".
        File.WriteAllText(InWaves("b.json"), "{ \"stages\": ");

        var file = WaveFile.Load(InWaves("a.json"), out var issue);
        Assert.Equal(0.5f, file!.Stages["Cipanku"].Bundles[0].Waves[0].EnemyBoost);
        Assert.StartsWith("format version 2 is newer than 1", issue);
        Assert.Null(WaveFile.Load(InWaves("b.json"), out issue));
        Assert.StartsWith("unreadable: ", issue);
    }

    [Fact]
    public void ValidateStructure_AppliesTheRulesThatIdsAndMergeRestOn()
    {
        // Holds 1000 rounds, one over the 999-element limit per wave.
        var crowded = new Wave { Id = 2, Rounds = Enumerable.Range(0, 1000).Select(_ => new RoundElement { Tem = "Mimit", Units = 1 }).ToList() };
        var waves = new List<Wave>
        {
            new() { Id = 1000, EnemyBoost = -1.5f, Rounds = { new RoundElement { Units = 1 } }, Summoners = { new SummonerElement { Tem = "Ganki" } } },
            new() { Id = 1 }, new() { Id = 1 }, crowded,
        };
        // Two bundles share id 0. Wave id 1 repeats inside the first bundle.
        var file = new WaveOverrideFile { Stages = { ["Cipanku"] = new StageWaves { Bundles = { new() { Id = 0, Waves = waves }, new() { Id = 0 } } } } };

        var result = WaveFile.ValidateStructure(file);

        Assert.False(result.IsValid);
        Assert.Equal(new[]
        {
            "Cipanku / bundle 0 / wave 1000 / round 1: no tem named.",
            "Cipanku / bundle 0 / wave 1000 / summoner 2: units must be above 0.",
            "Cipanku / bundle 0 / wave 1000: wave ids go from 0 to 999.",
            "Cipanku / bundle 0 / wave 2: a wave holds 999 elements at most.",
            "Cipanku / bundle 0: wave id 1 is used more than once.",
            "Cipanku: bundle id 0 is used more than once.",
        }, result.Errors.Order());
        Assert.Equal("Cipanku / bundle 0 / wave 1000: enemy_boost -1.5 is below -0.9 and plays as -0.9.", Assert.Single(result.Warnings));
        // A bundle and wave that leave their ids at the default (0), with one complete round, pass
        // validation.
        Assert.True(WaveFile.ValidateStructure(new WaveOverrideFile { Stages = { ["Cipanku"] = new StageWaves { Bundles = { new() { Waves = { new Wave { Rounds = { new RoundElement { Tem = "Mimit", Units = 1 } } } } } } } } }).IsValid);
    }
}
