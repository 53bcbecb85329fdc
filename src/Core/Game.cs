/*
 * Reads what the game is doing: its stage system, the stage being played and the battle clock.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.Scripts.Instances.Services.Battle;
using Il2CppContent.Scripts.Zenject.Systems.Stages.Systems;

namespace SwarmKit.Services;

/// <summary>The game's live state, as the mod reads it.</summary>
public static class Game
{
    /// <summary>The game's stage system, or null before the game has set it up.</summary>
    public static StagesSystem? Stages => StagesSystem.Instance;

    /// <summary>The stage being played, or null.</summary>
    public static StageSo? CurrentStage => Stages?.CurrentStage;

    /// <summary>Seconds since the run started, by the battle clock.</summary>
    public static float ElapsedTime => BattleRun.ElapsedSeconds;
}
