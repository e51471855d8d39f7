/*
 * Side panel listing the player's map bookmarks in a two-column grid, rebuilt whenever the marks
 * collection reports a change. Refresh reuses existing item controls, creates more when needed and
 * destroys the rest. It then puts the selection indicator back on the previously selected mark,
 * matched by Id, or hides it if that mark is gone. The panel starts off screen to the right and
 * slides in on a later update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;

public sealed class MarksDialog : UIDialog {
#pragma warning disable 0169, 0414
  private Player player;
  private List<NoticeItemControl> items;
  private GameObject grid;
  private UILabel amountLabel;
  private UIScrollView scrollView;
  /// <summary>
  /// Kept across refreshes and matched by Id rather than by object, so a rebuilt list can still
  /// find it.
  /// </summary>
  private MapBookmark selectedMark;
#pragma warning restore 0169, 0414
  public MarksDialog() {
  }
  protected void _InitializeDialog(Player a) {
    player = a;
    player.Marks.marks.PropertyChanged += OnMarksChanged;
    _backgroundMode = BackgroundMode.LightDismiss;
    _fullScreenEffect = FullScreenEffect.Disabled;
    var b = AppEnvironment.GetManualScreenSize();
    var c = MineriaExtensions.GetChild<UISprite>(DialogObject, "Container");
    c.height = (int)b.y;
    // The panel starts just past the right edge, so with a 1280 wide screen and a 400 wide
    // container x is 840, and the later tween moves it to 440.
    DialogObject.transform.localPosition = new Vector3(b.x / 2.0f + c.width / 2, 0.0f, DialogObject.transform.localPosition.z);
    amountLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, "Container", "Bottom", "Label");
    scrollView = MineriaExtensions.GetChild<UIScrollView>(DialogObject, "Container", "ScrollView");
    grid = MineriaExtensions.GetChild(scrollView, "Grid");
    // The grid's top is placed 102 below the top of the screen.
    grid.transform.localPosition = new Vector3(0.0f, b.y / 2.0f - 102.0f, 0.0f);
    items = new List<NoticeItemControl>();
    Refresh();
    MineriaExtensions.GetEventListener(DialogObject, "Top/Close").onClick = d => CloseDialog();
    MineriaExtensions.GetEventListener(DialogObject, "Bottom/Button").onClick = d => SH.GUI.Dialog.ShopDialog.Show();
    // Queued for a later update, when the panel slides in from the right to rest against the edge.
    Mineria.Utils.UpdateManager.BeginInvoke(() => TweenPosition.Begin(DialogObject, 0.2f, new Vector3(b.x / 2.0f - c.width / 2, 0.0f, DialogObject.transform.localPosition.z)));
  }
  protected override void _DestroyDialog() {
    // The handler is removed before the items are destroyed, so a late change cannot refresh
    // destroyed controls.
    player.Marks.marks.PropertyChanged -= OnMarksChanged;
    DestroyItems(items);
    base._DestroyDialog();
  }
  private void OnMarksChanged(object a, PropertyChangedEventArgs b) {
    Refresh();
  }
  /// <summary>
  /// With a null control the selection stays as it was, but the indicator still moves to the given
  /// object.
  /// </summary>
  private void SelectMark(NoticeItemControl a, GameObject b) {
    if (a != null) {
      selectedMark = a.GetNotice();
    }
    MineriaExtensions.GetChild(scrollView, "SelectedMarkIndicator").SetActive(true);
    TweenPosition.Begin(MineriaExtensions.GetChild(scrollView, "SelectedMarkIndicator"), 0.2f, b.transform.localPosition);
  }
  private void Refresh() {
    // Destroy old
    var c = new List<NoticeItemControl>(items);
    items.Clear();

    // Create new all
    for (var a = 0; a < player.Marks.marks.Count; ++a) {
      var d = player.Marks.marks[a];
      NoticeItemControl e = null;

      // Re-use objects
      if (c.Count > 0) {
        e = c[0];
        c.RemoveAt(0);
      } else {
        e = new NoticeItemControl(grid);
        // The lambda captures this control, so each item reports itself, and reused controls keep
        // the handler from when they were created.
        MineriaExtensions.GetEventListener(e.UIObject).onClick = k => SelectMark(e, k);
        var f = e.UIObject.GetComponent<UIDragScrollView>();
        if (f != null) {
          f.scrollView = scrollView;
        }
      }
      e.SetNotice(d);
      items.Add(e);
    }

    var g = false;
    for (var a = 0; a < items.Count; ++a) {
      // Two items per row, so index 3 lands in row 1 at y = -338 - 234 = -572, and odd indexes go
      // in the right column at x = 120.
      var b = -338 - 234 * (a / 2);
      var h = (a % 2 == 0) ? -120 : 120;
      items[a].UIObject.transform.localPosition = new Vector3(h, b, 0);
      // Only the first control whose Id matches is selected, and the flag stops later matches.
      if (!g && selectedMark != null && selectedMark.Id == items[a].GetNotice().Id) {
        SelectMark(items[a], items[a].UIObject);
        g = true;
      }
    }

    // The selected mark is no longer in the list, so the selection is dropped and the indicator
    // hidden.
    if (!g && selectedMark != null) {
      selectedMark = null;
      MineriaExtensions.GetChild(scrollView, "SelectedMarkIndicator").SetActive(false);
    }

    // Destroy unused
    DestroyItems(c);

    // The FULL text is used once the count reaches MaxMarks, and both texts take the count and
    // then the maximum.
    amountLabel.text = string.Format(items.Count < Player.Current.MaxMarks ? Localization.Get("VIP_MARK_DIALOG_AMOUNT") : Localization.Get("VIP_MARK_DIALOG_AMOUNT_FULL"), items.Count, Player.Current.MaxMarks);
  }
  /// <summary>
  /// A list element cannot be passed by ref, so each one is copied into a local first, and the list
  /// is emptied afterwards.
  /// </summary>
  private void DestroyItems(List<NoticeItemControl> a) {
    for (var b = 0; b < a.Count; ++b) {
      var c = a[b];
      ResourceHelper.DestroyAndClear(ref c);
    }
    a.Clear();
  }

  public static MarksDialog Show(Player a) {
    return CreateDialog<MarksDialog>(GameViewHelper.GetRootObject(), "Dialog/VIPMarkDialog", a);
  }
}
