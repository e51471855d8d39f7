/*
 * Shows one row of a virtualized list. When the row's data is a GiftOffer it fills in the sender's
 * nameplate, the first item's slot, the items text and how long ago the offer was made; otherwise
 * it switches to an alternate child. The nameplate and item slot are found once in the constructor
 * and reused each time _UpdateItem runs for new data. Clicking the row hands this view to the
 * callback given at construction.
 */
using SH;
using SH.Model;
using UnityEngine;

public sealed class ListItemView : Mineria.GUI.VirtualizedListItemBase
{
    private LordNameplate nameplate;

    private ItemSlotView itemSlot;

    // The prefab's name is not in the sources; it is named after the class.
    public ListItemView(GameObject parent, ValueCallback<ListItemView> callback)
        : base("ListItemView", parent)
    {
        nameplate = new LordNameplate(UIObject.GetChild("Player Info"));
        itemSlot = new ItemSlotView(MineriaExtensions.GetChild<Mineria.GUI.UIPrefabLoader>(UIObject, StringTable.GetString(-474638855)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.GetString(-474638855), StringTable.GetString(-474635409)), MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.GetString(-474638855), StringTable.GetString(-474635369)));
        // The lambda captures this view, so the callback receives the row itself.
        UIObject.GetEventListener().onClick = go => callback(this);
    }

    protected override void _UpdateButton()
    {
    }

    protected override void _UpdateItem()
    {
        // Null data, or data of any other type, takes the else branch below.
        GiftOffer offer = Data as GiftOffer;
        if (offer != null)
        {
            MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474624897)).SetActive(true);
            MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474639621)).SetActive(false);
            nameplate.SetLordInfo(offer.Sender);
            // An offer with no items hides its panel entirely, although the nameplate has already
            // been set.
            if (offer.Items != null && offer.Items.Length > 0)
            {
                itemSlot.SetItem(offer.Items[0].Info);
                MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{
                StringTable.GetString(-474633031), StringTable.GetString(-474639079)}).text = offer.GetItemsText(true);
                // Age is the server's current time minus the offer's creation time, so the text is
                // correct only as of this update and does not refresh by itself.
                MineriaExtensions.GetChild<UILabel>(UIObject, new object[]{
                StringTable.GetString(-474633031), StringTable.GetString(-474622543)}).text = TextHelper.FormatLocalized(StringTable.GetString(-474632806), new object[]{
                    TextHelper.FormatDuration(ServerClock.GetServerNow() - offer.CreatedAt)});
            }
            else
            {
                MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474624897)).SetActive(false);
            }
        }
        else
        {
            MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474624897)).SetActive(false);
            MineriaExtensions.GetChild(UIObject, StringTable.GetString(-474639621)).SetActive(true);
        }
    }
}
