/// <summary>
/// A ServerRequest from ProfileUpdateRequest to PlayerSyncResponse, built with 942 and a
/// string-table name.
/// </summary>
public sealed class BoundListView : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public BoundListView() : base(942, StringTable.Get(-474686328))
    {
    }
}
