/*
 * Fills a lord profile panel from a LordInfo snapshot and an optional Player, and keeps it in step
 * with that player while it raises PropertyChanged. The constructor sizes and places the
 * "LordInfo" widget from the manual screen size, wires the button handlers, then loads the lord
 * info and player held by the parent dialog. SetLordInfo and SetPlayer both end in
 * RefreshLordInfoWidget. That method redraws the portrait, faction button, name ribbon, scores,
 * arena block, medals, title badge and message label, then resets the anchors. Medal badge
 * controls belong to the panel and are destroyed on each refresh and on dispose. Small nested
 * context classes carry the panel or grid into deferred and click callbacks.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using SH.GUI.Dialog;

public sealed partial class LordInfoPanel : UIControl
{
	/// <summary>
	/// The parent cast with `as`, so this is null when the parent is not a LordProfileDialog; the
	/// constructor reads the first lord info and player from it.
	/// </summary>
	private LordProfileDialog _parentDialog;
	private LordInfo _lordInfo;
	/// <summary>
	/// Badge controls built by UpdateMedals, one per medal; ClearMedals destroys them and empties
	/// the list.
	/// </summary>
	private List<PrefabSlotControl> _myMedalBadges;
	/// <summary>
	/// Player whose PropertyChanged this panel listens to; it may be null, and then only _lordInfo
	/// drives the display.
	/// </summary>
	private Player _user;

	public LordInfoPanel(GameObject uiObject, UIDialog parentDialog) : base("ArenaWorldCupGroupLordMiniprofile", uiObject)
	{
		_parentDialog = parentDialog as LordProfileDialog;
		_myMedalBadges = new List<PrefabSlotControl>();
		Vector2 windowSize = AppEnvironment.GetManualScreenSize();

		UIWidget medalTable = UIObject.GetChild<UIWidget>("LordInfo");
		// The table is the screen width less 580, e.g. a manual width of 1920 gives 1340.
		medalTable.width = (int)(windowSize.x - 580);
		// Centres the table vertically with a 128 margin and shifts it down by 90; with a screen
		// height of 1080 and a widget height of 600 this gives (1080-600-128)/2-90 = 86.
		medalTable.transform.localPosition = new Vector3(0, (windowSize.y - medalTable.height - 128) / 2 - 90, 0);

		//InitializeButtons
		UIObject.GetEventListener("ExitButton").onClick = OnExitButtonClick;
		UIObject.GetChild("HonorPowers", "HonourScore", "Emblem").GetEventListener().onClick = OnOptionsMessageButtonClick;
		UIObject.GetChild("HonorPowers", "PowerBox", StringTable.igx(-474648452)).GetEventListener().onClick = OnOptionsChangeTitleButtonClick;

		// Runs last, after the handlers are wired, so the first refresh finds the whole widget
		// tree ready.
		SetLordInfo(_parentDialog.GetLordInfo(), _parentDialog.GetPlayerState());
	}

	protected Player GetPlayer()
	{
		return _user;
	}

	protected void SetPlayer(Player user)
	{
		// Reference comparison, so setting the same player again neither resubscribes nor
		// refreshes.
		if ((object)_user != (object)user)
		{
			if (_user != null)
			{
				// Unhooks the previous player so its later changes no longer reach this panel.
				_user.PropertyChanged -= OnUserPropertyChanged;
			}
			_user = user;
			if (_user != null)
			{
				_user.PropertyChanged += OnUserPropertyChanged;
				// A non-null player replaces _lordInfo with a snapshot built from that player;
				// with null, the previous _lordInfo is kept.
				_lordInfo = LordInfo.FromUser(_user);
			}
			RefreshLordInfoWidget();
		}
	}

	private void OnUserPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Change events can still arrive after disposal, so they are ignored once the base marks
		// the panel disposed.
		if (!_isDisposed)
		{
			// Any property change rebuilds the whole snapshot and redraws everything, whichever
			// property it was.
			_lordInfo = LordInfo.FromUser(_user);
			RefreshLordInfoWidget();
		}
	}

	public void SetLordInfo(LordInfo info, Player user)
	{
		// The passed info only survives when the player is null or unchanged; a new non-null
		// player makes SetPlayer overwrite it with LordInfo.FromUser. In that case the widget is
		// also refreshed twice, once inside SetPlayer and once below.
		_lordInfo = info;
		SetPlayer(user);
		RefreshLordInfoWidget();
	}

	//This method sets the data on the view
	private void UpdateLordNamePowerScore(GameObject namepowerRibbon)
	{
		namepowerRibbon.GetChild<UILabel>("Name", "NameText").text = _lordInfo.Name;
		namepowerRibbon.GetChild<UILabel>("Kingdom", "NameText").text = _lordInfo.FactionName;
		namepowerRibbon.GetChild<UILabel>("PvProom", "NameText").text = _lordInfo.Continent.KingdomNameWithID;
		namepowerRibbon.GetChild<UISprite>("Kingdom", "Emblem").spriteName = _lordInfo.FactionSymbol;
		UILabel guildName = namepowerRibbon.GetChild<UILabel>(StringTable.igx(-474639587), "NameText");
		UILabel guildRank = namepowerRibbon.GetChild<UILabel>(StringTable.igx(-474639887), "NameText");
		UISprite rankIcon = namepowerRibbon.GetChild<UISprite>(StringTable.igx(-474639887), StringTable.igx(-474648499));
		GameObject guildEmblem = namepowerRibbon.GetChild(StringTable.igx(-474639587), StringTable.igx(-474639909));
		// With a guild the name and rank are shown in gold and white at x 290 with the emblem and
		// rank icon. Without one both labels show the same localized placeholder in light gray at
		// 0.6 alpha at x 228, and the icons are hidden.
		if (_lordInfo.GuildInfo != null)
		{
			guildName.text = StringTable.igx(-474648495) + _lordInfo.GuildInfo.NameWithShortCode + StringTable.igx(-474648529);
			guildName.color = GameViewHelper.GetGoldColor();
			guildName.transform.localPosition = new Vector3(290, 0, 0);
			guildEmblem.SetActive(true);
			new EmblemView(guildEmblem).SetEmblem(Emblem.FromPacked(_lordInfo.GuildInfo.CoA));
			rankIcon.gameObject.SetActive(true);
			rankIcon.spriteName = _lordInfo.GuildInfo.GuildRankIcon;
			guildRank.text = Guild.GetRankName(_lordInfo.GuildInfo.GuildRank);
			guildRank.color = Color.white;
			guildRank.transform.localPosition = new Vector3(290, 0, 0);
			// Clicking the guild entry opens that guild; the else branch clears the handler so a
			// guildless lord does not keep a handler set by an earlier refresh.
			namepowerRibbon.GetChild(StringTable.igx(-474639587)).GetEventListener().onClick = OnKingdomButtonClick;
		}
		else
		{
			guildName.text = Localization.Get(StringTable.igx(-474648539));
			guildName.color = new Color(GameViewHelper.GetLightGrayColor().r, GameViewHelper.GetLightGrayColor().g, GameViewHelper.GetLightGrayColor().b, 0.6f);
			guildName.transform.localPosition = new Vector3(228, 0, 0);
			guildEmblem.SetActive(false);
			rankIcon.gameObject.SetActive(false);
			guildRank.text = Localization.Get(StringTable.igx(-474648539));
			guildRank.color = new Color(GameViewHelper.GetLightGrayColor().r, GameViewHelper.GetLightGrayColor().g, GameViewHelper.GetLightGrayColor().b, 0.6f);
			guildRank.transform.localPosition = new Vector3(228, 0, 0);
			namepowerRibbon.GetChild(StringTable.igx(-474639587)).GetEventListener().onClick = null;
		}
	}

	//Updates the score.
	private void UpdateScore(GameObject scoreObject)
	{
		// "N0" prints a whole number with group separators, e.g. 1234567 becomes "1,234,567" under
		// an English culture.
		scoreObject.GetChild<UILabel>("HonourScore", "ScoreLabel").text = _lordInfo.Honor.ToString("N0");
		// The power bar is always left empty; only the number and level label carry the value.
		scoreObject.GetChild<UISlider>("PowerBox", "PowerBar").value = 0;
		scoreObject.GetChild<UILabel>("PowerBox", "PowerBar", "ScoreLabel").text = _lordInfo.Power.ToString("N0");
		// The level shown in the tag is computed from the power value, not read from the snapshot.
		scoreObject.GetChild<UILabel>("PowerBox", "PowerTag").text = TextHelper.FormatLocalized("$GUI_Plunder_Worldcup_Power_Label", Player.ComputeLevel(_lordInfo.Power));
	}

	private void UpdateArenaInfo(GameObject arenaObject)
	{
		// Hidden first, and shown only when every check below passes, so stale arena data never
		// stays visible.
		arenaObject.SetActive(false);
		if (_user != null && _user.IsArenaSignedUp && _user.ElapsedArenaTime > 0 && _user.Continent.Details != null && !string.IsNullOrEmpty(_user.Continent.Details.jpf))
		{
			Continent continent = WorldMap.Current.FindContinent(_user.Continent.Details.jpf);
			// A jpk of 0 keeps the block hidden; otherwise jpk picks the icons, and the score
			// label is only written when jpk is 1, leaving its old text for other values.
			if (continent != null && continent.Details.jpk != 0)
			{
				arenaObject.SetActive(true);
				arenaObject.GetChild<UISprite>(StringTable.igx(-474643705), "Emblem").spriteName = BattleReport.GetPointsIcon(continent.Details.jpk);
				arenaObject.GetChild<UILocalize>(StringTable.igx(-474643705), "PowerTag").key = BattleReport.GetSideIcon(continent.Details.jpk);
				if (continent.Details.jpk == 1)
				{
					arenaObject.GetChild<UILabel>(StringTable.igx(-474643705), "ScoreLabel").text = _user.ArenaPoints.ToString("N0");
				}
			}
		}
	}

	private void ClearMedals()
	{
		for (int i = 0; i < _myMedalBadges.Count; i++)
		{
			// DestroyAndClear takes a ref, so each entry is copied to a local first; the list
			// itself is emptied afterwards.
			PrefabSlotControl medal = _myMedalBadges[i];
			ResourceHelper.DestroyAndClear(ref medal);
		}
		_myMedalBadges.Clear();
	}

	private void UpdateMedals(GameObject medalsButton)
	{
		// Old badges are removed before the medal check, so a player with no medals ends with the
		// block hidden and no badges.
		medalsButton.SetActive(false);
		ClearMedals();
		if (_user != null && _user.Medals != null && _user.Medals.Length > 0)
		{
			GridContext context = new GridContext();
			medalsButton.SetActive(true);
			GameObject table = medalsButton.GetChild("MedalsTable");
			for (int i = 0; i < _user.Medals.Length; i++)
			{
				PrefabSlotControl medal = new PrefabSlotControl(table);
				medal.UIObject.name = string.Format("SmallMedalBadge{0}", i);
				medal.SetItem(_user.Medals[i]);
				_myMedalBadges.Add(medal);
			}
			Vector2 windowSize = AppEnvironment.GetManualScreenSize();
			context.Grid = table.GetComponent<UIGrid>();
			// Columns come from the screen width less 720, e.g. (1920-720)/256 = 4.68, so 4 per
			// line; Mathf.Max keeps at least one column on narrow screens.
			context.Grid.maxPerLine = Mathf.Max(1, (int)((windowSize.x - 720) / context.Grid.cellWidth));
			// Rows are rounded up, e.g. 9 medals at 4 per line give 3 lines.
			int lines = Mathf.CeilToInt(_myMedalBadges.Count / (float)context.Grid.maxPerLine);

			UIWidget background = medalsButton.GetComponent<UIWidget>();
			// Reads the arena block's state set by UpdateArenaInfo, which RefreshLordInfoWidget
			// runs just before this method. With the block shown and 3 lines, the background spans
			// from -760 down to -760-768-60 = -1588.
			if (UIObject.GetChild("LordInfo", StringTable.igx(-474648350)).activeSelf)
			{
				background.topAnchor.Set(1,-760); 
				background.bottomAnchor.Set(1,-760-256*lines-60);
			}
			else
			{
				background.topAnchor.Set(1,-630); 
				background.bottomAnchor.Set(1,-630-256*lines-60);
			}

			UIWidget bottomBackground = UIObject.GetChild<UIWidget>("BottomRibbon");
			// Keeps the bottom ribbon 10 units below the medal background.
			bottomBackground.bottomAnchor.Set(0,background.bottomAnchor.absolute-10);
			// The grid is repositioned through UpdateManager.BeginInvoke rather than here; the
			// context holds the grid for that call.
			UpdateManager.BeginInvoke(context.OnGridUpdate);
		}
	}

	private void RefreshLordInfoWidget()
	{
		// Captures the panel and the "LordInfo" container for the click handlers set below.
		RefreshContext context = new RefreshContext();
		context.Owner = this;
		context.Container = UIObject.GetChild("LordInfo");
		context.Container.GetChild<UIPrefabLoader>("CardMini/PlayerModel").Prefab = _lordInfo.PortraitPrefab;
		// While the homeland is under guild war the faction button is hidden and keeps whatever
		// handler it had.
		if (_lordInfo.Homeland.IsUnderGuildWar)
		{
			context.Container.GetChild("CardMini/KingdomButton").SetActive(false);
		}
		else
		{
			context.Container.GetChild("CardMini/KingdomButton").SetActive(true);
			context.Container.GetChild<UIPrefabLoader>("CardMini/KingdomButton").Prefab = _lordInfo.FactionIcon;
			context.Container.GetChild<UILabel>("CardMini/KingdomButton", "NameText").text = _lordInfo.FactionName;
			context.Container.GetChild("CardMini/KingdomButton").GetEventListener().onClick = context.OnKingdomClick;
		}
		// UpdateArenaInfo must stay before UpdateMedals, because the medal layout reads whether
		// the arena block is active.
		UpdateLordNamePowerScore(UIObject.GetChild("LordInfo", "NamePowerRibbon"));
		UpdateScore(UIObject.GetChild("LordInfo", "HonorPowers"));
		UpdateArenaInfo(UIObject.GetChild("LordInfo", StringTable.igx(-474648350)));
		UpdateMedals(UIObject.GetChild("LordInfo", "Medals"));

		//Title
		if (string.IsNullOrEmpty(_lordInfo.Title))
		{
			// With no title the badge is hidden and the LordInfo widget gets fixed top and bottom
			// anchors.
			UIObject.GetChild("Badges/Title").SetActive(false);
			UIWidget cardmini = UIObject.GetChild<UIWidget>("LordInfo");
			cardmini.topAnchor.Set(1,-52);
			cardmini.bottomAnchor.Set(1,-32);
		}
		else
		{
			// When no item matches the title, the raw title text is shown and the two icon prefabs
			// keep their previous value.
			ItemInfo2 newTitle = ItemInfo2.Find(_lordInfo.Title);
			UIObject.GetChild("Badges/Title").SetActive(true);
			UILabel title = UIObject.GetChild<UILabel>("Badges/Title", "PowerTag");
			// The item's name key is a format string, filled with the kingdom name and ID.
			title.text = newTitle != null? string.Format(Localization.Get(newTitle.nameKey),_lordInfo.Continent.KingdomNameWithID): _lordInfo.Title;
			if (newTitle != null)
			{
				UIObject.GetChild<UIPrefabLoader>("Badges/Title", StringTable.igx(-474648321)).Prefab = newTitle.IconUI;
				UIObject.GetChild<UIPrefabLoader>("Badges/Title", StringTable.igx(-474648369)).Prefab = newTitle.IconUI;
			}

			Vector2 windowSize = AppEnvironment.GetManualScreenSize();

			UIWidget cardmini = UIObject.GetChild<UIWidget>("LordInfo");
			// Same centring as the constructor, moved a further 105 down to make room for the
			// title badge.
			cardmini.transform.localPosition = new Vector3(0, (windowSize.y - cardmini.height - 128) / 2 - 90 - 105, 0);

			UIWidget medals = UIObject.GetChild<UIWidget>("BottomRibbon");
			medals.topAnchor.Set(0, cardmini.topAnchor.absolute + 190);

			//Prize Bonus
			string prizeBonus = newTitle != null ? newTitle.BonusDescription : null;
			// A bonus text sets the PowerTag's bottom anchor 12 below the middle of its target;
			// without one the text is cleared and the anchor sits 8 above the bottom.
			if (!string.IsNullOrEmpty(prizeBonus))
			{
				UIObject.GetChild<UILabel>("Badges/Title", "ShortText").text = prizeBonus;
				cardmini = UIObject.GetChild<UIWidget>("Badges/Title", "PowerTag");
				cardmini.bottomAnchor.Set(0.5f,-12);
			}
			else
			{
				UIObject.GetChild<UILabel>("Badges/Title", "ShortText").text = string.Empty;
				cardmini = UIObject.GetChild<UIWidget>("Badges/Title", "PowerTag");
				cardmini.bottomAnchor.Set(0f, 8);
			}
		}

		if (_user != null)
		{
			// The message label shows the player's own message, or the placeholder when it is
			// empty.
			UpdateAllyButton(context.Container.GetChild<UILabel>("SendMessage/MessageButton", "Emblem", "PowerTag"), _user.Message);

			// The message and title buttons get handlers only on the current player's own profile.
			if (_user.Id == Player.Current.Id)
			{
				context.Container.GetEventListener("SendMessage/MessageButton").onClick = context.OnMessageClick;
				context.Container.GetEventListener("SendMessage/ChangeTitleButton").onClick = context.OnChangeTitleClick;
			}
		}
		else
		{
			UpdateAllyButton(context.Container.GetChild<UILabel>("SendMessage/MessageButton", "Emblem", "PowerTag"), null);
		}

		// Runs after every anchor change above so the new anchors are applied together.
		WidgetLayoutHelper.ResetAnchors(UIObject);
	}

	private void UpdateAllyButton(UILabel button, string message)
	{
		// A null or empty message shows the localized placeholder in light gray; otherwise the
		// message is shown in blue.
		if (string.IsNullOrEmpty(message))
		{
			button.text = Localization.Get(StringTable.igx(-474648539));
			button.color = GameViewHelper.GetLightGrayColor();
		}
		else
		{
			button.text = message;
			button.color = GameViewHelper.GetBlueColor();
		}
	}

	protected override void _DisposeInternal()
	{
		ClearMedals();
		// Unhooks the player; when one was set, SetPlayer also runs one last refresh with the
		// current lord info before the base disposal.
		SetPlayer(null);
		base._DisposeInternal();
	}

	private void OnExitButtonClick(GameObject sender)
	{
		// Converts the button's world position to screen space in manual units, then builds a 200
		// by 200 rect centred on it.
		Vector3 worldCoords = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position)/AppEnvironment.GetManualScale();
		// The current player's own profile opens the item use dialog; anyone else's opens the lord
		// action dialog for this lord.
		if (_lordInfo.UserID == Player.Current.Id)
		{
			ItemUseDialog.CreateDialog2(new Rect(worldCoords.x-100, worldCoords.y-100,200,200));
		}
		else
		{
			LordActionDialog3.ShowLordActions(new Rect(worldCoords.x-100, worldCoords.y-100,200,200), _lordInfo);
		}
	}

	private static void OnOptionsMessageButtonClick(GameObject sender)
	{
		MessageDialog4.Create(Localization.Get("$GUI_Plunder_Worldcup_EnterMiniBio_Title"), Localization.Get("$GUI_Plunder_Worldcup_EnterMiniBio_Message"));
	}

	private static void OnOptionsChangeTitleButtonClick(GameObject sender)
	{
		MessageDialog4.Create(Localization.Get("$GUI_Plunder_Worldcup_ChangedTitle_Title"), Localization.Get("$GUI_Plunder_Worldcup_ChangedTitle_Message"));
	}

	private void OnKingdomButtonClick(GameObject sender)
	{
		// Reads GuildInfo.GuildID, so it expects a guild; the ribbon only gets this handler when
		// GuildInfo is set.
		GuildDialog.LoadAndShow(_lordInfo.GuildInfo.GuildID, (DisposableObject)this);
	}

	private sealed partial class GridContext
	{
		internal UIGrid Grid;

		/// <summary>
		/// Called through UpdateManager.BeginInvoke once the medal badges are in place.
		/// </summary>
		internal void OnGridUpdate()
		{
			Grid.Reposition();
		}
	}

	private sealed partial class RefreshContext
	{
		/// <summary>
		/// Lets handlers set during a refresh reach the panel and its container.
		/// </summary>
		internal GameObject Container;
		internal LordInfoPanel Owner;

		internal void OnKingdomClick(GameObject sender)
		{
			Owner.OnKingdomButtonClick(sender);
		}

		internal void OnMessageClick(GameObject sender)
		{
			OnOptionsMessageButtonClick(sender);
		}

		internal void OnChangeTitleClick(GameObject sender)
		{
			OnOptionsChangeTitleButtonClick(sender);
		}

		private sealed class InputContext
		{
			internal UIInput Input;
			internal RefreshContext Parent;
		}
	}
}

public sealed partial class BadgeFactory2 : IVirtualizedBadgeFactory
{
	/// <summary>
	/// Display mode applied to every badge this factory creates.
	/// </summary>
	private PrefabLabelControl.BadgeSourceData _badgeSource;
	private bool _countHidden;
	/// <summary>
	/// Receives the badge that was clicked.
	/// </summary>
	private ValueCallback<BadgeItemControl> _callback;

	public BadgeFactory2(PrefabLabelControl.BadgeSourceData badgeSource, bool countHidden, ValueCallback<BadgeItemControl> callback)
	{
		_badgeSource = badgeSource;
		_countHidden = countHidden;
		_callback = callback;
	}

	/// <summary>
	/// Each created badge starts selected, takes the factory's display mode and count setting, and
	/// gets a context that reports its own clicks.
	/// </summary>
	public IVirtualizedBadge Create(GameObject landmark)
	{
		BadgeCreateContext context = new BadgeCreateContext();
		context.Factory = this;
		context.Badge = new BadgeItemControl(landmark);
		context.Badge.SetDisplayMode(_badgeSource);
		context.Badge.SetSelected(true);
		context.Badge.SetCountHidden(_countHidden);
		context.Badge.UIObject.GetEventListener().onClick = context.OnBadgeClick;
		return context.Badge;
	}

	private sealed partial class BadgeCreateContext
	{
		internal BadgeItemControl Badge;
		internal BadgeFactory2 Factory;

		internal void OnBadgeClick(GameObject sender)
		{
			// Passes the exact badge instance clicked, not the landmark object.
			Factory._callback(Badge);
		}
	}
}
