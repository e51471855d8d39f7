/// <summary>
/// Request for command 1300; errors are not shown.
/// </summary>
public sealed class FlaggedPanelRequest : ServerRequest<KeyValueRequest, BatchResponse>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FlaggedPanelRequest"/> class.
    /// </summary>
    public FlaggedPanelRequest()
        : base(1300, StringTable.igx(-474687329))
    {
        // Errors from command 1300 are not shown to the player, so callers must handle a failed
        // response themselves.
        this.SetShowErrors(false);
    }
}


/// <summary>
/// Request for command 109.
/// </summary>
public sealed class SimpleRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleRequest"/> class.
    /// </summary>
    public SimpleRequest()
        : base(109, StringTable.igx(-474693576))
    {
    }
}


/// <summary>
/// Request for command 158.
/// </summary>
public sealed class BuildingRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildingRequest"/> class.
    /// </summary>
    public BuildingRequest()
        : base(158, StringTable.igx(-474691438))
    {
    }
}


/// <summary>
/// Request with a given command and message that returns a base response.
/// </summary>
public class TypedRequest : ServerRequest<CommandBatchRequest, Mineria.Network.BaseResponse>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TypedRequest"/> class.
    /// </summary>
    public TypedRequest(int command, string message)
        : base(command, message)
    {
    }
}
