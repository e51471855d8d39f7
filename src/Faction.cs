/// <summary>
/// The four factions (Player.Faction), one for each homeland corner in zone order.
/// </summary>
public static class Faction
{
	public const int KLINGON = 0;
	public const int ROMULAN = 1;
	public const int COALITION = 2;
	public const int FEDERATION = 3;
}
