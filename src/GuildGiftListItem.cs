/*
 * Shows one guild summary as a virtualized list row: rank, id, emblem, info text and gem-reward
 * line. A button hands this item to the supplied action. MeasureSize, _UpdateItem and width
 * changes all refill the labels from the given or bound data. Height always comes from the widget.
 */
using System;
using UnityEngine;
using Mineria.GUI;

public sealed class GuildGiftListItem : VirtualizedListItem2Base
{
    private UILabel _txtNumber;
    private EmblemView _flagGuild;
    private UILabel _txtGuildInfo;
    private UILabel _txtGems;
    private UILabel _txtGuildId;

    private GameObject _btnInvite;

    public GuildGiftListItem(GameObject parent, Action<GuildGiftListItem> onItemAction)
        : base("GuildGiftListItem", parent)
    {
        _txtNumber = UIObject.GetChild<UILabel>("Number");
        _flagGuild = new EmblemView(UIObject.GetChild("Emblem"));
        _txtGuildInfo = UIObject.GetChild<UILabel>("GuildInfo");
        _txtGems = UIObject.GetChild<UILabel>("Gems");
        _txtGuildId = UIObject.GetChild<UILabel>("GuildId");
        _btnInvite = UIObject.GetChild("butItem");
        // The lambda captures this item, so the action receives whatever data the recycled row
        // holds at click time.
        _btnInvite.GetEventListener().onClick = go => onItemAction(this);
    }

    public override void MeasureSize(object oItem)
    {
        _UpdateMeasuredSize(oItem);
    }

    public override int Width 
    {
        get { return Item.width; }
        set
        {
            Item.width = value;
            _UpdateItem();
        }
    }

    public override int Height 
    {
        get { return Item.height; }
        // Ignores assignments; the height is always the widget's own.
        set { }
    }

    protected override void _UpdateButton()
    {
    }

    protected override void _UpdateItem()
    {
        _UpdateMeasuredSize(Data);
    }

    /// <summary>
    /// Data that is not a GuildSummary leaves every label unchanged.
    /// </summary>
    private void _UpdateMeasuredSize(object oItem)
    {
        if (oItem is GuildSummary)
        {
            GuildSummary guildInfo = oItem as GuildSummary;

            // Index is zero-based, so the first row shows "#1".
            _txtNumber.text = string.Format("#{0}", (Index + 1));

            // Adds group separators, e.g. 12345 becomes "12,345"; with this format an id of 0
            // shows an empty string.
            _txtGuildId.text = guildInfo.GuildId.ToString("#,###");

            _flagGuild.SetEmblem(Emblem.FromPacked(guildInfo.CoA));

            _txtGuildInfo.text = string.Format(Localization.Get("%INVITES_GUILD_INFO%"), guildInfo.GuildName, guildInfo.GuildShortCode);

            string sJoinRewardFormat;

            // GuildGiftDisabled switches to the disabled text; both keys receive GuildName2,
            // member count, list page size and level.
            if (GameSettings2.Current.GuildGiftDisabled)
            {
                sJoinRewardFormat = "%INVITES_GEM_REWARD_DISABLED%";
            }
            else
            {
                sJoinRewardFormat = "%INVITES_GEM_REWARD%";
            }

            _txtGems.text = TextHelper.FormatLocalized(sJoinRewardFormat, new object[] { guildInfo.GuildName2, guildInfo.MemberCount, GameSettings2.Current.ListPageSize, guildInfo.Level });

            WidgetLayoutHelper.ResetAnchors(UIObject.GetChild("butItem"));
        }
    }
}
