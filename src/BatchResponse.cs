/*
 * Response body carrying three arrays, each mapped to a short serialized key.
 */
using Mineria.Network;

public sealed class BatchResponse : BaseResponse
{
    [StringKey("B")]
    public TimedEvent[] Entries;

    [StringKey("C")]
    public RecordEntry[] Details;

    [StringKey("D")]
    public GuildMember[] Summaries;
}
