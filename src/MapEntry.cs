/// <summary>
/// The kinds of map tiles the "view" action tells apart.
/// </summary>
public static class MapEntry
{
	public static class EntryType
	{
		/// <summary>
		/// A guild's tile (temple cell), viewable by its guild's members.
		/// </summary>
		public const int Alliance = SH.Model.MapCell.MAP_CELL_TYPE_TEMPLE;

		/// <summary>
		/// A kingdom on the world map.
		/// </summary>
		public const int CityState = SH.Model.MapCell.MAP_CELL_TYPE_KINGDOM;
	}
}
