/*
 * Fills a two-row info panel that compares two technology levels. The first row shows how far
 * next's minimum bonus rises over current's, and the second shows next's description. next must be
 * non-null.
 */
using System.Collections.Generic;

public sealed class DifferenceTooltip : InfoRowsPanel
{
    public DifferenceTooltip(UIWidget widget)
        : base(widget)
    { }

    public void ShowDifference(Technology current, Technology next)
    {
        Dictionary<string, string> rows = new Dictionary<string, string>();
        string bonusTitle = Localization.Get(StringTable.igx(-474651037));
        string bonusFormat = StringTable.igx(-474630258);
        int difference;
        // For example, current 5 and next 12 give 7. With no current, the full 12 is shown.
        if (current != null)
        {
            difference = next.bonus.MinValue - current.bonus.MinValue;
        }
        else
        {
            difference = next.bonus.MinValue;
        }
        rows.Add(bonusTitle, string.Format(bonusFormat, difference));
        rows.Add(Localization.Get(StringTable.igx(-474651063)) + StringTable.igx(-474651054), next.Description);
        SetRows(rows);
    }
}
