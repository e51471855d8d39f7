/*
 * Binds a reusable list row to a data object. Setting Data moves the property-change subscription
 * to the new object and redraws the row. When the data is a Player, the row shows nameplate,
 * level, portrait, guild line and selection sprite, and looks up the current player's first
 * referral gift for that user. While such a gift exists, the row takes per-second updates that
 * show the time left. Once the gift expires, the gift icon is grayed and the row stops updating.
 */
using System;
using System.ComponentModel;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

/// <summary>
/// List item that shows a player with level, guild and a pending referral gift.
/// </summary>
internal sealed class PlayerListItem : UIControl, IVirtualizedListItem, IUpdatable
{
    private UIWidget _item;
    /// <summary>
    /// May hold any object: only Player instances are drawn, and only ObservableEntity instances
    /// are observed.
    /// </summary>
    private object _data;
    private int _index;
    private int _total;
    private LordNameplate _nameplate;
    private UIButton _button;
    private UILabel _guildLabel;
    private UILabel _levelLabel;
    private UILabel _giftTimeLabel;
    private UIPrefabLoader _portraitLoader;
    /// <summary>
    /// First referral gift for the shown player, or null; OnUpdate does nothing while it is null.
    /// </summary>
    private GiftOffer _gift;

    public void OnUpdate()
    {
        if (_gift != null)
        {
            if (!_gift.IsReferralGiftExpired)
            {
                // Remaining time is the daily reset length minus the time since the gift was
                // created. Example: a reset of 86400 s and a gift created 3600 s ago leave 82800
                // s.
                float remaining = GameSettings2.Current.DailyResetSeconds - (float)(ServerClock.GetServerNow() - _gift.CreatedAt).TotalSeconds;
                _giftTimeLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474644993), new object[] { TextHelper.FormatSecondsAs(remaining, TextHelper.DurationFormat.Default) });
            }
            else
            {
                _giftTimeLabel.text = Localization.Get(StringTable.igx(-474645040));
                MineriaExtensions.Grayscale(MineriaExtensions.GetChild(UIObject, new object[] { StringTable.igx(-474632861), StringTable.igx(-474638626) }), _gift.IsReferralGiftExpired);
                // After expiry the callback is removed; a later _Refresh registers it again if a
                // gift is found.
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            }
        }
    }

    public PlayerListItem(GameObject itemObject, ListItemAction action) : base(itemObject)
    {
        _item = UIObject.GetComponent<UIWidget>();
        _button = UIObject.GetComponent<UIButton>();
        _nameplate = new LordNameplate(UIObject.GetChild("Player Info"));
        _guildLabel = UIObject.GetChild<UILabel>("Guild");
        _levelLabel = UIObject.GetChild<UILabel>("Level");
        _giftTimeLabel = UIObject.GetChild<UILabel>("Gift Time");
        _portraitLoader = UIObject.GetChild<UIPrefabLoader>("Portrait");
        // The click handler passes this row, not the clicked object, to the action.
        UIObject.GetEventListener().onClick = go => action(this);
    }

    public UIWidget Item
    {
        get
        {
            return _item;
        }
    }

    public object Data
    {
        get
        {
            return _data;
        }
        set
        {
            // Reference comparison: assigning the same object again neither resubscribes nor
            // redraws. Unsubscribing before the assignment removes the handler from the old
            // object.
            if (_data != value)
            {
                _Unsubscribe();
                _data = value;
                _Subscribe();
                _Refresh();
            }
        }
    }

    public int Index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;
        }
    }

    public int Total
    {
        get
        {
            return _total;
        }
        set
        {
            _total = value;
        }
    }

    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        // Assigning null unsubscribes from the old entity; _Refresh then draws nothing.
        Data = null;
        base._DisposeInternal();
    }

    private void _Subscribe()
    {
        ObservableEntity entity = _data as ObservableEntity;
        if (entity != null)
        {
            entity.PropertyChanged += _OnDataPropertyChanged;
        }
    }

    private void _Unsubscribe()
    {
        ObservableEntity entity = _data as ObservableEntity;
        if (entity != null)
        {
            entity.PropertyChanged -= _OnDataPropertyChanged;
        }
    }

    private void _OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        _Refresh();
    }

    private void _Refresh()
    {
        Player player = _data as Player;
        if (player != null)
        {
            _nameplate.SetLordInfo(SH.Model.LordInfo.FromUser(player));
            _levelLabel.text = player.Level.ToString();
            _portraitLoader.Prefab = player.PortraitPrefab;
            _gift = null;
            // The gift and callback are reset on every refresh, so a row reused for another player
            // does not keep counting the old gift.
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);

            GameObject giftIcon = MineriaExtensions.GetChild(UIObject, new object[] { StringTable.igx(-474632861), StringTable.igx(-474638626) });
            giftIcon.SetActive(false);
            GiftOffer[] gifts = Player.Current.Gifts.GetReferralRewardsByUser(player.Id);
            if (gifts != null && gifts.Length > 0)
            {
                _gift = gifts[0];
            }
            if (_gift != null)
            {
                giftIcon.SetActive(true);
                MineriaExtensions.Grayscale(giftIcon, _gift.IsReferralGiftExpired);
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
                // Called at once so the time label is filled without waiting for the first tick.
                OnUpdate();
            }

            if (player.GuildInfo != null)
            {
                _guildLabel.text = string.Format(StringTable.igx(-474646868), player.GuildInfo.GuildName, player.GuildInfo.GuildShortCode, player.Continent.KingdomId);
            }
            else
            {
                _guildLabel.text = string.Format(StringTable.igx(-474646857), player.Continent.KingdomId);
            }

            // Selected rows use the pressed sprite for the normal and hover states; all other rows
            // use one fixed sprite name.
            if (player.IsSelected)
            {
                _button.normalSprite = _button.hoverSprite = _button.pressedSprite;
            }
            else
            {
                _button.normalSprite = _button.hoverSprite = StringTable.igx(-474632732);
            }
        }
    }

    public delegate void ListItemAction(PlayerListItem item);
}
