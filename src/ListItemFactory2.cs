/*
 * Creates ArmyListItem rows for a virtualized list, each given the handler passed to the
 * constructor.
 */
using UnityEngine;
using Mineria.GUI;


public sealed class ListItemFactory2 : IVirtualizedItemFactory
{
	private ArmyListItem.ArmyHandler handler;
	
	public ListItemFactory2 (ArmyListItem.ArmyHandler handler)
	{
		this.handler = handler;
	}
	
	public IVirtualizedListItem Create (GameObject parentObject)
	{
		return new ArmyListItem(parentObject, handler);
	}
}
