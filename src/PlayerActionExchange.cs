using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// Request 138. Server errors are not shown to the player.
/// </summary>
public sealed class PlayerActionExchange : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public PlayerActionExchange() : base(138, StringTable.Get(-474685922))
    {
        SetShowErrors(false);
    }
}
