/*
 * Holds the English and French strings for the wave editor screens and its settings. Register must
 * run before any text method, since it hands the UI table to LocalizedTexts. Each public method
 * builds a full key from the prefix and formats that entry with its arguments.
 */
using System.Collections.Generic;

namespace SwarmKit.WaveEditor.Services;

using SwarmKit.Data.Services;
using MelonLoader;
using System;
internal static class WaveEditorTexts
{
    private const string Prefix = "SwarmKit/WaveEditor/";

    public static void Register(MelonPreferences_Category category)
    {
        // Without a category only the settings labels are skipped, and the UI texts are still
        // registered.
        if (category != null)
            LocalizedTexts.RegisterPreferences(category, "Éditeur de vagues", Entries, Groups);
        LocalizedTexts.Register(Ui);
    }

    public static string PickerButton(int active, int total)
        => Text("PickerButton", active, total);

    public static string PickerTitle(string stage)
        => Text("PickerTitle", stage);

    /// <summary>
    /// Zero picks a separate sentence instead of formatting a count.
    /// </summary>
    public static string PickerNote(int active)
        => active == 0 ? Text("PickerNoteNone") : Text("PickerNoteSome", active);

    public static string Banner()
        => Text("Banner");

    /// <summary>
    /// Only the minutes and seconds parts appear, in invariant culture, so 95 seconds shows as
    /// 01:35.
    /// </summary>
    public static string BundleLabel(int id, int waves, TimeSpan length)
        => Text("BundleLabel", id, waves, length.ToString(@"mm\:ss", System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// The key must exist in Ui or the indexer throws. The English text is passed along with the
    /// full key and the arguments.
    /// </summary>
    private static string Text(string key, params object[] args)
    {
        string full = Prefix + key;
        return LocalizedTexts.Format(full, Ui[full].English, args);
    }
    private static readonly Dictionary<string, (string English, string French)> Ui = new()
    {
        [Prefix + "PickerButton"] = ("Wave overrides ({0}/{1})", "Surcharges de vagues ({0}/{1})"),
        [Prefix + "PickerTitle"] = ("Waves — {0}", "Vagues — {0}"),
        [Prefix + "PickerNoteNone"] = ("No active bundle: the game's original waves.", "Aucun bundle actif : vagues d'origine du jeu."),
        [Prefix + "PickerNoteSome"] = ("{0} active bundle(s): the game draws one per run.", "{0} bundle(s) actif(s) : le jeu en tire un par partie."),
        [Prefix + "Banner"] = ("Modified waves", "Vagues modifiées"),
        [Prefix + "BundleLabel"] = ("Bundle {0} — {1} wave(s), {2}", "Bundle {0} — {1} vague(s), {2}"),
    };

    /// <summary>
    /// Maps each settings group name to its French label.
    /// </summary>
    private static readonly Dictionary<string, string> Groups = new()
    {
        ["Waves"] = "Vagues",
        ["Banner"] = "Bandeau",
        ["Export"] = "Export",
        ["Co-op"] = "Coopération",
    };

    /// <summary>
    /// Maps each setting key to its French display name and description.
    /// </summary>
    private static readonly Dictionary<string, (string Name, string Description)> Entries = new()
    {
        ["EnableOverrides"] = ("Vagues modifiées", "Appliquer les vagues modifiées (marathons, fichiers de UserData\\SwarmKit\\Waves). Désactivé : les vagues d'origine du jeu. Pris en compte à la partie suivante ; en coop, seul le réglage de l'hôte compte."),
        ["ShowBanner"] = ("Afficher le bandeau", "Afficher le bandeau d'avertissement sur le sélecteur de stage."),
        ["ExportOnStart"] = ("Exporter au démarrage", "Exporter les vagues d'origine de tous les stages au démarrage (dans Documents\\TemtemSwarm Modding)."),
        ["CoopExtraEnemies"] = ("Ennemis en plus en coop", "Coopération (hôte) : part d'ennemis en plus par joueur au-delà du premier, dans les salves ordinaires (0,5 = ×1,5 à deux joueurs ; 0 = aucun changement)."),
    };
}
