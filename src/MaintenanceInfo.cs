/// <summary>
/// Serialized record under keys A to D: a name, two timestamps and a flag.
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
}
