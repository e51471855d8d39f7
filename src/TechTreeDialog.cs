/*
 * Shows a scrollable technology tree for the building passed in and lets the player start,
 * upgrade, cancel, speed up or ask guild help for a tech's research. _InitializeDialog turns an
 * int grid into views: non-negative entries become tech views backed by
 * Player.Current.Technologies, other negative entries become plain views, and row and column sizes
 * follow from which cells hold techs. The selected view drives the dock: SetSelectedNode moves the
 * highlight, moves the PropertyChanged subscription to the new tech and calls UpdateDock, which
 * picks one of three panel layouts and stacks their heights. Tech changes reported by the city
 * refresh the tech views and copy each one's grayed state onto the adjacent plain views.
 * _DestroyDialog removes the selection subscription and the city registration.
 */
using System;
using UnityEngine;
using System.Linq;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Dialog;

public sealed partial class TechTreeDialog : Mineria.GUI.UIDialog, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction, System.IDisposable {


	private Building troopCity;
	/// <summary>
	/// Rows of tech indices or negative layout codes as passed in; whole rows may be null and rows
	/// may differ in length.
	/// </summary>
	private int[][] techTree;
	/// <summary>
	/// Same shape as techTree; a row is null where the tree row is null, and a cell is null where
	/// its entry is -5.
	/// </summary>
	private TechNodeView[][] nodes;
	private RewardPreviewPanel rewardPreview;
	private DifferenceTooltip differenceTooltip;
	private ProductTierSelector tierSelector;
	private UpgradeStatPanel statPanel;

	private UISprite highlight;
	private UIWidget dock;
	private UIWidget titlePanel;
	private UIWidget researchPanel;

	/// <summary>
	/// The only view whose tech has OnNodePropertyChanged attached; change it through
	/// SetSelectedNode so the handler moves with it.
	/// </summary>
	private TechNodeView selectedNode;

	public TechTreeDialog ()
	{
	}

	public TechNodeView GetSelectedNode ()
	{
		return selectedNode;
	}

	public void SetSelectedNode (TechNodeView node)
	{
		// Reselecting the current view does nothing, so repeated clicks do not rebuild the dock.
		if (selectedNode != node) {

			// Detach from the old tech first; otherwise its property changes would keep rebuilding
			// the dock after another view is picked.
			if (selectedNode != null && selectedNode.GetNode() != null) {
				selectedNode.GetNode().PropertyChanged -= OnNodePropertyChanged;
			}

			bool hadSelection = (selectedNode != null);
			this.selectedNode = node;

			if(selectedNode != null && selectedNode.GetNode() != null) {
				selectedNode.GetNode().PropertyChanged += OnNodePropertyChanged;
			}

			// The first selection snaps the highlight into place; later ones tween it over 0.15 s.
			// Clearing to null leaves the highlight where it is.
			if(selectedNode != null) {
				if(hadSelection) {
					TweenPosition.Begin(highlight.gameObject, 0.15f, selectedNode.UIObject.transform.localPosition);
				} else {
					highlight.gameObject.transform.localPosition = selectedNode.UIObject.transform.localPosition;
				}
			}

			UpdateDock();
		}
	}

	public int GetSelectedTechId ()
	{
		// Stays -1 when nothing is selected or the selected view has no tech.
		int techId = -1;

		if(selectedNode != null && selectedNode.GetNode() != null) {
			techId = selectedNode.GetNode().BuildingId;
		}

		return techId;
	}

	public void SelectTechById (int techId)
	{
		if (nodes != null) {
			for(int row = 0; row < nodes.Length; row ++) {
				if(nodes[row] != null) {
					for(int column = 0; column < nodes[row].Length; column ++) {
						// Matches on BuildingId, not on the tree index that was used to look the
						// tech up.
						if(nodes[row][column] != null && nodes[row][column].GetNode() != null && nodes[row][column].GetNode().BuildingId == techId) {
							this.SetSelectedNode(nodes[row][column]);

							var scrollView = DialogObject.GetChild<UIScrollView>("MaxContainer", "TechTreeContainer");

							var corners = scrollView.panel.worldCorners;
							// Scrolls vertically only: the node's offset from the panel center,
							// both in panel space, keeps just y with its sign flipped. Example:
							// node y -500 and center y -200 give offset.y 300, then -300.
							var center = (corners[2] + corners[0]) * 0.5f;
							var nodePosition = scrollView.panel.transform.InverseTransformPoint(this.GetSelectedNode().UIObject.transform.position);
							var centerPosition = scrollView.panel.transform.InverseTransformPoint(center);
							var offset = nodePosition - centerPosition;
							offset.x = 0f;
							offset.z = 0f;
							offset.y *= -1f;
							scrollView.MoveRelative(offset);
							// Sent after the scroll so the node's object can reposition against
							// the new scroll state.
							this.GetSelectedNode().UIObject.SendMessage("RefreshDockPosition");

						}
					}
				}
			}
		}
	}

	public bool OnBack (Mineria.GUI.IHostingDialog host)
	{
		return true;
	}

	public void OnRemoved (Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog hoster)
	{
		// With a hoster the dialog is only hidden, so GoBack can show it again; without one it is
		// disposed.
		if (hoster != null) {
			DialogObject.SetActive(false);
		} else {
			Dispose ();
		}
	}

	public Mineria.GUI.UIDialog Dialog {
		get { return this; }
	}

	public Mineria.GUI.IHostedDialogBackAction BackAction {
		get { return this; }
	}

	public Mineria.GUI.IHostedDialog GoBack (Mineria.GUI.IHostingDialog host, Mineria.GUI.IHostedDialog hoster)
	{
		// Re-shows the hidden dialog and puts the tree's title back on the host.
		DialogObject.SetActive(true);

		_host.Title = Localization.Get("TECHNOLOGY_TREE_TITLE");

		return this;
	}

	public System.Type DialogType {
		get { return GetType(); }
	}

	protected void _InitializeDialog (int[][] tree, Building troopcity)
	{
		_host.Title = Localization.Get("TECHNOLOGY_TREE_TITLE");

		troopCity = troopcity;

		techTree = tree;

		// Rows left null in the tree stay null here, and the later loops over nodes skip them.
		nodes = new TechNodeView[techTree.Length][];

		highlight = DialogObject.GetChild <UISprite> ("MaxContainer", "Main", "HighLight");

		dock = DialogObject.GetChild <UIWidget> ("MaxContainer", "TechTreeContainer", "Dock");

		dock.transform.localPosition = new Vector3 (0f, (_host.ViewRect.height / 2f), 0f);

		titlePanel = dock.GetChild <UIWidget> ("Title");
		researchPanel = dock.GetChild <UIWidget> ("Upgrade");


		rewardPreview = new RewardPreviewPanel(dock.GetChild <UIWidget> ("Preview"));

		differenceTooltip = new DifferenceTooltip(dock.GetChild <UIWidget> ("UpgradePreview"));

		tierSelector = new ProductTierSelector(dock.GetChild <UIWidget> ("UpgradeCost"));

		statPanel = new UpgradeStatPanel (dock.GetChild <UIWidget> ("TargetTroopStat"));



		// Title panel buttons serve the idle states and research panel buttons a running research;
		// UpdateDock keeps only one of the two panels active.
		titlePanel.GetEventListener("Doing").onClick = OnResearchClick;
		titlePanel.GetEventListener("Upgrade").onClick = OnUpgradeClick;


		researchPanel.GetEventListener("Button_Cancel").onClick = OnCancelClick;
		researchPanel.GetEventListener("Button_Speedup").onClick = OnSpeedupClick;
		researchPanel.GetEventListener("Button_HelpFromGuild").onClick = OnGuildHelpClick;


		var treeWidget = DialogObject.GetChild<UIWidget>("MaxContainer", "TechTreeContainer", "Main");

		// offsetY runs downward from 0. A row is 80 tall unless it holds at least one tech, then
		// 260, and rowPositions stores each row's center; a null row keeps position 0 and takes no
		// height.
		int offsetY = 0;
		int columnCount = 0;
		var rowPositions = new int[techTree.Length];

		for(int row = 0; row < techTree.Length; row++) {
			if(techTree[row] != null) {

				int rowHeight = 80;

				nodes[row] = new TechNodeView[techTree[row].Length];

				for(int column = 0; column < techTree[row].Length; column ++) {
					// Each tech entry gets its own TechNodeHandler so its click callbacks know
					// their view and the dialog.
					if(techTree[row][column] >= 0) {
						var handler = new TechNodeHandler();
						handler.Owner = this;
						handler.Node = new TechNodeView(treeWidget.gameObject, 0);
						handler.Node.SetNode (Player.Current.Technologies[techTree[row][column]]);

						handler.Node.UIObject.GetEventListener().onClick = handler.OnNodeClick;

						// Troop-level techs activate a mark that opens the target troop; the tech
						// with BuildingId 31 reuses that mark with a handler that shows its name
						// and description.
						if(handler.Node.GetNode() != null) {
							if(handler.Node.GetNode().Info.IsTroopLevelTech) {
								var go = handler.Node.UIObject.GetChild("TroopLevelUpMark");
								go.SetActive(true);
								go.GetEventListener().onClick = handler.OnTroopLevelMarkClick;
							} else if(handler.Node.GetNode().BuildingId == 31) {
								var mark = handler.Node.UIObject.GetChild("TroopLevelUpMark");
								mark.SetActive(true);
								mark.GetEventListener().onClick = handler.OnSpecialMarkClick;
							}
						}

						nodes [row] [column] = handler.Node;


						rowHeight = 260;
					} else if(techTree[row][column] != -5) {
						nodes [row] [column] = new TechNodeView (treeWidget.gameObject, techTree[row][column]);
					}
				}

				// columnCount is the longest row, so shorter rows simply leave later columns
				// empty.
				columnCount = Math.Max(columnCount, techTree[row].Length);

				// Example: a first row with a tech gets center -130 and moves offsetY to -260; a
				// following row without techs gets -300 and ends at -340.
				rowPositions[row] = offsetY - rowHeight / 2;

				offsetY -= rowHeight;
			}
		}

		int offsetX = 0;

		var columnPositions = new int[columnCount];

		// Column widths use the same rule: 260 if any row has a tech in that column, else 80, and
		// positions are column centers. Example: widths 260 then 80 give centers 130 and 300.
		for(int column = 0; column < columnPositions.Length; column ++) {

			int columnWidth = 80;

			for(int row = 0; row < techTree.Length; row ++) {
				if(techTree[row] != null && column < techTree[row].Length && techTree[row][column] >= 0) {
					columnWidth = 260;
				}
			}

			columnPositions [column] = offsetX + columnWidth / 2;
			offsetX += columnWidth;
		}


		// Each view goes to its row and column center; views whose GetSuspendCount is -1 or -2 are
		// moved down 24 more.
		for(int row = 0; row < nodes.Length; row ++) {
			if(nodes[row] != null) {
				for(int column = 0; column < nodes[row].Length; column ++) {
					if(nodes[row][column] != null) {

						nodes[row][column].UIObject.transform.localPosition = new Vector3(columnPositions[column], rowPositions[row], 0f);

						switch(nodes[row][column].GetSuspendCount()) {
							case -2:
							case -1:
								nodes[row][column].UIObject.transform.localPosition += Vector3.up * -24f;
								break;
						}
					}
				}
			}
		}


		// Scans from the last row up. A researching tech always takes the selection, later finds
		// in the scan replacing earlier ones; otherwise the first tech whose next level is not
		// locked is kept.
		TechNodeView initial = null;
		for(int row = nodes.Length - 1; row >= 0; row --) {
			if(nodes[row] != null) {
				for(int column = 0; column < nodes[row].Length; column ++) {
					if(nodes[row][column] != null && nodes[row][column].GetNode() != null) {
						if(nodes[row][column].GetNode().IsResearching) {
							initial = nodes[row][column];
						} else if(!nodes[row][column].GetNode().IsNextLevelLocked && initial == null) {
							initial = nodes[row][column];
						}
					}
				}
			}
		}

		// Falls back to the first tech in top-down order; with no tech at all the selection stays
		// null.
		if(initial == null) {
			for(int row = 0; row < nodes.Length && initial == null; row ++) {
				if(nodes[row] != null) {
					for(int column = 0; column < nodes[row].Length && initial == null; column ++) {
						if(nodes[row][column] != null && nodes[row][column].GetNode() != null) {
							initial = nodes[row][column];
						}
					}
				}
			}
		}

		SetSelectedNode(initial);

		// Width is the summed column widths and height the summed row heights plus 40; x of
		// -width/2 centers the tree. Example: widths 260 and 80, heights 260 and 80 give 340 by
		// 380.
		treeWidget.width = Math.Abs(offsetX);

		treeWidget.height = Math.Abs(offsetY) + 40;

		treeWidget.transform.localPosition = new Vector3(treeWidget.width / -2, _host.ViewRect.height / 2f, 0f);

		// Matched by UnregisterTechChanged in _DestroyDialog.
		troopCity.Parent.RegisterTechChanged (new CityBase.TechChangedHandler (OnTechChanged));

		// Runs after every view exists and is placed, because UpdateConnectors reads neighbouring
		// cells.
		RefreshNodes();
	}


	void OnTechChanged(BuildingSlot tech, int doing, int old)
	{

		// Only changes whose old value is 0 refresh the views; other transitions are ignored here.
		if(old == 0)
		{
			RefreshNodes();
		}

	}


	void RefreshNodes()
	{
		for(int i = 0; i < nodes.Length; i ++)
		{
			if(nodes[i] != null)
				for(int j = 0 ; j < nodes[i].Length; j ++)
				{
					// Refreshes only views whose GetSuspendCount is 0, each then pushing its
					// grayed state to adjacent views.
					if(nodes[i][j] != null && nodes[i][j].GetSuspendCount() == 0)
					{
						nodes[i][j].RefreshView();
						
						UpdateConnectors(i, j);
					}
				}
		}
	}



	void UpdateConnectors(int index, int row)
	{
		// index is the row and row is the column of the source view; nodes[index] is never null
		// here because RefreshNodes only calls this for non-null rows. This first walk goes to
		// earlier rows while cells report -1.
		int i = index - 1;

		for(; i >=0; i --) {
			if(nodes[i] != null && row < nodes[i].Length && nodes[i][row] != null && nodes[i][row].GetSuspendCount() == -1){
				nodes[i][row].SetGrayed(nodes[index][row].IsGrayed());
			} else {
				break;
			}
		}
	
		// Then later rows while cells report -2; every walk stops at the first null or
		// non-matching cell.
		i = index + 1;

		for(; i < nodes.Length ; i ++) {
			if(nodes[i] != null && row < nodes[i].Length && nodes[i][row] != null && nodes[i][row].GetSuspendCount() == -2){
				nodes[i][row].SetGrayed(nodes[index][row].IsGrayed());
			} else {
				break;
			}
		}

		// Then earlier columns of the same row while cells report -3, and later columns while they
		// report -4.
		i = row - 1;

		for(;i >= 0;i --) {
			if(nodes[index][i] != null && nodes[index][i].GetSuspendCount() == -3) {
				nodes[index][i].SetGrayed(nodes[index][row].IsGrayed());
			} else {
				break;
			}
		}

		i = row + 1;

		for(; i < nodes[index].Length ;i ++) {
			if(nodes[index][i] != null && nodes[index][i].GetSuspendCount() == -4) {
				nodes[index][i].SetGrayed(nodes[index][row].IsGrayed());
			} else {
				break;
			}
		}

	}


	protected override void _DestroyDialog ()
	{

		// Clearing the selection first detaches OnNodePropertyChanged from the selected tech, so
		// its later changes no longer call into this dialog.
		SetSelectedNode((TechNodeView)null);


		ResourceHelper.DestroyAndClear(ref rewardPreview);
		ResourceHelper.DestroyAndClear(ref differenceTooltip);
		ResourceHelper.DestroyAndClear(ref tierSelector);
		ResourceHelper.DestroyAndClear(ref statPanel);

		if(nodes != null) {
			for(int i = 0; i < nodes.Length; i ++) {
				if(nodes[i] != null) {
					for(int j = 0; j < nodes[i].Length ; j ++) {
						ResourceHelper.DestroyAndClear(ref nodes[i][j]);
					}
				}
			}
		}


		// Unregisters with a new delegate for the same method and target as the one registered in
		// _InitializeDialog.
		troopCity.Parent.UnregisterTechChanged (new CityBase.TechChangedHandler (OnTechChanged));



		base._DestroyDialog ();
	}

	void UpdateDock()
	{
		// Three layouts: research running, idle with a next level, and maxed out; each ends by
		// making the dock at least as tall as the tree container.
		if(selectedNode != null && selectedNode.GetNode() != null) {

			dock.gameObject.SetActive(true);


			if(selectedNode.GetNode().IsResearching) {


				titlePanel.gameObject.SetActive(false);

				researchPanel.gameObject.SetActive(true);

				// Guild help and speed-up sit in the same place; exactly one of the two is active.
				if(selectedNode.GetNode().IsGuildHelpAvailable) {
					researchPanel.GetChild("Button_HelpFromGuild").SetActive(true);
					researchPanel.GetChild("Button_Speedup").SetActive(false);
				} else {
					researchPanel.GetChild("Button_HelpFromGuild").SetActive(false);
					researchPanel.GetChild("Button_Speedup").SetActive(true);
				}




				var inf = selectedNode.GetNode().NextLevelInfo;

				// While researching, the reward preview is hidden and the difference tooltip takes
				// its position, so the panel below moves up by the preview's height.
				rewardPreview.GetContainer().gameObject.SetActive(false);

				differenceTooltip.GetContainer().gameObject.SetActive(true);

#pragma warning disable 618
				differenceTooltip.ShowDifference(selectedNode.GetNode().Level > 0 ? selectedNode.GetNode().Info : null, inf);
#pragma warning restore 618

				differenceTooltip.GetContainer().transform.localPosition = rewardPreview.GetContainer().transform.localPosition;

				if(selectedNode.GetNode().Info.IsTroopLevelTech && selectedNode.GetNode().Level > 0) {
					tierSelector.GetContainer().gameObject.SetActive(false);
					statPanel.GetWidget().gameObject.SetActive(true);

					statPanel.SetUnit(selectedNode.GetNode().Info.TargetTroopInfo);

					// Panels stack downward from the preview slot: the next one sits below it by
					// the tooltip height plus 40.
					statPanel.GetWidget().transform.localPosition = rewardPreview.GetContainer().transform.localPosition - Vector3.up * (differenceTooltip.GetContainer().height + 40f);

					// Dock height sums the visible panels plus 80. Example: title 100, tooltip 120
					// and stats 200 give 500.
					dock.height = titlePanel.height + differenceTooltip.GetContainer().height + statPanel.GetWidget().height + 80;

				} else {
					statPanel.GetWidget().gameObject.SetActive(false);
					tierSelector.GetContainer().gameObject.SetActive(true);

					tierSelector.SetSelectedTier(selectedNode.GetNode());

					tierSelector.GetContainer().transform.localPosition = rewardPreview.GetContainer().transform.localPosition - Vector3.up * (differenceTooltip.GetContainer().height + 40f);

					dock.height = titlePanel.height + differenceTooltip.GetContainer().height + tierSelector.GetContainer().height + 80;
				}


				UpdateProgress();


			} else {

				titlePanel.gameObject.SetActive(true);

				researchPanel.gameObject.SetActive(false);

				var inf = selectedNode.GetNode().NextLevelInfo;


				if(inf != null) {

					// Shows the level being worked towards, Level + 1, cut by LimitLengthTo(26);
					// the maxed branch shows Level itself.
					titlePanel.GetChild <UILabel> ("NameLevel").text = TextHelper.FormatLocalized("ExtraLevelName", selectedNode.GetNode().Info.Name, selectedNode.GetNode().Level + 1).LimitLengthTo(26);

					titlePanel.GetChild("Upgrade").SetActive(true);

					titlePanel.GetChild("Doing").SetActive(true);
					titlePanel.GetChild("Expired").SetActive(false);

					titlePanel.GetChild <UILabel> ("Doing", "Label").text = TextHelper.FormatSeconds(inf.category.Tokens);


					rewardPreview.GetContainer().gameObject.SetActive(true);
					rewardPreview.SetCurrentInfo(inf);

					differenceTooltip.GetContainer().gameObject.SetActive(true);

#pragma warning disable 618
					differenceTooltip.ShowDifference(selectedNode.GetNode().Level > 0 ? selectedNode.GetNode().Info : null, inf);
#pragma warning restore 618

					// Idle layout stacks the reward preview, the tooltip 20 below it, then the
					// stats or tier selector 40 below both.
					differenceTooltip.GetContainer().transform.localPosition = rewardPreview.GetContainer().transform.localPosition - Vector3.up * (rewardPreview.GetContainer().height + 20f);


					if(selectedNode.GetNode().Info.IsTroopLevelTech && selectedNode.GetNode().Level > 0) {
						tierSelector.GetContainer().gameObject.SetActive(false);
						statPanel.GetWidget().gameObject.SetActive(true);

						statPanel.SetUnit(selectedNode.GetNode().Info.TargetTroopInfo);

						statPanel.GetWidget().transform.localPosition = rewardPreview.GetContainer().transform.localPosition - Vector3.up * (rewardPreview.GetContainer().height + differenceTooltip.GetContainer().height + 40f);

						dock.height = titlePanel.height + rewardPreview.GetContainer().height + differenceTooltip.GetContainer().height + statPanel.GetWidget().height + 80;

					} else {
						statPanel.GetWidget().gameObject.SetActive(false);
						tierSelector.GetContainer().gameObject.SetActive(true);

						tierSelector.SetSelectedTier(selectedNode.GetNode());
						tierSelector.GetContainer().transform.localPosition = rewardPreview.GetContainer().transform.localPosition - Vector3.up * (rewardPreview.GetContainer().height + differenceTooltip.GetContainer().height + 40f);

						// Example: title 100, reward 150, tooltip 120 and tier selector 90 give
						// 540.
						dock.height = titlePanel.height + rewardPreview.GetContainer().height + differenceTooltip.GetContainer().height + tierSelector.GetContainer().height + 80;
					}


					// Cost label and graying are refreshed only in this layout, where the Upgrade
					// button is visible.
					UpdateUpgradeButton();
				} else {

					titlePanel.GetChild <UILabel>("NameLevel").text = TextHelper.FormatLocalized("ExtraLevelName", selectedNode.GetNode().Info.Name, selectedNode.GetNode().Level).LimitLengthTo(26);

					titlePanel.GetChild("Upgrade").SetActive(false);

					titlePanel.GetChild("Doing").SetActive(false);
					titlePanel.GetChild("Expired").SetActive(true);

					rewardPreview.GetContainer().gameObject.SetActive(false);
					differenceTooltip.GetContainer().gameObject.SetActive(false);

					// Maxed troop-level techs show only the title, so the dock is the title height
					// plus 20.
					if(selectedNode.GetNode().Info.IsTroopLevelTech && selectedNode.GetNode().Level > 0) {
						tierSelector.GetContainer().gameObject.SetActive(false);
						statPanel.GetWidget().gameObject.SetActive(false);
						dock.height = titlePanel.height + 20;
					} else {
						statPanel.GetWidget().gameObject.SetActive(false);
						tierSelector.GetContainer().gameObject.SetActive(true);

						tierSelector.SetSelectedTier(selectedNode.GetNode());

						// With reward preview and tooltip hidden, the tier selector takes the
						// preview's slot.
						tierSelector.GetContainer().transform.localPosition = rewardPreview.GetContainer().transform.localPosition;

						dock.height = titlePanel.height + tierSelector.GetContainer().height + 60;
					}


				}
			}



			var containter = DialogObject.GetChild<UIPanel>("MaxContainer", "TechTreeContainer");

			// Never shorter than the tree container. Example: a computed 540 inside a 600
			// container becomes 600.
			dock.height = (int) Math.Max(containter.height, dock.height);


			WidgetLayoutHelper.ResetAnchors(dock.gameObject);
		} else {
			dock.gameObject.SetActive(false);
		}
	}


	void UpdateProgress()
	{
		// Also called on each ResearchProgress change; it writes nothing unless research is
		// running below MaxLevel.
		if(selectedNode != null && selectedNode.GetNode()  != null && selectedNode.GetNode().IsResearching && selectedNode.GetNode().Level < selectedNode.GetNode().MaxLevel) {

			researchPanel.GetChild <UISlider>("Doing").value = selectedNode.GetNode().ResearchProgress;
			researchPanel.GetChild <UILabel>("Doing", "Label").text = TextHelper.FormatDuration(selectedNode.GetNode().ResearchTime);

		}
	}


	void UpdateUpgradeButton()
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			var obj = titlePanel.GetChild("Upgrade");
			// Cost for the building's parent, formatted by F0 as a rounded whole number.
			obj.GetChild <UILabel> ("Label").text = selectedNode.GetNode().GetUpgradeCost(troopCity.Parent).ToString("F0");

			// Graying only reflects IsUpgradable and IsReadyForUpgrade; the click handlers make
			// their own checks and show errors.
			obj.Grayscale(!selectedNode.GetNode().IsUpgradable);
			titlePanel.GetChild ("Doing").Grayscale(!selectedNode.GetNode().IsReadyForUpgrade);
		}
	}

	void OnGuildHelpClick(GameObject sender)
	{
		// Guild help is requested only while the tech reports it available; the dock is rebuilt
		// right away instead of waiting for a property change.
		if(selectedNode != null && selectedNode.GetNode() != null && selectedNode.GetNode().IsGuildHelpAvailable) {

			troopCity.RequestTechGuildHelp (selectedNode.GetNode(), ServerClock.GetServerNow());

			UpdateDock();

		}
	}


	void OnUpgradeClick(GameObject sender)
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			var inf = selectedNode.GetNode().NextLevelInfo;

			// The first failing check picks the error: no next level gives max-out, IsAvailableFor
			// true for the player's continent gives the faction-war error, not upgradable gives
			// dependency-missing. Otherwise a confirmation showing the cost is opened and
			// OnUpgradeConfirmed performs the upgrade.
			if(inf != null) {

				if(!inf.IsAvailableFor(Player.Current.Continent)) {

					if(selectedNode.GetNode().IsUpgradable) {

						var cost = selectedNode.GetNode().GetUpgradeCost(troopCity.Parent);


						MessageDialog.CreateMessageWithLabel(Localization.Get ("UPGRADE"), Localization.Get ("UPGRADE_CONFIRM"), "UPGRADE_CONFIRM_BUTTON_LABEL", cost).AddDismissListener(OnUpgradeConfirmed);

					} else {

						MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_DEPENDENCY_MISSING);

					}

				} else {
					MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_WAR_TECHNOLOGY);
				}

			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_LEVEL_MAX_OUT);
			}
		}
	}


	void OnResearchClick(GameObject sender)
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			// Research starts only from State 0. The remaining checks follow OnUpgradeClick,
			// except that the parent's CheckSelfCondition on the level's Bonus and Reward plus the
			// prerequisites against Player.Current.Technologies take the place of IsUpgradable,
			// and it starts with no confirmation.
			if(selectedNode.GetNode().State == 0) {

				var inf = selectedNode.GetNode().NextLevelInfo;

				if(inf != null) {

					if(!inf.IsAvailableFor(Player.Current.Continent)) {

						if(troopCity.Parent.CheckSelfCondition(inf.category.Bonus, inf.category.Reward) && BuildingSlot.AreRequirementsMet(Player.Current.Technologies, inf.prerequisites)) {

							troopCity.Parent.StartTechnologyResearch(Player.Current, troopCity, selectedNode.GetNode().BuildingId);

						} else {
							MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_DEPENDENCY_MISSING);
						}

					} else {
						MessageDialog2.ShowErrorCode(ServerError.ERROR_FACTION_WAR_TECHNOLOGY);
					}

				} else {
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_LEVEL_MAX_OUT);
				}

			} else {
				MessageDialog2.ShowErrorCode(ServerError.ERROR_TECH_NOT_READY);
			}



		}
	}

	void OnCompleteClick(GameObject sender)
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			troopCity.Parent.SpeedUpTechnology(Player.Current, troopCity, selectedNode.GetNode().BuildingId);
		}
	}

	void OnCancelClick (GameObject sender)
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			// The cancel itself runs in OnCancelConfirmed once the confirm dialog reports a
			// choice.
			ConfirmDialog2.CreateConfirmDialog(Localization.Get ("CANCEL_RESEARCH"), Localization.Get ("CANCEL_RESEARCH_CONFIRM")).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnCancelConfirmed));

		}

	}

	void OnSpeedupClick (GameObject sender)
	{
		if(selectedNode != null && selectedNode.GetNode() != null) {

			// The button's world position becomes a screen point divided by the manual UI scale,
			// so the popup rect is in scaled units.
			var position = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position) / AppEnvironment.GetManualScale();

			// The popup is 256 by 160, offset by (-120, -74) from that point. Example: point (500,
			// 300) gives a rect at (380, 226).
			var selection = OptionsDialog.ShowForItems(OptionsDialog.DialogMode.ItemSpeedup, -1, new Rect(position.x - 120, position.y - 74, 256, 160));

			selection.AddItemListener(new ValueCallback<SH.Model.Item>(OnSpeedupItemSelected));

		}


	}

	void OnUpgradeConfirmed()
	{
		// Reads the selection at confirmation time, not at click time.
		troopCity.Parent.StartTechnologyUpgrade(Player.Current, troopCity, selectedNode.GetNode().BuildingId);
	}

	void OnCancelConfirmed(int state)
	{

		// Only choice 0 cancels the research; any other value leaves it running.
		if(state == 0) {
			troopCity.Parent.CancelTechnologyResearch (Player.Current, troopCity, selectedNode.GetNode().BuildingId);
		}
	}

	void OnSpeedupItemSelected(SH.Model.Item item)
	{
		// Requires one unit of the chosen item; otherwise the not-enough-gem error is shown.
		if(Player.Current.CanAfford(item.Type, 1)) {
			// This action goes through Player.Current.MainCity, while the others use the
			// building's parent.
			Player.Current.MainCity.SpeedUpTechnologyWithItem(Player.Current, troopCity, selectedNode.GetNode().BuildingId, item.Type);
		} else {
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}


	void OnNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		var arg = new Mineria.Data.PropertyNameCollection(e);

		// BuildTarget and ResearchStartTime changes can switch layouts, so the whole dock is
		// rebuilt; ResearchProgress only updates the slider and time label.
		if(arg.Contains("BuildTarget", "ResearchStartTime")) {
			UpdateDock();
		}

		if(arg.Contains("ResearchProgress")) {
			UpdateProgress();
		}
	}



	public static TechTreeDialog CreateTechDialog(Mineria.GUI.IHostingDialog host, int[][] tree, Building troopcity) {

		// Without a host, an open FullScreenDialog is reused; only when none exists is a new one
		// opened with ShowRed.
		if(host == null) {
			host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;

			if(host == null) {
				host = FullScreenDialog.ShowRed();
			}
		}


		var dialog = CreateDialog <TechTreeDialog> (host, "TECHtreeDialog", tree, troopcity);

		// The dialog is hosted right after it is created with the tree and building.
		host.HostDialog(dialog);


		return dialog;
	}


	public static TechTreeDialog OpenForTech(Mineria.GUI.IHostingDialog host, int[][] tree, int ctype)
	{
		TechTreeDialog dialog = null;

		// Building type 10 in the main city owns the techs; when it is missing a notice is shown
		// and null is returned, so callers must check.
		var troopCity = Player.Current.MainCity.FindBuildingOfType(10);

		if(troopCity != null) {
			dialog = CreateTechDialog(host, tree, troopCity);

			// Runs after creation and replaces the initial selection from _InitializeDialog; if no
			// view matches ctype, that initial selection stays.
			dialog.SelectTechById(ctype);
		} else {
			MessageDialog2.ShowNotice(Localization.Get ("TROOP_CITY_NOT_FOUND"));
		}



		return dialog;
	}

	private sealed partial class TechNodeHandler
	{
		/// <summary>
		/// One handler per tech view, holding the view and the dialog so the click callbacks need
		/// no lookup.
		/// </summary>
		internal TechNodeView Node;
		internal TechTreeDialog Owner;

		internal void OnNodeClick(GameObject sender)
		{
			Owner.SetSelectedNode(Node);
		}

		/// <summary>
		/// The mark of a troop-level tech shows the troop it levels up.
		/// </summary>
		internal void OnTroopLevelMarkClick(GameObject sender)
		{
			UnitDetailDialog.HostFor(Owner.Host, Node.GetNode().Info.TargetTroopInfo);
		}

		internal void OnSpecialMarkClick(GameObject sender)
		{
			// Used for the tech with BuildingId 31; shows the tech's name and description in a
			// message.
			MessageDialog4.Create(Node.GetNode().Info.Name, Node.GetNode().Info.Description);
		}
	}

}
