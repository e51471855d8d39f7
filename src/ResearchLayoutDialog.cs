/*
 * Fills a grid dialog with research progress tiles for a building. When
 * UnitLayoutData.Current.Layout is set, it makes one tile per layout row in ascending rank order.
 * Each tile marks a researching tech whose id appears in that row's grid and opens the row's tech
 * tree on click. Without a layout, three fixed tiles for reserves, slots and elite slots are built
 * and marked the same way. Click handlers reach the dialog through small context objects holding
 * the sorted rows and the row index, and the back action rebuilds the dialog for the same
 * building.
 */
using System.Collections.Generic;
using Mineria.GUI;
using UnityEngine;

public sealed partial class ResearchLayoutDialog : ControlGridDialog
{
	/// <summary>
	/// This comes from the init data through `as`, so it is null when the data is not a Building.
	/// Every tech tree opened here, and the rebuilt dialog, receive it.
	/// </summary>
	private Building building;

	public ResearchLayoutDialog()
	{
	}

	public override IHostedDialogBackAction BackAction
	{
		get
		{
			// Going back calls RecreateDialog, which creates a new dialog for the stored building.
			return new SimpleGoBackAction(new SimpleGoBackAction.CreateHostedDialogHandler(RecreateDialog), base.GetType());
		}
	}

	protected override void _InitializeBadges(GameObject parent, object data)
	{
		building = data as Building;
		SetTitle(Localization.Get(StringTable.igx(-474669796)));
		layoutMode = ControlGridDialog.GridLayoutMode.Grid;
		stretchCells = true;
		isLocked = false;
		hasResourceHeader = false;

		ConfigRow[] layout = UnitLayoutData.Current.Layout;
		if (layout != null)
		{
			LayoutSortContext sortContext = new LayoutSortContext();
			sortContext.owner = this;
			sortContext.rows = new List<ConfigRow>();
			// The rows are copied into a new list, so sorting does not reorder the layout array
			// itself.
			sortContext.rows.AddRange(layout);
			// Sorting is by ascending rank, so ranks 3, 1, 2 become 1, 2, 3. List.Sort is not
			// stable, so rows of equal rank may come out in any order.
			sortContext.rows.Sort(CompareByRank);

			for (int i = 0; i < sortContext.rows.Count; i++)
			{
				// Each row gets its own context, so each click handler keeps its own index i.
				LayoutItemContext itemContext = new LayoutItemContext();
				itemContext.sortContext = sortContext;

				ResearchProgressView view = new ResearchProgressView(parent);
				UIPrefabLoader loader = view.UIObject.GetComponent<UIPrefabLoader>();
				loader.Scale = Vector3.one;
				loader.Offset = new Vector3(0f, -10f, -0.01f);
				loader.Width = 428;
				loader.Height = 340;
				loader.Depth = 25;
				view.SetLabelText(Localization.Get(sortContext.rows[i].key));
				view.SetPrefab(sortContext.rows[i].label);

				itemContext.index = i;
				MineriaExtensions.GetEventListener(view.UIObject).onClick = new UIEventListener.VoidDelegate(itemContext.OnRowClicked);

				// Only the first researching tech found in this row's grid is shown.
				foreach (BuildingSlot tech in Player.Current.Technologies)
				{
					if (tech.IsResearching && ContainsTech(tech.BuildingId, sortContext.rows[i].grid))
					{
						view.SetResearch(tech);
						break;
					}
				}

				controls.Add(view);
			}
			// With a layout present, the three fixed tiles below are not built.
			return;
		}

		ResearchProgressView reservesView = new ResearchProgressView(parent);
		reservesView.SetLabelText(Localization.Get(StringTable.igx(-474655803)));
		reservesView.UIObject.GetComponent<UIPrefabLoader>().Offset = new Vector3(0f, -25f, -0.01f);
		reservesView.SetPrefab(StringTable.igx(-474669594));
		MineriaExtensions.GetEventListener(reservesView.UIObject).onClick = new UIEventListener.VoidDelegate(OnReservesClick);
		controls.Add(reservesView);

		ResearchProgressView slotsView = new ResearchProgressView(parent);
		slotsView.SetLabelText(Localization.Get(StringTable.igx(-474669631)));
		slotsView.UIObject.GetComponent<UIPrefabLoader>().Offset = new Vector3(0f, -35f, -0.01f);
		slotsView.SetPrefab(StringTable.igx(-474669651));
		MineriaExtensions.GetEventListener(slotsView.UIObject).onClick = new UIEventListener.VoidDelegate(OnSlotsClick);
		controls.Add(slotsView);

		ResearchProgressView eliteView = new ResearchProgressView(parent);
		eliteView.SetLabelText(Localization.Get(StringTable.igx(-474669694)));
		eliteView.UIObject.GetComponent<UIPrefabLoader>().Offset = new Vector3(0f, -20f, -0.01f);
		eliteView.SetPrefab(StringTable.igx(-474669462));
		MineriaExtensions.GetEventListener(eliteView.UIObject).onClick = new UIEventListener.VoidDelegate(OnEliteClick);
		// The elite tile is still added and clickable when elite units are off, only greyed;
		// OnEliteClick then shows a message instead of a tech tree.
		if (!UnitLayoutData.Current.EnableEliteUnit)
		{
			MineriaExtensions.Grayscale(eliteView.UIObject, true);
		}
		controls.Add(eliteView);

		// At most one tile is marked. The loop ends at the first researching tech found in any of
		// the three grids, checked in the order reserves, slots, elite, so a later researching
		// tech in another grid is not shown.
		foreach (BuildingSlot tech in Player.Current.Technologies)
		{
			if (!tech.IsResearching)
			{
				continue;
			}

			if (ContainsTech(tech.BuildingId, UnitLayoutData.Current.Reserves))
			{
				reservesView.SetResearch(tech);
				break;
			}
			if (ContainsTech(tech.BuildingId, UnitLayoutData.Current.Slots))
			{
				slotsView.SetResearch(tech);
				break;
			}
			if (ContainsTech(tech.BuildingId, UnitLayoutData.Current.EliteSlots))
			{
				eliteView.SetResearch(tech);
				break;
			}
		}
	}

	/// <summary>
	/// Scans the jagged grid, and the !found conditions stop both loops at the first match. For
	/// example, techId 7 in {{1,2},{7}} is found at row 1, column 0. A null grid gives false.
	/// </summary>
	private bool ContainsTech(int techId, int[][] grid)
	{
		bool found = false;
		if (grid != null)
		{
			for (int row = 0; row < grid.Length && !found; row++)
			{
				for (int column = 0; column < grid[row].Length && !found; column++)
				{
					if (grid[row][column] == techId)
					{
						found = true;
					}
				}
			}
		}
		return found;
	}

	public static ResearchLayoutDialog ShowForData(Building building)
	{
		// The host from ShowRed is passed on directly, so ShowInDialog looks for an open host only
		// if that call returns null.
		return ShowInDialog(SH.GUI.Dialog.FullScreenDialog.ShowRed(), building);
	}

	public static ResearchLayoutDialog ShowInDialog(IHostingDialog host, Building building)
	{
		// Without a host, the first open FullScreenDialog is reused if it is a hosting dialog;
		// otherwise a new red one is shown.
		if (host == null)
		{
			host = UIDialog.GetFirstDialogOfType(typeof(SH.GUI.Dialog.FullScreenDialog)) as IHostingDialog;
			if (host == null)
			{
				host = SH.GUI.Dialog.FullScreenDialog.ShowRed();
			}
		}

		// This uses the same dialog key and building as RecreateDialog, so going back rebuilds an
		// equal dialog.
		ResearchLayoutDialog dialog = UIDialog.CreateDialog<ResearchLayoutDialog>(host, StringTable.igx(-474656287), building);
		host.HostDialog(dialog);
		return dialog;
	}

	private IHostedDialog RecreateDialog(IHostingDialog host, IHostedDialog previous)
	{
		return UIDialog.CreateDialog<ResearchLayoutDialog>(host, StringTable.igx(-474656287), building);
	}

	private static int CompareByRank(ConfigRow first, ConfigRow second)
	{
		// Subtraction yields a negative, zero or positive result. For example, ranks 2 and 5 give
		// -3, so rank 2 sorts first.
		return first.rank - second.rank;
	}

	private void OnReservesClick(GameObject sender)
	{
		TechTreeDialog.CreateTechDialog(Host, UnitLayoutData.Current.Reserves, building);
	}

	private void OnSlotsClick(GameObject sender)
	{
		TechTreeDialog.CreateTechDialog(Host, UnitLayoutData.Current.Slots, building);
	}

	private void OnEliteClick(GameObject sender)
	{
		if (UnitLayoutData.Current.EnableEliteUnit)
		{
			TechTreeDialog.CreateTechDialog(Host, UnitLayoutData.Current.EliteSlots, building);
		}
		else
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659654)));
		}
	}

	/// <summary>
	/// One instance is shared by every row context of a single build.
	/// </summary>
	private sealed class LayoutSortContext
	{
		internal List<ConfigRow> rows;
		internal ResearchLayoutDialog owner;
	}

	private sealed partial class LayoutItemContext
	{
		internal int index;
		internal LayoutSortContext sortContext;

		/// <summary>
		/// Opens the tech tree of the clicked row.
		/// </summary>
		internal void OnRowClicked(GameObject sender)
		{
			ResearchLayoutDialog owner = sortContext.owner;
			// The index points into the sorted list, so it matches the tile order, not the layout
			// array's order.
			TechTreeDialog.CreateTechDialog(owner.Host, sortContext.rows[index].grid, owner.building);
		}
	}
}
