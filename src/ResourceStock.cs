/*
 * Keeps a persisted record of counts for shop items, city values and inventory items as CountRange
 * pairs, with Low as the id and High as the count. It reports how far current values exceed that
 * record. Current loads the record or, on first use, builds it from the player and saves it. Get
 * and Count methods compare a current value with the record through CountMissing. Add, Remove,
 * Replace and Consume methods write the record, and each write goes through Save, which persists
 * it and notifies listeners added with AddListener.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;

public sealed class ResourceStock : DisposableObject
{
	[StringKey("A")]
	public CountRange[] shopItems;

	[StringKey("B")]
	public CountRange[] cityItems;

	[StringKey("C")]
	public CountRange[] inventoryItems;

	[Singleton]
	private static ResourceStock instance;

	[Singleton]
	private DisposableEvent changed = new DisposableEvent();

	public ResourceStock()
	{
	}

	public void AddListener(EventHandler handler)
	{
		this.changed.Register(handler);
	}

	public void RemoveListener(EventHandler handler)
	{
		this.changed.Unregister(handler);
	}

	[Singleton]
	public static ResourceStock Current
	{
		get
		{
			// Built from the player only when nothing is stored yet, and saved at once so later
			// runs load it.
			if (ResourceStock.instance == null)
			{
				ResourceStock.instance = AppEnvironment.LoadPersistent<ResourceStock>("ResourceStock");
				if (ResourceStock.instance == null)
				{
					ResourceStock.instance = ResourceStock.CreateFromPlayer(Player.Current);
					ResourceStock.instance.Save();
				}
			}
			return ResourceStock.instance;
		}
	}

	private static ResourceStock CreateFromPlayer(Player player)
	{
		ResourceStock stock = new ResourceStock();
		List<CountRange> list = new List<CountRange>();
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem)
			{
				// Each shop item is recorded with count 1, so GetShopCount returns 0 for it, while
				// a shop item with no entry returns 1.
				CountRange item = new CountRange
				{
					Low = itemData.ItemType,
					High = 1
				};
				list.Add(item);
			}
		}
		stock.shopItems = list.ToArray();
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		// With a null player, the city and inventory records start empty.
		if (player != null)
		{
			foreach (Building building in player.MainCity.buildings)
			{
				MapObjectData info = building.Info;
				int key = info.Id;
				int val = 1;
				int category = info.Category;
				// Categories 1, 2 and 4 are pooled under keys 1, 11 and 30 with
				// Sprite.MinimumLevel summed; other buildings add 1 under their own Id. Two
				// category-2 buildings at levels 3 and 5 give {11, 8}. Keys 1, 11 and 30 are the
				// ones GetCoinCount, GetGemCount and GetTokenCount query.
				if (category != 1)
				{
					if (category != 2)
					{
						if (category == 4)
						{
							key = 30;
							val = info.Sprite.MinimumLevel;
						}
					}
					else
					{
						key = 11;
						val = info.Sprite.MinimumLevel;
					}
				}
				else
				{
					key = 1;
					val = info.Sprite.MinimumLevel;
				}
				if (dictionary.ContainsKey(key))
				{
					dictionary[key] += val;
				}
				else
				{
					dictionary[key] = val;
				}
			}
		}
		list.Clear();
		foreach (int uid in dictionary.Keys)
		{
			CountRange cityItem = new CountRange
			{
				Low = uid,
				High = dictionary[uid]
			};
			list.Add(cityItem);
		}
		stock.cityItems = list.ToArray();
		list.Clear();
		if (player != null)
		{
			foreach (SH.Model.Item playerItem in player.itemList)
			{
				if (!playerItem.IsExpirable)
				{
					CountRange inventoryItem = new CountRange
					{
						Low = playerItem.Type,
						High = playerItem.Amount
					};
					list.Add(inventoryItem);
				}
			}
		}
		stock.inventoryItems = list.ToArray();
		return stock;
	}

	protected override void _DisposeInternal()
	{
		this.changed.Dispose();
	}

	/// <summary>
	/// Writes the static instance, not necessarily this object, then invokes changed.
	/// </summary>
	private void Save()
	{
		AppEnvironment.SavePersistent<ResourceStock>(ResourceStock.instance, "ResourceStock");
		this.NotifyChanged();
	}

	/// <summary>
	/// Returns how far dataItem.High exceeds the recorded entry with the same Low, never below 0,
	/// or all of dataItem.High when nothing is recorded. Recorded {5, 3}: {5, 7} gives 4 and {5, 2}
	/// gives 0; with no entry for 5, {5, 7} gives 7. With duplicate ids the last match counts.
	/// </summary>
	private int CountMissing(CountRange[] sourceArray, CountRange dataItem)
	{
		int count = dataItem.High;
		if (sourceArray != null)
		{
			for (int i = 0; i < sourceArray.Length; i++)
			{
				if (sourceArray[i].Low == dataItem.Low)
				{
					count = Math.Max(0, dataItem.High - sourceArray[i].High);
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Updates the first matching entry in place and returns the same array; otherwise returns a
	/// copy one longer with dataItem appended, or a one-element array when sourceArray is null.
	/// </summary>
	private CountRange[] Upsert(CountRange[] sourceArray, CountRange dataItem)
	{
		if (sourceArray != null)
		{
			for (int i = 0; i < sourceArray.Length; i++)
			{
				if (sourceArray[i].Low == dataItem.Low)
				{
					if (sourceArray[i].High != dataItem.High)
					{
						sourceArray[i].High = dataItem.High;
					}
					return sourceArray;
				}
			}
		}
		if (sourceArray == null)
		{
			sourceArray = new CountRange[1];
		}
		else
		{
			CountRange[] array = new CountRange[sourceArray.Length + 1];
			Array.Copy(sourceArray, array, sourceArray.Length);
			sourceArray = array;
		}
		sourceArray[sourceArray.Length - 1] = dataItem;
		return sourceArray;
	}

	/// <summary>
	/// The current value comes from the Levels of the city's type-0 building: the first entry with
	/// this Low supplies High, and 0 is used when none matches.
	/// </summary>
	private CountRange GetCityEntry(CityBase city, int uid)
	{
		CountRange dataItem = new CountRange
		{
			Low = uid,
			High = 0
		};
		CountRange[] array = city.FindBuildingOfType(0).Info.Levels;
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].Low == uid)
				{
					dataItem.High = array[i].High;
					break;
				}
			}
		}
		return dataItem;
	}

	public void NotifyChanged()
	{
		this.changed.Invoke(this, null);
	}

	public int GetShopCount(int uid)
	{
		return this.CountMissing(this.shopItems, new CountRange
		{
			Low = uid,
			High = 1
		});
	}

	public void AddShopItem(int uid)
	{
		this.shopItems = this.Upsert(this.shopItems, new CountRange
		{
			Low = uid,
			High = 1
		});
		this.Save();
	}

	public int GetCityCount(CityBase city, int uid)
	{
		return this.CountMissing(this.cityItems, this.GetCityEntry(city, uid));
	}

	public void AddCityItem(CityBase city, int uid)
	{
		this.cityItems = this.Upsert(this.cityItems, this.GetCityEntry(city, uid));
		this.Save();
	}

	/// <summary>
	/// Each non-expirable stack is compared on its own, so two stacks of one type are both measured
	/// against the same recorded entry.
	/// </summary>
	public int CountInventoryItems(Player player)
	{
		int count = 0;
		foreach (SH.Model.Item item in player.itemList)
		{
			if (!item.IsExpirable)
			{
				count += this.CountMissing(this.inventoryItems, new CountRange
				{
					Low = item.Type,
					High = item.Amount
				});
			}
		}
		return count;
	}

	public int CountInventoryMatching(Player player, int lowerBound, int upperBound)
	{
		int count = 0;
		foreach (SH.Model.Item item in player.itemList)
		{
			if (!item.IsExpirable && this.MatchesAttribute(item.Type, lowerBound, upperBound))
			{
				count += this.CountMissing(this.inventoryItems, new CountRange
				{
					Low = item.Type,
					High = item.Amount
				});
			}
		}
		return count;
	}

	public int GetInventoryCount(int uid, int amount)
	{
		return this.CountMissing(this.inventoryItems, new CountRange
		{
			Low = uid,
			High = amount
		});
	}

	/// <summary>
	/// Entries matching the attribute are replaced by the player's current non-expirable amounts,
	/// and other recorded entries are kept; a null record counts as empty.
	/// </summary>
	public void ReplaceInventoryAttribute(Player player, int lowerBound, int upperBound)
	{
		List<CountRange> list = new List<CountRange>();
		foreach (SH.Model.Item item in player.itemList)
		{
			if (!item.IsExpirable && this.MatchesAttribute(item.Type, lowerBound, upperBound))
			{
				list.Add(new CountRange
				{
					Low = item.Type,
					High = item.Amount
				});
			}
		}
		foreach (CountRange entry in this.inventoryItems ?? new CountRange[0])
		{
			if (!this.MatchesAttribute(entry.Low, lowerBound, upperBound))
			{
				list.Add(entry);
			}
		}
		this.inventoryItems = list.ToArray();
		this.Save();
	}

	/// <summary>
	/// Lowers every entry with this id by amount, stopping at 0; nothing is saved when there is no
	/// inventory record.
	/// </summary>
	public void ConsumeInventoryItem(int uid, int amount)
	{
		if (this.inventoryItems != null)
		{
			for (int i = 0; i < this.inventoryItems.Length; i++)
			{
				if (this.inventoryItems[i].Low == uid)
				{
					this.inventoryItems[i].High = Math.Max(0, this.inventoryItems[i].High - amount);
				}
			}
			this.Save();
		}
	}

	/// <summary>
	/// AttributeType must equal lowerBound. upperBound matters only when lowerBound is 9, where the
	/// item must also be a resource whose attribute 19 equals it.
	/// </summary>
	private bool MatchesAttribute(int primitiveUid, int lowerBound, int upperBound)
	{
		bool result = false;
		ItemData itemData = ItemCatalog.Current.FindItem(primitiveUid);
		if (itemData.AttributeType == lowerBound)
		{
			if (lowerBound == 9)
			{
				if (itemData.IsResource && itemData.GetAttributeValue(19) == upperBound)
				{
					result = true;
				}
			}
			else
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Adds the coin, gem and other city counts to the unrecorded shop items; the key-30 token
	/// count is not included.
	/// </summary>
	public int GetTotalCount(CityBase city)
	{
		int count = 0;
		for (int i = 0; i < ItemCatalog.Current.Info.Length; i++)
		{
			if (ItemCatalog.Current.Info[i].IsShopItem)
			{
				count += this.GetShopCount(ItemCatalog.Current.Info[i].ItemType);
			}
		}
		return count + this.GetCoinCount(city) + this.GetGemCount(city) + this.GetOtherCount(city);
	}

	public int GetCoinCount(CityBase city)
	{
		return this.GetCityCount(city, 1);
	}

	public int GetGemCount(CityBase city)
	{
		return this.GetCityCount(city, 11);
	}

	public int GetTokenCount(CityBase city)
	{
		return this.GetCityCount(city, 30);
	}

	/// <summary>
	/// Uses the first entry of each FormationTable level and counts only those of category 0, by
	/// their Id.
	/// </summary>
	public int GetOtherCount(CityBase city)
	{
		int count = 0;
		for (int i = 0; i < FormationTable.Current.Levels.Length; i++)
		{
			MapObjectData mapObject = FormationTable.Current.Levels[i][0];
			if (mapObject.Category == 0)
			{
				count += this.GetCityCount(city, mapObject.Id);
			}
		}
		return count;
	}

	public void AddOtherItems(CityBase city)
	{
		for (int i = 0; i < FormationTable.Current.Levels.Length; i++)
		{
			MapObjectData mapObject = FormationTable.Current.Levels[i][0];
			if (mapObject.Category == 0)
			{
				this.AddCityItem(city, mapObject.Id);
			}
		}
	}

	public int GetResourceTotal()
	{
		int count = 0;
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsResource)
			{
				count += this.GetShopCount(itemData.ItemType);
			}
		}
		return count;
	}

	public int GetResourceCount(int structureAttribute)
	{
		int count = 0;
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsResource && itemData.GetAttributeValue(19) == structureAttribute)
			{
				count += this.GetShopCount(itemData.ItemType);
			}
		}
		return count;
	}

	/// <summary>
	/// Removing means recording: each matching shop item gets its count-1 entry, so
	/// GetResourceCount for this attribute drops to 0. Each AddShopItem call saves separately.
	/// </summary>
	public void RemoveResources(int structureAttribute)
	{
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsResource && itemData.GetAttributeValue(19) == structureAttribute)
			{
				this.AddShopItem(itemData.ItemType);
			}
		}
	}

	public int GetBuffTotal()
	{
		int count = 0;
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsBuff)
			{
				count += this.GetShopCount(itemData.ItemType);
			}
		}
		return count;
	}

	public int GetBuffCount(int buffAttribute)
	{
		int count = 0;
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsBuff && itemData.GetAttributeValue(8) == buffAttribute)
			{
				count += this.GetShopCount(itemData.ItemType);
			}
		}
		return count;
	}

	/// <summary>
	/// Records matching buff items the same way RemoveResources does, filtered on attribute 8.
	/// </summary>
	public void RemoveBuffs(int buffAttribute)
	{
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.IsBuff && itemData.GetAttributeValue(8) == buffAttribute)
			{
				this.AddShopItem(itemData.ItemType);
			}
		}
	}

	public int GetSpecialTotal()
	{
		return this.GetAttributeCount(2) + this.GetAttributeCount(6);
	}

	public int GetAttributeCount(int attributeType)
	{
		int count = 0;
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.AttributeType == attributeType)
			{
				count += this.GetShopCount(itemData.ItemType);
			}
		}
		return count;
	}

	public void RemoveAttribute(int attributeType)
	{
		foreach (ItemData itemData in ItemCatalog.Current.Info)
		{
			if (itemData.IsShopItem && itemData.AttributeType == attributeType)
			{
				this.AddShopItem(itemData.ItemType);
			}
		}
	}
}
