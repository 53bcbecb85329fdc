/*
 * Plays the host for the mod, as MelonLoader and the game would: lays out a game folder (the first
 * argument, else a new temporary one), loads the mod in it, opens the stage selector and centres
 * each stage for a few frames, then plays a short solo run and a short two-player co-op run as host
 * on the stage centred last. The mod's log goes to the console; the host's own lines start with ">".
 */
using System.Reflection;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Data_Management.Services;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Instances.Services.Battle;
using Il2CppContent.UI.Menus.StageSelector.Scripts;
using MelonLoader;
using UnityEngine;

var folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), $"swarmkit-game-{Guid.NewGuid():N}"));
Console.WriteLine($"> Game folder: {folder}");
var mod = Host.Start(folder);
GameContent.Load();
var menu = StageSelectorMenu.Open();
mod.OnSceneWasLoaded(1, "MainMenu");
var stages = Resources.FindObjectsOfTypeAll<StageSo>();
for (var i = stages.Length - 1; i >= 0; i--)
{
    menu.carouselWidget!.Select(i);
    Host.Frames(mod, 20);
    var drawn = GUI.Drawn.Select(d => $"'{d.What}' at ({d.Where.x:0}, {d.Where.y:0})").DefaultIfEmpty("nothing");
    Console.WriteLine($"> Selector centred on {stages[i].stageName}: banner draws {string.Join(", ", drawn)}.");
}

var stage = stages[menu.carouselWidget!.SelectedIndex];
mod.OnSceneWasLoaded(2, "Battle");
foreach (var (run, players) in new[] { ("Solo", 1), ("Co-op (host, 2 players)", 2) })
{
    CollectibleDropper.Dropped.Clear();
    var spawner = BattleRun.Play(stage, players);
    Console.WriteLine($"> {run} run on {stage.stageName}: {spawner.Pool.Spawned} enemies spawned, " +
        $"{CollectibleDropper.Dropped.Sum(d => d.Glitches)} glitch(es) and {CollectibleDropper.Dropped.Sum(d => d.XpOrbs)} XP orb(s) dropped.");
}

/// <summary>The host's part, which the tests play too: MelonLoader's loading and the engine's frames.</summary>
public static class Host
{
    /// <summary>Lays out the game folder, makes it the current directory as MelonLoader does, and loads the mod.</summary>
    public static MelonMod Start(string folder)
    {
        Directory.CreateDirectory(Path.Combine(folder, "UserData"));
        Environment.CurrentDirectory = folder;
        var assembly = Assembly.Load("SwarmKit.WaveEditor");
        var mod = (MelonMod)Activator.CreateInstance(assembly.GetCustomAttribute<MelonInfoAttribute>()!.SystemType)!;
        mod.HarmonyInstance.PatchAll(assembly);
        mod.OnInitializeMelon();
        return mod;
    }

    /// <summary>Runs frames 1/30 s apart: the update, then the GUI's layout and repaint passes.</summary>
    public static void Frames(MelonMod mod, int count)
    {
        for (var i = 0; i < count; i++)
        {
            Time.realtimeSinceStartup += 1f / 30;
            mod.OnUpdate();
            GUI.Drawn.Clear();
            Event.current!.type = EventType.Layout;
            mod.OnGUI();
            Event.current.type = EventType.Repaint;
            mod.OnGUI();
        }
    }
}
