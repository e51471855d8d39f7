/// <summary>
/// Unit definition record with four integer stats, key, description, icon, cost and requirement
/// records, each mapped to a single-letter StringKey; Name localizes KeyName on every read.
/// </summary>
public sealed class UnitTemplate
{
    [StringKey("A")]
    public int PrimaryStat;
    [StringKey("B")]
    public int SecondaryStat;
    [StringKey("C")]
    public int TertiaryStat;
    [StringKey("D")]
    public int QuaternaryStat;
    [StringKey("E")]
    public string KeyName;
    [StringKey("F")]
    public string Description;
    [StringKey("G")]
    public string IconName;
    [StringKey("H")]
    public long Cost;
    [StringKey("I")]
    public CounterRecord[] Requirements;

    [Singleton]
    public string Name
    {
        get { return Localization.Get(KeyName); }
    }
}
