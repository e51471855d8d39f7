namespace SH.Model
{
	/// <summary>
	/// The callers' names for MapCell's MAP_CELL_TYPE_ values (MapCell.Type is an int).
	/// </summary>
	public static class MapCellType
	{
		public const int Field = MapCell.MAP_CELL_TYPE_LAND;
		public const int Tile = MapCell.MAP_CELL_TYPE_LAND;
		public const int City = MapCell.MAP_CELL_TYPE_CITY;
		public const int MainCity = MapCell.MAP_CELL_TYPE_CITY;
		public const int Abyssium = MapCell.MAP_CELL_TYPE_NPC_MINE;
		public const int GhastWood = MapCell.MAP_CELL_TYPE_NPC_BARRACK;
		public const int Dwellings = MapCell.MAP_CELL_TYPE_NPC_HUT;
		public const int ObstacleCastleWithWhiteHouse = MapCell.MAP_CELL_TYPE_TELEPORT;
		public const int MAP_CELL_TYPE_INACCESSIBLE = MapCell.MAP_CELL_TYPE_BOUNDARY;
		public const int Army = MapCell.MAP_CELL_TYPE_MARCH;
		public const int Ruins = MapCell.MAP_CELL_TYPE_DESTROYED;
		public const int Camp = MapCell.MAP_CELL_TYPE_MARK;
		public const int MAP_CELL_TYPE_TEMPLE = MapCell.MAP_CELL_TYPE_TEMPLE;
		public const int MAP_CELL_TYPE_KINGDOM = MapCell.MAP_CELL_TYPE_KINGDOM;
		public const int GuildBase = MapCell.MAP_CELL_TYPE_THRONE;
	}
}
