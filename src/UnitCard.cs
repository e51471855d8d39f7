/*
 * Card view for a talent that redraws when the talent reports a change to its points. A card built
 * with a non-zero type is a connector: it keeps that type as its lock state, ignores units and
 * never redraws. On each refresh, graying follows the talent's next-level lock.
 */
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI;

public sealed class UnitCard : UIControl
{
  /// <summary>
  /// Type 0 is a talent card; a negative type is a connector, kept as the lock state.
  /// </summary>
  public UnitCard(UnityEngine.GameObject parent, int type)
    : base(type == 0 ? "UnitCard" : "UnitCardConnector", parent)
  {
    this.lockState = type;
  }

  public int GetLockState()
  {
    return this.lockState;
  }

  public bool IsGrayed()
  {
    return this.grayed;
  }

  public void SetGrayed(bool value)
  {
    this.grayed = value;
    base.UIObject.Grayscale(this.grayed);
  }

  public Talent GetUnit()
  {
    return this.unit;
  }

  public void SetUnit(Talent value)
  {
    // Connectors never hold a unit, so nothing is subscribed for them.
    if (this.lockState != 0)
    {
      return;
    }
    // The handler moves from the old talent to the new one, so only the current unit can trigger a
    // refresh.
    if (this.unit != null)
    {
      this.unit.PropertyChanged -= this.OnUnitPropertyChanged;
    }
    this.unit = value;
    if (this.unit != null)
    {
      this.unit.PropertyChanged += this.OnUnitPropertyChanged;
    }
    this.RefreshCard();
  }

  protected override void _DisposeInternal()
  {
    // Clearing the unit removes the handler before the control is torn down.
    this.SetUnit(null);
    base._DisposeInternal();
  }

  public void RefreshCard()
  {
    if (this.unit == null || this.lockState != 0)
    {
      return;
    }
    // Sets the icon prefab, the name and the current/total points text, then re-anchors the
    // layout, shows two child objects, hides a third and grays the card when the next level is
    // locked.
    base.UIObject.GetComponent<UIPrefabLoader>().Prefab = this.unit.Info.IconPrefab;
    base.UIObject.GetChild<UILabel>(StringTable.Get(-474622391)).text = this.unit.Info.Name;
    base.UIObject.GetChild<UILabel>(StringTable.Get(-474622568)).text = string.Format(StringTable.Get(-474625815), this.unit.CurrentPoints, this.unit.TotalPoints);
    WidgetLayoutHelper.ResetAnchors(base.UIObject);
    base.UIObject.GetChild(StringTable.Get(-474622568)).SetActive(true);
    base.UIObject.GetChild(StringTable.Get(-474641834)).SetActive(true);
    base.UIObject.GetChild(StringTable.Get(-474624496)).SetActive(false);
    this.SetGrayed(this.unit.IsNextLevelLocked);
  }

  private void OnUnitPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Only a change notification that names the points entry refreshes the card; it is the same
    // string-table entry used to find the points label.
    PropertyNameCollection names = new PropertyNameCollection(e);
    if (names.Contains(new object[]
    {
      StringTable.Get(-474622568)
    }))
    {
      this.RefreshCard();
    }
  }

  private int lockState;

  private bool grayed;

  private Talent unit;
}
