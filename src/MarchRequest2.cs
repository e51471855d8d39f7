/*
 * Serializable record whose fields are stored under the StringKey names A to T and AB; its only
 * behaviour, SumRewards, derives the three totals from rewards.
 */
using System;
using Mineria.Data;
using Mineria.Network;
using SH.Model;
using UnityEngine;

public sealed class MarchRequest2 : BaseRequest
{
	[StringKey("A")]
	public string label;

	[StringKey("B")]
	public MapCell cell;

	[StringKey("C")]
	public int index;

	[StringKey("D")]
	public DateTime startTime;

	[StringKey("E")]
	public long totalCrystal;

	[StringKey("F")]
	public long totalMithril;

	[StringKey("G")]
	public long totalGold;

	[StringKey("H")]
	public RankGroup resource;

	[StringKey("I")]
	public Troop[] troops;

	[StringKey("J")]
	public Troop[] returningTroops;

	[StringKey("K")]
	public LootRecord[] rewards;

	[StringKey("L")]
	public int firstValue;

	[StringKey("M")]
	public int secondValue;

	[StringKey("N")]
	public int[] firstCounts;

	[StringKey("O")]
	public int[] secondCounts;

	[StringKey("P")]
	public long cost;

	[StringKey("Q")]
	public Troop[] defenders;

	[StringKey("R")]
	public int stage;

	[StringKey("S")]
	public int round;

	[StringKey("T")]
	public int phase;

	[StringKey("AB")]
	public long duration;

	public MarchRequest2()
	{
	}

	public void SumRewards()
	{
		// Totals are zeroed first so repeated calls don't accumulate; a null rewards array leaves
		// all three at 0, and entries with null Loot are skipped. Two rewards with Crystal 5 and 7
		// give totalCrystal 12.
		this.totalCrystal = (this.totalMithril = (this.totalGold = 0L));
		if (this.rewards != null)
		{
			for (int i = 0; i < this.rewards.Length; i++)
			{
				if (this.rewards[i].Loot != null)
				{
					this.totalCrystal += this.rewards[i].Loot.Crystal;
					this.totalMithril += this.rewards[i].Loot.Mithril;
					this.totalGold += this.rewards[i].Loot.Gold;
				}
			}
		}
	}
}
