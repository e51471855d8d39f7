/*
 * Keyed data table loaded from persistent storage under "Config/Data/GameData" the first time
 * Current is read. After loading, and whenever a new table is assigned, _Initialize rewrites the
 * symbol and variant names in place: some troop names are renamed, and names that are not troops
 * and have no available resource get a default. Assigning Current also saves the initialized table
 * back under the same key. SymbolsArray builds, on first access, a LayoutSymbol for each symbol,
 * sorted by order.
 */
using System.Collections.Generic;
using UnityEngine;
using SH.Model;

//=======================================================================================
public sealed class SymbolTable
{
	//===================================================================================
	[StringKey("A")]
	public string name;
	[StringKey("B")]
	public string[] variants;
	[StringKey("C")]
	public string[] symbols;
	[StringKey("D")]
	public ArgbColor[] layers;
	[StringKey("E")]
	public int[] orders;

	[Singleton]
	private LayoutSymbol[] mSymbols;

	[Singleton]
	private static SymbolTable mCurrent;
	private static System.Comparison<LayoutSymbol> SymbolComparison = new System.Comparison<LayoutSymbol>(_Compare);
	//===================================================================================
	[Singleton]
	public LayoutSymbol[] SymbolsArray
	{
		get
		{
			if (mSymbols == null)
			{
				List<LayoutSymbol> symbolList = new List<LayoutSymbol>();
				// Each symbol keeps its position as Index, and Order defaults to that position
				// unless orders has an entry there. For example, orders {5, 1} with three symbols
				// gives orders 5, 1, 2, which sort to the second, third and then first symbol.
				for (byte i = 0; i < symbols.Length; i++)
				{
					LayoutSymbol symbol = new LayoutSymbol();
					symbol.Symbol = symbols[i];
					symbol.Index = i;
					symbol.Order = i;
					if (orders != null && i < orders.Length)
					{
						symbol.Order = orders[i];
					}
					symbolList.Add(symbol);
				}
				// List.Sort is not stable, so symbols with equal orders may come out in any order.
				symbolList.Sort(SymbolComparison);
				// Cached on first access, so later changes to symbols or orders do not show here.
				mSymbols = symbolList.ToArray();
			}

			return mSymbols;
		}
	}
	//===================================================================================
	private void _Initialize()
	{
		if (symbols != null)
		{
			for (int i = 0; i < symbols.Length; i++)
			{
				if(symbols[i] != null)
				{
					// The renames run before the resource check below, and every new name starts
					// with "Troop_", so renamed entries skip that check.
					switch(symbols[i])
					{
						case "Troop_Marksman":
							symbols[i] = "Troop_Fighter";
							break;
						case "Troop_Lancer":
							symbols[i] = "Troop_Scout";
							break;
						case "Troop_Magician":
							symbols[i] = "Troop_Pikeman";
							break;
						case "Troop_Priest":
							symbols[i] = "Troop_Swordsman";
							break;
						case "Troop_Sacker":
							symbols[i] = "Troop_ArcherTroop";
							break;
					}
				}
				// Names starting with "Troop_", matched without regard to case, are never checked;
				// any other name without an available resource becomes the fallback.
				if (symbols[i] != null && (!symbols[i].StartsWith("Troop_", System.StringComparison.OrdinalIgnoreCase)) && !ResourceHelper.IsResourceAvailable(symbols[i]))
				{
					symbols[i] = "BUILDING_Fortress";
				}
			}
		}

		if (variants != null)
		{
			for (int i = 0; i < variants.Length; i++)
			{
				if (variants[i] != null && (!variants[i].StartsWith("Troop_", System.StringComparison.OrdinalIgnoreCase)) && !ResourceHelper.IsResourceAvailable(variants[i]))
				{
					variants[i] = "ACHIEVEMENT_RepairedDefenses";
				}
			}
		}
	}
	//===================================================================================
	[Singleton]
	public static SymbolTable Current
	{
		get
		{
			if(mCurrent == null)
			{
				// Loaded and initialized once; later reads return the same instance.
				mCurrent = AppEnvironment.LoadPersistent<SymbolTable>("Config/Data/GameData");
				mCurrent._Initialize();
			}
			return mCurrent;
		}
		set
		{
			// Assigning null is ignored and the current table is kept.
			if (value != null)
			{
				mCurrent = value;
				mCurrent._Initialize();
				// Saved after _Initialize, so the stored copy already holds the replaced names.
				AppEnvironment.SavePersistent<SymbolTable>(mCurrent, "Config/Data/GameData");
			}
		}
	}
	//===================================================================================
	private static int _Compare(LayoutSymbol a, LayoutSymbol b)
	{
		return a.Order.CompareTo(b.Order);
	}
	//===================================================================================
}
