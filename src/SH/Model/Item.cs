/*
 * Models one stack of items in the bag and carries out what happens when a player uses one.
 * Catalog data for the stack is looked up in ItemCatalog by Type, and its effect attributes decide
 * which bag actions are offered and which path UseItem takes: consume and send, buff use with
 * shield and replacement checks, or per-type dialogs and bookmark counters. The consuming paths
 * take one item off the player locally and send command 605 through SendUseCommand. MergItems
 * combines two item lists by type and returns them sorted by catalog quantity, then type.
 */
using System;

namespace SH.Model {
	/// <summary>
	/// Represents an item instance in the bag.
	/// </summary>
	public partial class Item : Mineria.Data.ObservableEntity {
		#region Constants

		/// <summary>
		/// Item type ids, compared against Type and ItemData.ItemType to pick special handling.
		/// </summary>
		public const int ITEM_TELESCOPE = 45;
		public const int ITEM_CRYSTAL_LAND = 46;
		public const int ITEM_MITHRIL_LAND = 47;
		public const int ITEM_ARMY_RECALL = 48;
		public const int ITEM_LORD_RENAME = 49;
		public const int ITEM_LORD_PORTRAIT = 50;
		public const int ITEM_MARCH_SPEED_70 = 53;
		public const int ITEM_RANDOM_TELEPORT = 69;
		public const int ITEM_PRECISE_TELEPORT = 70;
		public const int ITEM_GIFT_POINTS = 71;
		public const int ITEM_DESTROY_BUILDING = 87;
		public const int ITEM_RELOCATION = 93;
		public const int ITEM_GEM_POINTS = 116;
		public const int ITEM_REFERRAL_POINTS = 119;
		public const int ITEM_CRYSTAL_POINTS = 132;
		public const int ITEM_MITHRIL_POINTS = 133;
		public const int ITEM_GOLD_POINTS = 134;
		public const int ITEM_RESET_TALENTS = 209;
		#endregion

		#region Fields

		[StringKey("A")]
		public int Type;

		[Singleton]
		private int __amt;
		[StringKey("B")]
		public int Amount {
			get {return __amt;}
			set {_SetProperty("Amount", ref __amt, value); }}

		[StringKey("C")]
		public int Index;

		[StringKey("D")]
		public String Expire;
		#endregion

		#region Public Methods

		[Singleton]
		public bool IsExpirable {
			get { return !string.IsNullOrEmpty(Expire); }
		}

		/// <summary>
		/// Parses Expire with JsonHelper and compares it with the server clock. An item with no
		/// expiry, or with an Expire string that fails to parse, counts as not expired.
		/// </summary>
		[Singleton]
		public bool IsExpired {
			get {
				bool isExpired = false;
				if (IsExpirable) {
					try {
						DateTime exp = JsonHelper.GetInstance().ParseDateTime(Expire);
						isExpired = exp < ServerClock.GetServerNow();
					} catch {
						isExpired = false;
					}
				}
				return isExpired;
			}
		}

		/// <summary>
		/// Seconds left until Expire by server time, never negative. For example, an expiry 90
		/// seconds ahead gives 90, and one already past gives 0. It is also 0 when there is no
		/// expiry or the string can't be parsed.
		/// </summary>
		[Singleton]
		public float RemainingTime {
			get {
				float remain = 0;
				if (IsExpirable) {
					try {
						DateTime exp = JsonHelper.GetInstance().ParseDateTime(Expire);
						remain = (float)System.Math.Max(0.0, (exp - ServerClock.GetServerNow()).TotalSeconds);
					} catch {
						remain = 0;
					}
				}

				return remain;
			}
		}

		[Singleton]
		public ItemData Info {
			get { return ItemCatalog.Current.FindItem(Type); }
		}

		/// <summary>
		/// Reads the rarity of catalog attribute 1 and falls back to 0 when the item has no such
		/// attribute.
		/// </summary>
		[Singleton]
		public int Rarity {
			get {
				ItemEffect eff = Info.FindAttribute(1);
				return eff != null ? eff.Rarity : 0;
			}
		}

		[Singleton]
		public bool IsMapAction {
			get { return Type == ITEM_CRYSTAL_LAND || Type == ITEM_MITHRIL_LAND; }
		}

		/// <summary>
		/// Chooses bag buttons from the rarity of attribute 0. Rarity 4 or 5 offers Equip, and 0,
		/// 1, 2, 6 or 9 offers Use. Any other rarity, or no attribute 0 at all, gives an empty
		/// array.
		/// </summary>
		public ItemAction[] GetActionForBag()
		{
			System.Collections.Generic.List<ItemAction> actions = new System.Collections.Generic.List<ItemAction>();
			ItemEffect eff = Info.FindAttribute(0);
			if (eff != null) {
				switch (eff.Rarity) {
				case 5:
					actions.Add(ItemAction.Equip);
					break;
				case 0:
				case 1:
				case 2:
					actions.Add(ItemAction.Use);
					break;
				case 4:
					actions.Add(ItemAction.Equip);
					break;
				case 6:
					actions.Add(ItemAction.Use);
					break;
				case 9:
					actions.Add(ItemAction.Use);
					break;
				}
			}

			return actions.ToArray();
		}

		/// <summary>
		/// Folds a list into the dictionary keyed by type. When a type is already present with a
		/// positive amount, the new amount is added to that stored instance, so that object is
		/// changed in place. When the stored amount is zero or less, the newer item replaces it.
		/// Null lists and null entries are skipped.
		/// </summary>
		private static void __mergItem(System.Collections.Generic.Dictionary<int, Item> items, System.Collections.Generic.List<Item> itemList)
		{
			if (itemList != null) {
				for (int i = 0; i < itemList.Count; i++) {
					var item = itemList[i];
					if (item != null) {
						if (items.ContainsKey(item.Type)) {
							var srcItem = items[item.Type];
							if (srcItem.Amount > 0)
								srcItem.Amount += item.Amount;
							else
								items[item.Type] = item;
						} else {
							items.Add(item.Type, item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Merging lhs first means its instances are the ones kept and summed into. For example,
		/// lhs {45:2} and rhs {45:3} yields one type-45 item with amount 5.
		/// </summary>
		public static System.Collections.Generic.List<Item> MergItems(System.Collections.Generic.List<Item> lhs, System.Collections.Generic.List<Item> rhs)
		{
			var result = new System.Collections.Generic.Dictionary<int, Item>();
			__mergItem(result, lhs);
			__mergItem(result, rhs);
			var list = new System.Collections.Generic.List<Item>(result.Values);
			list.Sort(__mergItem);
			return list;
		}

		/// <summary>
		/// Each outcome other than success shows its own message. When attribute 26 is present, it
		/// decides the path on its own, before any rarity check: a nonzero value refuses the use,
		/// and zero goes straight to ConsumeAndUse. Without it, rarity 0 or 6 refuses, 1 or 9 goes
		/// to the buff path, 2 goes to the per-type handlers, and any other rarity does nothing.
		/// Only a true result triggers analytics and the success message.
		/// </summary>
		public static void UseItem(Player lord, int itemType)
		{
			ItemData itemInfo = ItemCatalog.Current.FindItem(itemType);
			if (itemInfo != null) {
				ItemEffect eff = itemInfo.FindAttribute(0);
				if (eff != null) {
					bool itemUsedOrEquipede = false;
					string itemName = itemInfo.Name;
					if (itemInfo.HasAttribute(26)) {
						// Disabled item
						if (itemInfo.GetAttributeValue(26) != 0)
							MessageDialog2.ShowMessage(Localization.Get("351106"));
						else
							itemUsedOrEquipede = ConsumeAndUse(lord, itemInfo);

					} else {
						switch (eff.Rarity) {
						case 0:
						case 6:
							MessageDialog2.ShowMessage(Localization.Get("351106"));
							break;
						case 1:
						case 9:
							itemUsedOrEquipede = TryUseBuffItem(lord, itemInfo);
							break;
						case 2:
							// 直接使用
							itemUsedOrEquipede = InDirectlyUsing(lord, itemInfo);
							break;
						}
					}

					if (itemUsedOrEquipede) {
						AnalyticsTracker2.GetInstance().TrackStatus(itemInfo.ItemType, itemName);
						MessageDialog2.ShowMessage(TextHelper.FormatLocalized("351107", new object[] { itemName }));
					}
				}
			}
		}

		/// <summary>
		/// Consumes one item and sends its use command.
		/// </summary>
		/// <returns><c>true</c>, if the item was used, <c>false</c> otherwise.</returns>
		/// <param name="lord">Lord.</param>
		/// <param name="itemInfo">Item info.</param>
		private static bool ConsumeAndUse(Player lord, ItemData itemInfo)
		{
			bool itemUsedOrEquipede = false;
			// The local consume has to succeed before the command is sent, so a stack that is too
			// small sends nothing.
			if (lord.ConsumeItem(itemInfo.ItemType, 1)) {
				SendUseCommand(itemInfo, ServerClock.GetServerNow());
				itemUsedOrEquipede = true;
			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
			}
			return itemUsedOrEquipede;
		}

		/// <summary>
		/// 直接使用的物品
		/// </summary>
		/// <returns><c>true</c>, if the item was used, <c>false</c> otherwise.</returns>
		/// <param name="lord">Lord.</param>
		/// <param name="itemInfo">Item info.</param>
		private static bool InDirectlyUsing(Player lord, ItemData itemInfo)
		{
			// The rename, portrait, teleport and relocation cases only open dialogs and return
			// false, so UseItem shows no success message for them.
			bool itemUsedOrEquipede = false;
			int itemType = itemInfo.ItemType;
			switch (itemType)
			{
			case ITEM_LORD_RENAME:
				DialogHost.Open(Player.Current);
				break;
			case ITEM_LORD_PORTRAIT:
				SummonPortraitDialog.ShowDialog(Player.Current);
				break;
			case ITEM_RANDOM_TELEPORT:
				var confirmBox = ConfirmDialog2.CreateConfirmDialog(Localization.Get("351108"), Localization.Get("351050"));
				// The delegate is created once and reused for every teleport confirmation.
				if (_teleportCallback == null)
					_teleportCallback = OnUseRandomTeleport;
				confirmBox.AddSelectionHandler(_teleportCallback);

				break;
			case ITEM_RELOCATION:
				// Relocation checks its conditions in this order, and the first one that fails
				// sets the error: the city is not under attack, the lord has no guild, there are
				// no active marches, at least one relocation item is owned, and the city hall
				// level is no higher than GameSettings2.Current.MaxSelectedUnits.
				if (!Player.Current.MainCity.IsUnderAttack) {
					if (Player.Current.GuildInfo == null) {
						if (Player.Current.Report.ActiveMarches.Count == 0) {
							if (Player.Current.CountItems(ITEM_RELOCATION) > 0) {
								if (Player.Current.MainCity.CityHall.Level <= GameSettings2.Current.MaxSelectedUnits) {
									KingdomSelectDialog.Open();

								} else {
									MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_CITY_LEVEL);
								}
							} else {
								MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
							}
						} else {
							MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_ARMIES_OUTSIDE);
						}
					} else {
						MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_IN_GUILD);
					}
				} else {
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_UNDER_ATTACK);
				}
				break;
			// 通用 Bookmark Event
			default:
				// Bookmark items raise a counter on lord.Gifts. Attribute 20 is the amount and
				// attribute 21 picks the counter: 0 for marks, 1 for starred reports, 2 for
				// starred mails. Here the command is sent before the item is consumed, and the
				// result of ConsumeItem is not checked.
				if (itemInfo.IsBookmark) {
					if (lord.CountItems(itemInfo.ItemType) > 0) {
						if (itemInfo.HasAttribute(20)) {
							SendUseCommand(itemInfo, ServerClock.GetServerNow());

							switch (itemInfo.GetAttributeValue(21))
							{
							// 礼物
							case 0:
								lord.Gifts.ExtraMarks += itemInfo.GetAttributeValue(20);
								break;
							// 星标信息
							case 1:
								lord.Gifts.ExtraStarredReports += itemInfo.GetAttributeValue(20);
								break;
							// 星标邮件
							case 2:
								lord.Gifts.ExtraStarredMails += itemInfo.GetAttributeValue(20);
								break;
							}

							lord.ConsumeItem(itemInfo.ItemType, 1);
							itemUsedOrEquipede = true;
						} else {
							MessageDialog2.ShowMessage(Localization.Get("351106"));
						}
					} else {
						MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
					}
				} else {
					MessageDialog2.ShowMessage(Localization.Get("351106"));
				}
				break;
			}
			return itemUsedOrEquipede;
		}

		/// <summary>
		/// Checks whether a buff item may be used now and uses it.
		/// </summary>
		/// <returns><c>true</c>, if the item was used, <c>false</c> otherwise.</returns>
		/// <param name="lord">Lord.</param>
		/// <param name="itemInfo">Item info.</param>
		private static bool TryUseBuffItem(Player lord, ItemData itemInfo)
		{
			// The context keeps player, item and timestamp so that a later confirmation reuses the
			// time taken here.
			ItemUseContext context = new ItemUseContext();
			context.Player = lord;
			context.ItemInfo = itemInfo;
			context.Timestamp = ServerClock.GetServerNow();
			if (context.ItemInfo.IsBuff) {
				// A true result from ApplyBuffItem stops the use with a cooldown error.
				if (context.Player.ApplyBuffItem(context.ItemInfo, context.Timestamp)) {
					MessageDialog2.ShowErrorCode(ServerError.ERROR_BUFF_IN_COOLDOWN);
					return false;
				}
				// The shield checks below run only when attribute 8 is zero and the city and
				// continent are known. Each failing check shows its error and stops the use.
				if (context.ItemInfo.GetAttributeValue(8) == 0 && context.Player.MainCity != null && context.Player.MainCity.Continent != null) {
					if (context.Player.MainCity.Continent.IsInsideCellRect((int)context.Player.MainCity.PosX, (int)context.Player.MainCity.PosY)) {
						if (context.Player.MainCity.Continent.Details != null && context.Player.MainCity.Continent.Details.NoShieldNearTemple) {
							MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_SHIELD_NEAR_TEMPLE);
							return false;
						}
						if (context.Player.MainCity.Continent.IsUnderKvKInvasion && GameSettings2.Current.NoShieldNearTempleInKvK) {
							MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_SHIELD_NEAR_TEMPLE);
							return false;
						}
					}
					if (context.Player.MainCity.Continent.IsInTargetRange((int)context.Player.MainCity.PosX, (int)context.Player.MainCity.PosY)) {
						MessageDialog2.ShowErrorCode(ServerError.ERROR_NO_SHIELD_NEAR_TEMPLE);
						return false;
					}
					if (context.Player.MainCity.HasThrone) {
						MessageDialog2.ShowErrorCode(ServerError.ERROR_THRONE_NO_SHIELD);
						return false;
					}
				}
				// If a buff of the same attribute-8 kind is already active, the player is asked to
				// replace it. The use then continues only through OnReplaceBuffConfirmed, so this
				// returns false for now.
				if (context.Player.IsBuffActive(context.ItemInfo.GetAttributeValue(8), context.Timestamp)) {
					ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Lookup(-474682946)), Localization.Get(StringTable.Lookup(-474682984))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(context.OnReplaceBuffConfirmed));
					return false;
				}
			}
			return UseBuffItem(context.Player, context.ItemInfo, context.Timestamp);
		}

		/// <summary>
		/// Consumes one item and sends the command. It then activates a buff for attribute type 1
		/// or applies an item effect for type 9. For any other type the item is still consumed and
		/// sent, but false is returned.
		/// </summary>
		private static bool UseBuffItem(Player lord, ItemData itemInfo, DateTime time)
		{
			bool itemUsedOrEquipede = false;
			if (lord.ConsumeItem(itemInfo.ItemType, 1)) {
				SendUseCommand(itemInfo, time);
				switch (itemInfo.AttributeType) {
				case 1:
					itemUsedOrEquipede = lord.ActivateBuff(itemInfo, time);
					break;
				case 9:
					itemUsedOrEquipede = lord.ApplyItemEffect(itemInfo, time);
					break;
				}
			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
			}
			return itemUsedOrEquipede;
		}

		private static void SendUseCommand(ItemData itemInfo, DateTime time)
		{
			// Sends batch command 605 with the item type carried in the count field, stamped with
			// the given time, then flushes DialogManager.
			SH.Protocol.UserBatchCommand.Execute(605, new RangeConfig() { count = itemInfo.ItemType }, time);
			DialogManager.GetInstance().Flush();
		}

		/// <summary>
		/// Only the Use action is handled here. Other actions fall through with no effect.
		/// </summary>
		public static void ExecuteItemActionInBag(Player lord, Item item, ItemAction action)
		{
			switch (action)
			{
			case ItemAction.Use:
				Item.UseItem(lord, item.Type);
				break;
			}
		}

		public static void ExecuteItemActionInBag(Player lord, int itemType, int amount, ItemAction action, object userData)
		{
		}
		#endregion

		/// <summary>
		/// Sort comparison for MergItems: ascending by catalog Quantity, then by Type. For example,
		/// quantities 3 and 5 give -2, so the quantity-3 item comes first.
		/// </summary>
		private static int __mergItem(Item lhs, Item rhs)
		{
			if (lhs.Info.Quantity != rhs.Info.Quantity)
				return lhs.Info.Quantity - rhs.Info.Quantity;
			return lhs.Type - rhs.Type;
		}

		static void OnUseRandomTeleport(int result)
		{
			// Choice 0 is the confirm button and starts the random teleport.
			if (result == 0)
				Player.Current.MainCity.TeleportToCell(ITEM_RANDOM_TELEPORT);

		}

		private static ConfirmDialog2.DialogCallback _teleportCallback;

		private sealed partial class ItemUseContext
		{
			internal Player Player;
			internal ItemData ItemInfo;
			internal DateTime Timestamp;

			/// <summary>
			/// Choice 0 replaces the running buff with this item's.
			/// </summary>
			internal void OnReplaceBuffConfirmed(int result)
			{
				// Choice 0 uses the buff with the original timestamp. The success message is shown
				// here because UseItem already returned without one.
				if (result == 0 && UseBuffItem(Player, ItemInfo, Timestamp))
				{
					MessageDialog2.ShowMessage(TextHelper.FormatLocalized("351107", new object[] { ItemInfo.Name }));
				}
			}
		}
	}
}
