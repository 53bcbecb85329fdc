/*
 * Stand-in for Unity's immediate-mode GUI (IMGUI): styles and the current event, and draws that
 * are recorded (what, where) in GUI.Drawn instead of being rendered. The host sets Event.current's
 * type and reads or clears the record.
 */
namespace UnityEngine;

public enum EventType { Layout, Repaint }

public enum TextAnchor { UpperLeft, MiddleCenter }

public enum FontStyle { Normal, Bold }

public sealed class Event
{
    public static Event? current { get; set; } = new();

    public EventType type { get; set; }
}

public sealed class GUIContent
{
    public GUIContent(string text) => this.text = text;

    public string text { get; }
}

public sealed class RectOffset
{
    public RectOffset(int left, int right, int top, int bottom) => (this.left, this.right, this.top, this.bottom) = (left, right, top, bottom);

    public int left { get; }
    public int right { get; }
    public int top { get; }
    public int bottom { get; }
}

public sealed class GUIStyleState
{
    public Texture2D? background { get; set; }
    public Color textColor { get; set; }
}

public sealed class GUIStyle
{
    public GUIStyle() { }

    public GUIStyle(GUIStyle other)
        => (alignment, fontSize, fontStyle, wordWrap, border) = (other.alignment, other.fontSize, other.fontStyle, other.wordWrap, other.border);

    public TextAnchor alignment { get; set; }
    public int fontSize { get; set; } = 13;
    public FontStyle fontStyle { get; set; }
    public bool wordWrap { get; set; }
    public RectOffset border { get; set; } = new(0, 0, 0, 0);
    public GUIStyleState normal { get; } = new();

    /// <summary>A plain estimate: half the font size per character, one and a third lines high.</summary>
    public Vector2 CalcSize(GUIContent content) => new(content.text.Length * fontSize * 0.5f, fontSize * 4f / 3f);
}

public sealed class GUISkin
{
    public GUIStyle label { get; } = new();
}

public static class GUI
{
    /// <summary>What was drawn, and where, since the host last cleared it.</summary>
    public static readonly List<(string What, Rect Where)> Drawn = new();

    public static GUISkin skin { get; } = new();

    public static Color backgroundColor { get; set; } = Color.white;

    public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add((text, position));

    public static void DrawTexture(Rect position, Texture2D image) => Drawn.Add((image.name, position));
}
