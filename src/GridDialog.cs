/*
 * Modal picker that lays a set of icons out in a scrollable grid and remembers which cell was
 * clicked. Show creates the dialog, passing the title, icon resource paths, cell size and icon
 * scale to CreateDialog. _InitializeDialog works out the column and row counts from the screen
 * size, sizes the background to fit, places one cell prefab per icon, and hooks each cell's click
 * to store its index and close the dialog.
 */
using Mineria.GUI;

using System;

using UnityEngine;

public sealed class GridDialog : UIDialog
{
    #region Members
    private int selectedIndex;
    #endregion

    public GridDialog()
        : base()
    {

    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Example: 10 icons with 100x100 cells on a 1024x768 screen give 3 columns, 4 rows, 300x400
    /// content and a 332x532 background.
    /// </summary>
    protected void _InitializeDialog(string title, string[] iconPaths, Vector2 boundary, Vector3 scale)
    {
        _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;

        // Stays -1 unless a cell is clicked, so after closing, GetSelectedIndex tells a pick apart
        // from a dismissal.
        selectedIndex = -1;

        // Starts from a roughly square grid, using the whole-number square root of the icon count,
        // then narrows it below if the grid is wider than the screen.
        int columnCount = (int)Math.Sqrt(iconPaths.Length);
        Vector2 viewRect = AppEnvironment.GetManualScreenSize();

        viewRect.x -= 32.0f;
        // Leaves a 32-unit margin on both axes and a further 200 units vertically, which the
        // background height below partly gives back as 100.
        viewRect.y -= (32.0f + 100.0f + 100.0f);

        if((columnCount * boundary.x) > viewRect.x)
        {
            columnCount = (int)(viewRect.x / boundary.x);
        }

        // Rows are rounded up so a partial last row still gets space. Content taller than the
        // screen area is capped there, and the scroll view then shows the rest.
        int rowCount = (int)Math.Ceiling((float)iconPaths.Length / (float)columnCount);
        float sx = columnCount * boundary.x;
        float sy;
        if((rowCount * boundary.y) < viewRect.y)
        {
            sy = rowCount * boundary.y;
        }
        else
        {
            sy = viewRect.y;
        }
        Vector2 contentRect = new Vector2(sx, sy);

        UISprite background = DialogObject.GetChild<UISprite>(StringTable.Get(-474631528));
        background.width = (int)contentRect.x + 32;
        background.height = (int)contentRect.y + 32 + 100;
        background.GetChild<UILabel>(StringTable.Get(-474624785)).text = title;

        UIScrollView scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get(-474624463));

        int i;
        for(i = 0; i < iconPaths.Length; ++i)
        {
            // Cell i sits at column i % columnCount and row i / columnCount. Positions are offset
            // by half the content size so the grid is centred on the scroll view's origin, with
            // rows growing along +y.
            int jColumn = i % columnCount;
            int jRow = i / columnCount;
            GameObject prefab = ResourceHelper.AddResourceChild(StringTable.Get(-474664006), scrollView.gameObject);
            prefab.transform.localPosition = new Vector3((contentRect.x / -2.0f) + (boundary.x / 2.0f) + (boundary.x * jColumn), (contentRect.y / -2.0f) + (boundary.y / 2.0f) + (boundary.y * jRow), 0.0f);
            prefab.GetComponent<UIDragScrollView>().scrollView = scrollView;
            // jColumn and jRow are declared inside the loop, so each click delegate captures its
            // own cell's values rather than the last iteration's.
            prefab.GetEventListener().onClick = delegate(GameObject clicked)
            {
                // Rebuilds the linear index from the captured column and row and ignores it if it
                // falls outside the icon list.
                int j = columnCount * jRow + jColumn;
                if(j >= 0 && j < iconPaths.Length)
                {
                    selectedIndex = j;
                    CloseDialog();
                }
            };

            {
                UISprite backgroundIcon = prefab.GetComponent<UISprite>();
                backgroundIcon.width = (int)boundary.x;
                backgroundIcon.height = (int)boundary.y;
            }

            GameObject prefabIcon = ResourceHelper.AddResourceChild(iconPaths[i], prefab);
            prefabIcon.transform.localScale = scale;
        }
    }

    #region Static methods
    /// <summary>
    /// Attaches the dialog under the game view's root object.
    /// </summary>
    public static GridDialog Show(string title, string[] iconPaths, Vector2 boundary, Vector3 scale)
    {
        return UIDialog.CreateDialog<GridDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474664040), title, iconPaths, boundary, scale);
    }
    #endregion
}
