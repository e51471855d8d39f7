/*
 * Models one battle unit or building in a fixed-point battle simulation. It holds health,
 * position, action, loot and stationed troops, and it reports changes through _SetProperty. When
 * SetUpdateTime is called, it reschedules the unit and runs a small state machine over Idle, Walk
 * and Attack. That state machine searches for opponents, asks the battle context for paths, walks
 * along the waypoints that NotifyPath delivers and sends attack marches to subscribers.
 * ApplyDamage is the inbound path: it spends damage one member at a time, moves loot into the
 * context's ArmyLoad and credits honor. TryUpdate applies JSON reports that redirect the unit or
 * load stationed troops that _PerformSpawn later deploys.
 */
using Mineria.Data;
using System.Collections.Generic;
using System;
using SH.Model;

public sealed class ClientConstants : ObservableEntity, IUnitState, IArmyUnit, IMovementListener, IComparable<IUnitState>, IBatchableUpdate, System.ComponentModel.INotifyPropertyChanged, IPositionable
{
	/// <summary>
	/// Side tags 1 and 2 are swapped by _FlipUnitTag and mapped to OwnerKind. InternalName also
	/// handles tags 3 and 4, and SetUpdateTime only reschedules tag 4 units without running any
	/// behaviour.
	/// </summary>
	private const int TagAttacker = 1;
	private const int TagDefender = 2;

	/// <summary>
	/// The unit being chased while walking. Its setter records _startPosition, and
	/// _IsTargetInAttackRange drops the opponent once it has moved 2 or more units from there.
	/// </summary>
	private IArmyUnit _opponent;
	private Fix64Point _startPosition;
	private IBattleContext _logicGrid;
	private long _lastAttackTime;
	/// <summary>
	/// Troops loaded by TryUpdate wave 3 and deployed by _PerformSpawn, which decrements their
	/// Amount in place.
	/// </summary>
	private Troop[] _guildTroops;
	/// <summary>
	/// Despite the name, this holds the sum of the stationed troops' Amount. While it is positive
	/// the unit counts as invincible, and on the attacker side it makes the unit an army camp.
	/// </summary>
	private long _guildTroopTime;
	/// <summary>
	/// Handle returned by StartBattle for a pending path request. While it is non-null,
	/// SetUpdateTime steps the request instead of running the action state machine. NotifyPath and
	/// _StopListeningToViewLoader clear it.
	/// </summary>
	private object _waitTimer;
	/// <summary>
	/// Engine time until which the shield holds. It is assigned only in _ShieldSelf, which requires
	/// it to be zero, so the shield can trigger at most once per unit.
	/// </summary>
	protected long _shieldCooldown;
	protected bool _isUpgrading;
	protected int _type;
	protected int _unitLevel;
	protected int _totalUnitAmount;
	protected int _aliveUnitAmount;
	protected PrefabEntry _viewInfo;
	protected UnitStats _armyUnitInfo;
	/// <summary>
	/// Counts attacks made with a sequential or secondary default attack. Its value modulo the
	/// weight total selects the next sequential attack.
	/// </summary>
	protected int _attackCounter;
	/// <summary>
	/// Lazily computed sum of the UnitId weights over AttackInfos.
	/// </summary>
	protected int _sequentialProbability;
	private BattleUnit _armyAttackInfo;
	protected bool _isSelected;
	private bool _isShielded;
	protected long _capacity;
	/// <summary>
	/// Full health of one member. Refilling _health from it after a member dies lets damage sources
	/// 1 and 3 shrink every later member.
	/// </summary>
	protected Fix64 _totalHealth;
	protected Fix64 _health;
	protected float _honor;
	private LootRecord _buildingData;
	protected UnitAction _action;
	protected IPositionable _target;
	protected float _arrivalTime;
	private List<Fix64Point> _waypoints;
	private Fix64Point _position;
	protected int _id;
	protected int _unitTag;
	/// <summary>
	/// Next scheduled update time. It is also the primary sort key in CompareTo.
	/// </summary>
	protected long _updateTime;
	/// <summary>
	/// Set by RefreshTime and cleared by ApplyDelta. While it is set, ApplyDamage ignores damage if
	/// the AI part of the engine's interval name is "1.7.7".
	/// </summary>
	private bool _isTestMode;
	/// <summary>
	/// Holds the handlers added through Subscribe. _HandleAttack sends each new attack march to
	/// them, and they are disposed in _DisposeInternal.
	/// </summary>
	private DisposableEvent _disposeEvent = new DisposableEvent();

	public static string AI_VERSION
	{
		get { return "1.7.7"; }
	}
	public static string BATTLE_ENGINE_VERSION
	{
		// Yields "1.1.1/" followed by AI_VERSION, in the "x/y" form built by _MakeBattleEngineStr.
		get { return _MakeBattleEngineStr("1.1.1", AI_VERSION); } 
	}
	public static bool IsSupportedBattleEngine(string engine)
	{
		// Accepts exactly six strings, each with "1.1.1" before the slash, using exact string
		// equality.
		return (engine == _MakeBattleEngineStr("1.1.1", "1.1.1")) || (engine == _MakeBattleEngineStr("1.1.1", "1.1.0")) || (engine == _MakeBattleEngineStr("1.1.1", "1.2.0")) || (engine == _MakeBattleEngineStr("1.1.1", "1.5.0")) || (engine == _MakeBattleEngineStr("1.1.1", "1.5.1")) || (engine == _MakeBattleEngineStr("1.1.1", "1.7.7"));
	}
	public static string GetAiVersion( string battleEngine )
	{
		string version = null;
		// Returns the part after the single slash, so "1.1.1/1.5.0" gives "1.5.0". A string with
		// no slash or with several slashes gives null, and a null argument throws when Split is
		// called.
		string[] versions = battleEngine.Split('/');
		if (versions != null && versions.Length == 2)
		{
			version = versions[1];
		}
		return version;
	}
	
	private static string _MakeBattleEngineStr(string attackerVersion, string defenderVersion)
	{
		return System.String.Format("{0}/{1}", attackerVersion, defenderVersion);
	}

	public static int _FlipUnitTag(int unitTag)
	{
		// Tags other than 1 and 2 come back unchanged, so 3 stays 3.
		int flippedTag = unitTag;
		switch (unitTag)
		{
		case TagAttacker:
			flippedTag = TagDefender;
			break;
		case TagDefender:
			flippedTag = TagAttacker;
			break;
		}
		return flippedTag;
	}

	public static bool HasText(string text)
	{
		return !string.IsNullOrEmpty(text);
	}

	/// <summary>
	/// All members start alive at full health. Health comes from the LootRecord's SecondValue when
	/// data is supplied, otherwise from armyUnitInfo.UnitHealth.
	/// </summary>
	public ClientConstants( int id, int tag, int type, int unitLevel, int unitAmount, PrefabEntry viewInfo, UnitStats armyUnitInfo, int x, int y, long capacity, bool upgrading, LootRecord data, IBattleContext battleInfo )
	{
		_id = id;
		_unitTag = tag;

        _type = type;
        _unitLevel = unitLevel;
		_aliveUnitAmount = unitAmount;
		_totalUnitAmount = unitAmount;
		
		_viewInfo = viewInfo;
		_armyUnitInfo = armyUnitInfo;

		_isUpgrading = upgrading;

		_buildingData = data;
		_logicGrid = battleInfo;
		
		_action = UnitAction.Idle;
		_arrivalTime = 0;
		
		_position = new Fix64Point(x, y);

		_totalHealth = (data != null) ? (Fix64)data.SecondValue : _armyUnitInfo.UnitHealth;
		_health = _totalHealth;
		_capacity = capacity;

		_target = null;
		_opponent = null;

		_updateTime = 0;
		_lastAttackTime = 0;
		
		_guildTroops = null;
		_guildTroopTime = 0;
		_waitTimer = null;

		// Runs last because it reads the type, level, tag and battle context that were assigned
		// above.
		_UpdateHonor();
    }

	public IArmyUnit Opponent
	{
		get { return _opponent; }
		set
		{
			// The property name comes from StringTable, and _SetProperty raises the change
			// notification.
			_SetProperty(StringTable.igx(-474644580), ref _opponent, value);
			if (_opponent != null)
			{
				// The opponent must also implement IPositionable, or this cast throws.
				_startPosition = ((IPositionable)_opponent).Position;
			}
		}
	}

	bool _IsAttackerArmyCamp
	{
		get
		{
			// An attacker that still has stationed troops to deploy.
			return (UnitTag == TagAttacker && _guildTroopTime > 0);
		}
    }

	/// <summary>
	/// Path callback. The waypoint list is kept and consumed in place by
	/// _RescheduleStateMachineForUnitSpeed. Clearing the pending request starts walking toward the
	/// first waypoint, or idles if the list is empty.
	/// </summary>
	public void NotifyPath(object a, long b, System.Collections.Generic.List<Fix64Point> c)
	{
		_waypoints = c;
		_ViewLookupTimeOut(b);
	}

	protected string InternalName
	{
		get
		{
			// Prefixes the formatted id according to the tag, and tags outside 1–4 get no prefix.
			// It then appends the data name and level, using map object data for base units and
			// unit data under the converted base id for all others.
			string name = string.Format(StringTable.igx(-474680224), UnitID);
			switch (UnitTag)
			{
			case 1:
				name = StringTable.igx(-474680207) + name;
				break;
			case 2:
				name = StringTable.igx(-474680244) + name;
				break;
			case 3:
				name = StringTable.igx(-474680229) + name;
				break;
			case 4:
				name = StringTable.igx(-474680234) + name;
				break;
			}
			if (MarchCommandFactory.IsBaseUnit(this))
			{
				name += string.Format(StringTable.igx(-474680275), _logicGrid.GetMapObjectData(UnitType, UnitLevel, UnitTag).Name, UnitLevel);
			}
			else
			{
				name += string.Format(StringTable.igx(-474680275), _logicGrid.GetUnitData(MarchCommandFactory.ToBaseUnitId(UnitType), UnitLevel, UnitTag).Name, UnitLevel);
			}
			return name;
		}
	}
	protected Strategy Strategy
	{
		get
		{
			// Base units get default(Strategy) without consulting the context. Other units ask the
			// context using their converted base id and tag.
			Strategy s = default(Strategy);
			if (!MarchCommandFactory.IsBaseUnit(this))
			{
				s = _logicGrid.GetStrategy(MarchCommandFactory.ToBaseUnitId(UnitType), UnitTag);
			}
			return s;
		}
	}

	bool _ShieldSelf()
	{
		bool result = false;
		// Duration is compared with an engine value taken modulo 1000, so a Duration of 250 passes
		// when that value lies in 0–249, and 1000 or more always passes. On success the shield
		// lasts until the engine time plus Pattern.
		if ((_shieldCooldown == 0) && (ArmyUnitInfo.Duration > 0) && (_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 1000 < ArmyUnitInfo.Duration))
		{
			_shieldCooldown = _logicGrid.Engine.__ndab395425e3080e9796dd02d() + _armyUnitInfo.Pattern;
      		
			_UpdateIsShielded();
			result = true;
		}
		return result;
    }

	void _UpdateIsShielded()
	{
		// Refreshed on every SetUpdateTime, so the shield ends at the first update after the
		// engine time reaches _shieldCooldown.
		_SetProperty("IsShielded", ref _isShielded, _shieldCooldown > _logicGrid.Engine.__ndab395425e3080e9796dd02d() );
	}

	public bool IsUpgrading { get { return _isUpgrading; } }

	public int UnitType { get { return _type; } }

	public int UnitLevel { get { return _unitLevel; } }

	public int UnitAmount { get { return _totalUnitAmount; } }

	public int AliveUnitAmount { get { return _aliveUnitAmount; } }

	public string UnitName { get { return InternalName; } }

	/// <summary>
	/// Tags other than 1 and 2 yield default(OwnerKind).
	/// </summary>
	public OwnerKind OwnerType
	{
    	get 
		{
			OwnerKind type = default(OwnerKind);
			switch (_unitTag)
			{
				case TagAttacker : type = OwnerKind.Attacker; break;
				case TagDefender : type = OwnerKind.Defender; break;
			}
			return type; 
		}
	}

	public PrefabEntry ArmyViewInfo { get { return _viewInfo; } }

	public UnitStats ArmyUnitInfo { get { return _armyUnitInfo; } }

	void _UpdateAttackLogic()
	{
		// Only sequential or secondary default attacks advance the counter and reselect. Units
		// with any other attack keep the default attack info.
		if ((_armyUnitInfo.DefaultAttackInfo.IsSequential) || (_armyUnitInfo.DefaultAttackInfo.HasSecondaryAttack))
		{
			_attackCounter += 1;
			_PrepareArmyAttack();
		}	
	}
	void _PrepareArmyAttack()
	{
		// Reselection always starts from the default, so a missed weighted pick falls back to it.
		_armyAttackInfo = _armyUnitInfo.DefaultAttackInfo;
		if (_armyUnitInfo.AttackInfos != null && _armyUnitInfo.AttackInfos.Length > 0)
		{
			if (_armyAttackInfo.IsSequential)
			{
				// Weights are summed once. If every weight is zero the sum stays zero, and the
				// modulo below would divide by zero.
				if (_sequentialProbability == 0)
				{
					foreach (BattleUnit info in _armyUnitInfo.AttackInfos)
					{
						_sequentialProbability += info.UnitId;
					}
				}	
				
				// With weights 3 and 1 the sum is 4. A counter of 1 picks the first entry (1 < 3),
				// a counter of 3 picks the second (3 - 3 = 0 < 1), and a counter of 4 wraps to 0
				// and picks the first again.
				_FindArmyAttackInfo(_attackCounter % _sequentialProbability);
			}
			
			if (_armyAttackInfo.HasSecondaryAttack)
			{
				// When the default is both sequential and secondary, this pick overrides the
				// sequential one.
				_FindArmyAttackInfo(_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 1000);
			}
		}
	}
	/// <summary>
	/// Weighted pick that subtracts each entry's UnitId weight until the remainder falls below a
	/// weight. With weights 300 and 700, a value of 450 leaves 150 after the first entry and so
	/// picks the second. A value at or above the total leaves _armyAttackInfo unchanged.
	/// </summary>
	void _FindArmyAttackInfo(int rand)
	{
		foreach (BattleUnit info in _armyUnitInfo.AttackInfos)
		{
			if (rand < info.UnitId)
			{
				_armyAttackInfo = info;
				break;
			}
			rand -= info.UnitId;
		}
	}

	/// <summary>
	/// Lazily prepared on first read.
	/// </summary>
	BattleUnit ArmyAttackInfo
	{
		get
		{
			if (_armyAttackInfo == null)
			{
				_PrepareArmyAttack();
			}
			return _armyAttackInfo;
		}
	}

	public bool IsInvincible
    {
    	get 
		{ 
			// Invincible when the unit is a trap or holds stationed troops. Type 60 is also
			// invincible while the engine's dictionary for its own tag has more than one entry. &&
			// binds tighter than ||.
			return _armyUnitInfo.IsTrap || _guildTroops != null && _guildTroopTime > 0 || UnitType == 60 && (_logicGrid.Engine.__nd622e2bee2f56c1251329ac4(UnitTag).Count > 1);
		}
	}

	public bool HasStationedUnits { get { return _guildTroopTime > 0; } }

	public bool IsSelected { get { return _isSelected; } set { _SetProperty("IsSelected", ref _isSelected, value); } }

	public bool IsShielded { get { return _isShielded; } }

	public long Capacity { get { return _capacity; } }

	public Fix64 Health { get { return _health; } }

	public float Honor { get { return _honor; } }

	public bool ShowArmyCampOnIdle { get { return false; } }
	
	public bool ShowLoadingCircle { get { return false; } }
	
	public LootRecord BuildingData { get { return _buildingData; } }

    public Emblem GuildCoA { get { return null; } }

	
	//Action
	public UnitAction Action { get { return _action; } }

	public IPositionable Target { get { return _target; } }

	public float ArrivalTime { get { return _arrivalTime; } }
	
	/// <summary>
	/// Handlers registered here receive the attack marches built in _HandleAttack.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public void Subscribe(UnitEventHandler handler )
	{
		_disposeEvent.Register(handler);
	}
	[System.Runtime.CompilerServices.SpecialName]
	public void Unsubscribe(UnitEventHandler handler )
	{
		_disposeEvent.Unregister(handler);
	}
	
	/// <summary>
	/// The source decides how damage applies. Source 0 hits only the current member, up to its
	/// remaining health. Sources 1 and 3 also reduce _totalHealth first (source 1 with int
	/// truncation). Source 2 keeps the full damage as residual so it can carry over into later
	/// members.
	/// </summary>
	public void ApplyDamage(Fix64 damage, int source)
	{
		if ((_isTestMode) && (GetAiVersion(_logicGrid.Engine.GetIntervalName()) == "1.7.7"))
		{
			return;
		}
		// Shielded units ignore all damage.
		if (IsShielded) { return; }
		Fix64 residual = damage;
		switch (source)
		{
			case 0 : 
			{
				residual = Fix64.Min(damage, _health);
				break;
			}
			case 1 :
			{
				_totalHealth -= (Fix64)Math.Min((int)_totalHealth, (int)damage); 
				residual = Fix64.Min(damage, _health);
				break;
			}
			case 2 :
			{
				break;
			}
			case 3 :
			{
				_totalHealth -= Fix64.Min(_totalHealth, damage); 
				residual = Fix64.Min(damage, _health);
				break;
			}
		}
		
		// Each pass spends at most the current member's health. With source 2, damage 250, health
		// 100 and 3 members, the passes take 100, 100 and 50, leaving 1 member with 50 health.
		while (residual > Fix64.Zero)
		{
			damage = Fix64.Min(damage, _health);
			residual -= damage;

			// Only base units with health left and a loot record drop resources. Each amount is
			// proportional to the share of the current health being removed.
			if ((MarchCommandFactory.IsBaseUnit(this)) && (Health > Fix64.Zero) && (BuildingData != null) && (BuildingData.Loot != null))
			{
				if (BuildingData.Loot.Crystal > 0)
				{
					// Crystal and Mithril are capped by ResourceLoad minus what the army already
					// carries, and Gold by GoldLoad.
					long amount = _Loot(damage, Health, BuildingData.Loot.Crystal, _logicGrid.ArmyLoad.ResourceLoad - _logicGrid.ArmyLoad.Crystal);
					if (amount > 0)
					{	
						_logicGrid.ArmyLoad.Crystal += amount;
						// Takes the field of the shared loot record by ref, so the notification is
						// raised on this unit while the record itself changes.
						_SetProperty("Crystal", ref BuildingData.Loot.Crystal, BuildingData.Loot.Crystal - amount);
					}
				}
				if (BuildingData.Loot.Mithril > 0)
				{
					long amount = _Loot(damage, Health, BuildingData.Loot.Mithril, _logicGrid.ArmyLoad.ResourceLoad - _logicGrid.ArmyLoad.Mithril);
					
					if (amount > 0)
					{
						_logicGrid.ArmyLoad.Mithril += amount;
						_SetProperty("Mithril", ref BuildingData.Loot.Mithril, BuildingData.Loot.Mithril - amount);
					}
				}
				if (BuildingData.Loot.Gold > 0)
				{
					long amount = _Loot(damage, Health, BuildingData.Loot.Gold, _logicGrid.ArmyLoad.GoldLoad - _logicGrid.ArmyLoad.Gold);
					if (amount > 0)
					{
						_logicGrid.ArmyLoad.Gold += amount;
						_SetProperty("Gold", ref BuildingData.Loot.Gold, BuildingData.Loot.Gold - amount);
					}
				}
			}
			_SetProperty("Health", ref _health, _health - damage);
			if (_health <= Fix64.Zero)
			{
				// The shield is only tried when no further member can take over. If it triggers,
				// the unit survives with 1 health and 1 total health, and the rest of the damage
				// is dropped.
				if ((_totalHealth <= Fix64.Zero) || (_aliveUnitAmount <= 1))
				{
					if (_ShieldSelf() && IsShielded)
					{
						_health = Fix64.One;
						_totalHealth = Fix64.One;

						return;
					}
				}

                // Non-base units grant their unit data health times the honor ratio. Defensive
                // base buildings on the defender side grant their Rank times the ratio.
                float grantHonorOnKill = 0f;
				
				if (!MarchCommandFactory.IsBaseUnit(this))
				{
					grantHonorOnKill = _logicGrid.GetUnitData(MarchCommandFactory.ToBaseUnitId(UnitType), UnitLevel, UnitTag).health * _logicGrid.AttackerPowerToHonorRatio;
				}
				else if (UnitTag == TagDefender)
				{
					MapObjectData info = _logicGrid.GetMapObjectData(UnitType, UnitLevel, UnitTag);
					if (info != null)
					{
						if(info.IsDefense)
						{
							grantHonorOnKill = info.Rank * _logicGrid.AttackerPowerToHonorRatio;
						}

						// When a map object of width 3 dies, every other unit in the engine's
						// defender-tag dictionary is zeroed. Each one is rescheduled and passed to
						// the same engine call that this unit's own death uses.
						if (info.Width == 3)
						{
							System.Collections.Generic.Dictionary<int, IUnitState> attackersOnField = _logicGrid.Engine.__nd622e2bee2f56c1251329ac4(TagDefender);
							foreach (IUnitState unit in attackersOnField.Values)
							{
								ClientConstants logicUnit = unit as ClientConstants;
								if (logicUnit != null && logicUnit != this)
								{
									logicUnit._SetProperty("AliveUnitAmount", ref logicUnit._aliveUnitAmount, 0);
									logicUnit._SetProperty("Health", ref logicUnit._health, Fix64.Zero);
									logicUnit._updateTime = _logicGrid.Engine.__ndab395425e3080e9796dd02d();

									_logicGrid.Engine.__ndab395425e3080e9796dd02d(logicUnit);
								}
							}

						}
					}
				}
				
				// Another member takes over at full _totalHealth only while members remain and
				// _totalHealth is still positive.
				if ((_aliveUnitAmount > 1) && (_totalHealth > Fix64.Zero))
				{
					// Honor is credited to ArmyLoad only when this unit is on the defender side.
					if (UnitTag == TagDefender)
					{
						_logicGrid.ArmyLoad.Honor += grantHonorOnKill;
					}

					_SetProperty("AliveUnitAmount", ref _aliveUnitAmount, _aliveUnitAmount - 1);
					_SetProperty("Health", ref _health, _totalHealth);

				}
				else
				{
					if (UnitTag == TagDefender)
					{
						// On final death, every remaining member is credited at once. For example,
						// 3 members with _totalHealth at 0 grant three times the per-kill honor.
						_logicGrid.ArmyLoad.Honor += grantHonorOnKill * _aliveUnitAmount;
					}
					
					_SetProperty("AliveUnitAmount", ref _aliveUnitAmount, 0 );
					_SetProperty("Health", ref _health, Fix64.Zero);
					
					// The dead unit gets its update time from the engine and is handed to the
					// engine call.
					_updateTime = _logicGrid.Engine.__ndab395425e3080e9796dd02d();
					
					_logicGrid.Engine.__ndab395425e3080e9796dd02d(this);

					// Ends the loop, so no damage carries past a unit's death.
					residual = Fix64.Zero;
				}
			}
			// Any leftover from source 2 feeds the next member on the next pass.
			damage = residual;
		}
	}

	/// <summary>
	/// Takes damage / health times the resource, clamped to 0..capacity. Damage 50 on health 200
	/// with 1000 stored gives 250, which a capacity of 100 cuts to 100. Health here is the value
	/// before this pass's subtraction.
	/// </summary>
	long _Loot(Fix64 damage, Fix64 health, long resource, long capacity)
	{
		return Math.Max(0, Math.Min(capacity, (long)((damage / health) * (Fix64)resource) ) );
	}
	
	public void Refresh() { }
	
	public Fix64Point Position { get { return _position; } }
	public int UnitID { get { return _id; } }
    public int UnitTag { get { return _unitTag; } }
    public long UpdateTime { get { return _updateTime; } }
    public bool IsViewAware { get { return true; } }
	
	//IBatchableUpdate
	public int Hash
	{
		get {
			return GeometryUtil.HashAll(new object[] {
				_updateTime,
				_id,
				_unitTag,
                _type,
				_action,
				_position,
				_health,
				_lastAttackTime,
				(_buildingData == null) ? 0 : _buildingData.Hash,
				(_target == null) ? default(Fix64Point) : _target.Position
			});
		}
	}
	
	public void ApplyDelta(long time)
	{
		_isTestMode = false;
	}
	
	/// <summary>
	/// Also cancels any pending path request.
	/// </summary>
	public void RefreshTime(long time)
	{
		_isTestMode = true;
		_StopListeningToViewLoader();
	}
	
	/// <summary>
	/// Only walking does work here. The Idle and Attack actions are driven by SetUpdateTime.
	/// </summary>
	public void MarkUpdated(long time)
	{
		switch (_action)
		{
			case UnitAction.Idle:
			{
				break;
			}
			case UnitAction.Walk:
			{
				_HandleWalking(time);
				break;
			}
			case UnitAction.Attack:
			{
				break;
			}
		}
	}

	
	/// <summary>
	/// Dead units are neither rescheduled nor run. Living units are scheduled one engine step ahead
	/// before any behaviour runs.
	/// </summary>
	public void SetUpdateTime(long time)
	{				
        if (_health > Fix64.Zero)
        {
            _updateTime = time + _logicGrid.Engine.__nd622e2bee2f56c1251329ac4();

			if (UnitTag == 4)
	        {
				return;
	        }
			
			// A pending path request is advanced first. The action switch runs only if no request
			// is pending after this step.
			if (_waitTimer != null)
			{
				_logicGrid.StepPath(_waitTimer);
			}

			_UpdateIsShielded();

			if (_waitTimer == null)
			{
				switch (_action)
				{
					case UnitAction.Idle : _HandleIdle(time); break;
					case UnitAction.Walk :
					{
						// While walking on a valid cell, a chased opponent is dropped and replaced
						// once it drifts out of range or becomes unhittable. It is attacked once
						// it is reachable. Without an opponent the unit looks for a target in
						// range, and a moving unit then falls back to strategy targets.
						if (_IsPointValid(Position))
						{
							if (Opponent != null)
							{
								if (!_IsTargetInAttackRange())
								{
									Opponent = null;
									if (!_FindAndAttackTarget(time))
									{
										_PerformIdle();
									}
								}
								else if (_IsWithinAttackRange(Opponent))
								{
									_AttackTarget(Opponent, time);
									// _target now holds the unit, so the chase record is cleared.
									Opponent = null;
								}
							}
							else if (!_FindBestTarget(time) && _armyUnitInfo.Cooldown > 0)
							{
								_FindTargetByStrategy(time);
							}
						}
						break;
					}
					case UnitAction.Attack : _HandleAttack(time); break;
				}
			}
		}
    }

	/// <summary>
	/// Wave 0 paths a moving unit to (Score, Duration). Wave 1 targets the unit whose id is in
	/// Round, for units with attack power. Wave 3 loads troops into army stations. Any other wave,
	/// or a null report, returns false.
	/// </summary>
	public bool TryUpdate(long time, string message)
	{
		BattleReport2 report;
		bool handled = false;
		report = JsonHelper.DeserializeGeneric<BattleReport2>(message);
		if (report != null)
		{
			switch (report.Wave)
			{
				case 0:
				{
					if (_armyUnitInfo.Cooldown > 0)
					{
						_PopulateViewFogAt(report.Score, report.Duration, null, time);
						handled = true;
					}
					// Waves 0 and 1 reschedule the unit even when the report was not acted on.
					_updateTime = time + _logicGrid.Engine.__nd622e2bee2f56c1251329ac4();
					break;
				}
				case 1:
				{
					if (ArmyAttackInfo.Power > Fix64.Zero)
					{
						_PopulateViewFogOverUnitID(report.Round, time);
						handled = true;
					}
					_updateTime = time + _logicGrid.Engine.__nd622e2bee2f56c1251329ac4();
					break;
				}
				case 3:
				{
					if (ArmyUnitInfo.IsArmyStation)
					{
						_guildTroops = report.Troops;
						_guildTroopTime = 0;
						// Recomputes the stationed total from scratch, replacing any earlier load.
						foreach (Troop troop in _guildTroops)
						{
							_guildTroopTime += troop.Amount;
						}
						_UpdateHonor();
						_updateTime = time + _logicGrid.Engine.__nd622e2bee2f56c1251329ac4();
						handled = true;
					}
					break;
				}
			}
		}
		return handled;
	}

	/// <summary>
	/// Earlier update times sort first, and ties are broken by unit id.
	/// </summary>
	public int CompareTo(IUnitState other)
	{
		int result;
		if (UpdateTime != other.UpdateTime)
		{
			result = UpdateTime.CompareTo(other.UpdateTime);
		}
		else
		{
			result = UnitID.CompareTo(other.UnitID);
		}
		return result;
	}

	protected override void _DisposeInternal()
	{
		_disposeEvent.Dispose();
		base._DisposeInternal();
	}

	/// <summary>
	/// Honor a unit is worth. For an army station it is the sum of troop amount × unit health ×
	/// ratio. For a defensive map object it is Rank × ratio. Non-base units and other buildings are
	/// worth 0.
	/// </summary>
	void _UpdateHonor()
	{
		float honor = 0f;
		if (MarchCommandFactory.IsBaseUnit(this))
		{
			if (ArmyUnitInfo.IsArmyStation && _guildTroops != null)
			{
				for (int i = 0; i < _guildTroops.Length; i++)
				{
					if (_guildTroops[i] != null)
					{
						honor += _guildTroops[i].Amount * _logicGrid.GetUnitData(_guildTroops[i].Type, _guildTroops[i].Level, UnitTag).health * _logicGrid.AttackerPowerToHonorRatio;
					}
				}
			}
			else
			{
				MapObjectData info = _logicGrid.GetMapObjectData(UnitType, UnitLevel, UnitTag);
				if (info.IsDefense)
				{
					honor = info.Rank * _logicGrid.AttackerPowerToHonorRatio;
				}
			}
		}
		_SetProperty(StringTable.igx(-474628072), ref _honor, honor);
	}

    /// <summary>
    /// Attacking units that are not upgrading strike a stored opponent only if it is still alive
    /// and in range, and clear it either way. Otherwise they search. Units without attack power but
    /// with stationed troops only search, which can switch them to Attack so that _HandleAttack
    /// spawns troops.
    /// </summary>
    private void _HandleIdle(long time)
    {
    	if (ArmyAttackInfo.Power > Fix64.Zero)
    	{	       
	        if (!_isUpgrading)
	        {
	        	if (Opponent != null)
	        	{
	        		if (_IsWithinAttackRange(Opponent) && (Opponent.Health > Fix64.Zero))
	        		{
	        			_AttackTarget(Opponent, time);
	        		}
	        		Opponent = null;
	        	}
	        	else 
	        	{

	                _FindAndAttackTarget(time);
	            }
	        }
        }
        else if (_guildTroopTime > 0)
        {
        	_FindBestTarget(time);
        }
    }

  	/// <summary>
  	/// Search order: an opponent already in range, then a strategy target for moving units, then a
  	/// point to walk toward.
  	/// </summary>
  	protected bool _FindAndAttackTarget(long time)
	{
		bool found = _FindBestTarget(time);
		if (!found && _armyUnitInfo.Cooldown > 0)
		{
			found = _FindTargetByStrategy(time);
			if (!found)
			{
				found = _PopulateViewFogNear(time);
			}
		}
		return found;
	}

    /// <summary>
    /// Pops the next waypoint and walks to it. An empty or missing list idles the unit.
    /// </summary>
    void _RescheduleStateMachineForUnitSpeed(long time)
    {
        if ((_waypoints != null) && (_waypoints.Count > 0))
        {
            Fix64Point nextWaypoint = _waypoints[0];
            _waypoints.RemoveAt(0);
        
            _SetProperty("Action", ref _action, UnitAction.Walk);
            _SetProperty("Target", ref _target, new PositionedEntry(nextWaypoint));
            _UpdateArrivalTime();
        }
        else
        {
        	_PerformIdle();
        }
    }

    /// <summary>
    /// Cooldown acts as the movement rate, and the distance is scaled by 1000. With Cooldown 2, an
    /// engine step of 100 and a distance of 5, the fraction is 200 / 5000 = 0.04 of the way. A
    /// fraction of 1 or more, or zero distance, snaps to the waypoint and moves on.
    /// </summary>
    private void _HandleWalking(long time)
    {
        if ((_armyUnitInfo.Cooldown > 0) && (_target != null))
        {
            bool timeMakesProgression = true;

            Fix64 distanceToTarget = (Fix64)1000 * Fix64Point.Distance(_position, _target.Position);
            if (distanceToTarget > Fix64.Zero)
            {    
                Fix64 distancePercentage = (Fix64)_armyUnitInfo.Cooldown * (Fix64)_logicGrid.Engine.__nd622e2bee2f56c1251329ac4() / distanceToTarget;
                if (distancePercentage < Fix64.One)
                {
                    _SetProperty("Position", ref _position, Fix64Point.Lerp(_position, _target.Position, distancePercentage));
                    timeMakesProgression = false;
                }
            }
            if (timeMakesProgression)
            {
                _SetProperty("Position", ref _position, _target.Position);
                _RescheduleStateMachineForUnitSpeed(time);
            }
        }
    }

    /// <summary>
    /// Suicide units and attacker camps may always act. Other units need a live, hittable target in
    /// range, or they go idle.
    /// </summary>
    private void _HandleAttack(long time)
    {
        if (_armyUnitInfo.IsSuicide || _IsAttackerArmyCamp || _PerformOffensiveActionOnTargetValidity())
        {
        	// Fires only when the attack interval has passed since the last attack, and schedules
        	// the next update one interval ahead.
        	if ((_lastAttackTime + ArmyAttackInfo.Attack) <= time)
	        {
	            _lastAttackTime = time;
	            _updateTime = time + ArmyAttackInfo.Attack;
				
	            if (ArmyAttackInfo.Power > Fix64.Zero)
	            {
	                // Select target type - default to _target
	                IPositionable attackVector = _target;
	                // UnitKind 2 aims at a snapshot of the target's position, and kinds 5 and 6
	                // aim at this unit's own position.
	                switch (ArmyAttackInfo.UnitKind)
	                {
	                    case 2  : { attackVector = new PositionedEntry( _target.Position ); break; }
	                    case 5  : { attackVector = new PositionedEntry( Position ); break; }
	                    case 6  : { attackVector = new PositionedEntry( Position ); break; }
	                       default : attackVector = _target; break;
	                }              
	       
	                // A negative MaxHealth makes GetValue use the view tier instead.
	                _disposeEvent.Invoke(this, AttackMarch.Create(_logicGrid, UnitTag, _armyUnitInfo, ArmyAttackInfo, _logicGrid.GetValue((ArmyAttackInfo.MaxHealth < 0) ? _viewInfo.Tier : ArmyAttackInfo.MaxHealth), this, attackVector, _aliveUnitAmount, time));
	                
					_UpdateAttackLogic();

					// Non-base suicide units die right after firing, without the engine death call
					// used in ApplyDamage.
					if (_armyUnitInfo.IsSuicide)
					{
						_updateTime = time;

						if (!MarchCommandFactory.IsBaseUnit(this))
						{
							_SetProperty("AliveUnitAmount", ref _aliveUnitAmount, 0);
							_SetProperty("Health", ref _health, Fix64.Zero);
						}
					}
				}
				else if ((_guildTroopTime <= 0) || (!_PerformSpawn()))
				{
        			_PerformIdle();
        		}
        	}               
		}
        else
        {
        	_PerformIdle();
        }
    }

    /// <summary>
    /// Arrival is game time + 0.1 + distance / Cooldown, rounded up to a tenth. A distance of 3
    /// with Cooldown 2 gives 1.5, so arrival is now + 1.6.
    /// </summary>
    void _UpdateArrivalTime()
    {
        if (_armyUnitInfo.Cooldown > 0 && _target != null)
        {
            _SetProperty("ArrivalTime", ref _arrivalTime, ServerClock.GetGameTime() + 0.1f + (float)Fix64.Ceiling((Fix64Point.Distance(_position, _target.Position) / (Fix64)_armyUnitInfo.Cooldown) * (Fix64)10) / 10.0f );
        }
    }
    
    /// <summary>
    /// The target must be an IArmyUnit. Plain position targets fail, so non-suicide units aimed at
    /// a point go idle.
    /// </summary>
    bool _PerformOffensiveActionOnTargetValidity()
    {
    	bool canPerformOffensiveAction = false;
    	if (_target != null) 
    	{
    		IArmyUnit unit = _target as IArmyUnit;
    		if (unit != null)
    		{
    			canPerformOffensiveAction = (!unit.IsInvincible) && (unit.Health > Fix64.Zero) && (_IsWithinAttackRange(unit));
    		}

        }    
        return canPerformOffensiveAction;
    }

    /// <summary>
    /// An opponent stays chaseable while it is alive, not invincible and within 2 of where it stood
    /// when it was chosen.
    /// </summary>
    bool _IsTargetInAttackRange()
    {
    	bool inRange = false;
    	if (_opponent != null)
    	{
    		inRange =  !_opponent.IsInvincible && ((_opponent.Health > Fix64.Zero) && (Fix64Point.Distance(((IPositionable)_opponent).Position,_startPosition) < (Fix64)2));
    	}
    	
    	return inRange;
    }

    /// <summary>
    /// Tests a circle of radius Defense + 0.25 around this unit against a square of side Price
    /// centred on the target's truncated position.
    /// </summary>
    protected bool _IsWithinAttackRange(IArmyUnit target)
    {
        Fix64Circle circle = new Fix64Circle() { Center = Position, Radius = (Fix64)ArmyAttackInfo.Defense + (Fix64)0.25f };
        
        Fix64Rect rect = new Fix64Rect() { Center = new Fix64Point((int)((IPositionable)target).Position.X, (int)((IPositionable)target).Position.Y), Width = (Fix64)target.ArmyUnitInfo.Price, Height = (Fix64)target.ArmyUnitInfo.Price  };
        
        return circle.IntersectWith(rect);
    }

    /// <summary>
    /// Picks a point on the edge of the target's Price-sized square that faces 'me'. An engine
    /// value modulo Price sets the offset along that edge. In corner regions, the parity of an
    /// engine value chooses between the two adjacent edges.
    /// </summary>
    protected Fix64Point _FindNearestValidPositionInArea(IPositionable me, IArmyUnit target )
    {
        Fix64Point point;
        int i;
        Fix64Rect area = new Fix64Rect() { Center = ((IPositionable)target).Position, Width = (Fix64)target.ArmyUnitInfo.Price, Height = (Fix64)target.ArmyUnitInfo.Price };

        point = new Fix64Point(area.Left, area.Top);
        
        if (me.Position.X < area.Left)
        {
            if (me.Position.Y < area.Bottom)
            {
                if ((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2) == 0)
                {
                    point = new Fix64Point( area.Left, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                }
                else
                {
                    point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Bottom );
                }
            }
            else
            {
                if (me.Position.Y < area.Top)
                {
                    point = new Fix64Point( area.Left, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                }
                else
                {
                    if ((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2) == 0)
                    {
                        point = new Fix64Point( area.Left, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                    }
                    else
                    {
                        point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Top );
                    }
                }
            }
        }
        else
        {
            if (me.Position.X < area.Right)
            {
                if (me.Position.Y < area.Bottom)
                {
                    point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Bottom );
                }
                else
                {
                    if (me.Position.Y > area.Top)
                    {
                        point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Top );
                    }
                }
            }
            else
            {
                if (me.Position.Y < area.Bottom)
                {
                    if ((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2) == 0)
                    {
                        point = new Fix64Point( area.Right, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                    }
                    else
                    {
                        point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Bottom );
                    }
                }
                else
                {
                    if (me.Position.Y < area.Top)
                    {
                        point = new Fix64Point( area.Right, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                    }
                    else
                    {
                        if ((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2) == 0)
                        {
                            point = new Fix64Point( area.Right, area.Bottom + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price) );
                        }
                        else
                        {
                            point = new Fix64Point( area.Left + (Fix64)( _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % target.ArmyUnitInfo.Price), area.Top );
                        }
                    }
                }
            }
        }
        // Scans the perimeter at offsets 0 to Price-1, trying the left, right, bottom and top
        // edges in turn at each offset.
        if (!_IsPointValid(point))
        {
            for (i = 0; i < target.ArmyUnitInfo.Price; i++)
            {
                point = new Fix64Point(area.Left, area.Bottom + (Fix64)i);
                if (_IsPointValid(point))
                {
                    break;
                }
                point = new Fix64Point(area.Right, area.Bottom + (Fix64)i);
                if (_IsPointValid(point))
                {
                    break;
                }
                point = new Fix64Point(area.Left + (Fix64)i, area.Bottom);
                if (_IsPointValid(point))
                {
                    break;
                }
                point = new Fix64Point(area.Left + (Fix64)i, area.Top);
                if (_IsPointValid(point))
                {
                    break;
                }
            }
        }
        // Final fallback is the target's own position, whether or not it is a valid cell.
        if (!_IsPointValid(point))
        {
            point = ((IPositionable)target).Position;
        }

        return point;
    }

    void _PerformIdle()
    {
    	_SetProperty("Action", ref _action, UnitAction.Idle);
    }

    /// <summary>
    /// Needs stationed troops, a positive remaining count and fewer units on this side than
    /// MaxUnitsOnBattleField.
    /// </summary>
    bool _PerformSpawn()
    {
        int i = 0;
        bool found = false;
		if((_guildTroops != null) && (_guildTroops.Length > 0) && (_guildTroopTime > 0) && (_logicGrid.CountUnits(UnitTag) < _logicGrid.MaxUnitsOnBattleField))
		{
			// Starts at an engine-chosen slot and moves cyclically to the first slot that still
			// has troops.
			i = _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % _guildTroops.Length;
			for (int j = 0; j < _guildTroops.Length; j++)
			{
				if (_guildTroops[(i + j) % _guildTroops.Length].Amount > 0)
				{
					i = (i + j) % _guildTroops.Length;
					break;
				}
			}

			if (_guildTroops[i].Amount > 0)
			{	
				UnitData deck = _logicGrid.GetUnitData(_guildTroops[i].Type, _guildTroops[i].Level, UnitTag);
				// Deploys the side capacity divided by unit space, at least 1 and at most the
				// remaining amount. Capacity 20 with space 3 gives 6, and with 4 remaining gives
				// 4.
				int amount = (int)Math.Min((long)Math.Max(1, _logicGrid.GetSideCapacity(UnitTag) / deck.UnitSpace), _guildTroops[i].Amount);
				
				_guildTroops[i].Amount -= amount;
				_guildTroopTime -= amount;

				// The arguments are swapped relative to _MoveNearUnit, so the point lies on this
				// unit's own square on the side facing _target, which must be non-null.
				Fix64Point targetPos = _FindNearestValidPositionInArea(_target, this);
				
				_logicGrid.SetupBattle(_guildTroops[i].Type, _guildTroops[i].Level, amount, (int)targetPos.X, (int)targetPos.Y, UnitTag);

				found = true;
			}			
		}		

		return found;
    }

    /// <summary>
    /// Sorts the list in place, then picks by engine value among the first 16 entries at most.
    /// Callers only pass non-empty lists, since an empty one would make the modulo zero.
    /// </summary>
    protected IArmyUnit _FindBestTargetFromFromList(List<IArmyUnit> targets)
    {
        targets.Sort(_OpponentComparison);
        int pivot = Math.Min(targets.Count, 16);
        return targets[_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % pivot];
    }
    	
    /// <summary>
    /// Camps take every opponent returned for radius -1, without filtering. Other units keep only
    /// opponents within Defense that pass the exact range test and are alive and not invincible.
    /// </summary>
    protected bool _FindBestTarget(long time)
    {
    	List<IArmyUnit> opponents = null;
    	if (_IsAttackerArmyCamp)
		{
			opponents = _logicGrid.CollectUnits(_FlipUnitTag(UnitTag), ArmyAttackInfo.Speed, Position, (Fix64)(-1)); 
		}
		else
		{
	        opponents = new List<IArmyUnit>();
	        List<IArmyUnit> allOpponents = _logicGrid.CollectUnits(_FlipUnitTag(UnitTag), ArmyAttackInfo.Speed, Position, (Fix64)ArmyAttackInfo.Defense);
			foreach (IArmyUnit opponent in allOpponents)
			{
				if ((_IsWithinAttackRange(opponent)) && (opponent.Health > Fix64.Zero) && (!opponent.IsInvincible)) 
				{
					opponents.Add( opponent );
				}
			}
		}
		bool canPerformOffensiveAction = false;
        if (opponents.Count > 0)
        {
        	_AttackTarget(_FindBestTargetFromFromList(opponents), time);
			canPerformOffensiveAction = true;
		}	
			
		return canPerformOffensiveAction;
    }

	bool _IsPriorityTarget(IArmyUnit target)
	{
		// Returns false for every unit.
		return false;
	}

	bool _IsTargetValidToAcquire(IArmyUnit target)
	{
		// Base units can always be acquired. Other units only when they stand on a valid grid
		// cell.
		return MarchCommandFactory.IsBaseUnit(target) || (_IsPointValid(((IPositionable)target).Position));
	}

	bool _IsPointValid(Fix64Point pos)
	{
		// Grid coordinates include the view offsets, so positions are shifted before the lookup.
		return _logicGrid.DefenderGrid.__ned95463e475be6dc922e125e((int)pos.X + _logicGrid.ViewOffsetX, (int)pos.Y + _logicGrid.ViewOffsetY);
	}

	/// <summary>
	/// Adds the unit. If it is the new closest, the list is pruned to units within the new minimum
	/// plus 1. With distances 10 and 10.5 listed, adding 8 leaves only the 8.
	/// </summary>
	Fix64 _AddAbleTarget(List<IArmyUnit> opponents, Fix64 minDist, IArmyUnit unit, Fix64 dist)
    {
    	opponents.Add(unit);
		if (dist < minDist)
		{
			minDist = dist;
			int x = 0;
			while (x < opponents.Count)
			{
                dist = Fix64Point.Distance(Position, ((IPositionable)opponents[x]).Position);
				if (dist > minDist + (Fix64)1)
				{
					opponents.RemoveAt(x);
				}
				else x++;
			}
		}
		return minDist;
    }

    /// <summary>
    /// Equal considers every opponent. Priority considers opponents inside the side's target area
    /// widened by its margin. Any other strategy finds nothing.
    /// </summary>
    protected bool _FindTargetByStrategy(long time)
    {
    	List<IArmyUnit> opponents = null;
    	switch (Strategy)
    	{
    		case Strategy.Equal :
    		{
    			opponents = _logicGrid.CollectUnits(_FlipUnitTag(UnitTag), ArmyAttackInfo.Speed, Position, (Fix64)(-1));
    			break;
    		}
    		case Strategy.Priority : 
    		{
    			Fix64Rect r = _logicGrid.GetTargetArea(UnitTag);
    			Fix64Rect fuzzyR = new Fix64Rect() { Center = r.Center, Width = r.Width + (Fix64)_logicGrid.GetAreaMargin(UnitTag), Height = r.Height + (Fix64)_logicGrid.GetAreaMargin(UnitTag) };
    			opponents = _logicGrid.FindUnitsInRect(_FlipUnitTag(UnitTag), ArmyAttackInfo.Speed, fuzzyR);
    			break;
    		}
    	}
    	
    	return (opponents != null) && _FindBestOffensiveTarget(opponents, time);
    }

    /// <summary>
    /// Keeps the live, acquirable candidates within 1 of the closest one. It then chases one of
    /// them through _InformViewUsingTarget instead of attacking at once.
    /// </summary>
    protected bool _FindBestOffensiveTarget(List<IArmyUnit> opponents, long time)
    {
    	Fix64 minDist;
    	
    	List<IArmyUnit> offensiveTargets = new List<IArmyUnit>();
    	
    	minDist = Fix64.MaxValue;
    	
    	Fix64 dist;
		
		bool foundPriorityTarget = false;
        foreach (IArmyUnit unit in opponents) 
        {
			if ((unit.Health > Fix64.Zero) && (!unit.IsInvincible) && (_IsTargetValidToAcquire(unit)))
			{
				dist = Fix64Point.Distance(Position, ((IPositionable)unit).Position);
				
                bool validTarget = _IsPriorityTarget(unit);
                if (validTarget)
                {
                    if (foundPriorityTarget)
                    {
                    	if (dist < minDist + (Fix64)1)
        				{
        					minDist = _AddAbleTarget(offensiveTargets, minDist, unit, dist);
						}
					}
					else
					{
						foundPriorityTarget = true;
						minDist = Fix64.MaxValue;
						offensiveTargets.Clear();
						minDist = _AddAbleTarget(offensiveTargets, minDist, unit, dist); 
					}
                }
                else if (!foundPriorityTarget && dist < (minDist + (Fix64)1))
                {
                	minDist = _AddAbleTarget(offensiveTargets, minDist, unit, dist);
				}
			}
		}
		bool foundTarget = false;
		if (offensiveTargets.Count > 0)
        {
        	_InformViewUsingTarget(_FindBestTargetFromFromList(offensiveTargets), time);
			foundTarget = true;
		}
		
		return foundTarget;
    }
    
    bool _PopulateViewFogNear(long time)
    {
    	// Up to three random destination tries. Equal picks anywhere within the grid dimensions,
    	// and Priority picks within the target area. Other strategies retry the unit's own cell.
    	int tries = 3;
    	bool found = false;
    	while (!found && tries-- > 0)
    	{
    		int x = (int)Position.X;
			int y = (int)Position.Y;
		
			switch (Strategy)
			{
				case Strategy.Equal :
				{
		    		x = _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % _logicGrid.DefenderGrid.__ned95463e475be6dc922e125e();
					y = _logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % _logicGrid.DefenderGrid.__n2bf9c6c045ea2f2fd158a4a1();
					break;
				}
					
				case Strategy.Priority :
				{
					Fix64Rect pointOfInterest = _logicGrid.GetTargetArea(UnitTag);
			
					// The engine value modulo 2000, minus 1000, lies in -1000..999. Scaled by
					// Width/2000 it stays within half the width. For example, Width 20 with a
					// value of 1500 gives an offset of 5.
					x = (int)(pointOfInterest.Center.X + (Fix64)((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2000) - 1000) * pointOfInterest.Width / (Fix64)2000 + (Fix64)_logicGrid.ViewOffsetX);
					y = (int)(pointOfInterest.Center.Y + (Fix64)((_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % 2000) - 1000) * pointOfInterest.Height / (Fix64)2000 + (Fix64)_logicGrid.ViewOffsetY);
					
					x = Math.Max(0, Math.Min(x, _logicGrid.DefenderGrid.__ned95463e475be6dc922e125e()));
					y = Math.Max(0, Math.Min(y, _logicGrid.DefenderGrid.__n2bf9c6c045ea2f2fd158a4a1()));
					
					break;
				}
			}

			if (_logicGrid.DefenderGrid.__ned95463e475be6dc922e125e(x, y))
			{
				// Removes the offsets again, because _PopulateViewFogAt works in unshifted
				// positions.
				_PopulateViewFogAt(x - _logicGrid.ViewOffsetX , y - _logicGrid.ViewOffsetY, time);
				found = true;
			}
		}
		
		// Otherwise walks toward an engine-chosen base unit of this unit's own tag.
		if (!found)
		{
			Dictionary<int, IUnitState> units = _logicGrid.Engine.__nd622e2bee2f56c1251329ac4( UnitTag );
			List<IArmyUnit> army = new List<IArmyUnit>();
			foreach (IUnitState unit in units.Values)
			{
				IArmyUnit u = unit as IArmyUnit;
				if ( u != null)
				{
					if (MarchCommandFactory.IsBaseUnit( u ))
					{
						army.Add( u );
					}
				}
			}

			if (army.Count > 0)
			{
				_MoveNearUnit(army[_logicGrid.Engine.__ne4b2eef9293ae67092c9f4c9() % army.Count], time);
				found = true;
			}
		}
		return found;
    }
	
	void _PopulateViewFogOverUnitID(int unitID, long time)
	{
		// Looks up the reported unit id through the engine. It is attacked if in range, or chased
		// by moving units.
		IArmyUnit bu = _logicGrid.Engine.__nd622e2bee2f56c1251329ac4(unitID) as IArmyUnit;
		if (bu != null && bu.Health > Fix64.Zero && !bu.IsInvincible)
		{
			if (_IsWithinAttackRange(bu))
			{
				_AttackTarget(bu, time);
			}
			else if (_armyUnitInfo.Cooldown > 0)
			{
				_InformViewUsingTarget(bu, time);
			}
		}
	}

    void _AttackTarget(IArmyUnit unit, long time)
    {
		// Suicide units aim at their own position and reset the attack clock, so their first blast
		// waits one full interval.
		if (_armyUnitInfo.IsSuicide)
		{
			_lastAttackTime = time;
		}
		
		_SetProperty("Target", ref _target, _armyUnitInfo.IsSuicide ? (IPositionable)new PositionedEntry(Position) : (IPositionable)unit );
		_SetProperty("Action", ref _action, UnitAction.Attack );
    }

	void _InformViewUsingTarget(IArmyUnit unit, long time)
	{
		// Setting Opponent records its start position for the 2-unit drift check.
		Opponent = unit;
		_MoveNearUnit(unit, time);
	}

	void _MoveNearUnit(IArmyUnit unit, long time)
	{
		Fix64Point point = _FindNearestValidPositionInArea(this, unit);	
		_PopulateViewFogAt((int)point.X, (int)point.Y, unit, time);
	}
	
	void _PopulateViewFogAt(int x, int y, long time)
    {	    
		Fix64Point point = new Fix64Point(x, y);
    	
    	_PopulateViewFogAt((int)point.X, (int)point.Y, null, time);
    }
    
    void _PopulateViewFogAt(int x, int y, IArmyUnit unit, long time)
    {    	
    	// Replaces any earlier request, then asks for a path from this unit's truncated position.
    	// The unit idles if the path does not start.
    	_StopListeningToViewLoader();
    	
        _waitTimer = _logicGrid.StartBattle( (int)Position.X, (int)Position.Y, x, y, 1, 1, _armyUnitInfo.TargetKind, this);
        	
        if (!_logicGrid.IsPathStarted(_waitTimer))
		{
			_PerformIdle();
		}
    }
    
    /// <summary>
    /// Clears the pending request first, because SetUpdateTime skips the action switch while a
    /// request is pending.
    /// </summary>
    void _ViewLookupTimeOut(long time)
    {
    	_waitTimer = null;
    	_RescheduleStateMachineForUnitSpeed(time);
    }
    
    void _StopListeningToViewLoader()
    {
    	if (_waitTimer != null)
		{
			_logicGrid.CancelPath(_waitTimer);
			_waitTimer = null;
		}
    }

    /// <summary>
    /// Pairs of this class sort by attack Defense ascending first. Then all pairs sort by health
    /// ascending and finally by unit id, so _FindBestTargetFromFromList picks from the front of
    /// that order.
    /// </summary>
    private static int _OpponentComparison(IArmyUnit a, IArmyUnit b)
    {
    	ClientConstants armyA = a as ClientConstants;
    	ClientConstants armyB = b as ClientConstants;
    	
    	if ((armyA != null) && (armyB != null))
    	{    
			if (armyA.ArmyAttackInfo.Defense != armyB.ArmyAttackInfo.Defense) 
				return armyA.ArmyAttackInfo.Defense.CompareTo(armyB.ArmyAttackInfo.Defense);
		}    
		if (a.Health != b.Health) 
			return a.Health.CompareTo(b.Health);
		return (a as IUnitState).UnitID.CompareTo((b as IUnitState).UnitID);
    }
}
