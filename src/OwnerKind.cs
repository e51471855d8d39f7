/// <summary>
/// Whose a unit is, as seen by the current player. In a battle the defending side is Own and the
/// attacking side Enemy; the other names are the callers' names for the same kinds.
/// </summary>
public enum OwnerKind
{
	Neutral,
	Own,
	Ally,
	Enemy,
	Hidden,
	Defender = Own,
	Attacker = Enemy
}
