/*
 * Tracks how many units of one kind (Type) and at what Level, with static helpers that treat lists
 * or arrays of these as stacks keyed by Type. AddTroop and AddTroops merge amounts into an
 * existing stack or append a clone, and RemoveTroop subtracts without going below zero. The
 * Calculate methods sum Amount times per-unit figures looked up from an ITileProvider. Amount is
 * set through the base class's _SetProperty, while Type and Level are plain fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace SH.Model
{
public class Troop : Mineria.Data.ObservableEntity
{
	public const int TROOP_TYPE_MINOTAUR = 0;
	public const int TROOP_TYPE_ARCHER = 1;
	public const int TROOP_TYPE_KNIGHT = 2;
	public const int TROOP_TYPE_CANNON_BOY = 3;
	public const int TROOP_TYPE_MAGE = 4;
	public const int TROOP_TYPE_MINION = 5;
	public const int TROOP_TYPE_DRAGON = 6;
	public const int TROOP_TYPE_DESTROYER = 7;
	public const int TROOP_TYPE_ANGEL = 8;
	public const int TROOP_TYPE_BUILDER = 9;
	public const int TROOP_TYPE_NPC_WARRIOR = 10;
	public const int TROOP_TYPE_NPC_ARCHER = 11;
	public const int TROOP_TYPE_KOB = 12;
	public const int TROOP_TYPE_LAVA_BOMB = 13;
	public const int TROOP_TYPE_REAPER = 14;
	public const int TROOP_TYPE_MAMMOTH = 15;

	[StringKey("A")]
	public int Type;

	[StringKey("B")]
	public long Amount
	{
		get { return m_Amount; }
		set { _SetProperty("Amount", ref m_Amount, value); }
	}
	[Singleton] long m_Amount;

	[StringKey("C")]
	public int Level;

	/// <summary>
	/// Adds into the first entry of the same Type, or else appends a clone so the list never holds
	/// the caller's object; Level is not compared, so the merged stack keeps its own level.
	/// Example: list {Archer 5} plus Archer 3 becomes {Archer 8}.
	/// </summary>
	public static void AddTroop(IList<Troop> troopList, Troop troopToAdd)
	{
		foreach (Troop troop in troopList)
		{
			if (troop.Type == troopToAdd.Type)
			{
				troop.Amount += troopToAdd.Amount;
				// Clearing the local parameter marks that a merge happened, so the clone below is
				// skipped; the caller's reference is unaffected.
				troopToAdd = null;
				break;
			}
		}
		
		if (troopToAdd != null)
			troopList.Add((Troop)troopToAdd.Clone ());
	}
	
	//	Remove troops from troop lists. Does not merge troop lists.
	//	Can remove and not destroy all the troops of a given type
	//	Will not create a negative troop
	public static void RemoveTroop(IList<Troop> troopList, Troop troopToRemove, bool destroyZeroTroops)
	{
		foreach (Troop troop in troopList)
		{
			if (troop.Type == troopToRemove.Type)
			{
				// Subtraction is clamped to what is present: with 5 and 8 to remove, 5 - Min(5, 8)
				// leaves 0.
				troop.Amount -= Math.Min(troop.Amount, troopToRemove.Amount);
				if (troop.Amount == 0 && destroyZeroTroops == true)
					troopList.Remove(troop);
				break;
			}
		}
	}
	
	//	Adds an entire list of troops to another list
	public static void AddTroops(IList<Troop> troopList, IList<Troop> troopsToAdd)
	{
		foreach (Troop troop in troopsToAdd)
			AddTroop(troopList, troop);
	}

	public static long CalculateResourceLoad(Troop[] troops, ITileProvider propHelper)
	{
		long load = 0;
		
		if (troops != null)
		{
			for (int i = 0; i < troops.Length; i++)
			{
				if (troops[i] != null)
					load += propHelper.GetTile(troops[i].Type, 0).experience * troops[i].Amount;
			}
		}
		
		return load;
	}

	public static long CalculateGoldLoad(Troop[] troops, ITileProvider propHelper)
	{
		long load = 0;
		
		if (troops != null)
		{
			for (int i = 0; i < troops.Length; i++)
			{
				if (troops[i] != null)
					load += propHelper.GetTile(troops[i].Type, 0).cost * troops[i].Amount;
			}
		}
		
		return load;
	}

	public static long CalculateUnitSpace(IList<Troop> troopList, ITileProvider propHelper)
	{
		long unitSpace = 0;
		
		if (troopList != null)
		{   
			for (int i = 0; i < troopList.Count; i ++)
			{
				if (troopList[i] != null)
				{
					// Unlike the load sums, this looks up the troop's own Level.
					UnitData troopProp = propHelper.GetTile(troopList[i].Type, troopList[i].Level);
					unitSpace += troopList[i].Amount * troopProp.UnitSpace;
				}
			}
		}
		
		return unitSpace;
	}

	public static long CalculateUnitCount(IList<Troop> troopList)
	{
		long unitCount = 0;
		
		if (troopList != null)
		{
			for (int i = 0; i < troopList.Count; i ++)
			{
				if (troopList[i] != null)
				{
					unitCount += troopList[i].Amount;
				}
			}
		}
		
		return unitCount;
	}

	public static long CalculateUnitCount(Troop[] troops)
	{
		long unitCount = 0;
		
		if (troops != null)
		{
			for (int i = 0; i < troops.Length; i++)
			{
				
				if (troops[i] != null)
				{
					unitCount += troops[i].Amount;
				}
			}
		}
		
		return unitCount;
	}

	public static void RemoveZeroTroops(IList<Troop> troops)
	{
		int i = 0;
		// i advances only when nothing was removed, since RemoveAt shifts the next entry into slot
		// i; amounts [0, 0, 3] lose two entries at index 0 and keep 3.
		while (i < troops.Count)
		{
			if (troops[i].Amount == 0)
			{
				troops.RemoveAt (i);
			}
			else
			{
				i++;
			}
		}
	}
	
	public static long GetTroopCountByType(IList<Troop> troops, int troopType)
	{
		long count = 0;
		// Has no null checks, and sums every entry of the type, so duplicate stacks are counted
		// together.
		for (int i = 0; i < troops.Count; i ++)
		{
			if (troops[i].Type == troopType)
			{
				count += troops[i].Amount;
			}
		}
		return count;
	}
	
	public static List<Troop> CopyTroops(IList<Troop> sourceArray)
	{
		List<Troop> outArray = new List<Troop>();
		for (int i = 0; i < sourceArray.Count; i ++)
		{
			// Builds new Troop objects from the three fields instead of calling Clone.
			outArray.Add(new Troop() { Type = sourceArray[i].Type, Amount = sourceArray[i].Amount, Level = sourceArray[i].Level});
		}
		return outArray;
	}
	
	public static UnitData GetLeadingTroop(Troop[] troops)
	{
		// The tile for (0, 0) is the result when the array is null or all its entries are null;
		// otherwise the first non-null entry decides.
		UnitData leadingTroopProp = Player.Current.GetTile(0, 0);
		
		if (troops != null)
		{
			for (int i = 0; i < troops.Length; i++)
			{
				if (troops[i] != null)
				{
					leadingTroopProp = Player.Current.GetTile(troops[i].Type, troops[i].Level);
					break;
				}
			}
		}
		return leadingTroopProp;
	}
}
}
