/// <summary>
/// Server request that sends a DeviceInfoRequest and expects a FullSyncResponse, built with code 1
/// and the name "equip_strengthen", with error display turned off.
/// </summary>
public sealed class ShopInitRequest : ServerRequest<DeviceInfoRequest, FullSyncResponse>
{
    public ShopInitRequest() : base(1, "equip_strengthen")
    {
        this.SetShowErrors(false);
    }
}
