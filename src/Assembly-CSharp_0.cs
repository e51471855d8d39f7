/*
 * Holds a tile popup whose two buttons each open a follow-up dialog for the tapped map cell, a bag
 * model that stores item stacks in fixed slots, request and battle-field subclasses that only pass
 * constants or arguments to their bases, and a set of feature flags. DialogFactory2.Show builds
 * the popup through CreateDialog with the cell and dismiss layer, and _InitializeDialog hands a
 * TileContext holding that cell to both button listeners. ItemInstance's instance methods edit one
 * bag's slot array, while its static helpers walk an array of bags in bag-then-slot order to
 * count, consume, add or find items.
 */
using System;


using System.Collections.Generic;

using System.Diagnostics;


using System.Linq;






using UnityEngine;




using Object = UnityEngine.Object;

using Debug = UnityEngine.Debug;

using Mineria.GUI;

using SH.GUI.Dialog;

using SH.Model;





public sealed partial class DialogFactory2 : Mineria.GUI.UIDialog
{

	public DialogFactory2()
	{
	}
	
	protected void _InitializeDialog(SH.Model.MapCell cell, int lightDismissLayer)
	{
		// The cell lives only in this TileContext, so each button delegate carries it; the dialog
		// itself keeps no field for the tile.
		DialogFactory2.TileContext context;
		context = new DialogFactory2.TileContext();
		context.Tile = cell;
		_animation = Mineria.GUI.UIDialog.AnimationType.None;
		_backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		_lightDismissLayer = lightDismissLayer;
		this.GetEventListner(StringTable.igx(-474666712)).onClick = new UIEventListener.VoidDelegate(context.OnTravelButtonClick);
		UILabel coordLabel;
		coordLabel = MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
		{
			StringTable.igx(-474666712),
			StringTable.igx(-474624785)
		});
		// && binds tighter than ||. Travel time is shown when the tile is on the main city's
		// continent (compared by Id), or when its continent is open for war and cross-kingdom
		// operations are enabled.
		if (context.Tile.Continent.Id == Player.Current.MainCity.Continent.Id || context.Tile.Continent.IsCurrentlyOpenForWar && GameSettings2.Current.CrossKingdomArmyOperationEnabled)
		{
			// Shows the round trip between the tile's centre point and the main city's map point
			// as a formatted duration.
			coordLabel.text = TextHelper.FormatDuration(Player.Current.GetRoundTripTime(context.Tile.CenterMapPoint, Player.Current.MainCity.MapPoint));
		}
		else
		{
			// In the other case the label gets a localized text in red and the travel button is
			// greyed, but its click handler set above stays attached.
			coordLabel.text = Localization.Get(StringTable.igx(-474628221));
			coordLabel.color = Color.red;
			MineriaExtensions.Grayscale(MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474666712)), true);
		}
		this.GetEventListner(StringTable.igx(-474657788)).onClick = new UIEventListener.VoidDelegate(context.OnItemButtonClick);
		int remainingCount;
		// Count of items of type 45 the player holds; at zero the count label turns red, while the
		// item button keeps its handler.
		remainingCount = Player.Current.CountItems(45);
		UILabel countLabel;
		countLabel = MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
		{
			StringTable.igx(-474657788),
			StringTable.igx(-474631756)
		});
		countLabel.text = string.Format(StringTable.igx(-474628156), remainingCount);
		if (remainingCount == 0)
		{
			countLabel.color = Color.red;
		}
		Vector3 position;
		// Centres the dialog horizontally and lifts it 480 units above the bottom edge, keeping z:
		// with a manual screen height of 1280, y = -640 + 480 = -160.
		position = new Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 480f, this.DialogObject.transform.localPosition.z);
		this.DialogObject.transform.localPosition = position;
	}

	public static DialogFactory2 Show(SH.Model.MapCell cell, int lightDismissLayer)
	{
		// The argument array follows _InitializeDialog's parameters in order: the cell, then the
		// light-dismiss layer.
		return Mineria.GUI.UIDialog.CreateDialog<DialogFactory2>(GameViewHelper.GetRootObject(), StringTable.igx(-474666696), new object[]
		{
			cell,
			lightDismissLayer
		});
	}
	
	private sealed partial class TileContext
	{
		internal SH.Model.MapCell Tile;
		
		public TileContext()
		{
		}

		/// <summary>
		/// The travel button: spying by a march, in a popup anchored on the button.
		/// </summary>
		internal void OnTravelButtonClick(GameObject button)
		{
			MapCellDialog3.Open(GetButtonRect(button), Tile);
		}

		/// <summary>
		/// The item button: spying with the item (or its gem price).
		/// </summary>
		internal void OnItemButtonClick(GameObject button)
		{
			CellOccupyDialog.Open(GetButtonRect(button), Tile);
		}

		/// <summary>
		/// A 160x160 rect in UI units centred on the button.
		/// </summary>
		private static Rect GetButtonRect(GameObject button)
		{
			// The button's world position goes to screen pixels through the current UI camera and
			// is divided by the manual scale to get UI units; a point at (400, 300) gives a rect
			// starting at (320, 220).
			Vector3 screenPoint = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(button.transform.position) / AppEnvironment.GetManualScale();
			return new Rect(screenPoint.x - 80f, screenPoint.y - 80f, 160f, 160f);
		}
	}
}

/// <summary>
/// A bag: TypeId is the item type it was made from (CreateBagFor sets it, ToItem reads it back),
/// and Items is its fixed slot array, where null marks an empty slot.
/// </summary>
public sealed class ItemInstance : Mineria.Data.ObservableEntity
{
	[StringKey("A")]
	public int TypeId;
	
	[Singleton]
	private SH.Model.Item[] _items;
	
	public ItemInstance()
	{
	}
	
	[StringKey("B")]
	public SH.Model.Item[] Items
	{
		get
		{
			return this._items;
		}
		set
		{
			this._SetProperty<SH.Model.Item[]>(StringTable.igx(-474656306), ref this._items, value);
		}
	}
	
	[Singleton]
	public ItemData Info
	{
		get
		{
			// Looked up in the catalog on every read; nothing is cached.
			return ItemCatalog.Current.FindItem(this.TypeId);
		}
	}
	
	[Singleton]
	public bool IsEmpty
	{
		get
		{
			// True when Items is null, has no slots, or holds only null slots.
			bool flag;
			flag = true;
			if (this.Items != null)
			{
				for (int i = 0; i < this.Items.Length; i++)
				{
					if (this.Items[i] != null)
					{
						flag = false;
						break;
					}
				}
			}
			return flag;
		}
	}
	
	/// <summary>
	/// Returns true only when all of addItem ended up in the slot; a bad index or a slot holding
	/// another type shows an error dialog and returns false.
	/// </summary>
	public bool PutItem(int idx, SH.Model.Item addItem)
	{
		bool result;
		result = false;
		if (idx >= 0)
		{
			if (idx < this.Items.Length)
			{
				if (this.Items[idx] == null)
				{
					this.Items[idx] = addItem;
					// Each change writes the slot in place, then stores a fresh copy of the array
					// through the Items setter, so the property gets a different array instance
					// than it held.
					this.Items = ResourceHelper.CloneArray<SH.Model.Item>(this.Items);
					result = true;
				}
				else if (this.Items[idx].Type == addItem.Type)
				{
					int moved;
					// Info.Rarity acts as the slot's cap here: cap 10, slot holds 7, adding 5
					// moves 3, the slot reaches 10, addItem keeps 2 and the method returns false.
					moved = UnityEngine.Mathf.Min(this.Items[idx].Info.Rarity - this.Items[idx].Amount, addItem.Amount);
					addItem.Amount -= moved;
					this.Items[idx].Amount += moved;
					this.Items = ResourceHelper.CloneArray<SH.Model.Item>(this.Items);
					result = (addItem.Amount == 0);
				}
				else
				{
					// A different item type in the slot is refused, and addItem is left as it was.
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_SLOT_IS_OCCUPIED);
				}
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_INVALID_SLOT);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_INVALID_SLOT);
		}
		return result;
	}
	
	public void SetItem(int idx, SH.Model.Item newitem)
	{
		// Out-of-range indices are ignored without an error, unlike PutItem and TakeAmount;
		// passing null empties the slot.
		if (idx >= 0)
		{
			if (idx < this.Items.Length)
			{
				this.Items[idx] = newitem;
				this.Items = ResourceHelper.CloneArray<SH.Model.Item>(this.Items);
			}
		}
	}
	
	public void ClearSlot(int idx)
	{
		if (idx >= 0)
		{
			if (idx < this.Items.Length)
			{
				this.Items[idx] = null;
				this.Items = ResourceHelper.CloneArray<SH.Model.Item>(this.Items);
			}
		}
	}
	
	/// <summary>
	/// Succeeds only if the slot holds at least amount; taking exactly all of it empties the slot
	/// through ClearSlot.
	/// </summary>
	public bool TakeAmount(int idx, int amount)
	{
		bool result;
		result = false;
		if (0 <= idx && idx < this.Items.Length && this.Items[idx] != null)
		{
			if (this.Items[idx].Amount >= amount)
			{
				// A partial take changes the item in place without replacing the array; only
				// emptying the slot goes through ClearSlot.
				this.Items[idx].Amount -= amount;
				if (this.Items[idx].Amount == 0)
				{
					this.ClearSlot(idx);
				}
				result = true;
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_INVALID_SLOT);
		}
		return result;
	}
	
	
	/// <summary>
	/// Sums Amount over every slot whose item's Info.ItemType equals itemNumber; a null bag array
	/// or null bags count as nothing, so the result is 0 when none match.
	/// </summary>
	public static int CountItems(ItemInstance[] bags, int itemNumber)
	{
		int total;
		total = 0;
		if (bags != null)
		{
			for (int bagIndex = 0; bagIndex < bags.Length; bagIndex++)
			{
				if (bags[bagIndex] != null)
				{
					for (int slot = 0; slot < bags[bagIndex].Items.Length; slot++)
					{
						if (bags[bagIndex].Items[slot] != null)
						{
							if (bags[bagIndex].Items[slot].Info.ItemType == itemNumber)
							{
								total += bags[bagIndex].Items[slot].Amount;
							}
						}
					}
				}
			}
		}
		return total;
	}

	/// <summary>
	/// Takes greedily in bag, then slot order and returns true only when all of useAmount was
	/// taken. Needing 7 from slots of 4 and 5: the first gives 4 and is cleared, the second gives 3
	/// and keeps 2, done. When too little exists, what was found is still removed and the result is
	/// false.
	/// </summary>
	public static bool ConsumeItems(ItemInstance[] bags, int itemNumber, int useAmount)
	{
		bool done;
		done = false;
		if (bags != null)
		{
			for (int bagIndex = 0; !done && bagIndex < bags.Length; bagIndex++)
			{
				if (bags[bagIndex] != null)
				{
					for (int slot = 0; !done && slot < bags[bagIndex].Items.Length; slot++)
					{
						if (bags[bagIndex].Items[slot] != null)
						{
							if (bags[bagIndex].Items[slot].Info.ItemType == itemNumber)
							{
								if (bags[bagIndex].Items[slot].Amount >= useAmount)
								{
									bags[bagIndex].Items[slot].Amount -= useAmount;
									useAmount = 0;
								}
								else
								{
									useAmount -= bags[bagIndex].Items[slot].Amount;
									bags[bagIndex].Items[slot].Amount = 0;
								}
								if (bags[bagIndex].Items[slot].Amount == 0)
								{
									bags[bagIndex].ClearSlot(slot);
								}
								done = (useAmount == 0);
							}
						}
					}
				}
			}
		}
		return done;
	}
	
	/// <summary>
	/// Two passes: first tops up existing stacks of the same type below their Info.Rarity cap, then
	/// puts whatever is left into the first empty slot. Returns true once the item is fully placed.
	/// </summary>
	public static bool AddItemToBags(ItemInstance[] bags, SH.Model.Item additem)
	{
		int bagIndex;
		int slot;
		bool done;
		done = false;
		if (bags != null)
		{
			for (bagIndex = 0; !done && bagIndex < bags.Length; bagIndex++)
			{
				if (bags[bagIndex] != null)
				{
					for (slot = 0; !done && slot < bags[bagIndex].Items.Length; slot++)
					{
						if (bags[bagIndex].Items[slot] != null)
						{
							if (bags[bagIndex].Items[slot].Info.ItemType == additem.Type)
							{
								if (bags[bagIndex].Items[slot].Info.Rarity > bags[bagIndex].Items[slot].Amount)
								{
									int moved;
									moved = UnityEngine.Mathf.Min(bags[bagIndex].Items[slot].Info.Rarity - bags[bagIndex].Items[slot].Amount, additem.Amount);
									bags[bagIndex].Items[slot].Amount += moved;
									additem.Amount -= moved;
									done = (additem.Amount == 0);
								}
							}
						}
					}
				}
			}
			// The whole remainder goes into a single empty slot, with no cap check, and the slot
			// holds the additem object itself rather than a copy.
			if (additem.Amount > 0)
			{
				for (int freeBag = 0; !done && freeBag < bags.Length; freeBag++)
				{
					if (bags[freeBag] != null)
					{
						for (int freeSlot = 0; !done && freeSlot < bags[freeBag].Items.Length; freeSlot++)
						{
							if (bags[freeBag].Items[freeSlot] == null)
							{
								bags[freeBag].Items[freeSlot] = additem;
								done = true;
							}
						}
					}
				}
			}
		}
		return done;
	}
	
	/// <summary>
	/// Returns every item whose info has an attribute of effectType, in bag-then-slot order; unlike
	/// the other helpers it also skips bags whose Items is null. An empty list, never null, when
	/// nothing matches.
	/// </summary>
	public static List<SH.Model.Item> FindItems(ItemInstance[] bags, int effectType)
	{
		List<SH.Model.Item> found;
		found = new List<SH.Model.Item>();
		if (bags != null)
		{
			for (int bagIndex = 0; bagIndex < bags.Length; bagIndex++)
			{
				if (bags[bagIndex] != null)
				{
					if (bags[bagIndex].Items != null)
					{
						for (int slot = 0; slot < bags[bagIndex].Items.Length; slot++)
						{
							if (bags[bagIndex].Items[slot] != null)
							{
								if (bags[bagIndex].Items[slot].Info.FindAttribute(effectType) != null)
								{
									found.Add(bags[bagIndex].Items[slot]);
								}
							}
						}
					}
				}
			}
		}
		return found;
	}
	
	public static ItemInstance CreateBagFor(SH.Model.Item item)
	{
		ItemInstance result;
		result = null;
		// Only an item whose info has attribute 7 gets a bag, with as many empty slots as that
		// attribute's value; any other item yields null.
		if (item.Info.FindAttribute(7) != null)
		{
			ItemInstance bag;
			bag = new ItemInstance();
			bag.TypeId = item.Type;
			bag.Items = new SH.Model.Item[item.Info.GetAttributeValue(7)];
			result = bag;
		}
		return result;
	}

	public SH.Model.Item ToItem()
	{
		// Turns the bag back into a single item of its type with amount 1; the slots' contents are
		// not carried over.
		return new SH.Model.Item
		{
			Type = this.TypeId,
			Amount = 1
		};
	}
}

public sealed class BattleEngine : BattleField<ThrottledDelay>
{
	public BattleEngine(int id, int level, int floor, IPlayerResources type, IItemLookup itemLookup, ITileProvider tileProvider, IGridMap sizeTextureRes, ITileProvider fogOpenedUV, IGridMap fogTextureRes, int cols, int rows, float posOffsetY, int[] unitOffset, int fogCurveRes) : base(id, level, floor, type, itemLookup, tileProvider, sizeTextureRes, fogOpenedUV, fogTextureRes, cols, rows, posOffsetY, unitOffset, fogCurveRes)
	{
	}
}

public sealed class SpeedUpRequest : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	/// <summary>
	/// Each request class only fixes a numeric code and a string for its base, together with its
	/// request and response types.
	/// </summary>
	public SpeedUpRequest() : base(926, StringTable.igx(-474687008))
	{
	}
}

public sealed class RegisterRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public RegisterRequest() : base(105, StringTable.igx(-474693263))
	{
	}
}

public sealed class ReplaceQuestRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
	public ReplaceQuestRequest() : base(147, StringTable.igx(-474691305))
	{
	}
}

public sealed class FeatureFlags2
{
	/// <summary>
	/// The first five flags start false and the last five start true.
	/// </summary>
	public bool canUpgrade;
	
	public bool canTrade;
	
	public bool canRecall;
	
	public bool canScout;
	
	public bool isLocked;
	
	public bool canAttack = true;
	
	public bool canDefend = true;
	
	public bool canGather = true;
	
	public bool canBuild = true;
	
	public bool canSpeedUp = true;

	public FeatureFlags2()
	{
	}

	public void ApplyLock()
	{
		if (!this.isLocked)
		{
			this.canBuild = false;
		}
	}
}
