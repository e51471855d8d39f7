/*
 * A response payload extending BaseResponse. Its fields carry player, lord, armies, buildings,
 * reward and status data, each mapped to a single-letter StringKey from A to M. Each key has to
 * match the key used by the sender.
 */
using System;
using SH.Model;
using Mineria.Network;

public class CityOverviewResponse : BaseResponse
{
    [StringKey("A")]
    public Player Player;
    [StringKey("B")]
    public LordInfo Lord;
    [StringKey("C")]
    public Player[] OtherPlayers;
    [StringKey("D")]
    public DateTime ServerTime;
    [StringKey("E")]
    public EmptyHandler Kingdom;
    [StringKey("F")]
    public DialogPanelBase Events;
    [StringKey("G")]
    public string Message;
    [StringKey("H")]
    public Army[] Armies;
    [StringKey("I")]
    public GiftOffer Research;
    [StringKey("J")]
    public string Title;
    [StringKey("K")]
    public RewardBundle Reward;
    [StringKey("L")]
    public ItemInfo2[] Buildings;
    [StringKey("M")]
    public bool IsSuccess;
}
