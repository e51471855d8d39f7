/// <summary>
/// Defines a server request that shows no errors.
/// </summary>
public sealed class ResearchStatusRequest : ServerRequest<DeviceInfoRequest, FullSyncResponse>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResearchStatusRequest"/>
    /// class.
    /// </summary>
    public ResearchStatusRequest()
        : base(2, StringTable.igx(-474690665))
    {
        // Errors from this request are not shown to the user.
        SetShowErrors(false);
    }
}
