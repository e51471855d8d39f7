using Mineria.Data;
using UnityEngine;

/// <summary>
/// A point which can be converted to a location on the map.
/// </summary>
public sealed class MapPoint : PointF
{
    public Continent mapService;

    public PointF MapLocation
    {
        get
        {
            // Converts this point through the continent's world mapping; mapService must be set
            // first.
            return (PointF)this.mapService.ToWorldPosition((Vector2)this);
        }
    }
}
