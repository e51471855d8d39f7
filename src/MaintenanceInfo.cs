/// <summary>
/// Plain data holder; each field has a one-letter StringKey, as in BonusCatalog.
/// </summary>
public sealed class MaintenanceInfo
{
    [StringKey("A")]
    public string name;

    [StringKey("B")]
    public System.DateTime startTime;

    [StringKey("C")]
    public System.DateTime endTime;

    [StringKey("D")]
    public bool enabled;
}
