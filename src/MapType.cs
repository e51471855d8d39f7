/// <summary>
/// The name TeleportButton3 gives the plain land value of MapCell.Type.
/// </summary>
public static class MapType
{
	public const int Normal = SH.Model.MapCell.MAP_CELL_TYPE_LAND;
}
