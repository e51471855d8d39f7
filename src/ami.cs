/// <summary>
/// Army states as AttackTargetAction reads them, by the values of Army's ARMY_STATE constants.
/// </summary>
public enum ami
{
	Reinforcing = SH.Model.Army.ARMY_STATE_STATION,
	MarchingAttackCity = SH.Model.Army.ARMY_STATE_ATTACK,
	Marching = SH.Model.Army.ARMY_STATE_MARCH
}
