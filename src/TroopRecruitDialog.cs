public sealed partial class TroopRecruitDialog : ControlRowDialog {
	/// <summary>
	/// One control per entry of availableTroops, in the same order.
	/// </summary>
	private TroopItemControl[] troopControls;

	/// <summary>
	/// Troops picked so far; taps and slider changes add here and subtract the same amount from the
	/// clicked control's troop.
	/// </summary>
	private Mineria.Data.ObservableList<SH.Model.Troop> selectedTroops;

	private Mineria.Data.ObservableList<SH.Model.Troop> availableTroops;

	private CityBase city;

	/// <summary>
	/// Limit on distinct troop types in the selection, checked by CanSelectTroopType.
	/// </summary>
	private int maxTroopTypes;

	/// <summary>
	/// When set, its Ticks() caps the total unit count of the selection.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsableAttribute (System.Diagnostics.DebuggerBrowsableState.Never)]
	private ITickSource troopSource;

	/// <summary>
	/// The open slider, if any; OnSliderClosed clears it.
	/// </summary>
	private SliderDialog slider;

	public ITickSource GetTroopSource(){
		return this.troopSource;
	}
	public void SetTroopSource(ITickSource source){
		this.troopSource=source;
		return;
	}
	protected void _InitializeDialog(CityBase cityBase, Mineria.Data.ObservableList<SH.Model.Troop> available, Mineria.Data.ObservableList<SH.Model.Troop> selected, int maxTypes, int dismissLayer){
		base._animation=Mineria.GUI.UIDialog.AnimationType.None;
		base._backgroundMode=Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		base._fullScreenEffect=Mineria.GUI.UIDialog.FullScreenEffect.BottomHalf;
		base._lightDismissLayer=dismissLayer;
		city=cityBase;
		maxTroopTypes=maxTypes;
		selectedTroops=selected;
		availableTroops=available;
		troopControls=new TroopItemControl[available.Count];
		for(int i=0; i<available.Count; i++) {
			troopControls[i]=new TroopItemControl(this.GetScrollViewObject(), Player.Current);
			troopControls[i].Troop=available[i];
			troopControls[i].AddClickListener(new System.EventHandler(this.OnTroopClicked));
			troopControls[i].ShowBadge = false;
			KeyBinding.TriggerBinding(troopControls[i].UIObject, troopControls[i].UIObject, new UnityEngine.Vector3(-80f, 118f, 0f), i);
		}
		this.LayoutControls(troopControls, 280, 200, 40, 240, 0, 1100);
	}
	/// <summary>
	/// Opens the slider for the first control of that type; no match does nothing.
	/// </summary>
	public void SelectButtonByType(int troopType){
		if(this.troopControls!=null) {
			for(int i=0; i<this.troopControls.Length; i++) {
				if(this.troopControls[i]!=null&&this.troopControls[i].Troop!=null&&this.troopControls[i].Troop.Type==troopType) {
					this.ShowSlider(this.troopControls[i]);
					break;
				}
			}
		}
	}
	/// <summary>
	/// Under the limit any type passes; at or over it, only a type already selected does, e.g.
	/// limit 2 with types 1 and 3 chosen lets 3 through and refuses 5.
	/// </summary>
	private bool CanSelectTroopType(int troopType){
		bool allowed=true;
		if(this.selectedTroops.Count>=this.maxTroopTypes) {
			allowed=false;
			for(int i=0; i<this.selectedTroops.Count; i++) {
				if(this.selectedTroops[i].Type==troopType) {
					allowed=true;
				}
			}
		}
		return allowed;
	}
	private void ShowSlider(TroopItemControl control){
		TroopRecruitDialog.TroopButtonContext context;
		context=new TroopRecruitDialog.TroopButtonContext();
		context.button=control;
		context.dialog=this;
		// A slider is rebuilt only when none is open or the open one's GetRequiredCount differs
		// from this troop type.
		if(this.slider==null||this.slider.GetRequiredCount()!=context.button.Troop.Type) {
			ResourceHelper.DestroyAndClear(ref this.slider);
			UnitData unitData;
			unitData=Player.Current.GetTile(context.button.Troop.Type, 0);
			long maxAmount;
			// Units of this type that fit in the free army space, counting those already chosen
			// back in, e.g. MaxArmySize 100, 40 used, unit space 3 and 5 chosen gives 60/3+5 = 25.
			maxAmount=(this.city.MaxArmySize-SH.Model.Troop.CalculateUnitSpace(this.selectedTroops, Player.Current))/unitData.UnitSpace+SH.Model.Troop.GetTroopCountByType(this.selectedTroops, context.button.Troop.Type);
			// The cap cannot exceed the units of this type in both lists together.
			maxAmount=System.Math.Min(maxAmount, SH.Model.Troop.GetTroopCountByType(this.availableTroops, context.button.Troop.Type)+SH.Model.Troop.GetTroopCountByType(this.selectedTroops, context.button.Troop.Type));
			if(this.GetTroopSource()!=null) {
				// With a tick source, the cap also keeps the selection's total units within
				// Ticks().
				maxAmount=System.Math.Min(maxAmount, this.GetTroopSource().Ticks()-SH.Model.Troop.CalculateUnitCount(this.selectedTroops)+SH.Model.Troop.GetTroopCountByType(this.selectedTroops, context.button.Troop.Type));
			}
			maxAmount=System.Math.Max(0L, maxAmount);
			// A negative cap becomes 0, and a type over the type limit gets 0 as well.
			if(!this.CanSelectTroopType(context.button.Troop.Type)) {
				maxAmount=0L;
			}
			UnityEngine.Vector3 screenPosition;
			// The slider's rect is centred on the control's screen position in manual-scale units
			// and takes the background's size.
			screenPosition=UICamera.currentCamera.WorldToScreenPoint(context.button.UIObject.transform.position)/AppEnvironment.GetManualScale();
			this.slider=SliderDialog.Show(new UnityEngine.Rect(screenPosition.x-context.button.GetBackground().width/2, screenPosition.y-context.button.GetBackground().height/2, (float)context.button.GetBackground().width, (float)context.button.GetBackground().height), SliderDialog.SliderPosition.SLIDER_TOP, context.button.Troop.Type, maxAmount, this.selectedTroops);
			this.slider.AddValueListener(new SliderDialog.ValueChangedHandler(context.OnSliderValueChanged));
			this.slider.OnDialogClosed+=new Mineria.GUI.UIDialog.OnDialogClosedHandler(context.OnSliderClosed);
		}
	}
	private void OnTroopClicked(object sender, System.EventArgs args){
		TroopItemControl control;
		control=sender as TroopItemControl;
		Mineria.GUI.PressAndHold pressAndHold;
		pressAndHold=control.UIObject.GetComponent<Mineria.GUI.PressAndHold>();
		if(control!=null&&control.Troop!=null&&control.Troop.Amount>0L) {
			UnitData unitData;
			unitData=Player.Current.GetTile(control.Troop.Type, 0);
			long usedSpace;
			usedSpace=SH.Model.Troop.CalculateUnitSpace(this.selectedTroops, Player.Current);
			long amount;
			// A tap moves one unit; after more than 1 s of pressing, it moves up to 10, limited by
			// free space and the tick source but at least 1, e.g. 76 of 100 used with unit space 3
			// gives 24/3 = 8.
			amount=System.Math.Min(1L, control.Troop.Amount);
			if(pressAndHold.TimeElapsed>1f) {
				amount=System.Math.Min(10L, control.Troop.Amount);
				amount=System.Math.Min(amount, (this.city.MaxArmySize-usedSpace)/unitData.UnitSpace);
				if(this.GetTroopSource()!=null) {
					amount=System.Math.Min(amount, this.GetTroopSource().Ticks()-SH.Model.Troop.CalculateUnitCount(this.selectedTroops));
				}
				amount=System.Math.Max(1L, amount);
			}
			// Holding also opens the slider, alongside the amount added below.
			if(pressAndHold.IsHolding) {
				this.ShowSlider(control);
			}
			// The floor of 1 can overshoot: with 99 of 100 used and unit space 3, 99+3 = 102, so
			// the space notice shows.
			if(usedSpace+unitData.UnitSpace*amount<=this.city.MaxArmySize) {
				if(this.GetTroopSource()!=null&&SH.Model.Troop.CalculateUnitCount(this.selectedTroops)+amount>this.GetTroopSource().Ticks()) {
					MessageDialog2.ShowNotice(Localization.Get("SL_UI_ALLIANCE_TROOP_LIMIT_REACHED"));
					pressAndHold.Reset();
				}
 else if(this.CanSelectTroopType(control.Troop.Type)) {
					SH.Model.Troop troop;
					troop=new SH.Model.Troop {Type=control.Troop.Type, Amount=amount, Level=control.Troop.Level};
					SH.Model.Troop.AddTroop(this.selectedTroops, troop);
					// Units leave the clicked entry by the amount added to the selection.
					control.Troop.Amount-=amount;
				}
 else {
					pressAndHold.Reset();
				}
			}
 else {
				MessageDialog2.ShowNotice(TextHelper.FormatLocalized("SL_UI_ERROR_TROOP_UNIT_SPACE_LIMIT", new object[] {this.city.MaxArmySize}));
				pressAndHold.Reset();
			}
		}
	}
	/// <summary>
	/// The controls are disposed and the slider is destroyed before the base teardown.
	/// </summary>
	protected override void _DestroyDialog(){
		for(int i=0; i<this.troopControls.Length; i++) {
			this.troopControls[i].Dispose();
		}
		ResourceHelper.DestroyAndClear(ref this.slider);
		base._DestroyDialog();
	}
	public static TroopRecruitDialog Show(CityBase city, System.Collections.Generic.IList<SH.Model.Troop> available, System.Collections.Generic.IList<SH.Model.Troop> selected, int maxTypes, int dismissLayer){
		return Mineria.GUI.UIDialog.CreateDialog<TroopRecruitDialog>(GameViewHelper.GetRootObject(), "prefabs/PREFAB_SELECT_TROOPS", new object[] {city, available, selected, maxTypes, dismissLayer});
	}

	private sealed partial class TroopButtonContext {
		internal TroopItemControl button;
		internal TroopRecruitDialog dialog;
		/// <summary>
		/// The slider reports the change of the selected count; the units move between the
		/// available entry and the selection, as a tap does.
		/// </summary>
		internal void OnSliderValueChanged(long delta) {
			SH.Model.Troop.AddTroop(this.dialog.selectedTroops, new SH.Model.Troop {Type=this.button.Troop.Type, Amount=delta, Level=this.button.Troop.Level});
			this.button.Troop.Amount-=delta;
		}
		internal void OnSliderClosed(Mineria.GUI.UIDialog sender) {
			// Clearing the reference lets the next ShowSlider build a new slider.
			this.dialog.slider=null;
		}
		public TroopButtonContext() {
		}
	}
}
