/// <summary>
/// Renders one gift offer row in a virtualized list and keeps its countdown current. _UpdateItem
/// chooses the visuals from the offer's State (0, 1 or -1), then calls RefreshContent, which writes
/// the description and sizes the list item to the button widget. While State is 0, the row
/// registers with the per-second update stage, so OnUpdate redraws the remaining time. Once State
/// changes, OnUpdate unregisters and rebuilds the whole row. A click on the button passes the row
/// to the callback given at construction.
/// </summary>
public sealed class TimedOfferListItem : Mineria.GUI.VirtualizedListItem2Base, IUpdatable
{
    private UIButton button;
    private UILabel descriptionLabel;
    private ItemSlotView itemSlot;
    /// <summary>
    /// The row has the children of the gift row in ItemView; a tap on its button reports the row.
    /// </summary>
    public TimedOfferListItem(UnityEngine.GameObject parent, ValueCallback<TimedOfferListItem> callback)
        : base(StringTable.Get(-474639067), parent)
    {
        button = MineriaExtensions.GetChild<UIButton>(UIObject, StringTable.Get(-474632861), StringTable.Get(-474640013));
        descriptionLabel = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474638871));
        itemSlot = new ItemSlotView(MineriaExtensions.GetChild<Mineria.GUI.UIPrefabLoader>(UIObject, StringTable.Get(-474638855)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474638855), StringTable.Get(-474635409)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474638855), StringTable.Get(-474635369)));
        CallbackContext context = new CallbackContext();
        context.callback = callback;
        context.owner = this;
        // A separate context object holds the callback and the row, because the listener delegate
        // receives only the clicked GameObject.
        MineriaExtensions.GetEventListener(button.gameObject).onClick = context.OnClick;
    }
    public override void MeasureSize(object data)
    {
        // Data that is not a GiftOffer becomes null here, and RefreshContent then does nothing.
        RefreshContent(data as GiftOffer);
    }
    public override int Width
    {
        get
        {
            return button.GetComponent<UIWidget>().width;
        }
        set
        {
            // The label gets the row width minus 600, divided by its own x scale. A width of 1000
            // at scale 0.5 gives (1000 - 600) / 0.5 = 800.
            descriptionLabel.width = (int)((value - 600) / descriptionLabel.transform.localScale.x);
            _UpdateItem();
        }
    }
    public override int Height
    {
        get
        {
            return button.GetComponent<UIWidget>().height;
        }
        // Height comes from the button widget, so any value set here is ignored.
        set
        {

        }
    }
    public void OnUpdate()
    {
        GiftOffer offer = Data as GiftOffer;
        if(offer != null)
        {
            if(offer.State == 0)
            {
                // Remaining time is CreatedAt plus one day minus server now. Created at 08:00 with
                // the server at 20:00 the same day gives 12 hours.
                descriptionLabel.text = string.Format(StringTable.Get(-474637425), TextHelper.FormatLocalized(StringTable.Get(-474637418), new object[]
                {
                    TextHelper.FormatDuration(offer.CreatedAt.AddDays(1d) - ServerClock.GetServerNow())
                }));
            }
            else
            {
                // Once the offer leaves State 0, the countdown stops and the row is rebuilt for
                // the new state. RefreshContent calls back here only in State 0, so this path does
                // not loop.
                Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
                _UpdateItem();
            }
        }
    }
    protected override void _DisposeInternal()
    {
        // Unregistering here keeps the update manager from calling OnUpdate on a disposed row.
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
    }
    protected override void _UpdateButton()
    {
        
    }
    protected override void _UpdateItem()
    {
        GiftOffer offer = Data as GiftOffer;
        if(offer != null)
        {
            MineriaExtensions.GetChild(UIObject, StringTable.Get(-474624897)).SetActive(true);
            MineriaExtensions.GetChild(UIObject, StringTable.Get(-474639621)).SetActive(false);
            MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get(-474639079)).text = offer.Name;
            // Clears the slot first so a row reused for another offer does not keep the old item.
            // The slot is filled again only for a non-zero State that has items.
            itemSlot.SetItem(null);
            if(offer.State == 0)
            {
                // In State 0, the offer's Title goes into the same prefab loader child that the
                // item slot was built on.
                MineriaExtensions.GetChild<Mineria.GUI.UIPrefabLoader>(UIObject, StringTable.Get(-474638855)).Prefab = offer.Title;
            }
            else if(offer.Items != null && offer.Items.Length > 0)
            {
                for(int i = 0; i < offer.Items.Length; i++)
                {
                    // Shows the first item whose Type is not 71 and stops there. If every item has
                    // that type, the slot stays empty.
                    if(offer.Items[i].Type != 71)
                    {
                        itemSlot.SetItem(offer.Items[i].Info);
                        break;
                    }
                }
            }
            switch(offer.State)
            {
                case 0:
                {
                    MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013),
                        StringTable.Get(-474624785)
                    }).text = Localization.Get(StringTable.Get(-474637199));
                    MineriaExtensions.GetChild<UISprite>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013)
                    }).spriteName = StringTable.Get(-474637241);
                    MineriaExtensions.Grayscale(MineriaExtensions.GetChild(UIObject, StringTable.Get(-474638855)), false);
                    // Only State 0 registers for per-second updates. The other cases unregister,
                    // so a reused row stops ticking.
                    Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
                    break;
                }
                case 1:
                {
                    MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013),
                        StringTable.Get(-474624785)
                    }).text = Localization.Get(StringTable.Get(-474637269));
                    MineriaExtensions.GetChild<UISprite>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013)
                    }).spriteName = StringTable.Get(-474624671);
                    MineriaExtensions.Grayscale(MineriaExtensions.GetChild(UIObject, StringTable.Get(-474638855)), false);
                    Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
                    break;
                }
                case -1:
                {
                    MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013),
                        StringTable.Get(-474624785)
                    }).text = Localization.Get(StringTable.Get(-474637269));
                    MineriaExtensions.GetChild<UISprite>(UIObject, new object[]
                    {
                        StringTable.Get(-474632861),
                        StringTable.Get(-474640013)
                    }).spriteName = StringTable.Get(-474624649);
                    // State -1 is the only case that greys out the item child.
                    MineriaExtensions.Grayscale(MineriaExtensions.GetChild(UIObject, StringTable.Get(-474638855)), true);
                    Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
                    break;
                }
            }
            RefreshContent(offer);
        }
        else
        {
            // With no offer data, the child shown for offers is hidden and the alternate child is
            // shown instead.
            MineriaExtensions.GetChild(UIObject, StringTable.Get(-474624897)).SetActive(false);
            MineriaExtensions.GetChild(UIObject, StringTable.Get(-474639621)).SetActive(true);
        }
    }
    private void RefreshContent(GiftOffer offer)
    {
        if(offer != null)
        {
            switch(offer.State)
            {
                case 0:
                {
                    // OnUpdate writes the countdown text, since the State 0 description depends on
                    // time.
                    OnUpdate();
                    break;
                }
                case 1:
                {
                    descriptionLabel.text = offer.GetItemsText(true);
                    break;
                }
                case -1:
                {
                    // State -1 joins the items text and a localized string through a format
                    // string.
                    descriptionLabel.text = string.Format(StringTable.Get(-474637250), offer.GetItemsText(true), Localization.Get(StringTable.Get(-474635502)));
                    break;
                }
            }
            WidgetLayoutHelper.ResetAnchors(UIObject);
            WidgetLayoutHelper.ResetAnchors(UIObject);
            // The list item takes the button widget's size, which is also what Width and Height
            // report.
            UIWidget widget = button.GetComponent<UIWidget>();
            Item.width = widget.width;
            Item.height = widget.height;
        }
    }
    private sealed class CallbackContext
    {
        internal ValueCallback<TimedOfferListItem> callback;
        internal TimedOfferListItem owner;

        internal void OnClick(UnityEngine.GameObject go)
        {
            callback(owner);
        }
    }
}
