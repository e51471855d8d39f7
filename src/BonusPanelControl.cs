/*
 * Builds a panel that shows the current player's bonus values in three stacked lists, one per
 * threshold tier. The constructor sizes the panel from the manual screen size and wraps three
 * named child widgets in EntryListView objects. It fills each list from __getBonuses (tier 2 on
 * top, tier 0 at the bottom), stacks the lists downward and sets the panel height to fit them.
 * Disposal destroys the three lists before the base control.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Container class representing a panel that lists the player's bonuses in three tiers.
/// </summary>
public sealed class BonusPanelControl : Mineria.GUI.UIControl
{
    private EntryListView _topEntries;
    private EntryListView _middleEntries;
    private EntryListView _bottomEntries;

    /// <summary>
    /// Creates and initializes the control.
    /// </summary>
    /// <param name="parent">The object that acts as the container for this component.</param>
    /// <param name="dialog">The dialog that owns this control.</param>
    public BonusPanelControl(UnityEngine.GameObject parent, Mineria.GUI.UIDialog dialog) : base(StringTable.Get(-474649977), parent)
    {
        UnityEngine.Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        UIWidget panel = MineriaExtensions.GetChild<UIWidget>(UIObject, StringTable.Get(-474624897));
        // The panel width is the screen width minus 580; a 1280-wide screen gives a 700-wide
        // panel.
        panel.width = (Int32)(screenSize.x - 580f);
        // The panel is raised by half of the screen height minus 128; a 720-high screen gives y =
        // 296.
        panel.transform.localPosition = new UnityEngine.Vector3(0f, (screenSize.y - 128f) / 2f, 0f);

        _topEntries = new EntryListView(MineriaExtensions.GetChild<UIWidget>(panel, StringTable.Get(-474649758)));
        _middleEntries = new EntryListView(MineriaExtensions.GetChild<UIWidget>(panel, StringTable.Get(-474649741)));
        _bottomEntries = new EntryListView(MineriaExtensions.GetChild<UIWidget>(panel, StringTable.Get(-474649791)));

        //- Size the lists.
        Int32 width = panel.width - 70;
        // Each list is 70 narrower than the panel, so a 700-wide panel gives 630-wide lists.
        _bottomEntries.GetOwner().width = width;
        _middleEntries.GetOwner().width = width;
        _topEntries.GetOwner().width = width;

        _topEntries.SetEntries(__getBonuses(2));
        _middleEntries.SetEntries(__getBonuses(1));
        _bottomEntries.SetEntries(__getBonuses(0));

        //- Stack the lists.
        Int32 y = -56;
        // Placement runs after all three lists are filled, so it reads their heights as they are
        // after filling. Each list goes at the current y, then y drops by that list's height plus
        // a 20 gap.
        _topEntries.GetOwner().transform.localPosition = new UnityEngine.Vector3(0f, y, 0f);
        y -= _topEntries.GetOwner().height + 20;
        _middleEntries.GetOwner().transform.localPosition = new UnityEngine.Vector3(0f, y, 0f);
        y -= _middleEntries.GetOwner().height + 20;
        _bottomEntries.GetOwner().transform.localPosition = new UnityEngine.Vector3(0f, y, 0f);
        y -= _bottomEntries.GetOwner().height + 20;
        // The height is 32 plus the whole stacked extent. With list heights 100, 80 and 60, the
        // lists sit at -56, -176 and -276, y ends at -356, and the height is 388.
        panel.height = 32 - y;
    }

    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref _topEntries);
        ResourceHelper.DestroyAndClear(ref _middleEntries);
        ResourceHelper.DestroyAndClear(ref _bottomEntries);
        base._DisposeInternal();
    }

    /// <summary>
    /// Walks every catalog entry and keeps those whose Threshold equals the tier, mapping BonusId
    /// to the player's value at that index. If the player's Bonus array is null, or an id is past
    /// its end, the entry is skipped. Two entries with the same BonusId in one tier make
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    private Dictionary<Int32, Int32> __getBonuses(Int32 tier)
    {
        Dictionary<Int32, Int32> bonuses = new Dictionary<Int32, Int32>();
        foreach (CityBonus bonus in BonusCatalog.Current.entries)
        {
            if (bonus.Threshold == tier && Player.Current.Bonus != null && bonus.BonusId < Player.Current.Bonus.Length)
            {
                bonuses.Add(bonus.BonusId, Player.Current.Bonus[bonus.BonusId]);
            }
        }
        return (bonuses);
    }
}
