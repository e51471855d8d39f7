/*
 * Control for one troop type in a building's list. It shows the unit through a TroopDetail child
 * and grays itself out when the unit cannot be trained. A click on its root raises the selected
 * event and a click on its deselect child raises the deselected event. Listeners register through
 * the Add/Remove pairs, and _DisposeInternal disposes both events and the detail before calling
 * the base.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Entry showing a single troop type of a building and whether it can be trained
/// </summary>
public sealed class TroopEntryControl : UIControl
{
    #region Fields

    private TroopDetail mTroopDetail;
    private Building mBuilding;
    private UnitData mUnit;
    private DisposableEvent mSelected = new DisposableEvent();
    private DisposableEvent mDeselected = new DisposableEvent();

    #endregion

    #region Methods

    public TroopEntryControl(GameObject gameObject, Building building, UnitData unit)
      : base(StringTable.Get(-474650978), gameObject)
    {
        this.mBuilding = building;
        this.mUnit = unit;
        this.mTroopDetail = new TroopDetail(this.UIObject.GetChild(StringTable.Get(-474636113)));
        this.UIObject.GetEventListener().onClick = this._HandleOnClick;
        this.UIObject.GetChild(StringTable.Get(-474636089)).GetEventListener().onClick = this._HandleOnDeselectClick;
        this._UpdateDisplay();
    }

    public UnitData GetTroopInfo()
    {
        return this.mUnit;
    }

    public bool IsOwnedByPlayer()
    {
        // True only when both are set and the building type equals the unit template's Bonus.
        return this.mBuilding != null && this.mUnit != null && this.mBuilding.BuildingType == this.mUnit.unitTemplate.Bonus;
    }

    public void AddSelectedHandler(EventHandler handler)
    {
        this.mSelected.Register(handler);
    }

    public void RemoveSelectedHandler(EventHandler handler)
    {
        this.mSelected.Unregister(handler);
    }

    public void AddDeselectedHandler(EventHandler handler)
    {
        this.mDeselected.Register(handler);
    }

    public void RemoveDeselectedHandler(EventHandler handler)
    {
        this.mDeselected.Unregister(handler);
    }

    protected override void _DisposeInternal()
    {
        this.mDeselected.Dispose();
        this.mSelected.Dispose();
        ResourceHelper.DestroyAndClear(ref this.mTroopDetail);
        base._DisposeInternal();
    }

    /// <summary>
    /// Updates the display
    /// </summary>
    private void _UpdateDisplay()
    {
        // Called even when mUnit is null, before the null check below.
        this.mTroopDetail.SetUnit(this.mUnit);
        if (this.mUnit != null)
        {
            this.UIObject.GetComponent<UIPrefabLoader>().Prefab = this.mUnit.visual.PrefabForCurrentVersion;
            // Level 0 locks the entry without a message. A template Reward above the building
            // level also locks it and writes which building and level are needed, for example
            // Reward 5 in a level 3 building.
            bool isLocked = this.mUnit.level == 0;
            if (!isLocked && this.mUnit.unitTemplate.Reward > this.mBuilding.Level)
            {
                isLocked = true;
                // The required building is looked up at level 1 from the template's Bonus.
                MapObjectData requiredBuilding = FormationTable.Current.GetCell(this.mUnit.unitTemplate.Bonus, 1L);
                this.UIObject.GetChild<UILabel>(StringTable.Get(-474643764)).text = TextHelper.FormatLocalized(StringTable.Get(-474650758), new object[] { requiredBuilding.Name, this.mUnit.unitTemplate.Reward });
            }
            if (isLocked)
            {
                this.UIObject.Grayscale(true);
            }
        }
    }

    private void _HandleOnClick(GameObject gameObject)
    {
        // Both events pass this control as the sender and null as the arguments.
        this.mSelected.Invoke(this, null);
    }

    private void _HandleOnDeselectClick(GameObject gameObject)
    {
        this.mDeselected.Invoke(this, null);
    }

    #endregion
}
