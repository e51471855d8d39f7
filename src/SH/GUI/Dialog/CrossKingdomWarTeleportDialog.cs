/*
 * Shows a notice when the player moves between kingdom maps and disables the back button until the
 * dialog is destroyed. With jumpToMap the title describes leaving for a source kingdom: the
 * continent named by jpf if found, otherwise the current one. Otherwise it describes going back.
 * In both cases jot == 2 selects the permanent wording, taken from the source continent or the
 * main city's continent. The Return button closes the dialog and, when jumpToMap, focuses the main
 * city tile.
 */
using Mineria.GUI;
using SH.GUI.Control;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Dialog
{
	public partial class CrossKingdomWarTeleportDialog : DialogBase
	{
		#region C'tor
		public static CrossKingdomWarTeleportDialog Show(bool jumpToMap)
		{
			CrossKingdomWarTeleportDialog dialog = CreateDialog<CrossKingdomWarTeleportDialog>(GameViewHelper.GetRootObject(), "Prefabs/GUI/dialog/CrossKingdomWarTeleportDialog");
			dialog._Show(jumpToMap);
			return dialog;
		}

		void _Show(bool jumpToMap)
		{
			// Restored in _DestroyDialog, so every path that destroys the dialog re-enables it.
			UIDialog.DisableBackButton = true;

			if (jumpToMap)
			{
				Continent sourceMap = null;
				if (Player.Current.Continent.Details.jpf != null)
				{
					sourceMap = WorldMap.Current.FindContinent(Player.Current.Continent.Details.jpf);
				}
				if (sourceMap == null)
				{
					sourceMap = Player.Current.Continent;
				}

				string format = "";
				if (sourceMap.Details.jot == 2)
				{
					format = "Cross_Faction_Map_Leave_Than_1_Permanent";
				}
				else
				{
					format = "Cross_Faction_Map_Leave_Than_1";
				}

				SetTitle(Localization.Format(format, Player.Current.Continent.KingdomId, sourceMap.KingdomId));
			}
			else
			{
				string format = "";
				if (Player.Current.MainCity.Continent.Details.jot == 2)
				{
					format = "Cross_Faction_Map_Back_Than_1_Permanent";
				}
				else
				{
					format = "Cross_Faction_Map_Back_Than_1";
				}

				SetTitle(Localization.Format(format, Player.Current.Continent.KingdomId));
			}

			//btn
			MessageBar.gameObject.SetActive(true);
			MessageBar.GetChild<UILocalize>("Label Title").key = "Return";
			// The delegate captures jumpToMap, so the click repeats the choice made when the
			// dialog was shown.
			MessageBar.GetEventListener().onClick = delegate(GameObject go)
			{
				_HandleReturnClicked(jumpToMap);
			};
		}

		/// <summary>
		/// Closes the notice and brings the map back to the main city.
		/// </summary>
		void _HandleReturnClicked(bool jumpToMap)
		{
			CloseDialog();
			// The map only moves for the leaving variant; otherwise the click just closes the
			// dialog.
			if (jumpToMap)
			{
				SH.Scene.MainScene.FocusTileAt(Player.Current.MainCity.Continent, new Vector2((float)Player.Current.MainCity.PosX, (float)Player.Current.MainCity.PosY));
			}
		}

		protected override void _DestroyDialog()
		{
			UIDialog.DisableBackButton = false;
			base._DestroyDialog();
		}
		#endregion
	}
}
