/*
 * List item factory that builds LordListItem2 rows, passing each the selection callback given at
 * construction.
 */
using Mineria.GUI;
using UnityEngine;
using System;

public sealed class ItemViewFactory2 : IVirtualizedItemFactory2
{
    private Action<LordListItem2> _onSelected;
    public ItemViewFactory2(Action<LordListItem2> onSelected)
    {
        _onSelected = onSelected;
    }
    public IVirtualizedListItem2 Create(GameObject parent)
    {
        return new LordListItem2(parent, _onSelected);
    }
}
