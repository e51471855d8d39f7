/*
 * Maps an amount onto tiers bounded by the Timestamp values of Thresholds, giving a tier index or
 * a fill ratio from 0 to 1.
 */
using UnityEngine;

public sealed class ProgressTable
{
	[StringKey("B")]
	public ResultRecord[] Bonuses;

	[StringKey("C")]
	public QuestStateMessage[] Thresholds;

	[StringKey("D")]
	public GiftTemplate[] Extras;

	public ProgressTable()
	{
	}

	public int GetPoints(RecordEntry current)
	{
		return this.FindTierIndex(current);
	}

	public int FindTierIndex(RecordEntry current)
	{
		int result;
		if (current != null)
		{
			result = this.FindTierIndexAt(current.Amount);
		}
		else
		{
			result = -1;
		}
		return result;
	}

	/// <summary>
	/// Returns the last index whose Timestamp is at or below exp, or -1 when none is or Thresholds
	/// is null; for 100, 300, 600 and exp 350 that is 1.
	/// </summary>
	public int FindTierIndexAt(long exp)
	{
		int index = -1;
		if (this.Thresholds != null)
		{
			for (int i = 0; i < this.Thresholds.Length; i++)
			{
				if (exp >= this.Thresholds[i].Timestamp)
				{
					index = i;
				}
			}
		}
		return index;
	}

	/// <summary>
	/// Each reached tier adds 1/n and the first unreached one adds its interpolated share: with
	/// 100, 300, 600 and exp 200, 1/3 + 0.5/3 = 0.5.
	/// </summary>
	public float GetProgressRatio(long exp)
	{
		float ratio = 0f;
		if (this.Thresholds != null)
		{
			for (int i = 0; i < this.Thresholds.Length; i++)
			{
				if (exp >= this.Thresholds[i].Timestamp)
				{
					ratio += 1f / (float)this.Thresholds.Length;
				}
				else
				{
					if (i > 0)
					{
						ratio += (float)(exp - this.Thresholds[i - 1].Timestamp) / (float)(this.Thresholds[i].Timestamp - this.Thresholds[i - 1].Timestamp) / (float)this.Thresholds.Length;
						break;
					}
					ratio = (float)exp / (float)this.Thresholds[0].Timestamp / (float)this.Thresholds.Length;
					break;
				}
			}
		}
		return Mathf.Min(1f, ratio);
	}
}
