/// <summary>
/// The attack range tiles (Tile.TileID): 0 for a tile in reach, 3 for a blocked one.
/// </summary>
public static class TileType
{
	public const byte Enemy = 3;
}
