/*
 * Holds the French texts that the mod's parts register beside their English ones, and picks the
 * French text when the game runs in French. RegisterPreferences also puts the French names and
 * descriptions on a preferences category and its entries.
 */
using MelonLoader;
using UnityEngine;

namespace SwarmKit.Data.Services;

/// <summary>English and French texts.</summary>
public static class LocalizedTexts
{
    /// <summary>The French text of each registered key.</summary>
    private static readonly Dictionary<string, string> French = new();

    private static bool InFrench => Application.systemLanguage == SystemLanguage.French;

    /// <summary>Adds texts by key; a key registered again takes the new text.</summary>
    public static void Register(IReadOnlyDictionary<string, (string English, string French)> texts)
    {
        foreach (var (key, text) in texts)
        {
            French[key] = text.French;
        }
    }

    /// <summary>
    /// Registers the French labels of the option groups under their English names and, in French,
    /// renames the category and its entries by their identifiers.
    /// </summary>
    public static void RegisterPreferences(MelonPreferences_Category category, string title, IReadOnlyDictionary<string, (string Name, string Description)> entries, IReadOnlyDictionary<string, string> groups)
    {
        foreach (var (group, label) in groups)
        {
            French[group] = label;
        }

        if (!InFrench)
        {
            return;
        }

        category.DisplayName = title;
        foreach (var entry in category.Entries)
        {
            if (entries.TryGetValue(entry.Identifier, out var text))
            {
                (entry.DisplayName, entry.Description) = text;
            }
        }
    }

    /// <summary>The key's French text in French when it has one, else the English text, formatted with the arguments.</summary>
    public static string Format(string key, string english, params object[] args)
        => string.Format(InFrench && French.TryGetValue(key, out var french) ? french : english, args);
}
