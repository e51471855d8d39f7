/*
 * Represents one building placed in a city and runs its timed lifecycle: building and upgrading,
 * repair, demolition, troop training and healing queues, resource production and harvest, energy
 * amortization, and technology research. Player actions follow one pattern. Each checks state and
 * costs, sends a numbered UserBatchCommand carrying the city id and building id, flushes dialogs,
 * and deducts gems or city resources locally. It then changes fields inside BeginUpdate/EndUpdate
 * and usually calls UpdateState. UpdateState is the periodic tick: it finishes expired timers,
 * interpolates repair health, advances research, takes finished troops off the queue by moving
 * LastHarvest forward, and turns tower weapons. Most derived values (Info, MaxLevel, NextLevelInfo
 * and the costs) are read through Parent, so nearly every member needs Parent to be set.
 */
using Mineria.Data;
using Mineria.Utils;

using SH.Model;
using SH.Protocol;

using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Instanced building in user
/// </summary>
public sealed partial class Building : ObservableEntity
{
	/// <summary>
	/// id
	/// </summary>
	[StringKey("A")]
	public Int64 BuildingId;

	/// <summary>
	/// Building type
	/// </summary>
	[StringKey("B")]
	public Int64 BuildingType;

	/// <summary>
	/// State
	/// <para>-1 : Pending</para>
	/// <para>0 : For build. frame</para>
	/// <para>1 : Completed</para>
	/// <para>2 : Repairing</para>
	/// </summary>
	[Singleton]
	private Int64 state;

	/// <summary>
	/// The setter does nothing when the value is unchanged. Otherwise it captures the old value
	/// before the property call, so that Parent.OnBuildingStateChanged receives both the old and
	/// new codes; with no Parent the change is still applied.
	/// </summary>
	[StringKey("C")]
	public Int64 State
	{
		get
		{
			return state;
		}
		set
		{
			if (state != value)
			{
				var old = state;

				_SetProperty(StringTable.Get(-474635800), ref state, value);

				if (Parent != null)
					Parent.OnBuildingStateChanged(this, old, value);
			}
		}
	}

	/// <summary>
	/// Level
	/// </summary>
	[Singleton]
	private Int64 level;

	[StringKey("D")]
	public Int64 Level
	{
		get
		{
			return level;
		}
		set
		{
			_SetProperty(StringTable.Get(-474622568), ref level, value);
		}
	}

	/// <summary>
	/// X
	/// </summary>
	[Singleton]
	private Int64 x;

	[StringKey("E")]
	public Int64 X
	{
		get
		{
			return x;
		}
		set
		{
			_SetProperty(StringTable.Get(-474620922), ref x, value);
		}
	}

	/// <summary>
	/// Y
	/// </summary>
	[Singleton]
	private Int64 y;

	[StringKey("F")]
	public Int64 Y
	{
		get
		{
			return y;
		}
		set
		{
			_SetProperty(StringTable.Get(-474657154), ref y, value);
		}
	}

	/// <summary>
	/// Upgrade ready
	/// </summary>
	[Singleton]
	private DateTime upgradeReady;

	[StringKey("G")]
	public DateTime UpgradeReady
	{
		get
		{
			return upgradeReady;
		}
		set
		{
			_SetProperty(StringTable.Get(-474678954), ref upgradeReady, value);
		}
	}

	/// <summary>
	/// Last harvest
	/// </summary>
	[Singleton]
	private DateTime lastHarvest;

	[StringKey("H")]
	public DateTime LastHarvest
	{
		get
		{
			return lastHarvest;
		}
		set
		{
			_SetProperty(StringTable.Get(-474679003), ref lastHarvest, value);
		}
	}

	/// <summary>
	/// Troop in training
	/// </summary>
	[Singleton]
	public ObservableList<Troop> Troops = new ObservableList<Troop>(StringTable.Get(-474660375), true, true);

	/// <summary>
	/// Serialized view of Troops. The getter returns a snapshot array. The setter clears and
	/// refills the same ObservableList instead of replacing it, so subscribers to Troops stay
	/// attached.
	/// </summary>
	[StringKey("I")]
	public Troop[] TroopsArray
	{
		get
		{
			return Troops.ToArray();
		}
		set
		{
			Troops.Clear();
			Troops.AddRange(value);
		}
	}

	/// <summary>
	/// Inventory (for damaged building)
	/// </summary>
	[Singleton]
	private Int64 inventory;

	[StringKey("J")]
	public Int64 Inventory
	{
		get
		{
			return inventory;
		}
		set
		{
			_SetProperty(StringTable.Get(-474665757), ref inventory, value);
		}
	}

	/// <summary>
	/// Building specific data.
	/// </summary>
	[Singleton]
	private ResourceLoot loot;

	[StringKey("K")]
	public ResourceLoot Loot
	{
		get
		{
			return loot;
		}
		set
		{
			_SetProperty(StringTable.Get(-474628046), ref loot, value);
		}
	}

	/// <summary>
	/// Current health
	/// </summary>
	[Singleton]
	private Single health;

	[StringKey("L")]
	public Single Health
	{
		get
		{
			return health;
		}
		set
		{
			_SetProperty(StringTable.Get(-474654488), ref health, value);
		}
	}

	/// <summary>
	/// Guild help requested level
	/// </summary>
	[Singleton]
	private Int64 helpRequest;

	[StringKey("M")]
	public Int64 HelpRequest
	{
		get
		{
			return helpRequest;
		}
		set
		{
			_SetProperty(StringTable.Get(-474679029), ref helpRequest, value);
		}
	}

	/// <summary>
	/// Flag (0x0001 : Destruction  0x0002 : Damaged )
	/// </summary>
	[Singleton]
	private Int32 flag;

	[StringKey("O")]
	public Int32 Flag
	{
		get
		{
			return flag;
		}
		set
		{
			_SetProperty(StringTable.Get(-474680830), ref flag, value);
		}
	}

	/// <summary>
	/// Start time
	/// </summary>
	[Singleton]
	private DateTime startTime;

	[StringKey("P")]
	public DateTime StartTime
	{
		get
		{
			return startTime;
		}
		set
		{ 
			_SetProperty(StringTable.Get(-474679015), ref startTime, value);
		}
	}

	/// <summary>
	/// Energy recovery ready
	/// </summary>
	[Singleton]
	private DateTime energyRecoveryReady;

	[StringKey("Q")]
	public DateTime EnergyRecoveryReady
	{
		get
		{
			return energyRecoveryReady;
		}
		set
		{
			_SetProperty(StringTable.Get(-474678807), ref energyRecoveryReady, value);
		}
	}

	/// <summary>
	/// Speed up end
	/// </summary>
	[Singleton]
	private DateTime troopBoostEnd;

	[StringKey("R")]
	public DateTime TroopBoostEnd
	{
		get
		{
			return troopBoostEnd;
		}
		set
		{
			_SetProperty(StringTable.Get(-474678793), ref troopBoostEnd, value);
		}
	}

	/// <summary>
	/// Backing field for Parent. Each time it changes, the setter below moves the troop-collection
	/// subscription used by type 9 buildings.
	/// </summary>
	[Singleton]
	private CityBase parent;

	/// <summary>
	/// Parent city
	/// </summary>
	[Singleton]
	public CityBase Parent
	{
		get
		{
			return parent;
		}
		// For BuildingType 9 only, the handler on the city's troop collection is moved from the
		// old city to the new one, so a reassigned building never listens to two cities.
		// BuildingType must already hold its final value when Parent is set, because the same
		// check guards both unsubscribe and subscribe.
		set
		{
			if (parent != null && BuildingType == 9L)
				parent.troops.CollectionChanged -= Troops_CollectionChanged;

			parent = value;

			if (parent != null && BuildingType == 9L)
				parent.troops.CollectionChanged += Troops_CollectionChanged;
		}
	}

	[Singleton]
	private Boolean isMoving;

	/// <summary>
	/// IsMoving
	/// </summary>
	[Singleton]
	public Boolean IsMoving
	{
		get
		{
			return isMoving;
		}
		set
		{
			_SetProperty(StringTable.Get(-474678821), ref isMoving, value);
		}
	}

	[Singleton]
	private Boolean isWorking;

	[Singleton]
	public Boolean IsWorking
	{
		get
		{
			return isWorking;
		}
		set
		{
			// The old value is captured first, so Parent.OnBuildingIsWorkingChanged fires only
			// when the field really differs after the call, not on every assignment.
			var old = isWorking;

			_SetProperty(StringTable.Get(-474654752), ref isWorking, value);

			if (isWorking != old && Parent != null)
				Parent.OnBuildingIsWorkingChanged(this);
		}
	}


	/// <summary>
	/// Determines whether this instance is health available to spy.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is health available to spy; otherwise, <c>false</c>.
	/// </returns>
	[Singleton]
	public Boolean IsHealthAvailableToSpy
	{
		// True from SpyLevel 4 upward; levels 0 to 3 hide health.
		get
		{
			return (Player.Current.SpyLevel > 3);
		}
	}

	/// <summary>
	/// Determines whether this instance is level info available to spy.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is level info available to spy; otherwise, <c>false</c>.
	/// </returns>
	[Singleton]
	public Boolean IsLevelInfoAvailableToSpy
	{
		// The spy tiers are checked in ascending order. Level 2 or lower sees no level info. Level
		// 3 sees only army stations. Level 4 adds BuildingType 0. Levels 5 and 6 see every
		// building whose Info.Category is not 2. Level 7 and up sees all. Each tier past the first
		// reads Info, which needs Parent.
		get
		{
			var result = false;

			if (Player.Current.SpyLevel <= 2)
			{
				result = false;
			}
			else if (Player.Current.SpyLevel <= 3)
			{
				result = Info.Footprint.IsArmyStation;
			}
			else if (Player.Current.SpyLevel <= 4)
			{
				result = (BuildingType == 0L || Info.Footprint.IsArmyStation);
			}
			else if (Player.Current.SpyLevel <= 6)
			{
				result = (Info.Category != 2);
			}
			else
			{
				result = true;
			}

			return result;
		}
	}

	[Singleton]
	private Boolean isNextLevelReady;

	/// <summary>
	/// IsNextLevelReady
	/// </summary>
	[Singleton]
	public Boolean IsNextLevelReady
	{
		// Each read recomputes readiness first, so reading this property can itself raise a
		// property-change notification.
		get
		{
			UpdateNextLevelReadiness();
			return isNextLevelReady;
		}
	}

	/// <summary>
	/// Needs a non-null Parent. Readiness requires a Normal city, at least one free builder, Level
	/// below NextLevel (false at the cap), the next level's Bonus/Reward condition, and enough
	/// available crystal, mithril and gold for the next level's sprite costs. Gem cost is not part
	/// of this check.
	/// </summary>
	public void UpdateNextLevelReadiness()
	{
		var ready = false;
		if (Parent.state == CityBase.CityState.Normal &&
			Parent.AvailableBuilderCount > 0 &&
			Level < NextLevel)
		{
			var next = NextLevelInfo;
			if (Parent.CheckSelfCondition(next.Sprite.Bonus, next.Sprite.Reward) &&
				Parent.CrystalAvailable >= next.Sprite.Crystal &&
				Parent.MithrilAvailable >= next.Sprite.Mithril &&
				Parent.GoldAvailable >= next.Sprite.Gold)
			{
				ready = true;
			}
		}

		_SetProperty(StringTable.Get(-474678870), ref isNextLevelReady, ready);
	}

	/// <summary>
	/// Runs on every change to the parent city's troop collection. For type 9 buildings, IsWorking
	/// becomes true as soon as any city troop entry has a positive Amount, and false when all are
	/// zero, when the list is empty or when Parent is null.
	/// </summary>
	private void Troops_CollectionChanged(object sender, CollectionChangedEventArgs e)
	{
		if (BuildingType == 9L)
		{
			var working = false;

			if (Parent != null)
			{
				for (int i = 0; i < Parent.troops.Count; i++)
				{
					if (Parent.troops[i].Amount > 0L)
					{
						working = true;
						break;
					}
				}
			}

			IsWorking = working;
		}
	}

	/// <summary>
	/// Determines whether this instance is free upgrade available.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is free upgrade available; otherwise, <c>false</c>.
	/// </returns>
	[Singleton]
	public Boolean IsFreeUpgradeAvailable
	{
		// BuildingTime is the cached remainder written by ReCalculateBuildingTime, so this can lag
		// until the next UpdateState. Example: with a grace of 300 s, an upgrade showing 299 s
		// left qualifies and one showing 300 s does not.
		get
		{
			return IsUpgrading && (BuildingTime.TotalSeconds < GameSettings2.Current.ReportGraceSeconds);
		}
	}

	/// <summary>
	/// Determines whether this instance is guild help available.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is guild help available; otherwise, <c>false</c>.
	/// </returns>
	[Singleton]
	public Boolean IsGuildHelpAvailable
	{
		get
		{
			// RequestGuildHelp sets HelpRequest to Level + 1, which blocks further requests until
			// the level catches up. Example: at level 3 a request stores 4, and 4 <= 3 fails. Once
			// the upgrade completes, Level is 4 and 4 <= 4 allows help again.
			return (Player.Current.IsGuildHelpAvailable && helpRequest <= level);
		}
	}

	/// <summary>
	/// Info
	/// </summary>
	[Singleton]
	public MapObjectData Info
	{
		get
		{
			// Configuration row for this building type at its current level. Recomputed on every
			// read, and it dereferences Parent.
			return Parent.GetCell(BuildingType, Level);
		}
	}

	/// <summary>
	/// Next level
	/// </summary>
	[Singleton]
	public Int64 NextLevel
	{
		get
		{
			// Capped at MaxLevel. At level 5 with a maximum of 5 it returns 5, which makes Level <
			// NextLevel false, and UpdateNextLevelReadiness uses that as the cap test.
			return Math.Min(Level + 1L, MaxLevel);
		}
	}

	/// <summary>
	/// Max level
	/// </summary>
	[Singleton]
	public Int64 MaxLevel
	{
		get
		{
			// The highest level comes from the city's GetCellIndex lookup for this type.
			return Parent.GetCellIndex(BuildingType);
		}
	}

	/// <summary>
	/// Next level info
	/// </summary>
	[Singleton]
	public MapObjectData NextLevelInfo
	{
		get
		{
			// Applies the same cap as NextLevel, so at the maximum level this returns the current
			// level's row instead of failing.
			return Parent.GetCell(BuildingType, Math.Min(Level + 1L, (Int64)Parent.GetCellIndex(BuildingType)));
		}
	}

	/// <summary>
	/// Dragging position
	/// </summary>
	[Singleton]
	private Vector2 position;

	/// <summary>
	/// Collision box
	/// </summary>
	[Singleton]
	public Rectangle BoundingBox
	{
		get
		{
			// A square of side Footprint.Price centred on (X, Y), using integer halving. Example:
			// X = 10 and Price = 4 give a left edge of 8 and width 4. With Price = 3 the left edge
			// is X - 1 and width 3, so the square reaches one cell further right than left.
			return new Rectangle()
			{
				X = this.X - this.Info.Footprint.Price / 2,
				Y = this.Y - this.Info.Footprint.Price / 2,
				Width = this.Info.Footprint.Price,
				Height = this.Info.Footprint.Price,
			};
		}
	}

	/// <summary>
	/// Dragging collision box
	/// </summary>
	[Singleton]
	public Rectangle DraggingBox
	{
		get
		{
			// The same centred square, but never smaller than 8 on a side, so small buildings
			// still get a usable drag target.
			int DraggingSize = Math.Max(8, this.Info.Footprint.Price);
			return new Rectangle()
			{
				X = this.X - DraggingSize / 2,
				Y = this.Y - DraggingSize / 2,
				Width = DraggingSize,
				Height = DraggingSize,
			};
		}
	}

	/// <summary>
	/// Saves a placement into the Vector2 position field. Coordinates are held as floats, so they
	/// round-trip exactly only while they stay within float's exact integer range.
	/// </summary>
	public void StorePosition(Int64 x, Int64 y)
	{
		position.x = x;
		position.y = y;
	}

	/// <summary>
	/// Writes the saved placement back through the X and Y setters, so both raise their change
	/// notifications. The values are truncated back to Int64.
	/// </summary>
	public void ApplyStoredPosition()
	{
		X = (Int64)position.x;
		Y = (Int64)position.y;
	}

	[Singleton]
	private TimeSpan buildingTime;

	/// <summary>
	/// Building time
	/// </summary>
	[Singleton]
	public TimeSpan BuildingTime
	{
		get
		{
			return buildingTime;
		}
	}

	/// <summary>
	/// Remaining seconds until UpgradeReady, clamped at zero, so a timer that has already passed
	/// shows 0 rather than a negative span.
	/// </summary>
	private void ReCalculateBuildingTime(DateTime now)
	{
		_SetProperty(StringTable.Get(-474678851), ref buildingTime, TimeSpan.FromSeconds(Math.Max(0d, (UpgradeReady - now).TotalSeconds)));
	}

	/// <summary>
	/// Strictly later than the given moment: a boost ending exactly at `now` counts as inactive.
	/// </summary>
	public Boolean IsTroopBoostActive(DateTime now)
	{
		return (TroopBoostEnd > now);
	}

	/// <summary>
	/// Converts the wall time since LastHarvest into effective training seconds. If the boost was
	/// active at LastHarvest and still is, the whole span is multiplied by BarrackBoostRatio. If it
	/// ended in between, only the part up to TroopBoostEnd is multiplied. A boost that started
	/// after LastHarvest is not counted. Example: ratio 2, LastHarvest at 0 s, boost end at 60 s,
	/// now at 100 s gives 60 × 2 + 40 = 160.
	/// </summary>
	public Double GetBoostedHarvestSeconds(DateTime now)
	{
		var result = (now - LastHarvest).TotalSeconds;

		if (IsTroopBoostActive(LastHarvest))
		{
			if (IsTroopBoostActive(now))
				result *= Parent.BarrackBoostRatio;
			else
				result = (TroopBoostEnd - LastHarvest).TotalSeconds * Parent.BarrackBoostRatio + (now - TroopBoostEnd).TotalSeconds;
		}
		return result;
	}

	/// <summary>
	/// Converts the remaining effective training seconds into wall-clock seconds. The boost still
	/// has (TroopBoostEnd - now) × ratio effective seconds to give. If that covers everything, the
	/// work takes result / ratio. Otherwise the boosted part takes its wall time and the rest runs
	/// at normal speed. Example: ratio 2, 100 s needed, 30 s of boost left gives boostTime 60, so
	/// 30 + 40 = 70.
	/// </summary>
	public Double GetTrainingSeconds(DateTime now)
	{
		// The total is rebuilt first so the conversion uses the current queue and LastHarvest, not
		// a cached value.
		RebuildTroopsArray(now);
		var result = TotalTrainingTime.TotalSeconds;

		if (IsTroopBoostActive(now))
		{
			double boostTime = (TroopBoostEnd - now).TotalSeconds * Parent.BarrackBoostRatio;
			if (boostTime > result)
				result /= Parent.BarrackBoostRatio;
			else
				result = boostTime / Parent.BarrackBoostRatio + (result - boostTime);
		}
		return result;
	}

	[Singleton]
	private TimeSpan totalTrainingTime;

	/// <summary>
	/// Total training time
	/// </summary>
	[Singleton]
	public TimeSpan TotalTrainingTime
	{
		get
		{
			return totalTrainingTime;
		}
	}

	/// <summary>
	/// Only for buildings whose Info.Width is 2. The cost is the sum over queue entries of Tokens ×
	/// Amount × TroopTimeCostRatio, minus the boosted seconds already elapsed, clamped at zero.
	/// Example: 5 units of 10 s with 12 effective seconds elapsed leaves 38 s.
	/// </summary>
	private void RebuildTroopsArray(DateTime now)
	{
		if (Info.Width == 2)
		{
			// calculate total training time
			var new_training_time = 0.0;
			foreach (var a in Troops)
			{
				var unit = Parent.GetTile(a.Type, 0);
				new_training_time += unit.unitTemplate.Tokens * a.Amount * TroopTimeCostRatio;
			}

			// now - last harvet - speed up (considering speed up and etc)
			_SetProperty(StringTable.Get(-474659802), ref totalTrainingTime, TimeSpan.FromSeconds(Math.Max(0d, new_training_time - GetBoostedHarvestSeconds(now))));

			// Working means something is queued, even if the elapsed time has already covered it;
			// the queue itself is only shortened by UpdateState.
			IsWorking = (new_training_time > 0);
		}
	}

	[Singleton]
	private Boolean isUnderBoost;

	/// <summary>
	/// Is this building under boost
	/// </summary>
	[Singleton]
	public Boolean IsUnderBoost
	{
		// Each read recomputes the flag from the server clock, so the value is current but reading
		// it can raise a notification.
		get
		{
			ReCalculateBarrakBoost(ServerClock.GetServerNow());
			return isUnderBoost;
		}
	}

	private void ReCalculateBarrakBoost(DateTime now)
	{
		_SetProperty(StringTable.Get(-474678912), ref isUnderBoost, IsTroopBoostActive(now));
	}

	/// <summary>
	/// Total work time
	/// </summary>
	[Singleton]
	public TimeSpan TotalWorkTime
	{
		get
		{
			// Time since StartTime plus the cached remaining training. It reads TotalTrainingTime
			// without rebuilding it, so it can be stale until ContinueTroopTraining runs.
			return ServerClock.GetServerNow() - StartTime + TotalTrainingTime;
		}
	}

	[Singleton]
	private TimeSpan currentUnitTrainingTime;

	[Singleton]
	public TimeSpan CurrentUnitTrainingTime
	{
		get
		{
			return currentUnitTrainingTime;
		}
	}

	/// <summary>
	/// Recalculate time left for the first troop
	/// </summary>
	private void RecalculateCurrentUnitTrainingTime(DateTime time)
	{
		// Only for buildings whose Info.Width is 2. The time left for the next single unit of the
		// head entry is one unit's cost minus the boosted seconds since LastHarvest. Example: 10 s
		// per unit, 4 effective seconds elapsed gives 6 s. An empty queue gives zero.
		if (Info.Width == 2)
		{
			var new_training_time = 0.0;
		
			if (Troops.Count > 0)
				new_training_time = Math.Max(0d, Parent.GetTile(Troops[0].Type, 0).unitTemplate.Tokens * TroopTimeCostRatio - GetBoostedHarvestSeconds(time));

			_SetProperty(StringTable.Get(-474659772), ref currentUnitTrainingTime, TimeSpan.FromSeconds(new_training_time));
		}
	}

	/// <summary>
	/// Public entry point that recomputes both training timers without dequeuing anything; finished
	/// units are only removed by UpdateState.
	/// </summary>
	public void RefreshTraining(DateTime now)
	{
		ContinueTroopTraining(now);
	}

	private void ContinueTroopTraining(DateTime time)
	{
		// Groups both recalculations under one BeginUpdate/EndUpdate pair. The queue total is
		// rebuilt before the head unit's time, and both rely on LastHarvest having already been
		// moved by the caller.
		BeginUpdate();

		RebuildTroopsArray(time);

		RecalculateCurrentUnitTrainingTime(time);
		
		EndUpdate();
	}

	[Singleton]
	private Single accumulatedResource;

	/// <summary>
	/// Accumulated resource amount
	/// <para>(based on [PassedTime] - [LastHarvestTime])</para>
	/// </summary>
	[Singleton]
	public Single AccumulatedResource
	{
		get
		{
			return accumulatedResource;
		}
	}

	/// <summary>
	/// Only for buildings whose Info.Width is 1. Production is per hour, so the accumulated amount
	/// is seconds × EffectiveProduction / 3600, capped at EffectiveCapacity. Example: 360 per hour
	/// over 600 s gives 60; with a capacity of 50 it stops at 50. IsWorking then turns false
	/// because the store is full.
	/// </summary>
	private void RecalculateAccumulatedResource(DateTime time)
	{
		if (Info.Width == 1)
		{
			_SetProperty(StringTable.Get(-474654718), ref accumulatedResource, (Single)Math.Min((Double)EffectiveCapacity, (time - LastHarvest).TotalSeconds * EffectiveProduction / 3600d));

			IsWorking = (AccumulatedResource < EffectiveCapacity);
		}
	}

	[Singleton]
	private Int64 energy;

	/// <summary>
	/// Recalculated energy remained (amortization)
	/// </summary>
	[Singleton]
	public Int64 Energy
	{
		get
		{
			return energy;
		}
	}

	/// <summary>
	/// Same with battle scene use it.
	/// </summary>
	[Singleton]
	public Boolean HasEnergyCap
	{
		// Only types 7 and 17 can have a cap, and all others return false. Type 7 follows the
		// global barrack setting. Type 17 starts from the global hospital setting, and a continent
		// whose Details set OverrideGlobalHospitalEnergyCap replaces it with its own flag. Missing
		// Parent, Continent or Details leaves the global value in place.
		get
		{
			var hasCap = false;
			switch (BuildingType)
			{
				case 7L:
					hasCap = !GameSettings2.Current.NoEnergyCapOnBarrack;
					break;

				case 17L:
					hasCap = !GameSettings2.Current.NoEnergyCapOnHospital;

					if (Parent != null && Parent.Continent != null && Parent.Continent.Details != null)
					{
						if (Parent.Continent.Details.OverrideGlobalHospitalEnergyCap)
						{
							// Continent's instance param is overriding global settings
							hasCap = Parent.Continent.Details.EnableHospitalEnergyCap;
						}
					}
					break;
			}

			return hasCap;
		}
	}

	/// <summary>
	/// Energy is full Info.Capacity unless EnergyRecoveryReady is still ahead; then the outstanding
	/// recovery time × EnergyRegenerateRate is subtracted and the result clamped at zero. Example:
	/// capacity 100, rate 2, recovery due in 30 s gives 100 - 60 = 40. The local variable shadows
	/// the field, so the field is written through this.energy.
	/// </summary>
	private Int64 RebuildEnergy(DateTime time)
	{
		// 0L ~ Info.Capacity
		// amortize activation cost
		Int64 energy = Info.Capacity;

		if (EnergyRecoveryReady > time)
		{
			energy = Math.Max(0L, Info.Capacity - (Int64)((EnergyRecoveryReady - time).TotalSeconds * EnergyRegenerateRate));
		}

		_SetProperty(StringTable.Get(-474654491), ref this.energy, energy);

		return energy;
	}

	/// <summary>
	/// Amortize cost to target time
	/// </summary>
	public void ConsumeEnergy(Int64 cost, DateTime time)
	{
		// Has no effect on buildings without an energy cap. A recovery time already in the past is
		// first moved up to `time`, so idle periods cannot be banked beyond full capacity. The
		// recovery point then moves later by the scaled cost divided by the regeneration rate.
		// Example: scaled cost 20 at rate 2 adds 10 s.
		if (HasEnergyCap)
		{
			if (EnergyRecoveryReady < time)
				EnergyRecoveryReady = time;

			EnergyRecoveryReady = EnergyRecoveryReady.AddSeconds(ScaleEnergyCost(cost) / EnergyRegenerateRate);
			RebuildEnergy(time);
		}
	}

	/// <summary>
	/// Get amortization time per resource amount.
	/// </summary>
	public Single ScaleEnergyCost(Int64 resourceAmount)
	{
		// Types 7 and 8 divide the amount by MinZoomDistance and type 17 divides it by
		// ScrollSensitivity; every other type is returned unscaled as a float.
		var amortizeTime = (Single)resourceAmount;
		switch (BuildingType)
		{
			case 7L:
			case 8L:
				amortizeTime /= GameSettings2.Current.MinZoomDistance;
				break;
			case 17L:
				amortizeTime /= GameSettings2.Current.ScrollSensitivity;
				break;
		}

		return amortizeTime;
	}

	/// <summary>
	/// 초당 에너지가 회복 / Amortization per second.
	/// </summary>
	[Singleton]
	public Single EnergyRegenerateRate
	{
		get
		{
			// Every type uses MinimumZoomLevel except type 17, which uses MaxZoomDistance.
			// RebuildEnergy multiplies by this rate and ConsumeEnergy divides by it.
			var rate = GameSettings2.Current.MinimumZoomLevel;
			switch (BuildingType)
			{
				case 17L:
					rate = GameSettings2.Current.MaxZoomDistance;
					break;
			}
			return rate;
		}
	}

	[Singleton]
	private Single weaponDirection;

	/// <summary>
	/// Wall-clock (UtcNow) moment of the last random turret turn. It starts at DateTime.MinValue,
	/// so the first 1.5 s check in UpdateState passes at once.
	/// </summary>
	private DateTime startDegreeTime;

	/// <summary>
	/// Tower direction
	/// </summary>
	[Singleton]
	public Single WeaponDirection
	{
		get
		{
			return weaponDirection;
		}
	}

	[Singleton]
	public Boolean IsUpgrading
	{
		get
		{
			// State 0 covers both building work and timed demolition, so this is also true while a
			// demolition countdown runs.
			return (State == 0L && UpgradeReady > ServerClock.GetServerNow());
		}
	}

	[Singleton]
	public Boolean IsPending
	{
		get
		{
			return (State == -1L);
		}
	}

	[Singleton]
	public Boolean IsDamaged
	{
		get
		{
			// Bit 0x0002 of Flag marks a damaged building.
			return ((Flag & 0x0002) > 0);
		}
	}

	[Singleton]
	public Boolean IsDestroying
	{
		get
		{
			// Bit 0x0001 of Flag is set by both demolition paths and cleared by BuildOrUpgrade.
			return ((Flag & 0x0001) > 0);
		}
	}

	[Singleton]
	public Boolean IsDestroyed
	{
		get
		{
			// Demolition has been requested and its state-0 timer has run out.
			return (!IsUpgrading && IsDestroying);
		}
	}

	[Singleton]
	public Boolean IsHealing
	{
		get
		{
			// Repair (State 2) counts as healing only while its timer is still running.
			return (State == 2L && UpgradeReady > ServerClock.GetServerNow());
		}
	}

	/// <summary>
	/// Return cumulated destroying time so far
	/// </summary>
	[Singleton]
	public Double TimeToDestroy
	{
		// Category 3 takes the current level's Tokens directly. Other categories add half of each
		// level's Tokens from level 1 up to the current level. Example: levels 1 to 3 with Tokens
		// 10, 20 and 30 give 5 + 10 + 15 = 30 seconds.
		get
		{
			Double seconds = Info.Sprite.Tokens;

			if (Info.Category != 3)
			{
				seconds = 0;
				for (int i = 1; i <= Level; i++)
					seconds += Parent.GetCell(BuildingType, (Int64)i).Sprite.Tokens / 2L;
			}

			return seconds;
		}
	}

	/// <summary>
	/// Register a callback invoked on harvest
	/// </summary>
	public void AddChangeListener(EventHandler callback)
	{
		// Listeners go into spyCallback, which Harvest invokes before any resources move; they are
		// dropped when the building is disposed.
		spyCallback.Register(callback);
	}

	/// <summary>
	/// Unset callback
	/// </summary>
	/// <param name="callback"></param>
	public void RemoveChangeListener(EventHandler callback)
	{
		spyCallback.Unregister(callback);
	}

	[Singleton]
	private DisposableEvent spyCallback = new DisposableEvent();

	/// <summary>
	/// Total number of troops in training
	/// </summary>
	[Singleton]
	public Int64 TotalTroopsInTraining
	{
		get
		{
			// Sums the unit counts of every queue entry regardless of type; an empty queue gives
			// 0.
			Int64 total = 0;
			foreach (var troop in Troops)
				total += troop.Amount;
			return total;
		}
	}

	/// <summary>
	/// Accmulated troop space in training
	/// </summary>
	[Singleton]
	public Int64 TotalTroopsSpaceInTraining
	{
		get
		{
			Int64 total = 0;
			// Space is computed by Troop.CalculateUnitSpace with Parent, so unit sizes come from
			// the city's unit data.
			if (Troops != null)
				total = Troop.CalculateUnitSpace(Troops, Parent);
			return total;
		}
	}

	/// <summary>
	/// Production rate (/ 3600 -> We store lasted harvested time as double for saving precise. but we don't need it for display).
	/// </summary>
	[Singleton]
	public Int64 EffectiveProduction
	{
		get
		{
			// Types 58, 59 and 61 take the city's resourceInfo.Production when it is positive.
			// Every other case keeps Info.UpdatedAt.
			var production = Info.UpdatedAt;
			
			switch (BuildingType)
			{
				case 58L:
				case 59L:
				case 61L:
					if (Parent != null && Parent.resourceInfo != null)
					{
						if (Parent.resourceInfo.Production > 0L)
						{
							production = Parent.resourceInfo.Production;
						}
					}
					break;
			}
			return production;
		}
	}


	[Singleton]
	public Int64 EffectiveCapacity
	{
		get
		{
			// Types 58, 59 and 61 replace Info.CreatedAt with the matching city storage ×
			// ZoomDefault, then cap it with resourceInfo.HarvestCapacity when present. Example:
			// storage 1000 × 0.5 gives 500, and a harvest capacity of 300 lowers it to 300.
			// Without Parent the Info value stays.
			var capacity = Info.CreatedAt;
			switch (BuildingType)
			{
				case 58L:
					if (Parent != null)
					{
						capacity = (Int64) (Parent.CrystalStorage * GameSettings2.Current.ZoomDefault);

						if (Parent.resourceInfo != null)
							capacity = Math.Min(capacity, Parent.resourceInfo.HarvestCapacity);
					}
					break;
				case 59L:
					if (Parent != null)
					{
						capacity = (Int64) (Parent.MithrilStorage * GameSettings2.Current.ZoomDefault);

						if (Parent.resourceInfo != null)
							capacity = Math.Min(capacity, Parent.resourceInfo.HarvestCapacity);
					}
					break;
				case 61L:
					if (Parent != null)
					{
						capacity = (Int64) (Parent.GoldStorage * GameSettings2.Current.ZoomDefault);

						if (Parent.resourceInfo != null)
							capacity = Math.Min(capacity, Parent.resourceInfo.HarvestCapacity);
					}
					break;
			}
			return capacity;
		}
	}

	[Singleton]
	public Single TroopResourceCostRatio
	{
		get
		{
			// Only type 17 scales troop resource costs, by DragThreshold; every other type uses 1.
			return BuildingType == 17L ? GameSettings2.Current.DragThreshold : 1f;
		}
	}

	[Singleton]
	public Single TroopTimeCostRatio
	{
		get
		{
			// Only type 17 scales troop time costs, by ShakeDecay. This ratio feeds every
			// training-time calculation above.
			return BuildingType == 17L ? GameSettings2.Current.ShakeDecay : 1f;
		}
	}

	/// <summary>
	/// Get speed up cost
	/// </summary>
	public Int64 GetNextLevelGemCost()
	{
		// Rounds the next level's total value up and floors it at zero. Example: 12.2 becomes 13.
		var next = NextLevelInfo;
		return (Int64)Math.Ceiling(Math.Max(0d, next.Sprite.ComputeTotalValue(Parent)));
	}

	/// <summary>
	/// Get buiding speed up cost
	/// </summary>
	public Int64 GetUpgradeGemCost(DateTime time)
	{
		// Remaining seconds are truncated toward zero before pricing. A timer already past gives a
		// zero or negative count.
		return ItemCatalog.Current.GetPrice((Int64)(UpgradeReady - time).TotalSeconds);
	}

	/// <summary>
	/// Get training speed up cost
	/// </summary>
	public Int64 GetTrainingGemCost(DateTime now)
	{
		// Rebuilds the queue total first so the price matches the current remaining training.
		RebuildTroopsArray(now);
		return ItemCatalog.Current.GetPrice((Int64)TotalTrainingTime.TotalSeconds);
	}

	/// <summary>
	/// Applies to building work (State 0) and repair (State 2) while the timer is still running.
	/// After the gem check, command 202 is sent and gems are deducted. UpgradeReady is then set one
	/// second before `time`, because UpdateState only finishes a timer when UpgradeReady &lt; time;
	/// an equal value would not complete.
	/// </summary>
	public void SpeedUpUpgrade(Player user, DateTime time)
	{
		if (State == 0L || State == 2L)
		{
			if (UpgradeReady > time)
			{
				if (user.Gem >= GetUpgradeGemCost(time))
				{
					UserBatchCommand.Execute(202, new BattleReportData()
					{
						Name = Parent.Id,
						Timestamp = this.BuildingId,
					}, time);
					DialogManager.GetInstance().Flush();

					// The cost is recomputed with the same `time`, so it matches the amount
					// checked above.
					user.Gem -= GetUpgradeGemCost(time);

					BeginUpdate();

					UpgradeReady = time.AddSeconds(-1d);
					UpdateState(time);

					EndUpdate();
				}
				else
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
				}
			}
		}
	}

	/// <summary>
	/// Instant repair of a completed, damaged building. The gem price equals the full value of the
	/// repair cost. City resources are also reduced, but never by more than is available, so stock
	/// cannot go negative. StartRepairing then completes the repair on the same call.
	/// </summary>
	public void BuyRepair(Player user, DateTime time)
	{
		if (State == 1L && Health < Info.Footprint.Health)
		{
			var airCost = CalculateRepairCost();
			var gemCost = (Int64)Math.Ceiling(airCost.ComputeTotalValue(Parent));

			if (user.Gem >= gemCost)
			{
				UserBatchCommand.Execute(224, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
				}, time);
				DialogManager.GetInstance().Flush();

				Parent.BeginUpdate();
				Parent.Crystal -= Math.Min(airCost.Crystal, Parent.CrystalAvailable);
				Parent.Mithril -= Math.Min(airCost.Mithril, Parent.MithrilAvailable);
				Parent.Gold -= Math.Min(airCost.Gold, Parent.GoldAvailable);
				Parent.EndUpdate();

				user.Gem -= gemCost;

				StartRepairing(time);
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
		}
	}

	/// <summary>
	/// Entering State 2 with an expired timer makes UpdateState's repair branch restore full health
	/// and return the building to State 1 immediately.
	/// </summary>
	public void StartRepairing(DateTime time)
	{
		BeginUpdate();

		State = 2L;
		UpgradeReady = time.AddSeconds(-1d);

		UpdateState(time);
		
		EndUpdate();
	}

	/// <summary>
	/// Instant gem-paid upgrade, allowed when the building is not already in State 0 and is below
	/// its maximum level. State 0 with an expired timer lets UpdateState raise the level at once.
	/// City resources are reduced only up to what is available.
	/// </summary>
	public Boolean PurchaseUpgrade(Player user, DateTime time)
	{
		var success = false;

		if (State != 0L && Level < Parent.GetCellIndex(BuildingType))
		{
			var next = NextLevelInfo;

			if (Parent.CheckSelfCondition(next.Sprite.Bonus, next.Sprite.Reward))
			{
				var gemCost = GetNextLevelGemCost();

				if (user.Gem >= gemCost)
				{
					UserBatchCommand.Execute(215, new BattleReportData()
					{
						Name = Parent.Id,
						Timestamp = this.BuildingId,
					}, time);
					DialogManager.GetInstance().Flush();

					Parent.BeginUpdate();
					Parent.Crystal -= Math.Min(next.Sprite.Crystal, Parent.CrystalAvailable);
					Parent.Mithril -= Math.Min(next.Sprite.Mithril, Parent.MithrilAvailable);
					Parent.Gold -= Math.Min(next.Sprite.Gold, Parent.GoldAvailable);
					Parent.EndUpdate();

					user.Gem -= gemCost;

					if (BuildingType == 0L)
					{
						// For type 0 only, analytics receive the level about to be reached and the
						// time since the player registered.
						AnalyticsTracker2.GetInstance().TrackDuration(Level + 1L, ServerClock.GetServerNow() - Player.Current.registeredAt);
					}

					BeginUpdate();

					State = 0L;
					UpgradeReady = time.AddSeconds(-1d);
					UpdateState(time);

					EndUpdate();
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
			else
				MessageDialog2.ShowNotice(string.Format(Localization.Get(StringTable.Get(-474659686)), Parent.GetCell(next.Sprite.Bonus, next.Sprite.Reward).Name, next.Sprite.Reward));
		}

		return success;
	}

	/// <summary>
	/// The cost is cloned from the current level's sprite so the shared configuration row is never
	/// changed. Damage is 1 - Health / max health. Each resource is scaled by damage × ZoomStep ×
	/// (1 - bonus 29) and rounded up, and Tokens by damage × ShakeIntensity. Example: max 1000 and
	/// health 750 give damage 0.25, so 400 crystal with factor 1 and no bonus costs 100.
	/// </summary>
	public ResourceCost CalculateRepairCost()
	{
		var cost = ResourceHelper.CloneValue<ResourceCost>(Info.Sprite);
		var damage = 1f - Health / Info.Footprint.Health;

		cost.Crystal = (Int64)Mathf.Ceil(cost.Crystal * damage * GameSettings2.Current.ZoomStep * (1f - CityBonus.GetBonusValue(29, Player.Current.Bonus)));
		cost.Mithril = (Int64)Mathf.Ceil(cost.Mithril * damage * GameSettings2.Current.ZoomStep * (1f - CityBonus.GetBonusValue(29, Player.Current.Bonus)));
		cost.Gold = (Int64)Mathf.Ceil(cost.Gold * damage * GameSettings2.Current.ZoomStep * (1f - CityBonus.GetBonusValue(29, Player.Current.Bonus)));
		cost.Tokens = (Int64)Mathf.Ceil(cost.Tokens * damage * GameSettings2.Current.ShakeIntensity);

		return cost;
	}

	/// <summary>
	/// Paid, timed repair, allowed only for completed defense buildings below full health.
	/// Resources must cover the whole cost. Otherwise, when showMessage is set, a shortage dialog
	/// offers to buy the difference; without showMessage nothing happens.
	/// </summary>
	public void RepairBuilding(Player user, DateTime time, Boolean showMessage)
	{
		if (State == 1L && Info.IsDefense && Health < Info.Footprint.Health)
		{
			var cost = CalculateRepairCost();

			if (Parent.CrystalAvailable >= cost.Crystal &&
				Parent.MithrilAvailable >= cost.Mithril &&
				Parent.GoldAvailable >= cost.Gold)
			{
				UserBatchCommand.Execute(222, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
				}, time);

				if (showMessage)
					DialogManager.GetInstance().Flush();

				Parent.BeginUpdate();
				Parent.Crystal -= cost.Crystal;
				Parent.Mithril -= cost.Mithril;
				Parent.Gold -= cost.Gold;
				Parent.EndUpdate();

				BeginUpdate();

				State = 2L;
				// Inventory keeps the health at the start of repair. UpdateState interpolates
				// upward from it, and CancelRepair restores it.
				Inventory = (Int64)Health;
				// LastHarvest is reused as the repair start time; UpdateState measures repair
				// progress from it.
				LastHarvest = time;
				UpgradeReady = time.AddSeconds(cost.Tokens);
				ReCalculateBuildingTime(time);

				EndUpdate();

				MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678889)), Info.Name));
			}
			else if (showMessage)
			{
				// When the dialog closes, its listener buys the missing resources and calls this
				// method again with the same `time` captured now. If resources are still short,
				// the dialog can open again.
				ResourceShortageDialog.Open((Int64)Math.Ceiling(cost.ComputeCostValue(Parent))).AddCloseListener(() => OnRepairResourceShortage(cost, user, time, showMessage));
			}
		}
	}

	/// <summary>
	/// The shortage dialog's confirm buys the missing resources and tries the action again.
	/// </summary>
	private void OnRepairResourceShortage(ResourceCost cost, Player user, DateTime time, Boolean showMessage)
	{
		// The shortfall is recomputed at close time against the city's current stock, not the
		// amounts seen when the dialog opened.
		var missing = cost.ComputeShortfall(Parent);
		Parent.BuyResource(user, missing.Crystal, missing.Mithril, missing.Gold);
		RepairBuilding(user, time, showMessage);
	}

	/// <summary>
	/// Same buy-then-retry flow for building work; `simulate` is passed through unchanged.
	/// </summary>
	private void OnUpgradeResourceShortage(MapObjectData next, Player user, DateTime time, Boolean simulate)
	{
		var missing = next.Sprite.ComputeShortfall(Parent);
		Parent.BuyResource(user, missing.Crystal, missing.Mithril, missing.Gold);
		BuildOrUpgrade(user, time, simulate);
	}

	/// <summary>
	/// Same buy-then-retry flow for research, using the technology level's category costs.
	/// </summary>
	private void OnResearchResourceShortage(Technology next, Player user, Int32 tech_id, DateTime time)
	{
		var missing = next.category.ComputeShortfall(Parent);
		Parent.BuyResource(user, missing.Crystal, missing.Mithril, missing.Gold);
		StartTechnologyResearch(user, tech_id, time);
	}

	/// <summary>
	/// The gem price is the next level's FixedCost, except rows with Id 56 or 57, which use the
	/// main city's next builder or sage cost. With `simulate` set, only the conditions and gems are
	/// checked and true is returned without changing anything. The return value is false in every
	/// other path, including a real successful build.
	/// </summary>
	public Boolean BuildOrUpgrade(Player user, DateTime time, Boolean simulate)
	{
		var searched = false;

		if (State != 0L && Level < Parent.GetCellIndex(BuildingType))
		{
			var next = NextLevelInfo;

			// Is it enough to build
			if (Parent.CheckSelfCondition(next.Sprite.Bonus, next.Sprite.Reward))
			{
				var gemCost = next.Sprite.FixedCost;

				if (next.Id == 56)
					gemCost = Player.Current.MainCity.NextBuilderCost;

				if (next.Id == 57)
					gemCost = Player.Current.MainCity.NextSageCost;

				// Enough gem to purchase
				if (user.Gem >= gemCost)
				{ 
					if (!simulate)
					{ 
						// We have enough resource to upgrade
						if (Parent.CrystalAvailable >= next.Sprite.Crystal &&
							Parent.MithrilAvailable >= next.Sprite.Mithril &&
							Parent.GoldAvailable >= next.Sprite.Gold)
						{
							// A new building (Level 0) is sent as command 201 with its type and
							// coordinates; an existing one as command 205 with just the ids.
							if (Level > 0L)
							{
								UserBatchCommand.Execute(205, new BattleReportData()
								{
									Name = Parent.Id,
									Timestamp = this.BuildingId,
								}, time);
							}
							else
							{
								UserBatchCommand.Execute(201, new BattleReportData()
								{
									Name = Parent.Id,
									Timestamp = this.BuildingId,
									Cost = this.BuildingType,
									Reward = this.X,
									Elapsed = this.Y,
								}, time);
							}

							DialogManager.GetInstance().Flush();

							user.Gem -= gemCost;

							Parent.BeginUpdate();

							Parent.Crystal -= next.Sprite.Crystal;
							Parent.Mithril -= next.Sprite.Mithril;
							Parent.Gold -= next.Sprite.Gold;

							Parent.EndUpdate();

							if (BuildingType == 0L)
							{
								AnalyticsTracker2.GetInstance().TrackDuration(Level + 1L, ServerClock.GetServerNow() - Player.Current.registeredAt);
							}

							BeginUpdate();

							// The timer is set before State, so anything the State setter notifies
							// already sees the new completion time.
							UpgradeReady = time.AddSeconds(next.Sprite.Tokens);
							
							State = 0L;
							// Clearing bit 0x0001 cancels any demolition mark, so completion
							// raises the level instead of removing the building.
							Flag &= -2;

							// A brand-new building starts its production and work clocks now, so
							// nothing accumulates for the time before it existed.
							if (Level == 0L)
							{
								LastHarvest = time;
								StartTime = time;
							}

							ReCalculateBuildingTime(time);

							EndUpdate();

							// Set building position here

							StorePosition(X, Y);

							MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678671)), Info.Name));
						}
						else
						{
							ResourceShortageDialog.Open((Int64) Math.Ceiling(next.Sprite.ComputeCostValue(Parent))).AddCloseListener(() => OnUpgradeResourceShortage(next, user, time, simulate));
						}
					}
					else
					{
						searched = true;
					}
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
			else
				MessageDialog2.ShowNotice(string.Format(Localization.Get(StringTable.Get(-474659686)), Parent.GetCell(next.Sprite.Bonus, next.Sprite.Reward).Name, next.Sprite.Reward));
		}

		return searched;
	}

	/// <summary>
	/// Types 0, 9 and 56 can never be demolished. The instant path consumes one of item 87 and
	/// marks the building for demolition with an expired timer. UpdateState, called after
	/// EndUpdate, then switches it to State 1 and hands runOnDestroyed to UpdateManager instead of
	/// raising the level.
	/// </summary>
	public Boolean InstantDemolish(DateTime time)
	{
		var success = false;

		if (State == 1L)
		{
			if (BuildingType != 0L && BuildingType != 9L && BuildingType != 56L)
			{
				UserBatchCommand.Execute(230, new BattleReportData()
				{
					Name 		= Parent.Id,
					Timestamp 	= this.BuildingId,
					Count		= 87,
				}, time);
				DialogManager.GetInstance().Flush();
				Player.Current.BuyAndConsume(87, 1);

				BeginUpdate();

				UpgradeReady = time.AddSeconds(-1d);
				State = 0L;
				// Setting bit 0x0001 is what makes the timer's completion in UpdateState lead to
				// removal rather than a level increase.
				Flag |= 1;

				ReCalculateBuildingTime(time);

				EndUpdate();

				UpdateState(time);
				success = true;
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_CANNOT_DESTROY);
		}

		return success;
	}

	/// <summary>
	/// Timed version of demolition. The countdown lasts TimeToDestroy seconds, and the building
	/// stays in State 0 until UpdateState sees the timer expire.
	/// </summary>
	public Boolean StartDemolition(DateTime time)
	{
		var success = false;

		if (State == 1L)
		{
			if (BuildingType != 0L && BuildingType != 9L && BuildingType != 56L)
			{
				UserBatchCommand.Execute(206, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
				}, time);
				DialogManager.GetInstance().Flush();
				BeginUpdate();

				UpgradeReady = time.AddSeconds(TimeToDestroy);
				State = 0L;
				Flag |= 1;

				ReCalculateBuildingTime(time);

				EndUpdate();
				success = true;
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_CANNOT_DESTROY);
		}

		return success;
	}

	/// <summary>
	/// Instant gem-paid technology level. City resources are reduced only up to what is available.
	/// The technology is put in research State 1 with an expired timer. The completion loop in
	/// UpdateState runs only for BuildingType 10 in a Normal city, so the level is applied on this
	/// call only when it is made on such a building.
	/// </summary>
	public void StartTechnologyUpgrade(Player user, Int32 tech_id, DateTime time)
	{
		if (State == 1L)
		{
			// Technologies are indexed directly by tech_id.
			var tech = user.Technologies[tech_id];

			if (tech.State == 0)
			{
				var next = tech.NextLevelInfo;

				if (next != null)
				{
					// Is it enough to build
					if (Parent.CheckSelfCondition(next.category.Bonus, next.category.Reward) &&
						BuildingSlot.AreRequirementsMet(user.Technologies, next.prerequisites))
					{
						var gemCost = tech.GetUpgradeCost(Parent);

						if (user.Gem >= gemCost)
						{
							UserBatchCommand.Execute(214, new BattleReportData()
							{
								Name = Parent.Id,
								Timestamp = this.BuildingId,
								Level = tech_id,
							}, time);
							DialogManager.GetInstance().Flush();

							Parent.BeginUpdate();

							Parent.Crystal -= Math.Min(next.category.Crystal, Parent.CrystalAvailable);
							Parent.Mithril -= Math.Min(next.category.Mithril, Parent.MithrilAvailable);
							Parent.Gold -= Math.Min(next.category.Gold, Parent.GoldAvailable);

							Parent.EndUpdate();

							user.Gem -= gemCost;

							tech.BeginUpdate();

							tech.State = 1;
							tech.UpgradeReady = time.AddSeconds(-1d);

							tech.EndUpdate();

							UpdateState(time);
						}
						else
							MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_DEPENDENCY_MISSING);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_LEVEL_MAX_OUT);
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_NOT_READY);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// Item attribute 17 holds a number of seconds that is taken off UpgradeReady. UpdateState then
	/// completes the work if the new time has passed, or else refreshes BuildingTime. Missing items
	/// or attributes show ERROR_UNKNOWN.
	/// </summary>
	public void SpeedUpBuildingWithItem(Player user, Int32 item_id, DateTime time)
	{
		if (State == 0L || State == 2L)
		{
			if (UpgradeReady > time)
			{
				var item = ItemCatalog.Current.FindItem(item_id);

				if (item != null)
				{
					var effect = item.FindAttribute(17);

					if (effect != null)
					{
						UserBatchCommand.Execute(216, new BattleReportData()
						{
							Name = Parent.Id,
							Timestamp = this.BuildingId,
							Count = item_id,
						}, time);
						DialogManager.GetInstance().Flush();

						user.BuyAndConsume(item_id, 1);

						UpgradeReady = UpgradeReady.AddSeconds(effect.Value * -1);
						UpdateState(time);

						MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678703)), TextHelper.FormatSecondsAs((Single)effect.Value, TextHelper.DurationFormat.Full)));
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
			}
		}
	}

	/// <summary>
	/// Returns a repairing building to State 1 with the health it had when repair began.
	/// </summary>
	public void CancelRepair(DateTime time)
	{
		if (State == 2L)
		{
			UserBatchCommand.Execute(223, new BattleReportData()
			{
				Name 		= Parent.Id,
				Timestamp 	= this.BuildingId,
			}, time);
			DialogManager.GetInstance().Flush();

			State = 1L;
			Health = Inventory;
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474678736)));
		}
	}

	/// <summary>
	/// Only one technology may be researched at a time (BuildingSlot.NoneResearching). Full
	/// resource costs are deducted, and the timer runs for the category's Tokens. A shortage opens
	/// the buy-and-retry dialog through OnResearchResourceShortage.
	/// </summary>
	public void StartTechnologyResearch(Player user, Int32 tech_id, DateTime time)
	{
		if (State == 1L)
		{
			if (BuildingSlot.NoneResearching(user.Technologies))
			{
				var tech = user.Technologies[tech_id];

				if (tech.State == 0)
				{
					var next = tech.NextLevelInfo;

					if (next != null)
					{
						if (Parent.CheckSelfCondition(next.category.Bonus, next.category.Reward) &&
							BuildingSlot.AreRequirementsMet(user.Technologies, next.prerequisites))
						{
							if (Parent.CrystalAvailable >= next.category.Crystal &&
								Parent.MithrilAvailable >= next.category.Mithril &&
								Parent.GoldAvailable >= next.category.Gold)
							{
								UserBatchCommand.Execute(211, new BattleReportData()
								{
									Name = Parent.Id,
									Timestamp = this.BuildingId,
									Level = tech_id,
								}, time);
								DialogManager.GetInstance().Flush();

								Parent.BeginUpdate();

								Parent.Crystal -= next.category.Crystal;
								Parent.Mithril -= next.category.Mithril;
								Parent.Gold -= next.category.Gold;

								Parent.EndUpdate();

								tech.BeginUpdate();

								tech.State = 1;
								tech.UpgradeReady = time.AddSeconds(next.category.Tokens);
								tech.UpdateResearchTime(time);

								tech.EndUpdate();

								Parent.OnTechnologyChanged(tech, 0, 1);

								MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678768)), tech.Info.Name));
							}
							else
							{
								ResourceShortageDialog.Open((Int64)Math.Ceiling(next.category.ComputeCostValue(Parent))).AddCloseListener(() => OnResearchResourceShortage(next, user, tech_id, time));
							}
						}
						else
							MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_DEPENDENCY_MISSING);
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_LEVEL_MAX_OUT);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_NOT_READY);
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_QUEUE_FULL);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// Moves the technology back to State 0, resets its help request to its current level, and
	/// tells Parent about the 1 to -1 transition.
	/// </summary>
	public void CancelTechnologyResearch(Player user, Int32 tech_id, DateTime time)
	{
		if (State == 1L)
		{
			var tech = user.Technologies[tech_id];

			if (tech.State == 1)
			{
				UserBatchCommand.Execute(212, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
					Level = tech_id,
				}, time);
				DialogManager.GetInstance().Flush();

				// Setting State directly here, without Begin/EndUpdate, raises a notification for
				// each field change.
				tech.State = 0;
				tech.HelpRequest = tech.Level;

				Parent.OnTechnologyChanged(tech, 1, -1);

				MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474678736)));
			}
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// The gem cost equals the remaining research seconds. The technology is looked up on
	/// Player.Current while gems come from `user`. An expired timer is then completed by
	/// UpdateState.
	/// </summary>
	public void SpeedUpTechnology(Player user, Int32 tech_id, DateTime time)
	{
		if (State == 1L)
		{
			var tech = Player.Current.Technologies[tech_id];

			if (tech.State == 1)
			{
				var cost = tech.GetRemainingSeconds(time);

				if (user.Gem >= cost)
				{
					UserBatchCommand.Execute(213, new BattleReportData()
					{
						Name 		= Parent.Id,
						Timestamp 	= this.BuildingId,
						Level		= tech_id,
					}, time);
					DialogManager.GetInstance().Flush();

					user.Gem -= cost;

					tech.UpgradeReady = time.AddSeconds(-1d);
					UpdateState(time);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
			}
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// After the item's seconds are removed, Parent receives a 1 to 1 change only if research is
	/// still running by the server clock; a completion is reported by UpdateState instead.
	/// </summary>
	public void SpeedUpTechnologyWithItem(Player user, Int32 tech_id, Int32 item_id, DateTime time)
	{
		if (State == 1L)
		{
			var tech = Player.Current.Technologies[tech_id];

			if (tech.State == 1)
			{
				var item = ItemCatalog.Current.FindItem(item_id);

				if (item != null)
				{
					var effect = item.FindAttribute(17);

					if (effect != null)
					{
						UserBatchCommand.Execute(218, new BattleReportData()
						{
							Name 		= Parent.Id,
							Timestamp 	= this.BuildingId,
							Level		= tech_id,
							Count		= item_id,
						}, time);
						DialogManager.GetInstance().Flush();

						user.BuyAndConsume(item_id, 1);

						tech.UpgradeReady = tech.UpgradeReady.AddSeconds(effect.Value * -1);
						UpdateState(time);

						if (tech.UpgradeReady > ServerClock.GetServerNow())
							Parent.OnTechnologyChanged(tech, 1, 1);

						MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678542)), TextHelper.FormatSecondsAs((Single)effect.Value, TextHelper.DurationFormat.Full)));
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
			}
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// The periodic tick, run in this order: finish or refresh the State 0 timer, accumulated
	/// resources, energy, and then, only if not disposed, repair, natural recovery, research, the
	/// troop queue, the boost flag and the turret direction. It returns true when a State 0 timer
	/// finished or when the building is in repair.
	/// </summary>
	public Boolean UpdateState(DateTime time)
	{
		var changed = false;

		if (State == 0L)
		{
			if (UpgradeReady < time)
			{
				BeginUpdate();
				State = 1L;

				// Demolition does not raise the level. Removal is passed to
				// UpdateManager.BeginInvoke rather than run inline in the middle of this update.
				if (IsDestroying)
					UpdateManager.BeginInvoke(new Action(runOnDestroyed));
				else
				{
					// Health resets to the maximum of the new level's footprint, so an upgrade
					// also fully heals.
					++Level;
					Health = Info.Footprint.Health;

					MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678567)), Info.Name, Level));

					if (BuildingType == 0L)
					{
						// For type 0, passing MaxSelectedUnits in level uses a relocation token.
						// Trigger 2 fires on every type 0 level-up.
						if (Level > GameSettings2.Current.MaxSelectedUnits)
							Player.Current.UseRelocationToken();
						
						TriggerConfig.RaiseById(2);
					}
				}

				EndUpdate();

				changed = true;
			}
			else
				ReCalculateBuildingTime(time);
		}

		// 시간에 따른 자원 생산.
		RecalculateAccumulatedResource(time);

		switch (BuildingType)
		{
			case 7L:
			case 17L:
				// after battle recalculation (potentially lead modification of energy_recharge)
				RebuildEnergy(time);
				break;
		}

		// A building disposed while this tick runs skips every remaining step, because those steps
		// read Parent and Info.
		if (!IsDisposed)
		{
			// repair
			if (State == 2L)
			{
				// An expired repair snaps to full health and State 1. A repair still running is
				// interpolated from the start health stored in Inventory.
				if (UpgradeReady < time)
				{
					Health = Info.Footprint.Health;
					State = 1L;
				}
				else
				{
					// The fraction is the elapsed share of the repair window from LastHarvest to
					// UpgradeReady. Example: start health 400, maximum 1000, half the time elapsed
					// gives 700. The value is truncated to Int64.
					Health = (Int64)GeometryUtil.Lerp((Single)Inventory, (Single)Info.Footprint.Health, (Single)((time - LastHarvest).TotalSeconds / (UpgradeReady - LastHarvest).TotalSeconds));
					ReCalculateBuildingTime(time);
				}

				changed = true;
			}

			// Passive healing applies to non-defense buildings, or to any building in a city whose
			// Kind is 1; traps are excluded. The amount added is max × hours since
			// Parent.RecoverStart × RecoverRate. Example: max 1000, 0.5 h, rate 0.1 add 50, and
			// the result is capped at the maximum.
			if (!Info.IsDefense || Parent.Kind == 1L)
			{
				// natural recovery (floating point - double - is required as %/hour)
				if (!Info.Footprint.IsTrap && Health < Info.Footprint.Health)
					Health = (Single)Math.Min((Double)Info.Footprint.Health, Health + Info.Footprint.Health * (ServerClock.GetServerNow() - Parent.RecoverStart).TotalHours * Parent.RecoverRate);
			}

			// Bonus 48 lets type 31 heal the same way in a Kind 0 city even though the branch
			// above skips it.
			if (Parent.Kind == 0L && CityBonus.HasBonusValue(48, Player.Current.Bonus) && BuildingType == 31L && Health < Info.Footprint.Health)
			{
				Health = (Single)Math.Min((Double)Info.Footprint.Health, Health + Info.Footprint.Health * (ServerClock.GetServerNow() - Parent.RecoverStart).TotalHours * Parent.RecoverRate);
			}

			// clamp max
			if (Health > Info.Footprint.Health)
				Health = Info.Footprint.Health;

			// research progress
			if (BuildingType == 10L && Parent.state == CityBase.CityState.Normal)
			{
				var isWorking = false;

				var techs = Player.Current.Technologies;
				if (techs != null)
				{
					for (int i = 0; i < techs.Length; i++)
					{
						if (techs[i] != null && techs[i].State == 1)
						{
							if (techs[i].UpgradeReady < time)
							{
								techs[i].BeginUpdate();
								techs[i].State = 0;
								techs[i].Level++;
								techs[i].EndUpdate();

								MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678600)), techs[i].Info.Name, techs[i].Level));
								Parent.OnTechnologyChanged(techs[i], 1, 0);
							}
							else
							{
								techs[i].UpdateResearchTime(time);

								isWorking = true;
								_NotifyPropertyChanged(StringTable.Get(-474651134));
							}
						}
					}
				}

				IsWorking = isWorking;
			}

			// Types 7, 8 and 17 complete troops here. Each pass takes the head entry and computes
			// how many whole units fit in the boosted time since LastHarvest, then moves
			// LastHarvest by the wall time those units used. An emptied entry is removed and the
			// loop repeats; it stops when the head cannot finish even one unit. Example: 10 s
			// units, 35 s elapsed, 5 queued gives 3 done and LastHarvest moved by 30 s, with 5 s
			// kept for the next unit.
			if (BuildingType == 7L || BuildingType == 8L || BuildingType == 17L)
			{
				if (Troops.Count > 0)
				{
					var completedArray = new List<Troop>();

					while (Troops.Count > 0)
					{
						// Get the first line
						var unit = Parent.GetTile(Troops[0].Type, 0);
						var passedHour = GetBoostedHarvestSeconds(time);
						// Get complete amount
						var troops = Math.Min(Troops[0].Amount,
										(Int64)Math.Floor(
										passedHour / (unit.unitTemplate.Tokens * TroopTimeCostRatio)));

						if (troops > 0)
						{
							// Add completed queue
							completedArray.Add(new Troop()
							{
								Type = Troops[0].Type,
								Amount = troops,
							});

							// Remove the amount
							Troops[0].Amount -= troops;

							// The variable is reused to hold the effective seconds the completed
							// units consumed, which is what LastHarvest must move by.
							passedHour = unit.unitTemplate.Tokens * TroopTimeCostRatio * troops;

							// The wall time is converted back through the boost. If the boost
							// covers the whole span, the effective seconds are divided by the
							// ratio. If it ended in between, diff is the effective time it
							// provided. When that is not enough, LastHarvest jumps to the boost
							// end plus the unboosted remainder. Example: ratio 2, LastHarvest at
							// 0, end at 10 gives diff 20, and 30 consumed moves LastHarvest to 10
							// + 10 = 20.
							if (IsTroopBoostActive(LastHarvest))
							{
								if (IsTroopBoostActive(time))
								{
									LastHarvest = LastHarvest.AddSeconds(passedHour / Parent.BarrackBoostRatio);
								}
								else
								{
									double diff = (TroopBoostEnd - LastHarvest).TotalSeconds * Parent.BarrackBoostRatio;
									if (diff >= passedHour)
									{
										LastHarvest = LastHarvest.AddSeconds(passedHour / Parent.BarrackBoostRatio);
									}
									else
									{
										LastHarvest = TroopBoostEnd.AddSeconds(passedHour - diff);
									}
								}
							}
							else
							{
								LastHarvest = LastHarvest.AddSeconds(passedHour);
							}

							// Remove the first line if empty
							if (Troops[0].Amount == 0L)
								Troops.RemoveAt(0);
						}
						else
						{
							break;
						}
					}

					// Runs after dequeuing so the totals use the moved LastHarvest and the shorter
					// queue.
					ContinueTroopTraining(time);

					// Notify training completed
					if (completedArray.Count > 0)
						Parent.AddTroops(completedArray.ToArray(), this);
				}
			}

			ReCalculateBarrakBoost(time);

			if (State == 1L)
			{
				switch (BuildingType)
				{
					case 13L:
					case 11L:
						// Towers of type 13 and 11 turn by chance: at most once per 1.5 s of wall
						// time, with a 1-in-4 chance per tick. Integer Random.Range(-2, 2) returns
						// -2 to 1, so the turn is +45 degrees in one case out of four and -45 in
						// three. Results are wrapped into the range -180 to 180. Example: 180 + 45
						// = 225 becomes -135.
						if ((DateTime.UtcNow - startDegreeTime).TotalSeconds > 1.5 && UnityEngine.Random.Range(0, 4) == 0)
						{
							var new_weapon_direction = weaponDirection;
							var hex = 45;
							var idx = UnityEngine.Random.Range(-2, 2) > 0 ? 1 : -1;
							new_weapon_direction = weaponDirection + (hex * idx);
							if (new_weapon_direction > 180)
								new_weapon_direction -= 360;
							if (new_weapon_direction < -180)
								new_weapon_direction += 360;
							startDegreeTime = DateTime.UtcNow;
							_SetProperty(StringTable.Get(-474678651), ref weaponDirection, new_weapon_direction);
						}
						break;
					case 15L:
						if (Parent != null && Parent.CityHall != null)
						{
							// Type 15 points along the vector from itself to the city hall; a
							// missing Parent or hall leaves the direction as it was.
							Single new_weapon_direction = GeometryUtil.SignedAngle(new Vector2((Single)(Parent.CityHall.X), (Single)(Parent.CityHall.Y)) -
														   new Vector2((Single) (X), (Single) (Y)));
							_SetProperty(StringTable.Get(-474678651), ref weaponDirection, new_weapon_direction);
						}
						break;
				}
			}
		}

		return changed;
	}

	/// <summary>
	/// Blocked while the city is under attack or invasion. When the city has room, the whole
	/// accumulated amount is added and LastHarvest moves to `time`. With only partial room, just
	/// the free amount is taken and LastHarvest moves forward by the hours that amount took to
	/// produce, so the rest keeps accumulating. Example: 100 per hour and 50 free move it by 0.5 h.
	/// With no room nothing moves.
	/// </summary>
	public void Harvest(DateTime time)
	{
		if (!Parent.IsUnderAttackOrInvasion)
		{
			spyCallback.Invoke(this, null);

			// Recalculate Accumulated Resource so far.
			RecalculateAccumulatedResource(time);

			var harvested = (Int64)AccumulatedResource;

			switch (BuildingType)
			{
				case 1L:
				case 58L:
					if (Parent.CrystalStorageAvailable >= harvested)
					{
						Parent.Crystal += harvested;
						LastHarvest = time;
					}
					else if (Parent.CrystalStorageAvailable > 0L)
					{
						// Maximum harvest amount can be available.
						harvested = Parent.CrystalStorageAvailable;
						LastHarvest = LastHarvest.AddHours(harvested / (Double)EffectiveProduction);
						Parent.Crystal += harvested;
					}
					break;

				case 2L:
				case 59L:
					if (Parent.MithrilStorageAvailable >= harvested)
					{
						Parent.Mithril += harvested;
						LastHarvest = time;
					}
					else if (Parent.MithrilStorageAvailable > 0L)
					{
						// Maximum harvest amount can be available.
						harvested = Parent.MithrilStorageAvailable;
						LastHarvest = LastHarvest.AddHours(harvested / (Double)EffectiveProduction);
						Parent.Mithril += harvested;
					}
					break;

				case 0L:
				case 61L:
					if (Parent.GoldStorageAvailable >= harvested)
					{
						Parent.Gold += harvested;
						LastHarvest = time;
					}
					else if (Parent.GoldStorageAvailable > 0L)
					{
						// Maximum harvest amount can be available.
						harvested = Parent.GoldStorageAvailable;
						LastHarvest = LastHarvest.AddHours(harvested / (Double)EffectiveProduction);
						Parent.Gold += harvested;
					}
					break;
			}

			// Normal cities report the harvest as command 203. Remote cities send a request with
			// the continent, the city position and the harvested amount. Other states report
			// nothing.
			switch (Parent.state)
			{
				case CityBase.CityState.Normal:
					UserBatchCommand.Execute(203, new BattleReportData()
					{
						Name = this.Parent.Id,
						Timestamp = this.BuildingId,
					}, time);
					break;
				case CityBase.CityState.Remote:
					new GuildMembersRequest().WithRequest(new LordInfoRequest()
					{
						PlayerName = Parent.Continent.Id,
						Season = (Int32)Parent.PosX,
						Count = (Int32)Parent.PosY,
						Slot = (Int32)harvested,
					});
					break;
			}

			// Recomputed after LastHarvest moves so AccumulatedResource shows what is left.
			RecalculateAccumulatedResource(time);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_HARVEST_UNDER_ATTACK);
	}

	/// <summary>
	/// Queues troops under a space limit of Info.CreatedAt and a slot limit of Info.UpdatedAt, with
	/// unit prices scaled by DragThreshold and ShakeDecay. Its errors refer to healing slot and
	/// space. Entries of a type already queued are merged into that entry, otherwise a new entry is
	/// added while slots remain. On success the city pays, troop capacity is refreshed, energy is
	/// consumed and the training timers are recomputed.
	/// </summary>
	public Boolean TrainTroops(Troop troop, DateTime time)
	{
		var success = false;

		if (State == 1L)
		{
			var unit = Parent.GetTile(troop.Type, 0);
			var info = Info;
			var space = TotalTroopsSpaceInTraining;

			// 최대 보유 용량 검사
			if (space + unit.UnitSpace * troop.Amount <= info.CreatedAt)
			{
				// 클라이언트 우선 소모
				var resource = unit.unitTemplate.Scale(GameSettings2.Current.DragThreshold, GameSettings2.Current.ShakeDecay);
				var price_crystal = troop.Amount * resource.Crystal;
				var price_mithril = troop.Amount * resource.Mithril;
				var price_gold = troop.Amount * resource.Gold;
				var estimated_time = troop.Amount * resource.Tokens;

				// RebuildEnergy refreshes the cached Energy before comparing it. A building
				// without a cap skips the energy check.
				if (RebuildEnergy(time) >= ScaleEnergyCost(estimated_time) || HasEnergyCap == false)
				{
					if (Parent.CrystalAvailable >= price_crystal &&
						Parent.MithrilAvailable >= price_mithril &&
						Parent.GoldAvailable >= price_gold)
					{
						// Handle existing troops.
						foreach (var t in Troops)
						{
							if (t.Type == troop.Type)
							{
								UserBatchCommand.Execute(220, new BattleReportData()
								{
									Name = Parent.Id,
									Timestamp = this.BuildingId,
									LeadTroop = new Troop()
									{
										Amount = troop.Amount,
										Type = troop.Type,
									},
								}, time);

								t.Amount += troop.Amount;

								success = true;
								break;
							}
						}

						// New troops.
						if (!success)
						{
							if (Troops.Count < Info.UpdatedAt)
							{
								UserBatchCommand.Execute(220, new BattleReportData()
								{
									Name = Parent.Id,
									Timestamp = this.BuildingId,
									LeadTroop = new Troop()
									{
										Amount = troop.Amount,
										Type = troop.Type,
									},
								}, time);

								// The caller's Troop object itself is stored, so later changes to
								// queue amounts also change that object.
								Troops.Add(troop);

								success = true;
							}
							else
								MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_HEALING_SLOT);
						}


						if (success)
						{
							Parent.BeginUpdate();
							Parent.Crystal -= price_crystal;
							Parent.Mithril -= price_mithril;
							Parent.Gold -= price_gold;

							Parent.RefreshTroopCapacity(troop);
							Parent.EndUpdate();

							ConsumeEnergy(estimated_time, time);

							// A space of zero means the queue was empty before this call, so the
							// clocks start now. Otherwise the existing LastHarvest keeps the
							// progress of units already queued.
							if (space == 0L)
							{
								LastHarvest = time;
								StartTime = time;
							}

							ContinueTroopTraining(time);
						}
					}
					else if (Parent.CrystalAvailable < price_crystal)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659935)));
					}
					else if (Parent.MithrilAvailable < price_mithril)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659968)));
					}
					else if (Parent.GoldAvailable < price_gold)
					{
						MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659899)));
					}
				}
				else
				{
					MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.Get(-474659741), new object[] { Info.Name }));
				}
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_HEALING_SPACE);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);

		return success;
	}

	/// <summary>
	/// Only the first entry of the matching type is reduced, by at most its queued amount. Removing
	/// the head entry resets LastHarvest so the next head does not inherit time already spent. The
	/// refund uses the same scaled prices as TrainTroops × CameraDeadZone, truncated.
	/// </summary>
	public void RemoveTroopsFromTraining(Troop troop, DateTime time)
	{
		for (int i = 0; i < Troops.Count; i++)
		{
			if (Troops[i].Type == troop.Type)
			{
				var cancel = Math.Min(Troops[i].Amount, troop.Amount);

				Troops[i].Amount -= cancel;

				if (Troops[i].Amount == 0L)
				{
					Troops.RemoveAt(i);

					// Handle for issuing right refund time according to last troop removed.
					if (i == 0)
						LastHarvest = time;
				}

				UserBatchCommand.Execute(221, new BattleReportData()
				{ 
					Name 		= Parent.Id,
					Timestamp 	= this.BuildingId,
					LeadTroop	= new Troop(){
						Amount	= cancel,
						Type	= troop.Type,
					},
				}, time);

				var unit = Parent.GetTile(troop.Type, 0);
				var resource = unit.unitTemplate.Scale(GameSettings2.Current.DragThreshold, GameSettings2.Current.ShakeDecay);

				Parent.BeginUpdate();
				Parent.ReleaseTroopCapacity(troop);
				Parent.Crystal += (Int64)(cancel * resource.Crystal * GameSettings2.Current.CameraDeadZone);
				Parent.Mithril += (Int64)(cancel * resource.Mithril * GameSettings2.Current.CameraDeadZone);
				Parent.Gold += (Int64)(cancel * resource.Gold * GameSettings2.Current.CameraDeadZone);

				Parent.EndUpdate();

				ContinueTroopTraining(time);
				break;
			}
		}
	}

	/// <summary>
	/// The training counterpart of TrainTroops. It also needs free city troop capacity, requires
	/// the unit's Bonus to equal this BuildingType and Level to reach the unit's Reward, uses
	/// unscaled template prices, and reports training slot and space errors.
	/// </summary>
	public Boolean QueueTroopTraining(Troop troop, DateTime time)
	{
		var success = false;

		if (State == 1L)
		{
			// 최대 보유 수 검사
			if (Parent.AvailableTroopCapacity > 0L)
			{
				var unit = Parent.GetTile(troop.Type, 0);
				// 건물과 레벨 요구 검사
				if (BuildingType == unit.unitTemplate.Bonus && Level >= unit.unitTemplate.Reward)
				{
					var info = Info;
					var space = TotalTroopsSpaceInTraining;

					// 최대 보유 용량 검사
					if (space + unit.UnitSpace * troop.Amount <= info.CreatedAt)
					{
						// 클라이언트 우선 소모
						var price_crystal = unit.unitTemplate.Crystal * troop.Amount;
						var price_mithril = unit.unitTemplate.Mithril * troop.Amount;
						var price_gold = unit.unitTemplate.Gold * troop.Amount;
						var estimated_time = unit.unitTemplate.Tokens * troop.Amount;

						if (RebuildEnergy(time) >= ScaleEnergyCost(estimated_time) || HasEnergyCap == false)
						{ 
						
							if (Parent.CrystalAvailable >= price_crystal &&
								Parent.MithrilAvailable >= price_mithril &&
								Parent.GoldAvailable >= price_gold)
							{
								foreach (var t in Troops)
								{
									if (t.Type == troop.Type)
									{
										UserBatchCommand.Execute(208, new BattleReportData()
										{
											Name = Parent.Id,
											Timestamp = this.BuildingId,
											LeadTroop = new Troop()
											{
												Amount = troop.Amount,
												Type = troop.Type,
											},
										}, time);

										t.Amount += troop.Amount;

										success = true;
										break;
									}
								}

								// New troops.
								if (!success)
								{
									if (Troops.Count < Info.UpdatedAt)
									{
										UserBatchCommand.Execute(208, new BattleReportData()
										{
											Name = Parent.Id,
											Timestamp = this.BuildingId,
											LeadTroop = new Troop()
											{
												Amount = troop.Amount,
												Type = troop.Type,
											},
										}, time);

										Troops.Add(troop);

										success = true;
									}
									else
										MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TRAINING_SLOT);
								}


								if (success)
								{
									Parent.BeginUpdate();
									Parent.Crystal -= price_crystal;
									Parent.Mithril -= price_mithril;
									Parent.Gold -= price_gold;

									Parent.EndUpdate();

									ConsumeEnergy(estimated_time, time);

									if (space == 0L)
									{
										LastHarvest = time;
										StartTime = time;
									}

									ContinueTroopTraining(time);
								}
							}
							else if (Parent.CrystalAvailable < price_crystal)
							{
								MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659935)));
							}
							else if (Parent.MithrilAvailable < price_mithril)
							{
								MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659968)));
							}
							else if (Parent.GoldAvailable < price_gold)
							{
								MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474659899)));
							}
						}
						else
						{
							MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.Get(-474659741), new object[] { Info.Name }));
						}
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TRAINING_SPACE);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_DEPENDENCY_MISSING);
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_TROOP_CAPACITY);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);

		return success;
	}

	/// <summary>
	/// Same removal and LastHarvest rule as RemoveTroopsFromTraining. The refund uses the unscaled
	/// template prices × CameraDeadZone, and no capacity release is called here.
	/// </summary>
	public void RemoveTroopsFromHealing(Troop troop, DateTime time)
	{
		for (int i = 0; i < Troops.Count; i++)
		{
			if (Troops[i].Type == troop.Type)
			{
				var cancel = Math.Min(Troops[i].Amount, troop.Amount);

				Troops[i].Amount -= cancel;

				if (Troops[i].Amount == 0L)
				{
					Troops.RemoveAt(i);

					// Handle for issuing right refund time according to last troop removed.
					if (i == 0)
						LastHarvest = time;
				}

				UserBatchCommand.Execute(209, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
					LeadTroop = new Troop()
					{
						Amount = cancel,
						Type = troop.Type,
					},
				}, time);

				var unit = Parent.GetTile(troop.Type, 0);

				Parent.BeginUpdate();
				Parent.Crystal += (Int64)(unit.unitTemplate.Crystal * cancel * GameSettings2.Current.CameraDeadZone);
				Parent.Mithril += (Int64)(unit.unitTemplate.Mithril * cancel * GameSettings2.Current.CameraDeadZone);
				Parent.Gold += (Int64)(unit.unitTemplate.Gold * cancel * GameSettings2.Current.CameraDeadZone);

				Parent.EndUpdate();

				ContinueTroopTraining(time);
				break;
			}
		}
	}

	/// <summary>
	/// Pays gems for the whole remaining training time, moves the entire queue into the city as
	/// finished units, empties it and recomputes the timers.
	/// </summary>
	public void RecallAllTroops(Player user, DateTime time)
	{
		var cost = GetTrainingGemCost(time);

		if (cost <= user.Gem)
		{
			UserBatchCommand.Execute(210, new BattleReportData()
			{
				Name 		= Parent.Id,
				Timestamp 	= this.BuildingId,
			}, time);
			DialogManager.GetInstance().Flush();

			user.Gem -= cost;

			Parent.AddTroops(TroopsArray, this);

			Troops.Clear();

			ContinueTroopTraining(time);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
	}

	/// <summary>
	/// The boost end is set to `time` + LongCooldownSeconds, replacing any later end rather than
	/// extending it.
	/// </summary>
	public void PurchaseTroopBoost(Player user, DateTime time)
	{
		if (State == 1L)
		{
			if (Parent.BarrackBoostCost <= user.Gem)
			{
				UserBatchCommand.Execute(235, new BattleReportData()
				{
					Name = Parent.Id,
					Timestamp = this.BuildingId,
				}, time);
				DialogManager.GetInstance().Flush();

				user.Gem -= Parent.BarrackBoostCost;

				TroopBoostEnd = time.AddSeconds(GameSettings2.Current.LongCooldownSeconds);
			}
			else
				MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// Moving LastHarvest earlier makes more time count as elapsed. Under a boost active at
	/// LastHarvest, the shift is divided by the ratio because boosted seconds count ratio times.
	/// Example: a 600 s item at ratio 2 moves LastHarvest back 300 s. StartTime shifts by the full
	/// amount. UpdateState then finishes what is due, and Parent.RunCompleteCurTraining is called.
	/// </summary>
	public void SpeedUpTrainingWithItem(Player user, Int32 item_id, DateTime time)
	{
		if (State == 1L)
		{
			if (TotalTroopsInTraining > 0L)
			{
				var item = ItemCatalog.Current.FindItem(item_id);

				if (item != null)
				{
					var effect = item.FindAttribute(17);

					if (effect != null)
					{
						UserBatchCommand.Execute(217, new BattleReportData()
						{
							Name = Parent.Id,
							Timestamp = this.BuildingId,
							Count = item_id,
						}, time);
						DialogManager.GetInstance().Flush();

						user.BuyAndConsume(item_id, 1);

						if (IsTroopBoostActive(LastHarvest))
						{
							LastHarvest = LastHarvest.AddSeconds(effect.Value * -1 / Parent.BarrackBoostRatio);
						}
						else
						{
							LastHarvest = LastHarvest.AddSeconds(effect.Value * -1);

							// If the earlier LastHarvest now falls before an old boost end, that
							// end is pulled back before it, so a past boost is not applied to the
							// shifted window.
							if (IsTroopBoostActive(LastHarvest) == true)
								TroopBoostEnd = LastHarvest.AddSeconds(-1d);
						}

						StartTime = StartTime.AddSeconds(effect.Value * -1);
						UpdateState(time);
						Parent.RunCompleteCurTraining(this);
						MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474678417)), TextHelper.FormatSecondsAs((Single)effect.Value, TextHelper.DurationFormat.Full)));
					}
					else
						MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
				}
				else
					MessageDialog2.ShowErrorCode(ServerError.ERROR_UNKNOWN);
			}
		}
		else
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NOT_READY);
	}

	/// <summary>
	/// Sums queue costs using this building's ratios, so only type 17 scales them; every other type
	/// uses factor 1. An empty list gives an all-zero cost.
	/// </summary>
	public ResourceCost CalculateTroopCost(IList<Troop> troops)
	{
		var total = new ResourceCost();

		for (int i = 0; i < troops.Count; i++)
		{
			var unit_info = Parent.GetTile(troops[i].Type, 0);
			var cost = unit_info.unitTemplate.Scale(TroopResourceCostRatio, TroopTimeCostRatio);

			total.Crystal += troops[i].Amount * cost.Crystal;
			total.Mithril += troops[i].Amount * cost.Mithril;
			total.Gold += troops[i].Amount * cost.Gold;
			total.Tokens += troops[i].Amount * cost.Tokens;
		}

		return total;
	}

	/// <summary>
	/// Picks one of the four sides of BoundingBox at random and a random point along it. If that
	/// point is off the city path, it scans up to Footprint.Price offsets, trying four candidates
	/// for each offset. If none lies on the path, it returns the building's centre.
	/// </summary>
	public Point GetRandomEdgePoint()
	{
		var target = new Point() { X = this.X, Y = this.Y };
		var box = this.BoundingBox;
		// randomly select the side to exit.
		switch (UnityEngine.Random.Range(0, 4))
		{
			case 0:
				target.X = box.Left;
				target.Y = (Int32)(box.Top + UnityEngine.Random.Range(0f, (Single)box.Height));
				break;
			case 1:
				target.X = box.Right;
				target.Y = (Int32)(box.Top + UnityEngine.Random.Range(0f, (Single)box.Height));
				break;
			case 2:
				target.X = (Int32)(box.Left + UnityEngine.Random.Range(0f, (Single)box.Width));
				target.Y = box.Top;
				break;
			case 3:
				target.X = (Int32)(box.Left + UnityEngine.Random.Range(0f, (Single)box.Width));
				target.Y = box.Bottom;
				break;
		}

		// correction to fit into the city path.
		if (Parent.CheckCityPath(target) == false)
		{
			for (int i = 0; i < Info.Footprint.Price; i++)
			{
				target = new Point(box.Left, box.Bottom + i);
				if (Parent.CheckCityPath(target) == true)
					break;

				target = new Point(box.Right, box.Bottom + i);
				if (Parent.CheckCityPath(target) == true)
					break;

				target = new Point(box.Left + i, box.Bottom);
				if (Parent.CheckCityPath(target) == true)
					break;

				target = new Point(box.Left + i, box.Top);
				if (Parent.CheckCityPath(target) == true)
					break;
			}
		}

		if (Parent.CheckCityPath(target) == false)
		{
			target = new Point() { X = this.X, Y = this.Y };
		}
		
		return target;
	}

	/// <summary>
	/// Health drops by SecondValue, floored at zero. Loot is taken from the store that fits the
	/// building type. Types 1 and 2 instead move LastHarvest so the accumulated amount falls by the
	/// looted quantity. Example: 80 accumulated, 50 looted and 60 per hour move LastHarvest to 30
	/// minutes before now, leaving 30.
	/// </summary>
	public void ApplyAttackDamage(LootRecord arg)
	{
		if (arg != null)
		{
			Health = Math.Max(0f, Health - arg.SecondValue);

			if (arg.Loot != null)
			{
				switch (BuildingType)
				{
					case 0L:
						if (Loot != null)
						{
							Loot.Crystal = Math.Max(0L, Loot.Crystal - arg.Loot.Crystal);
							Loot.Mithril = Math.Max(0L, Loot.Mithril - arg.Loot.Mithril);

							// Gold that goes negative means the loot exceeded stored gold. The
							// excess is taken from production by moving LastHarvest back, and
							// stored gold is set to zero.
							if ((Loot.Gold -= arg.Loot.Gold) < 0L)
							{
								LastHarvest = ServerClock.GetServerNow().AddSeconds(Math.Max(0f, AccumulatedResource + Loot.Gold) * -3600d / EffectiveProduction);
								Loot.Gold = 0L;
							}
						}
						break;
					
					case 3L:
						Inventory = Math.Max(0L, Inventory - arg.Loot.Crystal);
						break;
					
					case 4L:
						Inventory = Math.Max(0L, Inventory - arg.Loot.Mithril);
						break;
					
					case 18L:
						Inventory = Math.Max(0L, Inventory - arg.Loot.Gold);
						break;

					case 1L:
						LastHarvest = ServerClock.GetServerNow().AddSeconds(Math.Max(0f, AccumulatedResource - arg.Loot.Crystal) * -3600d / EffectiveProduction);
						break;
					
					case 2L:
						LastHarvest = ServerClock.GetServerNow().AddSeconds(Math.Max(0f, AccumulatedResource - arg.Loot.Mithril) * -3600d / EffectiveProduction);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Completes an upgrade for free when the remaining time is within the grace period, using the
	/// same expired-timer step as the paid speed-up.
	/// </summary>
	public void FreeUpgrade(DateTime time)
	{
		if (IsFreeUpgradeAvailable && IsUpgrading)
		{
			UserBatchCommand.Execute(236, new BattleReportData()
			{
				Name = Parent.Id,
				Timestamp = this.BuildingId,
			}, time);
			DialogManager.GetInstance().Flush();

			BeginUpdate();

			UpgradeReady = time.AddSeconds(-1d);
			UpdateState(time);

			EndUpdate();
		}
	}

	/// <summary>
	/// HelpRequest becomes Level + 1, which keeps IsGuildHelpAvailable false until the upgrade
	/// finishes.
	/// </summary>
	public void RequestGuildHelp(DateTime time)
	{
		if (IsGuildHelpAvailable && IsUpgrading)
		{
			UserBatchCommand.Execute(226, new BattleReportData()
			{
				Name = Parent.Id,
				Timestamp = this.BuildingId,
			}, time);
			DialogManager.GetInstance().Flush();

			HelpRequest = Level + 1L;
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474678455)));
		}
	}

	/// <summary>
	/// The technology's BuildingId is sent in the Level field. Its HelpRequest is raised past its
	/// level in the same way as RequestGuildHelp.
	/// </summary>
	public void RequestTechGuildHelp(BuildingSlot tech, DateTime time)
	{
		if (tech.IsGuildHelpAvailable && tech.IsResearching)
		{
			UserBatchCommand.Execute(227, new BattleReportData()
			{
				Name 		= Parent.Id,
				Timestamp 	= this.BuildingId,
				Level 		= tech.BuildingId,
			}, time);
			DialogManager.GetInstance().Flush();

			tech.HelpRequest = tech.Level + 1;
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474678486)));
		}
	}

	/// <summary>
	/// Clearing Parent through its setter removes the type 9 troop handler from the city before the
	/// listeners are disposed.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Parent = null;

		spyCallback.Dispose();

		base._DisposeInternal();
	}

	#region runOnDestroyed

	/// <summary>
	/// Runs after a demolition timer completes. It clears the city's selection if it points at this
	/// building, announces the removal, drops the building from Parent.buildings and recalculates
	/// the player's power.
	/// </summary>
	private void runOnDestroyed()
	{
		// Reset Selected building.
		if (Parent.SelectedBuilding != null &&
			Parent.SelectedBuilding.BuildingId == this.BuildingId)
			Parent.SelectedBuilding = null;
	
		MessageDialog2.ShowMessage(string.Format(Localization.Get(StringTable.Get(-474626809)), Info.Name));

		Parent.buildings.Remove(this);

		Player.Current.RecalculatePower();
	}

	#endregion
}
