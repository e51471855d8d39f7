using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mineria.Data;
using SH.Model;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CityTests
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	sealed class Tiles : ITileProvider
	{
		public UnitData[] Units;
		public UnitData GetTile(int id, int level) { return Units[id]; }
	}

	static UnitData Unit(int id, int space, long crystal, long gold, long seconds)
	{
		return new UnitData { unitId = id, level = 1, unitTemplate = new ResourceCost { Crystal = crystal, Gold = gold, Tokens = seconds, MinimumLevel = space } };
	}

	static MapObjectData Level(int id, int category, long seconds, int size)
	{
		return new MapObjectData { Id = id, Category = category, Sprite = new ResourceCost { Tokens = seconds }, Footprint = new UnitStats { Price = size } };
	}

	// J3: the HUD card shows name and level and clamps the power bar.
	[Fact]
	public void HudCardShowsNameLevelAndClampedPower()
	{
		var card = new GameObject("card");
		try
		{
			var bar = card.AddComponent<UISlider>();
			var name = new GameObject("NonameLabel").AddComponent<UILabel>();
			name.transform.parent = card.transform;
			var level = new GameObject("Text_MainResource").AddComponent<UILabel>();
			level.transform.parent = card.transform;

			CityPanel.UpdateCardView(card, "Lord", "12", 1.5f);
			Assert.Equal("Lord", name.text);
			Assert.Equal("12", level.text);
			Assert.Equal(1f, bar.value);

			// A null text or a negative power leaves that part as it was.
			CityPanel.UpdateCardView(card, null, "13", -1f);
			Assert.Equal("Lord", name.text);
			Assert.Equal("13", level.text);
			Assert.Equal(1f, bar.value);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(card);
		}
	}

	// J4: the city grid blocks a 6-cell band on every edge; the border grid adds a ring inside.
	[Fact]
	public void CityGridBlocksTheEdgeBandAndTheDefenseRing()
	{
		var grid = new BitGrid(40, 40);
		CityBase.AttackLayout(grid);
		Assert.True(grid[5, 20] && grid[34, 20] && grid[20, 5] && grid[20, 34]);
		Assert.False(grid[6, 20] || grid[33, 20] || grid[20, 6] || grid[20, 20]);
		Assert.Equal(255, grid.CellValue(0, 0));
		Assert.Equal(0, grid.CellValue(20, 20));

		CityBase.DefenseLayout(grid);
		Assert.True(grid[9, 20] && grid[20, 9] && grid[20, 30]);
		Assert.False(grid[10, 20] || grid[20, 20]);
	}

	// J4: the defense ring is marked on the right side as on the left.
	[Fact]
	public void DefenseRingCoversTheRightSide()
	{
		var grid = new BitGrid(40, 40);
		CityBase.DefenseLayout(grid);
		Assert.True(grid[30, 20] && grid[33, 20]);
		Assert.False(grid[29, 20]);
	}

	// J5: a building's level data comes from the city's table; a missing building fails a requirement.
	[Fact]
	public void BuildRequirementsAndLevelTableLookups()
	{
		var table = new FormationTable { Levels = new[] {
			new[] { Level(0, 0, 10, 6), Level(0, 0, 20, 6) },
			new[] { Level(1, 3, 40, 2) } } };
		var city = new CityBase { troopSource = table };

		Assert.Equal(2, city.GetCellIndex(0));
		Assert.Same(table.Levels[0][0], city.GetCell(0, 0));
		Assert.Same(table.Levels[0][1], city.GetCell(0, 9));
		Assert.Null(city.GetCell(5, 1));
		Assert.Equal(-1, city.GetCell(-1, 1).Id);

		// Level 0 or below is always met; any real level needs a building the city lacks.
		Assert.True(city.CheckSelfCondition(0, 0));
		Assert.False(city.CheckSelfCondition(0, 1));
	}

	// J5: the hall level that first allows one more building of a type.
	[Fact]
	public void HallLevelThatRaisesABuildingCap()
	{
		MapObjectData Hall(int allowed) { return new MapObjectData { Levels = new[] { new CountRange { Low = 7, High = allowed } } }; }
		var table = new FormationTable { Levels = new[] { new[] { Hall(1), Hall(1), Hall(2), Hall(3) } } };
		var barracks = new MapObjectData { Id = 7, Category = 0 };

		Assert.Equal(3, table.CountUntilThreshold(barracks, 1));
		Assert.Equal(1, table.CountUntilThreshold(barracks, 0));
		Assert.Equal(5, table.CountUntilThreshold(barracks, 3));
	}

	// J6: only damaged defenses that stand (state 1) add to the repair bill, each by its damaged
	// share of its cost, scaled by the settings. Buildings can't be added through the list's
	// handlers (hidden strings), so the test puts them in place by their fields.
	[Fact]
	public void OnlyDamagedDefensesAddToTheRepairBill()
	{
		var table = new FormationTable { Levels = new[] {
			new[] { new MapObjectData { Category = 2, Sprite = new ResourceCost { Crystal = 100, Mithril = 40, Tokens = 60 }, Footprint = new UnitStats { RawHealth = 100000 } } },
			new[] { new MapObjectData { Category = 0, Sprite = new ResourceCost { Crystal = 1000 }, Footprint = new UnitStats { RawHealth = 100000 } } } } };
		var city = new CityBase { troopSource = table };
		Building Put(long type, float health, long state)
		{
			var building = (Building)RuntimeHelpers.GetUninitializedObject(typeof(Building));
			building.BuildingType = type;
			building.Parent = city;
			typeof(Building).GetField("health", Any).SetValue(building, health);
			typeof(Building).GetField("state", Any).SetValue(building, state);
			return building;
		}
		city.buildings = new ObservableList<Building> { Put(0, 75, 1), Put(0, 50, 1), Put(0, 100, 1), Put(0, 10, 2), Put(1, 10, 1) };
		var settings = (GameSettings2)RuntimeHelpers.GetUninitializedObject(typeof(GameSettings2));
		settings.ZoomStep = 0.5f;
		settings.ShakeIntensity = 1f;
		typeof(GameSettings2).GetField("current", Any).SetValue(null, settings);
		typeof(Player).GetField("current", Any).SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(Player)));
		try
		{
			// Walls at 75 and 50 of 100 health: 25 % and 50 % of the cost, halved by the settings.
			ResourceCost repair = city.GetRepairCost();
			Assert.Equal((13L + 25L, 5L + 10L, 0L, 15L + 30L), (repair.Crystal, repair.Mithril, repair.Gold, repair.Tokens));
		}
		finally
		{
			typeof(GameSettings2).GetField("current", Any).SetValue(null, null);
			typeof(Player).GetField("current", Any).SetValue(null, null);
		}
	}

	// J7: a resource cell produces per hour up to the smaller of its capacity and inventory.
	[Fact]
	public void ResourceCellProductionIsCappedByCapacityAndInventory()
	{
		var info = new ResourceInfo { Production = 3600, Capacity = 5000, Inventory = 10000, LastHarvest = ServerClock.GetServerNow().AddMinutes(-30) };
		Assert.InRange(info.CalculateAccumulatedResource(), 1799f, 1802f);
		Assert.Equal(5000L, info.HarvestCapacity);

		info.Inventory = 1000;
		Assert.Equal(1000f, info.CalculateAccumulatedResource());
		Assert.Equal(1000L, info.HarvestCapacity);
	}

	// J8: a unit's training cost is scaled by the building's ratios; each cost above zero stays at least 1.
	[Fact]
	public void TrainingCostScalesAndRoundsPerResource()
	{
		var unit = new ResourceCost { Crystal = 3, Mithril = 1, Gold = 0, Tokens = 10 };
		ResourceCost cost = unit.Scale(0.5f, 0.25f);
		Assert.Equal(2, cost.Crystal);
		Assert.Equal(1, cost.Mithril);
		Assert.Equal(0, cost.Gold);
		Assert.Equal(2, cost.Tokens);
		Assert.Equal(3, unit.Crystal);
	}

	// J8: a training queue merges by type and never goes below zero.
	[Fact]
	public void TrainingQueueMergesByTypeAndClampsRemovals()
	{
		var queue = new ObservableList<Troop>("queue", true, true);
		var added = new Troop { Type = 2, Amount = 5 };
		Troop.AddTroop(queue, added);
		Troop.AddTroop(queue, new Troop { Type = 2, Amount = 3 });
		Troop.AddTroop(queue, new Troop { Type = 4, Amount = 1 });
		Assert.Equal(2, queue.Count);
		Assert.Equal(8, Troop.GetTroopCountByType(queue, 2));
		Assert.Equal(5, added.Amount);

		Troop.RemoveTroop(queue, new Troop { Type = 2, Amount = 20 }, false);
		Assert.Equal(0, Troop.GetTroopCountByType(queue, 2));
		Assert.Equal(2, queue.Count);
		Troop.RemoveTroop(queue, new Troop { Type = 4, Amount = 1 }, true);
		Assert.Single(queue);
	}

	// J9: wounded troops merge by type; their space comes from the city's unit data.
	[Fact]
	public void WoundedTroopsCountAndSpace()
	{
		var city = new CityBase { cityStorage = new Tiles { Units = new[] { Unit(0, 2, 10, 0, 5), Unit(1, 5, 0, 3, 9) } } };
		city.AddWoundedTroops(new[] { new Troop { Type = 0, Amount = 4 }, new Troop { Type = 0, Amount = 2 }, new Troop { Type = 1, Amount = 1 } });

		Assert.Equal(7, city.TotalWoundedTroop);
		Assert.Equal(6 * 2 + 1 * 5, city.TotalWoundedTroopSpace);
		Assert.Equal(2, city.WoundedTroopsArray.Length);

		city.RemoveWoundedTroop(new Troop { Type = 0, Amount = 10 });
		Assert.Equal(1, city.TotalWoundedTroop);
	}

	// J10: unit stats in display units, and damage against a building type scaled per mille.
	[Fact]
	public void UnitStatsAndAttackPowerAgainstATarget()
	{
		var stats = new UnitStats { RawHealth = 1999, RawAttackPower = 20000, AttackInterval = 500, Price = 3, VSBuilding_Raw = new[] { new long[] { 3, 1500 } } };
		Assert.Equal(1, stats.Health);
		Assert.Equal(40f, stats.DPS);
		Assert.Equal(30, (int)stats.GetDamageForLevel(3));
		Assert.Equal(20, (int)stats.GetDamageForLevel(4));

		// A unit always takes at least one space.
		Assert.Equal(1, new UnitData().UnitSpace);
		Assert.Equal(5, Unit(0, 5, 0, 0, 0).UnitSpace);
	}

	// J11: research prerequisites and the level lookup of a technology.
	[Fact]
	public void ResearchPrerequisitesAndTechLevels()
	{
		var techs = new[] { new BuildingSlot { BuildingId = 0 }, new BuildingSlot { BuildingId = 1 } };
		Assert.True(BuildingSlot.IsRequirementMet(techs, new IntPair { FirstValue = 1, SecondValue = 0 }));
		Assert.False(BuildingSlot.IsRequirementMet(techs, new IntPair { FirstValue = 1, SecondValue = 1 }));
		Assert.False(BuildingSlot.IsRequirementMet(techs, new IntPair { FirstValue = 2, SecondValue = 0 }));
		Assert.True(BuildingSlot.AreRequirementsMet(techs, null));
		Assert.True(BuildingSlot.NoneResearching(techs));

		var layout = new UnitLayoutData { Formations = new[] {
			new[] { new Technology { techId = 0, level = 1 }, new Technology { techId = 0, level = 2 } } } };
		Assert.Equal(2, layout.GetLevelCount(0));
		Assert.Equal(0, layout.GetLevelCount(3));
		Assert.Equal(1, layout.GetUnit(0, 0).level);
		Assert.Equal(2, layout.GetUnit(0, 2).level);
		Assert.Equal(1, layout.GetUnit(0, 9).level);
		Assert.Null(layout.GetUnit(1, 1));
	}

	// A null or empty formation row gives no unit, so the element reads as unavailable.
	[Fact]
	public void UnitLayoutRowWithoutLevelsHasNoUnit()
	{
		var layout = new UnitLayoutData { Formations = new[] { null, new Technology[0] } };
		Assert.Null(layout.GetUnit(0, 1));
		Assert.Null(layout.GetUnit(1, 1));
		Assert.False(layout.IsAvailable(0));
		Assert.False(layout.IsAvailable(1));
	}

	// J12: a hero talent needs every prerequisite talent at its level; checking stops at the first miss.
	[Fact]
	public void TalentPrerequisites()
	{
		var talents = new[] { new Talent { TalentId = 0, Level = 2 }, new Talent { TalentId = 1, Level = 0 } };
		Assert.True(Talent.AllPrerequisitesMet(talents, null));
		Assert.True(Talent.AllPrerequisitesMet(talents, new[] { new IntPair { FirstValue = 0, SecondValue = 2 } }));
		Assert.False(Talent.AllPrerequisitesMet(talents, new[] {
			new IntPair { FirstValue = 0, SecondValue = 1 }, new IntPair { FirstValue = 1, SecondValue = 1 } }));
		Assert.False(Talent.PrerequisiteMet(talents, new IntPair { FirstValue = 5, SecondValue = 0 }));
	}

	// A talent with no entries row reads as no entry, no count and no sum.
	[Fact]
	public void LevelTableRowWithoutEntries()
	{
		var table = new LevelTable { Entries = new BonusEntry[][] { null } };
		Assert.Null(table.GetEntry(0, 1));
		Assert.Equal(0, table.GetEntryCount(0));
		Assert.Equal(0, table.SumEntryValues(0, 1));
	}

	// The city's citizens stop their tenth-of-a-second updates when the city view is disposed.
	[Fact]
	public void CityViewStopsItsCitizensUpdatesWhenDisposed()
	{
		var city = new CityBase();
		var citizens = new CombatEffectsManager(city);
		var root = new GameObject("city");
		typeof(GameSettings2).GetField("current", Any).SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(GameSettings2)));
		typeof(Player).GetField("current", Any).SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(Player)));
		try
		{
			var view = new CityObjectsController(city, citizens, root, null, null);
			object manager = typeof(Mineria.Utils.UpdateManager).GetField("s_instance", Any).GetValue(null);
			var due = (System.Collections.IList)typeof(Mineria.Utils.UpdateManager).GetField("_rgDecisecond", Any).GetValue(manager);
			Assert.True(due.Contains(citizens));
			view.Dispose();
			Assert.False(due.Contains(citizens));
		}
		finally
		{
			citizens.Dispose();
			UnityEngine.Object.DestroyImmediate(root);
			typeof(GameSettings2).GetField("current", Any).SetValue(null, null);
			typeof(Player).GetField("current", Any).SetValue(null, null);
		}
	}
}
