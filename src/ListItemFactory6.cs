/*
 * Creates a GuildGiftListItem for each item object, handing every item the same action callback
 * given to the constructor.
 */
using System;

using UnityEngine;

using Mineria.GUI;

/// <summary>
/// Creates list items for guild gifts.
/// </summary>
public sealed class ListItemFactory6 : IVirtualizedItemFactory2
{
    private Action<GuildGiftListItem> _onItemAction;

    public ListItemFactory6(Action<GuildGiftListItem> onItemAction)
    {
        _onItemAction = onItemAction;
    }

    public IVirtualizedListItem2 Create(GameObject itemObject)
    {
        return new GuildGiftListItem(itemObject, _onItemAction);
    }
}
