/*
 * Holds one help record with its serialized fields; HelpReceived and HasHelper both read HelpedBy
 * and treat a null array as empty.
 */
using System;

public sealed class HelpStatus
{
	[StringKey("A")]
	public long PlayerId;

	[StringKey("B")]
	public int Index;

	[StringKey("C")]
	public DateTime LastHelpTime;

	[StringKey("D")]
	public int Capacity;

	[StringKey("F")]
	public string[] HelpedBy;

	[Singleton]
	public int HelpReceived
	{
		get
		{
			int result;
			if (HelpedBy != null)
			{
				result = HelpedBy.Length;
			}
			else
			{
				result = 0;
			}
			return result;
		}
	}

	/// <summary>
	/// Linear search with ordinal string equality; a null playerId matches only a null entry.
	/// </summary>
	public bool HasHelper(string playerId)
	{
		bool result = false;
		if (HelpedBy != null)
		{
			for (int i = 0; i < HelpedBy.Length; i++)
			{
				if (HelpedBy[i] == playerId)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}
}
