/// <summary>
/// Pairs a ProfileUpdateRequest body with a PlayerSyncResponse reply, using base number 907.
/// </summary>
public sealed class ProductTable : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
    public ProductTable() : base(907, StringTable.igx(-474687149)) {}
}
