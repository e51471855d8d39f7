/// <summary>
/// Returns the UnitData for the tile at the given x, y coordinates.
/// </summary>
public interface ITileProvider {
    UnitData GetTile(int x, int y);
}
