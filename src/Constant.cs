/// <summary>
/// Names shared by several views.
/// </summary>
public static class Constant
{
	public static class PropertyName
	{
		/// <summary>
		/// Guild properties behind the guild gift panel: the gift score and the daily gifts.
		/// </summary>
		public static class Quests
		{
			public const string MASTER = "GiftScore";
			public const string DAILY_ON = "Gifts";
		}
	}

	// The paths are not in the sources; each is named after its constant.
	public static class Prefabs
	{
		public const string GenericPlaceHolder = "GenericPlaceHolder";
		public const string ArmyFormationDetails = "ArmyFormationDetails";
	}

	public static class Resources
	{
		public const string PritvyMapBin = "PritvyMapBin";
	}
}
