/*
 * Makes the mod's controls out of UiBuilder parts: text buttons, a close button, a vertical scroll
 * view whose rows stack from the top, and emptying a list.
 */
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SwarmKit.UI.Services;

/// <summary>Ready-made controls.</summary>
public static class UiControls
{
    private const float RowGap = 4f;

    private static readonly Color ButtonColor = new(0.16f, 0.2f, 0.28f, 0.95f);

    /// <summary>A button of the given height with a centred label; a click runs onClick.</summary>
    public static GameObject Button(Transform parent, string text, Action onClick, float height)
    {
        var button = UiBuilder.CreateChild(parent, "Button");
        button.GetComponent<RectTransform>().sizeDelta = new Vector2(160, height);
        var control = button.AddComponent<UnityEngine.UI.Button>();
        control.targetGraphic = UiBuilder.AddBackground(button, ButtonColor);
        control.onClick.AddListener(onClick);
        Fill(UiBuilder.AddLabel(button.transform, "Label", text, GameStyle.Text, GameStyle.FontSize - 2, TextAlignmentOptions.Center).rectTransform);
        return button;
    }

    /// <summary>
    /// A "✕" button with a LayoutElement, and the action to run each frame: it puts the button back
    /// on the anchors and position it had at the first run, if a layout moved it since.
    /// </summary>
    public static (GameObject Button, Action Tick) CloseButton(Transform parent, Action onClose)
    {
        var close = Button(parent, "✕", onClose, 32);
        close.AddComponent<LayoutElement>();
        var rect = close.GetComponent<RectTransform>();
        (Vector2, Vector2, Vector2)? placed = null;
        return (close, () =>
        {
            placed ??= (rect.anchorMin, rect.anchorMax, rect.anchoredPosition);
            if ((rect.anchorMin, rect.anchorMax, rect.anchoredPosition) != placed.Value)
            {
                (rect.anchorMin, rect.anchorMax, rect.anchoredPosition) = placed.Value;
            }
        });
    }

    /// <summary>A vertical scroll view filling its parent; rows go into the content it returns.</summary>
    public static Transform ScrollView(Transform parent, string name)
    {
        var view = UiBuilder.CreateChild(parent, name);
        var viewport = Fill(view.GetComponent<RectTransform>());
        UiBuilder.AddBackground(view, Color.clear);
        var content = TopBand(UiBuilder.CreateChild(view.transform, "Content"), 0);
        var scroll = view.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = content;
        scroll.horizontal = false;
        return content.transform;
    }

    /// <summary>A row of the given height below the list's others; the list grows to hold it.</summary>
    public static GameObject Row(Transform list, string name, float height)
    {
        var row = UiBuilder.CreateChild(list, name);
        TopBand(row, height).anchoredPosition = new Vector2(0, -(list.childCount - 1) * (height + RowGap));
        list.GetComponent<RectTransform>().sizeDelta = new Vector2(0, list.childCount * (height + RowGap));
        return row;
    }

    /// <summary>Takes every child out of the list at once and destroys it.</summary>
    public static void Clear(Transform list)
    {
        while (list.childCount > 0)
        {
            var child = list.GetChild(0);
            child.SetParent(null);
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>Stretches the rect over its whole parent.</summary>
    private static RectTransform Fill(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }

    /// <summary>Anchors the object's rect along its parent's top edge, the given height tall.</summary>
    private static RectTransform TopBand(GameObject target, float height)
    {
        var rect = target.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, height);
        return rect;
    }
}
