/*
 * Shows a button with the count of switched-on override bundles for the visible stage and, when it
 * is clicked, a window listing them by source file with check boxes. Tick is called with the stage
 * each frame. It recomputes the bundle list and caption only when the stage, the override
 * service's Generation, the simulate flag or the local _revision changes. It refills the rows only
 * when that key differs from the one last built. A click goes through Set, which edits the
 * matching disabled set (the service's one for real files, a local one for simulated files) and
 * bumps _revision, so the next Tick rebuilds. The UI is created lazily by Ensure and destroyed by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwarmKit.Services;
using SwarmKit.UI.Services;
using SwarmKit.Waves.Models;
using SwarmKit.WaveEditor.Models;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SwarmKit.WaveEditor.Services;

/// <summary>
/// The button under the banner that opens the list of override files the current stage has,
/// each with its bundles, and a check box to switch every one on or off.
///
/// Each file gets a row of its own; a file holding two or more bundles lists them below it,
/// indented. Simulated bundles can be added so the window can be seen filled.
/// </summary>
internal sealed class OverridePicker : IDisposable
{
    private const float RowHeight = 32f;
    private const float CheckSize = 26f;
    private const float Width = 460f;
    /// <summary>
    /// Also used by Fill to budget the window's height below this offset.
    /// </summary>
    private const float Top = 112f;  // under the banner

    /// <summary>
    /// Invoked after a real file or bundle is switched, never for simulated ones.
    /// </summary>
    private readonly Action _changed;
    private readonly Func<bool> _simulate;       // whether to add the simulated bundles
    /// <summary>
    /// Its revision of -1 can never equal _revision, which starts at 0 and only counts up, so the
    /// first Tick always computes the bundles.
    /// </summary>
    private (string? stage, int generation, bool simulate, int revision) _bundlesKey = ("\0", -1, false, -1);
    private List<OverrideBundle> _bundles = new();
    private string _caption = "";
    private const string SimulatedPrefix = "simulation-";
    /// <summary>
    /// File names and bundle keys switched off among simulated bundles, compared case-insensitively
    /// like the stage cache.
    /// </summary>
    private readonly HashSet<string> _simulatedOff = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Cached per stage so that simulated bundles and their keys stay the same from one Tick to the
    /// next.
    /// </summary>
    private readonly Dictionary<string, List<OverrideBundle>> _simulated = new(StringComparer.OrdinalIgnoreCase);

    private GameObject? _root, _window;
    private RectTransform? _buttonRect, _windowRect;
    private TextMeshProUGUI? _buttonLabel, _title, _note;
    private Transform? _list;
    private Action? _tickClose; // the close button's per-frame re-anchoring while the window is open
    // The check box's sprites: empty and ticked.
    private Sprite? _checkOff, _checkOn;
    /// <summary>
    /// Flipped by the button, cleared by the close button and whenever the stage has no bundles.
    /// </summary>
    private bool _open;
    private int _revision;              // bumped on every tick change
    /// <summary>
    /// The key of the last Fill; the rows are rebuilt only when the current key differs from it.
    /// </summary>
    private (string? stage, int generation, bool simulate, int revision) _built;

    public OverridePicker(Action changed, Func<bool> simulate)
    {
        _changed = changed;
        _simulate = simulate;
    }



    /// <summary>
    /// The controls the overlay's Hide is to leave standing: the button, and the window as
    /// well while it is open.
    /// </summary>
    public RectTransform[] Covered
    {
        get
        {
            // Unity's == also treats a destroyed root as null, so a torn-down picker covers
            // nothing.
            if (_root == null || !_root.activeSelf || _buttonRect is null)
            {
                return System.Array.Empty<RectTransform>();
            }

            return _open && _windowRect is not null ? new[] { _buttonRect, _windowRect } : new[] { _buttonRect };
        }
    }

    public void Tick(string? stage)
    {
        var key = (stage, WaveOverrideService.Generation, simulate: _simulate(), _revision);
        if (key != _bundlesKey)
        {
            _bundlesKey = key;
            _bundles = Bundles(stage, key.simulate);
            // The caption shows how many bundles pass IsOn out of the total.
            _caption = WaveEditorTexts.PickerButton(_bundles.Count(IsOn), _bundles.Count);
        }
        // With no bundles the picker hides itself and closes, so it does not reopen by itself on
        // the next stage that has some.
        if (_bundles.Count == 0)
        {
            _open = false;
            if (_root != null)
            {
                _root.SetActive(false);
            }

            return;
        }

        if (!Ensure())
        {
            return;
        }

        _root!.SetActive(true);
        if (_buttonLabel!.text != _caption) // no dirty-setter churn on the resize to come
        {
            _buttonLabel.text = _caption;
        }

        if (_window!.activeSelf != _open)
        {
            _window.SetActive(_open);
        }

        // While the window is closed no rows are built; if nothing changed in the meantime,
        // reopening shows the rows built before.
        if (!_open || stage == null)
        {
            return;
        }

        // Keeps the close button in place while the window settles; no-op once stable.
        _tickClose?.Invoke();

        if (key == _built)
        {
            return;
        }

        _built = key;
        Fill(stage, _bundles, _bundles.Count(IsOn));
    }

    private List<OverrideBundle> Bundles(string? stage, bool simulate)
    {
        if (stage == null)
        {
            return new List<OverrideBundle>();
        }

        // Stage names are matched case-insensitively; real bundles come first and simulated ones
        // are appended after them.
        var all = WaveOverrideService.Catalog
            .Where(bundle => string.Equals(bundle.Stage, stage, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (simulate)
        {
            all.AddRange(Simulated(stage));
        }

        return all;
    }

    /// <summary>
    /// Lets the compiler treat these three fields as non-null after a true return.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(_root), nameof(_window), nameof(_buttonLabel))]
    private bool Ensure()
    {
        // Already built: this only reports whether the parts Tick uses are still there.
        if (_root != null)
        {
            return _window != null && _buttonLabel != null;
        }

        try
        {
            _built = default; // new, empty rows: the next open fills them whatever the key
            var assembly = typeof(OverridePicker).Assembly;
            _checkOff = UiImages.LoadSprite(assembly, "check_hover.png");
            _checkOn = UiImages.LoadSprite(assembly, "check_on.png");
            _root = UiBuilder.CreateChild(UiBuilder.Canvas.transform, "SwarmKit.WaveEditor.Overrides");
            Stretch(_root.GetComponent<RectTransform>(), 0, 0, 0, 0);

            // The button only flips _open; the window is shown or hidden on the next Tick.
            var button = UiControls.Button(_root.transform, "", () => _open = !_open, 34);
            _buttonRect = TopRight(button.GetComponent<RectTransform>(), new Vector2(280, 34), new Vector2(-24, -66));
            _buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>();

            _window = UiBuilder.CreateChild(_root.transform, "Window");
            // The height of 200 is a placeholder until Fill sizes the window to its rows.
            _windowRect = TopRight(_window.GetComponent<RectTransform>(), new Vector2(Width, 200), new Vector2(-24, -Top));
            UiSkin.Apply(UiBuilder.AddBackground(_window, Color.white), UiSkin.Window);

            _title = UiBuilder.AddLabel(_window.transform, "Title", "", GameStyle.Accent, GameStyle.FontSize + 2, TextAlignmentOptions.Center);
            _title.fontStyle = FontStyles.Bold;
            TopBand(_title.rectTransform, 16, 34, 56);

            _note = UiBuilder.AddLabel(_window.transform, "Note", "", GameStyle.TextMuted, GameStyle.FontSize - 5, TextAlignmentOptions.Center);
            TopBand(_note.rectTransform, 50, 22, 24);

            var (close, tick) = UiControls.CloseButton(_window.transform, () => _open = false);
            _tickClose = tick;
            TopRight(close.GetComponent<RectTransform>(), new Vector2(40, RowHeight), new Vector2(-14, -14));
            var closeLayout = close.GetComponent<LayoutElement>();
            if (closeLayout is not null)
            {
                closeLayout.ignoreLayout = true; // placed by TopRight above, not by the layout
            }


            var listArea = UiBuilder.CreateChild(_window.transform, "List");
            // The top inset of 84 leaves room for the title band (16 to 50) and the note band (50
            // to 72).
            Stretch(listArea.GetComponent<RectTransform>(), 20, 20, 20, 84);
            _list = UiControls.ScrollView(listArea.transform, "Scroll");

            _window.SetActive(false); // hidden until opened, without hiding the button
            return true;
        }
        catch (Exception exception)
        {
            SwarmKitLog.Error("Overrides window", exception);
            // Dispose destroys whatever was built and nulls _root, so the next Tick tries to build
            // everything again.
            Dispose();
            return false;
        }
    }

    private void Fill(string stage, List<OverrideBundle> bundles, int active)
    {
        if (_title == null || _note == null || _list == null || _windowRect == null)
        {
            return;
        }

        _title.text = WaveEditorTexts.PickerTitle(stage);
        _note.text = WaveEditorTexts.PickerNote(active);
        // The list is cleared and rebuilt in full; rows are never updated in place.
        UiControls.Clear(_list);

        var rows = 0;
        // GroupBy keeps files in the order they first appear, so real files are listed before
        // simulated ones.
        foreach (var file in bundles.GroupBy(b => b.Source))
        {
            // A file counts as off when its own name is in its disabled set; the file row switches
            // that name.
            var fileOn = !Off(file.Key).Contains(file.Key);
            // The file's own row; its bundles follow, indented, only when there are two or more.
            AddRow(_list, file.Key, fileOn, 0, enabled: true, () => Set(file.Key, file.Key, !fileOn));
            rows++;
            if (file.Count() < 2)
            {
                continue;
            }

            foreach (var bundle in file)
            {
                var on = !Off(file.Key).Contains(bundle.Key);
                // Bundle rows are greyed out and not clickable while their file is off, but each
                // keeps its own tick.
                AddRow(_list, bundle.Label, on, 30, fileOn, () => Set(file.Key, bundle.Key, !on));
                rows++;
            }
        }

        var screen = UiBuilder.Canvas.GetComponent<RectTransform>().rect.height;
        // Each row takes 36 px plus 8 in total, capped by the canvas height left below Top after
        // 104 px of chrome and a 40 px margin, and never under 96: 10 rows on a 1080 canvas give
        // 368, so the window is 472 high.
        var visible = Mathf.Min(rows * 36f + 8, Mathf.Max(96, screen - Top - 104 - 40));
        _windowRect.sizeDelta = new Vector2(Width, visible + 104);
    }

    private void AddRow(Transform list, string text, bool on, float indent, bool enabled, Action toggle)
    {
        var row = UiControls.Row(list, "Row", RowHeight);
        UiBuilder.AddBackground(row, Color.clear);

        var checkObject = UiBuilder.CreateChild(row.transform, "Check");
        var checkRect = checkObject.GetComponent<RectTransform>();
        checkRect.pivot = new Vector2(0, 0.5f);
        checkRect.anchorMax = checkRect.anchorMin = new Vector2(0, 0.5f);
        checkRect.sizeDelta = new Vector2(CheckSize, CheckSize);
        checkRect.anchoredPosition = new Vector2(indent, 0);
        var check = checkObject.AddComponent<Image>();
        // The empty sprite for off, the ticked one for on.
        check.sprite = on ? _checkOn : _checkOff;
        check.raycastTarget = false;

        var label = UiBuilder.AddLabel(row.transform, "Label", text, GameStyle.Text, GameStyle.FontSize - 2, TextAlignmentOptions.MidlineLeft);
        label.raycastTarget = false; // the row's button takes the clicks, not the label
        Stretch(label.rectTransform, indent + CheckSize + 10, 4, 0, 0);

        var button = row.AddComponent<Button>();
        // The button tints the check mark, not the row, so only the mark dims at rest and lights
        // up on hover.
        button.targetGraphic = check;
        var colors = button.colors; // the mark dimmed at rest, lit on hover
        colors.selectedColor = colors.normalColor = new Color(0.85f, 0.85f, 0.85f, 1);
        colors.highlightedColor = Color.white;
        colors.pressedColor = new Color(0.65f, 0.65f, 0.65f, 1);
        button.colors = colors;
        var navigation = button.navigation;
        // With navigation off, keyboard and controller input do not move the selection between
        // rows.
        navigation.mode = Navigation.Mode.None;
        button.navigation = navigation;
        button.interactable = enabled;
        if (!enabled)
        {
            row.AddComponent<CanvasGroup>().alpha = 0.4f;
        }

        // Exceptions from the toggle are logged here rather than passed on to the UI's click
        // dispatch.
        button.onClick.AddListener(new Action(() =>
        {
            try { toggle(); }
            catch (Exception exception) { SwarmKitLog.Error($"Checkbox \"{text}\"", exception); }
        }));
    }

    private static RectTransform TopRight(RectTransform rect, Vector2 size, Vector2 position)
    {
        // Anchors and pivot sit in the parent's top-right corner, so negative positions move the
        // rect left and down.
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.one;
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    private static void TopBand(RectTransform rect, float top, float height, float sides)
    {
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 1);
        // The band runs from top to top + height below the parent's top edge, inset by sides on
        // the left and right.
        rect.offsetMin = new Vector2(sides, -top - height);
        rect.offsetMax = new Vector2(-sides, -top);
    }

    private static void Stretch(RectTransform rect, float left, float right, float bottom, float top)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = new Vector2(left, bottom);
        rect.offsetMax = new Vector2(-right, -top);
    }

    public void Dispose()
    {
        try
        {
            // Exceptions while destroying are ignored so that _root is still cleared below.
            if (_root != null)
            {
                _root.SafeDestroy();
            }
        }
        catch
        {
        }

        // With _root null, Ensure builds the whole UI again on the next Tick.
        _root = null;
    }

    private void Set(string source, string key, bool enabled)
    {
        var disabled = Off(source);
        if (enabled)
        {
            disabled.Remove(key);
        }
        else
        {
            disabled.Add(key);
        }
        // Changing the revision changes Tick's key, so the caption is recomputed and the rows are
        // rebuilt.
        _revision++;

        // This is a reference comparison: it is true only when the edited set is the service's
        // own.
        if (disabled == WaveOverrideService.Disabled)
        {
            _changed(); // only real files are applied
        }
    }

    /// <summary>
    /// A bundle is on only when neither its file name nor its own key is in the disabled set for
    /// its source.
    /// </summary>
    private bool IsOn(OverrideBundle bundle) =>
        !Off(bundle.Source).Contains(bundle.Source) && !Off(bundle.Source).Contains(bundle.Key);

    // Simulated bundles are switched here, real ones in the override service.
    private HashSet<string> Off(string source) =>
        source.StartsWith(SimulatedPrefix, StringComparison.Ordinal) ? _simulatedOff : WaveOverrideService.Disabled;

    /// <summary>
    /// Five dummy files of eight bundles each, one of them with a very long name: not a real
    /// catalogue, only something to fill the window with.
    /// </summary>
    private List<OverrideBundle> Simulated(string stage)
    {
        // Built once per stage and then returned from the cache.
        if (_simulated.TryGetValue(stage, out var bundles))
        {
            return bundles;
        }

        bundles = _simulated[stage] = new List<OverrideBundle>();
        for (var f = 1; f <= 5; f++)
        {
            var source = f == 3
                ? "simulation-a-file-with-a-really-very-long-name-to-see-where-it-gets-cut.waves.json"
                : $"{SimulatedPrefix}{f}.waves.json";
            for (var id = 0; id < 8; id++)
            {
                bundles.Add(new()
                {
                    Source = source,
                    Stage = stage,
                    Bundle = new WaveBundle
                    {
                        Id = id,
                        Name = id % 3 == 0 ? $"Variant {f}.{id} — {20 + (5 * id)} min marathon" : null,
                        Waves = Enumerable.Range(0, 4 + id).Select(i => new Wave { Id = i, StartTime = i * (60 + (30 * id)) }).ToList(),
                    },
                });
            }
        }

        return bundles;
    }
}
