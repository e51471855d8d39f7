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
            return point.mapService.GetCellDefinitionAt((int)point.X / point.mapService.SectionWidth, (int)point.Y / point.mapService.SectionHeight);
        }
    }

    /// <summary>
    /// Recalls the expedition army from this cell when the gold covers the cost shown, sending the
    /// cell as the guild war cell actions do (continent id, X, Y).
    /// </summary>
    public void _SetRecallArmyExpeditionAction(long cost)
    {
        if (Player.Current.MainCity.GoldAvailable >= cost)
        {
            MapPoint point = MapPoint;
            new ArmyRecallRequest().WithRequest(new LordInfoRequest { PlayerName = point.mapService.Id, Season = (int)point.X, Count = (int)point.Y });
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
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
