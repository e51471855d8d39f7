/*
 * Reply payload with a result code, a remaining count and the map cell, guild, profile, rewards,
 * claimed ids, entries, items and logs the server returns. Each field is serialized under a
 * one-letter key.
 */
using System;
using Mineria.Network;

public sealed class GiftResponse : BaseResponse
{
    [StringKey("A")] public int ResultCode;
    [StringKey("B")] public int Remaining;
    [StringKey("C")] public SH.Model.MapCell MapCell;
    [StringKey("D")] public string Message;
    [StringKey("E")] public GiftOffer[] Rewards;
    [StringKey("F")] public SH.Model.GuildInfo Guild;
    [StringKey("G")] public RecordEntry Profile;
    [StringKey("H")] public MapCellRecord[] Entries;
    [StringKey("I")] public DateTime ServerTime;
    [StringKey("J")] public int[] ClaimedIds;
    [StringKey("K")] public SkillProgress[] Items;
    [StringKey("L")] public ChatMessageData[] Logs;
}
