/// <summary>
/// Returns the ServerConfigRecord for a given integer id.
/// </summary>
public interface IItemLookup {
    ServerConfigRecord GetItem(int id);
}
