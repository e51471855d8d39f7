/*
 * Shows a unit's details inside a hosting dialog. ShowFor clears light-dismiss dialogs and opens a
 * red full-screen host, and HostFor creates the dialog and hosts it. _InitializeDialog fills the
 * top row with the name and either an upgrade button or the alternative marker. It stacks the
 * stats panel under the reward panel. It fills the bottom row with bonuses, base stats and lists
 * of what the unit is strong or weak against. BackAction rebuilds the dialog through HostFor with
 * the same unit, and removal from the host disposes this instance.
 */
using System;
using System.Collections.Generic;
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

public sealed partial class UnitDetailDialog : UIDialog, IHostedDialog
{
    UnitData
        _unit;

    ResourceRewardPanel
        _rewardPanel;

    StatsPanel
        _statsPanel;

    public bool OnBack(IHostingDialog host)
    {
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog hosted)
    {
        // Removal disposes this instance, so returning later goes through BackAction and builds a
        // fresh dialog.
        Dispose();
    }

    public UIDialog Dialog
    {
        get { return this; }
    }

    public IHostedDialogBackAction BackAction
    {
        get
        {
            // The unit is copied into a local, so the back action rebuilds for the unit current
            // when BackAction was read.
            UnitData unit = _unit;
            return new SimpleGoBackAction(delegate(IHostingDialog host, Type dialogType) {
                HostFor(host, unit);
            }, GetType());
        }
    }

    void _InitializeDialog(UnitData unit)
    {
        // _host is used immediately, so it must already be set when this runs.
        _host.Title = unit.Name;
        _unit = unit;

        UIWidget _topRow = DialogObject.GetChild<UIWidget>(StringTable.Get(-474632861), StringTable.Get(-474624463), StringTable.Get(-474647665));
        _topRow.transform.localPosition = new Vector3(0, _host.ViewRect.height / 2, 0);
        _topRow.GetChild<UILabel>(StringTable.Get(-474654268), StringTable.Get(-474622391)).text = _unit.Name;
        // An upgrade is offered only while the level is below both limits. Example: limits 5 and
        // 10 with level 4 shows the button labelled with 5; at level 5 the button is hidden and
        // the other child is shown.
        if (_unit.level < UnitLayoutData.Current.GetUnitCount(_unit.stateId) && _unit.level < LevelTable2.Current.GetLevelCount(_unit.unitId))
        {
            _topRow.GetChild<UILabel>(StringTable.Get(-474654268), StringTable.Get(-474676195), StringTable.Get(-474624785)).text = TextHelper.FormatLocalized(StringTable.Get(-474675986), new object[] { _unit.level + 1 });
            _topRow.GetChild(StringTable.Get(-474654268), StringTable.Get(-474676195)).GetEventListener().onClick = _OnUpgradeClicked;
        }
        else
        {
            _topRow.GetChild(StringTable.Get(-474654268), StringTable.Get(-474676195)).SetActive(false);
            _topRow.GetChild(StringTable.Get(-474654268), StringTable.Get(-474669368)).SetActive(true);
        }

        _rewardPanel = new ResourceRewardPanel(DialogObject.GetChild<UIWidget>(StringTable.Get(-474632861), StringTable.Get(-474647665), StringTable.Get(-474638029)));
        _rewardPanel.SetRewardData(unit);
        _statsPanel = new StatsPanel(DialogObject.GetChild<UIWidget>(StringTable.Get(-474632861), StringTable.Get(-474647665), StringTable.Get(-474639957)));
        _statsPanel.Unit(unit);
        // The stats panel sits under the reward panel with a 40-unit gap: reward at y 100, height
        // 200, puts stats at y -140.
        _statsPanel.Widget().transform.localPosition = _rewardPanel.GetContainer().transform.localPosition - Vector3.up * (_rewardPanel.GetContainer().height + 40);

        UIWidget _bottomRow = DialogObject.GetChild<UIWidget>(StringTable.Get(-474633031), StringTable.Get(-474648953));
        _bottomRow.transform.localPosition = new Vector3(0, _host.ViewRect.height / 2, 0);
        _bottomRow.GetChild<UILabel>(StringTable.Get(-474661536), StringTable.Get(-474622391)).text = _unit.Name;
        _bottomRow.GetChild<UILabel>(StringTable.Get(-474661536), StringTable.Get(-474622568)).text = TextHelper.FormatLocalized(StringTable.Get(-474650868), new object[] { _unit.level });
        _bottomRow.GetChild<Mineria.GUI.UIPrefabLoader>(StringTable.Get(-474661536)).Prefab = _unit.visual.portraitPrefab;

        // From here _bottomRow names the inner child, so the lookups and size changes below apply
        // to it; a 1920-wide screen gives width 1096.
        _bottomRow = _bottomRow.GetChild<UIWidget>(StringTable.Get(-474676023));
        _bottomRow.width = (int) (AppEnvironment.GetManualScreenSize().x - 824);

        UILabel _attackBonus = _bottomRow.GetChild<UILabel>(StringTable.Get(-474652740), StringTable.Get(-474639924));
        if (_unit.attack > 0)
        {
            // The bonus is shown as a percentage: 0.25 is passed to the format as 25.
            _attackBonus.text = string.Format(StringTable.Get(-474650345), _unit.attack * 100);
        }
        else
        {
            _attackBonus.text = StringTable.Get(-474676004);
            _attackBonus.color = Color.gray;
        }

        if (_unit.heroTemplate.IsSuicide)
        {
            // Base values are the template stat divided by one plus the bonus: attack power 150
            // with bonus 0.5 shows 100. Units flagged IsSuicide show attack power and swap the
            // caption key; the others show DPS.
            _bottomRow.GetChild<UILabel>(StringTable.Get(-474652740), StringTable.Get(-474640052)).text = ((float) _unit.heroTemplate.Attack_Power / (1 + _unit.attack)).ToString(StringTable.Get(-474652790));
            _bottomRow.GetChild<UILocalize>(StringTable.Get(-474652740), StringTable.Get(-474622391)).key = StringTable.Get(-474676011);
        }
        else
        {
            _bottomRow.GetChild<UILabel>(StringTable.Get(-474652740), StringTable.Get(-474640052)).text = (_unit.heroTemplate.DPS / (1 + _unit.attack)).ToString(StringTable.Get(-474652790));
        }

        UILabel _speedBonus = _bottomRow.GetChild<UILabel>(StringTable.Get(-474654488), StringTable.Get(-474639924));
        if (_unit.speed > 0)
        {
            _speedBonus.text = string.Format(StringTable.Get(-474650345), _unit.speed * 100);
        }
        else
        {
            _speedBonus.text = StringTable.Get(-474676004);
            _speedBonus.color = Color.gray;
        }
        // The health figure is divided by the speed bonus, and defense below by the defense bonus.
        _bottomRow.GetChild<UILabel>(StringTable.Get(-474654488), StringTable.Get(-474640052)).text = (_unit.heroTemplate.Health / (1 + _unit.speed)).ToString(StringTable.Get(-474631807));

        UILabel _defenseBonus = _bottomRow.GetChild<UILabel>(StringTable.Get(-474676035), StringTable.Get(-474639924));
        if (_unit.defense > 0)
        {
            _defenseBonus.text = string.Format(StringTable.Get(-474650345), _unit.defense * 100);
        }
        else
        {
            _defenseBonus.text = StringTable.Get(-474676004);
            _defenseBonus.color = Color.gray;
        }
        _bottomRow.GetChild<UILabel>(StringTable.Get(-474676035), StringTable.Get(-474640052)).text = ((float) _unit.heroTemplate.Defense / (1 + _unit.defense)).ToString(StringTable.Get(-474631807));

        List<string> _strongAgainst = new List<string>();
        List<string> _weakAgainst = new List<string>();

        // The loop runs over the LevelTable2 level count but reads the player's tiles at (i, 0),
        // comparing only tiles whose unit template bonus is 7 or 21.
        for (int i = 0; i < LevelTable2.Current.Levels.Length; i++)
        {
            UnitData other = Player.Current.GetTile(i, 0);
            if (other.unitTemplate.Bonus == 7L || other.unitTemplate.Bonus == 21L)
            {
                // The weak test runs only when the strong test fails, so each tile lands in at
                // most one list and may land in neither.
                if (_unit.heroTemplate.DefaultAttackInfo.Power < _unit.heroTemplate.GetDamageForLevel(MarchCommandFactory.ToEnemyUnitId(other.unitId))
                    || other.heroTemplate.DefaultAttackInfo.Power > other.heroTemplate.GetDamageForLevel(MarchCommandFactory.ToEnemyUnitId(_unit.unitId)))
                {
                    _strongAgainst.Add(other.Name);
                }
                else if (_unit.heroTemplate.DefaultAttackInfo.Power > _unit.heroTemplate.GetDamageForLevel(MarchCommandFactory.ToEnemyUnitId(other.unitId))
                    || other.heroTemplate.DefaultAttackInfo.Power < other.heroTemplate.GetDamageForLevel(MarchCommandFactory.ToEnemyUnitId(_unit.unitId)))
                {
                    _weakAgainst.Add(other.Name);
                }
            }
        }

        for (int i = 0; i < FormationTable.Current.Levels.Length; i++)
        {
            // A second pass reads formation cells at (i, 1), skips null cells, and applies the
            // same tests using the map object's Id and Footprint.
            MapObjectData mapObject = FormationTable.Current.GetCell((long) i, 1L);
            if (mapObject != null)
            {
                if (_unit.heroTemplate.DefaultAttackInfo.Power < _unit.heroTemplate.GetDamageForLevel(mapObject.Id)
                    || mapObject.Footprint.DefaultAttackInfo.Power > mapObject.Footprint.GetDamageForLevel(_unit.unitId))
                {
                    _strongAgainst.Add(mapObject.Name);
                }
                else if (_unit.heroTemplate.DefaultAttackInfo.Power > _unit.heroTemplate.GetDamageForLevel(mapObject.Id)
                    || mapObject.Footprint.DefaultAttackInfo.Power < mapObject.Footprint.GetDamageForLevel(_unit.unitId))
                {
                    _weakAgainst.Add(mapObject.Name);
                }
            }
        }

        UIWidget _strongWidget = _FillNameList(_strongAgainst, _bottomRow.GetChild(StringTable.Get(-474676081)));
        UIWidget _weakWidget = _FillNameList(_weakAgainst, _bottomRow.GetChild(StringTable.Get(-474676072)));
        // The weak list is moved below the strong one by half their summed heights: heights 128
        // and 176 put it 152 lower.
        _weakWidget.transform.localPosition = _strongWidget.transform.localPosition - Vector3.up * ((_strongWidget.height + _weakWidget.height) / 2);
        // 256 is two base heights of 128, so the row grows only by the lists' extra height: 128 +
        // 176 - 256 = 48.
        _bottomRow.height += _strongWidget.height + _weakWidget.height - 256;
    }

    UIWidget _FillNameList(List<string> names, GameObject container)
    {
        string text = string.Empty;
        for (int i = 0; i < names.Count; i++)
        {
            // The separator is added only once text is non-empty, so a leading empty name adds no
            // separator before the next one. An empty list leaves the label blank.
            if (!string.IsNullOrEmpty(text))
                text += StringTable.Get(-474676073);
            text += names[i];
        }

        UILabel label = container.GetChild<UILabel>(StringTable.Get(-474632861), StringTable.Get(-474624897));
        label.text = text;

        UIWidget widget = container.GetComponent<UIWidget>();
        // Height is at least 128, otherwise printed height plus 48. A printed height of 150 gives
        // 198, and the widget moves down by the 70 it grew.
        widget.height = (int) Mathf.Max(128, label.printedSize.y + 48);
        widget.transform.localPosition -= Vector3.up * (widget.height - 128);
        return widget;
    }

    /// <summary>
    /// Opens the tech tree that holds this unit's upgrade tech, with that tech selected.
    /// </summary>
    void _OnUpgradeClicked(GameObject sender)
    {
        UnitLayoutData layout = UnitLayoutData.Current;
        // techId stays -1 when no formation's first entry matches, and the last match wins because
        // the loop never breaks.
        int techId = -1;
        for (int i = 0; i < layout.Formations.Length; i++)
        {
            if (layout.Formations[i] != null && layout.Formations[i].Length > 0 && layout.Formations[i][0].bonusTypeId == _unit.stateId)
            {
                techId = layout.Formations[i][0].techId;
            }
        }
        // The first of Slots, Reserves and EliteSlots that contains techId is used; Slots is the
        // fallback when none does.
        int[][] tree = layout.Slots;
        foreach (int[][] candidate in new int[][][] { layout.Slots, layout.Reserves, layout.EliteSlots })
        {
            if (candidate != null && Array.Exists(candidate, row => row != null && Array.IndexOf(row, techId) >= 0))
            {
                tree = candidate;
                break;
            }
        }
        TechTreeDialog.OpenForTech(_host, tree, techId);
    }

    protected override void _DestroyDialog()
    {
        // Both panels are destroyed and their fields cleared before the base dialog is destroyed.
        ResourceHelper.DestroyAndClear<ResourceRewardPanel>(ref _rewardPanel);
        ResourceHelper.DestroyAndClear<StatsPanel>(ref _statsPanel);

        base._DestroyDialog();
    }

    public static UnitDetailDialog ShowFor(UnitData unit)
    {
        // Light-dismiss dialogs are cleared before the full-screen host opens.
        UIDialog.ClearLightDismissDialogs();

        FullScreenDialog host = FullScreenDialog.ShowRed();
        return HostFor(host, unit);
    }

    public static UnitDetailDialog HostFor(IHostingDialog host, UnitData unit)
    {
        // The dialog is built from the "PopupDialogs" prefab inside the given host, with the unit
        // passed on for initialization.
        UnitDetailDialog dialog = UIDialog.CreateDialog<UnitDetailDialog>(host, "PopupDialogs", unit);
        host.HostDialog(dialog);
        return dialog;
    }
}
