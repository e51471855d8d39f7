/// <summary>
/// Extends GuildInfo with guild id, second name, member count and level, serialized under keys F to
/// I.
/// </summary>
public sealed class GuildSummary : SH.Model.GuildInfo
{
    [StringKey("F")]
    public long GuildId;

    [StringKey("G")]
    public string GuildName2;

    [StringKey("H")]
    public int MemberCount;

    [StringKey("I")]
    public int Level;
}
