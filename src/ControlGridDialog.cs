using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Mineria.Data;
using Mineria.GUI;

using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// UI hosted dialog provides the functionality that requires a hosting UI
/// dialog to display content.
/// </summary>
public abstract class ControlGridDialog :UIDialog, IHostedDialog {

    /// <summary>
    /// The ways the controls can be arranged in.
    /// </summary>
    public enum GridLayoutMode {
        Custom = 0,
        Horizontal = 1,
        Vertical = 2,
        Grid = 3,
        Default = 4,
        Single = 5,
        VerticalAndHorizontal = 6
    }

    #region Instance data member

    /// <summary>
    /// The list of controls maintained by this dialog.
    /// </summary>
    protected List<UIControl> controls;

    protected bool isLocked;

    /// <summary>
    /// The spacing in between each badge.
    /// </summary>
    protected Vector2 cellPadding = new Vector2(30, 30);

    /// <summary>
    /// The badge size.
    /// </summary>
    protected Vector2 cellSize = new Vector2(428, 428);

    /// <summary>
    /// true if the badge sizes are adjusted instead of the interspacing.
    /// </summary>
    protected bool stretchCells = false;

    /// <summary>
    /// true if the gold, crystal, mithril and gem are displayed.
    /// </summary>
    protected bool hasResourceHeader;

    /// <summary>
    /// The layout used to arrange the badges.
    /// </summary>
    protected GridLayoutMode layoutMode = GridLayoutMode.Vertical;

    #endregion

    #region Protected members

    /// <summary>
    /// The implementation of _InitializeBadges.
    /// </summary>
    /// <param name="container">the widget that contains the badges.</param>
    /// <param name="args">the additional arguments.</param>
    protected abstract void _InitializeBadges(GameObject container, object args);

    #endregion

    private UILabel EmptyText;
    private UIWidget DialogContainer;
    private UIScrollView DialogScrollView;
    private GameObject ResourceContainer {
        get {
            return this.DialogObject.GetChild("BadgeResource");
        }
    }

    /// <summary>
    /// The height of the resource banner, including a small margin.
    /// </summary>
    int ResourceHeight {
        get {
            // The extra 5 pixels keep a gap between the banner and the grid.
            return this.DialogObject.GetChild<UIWidget>("BadgeResource").height + 5;
        }
    }

    #region IHostedDialog interface

    public abstract IHostedDialogBackAction BackAction { get; }

    /// <summary>
    /// Gets the dialog title.
    /// </summary>
    public string GetTitle() {
        return this._host.Title;
    }

    /// <summary>
    /// Sets the dialog title.
    /// </summary>
    public void SetTitle(string value) {
        this._host.Title = value;
    }

    public bool OnBack(IHostingDialog host) {
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog dialog) {
        this.Dispose();
    }

    #endregion

    #region Public property

    /// <summary>
    /// Gets the hosting dialog.
    /// </summary>
    public UIDialog Dialog {
        get {
            return this;
        }
    }

    #endregion

    /// <summary>
    /// Gets the dialog status text.
    /// </summary>
    public string GetDescription() {
        return this.EmptyText.text;
    }

    /// <summary>
    /// Sets the dialog status text.
    /// </summary>
    public void SetDescription(string value) {
        this.EmptyText.text = value;
    }

    #region Protected members

    /// <summary>
    /// Initializes the dialog.
    /// </summary>
    /// <param name="args">Additional arguments.</param>
    protected void _InitializeDialog(object args) {

        // These references must be set before _InitializeBadges, which fills the container, and
        // before any layout code runs.
        this.DialogContainer = this.DialogObject.GetChild<UIWidget>("SpriteBackground", "SpriteContainer");
        this.DialogScrollView = this.DialogObject.GetChild<UIScrollView>("SpriteBackground");
        this.EmptyText = this.DialogObject.GetChild<UILabel>("LabelEmpty");
        this.controls = new List<UIControl>();

        this._InitializeBadges(this.DialogContainer.gameObject, args);

        this._UpdateDialogSize();

        UIPanel panel = this.DialogScrollView.GetComponent<UIPanel>();
        // Without the banner, the panel is moved by half the banner height; the view-rect term is
        // added in both cases.
        panel.transform.localPosition = new Vector3(0, (this.hasResourceHeader ? 0 : ResourceHeight / -2) + this._host.ViewRect.y / 2);
        // The clip region must follow _UpdateDialogSize, which sets the container size.
        panel.baseClipRegion = new Vector4(0, 0, this.DialogContainer.width, this.DialogContainer.height);

        this._UpdateBadgePositions(false);

        // These handlers must be removed in _DestroyDialog, or the player objects keep this dialog
        // alive.
        if ( this.hasResourceHeader ) {
            Player prefs = Player.Current;

            prefs.PropertyChanged += this._OnRefresh;
            prefs.MainCity.PropertyChanged += this._OnRefresh;

            this._UpdateResource();
        }
        else {
            this.ResourceContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Occurs when dialog size has changed.
    /// </summary>
    protected void RefreshDialog() {
        this._UpdateBadgePositions(true);
    }

    void _UpdateBadgePositions(bool update) {
        this._UpdateDialogSize();

        // The scroll view is reset before and after layout so its bounds match the new content
        // size.
        if ( update ) {
            this.DialogScrollView.ResetPosition();
        }

        switch ( this.layoutMode ) {
            case GridLayoutMode.Horizontal: {
                    this._LayoutDiscreteGroup(this.DialogContainer, this.DialogScrollView);
                } break;
            case GridLayoutMode.Vertical: {
                    this._LayoutContinuousGroup(this.DialogContainer, this.DialogScrollView);
                } break;
            case GridLayoutMode.Custom: {
                    this._LayoutVerticalList(this.DialogContainer, this.DialogScrollView);
                } break;
            default:
                break;
        }

        if ( update ) {
            this.DialogScrollView.ResetPosition();
        }
    }

    // Updates the dialog container size to match the hosting dialog.
    void _UpdateDialogSize() {
        this.DialogContainer.width = (int)this._host.ViewRect.width;
        // With a banner, the container loses the banner height from the view height.
        this.DialogContainer.height = (int)(this._host.ViewRect.height - (this.hasResourceHeader ? this.ResourceHeight : 0));

        // The container's top-left corner sits at the centre of the host view, offset by half its
        // size.
        this.DialogContainer.transform.localPosition = new Vector3(this.DialogContainer.width / -2, this.DialogContainer.height / 2);
    }

    bool _IsAllExtraWidthControl(UIControl c) {
        var obj = c as SectionBreakControl;
        return null != obj && obj.AdditionalWidth();
    }

    // Discovers and sets the badge and scroll view positions for the dialog.
    void _LayoutDiscreteGroup(UIWidget container, UIScrollView scrollView) {
        Vector2 containerSize = new Vector2(container.width, container.height);

        int verticalCount;
        int horizontalCount;
        float totalControlsWidth;
        Vector2 badgeToUse = this.cellSize;
        Vector2 spacingToUse = this.cellPadding;

        // Rows that fit the height, never fewer than one. Example: height 916 with 30 padding and
        // 428 cells gives (916-30)/458 = 1 row.
        verticalCount = Math.Max(1, (int)((containerSize.y - this.cellPadding.y) / (this.cellPadding.y + this.cellSize.y)));

        if ( this.stretchCells ) {
            // Stretching keeps the padding and grows the cells so the rows fill the height
            // exactly.
            badgeToUse.y = (containerSize.y - this.cellPadding.y) / verticalCount - this.cellPadding.y;
        }
        else {
            // Without stretching the cells keep their size and the leftover height is split over
            // the row count plus one gaps.
            spacingToUse.y = (containerSize.y - this.cellSize.y * verticalCount) / (verticalCount + 1.0f);
        }


        // Ceiling division: 7 controls in 3 rows need 3 columns.
        horizontalCount = (this.controls.Count + (verticalCount - 1)) / verticalCount;
        totalControlsWidth = (badgeToUse.x + spacingToUse.x) * horizontalCount + spacingToUse.x;

        Vector2 offset = Vector2.zero;
        // A narrower grid is centred; a wider one widens the container so the scroll view can
        // reach every column.
        if ( totalControlsWidth <= containerSize.x ) {
            offset.x = (containerSize.x - totalControlsWidth) / 2.0f;
        }
        else {
            container.width = (int)totalControlsWidth;
        }

        int cur = 0;
        for ( int i = 0; i < verticalCount; i++ ) {
            for ( int j = 0; j < horizontalCount; j++ ) {
                // The last column may be partly filled, so indexes past the control count are
                // skipped.
                if ( cur < this.controls.Count ) {
                    _PositionWidget(this.controls[cur].UIObject, scrollView, offset, spacingToUse, badgeToUse, i, j);
                }
                ++cur;
            }
        }
    }

    // Fills the columns from top to bottom; a section break takes a whole column.
    void _LayoutContinuousGroup(UIWidget container, UIScrollView scrollView) {
        Vector2 containerSize = new Vector2(container.width, container.height);

        int verticalCount;
        float totalNeedWidth;

        Vector2 badgeToUse = this.cellSize;
        Vector2 spacingToUse = this.cellPadding;

        // Same row count and row sizing as the horizontal layout.
        verticalCount = Math.Max(1, (int)((containerSize.y - this.cellPadding.y) / (this.cellPadding.y + this.cellSize.y)));

        if ( this.stretchCells ) {
            badgeToUse.y = (containerSize.y - this.cellPadding.y) / verticalCount - this.cellPadding.y;
        }
        else {
            spacingToUse.y = (containerSize.y - this.cellSize.y * verticalCount) / (verticalCount + 1);
        }

        // The size of a control that spans the entire column.
        Vector2 fullColumnSize = badgeToUse;
        // A section break is as tall as all rows plus the padding between them. Example: 2 rows of
        // 428 with 30 padding give 886.
        fullColumnSize.y = badgeToUse.y * verticalCount + this.cellPadding.y * (verticalCount - 1);

        int columnCount = 0, newColumnNeedCount = 0;

        // First pass only counts columns to size the container; the second pass must advance the
        // same way or widgets fall outside it.
        for ( int i = 0; i < controls.Count; i ++ ) {
            // A section break starts on a new column unless the current one is still empty.
            if ( _IsAllExtraWidthControl(controls[i]) && 0 != columnCount ) {
                columnCount = 0;
                newColumnNeedCount ++;
            }

            if ( _IsAllExtraWidthControl(controls[i]) ) {
                // Setting the count to the row total makes the increment below close the column
                // straight after the break.
                columnCount = verticalCount;  // Span over the entire column.
            }

            // Count one.
            columnCount ++;
            // If it has filled all.
            if ( columnCount >= verticalCount ) {
                // Reset.
                columnCount = 0;
                newColumnNeedCount ++;
            }
        }

        // A partly filled last column still needs its width.
        if ( columnCount > 0 ) {
            newColumnNeedCount ++;  // The last column is only partly filled.
        }

        totalNeedWidth = ( badgeToUse.x + spacingToUse.x ) * newColumnNeedCount + spacingToUse.x;

        Vector2 offset = Vector2.zero;
        if ( totalNeedWidth <= containerSize.x ) {
            offset.x = (containerSize.x - totalNeedWidth) / 2;
        }
        else {
            container.width = (int)totalNeedWidth;
        }

        columnCount = 0;  // Reset.
        int currentColumnNeedCount = 0;
        // Positions widgets with the same column rules as the counting pass above.
        for ( int index = 0; index < controls.Count; index ++ ) {
            if ( _IsAllExtraWidthControl(controls[index]) && 0 != columnCount ) {
                columnCount = 0;
                currentColumnNeedCount ++;  // We are starting on a new column.
            }

            // Row and column are passed as column fill and column number because this layout fills
            // columns top to bottom.
            _PositionWidget(controls[index].UIObject, scrollView, offset, spacingToUse,
                _IsAllExtraWidthControl(controls[index]) ? fullColumnSize : badgeToUse,
                columnCount, currentColumnNeedCount);

            if ( _IsAllExtraWidthControl(controls[index]) ) {
                columnCount = verticalCount;  // Set the column count to occupy the vertical count.
                ( controls[index] as SectionBreakControl ).AdditionalWidth();
            }

            // Count one.
            columnCount ++;
            // If it has filled all.
            if ( columnCount >= verticalCount ) {
                // Reset.
                columnCount = 0;
                currentColumnNeedCount ++;
            }
        }
    }

    // Discovers and sets the badge and scroll view positions for the dialog.
    void _LayoutVerticalList(UIWidget container, UIScrollView scrollView) {
        Vector2 containerSize = new Vector2(container.width, container.height);

        int verticalCount;
        int horizontalCount;
        float totalControlsHeight;

        Vector2 badgeToUse = this.cellSize;
        Vector2 spacingToUse = this.cellPadding;

        // Columns that fit the width, never fewer than one; rows then grow to hold all controls.
        horizontalCount = System.Math.Max(1, (int)((containerSize.x - this.cellPadding.x) / (this.cellPadding.x + this.cellSize.x)));

        if ( this.stretchCells ) {
            badgeToUse.x = (containerSize.x - this.cellPadding.x) / horizontalCount - this.cellPadding.x;
        }
        else {
            spacingToUse.x = (containerSize.x - this.cellSize.x * horizontalCount) / (horizontalCount + 1);
        }
        verticalCount = (this.controls.Count + (horizontalCount - 1)) / horizontalCount;
        totalControlsHeight = (badgeToUse.y + spacingToUse.y) * verticalCount + spacingToUse.y;

        // The container only grows in height, never below the view height, so short lists still
        // fill the view.
        container.height = (int)System.Math.Max(containerSize.y, totalControlsHeight);

        Vector2 offset = Vector2.zero;
        // A single row is centred by its real width; this offset can be negative when the row
        // holds more cells than fit.
        if ( verticalCount == 1 ) {
            // If there is only one row, align it to center in horizontal.
            float totalControlsWidth = (badgeToUse.x + spacingToUse.x) * this.controls.Count + spacingToUse.x;
            offset.x = (containerSize.x - totalControlsWidth) / 2.0f;
        }

        int cur = 0;
        for ( int i = 0; i < verticalCount; i++ ) {
            for ( int j = 0; j < horizontalCount; j++ ) {
                if ( cur < this.controls.Count ) {
                    _PositionWidget(this.controls[cur].UIObject, scrollView, offset, spacingToUse, badgeToUse, i, j);
                }
                ++cur;
            }
        }
    }

    /// <summary>
    /// Centres a widget in cell (rowIndex, colIndex): x grows to the right and y grows downward as
    /// negative values from the top-left origin.
    /// </summary>
    void _PositionWidget(GameObject obj, UIScrollView scrollView, Vector2 baseOffset, Vector2 intervalOffset, Vector2 To, int rowIndex, int colIndex) {
        float originX = (baseOffset.x + (intervalOffset.x + To.x / 2.0f + (intervalOffset.x + To.x) * colIndex));
        float originY = (baseOffset.y - (intervalOffset.y + To.y / 2.0f + (intervalOffset.y + To.y) * rowIndex));
        // Positions are truncated to whole pixels.
        obj.transform.localPosition = new Vector3((int)originX, (int)originY, 0.0f);
        var widget = obj.GetComponent<UIWidget>();
        if ( widget != null ) {
            // Sizes are made even, so a widget centred on a whole-pixel position keeps whole-pixel
            // edges.
            widget.width = GeometryUtil.MakeEven((int)To.x);
            widget.height = GeometryUtil.MakeEven((int)To.y);
        }

        var dragScrollView = obj.GetComponent<UIDragScrollView>();
        if ( dragScrollView != null ) {
            dragScrollView.scrollView = scrollView;
        }
    }

    /// <summary>
    /// Updates resource status.
    /// </summary>
    void _UpdateResource() {
        this.ResourceContainer.GetChild<UILabel>("Gold", "LabelCounts").text = Player.Current.MainCity.Gold.ToString("N0");
        this.ResourceContainer.GetChild<UILabel>("Crystal", "LabelCounts").text = Player.Current.MainCity.Crystal.ToString("N0");
        this.ResourceContainer.GetChild<UILabel>("Mithril", "LabelCounts").text = Player.Current.MainCity.Mithril.ToString("N0");
        this.ResourceContainer.GetChild<UILabel>("Gem", "LabelCounts").text = Player.Current.Gem.ToString("N0");
    }

    void _OnRefresh(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        PropertyNameCollection notifiedProperties = new PropertyNameCollection(e);
        // Labels are redrawn only when one of the four shown amounts changes.
        if (notifiedProperties.Contains("Gold", "Crystal", "Mithril", "Gem")) {
            this._UpdateResource();
        }
    }

    #endregion

    #region UIControl's overridables impl.

    /// <summary>
    /// Controls are disposed before the list is cleared; unsubscribing matches the subscription in
    /// _InitializeDialog.
    /// </summary>
    protected override void _DestroyDialog() {
        foreach ( UIControl c in this.controls ) {
            c.Dispose();
        }
        this.controls.Clear();

        Player prefs = Player.Current;
        prefs.PropertyChanged -= this._OnRefresh;
        prefs.MainCity.PropertyChanged -= this._OnRefresh;
    }

    #endregion
}
