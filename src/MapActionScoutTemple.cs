/*
 * Map action that is offered only for an owned type-8 cell, owned by someone else outside the
 * player's guild, not a guild conquer target, on a continent under guild war. When offered, the
 * button may be shown grayscale under several invasion, territory or guild conditions, but it
 * stays available.
 */
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

using Object = UnityEngine.Object;
using amc = StringTable;

public sealed class MapActionScoutTemple : AttackTargetAction
{
    public MapActionScoutTemple(GameObject a, MapActionDialog s)
        : base(amc.igx(-474631437), a, s)
    {
        MineriaExtensions.GetChild<UILocalize>(UIObject, amc.igx(-474624785)).key = amc.igx(-474631294);
    }

    protected override bool _CanActivate()
    {
        // Set to true on every check, whatever the result.
        ConquerAllowed = true;

        bool isPlayerOwnerGroup = false;

        // Each call to GetSelectedCell reads the selection again; the null check comes first, so
        // the later conditions never see a null cell.
        if (GetSelectedCell() != null && GetSelectedCell().HasOwner && !GetSelectedCell().IsOwnedBy(Player.Current) && GetSelectedCell().Type == 8 && GetSelectedCell().Continent.IsUnderGuildWar)
        {
            isPlayerOwnerGroup = (!GetSelectedCell().IsOwnedByGuildMember(Player.Current) &&
                                 !GetSelectedCell().IsGuildConquerTarget);

            if (isPlayerOwnerGroup)
            {
                // Grays out the button when: a KvK invasion targets another continent and the cell
                // is a closed fortress/citadel or a closed temple; the cell is in foreign land; it
                // is in another guild's homeland that disallows fortress attacks; or the player
                // has no guild. Graying does not change the return value.
                MineriaExtensions.Grayscale(UIObject,
                    (GetSelectedCell().Continent.IsUnderKvKInvasion && 
                     GetSelectedCell().Continent.Id != Player.Current.Continent.Id && 
                     ( (GetSelectedCell().Info.IsFortress || GetSelectedCell().Info.IsCitadel) && !GetSelectedCell().Continent.IsFortressOpenForKvK)) ||
                    (GetSelectedCell().Continent.IsUnderKvKInvasion && 
                     GetSelectedCell().Continent.Id != Player.Current.Continent.Id && 
                     GetSelectedCell().Info.IsTemple && !GetSelectedCell().Continent.IsTempleOpenForKvK) ||
                    GetSelectedCell().IsInsideForeignLand ||
                    (GetSelectedCell().IsInsideOtherGuildHomeland && !GetSelectedCell().Section.IsGuildHomelandAllowFortressAttack) ||
                    Player.Current.GuildInfo == null);
            }
        }

        return isPlayerOwnerGroup;
    }
}
