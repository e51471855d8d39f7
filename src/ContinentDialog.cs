/*
 * Hosted dialog with a navigation bar of menu entries on the left and, beside it, either a report
 * panel or a virtualized list that loads player or guild lists page by page. _InitializeDialog
 * connects the list view, the two ObservableLists with their feeds and item factories, the report
 * panel and the navigation bar. It then pushes the root entries and, through
 * UpdateManager.BeginInvoke, activates the first one. A root entry either shows the report panel
 * or pushes a level of filter entries. Each filter entry switches the list's factory and data,
 * resets its feed and saves its key in PlayerPrefs so the same filter comes back next time.
 * Scrolling to the end of the list asks the active feed for another page, and back navigation pops
 * one filter level before leaving the back action to the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed partial class ContinentDialog : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction, System.IDisposable
{
   private UILabel            _titleLabel;
   private NavigationBar      _navigation;
   private Mineria.GUI.VirtualizedListView _listView;
   private Mineria.Data.ObservableList<Player> _players;
   private Mineria.Data.ObservableList<Guild> _guilds;
   /// <summary>
   /// Each feed owns one of the two lists above. _listView.Data points at whichever list is active,
   /// and _onEndIndexChanged compares references to choose the feed.
   /// </summary>
   private ContinentDialog.PrimaryItemFeed   _primaryFeed;
   private ContinentDialog.SecondaryItemFeed _secondaryFeed;
   /// <summary>
   /// _playerFactory builds rows for _players and _guildFactory builds rows for _guilds, so a
   /// factory and its list are always switched together.
   /// </summary>
   private Mineria.GUI.IVirtualizedItemFactory _playerFactory;
   private Mineria.GUI.IVirtualizedItemFactory _guildFactory;
   private ReportListPanel    _reportPanel;

   public ContinentDialog ()
      : base ()
   {
      return;
   }

   /// <summary>
   /// After popping a filter level it returns false so the dialog stays; only at the root level,
   /// depth 1, does it return true and leave going back to the host.
   /// </summary>
   public
   bool OnBack (Mineria.GUI.IHostingDialog a)
   {
      bool b = true;
      if (_navigation.GetDepth () > 1)
      {
         _navigation.Pop ();
         b = false;
      }

      return b;
   }

   public
   void OnRemoved (Mineria.GUI.IHostingDialog a, Mineria.GUI.IHostedDialog b)
   {
      // A null b means the dialog was removed on its own, so the else branch disposes it.
      if (b != null)
      {
         // We've been removed by the dialog below us. Hide instead of being destroyed.
         DialogObject.SetActive(false);
      }
      else
      {
         Dispose();
      }
      return;
   }

   public Mineria.GUI.UIDialog Dialog
   {
      get
      {
         return this;
      }
   }

   public Mineria.GUI.IHostedDialogBackAction BackAction
   {
      get
      {
         return this;
      }
   }

   /// <summary>
   /// Undoes the hide done in OnRemoved by reactivating the dialog object and restoring the host
   /// title, then returns itself as the dialog now shown.
   /// </summary>
   public
   Mineria.GUI.IHostedDialog GoBack (Mineria.GUI.IHostingDialog a, Mineria.GUI.IHostedDialog b)
   {
      DialogObject.SetActive(true);
      _host.Title = Localization.Get(StringTable.igx (-474639144));
      return this;
   }

   public
   Type DialogType
   {
      get
      {
         return GetType();
      }
   }

   protected
   void _InitializeDialog ()
   {
      _host.Title = Localization.Get(StringTable.igx (-474639144));

      // View
      _titleLabel = MineriaExtensions.GetChild<UILabel> (DialogObject, new object[] {StringTable.igx (-474632861), StringTable.igx (-474642339)});
      _listView   = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView> (DialogObject, new object[] {StringTable.igx (-474632861), StringTable.igx (-474624897)});
      _listView.OnEndIndexChanged += _onEndIndexChanged;

      // Prepare content pipeline.
      _players       = new Mineria.Data.ObservableList<Player> ();
      _guilds        = new Mineria.Data.ObservableList<Guild> ();
      // Each feed subscribes to its list's PropertyChanged in its constructor, so the lists must
      // be created before the feeds.
      _primaryFeed   = new ContinentDialog.PrimaryItemFeed (_players);
      _secondaryFeed = new ContinentDialog.SecondaryItemFeed (_guilds);
      // The player factory and the report panel both send clicks to _onHeroSelected, and the guild
      // factory and the panel both send them to _onCardSelected.
      _playerFactory = new PoolItemFactory (_onHeroSelected);
      _guildFactory  = new ListItemFactory5 (_onCardSelected);

      // Set up the shell view.
      _reportPanel = new ReportListPanel (MineriaExtensions.GetChild (DialogObject, StringTable.igx (-474671819)), (int) (AppEnvironment.GetManualScreenSize ().x - 580), _onHeroSelected, _onCardSelected);

      // Left panel button setup.
      _navigation = new NavigationBar (MineriaExtensions.GetChild (DialogObject, new object[] {StringTable.igx (-474633031), StringTable.igx (-474647665)}));
      // Every selection runs the chosen entry's OnActivate, and every refresh resets the button
      // scroll view.
      _navigation.AddSelectionHandler (_onButtonSelected);
      _navigation.AddRefreshHandler (_relocateScrollView);

      // Prepare button list.
      var buttonList = new System.Collections.Generic.List<TileInfo> ();
      // The first root entry shows the report panel; the next two each push a level of filter
      // entries, for the guild list and the player list.
      buttonList.Add (new MenuEntry { Key = StringTable.igx (-474671848), OptionalString = Localization.Get (StringTable.igx (-474671633)), IconName = StringTable.igx (-474671625), Optional2DVector = new Vector2 (68, 64), OnActivate = _showHeroes});
      buttonList.Add (new MenuEntry { Key = StringTable.igx (-474671674), OptionalString = Localization.Get (StringTable.igx (-474639700)), IconName = StringTable.igx (-474658675), Optional2DVector = new Vector2 (104, 66), OptionalBool = true, OnActivate = _showCards});
      buttonList.Add (new MenuEntry { Key = StringTable.igx (-474671657), OptionalString = Localization.Get (StringTable.igx (-474639675)), IconName = StringTable.igx (-474671707), Optional2DVector = new Vector2 (58, 76), OptionalBool = true, OnActivate = _showEquipment});

      // The fourth entry is added only inside an arena on a continent whose Details is set and whose
      // jpk is Esoteric; the Details null check must stay first.
      if (Player.Current.IsInsideArena && Player.Current.CurrentContinent.Details != null
         && Player.Current.CurrentContinent.Details.jpk == ArenaMode.Esoteric)
      {
         // The context holds this dialog and the continent Id, so the entry's parameterless
         // OnActivate can later call the three-argument _showEquipment.
         ContinentDialog.SelectionContext context = new ContinentDialog.SelectionContext ();
         context.Owner = this;
         context.ContinentName = Player.Current.CurrentContinent.Id;
         buttonList.Add (new MenuEntry { Key = StringTable.igx (-474671733), OptionalString = Localization.Get (StringTable.igx (-474671840)), IconName = GameSettings2.Current.PrivacyUrl, Optional2DVector = new Vector2 (72, 64), OnActivate = context._toEsotericItems});
      }

      // This null-keyed push is the root level; _showCards and _showEquipment push the levels that
      // OnBack pops.
      _navigation.Push (null, buttonList.ToArray ());
      _relocateButtonsView ();

      // Activating the first root entry is deferred; _onClearFilterToHeroes checks IsDisposed in
      // case the dialog has been closed by the time it runs.
      Mineria.Utils.UpdateManager.BeginInvoke (new Action (_onClearFilterToHeroes));
      return;
   }

   /// <summary>
   /// Unsubscribes from the list view before resetting it, then destroys the panel, the bar, the
   /// feeds, the lists and the list view, clearing each field. The feeds come before the lists
   /// because disposing a feed removes its handler from its list.
   /// </summary>
   protected override 
   void _DestroyDialog ()
   {
      if (_listView != null)
      {
         _listView.OnEndIndexChanged -= _onEndIndexChanged;
         _listView.Reset();
      }

      ResourceHelper.DestroyAndClear (ref _reportPanel);
      ResourceHelper.DestroyAndClear (ref _navigation);
      ResourceHelper.DestroyAndClear (ref _primaryFeed);
      ResourceHelper.DestroyAndClear (ref _secondaryFeed);
      ResourceHelper.DestroyAndClear (ref _players);
      ResourceHelper.DestroyAndClear (ref _guilds);
      ResourceHelper.DestroyAndClear (ref _listView);

      base._DestroyDialog ();
      return;
   }

   /// <summary>
   /// Sets the bar's y to half the view height minus 58; for example, a height of 600 gives 300 -
   /// 58 = 242.
   /// </summary>
   private
   void _relocateButtonsView ()
   {
      _navigation.GetRootObject ().transform.localPosition = new Vector3 (0, (_host.ViewRect.height / 2) - 58, 0);
      return;
   }

   /// <summary>
   /// Marks the clicked player selected and clears the flag on every other selected player in
   /// _players, so at most one player in that list stays selected. It then turns the row's world
   /// position into screen space, divides by the manual UI scale, and builds a rect of the row's
   /// size centred there for LordActionDialog2. Example: screen point (400, 300) at scale 2 gives
   /// centre (200, 150), and a 100 by 40 row gives a rect starting at (150, 130).
   /// </summary>
   private
   void _onHeroSelected (LordListItem3 a)
   {
      var       hero    = a.Data as Player;
      if (hero != null)
      {
         hero.IsSelected = true;
         for (int i = 0; i < _players.Count; i++)
         {
            if (_players[i].IsSelected && _players[i] != hero)
            {
               _players[i].IsSelected = false;
            }
         }
      }

      var       camera  = UICamera.current.GetComponent<Camera> ();
      var       offset  = camera.WorldToScreenPoint (a.UIObject.transform.position) / AppEnvironment.GetManualScale ();
      var       rect    = new Rect (offset.x - (a.Item.width / 2), offset.y - (a.Item.height / 2), a.Item.width, a.Item.height);

      LordActionDialog2.Show (rect, a.Data as Player, Dialog);
      return;
   }

   /// <summary>
   /// Same single-selection and positioning steps as _onHeroSelected, applied to _guilds and passed
   /// to GuildJoinDialog2.
   /// </summary>
   private
   void _onCardSelected (GuildMemberListItem a)
   {
      var       card    = a.Data as Guild;
      if (card != null)
      {
         card.IsSelected = true;
         for (int i = 0; i < _guilds.Count; i++)
         {
            if (_guilds[i].IsSelected && _guilds[i] != card)
            {
               _guilds[i].IsSelected = false;
            }
         }
      }

      // Display details.
      var       camera  = UICamera.current.GetComponent<Camera> ();
      var       offset  = camera.WorldToScreenPoint (a.UIObject.transform.position) / AppEnvironment.GetManualScale ();
      var       rect    = new Rect (offset.x - (a.Item.width / 2), offset.y - (a.Item.height / 2), a.Item.width, a.Item.height);
      GuildJoinDialog2.Create (rect, a.Data as Guild, Dialog);
      return;
   }

   /// <summary>
   /// Asks for the next page once the last visible index reaches the final item; with 20 items, an
   /// EndIndex of 19 gives 19 + 1 &gt;= 20. The _isDisposed check comes first so nothing loads on a
   /// disposed dialog.
   /// </summary>
   private
   void _onEndIndexChanged ()
   {
      if (!_isDisposed && _listView.EndIndex + 1 >= ((ICollection) _listView.Data).Count)
      {
         if ((object) _listView.Data == (object) _players)
         {
            _primaryFeed.LoadNextPage ();
         }
         else if ((object) _listView.Data == (object) _guilds)
         {
            _secondaryFeed.LoadNextPage ();
         }
      }
      return;
   }

   /// <summary>
   /// Hides the report panel, shows the list and titles it with the guild heading and the filter
   /// name a; b becomes the feed's label. The feed is reset before the view, and Factory and Data
   /// are then switched as a pair to the guild factory and list.
   /// </summary>
   private
   void _showCards (string a, string b)
   {
      _reportPanel.GetPanelObject ().SetActive(false);
      _listView.transform.parent.gameObject.SetActive (true);

      _titleLabel.text = TextHelper.FormatLocalized (StringTable.igx (-474646137), new object[] {Localization.Get (StringTable.igx (-474639700)), a});

      _secondaryFeed.SetLabel (b);
      _secondaryFeed.Reset ();
      _listView.Reset();
      _listView.Factory = _guildFactory;
      _listView.Data = _guilds;

      WidgetLayoutHelper.ResetAnchors (MineriaExtensions.GetChild (DialogObject, new object[] {StringTable.igx (-474632861), StringTable.igx (-474633488)}));

      return;
   }

   private
   void _showEquipment (string a, string b)
   {
      _showEquipment (a, b, null);
      return;
   }

   /// <summary>
   /// Player version of _showCards. c goes to the feed's secondary label; it is null for the filter
   /// entries and holds the continent Id for the arena entry.
   /// </summary>
   private
   void _showEquipment (string a, string b, string c)
   {
      _reportPanel.GetPanelObject ().SetActive(false);
      _listView.transform.parent.gameObject.SetActive (true);

      _titleLabel.text = TextHelper.FormatLocalized (StringTable.igx (-474646137), new object[] {Localization.Get (StringTable.igx (-474639675)), a});

      _primaryFeed.SetLabel (b);
      _primaryFeed.SetSecondaryLabel (c);
      _primaryFeed.Reset ();
      _listView.Reset();
      _listView.Factory = _playerFactory;
      _listView.Data = _players;
      WidgetLayoutHelper.ResetAnchors (MineriaExtensions.GetChild (DialogObject, new object[] {StringTable.igx (-474632861), StringTable.igx (-474633488)}));
      return;
   }

   /// <summary>
   /// Every entry this dialog pushes is a MenuEntry, so the cast holds and the entry's action runs;
   /// c is not used.
   /// </summary>
   private
   void _onButtonSelected (NavigationBar a, TileInfo b, bool c)
   {
      var       button  = b as MenuEntry;
      button.OnActivate ();
      return;
   }

   /// <summary>
   /// Creates the dialog under host a, asks a to host it and returns the new dialog.
   /// </summary>
   public static
   ContinentDialog OpenDialog (Mineria.GUI.IHostingDialog a)
   {
      ContinentDialog dialog = UIDialog.CreateDialog<ContinentDialog> (a, StringTable.igx (-474671714));
      a.HostDialog (dialog);
      return dialog;
   }

   /// <summary>
   /// Runs on each navigation refresh, moving the button scroll view back to its start and keeping
   /// it within its bounds after the entries change.
   /// </summary>
   private
   void _relocateScrollView (object a, EventArgs b)
   {
      var scrollView = MineriaExtensions.GetChild<UIScrollView> (DialogObject, new object[] {StringTable.igx (-474633031), StringTable.igx (-474624463)});
      scrollView.ResetPosition();
      scrollView.RestrictWithinBounds (true);
      return;
   }

   /// <summary>
   /// Shows the report panel scrolled back to its start and hides the list's parent object, the
   /// reverse of what the list-showing methods do.
   /// </summary>
   private 
   void _showHeroes ()
   {
      _reportPanel.GetPanelObject ().SetActive(true);
      _reportPanel.GetPanelObject ().GetComponentInChildren<UIScrollView> ().ResetPosition();
      _listView.transform.parent.gameObject.SetActive (false);
      return;
   }

   /// <summary>
   /// Pushes the guild filter level, then activates the key that the last guild filter saved in
   /// PlayerPrefs. If no key is saved, it falls back to the first entry's key.
   /// </summary>
   private 
   void _showCards ()
   {
      _navigation.Push (StringTable.igx (-474671674), new TileInfo[] {
               new MenuEntry { Key = StringTable.igx (-474671514), OptionalString = Localization.Get (StringTable.igx (-474643301)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterAll},
               new MenuEntry { Key = StringTable.igx (-474671535), OptionalString = Localization.Get (StringTable.igx (-474643101)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterMundane},
               new MenuEntry { Key = StringTable.igx (-474671553), OptionalString = Localization.Get (StringTable.igx (-474643059)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterGold},
               new MenuEntry { Key = StringTable.igx (-474671592), OptionalString = Localization.Get (StringTable.igx (-474643084)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterMythril},
               new MenuEntry { Key = StringTable.igx (-474671368), OptionalString = Localization.Get (StringTable.igx (-474643114)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterAdamantine},
               new MenuEntry { Key = StringTable.igx (-474671400), OptionalString = Localization.Get (StringTable.igx (-474643152)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterChaos},
               new MenuEntry { Key = StringTable.igx (-474671431), OptionalString = Localization.Get (StringTable.igx (-474642975)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterEsoteric},
               new MenuEntry { Key = StringTable.igx (-474671464), OptionalString = Localization.Get (StringTable.igx (-474642990)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onCardsFilterOther}});
      _navigation.ActivateByKey (PlayerPrefs.GetString (StringTable.igx (-474671240), StringTable.igx (-474671514)));
      return;
   }

   /// <summary>
   /// Pushes the player filter level and restores the saved choice the same way, using its own
   /// PlayerPrefs key with the first entry as the default.
   /// </summary>
   private 
   void _showEquipment ()
   {
      _navigation.Push (StringTable.igx (-474671657), new TileInfo[] {
               new MenuEntry { Key = StringTable.igx (-474671276), OptionalString = Localization.Get (StringTable.igx (-474643301)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterAll},
               new MenuEntry { Key = StringTable.igx (-474671309), OptionalString = Localization.Get (StringTable.igx (-474643101)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterMundane},
               new MenuEntry { Key = StringTable.igx (-474671330), OptionalString = Localization.Get (StringTable.igx (-474643059)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterGold},
               new MenuEntry { Key = StringTable.igx (-474671112), OptionalString = Localization.Get (StringTable.igx (-474643114)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterAdamantine},
               new MenuEntry { Key = StringTable.igx (-474671143), OptionalString = Localization.Get (StringTable.igx (-474643152)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterChaos},
               new MenuEntry { Key = StringTable.igx (-474671169), OptionalString = Localization.Get (StringTable.igx (-474642975)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterEsoteric},
               new MenuEntry { Key = StringTable.igx (-474671201), OptionalString = Localization.Get (StringTable.igx (-474642990)), IconName = StringTable.igx (-474671540), Optional2DVector = new Vector2 (64, 64), OnActivate = _onEquipmentFilterOther}});
      _navigation.ActivateByKey (PlayerPrefs.GetString (StringTable.igx (-474670980), StringTable.igx (-474671276)));
      return;
   }

   /// <summary>
   /// Activates the first root entry, which shows the report panel.
   /// </summary>
   private 
   void _onClearFilterToHeroes ()
   {
      if (IsDisposed)
      {
         return;
      }

      _navigation.ActivateByKey (StringTable.igx (-474671848));
      return;
   }

   /// <summary>
   /// Each guild filter shows the list with a localized name and a filter label, then saves its own
   /// entry key under the key that _showCards reads back.
   /// </summary>
   private 
   void _onCardsFilterAll ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643301)), StringTable.igx (-474628072));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671514));
   }

   private 
   void _onCardsFilterMundane ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643101)), StringTable.igx (-474643746));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671535));
   }

   private 
   void _onCardsFilterGold ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643059)), StringTable.igx (-474642840));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671553));
   }

   private 
   void _onCardsFilterMythril ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643084)), StringTable.igx (-474643333));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671592));
   }

   private 
   void _onCardsFilterAdamantine ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643114)), StringTable.igx (-474643384));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671368));
   }

   private 
   void _onCardsFilterChaos ()
   {
      _showCards (Localization.Get (StringTable.igx (-474643152)), StringTable.igx (-474643181));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671400));
   }

   private 
   void _onCardsFilterEsoteric ()
   {
      _showCards (Localization.Get (StringTable.igx (-474642975)), StringTable.igx (-474643006));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671431));
   }

   private 
   void _onCardsFilterOther ()
   {
      _showCards (Localization.Get (StringTable.igx (-474642990)), StringTable.igx (-474643012));
      PlayerPrefs.SetString (StringTable.igx (-474671240), StringTable.igx (-474671464));
   }

   /// <summary>
   /// The player filters mirror the guild ones under a separate PlayerPrefs key. This level has
   /// seven entries, one fewer than the guild level, with no Mythril handler.
   /// </summary>
   private 
   void _onEquipmentFilterAll ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474643301)), StringTable.igx (-474628072));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671276));
   }

   private 
   void _onEquipmentFilterMundane ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474643101)), StringTable.igx (-474643746));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671309));
   }

   private 
   void _onEquipmentFilterGold ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474643059)), StringTable.igx (-474642840));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671330));
   }

   private 
   void _onEquipmentFilterAdamantine ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474643114)), StringTable.igx (-474643384));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671112));
   }

   private 
   void _onEquipmentFilterChaos ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474643152)), StringTable.igx (-474643181));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671143));
   }

   private 
   void _onEquipmentFilterEsoteric ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474642975)), StringTable.igx (-474643006));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671169));
   }

   private 
   void _onEquipmentFilterOther ()
   {
      _showEquipment (Localization.Get (StringTable.igx (-474642990)), StringTable.igx (-474643012));
      PlayerPrefs.SetString (StringTable.igx (-474670980), StringTable.igx (-474671201));
   }

   private
   sealed partial class SelectionContext
   {
      /// <summary>
      /// Continent Id captured when the arena entry was built, so that entry always shows that
      /// continent.
      /// </summary>
      internal
      string          ContinentName;

      internal
      ContinentDialog Owner;

      /// <summary>
      /// Shows all equipment of the arena continent the entry was built for.
      /// </summary>
      internal
      void _toEsotericItems ()
      {
         Owner._showEquipment (Localization.Get (StringTable.igx (-474671840)), StringTable.igx (-474628072), ContinentName);
         return;
      }


      public SelectionContext ()
         : base ()
      {
         return;
      }
   }

   private
   abstract partial class ItemFeedBase <T0> : Mineria.Data.DisposableObject
   {
      /// <summary>
      /// Paging step: 0 after a reset, 1 and 2 set by LoadNextPage, and 3 is the step at which
      /// ToggleItem switches from the loading placeholder to the empty item.
      /// </summary>
      protected
      int             LoadStep;

      /// <summary>
      /// Net count of placeholder rows, loading or empty, that this feed has added to Items.
      /// </summary>
      protected
      int             AddedCount;

      protected
      Mineria.Data.ObservableList<T0> Items;

      private
      string          _label;

      public abstract T0 CreateItem ();

      /// <summary>
      /// The placeholder row shown while a page loads.
      /// </summary>
      public abstract T0 GetLoadingItem ();

      /// <summary>
      /// Subscribes to the list's PropertyChanged so every list change runs ToggleItem;
      /// _DisposeInternal removes the handler again.
      /// </summary>
      public
      ItemFeedBase (Mineria.Data.ObservableList<T0> a)
         : base ()
      {
         Items = a;
         LoadStep = 0;
         AddedCount = 0;
         Items.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler (_onItemsChanged);
      }

      public
      Mineria.Data.ObservableList<T0> GetItems ()
      {
         return (Items);
      }

      public
      string GetLabel ()
      {
         return (_label);
      }

      public
      void SetLabel (string value)
      {
         _label = value;
      }

      /// <summary>
      /// Goes back to step 0 and starts over, so the LoadNextPage call clears Items.
      /// </summary>
      public
      void Reset ()
      {
         LoadStep = 0;
         AddedCount = 0;
         LoadNextPage();
      }

      private
      void _onItemsChanged (object a, System.ComponentModel.PropertyChangedEventArgs b)
      {
         ToggleItem();
         return;
      }

      /// <summary>
      /// Keeps the placeholder rows in line with the paging step. Before step 3 it adds the loading
      /// item if it is missing. At step 3 it removes the loading item, and also the empty item when
      /// more than one row is left, or adds the empty item if the list is empty. Each add and each
      /// successful remove updates AddedCount.
      /// </summary>
      protected
      void ToggleItem ()
      {
         if (LoadStep == 3)
         {
            if (Items.Count > 0)
            {
               if (Items.Remove (GetLoadingItem()))
               {
                  AddedCount--;
               }

               if (Items.Count > 1 && Items.Remove (CreateItem()))
               {
                  AddedCount--;
               }
            }
            else
            {
               Items.Add (CreateItem());
               AddedCount++;
            }
         }
         else if (Items.IndexOf (GetLoadingItem()) < 0)
         {
            Items.Add (GetLoadingItem());
            AddedCount++;
         }

         return;
      }

      protected
      override
      void _DisposeInternal ()
      {
         if (Items != null)
         {
            Items.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler (_onItemsChanged);
            ResourceHelper.DestroyAndClear (ref Items);
         }

         return;
      }

      /// <summary>
      /// In one call it moves from step 0 to 1, clearing Items, and then on to 2. At step 2 or 3 it
      /// does nothing, so repeated end-of-list events do not restart the load.
      /// </summary>
      public
      void LoadNextPage ()
      {
         if (LoadStep == 0)
         {
            LoadStep = 1;
            Items.Clear();
         }
         if (LoadStep == 1)
         {
            LoadStep = 2;
            GetLoadingItem();
         }
         return;
      }
   }

   private
   sealed partial class SecondaryItemFeed : ContinentDialog.ItemFeedBase<Guild>
   {
      public
      SecondaryItemFeed (Mineria.Data.ObservableList<Guild> a)
         : base (a)
      {
         return;
      }

      /// <summary>
      /// Supplies the shared Guild empty and loading instances, which ToggleItem adds, finds and
      /// removes.
      /// </summary>
      public
      override
      Guild CreateItem ()
      {
         return (Guild.EmptyItem);
      }

      public
      override
      Guild GetLoadingItem ()
      {
         return (Guild.LoadingItem);
      }
   }

   private
   sealed partial class PrimaryItemFeed : ContinentDialog.ItemFeedBase<Player>
   {
      /// <summary>
      /// Set from the third argument of _showEquipment; the arena entry puts the continent Id here.
      /// </summary>
      private
      string         _secondaryLabel;


      public
      PrimaryItemFeed (Mineria.Data.ObservableList<Player> a)
         : base (a)
      {
         return;
      }

      public
      void SetSecondaryLabel (string a)
      {
         _secondaryLabel = a;
      }

      public
      override
      Player CreateItem ()
      {
         return (Player.EmptyItem);
      }

      public
      override
      Player GetLoadingItem ()
      {
         return (Player.LoadingItem);
      }
   }

   /// <summary>
   /// A TileInfo that carries the action _onButtonSelected runs when the navigation bar selects the
   /// entry.
   /// </summary>
   private
   sealed class MenuEntry : TileInfo
   {
      public Action OnActivate;

      public
      MenuEntry ()
         : base ()
      {
         return;
      }
   }
}
