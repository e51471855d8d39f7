using System;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Factory for the row list items.
/// </summary>
public sealed class RowItemFactory : IVirtualizedItemFactory2
{
    /// <summary>
    /// The callback.
    /// </summary>
    private Action<ListEntryItem> callback;

    /// <summary>
    /// Initializes a new instance of RowItemFactory.
    /// </summary>
    /// <param name="callback">The callback.</param>
    public RowItemFactory(Action<ListEntryItem> callback)
    {
        // The callback is passed to every item this factory creates, and it may be null.
        this.callback = callback;
    }

    /// <summary>
    /// Creates the ListEntryItem.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The element.</returns>
    public IVirtualizedListItem2 Create(GameObject item)
    {
        return new ListEntryItem(item, callback);
    }
} // End of class: RowItemFactory
