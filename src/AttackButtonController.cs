/*
 * Decides whether the attack action button is available for the selected map cell and, while
 * deciding, sets the button's label key, icon and grayscale. The check runs in stages: ownership
 * and continent gates, then a switch on the cell kind and type that may also relabel the button,
 * then a filter on the army state, and finally a set of conditions that gray the button without
 * changing the returned result.
 */
using UnityEngine;
using SH.GUI.Dialog;

public sealed class AttackButtonController : AttackTargetAction
{
	public AttackButtonController( GameObject obj, MapActionDialog dialog ) : base( "ActionButtons/Attack", obj, dialog )
	{
	}

	protected override bool _CanActivate()
	{
		bool available = false;
		var cell = GetSelectedCell();

		// All four gates must pass; otherwise available stays false and the label, icon and
		// grayscale are left as they were.
		if( cell != null && !cell.IsOwnedBy( Player.Current ) && cell.Continent.IsCurrentlyOpenForWar && !cell.Continent.IsWorldMap )
		{
			if( !cell.IsInsideArena || cell.IsInsideOpenArena )
			{
				// The default label is set first and later cases only override it, so a label set
				// by an earlier call for a type 1 or type 8 cell does not carry over.
				MineriaExtensions.GetChild<UILocalize>( UIObject, "Label" ).key = "BUTTON_ATTACK";

				// Kind 2 and 6 are always available and kind 3 only when the cell has an owner;
				// any other kind falls through to the switch on Type, where unlisted types leave
				// available false.
				switch( cell.Info.Kind )
				{
				case 2:
				case 6:
					available = true;
					break;
				case 3:
					available = cell.HasOwner;
					break;
				default:
					switch( cell.Type )
					{
					case 0:
						available = cell.HasOwner;
						break;
					case 1:
						available = true;
						MineriaExtensions.GetChild<UILocalize>( UIObject, "Label" ).key = "BUTTON_ATTACK_CAMP";
						break;
					case 8:
						available = !cell.IsOwnedByGuildMember( Player.Current );
						if( available )
						{
							MineriaExtensions.GetChild<UILocalize>( UIObject, "Label" ).key = "BUTTON_CONQUER";
							if( cell.Continent.IsUnderGuildWar )
							{
								UISprite icon = MineriaExtensions.GetChild<UISprite>( UIObject, "Icon" );
								icon.spriteName = "Map_Action_GuildWar";
								icon.width = 119;
								icon.height = 174;
							}
						}
						break;
					}
					break;
				}
			}
		}

		// A qualifying cell that holds an army is available only while that army's State is 0; a
		// cell with no army keeps the earlier result.
		if( cell != null && cell.Army != null && available )
		{
			available = cell.Army.State == 0;
		}

		if( available )
		{
			bool foreignKingdom = cell.Continent.IsUnderKvKInvasion && cell.Continent.KingdomId != Player.Current.Continent.KingdomId;

			// Grayed only matters when available is true, and a grayed button still returns true;
			// when available is false, the grayscale from an earlier call is left untouched.
			bool grayed =
				(foreignKingdom && (cell.Info.IsFortress || cell.Info.IsCitadel) && !cell.Continent.IsFortressOpenForKvK)
				|| (foreignKingdom && cell.Info.IsTemple && !cell.Continent.IsTempleOpenForKvK)
				|| cell.IsOwnedByGuildMember( Player.Current )
				|| (cell.Type == 8 && cell.IsInsideForeignLand)
				|| (cell.Type == 8 && cell.IsInsideOtherGuildHomeland && !cell.Section.IsGuildHomelandAllowFortressAttack)
				|| (cell.Type == 8 && !cell.IsGuildConquerTarget && !cell.IsGuildConquerTargetCandidate)
				|| (Player.Current.GuildInfo == null && cell.Type == 8);

			MineriaExtensions.Grayscale( UIObject, grayed );
		}

		return available;
	}
}
