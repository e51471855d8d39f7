/*
 * ServerRequest built with base arguments 509 and "V.A.", pairing TroopTransferRequest with
 * ArmyBattleResponse.
 */
using Mineria.Data;

public sealed class GuildQueryRequest2 : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public GuildQueryRequest2() : base(509, "V.A.")
    {
    }
}
