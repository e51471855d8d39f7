/*
 * Draws one continent as a grid of 128-unit tiles on a UI widget, with temple and citadel landmark
 * objects, border sprites and zone markers on top. SetContinent stores the continent and calls
 * Rebuild. Rebuild clears every marker and border, fills the base TileMap through UpdateTile or
 * PlaceLandmark, adds a guild overlay during guild war, draws borders and location markers, and
 * ends with RefreshMarkers. At detail level 2, RefreshMarkers keeps one marker per on-screen cell
 * in a dictionary and destroys markers for cells that leave the screen. The hover and click
 * handlers hit-test the same tile rectangles, so they need a TileMap built by Rebuild. When the
 * continent has no grid yet, Rebuild requests it, and the response handler stores the grid and
 * calls Rebuild again.
 */
using System.Collections.Generic;
using Mineria.GUI;
using Mineria.Data;
using UnityEngine;

public sealed partial class ContinentMap : UIControl
{
    /// <summary>
    /// Null until SetContinent runs; the section-count getters and most drawing code read it
    /// through GetContinent without a null check, so they require it to be set.
    /// </summary>
    private Continent continent;
    /// <summary>
    /// Starts at 0, so the constructor's SetDetailLevel(1) is not skipped; level 2 turns on
    /// per-cell markers and marker rescaling.
    /// </summary>
    private int detailLevel;
    /// <summary>
    /// Markers created through AddMarker during Rebuild; ApplyScale updates them and ClearMarkers
    /// destroys them.
    /// </summary>
    private System.Collections.Generic.List<ZoneMarker> markers = new System.Collections.Generic.List<ZoneMarker>();
    /// <summary>
    /// Sprites from AddBorderSegment and DrawFactionBorder, kept only so ClearMarkers can destroy
    /// them.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.GameObject> borderSprites = new System.Collections.Generic.List<UnityEngine.GameObject>();
    private UIWidget mapWidget;
    private UnityEngine.Material tileMaterial;
    /// <summary>
    /// Base tile layer, created by the first Rebuild and reused by later ones, indexed [column,
    /// row].
    /// </summary>
    private TileMap tileMap;
    /// <summary>
    /// Overlay layer, created only for a guild-war continent while the player has guild info,
    /// placed 16 units in front of the base layer in z.
    /// </summary>
    private TileMap guildTileMap;
    /// <summary>
    /// Keyed by ComplexMapCellID, so it holds at most one marker per ID, and only while that cell's
    /// centre is on screen at detail level 2.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, ZoneMarker> cellMarkers = new System.Collections.Generic.Dictionary<string, ZoneMarker>();
    private UnityEngine.GameObject templeObject;
    private UnityEngine.GameObject citadelTopLeftObject;
    private UnityEngine.GameObject citadelBottomRightObject;
    private UnityEngine.GameObject citadelTopRightObject;
    private UnityEngine.GameObject citadelBottomLeftObject;
    /// <summary>
    /// Lowest and highest qualifying attributeFlags found by Rebuild; UpdateTile uses this range to
    /// fade guild-war tiles.
    /// </summary>
    private int minAttribute = 1;
    private int maxAttribute = 1;
    /// <summary>
    /// Persisted in PlayerPrefs; SetContinent reads it back for guild-war continents.
    /// </summary>
    private bool guildWarTilesShown;
    /// <summary>
    /// Bounds that ApplyScale clamps the widget's uniform scale to.
    /// </summary>
    private float maxScale = 4;
    private float minScale = 0.5f;
    /// <summary>
    /// The tile whose Scale EnlargeTileAt multiplied by 1.1; ResetHoveredTile divides it back and
    /// clears this field.
    /// </summary>
    private Tile hoveredTile;

    /// <summary>
    /// Finds the map widget child, creates the temple and four citadel objects under it, and sets
    /// detail level 1. At level 1, RefreshMarkers only empties the cell-marker dictionary, so
    /// nothing here needs a TileMap or a continent yet.
    /// </summary>
    public ContinentMap(UnityEngine.GameObject uiObject, UnityEngine.Material material) : base(StringTable.Get(-474641435), uiObject)
    {
        this.mapWidget = MineriaExtensions.GetChild<UIWidget>(UIObject, StringTable.Get(-474641470));
        this.tileMaterial = material;

        // This temple object is a placeholder. SetContinent replaces it with the continent's own
        // jpa once details exist.
        this.templeObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, 4).RegionTitleKey, this.mapWidget.gameObject);
        // The four citadels share one resource entry; they differ only in the rectangle
        // PlaceLandmark later assigns to each.
        this.citadelTopLeftObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, 3).RegionTitleKey, this.mapWidget.gameObject);
        this.citadelBottomRightObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, 3).RegionTitleKey, this.mapWidget.gameObject);
        this.citadelTopRightObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, 3).RegionTitleKey, this.mapWidget.gameObject);
        this.citadelBottomLeftObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, 3).RegionTitleKey, this.mapWidget.gameObject);
        SetDetailLevel(1);
    }

    public Continent GetContinent()
    {
        return this.continent;
    }

    /// <summary>
    /// Only a non-null continent with Details swaps the temple resource and resets the guild-war
    /// flag; Rebuild runs in every case.
    /// </summary>
    public void SetContinent(Continent value)
    {
        this.continent = value;
        if ((this.continent != null) && (this.continent.Details != null))
        {
            ResourceHelper.DestroyAndClear(ref this.templeObject);
            this.templeObject = ResourceHelper.AddResourceChild(MapObject.FindByIndex(8, this.continent.Details.jpa).RegionTitleKey, this.mapWidget.gameObject);

            if (this.continent.IsUnderGuildWar)
            {
                // Assigns the field directly rather than calling SetGuildWarTilesShown, so nothing
                // is written back to PlayerPrefs and no tiles are touched before Rebuild redraws
                // them.
                this.guildWarTilesShown = UnityEngine.PlayerPrefs.GetInt(StringTable.Get(-474641448), 0) == 1;
            }
            else
            {
                this.guildWarTilesShown = false;
            }
        }

        Rebuild();
    }

    public int GetDetailLevel()
    {
        return this.detailLevel;
    }

    /// <summary>
    /// Returns early for an unchanged level. Otherwise RefreshMarkers(true) creates or destroys
    /// cell markers for the new level; visibility of the markers list is only recomputed by
    /// ApplyScale.
    /// </summary>
    public void SetDetailLevel(int level)
    {
        if (level == this.detailLevel)
        {
            return;
        }
        this.detailLevel = level;
        RefreshMarkers(true);
    }

    private string GetBorderSpriteName()
    {
        string spriteName;
        // The alternative sprite is used only for a guild-war continent whose Details report
        // IsGuildHomelandBorderDown.
        if (((this.continent != null) && (this.continent.IsUnderGuildWar)) && (this.continent.Details.IsGuildHomelandBorderDown))
        {
            spriteName = StringTable.Get(-474641476);
        }
        else
        {
            spriteName = StringTable.Get(-474641517);
        }
        return spriteName;
    }

    public bool AreGuildWarTilesShown()
    {
        return this.guildWarTilesShown;
    }

    /// <summary>
    /// Saves the choice under the key SetContinent reads, then recolours the existing tiles without
    /// a full Rebuild. Requires tileMap to exist.
    /// </summary>
    public void SetGuildWarTilesShown(bool shown)
    {
        if (shown == this.guildWarTilesShown)
        {
            return;
        }
        this.guildWarTilesShown = shown;
        UnityEngine.PlayerPrefs.SetInt(StringTable.Get(-474641448), this.guildWarTilesShown ? 1 : 0);

        // Null tiles stay null. Landmark tiles keep their Offset and Scale because UpdateTile
        // changes only TileID and Color.
        for (int i = GetSectionColumns() - 1; i >= 0; i--)
        {
            for (int j = GetSectionRows() - 1; j >= 0; j--)
            {
                if (this.tileMap.Tiles[i, j] != null)
                {
                    this.tileMap.Tiles[i, j] = UpdateTile(this.tileMap.Tiles[i, j], GetCell(i, j));
                }
            }
        }

        this.tileMap.UpdateTileMap();
    }

    public int GetSectionColumns()
    {
        return (int)GetContinent().ContinentSectionWidth;
    }

    public int GetSectionRows()
    {
        return (int)GetContinent().ContinentSectionHeight;
    }

    public float GetMapWidthPixels()
    {
        // Example: 10 columns and 6 rows give 16 × 64 = 1024, times √2 ≈ 1448.2, times the
        // widget's x scale (1 → 1448.2).
        return (((GetSectionColumns() + GetSectionRows()) * 64) * UnityEngine.Mathf.Sqrt(2)) * this.mapWidget.transform.localScale.x;
    }

    public float GetMapHeightPixels()
    {
        // The height is the width multiplied by the control object's own y scale.
        return GetMapWidthPixels() * UIObject.transform.localScale.y;
    }

    public float GetMaxScale()
    {
        return this.maxScale;
    }

    /// <summary>
    /// Lowering the maximum below the current scale shrinks the map at once; raising it leaves the
    /// current scale unchanged.
    /// </summary>
    public void SetMaxScale(float scale)
    {
        this.maxScale = scale;
        ApplyScale(UnityEngine.Mathf.Min(this.maxScale, GetCurrentScale()));
    }

    public float GetMinScale()
    {
        return this.minScale;
    }

    public void SetMinScale(float scale)
    {
        this.minScale = scale;
        // Raising the minimum above the current scale enlarges the map at once.
        ApplyScale(UnityEngine.Mathf.Max(this.minScale, GetCurrentScale()));
    }

    public float GetCurrentScale()
    {
        return this.mapWidget.transform.localScale.x;
    }

    /// <summary>
    /// Clamps the requested scale, for example to 4 when 6 is asked with bounds 0.5 to 4. It then
    /// repositions each listed marker and shows it only when its zone index is at or below the
    /// detail level. Finally RefreshMarkers re-checks which cells are on screen at the new scale.
    /// </summary>
    public void ApplyScale(float scale)
    {
        this.mapWidget.transform.localScale = UnityEngine.Vector3.one * UnityEngine.Mathf.Clamp(scale, this.minScale, this.maxScale);
        if (this.markers != null)
        {
            for (int i = (this.markers.Count - 1); i >= 0; i--)
            {
                this.markers[i].UpdatePosition();
                this.markers[i].UIObject.SetActive(this.markers[i].GetZoneIndex() <= GetDetailLevel());
                if ((GetDetailLevel() == 2) && (this.markers[i].GetZoneIndex() == 2))
                {
                    // Worked example: current scale 2 and maximum 4 give 2 / 4 × 1.5 = 0.75.
                    this.markers[i].SetScale((GetCurrentScale() / GetMaxScale()) * 1.5f);
                }
            }
        }
        RefreshMarkers(true);
    }

    /// <summary>
    /// False when there is no continent or no Details.
    /// </summary>
    private bool IsTempleHidden()
    {
        var hidden = false;

        if ((this.continent != null) && (this.continent.Details != null))
        {
            hidden = this.continent.Details.HideTempleOnMiniMap;
        }
        return hidden;
    }

    /// <summary>
    /// Only deactivates markers; ApplyScale, or RefreshMarkers with forceUpdate, turns them back on
    /// according to the detail level.
    /// </summary>
    public void HideAllMarkers()
    {
        for (int i = (this.markers.Count - 1); i >= 0; i--)
        {
            this.markers[i].UIObject.SetActive(false);
        }

        foreach (var marker in this.cellMarkers.Values)
        {
            marker.UIObject.SetActive(false);
        }
    }

    /// <summary>
    /// Enlarges only the first non-null tile inside the section area whose rectangle contains
    /// position, then redraws. position is compared in the same map-local units as the tile
    /// rectangles. ResetHoveredTile undoes the factor.
    /// </summary>
    public void EnlargeTileAt(UnityEngine.Vector2 position)
    {
        for (int i = 0; i < GetSectionColumns(); i++)
        {
            for (int j = 0; j < GetSectionRows(); j++)
            {
                if (IsInSectionArea(i, j))
                {
                    if (this.tileMap.Tiles[i, j] != null)
                    {
                        // Rectangles are centred on the grid by integer half-width. Example: Width
                        // 10 and i = 7 give (7 − 5) × 128 = 256, plus the tile's Offset.x.
                        var rect = new UnityEngine.Rect((((i - (this.tileMap.Width / 2)) * 128) + this.tileMap.Tiles[i, j].Offset.x)
                            , (((j - (this.tileMap.Height / 2)) * 128) + this.tileMap.Tiles[i, j].Offset.y)
                            , 128
                            , 128);

                        // Grows the hit box for enlarged landmark tiles. Example: Scale 1.55 moves
                        // x by 128 × (1 − 1.55) = −70.4 and multiplies the width by 1 + 0.55 × 2 =
                        // 2.1, giving 268.8.
                        if (this.tileMap.Tiles[i, j].Scale != 1f)
                        {
                            rect.x += rect.width * (1f - this.tileMap.Tiles[i, j].Scale);
                            rect.y += rect.height * (1f - this.tileMap.Tiles[i, j].Scale);
                            rect.width *= (1f + ((this.tileMap.Tiles[i, j].Scale - 1f) * 2f));
                            rect.height *= (1f + ((this.tileMap.Tiles[i, j].Scale - 1f) * 2f));
                        }

                        if (rect.Contains(position))
                        {
                            this.hoveredTile = this.tileMap.Tiles[i, j];
                            this.hoveredTile.Scale *= 1.1f;
                            this.tileMap.UpdateTileMap();
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same hit test as EnlargeTileAt. The first matching tile either shows an arena
    /// notice and stops, or makes the main scene focus on that cell's area; later tiles are not
    /// checked.
    /// </summary>
    public void HandleTileClick(UnityEngine.Vector2 position)
    {
        for (int i = 0; i < GetSectionColumns(); i++)
        {
            for (int j = 0; j < GetSectionRows(); j++)
            {
                if (IsInSectionArea(i, j))
                {
                    if (this.tileMap.Tiles[i, j] != null)
                    {
                        var rect = new UnityEngine.Rect((((i - (this.tileMap.Width / 2)) * 128) + this.tileMap.Tiles[i, j].Offset.x)
                            , (((j - (this.tileMap.Height / 2)) * 128) + this.tileMap.Tiles[i, j].Offset.y)
                            , 128
                            , 128);

                        if (this.tileMap.Tiles[i, j].Scale != 1f)
                        {
                            rect.x += rect.width * (1f - this.tileMap.Tiles[i, j].Scale);
                            rect.y += rect.height * (1f - this.tileMap.Tiles[i, j].Scale);
                            rect.width *= (1f + ((this.tileMap.Tiles[i, j].Scale - 1f) * 2f));
                            rect.height *= (1f + ((this.tileMap.Tiles[i, j].Scale - 1f) * 2f));
                        }

                        if (rect.Contains(position))
                        {
                            // Check if the cell is an arena, and if it's enabled at all.
                            var cell = GetCell(i, j);
                            if (cell.IsArena)
                            {
                                // A disabled arena always blocks. A closed arena blocks silently
                                // when the player's level is within its range. Example: level 30
                                // with a range of 10 to 25 shows the over-level notice.
                                if (!cell.IsArenaEnabled)
                                {
                                    MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474641283)));
                                    return;
                                }
                                else if (!cell.IsArenaOpen)
                                {
                                    if (Player.Current.Level > cell.arenaMaxLevel)
                                    {
                                        MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474641319)));
                                    }
                                    else if (Player.Current.Level < cell.arenaMinLevel)
                                    {
                                        MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474641351)));
                                    }
                                    return;
                                }
                            }

                            // GetAreaAt gives the cell in section units; Scale converts it to
                            // continent coordinates, and the focus uses its centre.
                            var area = GetContinent().GetAreaAt(i, j).Scale(GetContinent().SectionWidth, GetContinent().SectionHeight);
                            if (area != null)
                            {
                                SH.Scene.MainScene.FocusTileAt(this.continent, new UnityEngine.Vector2(area.Center.X, area.Center.Y));
                            }
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores the hovered tile's scale, up to float rounding, and does nothing when no tile is
    /// hovered.
    /// </summary>
    public void ResetHoveredTile()
    {
        if (this.hoveredTile != null)
        {
            this.hoveredTile.Scale /= 1.1f;
            this.tileMap.UpdateTileMap();
            this.hoveredTile = null;
        }
    }

    /// <summary>
    /// Works only at detail level 2 while a UI camera is active; any other state destroys every
    /// cell marker. forceUpdate re-applies position, visibility and scale to existing markers,
    /// while newly created markers always get them.
    /// </summary>
    public void RefreshMarkers(bool forceUpdate)
    {
        if ((GetDetailLevel() == 2) && (UICamera.currentCamera != null))
        {
            int screenWidth = UnityEngine.Screen.width;
            int screenHeight = UnityEngine.Screen.height;

            Rectangle topLeftRect = GetContinent().GetCitadelTopLeftRect();
            Rectangle bottomRightRect = GetContinent().GetCitadelBottomRightRect();
            Rectangle topRightRect = GetContinent().GetCitadelTopRightRect();
            Rectangle bottomLeftRect = GetContinent().GetCitadelBottomLeftRect();
            Rectangle templeRect = GetContinent().GetTempleRect();

            for (int i = 0; i < GetSectionColumns(); i++)
            {
                for (int j = 0; j < GetSectionRows(); j++)
                {
                    // Tile centre in widget units. Example: Width 10 and i = 0 give (0 − 5) × 128
                    // + 64 = −576, before the tile's Offset is added.
                    var vector = new UnityEngine.Vector3(((i - (this.tileMap.Width / 2)) * 128) + 64, ((j - (this.tileMap.Height / 2)) * 128) + 64, 0);
                    if (this.tileMap.Tiles[i, j] != null)
                    {
                        vector += new UnityEngine.Vector3(this.tileMap.Tiles[i, j].Offset.x, this.tileMap.Tiles[i, j].Offset.y);
                    }

                    vector = this.mapWidget.transform.TransformPoint(vector);
                    vector = UICamera.currentCamera.WorldToScreenPoint(vector);

                    var cell = GetCell(i, j);
                    if (cell != null)
                    {
                        // The screen test is half-open: x must lie in [0, width) and y in [0,
                        // height).
                        if ((0f <= vector.x) && (vector.x < screenWidth) && (0f <= vector.y) && (vector.y < screenHeight))
                        {
                            var created = false;
                            ZoneMarker marker = null;

                            if (this.cellMarkers.ContainsKey(cell.ComplexMapCellID))
                            {
                                marker = this.cellMarkers[cell.ComplexMapCellID];
                            }
                            else
                            {
                                // Cells inside a landmark rectangle take zone info from that
                                // rectangle's X,Y cell, so every cell of one temple or citadel
                                // shows the same zone.
                                marker = CreateMarker(StringTable.Get(-474641384), (UnityEngine.Vector2)GetContinent().GetAreaAt(i, j).Scale((int)GetContinent().SectionWidth, (int)GetContinent().SectionHeight).Center, 1f);
                                if (topLeftRect.Contains(i, j))
                                {
                                    marker.ApplyZoneInfo(GetCell((int)topLeftRect.X, (int)topLeftRect.Y));
                                }
                                else if (bottomRightRect.Contains(i, j))
                                {
                                    marker.ApplyZoneInfo(GetCell((int)bottomRightRect.X, (int)bottomRightRect.Y));
                                }
                                else if (bottomLeftRect.Contains(i, j))
                                {
                                    marker.ApplyZoneInfo(GetCell((int)bottomLeftRect.X, (int)bottomLeftRect.Y));
                                }
                                else if (topRightRect.Contains(i, j))
                                {
                                    marker.ApplyZoneInfo(GetCell((int)topRightRect.X, (int)topRightRect.Y));
                                }
                                else if (templeRect.Contains(i, j))
                                {
                                    marker.ApplyZoneInfo(GetCell((int)templeRect.X, (int)templeRect.Y));
                                }
                                else
                                {
                                    marker.ApplyZoneInfo(cell);
                                }

                                // Because ContainsKey is checked first, a later cell with an
                                // already-stored ID reuses that marker instead of adding a second
                                // one.
                                this.cellMarkers.Add(cell.ComplexMapCellID, marker);
                                created = true;
                            }

                            if (marker != null)
                            {
                                if (forceUpdate || created)
                                {
                                    marker.UpdatePosition();
                                    marker.UIObject.SetActive(marker.GetZoneIndex() <= GetDetailLevel());
                                    // Same scale rule as ApplyScale, applied to every cell marker
                                    // regardless of its zone index.
                                    marker.SetScale((GetCurrentScale() / GetMaxScale()) * 1.5f);
                                }
                            }
                        }
                        else if (this.cellMarkers.ContainsKey(cell.ComplexMapCellID))
                        {
                            var offscreenMarker = this.cellMarkers[cell.ComplexMapCellID];
                            // Removed from the dictionary before being destroyed, so the
                            // dictionary holds only live markers.
                            this.cellMarkers.Remove(cell.ComplexMapCellID);
                            ResourceHelper.DestroyObject(offscreenMarker);
                        }
                    }
                }
            }
        }
        else
        {
            foreach (var marker in this.cellMarkers.Values)
            {
                ResourceHelper.DestroyObject(marker);
            }
            this.cellMarkers.Clear();
        }
    }

    /// <summary>
    /// Destroys markers, border sprites and both tile maps before the base class disposal runs.
    /// </summary>
    protected override void _DisposeInternal()
    {
        ClearMarkers();

        ResourceHelper.DestroyAndClear(ref this.tileMap);
        ResourceHelper.DestroyAndClear(ref this.guildTileMap);

        base._DisposeInternal();
    }

    /// <summary>
    /// Returns the grid cell when both indices fall within the grid arrays. Otherwise, or when that
    /// slot is null, it builds a cell with CreateMapCell for this continent or the world's default
    /// one; that cell is not stored in the grid.
    /// </summary>
    private MapCellInfo GetCell(int x, int y)
    {
        MapCellInfo result = null;
        if (continent != null && continent.MapGrid != null && x < continent.MapGrid.sections.Length && y < continent.MapGrid.sections[x].Length)
        {
            result = continent.MapGrid.sections[x][y];
        }
        if (result == null)
        {
            string continentId;
            // if we don't have an assigned continent yet, fall back to the default continent
            if (continent != null)
            {
                continentId = continent.Id;
            }
            else
            {
                continentId = WorldMap.Current.Default.Id;
            }
            result = MapCellInfo.CreateMapCell(continentId, x, y);
        }
        return result;
    }

    /// <summary>
    /// True when there is no continent or no SectionArea; false only when a SectionArea exists and
    /// excludes the cell.
    /// </summary>
    private bool IsInSectionArea(int x, int y)
    {
        bool result = true;
        if (GetContinent() != null && GetContinent().SectionArea != null && !GetContinent().SectionArea.Contains((long)x, (long)y))
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Reuses the given tile so Offset and Scale survive, and resets Color to white first so an
    /// older faction colour does not carry over. Precedence runs: outside the section area, then
    /// rival-kingdom ownership, then guild war, then owner faction.
    /// </summary>
    private Tile UpdateTile(Tile tile, MapCellInfo cell)
    {
        if (tile == null)
        {
            tile = new Tile();
        }
        tile.Color = UnityEngine.Color.white;
        if (IsInSectionArea(cell.sectionX, cell.sectionY))
        {
            if (cell.SectionOwnedByRivalKingdom)
            {
                tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 13 : 12);
            }
            else if (GetContinent().IsUnderGuildWar)
            {
                if (AreGuildWarTilesShown())
                {
                    if (cell.ownershipFlags >= 0 && cell.attributeFlags > 0)
                    {
                        tile.TileID = 14;
                        tile.Color = Player.GetFactionColor(cell.ownershipFlags);
                        // Fades high-attribute cells. Example: range 2 to 10 and attribute 4 give
                        // (10 − 4) / 8 = 0.75, and Lerp returns 0.8, so alpha is multiplied by
                        // 0.8. When the minimum is not below the maximum, the fade is skipped and
                        // no division by zero occurs.
                        if (minAttribute < maxAttribute)
                            tile.Color = new UnityEngine.Color(tile.Color.r, tile.Color.g, tile.Color.b, tile.Color.a * UnityEngine.Mathf.Lerp(0.2f, 1.0f, (maxAttribute - cell.attributeFlags) / (float)(maxAttribute - minAttribute)));
                    }
                    else
                    {
                        tile.TileID = 2;
                    }
                }
                else if (cell.sectionGuild != null)
                {
                    tile.TileID = 14;
                    tile.Color = cell.SectionColor;
                }
                else
                {
                    tile.TileID = 2;
                }
            }
            else
            {
                // Each faction has a base tile and a variant for cells owned by the player's
                // guild; any other ownerFaction value keeps the tile's previous TileID.
                switch (cell.ownerFaction)
                {
                    case 0:
                        tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 7 : 1);
                        break;
                    case 3:
                        tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 8 : 4);
                        break;
                    case 1:
                        tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 9 : 5);
                        break;
                    case 2:
                        tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 6 : 0);
                        break;
                    case -1:
                        tile.TileID = (byte)(cell.IsOwnedByGuild(Player.Current.GuildInfo) ? 10 : 2);
                        break;
                }
            }
        }
        else
        {
            tile.TileID = 11;
        }
        return tile;
    }

    private ZoneMarker AddMarker(string iconName, UnityEngine.Vector2 position)
    {
        // Scale shrinks as the continent widens. Example: a section width of 24 gives 12 / 24 =
        // 0.5.
        return AddMarker(iconName, position, 12f / continent.ContinentSectionWidth);
    }

    /// <summary>
    /// Registers the marker nowhere, so the caller must store it in markers or cellMarkers for
    /// ClearMarkers to destroy it.
    /// </summary>
    private ZoneMarker CreateMarker(string iconName, UnityEngine.Vector2 position, float scale)
    {
        var result = new ZoneMarker(
          iconName,
          MineriaExtensions.GetChild(this.UIObject, StringTable.Get(-474641160)),
          this.mapWidget,
          new UnityEngine.Vector2(GetSectionColumns() * 128, GetSectionRows() * 128),
          GetContinent());

        result.SetMapPosition(position);
        // Dividing y by the parent's y scale cancels its vertical squash. Example: a parent y
        // scale of 0.5 with scale s gives (s, 2s, s).
        result.UIObject.transform.localScale = new UnityEngine.Vector3(1f, 1 / this.UIObject.transform.localScale.y, 1f) * scale;
        return result;
    }

    private ZoneMarker AddMarker(string iconName, UnityEngine.Vector2 position, float scale)
    {
        // Added to the list so ApplyScale updates it and ClearMarkers destroys it.
        var result = CreateMarker(iconName, position, scale);
        this.markers.Add(result);
        return result;
    }

    /// <summary>
    /// Draws a whole landmark rectangle as its top-left (X, Y) cell's single tile, shifted and
    /// enlarged to cover the rectangle. Example: width 3 gives an offset of (128, 128) and a scale
    /// of 1 + 1 + 0.05 = 2.05; width 1 gives offset 0 and scale 1.
    /// </summary>
    private void PlaceLandmark(Rectangle area, UnityEngine.GameObject landmark)
    {
        var x = (int)area.X;
        var y = (int)area.Y;

        var cell = GetCell(x, y);

        this.tileMap.Tiles[x, y] = UpdateTile(this.tileMap.Tiles[x, y], cell);
        this.tileMap.Tiles[x, y].Offset = new UnityEngine.Vector2(64, 64) * (area.Width - 1);
        this.tileMap.Tiles[x, y].Scale = 1.0f + ((area.Width - 1) / 2f) + ((area.Width > 1) ? 0.05f : 0);

        landmark.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, -45f);
        // Places the object at the rectangle centre relative to the grid centre, using integer
        // halves of the section counts, and rotates it −45° about z.
        landmark.transform.localPosition = new UnityEngine.Vector3((area.CenterF.X - (GetSectionColumns() / 2)) * 128, (area.CenterF.Y - (GetSectionRows() / 2)) * 128, 0);
        landmark.transform.localScale = new UnityEngine.Vector3(1.1f, 1.1f, 1.1f) * (float)area.Width;

        // The object is shown only when its origin cell lies in the section area.
        landmark.SetActive(IsInSectionArea(x, y));

        var scaledArea = new Rectangle(area);
        scaledArea.Scale((int)GetContinent().SectionWidth, (int)GetContinent().SectionHeight);

        // Markers go at the rectangle centre after it is scaled from section units to continent
        // coordinates.
        AddCellMarkers((UnityEngine.Vector2)scaledArea.Center, x, y, cell);
    }

    private string GetWarFrontIcon(int faction)
    {
        var result = StringTable.Get(-474641164);
        return result;
    }

    /// <summary>
    /// Adds nothing for cells outside the section area. In both branches, a closed arena also gets
    /// a zone-2 marker, which is visible only at detail level 2.
    /// </summary>
    private void AddCellMarkers(UnityEngine.Vector2 position, int x, int y, MapCellInfo cell)
    {
        if (IsInSectionArea(x, y))
        {
            if (this.continent.IsUnderGuildWar)
            {
                ZoneMarker marker = null;
                // During guild war, a conquer-target icon is shown unless the player's guild both
                // contests and owns the cell; the generic contested icon appears only when no such
                // icon was added.
                if ((Player.Current.CurrentGuild != null) && (Player.Current.CurrentGuild.HasConquerTarget(cell.ComplexMapCellID) == 1))
                {
                    if (!(cell.IsContestingGuild(Player.Current.GuildInfo) && cell.IsOwnedByGuild(Player.Current.GuildInfo)))
                    {
                        marker = AddMarker(StringTable.Get(-474641195), position);
                        marker.SetZoneIndex(1);
                    }
                }

                if ((cell.IsContested) && (marker == null))
                {
                    AddMarker(GetWarFrontIcon(cell.contestingFaction), position).SetZoneIndex(1);
                }
            }
            else if (cell.IsContested)
            {
                string key;
                // Outside guild war, contested cells whose temple belongs to a rival kingdom get
                // their own icon instead of the war-front icon.
                if (cell.TempleOwnedByRivalKingdom)
                {
                    key = StringTable.Get(-474641270);
                }
                else
                {
                    key = GetWarFrontIcon(cell.contestingFaction);
                }
                AddMarker(key, position).SetZoneIndex(1);
            }
            if (cell.IsArena && !cell.IsArenaOpen)
            {
                AddMarker(StringTable.Get(-474641043), position).SetZoneIndex(2);
            }
        }
    }

    private void Rebuild()
    {
        // Everything from the previous continent is destroyed first, so markers and borders never
        // accumulate across rebuilds.
        ClearMarkers();

        // Sized from the full grid here; later resized to SectionArea when one exists.
        this.mapWidget.width = (int)(GetSectionColumns() * 128);
        this.mapWidget.height = (int)(GetSectionRows() * 128);

        // Seeds the minimum with the cell count and the maximum with 0. Example: a 10 × 6 grid
        // seeds 60. If no cell qualifies, the minimum stays above the maximum and UpdateTile skips
        // the fade.
        minAttribute = GetSectionColumns() * GetSectionRows();
        maxAttribute = 0;
        if ((continent != null) && (continent.MapGrid != null))
        {
            for (int k = 0; k < continent.MapGrid.sections.Length; k++)
            {
                for (int l = 0; l < continent.MapGrid.sections[k].Length; l++)
                {
                    var cell = continent.MapGrid.sections[k][l];
                    if (cell != null)
                    {
                        if (cell.ownershipFlags >= 0 && cell.attributeFlags > 0)
                        {
                            minAttribute = System.Math.Min(minAttribute, cell.attributeFlags);
                            maxAttribute = System.Math.Max(maxAttribute, cell.attributeFlags);
                        }
                    }
                }
            }
        }

        // Create the map base.
        if (this.tileMap == null)
        {
            // Created once and rotated −90° about x; later rebuilds reuse it.
            this.tileMap = new TileMap((mapWidget.transform), tileMaterial, 4, 4, GetSectionColumns(), GetSectionRows(), 128, 128);
            this.tileMap.TileObject.SetLayerRecursively(this.mapWidget.gameObject.layer);
            this.tileMap.TileObject.transform.localPosition = UnityEngine.Vector3.zero;
            this.tileMap.TileObject.transform.localScale = UnityEngine.Vector3.one;
            this.tileMap.TileObject.transform.localRotation = UnityEngine.Quaternion.Euler(-90f, 0f, 0f);
        }

        // Draw the continent territory.
        var templePlaced = false;
        var topLeftPlaced = false;
        var bottomRightPlaced = false;
        var topRightPlaced = false;
        var bottomLeftPlaced = false;
        var topLeftRect = GetContinent().GetCitadelTopLeftRect();
        var bottomRightRect = GetContinent().GetCitadelBottomRightRect();
        var topRightRect = GetContinent().GetCitadelTopRightRect();
        var bottomLeftRect = GetContinent().GetCitadelBottomLeftRect();
        var templeRect = GetContinent().GetTempleRect();

        // All landmarks start hidden; PlaceLandmark shows only those whose rectangle the loop
        // reaches and whose origin cell lies in the section area.
        this.templeObject.SetActive(false);
        this.citadelTopLeftObject.SetActive(false);
        this.citadelBottomRightObject.SetActive(false);
        this.citadelTopRightObject.SetActive(false);
        this.citadelBottomLeftObject.SetActive(false);

        // The temple rectangle is tested first, so a cell inside several rectangles counts for the
        // temple. Each landmark is placed once, at the first of its cells reached. Its remaining
        // cells get neither a tile update nor cell markers.
        for (int i = 0; i < GetSectionColumns(); i++)
        {
            for (int j = 0; j < GetSectionRows(); j++)
            {
                if (templeRect.Contains(i, j))
                {
                    if (!templePlaced)
                    {
                        PlaceLandmark(templeRect, this.templeObject);
                        templePlaced = true;
                        // Hides the temple after placement, so its tile and markers stay even when
                        // the object is hidden.
                        if (IsTempleHidden())
                        {
                            this.templeObject.SetActive(false);
                        }
                    }
                }
                else if (topLeftRect.Contains(i, j))
                {
                    if (!topLeftPlaced)
                    {
                        PlaceLandmark(topLeftRect, this.citadelTopLeftObject);
                        topLeftPlaced = true;
                    }
                }
                else if (bottomRightRect.Contains(i, j))
                {
                    if (!bottomRightPlaced)
                    {
                        PlaceLandmark(bottomRightRect, this.citadelBottomRightObject);
                        bottomRightPlaced = true;
                    }
                }
                else if (topRightRect.Contains(i, j))
                {
                    if (!topRightPlaced)
                    {
                        PlaceLandmark(topRightRect, this.citadelTopRightObject);
                        topRightPlaced = true;
                    }
                }
                else if (bottomLeftRect.Contains(i, j))
                {
                    if (!bottomLeftPlaced)
                    {
                        PlaceLandmark(bottomLeftRect, this.citadelBottomLeftObject);
                        bottomLeftPlaced = true;
                    }
                }
                else
                {
                    var cell = GetCell(i, j);
                    this.tileMap.Tiles[i, j] = UpdateTile(this.tileMap.Tiles[i, j], cell);

                    var area = GetContinent().GetAreaAt(i, j).Scale((int)GetContinent().SectionWidth, (int)GetContinent().SectionHeight);
                    AddCellMarkers((UnityEngine.Vector2)area.Center, i, j, cell);
                }
            }
        }
        this.tileMap.UpdateTileMap();

        // The guild overlay copies each base tile the player's guild owns, then switches it to
        // tile 15 in white.
        if ((GetContinent() != null) && (GetContinent().IsUnderGuildWar) && (Player.Current.GuildInfo != null))
        {
            if (this.guildTileMap == null)
            {
                this.guildTileMap = new TileMap(this.mapWidget.transform, this.tileMaterial, 4, 4, GetSectionColumns(), GetSectionRows(), 128, 128);
                this.guildTileMap.TileObject.SetLayerRecursively(this.mapWidget.gameObject.layer);
                this.guildTileMap.TileObject.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -16f);
                this.guildTileMap.TileObject.transform.localScale = UnityEngine.Vector3.one;
                this.guildTileMap.TileObject.transform.localRotation = UnityEngine.Quaternion.Euler(-90f, 0f, 0f);
            }

            for (int k = 0; k < GetSectionColumns(); k++)
            {
                for (int l = 0; l < GetSectionRows(); l++)
                {
                    if (this.tileMap.Tiles[k, l] != null)
                    {
                        if (GetCell(k, l).IsOwnedByGuild(Player.Current.GuildInfo))
                        {
                            if (this.guildTileMap.Tiles[k, l] == null)
                            {
                                this.guildTileMap.Tiles[k, l] = new Tile();
                            }
                            this.guildTileMap.Tiles[k, l].Assign(this.tileMap.Tiles[k, l]);
                            this.guildTileMap.Tiles[k, l].TileID = (byte)15;
                            this.guildTileMap.Tiles[k, l].Color = UnityEngine.Color.white;
                        }
                    }
                }
            }

            this.guildTileMap.UpdateTileMap();
        }

        if ((continent != null) && (continent.MapGrid != null))
        {
            var white = UnityEngine.Color.white;
            var orange = GameViewHelper.GetOrangeColor();
            // 200 / 256 ≈ 0.78 alpha for both border colours.
            white.a = 200 / 256f;
            orange.a = 200 / 256f;

            if (continent.IsUnderGuildWar)
            {
                DrawGuildBorders(white, orange);
            } else if (continent.MapGrid.FactionBorders != null)
            {
                for (int m = 0; m < continent.MapGrid.FactionBorders.Length; m++)
                {
                    var rect = continent.MapGrid.FactionBorders[m];
                    // Faction border m is white when the player's faction matches the faction of
                    // corner m, and orange otherwise.
                    var lineColor = (Player.Current.Faction == continent.MapGrid.GetCornerFaction(m)) ? white : orange;
                    DrawFactionBorder(rect, lineColor);
                }
            }
        }

        // Create the location markers.
        if (continent != null)
        {
            // Without a grid, this pass has drawn fallback cells from GetCell; the request's
            // handler stores the grid and rebuilds.
            if (continent.MapGrid == null)
            {
                RequestContinentData(continent.Id);
            }

            // Create the user's "Home" marker if their home is on this continent.
            if (continent.Id == Player.Current.MainCity.Continent.Id)
            {
                // The home marker uses the main city's position as given.
                AddMarker(StringTable.Get(-474641075), new UnityEngine.Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY));
            }

            // Create the map-center "Gate" marker at any gate locations.
            if ((continent.Details != null) && (continent.Details.jpm != null))
            {
                // The gate marker is placed at Details.jpm when it is present.
                AddMarker(StringTable.Get(-474641105), new UnityEngine.Vector2(continent.Details.jpm.X, continent.Details.jpm.Y));
            }

            // Set the background stretch size.
            if (continent.SectionArea != null)
            {
                // Overrides the full-grid size set at the start of Rebuild.
                this.mapWidget.width = (int)(continent.SectionArea.Width * 128);
                this.mapWidget.height = (int)(continent.SectionArea.Height * 128);
            }

            // Create a marker at the current map position if it lies on this continent.
            {
                var currentMapPoint = SH.Scene.MainScene.GetMapPosition();
                var currentContinent = WorldMap.Current.GetContinentAt((int)currentMapPoint.x, (int)currentMapPoint.y);
                // The current view point gets a marker only when it lies on this continent,
                // converted to local coordinates.
                if ((currentContinent != null) && (currentContinent.Id == continent.Id))
                {
                    AddMarker(StringTable.Get(-474641137), currentContinent.ToLocalPosition(SH.Scene.MainScene.GetMapPosition()));
                }
            }

            // Create markers for any incoming troops.
            for (int j = 0; j < Player.Current.Report.IncomingArmies.Count; j++)
            {
                // Only armies whose current map point is on this continent get a marker.
                var mapPoint = Player.Current.Report.IncomingArmies[j].CurrentMapPoint;
                if (continent.Id == mapPoint.mapService.Id)
                {
                    // Create a marker showing their current location.
                    AddMarker(StringTable.Get(-474640919), (UnityEngine.Vector2)(Mineria.Data.PointF)mapPoint);
                }
            }
        }

        // Applies visibility and scale to cell markers at once instead of waiting for the next
        // scale change.
        RefreshMarkers(true);
    }

    /// <summary>
    /// Passes the continent id through the context's factionName field and the request's PlayerName
    /// property; HandleResponse uses it to find the continent again.
    /// </summary>
    private void RequestContinentData(string continentId)
    {
        var context = new MapRequestContext();
        context.factionName = continentId;
        context.owner = this;

        //! Load the continent data again
        new AllianceRequest().WithRequest(new LordInfoRequest
        {
            PlayerName = context.factionName
        }).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(context.HandleResponse));
    }

    /// <summary>
    /// Draws one segment on every edge where a claimed cell meets an unclaimed or out-of-grid
    /// neighbour. IsGuildHomelandAt is therefore called with indices from -1 up to the grid length.
    /// </summary>
    private void DrawGuildBorders(UnityEngine.Color ownColor, UnityEngine.Color otherColor)
    {
        for (int i = 0; i < this.continent.MapGrid.sections.Length; i++)
        {
            for (int j = 0; j < this.continent.MapGrid.sections[i].Length; j++)
            {
                if (this.continent.MapGrid.IsGuildHomelandAt(i, j))
                {
                    // Segments of cells the player's guild contests use ownColor; all others use
                    // otherColor.
                    UnityEngine.Color result = (this.continent.MapGrid.sections[i][j].IsContestingGuild(Player.Current.GuildInfo) ? ownColor : otherColor);

                    if (!this.continent.MapGrid.IsGuildHomelandAt(i - 1, j))
                    {
                        // Example: cell (2, 3) with no claimed cell to its left gets a vertical
                        // segment centred at (2, 3.5).
                        AddBorderSegment((i), (j + 0.5f), result, true);
                    }
                    if (!this.continent.MapGrid.IsGuildHomelandAt(i + 1, j))
                    {
                        AddBorderSegment((i + 1), (j + 0.5f), result, true);
                    }
                    if (!this.continent.MapGrid.IsGuildHomelandAt(i, j - 1))
                    {
                        AddBorderSegment((i + 0.5f), (j), result, false);
                    }
                    if (!this.continent.MapGrid.IsGuildHomelandAt(i, j + 1))
                    {
                        AddBorderSegment((i + 0.5f), (j + 1), result, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one 128-unit sprite, horizontal by default and turned 90° when vertical, centred at
    /// section coordinates relative to the grid centre. Example: 10 columns and x = 2 give (2 − 5)
    /// × 128 = −384.
    /// </summary>
    private void AddBorderSegment(float x, float y, UnityEngine.Color color, bool vertical)
    {
        var uisprite = ResourceHelper.AddResourceChild(GetBorderSpriteName(), this.mapWidget.gameObject).GetComponent<UISprite>();
        uisprite.color = color;
        uisprite.width = 128;
        uisprite.transform.localPosition = new UnityEngine.Vector3(((x - (this.GetSectionColumns() / 2)) * 128), ((y - (this.GetSectionRows() / 2)) * 128), 0f);
        if (vertical)
        {
            uisprite.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, 90f);
        }
        this.borderSprites.Add(uisprite.gameObject);
    }

    /// <summary>
    /// Skips empty rectangles. Otherwise it converts the rectangle to section units and draws two
    /// sprites: a horizontal one on the bottom edge, or the top edge when the bottom is 0, and a
    /// vertical one on the left edge, or the right edge when the left is 0.
    /// </summary>
    private void DrawFactionBorder(Rectangle border, UnityEngine.Color color)
    {
        if (border.Width > 0 && border.Height > 0)
        {
            var uisprite = ResourceHelper.AddResourceChild(GetBorderSpriteName(), this.mapWidget.gameObject).GetComponent<UISprite>();
            uisprite.color = color;
            var left = border.xMin / this.GetContinent().SectionWidth;
            var bottom = border.yMin / this.GetContinent().SectionHeight;
            var right = border.xMax / this.GetContinent().SectionWidth;
            var top = border.yMax / this.GetContinent().SectionHeight;
            var lineY = bottom;
            if (lineY == 0)
            {
                lineY = top;
            }

            // Example: xMax 300, yMax 200 and both minima 0, with 100-unit sections on a 10 × 6
            // grid, give left 0, right 3, lineY 2, width 384 and position (−448, −128).
            uisprite.width = (int)((right - left) * 128);
            uisprite.transform.localPosition = new UnityEngine.Vector3((((right + left) - this.GetSectionColumns()) * 128 / 2), (((lineY - (this.GetSectionRows() / 2))) * 128), 0f);

            this.borderSprites.Add(uisprite.gameObject);

            if (left == 0)
            {
                left = right;
            }

            uisprite = ResourceHelper.AddResourceChild(GetBorderSpriteName(), this.mapWidget.gameObject).GetComponent<UISprite>();
            uisprite.color = color;
            uisprite.width = (int)((top - bottom) * 128);
            // Continuing the example, left becomes 3, so the vertical sprite is 256 long at (−256,
            // −256).
            uisprite.transform.localPosition = new UnityEngine.Vector3((((left - (GetSectionColumns() / 2))) * 128), (((top + bottom) - this.GetSectionRows()) * 128 / 2), 0f);
            uisprite.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, 90f);

            this.borderSprites.Add(uisprite.gameObject);
        }
    }

    /// <summary>
    /// Destroys markers, cell markers and border sprites, and empties each collection; landmark
    /// objects and tile maps stay.
    /// </summary>
    private void ClearMarkers()
    {
        if (this.markers != null)
        {
            for (int i = (this.markers.Count - 1); i >= 0; i--)
            {
                ResourceHelper.DestroyObject(this.markers[i]);
            }
            this.markers.Clear();
        }
        if (this.cellMarkers != null)
        {
            foreach (var marker in this.cellMarkers.Values)
            {
                ResourceHelper.DestroyObject(marker);
            }
            this.cellMarkers.Clear();
        }
        if (this.borderSprites != null)
        {
            for (int j = (this.borderSprites.Count - 1); j >= 0; j--)
            {
                ResourceHelper.DestroyObject(this.borderSprites[j]);
            }
            this.borderSprites.Clear();
        }
    }

    private sealed partial class MapRequestContext
    {
        /// <summary>
        /// The continent id that HandleResponse looks up.
        /// </summary>
        internal string factionName;
        /// <summary>
        /// The map to redraw once the grid arrives.
        /// </summary>
        internal ContinentMap owner;

        /// <summary>
        /// Stores the loaded grid on its continent and redraws the map.
        /// </summary>
        internal void HandleResponse(MapCellResponse2 response, ManagedSocket socket)
        {
            // Failed responses are ignored. A grid that is already present is not overwritten, but
            // the map is rebuilt anyway.
            if (Mineria.Network.BaseResponse.SUCCESS(response))
            {
                Continent continent = WorldMap.Current.FindContinent(factionName);
                if (continent != null && continent.MapGrid == null)
                {
                    continent.MapGrid = response.Resources;
                }
                owner.Rebuild();
            }
        }
    }
}
