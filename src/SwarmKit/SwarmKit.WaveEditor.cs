/*
 * Holds the release version as a compile-time constant in BuildStamp.Version.
 * Also holds the mod that MelonLoader starts: its options, and the wave overrides, the banner and
 * the picker joined to the game's frames and scenes.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using UnityEngine;
using SwarmKit.Data.Services;
using SwarmKit.Services;
using SwarmKit.WaveEditor.Models;
using SwarmKit.WaveEditor.Patches.Balance;
using SwarmKit.WaveEditor.Services;

[assembly: MelonInfo(typeof(SwarmKit.WaveEditorMod), "SwarmKit.WaveEditor", SwarmKit.BuildStamp.Version, "SwarmKit")]
[assembly: MelonGame]
[assembly: InternalsVisibleTo("SwarmKit.WaveEditor.Tests")]

namespace SwarmKit;

/// <summary>Which release this DLL was built from.</summary>
internal static class BuildStamp
{
    public const string Version = "1.0.0";
}

/// <summary>
/// The wave editor mod. The overrides are read once the game has loaded its stages, and again on
/// each menu scene; the banner and the picker follow the stage selector every frame.
/// </summary>
public sealed class WaveEditorMod : MelonMod
{
    [ModOptionGroup("Waves")]
    internal MelonPreferences_Entry<bool> EnableOverrides = null!;

    [ModOptionGroup("Banner")]
    internal MelonPreferences_Entry<bool> ShowBanner = null!;

    [ModOptionGroup("Export")]
    internal MelonPreferences_Entry<bool> ExportOnStart = null!;

    [ModOptionGroup("Co-op")]
    internal MelonPreferences_Entry<float> CoopExtraEnemies = null!;

    /// <summary>Hidden: fills the picker with simulated files, to see it full.</summary>
    internal MelonPreferences_Entry<bool> SimulatePicker = null!;

    private OverrideBanner _banner = null!;
    private OverridePicker _picker = null!;

    /// <summary>Set at the start and on each menu scene; the reload waits for the game's stages.</summary>
    private bool _reloadPending = true;
    private bool _exported;

    public override void OnInitializeMelon()
    {
        var category = MelonPreferences.CreateCategory("SwarmKit_WaveEditor", "Wave editor");
        EnableOverrides = category.CreateEntry("EnableOverrides", true, "Modified waves",
            "Apply the modified waves (files in UserData\\SwarmKit\\Waves). Off: the game's original waves. Taken into account at the next run; in co-op, only the host's setting counts.");
        ShowBanner = category.CreateEntry("ShowBanner", true, "Show the banner", "Show the warning banner on the stage selector.");
        ExportOnStart = category.CreateEntry("ExportOnStart", false, "Export on start",
            "Export the original waves of every stage at start (to Documents\\TemtemSwarm Modding).");
        CoopExtraEnemies = category.CreateEntry("CoopExtraEnemies", 0f, "Extra enemies in co-op",
            "Co-op (host): share of extra enemies per player past the first, in ordinary salvos (0.5 = x1.5 with two players; 0 = no change).");
        SimulatePicker = category.CreateEntry("SimulatePicker", false, is_hidden: true);
        WaveEditorTexts.Register(category);

        CoopScale.ExtraEnemies = CoopExtraEnemies.Value;
        CoopExtraEnemies.OnEntryValueChanged += (_, value) => CoopScale.ExtraEnemies = value;
        WaveOverrideService.WriteTemplateIfEmpty();
        _banner = new OverrideBanner();
        _picker = new OverridePicker(Reload, () => SimulatePicker.Value);
        InputBlocker.Picker = _picker;
        SwarmKitLog.Info($"Wave editor {BuildStamp.Version} started.");
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        _banner.Invalidate(sceneName);
        WaveBoost.Reset();
        _reloadPending |= sceneName.Contains("Menu", StringComparison.OrdinalIgnoreCase);
    }

    public override void OnUpdate()
    {
        if (_reloadPending && GameDb.AllStages is { Count: > 0 } stages)
        {
            _reloadPending = false;
            SwarmKitLog.Info($"{stages.Count} stage(s) loaded: {string.Join(", ", stages.Select(s => s.stageName))}.");
            // Before the overrides apply, the stages still run their original waves.
            if (ExportOnStart.Value && !_exported)
            {
                _exported = true;
                WaveOverrideService.ExportAll();
            }

            Reload();
        }

        _banner.Refresh();
        _picker.Tick(_banner.VisibleStage);
    }

    public override void OnGUI()
    {
        if (ShowBanner.Value)
        {
            _banner.Draw();
        }
    }

    /// <summary>Reads the override files again, under the EnableOverrides option as it is now.</summary>
    private void Reload()
    {
        WaveOverrideService.Enabled = EnableOverrides.Value;
        WaveOverrideService.LoadAndApply();
    }
}
