/*
 * Creates the virtualized list's rows, wrapping each row object in a GuildListItem2 that shares
 * one click handler.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ListItemFactory10 : IVirtualizedItemFactory
{
	private GuildListItem2.ItemClickHandler clickHandler;

	public ListItemFactory10(GuildListItem2.ItemClickHandler clickHandler)
	{
		this.clickHandler = clickHandler;
	}

	public IVirtualizedListItem Create(GameObject itemObject)
	{
		return new GuildListItem2(itemObject, clickHandler);
	}
}
