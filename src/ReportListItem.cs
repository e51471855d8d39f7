/// <summary>
/// Renders one row of a virtualized report list from a MailMessage. Assigning Data moves a
/// PropertyChanged subscription to the new object and redraws, and every change the entity raises
/// redraws the row again. Refresh lays the row out by message kind: two battle layouts with gold,
/// loot and troop cells, an alert layout that reuses one of them depending on whether the current
/// player defended, and two kinds that swap the report columns for a progress bar or a promo.
/// Selected battle and alert rows take the pressed sprite as their normal look.
/// </summary>
public sealed class ReportListItem : Mineria.GUI.UIControl, Mineria.GUI.IVirtualizedListItem {
	private UIWidget item;

	/// <summary>
	/// The bound item; only a MailMessage is drawn, and an ObservableEntity also gets a change
	/// subscription.
	/// </summary>
	private object data;

	/// <summary>
	/// Row position and list size; changing either only re-applies the default button sprites.
	/// </summary>
	private int index;

	private int total;

	private UIButton button;

	private UILabel titleLabel;

	private UILabel subtitleLabel;

	private UnityEngine.GameObject statsRoot;

	private UILabel firstValueLabel;

	private UILabel secondValueLabel;

	private UILabel thirdValueLabel;

	private UILabel troopLossLabel;

	private UISprite unreadMarker;

	private UISprite starSprite;

	private UILabel resultLabel;

	private UILabel timeLabel;

	private UILabel alertLabel;

	private UnityEngine.GameObject pointsRoot;

	private UILabel pointsLabel;

	// The prefab's name is not in the sources; it is named after the class.
	public ReportListItem(UnityEngine.GameObject parent, ValueCallback<ReportListItem> callback) : base("ReportListItem", parent) {
		this.item=base.UIObject.GetComponent<UIWidget>();
		this.button=base.UIObject.GetComponent<UIButton>();
		this.titleLabel=base.UIObject.GetChild<UILabel>("TABLE_TITLE");
		this.subtitleLabel=base.UIObject.GetChild<UILabel>("TABLE_SUBTITLE");
		this.statsRoot=base.UIObject.GetChild("COMPONENT_TABLE_CELLS");
		this.firstValueLabel=this.statsRoot.GetChild<UILabel>("TABLE_CELL_1");
		this.secondValueLabel=this.statsRoot.GetChild<UILabel>("TABLE_CELL_2");
		this.thirdValueLabel=this.statsRoot.GetChild<UILabel>("TABLE_CELL_3");
		this.troopLossLabel=this.statsRoot.GetChild<UILabel>("TABLE_CELL_4");
		this.unreadMarker=base.UIObject.GetChild<UISprite>("TABLE_UNREAD");
		this.starSprite=base.UIObject.GetChild<UISprite>("TABLE_STAR");
		this.resultLabel=base.UIObject.GetChild<UILabel>("TABLE_RESULT");
		this.timeLabel=base.UIObject.GetChild<UILabel>("TABLE_TIME");
		this.alertLabel=base.UIObject.GetChild<UILabel>("TABLE_ALERT");
		this.pointsRoot=base.UIObject.GetChild("TILE_POINTS");
		this.pointsLabel=this.pointsRoot.GetChild<UILabel>("TILE_POINTS_LABEL");
		// The click handler passes this row, not its data, to the callback; the row's Data gives
		// the message.
		base.UIObject.GetEventListener().onClick=go => callback(this);
	}

	public UIWidget Item {
		get {
			return this.item;
		}
	}
	public object Data {
		get {
			return this.data;
		}
		set {
			// Reference comparison: assigning the same object again does nothing, while a new
			// object moves the PropertyChanged handler from the old object to the new one before
			// redrawing, so each row listens to one entity at a time.
			if(this.data!=value) {
				this.Unsubscribe();
				this.data=value;
				this.Subscribe();
				this.Refresh();
			}
		}
	}
	public int Index {
		get {
			return this.index;
		}
		set {
			// Re-applying the defaults here also drops a selected row's pressed look until the
			// next Refresh.
			if(this.index!=value) {
				this.index=value;
				this.ResetButtonSprites();
			}
		}
	}
	public int Total {
		get {
			return this.total;
		}
		set {
			if(this.total!=value) {
				this.total=value;
				this.ResetButtonSprites();
			}
		}
	}
	protected override void _DisposeInternal(){
		// Clearing Data detaches the handler from the last entity; Refresh then finds no
		// MailMessage and changes nothing.
		this.Data=null;
		base._DisposeInternal();
	}
	private void Subscribe(){
		Mineria.Data.ObservableEntity observableEntity;
		observableEntity=this.data as Mineria.Data.ObservableEntity;
		if(observableEntity!=null) {
			observableEntity.PropertyChanged+=new System.ComponentModel.PropertyChangedEventHandler(this.OnDataPropertyChanged);
		}
	}
	private void Unsubscribe(){
		Mineria.Data.ObservableEntity observableEntity;
		observableEntity=this.data as Mineria.Data.ObservableEntity;
		if(observableEntity!=null) {
			// A fresh delegate removes the handler added in Subscribe, because delegates with the
			// same target and method compare equal.
			observableEntity.PropertyChanged-=new System.ComponentModel.PropertyChangedEventHandler(this.OnDataPropertyChanged);
		}
	}
	private void OnDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args){
		// Any property change redraws the whole row, whichever property changed.
		this.Refresh();
	}
	private void ResetButtonSprites(){
		// Normal and hover share the box sprite, and pressed and disabled share a second one.
		this.button.normalSprite=this.button.hoverSprite="ALERTS_BOX_ITEM";
		this.button.pressedSprite=this.button.disabledSprite=StringTable.igx(-474632763);
	}
	private string FormatSigned(long value){
		string text;
		// Positive values get group separators, but negatives are rebuilt from the absolute value
		// without them, e.g. -1234 shows as "-1234" while 1234 shows as "1,234" in an English
		// culture; zero shows as "-0".
		text=value.ToString("N0");
		if(value<0L) {
			text=string.Format("-{0}", -value);
		}
 else if(value==0L) {
			text=string.Format("-0", value);
		}
		return text;
	}
	private void ShowStats(long first, long second, long third, long lostTroops, long lostWounded, bool revivable){
		this.statsRoot.gameObject.SetActive(true);
		this.firstValueLabel.text=this.FormatSigned(first);
		this.secondValueLabel.text=this.FormatSigned(second);
		this.thirdValueLabel.text=this.FormatSigned(third);
		// The last cell shows both counts added and negated, e.g. 300 and 50 give "-350".
		this.troopLossLabel.text=this.FormatSigned(-lostTroops-lostWounded);
	}
	private void Refresh(){
		MailMessage message;
		message=this.data as MailMessage;
		// Data that is not a MailMessage leaves the row untouched.
		if(message!=null) {
			// Restores the battle layout first, so a recycled row that last showed kind 4 or 5
			// gets its columns back; those kinds then override it.
			base.UIObject.GetChild("TABLE_IMAGE_COL_1").SetActive(true);
			base.UIObject.GetChild("TABLE_ICON_TILE_TYPE").SetActive(true);
			base.UIObject.GetChild("COMPONENT_TABLE_CELLS").SetActive(true);
			base.UIObject.GetChild("TABLE_RADIAL_PROGRESS_BAR").SetActive(false);
			base.UIObject.GetChild("TABLE_PROMO").SetActive(false);
			this.unreadMarker.gameObject.SetActive(!message.IsRead);
			this.starSprite.gameObject.SetActive(true);
			UISprite star;
			star=this.starSprite;
			string spriteName;
			if(message.IsStarred) {
				spriteName="STAR_SELECTED";
			}
 else {
				spriteName="STAR_UNSELECTED";
			}
			star.spriteName=spriteName;
			this.alertLabel.gameObject.SetActive(false);
			if(message.Sender!=null) {
				// Shows the time elapsed since the battle in server time; with no Sender the label
				// keeps its earlier text.
				this.timeLabel.text=string.Format(Localization.Get("SL_ASSET_WORDS_AGO_FORMAT_PARAM"), TextHelper.FormatDuration(ServerClock.GetServerNow()-message.Sender.BattleTime));
			}
			// Selected rows are highlighted for kinds 1 to 3 and for any unhandled kind; kinds 4
			// and 5 clear the highlight.
			bool highlight;
			highlight=message.IsSelected;
			switch (message.Kind) {
			case 1:
				// Kind 1: with a known defender the subtitle names the defender and the tile and
				// moves to x 64 beside the faction symbol; without one, only the tile name is
				// shown at x 8.
				if(message.Sender.Defender!=null) {
					UILabel label;
					string format;
					string nameWithShortCode;
					string tileName;
					label=this.subtitleLabel;
					format=Localization.Get("SL_CHAT_NOTIFICATION_ENEMY_WAS_ATTACKED_FORMAT");
					nameWithShortCode=message.Sender.Defender.NameWithShortCode;
					// Tile type 0 takes the localized water name instead of the cell's region
					// name; the same rule recurs in every battle branch below.
					if(message.Sender.Cell.Type==0) {
						tileName=Localization.Get("SL_WORLD_CHAT_TILE_NAME_WATER");
					}
 else {
						tileName=message.Sender.Cell.NameWithRegion;
					}
					label.text=string.Format(format, nameWithShortCode, tileName);
					this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(64f, 0f, 0f);
					(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(true);
					(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild<UISprite>("PROFILE_FACTION_SYMBOL").spriteName=message.Sender.Defender.FactionSymbol;
				}
 else {
					this.subtitleLabel.text=message.Sender.Cell.NameWithRegion;
					this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 0f, 0f);
					(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
				}
				// Both branches end in the same colour tag, which is applied after the text is
				// chosen.
				this.subtitleLabel.text=string.Format("[504E18]{0}", this.subtitleLabel.text);
				this.titleLabel.text=string.Format(Localization.Get("SL_UI_AT_COORDS_FORMAT"), message.Sender.DefenderName);
				this.titleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 52f, 0f);
				(this.titleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
				this.resultLabel.text=message.Sender.CurrentUserReportResultString;
				this.resultLabel.gameObject.SetActive(true);
				// The cells get attacker gold, defender gold and loot gold, then attacker sent and
				// defender remaining unit counts folded into the loss cell.
				this.ShowStats(message.Sender.AttackerGold, message.Sender.DefenderGold, message.Sender.LootGold, SH.Model.Troop.CalculateUnitCount(message.Sender.AttackerSentTroops), SH.Model.Troop.CalculateUnitCount(message.Sender.DefenderRemainingTroops), message.IsRevivable);
				// The points tile appears only for positive points, formatted with group
				// separators.
				if(message.Sender.AttackerPoints>0L) {
					this.pointsRoot.SetActive(true);
					this.pointsRoot.GetChild<UISprite>("TILE_POINTS_ICON").spriteName=message.Sender.BattlePointsIcon;
					this.pointsLabel.text=message.Sender.AttackerPoints.ToString("N0");
				}
 else {
					this.pointsRoot.SetActive(false);
				}
				break;
			case 2:
				// Kind 2 mirrors kind 1 with the roles swapped: the title names the defender lord
				// with a faction symbol, and the subtitle names only the tile.
				this.titleLabel.text=string.Format("[504E18]{0}", message.Sender.DefenderLord.NameWithShortCode);
				this.titleLabel.transform.localPosition=new UnityEngine.Vector3(64f, 52f, 0f);
				(this.titleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(true);
				(this.titleLabel as UnityEngine.MonoBehaviour).GetChild<UISprite>("PROFILE_FACTION_SYMBOL").spriteName=message.Sender.DefenderLord.FactionSymbol;
				UILabel attackedLabel;
				string attackedFormat;
				string nameWithRegion;
				attackedLabel=this.subtitleLabel;
				attackedFormat=Localization.Get("SL_CHAT_NOTIFICATION_YOU_WERE_UNDER_ATTACK_FORMAT");
				if(message.Sender.Cell.Type==0) {
					nameWithRegion=Localization.Get("SL_WORLD_CHAT_TILE_NAME_WATER");
				}
 else {
					nameWithRegion=message.Sender.Cell.NameWithRegion;
				}
				attackedLabel.text=string.Format(attackedFormat, nameWithRegion);
				this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 0f, 0f);
				(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
				this.resultLabel.text=message.Sender.CurrentUserReportResultString;
				this.resultLabel.gameObject.SetActive(true);
				// All three gold values are negated before FormatSigned, so a loot of 1200 shows
				// as "-1200" and 0 as "-0"; the loss cell uses defender sent and attacker
				// remaining units.
				this.ShowStats(message.Sender.AttackerGold*-1L, message.Sender.DefenderGold*-1L, message.Sender.LootGold*-1L, SH.Model.Troop.CalculateUnitCount(message.Sender.DefenderSentTroops), SH.Model.Troop.CalculateUnitCount(message.Sender.AttackerRemainingTroops), message.IsRevivable);
				if(message.Sender.DefenderPoints>0L) {
					this.pointsRoot.SetActive(true);
					this.pointsRoot.GetChild<UISprite>("TILE_POINTS_ICON").spriteName=message.Sender.BattlePointsIcon;
					// Points are prefixed with a minus and printed without group separators.
					this.pointsLabel.text=string.Format("-{0}", message.Sender.DefenderPoints);
				}
 else {
					this.pointsRoot.SetActive(false);
				}
				break;
			case 3:
				// Kind 3 hides points, result and stats, and shows the alert with the cell's
				// coordinates.
				this.pointsRoot.SetActive(false);
				this.resultLabel.gameObject.SetActive(false);
				this.statsRoot.SetActive(false);
				this.alertLabel.gameObject.SetActive(true);
				// The key is looked up through Localization and used as the format string.
				this.alertLabel.text=string.Format(Localization.Get("SL_CHAT_NOTIFICATION_UNDER_ATTACK_AT_COORDS_FORMAT"), message.Sender.Cell.Coords);
				// If the current player is the defender, the row gets kind 1's title and subtitle;
				// anyone else gets kind 2's title with an enemy-attacking subtitle.
				if(message.Sender.IsPlayerDefender(Player.Current)) {
					if(message.Sender.Defender!=null) {
						UILabel enemyLabel;
						string enemyFormat;
						string defenderName;
						string tileName;
						enemyLabel=this.subtitleLabel;
						enemyFormat=Localization.Get("SL_CHAT_NOTIFICATION_ENEMY_WAS_ATTACKED_FORMAT");
						defenderName=message.Sender.Defender.NameWithShortCode;
						if(message.Sender.Cell.Type==0) {
							tileName=Localization.Get("SL_WORLD_CHAT_TILE_NAME_WATER");
						}
 else {
							tileName=message.Sender.Cell.NameWithRegion;
						}
						enemyLabel.text=string.Format(enemyFormat, defenderName, tileName);
						this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(64f, 0f, 0f);
						(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(true);
						(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild<UISprite>("PROFILE_FACTION_SYMBOL").spriteName=message.Sender.Defender.FactionSymbol;
					}
 else {
						this.subtitleLabel.text=message.Sender.Cell.NameWithRegion;
						this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 0f, 0f);
						(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
					}
					this.subtitleLabel.text=string.Format("[504E18]{0}", this.subtitleLabel.text);
					this.titleLabel.text=string.Format(Localization.Get("SL_UI_AT_COORDS_FORMAT"), message.Sender.DefenderName);
					this.titleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 52f, 0f);
					(this.titleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
				}
 else {
					this.titleLabel.text=string.Format("[504E18]{0}", message.Sender.DefenderLord.NameWithShortCode);
					this.titleLabel.transform.localPosition=new UnityEngine.Vector3(64f, 52f, 0f);
					(this.titleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(true);
					(this.titleLabel as UnityEngine.MonoBehaviour).GetChild<UISprite>("PROFILE_FACTION_SYMBOL").spriteName=message.Sender.DefenderLord.FactionSymbol;
					UILabel attackingLabel;
					string attackingFormat;
					string attackedTileName;
					attackingLabel=this.subtitleLabel;
					attackingFormat=Localization.Get("SL_CHAT_NOTIFICATION_ENEMY_IS_ATTACKING_FORMAT");
					if(message.Sender.Cell.Type==0) {
						attackedTileName=Localization.Get("SL_WORLD_CHAT_TILE_NAME_WATER");
					}
 else {
						attackedTileName=message.Sender.Cell.NameWithRegion;
					}
					attackingLabel.text=string.Format(attackingFormat, attackedTileName);
					this.subtitleLabel.transform.localPosition=new UnityEngine.Vector3(8f, 0f, 0f);
					(this.subtitleLabel as UnityEngine.MonoBehaviour).GetChild("PROFILE_FACTION_SYMBOL").SetActive(false);
				}
				break;
			case 5:
				// Kinds 5 and 4 swap the report columns for a radial progress bar or a promo, and
				// neither is ever highlighted.
				base.UIObject.GetChild("TABLE_IMAGE_COL_1").SetActive(false);
				base.UIObject.GetChild("TABLE_ICON_TILE_TYPE").SetActive(false);
				base.UIObject.GetChild("COMPONENT_TABLE_CELLS").SetActive(false);
				base.UIObject.GetChild("TABLE_RADIAL_PROGRESS_BAR").SetActive(true);
				base.UIObject.GetChild("TABLE_PROMO").SetActive(false);
				highlight=false;
				break;
			case 4:
				base.UIObject.GetChild("TABLE_IMAGE_COL_1").SetActive(false);
				base.UIObject.GetChild("TABLE_ICON_TILE_TYPE").SetActive(false);
				base.UIObject.GetChild("COMPONENT_TABLE_CELLS").SetActive(false);
				base.UIObject.GetChild("TABLE_RADIAL_PROGRESS_BAR").SetActive(false);
				base.UIObject.GetChild("TABLE_PROMO").SetActive(true);
				highlight=false;
				break;
			}
			// Copies the pressed sprite onto normal and hover so a selected row keeps its pressed
			// look; otherwise the defaults are restored.
			if(highlight) {
				this.button.normalSprite=this.button.hoverSprite=this.button.pressedSprite;
			}
 else {
				this.ResetButtonSprites();
			}
		}
	}
}
