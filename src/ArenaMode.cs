/// <summary>
/// The arena modes of a continent (its details' jpk).
/// </summary>
public static class ArenaMode
{
	/// <summary>
	/// The arena counts points, shown with the esoteric icon.
	/// </summary>
	public const int Esoteric = 1;
}
