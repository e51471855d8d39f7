/*
 * Stores one continent's grid of map sections, indexed [x][y], and its faction border rectangles,
 * and answers tile queries about owners, borders and guild homelands. Tile coordinates become
 * section indices by dividing by the continent's section size, and out-of-range sections come back
 * as freshly created cells. Each corner's faction is the owner faction of the matching corner
 * section, and border i is paired with corner i. Replacing a section or assigning new borders can
 * raise a notice for the current player, and ReplaceSection runs under a lock on the instance.
 */
using System.Linq;
using Mineria.Data;
using SH.Model;

public sealed class ContinentMap2
{
	[StringKey("A")]
	public string continentKey;

	[StringKey("B")]
	public MapCellInfo[][] sections;

	/// <summary>
	/// Backing array for FactionBorders; IsBorderBlocked reads entries 0 to 3, so a non-null array
	/// needs at least four.
	/// </summary>
	[Singleton]
	private Rectangle[] factionBorders;

	[StringKey("C")]
	public Rectangle[] FactionBorders
	{
		get
		{
			return factionBorders;
		}
		// Notices are raised only when both the old and new arrays exist and have the same length,
		// comparing entry by entry before the new array replaces the old; the first assignment, or
		// one to or from null, is silent.
		set
		{
			if (factionBorders != null && value != null && factionBorders.Length == value.Length)
			{
				for (int i = 0; i < factionBorders.Length; i++)
				{
					NotifyBorderChange(GetCornerFaction(i), factionBorders[i], value[i]);
				}
			}
			factionBorders = value;
		}
	}

	[Singleton]
	public Continent Continent
	{
		get
		{
			// Looked up by continentKey on every access rather than stored.
			return WorldMap.Current.FindContinent(continentKey);
		}
	}

	/// <summary>
	/// Takes section indices, not tile coordinates, and returns false for a missing grid, an
	/// out-of-range index or an empty slot.
	/// </summary>
	public bool IsGuildHomelandAt(int x, int y)
	{
		bool result = false;
		if (sections != null && 0 <= x && x < sections.Length && 0 <= y && y < sections[x].Length && sections[x][y] != null)
		{
			result = sections[x][y].IsGuildHomeland;
		}
		return result;
	}

	/// <summary>
	/// Starts from BaseCooldownSeconds and switches to GetMultipliedValue(x, y) everywhere except
	/// inside a corner area whose corner faction equals the given faction. The temple rectangle is
	/// tested first and always gives the multiplied value; corners are tested in the order 0, 2, 1,
	/// 3, so a tile in overlapping areas takes the first match. Example: faction 2 asking about a
	/// tile in the top-left area, whose corner 0 faction is 2, gets BaseCooldownSeconds.
	/// </summary>
	public int GetOwnerAt(int x, int y, int faction)
	{
		int owner = GameSettings2.Current.BaseCooldownSeconds;
		if (Continent.GetTempleRect().Contains(x, y))
		{
			owner = GameSettings2.Current.GetMultipliedValue(x, y);
		}
		else if (Continent.GetTopLeftCornerWithBorder().Contains(x, y))
		{
			if (faction != GetCornerFaction(0))
			{
				owner = GameSettings2.Current.GetMultipliedValue(x, y);
			}
		}
		else if (Continent.GetBottomRightCornerWithBorder().Contains(x, y))
		{
			if (faction != GetCornerFaction(2))
			{
				owner = GameSettings2.Current.GetMultipliedValue(x, y);
			}
		}
		else if (Continent.GetTopRightCornerWithBorder().Contains(x, y))
		{
			if (faction != GetCornerFaction(1))
			{
				owner = GameSettings2.Current.GetMultipliedValue(x, y);
			}
		}
		else if (Continent.GetBottomLeftCornerWithBorder().Contains(x, y))
		{
			if (faction != GetCornerFaction(3))
			{
				owner = GameSettings2.Current.GetMultipliedValue(x, y);
			}
		}
		else
		{
			owner = GameSettings2.Current.GetMultipliedValue(x, y);
		}
		return owner;
	}

	public void ReplaceSection(MapCellInfo cell)
	{
		// The lock serializes replacements made through this method on the same instance.
		lock (this)
		{
			// Accepted only for in-range indices when the slot is empty or the incoming
			// lastUpdateTime is strictly newer; an equal or older timestamp leaves the stored cell
			// and shows nothing.
			if (0 <= cell.sectionX && cell.sectionX < sections.Length && 0 <= cell.sectionY && cell.sectionY < sections[cell.sectionX].Length && (sections[cell.sectionX][cell.sectionY] == null || cell.lastUpdateTime > sections[cell.sectionX][cell.sectionY].lastUpdateTime))
			{
				MapCellInfo previous = sections[cell.sectionX][cell.sectionY];
				sections[cell.sectionX][cell.sectionY] = cell;
				// A notice needs the player's own continent, a previous cell, a changed ownerName
				// and a guild on the new owner; a temple capture uses the primary panel, while a
				// citadel capture uses the secondary panel only in the player's own faction zone.
				if (continentKey == Player.Current.Continent.Id && previous != null && cell != null && previous.ownerName != cell.ownerName && cell.ownerGuild != null)
				{
					if (previous.ComplexInfo.IsTemple)
					{
						MessageDialog2.ShowWithPrimaryPanel(TextHelper.FormatLocalized(StringTable.igx(-474685049), new object[2]
						{
							LordInfo.FormatNameWithShortCode(cell.ownerGuild.Continent, cell.ownerGuild, cell.ownerName),
							Player.Current.Continent.KingdomNameWithID
						}));
					}
					else if (previous.ComplexInfo.IsCitadel && Continent.GetZoneIndex(cell.sectionX, cell.sectionY) == Player.Current.Faction)
					{
						MessageDialog2.ShowWithSecondaryPanel(TextHelper.FormatLocalized(StringTable.igx(-474684810), new object[2]
						{
							LordInfo.FormatNameWithShortCode(cell.ownerGuild.Continent, cell.ownerGuild, cell.ownerName),
							Player.Current.FactionName
						}));
					}
				}
			}
		}
	}

	public int GetCornerFaction(int corner)
	{
		// Indices 0 to 3 map to sections (0, 0), (last x, 0), (last x, last y) and (0, last y);
		// any other index, or an empty corner slot, gives -1. The height comes from column 0, so
		// the grid is taken as rectangular.
		int result = -1;
		switch (corner)
		{
		case 0:
			result = OwnerFactionOf(GetSection(0, 0));
			break;
		case 1:
			result = OwnerFactionOf(GetSection(sections.Length - 1, 0));
			break;
		case 3:
			result = OwnerFactionOf(GetSection(0, sections[0].Length - 1));
			break;
		case 2:
			result = OwnerFactionOf(GetSection(sections.Length - 1, sections[0].Length - 1));
			break;
		}
		return result;
	}

	private static int OwnerFactionOf(MapCellInfo cell)
	{
		return cell != null ? cell.ownerFaction : -1;
	}

	public bool IsOutsideFactionBorders(int x, int y)
	{
		// With no borders every tile counts as outside.
		bool result = true;
		if (FactionBorders != null)
		{
			for (int i = 0; i < FactionBorders.Length; i++)
			{
				if (FactionBorders[i].Contains(x, y))
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// On this continent a tile is blocked only inside a corner border whose corner faction differs
	/// from the caller's; for any other key every border blocks. Without borders nothing is
	/// blocked.
	/// </summary>
	public bool IsBorderBlocked(int x, int y, int faction, string key)
	{
		if (FactionBorders != null)
		{
			if (continentKey == key)
			{
				return (FactionBorders[0].Contains(x, y) && faction != GetCornerFaction(0)) || (FactionBorders[1].Contains(x, y) && faction != GetCornerFaction(1)) || (FactionBorders[3].Contains(x, y) && faction != GetCornerFaction(3)) || (FactionBorders[2].Contains(x, y) && faction != GetCornerFaction(2));
			}
			return !IsOutsideFactionBorders(x, y);
		}
		return false;
	}

	public bool IsOwnedByOtherFaction(int x, int y, int faction, string key)
	{
		bool result = false;
		MapCellInfo cell = GetSectionAt(x, y);
		// Unowned cells (faction -1) never count; an owned cell counts as foreign for any caller
		// from another continent key, even one of the same faction.
		if (cell != null && cell.ownerFaction != -1)
		{
			result = cell.ownerFaction != faction || continentKey != key;
		}
		return result;
	}

	public bool IsInFactionBorder(int x, int y, int faction)
	{
		bool result = false;
		if (FactionBorders != null)
		{
			for (int i = 0; i < FactionBorders.Length; i++)
			{
				if (GetCornerFaction(i) == faction && FactionBorders[i].Contains(x, y))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public bool IsHomelandTile(int x, int y)
	{
		MapCellInfo cell = GetSectionAt(x, y);
		return cell != null && cell.IsGuildHomeland;
	}

	public MapCellInfo GetSectionAt(int x, int y)
	{
		// Integer division picks the section: with SectionWidth 10, tile x 37 lies in section 3.
		x /= Continent.SectionWidth;
		y /= Continent.SectionHeight;
		return GetSection(x, y);
	}

	/// <summary>
	/// A wall tile lies inside one of the faction borders.
	/// </summary>
	public bool IsWall(int x, int y)
	{
		return !IsOutsideFactionBorders(x, y);
	}

	public MapCellInfo GetSection(int sectionX, int sectionY)
	{
		MapCellInfo result;
		if (0 <= sectionX && sectionX < sections.Length && 0 <= sectionY && sectionY < sections[sectionX].Length)
		{
			result = sections[sectionX][sectionY];
		}
		else
		{
			// So callers never get null for out-of-range indices, only for an empty slot inside
			// the grid.
			result = MapCellInfo.CreateMapCell(continentKey, sectionX, sectionY);
		}
		return result;
	}

	private void NotifyBorderChange(int faction, Rectangle oldBorder, Rectangle newBorder)
	{
		// Only the current player's faction on the current player's continent is told; the message
		// depends on whether the border's area grew or shrank, and an equal area shows nothing.
		if (!(continentKey != Player.Current.Continent.Id || faction != Player.Current.Faction))
		{
			if (oldBorder.Width * oldBorder.Height < newBorder.Width * newBorder.Height)
			{
				MessageDialog2.ShowWithTertiaryPanel(Localization.Get("TribeRealm_GainLand"));
			}
			else if (oldBorder.Width * oldBorder.Height > newBorder.Width * newBorder.Height)
			{
				MessageDialog2.ShowWithTertiaryPanel(Localization.Get("TribeRealm_ReleaseLand"));
			}
		}
	}
}
