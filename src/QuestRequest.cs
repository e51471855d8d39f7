using Mineria.Network;
using SH.Model;

/// <summary>
/// Represents a quest API call that does not show errors.
/// </summary>
public sealed class QuestRequest : ServerRequest<TroopTransferRequest, ArmyBattleResponse>
{
    #region Constructors

    /// <see cref="ServerRequest{TRequest, TResponse}"/>
    public QuestRequest()
        : base(516, StringTable.Get(-474690241))
    {
        // Failures of this call are not shown to the player.
        SetShowErrors(false);
    }

    #endregion
}
