/*
 * Builds the in-game documentation screen and two reusable pieces of UI. MainMenuDialog is a
 * hosted dialog whose navigation strip lists pages; choosing one builds a fresh page control and
 * stretches it over the content area, replacing the previous page. TileMapGrid covers a rectangle
 * with cells of tile maps whose material comes from an ITileGrid sample, reusing cells when the
 * bounds change. LabeledSlider wraps a loaded slider prefab together with a title text and its
 * shadow.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using Mineria.Utils;
using Mineria.Data;
using Mineria.GUI;

public sealed class LabeledSlider : DisposableObject
{
    private GameObject m_Object;
    private TextMesh m_Title;
    private TextMesh m_Shadow;
    private UI3DSlider m_Slider;

    /// <summary>
    /// The prefab must contain children named Title, Shadow and Slider, since every later member
    /// relies on these references.
    /// </summary>
    public LabeledSlider( string file, Transform parentTransform )
    {
        m_Object = ResourceHelper.LoadInstance( file );
        m_Object.transform.parent = parentTransform;
        m_Title = m_Object.FindChildComponentByName<TextMesh>( "Title" );
        m_Shadow = m_Object.FindChildComponentByName<TextMesh>( "Shadow" );
        m_Slider = m_Object.GetChild<UI3DSlider>( "Slider" );
        m_Slider.Width = 250;
    }

    public GameObject GetRoot()
    {
        return m_Object;
    }

    public UI3DSlider GetSlider()
    {
        return m_Slider;
    }

    public string GetText()
    {
        return m_Title.text;
    }

    public void SetText( string value )
    {
        // Both meshes are set together so the shadow always shows the same text as the title;
        // GetText reads only the title.
        m_Title.text = m_Shadow.text = value;
    }

    protected override void _DisposeInternal()
    {
        m_Slider = null;
        m_Title = null;
        m_Shadow = null;

        ResourceHelper.DestroyAndClear( ref m_Object );
    }
}

public sealed class TileMapGrid : DisposableObject
{
    /// <summary>
    /// One grid cell: its column and row in cell units, the material it was built for, and the tile
    /// map that draws it.
    /// </summary>
    private sealed class TileCell
    {
        public int column;
        public int row;
        public MaterialState tileSet;
        public TileMap tileMap;
    }

    private GameObject m_Object;
    private List<TileCell> m_Tiles;
    /// <summary>
    /// Cell width and height in grid units, taken from the constructor's width and height.
    /// </summary>
    private int m_X;
    private int m_Y;
    private ITileGrid m_Sample;
    private Rectangle m_Location;

    /// <summary>
    /// No cells are built here; the first SetBounds or Refresh creates them.
    /// </summary>
    public TileMapGrid( int width, int height, ITileGrid sample, Transform parentTransform )
    {
        m_Object = new GameObject( "UIDocumentationBackground" );
        m_Object.transform.SetParent( parentTransform );
        m_X = width;
        m_Y = height;
        m_Sample = sample;
        m_Tiles = new List<TileCell>();
    }

    public Rectangle GetBounds()
    {
        return m_Location;
    }

    public void SetBounds( Rectangle value )
    {
        m_Location = value;
        UpdateTiles();
    }

    /// <summary>
    /// Destroys every cell before rebuilding, so all tile maps and their random flips and rotations
    /// are created anew rather than reused.
    /// </summary>
    public void Refresh()
    {
        DestroyCells( m_Tiles );
        UpdateTiles();
    }

    private void UpdateTiles()
    {
        // Floor division maps the bounds to an inclusive cell range; with a cell width of 100, x
        // from -50 to 250 gives columns -1 through 2, which is four columns. An edge lying exactly
        // on a cell boundary still includes the cell that starts there.
        int minX = (int)Math.Floor( (double)m_Location.xMin / (double)m_X );
        int maxX = (int)Math.Floor( (double)m_Location.xMax / (double)m_X );
        int minY = (int)Math.Floor( (double)m_Location.yMin / (double)m_Y );
        int maxY = (int)Math.Floor( (double)m_Location.yMax / (double)m_Y );

        TileCell[,] tmp = new TileCell[maxX - minX + 1, maxY - minY + 1];
        List<TileCell> leftOvers = new List<TileCell>();

        // Existing cells inside the new range go into the lookup array by position; cells outside
        // it become candidates for reuse.
        for( int i = 0; i < m_Tiles.Count; i++ )
        {
            if( minX <= m_Tiles[i].column && m_Tiles[i].column <= maxX && minY <= m_Tiles[i].row && m_Tiles[i].row <= maxY )
                tmp[m_Tiles[i].column - minX, m_Tiles[i].row - minY] = m_Tiles[i];
            else
                leftOvers.Add( m_Tiles[i] );
        }
        m_Tiles.Clear();

        for( int x = minX; x <= maxX; x++ )
        {
            for( int y = minY; y <= maxY; y++ )
            {
                MaterialState td = m_Sample.Query( new Rectangle() { X = x * m_X, Y = y * m_Y, Width = m_X, Height = m_Y } );

                // The sample is queried for every cell in range; a kept cell whose material object
                // differs by reference is moved to the leftovers and rebuilt.
                if( tmp[x - minX, y - minY] != null && (object)tmp[x - minX, y - minY].tileSet != (object)td )
                {
                    leftOvers.Add( tmp[x - minX, y - minY] );
                    tmp[x - minX, y - minY] = null;
                }

                if( tmp[x - minX, y - minY] == null )
                {
                    TileCell t = null;

                    // Before a new tile map is created, a leftover built for the same material is
                    // taken and moved, which keeps its tiles' flips and rotations.
                    for( int i = 0; i < leftOvers.Count; i++ )
                    {
                        if( (object)leftOvers[i].tileSet == (object)td )
                        {
                            t = leftOvers[i];
                            leftOvers.RemoveAt( i );
                            break;
                        }
                    }

                    if( t == null )
                    {
                        t = new TileCell();
                        t.tileSet = td;
                        // Scale and Rotation serve as the horizontal and vertical tile step: on
                        // each axis the map gets the cell size divided by the step as its tile
                        // count, and each tile is the step times tileSize in size.
                        t.tileMap = new TileMap( m_Object.transform, td.Surface, td.Columns, td.Rows, (int)( m_X / td.Scale ), (int)( m_Y / td.Rotation ), td.Scale * ScreenGeometry.tileSize, td.Rotation * ScreenGeometry.tileSize );
                        t.tileMap.Renderer.sortingLayerName = "HUDControls";
                    }

                    t.column = x;
                    t.row = y;
                    // The map is centred on its cell, with the centre point converted from grid
                    // units to world space.
                    t.tileMap.TileObject.transform.localPosition = ScreenGeometry.GridToWorld( new Vector2( (x + 0.5f) * m_X, (y + 0.5f) * m_Y ) );

                    // Runs for new and reused cells alike, so tile IDs always reflect the cell's
                    // current position.
                    FillTileMap( t.tileMap, x * m_X, y * m_Y , td);
                    tmp[x - minX, y - minY] = t;
                }

                m_Tiles.Add( tmp[x - minX, y - minY] );
            }
        }

        // Leftovers not reused at any position are destroyed; m_Tiles now holds exactly one cell
        // per position in range.
        DestroyCells( leftOvers );
    }


    private void FillTileMap( TileMap t, int xOffset, int yOffset, MaterialState td )
    {
        for( int x = 0; x < t.Width; x++ )
        {
            for( int y = 0; y < t.Height; y++ )
            {
                // Only empty slots get a new tile and a random look, so a reused map keeps its
                // existing tiles' look; the tile ID below is queried again on every fill.
                if( t.Tiles[x, y] == null )
                {
                    t.Tiles[x, y] = new Tile();
                    if( td.Animated )
                    {
                        // Random.Range with integer bounds excludes the maximum, so each flip is a
                        // 0-or-1 coin toss and the rotation switch picks one of four quarter
                        // turns.
                        t.Tiles[x, y].FlipX = UnityEngine.Random.Range( 0, 2 ) == 1;
                        t.Tiles[x, y].FlipY = UnityEngine.Random.Range( 0, 2 ) == 1;
                    }

                    if( td.Flipped )
                    {
                        switch( UnityEngine.Random.Range( 0, 4 ) )
                        {
                            case 0:
                                t.Tiles[x, y].Rotation = Mineria.GUI.Tile.ROTATION.ClockWise_0;
                                break;
                            case 1:
                                t.Tiles[x, y].Rotation = Mineria.GUI.Tile.ROTATION.ClockWise_90;
                                break;
                            case 2:
                                t.Tiles[x, y].Rotation = Mineria.GUI.Tile.ROTATION.ClockWise_180;
                                break;
                            case 3:
                                t.Tiles[x, y].Rotation = Mineria.GUI.Tile.ROTATION.ClockWise_270;
                                break;
                        }
                    }
                }
                // Tile positions step by Scale and Rotation from the cell's grid origin, matching
                // the tile sizes given to the TileMap.
                t.Tiles[x,y].TileID = m_Sample.Query( (int)( xOffset + x * td.Scale ), (int)( yOffset + y * td.Rotation ), td );
            }
        }
        t.UpdateTileMap( true );
    }

#region Dispose Methods
    private void DestroyCells( List<TileCell> a )
    {
        for( int i = 0; i < a.Count; i++ )
        {
            // Null entries are skipped, and the list is emptied afterwards, so the same cells are
            // never destroyed twice through it.
            if( a[i] != null )
                ResourceHelper.DestroyAndClear( ref a[i].tileMap );
        }
        a.Clear();
    }

    protected override void _DisposeInternal()
    {
        DestroyCells( m_Tiles );
    }
#endregion
}

public sealed class MainMenuDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IDisposable
{
    /// <summary>
    /// A navigation entry that carries the action run when it is selected in the strip.
    /// </summary>
    private sealed class MenuItem : TileInfo
    {
        public Action OnSelect;
    }

    private GameObject m_MainNode;
    private UIControl m_Content;
    private NavigationBar m_TitleList;

    public MainMenuDialog()
    {
    }

    public bool OnBack( IHostingDialog host )
    {
        return( true );
    }

    /// <summary>
    /// If another dialog is hosted after this one, the menu is only hidden so GoBack can show it
    /// again; with no next dialog it is disposed.
    /// </summary>
    public void OnRemoved( IHostingDialog host, IHostedDialog nextDialog )
    {
        if( nextDialog != null )
            DialogObject.SetActive( false );
        else
            Dispose();
    }

    public UIDialog Dialog
    {
        get{ return( this ); }
    }
    public IHostedDialogBackAction BackAction
    {
        get{ return( this ); }
    }

    /// <summary>
    /// Shows the menu hidden by OnRemoved and sets the host title again.
    /// </summary>
    public IHostedDialog GoBack( IHostingDialog host, IHostedDialog nextDialog )
    {
        DialogObject.SetActive( true );

        _host.Title = Localization.Get( "docs_title" );

        return( this );
    }

    public Type DialogType
    {
        get{ return( GetType() ); }
    }

    protected void _InitializeDialog( Player info )
    {
        _host.Title = Localization.Get( "docs_title" );
        m_Content = null;
        m_MainNode = DialogObject.GetChild( "Horizontal" );
        m_TitleList = new NavigationBar( DialogObject.GetChild( "Background", "TitleListStrip" ) );
        m_TitleList.AddSelectionHandler( OnList_Done );
        // An empty secondaryId gives the full list headed by the docs_ob_title entry. Otherwise
        // that entry is left out, and docs_01 opens the cooldown page instead of the registration
        // page. Both lists add the multi-account entry when the setting allows it, always add the
        // results entry, and add the testing entry for debug accounts of Player.Current rather
        // than of the info passed in.
        if( string.IsNullOrEmpty( info.secondaryId ) )
        {
            var list = new System.Collections.Generic.List<TileInfo>();
            list.AddRange( new TileInfo[] {
				new MenuItem() { Key = "docs_ob_title", OptionalString = Localization.Get( "docs_ob_title" ), IconName = "TitleListItemB", Optional2DVector = new Vector2( 60, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_OB01(); } },
				new MenuItem() { Key = "docs_01", OptionalString = Localization.Get( "docs_01" ), IconName = "TitleListItemBA", Optional2DVector = new Vector2( 54, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_01(); } },
				new MenuItem() { Key = "docs_02", OptionalString = Localization.Get( "docs_02" ), IconName = "TitleListItemB", Optional2DVector = new Vector2( 60, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_02(); } },
			} );
            if( GameSettings2.Current.EnableMultiAccount )
                list.Add( new MenuItem() { Key = "multiaccts_list_title", OptionalString = Localization.Get( "multiaccts_list_title" ), IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 62 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Multiaccounts(); } } );
            list.Add( new MenuItem() { Key = "result_list", OptionalString = Localization.Get( "result_list" ), IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Results(); } } );
            if( Player.Current.IsDebugAccount )
                list.Add( new MenuItem() { Key = "TestingListTitle", OptionalString = "TestingListTitle", IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Testing(); } } );
            
            m_TitleList.Push( null, list.ToArray() );
            // Opens the first entry as the header, which shows its page at once.
            SetHeader( "docs_ob_title" );
        }
        else
        {
            var list = new System.Collections.Generic.List<TileInfo>();
            list.AddRange( new TileInfo[] {
                new MenuItem() { Key = "docs_01", OptionalString = Localization.Get( "docs_01" ), IconName = "TitleListItemBA", Optional2DVector = new Vector2( 54, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Cooldown(); } },
                new MenuItem() { Key = "docs_02", OptionalString = Localization.Get( "docs_02" ), IconName = "TitleListItemB", Optional2DVector = new Vector2( 60, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_02(); } },
            } );
            if( GameSettings2.Current.EnableMultiAccount )
                list.Add( new MenuItem() { Key = "multiaccts_list_title", OptionalString = Localization.Get( "multiaccts_list_title" ), IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 62 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Multiaccounts(); } } );
            
            list.Add( new MenuItem() { Key = "result_list", OptionalString = Localization.Get( "result_list" ), IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Results(); } } );
            if( Player.Current.IsDebugAccount )
                list.Add( new MenuItem() { Key = "TestingListTitle", OptionalString = "TestingListTitle", IconName = "TitleListItemL", Optional2DVector = new Vector2( 64, 64 ), alignText = TileInfo.Alignment.Center, OnSelect = delegate(){ OnList_Testing(); } } );
            
            m_TitleList.Push( null, list.ToArray() );
            // In this variant docs_01 is activated first; it is the first entry of the shorter
            // list.
            SetHeader( "docs_01" );
        }
        OnUpdateTitleLocation();
    }

    public void SetHeader( string key )
    {
        m_TitleList.ActivateByKey( key );
    }

    private void OnUpdateTitleLocation()
    {
        // Places the strip at half the host view's height less a fixed offset, which puts it near
        // the top of the view when the origin is centred.
        m_TitleList.GetRootObject().transform.localPosition = new Vector3( 0, _host.ViewRect.height / 2 - 58, 0 );
    }

    public MainMenuDialog Reopen()
    {
        // The host is read before CloseDialog so the new instance can be hosted in the same place;
        // Open uses Player.Current, not the Player the closed menu was built with.
        IHostingDialog h = _host;

        CloseDialog();

        return( Open( h ) );
    }

    protected override void _DestroyDialog()
    {
        ResourceHelper.DestroyAndClear( ref m_Content );
        ResourceHelper.DestroyAndClear( ref m_TitleList );
        base._DestroyDialog();
    }

    private void ShowDoc( UIControl a )
    {
        // The old page is destroyed before the new one is stored, so at most one page exists;
        // passing null just clears the area.
        ResourceHelper.DestroyAndClear( ref m_Content );
        m_Content = a;
        if( m_Content != null )
        {
            UIWidget uiRect = m_Content.UIObject.GetComponent<UIWidget>();
            if( uiRect != null )
            {
                // All four edges are anchored to the content node with zero offsets: bottom and
                // left at relative 0, right and top at relative 1. The page therefore fills that
                // node exactly.
                uiRect.bottomAnchor.target = m_MainNode.transform;
                uiRect.leftAnchor.target = m_MainNode.transform;
                uiRect.rightAnchor.target = m_MainNode.transform;
                uiRect.topAnchor.target = m_MainNode.transform;
                uiRect.bottomAnchor.Set( 0.0f, 0.0f );
                uiRect.leftAnchor.Set( 0.0f, 0.0f );
                uiRect.rightAnchor.Set( 1.0f, 0.0f );
                uiRect.topAnchor.Set( 1.0f, 0.0f );
            }
            // Depth adjustment and anchor reset also run for pages without a UIWidget.
            _host.Dialog.AdjustPanelDepth( m_Content.UIObject );
            WidgetLayoutHelper.ResetAnchors( m_Content.UIObject );
        }
    }

    private void OnList_Done( NavigationBar item, TileInfo i, bool doubleTapped )
    {
        // Every entry pushed in _InitializeDialog is a MenuItem, so the cast yields the entry and
        // its OnSelect runs.
        var l = i as MenuItem;
        l.OnSelect();
    }
    
    public static MainMenuDialog Open( IHostingDialog host )
    {
        return OpenFor( host, Player.Current );
    }

    public static MainMenuDialog OpenFor( IHostingDialog host, Player info )
    {
		// info is the only extra argument, matching the single Player parameter of
		// _InitializeDialog.
		MainMenuDialog doc = CreateDialog<MainMenuDialog>( host, "UIDocumentation", info );
        host.HostDialog( doc );
        return( doc );
    }

    private void OnList_OB01()
    {
        // Each page handler builds a new control under the content node; ShowDoc destroys the page
        // it replaces.
        ShowDoc( new DialogButtonsPanel( m_MainNode, this ) );
    }

    private void OnList_01()
    {
        ShowDoc( new RegistrationDialog( m_MainNode, this ) );
    }

    private void OnList_Cooldown()
    {
        ShowDoc( new CooldownControl( m_MainNode, this ) );
    }
    
    private void OnList_02()
    {
        ShowDoc( new CooldownButtonControl( m_MainNode, this ) );
    }

    private void OnList_Multiaccounts()
    {
        ShowDoc( new KingdomListPanel( m_MainNode, this ) );
    }

    private void OnList_Results()
    {
        // The results and testing pages are built without a reference back to this menu.
        ShowDoc( new CityListControl( m_MainNode ) );
    }

    private void OnList_Testing()
    {
        ShowDoc( new StatusLabelControl( m_MainNode ) );
    }
}
