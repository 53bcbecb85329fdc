/*
 * The game the tests play in, as the example hosts it: one game folder for the test run, made the
 * current directory before the mod loads, in English; the mod loaded once, the stand-in content loaded and the
 * stage selector open. Each test starts from an empty waves folder, default options and a menu
 * scene, with the console captured in Log.
 */
using System.Globalization;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Services;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.UI.Menus.StageSelector.Scripts;
using SwarmKit.Data.Services;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwarmKit.WaveEditor.Tests;

public abstract class GameTest
{
    protected static readonly string Folder = Path.Combine(Path.GetTempPath(), $"swarmkit-tests-{Guid.NewGuid():N}");
    protected static readonly StringWriter StartLog = new();
    protected static readonly WaveEditorMod Mod;
    protected static readonly StageSelectorMenu Menu;

    static GameTest()
    {
        Console.SetOut(StartLog);
        Environment.SetEnvironmentVariable("HOME", Folder);
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Mod = (WaveEditorMod)Host.Start(Folder);
        GameContent.Load();
        Menu = StageSelectorMenu.Open();
    }

    protected readonly StringWriter Log = new();

    protected GameTest()
    {
        foreach (var file in Directory.GetFiles(WaveOverrideService.OverrideDirectory, "*.json")) File.Delete(file);
        WaveOverrideService.Disabled.Clear();
        (Mod.EnableOverrides.Value, Mod.ShowBanner.Value, Mod.ExportOnStart.Value, Mod.SimulatePicker.Value, Mod.CoopExtraEnemies.Value) = (true, true, false, false, 0);
        CollectibleDropper.Dropped.Clear();
        Menu.carouselWidget!.Select(0);
        Console.SetOut(Log);
        Reload();
    }

    protected static StageSo Cipanku => Stage("Cipanku");

    protected static StageSo Stage(string name) => GameDb.AllStages.First(s => s.stageName == name);

    /// <summary>Writes a wave file of these stage sections into the waves folder.</summary>
    protected static void Write(string file, params string[] sections)
        => File.WriteAllText(Path.Combine(WaveOverrideService.OverrideDirectory, file), $$"""{ "stages": { {{string.Join(", ", sections)}} } }""");

    /// <summary>A stage section; extra goes before its bundles.</summary>
    protected static string Section(string stage, string bundles, bool replace = true, string extra = "")
        => $$""" "{{stage}}": { "replace": {{(replace ? "true" : "false")}}, {{extra}} "bundles": [ {{bundles}} ] }""";

    /// <summary>A bundle of one wave of one round.</summary>
    protected static string Bundle(int id, string round = """{ "tem": "Mimit", "units": 2, "repetitions": 1 }""", int wave = 1)
        => $$"""{ "id": {{id}}, "waves": [ { "id": {{wave}}, "startTime": 0, "rounds": [ {{round}} ] } ] }""";

    /// <summary>A menu scene and the frames after it: the overrides are read again.</summary>
    protected static void Reload(int frames = 10)
    {
        Mod.OnSceneWasLoaded(1, "MainMenu");
        Host.Frames(Mod, frames);
    }

    protected static int[] BundleIds(StageSo stage) => stage.waveBundles.Enumerate().Select(b => b.id).ToArray();
}
