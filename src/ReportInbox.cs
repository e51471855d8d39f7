using System;
using System.Collections.Generic;
using Mineria.Data;
using SH.Model;

/// <summary>
/// The player's armies and battle reports. Armies come in one at a time through
/// AddOrUpdateArmy(Army); RefreshArmyLists() then rebuilds the lists drawn from them. Reports sit
/// in one list for all and one for each category (1 attack, 2 defense, 3 spy, by
/// MailMessage.Kind), and starred ones also in StarredReports.
/// </summary>
public sealed class ReportInbox : ObservableEntity
{
	public const int CategoryAttack = 1;
	public const int CategoryDefense = 2;
	public const int CategorySpy = 3;

	private ObservableList<Army> armies = new ObservableList<Army>("Armies", true, true);
	private ObservableList<Army> activeMarches = new ObservableList<Army>("ActiveMarches", true, false);
	private ObservableList<Army> marchingArmies = new ObservableList<Army>("MarchingArmies", true, false);
	private ObservableList<Army> recallingList = new ObservableList<Army>("RecallingList", true, false);
	private ObservableList<Army> incomingArmies = new ObservableList<Army>("IncomingArmies", true, false);
	private ObservableDictionary<string, Army> invadingArmies = new ObservableDictionary<string, Army>(true, false);
	private ObservableList<MailMessage>[] reports = new ObservableList<MailMessage>[]
	{
		new ObservableList<MailMessage>("Reports", true, true),
		new ObservableList<MailMessage>("AttackReports", true, true),
		new ObservableList<MailMessage>("DefenseReports", true, true),
		new ObservableList<MailMessage>("SpyReports", true, true),
		new ObservableList<MailMessage>("StarredReports", true, true)
	};
	private int starredCount;
	private int attackUnreadCount;
	private int defendUnreadCount;
	private int spyUnreadCount;
	private event Action<Army> armyChanged;

	private static ReportInbox instance;

	/// <summary>
	/// One inbox until ClearInstance, which drops it when another player signs in.
	/// </summary>
	public static ReportInbox GetInstance()
	{
		if (instance == null)
		{
			instance = new ReportInbox();
		}
		return instance;
	}

	public static void ClearInstance()
	{
		instance = null;
	}

	public ObservableList<Army> Armies
	{
		get
		{
			return armies;
		}
	}

	/// <summary>
	/// Own armies that are out of the city; each takes a place in the march queue.
	/// </summary>
	public ObservableList<Army> ActiveMarches
	{
		get
		{
			return activeMarches;
		}
	}

	/// <summary>
	/// All armies on their way.
	/// </summary>
	public ObservableList<Army> MarchingArmies
	{
		get
		{
			return marchingArmies;
		}
	}

	public ObservableList<Army> RecallingList
	{
		get
		{
			return recallingList;
		}
	}

	/// <summary>
	/// Armies of others heading for the player, friends too.
	/// </summary>
	public ObservableList<Army> IncomingArmies
	{
		get
		{
			return incomingArmies;
		}
	}

	/// <summary>
	/// Armies of others attacking the player, by army id.
	/// </summary>
	public ObservableDictionary<string, Army> InvadingArmies
	{
		get
		{
			return invadingArmies;
		}
	}

	/// <summary>
	/// The first own army on its way to attack, or null.
	/// </summary>
	public Army ArmyToAttack
	{
		get
		{
			foreach (Army army in activeMarches)
			{
				if (army.State == Army.ARMY_STATE_ATTACK && army.IsMarching)
				{
					return army;
				}
			}
			return null;
		}
	}

	public long OwnedArmyUnitCount
	{
		get
		{
			long count = 0;
			foreach (Army army in activeMarches)
			{
				count += army.TotalUnitCount;
			}
			return count;
		}
	}

	public long OwnedArmyUnitSpace
	{
		get
		{
			long space = 0;
			foreach (Army army in activeMarches)
			{
				space += Troop.CalculateUnitSpace(army.Troops, Player.Current);
			}
			return space;
		}
	}

	public int OwnedArmiesUnreadCount
	{
		get
		{
			int count = 0;
			foreach (Army army in activeMarches)
			{
				if (!army.IsRead)
				{
					count++;
				}
			}
			return count;
		}
	}

	public ObservableList<MailMessage> AllReports
	{
		get
		{
			return reports[0];
		}
	}

	public ObservableList<MailMessage> AttackReports
	{
		get
		{
			return reports[CategoryAttack];
		}
	}

	public ObservableList<MailMessage> DefenseReports
	{
		get
		{
			return reports[CategoryDefense];
		}
	}

	public ObservableList<MailMessage> SpyReports
	{
		get
		{
			return reports[CategorySpy];
		}
	}

	public ObservableList<MailMessage> StarredReports
	{
		get
		{
			return reports[4];
		}
	}

	/// <summary>
	/// The counts come from the server; the reports of a category need not all be loaded.
	/// </summary>
	public int StarredCount
	{
		get
		{
			return starredCount;
		}
		set
		{
			starredCount = value;
		}
	}

	public int AttackUnreadCount
	{
		get
		{
			return attackUnreadCount;
		}
		set
		{
			attackUnreadCount = value;
		}
	}

	public int DefendUnreadCount
	{
		get
		{
			return defendUnreadCount;
		}
		set
		{
			defendUnreadCount = value;
		}
	}

	public int SpyUnreadCount
	{
		get
		{
			return spyUnreadCount;
		}
		set
		{
			spyUnreadCount = value;
		}
	}

	public int ReportUnreadCount
	{
		get
		{
			return attackUnreadCount + defendUnreadCount + spyUnreadCount;
		}
	}

	/// <summary>
	/// Tells the listeners that the counts changed.
	/// </summary>
	public void NotifyChanged()
	{
		_NotifyPropertyChanged("Reports");
	}

	public void RegisterArmyListener(Action<Army> listener)
	{
		armyChanged += listener;
	}

	public void UnregisterArmyListener(Action<Army> listener)
	{
		armyChanged -= listener;
	}

	/// <summary>
	/// Adds the army, or updates the one with the same id, and tells the army listeners.
	/// </summary>
	public void AddOrUpdateArmy(Army army)
	{
		Army known = GetArmy(army.ArmyID);
		if (known != null)
		{
			known.Assign(army);
			army = known;
		}
		else
		{
			armies.Add(army);
		}
		if (armyChanged != null)
		{
			armyChanged(army);
		}
	}

	public void AddArmy(Army army)
	{
		AddOrUpdateArmy(army);
		RefreshArmyLists();
	}

	public void AddOrSwap(Army army)
	{
		AddOrUpdateArmy(army);
		RefreshArmyLists();
	}

	public void MarchingArmyTroopsBack(Army army)
	{
		AddOrSwap(army);
	}

	/// <summary>
	/// Rebuilds the lists drawn from the armies: dismissed armies leave, the rest are sorted into
	/// own marches, armies on their way, returning armies and armies of others heading here.
	/// </summary>
	public void RefreshArmyLists()
	{
		Player player = Player.Current;
		List<Army> own = new List<Army>();
		List<Army> marching = new List<Army>();
		List<Army> returning = new List<Army>();
		List<Army> incoming = new List<Army>();
		Dictionary<string, Army> invading = new Dictionary<string, Army>();
		for (int i = armies.Count - 1; i >= 0; i--)
		{
			if (armies[i].IsDismissed)
			{
				armies.RemoveAt(i);
			}
		}
		foreach (Army army in armies)
		{
			if (army.IsMarching)
			{
				marching.Add(army);
			}
			if (player != null && army.IsOwnedBy(player))
			{
				own.Add(army);
				if (army.State == Army.ARMY_STATE_RETURN)
				{
					returning.Add(army);
				}
			}
			else if (player != null && army.Target != null && army.Target.Lord != null && army.Target.Lord.UserID == player.Id)
			{
				incoming.Add(army);
				if (army.IsTargeting(player) && army.State == Army.ARMY_STATE_ATTACK)
				{
					invading[army.ArmyID] = army;
				}
			}
		}
		Replace(activeMarches, own);
		Replace(marchingArmies, marching);
		Replace(recallingList, returning);
		Replace(incomingArmies, incoming);
		invadingArmies.Assign(invading);
		_NotifyPropertyChanged("Armies");
	}

	public Army GetArmy(string armyId)
	{
		foreach (Army army in armies)
		{
			if (army.ArmyID == armyId)
			{
				return army;
			}
		}
		return null;
	}

	/// <summary>
	/// The army whose target is the tile (x, y) of the continent; ownOnly leaves out the armies of
	/// others.
	/// </summary>
	public Army GetArmy(string continentId, int x, int y, bool ownOnly)
	{
		foreach (Army army in armies)
		{
			if (army.Target != null && army.Target.X == x && army.Target.Y == y && army.Target.Continent != null && army.Target.Continent.Id == continentId
				&& (!ownOnly || (Player.Current != null && army.IsOwnedBy(Player.Current))))
			{
				return army;
			}
		}
		return null;
	}

	/// <summary>
	/// True while an army of others attacks the city's tile.
	/// </summary>
	public bool IsCityUnderAttack(CityBase city)
	{
		foreach (Army army in invadingArmies.Values)
		{
			if (army.Target != null && army.Target.X == city.PosX && army.Target.Y == city.PosY)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Files a report under all reports, its category and, when starred, the starred list.
	/// </summary>
	public void Add(MailMessage report)
	{
		reports[0].Insert(0, report);
		if (report.Kind >= CategoryAttack && report.Kind <= CategorySpy)
		{
			reports[report.Kind].Insert(0, report);
		}
		if (report.IsStarred)
		{
			reports[4].Insert(0, report);
		}
		_NotifyPropertyChanged("Reports");
	}

	/// <summary>
	/// Deletes the report from every list.
	/// </summary>
	public void RemoveReport(MailMessage report)
	{
		for (int i = 0; i < reports.Length; i++)
		{
			reports[i].Remove(report);
		}
		_NotifyPropertyChanged("Reports");
	}

	/// <summary>
	/// Drops the loaded reports when the report dialog closes; starred ones stay.
	/// </summary>
	public void ClearLoadedReports()
	{
		for (int i = 0; i < 4; i++)
		{
			reports[i].Clear();
		}
	}

	public void MarkAsRead(MailMessage report)
	{
		if (report.Flags == 0)
		{
			report.Flags = 1;
			switch (report.Kind)
			{
			case CategoryAttack:
				attackUnreadCount = Math.Max(0, attackUnreadCount - 1);
				break;
			case CategoryDefense:
				defendUnreadCount = Math.Max(0, defendUnreadCount - 1);
				break;
			case CategorySpy:
				spyUnreadCount = Math.Max(0, spyUnreadCount - 1);
				break;
			}
			_NotifyPropertyChanged("Reports");
		}
	}

	/// <summary>
	/// Stars or unstars the report; false when the starred list is full.
	/// </summary>
	public bool SetStarred(MailMessage report, bool starred)
	{
		if (starred)
		{
			if (starredCount >= Player.Current.MaxStarredReports)
			{
				return false;
			}
			report.Flags = 8;
			reports[4].Insert(0, report);
			starredCount++;
		}
		else
		{
			report.Flags = 1;
			if (reports[4].Remove(report))
			{
				starredCount--;
			}
		}
		_NotifyPropertyChanged("Reports");
		return true;
	}

	private static void Replace(ObservableList<Army> list, List<Army> items)
	{
		list.Clear();
		list.AddRange(items);
	}
}
