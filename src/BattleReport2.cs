/*
 * Plain data record for one battle result. Each field is bound by StringKey to a one-letter key, A
 * through K, in declaration order.
 */
using System;
using SH.Model;

public sealed class BattleReport2
{
	[StringKey("A")]
	public Int32 Wave;
	[StringKey("B")]
	public Int32 Round;
	[StringKey("C")]
	public Int32 Stars;
	[StringKey("D")]
	public Int32 Kills;
	[StringKey("E")]
	public Int32 Losses;
	[StringKey("F")]
	public Int32 Score;
	[StringKey("G")]
	public Int32 Duration;
	[StringKey("H")]
	public Troop[] Troops;
	[StringKey("I")]
	public LootRecord Terrain;
	[StringKey("J")]
	public bool IsVictory;
	[StringKey("K")]
	public Int32 Rank;

	public BattleReport2()
	{
	}
}
