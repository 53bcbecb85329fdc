/*
 * The stage selector through the mod: the banner and its choice of stage, the picker window and
 * its switches, and the carousel's input blocking.
 */
using Il2CppContent.Scripts.Zenject.Systems.Stages.Systems;
using Il2CppTMPro;
using MelonLoader;
using SwarmKit.Services;
using SwarmKit.UI.Services;
using SwarmKit.WaveEditor.Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace SwarmKit.WaveEditor.Tests;

/// <summary>
/// Drives the stage selector through Host.Frames and reads what it shows: IMGUI draws from
/// GUI.Drawn and uGUI buttons by their label text.
/// </summary>
public sealed class SelectorTests : GameTest
{
    /// <summary>
    /// Each entry is a label's text or a texture's name, in the order they were drawn.
    /// </summary>
    private static string[] Drawn() => GUI.Drawn.Select(d => d.What).ToArray();

    /// <summary>The active buttons, by the text of their label.</summary>
    private static List<(string Text, Button Button)> Buttons()
        => Object.FindObjectsOfType<Button>(false).ToManaged().Select(b => (b.GetComponentInChildren<TextMeshProUGUI>().text, b)).ToList();

    /// <summary>
    /// Invokes the first active button whose label starts with the text, then runs one frame so the
    /// mod can react; if no button matches, First throws.
    /// </summary>
    private static void Click(string text)
    {
        Buttons().First(b => b.Text.StartsWith(text)).Button.onClick.Invoke();
        Host.Frames(Mod, 1);
    }

    /// <summary>
    /// Single requires exactly one caption button; its count reads as enabled bundles over all
    /// bundles, for example 2/3 after one of three is switched off.
    /// </summary>
    private static string Caption => Buttons().Single(b => b.Text.StartsWith("Wave overrides")).Text;

    [Fact]
    public void Banner_ShowsOnTheCentredStageWhileItIsOverridden()
    {
        Write("x.json", Section("Cipanku", Bundle(0)));
        Reload();
        // The banner is expected to draw its label first and then the warning texture.
        Assert.Equal(new[] { "Modified waves", "warning.png" }, Drawn());

        Menu.carouselWidget!.Select(1);
        Host.Frames(Mod, 1);
        // With the stage at index 1 centred, which has no override, nothing is drawn.
        Assert.Empty(Drawn());

        Menu.carouselWidget.Select(0);
        Mod.ShowBanner.Value = false;
        Host.Frames(Mod, 1);
        Assert.Empty(Drawn());

        Mod.ShowBanner.Value = true;
        // Application.systemLanguage reads LANG, and finally puts English back so that later tests
        // stay in English.
        Environment.SetEnvironmentVariable("LANG", "fr_FR.UTF-8");
        try
        {
            // The mod is expected to pick up French on the reload.
            Reload();
            Assert.Equal("Vagues modifiées", Drawn()[0]);
            var category = MelonPreferences.CreateCategory("French");
            var entry = category.CreateEntry("ShowBanner", true, "Show the banner");
            WaveEditorTexts.Register(category);
            // Register is expected to give both the category and its ShowBanner entry French
            // display names.
            Assert.Equal(("Éditeur de vagues", "Afficher le bandeau"), (category.DisplayName, entry.DisplayName));
            Assert.Contains(Buttons(), b => b.Text == "Surcharges de vagues (1/1)");
        }
        finally
        {
            Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        }

        Mod.OnSceneWasLoaded(2, "Battle");
        Host.Frames(Mod, 10);
        // A battle scene is expected to draw no banner.
        Assert.Empty(Drawn());
    }

    [Fact]
    public void Banner_TakesTheCarouselElseTheCentredElseTheCurrentStage()
    {
        Write("x.json", Section("Cipanku", Bundle(0)));
        Reload();
        var carousel = Menu.carouselWidget;
        Menu.carouselWidget = null;
        try
        {
            // With no carousel, the banner is expected to follow the menu's centred index.
            Menu.OnStageCentered(1);
            Host.Frames(Mod, 1);
            Assert.Empty(Drawn());
            Menu.OnStageCentered(0);
            Host.Frames(Mod, 1);
            Assert.Contains("Modified waves", Drawn());

            StagesSystem.Instance!.CurrentStage = Stage("Tucma");
            // After the reload, the banner is expected to follow StagesSystem's current stage.
            Reload();
            Assert.Empty(Drawn());
            StagesSystem.Instance.CurrentStage = Cipanku;
            Host.Frames(Mod, 1);
            Assert.Contains("Modified waves", Drawn());
        }
        finally
        {
            Menu.carouselWidget = carousel;
        }
    }

    [Fact]
    public void Picker_SwitchesFilesAndBundlesAndReloads()
    {
        Write("one.json", Section("Cipanku", Bundle(2)));
        Write("two.json", Section("Cipanku", $"{Bundle(0)}, {Bundle(1)}"));
        Reload();
        // one.json adds bundle 2 and two.json adds bundles 0 and 1, so all three are enabled.
        Assert.Equal("Wave overrides (3/3)", Caption);

        Click("Wave overrides");
        var rows = new[] { "one.json", "two.json", "Bundle 0 — 1 wave(s), 00:00", "Bundle 1 — 1 wave(s), 00:00" };
        Assert.Equal(rows, Buttons().Where(b => b.Button.name == "Row").Select(b => b.Text));
        Object.Destroy(UiBuilder.Canvas); // the open window is built again, filled
        Host.Frames(Mod, 1);
        Assert.Equal(rows, Buttons().Where(b => b.Button.name == "Row").Select(b => b.Text));

        var generation = WaveOverrideService.Generation;
        Click("Bundle 1");
        // Switching off a bundle of a real file records a file/stage#bundle key and raises
        // Generation by one, so the stage is rebuilt with bundles 2 and 0.
        Assert.Contains("two.json/Cipanku#1", WaveOverrideService.Disabled);
        Assert.Equal(generation + 1, WaveOverrideService.Generation);
        Assert.Equal(new[] { 2, 0 }, BundleIds(Cipanku));
        Assert.Equal("Wave overrides (2/3)", Caption);

        Click("two.json");
        Assert.Equal("Wave overrides (1/3)", Caption);
        var greyed = Buttons().Where(b => b.Text.StartsWith("Bundle")).Select(b => b.Button).ToList();
        Assert.All(greyed, b => Assert.False(b.interactable));
        // The rows of a switched-off file's bundles are expected to stay visible but greyed: not
        // interactable and at 0.4 alpha.
        Assert.All(greyed, b => Assert.Equal(0.4f, b.GetComponent<CanvasGroup>().alpha));
        Assert.Equal(new[] { 2 }, BundleIds(Cipanku));

        Click("✕");
        Assert.DoesNotContain(Buttons(), b => b.Button.name == "Row");
        Menu.carouselWidget!.Select(1);
        Host.Frames(Mod, 1);
        // Once the window is closed, moving to a stage that has no override removes the caption
        // button.
        Assert.DoesNotContain(Buttons(), b => b.Text.StartsWith("Wave overrides"));
    }

    [Fact]
    public void Picker_SwitchesSimulatedFilesWithoutReloading()
    {
        Mod.SimulatePicker.Value = true;
        Write("x.json", Section("Cipanku", Bundle(0)));
        Reload();
        // With SimulatePicker on, the caption is expected to count 41 bundles.
        Assert.Equal("Wave overrides (41/41)", Caption);

        var generation = WaveOverrideService.Generation;
        Click("Wave overrides");
        Click("simulation-1.waves.json");
        Assert.Equal("Wave overrides (33/41)", Caption);
        Assert.Equal(generation, WaveOverrideService.Generation);
        // Switching off a simulated file drops 8 bundles from the count (41 to 33) with no
        // Generation change and no Disabled entry, so nothing is reloaded.
        Assert.Empty(WaveOverrideService.Disabled);
    }

    [Fact]
    public void Carousel_IgnoresSelectWhileThePointerIsOverThePicker()
    {
        Write("x.json", Section("Cipanku", Bundle(0)));
        Reload();
        try
        {
            // Pointer positions count from the lower left of the 1920 by 1080 screen, so this
            // point lies near the top right, where the caption button is expected.
            Input.mousePosition = new Vector2(1700, 1000);
            Menu.carouselWidget!.Select(1);
            // Neither the selected nor the centred index moves while the pointer is over the
            // button.
            Assert.Equal((0, 0), (Menu.carouselWidget.SelectedIndex, Menu.CenteredIndex));

            Click("Wave overrides");
            // With the window open, a lower point at y 900 is expected to fall inside it and still
            // block the select.
            Input.mousePosition = new Vector2(1700, 900);
            Menu.carouselWidget.Select(1);
            Assert.Equal(0, Menu.carouselWidget.SelectedIndex);

            Input.mousePosition = new Vector2(100, 100);
            Menu.carouselWidget.Select(1);
            // Away from the picker, the select moves both indices to 1.
            Assert.Equal((1, 1), (Menu.carouselWidget.SelectedIndex, Menu.CenteredIndex));
        }
        finally
        {
            // The pointer is reset in finally so that later tests do not start with it over the
            // picker.
            Input.mousePosition = Vector2.zero;
        }
    }
}
