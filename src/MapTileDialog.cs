/*
 * Light-dismiss popup for a map bookmark. It shows a localized title for bookmark types 0 to 2,
 * the kingdom with the coordinates, a server number derived from the position, and the
 * description. It then moves the window to the left edge of the given bounds.
 */
using UnityEngine;

using SH.Model;

public sealed class MapTileDialog : OverlayDialog
{
#region methods

	protected void _InitializeDialog(Rect bounds, MapBookmark bookmark, int layer)
	{
		_backgroundMode		= Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect	= Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		_lightDismissLayer	= layer;
		_animation			= Mineria.GUI.UIDialog.AnimationType.Expand;

		// -----------------

		UILabel tLabel = DialogObject.GetChild<UILabel>("ModalWindow", "label_POITitle", "text_title");
		// Other bookmark types leave the title text unchanged.
		switch(bookmark.Type)
		{
			case 0:
				tLabel.text = Localization.Get("City");
				break;
			case 1:
				tLabel.text = Localization.Get("Monster");
				break;
			case 2:
				tLabel.text = Localization.Get("Abandoned City");
				break;
		}

        Continent tContinent = WorldMap.Current.FindContinent(bookmark.ContinentCode);
        
        DialogObject.GetChild<UILabel>("ModalWindow", "text_location").text = string.Format("{0} ({1},{2})", tContinent.KingdomId, bookmark.PosX, bookmark.PosY);
        // Server number is the column section times ContinentSectionWidth plus the row section
        // plus one; with SectionWidth and SectionHeight 100, ContinentSectionWidth 5 and position
        // (200,100) it is 2*5+1+1 = 12.
        DialogObject.GetChild<UILabel>("ModalWindow", "label_serverLocation").text = string.Format(Localization.Get("Server") + " {0}", bookmark.PosX / tContinent.SectionWidth * tContinent.ContinentSectionWidth + bookmark.PosY / tContinent.SectionHeight + 1);
		DialogObject.GetChild<UILabel>("label_description").text = bookmark.Description;

	UIWidget tWidget;
	Vector3 tPosition;
	Vector2	tCameraSizeInPoints 	= AppEnvironment.GetManualScreenSize();

	tWidget = DialogObject.GetChild<UIWidget>("ModalWindow");

	tPosition					= DialogObject.transform.localPosition;
	// Subtracting half the screen size moves to center-origin coordinates; the window's center
	// goes half its width left of bounds.xMin, e.g. xMin 800, width 400, screen 1280 gives
	// 800-200-640 = -40.
	tPosition.x					= bounds.xMin - tWidget.width / 2 - tCameraSizeInPoints.x / 2;
	// The top is placed 70 points below the top of the bounds.
	tPosition.y					= bounds.yMax - 70 - tCameraSizeInPoints.y / 2;
	DialogObject.transform.localPosition = tPosition;



	}

	#endregion methods

#region static

	public static MapTileDialog Create(Rect bounds, MapBookmark bookmark, int layer)
	{
		return Mineria.GUI.UIDialog.CreateDialog<MapTileDialog>(GameViewHelper.GetRootObject(), "EXP/ExplorationReport", bounds, bookmark, layer);
	}

#endregion static
}
