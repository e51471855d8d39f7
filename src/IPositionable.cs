/// <summary>
/// Exposes a fixed-point position for any object placed on the map.
/// </summary>
public interface IPositionable {
    Mineria.Data.Fix64Point Position { get; }
}
