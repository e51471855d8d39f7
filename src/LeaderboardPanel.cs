/// <summary>
/// Shows a timed event's standings as a tab bar over a scrolling table, with four tabs for
/// leaderboard events and three otherwise. Selecting a tab destroys the old content control, builds
/// the one for that tab, anchors it to the header and centres its selection box on the tab's
/// column. Tab 0's label also serves as the event's period banner and is refreshed on every update.
/// </summary>
public sealed class LeaderboardPanel : Mineria.GUI.UIControl, IUpdatable {
	private TimedEvent timedEvent;

	private long selectedId;

	private TabBar tabBar;

	private Mineria.GUI.UIControl content;

	private UIWidget tableCells;

	private UIScrollView scrollView;

	public LeaderboardPanel(UnityEngine.GameObject parent, TimedEvent timedEvent, long selectedId)
	:base("PREFAB_LEADERBOARD_LIST", parent) {
		this.timedEvent=timedEvent;
		this.selectedId=selectedId;
		UnityEngine.Vector2 screenSize;
		screenSize=AppEnvironment.GetManualScreenSize();
		this.tableCells=base.UIObject.GetChild<UIWidget>("COMPONENT_TABLE_CELLS");
		// Table width is the screen width less 580, e.g. 1920 gives 1340.
		this.tableCells.width=(int)(screenSize.x-580f);
		// Vertical position is half the height left after 128, e.g. (1080-128)/2 = 476.
		this.tableCells.transform.localPosition=new UnityEngine.Vector3(-2.5f, (screenSize.y-128f)/2f, 0f);
		this.scrollView=base.UIObject.GetChild<UIScrollView>("COMPONENT_TABLE_SCROLL_VIEW");
		if(this.timedEvent.TimeOffsets.IsLeaderboard) {
			this.tabBar=new TabBar(base.UIObject.GetChild("COMPONENT_TABLE_HEADER_CELLS"), new string[] {Localization.Get("SL_UI_TABLE_KINGDOM"), Localization.Get("SL_UI_TABLE_ALLIANCE"), Localization.Get("SL_UI_TABLE_SOLDIER"), Localization.Get("SL_UI_TABLE_USER")});
		}
 else {
			this.tabBar=new TabBar(base.UIObject.GetChild("COMPONENT_TABLE_HEADER_CELLS"), new string[] {Localization.Get("SL_UI_TABLE_KINGDOM"), Localization.Get("SL_UI_TABLE_SOLDIER"), Localization.Get("SL_UI_TABLE_USER")});
		}
		this.tabBar.AddSelectionHandler(new ValueCallback<IndexedControl>(this.OnTabSelected));
		// Selecting tab 0 runs OnTabSelected, so the first content is built during construction.
		this.tabBar.SelectIndex(0);
		this.UpdateHeader();
	}
	public void OnUpdate(){
		this.UpdateHeader();
		if(this.content as IUpdatable!=null) {
			(this.content as IUpdatable).OnUpdate();
		}
	}
	/// <summary>
	/// Kept for tabs built later; the current content gets it through SetAmount only if it is a
	/// TimedEventPanel.
	/// </summary>
	public void SetSelectedId(long id){
		this.selectedId=id;
		if(this.content as TimedEventPanel!=null) {
			(this.content as TimedEventPanel).SetAmount(this.selectedId);
		}
	}
	private void OnTabSelected(IndexedControl tab){
		this.UpdateHeader();
		// The old control goes first; an index with no case leaves content null and skips the
		// anchoring below.
		ResourceHelper.DestroyAndClear(ref this.content);
		UIWidget widget;
		float columnFraction;
		columnFraction=1f;
		// Leaderboard events add an alliance tab at index 1, so the soldier and user controls sit
		// one index later than in the three-tab layout.
		if(this.timedEvent.TimeOffsets.IsLeaderboard) {
			switch (tab.GetIndex()) {
			case 0:
				if(this.timedEvent.TimeOffsets.IsKingdom) {
					this.content=new KingdomPairItem(this.tableCells.gameObject, this.tabBar, this.scrollView, this.timedEvent, this.selectedId);
				}
 else {
					this.content=new OffsetScrollDialog(this.tableCells.gameObject, this.tabBar, this.scrollView, this.timedEvent, this.selectedId);
				}
				break;
			case 1:
				this.content=new MemberListControl2(this.tableCells.gameObject, this.scrollView, this.timedEvent);
				break;
			case 2:
				this.content=new MemberListControl(this.tableCells.gameObject, this.scrollView, this.timedEvent);
				break;
			case 3:
				this.content=new ReinforcementPanel(this.tableCells.gameObject, this.scrollView, this.timedEvent);
				break;
			}
			columnFraction=0.25f;
		}
 else {
			switch (tab.GetIndex()) {
			case 0:
				if(this.timedEvent.TimeOffsets.IsKingdom) {
					this.content=new KingdomPairItem(this.tableCells.gameObject, this.tabBar, this.scrollView, this.timedEvent, this.selectedId);
				}
 else {
					this.content=new OffsetScrollDialog(this.tableCells.gameObject, this.tabBar, this.scrollView, this.timedEvent, this.selectedId);
				}
				break;
			case 1:
				this.content=new MemberListControl(this.tableCells.gameObject, this.scrollView, this.timedEvent);
				break;
			case 2:
				this.content=new ReinforcementPanel(this.tableCells.gameObject, this.scrollView, this.timedEvent);
				break;
			}
			columnFraction=0.33333334f;
		}
		if(this.content!=null) {
			UnityEngine.Transform header;
			header=(this.tableCells as UnityEngine.MonoBehaviour).GetChild("COMPONENT_TABLE_HEADER_CELLS").transform;
			widget=this.content.UIObject.GetComponent<UIWidget>();
			widget.leftAnchor.target=header;
			widget.rightAnchor.target=header;
			widget.topAnchor.target=header;
			widget.bottomAnchor.target=header;
			widget.leftAnchor.Set(0f, 0f);
			widget.rightAnchor.Set(1f, 0f);
			widget.topAnchor.Set(0f, 0f);
			widget.bottomAnchor.Set(0f, -40f);
			// Turns the fraction into the centre of the tab's column, e.g. tab 2 of four gives
			// 2*0.25+0.125 = 0.625.
			columnFraction=(float)tab.GetIndex()*columnFraction+columnFraction/2f;
			widget=this.content.UIObject.GetChild<UIWidget>("SELECTION_BOX");
			// The selection box spans 22 units either side of that centre.
			widget.leftAnchor.Set(columnFraction, -22f);
			widget.rightAnchor.Set(columnFraction, 22f);
			WidgetLayoutHelper.ResetAnchors(this.tableCells.gameObject);
		}
	}
	private void UpdateHeader(){
		if(this.timedEvent!=null) {
			string text;
			text=string.Empty;
			bool useEffect;
			useEffect=true;
			// The banner shows the wait time before the event, the remaining time while it is
			// active, and otherwise the archived notice.
			if(this.timedEvent.IsWaiting) {
				text=Localization.Format("SL_UI_LEADERBOARD_PERIOD_WAIT", new object[] {TextHelper.FormatDurationAs(this.timedEvent.LeadingPeriod, default(TextHelper.DurationFormat))});
				text=string.Format("[FFFFFF]{0}[FFFFFF]", text);
			}
 else if(this.timedEvent.IsActive) {
				text=Localization.Format("SL_UI_LEADERBOARD_PERIOD_ACTIVE", new object[] {TextHelper.FormatDurationAs(this.timedEvent.RemainingPeriod, default(TextHelper.DurationFormat))});
				// While the event is active and tab 0 is selected, the text gets a different
				// colour tag and the label effect is turned off.
				if(this.tabBar.GetSelectedIndex()==0) {
					text=string.Format("[FFB400]{0}[FFFFFF][]", text);
					useEffect=false;
				}
 else {
					text=string.Format("[FFFFFF]{0}[FFFFFF]", text);
				}
			}
 else {
				text=Localization.Get("SL_UI_LEADERBOARD_ARCHIVED");
				text=string.Format("[FFFFFF]{0}", text);
			}
			// The banner always lands on tab 0's label, whichever tab is selected.
			this.tabBar.SetLabelWithEffect(0, text, useEffect);
		}
	}
	protected override void _DisposeInternal(){
		// A new delegate removes the handler because delegates with the same target and method
		// compare equal; the tab bar is unhooked before it is destroyed.
		this.tabBar.RemoveSelectionHandler(new ValueCallback<IndexedControl>(this.OnTabSelected));
		ResourceHelper.DestroyAndClear(ref this.tabBar);
		ResourceHelper.DestroyAndClear(ref this.content);
		base._DisposeInternal();
	}
}
