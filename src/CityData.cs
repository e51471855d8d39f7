/*
 * Observable city record. Its mutable values are set through _SetProperty with a property name,
 * and Assign copies another city's state through those same setters while updating station levels
 * in place. Energy, level, level thresholds and the two point budgets are not stored. Each read
 * recomputes them from Experience, the level tables and the server clock.
 */
using System;
using Mineria.Data;

public sealed class CityData : ObservableEntity, IAssignable
{
	[StringKey("ID")]
	public String Id;
	[StringKey("A")]
	public String Name;
	[StringKey("B")]
	public Int32 HeroId;
	[StringKey("C")]
	public String Label;
	[Singleton]
	private Int64 m_Experience;
	[Singleton]
	private Int32 m_State;
	[StringKey("F")]
	public Talent[] Stations;
	[Singleton]
	private Int32 m_BaseEnergy;
	[Singleton]
	private DateTime m_LastUpdate;
	[Singleton]
	private String m_ArmyID;
	[Singleton]
	private Int32[] m_HeroBonus;

	public CityData()
	{
	}

	[StringKey("D")]
	public Int64 Experience
	{
		get
		{
			return m_Experience;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474661639), ref m_Experience, value);
		}
	}

	[StringKey("E")]
	public Int32 State
	{
		get
		{
			return m_State;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474635800), ref m_State, value);
		}
	}

	/// <summary>
	/// Copies levels index by index onto the existing Talent objects. Source entries beyond
	/// Stations are ignored, and stations beyond the source keep their level. One notification is
	/// sent after the loop, not one per station.
	/// </summary>
	public void CopyStationLevels(Talent[] source)
	{
		for (Int32 i = 0; i < source.Length; ++i)
		{
			if (i < Stations.Length)
			{
				Stations[i].Level = source[i].Level;
			}
		}
		_NotifyPropertyChanged(StringTable.Get(-474640052));
	}

	[StringKey("G")]
	public Int32 BaseEnergy
	{
		get
		{
			return m_BaseEnergy;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474654491), ref m_BaseEnergy, value);
		}
	}

	[StringKey("H")]
	public DateTime LastUpdate
	{
		get
		{
			return m_LastUpdate;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474683111), ref m_LastUpdate, value);
		}
	}

	[StringKey("I")]
	public String ArmyID
	{
		get
		{
			return m_ArmyID;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474682898), ref m_ArmyID, value);
		}
	}

	[StringKey("J")]
	public Int32[] HeroBonus
	{
		get
		{
			return m_HeroBonus;
		}
		set
		{
			this._SetProperty(StringTable.Get(-474661682), ref m_HeroBonus, value);
		}
	}

	/// <summary>
	/// Sources that are not a CityData are ignored. Id, Name, HeroId, Label and the Stations array
	/// itself are not copied; only station levels are.
	/// </summary>
	public void Assign(Object source)
	{
		var other = source as CityData;
		if (other != null)
		{
			Experience = other.Experience;
			State = other.State;
			BaseEnergy = other.BaseEnergy;
			LastUpdate = other.LastUpdate;
			ArmyID = other.ArmyID;
			// Assigns the same array instance, so both cities share it.
			HeroBonus = other.HeroBonus;
			this.CopyStationLevels(other.Stations);
		}
	}

	[Singleton]
	public Boolean IsInsideCity
	{
		get
		{
			return String.IsNullOrEmpty(ArmyID);
		}
	}

	[Singleton]
	public Int32 Energy
	{
		get
		{
			// Base energy plus LevelInfo.Flags per hour since LastUpdate, capped at LevelInfo.Tier
			// and truncated. For example, base 10 plus 2.5 hours at 4 per hour gives 20, and a cap
			// of 15 returns 15.
			return (Int32)Math.Min((Double)LevelInfo.Tier, BaseEnergy + (ServerClock.GetServerNow() - LastUpdate).TotalHours * LevelInfo.Flags);
		}
	}

	[Singleton]
	public Int32 Level
	{
		get
		{
			return LevelTable.Current.FindTierIndex(Experience);
		}
	}

	[Singleton]
	public ProgressRecord LevelInfo
	{
		get
		{
			return LevelTable.Current.GetTier(Experience);
		}
	}

	[Singleton]
	public UnitData HeroTroopInfo
	{
		get
		{
			return LevelTable2.Current.GetLevel(this.HeroId, this.Level);
		}
	}

	[Singleton]
	public Int64 NextLevelExperience
	{
		get
		{
			// Uses the same table as Level, so progress within a level runs from
			// CurrentLevelExperience to this value.
			return LevelTable.Current.GetTierThreshold(Level + 1);
		}
	}

	[Singleton]
	public Int64 CurrentLevelExperience
	{
		get
		{
			return LevelTable.Current.GetTierThreshold(Level);
		}
	}

	[Singleton]
	public Int32 PvPPoints
	{
		get
		{
			// Starts from the tier's Quantity and subtracts CurrentPoints for each station index
			// listed in LevelTable.Counts. Out-of-range indices are skipped, and a station listed
			// twice is subtracted twice. For example, Quantity 10 with listed stations at 3 and 2
			// points leaves 5.
			var points = LevelInfo.Quantity;
			for (Int32 i = 0; i < LevelTable.Current.Counts.Length; ++i)
			{
				for (Int32 j = 0; j < LevelTable.Current.Counts[i].Length; ++j)
				{
					var stationIndex = LevelTable.Current.Counts[i][j];
					if (0 <= stationIndex && stationIndex < Stations.Length)
					{
						points -= Stations[stationIndex].CurrentPoints;
					}
				}
			}
			return points;
		}
	}

	[Singleton]
	public Int32 MonsterPoints
	{
		get
		{
			// Same scheme as PvPPoints, but it starts from the tier's Slot and uses the Offsets
			// index lists.
			var points = LevelInfo.Slot;
			for (Int32 i = 0; i < LevelTable.Current.Offsets.Length; ++i)
			{
				for (Int32 j = 0; j < LevelTable.Current.Offsets[i].Length; ++j)
				{
					var stationIndex = LevelTable.Current.Offsets[i][j];
					if (0 <= stationIndex && stationIndex < Stations.Length)
					{
						points -= Stations[stationIndex].CurrentPoints;
					}
				}
			}
			return points;
		}
	}
}
