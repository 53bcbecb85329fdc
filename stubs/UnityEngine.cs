/*
 * Stand-in for UnityEngine's core module (the engine can't be had here; nothing is rendered):
 * objects with Unity's null semantics and a registry behind the object lookups, game objects with
 * their components and a RectTransform hierarchy laid out by plain geometry, the root filling the
 * Screen, and the engine state that the host (example/) drives: Screen, Time, Input.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }

public enum SystemLanguage { English, French, Unknown }

/// <summary>Every engine object; a destroyed one compares equal to null, as in Unity.</summary>
public class Object : Il2CppObjectBase
{
    /// <summary>The live objects, in creation order: what the lookups search.</summary>
    private static readonly List<Object> Live = new();
    private bool _destroyed;

    public Object() => Live.Add(this);

    public virtual string name { get; set; } = "";

    public HideFlags hideFlags { get; set; }

    public static void Destroy(Object? target)
    {
        if (target is null || target._destroyed) return;
        target._destroyed = true;
        Live.Remove(target);
        target.OnDestroyed();
    }

    /// <summary>Scenes are never unloaded here, so nothing is to be kept.</summary>
    public static void DontDestroyOnLoad(Object target) { }

    /// <summary>The live objects of a type; inactive components only when asked for.</summary>
    public static Il2CppArrayBase<T> FindObjectsOfType<T>(bool includeInactive) where T : Object
        => new(Live.OfType<T>().Where(o => includeInactive || o is not Component c || c.gameObject.activeInHierarchy).ToArray());

    internal static Il2CppArrayBase<T> FindAll<T>() where T : Object => new(Live.OfType<T>().ToArray());

    private protected virtual void OnDestroyed() { }

    public static bool operator ==(Object? a, Object? b)
    {
        bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object? a, Object? b) => !(a == b);

    public override bool Equals(object? other) => ReferenceEquals(this, other);

    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
}

public static class Resources
{
    public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new();

    /// <summary>Every game object is laid out as a UI object here.</summary>
    public GameObject(string name)
    {
        this.name = name;
        transform = Attach(new RectTransform());
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new() => Attach(new T());

    /// <summary>The first component of the type, or null, which Unity's API does not annotate.</summary>
    public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault()!;

    public T GetComponentInChildren<T>() where T : class
    {
        T? own = GetComponent<T>();
        for (var i = 0; own is null && i < transform.childCount; i++)
            own = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
        return own!;
    }

    private T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        _components.Add(component);
        return component;
    }

    private protected override void OnDestroyed()
    {
        while (transform.childCount > 0) Destroy(transform.GetChild(0).gameObject);
        transform.SetParent(null);
        foreach (var component in _components) Destroy(component);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;

    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
}

public class MonoBehaviour : Component { }

public class Transform : Component
{
    private readonly List<Transform> _children = new();

    public Transform? parent { get; private set; }

    public int childCount => _children.Count;

    public Transform GetChild(int index) => _children[index];

    public void SetParent(Transform? newParent, bool worldPositionStays = true)
    {
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
    }
}

/// <summary>A UI rect placed inside its parent's rect by anchors, pivot and size.</summary>
public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new(100, 100);
    public Vector2 anchoredPosition { get; set; }

    /// <summary>The lower left corner's distance from the lower left anchor.</summary>
    public Vector2 offsetMin
    {
        get => new(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
        set
        {
            var shift = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
            sizeDelta = new(sizeDelta.x - shift.x, sizeDelta.y - shift.y);
            anchoredPosition = new(anchoredPosition.x + shift.x * (1 - pivot.x), anchoredPosition.y + shift.y * (1 - pivot.y));
        }
    }

    /// <summary>The upper right corner's distance from the upper right anchor.</summary>
    public Vector2 offsetMax
    {
        get => new(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
        set
        {
            var shift = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
            sizeDelta = new(sizeDelta.x + shift.x, sizeDelta.y + shift.y);
            anchoredPosition = new(anchoredPosition.x + shift.x * pivot.x, anchoredPosition.y + shift.y * pivot.y);
        }
    }

    /// <summary>The rect in its own space, around the pivot.</summary>
    public Rect rect
    {
        get
        {
            var area = ScreenArea();
            return new Rect(-area.width * pivot.x, -area.height * pivot.y, area.width, area.height);
        }
    }

    /// <summary>Where the rect lies on screen, in pixels from the lower left corner; a root fills the screen.</summary>
    internal Rect ScreenArea()
    {
        if (parent is not RectTransform outer) return new Rect(0, 0, Screen.width, Screen.height);
        var o = outer.ScreenArea();
        float left = o.x + o.width * anchorMin.x, right = o.x + o.width * anchorMax.x;
        float bottom = o.y + o.height * anchorMin.y, top = o.y + o.height * anchorMax.y;
        float width = right - left + sizeDelta.x, height = top - bottom + sizeDelta.y;
        var x = Mathf.Lerp(left, right, pivot.x) + anchoredPosition.x - width * pivot.x;
        var y = Mathf.Lerp(bottom, top, pivot.y) + anchoredPosition.y - height * pivot.y;
        return new Rect(x, y, width, height);
    }
}

public static class RectTransformUtility
{
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        => rect.ScreenArea().Contains(screenPoint);
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color white => new(1, 1, 1, 1);
    public static Color clear => new(0, 0, 0, 0);
}

public record struct Rect(float x, float y, float width, float height)
{
    public Vector2 center => new(x + width / 2, y + height / 2);

    public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Lerp(float a, float b, float t) => a + (b - a) * t;
}

/// <summary>The window's size in pixels, set by the host.</summary>
public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

/// <summary>Advanced by the host's frame loop.</summary>
public static class Time
{
    public static float realtimeSinceStartup { get; set; }
}

/// <summary>The pointer, in screen pixels from the lower left corner, set by the host.</summary>
public static class Input
{
    public static Vector2 mousePosition { get; set; }
}

public static class Application
{
    public static string version => "1.0.0";

    /// <summary>The user's language, read from LANG.</summary>
    public static SystemLanguage systemLanguage
        => (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("fr", StringComparison.OrdinalIgnoreCase)
            ? SystemLanguage.French : SystemLanguage.English;
}

public class Texture2D : Object
{
    public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

    public int width { get; internal set; }
    public int height { get; internal set; }
}

public static class ImageConversion
{
    /// <summary>Takes a PNG's size from its header; the pixels are not decoded, as nothing is drawn.</summary>
    public static bool LoadImage(Texture2D texture, byte[] data)
    {
        if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
        texture.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        texture.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; } = null!;
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect, name = texture.name };
}
