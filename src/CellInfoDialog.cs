using System;

public sealed partial class CellInfoDialog : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction, System.IDisposable
{
    private UnityEngine.GameObject _BackgroundDock;
    private Mineria.GUI.UIControl _Background;
    private NavigationBar _navigationBar;

    /// <summary>
    /// Invoked when the hosting dialog receives a back action.
    /// </summary>
    /// <param name="sender">The object responsible for invoking the handler.</param>
    /// <returns>TRUE if the back action has been handled and no further process is required, FALSE otherwise.</returns>
    public Boolean OnBack(Mineria.GUI.IHostingDialog sender)
    {
        // Always reports the back action as handled.
        return (true);
    }

    /// <summary>
    /// Invoked when the child dialog has been dismissed.
    /// </summary>
    /// <param name="sender">The hosting dialog.</param>
    /// <param name="childDialog">The dialog that has been pushed, if any.</param>
    public void OnRemoved(Mineria.GUI.IHostingDialog sender, Mineria.GUI.IHostedDialog childDialog)
    {
        // A pushed child only hides this dialog, so GoBack can show it again; a null child means
        // removal and disposal.
        if (childDialog != null)
        {
            //- Hide while another dialog is shown.
            DialogObject.SetActive(false);
        }
        else
        {
            //- Remove ourselves.
            Dispose();
        }
    }

    /// <summary>
    /// Returns a reference to this dialog.
    /// </summary>
    public Mineria.GUI.UIDialog Dialog
    {
        get
        {
            return (this);
        }
    }

    /// <summary>
    /// Handles the back action.
    /// </summary>
    /// <param name="host">The hosting dialog.</param>
    /// <param name="originalDialog">The dialog the back action came from.</param>
    /// <returns>This dialog.</returns>
    public Mineria.GUI.IHostedDialog GoBack(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog originalDialog)
    {
        // Shows the dialog again and restores the title that the child replaced.
        DialogObject.SetActive(true);
        _host.Title = Localization.Get(StringTable.Get(-474676465));
        return (this);
    }

    /// <summary>
    /// Returns a back action for the dialog, if any.
    /// </summary>
    public Mineria.GUI.IHostedDialogBackAction BackAction
    {
        get
        {
            return (this);
        }
    }

    /// <summary>
    /// Returns the type of dialog.
    /// </summary>
    public Type DialogType
    {
        get
        {
            return (this.GetType());
        }
    }

    protected void _InitializeDialog(Player player, SH.Model.MapCell cell)
    {
        CellContext context = new CellContext();
        context.Cell = cell;
        context.Owner = this;
        _host.Title = Localization.Get(StringTable.Get(-474676465));
        _Background = null;
        _BackgroundDock = DialogObject.GetChild(StringTable.Get(-474632861));
        _navigationBar = new NavigationBar(DialogObject.GetChild(StringTable.Get(-474633031), StringTable.Get(-474647665)));
        _navigationBar.AddSelectionHandler(OnTabSelected);
        System.Collections.Generic.List<TileInfo> buttonOptionList = new System.Collections.Generic.List<TileInfo>();

        buttonOptionList.AddRange(new TileInfo[]
        {
            new CellActionItem() { Key = StringTable.Get(-474676462), OptionalString = Localization.Get(StringTable.Get(-474676465)), IconName = StringTable.Get(-474671540), Optional2DVector = new UnityEngine.Vector2(64f, 64f), Optional2DLimit = 0, OnSelect = context.OnSelected }
        });

        _navigationBar.Push(null, buttonOptionList.ToArray());
        SelectTab(StringTable.Get(-474676462));
        PositionNavigationBar();
    }

    /// <summary>
    /// Switches to the given tab.
    /// </summary>
    /// <param name="name">The key of the tab.</param>
    public void SelectTab(String name)
    {
        // Named Select but calls ActivateByKey on the bar.
        _navigationBar.ActivateByKey(name);
    }

    private void PositionNavigationBar()
    {
        // Places the bar 58 units below the top edge of the host view.
        _navigationBar.GetRootObject().transform.localPosition = new UnityEngine.Vector3(0f, ((_host.ViewRect.height / 2f) - 58f), 0f);
    }

    protected override void _DestroyDialog()
    {
        ResourceHelper.DestroyAndClear(ref _Background);
        ResourceHelper.DestroyAndClear(ref _navigationBar);
        base._DestroyDialog();
    }

    private void SetBackground(Mineria.GUI.UIControl value)
    {
        // Destroys the previous background before taking the new one; null just clears it.
        ResourceHelper.DestroyAndClear(ref _Background);
        _Background = value;
        if (_Background != null)
        {
            UIWidget widget = _Background.UIObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                // All four anchors target the dock with zero offsets, so the background fills the
                // dock exactly.
                widget.bottomAnchor.target = _BackgroundDock.transform;
                widget.leftAnchor.target = _BackgroundDock.transform;
                widget.rightAnchor.target = _BackgroundDock.transform;
                widget.topAnchor.target = _BackgroundDock.transform;

                widget.bottomAnchor.Set(0f, 0f);
                widget.leftAnchor.Set(0f, 0f);
                widget.rightAnchor.Set(1f, 0f);
                widget.topAnchor.Set(1f, 0f);
            }

            _host.Dialog.AdjustPanelDepth(_Background.UIObject);
            WidgetLayoutHelper.ResetAnchors(_Background.UIObject);
        }
    }

    private void OnTabSelected(NavigationBar bar, TileInfo tile, Boolean isSearch)
    {
        // Every tile here is a CellActionItem; any other TileInfo would throw on the cast.
        CellActionItem item = (tile as CellActionItem);
        item.OnSelect();
    }

    public static CellInfoDialog ShowCell(Player player, SH.Model.MapCell cell)
    {
        return (ShowCellDialog(null, player, cell));
    }

    public static CellInfoDialog ShowCellDialog(Mineria.GUI.IHostingDialog h, Player player, SH.Model.MapCell cell)
    {
        if (h == null)
        {
            // Reuses an open full-screen dialog as host, or opens a new one if none exists.
            h = (Mineria.GUI.UIDialog.GetFirstDialogOfType(typeof(SH.GUI.Dialog.FullScreenDialog)) as Mineria.GUI.IHostingDialog) ?? SH.GUI.Dialog.FullScreenDialog.ShowRed();
        }
        CellInfoDialog trDialog = Mineria.GUI.UIDialog.CreateDialog<CellInfoDialog>(h, StringTable.Get(-474676252), player, cell);
        h.HostDialog(trDialog);
        return (trDialog);
    }

    private sealed partial class CellContext
    {
        internal SH.Model.MapCell Cell;
        internal CellInfoDialog Owner;

        /// <summary>
        /// The tab shows the armies at the cell as the dialog's background.
        /// </summary>
        internal void OnSelected()
        {
            Owner.SetBackground(new ArmyListDialog(Owner._BackgroundDock, Cell));
        }
    }

    private sealed class CellActionItem : TileInfo
    {
        public System.Action OnSelect;
    }
}
