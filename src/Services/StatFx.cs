/*
 * Raises or lowers an enemy's HP and ATK by a fraction of their current values, using one additive
 * modifier per stat. It returns readable before/after lines for logging or display.
 */
using System.Collections.Generic;
using Il2CppContent.Scripts.Data_Management.Modifiers;
using Il2CppContent.Scripts.Data_Management.Stats;
using Il2CppContent.Scripts.Instances.Entities.Enemies;

namespace SwarmKit.WaveEditor.Services;

/// <summary>
/// Relève ou abaisse la PV max et l'attaque d'un ennemi. 0 pour cent = aucun
/// modificateur = le comportement d'origine.
/// </summary>
internal static class StatFx
{
    /// <summary>
    /// For HP and ATK in turn, adds current × boost as a modifier and reads the stat again for the
    /// label. A positive HP change also heals by the same amount, so current health rises with the
    /// maximum. Stats at or below zero are skipped. For example, HP 200 with boost 0.5 gets +100
    /// and a heal of 100. A boost of -2 is clamped to -0.9, which turns 200 into a -180 modifier.
    /// </summary>
    internal static List<string> Add(EnemyTem enemy, float boost)
    {
        var changes = new List<string>();
        boost = System.Math.Max(-0.9f, boost); // jamais à 0 ou négatif
        if (boost == 0f) return changes;

        foreach (var stat in new[] { StatSo.StatType.HP, StatSo.StatType.ATK })
        {
            float current = enemy.GetStatByType(stat);
            if (current <= 0f) continue;
            float delta = current * boost;
            enemy.AddModifier(Modifier.Create(stat, delta, Modifier.ModifierMode.additive));
            if (stat == StatSo.StatType.HP && delta > 0f) enemy.Heal(delta);
            changes.Add($"{stat} {current:0.#} → {enemy.GetStatByType(stat):0.#}");
        }
        return changes;
    }
}
