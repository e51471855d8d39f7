/*
 * Creates ListItemView rows for a virtualized list, handing each one the callback given to the
 * constructor.
 */
using UnityEngine;

using Mineria.GUI;

using SH.GUI;

public sealed class ListItemFactory13 : IVirtualizedItemFactory
{
	private ValueCallback<ListItemView> _callback;

	public ListItemFactory13(ValueCallback<ListItemView> callback)
	{
		_callback	= callback;
	}

	public IVirtualizedListItem Create(GameObject uiObject)
	{
		return new ListItemView(uiObject, _callback);
	}
}
