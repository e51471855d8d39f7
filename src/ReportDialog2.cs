/*
 * Runs the report center. Five tabs are each backed by a ReportTab that pages reports from the
 * server into one of the player's observable report lists, and a virtualized list view shows the
 * current tab's list. The chosen tab is saved in PlayerPrefs, so the dialog reopens on it and
 * ShowReportsTab can preset it. Scrolling to the end fetches the next page, and any change to the
 * player's report data redraws the unread badges and reshows the tab. Clicking a row marks it read
 * and selected, clears other selections and opens the report over the row's screen rectangle.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;
using Object = System.Object;

public sealed partial class ReportDialog2 : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction, IDisposable
{
    /// <summary>
    /// Index of the shown tab, 0 to 4. It matches the Tab.N.Button names and drives the sprite and
    /// monitor switches.
    /// </summary>
    private Int32 _tab;
    /// <summary>
    /// The tab button that is disabled to mark the active tab. It is enabled again when another tab
    /// is shown.
    /// </summary>
    private UIButton _currentButton;
    private VirtualizedListView _listView;
    private ReportListFactory _factory;
    private UILabel _description;

    
    private ReportTab _reportMonitor;
    
    private ReportTab _attackMonitor;
    
    private ReportTab _defenseMonitor;
    
    private ReportTab _spyMonitor;
    
    /// <summary>
    /// Shown on tab 4 but requests server category 6, while the other tabs request a category equal
    /// to their index.
    /// </summary>
    private ReportTab _starredMonitor;
    

    #region Public Constructors

    public ReportDialog2()
    { }

    #endregion //Public Constructors

    #region Implement Mineria.GUI.IHostedDialog

    public Boolean OnBack(Mineria.GUI.IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog other)
    {
        // With another dialog stacked on top, this one is only hidden so GoBack can show it again.
        // If nothing replaces it, it is disposed.
        if (other != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            this.Dispose();
        }
    }


    public UIDialog Dialog
    {
        get
        {
            return this;
        }
    }
    public IHostedDialogBackAction BackAction
    {
        get
        {
            return this;
        }
    }
    #endregion

    #region Implement Mineria.GUI.IHostedDialogBackAction

    public Mineria.GUI.IHostedDialog GoBack(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog returnFrom)
    {
        // Re-shows the hidden dialog, sets the host title back to this dialog's own and returns
        // this same instance instead of building a new one.
        DialogObject.SetActive(true);
        _host.Title = Localization.Get("Report_Title");

        return this;
    }

    public Type DialogType
    {
        get
        {
            return GetType();
        }
    }

    #endregion //Implement Mineria.GUI.IHostedDialogBackAction

    #region Protected Dialog Updating

    private void _OnClick(ReportListItem record)
    {
        MailMessage report = record.Data as MailMessage;
        if (report != null)
        {
            report.IsRead = true;
            report.IsSelected = true;

            ObservableList<MailMessage> list = _listView.Data as ObservableList<MailMessage>;
            if (list != null)
            {
                // Keeps a single selection: the clicked report is marked first, then every other
                // selected entry is cleared. Comparison is by reference.
                for (Int32 i = 0; i < list.Count; i++)
                {
                    if (list[i].IsSelected && !ReferenceEquals(list[i], report))
                    {
                        list[i].IsSelected = false;
                    }
                }
            }
            // The default also covers any _tab value outside 0 to 4.
            String backgroundSprite = "bg_resource";
            switch (_tab)
            {
                case 0:
                    backgroundSprite = "bg_resource";
                    break;
                case 1:
                    backgroundSprite = "bg_attack";
                    break;
                case 2:
                    backgroundSprite = "bg_defense";
                    break;
                case 3:
                    backgroundSprite = "bg_spy";
                    break;
                case 4:
                    backgroundSprite = "bg_thread";
                    break;
            }

            // Converts the row's world position to screen pixels, then divides by the manual scale
            // into UI units. For a row centered at (800,400) at scale 2, 300 wide and 80 high, the
            // rect starts at (250,160). Halving the width and height uses integer division, so a
            // width of 301 gives 150.
            Vector3 screenPos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(record.UIObject.transform.position) / AppEnvironment.GetManualScale();

            BattleReportDialog.OpenReportDialog(new Rect(screenPos.x - record.Item.width / 2, screenPos.y - record.Item.height / 2, (Single)record.Item.width, (Single)record.Item.height), report, backgroundSprite);
        }
    }

    private void _InitializeDialog()
    {
        _host.Title = Localization.Get("Report_Title");

        _listView = DialogObject.GetChild<VirtualizedListView>("Content", StringTable.igx(-474624463), "ReportList");
        // The list is 580 units narrower than the screen and keeps the full screen height.
        _listView.ViewSize = (AppEnvironment.GetManualScreenSize() - new Vector2(580f, 0f));
        _listView.OnEndIndexChanged += new Action(this._CheckReload);
        _description = DialogObject.GetChild<UILabel>("Content", StringTable.igx(-474670009), "Description");

        _factory = new ReportListFactory(new ValueCallback<ReportListItem>(this._OnClick));

        // The saved tab, or 0 when none is stored.
        _tab = PlayerPrefs.GetInt("Report.Tab", 0);

        _reportMonitor = new ReportTab(Player.Current.Report.AllReports, 0);
        _attackMonitor = new ReportTab(Player.Current.Report.AttackReports, 1);
        _defenseMonitor = new ReportTab(Player.Current.Report.DefenseReports, 2);
        _spyMonitor = new ReportTab(Player.Current.Report.SpyReports, 3);
        _starredMonitor = new ReportTab(Player.Current.Report.StarredReports, 6);

        // Button names carry the tab index, and each handler passes that same index to _ShowTab.
        GetEventListner("Tab.0.Button").onClick = new UIEventListener.VoidDelegate(this._ShowResourceTab);
        GetEventListner("Tab.2.Button").onClick = new UIEventListener.VoidDelegate(this._ShowDefenseTab);
        GetEventListner("Tab.1.Button").onClick = new UIEventListener.VoidDelegate(this._ShowAttackTab);
        GetEventListner("Tab.3.Button").onClick = new UIEventListener.VoidDelegate(this._ShowSpyTab);
        GetEventListner("Tab.4.Button").onClick = new UIEventListener.VoidDelegate(this._ShowThreadTab);

        UIWidget tabs = DialogObject.GetChild<UIWidget>("Tabs", "Atlas");
        // Places the tabs 58 units below the top edge of the host view, measured up from its
        // center.
        tabs.transform.localPosition = ((Vector3.up * (_host.ViewRect.height * 0.5f)) - new Vector3(0f, 58f, 0f));

        // Must come after the list view, factory and monitors exist, because _ShowTab uses all of
        // them.
        _ShowUnreadTab();
        _ShowTab(_tab);
        
        Player.Current.Report.PropertyChanged += new PropertyChangedEventHandler(this._OnReportChange);

        // The flag set by MarkIntroShown shows the warning once on the next open and is then
        // cleared.
        if ((PlayerPrefs.GetInt("Report.ForceUpdate", 0) > 0))
        {
            MessageDialog2.ShowMessage(Localization.Get("Report_MaxReportWarning"));
            PlayerPrefs.SetInt("Report.ForceUpdate", 0);
        }
    }

    private void _CheckReload()
    {
        // Fires when the last visible row reaches the last loaded item: with 20 loaded, end index
        // 19 asks for more. LoadNextPage ignores the call while a page is in flight.
        if ((!this._isDisposed && ((_listView.EndIndex + 1) >= _listView.Data.Count)))
        {
            switch (_tab)
            {
                case 0:
                    _reportMonitor.LoadNextPage();
                    break;
                case 1:
                    _attackMonitor.LoadNextPage();
                    break;
                case 2:
                    _defenseMonitor.LoadNextPage();
                    break;
                case 3:
                    _spyMonitor.LoadNextPage();
                    break;
                case 4:
                    _starredMonitor.LoadNextPage();
                    break;
            }
        }
    }
    #endregion //Protected Dialog Updating

    #region Protected Destruction

    protected override void _DestroyDialog()
    {
        if (_listView != null)
        {
            _listView.OnEndIndexChanged -= this._CheckReload;
        }
        Player.Current.Report.PropertyChanged -= this._OnReportChange;
        Player.Current.Report.ClearLoadedReports();

        ResourceHelper.DestroyAndClear(ref _reportMonitor);
        ResourceHelper.DestroyAndClear(ref _attackMonitor);
        ResourceHelper.DestroyAndClear(ref _defenseMonitor);
        ResourceHelper.DestroyAndClear(ref _spyMonitor);
        ResourceHelper.DestroyAndClear(ref _starredMonitor);
        ResourceHelper.DestroyAndClear(ref _listView);
        base._DestroyDialog();
    }

    #endregion //Protected Destruction

    #region Private Member Functions
    private void _OnReportChange(Object sender, PropertyChangedEventArgs e)
    {
        _ShowUnreadTab();
        // _tab is unchanged here, so _ShowTab keeps the list position and only requests a page and
        // rebinds.
        _ShowTab(_tab);
    }

    private void _ShowTab(Int32 tab)
    {
        switch (tab)
        {
            case 0:
                _ShowTab(0, "Tab.0.Button", Localization.Get("Report_Mining"), _reportMonitor);
                break;
            case 2:
                _ShowTab(2, "Tab.2.Button", Localization.Get("Report_Defense"), _defenseMonitor);
                break;
            case 1:
                _ShowTab(1, "Tab.1.Button", Localization.Get("Report_Attack"), _attackMonitor);
                break;
            case 3:
                _ShowTab(3, "Tab.3.Button", Localization.Get("Report_Intel"), _spyMonitor);
                break;
            case 4:
                // The description receives StarredCount and MaxStarredReports as format arguments
                // 0 and 1.
                _ShowTab(4, "Tab.4.Button", string.Format(Localization.Get("Report_ReportCount_Star"), Player.Current.Report.StarredCount, Player.Current.MaxStarredReports), _starredMonitor);
                break;
        }
    }
    #endregion //Private Member Functions


    #region Show Methods

    private void _SetLabelCount(GameObject gameObject, Int32 count)
    {
        // Zero or less hides the badge. A positive count shows it and resets its anchors after the
        // text changes.
        if (count > 0)
        {
            gameObject.SetActive(true);

            gameObject.GetChild<UILabel>("Label").text = count.ToString(StringTable.igx(-474631807));

            WidgetLayoutHelper.ResetAnchors(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void _ShowUnreadTab()
    {
        _SetLabelCount(DialogObject.GetChild("Tab.0.Button", "Count"), Player.Current.Report.ReportUnreadCount);
        _SetLabelCount(DialogObject.GetChild("Tab.2.Button", "Count"), Player.Current.Report.DefendUnreadCount);
        _SetLabelCount(DialogObject.GetChild("Tab.1.Button", "Count"), Player.Current.Report.AttackUnreadCount);
        _SetLabelCount(DialogObject.GetChild("Tab.3.Button", "Count"), Player.Current.Report.SpyUnreadCount);

        // The starred tab shows its count in the button label instead of a badge, with its own
        // text when the count is 0.
        DialogObject.GetChild<UILabel>("Tab.4.Button", "Label").text = ((Player.Current.Report.StarredCount == 0) ? Localization.Get("Report_Starred_NoCount") : (string.Format(Localization.Get("Report_Starred"), Player.Current.Report.StarredCount)));
        // Only the starred tab's description depends on counts, so only that one is refreshed
        // here.
        if (_tab == 4)
        {
            _description.text = string.Format(Localization.Get("Report_ReportCount_Star"), Player.Current.Report.StarredCount, Player.Current.MaxStarredReports);
        }

    }
    #endregion //Show Methods

    #region Class Methods

    private void _ShowButton(UIButton button)
    {
        // Re-enables the previous button before disabling the new one. A null button leaves no tab
        // marked.
        if (_currentButton != null)
        {
            _currentButton.isEnabled = true;
            _currentButton = null;
        }
        _currentButton = button;
        if (_currentButton != null)
        {
            _currentButton.isEnabled = false;
        }
    }

    private void _ShowTab(Int32 tab, String buttonName, String description, ReportTab monitor)
    {
        // Saved on every call, so the next open starts on this tab.
        PlayerPrefs.SetInt("Report.Tab", tab);
        _ShowButton(DialogObject.GetChild<UIButton>(buttonName));

        _description.text = description;
        // Only a real tab switch resets the list and clears selections in the new tab. Reshowing
        // the same tab keeps both the scroll position and the selection.
        if (_tab != tab)
        {
            _tab = tab;
            
            _listView.Reset();
            for (Int32 i = 0; i < monitor.GetReports().Count; i++)
            {
                monitor.GetReports()[i].IsSelected = false;
            }
        }
        // Requested on every show. ReportTab skips the request while one is loading or after an
        // empty page.
        monitor.LoadNextPage();
        
        _listView.Factory = _factory;

        _listView.Data = monitor.GetReports();
    }
    #endregion //Class Methods

    #region Static Methods

    public static void MarkIntroShown()
    {
        // Only sets a flag. The warning appears in _InitializeDialog the next time the dialog
        // opens.
        PlayerPrefs.SetInt("Report.ForceUpdate", 1);
    }

    public static ReportDialog2 ShowReportsTab(Int32 tab)
    {
        // Stored before creation so _InitializeDialog opens on this tab.
        PlayerPrefs.SetInt("Report.Tab", tab);
        SH.GUI.Dialog.FullScreenDialog dialog = SH.GUI.Dialog.FullScreenDialog.ShowBlue();

        return CreateReportDialog(dialog);
    }

    public static ReportDialog2 CreateReportDialog(Mineria.GUI.IHostingDialog host)
    {
        var dialog = Mineria.GUI.UIDialog.CreateDialog<ReportDialog2>(host, "GUI/Map/ReportCenter/ReportCenterDialog");
        host.HostDialog(dialog);

        return dialog;
    }
    #endregion //Static Methods

    private void _ShowResourceTab(GameObject go)
    {
        _ShowTab(0);
    }

    private void _ShowDefenseTab(GameObject go)
    {
        _ShowTab(2);
    }

    private void _ShowAttackTab(GameObject go)
    {
        _ShowTab(1);
    }

    private void _ShowSpyTab(GameObject go)
    {
        _ShowTab(3);
    }

    private void _ShowThreadTab(GameObject go)
    {
        _ShowTab(4);
    }

    private sealed partial class ReportTab : Mineria.Data.DisposableObject
    {
        private Byte _category;
        private Int32 _page;
        /// <summary>
        /// 0 means idle, 1 a request in flight, and 2 that the last page came back empty, so no
        /// more requests are made.
        /// </summary>
        private Int32 _loadState;
        private ObservableList<MailMessage> _reports;

        public ReportTab(ObservableList<MailMessage> reports, Byte category)
        {
            _reports = reports;
            _page = 0;
            _category = category;
            _loadState = 0;
            _reports.PropertyChanged += new PropertyChangedEventHandler(OnReportsChanged);
        }

        public ObservableList<MailMessage> GetReports()
        {
            return _reports;
        }

        /// <summary>
        /// Asks for the tab's next page unless one is on its way or the last page came back empty.
        /// </summary>
        public void LoadNextPage()
        {
            if (_loadState == 0)
            {
                _loadState = 1;
                // Kind carries the category and Level the zero-based page index.
                new ResearchListPanel().WithRequest(new ClientInfoRequest { Kind = _category, Level = _page })
                    .SetDeferredHandler(new ServerRequest<ClientInfoRequest, GuildEntriesResponse>.ResponseCallback(OnPageResponse));
            }
        }

        private void OnPageResponse(GuildEntriesResponse response, ManagedSocket socket)
        {
            // Cleared first, so a failed or unsuccessful reply allows a retry. An empty page then
            // sets state 2, which only emptying the list resets.
            _loadState = 0;
            if (!IsDisposed && Mineria.Network.BaseResponse.SUCCESS(response))
            {
                if (response.Entries == null || response.Entries.Length == 0)
                {
                    _loadState = 2;
                    return;
                }
                // For example, page 0 returns 20 entries, _page becomes 1 and the next call asks
                // for page 1.
                _page++;
                for (Int32 i = 0; i < response.Entries.Length; i++)
                {
                    _reports.Add(response.Entries[i]);
                }
            }
        }

        /// <summary>
        /// An emptied list (the inbox drops its pages when the dialog closes) loads from the first
        /// page again.
        /// </summary>
        private void OnReportsChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (_reports.Count == 0)
            {
                _page = 0;
                _loadState = 0;
            }
        }

        protected override void _DisposeInternal()
        {
            if (_reports != null)
            {
                _reports.PropertyChanged -= new PropertyChangedEventHandler(OnReportsChanged);
                ResourceHelper.DestroyAndClear(ref _reports);
            }
        }
    }
}
