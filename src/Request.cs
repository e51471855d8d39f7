using Mineria.Network;

/// <summary>
/// Request with the action id 401.
/// </summary>
public sealed class DataSyncRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    /// <summary>
    /// Instantiates a new instance of DataSyncRequest.
    /// </summary>
    public DataSyncRequest() : base(401, StringTable.igx(-474692775)) { }

} // End of class: DataSyncRequest

/// <summary>
/// Request with the action id 921.
/// </summary>
public sealed class RequestOne : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    /// <summary>
    /// Instantiates a new instance of RequestOne.
    /// </summary>
    public RequestOne() : base(921, StringTable.igx(-474686364)) { }

} // End of class: RequestOne

/// <summary>
/// Request with the action id 406.
/// </summary>
public sealed class RequestTwo : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    /// <summary>
    /// Instantiates a new instance of RequestTwo.
    /// </summary>
    public RequestTwo() : base(406, StringTable.igx(-474692734)) { }

} // End of class: RequestTwo

/// <summary>
/// Request with the action id 4, sent without showing errors.
/// </summary>
public sealed class RequestThree : ServerRequest<BaseRequest, SyncResponse>
{
    /// <summary>
    /// Instantiates a new instance of RequestThree.
    /// </summary>
    public RequestThree() : base(4, StringTable.igx(-474690438))
    {
        // Errors are not shown for this request, so a failure produces no dialog.
        SetShowErrors(false);
    }

} // End of class: RequestThree
