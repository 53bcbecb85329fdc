namespace SwarmKit.WaveEditor.Models;

/// <summary>
/// What the player's current element adds to every enemy. A zero or empty field means
/// "leave it alone".
/// </summary>
/// <param name="Skin">The name of the tem's skin type. Empty leaves it alone.</param>
/// <param name="StatBoost">Boost added to every enemy's stats. 0 = unchanged.</param>
/// <param name="GlitchDrops">Flat extra glitches dropped when an enemy is killed.</param>
/// <param name="XpDrops">Flat extra XP pickups dropped when an enemy is killed.</param>
internal sealed record ElementFx(string Skin, float StatBoost, int GlitchDrops, int XpDrops);
