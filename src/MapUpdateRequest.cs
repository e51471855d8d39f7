/*
 * Sends a request built with base arguments 701 and "V.A." without showing errors, and handles the
 * reply in a static deferred handler. On success, OnResponse applies each non-null part of the
 * MapCellResponse to world state. These are the map cell, a continent's grid, a grid section,
 * faction borders and continent details, applied in that order. It then shows the response label
 * in a message panel chosen by Level.
 */
using UnityEngine;

public sealed class MapUpdateRequest : ServerRequest<SettingsRequest, MapCellResponse>
{
    /// <summary>
    /// Shared across every request so the delegate is allocated only once.
    /// </summary>
    private static ServerRequest<SettingsRequest, MapCellResponse>.ResponseCallback responseHandler;

    public MapUpdateRequest() : base(701, "V.A.")
    {
        base.SetShowErrors(false);
        if (MapUpdateRequest.responseHandler == null)
        {
            MapUpdateRequest.responseHandler = new ServerRequest<SettingsRequest, MapCellResponse>.ResponseCallback(MapUpdateRequest.OnResponse);
        }
        // The response is routed through the deferred handler, and OnResponse itself checks SUCCESS
        // before using any of the result.
        base.SetDeferredHandler(MapUpdateRequest.responseHandler);
    }

    private static void OnResponse(MapCellResponse result, ManagedSocket operation)
    {
        if (Mineria.Network.BaseResponse.SUCCESS(result))
        {
            if (result.Cell != null)
            {
                // A throne cell owned by the current player at level 1 is raised to 2. Level is
                // changed on the response itself, so a label in the same response is then shown
                // with the secondary panel instead of the tertiary one.
                if (result.Cell.IsThrone && result.Level == 1 && Player.Current != null && result.Cell.IsOwnedBy(Player.Current))
                {
                    result.Level = 2;
                }
                ContinentManager.Instance.UpdateMapCell(result.Cell, result.Level);
            }
            if (result.Building != null)
            {
                // An unknown continent key is ignored without error.
                Continent gridded = WorldMap.Current.FindContinent(result.Building.continentKey);
                if (gridded != null)
                {
                    gridded.MapGrid = result.Building;
                }
            }
            if (result.Army != null)
            {
                Continent continent = result.Army.Continent;
                if (continent != null)
                {
                    continent.UpdateGridSection(result.Army);
                }
            }
            // Borders are handled after Building, so a grid delivered in the same response is
            // already in place. Borders apply only when the continent, looked up by Tooltip, has a
            // MapGrid.
            if (result.Bounds != null)
            {
                Continent bordered = WorldMap.Current.FindContinent(result.Tooltip);
                if (bordered != null && bordered.MapGrid != null)
                {
                    bordered.MapGrid.FactionBorders = result.Bounds;
                }
            }
            if (result.Resources != null)
            {
                Continent target = WorldMap.Current.FindContinent(result.Resources.jor);
                if (target != null)
                {
                    target.Details = result.Resources;
                }
            }
            if (result.Label != null)
            {
                // Levels 1 to 3 pick tertiary, secondary and primary panels; any other level shows
                // a plain message.
                switch (result.Level)
                {
                    case 1:
                        MessageDialog2.ShowWithTertiaryPanel(result.Label.Localize());
                        break;
                    case 2:
                        MessageDialog2.ShowWithSecondaryPanel(result.Label.Localize());
                        break;
                    case 3:
                        MessageDialog2.ShowWithPrimaryPanel(result.Label.Localize());
                        break;
                    default:
                        MessageDialog2.ShowMessage(result.Label.Localize());
                        break;
                }
            }
        }
    }
}
