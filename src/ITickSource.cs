/// <summary>
/// Supplies a current tick count as a long through Ticks.
/// </summary>
public interface ITickSource {
    long Ticks();
}
