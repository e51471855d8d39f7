/*
 * Models one attack in flight from a source to a target and resolves it against the battle engine.
 * Create works out the landing time from the source-to-target distance, using the config's Rank as
 * a speed, then registers the march with the engine. Once SetUpdateTime gets a time at or past
 * that landing time, the attack's UnitKind picks the effect: an area hit, a line hit, a troop
 * drop, or damage to the single target. Damage is reduced by the victim's defense and applied
 * hitCount times. CompareTo orders marches by landing time, then by unit id.
 */
using System;
using System.Collections.Generic;

using Mineria.Data;
using SH.Model;

/// <summary>
/// An attack on its way to a target; it hits once its update time is reached.
/// </summary>
public sealed class AttackMarch : ObservableEntity, IUnitState, IPositionable, IPendingAttack, IComparable<IUnitState>, IBatchableUpdate
{
    private UnitStats stats;
    private BattleUnit attackInfo;
    private ServerConfigRecord info;
    private IPositionable source;
    private IPositionable target;
    private IBattleContext context;
    /// <summary>
    /// Game-clock seconds at which the hit lands, for display; the hit itself is resolved from
    /// updateTime.
    /// </summary>
    private float arrivalTime;
    /// <summary>
    /// Landing time in the units of startTime; travel uses a factor of 1000 and arrivalTime divides
    /// by 1000, so these are milliseconds.
    /// </summary>
    private long updateTime;
    private int unitId;
    private int unitTag;
    private int side;
    /// <summary>
    /// Number of TakeDamage calls made on each unit that is hit.
    /// </summary>
    private int hitCount;

    public static AttackMarch Create(IBattleContext context, int side, UnitStats stats, BattleUnit attackInfo, ServerConfigRecord info, IPositionable source, IPositionable target, int hitCount, long startTime)
    {
        AttackMarch march = new AttackMarch();
        march.context = context;
        march.side = side;
        march.stats = stats;
        march.attackInfo = attackInfo;
        march.info = info;
        march.source = source;
        march.target = target;
        // The engine-issued id breaks ties between marches that land at the same time in
        // CompareTo.
        march.unitId = context.Engine.AllocateUnitId();
        march.unitTag = 3;
        march.hitCount = hitCount;
        if (info.Rank > 0)
        {
            // Travel time is the distance divided by Rank, in milliseconds, rounded up, plus 500.
            // Distance 30, Rank 10 and startTime 1000 give 3000 + 500 + 1000 = 4500.
            march.updateTime = (int)Fix64.Ceiling(Fix64Point.Distance(source.Position, target.Position) / (Fix64)info.Rank * (Fix64)1000) + 500 + startTime;
        }
        else
        {
            // A Rank of zero or less means no travel, and it also avoids dividing by zero.
            march.updateTime = startTime + 500L;
        }
        // The attack's Slot adds a further delay, which arrivalTime below includes.
        march.updateTime += attackInfo.Slot;
        // Arrival is counted from the current game time, using only the delay after startTime. In
        // the example, that is now plus 3.5 seconds.
        march.arrivalTime = ServerClock.GetGameTime() + (march.updateTime - startTime) / 1000f;
        context.Engine.AddUnit(march);
        return march;
    }

    public Fix64Point Position
    {
        // The march reports the target's position, so range queries treat it as being where it
        // will land.
        get { return target.Position; }
    }

    public ServerConfigRecord Info
    {
        get { return info; }
    }

    public BattleUnit AttackInfo
    {
        get { return attackInfo; }
    }

    public float ArrivalTime
    {
        get { return arrivalTime; }
    }

    public IPositionable Source
    {
        get { return source; }
    }

    public IPositionable Target
    {
        get { return target; }
    }

    public Fix64Segment AttackSegment
    {
        get
        {
            if (attackInfo.UnitKind == 9)
            {
                // Kind 9 extends a segment Range units beyond the target, away from the source.
                // Source (0,0), target (3,4) and Range 10 give a direction of (0.6,0.8) and an end
                // point of (9,12).
                Fix64Point end = new Fix64Point(target.Position.X - source.Position.X, target.Position.Y - source.Position.Y);
                end.Normalize();
                end.Multiply((Fix64)attackInfo.Range);
                end.X += target.Position.X;
                end.Y += target.Position.Y;
                return new Fix64Segment(target.Position, end);
            }
            return default(Fix64Segment);
        }
    }

    public void MarkUpdated(long time)
    {
    }

    public void SetUpdateTime(long time)
    {
        // A call earlier than the landing time does nothing.
        if (updateTime > time)
        {
            return;
        }

        switch (attackInfo.UnitKind)
        {
            case 1:
            case 2:
            case 3:
            case 5:
            case 8:
                HitArea();
                break;
            case 6:
                DeployTroops();
                break;
            case 9:
                HitLine();
                break;
            default:
                // Kinds not listed hit only the target, and only if it is an IArmyUnit that is not
                // invincible.
                IArmyUnit unit = target as IArmyUnit;
                if (unit != null && !unit.IsInvincible)
                {
                    ApplyDamage(unit, ComputeDamage(unit, stats, attackInfo), 0);
                }
                break;
        }
    }

    public bool TryUpdate(long time, string key)
    {
        return false;
    }

    public void ApplyDelta(long time)
    {
    }

    public void RefreshTime(long time)
    {
    }

    public int UnitID
    {
        get { return unitId; }
    }

    public int UnitTag
    {
        get { return unitTag; }
    }

    public long UpdateTime
    {
        get { return updateTime; }
    }

    public int Hash
    {
        get { return GeometryUtil.HashAll(new object[] { updateTime, unitId, unitTag, side, target.Position, attackInfo.UnitKind }); }
    }

    public bool IsViewAware
    {
        get { return false; }
    }

    public int CompareTo(IUnitState other)
    {
        if (UpdateTime != other.UpdateTime)
        {
            return UpdateTime.CompareTo(other.UpdateTime);
        }
        return UnitID.CompareTo(other.UnitID);
    }

    protected override void _DisposeInternal()
    {
        stats = null;
        target = null;
        context = null;
        base._DisposeInternal();
    }

    // Places each troop at a free spot around the target, trying a few times.
    private void DeployTroops()
    {
        if (attackInfo.Troops == null)
        {
            return;
        }

        foreach (Troop troop in attackInfo.Troops)
        {
            int attempts = 10;
            while (attempts-- > 0)
            {
                // For a non-negative random value and a Range of 10, the offset runs from -5 to 4
                // around the target.
                int x = (int)((Fix64)(context.Engine.NextRandom() % attackInfo.Range - attackInfo.Range / 2) + target.Position.X);
                int y = (int)((Fix64)(context.Engine.NextRandom() % attackInfo.Range - attackInfo.Range / 2) + target.Position.Y);
                bool placeable = false;
                switch (side)
                {
                    case 1:
                        // The grid is checked at the view-offset position, but the troop is set up
                        // at the unshifted x and y. Sides other than 1 and 2 never place troops.
                        placeable = context.AttackerGrid.IsPlaceable(x + context.ViewOffsetX, y + context.ViewOffsetY);
                        break;
                    case 2:
                        placeable = context.DefenderGrid.IsPlaceable(x + context.ViewOffsetX, y + context.ViewOffsetY);
                        break;
                }
                if (placeable)
                {
                    context.SetupBattle(troop.Type, troop.Level, (int)troop.Amount, x, y, side);
                    break;
                }
            }
        }
    }

    // Hits every unit that the attack line passes through.
    private void HitLine()
    {
        List<IArmyUnit> units = context.CollectUnits(ClientConstants._FlipUnitTag(side), attackInfo.Speed, target.Position, (Fix64)attackInfo.Range);
        if (units.Count == 0)
        {
            return;
        }

        Fix64Segment segment = AttackSegment;
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].IsInvincible)
            {
                continue;
            }
            // Each unit is tested as a square whose side is its ArmyUnitInfo.Price plus the
            // attack's Tier.
            Fix64 size = (Fix64)(units[i].ArmyUnitInfo.Price + AttackInfo.Tier);
            if (new Fix64Rect(((IPositionable)units[i]).Position, size, size).IsIntersectWith(segment))
            {
                ApplyDamage(units[i], ComputeDamage(units[i], stats, attackInfo), 0);
            }
        }
    }

    private void ApplyDamage(IArmyUnit unit, Fix64 damage, int flags)
    {
        ObservableEntity entity = unit as ObservableEntity;
        if (entity != null)
        {
            entity.BeginUpdate();
        }
        // Bit 1 of AttackFlags adds flag 2 to every hit.
        if ((attackInfo.AttackFlags & 1) > 0)
        {
            flags |= 2;
        }
        // With a hitCount of 0 the unit takes no damage, though BeginUpdate and EndUpdate still
        // run.
        for (int i = 0; i < hitCount; i++)
        {
            unit.TakeDamage(damage, flags);
        }
        if (entity != null)
        {
            entity.EndUpdate();
        }
    }

    // Hits every enemy unit within range of the target.
    private void HitArea()
    {
        List<IArmyUnit> units = null;
        if (attackInfo.UnitKind == 8)
        {
            units = context.FindUnitsNear(ClientConstants._FlipUnitTag(side), attackInfo.Speed, target.Position, (Fix64)attackInfo.Range);
        }
        else
        {
            units = context.CollectUnits(ClientConstants._FlipUnitTag(side), attackInfo.Speed, target.Position, (Fix64)attackInfo.Range);
        }
        // Units hit by an attack from a base unit receive flag 1.
        bool fromBase = MarchCommandFactory.IsBaseUnit(source as IArmyUnit);
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].IsInvincible)
            {
                ApplyDamage(units[i], ComputeDamage(units[i], stats, attackInfo), fromBase ? 1 : 0);
            }
        }
    }

    private Fix64 ComputeDamage(IArmyUnit unit, UnitStats unitStats, BattleUnit attack)
    {
        // Defense scales damage by 500/(defense+500). A scaled damage of 100 against defense 500
        // gives 50, and defense 0 leaves it at 100.
        return unitStats.ScaleDamage(unit.UnitType, attack) * (Fix64)500 / (unit.ArmyUnitInfo.Defense + (Fix64)500);
    }
}
