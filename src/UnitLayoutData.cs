using System;

/// <summary>
/// Describes the units, slots and layout available for a specific race type.
/// </summary>
public sealed class UnitLayoutData
{
    /// <summary>
    /// Race name.
    /// </summary>
    [StringKey("A")]
    public string Name;

    /// <summary>
    /// Set of units per element and level.
    /// </summary>
    [StringKey("B")]
    public Technology[][] Formations;

    /// <summary>
    /// Slot arrangement used by "Tile" layouts.
    /// </summary>
    [StringKey("C")]
    public int[][] Slots;

    /// <summary>
    /// Slot arrangement used by "Captain" layouts.
    /// </summary>
    [StringKey("D")]
    public int[][] Reserves;

    /// <summary>
    /// Slot arrangement used by "Elite" layouts.  It might not have any elite slots.
    /// </summary>
    [StringKey("E")]
    public int[][] EliteSlots;

    /// <summary>
    /// The layout.
    /// </summary>
    [Singleton]
    private ConfigRow[] _layout;

    /// <summary>
    /// The current instance.
    /// </summary>
    [Singleton]
    private static UnitLayoutData instance;

    /// <summary>
    /// Layout for the drawable game objects with references to the arrangement arrays.
    /// </summary>
    [StringKey("F")]
    public ConfigRow[] Layout
    {
        get
        {
            // The layout is filled on both get and set, because the slot arrays may be loaded
            // after Layout.
            _CheckLayout();
            return _layout;
        }
        set
        {
            _layout = value;
            _CheckLayout();
        }
    }

    /// <summary>
    /// Fills in the specific layout.
    /// </summary>
    private void _CheckLayout()
    {
        if (_layout != null)
        {
            for (int index = 0; index < _layout.Length; index++)
            {
                // Only rows with no grid and a tag get filled. Rows with an unknown tag keep a
                // null grid.
                if (_layout[index].grid == null && !string.IsNullOrEmpty(_layout[index].tag))
                {
                    switch (_layout[index].tag)
                    {
                        case "Tile":
                            _layout[index].grid = Slots;
                            break;
                        case "Captain":
                            _layout[index].grid = Reserves;
                            break;
                        case "Elite":
                            _layout[index].grid = EliteSlots;
                            break;
                    } // End of switch
                }
            }
        }
    } // End of method: _CheckLayout

    /// <summary>
    /// Returns whether elite slots exist.
    /// </summary>
    [Singleton]
    public bool EnableEliteUnit
    {
        // An elite array that is null or empty both count as having no elite slots.
        get { return EliteSlots != null && EliteSlots.Length > 0; }
    }

    /// <summary>
    /// Verifies whether an element can be spawned.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns>If the element can be spawned.</returns>
    public bool IsAvailable(int element)
    {
        // Availability is decided by level 1 of the element.
        Technology vo = GetUnit(element, 1);
        return vo != null && !vo.IsDisabled && !vo.IsSecret;
    }

    /// <summary>
    /// Retrieves a unit configuration.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="level">The level of the unit.</param>
    /// <returns>The unit.</returns>
    public Technology GetUnit(int element, int level)
    {
        Technology unit = null;

        if (element >= 0 && element < Formations.Length)
        {
            // Levels below 1 are clamped to 1, so level 0 returns the first entry.
            level = Math.Max(1, level);

            if (Formations[element] != null && level <= Formations[element].Length)
            {
                unit = Formations[element][level - 1];
            }
            else if (Formations[element] != null && Formations[element].Length > 0)
            {
                // A level past the end falls back to level 1. A null or empty row gives no unit.
                unit = Formations[element][0]; //default
            }
        }

        return unit;
    }

    /// <summary>
    /// Retrieves the number of spawning levels for a specific element.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns>The count.</returns>
    public int GetLevelCount(int element)
    {
        int result = 0;

        if (element >= 0 && element < Formations.Length)
        {
            if (Formations[element] != null)
            {
                result = Formations[element].Length;
            }
        }

        return result;
    }

    /// <summary>
    /// Retrieves the unit count.
    /// </summary>
    /// <param name="tier">The bonus type.</param>
    /// <returns>The count.</returns>
    public int GetUnitCount(int tier)
    {
        int count = 0;

        for (int index = 0; index < Formations.Length; index++)
        {
            if (Formations[index] != null && Formations[index].Length > 0 && Formations[index][0].bonusTypeId == tier)
            {
                // If several rows match, the last one wins. Its techId is used as an element
                // index, not the loop index.
                count = GetLevelCount(Formations[index][0].techId);
            }
        }

        return count;
    }

    /// <summary>
    /// Retrieves the unit.
    /// </summary>
    /// <param name="element">The bonus type.</param>
    /// <param name="level">The level.</param>
    /// <returns>The unit, or null if none matches.</returns>
    public Technology FindUnit(int element, int level)
    {
        Technology result = null;

        for (int index = 0; index < Formations.Length; index++)
        {
            // Only the given level's entry is compared. The first row with a matching bonus type
            // wins.
            if (Formations[index] != null && level >= 1 && level <= Formations[index].Length && Formations[index][level - 1].bonusTypeId == element)
            {
                result = Formations[index][level - 1];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the current data.
    /// </summary>
    [Singleton]
    public static UnitLayoutData Current
    {
        get
        {
            // The data is loaded from persistent storage on first access and cached. If the load
            // returns null, the next access tries again.
            if (instance == null)
            {
                instance = AppEnvironment.LoadPersistent<UnitLayoutData>(StringTable.igx(-474689223));
            }
            return instance;
        }
        set
        {
            // Null values are ignored, so the cache and the saved copy keep their last value.
            if (value != null)
            {
                instance = value;
                AppEnvironment.SavePersistent<UnitLayoutData>(instance, StringTable.igx(-474689223));
            }
        }
    } // End of property: Current

} // End of class: UnitLayoutData
