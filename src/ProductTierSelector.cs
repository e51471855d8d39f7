using UnityEngine;

/// <summary>
/// Level list widget for a building slot.
/// </summary>
public sealed class ProductTierSelector : InfoRowsPanel
{
    /// <summary>
    /// The selected slot.
    /// </summary>
    BuildingSlot m_Skill;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductTierSelector"/> class.
    /// </summary>
    /// <param name="container">Container.</param>
    public ProductTierSelector(UIWidget container) : base(container) { }

    /// <summary>
    /// Gets the selected slot.
    /// </summary>
    /// <returns>The selected slot.</returns>
    public BuildingSlot GetSelectedTier()
    {
        return this.m_Skill;
    }

    /// <summary>
    /// Sets the selected slot.
    /// </summary>
    /// <param name="value">The slot.</param>
    public void SetSelectedTier(BuildingSlot value)
    {
        this.m_Skill = value;
        if (this.m_Skill != null)
        {
            // The dictionary keys carry "Level i/n", so they stay unique. For example, 3 entries
            // give Level1/3, Level2/3 and Level3/3.
            var wContent = UnitLayoutData.Current.Formations[this.m_Skill.BuildingId];
            var lSource = new System.Collections.Generic.Dictionary<string, string>();
            for (int i = 0; i < wContent.Length; lSource.Add(string.Format("Level{0}/{1}", (i + 1), wContent.Length), wContent[i].Description), i++) { }
            this.SetRows(lSource);
            // Levels are 1-based while rows are 0-based; level 0 highlights nothing.
            if (this.m_Skill.Level > 0)
            {
                this.GetRows()[this.m_Skill.Level - 1].SetButtonDisabled(true);
            }
        }
    }
}
