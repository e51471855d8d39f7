/*
 * Declares a server request that sends TroopTransferRequest and expects ArmyBattleResponse, with
 * code 514.
 */
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed class SyncRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    public SyncRequest() : base(514, StringTable.Get(-474690105))
    {
    }
}
