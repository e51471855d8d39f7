/*
 * Describes one section of a continent grid and derives ownership, contest, arena and color
 * answers from it for map display. Most derived properties look up the Continent on every access
 * through WorldMap.Current, and several read Player.Current, so both must be loaded.
 * complexOwnerContinentId has no key of its own; it is read and written through the
 * ComplexOwnerContinentID property under key L.
 */
using System;
using UnityEngine;

public sealed class MapCellInfo
{
    [StringKey("ID")] public string continentId;
    [StringKey("A")] public int sectionX;
    [StringKey("B")] public int sectionY;
    [StringKey("C")] public int ownerFaction;
    [StringKey("D")] public int contestingFaction;
    [StringKey("E")] public DateTime lastUpdateTime;
    [StringKey("F")] public SH.Model.GuildInfo ownerGuild;
    [StringKey("G")] public string ownerName;
    [StringKey("H")] public DateTime contestStartTime;
    [StringKey("I")] public int arenaMinLevel;
    [StringKey("J")] public int arenaMaxLevel;
    [StringKey("K")] public DateTime contestPeriodEnd;
    [Singleton] public string complexOwnerContinentId;
    [StringKey("M")] public int homelandFlags;
    [StringKey("N")] public int ownershipFlags;
    [StringKey("O")] public int attributeFlags;
    [StringKey("P")] public SH.Model.GuildInfo sectionGuild;

    [StringKey("L")]
    public string ComplexOwnerContinentID
    {
        get
        {
            string id;
            // An empty or null stored id means the section's own continent is the owner.
            if (string.IsNullOrEmpty(complexOwnerContinentId))
            {
                id = Continent.Id;
            }
            else
            {
                id = complexOwnerContinentId;
            }
            return id;
        }
        set
        {
            complexOwnerContinentId = value;
        }
    }

    [Singleton]
    public bool IsGuildHomeland
    {
        get { return (homelandFlags & 1) > 0; }
    }

    [Singleton]
    public bool IsGuildHomelandAllowEnemyTeleport
    {
        // Bits 2 and 4 may come from either the cell's flags or the continent's flags, and they
        // count only during a guild war. For example, homelandFlags 0 with continent flags 2 gives
        // true for teleport.
        get { return Continent.IsUnderGuildWar && ((homelandFlags | Continent.Details.flags) & 2) > 0; }
    }

    [Singleton]
    public bool IsGuildHomelandAllowFortressAttack
    {
        get { return Continent.IsUnderGuildWar && ((homelandFlags | Continent.Details.flags) & 4) > 0; }
    }

    [Singleton]
    public int Zone
    {
        // One-based zone number ordered by sectionX first. With a section width of 10, x 2 and y 3
        // give 2*10+3+1 = 24.
        get { return sectionX * Continent.ContinentSectionWidth + sectionY + 1; }
    }

    [Singleton]
    public Mineria.Data.Point ComplexLocation
    {
        get { return Continent.GetPointAt(sectionX, sectionY); }
    }

    [Singleton]
    public MapObject ComplexInfo
    {
        get { return Continent.GetCellDefinitionAt(sectionX, sectionY); }
    }

    [Singleton]
    public string ComplexMapCellID
    {
        get { return Continent.GetCellId(sectionX, sectionY); }
    }

    [Singleton]
    public Continent Continent
    {
        get { return WorldMap.Current.GetContinentById(continentId); }
    }

    [Singleton]
    public bool IsArena
    {
        get { return Continent != null && Continent.IsArena; }
    }

    [Singleton]
    public bool IsValidArenaSection
    {
        get { return IsArena && Continent.SectionArea != null && Continent.SectionArea.Contains((long)sectionX, (long)sectionY); }
    }

    [Singleton]
    public bool IsArenaEnabled
    {
        get { return IsValidArenaSection && arenaMinLevel > 0 && arenaMaxLevel > 0; }
    }

    [Singleton]
    public bool IsArenaOpen
    {
        // The arena checks build on each other. The continent must be flagged as an arena, the
        // section must lie inside its SectionArea, and both level bounds must be positive. The
        // player's level must then fall within the bounds inclusive, so bounds 10 and 20 admit
        // levels 10 through 20.
        get { return IsArenaEnabled && arenaMinLevel <= Player.Current.Level && !(Player.Current.Level > arenaMaxLevel); }
    }

    [Singleton]
    public bool SectionOwnedByRivalKingdom
    {
        get
        {
            bool isRival = false;
            // With the red-region setting on, a section is rival only if its owner continent
            // differs from the player's non-tutorial continent and an invasion links the two. With
            // the setting off, any owner other than the section's own continent counts.
            if (GameSettings2.Current != null && GameSettings2.Current.ShowRivalKingdomRegionAsRed)
            {
                if (Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && ComplexOwnerContinentID != Player.Current.Continent.Id)
                {
                    isRival = EventStatCache.Instance.HasInvasionBetween(Player.Current.Continent.Id, ComplexOwnerContinentID);
                }
            }
            else
            {
                isRival = Continent.Id != ComplexOwnerContinentID;
            }
            return isRival;
        }
    }

    [Singleton]
    public bool TempleOwnedByRivalKingdom
    {
        get
        {
            bool isRival = false;
            if (GameSettings2.Current != null && GameSettings2.Current.ShowRivalKingdomRegionAsRed)
            {
                // Same rule as SectionOwnedByRivalKingdom, but keyed on the owning guild's
                // continent and compared by reference. With no owner guild the result is false.
                if (Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && ownerGuild != null && (object)ownerGuild.Continent != (object)Player.Current.Continent)
                {
                    isRival = EventStatCache.Instance.HasInvasionBetween(Player.Current.Continent.Id, ownerGuild.Continent.Id);
                }
            }
            else
            {
                isRival = ownerGuild != null && (object)ownerGuild.Continent != (object)Continent;
            }
            return isRival;
        }
    }

    [Singleton]
    public Color TextColor
    {
        get
        {
            Color color = GameViewHelper.GetPaleYellowColor();
            // The default is pale yellow, and another continent gives red. On the player's
            // continent, a contesting faction other than the player's gives red. When the
            // contesting faction is the player's and the player's guild is the owner, the color is
            // blue.
            if (Continent.Id == Player.Current.Continent.Id)
            {
                if (contestingFaction != -1)
                {
                    if (contestingFaction != Player.Current.Faction)
                    {
                        color = GameViewHelper.GetRedColor();
                    }
                    else if (ownerGuild != null && Player.Current.GuildInfo != null && ownerGuild.GuildID == Player.Current.GuildInfo.GuildID)
                    {
                        color = GameViewHelper.GetBlueColor();
                    }
                }
            }
            else
            {
                color = GameViewHelper.GetRedColor();
            }
            return color;
        }
    }

    [Singleton]
    public Color SectionColor
    {
        get
        {
            Color color = Player.GetFactionColor(ownerFaction);
            if (sectionGuild != null && !string.IsNullOrEmpty(sectionGuild.GuildColor))
            {
                // A non-empty guild color string overrides the faction color.
                color = MineriaExtensions.FromHexString(color, sectionGuild.GuildColor);
            }
            return color;
        }
    }

    public static MapCellInfo CreateMapCell(string continent, int x, int y)
    {
        // continentId is built by formatting the continent with x and y. Both faction fields start
        // at -1, which the members here treat as no faction.
        return new MapCellInfo
        {
            continentId = string.Format(StringTable.Get(-474675818), continent, x, y),
            sectionX = x,
            sectionY = y,
            ownerFaction = -1,
            contestingFaction = -1
        };
    }

    [Singleton]
    public DateTime ContestPeriod
    {
        get
        {
            if (contestingFaction != -1)
            {
                // The end is computed lazily. When the stored end is earlier than the start, it
                // becomes the start plus the seconds taken from the map grid and is written back,
                // so later reads reuse it.
                if (contestPeriodEnd < contestStartTime)
                {
                    contestPeriodEnd = contestStartTime.AddSeconds((double)Continent.MapGrid.GetOwnerAt(sectionX, sectionY, contestingFaction));
                }
                return contestPeriodEnd;
            }
            return DateTime.MinValue;
        }
    }

    [Singleton]
    public bool IsContested
    {
        get
        {
            bool contested = false;
            if (contestingFaction != -1)
            {
                // The section is contested only while the server clock is before the period end;
                // with no contesting faction the result is false.
                contested = ServerClock.GetServerNow() < ContestPeriod;
            }
            return contested;
        }
    }

    [Singleton]
    public int OwnerFaction
    {
        get
        {
            int faction = ownerFaction;
            // An owner is reported only when the owner and contesting factions agree, so owner 2
            // with contester 3 yields -1.
            if (contestingFaction != ownerFaction)
            {
                faction = -1;
            }
            return faction;
        }
    }


    [Singleton]
    public int Layer
    {
        get
        {
            // Ring distance from the grid centre, using the larger of the x and y offsets. With
            // width 10, sectionX 0 gives |0.5-5| = 4.5, rounded up to 5; sectionX 4 gives 0.5,
            // rounded up to 1.
            Continent continent = WorldMap.Current.FindContinent(Continent.GetIdPrefix(continentId));
            return (int)Math.Ceiling((double)Math.Max(Math.Abs(sectionX + 0.5f - continent.ContinentSectionWidth / 2f), Math.Abs(sectionY + 0.5f - continent.ContinentSectionHeight / 2f)));
        }
    }

    public bool IsOwnedByFaction(int faction)
    {
        // Goes through OwnerFaction, so a contested section matches -1 rather than its stored
        // owner.
        return OwnerFaction == faction;
    }

    public bool IsOwnedByGuild(SH.Model.GuildInfo guild)
    {
        bool owned = false;
        // If either guild is null the result is false; otherwise guilds match by GuildID.
        if (guild != null && ownerGuild != null)
        {
            owned = ownerGuild.GuildID == guild.GuildID;
        }
        return owned;
    }

    public bool IsContestingGuild(SH.Model.GuildInfo guild)
    {
        bool contesting = false;
        // Contesting is judged on sectionGuild, not ownerGuild.
        if (guild != null && sectionGuild != null)
        {
            contesting = sectionGuild.GuildID == guild.GuildID;
        }
        return contesting;
    }
}
