/*
 * Response type that adds a battle report and player save data to the base response fields.
 */
using Mineria.Network;

public sealed class ResultResponse : BaseResponse
{
	[StringKey("A")]
	public BattleReport Result;

	[StringKey("B")]
	public PlayerSaveData Details;
}
