/// <summary>
/// A skill id and experience pair; the level, template and maximum level are looked up on
/// ItemGrid.Current at each read, with the level counted from experience.
/// </summary>
public sealed class SkillProgress
{
   [StringKey("A")]
   public int skillId;

   [StringKey("B")]
   public long experience;

   public SkillProgress()
   {
   }

   public UnitTemplate Info
   {
      get { return ItemGrid.Current.GetEntry(skillId, Level); }
   }

   public int Level
   {
      get { return ItemGrid.Current.CountReached(skillId, experience); }
   }

   public int MaxLevel
   {
      get { return ItemGrid.Current.GetRowLength(skillId); }
   }
}
