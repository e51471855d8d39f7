/*
 * Chat message entity whose display text is built lazily: a localizable phrase comes first, then a
 * stored translation for the current language, then the source text. Static lists hold world chat
 * and the guild origin list, plus GuildChat and GuildHelp built from it. The first read of
 * GuildChat or GuildHelp subscribes to the origin list; after that, every change rebuilds both
 * lists, with visible help kinds going to GuildHelp and other visible messages to GuildChat.
 * Translation requests are deduplicated by ID in a shared set. Equals and hashing use the ID
 * alone, while IsEquivalentTo compares the data and decides whether a list entry gets replaced.
 */
using System;
using Mineria.GUI;
using UnityEngine;
using SH.Model;
using Mineria.Data;
using System.Collections.Generic;
using System.ComponentModel;
using SH.GUI.Dialog;

public sealed class ChatMessage : global::Mineria.Data.ObservableEntity, System.IComparable<ChatMessage>
{
	[StringKey("ID")]
	public string ID;
	[StringKey("A")]
	public global::SH.Model.LordInfo Sender;
	[StringKey("B")]
	public global::System.DateTime SentAt;
	[StringKey("C")]
	public string SourceMessage;
	[StringKey("D")]
	public int Kind;
	/// <summary>
	/// Filled by the Message getter and emptied by ClearTranslationCache; a null or empty value
	/// means it is rebuilt on the next read.
	/// </summary>
	[Singleton]
	public string CachedText;
	[Singleton]
	private string _payload;
	[Singleton]
	private string _localizableMessage;
	[Singleton]
	private string _originLanguage;
	[Singleton]
	private LabelPair[] _translations;
	[Singleton]
	public bool IsGuildChatEntry;
	/// <summary>
	/// Built from Message by DisplayMessage and emptied together with CachedText by
	/// ClearTranslationCache.
	/// </summary>
	[Singleton]
	private string _cachedDisplayMessageText;
	[Singleton]
	private bool _isSelected;

	/// <summary>
	/// Created lazily by the GuildChat and GuildHelp getters under a lock on s_guildChatOrigin.
	/// </summary>
	private static Mineria.Data.ObservableList<ChatMessage> s_guildChat;
	private static Mineria.Data.ObservableList<ChatMessage> s_guildHelp;
	private static Mineria.Data.ObservableList<ChatMessage> s_worldChat = new Mineria.Data.ObservableList<ChatMessage>();
	private static Mineria.Data.ObservableList<ChatMessage> s_guildChatOrigin = new Mineria.Data.ObservableList<ChatMessage>();
	/// <summary>
	/// IDs already sent by RequestTranslation; every access locks the set itself.
	/// </summary>
	private static HashSet<string> s_requestedTranslations = new HashSet<string>();
	/// <summary>
	/// Set once EnsureOriginObserved has subscribed, so the change handler is attached only once.
	/// </summary>
	private static bool s_isOriginObserved = false;

	[Singleton]
	public string Message
	{
		get
		{
			// An empty cache counts as missing, so a message whose computed text is empty is
			// recomputed on every read.
			if (string.IsNullOrEmpty(CachedText))
			{
				CachedText = SourceMessage;
				// A localizable phrase takes priority; if its JSON fails to deserialize or
				// localize, the source text is kept.
				if (LocalizableMessage != null)
				{
					try
					{
						CachedText = JsonHelper.DeserializeGeneric<global::Mineria.GUI.LocalizedStringPhrase>(LocalizableMessage).Localize();
					}
					catch
					{
						CachedText = SourceMessage;
					}
				}
				else if (GameSettings.isOfflineMode && !GameSettings2.Current.DisableChatTranslation && !IsMyMessage && Translations != null)
				{
					// Stored translations apply only when isOfflineMode is set, translation is not
					// disabled and the sender is not the current player. The first entry whose Key
					// equals the translation language wins; with no match the source text stays.
					for (int i = 0; i < Translations.Length; i++)
					{
						if (Translations[i].Key == GameSettings.TranslationLanguage)
						{
							CachedText = Translations[i].Value;
							break;
						}
					}
				}
			}
			return CachedText;
		}
		// Writes only SourceMessage and leaves CachedText alone, so an already cached text keeps
		// being returned until ClearTranslationCache runs.
		set
		{
			SourceMessage = value;
		}
	}

	// Clear cached message text, so chat translation can update chat message
	public void ClearTranslationCache()
	{
		CachedText = null;
		_cachedDisplayMessageText = null;
		// Raises the change for Message so readers re-read it and rebuild both caches.
		_NotifyPropertyChanged("Message");
	}

	[StringKey("E")]
	public string Payload
	{
		get { return _payload; }
		set { _SetProperty(StringTable.Get(-474678515), ref _payload, value); }
	}

	[StringKey("F")]
	public string LocalizableMessage
	{
		get { return _localizableMessage; }
		set { _SetProperty(StringTable.Get(-474678497), ref _localizableMessage, value); }
	}

	[StringKey("G")]
	public string OriginLanguage
	{
		get { return _originLanguage; }
		set { _SetProperty(StringTable.Get(-474678300), ref _originLanguage, value); }
	}

	[StringKey("H")]
	public LabelPair[] Translations
	{
		get { return _translations; }
		set { _SetProperty(StringTable.Get(-474678327), ref _translations, value); }
	}

	// Is already in specific language or no need to translate
	[Singleton]
	public bool IsTranslated
	{
		get
		{
			// Example: a message from another player with OriginLanguage "en" and translation
			// language "de" counts as untranslated unless Translations holds an entry keyed "de";
			// the loop stops at the first match.
			var isTranslated = IsMyMessage || 
				LocalizableMessage != null || 
				OriginLanguage == GameSettings.TranslationLanguage;
			if (!isTranslated && Translations != null)
				for (int i = 0; i < Translations.Length && !isTranslated; i++)
					isTranslated = Translations[i].Key == GameSettings.TranslationLanguage;
			return isTranslated;
		}
	}

	// Determine if the values of 2 objects are equal in term of data
	public bool IsEquivalentTo(ChatMessage other)
	{
		// other must not be null. Reading Message may fill each side's CachedText, and
		// Translations are compared by their serialized JSON, so separate arrays with equal
		// content match.
		var a = 
			(this.ID == other.ID) &&
			(SH.Model.LordInfo.IsEqualWithNull(this.Sender, other.Sender)) &&
			(this.SentAt == other.SentAt) &&
			(this.Message == other.Message) &&
			(this.Kind == other.Kind) &&
			(this.LocalizableMessage == other.LocalizableMessage) &&
			(this.OriginLanguage == other.OriginLanguage) &&
			(JsonHelper.SerializeGeneric<LabelPair[]>(Translations) == JsonHelper.SerializeGeneric<LabelPair[]>(other.Translations)) &&
			(this.Payload == other.Payload);
		return a;
	}

	// Get help info (properly typed, not cached)
	[Singleton]
	public HelpStatus HelpInfo
	{
		get
		{
			HelpStatus retval = null;
			// Payload is parsed again on each read, so edits to a result persist only when they
			// are serialized back into Payload, as AddHelpReceiver does.
			if (!string.IsNullOrEmpty(this.Payload))
			{
				retval = JsonHelper.DeserializeGeneric<HelpStatus>(this.Payload);
			}
			return retval;
		}
	}

	// Get battle report info (properly typed, not cached)
	[Singleton]
	public ChatReportInfo ReportInfo
	{
		get
		{
			ChatReportInfo retval = null;
			// Only kind 4 yields a report here; other kinds return null even when a payload is
			// present.
			bool isValid = !string.IsNullOrEmpty(this.Payload) && (this.Kind == 4);
			if (isValid)
			{
				retval = JsonHelper.DeserializeGeneric<ChatReportInfo>(this.Payload);
			}
			return retval;
		}
	}

	// Battle report that is not expired can be displayed/replayed.
	[Singleton]
	public bool IsReplayEnabled
	{
		get
		{
			bool retval = false;
			if (Kind == 4)
			{
				ChatReportInfo reportInfo = ReportInfo;
				if (reportInfo != null)
				{
					// Example: with a retention of 7 days, a report stamped on day 10 stays
					// replayable while server time is before day 17.
					retval = (reportInfo.Timestamp.AddDays((double)GameSettings2.Current.ReportRetentionDays) > ServerClock.GetServerNow());
				}
			}
			return retval;
		}
	}

	// Get guild to join from chat message
	[Singleton]
	public Guild GuildToJoin
	{
		get
		{
			Guild result = null;
			if (!string.IsNullOrEmpty(this.Payload))
			{
				result = JsonHelper.DeserializeGeneric<Guild>(this.Payload);
			}
			return result;
		}
	}

	[Singleton]
	public bool IsSystemMessage
	{
		get
		{
			return Sender != null && Sender.IsSystemAccount;
		}
	}

	// Check if it is my message.
	[Singleton]
	public bool IsMyMessage
	{
		get
		{
			return (Sender != null) && Sender.UserID == Player.Current.Id;
		}
	}

	[Singleton]
	public bool IsGuildHelp
	{
		get
		{
			bool retval = false;
			// Kinds 1, 2 and 3 count as help, but IsVisibleTo shows only kinds 1 and 2, so kind 3
			// is left out of both guild lists by the refresh methods.
			switch (Kind)
			{
				case 1:
				case 2:
				case 3:
					retval = true;
					break;
			}
			return retval;
		}
	}

	// Guild help is enabled if not helped yet
	[Singleton]
	public bool IsHelpEnabled
	{
		get
		{
			bool retval = false;
			if (Sender != null && HelpInfo != null)
			{
				// Example: with HelpReceived 4 and Capacity 5, another player's request is enabled
				// until the current player appears among its helpers. HelpInfo is parsed anew for
				// each use here.
				retval = 
					Sender.UserID != Player.Current.Id &&
					HelpInfo.HelpReceived < HelpInfo.Capacity &&
					!HelpInfo.HasHelper(Player.Current.Id);
			}
			return retval;
		}
	}
	
	// Add help info by user ID and update payload
	public void AddHelpReceiver(string userID)
	{
		// Payload must hold help JSON here. A helper already listed is skipped; otherwise the
		// helper array is rebuilt with the new ID at the end and written back through the Payload
		// setter.
		var helpInfo = HelpInfo;
		if (!helpInfo.HasHelper(userID))
		{
			var helpers = new System.Collections.Generic.List<string>();
			if (helpInfo.HelpedBy != null)
			{
				helpers.AddRange(helpInfo.HelpedBy);
			}
			helpers.Add(userID);
			helpInfo.HelpedBy = helpers.ToArray();
			this.Payload = helpInfo.ToJson();
		}
	}

	[Singleton]
	public string DisplayMessage
	{
		get
		{
			if (string.IsNullOrEmpty(_cachedDisplayMessageText))
			{
				// System messages expand all shortcuts, others go through ExpandShortcuts; the
				// result is cached until ClearTranslationCache.
				_cachedDisplayMessageText = IsSystemMessage ? MapBookmark.ExpandAllShortcuts(Message, null) : MapBookmark.ExpandShortcuts(Message);
			}
			return _cachedDisplayMessageText;
		}
	}

	// Check if is selected
	[Singleton]
	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_SetProperty(StringTable.Get(-474680665), ref _isSelected, value);
		}
	}

	// Determine if this item is visible to the specific player
	private bool IsVisibleTo(Player player)
	{
		var retval = false;
		switch (Kind)
		{
			// Kinds 0, 4, 5 and 6 are visible to everyone; any kind not listed, including 3, is
			// hidden.
			case 0:
			case 4:
			case 5:
			case 6:
				retval = true;
				break;
			case 1:
			case 2:
				var helpInfo = this.HelpInfo;
				// A help entry shows only while it has capacity left and LastHelpTime is still
				// ahead of server time, and then only to its sender or to players who have not
				// helped yet.
				if (helpInfo != null && helpInfo.HelpReceived < helpInfo.Capacity && helpInfo.LastHelpTime > ServerClock.GetServerNow())
				{
					if (Sender.UserID == player.Id || !helpInfo.HasHelper(player.Id))
					{
						retval = true;
					}
				}
				break;
		}
		return retval;
	}

	public List<MapBookmark> SplitIntoSegments()
	{
		return MapBookmark.ParseAll(Message);
	}

	public override bool Equals(object obj)
	{
		// Identity is the ID alone, so two instances with the same ID but different contents are
		// equal; IsEquivalentTo is the data comparison.
		var other = obj as ChatMessage;
		if (other != null)
		{
			return ID == other.ID;
		}
		return base.Equals(obj);
	}

	public override int GetHashCode()
	{
		return ID != null ? ID.GetHashCode() : base.GetHashCode();
	}

	public int CompareTo(ChatMessage other)
	{
		// The arguments are swapped so sorting puts newer messages first, for example 12:05 before
		// 12:00.
		return other.SentAt.CompareTo(SentAt);
	}

	public static Mineria.Data.ObservableList<ChatMessage> WorldChat
	{
		get { return s_worldChat; }
	}

	public static Mineria.Data.ObservableList<ChatMessage> GuildChatOrigin
	{
		get { return s_guildChatOrigin; }
	}

	public static Mineria.Data.ObservableList<ChatMessage> GuildChat
	{
		get
		{
			// Reading this property starts the origin subscription; the second null check under
			// the lock keeps two callers from each creating a list.
			EnsureOriginObserved();
			if (s_guildChat == null)
			{
				lock (s_guildChatOrigin)
				{
					if (s_guildChat == null)
					{
						s_guildChat = new Mineria.Data.ObservableList<ChatMessage>();
					}
				}
			}
			return s_guildChat;
		}
	}

	public static void ClearTranslationRequests()
	{
		lock (s_requestedTranslations)
		{
			s_requestedTranslations.Clear();
		}
	}

	public void RequestTranslation()
	{
		if (GameSettings.isOfflineMode && !GameSettings2.Current.DisableChatTranslation)
		{
			bool alreadyRequested = false;
			// The check and the add share one lock so two callers cannot both send for the same
			// ID; the request itself is sent outside the lock.
			lock (s_requestedTranslations)
			{
				alreadyRequested = s_requestedTranslations.Contains(ID);
				if (!alreadyRequested)
				{
					s_requestedTranslations.Add(ID);
				}
			}
			if (!alreadyRequested)
			{
				// The ID goes in firstText and the target language in thirdText. The ID stays in
				// the set afterwards, so it is not requested again until ClearTranslationRequests
				// runs.
				new BulkRequest().WithRequest(new LookupRequest() { firstText = ID, thirdText = GameSettings.TranslationLanguage });
			}
		}
	}

	public static Mineria.Data.ObservableList<ChatMessage> GuildHelp
	{
		get
		{
			EnsureOriginObserved();
			if (s_guildHelp == null)
			{
				lock (s_guildChatOrigin)
				{
					if (s_guildHelp == null)
					{
						s_guildHelp = new Mineria.Data.ObservableList<ChatMessage>();
					}
				}
			}
			return s_guildHelp;
		}
	}

	public static int GuildHelpCount
	{
		get
		{
			int count = 0;
			// Counts only entries the current player can still help with, not every entry in
			// GuildHelp.
			foreach (ChatMessage message in GuildHelp)
			{
				if (message.IsHelpEnabled)
				{
					count++;
				}
			}
			return count;
		}
	}

	private static void EnsureOriginObserved()
	{
		if (!s_isOriginObserved)
		{
			lock (s_guildChatOrigin)
			{
				if (!s_isOriginObserved)
				{
					s_guildChatOrigin.PropertyChanged += OnGuildChatOriginChanged;
					s_isOriginObserved = true;
				}
			}
		}
	}

	public static void MergeIntoList(Mineria.Data.ObservableList<ChatMessage> list, Dictionary<string, ChatMessage> updates)
	{
		// Replaces an entry whose ID is in updates when its data differs and keeps an equivalent
		// one in place. It removes matched IDs from updates as a side effect, removes nothing from
		// list, and appends the rest without sorting.
		for (int i = 0; i < list.Count; i++)
		{
			var current = list[i];
			if (updates.ContainsKey(current.ID))
			{
				var updated = updates[current.ID];
				if (!current.IsEquivalentTo(updated))
				{
					list[i] = updated;
				}
				updates.Remove(current.ID);
			}
		}
		if (updates.Count > 0)
		{
			list.AddRange(updates.Values);
		}
	}

	public static void RefreshGuildHelp()
	{
		var helps = new Dictionary<string, ChatMessage>();
		// IDs in GuildChatOrigin must be unique, since Dictionary.Add throws on a repeat. Only the
		// help list is rebuilt here.
		foreach (ChatMessage message in GuildChatOrigin)
		{
			if (message.IsVisibleTo(Player.Current) && message.IsGuildHelp)
			{
				helps.Add(message.ID, message);
			}
		}
		SyncList(GuildHelp, helps);
	}

	private static void RefreshGuildLists()
	{
		var chats = new Dictionary<string, ChatMessage>();
		var helps = new Dictionary<string, ChatMessage>();
		foreach (ChatMessage message in GuildChatOrigin)
		{
			if (message.IsVisibleTo(Player.Current))
			{
				if (message.IsGuildHelp)
				{
					helps.Add(message.ID, message);
				}
				else
				{
					// Marks non-help entries as guild chat entries; nothing here clears the flag.
					message.IsGuildChatEntry = true;
					chats.Add(message.ID, message);
				}
			}
		}
		SyncList(GuildChat, chats);
		SyncList(GuildHelp, helps);
	}

	private static void SyncList(Mineria.Data.ObservableList<ChatMessage> list, Dictionary<string, ChatMessage> updates)
	{
		var removed = new List<ChatMessage>();
		// An entry is kept only if its ID is in updates and it is still visible, and it is
		// replaced when the data differs. All other entries are removed together after the loop,
		// so indices stay valid while iterating. An entry removed for lost visibility keeps its ID
		// in updates, so the new instance is appended instead.
		for (int i = 0; i < list.Count; i++)
		{
			var current = list[i];
			if (updates.ContainsKey(current.ID))
			{
				if (current.IsVisibleTo(Player.Current))
				{
					var updated = updates[current.ID];
					if (!current.IsEquivalentTo(updated))
					{
						list[i] = updated;
					}
					updates.Remove(current.ID);
				}
				else
				{
					removed.Add(current);
				}
			}
			else
			{
				removed.Add(current);
			}
		}
		if (removed.Count > 0)
		{
			list.RemoveRange(removed);
		}
		// New IDs are appended and the whole list is re-sorted newest first; when nothing is
		// added, the existing order is left as it was.
		if (updates.Count > 0)
		{
			list.AddRange(updates.Values);
			list.Sort();
		}
	}

	/// <summary>
	/// Any property change on the origin list triggers a full rebuild of both guild lists.
	/// </summary>
	private static void OnGuildChatOriginChanged(object sender, PropertyChangedEventArgs e)
	{
		RefreshGuildLists();
	}
}
