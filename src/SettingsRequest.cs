using Mineria.Network;
/// <summary>
/// Represents a request that changes a setting.
/// </summary>
public sealed class SettingsRequest : BaseRequest
{
    #region Fields

    /// <summary>
    /// The keys are the wire names and must stay stable.
    /// </summary>
    [StringKey("A")]
    public string Value;

    [StringKey("B")]
    public bool Enabled;

    #endregion
}
