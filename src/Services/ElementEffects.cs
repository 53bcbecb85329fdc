/*
 * Keeps the effect of each override round element (skin, stat boost, glitch and XP drops) under the
 * id that WaveBridge gives the game's element, the id of the element whose coroutine is taking a
 * step, and the drops that each spawned enemy owes, paid once when it dies.
 */
using System.Diagnostics.CodeAnalysis;
using Il2CppContent.Scripts.Data_Management.Collectibles;
using Il2CppContent.Scripts.Instances.Entities.Enemies;
using SwarmKit.Waves.Models;
using SwarmKit.WaveEditor.Models;

namespace SwarmKit.WaveEditor.Services;

/// <summary>Effects of round elements on the enemies they spawn.</summary>
internal static class ElementEffects
{
    private static readonly ElementFx None = new("", 0f, 0, 0);

    private static readonly Dictionary<int, ElementFx> Effects = new();

    /// <summary>What each tagged enemy drops when it dies, by its native pointer.</summary>
    private static readonly Dictionary<IntPtr, (int Glitches, int Xp)> Owed = new();

    /// <summary>The id of the round element whose coroutine is taking a step; -1 outside of one.</summary>
    public static int Current { get; set; } = -1;

    /// <summary>Forgets every element's effect, before the override files are read again.</summary>
    public static void Reset() => Effects.Clear();

    /// <summary>Keeps the source element's effect under the game element's id; an element without one leaves nothing.</summary>
    public static void Register(int id, RoundElement source)
    {
        var fx = new ElementFx(source.Skin ?? "", source.StatBoost, source.GlitchDrops, source.XpDrops);
        if (fx == None)
        {
            Effects.Remove(id);
        }
        else
        {
            Effects[id] = fx;
        }
    }

    public static bool TryGet(int id, [NotNullWhen(true)] out ElementFx? fx) => Effects.TryGetValue(id, out fx);

    /// <summary>What the enemy drops when it dies; no drops clear what a pooled enemy owed from an earlier spawn.</summary>
    public static void Tag(EnemyTem enemy, int glitches, int xp)
    {
        if (glitches > 0 || xp > 0)
        {
            Owed[enemy.Pointer] = (glitches, xp);
        }
        else
        {
            Owed.Remove(enemy.Pointer);
        }
    }

    /// <summary>Drops what the dying enemy owes, at the enemy.</summary>
    public static void Drop(Enemy enemy)
    {
        if (Owed.Remove(enemy.Pointer, out var owed))
        {
            CollectibleDropper.Drop(enemy, owed.Glitches, owed.Xp);
        }
    }
}
