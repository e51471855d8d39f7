/*
 * Request body that reports details of the device: a long Timestamp followed by twenty-nine string
 * fields, from model and system version through tokens, network, battery and timezone. Each field
 * carries a short StringKey name, running A to Z and then AA to AD. DeviceInfoHandler sends it and
 * expects a FullSyncResponse.
 */
using Mineria.Network;

/// <summary>
/// Every field except Timestamp is a string, so numeric details such as Memory or Battery travel as
/// text.
/// </summary>
public sealed class DeviceInfoRequest : BaseRequest
{
    #region Object fields
    [StringKey("A")]
    public long Timestamp;
    [StringKey("B")]
    public string Model;
    [StringKey("C")]
    public string SystemVersion;
    [StringKey("D")]
    public string Carrier;
    [StringKey("E")]
    public string Language;
    [StringKey("F")]
    public string Country;
    [StringKey("G")]
    public string AdvertisingId;
    [StringKey("H")]
    public string BundleId;
    [StringKey("I")]
    public string Resolution;
    [StringKey("J")]
    public string Memory;
    [StringKey("K")]
    public string Processor;
    [StringKey("L")]
    public string GraphicsDevice;
    [StringKey("M")]
    public string DeviceToken;
    [StringKey("N")]
    public string PushToken;
    [StringKey("O")]
    public string Manufacturer;
    [StringKey("P")]
    public string Brand;
    [StringKey("Q")]
    public string Hardware;
    [StringKey("R")]
    public string OsName;
    [StringKey("S")]
    public string OsBuild;
    [StringKey("T")]
    public string Kernel;
    [StringKey("U")]
    public string Serial;
    [StringKey("V")]
    public string Uuid;
    [StringKey("W")]
    public string Fingerprint;
    [StringKey("X")]
    public string Network;
    [StringKey("Y")]
    public string Battery;
    [StringKey("Z")]
    public string Timezone;
    [StringKey("AA")]
    public string Provider;
    [StringKey("AB")]
    public string Bootloader;
    [StringKey("AC")]
    public string Locale2;
    [StringKey("AD")]
    public string Extra;
    #endregion
}
