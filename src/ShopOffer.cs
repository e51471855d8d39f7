/*
 * Describes one shop offer as fields bound to short string keys, plus read-only properties derived
 * from them. The text properties localize their key fields and return null for an empty key; Name
 * alone always localizes its key. IAPPrice prefers the store catalog's formatted price, then the
 * localized display price, then Price. Flags is a bit mask read by the Is properties, and
 * IsExpired combines the time-limit bit with ExpireTime compared to the server clock.
 */
using System;
using UnityEngine;

public sealed class ShopOffer
{
	[StringKey("A")]
	public int SortOrder;
	[StringKey("B")]
	public int GroupId;
	[StringKey("C")]
	public string NameKey;
	[StringKey("D")]
	public string IconKey;
	[StringKey("E")]
	public string DescriptionKey;
	[StringKey("F")]
	public float Price;
	[StringKey("G")]
	public string DisplayPriceKey;
	[StringKey("H")]
	public int Tier;
	[StringKey("I")]
	public int Level;
	[StringKey("J")]
	public string ProductId;
	[StringKey("K")]
	public string Category;
	[StringKey("L")]
	public string BannerKey;
	[StringKey("M")]
	public int Duration;
	[StringKey("N")]
	public GiftOffer RewardList;
	[StringKey("O")]
	public int Flags;
	[StringKey("P")]
	public DateTime ExpireTime;
	[StringKey("Q")]
	public string BackgroundSpriteKey;
	[StringKey("R")]
	public string BackgroundColorText;
	[StringKey("S")]
	public int SlotIndex;
	[StringKey("Z")]
	public int Sequence;
	[StringKey("AA")]
	public string Description2Key;
	[StringKey("AB")]
	public string ExtraKey;
	[StringKey("AC")]
	public string FooterKey;
	[StringKey("AF")]
	public GiftClaimInfo Ribbon;

	[Singleton]
	public Color32 BackgroundColor
	{
		get
		{
			// This default is used when the text is empty or does not split into exactly four
			// parts.
			Color32 color = new Color32(0, 192, 255, 151);
			if (!string.IsNullOrEmpty(BackgroundColorText))
			{
				string[] parts = BackgroundColorText.Split(new char[] { ',' });
				if (parts != null && parts.Length == 4)
				{
					// The text is read in the order alpha, red, green, blue. Example:
					// "200,10,20,30" gives Color32(10, 20, 30, 200). byte.Parse throws on a part
					// that is not numeric or is above 255.
					color = new Color32(byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]), byte.Parse(parts[0]));
				}
			}
			return color;
		}
	}
	[Singleton]
	public string BackgroundSprite
	{
		get
		{
			return string.IsNullOrEmpty(BackgroundSpriteKey) ? StringTable.Get(-474666258) : BackgroundSpriteKey;
		}
	}
	[Singleton]
	public string IAPPrice
	{
		get
		{
			StoreProductInfo product = ProductCatalog.GetInstance().FindProduct(ProductId);
			// The catalog price is used only when the product is found and PayPal is not enabled
			// for the current player.
			if (product != null && !Player.Current.IsPayPalEnabled)
			{
				return product.FormattedPrice;
			}
			// An empty DisplayPriceKey makes DisplayPrice null, so the raw Price is formatted
			// instead.
			return string.IsNullOrEmpty(DisplayPrice) ? Price.ToString(StringTable.Get(-474631807)) : DisplayPrice;
		}
	}
	[Singleton]
	public string Name
	{
		get
		{
			return Localization.Get(NameKey);
		}
	}
	[Singleton]
	public string Description
	{
		get
		{
			return !string.IsNullOrEmpty(DescriptionKey) ? Localization.Get(DescriptionKey) : null;
		}
	}
	[Singleton]
	public string Description2
	{
		get
		{
			return !string.IsNullOrEmpty(Description2Key) ? Localization.Get(Description2Key) : null;
		}
	}
	[Singleton]
	public string DisplayPrice
	{
		get
		{
			return !string.IsNullOrEmpty(DisplayPriceKey) ? Localization.Get(DisplayPriceKey) : null;
		}
	}
	[Singleton]
	public bool IsTimeLimit
	{
		get
		{
			// Flag bits: 1 time limit, 2 new user, 4 sign-in, 32 subscription, 64 disabled, 128
			// corner, 256 and 512. Example: Flags 5 makes IsTimeLimit and IsSignInGift true.
			return (Flags & 1) > 0;
		}
	}
	[Singleton]
	public bool IsNewUserGift
	{
		get
		{
			return (Flags & 2) > 0;
		}
	}
	[Singleton]
	public bool IsSignInGift
	{
		get
		{
			return (Flags & 4) > 0;
		}
	}
	[Singleton]
	public bool IsSubscription
	{
		get
		{
			return (Flags & 32) > 0;
		}
	}
	[Singleton]
	public bool IsDisabled
	{
		get
		{
			return (Flags & 64) > 0;
		}
	}
	[Singleton]
	public bool IsCornerDecro
	{
		get
		{
			return (Flags & 128) > 0;
		}
	}
	[Singleton]
	public bool IsMsOffer
	{
		get
		{
			return (Flags & 256) > 0;
		}
	}
	[Singleton]
	public bool IsFirstTimeBuyer
	{
		get
		{
			return (Flags & 512) > 0;
		}
	}
	[Singleton]
	public bool IsBaseline
	{
		get
		{
			return (Flags & 512) > 0;
		}
	}
	[Singleton]
	public bool IsExpired
	{
		get
		{
			// Offers without the time-limit bit never count as expired, whatever their ExpireTime.
			return IsTimeLimit && ExpireTime < ServerClock.GetServerNow();
		}
	}
}
