/*
 * Ties DeviceInfoRequest to FullSyncResponse through the base ServerRequest and turns error
 * display off.
 */
using Mineria.Network;

using SH.Model;

public sealed class DeviceInfoHandler : ServerRequest<DeviceInfoRequest, FullSyncResponse>
{
    public DeviceInfoHandler()
        : base(3, StringTable.Get(-474690687))
    {
        this.SetShowErrors(false);
    }
}
