/*
 * Hosted dialog with two tabs, player search and guild search, each swapping a search control into
 * a shared content area. _InitializeDialog builds the navigation bar, adds one TabEntry per tab
 * whose Callback creates that tab's control, and opens the tab stored in PlayerPrefs. SetContent
 * destroys the previous control before anchoring the new one. Choosing a search result opens a
 * follow-up dialog placed at the result's screen rectangle. The host drives back navigation
 * through OnBack, OnRemoved and GoBack.
 */
using Mineria.GUI;

using System;

using UnityEngine;

public sealed class TabbedDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IDisposable
{
    #region IHostedDialog Implementation

    /// <summary>
    /// Back first pops nested tab bar levels and returns false to keep the dialog open; only at
    /// depth 1 does it return true and let the host move on.
    /// </summary>
    public bool OnBack(IHostingDialog hostDialog)
    {
        bool result = true;
        if(tabBar.GetDepth() > 1)
        {
            tabBar.Pop();
            result = false;
        }
        return result;
    }

    /// <summary>
    /// When another dialog is pushed on top, this one is only hidden so GoBack can show it again.
    /// Being removed with no previous dialog disposes it.
    /// </summary>
    public void OnRemoved(IHostingDialog hostDialog, IHostedDialog previousDialog)
    {
        if(previousDialog != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            Dispose();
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

    #region IHostedDialogBackAction Implementation

    /// <summary>
    /// Shows the dialog again and resets the host title, which another dialog may have changed
    /// while this one was hidden.
    /// </summary>
    public IHostedDialog GoBack(IHostingDialog hostDialog, IHostedDialog previousDialog)
    {
        DialogObject.SetActive(true);
        _host.Title = Localization.Get(StringTable.Get(-474669089));
        return this;
    }

    public Type DialogType
    {
        get
        {
            return this.GetType();
        }
    }
    #endregion

    #region Members
    NavigationBar tabBar;

    GameObject contentRoot;
    UIControl currentContent;
    #endregion

    /// <summary>
    /// The content root must be looked up before the tabs are pushed, because activating a tab
    /// creates a control under contentRoot.
    /// </summary>
    protected void _InitializeDialog()
    {
        _host.Title = Localization.Get(StringTable.Get(-474669089));

        contentRoot = DialogObject.GetChild(StringTable.Get(-474632861));
        tabBar = new NavigationBar(DialogObject.GetChild(StringTable.Get(-474633031), StringTable.Get(-474647665)));
        tabBar.AddSelectionHandler(OnTabSelected);
        tabBar.AddRefreshHandler(OnTabBarRefresh);
        // Each entry's Callback is what OnTabSelected runs, so adding a tab needs only a new
        // TabEntry with its own show method.
        tabBar.Push(null, new TileInfo[]
        {
            new TabbedDialog.TabEntry()
            {
                Key = StringTable.Get(-474669149),
                OptionalString = Localization.Get(StringTable.Get(-474669135)),
                IconName = StringTable.Get(-474671707),
                Optional2DVector = new Vector2(58f, 76f),
                Callback = delegate
                {
                    ShowPlayerSearch();
                }
            },
            new TabbedDialog.TabEntry()
            {
                Key = StringTable.Get(-474669179),
                OptionalString = Localization.Get(StringTable.Get(-474658629)),
                IconName = StringTable.Get(-474658675),
                Optional2DVector = new Vector2(104f, 66f),
                Callback = delegate
                {
                    ShowGuildSearch();
                }
            }
        });

        PositionTabBar();

        // The stored value picks the starting tab: 0 is player search, 1 is guild search, and any
        // other value leaves no tab active.
        int num = PlayerPrefs.GetInt(StringTable.Get(-474677144), 0);
        switch(num)
        {
            case 0:
                tabBar.ActivateByKey(StringTable.Get(-474669149));
                break;
            case 1:
                tabBar.ActivateByKey(StringTable.Get(-474669179));
                break;
        }
    }

    /// <summary>
    /// Releases the tab bar and current content before the base teardown.
    /// </summary>
    protected override void _DestroyDialog()
    {
        ResourceHelper.DestroyAndClear(ref tabBar);
        ResourceHelper.DestroyAndClear(ref currentContent);

        base._DestroyDialog();
    }

    private void ShowPlayerSearch()
    {
        SearchResultsControl searchResults = new SearchResultsControl(this.contentRoot, true);
        searchResults.AddSelectionHandler(OnPlayerSelected);
        this.SetContent(searchResults);
    }

    private void ShowGuildSearch()
    {
        GuildSearchPanel guildSearch = new GuildSearchPanel(this.contentRoot, true, false);
        guildSearch.AddSelectionListener(OnGuildSelected);
        this.SetContent(guildSearch);
    }

    /// <summary>
    /// Passing null simply clears the content area.
    /// </summary>
    private void SetContent(UIControl control)
    {
        ResourceHelper.DestroyAndClear(ref currentContent);

        currentContent = control;
        if(currentContent != null)
        {
            UIWidget uiWidget = currentContent.UIObject.GetComponent<UIWidget>();
            if(uiWidget != null)
            {
                // Anchors all four edges to contentRoot at relative 0 and 1 with zero offsets, so
                // the control fills the content area exactly.
                uiWidget.bottomAnchor.target = this.contentRoot.transform;
                uiWidget.leftAnchor.target = this.contentRoot.transform;
                uiWidget.rightAnchor.target = this.contentRoot.transform;
                uiWidget.topAnchor.target = this.contentRoot.transform;
                uiWidget.bottomAnchor.Set(0.0f, 0.0f);
                uiWidget.leftAnchor.Set(0.0f, 0.0f);
                uiWidget.rightAnchor.Set(1.0f, 0.0f);
                uiWidget.topAnchor.Set(1.0f, 0.0f);
            }
            // Sets the control's panel depth through the host dialog and resets its anchors.
            _host.Dialog.AdjustPanelDepth(currentContent.UIObject);
            WidgetLayoutHelper.ResetAnchors(currentContent.UIObject);
        }
    }

    #region Functions
    private void PositionTabBar()
    {
        // Places the tab bar's centre 58 units below the top edge of the host's view rect.
        tabBar.GetRootObject().transform.localPosition = new Vector3(0.0f, _host.ViewRect.height / 2.0f - 58.0f, 0.0f);
    }
    #endregion

    #region Tab selection
    /// <summary>
    /// Runs the entry's Callback whatever the selected flag says.
    /// </summary>
    private void OnTabSelected(NavigationBar bar, TileInfo item, bool selected)
    {
        TabbedDialog.TabEntry entry = (item as TabbedDialog.TabEntry);
        entry.Callback();
    }
    #endregion

    #region Static Functions
    /// <summary>
    /// Creates the dialog and hands it straight to the host, so callers get back a dialog that is
    /// already hosted.
    /// </summary>
    public static TabbedDialog Open(IHostingDialog host)
    {
        TabbedDialog dialog = CreateDialog<TabbedDialog>(host, StringTable.Get(-474677136));
        host.HostDialog(dialog);
        return dialog;
    }
    #endregion

    #region Events Functions
    /// <summary>
    /// Moves the tab bar's scroll view back to its start and keeps it inside its bounds after the
    /// bar refreshes.
    /// </summary>
    private void OnTabBarRefresh(object obj, EventArgs args)
    {
        UIScrollView scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get(-474633031), StringTable.Get(-474624463));

        scrollView.ResetPosition();
        scrollView.RestrictWithinBounds(true);
    }

    private void OnPlayerSelected(LordListItem item)
    {
        // Converts the item's world position to screen pixels and divides by the manual scale,
        // giving the coordinates the action dialog is laid out in.
        Vector3 position = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
        // The rectangle is centred on the item and sized to its widget; Data is cast with as, so
        // anything that is not a Player is passed on as null.
        LordActionDialog2.Show(new Rect(position.x - item.Item.width / 2, position.y - item.Item.height / 2, (float)item.Item.width, (float)item.Item.height), item.Data as Player, this);
    }

    private void OnGuildSelected(GuildListItem2 item)
    {
        Vector3 position = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
        GuildJoinDialog2.Create(new Rect(position.x - item.Item.width / 2, position.y - item.Item.height / 2, (float)item.Item.width, (float)item.Item.height), item.Data as Guild, this);
    }
    #endregion

    #region Tab entry
    /// <summary>
    /// A tile that also carries the action to run when its tab is selected.
    /// </summary>
    private sealed class TabEntry : TileInfo
    {
        #region Property
        public Action Callback;
        #endregion
    }
    #endregion
}
