/*
 * Adapts an army model to the unit view interfaces. It listens to the army's property changes and
 * derives an animation action, a destination and an arrival time from them. The values it has no
 * data for are fixed: health is zero, amounts are zero and the unit is always invincible. When the
 * action becomes Attack or Spying it registers for decisecond updates, and OnUpdate then either
 * raises throttled attack events to subscribers or re-derives its state once a spy starts
 * returning. Disposal unregisters the update callback and detaches from the army.
 */
using System;
using System.Linq;
using Mineria.Data;
using Mineria.Utils;

using SH.Model;
using SH.View;

public sealed class ArmyView : ObservableEntity, IArmyUnit, IUpdatable, System.ComponentModel.INotifyPropertyChanged, IPositionable
{
    /// <summary>
    /// Leading troop's unitId; UnitType maps it through MarchCommandFactory.ToEnemyUnitId on every
    /// read.
    /// </summary>
    private int m_unitType;
    private PrefabEntry m_viewInfo;
    private UnitStats m_unitInfo;
    /// <summary>
    /// Destination shown as Target; changes are announced under the "Position" property name even
    /// though Position itself reports the current location.
    /// </summary>
    private PositionedEntry m_armyDestination;
    private DateTime m_lastAttackTime;
    private SH.Model.Army m_armyReference;
    private UnitAction m_animAction;
    /// <summary>
    /// Game-clock time at which the army reaches m_armyDestination.
    /// </summary>
    private float m_armyArrivalTime;
    /// <summary>
    /// Cached emblem, filled at most once by GuildCoA and never recomputed afterwards.
    /// </summary>
    private Emblem m_guildCoA;
    /// <summary>
    /// Multicast handler list built by Subscribe/Unsubscribe and invoked from OnUpdate.
    /// </summary>
    private UnitEventHandler m_attack;

    public ArmyView(SH.Model.Army armyReference)
    {
        m_armyReference = armyReference;
        // Must be paired with the unsubscribe in _DisposeInternal, or the army keeps this view
        // alive and keeps calling it.
        m_armyReference.PropertyChanged += OnArmyReferenceModified;
        
        UnitData leadingTroop = SH.Model.Troop.GetLeadingTroop(m_armyReference.Troops);
        
        m_unitType = leadingTroop.unitId;
        m_unitInfo = ResourceHelper.CloneValue<UnitStats>(leadingTroop.heroTemplate);
        m_viewInfo = ResourceHelper.CloneValue<PrefabEntry>(leadingTroop.visual);
        // Shrinks the copied visual to a fifth of its size, e.g. a scale of 1.0 becomes 0.2.
        m_viewInfo.Scale *= 0.2f;
        
        // Runs the derivation once so Action, Target and ArrivalTime hold values before anything
        // reads them; m_armyReference must already be set.
        this.OnArmyReferenceModified();
    }
    
    public SH.Model.Army Data
    {
        get { return m_armyReference; }
    }
    
    protected override void _DisposeInternal()
    {
        // Runs whatever the current action is, so no decisecond callback outlives the view.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);
        
        if (m_armyReference != null)
        {
            m_armyReference.PropertyChanged -= OnArmyReferenceModified;
            // Clearing the reference makes a second dispose skip the unsubscribe.
            m_armyReference = null;
        }
        
        base._DisposeInternal();
    }
    
    private void OnArmyReferenceModified(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        var propertyNames = new PropertyNameCollection(e);
        // Only these names trigger a full re-derivation; Name and Level below are simply re-raised
        // under the same names for bindings on this view.
        if (propertyNames.Contains("IsInsideBarbarianCity", "Position"))
        {
            OnArmyReferenceModified();
        }
        if (propertyNames.Contains("Name"))
        {
            _NotifyPropertyChanged("Name");
        }
        if (propertyNames.Contains("Level"))
        {
            _NotifyPropertyChanged("Level");
        }
    }
    
    private void OnArmyReferenceModified()
    {
        // Order matters: the marching flag gives Walk, the state switch may then override it, and
        // the stationed rules apply only if the result is still Idle.
        UnitAction animAction = UnitAction.Idle;
        
        if (m_armyReference.IsMarching)
        {
            animAction = UnitAction.Walk;
        }
        
        switch (m_armyReference.State)
        {
            case SH.Model.Army.ARMY_STATE_MARCH:
                animAction = UnitAction.Walk;
                break;
            case SH.Model.Army.ARMY_STATE_ATTACKING:
                animAction = UnitAction.Attack;
                break;
            case SH.Model.Army.ARMY_STATE_SPY:
                // In the spy state, Spying is chosen only while SpyState is Spying; otherwise the
                // action stays Walk or Idle from the marching flag.
                if (m_armyReference.SpyState == 
                    SH.Model.Army.SpyStatus.Spying)
                {
                    animAction = UnitAction.Spying;
                }
                break;
        }
        
        // stationed units.
        if (animAction == UnitAction.Idle)
        {
            if (m_armyReference.IsInsideTemple)
            {
                // Elapsed time since OperationReady; while it is below the MaxPinnedItems setting
                // in seconds the unit shows Attack. With a setting of 30 and OperationReady 10 s
                // ago, 10 < 30 gives Attack; a negative span, when OperationReady is still ahead,
                // passes as well.
                var ETS = ServerClock.GetServerNow() - m_armyReference.OperationReady;
                if (ETS.TotalSeconds < GameSettings2.Current.MaxPinnedItems)
                {
                    animAction = UnitAction.Attack;
                }
            }
            else if (m_armyReference.ShowAttackAnimOnLand)
            {
                animAction = UnitAction.Attack;
            }
            else if (m_armyReference.State == 
                     SH.Model.Army.ARMY_STATE_STATION ||
                     m_armyReference.State == SH.Model.Army.ARMY_STATE_ATTACK)
            {
                animAction = UnitAction.Walk;
            }
        }
        
        // Only a changed action has any effect, see AnimationAction.
        AnimationAction(animAction);
        
        var wayPoint = m_armyReference.NextWayPoint;
        if (wayPoint != null)
        {
            // Converts the server-time gap to game-clock seconds: game time 100 and a waypoint 12
            // s ahead give 112; a waypoint already past gives a time earlier than now.
            m_armyArrivalTime = 
                ServerClock.GetGameTime() + (float)((wayPoint.Time - ServerClock.GetServerNow()).TotalSeconds);
            this._SetProperty("Position",
                              ref m_armyDestination, 
                              new PositionedEntry((Fix64Point)wayPoint.Position));
        }
        else
        {
            // Without a waypoint, RemainingTime is added as seconds and the target display
            // location becomes the destination.
            m_armyArrivalTime = 
                ServerClock.GetGameTime() + (float)(m_armyReference.RemainingTime);
            this._SetProperty("Position",
                              ref m_armyDestination, 
                              new PositionedEntry((Fix64Point)m_armyReference.TargetDisplayLocation));
        }
    }
    
    private void AnimationAction(UnitAction value)
    {
        // Repeated values are ignored, so registration and the immediate update happen once per
        // transition.
        if (m_animAction != value)
        {
            this._SetProperty("Action", ref m_animAction, value);
            
            switch (m_animAction)
            {
                case UnitAction.Attack:
                    UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Decisecond);
                    // Runs at once so the first attack does not wait for the next tick; with an
                    // old m_lastAttackTime the throttle check passes.
                    this.OnUpdate();
                    break;
                case UnitAction.Spying:
                    // Spying needs ticks only to notice the return, so nothing runs right away.
                    UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Decisecond);
                    break;
                default:
                    // Every other action needs no ticks.
                    UpdateManager.UnregisterCallback(this,
                                                     UpdateManager.UpdateStage.Decisecond);
                    break;
            }
        }
    }
    
    public void OnUpdate() {
        // Guards against a tick that arrives after disposal.
        if (_isDisposed) return;
     
        switch (m_animAction)
        {
            case UnitAction.Attack:
                // With no subscribers the timestamp is not advanced.
                if (this.m_attack != null)
                {
                    // Attacks are throttled by wall clock against Attack in milliseconds.
                    // m_lastAttackTime starts at DateTime's default, so the first check after
                    // registering always passes.
                    if ((DateTime.UtcNow - m_lastAttackTime).TotalMilliseconds >= 
                        this.m_unitInfo.DefaultAttackInfo.Attack)
                    {
                        this.m_lastAttackTime = DateTime.UtcNow;
                        this.m_attack(this, null);
                    }
                }
                break;
            
            case UnitAction.Spying:
                if (m_armyReference.SpyState ==
                    SH.Model.Army.SpyStatus.Returning)
                {
                    // Re-derivation no longer picks Spying, so the action becomes Walk or Idle and
                    // the callback is unregistered.
                    OnArmyReferenceModified();
                }
                break;
        }
    }
    
    public PrefabEntry ArmyViewInfo {
        get { return m_viewInfo; }
    }
    
    public UnitStats ArmyUnitInfo {
        get { return m_unitInfo; }
    }
    
    public string UnitName {
        get { return m_armyReference.Name; }
    }
    
    public int UnitType {
        get { return MarchCommandFactory.ToEnemyUnitId(m_unitType); }
    }
    
    public int UnitLevel {
        get { return 1; }
    }
    
    public int UnitAmount {
        get { return 0; }
    }
    
    public int AliveUnitAmount {
        get { return 0; }
    }
    
    public OwnerKind OwnerType {
        get {
            OwnerKind result = OwnerKind.Neutral;
            // Checked in order: own army, then guild member's army as Ally, then Enemy only when
            // the lord's faction differs; a missing lord or the same faction stays Neutral.
            if (m_armyReference.IsOwnedBy(Player.Current)) {
                result = OwnerKind.Own;
            } else if (m_armyReference.IsOwnedByGuildMember(Player.Current)) {
                result = OwnerKind.Ally;
            } else if (m_armyReference.Lord != null && m_armyReference.Lord.Faction != Player.Current.Faction) {
                result = OwnerKind.Enemy;
            }
            return result;
        }
    }
    
    public bool IsInvincible {
        get { return true; }
    }
    
    public bool IsUpgrading {
        get { return false; }
    }
    
    public bool HasStationedUnits {
        get { return false; }
    }
    
    public bool IsSelected {
        get { return m_armyReference.IsSelected; }
        set { m_armyReference.IsSelected = value; }
    }

    public bool IsShielded {
        get { return false; }
    }

    public IArmyUnit Opponent {
        get {
            return null;
        }
    }
    
    public UnitAction Action {
        get { return m_animAction; }
        // Writes are ignored; the action comes only from the army's state.
        set { /* not supported */ }
    }
    
    public IPositionable Target {
        get { return m_armyDestination; }
    }
    
    public float ArrivalTime {
        get { return m_armyArrivalTime; }
    }
    
    public Fix64 Health {
        get { return Fix64.Zero; }
    }
    
    public long Capacity {
        get { return 0; }
    }
    
    public float Honor {
        get { return 0; }
    }
    
    public bool ShowArmyCampOnIdle {
        get {
            // True only for a stationed or dismissed army whose target is a resource.
            bool result = m_armyReference.Target != null && 
                          (m_armyReference.State == SH.Model.Army.ARMY_STATE_STATION ||
                           m_armyReference.State == SH.Model.Army.ARMY_STATE_DISMISSED);
            if (result) {
                result = m_armyReference.Target.IsResource;
            }
            return result;
        }
    }
    
    public bool ShowLoadingCircle {
        get { return m_armyReference.ShowLoadingProgress; }
    }

    public LootRecord BuildingData {
        get { return null; }
    }

    public Emblem GuildCoA
    {
        get
        {
            // The first check skips the lock once cached or when the conditions fail, and the
            // repeat under the lock lets only one thread build the emblem; null is returned
            // whenever the conditions do not hold.
            if (this.m_guildCoA == null &&
                m_armyReference.Source != null && 
                m_armyReference.Lord != null && 
                m_armyReference.Lord.GuildInfo != null &&
                m_armyReference.Source.Continent.Details != null &&
                m_armyReference.Source.Continent.Details.ShowCoAInstead)
            {
                lock (this)
                {
                    if (this.m_guildCoA == null && 
                        m_armyReference.Source != null && 
                        m_armyReference.Lord != null && 
                        m_armyReference.Lord.GuildInfo != null &&
                        m_armyReference.Source.Continent.Details != null &&
                        m_armyReference.Source.Continent.Details.ShowCoAInstead)
                    {
                        this.m_guildCoA = Emblem.FromPacked(m_armyReference.Lord.GuildInfo.CoA);
                    }
                }
            }

            return m_guildCoA;
        }
    }

    public void Subscribe(UnitEventHandler handler)
    {
        m_attack += handler;
    }

    public void Unsubscribe(UnitEventHandler handler)
    {
        m_attack -= handler;
    }

    /// <summary>
    /// Damage has no effect on this view.
    /// </summary>
    public void ApplyDamage(Fix64 amount, int virusLevel) { }
    
    public void Shield() {
        // Only re-derives action and destination from the army.
        OnArmyReferenceModified();
    }
    
    public Fix64Point Position
    {
        // Current on-map location, as opposed to Target, which is the destination.
        get { return (Fix64Point)m_armyReference.CurrentDisplayLocation; }
    }
}
