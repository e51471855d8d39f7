/*
 * Keeps the battle resource counters in step with the units of a battle. The constructor binds
 * displays to named children and subscribes to the engine's unit collection and to the player's
 * resources. Added units are sorted into loot and honor dictionaries and subscribed for property
 * changes. Each change recomputes the loot or honor total and queues a context whose Apply writes
 * the result on a later update, after checking that the tracker is not disposed. Disposal removes
 * every subscription and destroys the displays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
public sealed partial class HonorTracker : DisposableObject
{
    /// <summary>
    /// Present only when root has the matching child; every write to it checks for null first.
    /// </summary>
    private ResourceDisplay _resourceDisplay;
    /// <summary>
    /// Created only when resources is non-null and the child exists.
    /// </summary>
    private PlayerResourceDisplay _playerDisplay;
    private IBattleContext _battle;
    private IPlayerResources _resources;
    private bool _hideCounts;
    /// <summary>
    /// Both dictionaries are keyed by UnitID, so each unit is subscribed once and can be
    /// unsubscribed on disposal. A unit may be in both.
    /// </summary>
    private Dictionary<int, IArmyUnit> _lootUnits;
    private Dictionary<int, IArmyUnit> _honorUnits;
    /// <summary>
    /// resources may be null, but battle may not, since its Engine is subscribed at once.
    /// </summary>
    public HonorTracker(IPlayerResources resources, GameObject root, IBattleContext battle, bool hideCounts)
    {
        GameObject child = root.GetChild(StringTable.Get(-474628046));
        if (child != null)
        {
            this._resourceDisplay = new ResourceDisplay(child);
            this._resourceDisplay.SetCountVisible(!hideCounts);
        }
        if (resources != null)
        {
            child = root.GetChild(StringTable.Get(-474628087));
            if (child != null)
            {
                this._playerDisplay = new PlayerResourceDisplay(resources, child);
                this._playerDisplay.SetCountVisible(!hideCounts);
            }
            this._resources = resources;
            this._resources.PropertyChanged += this._OnResourcesPropertyChanged;
        }
        this._lootUnits = new Dictionary<int, IArmyUnit>();
        this._honorUnits = new Dictionary<int, IArmyUnit>();
        this._hideCounts = hideCounts;
        this._battle = battle;
        this._battle.Engine.CollectionChanged += this._OnUnitsChanged;
    }
    /// <summary>
    /// Adds to the first three counters. The next loot update overwrites them with the loot totals.
    /// </summary>
    public void AddCounters(long first, long second, long third)
    {
        if (!IsDisposed && this._resourceDisplay != null)
        {
            this._resourceDisplay.SetFirstValue(this._resourceDisplay.GetFirstValue() + first);
            this._resourceDisplay.SetSecondValue(this._resourceDisplay.GetSecondValue() + second);
            this._resourceDisplay.SetThirdValue(this._resourceDisplay.GetThirdValue() + third);
        }
    }
    /// <summary>
    /// The loot total is rebuilt from all tracked loot units each time, skipping units without
    /// BuildingData.
    /// </summary>
    private void _UpdateLoot()
    {
        if (!IsDisposed)
        {
            LootUpdateContext context = new LootUpdateContext();
            context.owner = this;
            context.loot = new ResourceLoot();
            foreach (IArmyUnit unit in this._lootUnits.Values)
            {
                if (unit.BuildingData != null)
                {
                    context.loot.Increase(unit.BuildingData.Loot);
                }
            }
            UpdateManager.BeginInvoke(new Action(context.Apply));
        }
    }
    /// <summary>
    /// Nothing is computed while counts are hidden.
    /// </summary>
    private void _UpdateHonor()
    {
        if (!IsDisposed && !this._hideCounts)
        {
            HonorUpdateContext context = new HonorUpdateContext();
            context.owner = this;
            context.honorTotal = 0f;
            foreach (IArmyUnit unit in this._honorUnits.Values)
            {
                context.honorTotal = context.honorTotal + unit.Honor;
            }
            if (this._resources != null)
            {
                // The total is unit honor minus the player's rounded honor, never below 0. E.g.
                // units with 30.4 and 20 give 50.4; player honor 12.6 rounds to 13, leaving 37.4,
                // which Apply shows as 37.
                context.honorTotal = Mathf.Max(0f, context.honorTotal - Mathf.RoundToInt(this._resources.Honor));
            }
            UpdateManager.BeginInvoke(new Action(context.Apply));
        }
    }
    private void _OnUnitsChanged(object sender, CollectionChangedEventArgs e)
    {
        // Only Add and Remove are handled; other collection actions change nothing here.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                this._AddUnits(e.NewItems as List<IUnitState>);
                break;
            case NotifyCollectionChangedAction.Remove:
                this._RemoveUnits(e.OldItems as List<IUnitState>);
                break;
        }
    }
    private void _AddUnits(List<IUnitState> units)
    {
        foreach (IUnitState state in units)
        {
            IArmyUnit unit = state as IArmyUnit;
            // Only units tagged 2 that are IArmyUnit are tracked.
            if (state.UnitTag == 2 && unit != null)
            {
                // Loot is tracked for base units carrying loot data, once per UnitID.
                if (MarchCommandFactory.IsBaseUnit(unit) && unit.BuildingData != null && unit.BuildingData.Loot != null && !this._lootUnits.ContainsKey(state.UnitID))
                {
                    unit.PropertyChanged += this._OnLootUnitPropertyChanged;
                    this._lootUnits.Add(state.UnitID, unit);
                    this._UpdateLoot();
                }
                // Honor is tracked for living units that carry honor or are army stations. A
                // station with zero honor is tracked but does not trigger a recompute.
                if (unit.Honor > 0f || unit.ArmyUnitInfo.IsArmyStation)
                {
                    if (!this._honorUnits.ContainsKey(state.UnitID) && unit.Health > (Fix64)0)
                    {
                        unit.PropertyChanged += this._OnHonorUnitPropertyChanged;
                        this._honorUnits.Add(state.UnitID, unit);
                        if (unit.Honor > 0f)
                        {
                            this._UpdateHonor();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only honor units are dropped here. Loot units stay tracked and subscribed until disposal, so
    /// their loot stays in the totals. Removing an honor unit does not recompute the total.
    /// </summary>
    private void _RemoveUnits(List<IUnitState> units)
    {
        foreach (IUnitState state in units)
        {
            IArmyUnit unit = null;
            if (this._honorUnits.TryGetValue(state.UnitID, out unit))
            {
                unit.PropertyChanged -= this._OnHonorUnitPropertyChanged;
                this._honorUnits.Remove(state.UnitID);
            }
            unit = state as IArmyUnit;
            // Losing a unit of type 0 queues a warning on the player display.
            if (unit != null && unit.UnitType == 0)
            {
                UpdateManager.BeginInvoke(new Action(this._ShowWarning));
            }
        }
    }
    private void _OnHonorUnitPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection names = new PropertyNameCollection(e);
        if (names.Contains(StringTable.Get(-474628072)))
        {
            this._UpdateHonor();
        }
    }
    private void _OnResourcesPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection names = new PropertyNameCollection(e);
        if (names.Contains(StringTable.Get(-474628072)))
        {
            this._UpdateHonor();
        }
    }
    private void _OnLootUnitPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection names = new PropertyNameCollection(e);
        // Any of the three named properties triggers a full loot recompute.
        if (names.Contains(StringTable.Get(-474628076), StringTable.Get(-474627846), StringTable.Get(-474627896)))
        {
            this._UpdateLoot();
        }
    }
    protected override void _DisposeInternal()
    {
        // All subscriptions are removed before the displays are destroyed. Apply calls already
        // queued see IsDisposed and do nothing.
        this._battle.Engine.CollectionChanged -= this._OnUnitsChanged;
        if (this._resources != null)
        {
            this._resources.PropertyChanged -= this._OnResourcesPropertyChanged;
        }
        foreach (IArmyUnit unit in this._lootUnits.Values)
        {
            unit.PropertyChanged -= this._OnLootUnitPropertyChanged;
        }
        this._lootUnits.Clear();
        foreach (IArmyUnit unit in this._honorUnits.Values)
        {
            unit.PropertyChanged -= this._OnHonorUnitPropertyChanged;
        }
        this._honorUnits.Clear();
        ResourceHelper.DestroyAndClear<ResourceDisplay>(ref this._resourceDisplay);
        ResourceHelper.DestroyAndClear<PlayerResourceDisplay>(ref this._playerDisplay);
    }
    private void _ShowWarning()
    {
        if (!IsDisposed && this._playerDisplay != null)
        {
            this._playerDisplay.SetWarning(true);
        }
    }
    private sealed partial class HonorUpdateContext
    {
        /// <summary>
        /// Computed when the context is created; Apply only shows it.
        /// </summary>
        internal float honorTotal;
        internal HonorTracker owner;
        /// <summary>
        /// Shows the honor total as the display's count.
        /// </summary>
        internal void Apply()
        {
            if (!owner.IsDisposed && owner._resourceDisplay != null)
            {
                // The cast drops any fraction, e.g. 37.4 becomes 37.
                owner._resourceDisplay.SetFourthValue((long)honorTotal);
            }
        }
    }
    private sealed partial class LootUpdateContext
    {
        /// <summary>
        /// A fresh ResourceLoot summed at creation, so later changes need a new context.
        /// </summary>
        internal ResourceLoot loot;
        internal HonorTracker owner;
        /// <summary>
        /// Shows the loot still held by the buildings on the three counters.
        /// </summary>
        internal void Apply()
        {
            if (!owner.IsDisposed && owner._resourceDisplay != null)
            {
                owner._resourceDisplay.SetFirstValue(loot.Crystal);
                owner._resourceDisplay.SetSecondValue(loot.Mithril);
                owner._resourceDisplay.SetThirdValue(loot.Gold);
            }
        }
    }
}
