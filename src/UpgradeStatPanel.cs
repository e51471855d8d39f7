using System.Collections.Generic;
using Mineria.Data;
using SH.Model;
using UnityEngine;

/// <summary>
/// Lists the percentage gain of each stat from a unit's current level to the next, stacked downward
/// inside the parent widget.
/// </summary>
public sealed class UpgradeStatPanel : DisposableObject
{
  List<LabeledTextControl> _statStack;
  UIWidget _parentWidget;
  UnitData _currentUnit;

  public UpgradeStatPanel(UIWidget parent)
  {
    _parentWidget = parent;
    _statStack = new List<LabeledTextControl>();
  }

  public UIWidget GetWidget()
  {
    return _parentWidget;
  }

  public UnitData GetUnit()
  {
    return _currentUnit;
  }
  /// <summary>
  /// Setting a unit rebuilds the list at once, so the unit must not be null.
  /// </summary>
  public void SetUnit(UnitData unit)
  {
    _currentUnit = unit;
    this.Rebuild();
  }

  protected override void _DisposeInternal()
  {
    ClearStats();
  }

  void ClearStats()
  {
    for (int i = 0; i < _statStack.Count; i++)
    {
      ResourceHelper.DestroyObject(_statStack[i]);
    }

    _statStack.Clear();
  }

  void Rebuild()
  {
    // Old rows are destroyed first, so repeated SetUnit calls never add up rows.
    ClearStats();

    // At the maximum level no rows are added, and the widget shrinks to its base height.
    if (_currentUnit.level < LevelTable2.Current.GetLevelCount(_currentUnit.unitId))
    {
      var upgrade = Player.Current.GetTile(_currentUnit.unitId, _currentUnit.level + 1);

      // Only increases are listed. Each value is a fraction of the current stat: DPS 200 → 250
      // gives 0.25, shown as ▲25%.
      if (upgrade.heroTemplate.DPS > _currentUnit.heroTemplate.DPS)
      {
        AddStat(Localization.Get("BonusDamage"), (upgrade.heroTemplate.DPS - _currentUnit.heroTemplate.DPS) * 1f / _currentUnit.heroTemplate.DPS);
      }

      if (upgrade.heroTemplate.Health > _currentUnit.heroTemplate.Health)
      {
        AddStat(Localization.Get("BonusHealth"), (float)(upgrade.heroTemplate.Health - _currentUnit.heroTemplate.Health) / (float)_currentUnit.heroTemplate.Health);
      }

      if (upgrade.heroTemplate.Defense > _currentUnit.heroTemplate.Defense)
      {
        // Defense is worked out in Fix64 and converted to float only for display.
        AddStat(Localization.Get("BonusDefense"), (float)((upgrade.heroTemplate.Defense - _currentUnit.heroTemplate.Defense) * (Fix64)1f / _currentUnit.heroTemplate.Defense));
      }

      if (upgrade.experience > _currentUnit.experience)
      {
        AddStat(Localization.Get("BonusResource") + StringTable.igx(-474651054), (float)(upgrade.experience - _currentUnit.experience) / (float)_currentUnit.experience);
      }

      if (upgrade.unitTemplate.Crystal > _currentUnit.unitTemplate.Crystal)
      {
        AddStat(Localization.Get(StringTable.igx(-474650292)) + StringTable.igx(-474651054), (float)(upgrade.unitTemplate.Crystal - _currentUnit.unitTemplate.Crystal) / (float)_currentUnit.unitTemplate.Crystal);
      }
      if (upgrade.unitTemplate.Mithril > _currentUnit.unitTemplate.Mithril)
      {
        AddStat(Localization.Get(StringTable.igx(-474650322)) + StringTable.igx(-474651054), (float)(upgrade.unitTemplate.Mithril - _currentUnit.unitTemplate.Mithril) / (float)_currentUnit.unitTemplate.Mithril);
      }
      if (upgrade.unitTemplate.Gold > _currentUnit.unitTemplate.Gold)
      {
        AddStat(Localization.Get(StringTable.igx(-474650360)) + StringTable.igx(-474651054), (float)(upgrade.unitTemplate.Gold - _currentUnit.unitTemplate.Gold) / (float)_currentUnit.unitTemplate.Gold);
      }
      if (upgrade.unitTemplate.Tokens > _currentUnit.unitTemplate.Tokens)
      {
        AddStat(Localization.Get(StringTable.igx(-474650583)), (float)(upgrade.unitTemplate.Tokens - _currentUnit.unitTemplate.Tokens) / (float)_currentUnit.unitTemplate.Tokens);
      }
    }

    // Rows are placed from y = -98 downward, each centred on its own height. Two 40-high rows sit
    // at -118 and -158, which leaves currY at -178.
    int currY = -98;
    for (int i = 0; i < _statStack.Count; i++)
    {
      _statStack[i].UIObject.transform.localPosition = new Vector3(0, currY - _statStack[i].GetWidget().height / 2);
      currY -= _statStack[i].GetWidget().height;
    }

    // With currY at -178 the height is 210, which gives 32 units of margin beyond the stacked
    // rows.
    _parentWidget.height = 32 - currY;
  }

  void AddStat(string category, float value)
  {
    LabeledTextControl newItem = new LabeledTextControl(_parentWidget.gameObject);
    newItem.SetTitle(category);
    // The value is printed without rounding, so 0.25 shows as ▲25%.
    newItem.SetValue(string.Format("\u25B2{0}%", value * 100));
    newItem.SetValueColor(GameViewHelper.GetGreenColor());
    _statStack.Add(newItem);
  }
}
