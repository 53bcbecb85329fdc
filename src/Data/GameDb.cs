/*
 * Finds the game's loaded data through Unity's object lookup.
 */
using Il2CppContent.Scripts.Data_Management.Stages;
using SwarmKit.Services;
using UnityEngine;

namespace SwarmKit.Data.Services;

/// <summary>The game's data as loaded.</summary>
public static class GameDb
{
    /// <summary>Every loaded stage; empty while the game has loaded none.</summary>
    public static IReadOnlyList<StageSo> AllStages => Resources.FindObjectsOfTypeAll<StageSo>().ToManaged();
}
