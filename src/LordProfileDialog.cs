/*
 * Shows a lord's profile as a dialog hosted in a full-screen dialog, with a menu bar of tabs and
 * one content panel. The static Show methods create the dialog in a host and pass it a LordInfo
 * and an optional Player. When no Player is given, _InitializeDialog asks the server for one, and
 * the response handler replaces both values and refreshes an open profile panel. The current
 * player's own profile gets more tabs, including at most one timed event tab. For that tab a
 * once-per-second OnUpdate refreshes a countdown label and unregisters itself when no event state
 * applies any more. Clicking a tab destroys the previous panel and anchors a new one over the
 * dialog view. _DestroyDialog undoes the update registration and the property-change subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

#region LordProfileDialog

public sealed class LordProfileDialog : UIDialog, IHostedDialog, IUpdatable
{
    #region Variables
    private GameObject _dialogView;
    private UIControl _tab;
    private NavigationBar _menuList;

    /// <summary>
    /// _lord is what the dialog shows. _manager is the full Player behind it, and stays null until
    /// the server answers when the dialog was opened from a LordInfo only.
    /// </summary>
    private LordInfo _lord;
    private Player _manager;
    #endregion

    #region Constructors
    public LordProfileDialog()
    {
    }
    #endregion

    #region Properties
    public LordInfo GetLordInfo()
    {
        return _lord;
    }
    public Player GetPlayerState()
    {
        return _manager;
    }
    #endregion

    #region IUpdatable
    /// <summary>
    /// Checks the same three conditions, in the same order, as the menu built in _InitializeDialog,
    /// so the label being refreshed belongs to the one timed tab that was added. All checks read
    /// Player.Current, not _manager.
    /// </summary>
    public void OnUpdate()
    {
        bool isTracking = false;
        // Has this dialog already been disposed?
        if (!this.IsDisposed && _lord != null && _menuList != null)
        {
            Player manager = Player.Current;

            Continent planet = manager.CurrentContinent;
            if (planet.Details != null && planet.Details.IsScheduledAhead(manager.Faction))
            {
                ActionButtonControl cell = _menuList.FindButton("PlanetTag");
                if (cell != null)
                {
                    UILabel label = cell.UIObject.GetChild<UILabel>(StringTable.Get(-474622543));
                    if (label != null)
                    {
                        // While cooling down, the remaining time is shown in blue. While within
                        // the cooldown window, the elapsed time is shown in red. In any other
                        // state the label keeps its last text.
                        if (planet.Details.IsCoolingDown(manager.Faction))
                        {
                            label.color = GameViewHelper.GetBlueColor();
                            label.text = TextHelper.FormatSeconds((float)planet.Details.GetRemainingCooldown(manager.Faction));
                        }
                        else if (planet.Details.IsWithinCooldown(manager.Faction))
                        {
                            label.color = Color.red;
                            label.text = TextHelper.FormatSeconds((float)planet.Details.GetElapsedCooldown(manager.Faction));
                        }
                    }
                }
                // Tracking stays on whenever the condition holds, even if the cell or label was
                // not found, so the callback keeps running until the event state itself ends.
                isTracking = true;
            }
            else if (manager.IsArenaSignupEnabled && manager.GuildInfo == null)
            {
                ActionButtonControl cell = _menuList.FindButton("ArenaSignUpTag");
                if (cell != null)
                {
                    UILabel label = cell.UIObject.GetChild<UILabel>(StringTable.Get(-474622543));
                    if (label != null)
                    {
                        // Has it expired
                        if (manager.ArenaSignupTime > 0)
                        {
                            label.color = GameViewHelper.GetBlueColor();
                            label.text = TextHelper.FormatSeconds(manager.ArenaSignupTime);
                        }
                        else
                        {
                            label.color = GameViewHelper.GetPaleYellowColor();
                            label.text = Localization.Get("EnterNewWar");
                        }
                    }
                }
                isTracking = true;
            }
            else if (manager.IsArenaFactionSelectionEnabled)
            {
                ActionButtonControl cell = _menuList.FindButton("ArenaFactionTag");
                if (cell != null)
                {
                    UILabel label = cell.UIObject.GetChild<UILabel>(StringTable.Get(-474622543));
                    if (label != null)
                    {
                        // Has it expired
                        if (manager.ArenaFactionSelectionTime > 0)
                        {
                            label.color = GameViewHelper.GetOrangeColor();
                            label.text = TextHelper.FormatSeconds(manager.ArenaFactionSelectionTime);
                        }
                        else
                        {
                            label.color = GameViewHelper.GetPaleYellowColor();
                            label.text = Localization.Get("EnterNewWar");
                        }
                    }
                }
                isTracking = true;
            }
        }
        // When no condition holds, or the dialog is disposed or not yet set up, the per-second
        // callback removes itself. The countdown then stops for good, even if the state applies
        // again later.
        if (!isTracking) { UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second); }
    }
    #endregion

    #region IHostedDialog
    public bool OnBack(IHostingDialog sender)
    {
        return true;
    }
    public void OnRemoved(IHostingDialog sender, IHostedDialog removed)
    {
        // Removal from the host disposes the dialog, and disposal leads to _DestroyDialog and its
        // cleanup.
        this.Dispose();
    }
    public Mineria.GUI.UIDialog Dialog
    {
        get { return this; }
    }
    public IHostedDialogBackAction BackAction
    {
        get
        {
            // The lord and player are copied into locals so that going back reopens the dialog
            // with the values current when BackAction was read. Show(lord, manager) always opens a
            // new red full-screen host for it.
            Type type = this.GetType();
            LordInfo lord = _lord;
            Player manager = _manager;
            return new SimpleGoBackAction(delegate() { return LordProfileDialog.Show(lord, manager); }, type);
        }
    }
    #endregion

    #region Overridable Methods
    public void SelectAction(string tabID)
    {
        this._menuList.ActivateByKey(tabID);
    }
    /// <summary>
    /// Preconditions: lord must be non-null, since its UserID, name and portrait are read here.
    /// With no manager, the server fetch uses the passed lord until the response arrives. When the
    /// manager is the current player, _lord is rebuilt from it and portrait or name changes are
    /// tracked until _DestroyDialog.
    /// </summary>
    protected void _InitializeDialog(LordInfo lord, Player manager)
    {
        _lord = lord;
        _manager = manager;
        if (_manager == null)
        {
            Network_RetrieveLordInformation();
        }
        else if (_manager.Id == Player.Current.Id)
        {
            Player.Current.PropertyChanged += OnCurrentManagerDidChange;
            _lord = LordInfo.FromUser(_manager);
        }

        _host.Title = Localization.Get("Opponent");
        _tab = null;
        _dialogView = this.DialogObject.GetChild("Dialog View");
        _menuList = new NavigationBar(this.DialogObject.GetChild("Menu List Dialog", StringTable.Get(-474647665)));
        _menuList.AddSelectionHandler(new NavigationBar.SelectionHandler(this.MenuList_OnCellClicked));
        // The portrait comes from _lord as it is now. For a server fetch, this is the lord passed
        // in, not the player in the response.
        _menuList.GetRootObject().GetChild<UIPrefabLoader>("Portrait").Prefab = _lord.PortraitPrefab;

        // A profile counts as the player's own when the lord's UserID equals the current player's
        // Id, whether or not a manager was passed.
        if (_lord.UserID == Player.Current.Id)
        {
            var cells = new List<TileInfo>();
            var profileCell = new TileInfo();
            profileCell.Key = "ProfileTab";
            profileCell.OptionalString = Localization.Get("Opponent");
            profileCell.IconName = "ProfileIcon";
            profileCell.Optional2DVector = new Vector2(64, 76);
            profileCell.Optional2DLimit = 0;
            cells.Add(profileCell);
            var appData = Player.Current;
            // Because of the else-if chain, at most one timed tab (planet, arena sign-up or arena
            // faction) is added, and each one registers the per-second callback.
            if (appData.CurrentContinent.Details != null && appData.CurrentContinent.Details.IsScheduledAhead(appData.Faction))
            {
                var planetCell = new TileInfo();
                planetCell.Key = "PlanetTag";
                planetCell.OptionalString = Localization.Get(StringTable.Get(-474634017));
                planetCell.IconName = "ProfileIcon";
                planetCell.Optional2DVector = new Vector2(64, 75);
                planetCell.secondaryText = "Listview_Planet";
                planetCell.Optional2DLimit = 0;
                cells.Add(planetCell);
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
            }
            else if (appData.IsArenaSignupEnabled && appData.GuildInfo == null)
            {
                var signUpCell = new TileInfo();
                signUpCell.Key = "ArenaSignUpTag";
                signUpCell.OptionalString = Localization.Get("WarSignUp");
                signUpCell.IconName = "ProfileIcon";
                signUpCell.Optional2DVector = new Vector2(64, 75);
                signUpCell.Optional2DLimit = 0;
                if (appData.IsArenaSignedUp)
                {
                    signUpCell.secondaryText = "Listview_Planet";
                }
                cells.Add(signUpCell);
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
            }
            else if (appData.IsArenaFactionSelectionEnabled)
            {
                var factionCell = new TileInfo();
                factionCell.Key = "ArenaFactionTag";
                factionCell.OptionalString = Localization.Get(StringTable.Get(-474634017));
                factionCell.IconName = "ProfileIcon";
                factionCell.Optional2DVector = new Vector2(64, 75);
                factionCell.secondaryText = "Listview_Planet";
                factionCell.Optional2DLimit = 0;
                cells.Add(factionCell);
                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
            }
            var equipmentCell = new TileInfo();
            equipmentCell.Key = "EquipmentTab";
            equipmentCell.OptionalString = Localization.Get("Equipment");
            equipmentCell.IconName = StringTable.Get(-474668483);
            equipmentCell.Optional2DVector = new Vector2(64, 64);
            equipmentCell.Optional2DLimit = 0;
            cells.Add(equipmentCell);

            var heroesCell = new TileInfo();
            heroesCell.Key = "HeroesTab";
            heroesCell.OptionalString = Localization.Get("Heroes");
            heroesCell.IconName = "HeroRollIcon";
            heroesCell.Optional2DVector = new Vector2(64, 48);
            heroesCell.Optional2DLimit = 0;
            cells.Add(heroesCell);

            var titlesCell = new TileInfo();
            titlesCell.Key = "TitlesTab";
            titlesCell.OptionalString = Localization.Get("Titles");
            titlesCell.IconName = StringTable.Get(-474668483);
            titlesCell.Optional2DVector = new Vector2(64, 64);
            titlesCell.Optional2DLimit = 0;
            cells.Add(titlesCell);
            _menuList.Push(null, cells.ToArray());
            // Fills the timed label right away instead of waiting a second.
            OnUpdate();
        }
        else
        {
            var cells = new List<TileInfo>();
            var profileCell = new TileInfo();
            profileCell.Key = "ProfileTab";
            profileCell.OptionalString = Localization.Get("Opponent");
            profileCell.IconName = "ProfileIcon";
            profileCell.Optional2DVector = new Vector2(64, 76);
            profileCell.Optional2DLimit = 0;
            cells.Add(profileCell);

            var titlesCell = new TileInfo();
            titlesCell.Key = "TitlesTab";
            titlesCell.OptionalString = Localization.Get("Titles");
            titlesCell.IconName = StringTable.Get(-474668483);
            titlesCell.Optional2DVector = new Vector2(64, 64);
            titlesCell.Optional2DLimit = 0;
            cells.Add(titlesCell);
            // Other lords get only the profile and titles tabs, and no per-second callback is
            // registered for them.
            _menuList.Push(null, cells.ToArray());
        }

        // Runs after the menu is filled in both branches, then activates the ProfileTab key.
        this.RepositionMenuList();
        this.SelectAction("ProfileTab");
    }
    /// <summary>
    /// Reacts only to portrait and name changes. It updates the menu portrait and, if the profile
    /// panel is the open tab, hands it a fresh LordInfo built from Player.Current.
    /// </summary>
    private void OnCurrentManagerDidChange(object sender, PropertyChangedEventArgs args)
    {
        PropertyNameCollection propertyNames = new PropertyNameCollection(args);
        if (!_isDisposed && _menuList != null && propertyNames.Contains("Portrait", "Name", "PortraitPrefab"))
        {
            _menuList.GetRootObject().GetChild<UIPrefabLoader>("Portrait").Prefab = Player.Current.PortraitPrefab;
            LordInfoPanel dialog = _tab as LordInfoPanel;
            if (dialog != null)
            {
                dialog.SetLordInfo(LordInfo.FromUser(Player.Current), Player.Current);
            }
        }
    }
    /// <summary>
    /// Sends the lord's UserID and name. Of the two methods with this name, the one taking a
    /// response and a socket matches the callback delegate type and handles the reply.
    /// </summary>
    private void Network_RetrieveLordInformation()
    {
        // Perform the request.
        new MapSearchRequest().WithRequest(new AccountRequestBody() { Session = _lord.UserID, Name = _lord.Name }).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(Network_RetrieveLordInformation));
    }
    /// <summary>
    /// Any previous panel is destroyed and cleared first. A null tab just empties the view. Anchors
    /// with relative 0 and 1 and zero offsets stretch the new panel to fill _dialogView on all four
    /// sides.
    /// </summary>
    private void SetTab(UIControl tab)
    {
        ResourceHelper.DestroyAndClear(ref _tab);
        _tab = tab;
        if (_tab != null)
        {
            UIWidget widget = _tab.UIObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.bottomAnchor.target = _dialogView.transform;
                widget.leftAnchor.target = _dialogView.transform;
                widget.rightAnchor.target = _dialogView.transform;
                widget.topAnchor.target = _dialogView.transform;
                widget.bottomAnchor.Set(0, 0);
                widget.leftAnchor.Set(0, 0);
                widget.rightAnchor.Set(1, 0);
                widget.topAnchor.Set(1, 0);
            }
            // Panel depth is set from the host's dialog, and the anchors are reset after the
            // targets have been set.
            _host.Dialog.AdjustPanelDepth(_tab.UIObject);
            WidgetLayoutHelper.ResetAnchors(_tab.UIObject);
        }
    }
    private void RepositionMenuList()
    {
        // The bar sits 58 below the top edge of the host view: a view 720 high puts it at y = 302.
        _menuList.GetRootObject().transform.localPosition = new Vector3(0, _host.ViewRect.height / 2 - 58, 0);
    }
    /// <summary>
    /// The profile panel receives the lord after SetTab has installed it. The three timed keys all
    /// open ArenaFactionPanel with arguments 1, 2 and 4. Unknown keys change nothing.
    /// </summary>
    private void MenuList_OnCellClicked(NavigationBar control, TileInfo cell, bool aDrag)
    {
        switch (cell.Key)
        {
            case "ProfileTab":
                {
                    LordInfoPanel tab = new LordInfoPanel(_dialogView, this);
                    SetTab(tab);
                    tab.SetLordInfo(_lord, _manager);
                }
                break;
            case "HeroesTab":
                SetTab(new BonusPanelControl(_dialogView, this));
                break;
            case "TitlesTab":
                SetTab(new BattleStatsPanel(_dialogView, this));
                break;
            case "EquipmentTab":
                SetTab(new ResourceProductionControl(_dialogView, this));
                break;
            case "PlanetTag":
                SetTab(new ArenaFactionPanel(_dialogView, 1));
                break;
            case "ArenaSignUpTag":
                SetTab(new ArenaFactionPanel(_dialogView, 2));
                break;
            case "ArenaFactionTag":
                SetTab(new ArenaFactionPanel(_dialogView, 4));
                break;
        }
    }
    /// <summary>
    /// The update callback and the property subscription are removed before the tab and menu are
    /// destroyed, so neither callback can reach a destroyed tab or menu afterwards.
    /// </summary>
    protected override void _DestroyDialog()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        Player.Current.PropertyChanged -= OnCurrentManagerDidChange;
        ResourceHelper.DestroyAndClear(ref _tab);
        ResourceHelper.DestroyAndClear(ref _menuList);
        base._DestroyDialog();
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// A null player makes _InitializeDialog fetch the player from the server.
    /// </summary>
    public static LordProfileDialog ShowForLord(LordInfo lord)
    {
        return Show(lord, null);
    }
    public static LordProfileDialog ShowForPlayer(Player manager)
    {
        return Show(LordInfo.FromUser(manager), manager);
    }
    public static LordProfileDialog ShowInHostForLord(IHostingDialog parent, LordInfo lord)
    {
        return Show(parent, lord, null);
    }
    public static LordProfileDialog ShowInHostForPlayer(IHostingDialog parent, Player manager)
    {
        return Show(parent, LordInfo.FromUser(manager), manager);
    }
    /// <summary>
    /// Always opens a new red full-screen host, unlike the hosted overload, which can reuse one.
    /// </summary>
    private static LordProfileDialog Show(LordInfo lord, Player manager)
    {
        FullScreenDialog host = FullScreenDialog.ShowRed();
        return Show(host, lord, manager);
    }
    private static LordProfileDialog Show(IHostingDialog host, LordInfo lord, Player manager)
    {
        // With no host given, the first existing FullScreenDialog is reused, and only if there is
        // none is a new red one opened.
        if (host == null)
        {
            host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
            if (host == null)
            {
                host = FullScreenDialog.ShowRed();
            }
        }
        // The lord and player go to CreateDialog as creation arguments together with a StringTable
        // key, and the host is then given the dialog.
        LordProfileDialog dialog = UIDialog.CreateDialog<LordProfileDialog>(host, StringTable.Get(-474668418), lord, manager);
        host.HostDialog(dialog);
        return dialog;
    }
    #endregion

    #region Overridable Events
    private void Network_RetrieveLordInformation(BuildingUpgradeCompletedTask response, ManagedSocket socket)
    {
        // Replies that arrive after disposal, and unsuccessful replies, are ignored. If the reply
        // has no player, _manager becomes null while _lord keeps its previous value, and the open
        // profile panel is refreshed with that pair.
        if (!_isDisposed && BaseResponse.SUCCESS(response))
        {
            _manager = response.Player;
            if (_manager != null)
            {
                _lord = LordInfo.FromUser(_manager);
                if (_manager.Id == Player.Current.Id)
                {
                    // The subscription happens only here for a fetched player, because
                    // _InitializeDialog subscribes only when a player was passed in.
                    Player.Current.PropertyChanged += OnCurrentManagerDidChange;
                }
            }
            LordInfoPanel dialog = _tab as LordInfoPanel;
            if (dialog != null)
            {
                dialog.SetLordInfo(_lord, _manager);
            }
        }
    }
    #endregion
}
#endregion
