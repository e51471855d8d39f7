/*
 * Makes a TwoLabelListItem for each object the virtualized list passes in.
 */
using UnityEngine;

public sealed class ListItemFactory : Mineria.GUI.IVirtualizedItemFactory2
{
	public Mineria.GUI.IVirtualizedListItem2 Create( GameObject obj )
	{
		return new TwoLabelListItem( obj );
	}
}
