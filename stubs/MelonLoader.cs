/*
 * Stand-in for MelonLoader (the loader can't be had here): the mod base class and its attributes,
 * preferences whose values are read from UserData/MelonPreferences.cfg ("[Category]" then
 * "Key = value" lines) in the current directory, and a console logger. Loading a mod is the
 * host's part (example/).
 */
using System.Globalization;

namespace MelonLoader;

/// <summary>A mod: the host creates it, patches its assembly and calls its lifecycle.</summary>
public abstract class MelonMod
{
    private HarmonyLib.Harmony? _harmony;

    public HarmonyLib.Harmony HarmonyInstance => _harmony ??= new HarmonyLib.Harmony(GetType().Assembly.GetName().Name);

    public virtual void OnInitializeMelon() { }

    public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }

    public virtual void OnUpdate() { }

    public virtual void OnGUI() { }
}

/// <summary>Names the assembly's mod class.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author)
        => (SystemType, Name, Version, Author) = (type, name, version, author);

    public Type SystemType { get; }
    public string Name { get; }
    public string Version { get; }
    public string Author { get; }
}

/// <summary>The game the mod is for; none named means any.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string? developer = null, string? name = null) => (Developer, Name) = (developer, name);

    public string? Developer { get; }
    public string? Name { get; }
}

public static class MelonLogger
{
    public static void Msg(string text) => Console.WriteLine(text);

    public static void Warning(string text) => Console.WriteLine("[WARNING] " + text);

    public static void Error(string text) => Console.WriteLine("[ERROR] " + text);
}

public static class MelonPreferences
{
    public static MelonPreferences_Category CreateCategory(string identifier, string? displayName = null)
        => new(identifier, displayName ?? identifier);

    /// <summary>The file's value for a key of a category, or null.</summary>
    internal static string? Saved(string category, string key)
    {
        var path = Path.Combine(Environment.CurrentDirectory, "UserData", "MelonPreferences.cfg");
        if (!File.Exists(path)) return null;
        string? section = null;
        foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
        {
            if (line.StartsWith('[')) section = line.Trim('[', ']');
            else if (section == category && line.Split('=', 2) is [var name, var value] && name.Trim() == key) return value.Trim().Trim('"');
        }
        return null;
    }
}

public sealed class MelonPreferences_Category
{
    internal MelonPreferences_Category(string identifier, string displayName) => (Identifier, DisplayName) = (identifier, displayName);

    public string Identifier { get; }
    public string DisplayName { get; set; }
    public List<MelonPreferences_Entry> Entries { get; } = new();

    /// <summary>The entry, holding the file's value when it has one, else the default.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string? display_name = null, string? description = null, bool is_hidden = false)
    {
        var saved = MelonPreferences.Saved(Identifier, identifier);
        var entry = new MelonPreferences_Entry<T>(identifier, display_name ?? identifier, description, is_hidden)
        {
            Value = saved is null ? default_value : (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture),
        };
        Entries.Add(entry);
        return entry;
    }
}

public abstract class MelonPreferences_Entry
{
    private protected MelonPreferences_Entry(string identifier, string displayName, string? description, bool isHidden)
        => (Identifier, DisplayName, Description, IsHidden) = (identifier, displayName, description, isHidden);

    public string Identifier { get; }
    public string DisplayName { get; set; }
    public string? Description { get; set; }
    public bool IsHidden { get; }
}

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    private T _value = default!;

    internal MelonPreferences_Entry(string identifier, string displayName, string? description, bool isHidden)
        : base(identifier, displayName, description, isHidden) { }

    /// <summary>Raised with the old and the new value when Value changes.</summary>
    public event Action<T, T>? OnEntryValueChanged;

    public T Value
    {
        get => _value;
        set
        {
            var old = _value;
            _value = value;
            if (!EqualityComparer<T>.Default.Equals(old, value)) OnEntryValueChanged?.Invoke(old, value);
        }
    }
}
