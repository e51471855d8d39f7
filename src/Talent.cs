/*
 * Talent with an id and an observable level; every derived value is looked up in
 * LevelTable.Current for that id. NextLevelInfo is null once Level reaches MaxLevel, and
 * IsNextLevelLocked tests the next level's requirements against the current player's main hero's
 * Stations array. Each requirement pair names an index into that array and a minimum level, and
 * all of them must hold.
 */
using Mineria.Data;

using SH.Model;

public sealed class Talent : ObservableEntity
{
    [StringKey("A")]
    public int TalentId;
    
    [Singleton]
    int level;
    [StringKey("B")]
    public int Level
    {
        get { return level; }
        // Changes raise a "Level" notification; the derived properties are computed on read, not
        // cached.
        set { this._SetProperty("Level", ref level, value); }
    }
    
    [Singleton]
    public BonusEntry Info
    {
        get { return LevelTable.Current.GetEntry(TalentId, Level); }
    }
    
    [Singleton]
    public int MaxLevel
    {
        get { return LevelTable.Current.GetEntryCount(TalentId); }
    }
    
    [Singleton]
    public int CurrentPoints
    {
        get { return LevelTable.Current.SumEntryValues(TalentId, Level); }
    }
    
    [Singleton]
    public int TotalPoints
    {
        // Same sum as CurrentPoints, but taken up to MaxLevel.
        get { return LevelTable.Current.SumEntryValues(TalentId, MaxLevel); }
    }
    
    [Singleton]
    public BonusEntry NextLevelInfo
    {
        get
        {
            BonusEntry result = null;
            // With Level 3 and MaxLevel 3 there is no next entry and the result stays null.
            if (Level < MaxLevel)
            {
                result = LevelTable.Current.GetEntry(TalentId, Level + 1);
            }
            return result;
        }
    }
    
    [Singleton]
    public bool IsNextLevelLocked 
    {
        get {
            bool result = false;
            var nextLevel = this.NextLevelInfo;
            if (nextLevel != null) {
                // Only the next level's requirements are checked; at max level the talent counts
                // as unlocked.
                result = !AllPrerequisitesMet(
                    Player.Current.MainHero.Stations,
                    nextLevel.Requirements);
            }
            return result;
        }
    }
    
    public static bool AllPrerequisitesMet(Talent[] lvls, 
                                           IntPair[] reqs) {
        // Null or empty requirements count as met; the loop stops at the first one that fails.
        bool result = true;
        if (reqs != null)
        {
            for (int i = 0; (i < reqs.Length && result); i++)
            {
                result = PrerequisiteMet(lvls, reqs[i]);
            }
        }
        return result;
    }
    public static bool PrerequisiteMet(Talent[] lvls, 
                                       IntPair req) {
        bool result = false;
        // FirstValue indexes the array and SecondValue is the minimum level: (2, 5) needs
        // lvls[2].Level ≥ 5. A null array or an index past the end fails the requirement.
        if (lvls != null && req.FirstValue < lvls.Length)
        {
            result = lvls[req.FirstValue].Level >= req.SecondValue;
        }
        return result;
    }
}
