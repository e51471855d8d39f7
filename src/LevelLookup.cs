/*
 * ITileProvider that looks up UnitData by two levels in a LevelTable2. A missing second level is
 * filled in from the stored levels array.
 */
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
public sealed class LevelLookup : ITileProvider
{
    private LevelTable2 _table;
    private int[] _levels;
    public LevelLookup(LevelTable2 table, int[] levels)
    {
        this._table = table;
        this._levels = levels;
    }
    public UnitData GetTile(int levelA, int levelB = 0)
    {
        // A levelB below 1, including the default 0, is replaced by the table's value for levelA
        // taken from _levels.
        if (levelB < 1)
        {
            levelB = this._table.GetLevelValue(levelA, this._levels);
        }
        return this._table.GetLevel(levelA, levelB);
    }
}
