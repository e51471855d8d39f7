namespace SH.Model
{
	/// <summary>
	/// The army states (Army.State) the map views tell apart.
	/// </summary>
	public static class ArmyState
	{
		public const int Idle = Army.ARMY_STATE_STATION;
		public const int Outbound = Army.ARMY_STATE_ATTACK;
		public const int Inbound = Army.ARMY_STATE_RETURN;
		public const int Scouting = Army.ARMY_STATE_SPY;
	}
}
