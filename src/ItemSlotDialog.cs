/*
 * Shows an item's inner slots as a popup dialog of inventory slots. _InitializeDialog creates one
 * slot per count taken from the item info, lays them out as two slots on the first row and three
 * on each row after, centres them vertically and sizes the background to the row count. Drag ends
 * are forwarded to handlers registered with AddDragHandler, a click on a filled slot opens an item
 * action dialog, and changes to the item table's Items refill the slots. _DestroyDialog
 * unsubscribes and destroys every slot.
 */
using System;

using SH.Model;
using SH.GUI;

using Mineria;
using Mineria.Data;
using Mineria.GUI;

public sealed partial class ItemSlotDialog : UIDialog
{
	private Player m_Player;
	private ItemInstance m_ItemTable;
	private int m_Mode;
	private InventorySlot[] m_ItemPanels;

	/// <summary>
	/// Multicast delegate built by AddDragHandler and RemoveDragHandler; null when no handler is
	/// registered.
	/// </summary>
	private SH.GUI.Control.DraggableItem.DropHandler m_DraggableItemDragEndHandler;

	/// <summary>
	/// 初期化処理。
	/// </summary>
	public ItemSlotDialog()
	{
	}

	/// <summary>
	/// スロット領域の大きさを取得する。
	/// </summary>
	/// <returns></returns>
	public UnityEngine.Vector2 GetSlotSize()
	{
		// Reads the Bg_base sprite, whose height _InitializeDialog sets from the row count, so the
		// size reflects the laid-out slots.
		UISprite background = MineriaExtensions.GetChild<UISprite>( this.DialogObject, new object[]
		{
			"Bg_base"
		} );
		return new UnityEngine.Vector2( background.width, background.height );
	}

	/// <summary>
	/// ドラッグを終了したときに実行するイベントハンドラを登録する。
	/// </summary>
	/// <param name="handler"></param>
	public void AddDragHandler( SH.GUI.Control.DraggableItem.DropHandler handler )
	{
		this.m_DraggableItemDragEndHandler += handler;
	}

	/// <summary>
	/// ドラッグを終了したときに実行するイベントハンドラを破棄する。
	/// </summary>
	/// <param name="handler"></param>
	public void RemoveDragHandler( SH.GUI.Control.DraggableItem.DropHandler handler )
	{
		this.m_DraggableItemDragEndHandler -= handler;
	}

	/// <summary>
	/// 初期化を行う。
	/// </summary>
	/// <param name="player"></param>
	/// <param name="itemTable"></param>
	/// <param name="mode"></param>
	/// <param name="lightDismissLayer"></param>
	protected void _InitializeDialog( Player player, ItemInstance itemTable, int mode, int lightDismissLayer )
	{
		this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		this._lightDismissLayer = lightDismissLayer;
		this._animation = UIDialog.AnimationType.Expand;

		this.m_Player = player;
		this.m_ItemTable = itemTable;
		this.m_Mode = mode;

		int line = 0;
		int column = 0;

		// The slot count is read from the item info's attribute 7; a count of 0 creates no slots
		// and leaves the background at its base height.
		int count = itemTable.Info.GetAttributeValue( 7 );

		// アイテムパネルを並べる。
		this.m_ItemPanels = new InventorySlot[count];
		for ( int i = 0; i < count; i++ )
		{
			this.m_ItemPanels[i] = new InventorySlot( this.DialogObject, mode, i );

			// Slots start at x = -168 with 166 units per column and y = 86 with 170 units per row
			// downward.
			this.m_ItemPanels[i].UIObject.transform.localPosition = new UnityEngine.Vector3( ( -168 + ( 166 * column ) ), ( 86 - ( 170 * line ) ), 0.0f );

			if ( ( ( line == 0 ) && ( column == 1 ) ) || ( column == 2 ) )
			{
				column = 0;
				line++;
			}
			else
			{
				column++;
			}
		}

		// A wrap right after the last slot leaves line one past the last filled row, so it is
		// stepped back; after this, line is the index of the last row (5 slots give 1, 3 slots
		// give 1).
		if ( column == 0 )
		{
			line = Math.Max( 0, ( line - 1 ) );
		}

		for ( int i = 0; i < count; i++ )
		{
			UnityEngine.Vector3 pos = this.m_ItemPanels[i].UIObject.transform.localPosition;

			this.m_ItemPanels[i].UIObject.transform.localPosition = new UnityEngine.Vector3(
				pos.x,
				( pos.y + ( 170 * ( line - 1 ) / 2 ) ),
				pos.z
			);

			this.m_ItemPanels[i].AddDragDropHandler( new SH.GUI.Control.DraggableItem.DropHandler( this.HandleDraggableItemDragEnd ) );
			this.m_ItemPanels[i].AddClickListener( new EventHandler( this.HandleMouseDown ) );
		}

		// The slots exist before the list is filled and the table is subscribed after, so the
		// first fill uses the table's current Items.
		this.UpdateList();

		itemTable.PropertyChanged += this.HandleItemTablePropertyChanged;

		this.DialogObject.GetChild<UIPrefabLoader>( "Icon" ).Prefab = itemTable.Info.IconName;
		// The base height 244 fits one row and each further row adds 170, e.g. 414 for 3 to 5
		// slots.
		this.DialogObject.GetChild<UISprite>( "Bg_base" ).height = ( ( 244 + ( 170 * line ) ) );
	}

	/// <summary>
	/// ドラッグが終了したときの処理。
	/// </summary>
	/// <param name="target"></param>
	/// <param name="dropped"></param>
	/// <returns></returns>
	private bool HandleDraggableItemDragEnd( SH.GUI.Control.DraggableItem target, SH.GUI.Control.DraggableItem dropped )
	{
		// With several registered handlers all run, and only the last one's return value counts;
		// with none the drop is reported as not handled.
		return this.m_DraggableItemDragEndHandler != null && this.m_DraggableItemDragEndHandler( target, dropped );
	}

	/// <summary>
	/// マウス押下時の処理。
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void HandleMouseDown( object sender, EventArgs e )
	{
		InventorySlot item = sender as InventorySlot;
		if ( item != null && item.UIObject != null && item.SlotItem() != null && UICamera.current != null )
		{
			// The slot's world position is turned into screen space and divided by the manual
			// scale so it matches the coordinates ItemActionDialog.Create takes.
			UnityEngine.Vector3 uIPosition = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint( item.UIObject.transform.position ) / AppEnvironment.GetManualScale();

			// The 176 by 172 rect is centred on the slot, since 88 and 86 are half its width and
			// height.
			ItemActionDialog itemActionDialog = ItemActionDialog.Create( new UnityEngine.Rect( uIPosition.x - 88, uIPosition.y - 86, 176, 172 ), item.SlotItem(), item.SlotItem().GetActionForBag() );

			itemActionDialog.AddListener( this.CreateItemActionHandler( itemActionDialog, item ) );
		}
	}

	/// <summary>
	/// The slot's item is used or equipped through its use rules.
	/// </summary>
	private ItemActionDialog.ItemActionHandler CreateItemActionHandler( ItemActionDialog dialog, InventorySlot slot )
	{
		return delegate( Item item, ItemAction option, object passin )
		{
			// Only Use and Equip act on the item; other options chosen in the action dialog do
			// nothing here.
			if ( option == ItemAction.Use || option == ItemAction.Equip )
			{
				Item.UseItem( this.m_Player, item.Type );
			}
		};
	}

	/// <summary>
	/// リストを更新する。
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void HandleItemTablePropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
	{
		PropertyNameCollection names = new PropertyNameCollection( e );

		if ( names.Contains( "Items" ) )
		{
			this.UpdateList();
		}
	}

	/// <summary>
	/// リストを更新する。
	/// </summary>
	private void UpdateList()
	{
		for ( int i = 0; i < m_ItemPanels.Length; i++ )
		{
			//アイテムの枠データを設定
			if ( ( m_ItemTable.Items != null ) && ( i < m_ItemTable.Items.Length ) )
			{
				m_ItemPanels[i].SlotItem( m_ItemTable.Items[i] );
			}
			else
			{
				m_ItemPanels[i].SlotItem( null );
			}
		}
	}

	/// <summary>
	/// 破棄する。
	/// </summary>
	protected override void _DestroyDialog()
	{
		if ( this.m_ItemTable != null )
		{
			this.m_ItemTable.PropertyChanged -= this.HandleItemTablePropertyChanged;
		}

		this.m_ItemTable = null;
		this.m_Player = null;

		for ( int i = 0; i < this.m_ItemPanels.Length; i++ )
		{
			if ( this.m_ItemPanels[i] != null )
			{
				// C# delegates compare equal by target and method, so these new delegate instances
				// remove the handlers added in _InitializeDialog.
				this.m_ItemPanels[i].RemoveDragDropHandler( new SH.GUI.Control.DraggableItem.DropHandler( this.HandleDraggableItemDragEnd ) );
				this.m_ItemPanels[i].RemoveClickListener( new EventHandler( this.HandleMouseDown ) );
				ResourceHelper.DestroyAndClear( ref this.m_ItemPanels[i] );
			}
		}

		base._DestroyDialog();
	}

	/// <summary>
	/// アイテムスロットのダイアログを生成する。
	/// </summary>
	/// <param name="player"></param>
	/// <param name="itemTable"></param>
	/// <param name="mode"></param>
	/// <param name="lightDismissLayer"></param>
	/// <returns></returns>
	public static ItemSlotDialog Create( Player player, ItemInstance itemTable, int mode, int lightDismissLayer )
	{
		return UIDialog.CreateDialog<ItemSlotDialog>( GameViewHelper.GetRootObject(), "ItemList", new object[]
		{
			player,itemTable,mode,lightDismissLayer
		} );
	}
}
