/*
 * Per-index tables of UnitData rows, one entry per level, held as a persisted singleton. Current
 * loads from a persistent file on first access, and assigning a new table replaces the cached one
 * and saves it at once.
 */
using System;
using SH.Model;
using UnityEngine;

public sealed class LevelTable2
{
  [StringKey("A")]
  public string Name;

  [StringKey("B")]
  public UnitData[][] Levels;

  public LevelTable2()
  {
  }

  [Singleton]
  public static LevelTable2 Current
  {
    get
    {
      // A failed load gives null, so each access tries the load again until a table is assigned.
      if (LevelTable2.current == null)
      {
        LevelTable2.current = AppEnvironment.LoadPersistent<LevelTable2>(StringTable.Get(-474689030));
      }
      return LevelTable2.current;
    }
    set
    {
      // Null is ignored, so this setter cannot clear the cached table.
      if (value != null)
      {
        LevelTable2.current = value;
        AppEnvironment.SavePersistent<LevelTable2>(LevelTable2.current, StringTable.Get(-474689030));
      }
    }
  }

  public UnitData GetLevel(int index, int level)
  {
    UnitData unitData = null;
    if (index < this.Levels.Length)
    {
      // level is clamped into 1..row length and used as 1-based: with 10 levels, 15 reads the last
      // entry and 0 or below reads the first.
      unitData = this.Levels[index][Math.Max(1, Math.Min(level, this.Levels[index].Length)) - 1];
      // Level 0 returns a copy of the first entry with its level set to 0, so the shared table row
      // stays unchanged.
      if (level == 0)
      {
        unitData = ResourceHelper.CloneValue<UnitData>(unitData);
        unitData.level = 0;
      }
    }
    return unitData;
  }

  public int GetLevelValue(int index, int[] bonus)
  {
    // Stays 1 unless the first level has a stateId that fits inside the bonus array; then it is
    // that bonus level.
    int result = 1;
    UnitData unitData = this.GetLevel(index, 1);
    if (unitData.stateId >= 0 && bonus != null && unitData.stateId < bonus.Length)
    {
      result = CityBonus.GetBonusLevel(unitData.stateId, bonus);
    }
    return result;
  }

  public int GetLevelCount(int index)
  {
    int result = 0;
    // An out-of-range index or a missing row counts as 0 levels.
    if (index < this.Levels.Length && this.Levels[index] != null)
    {
      result = this.Levels[index].Length;
    }
    return result;
  }

  [Singleton]
  private static LevelTable2 current;
}
