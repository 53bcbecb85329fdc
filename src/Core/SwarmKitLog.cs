/*
 * Writes the mod's log lines through MelonLogger. Debug lines are kept in debug builds only.
 */
using System.Diagnostics;
using MelonLoader;

namespace SwarmKit.Services;

/// <summary>The mod's log, over MelonLoader's.</summary>
public static class SwarmKitLog
{
    [Conditional("DEBUG")]
    public static void Debug(string message) => MelonLogger.Msg("[debug] " + message);

    public static void Info(string message) => MelonLogger.Msg(message);

    public static void Warn(string message) => MelonLogger.Warning(message);

    public static void Error(string message, Exception exception) => MelonLogger.Error($"{message}: {exception}");
}
