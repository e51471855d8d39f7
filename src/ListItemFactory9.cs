/*
 * List item factory that wraps each created item object in a GuildListItem named
 * "FreeGiftsDialogItem".
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ListItemFactory9 : IVirtualizedItemFactory {
  public ListItemFactory9() {
  }
  public IVirtualizedListItem Create(GameObject a) {
    return new GuildListItem("FreeGiftsDialogItem", a);
  }
}
