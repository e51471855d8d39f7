/*
 * Supplies a virtualized list with a MapCellListItem for each given object, all sharing the click
 * callback passed to the constructor.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class LordItemFactory : IVirtualizedItemFactory
{
    ValueCallback<MapCellListItem> _ClickAction;

    public LordItemFactory(ValueCallback<MapCellListItem> action)
    {
        _ClickAction = action;
    }

    public IVirtualizedListItem Create(GameObject itemObject)
    {
        return new MapCellListItem(itemObject, _ClickAction);
    }
}
