/*
 * Makes LordListItem wrappers for game objects of a virtualized list. Every created item is given
 * the single callback supplied when the factory was built.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class ListItemFactory7 : IVirtualizedItemFactory
{
    LordListItem.ItemCallback action;
    public ListItemFactory7(LordListItem.ItemCallback callback)
    {
        action = callback;
    }
    #region IVirtualizedItemFactory Members

    /// <summary>
    /// Create a custom virtualized items
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    public IVirtualizedListItem Create(GameObject gameObject)
    {
        return new LordListItem(gameObject, action);
    }
    #endregion
}
