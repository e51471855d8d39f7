/*
 * A panel listing the players the current player referred, with labels for the referral count and
 * points. The constructor lays out the bar, binds the list to an observable source, subscribes to
 * changes on the player and the player's gifts, fills the labels and requests the list from the
 * server. ItemsChanged fills the list from a server reply. It runs again when a watched property
 * changes, with the rows re-stamped and re-sorted. Selecting a row marks it as the only selected
 * player and raises the panel's selection event, which outside code can join through the listener
 * methods.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

internal sealed class ReferralGiftPanel : UIControl
{
    VirtualizedListView _grid;
    UISprite _attentionSprite;
    UILabel _attentionLabel;
    UILabel _attentionTitleLabel;
    ObservableList<Player> _itemSource = null;
    static Comparison<Player> _comparison;
    private DisposableEvent _MallCategorySelected = new DisposableEvent();

    public ReferralGiftPanel(GameObject parent):base(StringTable.Get(-474644664), parent)
    {
        Vector2 worldSize = AppEnvironment.GetManualScreenSize();
        UIWidget FourElementBar = UIObject.GetChild<UIWidget>(StringTable.Get(-474624897));
        // The bar is 580 units narrower than the screen: a width of 1280 gives 700. Its y position
        // is half the height minus 740, so a height of 720 gives -380.
        FourElementBar.width = (int)(worldSize.x - 580);
        FourElementBar.transform.localPosition = new Vector3(0,worldSize.y / 2 - 120 - 500 - 120,0);

        // The source is created before it is bound to the grid, so later Clear and AddRange calls
        // update the list view.
        _itemSource = new ObservableList<Player>();


        _grid = UIObject.GetChild<VirtualizedListView>(StringTable.Get(-474624463), StringTable.Get(-474624897));
        _grid.Factory = new ListItemFactory8(new PlayerListItem.ListItemAction(OnSelectedCategory));
        _grid.Data = _itemSource;

        _attentionTitleLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474624463), StringTable.Get(-474633488), StringTable.Get(-474624785));

        _attentionSprite = _grid.GetChild<UISprite>(StringTable.Get(-474624496));
        _attentionLabel = _grid.GetChild<UILabel>(StringTable.Get(-474639621));
        // This indicator stays visible until the first ItemsChanged call hides it. The empty-list
        // label starts hidden.
        _attentionSprite.gameObject.SetActive(true);
        _attentionLabel.gameObject.SetActive(false);

        UILabel retentionLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474624463), StringTable.Get(-474641432), StringTable.Get(-474635488));
        retentionLabel.text = TextHelper.FormatLocalized(StringTable.Get(-474644693), new object[] { GameSettings2.Current.MaxChatRetention });

        _attentionTitleLabel.text = Localization.Get(StringTable.Get(-474644722));

        // One handler serves both the player and gifts objects and picks what to refresh by
        // property name.
        Player.Current.PropertyChanged += OnUserPropertyChanged;
        Player.Current.Gifts.PropertyChanged += OnUserPropertyChanged;
        // Both calls run once at the start, so the labels and the list are filled without waiting
        // for a change.
        OnUserPropertyChanged();
        UpdateItems();
    }

    public void AddSelectionListener(ValueCallback<PlayerListItem> listener)
    {
        _MallCategorySelected.Register(listener);
    }
    public void RemoveSelectionListener(ValueCallback<PlayerListItem> listener)
    {
        _MallCategorySelected.Unregister(listener);
    }

    private void OnUserPropertyChanged()
    {
        var textLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474641432), StringTable.Get(-474644719), StringTable.Get(-474639961));
        // The label shows the referred user count together with the same maximum retention setting
        // used elsewhere in the panel.
        textLabel.text = TextHelper.FormatLocalized(StringTable.Get(-474644509), new object[] { Player.Current.ReferredUserCount, GameSettings2.Current.MaxChatRetention });

        var pointLabel = UIObject.GetChild<UILabel>(StringTable.Get(-474641432), StringTable.Get(-474640052), StringTable.Get(-474639961));
        pointLabel.text = Player.Current.Gifts.ReferralPoints.ToString(StringTable.Get(-474631807));
    }

    private void OnUserPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Returns early because a change can arrive after disposal, when the labels and grid are
        // gone.
        if (IsDisposed)
        {
            return;
        }
        var props = new PropertyNameCollection(args);
        if (props.Contains(StringTable.Get(-474644539)))
        {
            UpdateItems();
        }

        if (props.Contains(StringTable.Get(-474645201)))
        {
            // Takes a snapshot and clears the list now, then rebuilds it from the snapshot on a
            // later update. The rebuild re-stamps and re-sorts the same players without a server
            // call.
            var itemState = _itemSource.ToArray();
            _itemSource.Clear();
            UpdateManager.BeginInvoke(()=>{this.ItemsChanged(itemState);});
        }

        // Either of the two names refreshes the labels.
        if (props.Contains(StringTable.Get(-474642840), StringTable.Get(-474644567)))
        {
            this.OnUserPropertyChanged();
        }
    }

    void UpdateItems()
    {
        // The reply arrives later through ResponseResult. Only a successful reply changes the
        // list.
        new ProtocolCommand141().WithRequest(new AccountRequestBody()).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(ResponseResult));
    }

    protected override void _DisposeInternal()
    {
        // Disposes the selection event and unsubscribes from both sources before the grid is
        // destroyed.
        _MallCategorySelected.Dispose();
        Player.Current.PropertyChanged -= OnUserPropertyChanged;
        Player.Current.Gifts.PropertyChanged -= OnUserPropertyChanged;
        
        ResourceHelper.DestroyAndClear(ref _grid);
        
        base._DisposeInternal();
    }

    private void OnSelectedCategory(PlayerListItem adaptiveListItem)
    {
        var attentionDataTmp = adaptiveListItem.Data as Player;
        if (attentionDataTmp != null)
        {
            // Marks the new row before clearing others. Only rows that are selected and not this
            // one are changed, so the choice stays single.
            attentionDataTmp.IsSelected = true;
            for(int i = 0; i < _itemSource.Count; i++)
            {
                if(_itemSource[i].IsSelected && _itemSource[i] != attentionDataTmp)
                {
                    _itemSource[i].IsSelected = false;
                }
            }
        }
        // Listeners are called even when the row's data is not a player.
        _MallCategorySelected.Invoke(adaptiveListItem);
    }

    private void ItemsChanged(Player[] items)
    {
        // A server reply or a deferred rebuild can arrive after disposal, so this returns without
        // touching the widgets.
        if(_isDisposed)
        {
            return;
        }

        _attentionSprite.gameObject.SetActive(false);
        _itemSource.Clear();

        for (int i = 0; i < items.Length; i++)
        {
            // Each player's registration time is replaced with the time of their first referral
            // reward, when they have one. This changes the passed array in place.
            var refItems = Player.Current.Gifts.GetReferralRewardsByUser(items[i].Id);
            if(refItems != null && refItems.Length > 0)
            {
                items[i].registeredAt = refItems[0].CreatedAt;
            }
        }

        if(_comparison == null)
        {
            // The comparer is created once and shared by all panels. It sorts by registration time
            // with the latest first.
            _comparison = (Player x, Player y)=>
            {
                return y.registeredAt.CompareTo(x.registeredAt);
            };
        }
        // Sorting happens before the items are added, so the list receives them already in order.
        System.Array.Sort(items, _comparison);
        _itemSource.AddRange(items);

        // An empty reply also clears the list and hides the indicator.
        if (items.Length == 0)
        {
            //没有数据
            _attentionLabel.gameObject.SetActive(true);
            _attentionLabel.text = Localization.Get(StringTable.Get(-474643245));
        }
    }

    private void ResponseResult(BuildingUpgradeCompletedTask response, ManagedSocket web)
    {
        if (BaseResponse.SUCCESS(response))
        {
            ItemsChanged(response.OtherPlayers);
        }
    }
}
