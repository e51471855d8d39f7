/*
 * ServerRequest built with base arguments 512 and "V.A.", with error display turned off.
 */
using Mineria.Data;

public sealed class GuildActionRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public GuildActionRequest() : base(512, "V.A.")
    {
        base.SetShowErrors(false);
    }
}
