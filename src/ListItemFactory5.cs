/*
 * Builds GuildMemberListItem wrappers for a virtualized list, giving every item the same selection
 * callback.
 */
using Mineria.GUI;

using UnityEngine;

public sealed class ListItemFactory5 : IVirtualizedItemFactory
{
    #region Members
    ValueCallback<GuildMemberListItem> callback;
    #endregion

    public ListItemFactory5(ValueCallback<GuildMemberListItem> selectionCallback)
    {
        callback = selectionCallback;
    }

    public IVirtualizedListItem Create(GameObject itemObject)
    {
        return new GuildMemberListItem(itemObject, callback);
    }
}
