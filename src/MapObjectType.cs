/// <summary>
/// The names AttackTargetAction gives MapCell's MAP_CELL_TYPE_ values (MapCell.Type is an int).
/// </summary>
public static class MapObjectType
{
	public const int Temple = SH.Model.MapCell.MAP_CELL_TYPE_TEMPLE;
}
