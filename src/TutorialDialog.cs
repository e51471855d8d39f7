/*
 * Runs a scripted first-play tutorial as a modal dialog over the city scene and the world map,
 * stepping through a fixed table of TutorialStep entries built in _InitializeDialog. NextStep runs
 * the entry at stepIndex through RunStep, which calls the step's action and then applies its
 * button, shadow and highlight flags. Advancing comes from clicks on the highlight frame, the
 * confirm, yes or no buttons or the shadow, or from ScheduleNextStep timers, while the shared
 * waiting flag blocks NextStep until a delayed highlight is in place. Many click steps first
 * perform the click the player just made on the element highlighted by the previous step, then
 * highlight the next one. Progress is kept as a stage number in PlayerPrefs, and scripted cities
 * and armies are pushed into ContinentManager and recalled when the dialog is destroyed.
 */
using UnityEngine;
using System.Collections;
using Mineria.GUI;
using Mineria.Utils;
using Mineria.Data;
using SH.GUI;
using SH.Model;
using SH.Scene;
using Mineria.Audio;
using Mineria.HumanInput;
using SH.GUI.Dialog;
using System;

/// <summary>
/// A sealed dialog that also implements IUpdatable, so once registered with UpdateManager its
/// OnUpdate runs every frame alongside the step machinery.
/// </summary>
public sealed class TutorialDialog : UIDialog, IUpdatable {

	private UIWidget leftAdvisor;
	private UIWidget rightAdvisor;
	private UIWidget speechBubble;
	private UILabel speechLabel;
	private UIWidget highlightFrame;
	/// <summary>
	/// The object that OnHighlightPress forwards press events to. HighlightObject sets it, while
	/// HighlightRect and RunStep clear it, so it is only non-null while a real UI object, not a
	/// bare rectangle, is highlighted.
	/// </summary>
	private GameObject highlightTarget;
	private GameObject pointer;
	private GameObject confirmButton;
	private GameObject yesButton;
	private GameObject noButton;
	/// <summary>
	/// Only set for the advisor variant that has an animation child; it stays null otherwise, and
	/// every use checks for that.
	/// </summary>
	private UI2DSpriteAnimation advisorAnimation;
	private CityScene cityScene;
	private MapController mapController;
	private GameObject mainMenu;
	/// <summary>
	/// Index of the next step to run. NextStep post-increments, so while an action runs stepIndex
	/// already points one past it; ScheduleNextStep, IsCurrentStep and the steps that decrement it
	/// to repeat themselves all rely on this.
	/// </summary>
	private int stepIndex;
	private int holdCount;
	/// <summary>
	/// Set by HighlightRect and cleared at the start of each step, so UpdateHighlight can tell
	/// whether the action itself already placed the frame and must not hide it.
	/// </summary>
	private bool highlightShown;
	/// <summary>
	/// While true, NextStep does nothing. Actions set it when they place a highlight after a delay,
	/// so that a click landing before the highlight appears cannot skip the step; the delayed
	/// callback clears it.
	/// </summary>
	private bool waiting;

	/// <summary>
	/// Reads the active state of one named child of the main menu, the same child that ShowMenu
	/// toggles.
	/// </summary>
	private bool IsMenuShown() {
		return mainMenu.GetChild(StringTable.igx(-474646783)).activeSelf;
	}

	private void ShowMenu(bool a) {
		mainMenu.GetChild(StringTable.igx(-474646783)).SetActive(a);
	}

	/// <summary>
	/// The stage defaults to 0 when the key was never written. The code uses 0 for not started, 1
	/// to 5 for resume points set by steps and 6 when FinishTutorial completes.
	/// </summary>
	public static int GetTutorialStage() {
		return PlayerPrefs.GetInt(StringTable.igx(-474675880), 0);
	}

	public static void SetTutorialStage(int a) {
		// Writing only on a change means the analytics index and the tracking event fire once per
		// transition, not each time a step re-asserts the current stage.
		if (GetTutorialStage() != a) {
			PlayerPrefs.SetInt(StringTable.igx(-474675880), a);
			AnalyticsTracker2.GetInstance().TrackIndex(a);
			TrackStage(a);
		}
	}

	private static void TrackStage(int a) {
		// Each stage from 0 to 6 has its own tracking event; any other value sends nothing.
		switch (a) {
			case 0: TrackingEvent.TrackEvent(StringTable.igx(-474675919)); break;
			case 1: TrackingEvent.TrackEvent(StringTable.igx(-474675944)); break;
			case 2: TrackingEvent.TrackEvent(StringTable.igx(-474675741)); break;
			case 3: TrackingEvent.TrackEvent(StringTable.igx(-474675766)); break;
			case 4: TrackingEvent.TrackEvent(StringTable.igx(-474675747)); break;
			case 5: TrackingEvent.TrackEvent(StringTable.igx(-474675804)); break;
			case 6: TrackingEvent.TrackEvent(StringTable.igx(-474675825)); break;
		}
	}

	/// <summary>
	/// Puts the main city 64 cells in from a continent corner chosen by faction. Faction 0 gets
	/// (64,64), 1 gets (width-64,64), 2 gets (width-63,height-63) and 3 gets (64,height-64). For
	/// example, on a 512-wide continent faction 1 lands at (448,64). Any other faction keeps its
	/// old position, but the cell ID is still rebuilt from it.
	/// </summary>
	public static void PlaceMainCity() {
		switch (Player.Current.Faction) {
			case 0:
				Player.Current.MainCity.PosX = 64;
				Player.Current.MainCity.PosY = 64;
				break;
			case 2:
				Player.Current.MainCity.PosX = Player.Current.Continent.ContinentWidth - 63;
				Player.Current.MainCity.PosY = Player.Current.Continent.ContinentHeight - 63;
				break;
			case 1:
				Player.Current.MainCity.PosX = Player.Current.Continent.ContinentWidth - 64;
				Player.Current.MainCity.PosY = 64;
				break;
			case 3:
				Player.Current.MainCity.PosX = 64;
				Player.Current.MainCity.PosY = Player.Current.Continent.ContinentHeight - 64;
				break;
		}
		// The cell ID must be rebuilt whenever PosX or PosY change, or it goes stale. RelocateCity
		// and StartWar follow the same rule.
		Player.Current.MainCity.MapCellID = string.Format(StringTable.igx(-474675818), Player.Current.Continent.Id, Player.Current.MainCity.PosX, Player.Current.MainCity.PosY);
	}

	/// <summary>
	/// Points the view at the scene that the resumed step expects, since the steps before it are
	/// skipped on reopen. Stage 1 shows the city, and stages 2 and 5 show the main city's map cell.
	/// Stage 3 shows the continent centre, and stage 4 shows 11 cells below it, which on a 200x200
	/// continent is (100,89), the same cell StartWar centres on. Stages 0 and 6 change nothing.
	/// </summary>
	private void RestoreStageView() {
		switch (GetTutorialStage()) {
			case 1:
				mapController.SetVisible(false);
				cityScene.IsActive(true);
				break;
			case 2:
				cityScene.IsActive(false);
				mapController.SetVisible(true);
				mapController.SetGridPosition(Player.Current.MainCity.MapLocation);
				break;
			case 3:
				cityScene.IsActive(false);
				mapController.SetVisible(true);
				mapController.SetGridPosition(Player.Current.Continent.ToWorldPosition(new Vector2(Player.Current.Continent.ContinentWidth / 2, Player.Current.Continent.ContinentHeight / 2)));
				break;
			case 4:
				cityScene.IsActive(false);
				mapController.SetVisible(true);
				mapController.SetGridPosition(Player.Current.Continent.ToWorldPosition(new Vector2(Player.Current.Continent.ContinentWidth / 2, Player.Current.Continent.ContinentHeight / 2 - 11)));
				break;
			case 5:
				cityScene.IsActive(false);
				mapController.SetVisible(true);
				mapController.SetGridPosition(Player.Current.MainCity.MapLocation);
				break;
		}
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so 0 comes up with one chance in
	/// three. The animation replays at random moments, only while both the animation child and the
	/// left advisor are active.
	/// </summary>
	public void OnUpdate() {
		if (!IsDisposed && advisorAnimation != null && UnityEngine.Random.Range(0, 3) == 0 && advisorAnimation.gameObject.activeSelf
			&& ((Component)leftAdvisor).gameObject.activeSelf)
			advisorAnimation.Play();
	}

	/// <summary>
	/// Takes the city scene, map controller and main menu that Create passes in. It disables touch
	/// gestures and sockets, builds the step table, resolves the resume point, finds the dialog's
	/// widgets and wires their handlers, then defers StartTutorial through OnStart.
	/// </summary>
	protected void _InitializeDialog(CityScene a, MapController b, GameObject c) {
		TouchGestureListener.IsEnabled = false;
		ManagedSocket.RemoveAll(true);
		DisableBackButton = true;
		// Tracking the stored stage on every open sends its event even when SetTutorialStage later
		// sees no change.
		TrackStage(GetTutorialStage());
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTopLevel;
		_shadowPrefab = StringTable.igx(-474670776);
		cityScene = a;
		mapController = b;
		mainMenu = c;
		// On the tutorial continent, all cells and armies are wiped and the grid is moved to the
		// origin, so the scripted scene starts from an empty map.
		if (Player.Current.Continent.IsTutorial) {
			ContinentManager.Instance.ClearMapCells();
			ContinentManager.Instance.ClearArmies();
			mapController.SetGridPosition(Player.Current.Continent.ToWorldPosition(new Vector2(0, 0)));
		}
		// These six names are the ones later passed to SendAttackArmy. Pushing a removed-state
		// update for each clears armies that an interrupted earlier run may have left behind.
		RemoveArmy(StringTable.igx(-474675612));
		RemoveArmy(StringTable.igx(-474675587));
		RemoveArmy(StringTable.igx(-474675638));
		RemoveArmy(StringTable.igx(-474675901));
		RemoveArmy(StringTable.igx(-474622618));
		RemoveArmy(StringTable.igx(-474675645));
		var g = this;
		// Step order matters. Each action uses fields set by earlier steps, such as
		// territoryDialog, allyCityA or playerArmy. Steps with a nonzero nextStage save that stage
		// when they run. Text steps without shadowOn keep the advisor visible and are advanced by
		// a shadow click, while shadowOn steps hide the advisors and usually advance by highlight
		// click or timer.
		var h = new TutorialStep[] {
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675624), nextStage = 1},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675678)},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675660)},
			new TutorialStep{action = PanToFront, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675682), showConfirm = true, confirmKey = StringTable.igx(-474675488)},
			new TutorialStep{action = ShowMapButton, shadowOn = true},
			new TutorialStep{action = EnterWorldMap, shadowOn = true, nextStage = 2},
			new TutorialStep{action = OpenTerritory, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675466)},
			new TutorialStep{action = ZoomMarker, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675496)},
			new TutorialStep{action = CenterMarker, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675550)},
			new TutorialStep{action = HighlightMarker, shadowOn = true},
			new TutorialStep{action = StartInvasion, shadowOn = true, nextStage = 3},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675532)},
			new TutorialStep{action = PanToEnemy, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675554)},
			new TutorialStep{action = PanToAlly, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675360)},
			new TutorialStep{action = PanBesideAlly, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675382)},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675364)},
			new TutorialStep{action = PanToNewSite, shadowOn = true},
			new TutorialStep{action = Idle, shadowOn = true, highlightRect = new Rectangle{X = -100, Y = -80, Width = 200, Height = 160}},
			new TutorialStep{action = SelectNewSite, shadowOn = true},
			new TutorialStep{action = GrantRelocationItem, shadowOn = true},
			new TutorialStep{action = ClickLastItem, shadowOn = true},
			new TutorialStep{action = RelocateCity, shadowOn = true},
			new TutorialStep{action = AddEnemyCity, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675418)},
			new TutorialStep{action = ShowRightText, textKey = StringTable.igx(-474675448)},
			new TutorialStep{action = AddAllyCity, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675438)},
			new TutorialStep{action = ShowRightText, textKey = StringTable.igx(-474675228)},
			new TutorialStep{action = SendAllyArmies, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675250)},
			new TutorialStep{action = PanToTarget, shadowOn = true},
			new TutorialStep{action = SelectTarget, shadowOn = true},
			new TutorialStep{action = FillTroops, shadowOn = true, pathNames = new string[] {StringTable.igx(-474675248), StringTable.igx(-474675317)}},
			new TutorialStep{action = ClickTroopsButton, shadowOn = true, pathNames = new string[] {StringTable.igx(-474675306), StringTable.igx(-474667352), StringTable.igx(-474640753)}},
			new TutorialStep{action = ClickMarchButton, shadowOn = true, pathNames = new string[] {StringTable.igx(-474675306), StringTable.igx(-474667352), StringTable.igx(-474660247)}},
			new TutorialStep{action = SendAttack, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675125)},
			new TutorialStep{action = Idle, shadowOn = true, pathNames = new string[] {StringTable.igx(-474675107), StringTable.igx(-474675139)}},
			new TutorialStep{action = GrantRewardItem, shadowOn = true},
			new TutorialStep{action = ClickLastItem, shadowOn = true},
			new TutorialStep{action = MarchToBattle, shadowOn = true},
			new TutorialStep{action = StartWar, shadowOn = true, nextStage = 4},
			new TutorialStep{action = PanToAllyCity, shadowOn = true},
			new TutorialStep{action = ShowRightText, textKey = StringTable.igx(-474675172)},
			new TutorialStep{action = ReturnAllyArmy, shadowOn = true},
			new TutorialStep{action = PanToPlayerCity, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474674970)},
			new TutorialStep{action = AskNotifications, showButtons = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675000), showButtons = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474674990), showConfirm = true, confirmKey = StringTable.igx(-474656991)},
			new TutorialStep{action = ReturnPlayerArmy, shadowOn = true},
			new TutorialStep{action = PlaceStartingCity, shadowOn = true, nextStage = 5},
			new TutorialStep{action = SendExpedition, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675036)},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675058)},
			new TutorialStep{action = ShowCityButton, shadowOn = true},
			new TutorialStep{action = ReturnToCity, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474675056)},
			new TutorialStep{action = HighlightMenuItem, shadowOn = true},
			new TutorialStep{action = OpenLordDialog, shadowOn = true},
			new TutorialStep{action = OpenBuildingDialog, shadowOn = true},
			new TutorialStep{action = PlaceBuilding, shadowOn = true},
			new TutorialStep{action = StartConstruction, shadowOn = true},
			new TutorialStep{action = WaitForConstruction, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474674822)},
			new TutorialStep{action = PanToBuilding, shadowOn = true},
			new TutorialStep{action = ClickBuilding, shadowOn = true},
			new TutorialStep{action = HighlightHoldButton, shadowOn = true},
			new TutorialStep{action = PressHoldButton, shadowOn = true},
			new TutorialStep{action = HighlightTrainButton, shadowOn = true},
			new TutorialStep{action = TrainUnit, shadowOn = true},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474674868)},
			new TutorialStep{action = ShowLeftText, textKey = StringTable.igx(-474674858)},
			new TutorialStep{action = FinishTutorial, shadowOn = true}
		};
		g.steps = h;
		// A first open moves stage 0 to 1, which fires the stage-1 tracking, and the search below
		// then finds step 0, whose nextStage is 1.
		if (GetTutorialStage() == 0)
			SetTutorialStage(1);
		stepIndex = 0;
		// Picks the first step whose nextStage equals the stored stage and reruns it. For example,
		// stage 3 resumes at the StartInvasion step, so the invasion scene is rebuilt. Stage 6, or
		// any stage that no step sets, runs off the end and restarts from step 0.
		while (stepIndex < steps.Length && steps[stepIndex].nextStage != GetTutorialStage())
			stepIndex++;
		if (stepIndex >= steps.Length)
			stepIndex = 0;
		// The advisor prefab depends on the profile, and only one variant has the animation child.
		// advisorAnimation is null for the other, which OnUpdate and the show and hide methods
		// check.
		if (ProfileInfo.Current != null && ProfileInfo.Current.IsFemaleTutorial) {
			leftAdvisor = ResourceHelper.AddResourceChild(StringTable.igx(-474674888), DialogObject).GetComponent<UIWidget>();
			advisorAnimation = leftAdvisor.GetChild<UI2DSpriteAnimation>(StringTable.igx(-474670810));
		} else {
			leftAdvisor = ResourceHelper.AddResourceChild(StringTable.igx(-474674918), DialogObject).GetComponent<UIWidget>();
			advisorAnimation = null;
		}
		// With a centred origin and pivot, this offset puts the advisor's bottom-left corner at
		// the screen's bottom-left. For example, a 400x500 widget on a 1280x720 manual screen sits
		// at (-440,-110).
		Vector2 f = AppEnvironment.GetManualScreenSize();
		((Component)leftAdvisor).transform.localPosition = new Vector3((leftAdvisor.width-f.x)/2, (leftAdvisor.height-f.y)/2, 0);
		rightAdvisor = DialogObject.GetChild<UIWidget>(StringTable.igx(-474674714));
		speechBubble = DialogObject.GetChild<UIWidget>(StringTable.igx(-474624448));
		speechLabel = speechBubble.GetChild<UILabel>(StringTable.igx(-474624785));
		pointer = DialogObject.GetChild(StringTable.igx(-474655619));
		highlightFrame = DialogObject.GetChild<UIWidget>(StringTable.igx(-474633952));
		// A press on the frame is forwarded to highlightTarget, while a click advances the
		// tutorial, so the frame stands in for the highlighted control.
		highlightFrame.GetEventListener().onPress = OnHighlightPress;
		highlightFrame.GetEventListener().onClick = OnHighlightClick;
		confirmButton = DialogObject.GetChild(StringTable.igx(-474674691));
		confirmButton.GetEventListener().onClick = OnConfirmClick;
		yesButton = DialogObject.GetChild(StringTable.igx(-474649615));
		yesButton.GetEventListener().onClick = OnYesClick;
		noButton = DialogObject.GetChild(StringTable.igx(-474649649));
		noButton.GetEventListener().onClick = OnNoClick;
		((Component)leftAdvisor).gameObject.SetActive(false);
		if (advisorAnimation != null) ((Component)advisorAnimation).gameObject.SetActive(false);
		((Component)rightAdvisor).gameObject.SetActive(false);
		confirmButton.SetActive(false);
		ResetSpeechBubble();
		RestoreStageView();
		// Registration is what makes OnUpdate run every frame.
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
		// StartTutorial runs 0.01 s later through OnStart rather than inline, after initialization
		// has returned.
		UpdateManager.BeginInvoke((System.Action)(OnStart), 0.01f);
	}

	/// <summary>
	/// Undoes the global state that the tutorial changed. It restores the frame rate, back button,
	/// menu and touch gestures, recalls every scripted army, wipes the tutorial continent and
	/// destroys any child dialogs, then calls the base class last.
	/// </summary>
	protected override void _DestroyDialog() {
		// The lock is released before switching, the same order StartTutorial uses before it
		// re-locks at high frame rate.
		FPSController.FPSLocked = false;
		FPSController.SwitchToLowFPS();
		DisableBackButton = false;
		ShowMenu(true);
		TouchGestureListener.IsEnabled = true;
		RecallArmy(enemyArmyA);
		RecallArmy(enemyArmyB);
		RecallArmy(enemyArmyC);
		RecallArmy(playerArmy);
		RecallArmy(allyArmyA);
		RecallArmy(allyArmyB);
		if (Player.Current.Continent.IsTutorial) {
			ContinentManager.Instance.ClearMapCells();
			ContinentManager.Instance.ClearArmies();
		}
		ResourceHelper.DestroyAndClear(ref lordDialog);
		ResourceHelper.DestroyAndClear(ref territoryDialog);
		ResourceHelper.DestroyAndClear(ref buildingDialog);
		ResourceHelper.DestroyAndClear(ref menuDialog);
		base._DestroyDialog();
	}

	/// <summary>
	/// The ID is built with the same format and prefix as CreateArmy, so a state-3 update for a
	/// name targets the army that was created under it. Nothing needs to exist yet, which lets the
	/// constructor use it for pre-cleaning.
	/// </summary>
	private void RemoveArmy(string a) {
		ContinentManager.Instance.UpdateArmy(new Army{ArmyID = string.Format(StringTable.igx(-474674740), StringTable.igx(-474625213), a), State = 3, LastUpdate = ServerClock.GetServerNow()});
	}

	private void RecallArmy(Army a) {
		// Null armies are skipped, since any of the six fields may never have been set if the
		// tutorial was left early.
		if (a != null) {
			// Marking the object itself as state 3 makes the pending callbacks in SendAttackArmy
			// and MarchToBattle, which check State != 3, skip it.
			a.State = 3;
			RemoveArmy(a.Name);
			if (a.IsOwnedBy(Player.Current))
				Player.Current.Report.AddOrUpdateArmy(a);
		}
	}

	/// <summary>
	/// Replaces the army's route with two waypoints, from where it is drawn now to its target b
	/// seconds later, and sets OperationReady to the same moment. For example, b = 5 makes it
	/// arrive and be ready 5 s from now.
	/// </summary>
	private void MoveArmy(Army a, float b) {
		a.WayPoints = new WayPoint[] {
			new WayPoint {Time = ServerClock.GetServerNow(), Position = (PointF)a.CurrentDisplayLocation},
			new WayPoint {Time = ServerClock.GetServerNow().AddSeconds(b), Position = (PointF)a.Target.MapLocation}
		};
		a.OperationReady = ServerClock.GetServerNow().AddSeconds(b);
		a.LastUpdate = ServerClock.GetServerNow();
		ContinentManager.Instance.UpdateArmy(a);
	}

	/// <summary>
	/// Runs once after initialization. It detaches the advisors and bubble from their anchors,
	/// parks both advisors off screen, hooks the shadow click, hides the menu, pins a high frame
	/// rate and runs the first step.
	/// </summary>
	private void StartTutorial() {
		// Clearing the NGUI anchors keeps anchor layout from pulling the widgets back while their
		// positions are tweened.
		leftAdvisor.SetAnchor((Transform)null);
		rightAdvisor.SetAnchor((Transform)null);
		speechBubble.SetAnchor((Transform)null);
		HideRightAdvisor();
		HideLeftAdvisor();
		Shadow.GetEventListener().onClick = OnShadowClick;
		ShowMenu(false);
		// Unlocking, switching and then re-locking holds the high frame rate until _DestroyDialog
		// unlocks it again.
		FPSController.FPSLocked = false;
		FPSController.SwitchToHighFPS();
		FPSController.FPSLocked = true;
		NextStep();
	}

	private void NextStep() {
		// Nothing happens past the last step or while waiting, so duplicate clicks and stale
		// timers cannot run a step twice.
		if (stepIndex < steps.Length && !waiting) {
			RunStep(steps[stepIndex++]);
		}
	}

	/// <summary>
	/// Clears per-step highlight state and the waiting flag, runs the action, and then applies the
	/// step's UI flags only if the action did not close the dialog. When an action calls NextStep
	/// itself, as AskNotifications does, the inner step is applied first and the outer step's flags
	/// and stage are applied after it.
	/// </summary>
	private void RunStep(TutorialStep a) {
		TouchGestureListener.ResetIdleDetection();
		highlightShown = false;
		highlightTarget = null;
		waiting = false;
		a.action(a);
		if (!IsDisposed) {
			UpdateButtons(a);
			UpdateShadow(a);
			UpdateHighlight(a);
			// A nextStage of 0 means no stage change, and the stage is written only after the
			// action has run.
			if (a.nextStage != 0) {
				SetTutorialStage(a.nextStage);
			}
		}
	}

	/// <summary>
	/// Captures the stepIndex seen by the caller and advances after b seconds only if it is
	/// unchanged and the dialog is alive. For example, an action running with stepIndex 11
	/// schedules for index 11; if a click moves the index to 12 first, the timer does nothing.
	/// </summary>
	private void ScheduleNextStep(int a, float b) {
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed && stepIndex == a)
				NextStep();
		}, b);
	}

	private void UpdateButtons(TutorialStep a) {
		if (a.showConfirm) {
			confirmButton.SetActive(true);
			// The key goes to the UILocalize component and the text is also set directly, so the
			// label is right at once and stays tied to the key.
			confirmButton.GetChild<UILocalize>(StringTable.igx(-474624785)).key = a.confirmKey;
			confirmButton.GetChild<UILabel>(StringTable.igx(-474624785)).text = Localization.Get(a.confirmKey);
		} else {
			confirmButton.SetActive(false);
		}
		if (a.showButtons) {
			yesButton.SetActive(true);
			noButton.SetActive(true);
		} else {
			yesButton.SetActive(false);
			noButton.SetActive(false);
		}
	}

	private void UpdateShadow(TutorialStep a) {
		// Shadow steps hide the advisors and the bubble, and the two branches set different shadow
		// sprites.
		if (a.shadowOn) {
			HideAdvisors();
			Shadow.GetComponent<UISprite>().spriteName = StringTable.igx(-474640744);
		} else {
			Shadow.GetComponent<UISprite>().spriteName = StringTable.igx(-474670749);
		}
	}

	/// <summary>
	/// The step's own path highlight wins, then its fixed rectangle. Otherwise the frame is hidden
	/// unless the action already showed one. Delayed highlights placed by action callbacks appear
	/// only after this has hidden the frame.
	/// </summary>
	private void UpdateHighlight(TutorialStep a) {
		if (a.pathNames != null) {
			HighlightPath(a.pathNames);
		} else if (a.highlightRect != null) {
			highlightFrame.gameObject.SetActive(true);
			// Rectangle Left and Top become the Rect's x and y. For example, the Idle step's
			// (-100,-80,200,160) centres the frame on the dialog origin.
			HighlightRect(new Rect(a.highlightRect.Left, a.highlightRect.Top, a.highlightRect.Width, a.highlightRect.Height));
		} else {
			if (!highlightShown)
				HideHighlight();
		}
	}

	private void HideHighlight() {
		highlightFrame.gameObject.SetActive(false);
		pointer.gameObject.SetActive(false);
	}

	private void HighlightPath(string[] a) {
		// Resolves the child path from the game view root at the moment of the call, so the target
		// must already exist.
		HighlightObject(GameViewHelper.GetRootObject().GetChild(a));
	}

	private void HighlightObject(GameObject a) {
		// The bounds are taken relative to the dialog transform, so the frame lands in the
		// dialog's own coordinates; the width and height are twice the extents.
		var b = NGUIMath.CalculateRelativeWidgetBounds(DialogObject.transform, a.transform);
		HighlightRect(new Rect(b.min.x, b.min.y, b.extents.x * 2, b.extents.y * 2));
		// This assignment comes after HighlightRect because HighlightRect resets highlightTarget
		// to null.
		highlightTarget = a;
	}

	/// <summary>
	/// Centres the frame on the rectangle, truncating its size to whole units, and tweens the
	/// pointer over 0.4 s to a corner inset by 16 units, rotated by ±45 or ±135 degrees.
	/// </summary>
	private void HighlightRect(Rect a) {
		highlightShown = true;
		highlightTarget = null;
		highlightFrame.gameObject.SetActive(true);
		highlightFrame.transform.localPosition = new Vector3(a.center.x, a.center.y, 0f);
		highlightFrame.width = (int)a.width;
		highlightFrame.height = (int)a.height;
		pointer.SetActive(true);
		switch (pointerCorner) {
			case CornerSide.Auto:
				// In Auto mode the pointer keeps whichever side it already leans toward: a
				// rotation at or above 180 degrees goes top-right, otherwise top-left. This avoids a
				// jump across the frame.
				if (pointer.transform.localRotation.eulerAngles.z >= 180) {
					// Euler z reads back in the range 0 to 360, so the -45 used here is stored as
					// 315 and the pointer keeps choosing top-right. For the rectangle
					// (-100,-80,200,160), top-right is (84,64) and top-left is (-84,64).
					TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + a.width - 16, a.y + a.height - 16, 0));
					TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, -45));
				} else {
					TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + 16, a.y + a.height - 16, 0));
					TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, 45));
				}
				break;
			case CornerSide.TopLeft:
				TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + 16, a.y + a.height - 16, 0));
				TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, 45));
				break;
			case CornerSide.TopRight:
				TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + a.width - 16, a.y + a.height - 16, 0));
				TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, -45));
				break;
			case CornerSide.BottomLeft:
				TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + 16, a.y + 16, 0));
				TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, 135));
				break;
			case CornerSide.BottomRight:
				TweenPosition.Begin(pointer, 0.4f, new Vector3(a.x + a.width - 16, a.y + 16, 0));
				TweenRotation.Begin(pointer, 0.4f, Quaternion.Euler(0, 0, -135));
				break;
		}
		// Any explicit corner applies to one highlight only; after that the pointer returns to
		// Auto.
		pointerCorner = CornerSide.Auto;
	}

	/// <summary>
	/// Slides both advisors off screen, collapses and clears the speech bubble, then deactivates
	/// the advisor objects, so the next text step has to slide an advisor back in.
	/// </summary>
	private void HideAdvisors() {
		HideRightAdvisor();
		HideLeftAdvisor();
		ResetSpeechBubble();
		((Component)leftAdvisor).gameObject.SetActive(false);
		if (advisorAnimation != null) ((Component)advisorAnimation).gameObject.SetActive(false);
		((Component)rightAdvisor).gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns the last child of a fixed list container. The container needs at least one child, or
	/// GetChild is called with -1.
	/// </summary>
	private GameObject GetLastListItem() {
		var a = GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474674733), StringTable.igx(-474624463));
		return a.transform.GetChild(a.transform.childCount - 1).gameObject;
	}

	/// <summary>
	/// Scales b by 0.41666666 and shifts the map along one axis by faction, plus a 5% upward term.
	/// For example, with b = 1.5 the factor is 0.625, and with map height 800, faction 0 gets y =
	/// 500 + 25 = 525. For another faction the result is only the upward term.
	/// </summary>
	private Vector3 GetMarkerOffset(ContinentMap a, float b) {
		b *= 0.41666666f;
		var c = Vector3.zero;
		switch (Player.Current.Faction) {
			case 0:
				c.y += a.GetMapHeightPixels() * b;
				break;
			case 2:
				c.y -= a.GetMapHeightPixels() * b;
				break;
			case 1:
				c.x -= a.GetMapWidthPixels() * b;
				break;
			case 3:
				c.x += a.GetMapWidthPixels() * b;
				break;
		}
		return c + Vector3.up * a.GetMapHeightPixels() * 0.05f * b;
	}

	private void AskNotifications(TutorialStep a) {
		// Yes saves a null registration ID and No saves a fixed string. Each handler clears itself
		// after one use, so later yes or no clicks fall back to NextStep.
		yesAction = () => {
			PushNotificationService.SaveRegistrationId(null);
			yesAction = null;
			NextStep();
		};
		noAction = () => {
			PushNotificationService.SaveRegistrationId(StringTable.igx(-474626410));
			noAction = null;
			NextStep();
		};
		// Advancing at once shows the next step's question text with yes and no buttons; that
		// step's click then runs one of the handlers above.
		NextStep();
	}

	/// <summary>
	/// The stage-5 resume point. It gives the main city its final faction-corner position, no
	/// troops and fixed resources, places nearby scenery cells, and creates the player's city cell
	/// 0.5 s later while blocking input. The timer moves on after 2 s.
	/// </summary>
	private void PlaceStartingCity(TutorialStep a) {
		PlaceMainCity();
		Player.Current.MainCity.TroopsArray = new Troop[0];
		Player.Current.MainCity.Crystal = 2000;
		Player.Current.MainCity.Mithril = 2000;
		Player.Current.MainCity.Gold = 450;
		var c = SceneManager.CurrentScene as IFullScreenEffect;
		if (c != null)
			c.Effect = FullScreenEffect.Disabled;
		cityScene.IsActive(false);
		mapController.SetVisible(true);
		mapController.SetGridPosition(Player.Current.MainCity.MapLocation);
		mapController.Refresh(false);
		Point x = new Point();
		x.X = (int)Player.Current.MainCity.PosX;
		x.Y = (int)Player.Current.MainCity.PosY;
		// Two cells at level 10 (types 6 and 7), then four at level 1 (types 17, 10, 6 and 9).
		// Each placement can fail and be skipped silently.
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 6, 10);
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 7, 10);
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 17, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 10, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 6, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)x, 9, 1);
		waiting = true;
		// The lambda uses the captured point x, so it still sees the placed position after 0.5 s.
		UpdateManager.BeginInvoke(() => {
			if (!this.IsDisposed)
				this.playerCity = CreateCity(string.Empty, Player.Current.Faction, (int)x.X, (int)x.Y, 1);
			waiting = false;
		}, 0.5F);
		ScheduleNextStep(stepIndex, 2.0f);
	}

	/// <summary>
	/// Creates an army from the main city's cell to a new type-0 cell 60 rows lower in Y, for
	/// example (64,64) to (64,4), with a 600 s duration, troop type 0 and state 2. The target cell
	/// exists only on the army and is not pushed to ContinentManager.
	/// </summary>
	private void SendExpedition(TutorialStep a) {
		var inf = LordInfo.FromUser(Player.Current);
		// The lord info is the player's own, with only the UserID replaced by a prefixed ID.
		inf.UserID = string.Format(StringTable.igx(-474674755), StringTable.igx(-474625213));
		playerArmy = CreateArmy(StringTable.igx(-474674815), inf, ContinentManager.Instance.GetMapCell(Player.Current.MainCity.Continent, new Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY)), new MapCell {
			MapCellID = MapCell.CreateMapCellID(StringTable.igx(-474625213), (int)Player.Current.MainCity.PosX, (int)Player.Current.MainCity.PosY - 60),
			Type = 0,
			X = (int)Player.Current.MainCity.PosX,
			Y = (int)Player.Current.MainCity.PosY - 60,
			Level = 1,
			LastUpdate = ServerClock.GetServerNow()
		}, 600, 0, 2);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void HighlightMarker(TutorialStep a) {
		// A 200x200 box around the continent map's current local position, which ZoomMarker and
		// CenterMarker have already moved.
		Vector3 p = territoryDialog.GetContinentMap().UIObject.transform.localPosition;
		HighlightRect(new Rect {
			x = p.x - 100,
			y = p.y - 100,
			width = 200,
			height = 200
		});
	}

	/// <summary>
	/// Moves the continent map to the faction offset for 1.5 while scaling its child by 1.5 over
	/// 0.3 s. When the tween ends, markers are redrawn and the position is snapped to the exact
	/// offset. The timer fires at 0.5 s, after the 0.3 s tweens.
	/// </summary>
	private void ZoomMarker(TutorialStep a) {
		territoryDialog.GetContinentMap().HideAllMarkers();
		TweenPosition.Begin(territoryDialog.GetContinentMap().UIObject, 0.3f, GetMarkerOffset(territoryDialog.GetContinentMap(), 1.5f));
		var b = territoryDialog.GetContinentMap().UIObject.GetChild(StringTable.igx(-474641470));
		TweenScale.Begin(b, 0.3f, b.transform.localScale * 1.5f).SetOnFinished(() => {
			territoryDialog.GetContinentMap().HideAllMarkers();
			territoryDialog.GetContinentMap().RefreshMarkers(true);
			territoryDialog.GetContinentMap().UIObject.transform.localPosition = GetMarkerOffset(territoryDialog.GetContinentMap(), 1.5f);
		});
		ScheduleNextStep(stepIndex, 0.5f);
	}

	private void CenterMarker(TutorialStep a) {
		territoryDialog.GetContinentMap().HideAllMarkers();
		TweenPosition.Begin(territoryDialog.GetContinentMap().UIObject, 0.3f, new Vector3(0, territoryDialog.GetContinentMap().UIObject.transform.localScale.y, 0));
		var b = territoryDialog.GetContinentMap().UIObject.GetChild(StringTable.igx(-474641470));
		// Scales multiply the current value, so after ZoomMarker the child is 1.5 × 1.2 = 1.8
		// times its starting size.
		TweenScale.Begin(b, 0.3f, b.transform.localScale * 1.2f).SetOnFinished(() => {
			territoryDialog.GetContinentMap().HideAllMarkers();
			territoryDialog.GetContinentMap().RefreshMarkers(true);
			territoryDialog.GetContinentMap().UIObject.transform.localPosition = new Vector3(0, territoryDialog.GetContinentMap().UIObject.transform.localScale.y, 0);
		});
		// This step schedules no timer. After the 0.5 s block it waits for a shadow click, since
		// it shows no frame or buttons.
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!this.IsDisposed)
				this.waiting = false;
		}, 0.5F);
	}

	/// <summary>
	/// Opens the territory dialog for the current continent, which later marker steps read through
	/// territoryDialog.
	/// </summary>
	private void OpenTerritory(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		territoryDialog = TerritoryDialog.ShowFor(Player.Current.Continent, null);
		territoryDialog.DialogObject.GetChild(StringTable.igx(-474663308)).SetActive(false);
		ScheduleNextStep(stepIndex, 0.5f);
	}

	/// <summary>
	/// Tries up to 16 random offsets. Int Random.Range(-4,4) yields -4 to 3 on each axis, and
	/// offsets within one cell of the centre are rejected. A candidate is used when no cell exists
	/// there or its Type is 0. For example, around (64,64) the offset (1,-1) is skipped but (2,-1)
	/// creates a cell at (66,63). The method returns null if every try fails.
	/// </summary>
	private MapCell PlaceRandomCell(Continent a, Vector2 b, int c, int d) {
		MapCell m = null;
		for (var x = 0; x < 16; x++) {
			var p = b;
			p.x += UnityEngine.Random.Range(-4, 4);
			p.y += UnityEngine.Random.Range(-4, 4);
			if (Mathf.Abs(p.x - b.x) > 1 || Mathf.Abs(p.y - b.y) > 1) {
				m = ContinentManager.Instance.GetMapCell(a, p);
				if (m != null && m.Type != 0)
					m = null;
				else {
					m = CreateCell(c, (int)p.x, (int)p.y, d);
					break;
				}
			}
		}
		return m;
	}

	/// <summary>
	/// The stage-2 resume point. It switches from the city to the map around the main city, plays
	/// map music, places the player's city and nearby cells, then frames a fixed screen area.
	/// </summary>
	private void EnterWorldMap(TutorialStep a) {
		ShowMenu(false);
		cityScene.IsActive(false);
		mapController.SetVisible(true);
		mapController.SetGridPosition(Player.Current.MainCity.MapLocation);
		mapController.Refresh(false);
		AudioManager.PlayMusic(StringTable.igx(-474674786));
		var y = new Point();
		y.X = (int)Player.Current.MainCity.PosX;
		y.Y = (int)Player.Current.MainCity.PosY;
		playerCity = CreateCity(string.Empty, Player.Current.Faction, (int)y.X, (int)y.Y, 2);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 6, 10);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 7, 10);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 17, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 10, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 6, 1);
		PlaceRandomCell(Player.Current.Continent, (Vector2)y, 9, 1);
		var h = AppEnvironment.GetManualScreenSize();
		// For a 1280x720 manual screen this box is (340,60) with size 172x172, a fixed spot rather
		// than a measured control.
		HighlightRect(new Rect {
			x = h.x / 2 - 300,
			y = h.y / 2 - 300,
			width = 172,
			height = 172
		});
	}

	private void ReturnToCity(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		ShowMenu(false);
		mapController.SetVisible(false);
		cityScene.IsActive(true);
		ScheduleNextStep(stepIndex, 0.5f);
	}

	/// <summary>
	/// Shows the menu with the city button instead of the map button, then highlights the city
	/// button 0.1 s later, after the toggle; waiting blocks clicks meanwhile.
	/// </summary>
	private void ShowCityButton(TutorialStep a) {
		ShowMenu(true);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474674582)).SetActive(false);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474673046)).SetActive(true);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightObject(mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474673046)));
			}
			waiting = false;
		}, 0.1f);
	}

	/// <summary>
	/// The mirror of ShowCityButton: it shows and highlights the map button.
	/// </summary>
	private void ShowMapButton(TutorialStep a) {
		ShowMenu(true);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474674582)).SetActive(true);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474673046)).SetActive(false);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightObject(mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474674582)));
			}
			waiting = false;
		}, 0.1f);
	}

	/// <summary>
	/// Leaves the map button showing but highlights a third menu entry from the same container.
	/// </summary>
	private void HighlightMenuItem(TutorialStep a) {
		ShowMenu(true);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474674582)).SetActive(true);
		mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474673046)).SetActive(false);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightObject(mainMenu.GetChild(StringTable.igx(-474626865), StringTable.igx(-474674257)));
			}
			waiting = false;
		}, 0.1f);
	}

	private void OpenLordDialog(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		// The call passes no delay to BeginInvoke, and waiting holds until the callback has run.
		lordDialog = LordActionDialog.ShowFullScreen(255, null);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				// Scans the list rows for the first one whose label matches a given localized
				// string and highlights it. If none matches, the frame stays hidden and the step
				// waits for a shadow click.
				var p = GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474674253), StringTable.igx(-474674275), StringTable.igx(-474624463), StringTable.igx(-474648953));
				for (var x = 0; x < p.transform.childCount; x++) {
					var v = p.transform.GetChild(x).gameObject.GetChild<UILabel>(StringTable.igx(-474624785));
					if (v != null && v.text == Localization.Get(StringTable.igx(-474660680))) {
						HighlightObject(p.transform.GetChild(x).gameObject);
						break;
					}
				}
			}
			waiting = false;
		});
	}

	private void OpenBuildingDialog(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		// The host is read before the lord dialog is destroyed, since the building dialog opens on
		// it.
		var c = lordDialog.Host;
		buildingDialog = CityBuildingDialog.ShowDialog(c, 0);
		ResourceHelper.DestroyAndClear(ref lordDialog);
		// Building ID 7 is the type that later steps build, train in and look up. If its control
		// is missing, no highlight is shown.
		var p = buildingDialog.FindControlByBuildingId(7);
		if (p != null) {
			HighlightObject(p.UIObject);
		}
	}

	private void PlaceBuilding(TutorialStep a) {
		// Places building type 7 at tile (-7,-3), the same tile StartConstruction and
		// PanToBuilding use.
		Player.Current.MainCity.Construct(7, -7, -3);
		buildingDialog.Host.Dialog.CloseDialog();
		ResourceHelper.DestroyAndClear(ref buildingDialog);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				var h = AppEnvironment.GetManualScreenSize();
				// Converts the world position of a child of the city object to manual-scale screen
				// units, then shifts it to a centred origin. For example, screen point (800,500)
				// at scale 1 on 1280x720 becomes (160,140), giving the box (100,80,120,120).
				var o = UnityEngine.Camera.main.WorldToScreenPoint(cityScene.GetCityObject().GetChild(StringTable.igx(-474674054), StringTable.igx(-474649615)).transform.position);
				o = o / AppEnvironment.GetManualScale();
				o.x -= h.x / 2;
				o.y -= h.y / 2;
				HighlightRect(new Rect {
					x = o.x - 60,
					y = o.y - 60,
					width = 120,
					height = 120
				});
			}
			waiting = false;
		}, 0.2f);
	}

	/// <summary>
	/// Confirms the selected building, then adds a local type-7 record at (-7,-3) that finishes
	/// upgrading in 2.5 s, and deducts its crystal, mithril and gold cost. The 4 s timer fires
	/// after that 2.5 s.
	/// </summary>
	private void StartConstruction(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		Player.Current.MainCity.ConfirmConstruction(Player.Current, Player.Current.MainCity.SelectedBuilding, false);
		Building d = new Building();
		// Current UTC ticks give the record a numeric ID without a server round trip.
		d.BuildingId = System.DateTime.UtcNow.Ticks;
		d.BuildingType = 7;
		d.Level = 0;
		d.State = 0;
		d.UpgradeReady = ServerClock.GetServerNow().AddSeconds(2.5);
		d.X = -7;
		d.Y = -3;
		d.Parent = Player.Current.MainCity;
		Player.Current.MainCity.buildings.Add(d);
		Player.Current.MainCity.OnUpdate();
		Player.Current.MainCity.Crystal -= d.Info.Sprite.Crystal;
		Player.Current.MainCity.Mithril -= d.Info.Sprite.Mithril;
		Player.Current.MainCity.Gold -= d.Info.Sprite.Gold;
		ScheduleNextStep(stepIndex, 4);
	}

	/// <summary>
	/// Until the type-7 building reaches state 1, the index is stepped back so that the next
	/// advance (a shadow click, since this step sets no timer) reruns this check. Once it is built,
	/// the tutorial moves on after 0.1 s.
	/// </summary>
	private void WaitForConstruction(TutorialStep a) {
		var p = Player.Current.MainCity.FindBuildingOfType(7);
		if (p.State != 1) {
			stepIndex--;
		} else {
			ScheduleNextStep(stepIndex, 0.1f);
		}
	}

	private void PanToBuilding(TutorialStep a) {
		// Tweens the city camera over 0.3 s to tile (-7,-3) on the x/z plane, where the building
		// was placed.
		TweenPosition.Begin(cityScene.GetCameraObject(), 0.3f, new Vector3(-7 * ScreenGeometry.tileSize, 0, -3 * ScreenGeometry.tileSize));
		// The building is selected when the pan ends at 0.3 s, and the highlight comes 0.5 s after
		// that, once the selection UI has had time to appear.
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed)
				Player.Current.MainCity.SelectedBuilding = Player.Current.MainCity.FindBuildingOfType(7);
		}, 0.3F);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightPath(new string[] {StringTable.igx(-474675107), StringTable.igx(-474674567)});
			}
			waiting = false;
		}, 0.8F);
	}

	private void ClickBuilding(TutorialStep a) {
		// Sends the named message to the building object highlighted by PanToBuilding, carrying
		// out the player's click.
		GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675107), StringTable.igx(-474674567)).SendMessage(StringTable.igx(-474616127));
		ScheduleNextStep(stepIndex, 0.5f);
	}

	/// <summary>
	/// The frame's PressAndHold is turned on and the target's parent has its own turned off, so
	/// holds on the frame reach the parent only through OnHighlightPress forwarding, which now
	/// points at the parent.
	/// </summary>
	private void HighlightHoldButton(TutorialStep a) {
		HighlightPath(new string[] {StringTable.igx(-474674597), StringTable.igx(-474674630)});
		highlightFrame.GetComponent<PressAndHold>().enabled = true;
		if (highlightTarget != null) {
			highlightTarget = highlightTarget.transform.parent.gameObject;
			highlightTarget.GetComponent<PressAndHold>().enabled = false;
		}
	}

	private void PressHoldButton(TutorialStep a) {
		highlightTarget = GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474674597), StringTable.igx(-474674630)).transform.parent.gameObject;
		highlightTarget.GetComponent<PressAndHold>().enabled = false;
		highlightTarget.SendMessage(StringTable.igx(-474616127));
		holdCount++;
		if (holdCount < 1) {
			stepIndex--;
			highlightShown = true;
		} else {
			// Turns off the frame's hold handling and sends a release to the target, ending the
			// hold before the tutorial moves on.
			highlightFrame.GetComponent<PressAndHold>().enabled = false;
			highlightTarget.SendMessage(StringTable.igx(-474674688), false);
			ScheduleNextStep(stepIndex, 0.1f);
		}
	}

	private void HighlightTrainButton(TutorialStep a) {
		HighlightPath(new string[] {StringTable.igx(-474674670), StringTable.igx(-474660191), StringTable.igx(-474660431)});
	}

	/// <summary>
	/// Queues one unit of type 2 in the type-7 building, restarts its harvest clock and deducts the
	/// unit template's cost from the main city.
	/// </summary>
	private void TrainUnit(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		UIDialog.ClearLightDismissDialogs();
		Building d = Player.Current.MainCity.FindBuildingOfType(7);
		d.LastHarvest = ServerClock.GetServerNow();
		d.Troops.Add(new Troop{Type = 2, Amount = 1});
		UnitData d2 = Player.Current.GetTile(2, 0);
		Player.Current.MainCity.Crystal -= d2.unitTemplate.Crystal;
		Player.Current.MainCity.Mithril -= d2.unitTemplate.Mithril;
		Player.Current.MainCity.Gold -= d2.unitTemplate.Gold;
		ScheduleNextStep(stepIndex, 2.0f);
	}

	private void FinishTutorial(TutorialStep a) {
		// Stage 6 is set before closing, which fires its tracking event; no step sets 6, so a
		// later reopen restarts from step 0.
		SetTutorialStage(6);
		CloseDialog();
		SceneManager.NavigateTo(StringTable.igx(-474622554), StringTable.igx(-474674447));
	}

	private void PanToPlayerCity(TutorialStep a) {
		// Snapping the grid after the pan makes the player's city the map centre; the full-screen
		// effect then covers the bottom half.
		PanTo(playerCity.MapLocation, true);
		ScheduleNextStep(stepIndex, 0.5f);
		var c = SceneManager.CurrentScene as IFullScreenEffect;
		if (c != null)
			c.Effect = FullScreenEffect.BottomHalf;
	}

	private void PanToAllyCity(TutorialStep a) {
		PanTo(allyCityA.MapLocation, true);
		ScheduleNextStep(stepIndex, 1f);
	}

	/// <summary>
	/// Sends the player's army home over 1 s. At 1 s it reports the army as removed if the player
	/// does not own it, and spawns a returning unit at the player's city. It highlights the city at
	/// 2 s and advances at 3 s.
	/// </summary>
	private void ReturnPlayerArmy(TutorialStep a) {
		MoveArmy(playerArmy, 1.0f);
		UpdateManager.BeginInvoke(() => {
			if (!playerArmy.IsOwnedBy(Player.Current)) {
				Player.Current.Report.AddOrUpdateArmy(new Army {
					ArmyID = playerArmy.ArmyID,
					State = 3,
					LastUpdate = ServerClock.GetServerNow(),
					Lord = LordInfo.FromUser(Player.Current)
				});
			}
			cityScene.GetQuestController().SpawnReturningUnit((int)TroopType.hun, playerCity);
		}, 1.0F);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			var o = AppEnvironment.GetManualScreenSize();
			// Aims at the centre of the city footprint, shifted half its dimension in tiles on x
			// and z; for a dimension of 2 that is one tile each way.
			var p = UnityEngine.Camera.main.WorldToScreenPoint(ScreenGeometry.GridToWorld(playerCity.MapLocation) +
				new Vector3(playerCity.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0, playerCity.Info.Dimension * 0.5f * ScreenGeometry.tileSize));
			p = p / AppEnvironment.GetManualScale();
			HighlightRect(new Rect {
				x = p.x - o.x/2 - 100,
				y = p.y - o.y/2 - 100,
				width = 200,
				height = 200
			});
			waiting = false;
		}, 2);
		ScheduleNextStep(stepIndex, 3.0f);
	}

	private void ReturnAllyArmy(TutorialStep a) {
		// After the 2 s march, the ally army is recalled and its city cell is removed from the
		// map.
		MoveArmy(allyArmyA, 2.0f);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				RecallArmy(allyArmyA);
				ClearCell(allyCityA.X, allyCityA.Y);
			}
		}, 2.0F);
		ScheduleNextStep(stepIndex, 2.5f);
	}

	/// <summary>
	/// The stage-4 resume point. It rebuilds the war scene around the continent centre shifted by
	/// (-1,-12); on a 200x200 continent that is (99,88), with the view on (100,89). The player's
	/// main city moves there, five more cities surround it, and three attacks start at once.
	/// </summary>
	private void StartWar(TutorialStep a) {
		Vector2 c = new Vector2(Player.Current.Continent.ContinentWidth/2, Player.Current.Continent.ContinentHeight/2);
		c += new Vector2(-1, -12);
		cityScene.IsActive(false);
		mapController.SetVisible(true);
		mapController.SetGridPosition(Player.Current.Continent.ToWorldPosition(c + new Vector2(1, 1)));
		AudioManager.PlayMusic(StringTable.igx(-474674786));
		Player.Current.Honor = 24;
		Player.Current.MainCity.PosX = (long)c.x;
		Player.Current.MainCity.PosY = (long)c.y;
		Player.Current.MainCity.MapCellID = string.Format(StringTable.igx(-474675818), Player.Current.Continent.Id, Player.Current.MainCity.PosX, Player.Current.MainCity.PosY);
		playerCity = CreateCity(string.Empty, Player.Current.Faction, (int)c.x, (int)c.y, 2);
		allyCityA = CreateCity(StringTable.igx(-474674473), Player.Current.Faction, (int)c.x + 1, (int)c.y - 2, 2);
		allyCityB = CreateCity(StringTable.igx(-474674497), Player.Current.Faction, (int)c.x - 2, (int)c.y + 1, 2);
		// The enemy faction is the next of the four, wrapping around, so faction 3 fights faction
		// 0.
		enemyCityA = CreateCity(StringTable.igx(-474674553), (Player.Current.Faction + 1) % 4, (int)c.x + 4, (int)c.y + 1, 2);
		enemyCityB = CreateCity(StringTable.igx(-474674322), (Player.Current.Faction + 1) % 4, (int)c.x + 2, (int)c.y + 2, 2);
		enemyCityC = CreateCity(StringTable.igx(-474674319), (Player.Current.Faction + 1) % 4, (int)c.x + 1, (int)c.y + 4, 2);
		// Stamping the attack and update times now and re-sending the cells with the same mode
		// presents the three enemy cities as just attacked.
		enemyCityA.LastAttack = enemyCityA.LastUpdate = enemyCityB.LastAttack = enemyCityB.LastUpdate = enemyCityC.LastAttack = enemyCityC.LastUpdate = ServerClock.GetServerNow();
		ContinentManager.Instance.UpdateMapCell(enemyCityA, 2);
		ContinentManager.Instance.UpdateMapCell(enemyCityB, 2);
		ContinentManager.Instance.UpdateMapCell(enemyCityC, 2);
		// With a 0 s duration, the callback in SendAttackArmy fires almost at once and puts each
		// army in state 6. At 1.0, 1.5 and 2.0 s each one is replaced by a 120 s return march and
		// its target city is cleared.
		playerArmy = SendAttackArmy(StringTable.igx(-474675901), playerCity.Lord, playerCity, enemyCityB, 0.0f, 0);
		allyArmyA = SendAttackArmy(StringTable.igx(-474622618), allyCityA.Lord, allyCityA, enemyCityA, 0.0f, 3);
		allyArmyB = SendAttackArmy(StringTable.igx(-474675645), allyCityB.Lord, allyCityB, enemyCityC, 0.0f, 4);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				playerArmy = ReturnArmy(playerArmy, 120f);
				ClearCell(enemyCityB.X, enemyCityB.Y);
			}
		}, 1.0F);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				allyArmyA = ReturnArmy(allyArmyA, 120f);
				ClearCell(enemyCityA.X, enemyCityA.Y);
			}
		}, 1.5f);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				allyArmyB = ReturnArmy(allyArmyB, 120f);
				ClearCell(enemyCityC.X, enemyCityC.Y);
			}
		}, 2f);
		ScheduleNextStep(stepIndex, 3.0f);
	}

	private void Idle(TutorialStep a) {}

	/// <summary>
	/// Pans without snapping the grid, then highlights the target city's footprint centre at 0.6 s,
	/// after the 0.5 s pan.
	/// </summary>
	private void PanToTarget(TutorialStep a) {
		PanTo(enemyCityB.MapLocation, false);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				var o = AppEnvironment.GetManualScreenSize();
				var p = ScreenGeometry.GridToWorld(enemyCityB.MapLocation) +
					new Vector3(enemyCityB.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0, enemyCityB.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
				p = UnityEngine.Camera.main.WorldToScreenPoint(p) / AppEnvironment.GetManualScale();
				HighlightRect(new Rect {
					x = p.x - o.x/2 - 100,
					y = p.y - o.y/2 - 100,
					width = 200,
					height = 200
				});
			}
			waiting = false;
		}, 0.6F);
	}

	/// <summary>
	/// Marches the player's army for 5 s. At arrival it enters state 6 and its target is marked as
	/// attacked a second ago, unless it was recalled meanwhile. The battle starts at 5.5 s, and the
	/// highlight is hidden at once.
	/// </summary>
	private void MarchToBattle(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		UIDialog.ClearLightDismissDialogs();
		MoveArmy(playerArmy, 5);
		Player.Current.Report.AddOrUpdateArmy(playerArmy);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed && playerArmy.State != 3) {
				playerArmy.State = 6;
				ContinentManager.Instance.UpdateArmy(playerArmy);
				playerArmy.Target.LastAttack = ServerClock.GetServerNow().AddSeconds(-1);
				ContinentManager.Instance.UpdateMapCell(playerArmy.Target, 2);
			}
		}, 5);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				StartBattle();
			}
			waiting = false;
		}, 5.5F);
		HideHighlight();
	}

	/// <summary>
	/// Reports the army as removed, loads a battle response from a resource text asset, gives the
	/// army the main city's troops (the 20/10/10 set from FillTroops) and enters the battle scene.
	/// It then saves stage 4, so a reopen resumes at StartWar, and closes the dialog.
	/// </summary>
	private void StartBattle() {
		Player.Current.Report.AddOrUpdateArmy(new Army {
			ArmyID = playerArmy.ArmyID,
			State = 3,
			LastUpdate = ServerClock.GetServerNow(),
			Lord = LordInfo.FromUser(Player.Current)
		});
		TextAsset text = Resources.Load(StringTable.igx(-474674344)) as TextAsset;
		ArmyBattleResponse scene = JsonHelper.DeserializeGeneric<ArmyBattleResponse>(text.text);
		scene.HeroData.OnUpdate();
		playerArmy.Troops = Player.Current.MainCity.TroopsArray;
		BattleScene.Enter(playerArmy.Target, playerArmy, scene);
		SetTutorialStage(4);
		CloseDialog();
	}

	private void ClickLastItem(TutorialStep a) {
		// Performs the click on the newest list entry and highlights the next control 0.3 s later.
		// If there is no entry object, it moves straight on.
		GameObject u = GetLastListItem();
		if (u != null) {
			u.SendMessage(StringTable.igx(-474616127));
			waiting = true;
			UpdateManager.BeginInvoke(() => {
				if (!IsDisposed) {
					HighlightPath(new string[] {StringTable.igx(-474674103), StringTable.igx(-474674136)});
				}
				waiting = false;
			}, 0.3F);
		} else
			NextStep();
	}

	private void GrantRewardItem(TutorialStep a) {
		// Grants item 53, then opens the item list by sending the click message to the button that
		// the previous Idle step highlighted, and highlights the list's last entry 0.1 s later.
		Player.Current.AddItemWithExpiry(53, 1);
		GameObject u = GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675107), StringTable.igx(-474675139));
		if (u != null) {
			u.SendMessage(StringTable.igx(-474616127));
			waiting = true;
			UpdateManager.BeginInvoke(() => {
				if (!IsDisposed) {
					var c = GetLastListItem();
					if (c != null)
						HighlightObject(c);
				}
				waiting = false;
			}, 0.1F);
		} else
			NextStep();
	}

	/// <summary>
	/// Launches the player's 120 s attack and shows it on the map and in its action dialog,
	/// charging gold from the boost-duration tier for the city hall level. It also schedules
	/// StartBattle at 120 s and an enemy counterattack with a notice at 1.5 s. Each scheduled call
	/// checks IsDisposed, so it does nothing once the dialog has been disposed.
	/// </summary>
	private void SendAttack(TutorialStep a) {
		UIDialog.ClearLightDismissDialogs();
		ShowMenu(false);
		playerArmy = SendAttackArmy(StringTable.igx(-474675901), playerCity.Lord, playerCity, enemyCityB, 120.0f, 0);
		Player.Current.Report.AddOrUpdateArmy(playerArmy);
		mapController.ShowArmy(playerArmy);
		MapActionDialog.Show(playerArmy);
		Player.Current.MainCity.Gold -= (int)GameSettings2.GetTierValue(GameSettings2.Current.BoostDurations, (int)Player.Current.MainCity.CityHall.Level);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				StartBattle();
			}
		}, 120.0F);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				enemyArmyC = SendAttackArmy(StringTable.igx(-474675638), enemyCityC.Lord, enemyCityC, playerCity, 120.0f, 2);
				GameViewHelper.GetSceneContentRoot().GetChild(StringTable.igx(-474674166)).SetActive(true);
				MessageDialog2.ShowNotice(TextHelper.FormatLocalized(StringTable.igx(-474674151), new object[] {Localization.Get(StringTable.igx(-474655803))}));
			}
		}, 1.5F);
		ScheduleNextStep(stepIndex, 3.0f);
		HideHighlight();
	}

	private void ClickMarchButton(TutorialStep a) {
		// Clicks the button that ClickTroopsButton highlighted.
		GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675306), StringTable.igx(-474667352), StringTable.igx(-474640753)).SendMessage(StringTable.igx(-474616127));
	}

	private void ClickTroopsButton(TutorialStep a) {
		// Clicks the button that FillTroops highlighted; this step's own path then highlights the
		// next one.
		GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675248), StringTable.igx(-474675317)).SendMessage(StringTable.igx(-474616127));
	}

	private void FillTroops(TutorialStep a) {
		// This set, 20 of type 0 and 10 each of types 4 and 3, is what StartBattle hands to the
		// battling army.
		Player.Current.MainCity.TroopsArray = new Troop[] {
			new Troop{ Type = 0, Amount = 20 },
			new Troop{ Type = 4, Amount = 10 },
			new Troop{ Type = 3, Amount = 10 },
		};
		// Performs the click on the control that SelectTarget highlighted.
		GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675107), StringTable.igx(-474674398)).SendMessage(StringTable.igx(-474616127));
	}

	private void SelectTarget(TutorialStep a) {
		// Clearing the cell's army before selection means the selection shows the city without
		// that army data.
		enemyCityB.Army = null;
		mapController.SetSelectedMapCell(enemyCityB);
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightPath(new string[] {StringTable.igx(-474675107), StringTable.igx(-474674398)});
			}
			waiting = false;
		}, 0.4F);
	}

	/// <summary>
	/// Builds a cell whose map and city IDs both come from the fixed prefix and the coordinates,
	/// pushes it with mode 2 and returns it.
	/// </summary>
	private MapCell CreateCell(int a, int b, int c, int d) {
		var e = new MapCell {
			MapCellID = MapCell.CreateMapCellID(StringTable.igx(-474625213), b, c),
			CityID = string.Format(StringTable.igx(-474675818), StringTable.igx(-474625213), b, c),
			Type = a,
			X = b,
			Y = c,
			Level = d,
			LastUpdate = ServerClock.GetServerNow()
		};
		ContinentManager.Instance.UpdateMapCell(e, 2);
		return e;
	}

	/// <summary>
	/// Pushes a bare cell at the coordinates with mode 3, the same mode RecallArmy and ReturnArmy
	/// use for removal.
	/// </summary>
	private void ClearCell(int a, int b) {
		ContinentManager.Instance.UpdateMapCell(new MapCell {
			MapCellID = MapCell.CreateMapCellID(StringTable.igx(-474625213), a, b),
			X = a,
			Y = b,
			LastUpdate = ServerClock.GetServerNow()
		}, 3);
	}

	/// <summary>
	/// With an empty name the cell carries the player's own lord info; with a name it gets the
	/// given faction, a localized display name and a name-based user ID. The level is always 5. The
	/// city ID comes from the name, not the position, so every player city created here shares one
	/// ID.
	/// </summary>
	private MapCell CreateCity(string a, int b, int c, int d, int e) {
		var f = LordInfo.FromUser(Player.Current);
		if (!string.IsNullOrEmpty(a)) {
			f.Faction = b;
			f.Name = Localization.Get(a);
			f.UserID = string.Format(StringTable.igx(-474674417), StringTable.igx(-474625213), a);
		}
		var g = new MapCell {
			MapCellID = MapCell.CreateMapCellID(StringTable.igx(-474625213), c, d),
			CityID = string.Format(StringTable.igx(-474674414), StringTable.igx(-474625213), a),
			Type = 1,
			X = c,
			Y = d,
			Level = 5,
			Lord = f,
			LastUpdate = ServerClock.GetServerNow()
		};
		ContinentManager.Instance.UpdateMapCell(g, e);
		return g;
	}

	private Army CreateArmy(string a, LordInfo b, MapCell c, MapCell d, float e, int f, int g) {
		return CreateArmy(a, b, c, d, ServerClock.GetServerNow(), e, f, g);
	}

	/// <summary>
	/// Each army has a single troop of the given type, amount 1, and its ID comes only from its
	/// name, so creating an army under a reused name addresses the same army.
	/// </summary>
	private Army CreateArmy(string a, LordInfo b, MapCell c, MapCell d, DateTime e, float f, int g, int h) {
		var j = new Army {
			ArmyID = string.Format(StringTable.igx(-474674740), StringTable.igx(-474625213), a),
			Name = a,
			State = h,
			Troops = new Troop[] {
				new Troop {Type = g, Amount = 1}
			},
			Source = c,
			Target = d,
			DOB = e,
			LastUpdate = ServerClock.GetServerNow(),
			OperationReady = e.AddSeconds(f),
			Lord = b
		};
		ContinentManager.Instance.UpdateArmy(j);
		return j;
	}

	private Army SendAttackArmy(string a, LordInfo b, MapCell c, MapCell d, float e, int f) {
		return SendAttackArmy(a, b, c, d, ServerClock.GetServerNow(), e, f);
	}

	/// <summary>
	/// Creates the army in state 1 and flips it to state 6 when it lands, with the delay measured
	/// from now. For example, StartInvasion starts armies 30 s in the past, so 150 s becomes 120 s
	/// and 90 s becomes 60 s. It does nothing if the army was recalled first.
	/// </summary>
	private Army SendAttackArmy(string a, LordInfo b, MapCell c, MapCell d, DateTime e, float f, int g) {
		var j = CreateArmy(a, b, c, d, e, f, g, 1);
		f += (float)(e - ServerClock.GetServerNow()).TotalSeconds;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed && j.State != 3) {
				j.State = 6;
				ContinentManager.Instance.UpdateArmy(j);
				d.LastAttack = ServerClock.GetServerNow().AddSeconds(-1);
				ContinentManager.Instance.UpdateMapCell(d, 2);
			}
		}, f);
		return j;
	}

	private Army ReturnArmy(Army a, float b) {
		// The returning army keeps the name, so it has the same ID and replaces the attacker.
		// Source and target are swapped, the state is 2, and a removal update follows after b
		// seconds.
		var c = CreateArmy(a.Name, a.Lord, a.Target, a.Source, b, a.Troops[0].Type, 2);
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				ContinentManager.Instance.UpdateArmy(new Army {
					ArmyID = c.ArmyID,
					State = 3,
					LastUpdate = ServerClock.GetServerNow()
				});
			}
		}, b);
		return c;
	}

	/// <summary>
	/// The stage-3 resume point. It closes the territory dialog and shows the map at the continent
	/// centre. Around the centre it places a type-8 cell at (-4,-4), enemy cities at (0,-8) and
	/// (1,-10) and an ally at (-3,-11), then launches two enemy attacks on the ally that started 30
	/// s ago.
	/// </summary>
	private void StartInvasion(TutorialStep a) {
		ResourceHelper.DestroyAndClear(ref territoryDialog);
		ShowMenu(false);
		var c = new Vector2(Player.Current.Continent.ContinentWidth/2, Player.Current.Continent.ContinentHeight/2);
		mapController.SetGridPosition(Player.Current.Continent.ToWorldPosition(c));
		cityScene.IsActive(false);
		mapController.SetVisible(true);
		MainScene.SetMapViewPosition(mapController.GetGridPosition());
		CreateCell(8, (int)c.x - 4, (int)c.y - 4, 4);
		AudioManager.PlayMusic(StringTable.igx(-474674786));
		enemyCityA = CreateCity(StringTable.igx(-474674319), (Player.Current.Faction + 1) % 4, (int)c.x, (int)c.y - 8, 2);
		enemyCityB = CreateCity(StringTable.igx(-474674322), (Player.Current.Faction + 1) % 4, (int)c.x + 1, (int)c.y - 10, 2);
		allyCityA = CreateCity(StringTable.igx(-474674497), Player.Current.Faction, (int)c.x - 3, (int)c.y - 11, 2);
		enemyArmyA = SendAttackArmy(StringTable.igx(-474675612), enemyCityA.Lord, enemyCityA, allyCityA, ServerClock.GetServerNow().AddSeconds(-30.0f), 150, 7);
		enemyArmyB = SendAttackArmy(StringTable.igx(-474675587), enemyCityB.Lord, enemyCityB, allyCityA, ServerClock.GetServerNow().AddSeconds(-30.0f), 90, 1);
		ScheduleNextStep(stepIndex, 0.5f);
	}

	private void PanTo(Vector2 a, bool b) {
		// Tweens the view root for 0.5 s onto the tile, plus 0.45 of a tile, at tile size. For
		// example, (10,20) at tile size 1 goes to (10.45,0,20.45). Afterward it snaps the grid
		// position only when b is true.
		TweenPosition.Begin(mapController.GetViewRoot(), 0.5f, new Vector3((a.x + 0.45f) * ScreenGeometry.tileSize, 0, (a.y + 0.45f) * ScreenGeometry.tileSize)).SetOnFinished(() => {
			if (!IsDisposed && b) mapController.SetGridPosition(a);
		});
	}

	private void PanToEnemy(TutorialStep a) {
		PanTo(enemyCityB.MapLocation, true);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void PanToAlly(TutorialStep a) {
		PanTo(allyCityA.MapLocation, true);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void PanBesideAlly(TutorialStep a) {
		PanTo(allyCityA.MapLocation + new Vector2(2, 1), false);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void PanToNewSite(TutorialStep a) {
		// The offset (2,-1) from the ally city is the same tile that SelectNewSite selects and
		// RelocateCity builds on.
		PanTo(allyCityA.MapLocation + new Vector2(2, -1), true);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void SelectNewSite(TutorialStep a) {
		mapController.SetSelectedGrid(allyCityA.MapLocation + new Vector2(2, -1));
		waiting = true;
		UpdateManager.BeginInvoke(() => {
			if (!IsDisposed) {
				HighlightPath(new string[] {StringTable.igx(-474675107), StringTable.igx(-474674208)});
			}
			waiting = false;
		}, 0.4F);
	}

	private void GrantRelocationItem(TutorialStep a) {
		Player.Current.AddItemWithExpiry(70, 1);
		GameObject u = GameViewHelper.GetRootObject().GetChild(StringTable.igx(-474675107), StringTable.igx(-474674208));
		if (u != null) {
			u.SendMessage(StringTable.igx(-474616127));
			waiting = true;
			UpdateManager.BeginInvoke(() => {
				if (!IsDisposed) {
					var c = GetLastListItem();
					if (c != null)
						HighlightObject(c);
				}
				waiting = false;
			}, 0.1F);
		} else
			NextStep();
	}

	/// <summary>
	/// Builds the player's city on the selected site and moves the main city there, rebuilding its
	/// cell ID as the comment in PlaceMainCity requires.
	/// </summary>
	private void RelocateCity(TutorialStep a) {
		AudioManager.PlaySound(StringTable.igx(-474652078));
		UIDialog.ClearLightDismissDialogs();
		playerCity = CreateCity(string.Empty, Player.Current.Faction, allyCityA.X + 2, allyCityA.Y - 1, 1);
		Player.Current.MainCity.PosX = playerCity.X;
		Player.Current.MainCity.PosY = playerCity.Y;
		Player.Current.MainCity.MapCellID = string.Format(StringTable.igx(-474675818), Player.Current.Continent.Id, Player.Current.MainCity.PosX, Player.Current.MainCity.PosY);
		ScheduleNextStep(stepIndex, 3f);
		HideHighlight();
	}

	private void AddEnemyCity(TutorialStep a) {
		// Places an enemy city six tiles east of the ally city and pans to it.
		enemyCityC = CreateCity(StringTable.igx(-474674553), (Player.Current.Faction + 1) % 4, allyCityA.X + 6, allyCityA.Y, 1);
		PanTo(enemyCityC.MapLocation, true);
		ScheduleNextStep(stepIndex, 1.0f);
	}

	private void AddAllyCity(TutorialStep a) {
		// Places a second ally three tiles east and three north of the first. It blocks clicks for
		// 0.5 s, and the timer advances at 1 s.
		allyCityB = CreateCity(StringTable.igx(-474674473), Player.Current.Faction, allyCityA.X + 3, allyCityA.Y - 3, 1);
		PanTo(allyCityB.MapLocation, true);
		waiting = true;
		UpdateManager.BeginInvoke(() => { waiting = false; }, 0.5F);
		ScheduleNextStep(stepIndex, 1.0f);
	}

	private void SendAllyArmies(TutorialStep a) {
		// Both allies attack over 120 s, with troop types 4 and 3.
		allyArmyA = SendAttackArmy(StringTable.igx(-474622618), allyCityA.Lord, allyCityA, enemyCityA, 120.0f, 4);
		allyArmyB = SendAttackArmy(StringTable.igx(-474675645), allyCityB.Lord, allyCityB, enemyCityC, 120.0f, 3);
		ScheduleNextStep(stepIndex, 1f);
	}

	private void PanToFront(TutorialStep a) {
		((UITweener)TweenPosition.Begin(cityScene.GetCameraObject(), 0.3f, new Vector3(12 * ScreenGeometry.tileSize, 0, -36 * ScreenGeometry.tileSize))).SetOnFinished(() => {
			if (!IsDisposed)
				cityScene.GetMapView().NotifyPositionChanged();
		});
		UpdateManager.BeginCoroutine(MarchSequence());
		ScheduleNextStep(stepIndex, 7.0f);
	}

	/// <summary>
	/// Spawns 3 rows of 3 effects, 0.2 s apart after a 0.5 s start, so the last spawn comes at 2.3
	/// s. Row r uses troop type 0, 4 or 3 at y -56-2r (-56, -58, -60) across columns 14, 10 and 12.
	/// The camera then drifts to tile x 10 over 7 s.
	/// </summary>
	private IEnumerator MarchSequence() {
		int[] types = {0, 4, 3};
		int[] columns = {14, 10, 12};
		yield return new WaitForSeconds(0.5f);
		for (var row = 0; row < types.Length; row++) {
			for (var column = 0; column < columns.Length; column++) {
				cityScene.GetQuestController().SpawnEffectAt(types[row], new Point {X = columns[column], Y = -56 - row * 2}, 8);
				yield return new WaitForSeconds(0.2f);
			}
		}
		TweenPosition.Begin(cityScene.GetCameraObject(), 7f, new Vector3(10 * ScreenGeometry.tileSize, 0, 0));
	}

	private void HideRightAdvisor() {
		var a = leftAdvisor.GetComponent<TweenPosition>();
		if (a != null)
			a.enabled = false;
		// Parks the right advisor just past the right edge, at x = W/2 + w/2; for example 790 for
		// a 300-wide advisor on a 1280 screen.
		var c = rightAdvisor.gameObject.transform.localPosition;
		c.x = AppEnvironment.GetManualScreenSize().x / 2 + rightAdvisor.width / 2;
		rightAdvisor.transform.localPosition = c;
	}

	private void HideLeftAdvisor() {
		var a = leftAdvisor.GetComponent<TweenPosition>();
		if (a != null)
			a.enabled = false;
		var c = leftAdvisor.gameObject.transform.localPosition;
		// The mirror of HideRightAdvisor, at x = -W/2 - w/2, just past the left edge.
		c.x = AppEnvironment.GetManualScreenSize().x / -2 - leftAdvisor.width / 2;
		leftAdvisor.transform.localPosition = c;
	}

	void ResetSpeechBubble() {
		// Stopping the open tween first keeps it from re-expanding the bubble after it has been
		// collapsed to zero height here.
		var a = speechBubble.GetComponent<TweenScale>();
		if (a != null)
			a.enabled = false;
		speechBubble.transform.localScale = new Vector3(1, 0, 1);
		speechLabel.text = string.Empty;
		speechLabel.alpha = (float)0;
	}

	private bool IsCurrentStep(TutorialStep a) {
		// The running step is steps[stepIndex-1], compared by reference. Delayed text callbacks
		// use this check to drop their work if the player has already moved on.
		return (stepIndex > 0 && steps[stepIndex - 1] == a);
	}

	/// <summary>
	/// Opens the bubble over 0.2 s and then fades in the formatted text over 0.3 s, but only while
	/// this step is still current.
	/// </summary>
	private void ShowText(TutorialStep a) {
		if (IsCurrentStep(a)) {
			ResetSpeechBubble();
			TweenScale.Begin(speechBubble.gameObject, 0.2f, Vector3.one).SetOnFinished(() => {
				if (!IsDisposed && IsCurrentStep(a)) {
					WidgetLayoutHelper.ResetAnchors(speechLabel.gameObject);
					speechLabel.text = TextHelper.FormatLocalized(a.textKey, new object[] {Player.GetFactionName(GameSettings.RunCount)});
					TweenAlpha.Begin(speechLabel.gameObject, 0.3f, 1.0f).from = 0;
				}
			});
		}
	}

	private void ShowLeftText(TutorialStep a) {
		// If the left advisor is already showing, only the text changes. Otherwise the right one
		// is parked and hidden, and the left one slides to x = -W/2 + w/2, fully on screen, before
		// the text starts.
		if (leftAdvisor.gameObject.activeSelf) {
			ShowText(a);
		} else {
			HideRightAdvisor();
			ResetSpeechBubble();
			rightAdvisor.gameObject.SetActive(false);
			if (advisorAnimation != null) advisorAnimation.gameObject.SetActive(true);
			leftAdvisor.gameObject.SetActive(true);
			Vector3 p = leftAdvisor.gameObject.transform.localPosition;
			p.x = AppEnvironment.GetManualScreenSize().x / -2 + leftAdvisor.width / 2;
			((UITweener)TweenPosition.Begin(leftAdvisor.gameObject, 0.2f, p)).SetOnFinished(() => {
				if (!IsDisposed && IsCurrentStep(a))
					ShowText(a);
			});
		}
	}

	private void ShowRightText(TutorialStep a) {
		// The mirror of ShowLeftText for the right advisor, sliding it to x = W/2 - w/2.
		if (rightAdvisor.gameObject.activeSelf) {
			ShowText(a);
		} else {
			HideLeftAdvisor();
			ResetSpeechBubble();
			leftAdvisor.gameObject.SetActive(false);
			if (advisorAnimation != null) advisorAnimation.gameObject.SetActive(false);
			rightAdvisor.gameObject.SetActive(true);
			Vector3 p = rightAdvisor.gameObject.transform.localPosition;
			p.x = AppEnvironment.GetManualScreenSize().x / 2 - rightAdvisor.width / 2;
			((UITweener)TweenPosition.Begin(rightAdvisor.gameObject, 0.2f, p)).SetOnFinished(() => {
				if (!IsDisposed && IsCurrentStep(a))
					ShowText(a);
			});
		}
	}

	public static TutorialDialog Create(CityScene a, MapController b, GameObject c) {
		// Passes the scene, map controller and menu through as the arguments that
		// _InitializeDialog receives.
		return CreateDialog<TutorialDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474674237), a, b, c);
	}

	private void OnHighlightPress(GameObject a, bool b) {
		// Passes the press or release state on to whatever the frame is standing in for; nothing
		// happens without a target.
		if (highlightTarget != null) highlightTarget.SendMessage(StringTable.igx(-474674688), b);
	}

	private void OnHighlightClick(GameObject a) {
		NextStep();
	}

	private void OnConfirmClick(GameObject a) {
		NextStep();
	}

	private void OnYesClick(GameObject a) {
		// Outside the notification question these handlers are null, so yes and no simply advance.
		if (yesAction != null) yesAction(); else NextStep();
	}

	private void OnNoClick(GameObject a) {
		if (noAction != null) noAction(); else NextStep();
	}

	private void OnStart() {
		StartTutorial();
	}

	private void OnShadowClick(GameObject a) {
		// The shadow advances only when no confirm, frame, yes or no control is showing, so it
		// cannot skip a step that asks for a specific click.
		if (!confirmButton.activeSelf && !highlightFrame.gameObject.activeSelf && !yesButton.activeSelf && !noButton.activeSelf)
			NextStep();
	}
	/// <summary>
	/// Starts at Auto, the first enum value, and HighlightRect resets it to Auto after each use.
	/// </summary>
	private CornerSide pointerCorner;

	private TerritoryDialog territoryDialog;
	private LordActionDialog lordDialog;
	private CityBuildingDialog buildingDialog;
	private MainMenuDialog2 menuDialog;
	/// <summary>
	/// Set only by AskNotifications, and each handler clears itself after running.
	/// </summary>
	private Action yesAction;

	private Action noAction;
	/// <summary>
	/// Map cells that steps create and later steps read; each is set before the first step that
	/// uses it.
	/// </summary>
	private MapCell playerCity;
	private MapCell allyCityA;
	private MapCell allyCityB;
	private MapCell enemyCityA;
	private MapCell enemyCityB;
	private MapCell enemyCityC;

	/// <summary>
	/// The scripted armies, recalled by _DestroyDialog whether the tutorial finished or not.
	/// </summary>
	private Army playerArmy;
	private Army allyArmyA;
	private Army allyArmyB;
	private Army enemyArmyA;
	private Army enemyArmyB;
	private Army enemyArmyC;

	/// <summary>
	/// The step table, filled in _InitializeDialog before any step runs.
	/// </summary>
	private TutorialStep[] steps;

	private enum CornerSide {
		Auto,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	private sealed class LoadingProgress : ILoadingProgress {
		public float Progress { get; set; }

		public float Target { get; set; }

		public void FinishLoading() {
		}
	}

	/// <summary>
	/// Each action receives its own step, so it can read the step's text key or compare it in
	/// IsCurrentStep.
	/// </summary>
	private delegate void StepAction(TutorialStep step);

	/// <summary>
	/// One step's data. A nextStage of 0 means the stage is left unchanged, and pathNames takes
	/// priority over highlightRect in UpdateHighlight.
	/// </summary>
	private sealed class TutorialStep {
		public StepAction action;
		public string textKey;
		public bool showConfirm;
		public bool showButtons;
		public string confirmKey;
		public bool shadowOn;
		public string[] pathNames;
		public Rectangle highlightRect;
		public int nextStage;
	}
}
