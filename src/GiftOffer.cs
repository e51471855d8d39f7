/*
 * Holds one gift offer read by string keys, works out whether it has lapsed, and formats or
 * applies its items. State reports -1 for an offer still at 0 once IsExpired is true, without
 * changing the stored value. IsExpired treats an offer as lapsed one daily-reset period after
 * CreatedAt, by server time. FormatItems lists every item but type 71, then adds the summed amount
 * of type-71 items as one entry.
 */
using System;
using System.Text;
using Mineria;
using SH.Model;

public sealed class GiftOffer
{
	[StringKey("ID")]
	public string Id;

	[StringKey("A")]
	public string NameKey;

	[StringKey("B")]
	public string Title;

	[StringKey("C")]
	public DateTime CreatedAt;

	[StringKey("E")]
	public Item[] Items;

	[StringKey("F")]
	public LordInfo Sender;

	[StringKey("G")]
	public string Message;

	[StringKey("H")]
	public string[] Tags;

	[StringKey("I")]
	public Mineria.GUI.LocalizedStringPhrase Phrase;

	[Singleton]
	private int _State;

	[Singleton]
	public int State
	{
		get
		{
			// Only state 0 is mapped to -1 when expired; any other stored state is returned as it
			// is.
			int state = this._State;

			if (state == 0 && IsExpired)
				state = -1;

			return state;
		}
		set
		{
			this._State = value;
		}
	}

	[Singleton]
	public string Name
	{
		get
		{
			// A phrase wins over NameKey; with neither set the name is empty.
			if(Phrase != null)
				return Phrase.Localize();
			else if (!string.IsNullOrEmpty(NameKey))
				return Localization.Get(NameKey);
			return string.Empty;
		}
	}

	[Singleton]
	public bool IsExpired
	{
		get
		{
			return CreatedAt.AddSeconds(GameSettings2.Current.DailyResetSeconds) < ServerClock.GetServerNow();
		}
	}

	[Singleton]
	public bool IsReferralGiftExpired
	{
		get
		{
			bool result = IsExpired;

			// Expire for everyone except yourself
			if (Sender != null && Sender.UserID == Player.Current.Id)
				result = false;

			return result;
		}
	}

	#region public string GetItemsText(bool useSeparateLine)
	
	public string GetItemsText(bool useSeparateLine)
	{
		return FormatItems(Items, useSeparateLine);
	}
	#endregion
	
	#region public static string FormatItems(Item [] items, bool useSeparateLine)
	
	public static string FormatItems(Item[] items, bool useSeparateLine)
	{
		var sb = new StringBuilder();

		if (items != null)
		{
			int totalGold = 0;
			for (var i = 0; i < items.Length; i++)
			{
				// Type-71 items are not listed one by one; their amounts are summed and shown once
				// at the end. Example: a sword x1, a type-71 item of 100 and another of 50 give
				// the sword text, a separator, then one entry for 150.
				if (items[i].Type != 71)
				{
					if (sb.Length > 0)
						sb.Append(StringTable.igx(-474676073));

					// Attribute type 7 uses the same format as the summed entry; other items use
					// the second format.
					if (items[i].Info.AttributeType == 7)
						sb.AppendFormat(StringTable.igx(-474682765), items[i].Amount, items[i].Info.Name);
					else
						sb.AppendFormat(StringTable.igx(-474682785), items[i].Amount, items[i].Info.Name);
				}
				else
					totalGold += items[i].Amount;
			}

			if (totalGold > 0)
			{
				// The separator or line break goes in only when the array has more than one entry;
				// useSeparateLine picks a new line over the inline separator.
				if (items.Length > 1)
				{
					if (useSeparateLine)
						sb.AppendLine();
					else
						sb.Append(StringTable.igx(-474676073));
				}
				sb.AppendFormat(StringTable.igx(-474682765), totalGold, ItemCatalog.Current.FindItem(71).Name);
			}
		}

		return sb.ToString();
	}
	#endregion
	
	#region public void GrantItems(Player player)
	
	public void GrantItems(Player player)
	{
		if (Items != null)
		{
			// Items are applied to the player in array order; a null array grants nothing.
			for (int i = 0; i < Items.Length; i++)
			{
				player.ApplyItem(Items[i]);
			}
		}
	}
	#endregion
}
