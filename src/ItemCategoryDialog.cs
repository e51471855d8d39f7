/*
 * A grid dialog of seven item categories, each a cell with a localized label, an icon, an
 * inventory badge count and the summed amount of matching items. Four cells list items of
 * attribute type 9, split by attribute value 19; the other three list items of attribute types 2,
 * 6 and 1. Clicking a cell opens the bag with that cell's items in the host dialog and retitles
 * the host with the cell's label, found by the cell's position in controls. The back action builds
 * a fresh instance of this dialog.
 */
using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class ItemCategoryDialog : ControlGridDialog
{
   /// <summary>
   /// Static delegate for the back action, created on first use and shared by all instances.
   /// </summary>
   private static SimpleGoBackAction.CreateHostedDialogHandler _createInstance;

   public ItemCategoryDialog() : base()
   {
   }

   #region Overrides

   public override IHostedDialogBackAction BackAction
   {
      get
      {
         if (_createInstance == null)
         {
            _createInstance = CreateHostedDialog;
         }

         // Each read returns a new back action that can recreate this dialog in a host.
         return new SimpleGoBackAction(_createInstance, GetType());
      }
   }

   protected override void _InitializeBadges(GameObject badgeHolder, object data)
   {
      SetTitle(Localization.Get("GR_AWARD1"));

      layoutMode = default(GridLayoutMode);
      stretchCells = true;
      isLocked = true;
      hasResourceHeader = false;

      ArmyInfoPanel icon = null;

      // Each cell's list is fetched before its click handler captures it, so a click shows the
      // items as they were when the dialog was built.
      var groupThreeItems = GetTechItems(3);

      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("R135_TILTLE_3"));
      icon.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.4f;
      icon.SetPrefab("btn_use");

      // The badge comes from ResourceStock with the same 9 and 3, not from the filtered list
      // above.
      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 9, 3));

      // The index is this cell's position in controls, which MakeUseItemsDialog reads the title
      // from, so cells have to be added in the order 0 to 6.
      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(groupThreeItems, 0);

      // An empty list greys the cell out and leaves Amount unset; otherwise Amount shows the sum,
      // e.g. amounts 5 and 10 give "+15%".
      if (groupThreeItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(groupThreeItems));
      }

      controls.Add(icon);

      var groupTwoItems = GetTechItems(2);

      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("SHOP_ITEM_NAME_9_2"));
      icon.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.42f;
      icon.SetPrefab("btn_population");

      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 9, 2));

      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(groupTwoItems, 1);

      if (groupTwoItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(groupTwoItems));
      }

      controls.Add(icon);

      var groupZeroItems = GetTechItems(0);

      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("SHOP_ITEM_NAME_9_0"));
      icon.SetPrefab("btn_attack");

      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 9, 0));

      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(groupZeroItems, 2);

      if (groupZeroItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(groupZeroItems));
      }

      controls.Add(icon);

      var groupOneItems = GetTechItems(1);

      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("R135_TILTLE_4"));
      icon.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.45f;
      icon.SetPrefab("btn_health");

      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 9, 1));

      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(groupOneItems, 3);

      if (groupOneItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(groupOneItems));
      }

      controls.Add(icon);

      // The last three cells filter by attribute type alone.
      var typeTwoItems = GetItems(2);
      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("SHOP_ITEM_NAME_2_0"));
      icon.SetPrefab("btn_speedup");
      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 2, 0));
      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(typeTwoItems, 4);

      if (typeTwoItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(typeTwoItems));
      }

      controls.Add(icon);

      var typeSixItems = GetItems(6);
      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("SHOP_ITEM_NAME_6_0"));
      icon.SetPrefab("btn_bag");
      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 6, 0));
      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(typeSixItems, 5);
      if (typeSixItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(typeSixItems));
      }

      controls.Add(icon);

      var typeOneItems = GetItems(1);
      icon = new ArmyInfoPanel(badgeHolder);
      icon.SetLabelText(Localization.Get("SHOP_ITEM_NAME_1_0"));
      icon.SetPrefab("btn_collect");
      icon.DetailView.SetBadgeCount(ResourceStock.Current.CountInventoryMatching(Player.Current, 1, 0));
      icon.UIObject.GetEventListener().onClick = e => MakeUseItemsDialog(typeOneItems, 6);

      if (typeOneItems.Count == 0)
      {
         icon.UIObject.Grayscale(true);
      }
      else
      {
         icon.UIObject.GetChild<UILabel>("Amount").text = string.Format("+{0}%", GetAmount(typeOneItems));
      }

      controls.Add(icon);
   }

   /// <summary>
   /// Sums Amount over the list; an empty list gives 0.
   /// </summary>
   private static int GetAmount(List<Item> items)
   {
      var r = 0;
      for (var i = 0; i < items.Count; i++)
      {
         r += items[i].Amount;
      }

      return r;
   }

   /// <summary>
   /// Opens the cell's items in the bag, in this dialog's host, titled like the cell.
   /// </summary>
   private void MakeUseItemsDialog(List<Item> items, int index)
   {
      // The cast relies on the cell at index being an ArmyInfoPanel, as every cell added above is.
      string title = (controls[index] as ArmyInfoPanel).GetLabelText();
      BagItemsDialog.Show(_host, items);
      // The host title is set after the bag is shown, so the cell label is the title that remains.
      _host.Title = title;
   }

   /// <summary>
   /// Keeps the non-null, unexpired items with positive Amount and the given attribute type, in the
   /// player's list order.
   /// </summary>
   private List<Item> GetItems(int attributeType)
   {
      var items = new List<Item>();
      foreach (var item in Player.Current.itemList)
      {
         if (item == null)
         {
            continue;
         }

         if (!item.IsExpired && item.Amount > 0 && item.Info.AttributeType == attributeType)
         {
            items.Add(item);
         }
      }

      return items;
   }

   /// <summary>
   /// Same filter with attribute type fixed at 9, further requiring attribute value 19 to equal
   /// techType.
   /// </summary>
   private List<Item> GetTechItems(int techType)
   {
      var items = new List<Item>();
      foreach (var item in Player.Current.itemList)
      {
         if (item == null)
         {
            continue;
         }

         if (!item.IsExpired && item.Amount > 0 && item.Info.AttributeType == 9 &&
             item.Info.GetAttributeValue(19) == techType)
         {
            items.Add(item);
         }
      }

      return items;
   }
   #endregion

   #region Static Methods

   /// <summary>
   /// Creates the dialog from the ResearchingInformationControl layout with no data and hands it to
   /// the host.
   /// </summary>
   public static ItemCategoryDialog OpenHostedDialog(IHostingDialog dialogHost)
   {
      var dlg = CreateDialog<ItemCategoryDialog>(dialogHost, "ResearchingInformationControl", (object)null);
      dialogHost.HostDialog(dlg);

      return dlg;
   }

   /// <summary>
   /// Opens a blue full-screen host and places a new dialog in it.
   /// </summary>
   public static ItemCategoryDialog ShowFullScreen()
   {
      var host = SH.GUI.Dialog.FullScreenDialog.ShowBlue();
      return OpenHostedDialog(host);
   }

   /// <summary>
   /// Back-action factory; it only creates the dialog and does not call HostDialog.
   /// </summary>
   private static IHostedDialog CreateHostedDialog(IHostingDialog host, IHostedDialog sender)
   {
      return CreateDialog<ItemCategoryDialog>(host, "ResearchingInformationControl", (object)null);
   }

   #endregion
}
