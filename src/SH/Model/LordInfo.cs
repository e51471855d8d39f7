/*
 * Holds the public profile of a lord: name, portrait, guild, power, faction, title and medal, each
 * stored through property setters that raise change notifications. Derived properties combine
 * these with world data, resolving the continent from UserID and formatting the name with the
 * guild code and kingdom prefix. Static helpers build instances from a Player or a GuildMember,
 * and Assign copies another instance's profile fields. Title helpers read DataCatalog and apply
 * only to guild rank 5.
 */
using System;

namespace SH.Model {
	/// <summary>
	/// Represents a lord.
	/// </summary>
	public class LordInfo : Mineria.Data.ObservableEntity, Mineria.Data.IAssignable {
		public const string SYSTEM_JOURNAL_ENTITY_ID = "sys-jnl";
		public const string SKELETON_ARMY_ENTITY_ID = "sys-sk-army";

		#region Fields
		[Singleton]
		private string __name;
		[StringKey("A")]
		public string Name {
			get {return __name;}
			set {_SetProperty("Name", ref __name, value); }}
		[Singleton]
		private string __uid;
		[StringKey("B")]
		public string UserID {
			get {return __uid;}
			set {_SetProperty("UserID", ref __uid, value); }}

		/// <summary>
		/// Gets the continent of this lord.
		/// </summary>
		/// <value>The continent.</value>
		[Singleton]
		public Continent Continent {
			// A system account has no continent of its own and borrows the current player's. Every
			// other lord looks up the continent whose id equals its UserID.
			get {
				if (IsSystemAccount)
					return Player.Current.Continent;

				return WorldMap.Current.GetContinentById(UserID);
			}
		}

		/// <summary>
		/// Gets the homeland.
		/// </summary>
		/// <value>The homeland.</value>
		[Singleton]
		public Continent Homeland {
			get { return Continent.GuildWarContinent; }
		}

		[Singleton]
		private int __ptr;
		[StringKey("C")]
		public int Portrait {
			get {return __ptr;}
			set {_SetProperty("Portrait", ref __ptr, value); }}

		[Singleton]
		public String PortraitPrefab {
			get {
				// Skeleton armies use a fixed prefab. Other lords build the path from both the
				// numeric portrait and PortraitID.
				return IsSkeletonArmy ? "SH_lord_portrait_bones" : Player.GetPortraitPath(__ptr, __ptc);
			}
		}

		[Singleton]
		private GuildInfo __gdf;
		[StringKey("D")]
		public GuildInfo GuildInfo
		{
			get {return __gdf;}
			set {_SetProperty("GuildInfo", ref __gdf, value); }}
		[Singleton]
		private long __pwr;
		[StringKey("E")]
		public long Power
		{
			get {return __pwr;}
			set
			{
				_SetProperty("Power", ref __pwr, value);
			}
		}

		[Singleton]
		public int Level
		{
			// Level is not stored; it is computed from Power each time it is read.
			get { return Player.ComputeLevel(__pwr); }
		}

		[Singleton]
		private int __fac;
		[StringKey("F")]
		public int Faction {
			get {
				return __fac;
			}
			set {_SetProperty("Faction", ref __fac, value); }
		}

		[Singleton]
		public String FactionName
		{
			get { return Player.GetFactionName(__fac); }
		}

		[Singleton]
		public String MediumFactionIcon
		{
			get { return Player.GetFactionBackground(__fac); }
		}

		[Singleton]
		public String FactionIcon
		{
			get { return Player.GetFactionIconName(__fac); }
		}

		[Singleton]
		public string FactionSymbol
		{
			get { return Player.GetFactionSymbol(__fac); }
		}

		[Singleton]
		private long __hr;
		[StringKey("G")]
		public long Honor {
			get { return __hr; }
			set { _SetProperty("Honor", ref __hr, value); }
		}

		[Singleton]
		private string __lStrTitle;
		[StringKey("H")]
		public string Title
		{
			get {return __lStrTitle;}
			set {_SetProperty("Title", ref __lStrTitle, value); }}


		[Singleton]
		private string __ptc;
		[StringKey("I")]
		public string PortraitID {
			get { return __ptc; }
			set {
				_SetProperty("PortraitID", ref __ptc, value);
				// Listeners of Portrait are notified as well, since the portrait path depends on
				// both values.
				_NotifyPropertyChanged("Portrait");
			}
		}

		[Singleton]
		private string __sdm;
		[StringKey("L")]
		public string Medal {
			get { return __sdm; }
			set { _SetProperty("Medal", ref __sdm, value); }
		}

		[Singleton]
		private String __rofm;
		[StringKey("K")]
		public String MedalExpire {
			get { return __rofm; }
			set { _SetProperty("MedalExpire", ref __rofm, value); }
		}

		[Singleton]
		public int VIPLevel {
			get { return 0; }
		}
		#endregion



		#region Public Methods

		[Singleton]
		public String NameWithShortCode {
			get {
				string lordName = Name;
				if (!IsSystemAccount) {
					// System accounts keep the bare name without a guild or kingdom prefix.
					lordName = FormatNameWithShortCode(Continent, GuildInfo, Name);
				}
				return lordName;
			}
		}

		/// <summary>
		/// The guild's short code; setting it on a lord without guild info gives it one.
		/// </summary>
		[Singleton]
		public string ShortCode {
			// Setting this on a lord without guild info creates an empty GuildInfo to hold the
			// code.
			get { return GuildInfo == null ? null : GuildInfo.GuildShortCode; }
			set {
				if (GuildInfo == null) {
					GuildInfo = new GuildInfo();
				}
				GuildInfo.GuildShortCode = value;
			}
		}

		[Singleton]
		public String NameWithGuild {
			get {
				string lordName = Name;
				// Unlike NameWithShortCode, this never adds the kingdom prefix.
				if (!IsSystemAccount && GuildInfo != null) {
					lordName = string.Format("[{0}]{1}", GuildInfo.GuildShortCode, lordName);
				}
				return lordName;
			}
		}

		public static string FormatNameWithShortCode(Continent continent, GuildInfo guild, string name )
		{
			string lordName = name;
			// The continents are compared by reference. On the player's own continent the result
			// is "[ABC]Name", or just the name without a guild. On another continent with
			// KingdomId 12 it is "S12[ABC]Name", or "S12 Name" without a guild.
			if ((object)continent == (object)Player.Current.Continent) {
				if (guild != null) {
					lordName = string.Format("[{0}]{1}", guild.GuildShortCode, name);
				}
			} else if (guild != null) {
				lordName = string.Format("S{0}[{1}]{2}", continent.KingdomId , guild.GuildShortCode, name);
			} else {
				lordName = string.Format("S{0} {1}", continent.KingdomId, name);
			}
			return lordName;
		}

		[Singleton]
		public bool IsSystemAccount {
			get { return UserID == "0"; }
		}

		[Singleton]
		public bool IsSkeletonArmy {
			get { return UserID == StringTable.Lookup(-474682714); }
		}

		[Singleton]
		public bool IsEmperor {
			get {
				return Title == "7908f39192164fe191ab019bbff431f2"
					|| Title == "d8dfc353509b4c18baea9cae35004e1d";
			}
		}

		[Singleton]
		public bool IsCached
		{
			get;
			set;
		}

		[Singleton]
		public bool IsEligibleForTitle {
			// A lord with no title, or with a title missing from the catalog, is eligible.
			// Otherwise the title's tier must be 0.
			get {
				bool retValue = true;
				if (!string.IsNullOrEmpty(Title)) {
					ItemInfo2 form = DataCatalog.Current.FindTitle(Title);
					if (form != null) {
						retValue = form.tier == 0;
					}
				}
				return retValue;
			}
		}

		[Singleton]
		public bool IsMedalVisible {
			get
			{
				bool result = false;
				// The medal shows only when both fields are set and the expiry is still ahead of
				// server time. A parse failure hides it.
				if (!string.IsNullOrEmpty(Medal) && !string.IsNullOrEmpty(MedalExpire)) {
					try {
						DateTime exp = JsonHelper.GetInstance().ParseDateTime(MedalExpire);
						result = exp > ServerClock.GetServerNow();
					} catch {
						result = false;
					}
				}
				return result;
			}
		}

		public void Assign(object instance) {
			// Copies go through the setters, so each changed field raises its notification. Input
			// that is not a LordInfo is ignored, and IsCached is not copied.
			var src = instance as LordInfo;
			if (src != null) {
				UserID = src.UserID;
				Name = src.Name;
				Portrait = src.Portrait;
				Faction = src.Faction;
				Power = src.Power;
				Honor = src.Honor;
				GuildInfo = src.GuildInfo;
				Title = src.Title;
				PortraitID = src.PortraitID;

				Medal = src.Medal;
				MedalExpire = src.MedalExpire;
			}
		}

		/// <summary>
		/// Medal and MedalExpire are left unset.
		/// </summary>
		public static LordInfo FromUser(Player lord) {
			return new LordInfo() {
				UserID = lord.Id,
				Name = lord.Name,
				Portrait = lord.Portrait,
				Faction = lord.Faction,
				Power = lord.Power,
				Honor = lord.Honor,
				GuildInfo = lord.GuildInfo,
				Title = lord.Title,
				PortraitID = lord.PortraitID,
			};
		}

		/// <summary>
		/// The continent id becomes UserID, and a new GuildInfo is built from the member's guild
		/// and rank.
		/// </summary>
		public static LordInfo FromGuildMember(GuildMember member) {
			return new LordInfo() {
				UserID = member.continentId,
				Name = member.Name,
				Portrait = member.Portrait,
				Faction = member.Faction,
				Power = member.Power,
				Honor = member.Honor,
				PortraitID = member.PortraitID,
				GuildInfo = new GuildInfo() {
					GuildID = member.guild.Id,
					GuildName = member.guild.Name,
					GuildShortCode = member.guild.ShortCode,
					GuildRank = member.GuildRank,
				},
			};
		}

		/// <summary>
		/// Two nulls are equal, and one null is unequal. Otherwise lords match by UserID alone.
		/// </summary>
		public static bool IsEqualWithNull(LordInfo lhs, LordInfo rhs) {
			if (lhs == null || rhs == null)
				return lhs == rhs;
			return lhs.UserID == rhs.UserID;
		}

		/// <summary>
		/// Returns null, not an empty list, unless the lord's guild rank is 5.
		/// </summary>
		public System.Collections.Generic.List<ItemInfo2> GetTitles(Continent continent) {
			System.Collections.Generic.List<ItemInfo2> titles = null;
			if (GuildInfo != null && GuildInfo.GuildRank == 5) {
				titles = new System.Collections.Generic.List<ItemInfo2>();
				DataCatalog.Current.AddMatchingItems(titles, continent, GuildInfo);
			}
			return titles;
		}

		/// <summary>
		/// Takes the highest title rarity, for example 4 from rarities 2 and 4. Without titles it
		/// gives 0.
		/// </summary>
		public int GetMaxTitleAuthorization(Continent continent) {
			int authorization = 0;
			var titles = GetTitles(continent);
			if (titles != null) {
				foreach (var form in titles) {
					authorization = System.Math.Max(authorization, form.rarity);
				}
			}
			return authorization;
		}
		#endregion
	}
}
