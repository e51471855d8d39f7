using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Creates the list items of a guild list.
/// </summary>
public sealed class GuildListItemFactory : IVirtualizedItemFactory
{
    /// <summary>
    /// Every list item is created under the name "GuildListItem".
    /// </summary>
    public IVirtualizedListItem Create(GameObject pObject)
    {
        return new GuildListItem("GuildListItem", pObject);
    }
}
