/*
 * Definition record for a map object, with fields bound to one-letter keys and derived properties
 * for category checks, localized name and description, and view scale. FillFootprint marks the
 * object's square area in a bit grid, GetLevelValue looks up a per-level value, and Clone makes a
 * copy whose Sprite, Stats and Footprint parts are cloned as well.
 */
using System;
using SH;
using Mineria.GUI;
using UnityEngine;

public sealed class MapObjectData : ICloneable
{
	[StringKey("A")]
	public int Id;

	[StringKey("B")]
	public string NameKey;

	[StringKey("C")]
	public long CreatedAt;

	[StringKey("D")]
	public long UpdatedAt;

	[StringKey("E")]
	public int Width;

	[StringKey("F")]
	public int Height;

	[StringKey("G")]
	public ResourceCost Sprite;

	[StringKey("H")]
	public PrefabEntry Stats;

	[StringKey("I")]
	public int Category;

	[StringKey("J")]
	public string DescriptionKey;

	[StringKey("L")]
	public UnitStats Footprint;

	[StringKey("M")]
	public CountRange[] Levels;

	[StringKey("N")]
	public long Duration;

	[StringKey("O")]
	public int MaxLevel;

	[StringKey("P")]
	public int Rank;

	[StringKey("Q")]
	public int Capacity;

	[StringKey("R")]
	public int Yield;

	/// <summary>
	/// Queued troop types (D) of a barracks.
	/// </summary>
	[Singleton]
	public long maxTypes { get { return UpdatedAt; } }

	[Singleton]
	public bool IsResource
	{
		get
		{
			return Category == 1;
		}
	}

	[Singleton]
	public bool IsDefense
	{
		get
		{
			return Category == 2 || Category == 7;
		}
	}

	[Singleton]
	public bool IsBattleObstacle
	{
		get
		{
			return Category == 3 || Category == 4;
		}
	}

	public void FillFootprint(BitGrid A_0, int A_1, int A_2, bool A_3, int A_4)
	{
		// Each offset is mirrored in four directions, so Price 4 with A_4 0 gives offsets -1 to 1,
		// a 3 by 3 square around (A_1, A_2); adding half the grid's sizes puts (0, 0) at the grid
		// centre.
		for (int i = 0; i < (Footprint.Price / 2 + A_4); i++)
		{
			for (int j = 0; j < (Footprint.Price / 2 + A_4); j++)
			{
				A_0[(A_1 + i) + A_0.GetStartIndex() / 2, (A_2 + j) + A_0.GetEndIndex() / 2] = A_3;
				A_0[(A_1 + i) + A_0.GetStartIndex() / 2, (A_2 - j) + A_0.GetEndIndex() / 2] = A_3;
				A_0[(A_1 - i) + A_0.GetStartIndex() / 2, (A_2 + j) + A_0.GetEndIndex() / 2] = A_3;
				A_0[(A_1 - i) + A_0.GetStartIndex() / 2, (A_2 - j) + A_0.GetEndIndex() / 2] = A_3;
			}
		}
	}

	public int GetLevelValue(int A_0)
	{
		int result = 0;
		if (Levels != null)
		{
			for (int i = 0; i < Levels.Length; i++)
			{
				// Returns High of the first entry whose Low equals A_0, or 0 when none does or
				// Levels is null.
				if (Levels[i].Low == A_0)
				{
					result = Levels[i].High;
					break;
				}
			}
		}
		return result;
	}

	[Singleton]
	public float ViewScale
	{
		get
		{
			return Stats.Scale * GameSettings2.Current.ZoomMultiplier;
		}
	}

	[Singleton]
	public string Name
	{
		get
		{
			return Localization.Get(NameKey);
		}
	}

	[Singleton]
	public string Description
	{
		get
		{
			return Localization.Get(DescriptionKey);
		}
	}

	public object Clone()
	{
		// MemberwiseClone keeps the Levels array reference, so both copies share that array.
		MapObjectData data = (MapObjectData)MemberwiseClone();
		data.Sprite = ResourceHelper.CloneValue(data.Sprite);
		data.Stats = ResourceHelper.CloneValue(data.Stats);
		data.Footprint = ResourceHelper.CloneValue(data.Footprint);
		return data;
	}
}
