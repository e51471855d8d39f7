/*
 * Screens a map-cell attack request through a chain of guard checks and then opens the army-choice
 * dialog or shows why the attack can't go ahead. _OnActivate runs the checks in a fixed order, and
 * the first failing check shows a message and returns. Temple cells get extra area, guild,
 * cross-kingdom and guild-war checks, some of which end in a confirmation whose callback resumes
 * the attack. AttackInternal then gathers the player's marching armies near the target, and the
 * main city if it is near. It opens MapCellArmyDialog through _StartAttackSecondDialog only when
 * no army is attacking or stationed.
 */
using System;
using System.Collections.Generic;
using Mineria;
using UnityEngine;
using Mineria.Data;
using SH.Model;

public abstract class AttackTargetAction : MapCellControl
{
	/// <summary>
	/// When true, a guild war asks only for a one-time confirmation and skips every conquer-target
	/// check; the value is also passed on to AttackInternal.
	/// </summary>
	protected bool ConquerAllowed;
	
	/// <param name="modelName">Model name.</param>
	/// <param name="aniObject">Ani object.</param>
	/// <param name="actionDialog">Action dialog.</param>
	public AttackTargetAction(string modelName, GameObject aniObject, SH.GUI.Dialog.MapActionDialog actionDialog) : base(modelName, aniObject, actionDialog)
	{
	}

	
	#region private void _StartAttackSecondDialog(List<Army> Armies, CityBase dstCity)
	
	private void _StartAttackSecondDialog(List<Army> Armies, CityBase dstCity)
	{
		// The opened dialog is stored on the action dialog as its secondary dialog; AttackInternal
		// sets this back to null when no army qualifies.
		dialog.SecondaryDialog = MapCellArmyDialog.OpenMapCellDialog(GetSelectedCell(), Armies, dstCity, dialog.LightDismissLayer);
	}
	#endregion
	
	protected override void _OnActivate()
	{
		// Runs before any check, so the map is interactive again even when the attack is refused
		// below.
		SH.Scene.MainScene.SetMapInteractive(true);
		
		// Player can only attack someone who is not in the same guild
		if (GetSelectedCell().IsOwnedByGuildMember(Player.Current))
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_GUILD_MEMBER);
			return;
		}
		// Player can only attack someone who is safe
		if (GetSelectedCell().IsUnderAttack && GetSelectedCell().Type != MapCell.MAP_CELL_TYPE_TEMPLE)
		{
			// Temple cells skip this rule and can be attacked while already under attack.
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
			return;
		}
		// Target is protected by shield
		if (GetSelectedCell().IsProtected)
		{
			// The remaining shield time is ProtectedUntil minus the server's current time,
			// formatted as a duration for the notice.
			MessageDialog2.ShowNotice(string.Format(Localization.Get(StringTable.igx(-474630992)), TextHelper.FormatDuration(GetSelectedCell().ProtectedUntil - ServerClock.GetServerNow())));
			return;
		}
		// Player can only attack temples in certain areas
		if (GetSelectedCell().Type == MapCell.MAP_CELL_TYPE_TEMPLE)
		{
			// All three must hold to block the attack: the position is outside the homelands, it
			// is not a homeland position, and the warzone fortress is closed.
			if (GetSelectedCell().Continent.IsOutsideHomelands(GetSelectedCell().X, GetSelectedCell().Y)
				&& !GetSelectedCell().Continent.IsPositionHomeland(GetSelectedCell().X, GetSelectedCell().Y)
				&& !GetSelectedCell().Continent.IsWarzoneFortressOpen)
			{
				ConfirmDialog2.CreateMessageDialog(Localization.Get(StringTable.igx(-474631416)), Localization.Get(StringTable.igx(-474631403)));
				return;
			}
			if (GetSelectedCell().IsInsideForeignLand)
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TEMPLE_IN_OTHER_FACTION);
				return;
			}
			if (GetSelectedCell().IsInsideOtherGuildHomeland && !GetSelectedCell().Section.IsGuildHomelandAllowFortressAttack)
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TEMPLE_OTHER_GUILD_HOMELAND);
				return;
			}
			// Temple attacks need guild membership; the notice names the selected cell.
			if (Player.Current.GuildInfo == null)
			{
				MessageDialog2.ShowNotice((string.Format(Localization.Get(StringTable.igx(-474631180)), GetSelectedCell().Name)));
				return;
			}
			// Applies only on an invaded continent other than the player's own; temples need the
			// temple opening, fortresses and citadels need the fortress opening, and other cell
			// types pass.
			if (GetSelectedCell().Continent.IsUnderKvKInvasion && GetSelectedCell().Continent.Id != Player.Current.Continent.Id)
			{
				if (GetSelectedCell().Info.IsTemple)
				{
					if (!GetSelectedCell().Continent.IsTempleOpenForKvK)
					{
						MessageDialog2.ShowErrorCode(ServerError.ERROR_CROSS_KINGDOM_NO_TEMPLE);
						return;
					}
				}
				else if (GetSelectedCell().Info.IsFortress || GetSelectedCell().Info.IsCitadel)
				{
					if (!GetSelectedCell().Continent.IsFortressOpenForKvK)
					{
						MessageDialog2.ShowErrorCode(ServerError.ERROR_CROSS_KINGDOM_TEMPLE_ONLY);
						return;
					}
				}
			}
			if (GetSelectedCell().Continent.IsUnderGuildWar)
			{
				if (ConquerAllowed)
				{
					// The keyed confirmation appears only once; later attempts skip it and reach
					// the AttackInternal call at the end directly. The return stops the attack
					// from starting twice, since the callback starts it.
					if (!ConfirmDialog.HasBeenShown(StringTable.igx(-474631250)))
					{
						// Specific message for Attack Target Only
						ConfirmDialog.ShowOnce(Localization.Get(StringTable.igx(-474631294)), Localization.Get(StringTable.igx(-474631279)), StringTable.igx(-474631250), () =>
						             {
											AttackInternal(ConquerAllowed);
						             });
						return;
					}
				}
				else if (!GetSelectedCell().IsGuildConquerTarget)
				{
					// Only non-target cells reach these checks; the player must hold the guild
					// permission tested here to name a new conquer target.
					if (!Player.Current.HasGuildPermission(8192))
					{
						MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474631050)));
						return;
					}
					if (Player.Current.CurrentGuild.AvailableConquerTargetCount <= 0)
					{
						// With no free conquer slots, a guild below its region cap gets the
						// need-capital error, and one at its cap gets the limit-reached error.
						if (Player.Current.CurrentGuild.GuildRegionCount < Player.Current.CurrentGuild.GuildRegionCap)
						{
							MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_GUILD_CONQUER_NEED_CAPITAL);
						}
						else
						{
							MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_GUILD_CONQUER_TARGET_LIMIT_REACHED);
						}
						return;
					}
					else if (GetSelectedCell().IsGuildConquerTargetCandidate)
					{
						// Candidates need a confirmation first; a non-candidate cell with free
						// slots falls through and attacks at once.
						ConfirmDialog.ShowOnce(Localization.Get(StringTable.igx(-474631083)), Localization.Get(StringTable.igx(-474631114)), StringTable.igx(-474631150), () =>
						{
							AttackInternal(ConquerAllowed);
						});
						return;
					}
				}
			}
		}

		AttackInternal(ConquerAllowed);
	}
	
	/// <summary>
	/// Both dialog paths in _OnActivate and its final call end here; the argument is received but
	/// the checks below use only the army list and city position.
	/// </summary>
	private void AttackInternal(bool isGuildConquerTargetOnly)
	{
		// Get list of armies near the target
		List<Army> armiesNearby;
		int nearbyRange;
		// Bonus 37 gives the search range, and half of it (integer division) pads each side of the
		// target's box. Example: range 5 gives 5/2 = 2, so X and Y move back 2 and Width and
		// Height grow by 4; an odd range loses its last unit.
		nearbyRange = CityBonus.GetBonusLevel(37, Player.Current.Bonus);
		Rectangle nearbyRect;
		
		nearbyRect = GetSelectedCell().BoundingBox;
		nearbyRect.X -= nearbyRange / 2;
		nearbyRect.Y -= nearbyRange / 2;
		nearbyRect.Width += nearbyRange / 2 * 2;
		nearbyRect.Height += nearbyRange / 2 * 2;
	
		int iarmy;
		
		// Set when any army of the player, however far away, is attacking or stationed.
		bool _PendingRelocate = false;

		armiesNearby = new List<Army>();
				
		for ( iarmy = 0; iarmy < Player.Current.Report.Armies.Count; iarmy++ )
		{
			switch (Player.Current.Report.Armies[iarmy].State)
			{
			case (int) Army.ARMY_STATE_ATTACK:
				_PendingRelocate = true;
				break;
			case (int)Army.ARMY_STATE_MARCH:
				// A marching army counts only if the target's continent accepts its continent as
				// international waters and its current map point lies inside the padded box.
				if ( (GetSelectedCell().Continent.IsPositionInternationalWaters(Player.Current.Report.Armies[iarmy].Continent))
					&& (nearbyRect.Contains(Player.Current.Report.Armies[iarmy].CurrentMapPoint)) )
				{
					armiesNearby.Add(Player.Current.Report.Armies[iarmy]);
				}
				break;
			case (int) Army.ARMY_STATE_STATION:
				_PendingRelocate = true;
				break;
				
			// Armies in any other state are ignored.
			default:
				continue;
			}
		}
		
		// One attacking or stationed army blocks the whole attack, even if armies near the target
		// are free.
		if (!_PendingRelocate)
		{
			CityBase chosenTargetCity;
			chosenTargetCity = null;
			
			// If our city is near AND attack range covers this target, also add our city
			if (GetSelectedCell().Continent.IsPositionInternationalWaters(Player.Current.MainCity.Continent) && nearbyRect.Contains(new Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY)))
			{
				chosenTargetCity = Player.Current.MainCity;
			}
			
			if (armiesNearby.Count > 0 || chosenTargetCity != null)
			{
				// While buff 0 is active and the cell has an owner, the player must first confirm
				// a warning that shows the session lifetime; the army dialog opens only from the
				// confirm handler.
				if (Player.Current.IsBuffActive(0, ServerClock.GetServerNow()) && GetSelectedCell().HasOwner)
				{
					ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.igx(-474630924)), string.Format(Localization.Get(StringTable.igx(-474630958)), TextHelper.FormatDurationAs(TimeSpan.FromSeconds(GameSettings2.Current.SessionLifetimeSeconds), TextHelper.DurationFormat.Medium))).AddConfirmHandler(() =>
					{
						_StartAttackSecondDialog(armiesNearby, chosenTargetCity);
					});
				}
				else _StartAttackSecondDialog(armiesNearby, chosenTargetCity);
			}
			else
			{
				// Clears any earlier secondary dialog so none is left showing from a previous
				// attempt.
				dialog.SecondaryDialog = null;
				MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_NO_ARMY_NEARBY);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_PENDING_ATTACK);
		}
	}
}
