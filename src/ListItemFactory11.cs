/*
 * Creates a TimedOfferListItem for each game object the virtualized list supplies, giving every
 * item the callback received at construction.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ListItemFactory11 : IVirtualizedItemFactory2 {
	private ValueCallback<TimedOfferListItem> itemCallback;

	public  ListItemFactory11(
		ValueCallback<TimedOfferListItem> callback
	) {
		this.itemCallback = callback;
	}

	public  IVirtualizedListItem2 Create(
		GameObject aObj
	) {
		return new TimedOfferListItem( aObj, this.itemCallback );
	}

}
