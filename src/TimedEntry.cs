/*
 * A sortable record ordered by Timestamp, then by Priority, both ascending; Order, Slot and Label
 * play no part in comparison.
 */
using System;

public sealed class TimedEntry : IComparable<TimedEntry>
{
	[StringKey("A")]
	public long Timestamp;
	[StringKey("B")]
	public int Order;
	[StringKey("C")]
	public int Slot;
	[StringKey("D")]
	public string Label;
	[StringKey("E")]
	public int Priority;

	public int CompareTo(TimedEntry other)
	{
		if (Timestamp != other.Timestamp)
		{
			return Timestamp.CompareTo(other.Timestamp);
		}
		return Priority.CompareTo(other.Priority);
	}
}
