/*
 * Binds one guild row of a virtualized list. Setting Data moves the property-change subscription
 * from the old object to the new one and redraws the row, and every later change notice from the
 * bound entity redraws it again. RefreshView draws only when the data is a Guild and the emblem
 * view still exists. It fills the emblem, name, members, honor, kingdom, faction icon and the
 * select button sprites. A click on the root object passes this row to the handler given at
 * construction.
 */
using System.ComponentModel;
using UnityEngine;

public sealed class GuildListItem2 : Mineria.GUI.UIControl, Mineria.GUI.IVirtualizedListItem
{
    protected UIWidget ItemRoot;
    protected object boundData;
    private int _index;
    private int _total;
    private EmblemView _emblemView;
    private UILabel _nameLabel;
    protected UILabel memberLabel;
    protected UILabel honorLabel;
    private UILabel _kingdomLabel;
    private UIButton _selectButton;
    protected Mineria.GUI.UIPrefabLoader prefabLoader;

    public GuildListItem2(UnityEngine.GameObject itemObject, ItemClickHandler clickHandler) : base(itemObject)
    {
        ItemRoot = UIObject.GetComponent<UIWidget>();
        _selectButton = UIObject.GetComponent<UIButton>();
        _emblemView = new EmblemView(UIObject.GetChild("Emblem"));
        _nameLabel = UIObject.GetChild<UILabel>("Name");
        memberLabel = UIObject.GetChild<UILabel>("Members");
        honorLabel = UIObject.GetChild<UILabel>("Honor");
        _kingdomLabel = UIObject.GetChild<UILabel>("Kingdom");
        prefabLoader = UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("Faction");
        // The lambda captures this, so the handler receives the row object rather than the clicked
        // GameObject.
        UIObject.GetEventListener().onClick = go => clickHandler(this);
    }

    public UIWidget Item
    {
        get
        {
            return ItemRoot;
        }
    }

    public object Data
    {
        get
        {
            return boundData;
        }
        set
        {
            // Comparison is by reference, so assigning the same object again causes no second
            // subscription or redraw. The order matters: _Unsubscribe must see the old boundData
            // and _Subscribe the new one.
            if (boundData != value)
            {
                _Unsubscribe();
                boundData = value;
                _Subscribe();
                RefreshView();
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
        // Going through the setter unsubscribes from the bound entity before the emblem view is
        // destroyed. Otherwise the entity's event would keep a delegate pointing at this row.
        Data = null;
        ResourceHelper.DestroyAndClear(ref _emblemView);
        base._DisposeInternal();
    }

    private void _Subscribe()
    {
        // Only ObservableEntity data is watched, so other data is drawn once when bound and never
        // redrawn.
        Mineria.Data.ObservableEntity entity = boundData as Mineria.Data.ObservableEntity;
        if (entity != null)
        {
            entity.PropertyChanged += new PropertyChangedEventHandler(_OnDataPropertyChanged);
        }
    }

    private void _Unsubscribe()
    {
        Mineria.Data.ObservableEntity entity = boundData as Mineria.Data.ObservableEntity;
        if (entity != null)
        {
            // A fresh delegate with the same target and method removes the one added in
            // _Subscribe, because delegates compare equal by target and method.
            entity.PropertyChanged -= new PropertyChangedEventHandler(_OnDataPropertyChanged);
        }
    }

    private void _OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RefreshView();
    }

    protected void RefreshView()
    {
        Guild guild = boundData as Guild;
        // After disposal _emblemView is null, so late change notices do nothing. Non-Guild data
        // leaves the labels unchanged.
        if (guild != null && _emblemView != null)
        {
            _emblemView.SetEmblem(Emblem.FromPacked(guild.CoA));
            _nameLabel.text = string.Format(Localization.Get(StringTable.igx(-474639985)), guild.Name, guild.ShortCode);
            string memberFormat;
            // The setting only chooses between two formats. Both receive the same four arguments:
            // leader, member count, ListPageSize and gift level, in that order.
            if (GameSettings2.Current.GuildGiftDisabled)
            {
                memberFormat = StringTable.igx(-474639768);
            }
            else
            {
                memberFormat = StringTable.igx(-474639795);
            }
            memberLabel.text = TextHelper.FormatLocalized(memberFormat, new object[] { guild.Leader, guild.MemberCount, GameSettings2.Current.ListPageSize, guild.GiftLevel });
            honorLabel.text = guild.Honor.ToString(StringTable.igx(-474631807));
            _kingdomLabel.text = guild.Continent.KingdomName;
            prefabLoader.Prefab = Player.GetFactionIconName(guild.Faction);
            if (guild.IsSelected)
            {
                // A selected guild uses the pressed sprite for its normal and hover states as
                // well. Deselecting sets both states back to a single fixed sprite name.
                _selectButton.normalSprite = _selectButton.hoverSprite = _selectButton.pressedSprite;
            }
            else
            {
                _selectButton.normalSprite = _selectButton.hoverSprite = StringTable.igx(-474632732);
            }
        }
    }

    public delegate void ItemClickHandler(GuildListItem2 item);
}
