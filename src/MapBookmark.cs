using System;
using System.Text.RegularExpressions;

/// <summary>
/// Map bookmark.
/// </summary>
public sealed partial class MapBookmark : Mineria.Data.ObservableEntity
{
	/// <summary>
	/// The identifier.
	/// </summary>
	[StringKey("ID")]
	public string Id;

	/// <summary>
	/// The continent code.
	/// </summary>
	[StringKey("A")]
	public string ContinentCode;

	/// <summary>
	/// The x coordinate.
	/// </summary>
	[StringKey("B")]
	public int PosX;

	/// <summary>
	/// The y coordinate.
	/// </summary>
	[StringKey("C")]
	public int PosY;

	/// <summary>
	/// The type and read flags.
	/// </summary>
	[StringKey("D")]
	public int Flags;

	/// <summary>
	/// Backing field for Description; it is written only through _SetProperty so that a change
	/// raises a property notification.
	/// </summary>
	[Singleton]
	string m_Description;

	/// <summary>
	/// Gets the type.
	/// </summary>
	/// <value>The type.</value>
	[Singleton]
	public int Type { get { return (this.Flags & (~128)); } }

	/// <summary>
	/// Gets a value indicating whether this <see cref="MapBookmark"/> is read.
	/// </summary>
	/// <value><c>true</c> if is read; otherwise, <c>false</c>.</value>
	[Singleton]
	public bool IsRead { get { return (this.Flags & 128) > 0; } set {
			// Marking as read is one-way: setting false, or setting true when already read, does
			// nothing. A first read sets bit 128, sends the update to the server and then notifies
			// listeners.
			if (this.IsRead != value && value == true) {
				this.Flags |= 128;
				new BookmarkUpdateRequest().WithRequest((new ContinentRequest { Payload = this }));
				this._NotifyPropertyChanged("IsRead");
			}
		} }

	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	/// <value>The description.</value>
	[StringKey("E")]
	public string Description { get { return this.m_Description; } set { this._SetProperty("Description", ref m_Description, value); } }

	/// <summary>
	/// Gets the chat share message.
	/// </summary>
	/// <value>The chat share message.</value>
	[Singleton]
	public string ChatShareMessage {
		get {
			String result = String.Empty;
			var lRegion = WorldMap.Current.FindContinent(this.ContinentCode);
			if (lRegion != null) {
				string lType = "ShareCHKHeader";

				// Type comes from Flags with the read bit (128) cleared, so a read bookmark keeps
				// its type. For example, Flags 130 gives Type 2 and IsRead true.
				switch (this.Type) {
					case 1:
						lType = "ShareCHKConfig";
						break;
					case 2:
						lType = "ShareCHKCity";
						break;
				}

				// If the continent cannot be found, this property returns an empty string instead
				// of a message.
				result = Localization.Format("ShareCHKMessage", Localization.Get(lType), lRegion.KingdomId, this.PosX, this.PosY);
			}

			return result;
		}
	}

	/// <summary>
	/// Gets the region string.
	/// </summary>
	/// <value>The region string.</value>
	[Singleton]
	public string RegionString {
		get {
			// The coordinates are shifted down by one before the cell is built. CoordinationString
			// passes them unchanged.
			SH.Model.MapCell lCell = SH.Model.MapCell.Create(0, this.PosX - 1, this.PosY - 1, 1, ContinentCode);
			return string.Format("{0}:{1}", lCell.Continent.KingdomId, lCell.Zone);
		}
	}

	/// <summary>
	/// Gets the coordination string.
	/// </summary>
	/// <value>The coordination string.</value>
	[Singleton]
	public string CoordinationString {
		get {
			SH.Model.MapCell lCell = SH.Model.MapCell.Create(0, this.PosX, this.PosY, 1, ContinentCode);
			return string.Format("{0}:K({1},{2})", lCell.Continent.KingdomId, lCell.X, lCell.Y);
		}
	}

	/// <summary>
	/// Extracts the numeric groups of a message.
	/// </summary>
	/// <returns>The matched values.</returns>
	/// <param name="message">Message to be parsed</param>
	public static string[] ExtractMatches(string message)
	{
		// Each match is a single run of digits. The
		// number of matches chooses the branch in ParseEntry.
		Regex wSearch = new Regex("[0-9]+");
		MatchCollection pMatchess = wSearch.Matches(message);
		string[] wStringArray = new string[pMatchess.Count];
		for (int i = 0; i < wStringArray.Length; i++)
		{
			wStringArray[i] = pMatchess[i].Value;
		}
		return wStringArray;
	}

	/// <summary>
	/// Parses a single bookmark entry.
	/// </summary>
	/// <returns>The bookmark, or null.</returns>
	/// <param name="message">Message to be parsed</param>
	/// <param name="type">Type.</param>
	public static MapBookmark ParseEntry(string message, string type)
	{
		MapBookmark wResult;
		var wParam = ExtractMatches(message);
		wResult = null;

		try
		{
			// One value is a zone on the player's own continent. Two values are either faction
			// plus zone ("player") or x,y on the player's continent. Three values are faction, x
			// and y. Any other count gives null.
			switch (wParam.Length)
			{
				case 1:
					wResult = new MapBookmark();
					wResult.ContinentCode = Player.Current.MainCity.Continent.Id;
					var lZoneArea = SH.Model.MapCell.ZoneToSection(Player.Current.MainCity.Continent, int.Parse(wParam[0]));

					var sectionRect = Player.Current.MainCity.Continent.GetAreaAt((int)lZoneArea.X, (int)lZoneArea.Y);

					var scaledSectionRect = sectionRect.Scale(Player.Current.MainCity.Continent.SectionWidth, Player.Current.MainCity.Continent.SectionHeight);
					// For a zone, the bookmark points at the centre of that section, scaled by the
					// section size into cell coordinates.
					wResult.PosX = (int)scaledSectionRect.Center.X;
					wResult.PosY = (int)scaledSectionRect.Center.Y;
					break;

				case 2:
					if (type != null && type == "player")
					{
						int lContinentID = int.Parse(wParam[0]);
						var lContinentSpec = WorldMap.Current.GetContinentByFactionId(lContinentID);
						// If no continent matches the faction id, the result stays null and the
						// entry is dropped.
						if (lContinentSpec != null)
						{
							wResult = new MapBookmark();
							wResult.ContinentCode = lContinentSpec.Id;
							var lZone = SH.Model.MapCell.ZoneToSection(lContinentSpec, int.Parse(wParam[1]));
							var lSectionRect = lContinentSpec.GetAreaAt((int)lZone.X, (int)lZone.Y);
							var lSectionRectScaled = lSectionRect.Scale(lContinentSpec.SectionWidth, lContinentSpec.SectionHeight);
							wResult.PosX = (int)lSectionRectScaled.Center.X;
							wResult.PosY = (int)lSectionRectScaled.Center.Y;
						}
					}
					else
					{
						wResult = new MapBookmark();
						wResult.ContinentCode = Player.Current.MainCity.Continent.Id;
						wResult.PosX = int.Parse(wParam[0]);
						wResult.PosY = int.Parse(wParam[1]);
					}
					break;

				case 3:
					int wContinentID = int.Parse(wParam[0]);
					var wSpec = WorldMap.Current.GetContinentByFactionId(wContinentID);
					if (wSpec != null)
					{
						wResult = new MapBookmark();
						wResult.ContinentCode = wSpec.Id;
						wResult.PosX = int.Parse(wParam[1]);
						wResult.PosY = int.Parse(wParam[2]);
					}
					break;
			}

			if (wResult != null)
			{
				var lRegion = WorldMap.Current.FindContinent(wResult.ContinentCode);
				// Only the upper bounds are checked here. A bookmark outside the continent's width
				// or height is discarded.
				if (wResult.PosX < lRegion.ContinentWidth && wResult.PosY < lRegion.ContinentHeight)
				{
					// The type decides the description: "player" uses the region text, "depth"
					// uses the coordinate text, and anything else, including null, keeps the raw
					// message.
					if (type != null)
					{
						if (type == "player")
						{
							wResult.Description = wResult.RegionString;
						}
						else if (type == "depth")
						{
							wResult.Description = wResult.CoordinationString;
						}
						else
						{
							wResult.Description = message;
						}
					}
					else
					{
						wResult.Description = message;
					}
				}
				else
				{ 
					wResult = null; 
				}
			}
		}
		catch (Exception e)
		{
			DebugLog.LogException(e);
			wResult = null;
		}

		return wResult;
	}


	/// <summary>
	/// Parses a string and generates a list of bookmarks.
	/// </summary>
	/// <returns>The bookmarks.</returns>
	/// <param name="message">Message.</param>
	public static System.Collections.Generic.List<MapBookmark> ParseAll(string message)
	{
		// "depth" matches are collected before "player" matches, so the list follows that order
		// rather than their positions in the message.
		System.Collections.Generic.List<MapBookmark> wResult = new System.Collections.Generic.List<MapBookmark>();
		CollectEntries(wResult, "depth", message);
		CollectEntries(wResult, "player", message);
		return wResult;
	}

	/// <summary>
	/// Collects the bookmarks matching a pattern.
	/// </summary>
	/// <returns>The result list.</returns>
	/// <param name="resultList">Result list.</param>
	/// <param name="regex">Regular expression pattern, also used as the type.</param>
	/// <param name="message">Message.</param>
	static System.Collections.Generic.List<MapBookmark> CollectEntries(System.Collections.Generic.List<MapBookmark> resultList, string regex, string message)
	{
		// The type string is also used as the regex pattern, and each matched substring is parsed
		// on its own.
		Regex wSearch = new Regex(regex);
		MatchCollection wMatches = wSearch.Matches(message);
		foreach(Match match in wMatches)
		{
			var newClickableDPLI = ParseEntry(match.Value, regex);
			if(newClickableDPLI!=null)
			{
				resultList.Add(newClickableDPLI);
			}
		}
		return resultList;
	}

	/// <summary>
	/// Replaces the shortcuts with the default pattern.
	/// </summary>
	/// <returns>The replaced text.</returns>
	/// <param name="message">Message Text.</param>
	public static string ExpandShortcuts(string message)
	{
		return ExpandAllShortcuts(message, StringTable.igx(-474681682));
	}

	/// <summary>
	/// Replaces the shortcuts with the given pattern.
	/// </summary>
	/// <returns>The replaced text.</returns>
	/// <param name="message">Message .</param>
	/// <param name="pattern">Pattern.</param>
	public static string ExpandAllShortcuts(string message, string pattern)
	{
		// "player" shortcuts are replaced first, and "depth" shortcuts are replaced in the result
		// of that step.
		return ReplaceShortcuts(ReplaceShortcuts(message, "player", StringTable.igx(-474681669), pattern), "depth", StringTable.igx(-474681669), pattern);
	}

	/// <summary>
	/// Performs find and replace with the given string.
	/// </summary>
	/// <returns>The replaced text.</returns>
	/// <param name="message">Message.</param>
	/// <param name="pattern">Pattern.</param>
	/// <param name="target">Target.</param>
	/// <param name="replaceWith">Replacement.</param>
	static string ReplaceShortcuts(string message, string pattern, string target, string replaceWith)
	{
		RegexReplaceContext wContext = new RegexReplaceContext();
		wContext.Pattern = pattern;
		wContext.Target = target;
		wContext.Replacement = replaceWith;
		Regex wRegularExpression = new Regex(wContext.Pattern);
		return wRegularExpression.Replace(message, new MatchEvaluator(wContext.ReplaceMatch));
	}

	private sealed partial class RegexReplaceContext
	{
		internal string Pattern;
		internal string Target;
		internal string Replacement;

		internal string ReplaceMatch(Match match)
		{
			return match.Value.Replace(Target, Replacement);
		}
	}
}
