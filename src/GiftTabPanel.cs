/*
 * A two-tab gift panel: the first tab shows guild gifts and the second friend gifts. Each list is
 * built fresh into the ButtonLayout widget when its tab is selected, then anchored to the
 * GuildButtons child. Tab labels carry the player's pending counts and are refreshed whenever
 * those counts change on the player. Disposal detaches the player and tab handlers before
 * destroying the tab bar and the current content.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class GiftTabPanel : UIControl
{
   #region Fields

   private TabBar tabBar;

   private UIControl content;

   private UIWidget layout;

   private UIScrollView scrollView;

   #endregion

   #region Constructors

   public GiftTabPanel(GameObject parent) : base("GuildButtonsPanel", parent)
   {
      var sz = AppEnvironment.GetManualScreenSize();
      layout = UIObject.GetChild<UIWidget>("ButtonLayout");
      // Width and height follow the manual screen size; a 1280×720 screen gives width 700 and a y
      // position of 296.
      layout.width = (int)(sz.x - 580);
      layout.transform.localPosition = new Vector3(-2.5f, (sz.y - 128) / 2f, 0);
      scrollView = UIObject.GetChild<UIScrollView>("Arrangement");

      tabBar = new TabBar(UIObject.GetChild("GuildButtons"),
                          new[] { Localization.Get("GUILD_THANKS"),
                                  Localization.Get("TAB_FRIEND") });
      tabBar.AddSelectionHandler(new ValueCallback<IndexedControl>(OnTabSelected));

      tabBar.SelectIndex(0);

      UpdateTabLabels();

      // Subscribed on the shared current player, so _DisposeInternal has to remove it.
      Player.Current.PropertyChanged += OnPlayerPropertyChanged;
   }

   #endregion

   private void OnTabSelected(IndexedControl tab)
   {
      // Destroys the previous tab's list before the new one is built.
      ResourceHelper.DestroyAndClear(ref content);

      switch (tab.GetIndex())
      {
         case 0:
            content = new GuildGiftsPanel(layout.gameObject, scrollView);
            break;

         case 1:
            content = new FriendGiftList(layout.gameObject, scrollView);
            break;
      }

      var centerObj = ((MonoBehaviour)layout).GetChild("GuildButtons").transform;

      // The new list is anchored on all sides to GuildButtons, with its bottom edge 40 units below
      // that target's bottom.
      var widget = content.UIObject.GetComponent<UIWidget>();
      ((UIRect)widget).leftAnchor.target = centerObj;
      ((UIRect)widget).rightAnchor.target = centerObj;
      ((UIRect)widget).topAnchor.target = centerObj;
      ((UIRect)widget).bottomAnchor.target = centerObj;

      ((UIRect)widget).leftAnchor.Set(0f, 0f);
      ((UIRect)widget).rightAnchor.Set(1f, 0f);
      ((UIRect)widget).topAnchor.Set(0f, 0f);
      ((UIRect)widget).bottomAnchor.Set(0f, -40.0f);

      WidgetLayoutHelper.ResetAnchors(layout.gameObject);
   }

   #region Event handlers

   private void UpdateTabLabels()
   {
      // Skips all label updates once the panel is disposed.
      if (!IsDisposed)
      {
         // A positive count is shown in brackets after the label, so 3 guild gifts give
         // "label(3)"; zero shows the plain label.
         if (Player.Current.GuildGiftCount > 0)
         {
            tabBar.SetLabelText(0,
                          string.Format("{0}({1})", Localization.Get("GUILD_THANKS"),
                                        Player.Current.GuildGiftCount));
         }
         else
         {
            tabBar.SetLabelText(0, Localization.Get("GUILD_THANKS"));
         }

         if (Player.Current.FriendGiftCount > 0)
         {
            tabBar.SetLabelText(1,
                          string.Format("{0}({1})", Localization.Get("TAB_FRIEND"),
                                        Player.Current.FriendGiftCount));
         }
         else
         {
            tabBar.SetLabelText(1, Localization.Get("TAB_FRIEND"));
         }
      }
   }

   private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
   {
      var name = new PropertyNameCollection(e);

      // Only changes to the two gift counts refresh the labels.
      if (name.Contains("GuildGiftCount") || name.Contains("FriendGiftCount"))
      {
         UpdateTabLabels();
      }
   }

   #endregion

   protected override void _DisposeInternal()
   {
      Player.Current.PropertyChanged -= OnPlayerPropertyChanged;
      // A new delegate for the same method and target compares equal to the one added in the
      // constructor.
      tabBar.RemoveSelectionHandler(new ValueCallback<IndexedControl>(OnTabSelected));
      ResourceHelper.DestroyAndClear(ref tabBar);
      ResourceHelper.DestroyAndClear(ref content);
      base._DisposeInternal();
   }
}
