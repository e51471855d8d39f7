using UnityEngine;
using System.Collections.Generic;
using System;

namespace SH.Model
{
/// <summary>
/// This is a way point definition used when labyrinth or temple path is calculated.
/// Basically it's a position (x, y) and the time the heroe is supposed to be there.
/// This way we can check if a heroe is be in the temple when attacking.
/// </summary>
public class WayPoint
{
	[StringKey("A")]
	public Mineria.Data.PointF Position;
	[StringKey("B")]
	public DateTime Time;
	
	public WayPoint()
	{
	}
	
	public WayPoint(Mineria.Data.PointF position, DateTime time)
	{
		Position = position;
		Time = time;
	}
	
	/// <summary>
	/// Returns true if input way point is similar to this one (i.e. both are the same)
	/// </summary>
	public bool IsDuplicated(WayPoint wp)
	{
		// Times must match exactly, while positions may differ by up to 0.001 to allow for float
		// rounding.
		return (this.Time == wp.Time && this.Position.Distance(wp.Position) < 0.001f);
	}
	
	/// <summary>
	/// Calculate a new way point from the last one and add it to the way point list, given a velocity
	/// </summary>
	public static void AddWayPoint(List<WayPoint> wayPoints, Mineria.Data.PointF position, float velocity)
	{
		if (wayPoints.Count > 0)
		{
			WayPoint lastWayPoint = wayPoints[wayPoints.Count - 1];
			wayPoints.Add(new WayPoint(position, lastWayPoint.Time.AddSeconds(lastWayPoint.Position.Distance(position) / velocity)));
		}
	}
	
	/// <summary>
	/// Returns wether a given path passes accross a temple or not
	/// </summary>
	public static bool IsPathAcrossTemple(MapPoint executeRay, MapPoint target)
	{
		bool isPathAcrossTemple;
		
		//	Calculate the way points
		CalculateWayPoints(executeRay, target, DateTime.UtcNow, 1f, 1f, 0f, out isPathAcrossTemple);
		
		return isPathAcrossTemple;
	}
	
	/// <summary>
	/// Calculates the way points from a given map point origin to another one
	/// </summary>
	public static List<WayPoint> CalculateWayPoints(MapPoint executeRay, MapPoint target, DateTime selectedTime, float originVelocity, float destinationVelocity, float stopTime)
	{
		bool isPathAcrossTemple;
		return CalculateWayPoints(executeRay, target, selectedTime, originVelocity, destinationVelocity, stopTime, out isPathAcrossTemple);
	}
	
	/// <summary>
	/// Calculates the way points from a given map point origin to another one
	/// </summary>
	public static List<WayPoint> CalculateWayPoints(MapPoint executeRay, MapPoint target, DateTime selectedTime, float originVelocity, float destinationVelocity, float stopTime, out bool isPathAcrossTemple)
	{
		Mineria.Data.PointF origin = executeRay.MapLocation;
		Mineria.Data.PointF destination = target.MapLocation;
		
		//	Build rectangle list in case we have to calculate as if we were crossing a temple
		List<Mineria.Data.Rectangle> rectanglesToCheck = new List<Mineria.Data.Rectangle>();
		// Temple cells are gathered only when both points are on the same map. Otherwise the path
		// is one straight segment.
		if (executeRay.mapService.Id == target.mapService.Id)
		{
			GetCrossedTempleRects(executeRay, target, executeRay.mapService.MapOffset, rectanglesToCheck, executeRay.mapService);
		}
		
		return CalculateWayPoints(origin, destination, rectanglesToCheck, selectedTime, originVelocity, destinationVelocity, stopTime, out isPathAcrossTemple);
	}
	
	/// <summary>
	/// Returns the list of rectangles that are to be checked in the calculation of way points
	/// </summary>
	public static void GetCrossedTempleRects(Mineria.Data.PointF cornerOne, Mineria.Data.PointF cornerTwo, Mineria.Data.Point offset, List<Mineria.Data.Rectangle> rectList, Continent realm)
	{
		// grid coordinates
		int gridMinX = (int)Math.Min(cornerOne.X / realm.SectionWidth, cornerTwo.X / realm.SectionWidth);
		int gridMaxX = (int)Math.Max(cornerOne.X / realm.SectionWidth, cornerTwo.X / realm.SectionWidth);
		int gridMinY = (int)Math.Min(cornerOne.Y / realm.SectionHeight, cornerTwo.Y / realm.SectionHeight);
		int gridMaxY = (int)Math.Max(cornerOne.Y / realm.SectionHeight, cornerTwo.Y / realm.SectionHeight);
		
		for (int x = gridMinX; x <= gridMaxX; x++)
		{
			for (int y = gridMinY; y <= gridMaxY; y++)
			{
				Mineria.Data.Rectangle currRect = realm.GetCellRectAt(x, y);
				bool contains = false;
				// A linear Equals check keeps cells unique, including cells already in rectList.
				for (int a = 0; a < rectList.Count; ++a)
				{
					if (rectList[a].Equals(currRect))
					{
						contains = true;
						break;
					}
				}
				if (!contains)
					rectList.Add(currRect);
			}
		}
		
		// add offset
		foreach (Mineria.Data.Rectangle rect in rectList)
		{
			if (offset != null)
			{
				rect.X += offset.X;
				rect.Y += offset.Y;
			}
		}
	}
	
	/// <summary>
	/// Returns a list of way points that connect two points using segments that cross a set of given rectangles
	/// </summary>
	public static List<WayPoint> CalculateWayPoints(Mineria.Data.PointF origin, Mineria.Data.PointF destination, List<Mineria.Data.Rectangle> rects, DateTime time, float originVelocity, float destinationVelocity, float stopTime, out bool isPathAcrossTemple)
	{
		Mineria.Data.SegmentF masterSeg = new Mineria.Data.SegmentF(origin, destination);
		isPathAcrossTemple = false;
		//	List of segments that are exceptions from the prefered trayectory
		List<Mineria.Data.SegmentF> contextSegList = new List<Mineria.Data.SegmentF>();
		
		for (int i = 0; i < rects.Count; i ++)
		{
			Mineria.Data.SegmentF iseg = rects[i].GetIntersectSegment(masterSeg);
			if (iseg != null)
			{
				// Orients each crossing to start at the end nearer the origin, so P1 is where the
				// path enters the area.
				if (iseg.P2.Distance(origin) < iseg.P1.Distance(origin))
					iseg = new Mineria.Data.SegmentF(iseg.P2, iseg.P1);
				
				contextSegList.Add(iseg);
				isPathAcrossTemple = true;
			}
		}
		
		// Crossings are sorted by entry distance so the waypoints follow the path in order.
		contextSegList.Sort((fm, to) => fm.P1.Distance(origin).CompareTo(to.P1.Distance(origin)));
		
		List<WayPoint> wayPoints = new List<WayPoint>();
		wayPoints.Add(new WayPoint(origin, time));
		
		for (int i = 0; i < contextSegList.Count; i ++)
		{
			// Legs before each entry point travel at originVelocity. Legs inside the area travel
			// at destinationVelocity.
			AddWayPoint(wayPoints, contextSegList[i].P1, originVelocity);
			AddWayPoint(wayPoints, contextSegList[i].P2, destinationVelocity);
		}
		
		AddWayPoint(wayPoints, destination, originVelocity);
		
		WayPoint lastWayPoint = wayPoints[wayPoints.Count - 1];
		
		// Stretches only the final arrival so the whole trip lasts at least stopTime seconds. A 10
		// s trip with stopTime 30 arrives 30 s after the start.
		if ((lastWayPoint.Time - time).TotalSeconds < stopTime)
			lastWayPoint.Time = time.AddSeconds(stopTime);
		
		return RemoveDuplicated(wayPoints);
	}
	
	/// <summary>
	/// Get the departure time of a given route, defined as a list of way points
	/// </summary>
	public static DateTime GetDepartureTime(List<WayPoint> wayPoints)
	{
		// An empty route gives DateTime.MinValue for both ends, so its duration is zero.
		DateTime departureTime = DateTime.MinValue;
		
		if (wayPoints.Count > 0)
			departureTime = wayPoints[0].Time;
		
		return departureTime;
	}
	
	/// <summary>
	/// Gets the duration of a given route, defined as a list of way points
	/// </summary>
	public static TimeSpan GetDuration(List<WayPoint> wayPoints)
	{
		return GetArrivalTime(wayPoints) - GetDepartureTime(wayPoints);
	}
	
	/// <summary>
	/// Gets the arrival time of a given route, defined as a list of way points
	/// </summary>
	public static DateTime GetArrivalTime(List<WayPoint> wayPoints)
	{
		DateTime arrivalTime = DateTime.MinValue;
		
		if (wayPoints.Count > 0)
			arrivalTime = wayPoints[wayPoints.Count - 1].Time;
		
		return arrivalTime;
	}
	
	/// <summary>
	/// Splices all adjecent duplicated way points of a given route, defined as a list of way points
	/// </summary>
	public static List<WayPoint> RemoveDuplicated(List<WayPoint> wayPoints)
	{
		// Compares each point with the one kept before it, so a run of equal points becomes a
		// single point.
		int i = 1;
		while (i < wayPoints.Count)
		{
			if (wayPoints[i - 1].IsDuplicated(wayPoints[i]))
			{
				wayPoints.RemoveAt(i);
			}
			else
			{
				i ++;
			}
		}
		
		return wayPoints;
	}
	
	/// <summary>
	/// Gets the way points for a round trip route
	/// </summary>
	public static List<WayPoint> CalculateRoundTrip(MapPoint executeRay, MapPoint target, DateTime selectedTime, float originVelocity, float destinationVelocity, float stopTime)
	{
		// Each leg uses a stop time of 0. The wait at the target is added to the return departure,
		// and the origin-to-target velocity pairing is kept for the trip back.
		List<WayPoint> roundTrip = CalculateWayPoints(executeRay, target, selectedTime, originVelocity, destinationVelocity, 0f);
		roundTrip.AddRange(CalculateWayPoints(target, executeRay, GetArrivalTime(roundTrip).AddSeconds(stopTime), originVelocity, destinationVelocity, 0f));
		
		// The return leg starts where the outbound leg ends, so that point can appear twice and is
		// merged here.
		return RemoveDuplicated(roundTrip);
	}

}
}
