using System;

using SH.Model;

public sealed class MapCellRecord
{
    [StringKey("A")]
    public string mapCellId;

    [StringKey("B")]
    public LordInfo lordInfo;

    [StringKey("C")]
    public DateTime refreshTime;

    [Singleton]
    public MapPoint MapPoint
    {
        get { return MapCell.MapPointFromMapCellID(mapCellId); }
    }

    [Singleton]
    public MapObject Info
    {
        get
        {
            MapPoint point = MapPoint;
            // Point coordinates are divided by the section size to find the section object.
            return point.mapService.GetObjectAt((int)point.X / point.mapService.SectionWidth, (int)point.Y / point.mapService.SectionHeight);
        }
    }

    [Singleton]
    public MapCell MapCellPlaceHolder
    {
        get
        {
            MapObject info = Info;
            return MapCell.Create(info.Category, info.Level, mapCellId);
        }
    }
}
