/// <summary>
/// The kinds of map objects (MapObject.Kind) that can be attacked and spied on whoever holds them:
/// the village (MapCell.IsVillage) and the monster (MapCell.IsMonster).
/// </summary>
public static class MapCellKind
{
	public const int Camp = 2;

	public const int Fortress = 6;
}
