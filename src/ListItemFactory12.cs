/*
 * Factory for a virtualized list that wraps each UI object passed to Create in a new MailListItem.
 * Every item gets the same two flags and callback captured at construction.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ListItemFactory12 : IVirtualizedItemFactory
{
    private bool _primaryFlag;
    private bool _secondaryFlag;
    private ValueCallback<MailListItem> _itemCallback;

    public ListItemFactory12(bool primaryFlag, bool secondaryFlag, ValueCallback<MailListItem> itemCallback)
    {
        _primaryFlag = primaryFlag;
        _secondaryFlag = secondaryFlag;
        _itemCallback = itemCallback;
    }

    public IVirtualizedListItem Create(GameObject uiObject)
    {
        return new MailListItem(uiObject, _primaryFlag, _secondaryFlag, _itemCallback);
    }
}
