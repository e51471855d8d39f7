/// <summary>
/// Builds a PlayerListItem for each row game object a virtualized list asks for, giving every row
/// the action passed to the constructor.
/// </summary>
internal sealed class ListItemFactory8 : Mineria.GUI.IVirtualizedItemFactory
{
    public ListItemFactory8(PlayerListItem.ListItemAction action)
    {
        _action = action;
    }

    public Mineria.GUI.IVirtualizedListItem Create(UnityEngine.GameObject a)
    {
        return new PlayerListItem(a, _action);
    }

    private PlayerListItem.ListItemAction _action;
}
