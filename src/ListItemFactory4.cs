/*
 * Builds a ResourceListItem for each root object a virtualized list asks for, giving each item the
 * callback passed to the constructor.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ListItemFactory4 : IVirtualizedItemFactory
{
    private ValueCallback<ResourceListItem> itemCallback;

    public ListItemFactory4(ValueCallback<ResourceListItem> callback)
    {
        this.itemCallback = callback;
    }

    public IVirtualizedListItem Create(GameObject root)
    {
        return new ResourceListItem(root, this.itemCallback);
    }
}
