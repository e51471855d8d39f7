/*
 * Holds the shop catalogue, with each StringKey field under a short key. The shared instance
 * behind Current is loaded from and saved to persistent storage under "SHVar01". The getters
 * answer badge and banner questions by scanning offers or saleEvents, using server time for sales.
 * Two hash sets decide what counts as new: RefreshActiveSales and RefreshExcludedOffers fill them
 * with what exists now, so the IsNew properties report only sales or offers that appear after
 * those calls.
 */
using System;
using System.Collections.Generic;
using Mineria;
using Mineria.Network;

public sealed class ShopOffers
{
	[StringKey("A")]
	public string Version;
	
	[StringKey("B")]
	public ShopOffer[] offers;
	
	[StringKey("C")]
	public PeriodicWindow[] saleEvents;
	
	[StringKey("D")]
	public ShopOffer[] fallbackGifts;
	
	[Singleton]
	public DateTime? lastSyncTime;
	
	[Singleton]
	private static ShopOffers current;
	
	[Singleton]
	private HashSet<string> seenSales = new HashSet<string>();
	
	[Singleton]
	private HashSet<int> seenOffers = new HashSet<int>();
	
	/// <summary>
	/// Replaces the seen set with every sale active at the current server time. A sale that starts
	/// later is missing from the set, so IsNewSaleAvailable reports it.
	/// </summary>
	public void RefreshActiveSales()
	{
		this.seenSales.Clear();
		if (this.saleEvents != null)
		{
			DateTime now;
			now = ServerClock.GetServerNow();
			for (int i = 0; (i < this.saleEvents.Length); ++i)
			{
				if (this.saleEvents[i].IsActiveAt(now))
				{
					this.seenSales.Add(this.saleEvents[i].Key);
				}
			}
		}
	}
	
	[Singleton]
	public bool IsFirstBuyerOfferAvailable
	{
		get {
			{
				bool isFBOffers;
				isFBOffers = false;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						if ((this.offers[i].IsFirstTimeBuyer && (this.offers[i].IsDisabled == false)))
						{
							isFBOffers = true;
							break;
						}
					}
				}
				return isFBOffers;
			}
		}
	}
	
	[Singleton]
	public bool IsNewFirstBuyerOfferAvailable
	{
		get {
			{
				bool isNewFBOffer;
				isNewFBOffer = false;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						// An offer counts as new only when RefreshExcludedOffers did not record
						// its SortOrder. Offers that share a SortOrder share this state.
						if ((this.offers[i].IsFirstTimeBuyer && (this.offers[i].IsDisabled == false) && (this.seenOffers.Contains(this.offers[i].SortOrder) == false)))
						{
							isNewFBOffer = true;
							break;
						}
					}
				}
				return isNewFBOffer;
			}
		}
	}
	
	[Singleton]
	public bool IsAnySaleEventActive
	{
		get {
			{
				bool isSale;
				isSale = false;
				if (this.saleEvents != null)
				{
					DateTime now;
					now = ServerClock.GetServerNow();
					for (int i = 0; (i < this.saleEvents.Length); ++i)
					{
						if (this.saleEvents[i].IsActiveAt(now))
						{
							isSale = true;
							break;
						}
					}
				}
				return isSale;
			}
		}
	}
	
	[Singleton]
	public bool IsNewSaleAvailable
	{
		get {
			{
				bool newSaleAvailable;
				newSaleAvailable = false;
				// Nothing counts as new while a new user gift is offered or the shop is disabled.
				// The loop also prunes seenSales: an inactive sale checked before the loop stops
				// loses its seen mark, so it is reported as new if it becomes active again. For
				// example, with seen = {A}, A ended, and B active and unseen, scanning A then B
				// removes A and returns true.
				if ((((this.saleEvents != null) && (this.IsNewUserGiftAvailable == false)) && (Player.Current.ShopDisabled == false)))
				{
					DateTime now;
					now = ServerClock.GetServerNow();
					for (int i = 0; (i < this.saleEvents.Length); ++i)
					{
						if (this.saleEvents[i].IsActiveAt(now))
						{
							if ((this.seenSales.Contains(this.saleEvents[i].Key) == false))
							{
								newSaleAvailable = true;
								break;
							}
						}
						else
						{
							if (this.seenSales.Contains(this.saleEvents[i].Key))
							{
								this.seenSales.Remove(this.saleEvents[i].Key);
							}
						}
					}
				}
				return newSaleAvailable;
			}
		}
	}
	
	[Singleton]
	public string ActiveSaleIcon
	{
		get {
			{
				string bannerIcon;
				bannerIcon = null;
				// The first active sale with a non-empty Category wins. The result is null when
				// there are no sale events, none qualifies, or the shop is disabled.
				if ((this.saleEvents != null) && (Player.Current.ShopDisabled == false))
				{
					DateTime now;
					now = ServerClock.GetServerNow();
					for (int i = 0; (i < this.saleEvents.Length); ++i)
					{
						if ((this.saleEvents[i].IsActiveAt(now) && (String.IsNullOrEmpty(this.saleEvents[i].Category) == false)))
						{
							bannerIcon = this.saleEvents[i].Category;
							break;
						}
					}
				}
				return bannerIcon;
			}
		}
	}
	
	[Singleton]
	public string ActiveSaleMessage
	{
		get {
			{
				string banner;
				banner = null;
				// Same rule as ActiveSaleIcon, but the text is taken from Description.
				if ((this.saleEvents != null) && (Player.Current.ShopDisabled == false))
				{
					DateTime now;
					now = ServerClock.GetServerNow();
					for (int i = 0; (i < this.saleEvents.Length); ++i)
					{
						if ((this.saleEvents[i].IsActiveAt(now) && (String.IsNullOrEmpty(this.saleEvents[i].Description) == false)))
						{
							banner = this.saleEvents[i].Description;
							break;
						}
					}
				}
				return banner;
			}
		}
	}
	
	[Singleton]
	public bool IsSyncRequired
	{
		get {
			{
				bool requireSync;
				requireSync = false;
				DateTime? localSyncTime;
				localSyncTime = this.lastSyncTime;
				if ((localSyncTime != null))
				{
					// A sync is never required before the first one (null). lastSyncTime is
					// compared with DateTime.UtcNow, so it must hold UTC. With a lifetime of 3600
					// seconds, a sync 3601 seconds ago requires a new one, and one exactly 3600
					// seconds ago does not.
					requireSync = (localSyncTime.Value.AddSeconds(GameSettings2.Current.PinnedLifetimeSeconds) < DateTime.UtcNow);
				}
				return requireSync;
			}
		}
	}
	
	[Singleton]
	public bool IsPromoAvailable
	{
		get {
			{
				bool hasPromo;
				hasPromo = false;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						// Any offer in group 1 counts, whether disabled or not.
						if ((this.offers[i].GroupId == 1))
						{
							hasPromo = true;
							break;
						}
					}
				}
				return hasPromo;
			}
		}
	}
	
	public void RefreshExcludedOffers()
	{
		this.seenOffers.Clear();
		if (this.offers != null)
		{
			for (int i = 0; (i < this.offers.Length); ++i)
			{
				// Records, by SortOrder, every group 2 offer and every first-time-buyer offer,
				// enabled or not, after clearing the previous set.
				if (((this.offers[i].GroupId == 2) || this.offers[i].IsFirstTimeBuyer))
				{
					this.seenOffers.Add(this.offers[i].SortOrder);
				}
			}
		}
	}
	
	[Singleton]
	public bool IsNewGiftAvailable
	{
		get {
			{
				bool isNewGift;
				isNewGift = false;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						if (((this.offers[i].GroupId == 2) && (this.offers[i].IsDisabled == false) && (this.seenOffers.Contains(this.offers[i].SortOrder) == false)))
						{
							isNewGift = true;
							break;
						}
					}
				}
				return isNewGift;
			}
		}
	}
	
	[Singleton]
	public ShopOffer CurrentGift
	{
		get {
			{
				ShopOffer currentGift;
				currentGift = null;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						if (((this.offers[i].GroupId == 2) && (this.offers[i].IsDisabled == false)))
						{
							// The break after the first match means the first enabled group 2
							// offer, in array order, is returned.
							if (((currentGift == null) || (this.offers[i].Duration < currentGift.Duration)))
							{
								currentGift = this.offers[i];
							}
							break;
						}
					}
				}
				return currentGift;
			}
		}
	}
	
	[Singleton]
	public bool IsNewUserGiftAvailable
	{
		get {
			{
				bool isNUG;
				isNUG = false;
				if (this.offers != null)
				{
					for (int i = 0; (i < this.offers.Length); ++i)
					{
						if ((this.offers[i].GroupId == 2 && (this.offers[i].IsDisabled == false) && this.offers[i].IsNewUserGift))
						{
							isNUG = true;
							break;
						}
					}
				}
				return isNUG;
			}
		}
	}
	
	public void RequestShopData(Action callback)
	{
		DataRequestHandler handler;
		handler = new DataRequestHandler();
		DeviceInfoRequest request;
		request = new DeviceInfoRequest();
		// The stored catalogue's Version goes out as DeviceToken only when the version setting is
		// valid and a catalogue exists; otherwise null is sent. Reading Current here can load the
		// catalogue from storage first.
		request.DeviceToken = ((GameSettings.IsVersionValid && ShopOffers.Current != null) ? ShopOffers.Current.Version : null);
		// The callback is attached as the deferred handler, so it runs for every response.
		handler.WithRequest(request).SetDeferredHandler(new ServerRequest<DeviceInfoRequest, FullSyncResponse>.ResponseCallback(delegate(FullSyncResponse response, ManagedSocket socket)
		{
			// New offers are kept as ProfileSyncRequest keeps them; a reply without offers keeps the cache.
			if (BaseResponse.SUCCESS(response))
			{
				ShopOffers.Current = response.Friends;
			}
			callback();
		}));
	}
	
	[Singleton]
	public static ShopOffers Current
	{
		get {
			{
				// The catalogue is loaded on first read. If loading yields null, every later read
				// tries again.
				if ((ShopOffers.current == null))
				{
					ShopOffers.current = AppEnvironment.LoadPersistent<ShopOffers>("SHVar01");
				}
				return ShopOffers.current;
			}
		}
		set {
			// Null assignments are ignored. Any other value replaces the cached instance and is
			// saved at once.
			if ((value != null))
			{
				ShopOffers.current = value;
				AppEnvironment.SavePersistent<ShopOffers>(ShopOffers.current, "SHVar01");
			}
		}
	}
	
	public ShopOffer FindOffer(string list, int offer)
	{
		// Looks up an offer in three steps. First it tries the offer in offers matching both the
		// product id and SortOrder, then the product's group 0 offer in offers, then the product's
		// first entry in fallbackGifts; the result is null when all fail. For example, asking for
		// a product with SortOrder 5 when only its group 0 offer exists returns that group 0
		// offer.
		ShopOffer offerInfo;
		offerInfo = null;
		if (this.offers != null)
		{
			for (int i = 0; (i < this.offers.Length); ++i)
			{
				if (((this.offers[i].ProductId == list) && (this.offers[i].SortOrder == offer)))
				{
					offerInfo = this.offers[i];
					break;
				}
			}
			if ((offerInfo == null))
			{
				for (int i = 0; (i < this.offers.Length); ++i)
				{
					if (((this.offers[i].ProductId == list) && (this.offers[i].GroupId == 0)))
					{
						offerInfo = this.offers[i];
						break;
					}
				}
			}
		}
		if (((offerInfo == null) && (this.fallbackGifts != null)))
		{
			for (int i = 0; (i < this.fallbackGifts.Length); ++i)
			{
				if ((this.fallbackGifts[i].ProductId == list))
				{
					offerInfo = this.fallbackGifts[i];
					break;
				}
			}
		}
		return offerInfo;
	}
}
