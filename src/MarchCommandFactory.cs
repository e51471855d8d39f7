/*
 * Encodes unit commands as BattleReport2 values and turns a JSON-encoded command back into a unit
 * state. The Wave field tags the kind: 0 return, 1 single, 2 march and deploy, 3 troops; the other
 * fields are reused, with Kills holding the unit id, Losses the type id and Stars the level. Unit
 * ids below 1000 are base units and ids from 1000 up are enemy units. LookupUnit deserializes a
 * description and builds a ClientConstants only for wave-2 commands, reading its data from the
 * injected IBattleContext.
 */
using UnityEngine;
using SH.Model;
using Mineria.GUI;
using Mineria.Data;
using Mineria;

public sealed class MarchCommandFactory : IUnitLookup
{
	#region private readonly IBattleContext _context
	
	private readonly IBattleContext _context;
	#endregion

	#region public MarchCommandFactory(IBattleContext context)
	
	public MarchCommandFactory(IBattleContext context)
	{
		_context = context;
	}
	#endregion
	
	#region public static bool IsBaseUnitType(int raw_model_id)
	
	public static bool IsBaseUnitType(int raw_model_id)
	{
		// Example: 999 is a base unit id, 1000 is not.
		return raw_model_id < 1000;
	}
	#endregion

	#region public static bool IsBaseUnit(IArmyUnit obj)
	
	public static bool IsBaseUnit(IArmyUnit obj)
	{
		return obj != null && IsBaseUnitType(obj.UnitType);
	}
	#endregion
	
	#region public static int ToEnemyUnitId(int raw_model_id)
	
	public static int ToEnemyUnitId(int raw_model_id)
	{
		// Base ids are moved up by 1000 and enemy ids are kept. Example: 15 gives 1015, and 1015
		// stays 1015.
		return raw_model_id < 1000 ? raw_model_id + 1000 : raw_model_id;
	}
	#endregion
	
	#region public static int ToBaseUnitId(int model_id)
	
	public static int ToBaseUnitId(int model_id)
	{
		// The inverse of ToEnemyUnitId for ids from 1000 up. Example: 1015 gives 15, and 15 stays
		// 15.
		return model_id >= 1000 ? model_id - 1000 : model_id;
	}
	#endregion

	#region public static BattleReport2 CreateMarchCommand(int unit_id, int type_id, int level, int score, int duration, bool is_victory, LootRecord terrain)
	
	public static BattleReport2 CreateMarchCommand(int unit_id, int type_id, int level, int score, int duration, bool is_victory, LootRecord terrain)
	{
		return new BattleReport2()
		{
			Wave = 2, Kills = unit_id, Losses = type_id, Rank = 1, Stars = level,
			Score = score, Duration = duration, IsVictory = is_victory, Terrain = terrain
		};
	}
	#endregion

	#region public static BattleReport2 CreateDeployCommand(int unit_id, int type_id, int rank, int level, int score, int duration)
	
	public static BattleReport2 CreateDeployCommand(int unit_id, int type_id, int rank, int level, int score, int duration)
	{
		// The unit id is stored in its enemy form, so LookupUnit always takes the unit-data branch
		// for deploy commands.
		return new BattleReport2() { Wave = 2, Kills = ToEnemyUnitId(unit_id), Losses = type_id, Rank = rank, Stars = level, Score = score, Duration = duration };
	}
	#endregion
	
	#region public static BattleReport2 CreateReturnCommand(int delay, int duration)
	
	public static BattleReport2 CreateReturnCommand(int delay, int duration)
	{
		return new BattleReport2() { Wave = 0, Score = delay, Duration = duration };
	}
	#endregion
	
	#region public static BattleReport2 CreateSingleCommand(int type)
	
	public static BattleReport2 CreateSingleCommand(int type)
	{
		return new BattleReport2() { Wave = 1, Round = type };
	}
	#endregion

	#region public static BattleReport2 CreateTroopsCommand(Troop[] troops)
	
	public static BattleReport2 CreateTroopsCommand(Troop[] troops)
	{
		return new BattleReport2() { Wave = 3, Troops = troops };
	}
	#endregion
	
	#region public IUnitState LookupUnit(int instanceID, string description)
	
	public IUnitState LookupUnit(int instanceID, string description)
	{
		BattleReport2 command;
		UnitData unitData;
		MapObjectData objectData;
		IUnitState unit = null;

		// Decode description
		command = JsonHelper.DeserializeGeneric<BattleReport2>(description);

		// A null result or any wave other than 2 leaves the unit null.
		if (command != null && command.Wave == 2)
		{
			if (IsBaseUnitType(command.Kills))
			{
				// Base ids read map-object data; its creation time, victory flag and terrain go
				// into the unit.
				objectData = _context.GetMapObjectData(command.Kills, command.Losses, command.Stars);
				PrefabEntry prefab = ResourceHelper.CloneValue<PrefabEntry>(objectData.Stats);
				prefab.Scale = objectData.ViewScale;
				unit = new ClientConstants(instanceID, command.Stars, command.Kills, command.Losses, command.Rank, prefab, objectData.Footprint, command.Score, command.Duration, objectData.CreatedAt, command.IsVictory, command.Terrain, _context);
			}
			else
			{
				// Enemy ids are turned back to base ids for the lookup, and the level from the
				// unit data replaces the type id kept in Losses before the unit is built.
				unitData = _context.GetUnitData(ToBaseUnitId(command.Kills), command.Losses, command.Stars);
				command.Losses = unitData.level;
				PrefabEntry prefab = ResourceHelper.CloneValue<PrefabEntry>(unitData.visual);
				prefab.Scale = unitData.ViewScale;
				unit = new ClientConstants(instanceID, command.Stars, command.Kills, command.Losses, command.Rank, prefab, unitData.heroTemplate, command.Score, command.Duration, unitData.experience, false, null, _context);
			}
		}

		return unit;
	}
	#endregion
}
