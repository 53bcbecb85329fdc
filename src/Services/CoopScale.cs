/*
 * On the host of a co-op game, gives each ordinary (not powerful) round element more units for each
 * player past the first: its own units times 1 + CoopExtraEnemies x (players - 1). The element's own
 * units are kept, so the scale applies to them once however many steps its coroutine takes, and a
 * factor of 1 (solo, a client, or the option at 0) puts them back.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Managers.Wave_Spawning;
using Il2CppMirror;
using SwarmKit.Services;

namespace SwarmKit.WaveEditor.Services;

/// <summary>More enemies for more players.</summary>
internal static class CoopScale
{
    /// <summary>Each scaled element's own units, by its native pointer.</summary>
    private static readonly Dictionary<IntPtr, int> OwnUnits = new();

    /// <summary>The CoopExtraEnemies option: the share of extra enemies per player past the first.</summary>
    public static float ExtraEnemies { get; set; }

    public static void Apply(EnemySpawnerCoop spawner, RoundElementData? element)
    {
        if (element is null || element.powerful)
        {
            return;
        }

        var players = NetworkServer.active ? NetworkServer.connections.Count : 1;
        var factor = 1f + ExtraEnemies * Math.Max(0, players - 1);
        if (!OwnUnits.TryGetValue(element.Pointer, out var own))
        {
            if (factor == 1f)
            {
                return;
            }

            OwnUnits[element.Pointer] = own = element.units;
        }

        var units = (int)Math.Round(own * factor);
        if (units != element.units)
        {
            element.units = units;
            SwarmKitLog.Info($"Co-op: {players} player(s), {spawner.name} spawns {units} instead of {own} per salvo.");
        }
    }
}
