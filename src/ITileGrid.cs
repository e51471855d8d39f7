/// <summary>
/// Queries a material state for a rectangle, or a byte for a cell and state.
/// </summary>
public interface ITileGrid {
    MaterialState Query(Mineria.Data.Rectangle area);
    byte Query(int x, int y, MaterialState state);
}
