/// <summary>
/// Describes a pending attack by its record, unit, arrival time, source, target and fixed-point
/// segment.
/// </summary>
public interface IPendingAttack {
    ServerConfigRecord Info { get; }
    BattleUnit AttackInfo { get; }
    float ArrivalTime { get; }
    IPositionable Source { get; }
    IPositionable Target { get; }
    Mineria.Data.Fix64Segment AttackSegment { get; }
}
