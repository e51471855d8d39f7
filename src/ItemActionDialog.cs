/*
 * Shows a light-dismiss popup of action buttons for one item, with an item info panel opened
 * beside it after layout. Create builds the dialog with arguments that match _InitializeDialog's
 * parameters; that method makes one button per action and lays them out, and a deferred call opens
 * the info panel. A button click passes the item, the chosen action and the clicked object to
 * every registered handler, then closes the popup. Tearing the popup down also closes the info
 * panel.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

public sealed partial class ItemActionDialog : AnchoredPopupDialog
{
	public delegate void ItemActionHandler( SH.Model.Item item, ItemAction option, object passin );

	private ItemInfoDialog m_InfoDialog;
	private SH.Model.Item m_Item;
	private DisposableEvent m_Listeners = new DisposableEvent();

	public static ItemActionDialog Create( Rect location, SH.Model.Item Item, ItemAction[] options )
	{
		return( CreateDialog<ItemActionDialog>( GameViewHelper.GetRootObject(), "UIInfoBubble", location, Item, options ) );
	}

	/// <summary>
	/// Maps Destroy, Equip and Use to their button resources; any other action gets no button and
	/// the method returns null.
	/// </summary>
	private GameObject OptionButton( GameObject ui, SH.Model.Item item, ItemAction option )
	{
		string name = null;
		switch( option )
		{
			case ItemAction.Destroy:
				name = "UIInfoDestroyButton";
				break;
			case ItemAction.Equip:
				name = "UIInfoEquipButton";
				break;
			case ItemAction.Use:
				name = "UIInfoActionButton";
				break;
			default:
				break;
		}

		GameObject xyz = null;
		if( !string.IsNullOrEmpty( name ) )
		{
			xyz = ResourceHelper.AddResourceChild( name, ui );
			var eventListener = xyz.GetEventListener();
			eventListener.onClick = ( go ) => {
				OnFinish( item, option, go );
			};
			
			// An unusable item's Use button is only grayed out; it keeps its click handler.
			if( option == ItemAction.Use && !item.Info.IsUsable )
			{
				xyz.Grayscale(true );
			}
		}
		return xyz;
	}

	public void AddListener( ItemActionHandler action )
	{
		m_Listeners.Register( action );
	}

	public void RemoveListener( ItemActionHandler action )
	{
		m_Listeners.Unregister( action );
	}

	protected void _InitializeDialog( Rect toptown, SH.Model.Item item, ItemAction[] choices )
	{
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_animation = AnimationType.Expand;
		m_Item = item;

		UIWidget[] tempButtons = new UIWidget[choices.Length];

		for( int i = 0; i < choices.Length; i++ )
			tempButtons[i] = OptionButton( DialogObject, item, choices[i] ).GetComponent<UIWidget>();

		string txt;
		if( item.Info.IsBuff )
			txt = Localization.Get( "Buff_InfoBubbleHeader" );
		else
			txt = Localization.Get( "InfoBubbleHeader" );

		SetMessage( txt );

		Rect bounds = LayoutPopup( toptown, tempButtons, 16f, 12f, 20f, 6f, ArrowSide.Auto );

		// Runs AdjustLocation later through the update manager rather than now; the IsDisposed
		// check there covers a popup closed in between.
		Mineria.Utils.UpdateManager.BeginInvoke( () => AdjustLocation( bounds ) );
	}

	/// <summary>
	/// Reports the chosen action to the listeners and closes the popup.
	/// </summary>
	private void OnFinish( SH.Model.Item item, ItemAction option, GameObject go )
	{
		m_Listeners.Invoke( item, option, go );
		CloseDialog();
	}

	/// <summary>
	/// Shows the item's info beside the laid-out popup.
	/// </summary>
	private void AdjustLocation( Rect bounds )
	{
		if( !IsDisposed )
		{
			m_InfoDialog = ItemInfoDialog.ShowItemInfo( bounds, m_Item, _lightDismissLayer );
		}
	}

	protected override void _DestroyDialog()
	{
		m_Listeners.Dispose();
		// The info panel opened by AdjustLocation is closed together with this popup, and its
		// reference is cleared.
		if( m_InfoDialog != null )
		{
			m_InfoDialog.CloseDialog();
			m_InfoDialog = null;
		}
		base._DestroyDialog();
	}
}
