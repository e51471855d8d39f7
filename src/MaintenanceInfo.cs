/// <summary>
/// Plain data holder; each field has a one-letter StringKey, as in BonusCatalog.
/// </summary>
public sealed class MaintenanceInfo
{
    [StringKey("A")]
    public string name;

    [StringKey("B")]
    public System.DateTime igl;

    [StringKey("C")]
    public System.DateTime igm;

    [StringKey("D")]
    public bool ign;

    /// <summary>
    /// The continent id (name), the start (igl), the end (igm) and whether it has no end (ign),
    /// under the callers' names.
    /// </summary>
    [Singleton]
    public string igk { get { return name; } }

    [Singleton]
    public System.DateTime StartTime { get { return igl; } }

    [Singleton]
    public System.DateTime UtcMaintenanceStart { get { return igl; } }

    [Singleton]
    public System.DateTime EndTime { get { return igm; } }

    [Singleton]
    public System.DateTime UtcMaintenanceEnd { get { return igm; } }

    [Singleton]
    public bool IsOpenEnded { get { return ign; } }
}
