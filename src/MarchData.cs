/*
 * Serialized march record with a commander, troops, and start and end ticks; Troop simply returns
 * Commander.
 */
using System;
using SH.Model;

public sealed class MarchData
{
	[StringKey("A")]
	public Troop Commander;
	[StringKey("B")]
	public Troop[] Troops;
	[StringKey("C")]
	public Int64 StartTick;
	[StringKey("D")]
	public Int64 EndTick;
	[Singleton]
	public Troop Troop { get { return Commander; } }

	public MarchData()
	{
	}
}
