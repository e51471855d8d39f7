using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;
using SH.Model;

using afy = BlockingDialog;
using da = ListItemFactory13;
using bbn = ListItemView;

/// <summary>
/// Friend gift list kept in sync with the player's gift data.
/// </summary>
public sealed class FriendGiftList : UIControl {
  private VirtualizedListView listView;
  private ObservableList<GiftOffer> gifts; // FriendGift

  public FriendGiftList(GameObject a, UIScrollView b)
    : base("FreeGiftsDialogControl", a) {
      gifts = new ObservableList<GiftOffer>();
      if (Player.Current.Gifts.FriendGift != null) {
        gifts.AddRange(Player.Current.Gifts.FriendGift);
      }
      if (gifts.Count == 0) {
        // The null entry stands for an empty list, so item views must accept null data.
        gifts.Add(null); // Create "Empty" placeholder
      }
      // Create list
      listView = MineriaExtensions.GetChild<VirtualizedListView>(UIObject, "ScrollView", "Grid");
      listView.ScrollView = b;
      listView.Panel = b.GetComponent<UIPanel>();
      listView.Data = gifts;
      listView.Factory = new da(new ValueCallback<bbn>(OnGiftSelected));
      // The view gets the screen size minus 580 by 128 units for the surrounding frame.
      listView.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580.0f, 128.0f); // Height - Top / Bottom / Padding
      // Hook
      Player.Current.Gifts.PropertyChanged += OnGiftsChanged;
    }
  protected override void _DisposeInternal() {
    Player.Current.Gifts.PropertyChanged -= OnGiftsChanged;
    ResourceHelper.DestroyAndClear(ref listView);
    ResourceHelper.DestroyAndClear(ref gifts);
    base._DisposeInternal();
  }
  private void OnGiftsChanged(object a, PropertyChangedEventArgs b) {
    var c = new PropertyNameCollection(b);
    if (c.Contains("FriendGift")) {
      // Update FriendGifts
      gifts.Clear();
      if (Player.Current.Gifts.FriendGift != null) {
        gifts.AddRange(Player.Current.Gifts.FriendGift);
      }
    }
  }

  private void OnGiftSelected(bbn a) {
    // Selecting the null placeholder does nothing.
    var b = a.Data as GiftOffer;
    if (b != null) {
      var c = BlockingDialog.CreateBlockingDialog();
      var d = new AccountRequestBody();
      d.bop(b.Id);
      // The handler runs with whatever response arrives; a null response leaves the blocking
      // dialog untouched.
      new AsnRequest().WithRequest(d).SetFailureHandler(delegate(BuildingUpgradeCompletedTask e, ManagedSocket f) {
        if (e != null) {
          if (e.fu != null && e.fu.fup != null) {
            c.Fleets = e.fu.fup;
          }
          if (e.fs != null) {
            c.fhk = e.fs;
          }
          c.HomeMap = b.cce;
          c.fhn = b.cce;
          // A sender identity is filled in only when the gift carries a non-empty short code.
          if (b.ccg != null && b.ccg.Length > 0) {
            c.fhq = new LordInfo() {
              Name = b.ccf,
              ShortCode = b.ccg
            };
            c.VisibleName = c.fhq.Name;
          }
          AppEnvironment.fmq("DIALOG_POINT_INFO_ENTITY");
          afy.hgs(c);
        }
      });
    }
  }
}
