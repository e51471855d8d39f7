/*
 * Plain data record of a label, timestamp, count, byte size, tier and limit, each serialized under
 * a one-letter key.
 */
using System;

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
}
