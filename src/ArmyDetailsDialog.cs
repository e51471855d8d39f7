using UnityEngine;

/// <summary>
/// Opens a map bookmark's details: its tile card, anchored at the middle of the screen.
/// </summary>
public static class ArmyDetailsDialog
{
	public static MapTileDialog ShowDetails(MapBookmark bookmark)
	{
		Vector2 screen = AppEnvironment.GetManualScreenSize();
		return MapTileDialog.Create(new Rect(screen.x / 2f, screen.y / 2f, 0f, 0f), bookmark, 0);
	}
}
