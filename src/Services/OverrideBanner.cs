/*
 * Decides, on each refresh, whether a stage selector is on screen and which stage card is in
 * front, and paints an IMGUI sign at the top of the screen when that stage has an applied wave
 * override. Refresh has to run before Draw: it sets VisibleStage and Text, and Draw only paints
 * Text and only during Repaint events. The visible menu is cached while it stays visible.
 * Otherwise it is looked up among the menus found by a scene scan, which is throttled and skipped
 * outside menu scenes. Invalidate drops the cache on a scene change and clears the shared
 * CenteredStage. A throttled log line records each change in what the banner sees.
 */
using System;
using System.Linq;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Zenject.Systems.Stages.Systems;
using Il2CppContent.UI.Menus.StageSelector.Scripts;
using Il2CppMirror;
using SwarmKit.Data.Services;
using SwarmKit.Services;
using SwarmKit.UI.Services;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SwarmKit.WaveEditor.Services;

/// <summary>
/// Signage for the stage selector: tells the player when the stage they are looking at will
/// play a custom wave file instead of its own waves.
/// </summary>
public sealed class OverrideBanner : IDisposable
{
    /// <summary>
    /// The selector last seen visible; it is reused while its IsVisible holds, and otherwise
    /// searched for again among _menus.
    /// </summary>
    private StageSelectorMenu? _menu;
    /// <summary>
    /// Loaded lazily on the first Draw that has text; Dispose nulls them so they load again on the
    /// next Draw.
    /// </summary>
    private Texture2D? _icon, _plate;
    private GUIStyle? _style;

    // The plate's height; the icon is a little bigger.
    private const float Height = 40f;

    /// <summary>
    /// Applied through GUI.backgroundColor, so it tints the plate texture; the 0.55 alpha leaves
    /// the plate half transparent.
    /// </summary>
    private static readonly Color PlateColor = new Color(1f, 0.55f, 0.1f, 0.55f);

    /// <summary>
    /// The stage the banner last judged, whether or not it has an override.
    /// </summary>
    public string? VisibleStage { get; private set; }

    // The stage selectors found in the current scene; rescanned while none is known.
    private StageSelectorMenu[] _menus = System.Array.Empty<StageSelectorMenu>();
    /// <summary>
    /// Starts true so the first scene is scanned; Invalidate then sets it from whether the scene
    /// name contains "Menu", and FindMenus never scans while it is false.
    /// </summary>
    private bool _menuScene = true;
    /// <summary>
    /// Earliest realtimeSinceStartup at which FindMenus may scan the scene again.
    /// </summary>
    private float _nextScan;

    // The stage the carousel is centred on.
    internal static string? CenteredStage { get; set; }

    /// <summary>
    /// Draws the sign at the top of the screen, centred, with the warning icon on its left.
    /// </summary>
    public void Draw()
    {
        var text = Text;
        // IMGUI also calls OnGUI for layout and input events; drawing only on Repaint paints once
        // per frame, and a null Text means the visible stage has no override.
        if (text == null || Event.current == null || Event.current.type != EventType.Repaint)
        {
            return;
        }

        var assembly = typeof(OverrideBanner).Assembly;
        _icon ??= UiImages.LoadTexture(assembly, "warning.png");
        _plate ??= UiImages.LoadTexture(assembly, "plate.png");
        // If either texture fails to load, nothing is drawn; since ??= leaves the field null,
        // loading is tried again on the next Draw.
        if (_icon is null || _plate is null)
        {
            return;
        }

        // Built once and reused; the RectOffset border keeps the plate's edges unscaled while its
        // middle stretches around the text.
        if (_style is null)
        {
            _style = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter, fontSize = 19, fontStyle = FontStyle.Bold, wordWrap = false,
                border = new RectOffset(26, 20, 5, 5)
            };
            _style.normal.background = _plate;
            _style.normal.textColor = Color.white;
        }

        // The plate is padded around the text rather than stretched across the screen.
        var width = _style.CalcSize(new GUIContent(text)).x + 48f;
        const float iconSize = Height + 4f;
        // Icon, a 6 px gap and the plate are centred as one group: on a 1920 wide screen with a
        // 300 wide plate, left = (1920 - 44 - 6 - 300) / 2 = 785, and the plate starts at 835.
        var left = (Screen.width - iconSize - 6f - width) / 2f;
        var plateRect = new Rect(left + iconSize + 6f, 4f, width, Height);
        // GUI.backgroundColor is shared IMGUI state, so it is put back after the label and later
        // GUI drawing is not tinted.
        var wasColor = GUI.backgroundColor;
        GUI.backgroundColor = PlateColor;
        GUI.Label(plateRect, text, _style);
        GUI.backgroundColor = wasColor;
        // The icon stands left of the plate, centred on it vertically.
        GUI.DrawTexture(new Rect(left, plateRect.center.y - iconSize / 2f, iconSize, iconSize), _icon);
    }

    /// <summary>
    /// The banner's words, set in <see cref="Refresh"/>. Null while there is no sign.
    /// </summary>
    public string? Text { get; private set; }

    /// <summary>
    /// Works out afresh what the banner says.
    /// </summary>
    public void Refresh()
    {
        Text = ComputeText();
        Diagnose(Text != null);
    }

    // Why the overlay believes what it believes: one log line on each change, at most twice a
    // second. `centered` is the cached centred card, `current` what the game says is selected,
    // `overrides` what the files applied.
    private string? _lastDiagnosis;
    private float _nextDiagnosis;

    private void Diagnose(bool visible)
    {
        // Throttled to one check every half second; the timestamp advances even when the line
        // turns out unchanged.
        if (Time.realtimeSinceStartup < _nextDiagnosis)
        {
            return;
        }
        _nextDiagnosis = Time.realtimeSinceStartup + 0.5f;
        // Everything read here comes from live game objects; any failure is logged only at debug
        // level and never reaches Refresh.
        try
        {
            var line = "Banner: " + $"visible={visible} selector={IsSelectorVisible()} " +
                        $"carousel={LiveStage() ?? "—"} centered={CenteredStage ?? "—"} " +
                        $"current={SwarmKit.Services.Game.Stages?.CurrentStage?.stageName.ToString() ?? "—"} " +
                        $"overrides=[{string.Join(", ", WaveOverrideService.AppliedOverrides.Keys)}] " +
                        $"screen={Screen.width}×{Screen.height}";
            // Identical lines are dropped, so the log only grows when something the banner relies
            // on changes.
            if (line == _lastDiagnosis)
            {
                return;
            }
            _lastDiagnosis = line;
            SwarmKitLog.Info(line);
        }
        catch (Exception exception)
        {
            SwarmKitLog.Debug($"Banner diagnostics: {exception.Message}");
        }
    }

    private string? ComputeText()
    {
        // Reset first so that every early return leaves VisibleStage null; it is set only once a
        // stage has been resolved.
        VisibleStage = null;
        if (!IsSelectorVisible())
        {
            return null;
        }

        // Which card is in front: the carousel's own index first, then the cached centred
        // stage, and last the game's current stage.
        var stage = LiveStage() ?? CenteredStage;
        if (stage == null)
        {
            var current = SwarmKit.Services.Game.Stages?.CurrentStage;
            if (current == null)
            {
                return null;
            }

            stage = current.stageName.ToString();
        }

        VisibleStage = stage;
        // A stage without an entry in AppliedOverrides still becomes VisibleStage but gets no
        // sign.
        if (!WaveOverrideService.AppliedOverrides.ContainsKey(stage))
        {
            return null;
        }

        return WaveEditorTexts.Banner();
    }

    /// <summary>
    /// The stage at the carousel's selected index, or null when it cannot be read.
    /// </summary>
    private string? LiveStage()
    {
        // Any exception while reading the carousel counts as unknown, so ComputeText falls back to
        // CenteredStage and then the current stage.
        try
        {
            if (_menu is null || _menu.carouselWidget is null)
            {
                return null;
            }
            return ResolveStageAt(_menu, _menu.carouselWidget.SelectedIndex);
        }
        catch
        {
            return null;
        }
    }

    private bool IsSelectorVisible()
    {
        try
        {
            // Fast path: the cached menu is kept for as long as it reports itself visible.
            if (_menu is not null && _menu.IsVisible)
            {
                return true;
            }

            _menu = null;
            // Scans only when the cached list is empty; FindMenus also throttles, so an empty list
            // can be returned for up to a quarter second.
            if (_menus.Length == 0)
            {
                _menus = FindMenus();
            }
            foreach (var menu in _menus)
            {
                // Unity's overloaded == also catches menus whose native object has been destroyed.
                if (menu == null || !menu.IsVisible)
                {
                    continue;
                }

                _menu = menu;
                return true;
            }
            return false;
        }
        catch
        {
            // A failure clears both caches, so the next call starts from a fresh scan.
            _menu = null;
            _menus = System.Array.Empty<StageSelectorMenu>();
            return false;
        }
    }

    private StageSelectorMenu[] FindMenus()
    {
        if (!_menuScene || Time.realtimeSinceStartup < _nextScan)
        {
            return System.Array.Empty<StageSelectorMenu>();
        }

        _nextScan = Time.realtimeSinceStartup + 0.25f; // quarter a second is plenty for a banner
        // The true argument includes inactive menus, so a selector that is opened later is already
        // in the list.
        return Object.FindObjectsOfType<StageSelectorMenu>(true).ToManaged();
    }

    public void Invalidate(string sceneName)
    {
        _menu = null;
        _menus = System.Array.Empty<StageSelectorMenu>(); // found again on the next check
        _menuScene = sceneName.Contains("Menu", StringComparison.OrdinalIgnoreCase);
        CenteredStage = null; // nothing stands in front of any other menu
    }

    public void Dispose()
    {
        // Only drops references; Draw reloads textures and rebuilds the style if it is called
        // again.
        _icon = _plate = null;
        _style = null;
        _menu = null;
    }

    // The stage model at the carousel's index, named through the stage with the same ID.
    internal static string? ResolveStageAt(StageSelectorMenu menu, int index)
    {
        try
        {
            var models = menu._stageModels;
            // Out-of-range indexes, a missing model list or a model without an ID all give null
            // rather than throwing.
            if (models == null || index < 0 || index >= models.Count)
            {
                return null;
            }

            var id = models[index]?.ID;
            if (id == null)
            {
                return null;
            }

            // The name comes from the first stage in GameDb.AllStages with the same ID, or null
            // when no stage has it.
            return GameDb.AllStages.FirstOrDefault(s => s.ID == id.Value)?.stageName.ToString();
        }
        catch (Exception exception)
        {
            SwarmKitLog.Debug($"ResolveStageAt({index}): {exception.Message}");
            return null;
        }
    }
}
