/*
 * Item record whose behaviour is driven by its Attributes list. Each attribute has a Kind key with
 * an integer Value and optional Text, found by a linear search that returns the first match. Most
 * properties test whether a key is present or read its value, and a missing key reads as -1. Name
 * fills the localized name with values chosen by the attribute under key 0, and Price scales a
 * shop price by the player's extra counts.
 */
using System;
using UnityEngine;

public sealed class ItemData
{
	[StringKey("A")]
	public Int32 ItemType;
	[StringKey("B")]
	public String NameKey;
	[StringKey("C")]
	public String Description;
	[StringKey("D")]
	public ItemEffect[] Attributes;
	[StringKey("E")]
	public Int32 Rarity;
	[StringKey("F")]
	public Int32 Quantity;
	[StringKey("G")]
	public String IconName;
	[Singleton]
	public Boolean IsDirty;

	public ItemData()
	{
	}

	[Singleton]
	public String Name
	{
		get
		{
			// The localized text is used as a format string. Which values fill it depends on
			// AttributeType, and a type not listed below returns it unformatted.
			var r = Localization.Get(NameKey);
			switch (AttributeType)
			{
				case 1:
					// Type 1 fills three slots: key 9 as a long duration, the name of the item
					// whose ID is key 8, and key 15 divided by 1000, so 2500 shows as 2.5.
					r = String.Format(r, TextHelper.FormatSecondsAs(GetAttributeValue(9), TextHelper.DurationFormat.Long), ItemInfo.GetById(GetAttributeValue(8)).Name, GetAttributeValue(15) / 1000f);
					break;
				case 6:
					// Key 16 wins over key 17; with neither present, the name stays unformatted.
					if (HasAttribute(16))
					{
						r = String.Format(r, GetAttributeValue(16));
					}
					else if (HasAttribute(17))
					{
						r = String.Format(r, TextHelper.FormatSecondsAs(GetAttributeValue(17), TextHelper.DurationFormat.Long));
					}
					break;
				case 9:
					r = String.Format(r, GetAttributeValue(18));
					break;
				case 2:
					// Key 20 wins over key 18; with neither present, the name stays unformatted.
					if (HasAttribute(20))
					{
						r = String.Format(r, GetAttributeValue(20));
					}
					else if (HasAttribute(18))
					{
						r = String.Format(r, GetAttributeValue(18));
					}
					break;
			}
			return r;
		}
	}

	[Singleton]
	public String NameInPackage
	{
		get
		{
			var r = Name;
			if (HasAttribute(22))
			{
				// When key 22 is present, its text is a localized format that wraps the plain
				// name.
				r = TextHelper.FormatLocalized(GetAttributeString(22), new System.Object[] { r });
			}
			return r;
		}
	}

	[Singleton]
	public String NameForInfoDialog
	{
		get
		{
			String r;
			// Buff items show the name of the item that key 8 refers to instead of their own name.
			if (IsBuff)
			{
				r = ItemInfo.GetById(GetAttributeValue(8)).Name;
			}
			else
			{
				r = Name;
			}
			return r;
		}
	}

	[Singleton]
	public Boolean IsResource
	{
		get
		{
			return HasAttribute(19);
		}
	}

	[Singleton]
	public Boolean IsBuff
	{
		get
		{
			return HasAttribute(8);
		}
	}

	[Singleton]
	public Boolean IsBookmark
	{
		get
		{
			return HasAttribute(21);
		}
	}

	[Singleton]
	public Boolean IsUsable
	{
		get
		{
			// Buffs, resources and bookmarks are usable; any other item is usable only if its type
			// is one of the four listed below.
			var r = IsBuff || IsResource || IsBookmark;
			if (!r)
			{
				switch (ItemType)
				{
					case 49:
					case 50:
					case 69:
					case 93:
						r = true;
						break;
				}
			}

			return r;
		}
	}

	[Singleton]
	public Boolean IsShopItem
	{
		get
		{
			return HasAttribute(23);
		}
	}

	[Singleton]
	public Boolean IsTimeSpeedup
	{
		get
		{
			return HasAttribute(17);
		}
	}

	[Singleton]
	public Int32 Price
	{
		get
		{
			// Non-shop items cost 0. For a bookmark, the base price from key 11 doubles once per
			// multiple of key 20 in the chosen extra count, capped at MaxPendingTrades. For
			// example, base 50, step 5 and 10 extra marks gives 50 × 2² = 200.
			var r = 0;
			if (IsShopItem)
			{
				r = GetAttributeValue(11);
				if (IsBookmark)
				{
					// Key 21 selects which of the player's extra counts drives the doubling; any
					// other value keeps the base price.
					switch (GetAttributeValue(21))
					{
						case 0:
							r = (Int32)Mathf.Min(GameSettings2.Current.MaxPendingTrades, r * Mathf.Pow(2, Player.Current.TotalExtraMarks / GetAttributeValue(20)));
							break;
						case 1:
							r = (Int32)Mathf.Min(GameSettings2.Current.MaxPendingTrades, r * Mathf.Pow(2, Player.Current.TotalExtraStarredReports / GetAttributeValue(20)));
							break;
						case 2:
							r = (Int32)Mathf.Min(GameSettings2.Current.MaxPendingTrades, r * Mathf.Pow(2, Player.Current.TotalExtraStarredMails / GetAttributeValue(20)));
							break;
					}
				}
			}
			return r;
		}
	}

	[Singleton]
	public Int32 AttributeType
	{
		get
		{
			// The attribute under key 0 classifies the item; the value is -1 when there is none.
			return GetAttributeValue(0);
		}
	}

	public Boolean HasAttributeValue(Int32 value)
	{
		return HasAttributeValueEqual(0, value);
	}

	public Boolean HasAttributeValueEqual(Int32 key, Int32 value)
	{
		return GetAttributeValue(key) == value;
	}

	public String GetAttributeText(Int32 key)
	{
		ItemEffect effect = FindAttribute(key);
		String text;
		if (effect != null)
		{
			text = effect.Format(this);
		}
		else
		{
			text = String.Empty;
		}
		return text;
	}

	/// <summary>
	/// Linear search that returns the first attribute of that Kind, or null. If kinds repeat, the
	/// later ones are never found.
	/// </summary>
	public ItemEffect FindAttribute(Int32 key)
	{
		ItemEffect result = null;
		for (Int32 i = 0; i < Attributes.Length; i++)
		{
			if (Attributes[i].Kind == key)
			{
				result = Attributes[i];
				break;
			}
		}
		return result;
	}

	public Boolean HasAttribute(Int32 key)
	{
		return FindAttribute(key) != null;
	}

	public Int32 GetAttributeValue(Int32 key)
	{
		// -1 marks a missing key, so it cannot be told apart from a stored -1.
		Int32 value = -1;
		ItemEffect effect = FindAttribute(key);
		if (effect != null)
		{
			value = effect.Value;
		}
		return value;
	}

	public String GetAttributeString(Int32 key)
	{
		String value = null;
		ItemEffect effect = FindAttribute(key);
		if (effect != null)
		{
			value = effect.Text;
		}
		return value;
	}
}
