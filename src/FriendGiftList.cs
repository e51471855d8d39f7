/*
 * Shows the player's friend gifts in a virtualized list and keeps it in step with later changes to
 * Player.Current.Gifts.FriendGift. Picking a gift opens the referral gift dialog with nothing in
 * it, then asks the server about that offer and shows the result in the dialog once the reply
 * arrives.
 */
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class FriendGiftList : UIControl {
  private VirtualizedListView listView;
  private ObservableList<GiftOffer> gifts; // FriendGift

  public FriendGiftList(GameObject a, UIScrollView b)
    : base("FreeGiftsDialogControl", a) {
      gifts = new ObservableList<GiftOffer>();
      if (Player.Current.Gifts.FriendGift != null) {
        gifts.AddRange(Player.Current.Gifts.FriendGift);
      }
      // Only the constructor adds this null placeholder, and OnGiftsChanged refills the list
      // without it.
      if (gifts.Count == 0) {
        gifts.Add(null); // Create "Empty" placeholder
      }
      // Create list
      listView = MineriaExtensions.GetChild<VirtualizedListView>(UIObject, "ScrollView", "Grid");
      listView.ScrollView = b;
      listView.Panel = b.GetComponent<UIPanel>();
      listView.Data = gifts;
      listView.Factory = new ListItemFactory13(new ValueCallback<ListItemView>(OnGiftSelected));
      // Width is the manual screen width less 580 and height is the manual screen height less 128.
      listView.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580.0f, 128.0f); // Height - Top / Bottom / Padding
      // Hook
      Player.Current.Gifts.PropertyChanged += OnGiftsChanged;
    }
  protected override void _DisposeInternal() {
    // The handler is removed before the list is destroyed, so a later change cannot refill a
    // destroyed list.
    Player.Current.Gifts.PropertyChanged -= OnGiftsChanged;
    ResourceHelper.DestroyAndClear(ref listView);
    ResourceHelper.DestroyAndClear(ref gifts);
    base._DisposeInternal();
  }
  private void OnGiftsChanged(object a, PropertyChangedEventArgs b) {
    var c = new PropertyNameCollection(b);
    // Other properties of Gifts are ignored, so only a FriendGift change rebuilds the list.
    if (c.Contains("FriendGift")) {
      // Update FriendGifts
      gifts.Clear();
      if (Player.Current.Gifts.FriendGift != null) {
        gifts.AddRange(Player.Current.Gifts.FriendGift);
      }
    }
  }

  private void OnGiftSelected(ListItemView a) {
    var b = a.Data as GiftOffer;
    // The placeholder's null data fails this check, so picking it does nothing.
    if (b != null) {
      // The gift dialog opens empty and shows the gift the server answers with.
      var c = ReferralGiftDialog.OpenReferralGift((GiftOffer)null);
      var d = new AccountRequestBody();
      d.SetOfferId(b.Id);
      new AsnRequest().WithRequest(d).SetDeferredHandler(delegate(BuildingUpgradeCompletedTask e, ManagedSocket f) {
        // The reply can arrive after the dialog has been closed, so a disposed dialog is left
        // untouched.
        if (Mineria.Network.BaseResponse.SUCCESS(e) && !c.IsDisposed) {
          c.SetSelection(e.Research);
          AppEnvironment.LogScreenName("DIALOG_POINT_INFO_ENTITY");
        }
      });
    }
  }
}
