/*
 * Request body holding a player name, season, count, slot and a LordInfo, keyed A to E.
 */
using Mineria.Network;

using SH.Model;

public sealed class LordInfoRequest : BaseRequest
{
    #region Object fields
    [StringKey("A")]
    public string PlayerName;
    [StringKey("B")]
    public int Season;
    [StringKey("C")]
    public int Count;
    [StringKey("D")]
    public int Slot;
    [StringKey("E")]
    public LordInfo Info;
    #endregion
}
