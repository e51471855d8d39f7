/// <summary>
/// Unit kinds the city view can spawn; hun is the first, the one the tutorial's returning army shows.
/// </summary>
public enum TroopType
{
	hun
}
