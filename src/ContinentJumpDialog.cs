/*
 * A small dialog, loaded from the Debug/GotoLocation prefab, whose input starts with the given
 * continent's kingdom id. Pressing the centre button parses the text and focuses the main scene on
 * the first non-system continent of the current world map with that kingdom id; if none matches,
 * it shows a notice instead.
 */
using Mineria.GUI;
using SH.Scene;
using UnityEngine;

public sealed class ContinentJumpDialog : UIDialog
{
	private UIInput input;

	protected void _InitializeDialog(Continent continent)
	{
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_position = DefaultPosition.Upper;
		input = DialogObject.GetChild<UIInput>("Input");
		input.value = continent.KingdomId.ToString();
		DialogObject.GetEventListener("ButtonCenter").onClick = OnGoClicked;
	}

	public static ContinentJumpDialog Open(Continent continent)
	{
		return CreateDialog<ContinentJumpDialog>(GameViewHelper.GetRootObject(), "Debug/GotoLocation", continent);
	}

	private void OnGoClicked(GameObject sender)
	{
		int kingdomId;
		if (int.TryParse(input.value, out kingdomId))
		{
			for (int i = 0; i < WorldMap.Current.Continents.Length; i++)
			{
				if (!WorldMap.Current.Continents[i].IsSystem && WorldMap.Current.Continents[i].KingdomId == kingdomId)
				{
					MapObject mapObject = MapObject.FindByIndex(16, 1);
					// Aims at the centre of the continent's display cell: with DisplayX 3 and a
					// Dimension of 100, x is (3 + 0.5) * 100 = 350.
					MainScene.FocusTileAt(WorldMap.Current.MapContinent, new Vector2((WorldMap.Current.Continents[i].DisplayX + 0.5f) * mapObject.Dimension, (WorldMap.Current.Continents[i].DisplayY + 0.5f) * mapObject.Dimension));
					return;
				}
			}
		}
		// Reached when the text is not an integer or no continent matches.
		MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474657049)));
	}
}
