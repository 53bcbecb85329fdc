/*
 * The wave file tool. "validate <file>" reads a wave override file as the mod does and prints its
 * errors and warnings; it exits with 1 when the file can't be read or has errors, 0 when the mod
 * would load it, and 2 on a wrong command line.
 */
using SwarmKit.Waves.Services;

if (args is not ["validate", var path])
{
    Console.Error.WriteLine("Usage: dotnet run --project tools/SwarmKit.WaveForge -- validate <file>");
    return 2;
}

var file = WaveFile.Load(path, out var issue);
if (issue is not null)
{
    Console.WriteLine($"{(file is null ? "error" : "note")}: {issue}");
}

if (file is null)
{
    return 1;
}

var validation = WaveFile.ValidateStructure(file);
validation.Errors.ForEach(error => Console.WriteLine($"error: {error}"));
validation.Warnings.ForEach(warning => Console.WriteLine($"warning: {warning}"));
Console.WriteLine($"{path}: {file.Stages.Count} stage(s), {validation.Errors.Count} error(s), {validation.Warnings.Count} warning(s){(validation.IsValid ? "" : ": the mod skips this file")}.");
return validation.IsValid ? 0 : 1;
