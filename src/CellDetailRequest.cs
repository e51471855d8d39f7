/*
 * Typed request sending TroopTransferRequest bodies and receiving ArmyBattleResponse replies.
 */
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
public sealed class CellDetailRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public CellDetailRequest() : base(506, StringTable.Get(-474690219))
    {
    }
}
