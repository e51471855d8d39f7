/*
 * Request body with nine serialized fields keyed A to I. The methods read and write Token,
 * DeviceId, Version and Page directly and without checks; the other fields are reached only
 * through their public members.
 */
using Mineria.Network;

public sealed class ProfileUpdateRequest : BaseRequest
{
    #region Methods
    public int GetVersion()
    {
        return this.Version;
    }
    public void SetVersion(int value)
    {
        this.Version = value;
    }
    public int GetPage()
    {
        return this.Page;
    }
    public void SetPage(int value)
    {
        this.Page = value;
    }
    public string GetToken()
    {
        return this.Token;
    }
    public void SetToken(string value)
    {
        this.Token = value;
    }
    /// <summary>
    /// ReadVersion and WriteVersion use the same Version field as GetVersion and SetVersion.
    /// </summary>
    public int ReadVersion()
    {
        return this.Version;
    }
    public void WriteVersion(int value)
    {
        this.Version = value;
    }
    public string GetDeviceId()
    {
        return this.DeviceId;
    }
    public void SetDeviceId(string value)
    {
        this.DeviceId = value;
    }
    #endregion
    #region Object fields
    [StringKey("A")]
    public string Token;
    [StringKey("B")]
    public string DeviceId;
    [StringKey("C")]
    public int Version;
    [StringKey("D")]
    public string Locale;
    [StringKey("E")]
    public string Platform;
    [StringKey("F")]
    public string Build;
    [StringKey("G")]
    public int Page;
    [StringKey("H")]
    public int PageSize;
    [StringKey("I")]
    public int[] Ids;
    #endregion
}
