using System;

/// <summary>
/// Fields are serialized under their StringKey letters, so changing a letter breaks the mapping of
/// existing data.
/// </summary>
public sealed class ChatReportInfo
{
    [StringKey("A")]
    public string Label;
    [StringKey("B")]
    public DateTime Timestamp;
    [StringKey("C")]
    public int Count;
    [StringKey("D")]
    public long Bytes;
    [StringKey("E")]
    public int Tier;
    [StringKey("F")]
    public long Limit;

    /// <summary>
    /// Other names of the fields, in their order.
    /// </summary>
    [Singleton] public DateTime cby { get { return Timestamp; } }
    [Singleton] public int cbz { get { return Count; } }
    [Singleton] public long cca { get { return Bytes; } }
    [Singleton] public int ccb { get { return Tier; } }
    [Singleton] public long ccc { get { return Limit; } }
}
