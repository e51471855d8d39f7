/*
 * Builds several game screens and data types. A full-screen grid dialog builds tappable badges
 * from a bit mask and sends each tap to another dialog. A map action checks a relocation and
 * confirms it by choosing an item. A troop dialog moves units between a scanned pool and a queue,
 * within space, slot, resource and energy limits. Data classes read string-keyed fields: bonuses
 * stored in thousandths, map sectors that merge terrain cells with server cells, receipts and loot
 * records. The file also has three fixed server requests, a list row for a ServerRecord, and a
 * key-value editor that writes back when it closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SH.Model;

/// <summary>
/// Grid dialog of ArmyInfoPanel badges. Which badges appear depends on bits of the dialog type,
/// packed with the lord into LordActionArgs and unpacked by _InitializeBadges.
/// </summary>
public sealed class LordActionDialog : ControlGridDialog {
	/// <summary>
	/// Opens a blue full-screen host and hosts a new dialog in it through Show.
	/// </summary>
	static public LordActionDialog ShowFullScreen(int dialogType, SH.Model.LordInfo info) {
		SH.GUI.Dialog.FullScreenDialog d = SH.GUI.Dialog.FullScreenDialog.ShowBlue();
		return Show(d, dialogType, info);
	}
	static public LordActionDialog Show(Mineria.GUI.IHostingDialog host, int dialogType, SH.Model.LordInfo info) {
		// The LordActionArgs object passed here is the param that _InitializeBadges later casts
		// and unpacks.
		LordActionDialog d = CreateDialog<LordActionDialog>(host, "Page/MyOrientPage-content", new LordActionArgs() { Flags = dialogType, Info = info });
		host.HostDialog(d);
		return d;
	}

	/// <summary>
	/// Rebuilds the same page from the stored _param, so going back restores the same flags and
	/// lord.
	/// </summary>
	private Mineria.GUI.IHostedDialog createDialog(Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog dialog) {
		return CreateDialog<LordActionDialog>(host, "Page/MyOrientPage-content", _param);
	}

	/// <summary>
	/// Each read builds a new go-back action around createDialog. It relies on _param, which is set
	/// once _InitializeBadges has run.
	/// </summary>
	public override Mineria.GUI.IHostedDialogBackAction BackAction {
		get { return new Mineria.GUI.SimpleGoBackAction(createDialog, GetType()); }
	}

	private int _type;
	private SH.Model.LordInfo _lord;

	private LordActionArgs _param;
	/// <summary>
	/// Badges are added in a fixed order of bits: 16, 4, 2, 1, 8, 64, 32. For example, Flags 5 (4 +
	/// 1) gives the bit-4 badge, then the bit-1 badge. Flags 64 alone gives two badges.
	/// </summary>
	protected override void _InitializeBadges(GameObject container, object param) {
		// A param that is not a LordActionArgs makes this cast throw InvalidCastException.
		_param = (LordActionArgs)param;
		_type = _param.Flags;
		_lord = _param.Info;

		SetTitle(Localization.Get("PageTitle34"));

		layoutMode = GridLayoutMode.Default;
		stretchCells = true;
		isLocked = false;
		hasResourceHeader = false;

		// One variable is reused by every block. Each block creates its own panel and adds it to
		// controls before the next block overwrites the variable.
		ArmyInfoPanel badge = null;

		// Bit 16 alone also depends on a player setting; when the shop is disabled, this badge is
		// skipped even if the bit is set.
		if ((_type & 16) > 0 && !Player.Current.ShopDisabled) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PresentActivity0"));
			// Only this badge and the bit-4 badge rescale their prefab loader; the others keep the
			// prefab's own scale.
			badge.UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>().Scale = Vector3.one * 0.4f;
			badge.SetPrefab("Page/images/capsule");
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = switchTo;

			// 获取当前激活的一个特惠活动，显示在icon下面 //
			string countDownText = null;
			// Holds the highest SlotIndex seen so far. Starting at -1 lets an offer with SlotIndex
			// 0 qualify. Among unexpired offers with a banner key, the largest SlotIndex wins;
			// because the test is strict, a tie keeps the earlier offer.
			int latestEndDate = -1;
			foreach (ShopOffer act in ShopOffers.Current.offers)
			{
				if (!act.IsExpired && !string.IsNullOrEmpty(act.BannerKey) && act.SlotIndex > latestEndDate)
				{
					latestEndDate = act.SlotIndex;
					countDownText = Localization.Get(act.BannerKey);
				}
			}
			if (string.IsNullOrEmpty(countDownText) && ShopOffers.Current.IsAnySaleEventActive)
			{// 当大家都过期后，取不到任何活动的时候，打超值特惠的烂标签 //
				countDownText = Localization.Get("principalAgreement2");
			}
			// The countdown container is switched on only when some text was found; otherwise it
			// keeps the prefab's state.
			if (!string.IsNullOrEmpty(countDownText))
			{
				badge.UIObject.GetChild("Countdown/ShadowContainer").SetActive(true);
				badge.UIObject.GetChild<UILabel>("Countdown/ShadowContainer", "RemainingTimeLabel").text = countDownText;
			}
			controls.Add(badge);
		}

		if ((_type & 4) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle35"));
			badge.UIObject.GetComponent<Mineria.GUI.UIPrefabLoader>().Scale = Vector3.one * 0.46f;
			badge.SetPrefab("Page/images/orient");
			// The badge count shows the coin count for the player's main city.
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetCoinCount(Player.Current.MainCity));
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToMyProvince;
			controls.Add(badge);
		}

		if ((_type & 2) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle36"));
			badge.SetPrefab("Page/images/meminfo");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetGemCount(Player.Current.MainCity));
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToMainCityInfo;

			controls.Add(badge);
		}

		if ((_type & 1) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle37"));
			badge.SetPrefab("Page/images/marchinfo");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetOtherCount(Player.Current.MainCity));
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToMarchInfo;
			controls.Add(badge);
		}

		if ((_type & 8) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle38"));
			badge.SetPrefab("Page/images/barrack");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetResourceTotal());
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToBarrackAdvanceLine;
			controls.Add(badge);
		}

		// Bit 64 adds two badges. Their counts use attribute 2 and attribute 6, the same numbers
		// the two tap handlers pass to ItemSelectionDialog.
		if ((_type & 64) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle39"));
			badge.SetPrefab("Page/images/train");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetAttributeCount(2));
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToBarrackTrain;
			controls.Add(badge);
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle40"));
			badge.SetPrefab("Page/images/cure");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetAttributeCount(6));
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToBarrackCure;
			controls.Add(badge);
		}

		if ((_type & 32) > 0) {
			badge = new ArmyInfoPanel(container);
			badge.SetLabelText(Localization.Get("PageTitle41"));
			badge.SetPrefab("Page/images/tech");
			badge.DetailView.SetBadgeCount(ResourceStock.Current.GetBuffTotal());
			MineriaExtensions.GetEventListener(badge.UIObject).onClick = GoToTechAdvanceLine;
			controls.Add(badge);
		}
	}

	private void switchTo(GameObject go) {
		SH.GUI.Dialog.ShopDialog.Show(_host);
	}

	/// <summary>
	/// The three CityBuildingDialog handlers differ only in the integer passed: 1 here, 2 and 0
	/// below.
	/// </summary>
	private void GoToMyProvince(GameObject go) {
		CityBuildingDialog.ShowDialog(_host, 1);
	}

	private void GoToMainCityInfo(GameObject go) {
		CityBuildingDialog.ShowDialog(_host, 2);
	}

	private void GoToMarchInfo(GameObject go) {
		CityBuildingDialog.ShowDialog(_host, 0);
	}

	/// <summary>
	/// Uses the _lord stored by _InitializeBadges, as do the other lord-based handlers.
	/// </summary>
	private void GoToBarrackAdvanceLine(GameObject go) {
		SymbolManager.GotoTarget(_host, _lord);
	}

	private void GoToBarrackTrain(GameObject go) {
		// Opens item selection for category 2 with -1 and the Shop source; the cure handler below
		// passes 6 instead.
		ItemSelectionDialog.Create(_host, 2, -1, _lord, ItemActionDialog2.ItemSource.Shop);
	}

	private void GoToBarrackCure(GameObject go) {
		ItemSelectionDialog.Create(_host, 6, -1, _lord, ItemActionDialog2.ItemSource.Shop);
	}

	private void GoToTechAdvanceLine(GameObject go) {
		LordBadgeDialog.ShowLordDialog(_host, _lord, ItemActionDialog2.ItemSource.Shop);
	}

	/// <summary>
	/// Carries the bit mask and lord from Show to _InitializeBadges, and is kept as _param for
	/// recreating the dialog.
	/// </summary>
	private sealed class LordActionArgs {
		public int Flags;
		public SH.Model.LordInfo Info;
	}
}

/// <summary>
/// String-keyed record with one-letter keys. Its integer values are stored in thousandths and
/// divided by 1000 for display.
/// </summary>
public sealed class CityBonus {
	[StringKey("A")]
	public int BonusId;

	[StringKey("B")]
	public string NameKey;

	[StringKey("C")]
	public string DescriptionFormat;

	[StringKey("D")]
	public int Threshold;

	[StringKey("E")]
	public string BaseValueFormat;

	[StringKey("F")]
	public int Priority;

	[StringKey("G")]
	public int Amount;

	[StringKey("H")]
	public string LockSwitchFormat;

	/// <summary>
	/// Truncates the scaled value toward zero. A stored 2500 gives 2.5 and then 2.
	/// </summary>
	static public int GetBonusLevel(int index, int[] bonus) { return (int)GetBonusValue(index, bonus); }
	/// <summary>
	/// Returns 0 when the array is null or the index is past its end. Otherwise the stored value is
	/// divided by 1000, so 1500 gives 1.5.
	/// </summary>
	static public float GetBonusValue(int index, int[] bonus) {
		float ret = 0;
		if (bonus != null && index < bonus.Length) {
			ret = bonus[index] / 1000.0f;
		}
		return ret;
	}

	[Singleton]
	public string Name {
		// Localizes NameKey again on each read.
		get { return Localization.Get(NameKey); }
	}

	[Singleton]
	public bool IsLockSwitchBonus {
		// A bonus counts as lock-switch whenever LockSwitchFormat is non-empty.
		get { return !string.IsNullOrEmpty(LockSwitchFormat); }
	}

	public string GetDescription(int value) {
		// The localized format gets Name as {0} and the scaled value as both {1} and {2}. For
		// example, 250 gives 0.25 in both.
		return string.Format(Localization.Get(DescriptionFormat), Name, value / 1000.0, value / 1000.0);
	}

	public string GetValueText(int value) {
		// Without a lock-switch format, the base format is always used. With one, a positive value
		// picks the lock-switch format and zero or below picks the base format. For example, 1000
		// gives 1 under the lock-switch format.
		if (string.IsNullOrEmpty(LockSwitchFormat)) {
			return string.Format(Localization.Get(BaseValueFormat), value / 1000.0);
		} else {
			string showText;
			if (value > 0) { showText = LockSwitchFormat; } else { showText = BaseValueFormat; }
			return string.Format(Localization.Get(showText), value / 1000.0);
		}
	}

	static public CityBonus GetBonus(int select) {
		return BonusCatalog.Current.GetByID(select);
	}

	/// <summary>
	/// True only for a positive stored value; a missing array, an out-of-range index or 0 gives
	/// false.
	/// </summary>
	static public bool HasBonusValue(int index, int[] bonus) {
		return GetBonusValue(index, bonus) > 0;
	}
}

/// <summary>
/// One 32-by-32 sector of map cells. MapCellCache holds the static terrain cells followed by the
/// server cells, and is rebuilt by _refresh whenever either source changes.
/// </summary>
public sealed class MapSector : Mineria.Data.ObservableEntity, Mineria.Data.IAssignable {
	[StringKey("A")]
	public int X;

	[StringKey("B")]
	public int Y;

	[StringKey("C")]
	public SH.Model.MapCell[] MapCellsArray { get { return _mapCellArray; } set { _mapCellArray = value; _refresh(); } }
	private SH.Model.MapCell[] _mapCellArray;

	[Singleton]
	public Mineria.Data.TimestampBasedCache<SH.Model.MapCell> MapCellCache = new Mineria.Data.TimestampBasedCache<SH.Model.MapCell>(true);

	[StringKey("D")]
	public SH.Model.Army[] ArmiesArray { get { return ArmyCache.ToArray(); } set { ArmyCache.Assign(value); _refresh(); } }

	[Singleton]
	public Mineria.Data.TimestampBasedCache<SH.Model.Army> ArmyCache = new Mineria.Data.TimestampBasedCache<SH.Model.Army>(true);

	[Singleton]
	public Continent Parent { get { return _region; } set { if (_region != value) { _region = value; _staticMapCellList = (_region != null && !_region.IsWorldMap) ? TerrainMap.Instance.CreateMapCells(this) : null; _refresh(); } } }

	[Singleton]
	private Continent _region;
	[Singleton]
	private System.Collections.Generic.List<SH.Model.MapCell> _staticMapCellList;

	/// <summary>
	/// Key format is region_x_y, with -1 for a null region. For example, a null region with x 3 and
	/// y 4 gives "-1_3_4".
	/// </summary>
	static public string BuildKey(Continent region, int x, int y) { return string.Format("{0}_{1}_{2}", region != null ? region.KingdomId : -1, x, y); }

	[Singleton]
	public string Key { get { return BuildKey(_region, X, Y); } }

	/// <summary>
	/// Half-open ranges: sector X = 2 covers x from 64 to 95, and x = 96 falls in sector 3.
	/// </summary>
	public bool Contains(long x, long y) { return (X * 32 <= x && x < (X + 1) * 32 && Y * 32 <= y && y < (Y + 1) * 32); }

	/// <summary>
	/// Copies only from another MapSector at the same X and Y; any other value leaves this sector
	/// unchanged. Cells and armies are each passed through ResourceHelper.CloneValue before being
	/// stored.
	/// </summary>
	public void Assign(object value) {
		MapSector v = value as MapSector;
		if (v != null && X == v.X && Y == v.Y) {
			SH.Model.MapCell[] mapCells = null;
			if (v.MapCellsArray != null) {
				mapCells = new SH.Model.MapCell[v.MapCellsArray.Length];
				for (int i = 0; i < mapCells.Length; ++i) {
					mapCells[i] = ResourceHelper.CloneValue<SH.Model.MapCell>(v.MapCellsArray[i]);
				}
			}
			// Goes through the property so _refresh runs. A null source array leaves only the
			// static cells in the cache.
			this.MapCellsArray = mapCells;

			System.Collections.Generic.List<SH.Model.Army> armies = new System.Collections.Generic.List<SH.Model.Army>();
			foreach (SH.Model.Army army in v.ArmyCache.Items) {
				armies.Add(ResourceHelper.CloneValue<SH.Model.Army>(army));
			}
			ArmyCache.Assign(armies);
		}
	}

	/// <summary>
	/// Builds a new list each time: static terrain cells first, then server cells, then assigns it
	/// to the cache.
	/// </summary>
	private void _refresh() {
		System.Collections.Generic.List<SH.Model.MapCell> cells = new System.Collections.Generic.List<SH.Model.MapCell>();
		if (_staticMapCellList != null) {
			for (int i = 0; i < _staticMapCellList.Count; ++i) {
				cells.Add(_staticMapCellList[i]);
			}
		}
		if (_mapCellArray != null) {
			for (int i = 0; i < _mapCellArray.Length; ++i) {
				cells.Add(_mapCellArray[i]);
			}
		}
		MapCellCache.Assign(cells);
	}

	protected override void _DisposeInternal() {
		// Both caches are destroyed before the base disposal runs.
		ResourceHelper.DestroyAndClear(ref MapCellCache);
		ResourceHelper.DestroyAndClear(ref ArmyCache);
		base._DisposeInternal();
	}
}

public sealed class TroopListPanel : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
	/// <summary>
	/// Request with a fixed id and path; SetShowErrors(false) turns off error display for it.
	/// </summary>
	public TroopListPanel() : base(901, "agreement/withdrawn") {
		SetShowErrors(false);
	}
}

public sealed class BuildingListPanel : ServerRequest<LordInfoRequest, MapCellResponse2> {
	/// <summary>
	/// Fixed id and path; unlike the other two requests, error display is left at its default.
	/// </summary>
	public BuildingListPanel() : base(416, "pay/withdrawn") {
	}
}

public sealed class ResearchListPanel : ServerRequest<ClientInfoRequest, GuildEntriesResponse> {
	public ResearchListPanel() : base(1100, "world/pickup_resource") {
		SetShowErrors(false);
	}
}

/// <summary>
/// Receipt string and store offer read from the "receipt" and "storeOffer" keys.
/// </summary>
public sealed class PurchaseReceipt {
	[StringKey("receipt")]
	public string Receipt;

	[StringKey("storeOffer")]
	public GiftClaimInfo StoreOffer;
}

public sealed partial class RelocateMapAction : MapCellControl {
	public RelocateMapAction(GameObject original, SH.GUI.Dialog.MapActionDialog dialog) : base("relocation1", original, dialog) {
	}

	protected override bool _CanActivate() {
		// The && chain stops at the null check, so the later GetSelectedCell calls never see a
		// null cell. The action applies only to an unowned land cell outside a warzone, on a
		// kingdom continent, away from the area centre, for an eligible player.
		bool b = Player.Current.IsEligibleForRelocation
			&& GetSelectedCell() != null
			&& GetSelectedCell().Type == MapCell.MAP_CELL_TYPE_LAND
			&& GetSelectedCell().HasOwner == false
			&& GetSelectedCell().IsInsideWarzone == false
			&& GetSelectedCell().Continent.IsKingdom == true
			&& !GetSelectedCell().Continent.IsNearAreaCenter(GetSelectedCell().X, GetSelectedCell().Y);

		if (b) {
			// A homeland cell passes only when it is also inside foreign land.
			b = (GetSelectedCell().IsHomeland == false || GetSelectedCell().IsInsideForeignLand == true);

			if (b) {
				// A grayed action is still reported as available. _OnActivate repeats each of
				// these checks and shows which one failed.
				UIObject.Grayscale(GetSelectedCell().IsUnderAttack
					|| Player.Current.MainCity.IsUnderAttack
					|| Player.Current.GuildInfo != null
					|| Player.Current.Report.ActiveMarches.Count > 0
					|| !GetSelectedCell().Continent.IsReady
				);
			}
		}

		return b;
	}

	/// <summary>
	/// Checks run in order, and the first failure shows its message and returns. For example, a
	/// player in a guild with marches out sees only the guild error.
	/// </summary>
	protected override void _OnActivate() {
		if (GetSelectedCell().Continent.IsReady == false) {
			MessageDialog2.ShowMessage(Localization.Get("regionsLoading"));
			return;
		}

		if (GetSelectedCell().IsUnderAttack) {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_TARGET_UNDER_ATTACK);
			return;
		}

		CityBase mainCity = Player.Current.MainCity;
		// Finds the main city's cell by converting its continent position to a world position.
		SH.Model.MapCell mainCell = ContinentManager.Instance.GetMapCellAtWorldPosition(mainCity.Continent.ToWorldPosition(new Vector2((float)mainCity.PosX, (float)mainCity.PosY)));
		// error on moving a city under attack //
		if (mainCell.IsUnderAttack || Player.Current.MainCity.IsUnderAttack) {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_UNDER_ATTACK);
			return;
		}

		// Besides the error, this case also switches map following back on.
		if (ContinentManager.Instance.IsClearOfOtherCities(GetSelectedCell()) == false) {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_TELEPORT_NEAR_CITY);
			SH.Scene.MainScene.SetMapFollowing(true);
			return;
		}

		// error on moving in a guild //
		if (Player.Current.GuildInfo != null) {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_IN_GUILD);
			return;
		}
		// error on moving with an army left //
		if (Player.Current.Report.ActiveMarches.Count != 0) {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_RELOCATION_ARMIES_OUTSIDE);
			return;
		}

		// Holds the number of items of type 93 the player has, not an id.
		int teleId = Player.Current.CountItems(93);
		if (teleId <= 0) {
			// error on moving without moving card //
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BAG_NOT_ENOUGH_AMOUNT);
			return;
		}

		// The state object links the options dialog and this action for the item callback.
		RelocateConfirmState state = new RelocateConfirmState();
		state.action = this;
		ItemReward[] rewards = new ItemReward[] { new ItemReward() { Item = Player.Current.FindOrCreateItem(93) } };
		state.dialog = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.Default, rewards, dialog.LightDismissLayer, default(Rect));
		state.dialog.AddItemListener(state.OnItemSelected);
		// Registered as the map dialog's secondary dialog.
		dialog.SecondaryDialog = state.dialog;
	}

	private sealed partial class RelocateConfirmState {
		internal OptionsDialog dialog;
		internal RelocateMapAction action;

		/// <summary>
		/// The chosen relocation item moves the main city to the selected cell.
		/// </summary>
		internal void OnItemSelected(SH.Model.Item item) {
			// Closes the options dialog first. The target cell is read when the item is chosen,
			// not when the dialog was opened.
			dialog.CloseDialog();
			Player.Current.MainCity.RelocateCity(action.GetSelectedCell(), item.Type);
		}

		private sealed class RelocateItemContext {
			internal SH.Model.Item TargetItem;
			internal RelocateConfirmState parentContext;
		}
	}
}

public sealed class LabeledControl : Mineria.GUI.UIControl {

	private bool _confirmed;
	private string _itemServerID;

	/// <summary>
	/// Loads the "LabeledControl" prefab under parent through the base constructor.
	/// </summary>
	public LabeledControl(GameObject parent, Guild guild) : base("LabeledControl", parent) {
	}

	private sealed class LabeledControlState {
		internal GameObject buttonObject;
		internal Guild handler;
		internal UILabel labelText;
		internal LabeledControl owner;

		private sealed class LabeledControlCallback {
			internal BlockingDialog request;
			internal LabeledControlState context;
		}
	}
}

/// <summary>
/// Row of a virtualized list. Setting Data, Index or Total re-renders the row through _refresh.
/// </summary>
public sealed class ResourceListItem : Mineria.GUI.UIControl, Mineria.GUI.IVirtualizedListItem {
	private UIWidget _widget;
	private object _data;
	private int _index;
	private int _total;
	private UILabel _nameLabel;
	private UILabel _timeLabel;
	private UILabel _finishLabel;
	private UISprite _double;
	private UIButton _btn;

	public UIWidget Item { get { return _widget; } }

	/// <summary>
	/// Re-renders only when a different object is assigned, while Index and Total re-render on
	/// every set.
	/// </summary>
	public object Data { get { return _data; } set { if (_data != value) { _data = value; _refresh(); } } }

	public int Index { get { return _index; } set { _index = value; _refresh(); } }

	public int Total { get { return _total; } set { _total = value; _refresh(); } }

	/// <summary>
	/// A row of the record list; a tap on it is passed to the callback.
	/// </summary>
	public ResourceListItem(GameObject root, ValueCallback<ResourceListItem> callback) : base("ResourceListItem", root) {
		// Child lookups happen once here; _refresh uses these cached references.
		_widget = UIObject.GetComponent<UIWidget>();
		_btn = UIObject.GetComponent<UIButton>();
		_nameLabel = UIObject.GetChild<UILabel>("healing_group/name");
		_timeLabel = UIObject.GetChild<UILabel>("healing_group/time");
		_finishLabel = UIObject.GetChild<UILabel>("healing_group/finish");
		_double = UIObject.GetChild<UISprite>("healing_group/double");
		// The handler pairs the callback with this row, so the callback receives the row itself.
		ResourceListItemHandler handler = new ResourceListItemHandler();
		handler.clickHandler = callback;
		handler.item = this;
		UIObject.GetEventListener().onClick = handler.OnClick;
	}

	/// <summary>
	/// Resets the button sprites, then shows one of two states. A ServerRecord shows the details
	/// group; anything else, null included, shows only the "select" child.
	/// </summary>
	private void _refresh() {
		_btn.normalSprite = _btn.hoverSprite = "house_bp_01";
		_btn.pressedSprite = _btn.disabledSprite = "house_bp_01_on";
		ServerRecord info = Data as ServerRecord;
		if (info != null) {
			((Behaviour)UIObject.GetComponent<UISprite>()).enabled = true;
			UIObject.GetChild("healing_group").SetActive(true);
			UIObject.GetChild("icon").SetActive(true);
			UIObject.GetChild("select").SetActive(false);
			UIObject.GetChild("Bg/TimerDegreeBg").SetActive(true);
			_nameLabel.text = info.Name;
			// Online records show CreatedAt as formatted seconds. Others show it as a grouped
			// number, such as 12345 as "12,345" in a culture that uses commas.
			if (info.IsOnline) {
				_timeLabel.text = TextHelper.FormatSeconds((float)info.CreatedAt);
			} else {
				_timeLabel.text = info.CreatedAt.ToString("#,0");
			}
			// A positive LastSeen is shown as a number, and the sprite appears only below 100 (50
			// shows it, 150 hides it). Zero or less shows localized text instead.
			if (info.LastSeen > 0) {
				_finishLabel.text = info.LastSeen.ToString("#,0");
				_double.gameObject.SetActive(info.LastSeen < 100);
			} else {
				_finishLabel.text = Localization.Get("Healing_btn1");
				_double.gameObject.SetActive(false);
			}
		} else {
			((Behaviour)UIObject.GetComponent<UISprite>()).enabled = false;
			UIObject.GetChild("healing_group").SetActive(false);
			UIObject.GetChild("icon").SetActive(false);
			UIObject.GetChild("select").SetActive(true);
			UIObject.GetChild("Bg/TimerDegreeBg").SetActive(false);
		}
	}

	private sealed class ResourceListItemHandler {
		internal ValueCallback<ResourceListItem> clickHandler;
		internal ResourceListItem item;

		internal void OnClick(GameObject go) {
			// A null callback makes taps do nothing.
			if (clickHandler != null) {
				clickHandler(item);
			}
		}
	}
}

public sealed partial class TroopTrainingDialog : ControlRowDialog {

	private List<TroopItemControl> _troopInfor;
	private CityBase _proInfo;
	private Building _building;
	/// <summary>
	/// Caller-owned lists, changed in place. _totalTroops is what counts against the building's
	/// space, slots and costs; _scrambleTroops is the pool the items draw from.
	/// </summary>
	private Mineria.Data.ObservableList<SH.Model.Troop> _totalTroops;
	private Mineria.Data.ObservableList<SH.Model.Troop> _scrambleTroops;
	private SliderDialog _slider;

	protected void _InitializeDialog(CityBase proInfo, Building building, Mineria.Data.ObservableList<SH.Model.Troop> totalTroops, Mineria.Data.ObservableList<SH.Model.Troop> scrambleTroops, int lightDismissLayer) {
		_animation = AnimationType.None;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.BottomHalf;
		_lightDismissLayer = lightDismissLayer;
		_proInfo = proInfo;
		_building = building;
		_totalTroops = totalTroops;
		_scrambleTroops = scrambleTroops;

		// Empty entries are removed and the pool is sorted before the items are built from it.
		SH.Model.Troop.RemoveZeroTroops(_scrambleTroops);
		_scrambleTroops.Sort(_sortTroops);

		_troopInfor = new List<TroopItemControl>();
		_refreshDialog();
	}

	/// <summary>
	/// Opens the slider for the first item of that troop type; does nothing if there is none.
	/// </summary>
	public void SelectItemByType(int troopType) {
		if (_troopInfor != null) {
			for (int i = 0; i < _troopInfor.Count; ++i) {
				if (_troopInfor[i] != null && _troopInfor[i].Troop != null
					&& _troopInfor[i].Troop.Type == troopType) {
					onSwitchItem(_troopInfor[i]);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Keeps an open slider for the same type. Otherwise it destroys the slider and opens a new
	/// one, whose maximum is limited by space, pool, slots, resources and energy.
	/// </summary>
	private void onSwitchItem(TroopItemControl m) {
		TrainingSlotContext slotContext = new TrainingSlotContext();
		slotContext.slot = m;
		slotContext.owner = this;
		/// <! 弹出训练兵力Popup //
		if (_slider == null || _slider.GetRequiredCount() != m.Troop.Type){
			TrainingUnitContext unitContext = new TrainingUnitContext();
			unitContext.context = slotContext;
			ResourceHelper.DestroyAndClear(ref _slider);
			UnitData baseTroopInfo = _proInfo.GetTile(m.Troop.Type, 0);
			unitContext.unit = baseTroopInfo;
			long plusTroop = _building.Info.CreatedAt - SH.Model.Troop.CalculateUnitSpace(_totalTroops, _proInfo);
			// Units that fit in the remaining space plus units of this type already queued, since
			// the slider value replaces the queued amount. Example: CreatedAt 100, used 40,
			// UnitSpace 3, 5 queued gives 60 / 3 + 5 = 25.
			long maxCnt = plusTroop / baseTroopInfo.UnitSpace + SH.Model.Troop.GetTroopCountByType(_totalTroops, m.Troop.Type);
			/// <! 挪取兵力不应该超过扫描到兵力数 //
			maxCnt = Math.Min(maxCnt, SH.Model.Troop.GetTroopCountByType(_scrambleTroops, m.Troop.Type) + SH.Model.Troop.GetTroopCountByType(_totalTroops, m.Troop.Type));

			/// <! 资源检测 给兵力再算一次可以允许的最大数量 //
			ResourceCost troopCost1 = _building.CalculateTroopCost(_totalTroops);
			// troopCost1 is the cost of everything queued; troopCost2 is the cost of one unit of
			// this type after the building's ratios.
			ResourceCost troopCost2 = baseTroopInfo.unitTemplate.Scale(_building.TroopResourceCostRatio, _building.TroopTimeCostRatio);
			/// <! 兵种替换了，占用资源也要扣除 //
			long oldTroopCount = SH.Model.Troop.GetTroopCountByType(_totalTroops, baseTroopInfo.unitId);
			// The slider value replaces the queued count, so the cost already queued for this type
			// is subtracted. A new type needs a free type slot, and with none left the maximum
			// becomes 0.
			if (oldTroopCount > 0) {
				troopCost1.Crystal -= troopCost2.Crystal * oldTroopCount;
				troopCost1.Mithril -= troopCost2.Mithril * oldTroopCount;
				troopCost1.Gold -= troopCost2.Gold * oldTroopCount;
				troopCost1.Tokens -= troopCost2.Tokens * oldTroopCount;
			} else {
				if (_totalTroops.Count >= _building.Info.maxTypes) {
					maxCnt = 0;
				}
			}

			// Each resource caps the count at remaining over per-unit cost. For example, 1000 gold
			// available, 400 already committed and 30 per unit gives 20.
			if (baseTroopInfo.unitTemplate.Gold > 0) {
				maxCnt = Math.Min(maxCnt, (_proInfo.GoldAvailable - troopCost1.Gold) / troopCost2.Gold);
			}
			if (baseTroopInfo.unitTemplate.Crystal > 0) {
				maxCnt = Math.Min(maxCnt, (_proInfo.CrystalAvailable - troopCost1.Crystal) / troopCost2.Crystal);
			}
			if (baseTroopInfo.unitTemplate.Mithril > 0) {
				maxCnt = Math.Min(maxCnt, (_proInfo.MithrilAvailable - troopCost1.Mithril) / troopCost2.Mithril);
			}
			// Energy limits the count only when the building has an energy cap, using the scaled
			// energy costs.
			if (baseTroopInfo.unitTemplate.Tokens > 0 && _building.HasEnergyCap) {
				maxCnt = (long)Math.Min(maxCnt, (_building.Energy - _building.ScaleEnergyCost(troopCost1.Tokens)) / _building.ScaleEnergyCost(troopCost2.Tokens));
			}
			// Clamps to 0, since the remaining resource or energy can be below the committed cost.
			maxCnt = Math.Max(0, maxCnt);

			// The screen position is divided by the manual scale, and the 200-by-200 slider rect
			// is centred on the item.
			Vector3 pos = UICamera.currentCamera.WorldToScreenPoint(m.UIObject.transform.position) / AppEnvironment.GetManualScale();
			_slider = SliderDialog.Show(new Rect(pos.x - 100, pos.y - 100, 200, 200), SliderDialog.SliderPosition.SLIDER_TOP, m.Troop.Type, maxCnt, _totalTroops);
			_slider.AddValueListener(unitContext.OnSliderEvent);
			// Value changes and closing go to the two overloads of the same context; closing
			// clears _slider.
			_slider.OnDialogClosed += unitContext.OnSliderEvent;
		}
	}

	/// <summary>
	/// Disposes the old items and builds one per pool entry. When the pool is empty, a single item
	/// without a troop is shown.
	/// </summary>
	private void _refreshDialog() {
		_removeTroop();

		for (int i = 0; i < _scrambleTroops.Count; ++i) {
			TroopItemControl troop = new TroopItemControl(GetScrollViewObject(), Player.Current);
			troop.Troop = _scrambleTroops[i];
			troop.AddClickListener(onSwitchItem);
			_troopInfor.Add(troop);
		}

		if (_troopInfor.Count == 0) {
			TroopItemControl troop = new TroopItemControl(GetScrollViewObject(), Player.Current);
			_troopInfor.Add(troop);
		}

		for (int i = 0; i < _troopInfor.Count; ++i) {
			_troopInfor[i].Selected = true;
			_troopInfor[i].ShowBadge = false;
			KeyBinding.TriggerBinding(_troopInfor[i].UIObject, _troopInfor[i].UIObject, new Vector3(-80f, 118f, 0f), i);
		}

		LayoutControls(_troopInfor.ToArray(), 280, 200, 40, 240, 0, 1100);
	}

	/// <summary>
	/// Adds count units to _totalTroops and removes them from the pool, but only if the slot,
	/// space, energy, crystal, mithril and gold checks all pass. Each failure shows one message,
	/// checked in that order. Returns true only on success.
	/// </summary>
	private bool _removeTroop(UnitData baseTroopInfo, long count) {
		bool ret = false;
		if (_totalTroops.Count < _building.Info.maxTypes || SH.Model.Troop.GetTroopCountByType(_totalTroops, baseTroopInfo.unitId) > 0) {
			long ownedUnitSpace = SH.Model.Troop.CalculateUnitSpace(_totalTroops, _proInfo);
			// Space check example: 90 used, unit space 2 and count 5 gives 100, which passes when
			// CreatedAt is 100.
			if (ownedUnitSpace + baseTroopInfo.UnitSpace * count <= _building.Info.CreatedAt) {
				ResourceCost troopCost1 = _building.CalculateTroopCost(_totalTroops);
				ResourceCost troopCost2 = baseTroopInfo.unitTemplate.Scale(_building.TroopResourceCostRatio, _building.TroopTimeCostRatio);
				troopCost1.Crystal += troopCost2.Crystal * count;
				troopCost1.Mithril += troopCost2.Mithril * count;
				troopCost1.Gold += troopCost2.Gold * count;
				troopCost1.Tokens += troopCost2.Tokens * count;
				// Energy is checked against the total after adding, and only for buildings with an
				// energy cap.
				if (_building.Energy < _building.ScaleEnergyCost(troopCost1.Tokens) && _building.HasEnergyCap == true) {
					MessageDialog2.ShowMessage(TextHelper.FormatLocalized("ERROR_OVER_ENERGY_CAP", new object[] { _building.Info.Name }));
				} else {
					if (_proInfo.CrystalAvailable >= troopCost1.Crystal) {
						if (_proInfo.MithrilAvailable >= troopCost1.Mithril) {
							if (_proInfo.GoldAvailable >= troopCost1.Gold) {
								SH.Model.Troop.AddTroop(_totalTroops, new SH.Model.Troop() { Type = baseTroopInfo.unitId, Amount = count });
								SH.Model.Troop.RemoveTroop(_scrambleTroops, new SH.Model.Troop() { Type = baseTroopInfo.unitId, Amount = count }, false);
								ret = true;
							} else {
								MessageDialog2.ShowMessage(Localization.Get("ERROR_INI_GOLD"));
							}
						} else {
							MessageDialog2.ShowMessage(Localization.Get("ERROR_INI_MITHRIL"));
						}
					} else {
						MessageDialog2.ShowMessage(Localization.Get("ERROR_INI_CRYSTAL"));
					}
				}
			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_HEALING_SPACE);
			}
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_NO_HEALING_SLOT);
		}
		return ret;
	}

	/// <summary>
	/// Press-and-hold handler. A tap moves 1 unit. After more than 1 of TimeElapsed it moves up to
	/// 10, limited by the free space and at least 1. For example, 25 owned, 12 free and unit space
	/// 3 gives min(10, 4) = 4. A hold that is still in progress opens the slider instead.
	/// </summary>
	private void onSwitchItem(object sender, System.EventArgs arg) {
		TroopItemControl m = sender as TroopItemControl;
		long num;
		Mineria.GUI.PressAndHold p = m.UIObject.GetComponent<Mineria.GUI.PressAndHold>();
		bool result = false;

		if (m != null && m.Troop != null && m.Troop.Amount > 0) {
			UnitData baseTroopInfo = _proInfo.GetTile(m.Troop.Type, 0);
			long ownedUnitSpace = SH.Model.Troop.CalculateUnitSpace(_totalTroops, _proInfo);

			num = Math.Min(1, m.Troop.Amount);
			if (p.TimeElapsed > 1) {
				num = Math.Min(10, m.Troop.Amount);
				// 数量限制 //
				num = Math.Min(num, (_building.Info.CreatedAt - ownedUnitSpace) / baseTroopInfo.UnitSpace);
				num = Math.Max(1, num);
			}
			if (p.IsHolding) {
				onSwitchItem(m);
			} else {
				result = _removeTroop(baseTroopInfo, num);
			}
		}

		// Resets the press-and-hold state whenever no units moved, so the next press starts over.
		if (!result) {
			p.Reset();
		}
	}

	/// <summary>
	/// Disposes every item control and empties the list, ready for a rebuild or destruction.
	/// </summary>
	private void _removeTroop() {
		for (int i = 0; i < _troopInfor.Count; ++i) {
			_troopInfor[i].Dispose();
		}
		_troopInfor.Clear();
	}

	// Destroy this dialog //
	override protected void _DestroyDialog() {
		// The slider is destroyed before the items it was opened from.
		ResourceHelper.DestroyAndClear(ref _slider);
		_removeTroop();
		base._DestroyDialog();
	}

	static public TroopTrainingDialog Create(CityBase proInfo, Building building, Mineria.Data.ObservableList<SH.Model.Troop> totalTroops, Mineria.Data.ObservableList<SH.Model.Troop> scrambleTroops, int lightDismissLayer) {
		return CreateDialog<TroopTrainingDialog>(GameViewHelper.GetRootObject(), "Page/NormalPage/TrainTroopPage", proInfo, building, totalTroops, scrambleTroops, lightDismissLayer);
	}

	/// <summary>
	/// Orders troops by the count field of their level-0 tile, ascending.
	/// </summary>
	private int _sortTroops(SH.Model.Troop a, SH.Model.Troop b) {
		UnitData tmp1 = _proInfo.GetTile(a.Type, 0);
		UnitData tmp2 = _proInfo.GetTile(b.Type, 0);
		return tmp1.count.CompareTo(tmp2.count);
	}

	private sealed partial class TrainingUnitContext {
		internal UnitData unit;
		internal TrainingSlotContext context;

		/// <summary>
		/// The slider reports the change of the queued count; the units move between the scanned
		/// pool and the queue. The slider's maximum already holds the space and cost limits.
		/// </summary>
		internal void OnSliderEvent(long delta) {
			TroopTrainingDialog owner = context.owner;
			// A positive delta moves units from the pool into the queue, and a negative one moves
			// them back. For example, -3 removes 3 from the queue and returns 3 to the pool.
			if (delta >= 0) {
				SH.Model.Troop.AddTroop(owner._totalTroops, new SH.Model.Troop() { Type = unit.unitId, Amount = delta });
				SH.Model.Troop.RemoveTroop(owner._scrambleTroops, new SH.Model.Troop() { Type = unit.unitId, Amount = delta }, false);
			} else {
				SH.Model.Troop.RemoveTroop(owner._totalTroops, new SH.Model.Troop() { Type = unit.unitId, Amount = -delta }, false);
				SH.Model.Troop.AddTroop(owner._scrambleTroops, new SH.Model.Troop() { Type = unit.unitId, Amount = -delta });
			}
		}

		internal void OnSliderEvent(Mineria.GUI.UIDialog sender) {
			// Clearing _slider makes the next selection create a new slider.
			context.owner._slider = null;
		}
	}

	/// <summary>
	/// Pairs the tapped item with its dialog.
	/// </summary>
	private sealed class TrainingSlotContext {
		internal TroopItemControl slot;
		internal TroopTrainingDialog owner;
	}
}

/// <summary>
/// Shows one editable row for each entry of a string dictionary and writes the edits back to that
/// same dictionary when it closes.
/// </summary>
public class KeyValueListDialog : Mineria.GUI.UIDialog {
	private Dictionary<string, string> _oldConfigDictionary;
	private List<TextFieldControl> _newConfigs;

	protected void _InitializeDialog(Dictionary<string, string> _configKVPairs) {
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_oldConfigDictionary = _configKVPairs;
		_newConfigs = new List<TextFieldControl>();
		TextFieldControl m;
		// Rows start at y -100 and step down 120 each. The panel height is rows times 120 plus 80,
		// so three rows sit at -100, -220 and -340 with height 440.
		int height = -100;
		UIWidget panel = DialogObject.GetChild<UIWidget>("Page/panel");
		foreach (string key in _oldConfigDictionary.Keys) {
			m = new TextFieldControl(panel.gameObject);

			m.LabelText(key);
			m.InputText(_oldConfigDictionary[key]);
			m.UIObject.transform.localPosition = new Vector3(160, height, 0);
			_newConfigs.Add(m);
			height -= 120;
		}

		panel.height = _newConfigs.Count * 120 + 80;
	}

	/// <! 对话框准备关闭 //
	override protected void _BeforeCloseDialog() {
		foreach (TextFieldControl m in _newConfigs) {
			// The label holds the original key, so each edit overwrites the same entry in the
			// caller's dictionary.
			_oldConfigDictionary[m.LabelText()] = m.InputText();
			m.Dispose();
		}
		base._BeforeCloseDialog();
	}

	static public KeyValueListDialog Open(Dictionary<string, string> _config) {
		return Mineria.GUI.UIDialog.CreateDialog<KeyValueListDialog>(GameViewHelper.GetRootObject(), "Page/DebugConfigPage", _config);
	}
}

public sealed class LootRecord {
	[StringKey("A")]
	public long FirstValue;
	[StringKey("B")]
	public long SecondValue;
	[StringKey("C")]
	public SH.Model.ResourceLoot Loot;
	[StringKey("D")]
	public int Category;

	/// <summary>
	/// Combines both values with the loot's hash, or 0 when Loot is null. Category does not affect
	/// the result.
	/// </summary>
	public int Hash { get { return GeometryUtil.HashAll(new object[] { FirstValue, SecondValue, Loot == null ? 0 : Loot.Hash }); } }
}
