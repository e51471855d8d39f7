/*
 * Declares the server request code 511, sending TroopTransferRequest and expecting
 * ArmyBattleResponse.
 */
using Mineria.Network;
using Mineria.Utils;
using SH;
using SH.Controller;
using SH.Model;

public sealed class BattleRequest2 : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
	public BattleRequest2(): base(511, StringTable.igx(-474690151))
	{
		return;
	}
}
