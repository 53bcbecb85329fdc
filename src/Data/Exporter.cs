/*
 * Makes the folders that exports are written to, under Documents/TemtemSwarm Modding.
 */
namespace SwarmKit.Data.Services;

/// <summary>Where exported files go.</summary>
public static class Exporter
{
    /// <summary>
    /// A new folder for one export, named after its kind and the time, for example
    /// "Waves 2026-12-15 18.04.09"; a second export in the same second gets " (2)".
    /// </summary>
    public static string CreateOutputDirectory(string kind)
    {
        // DoNotVerify: the Documents folder is created below if the user has none yet.
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
        var root = Path.Combine(documents, "TemtemSwarm Modding");
        var name = $"{kind} {DateTime.Now:yyyy-MM-dd HH.mm.ss}";
        var dir = Path.Combine(root, name);
        for (var n = 2; Directory.Exists(dir); n++)
        {
            dir = Path.Combine(root, $"{name} ({n})");
        }

        Directory.CreateDirectory(dir);
        return dir;
    }
}
