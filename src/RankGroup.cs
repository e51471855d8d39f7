/// <summary>
/// String keys A, B and D map the serialized fields. Key C is not used here.
/// </summary>
public sealed class RankGroup
{
    [StringKey("A")]
    public int order;

    [StringKey("B")]
    public TimedEntry[] entries;

    [StringKey("D")]
    public string label;

    /// <summary>
    /// The names a saved replay is read under: the commands, the tick value and the engine name.
    /// </summary>
    [Singleton] public TimedEntry[] InitSeed { get { return entries; } }
    [Singleton] public int PreRaidSeed { get { return order; } }
    [Singleton] public string Base64Replay { get { return label; } }
}
