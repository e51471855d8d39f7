/*
 * Shows the guild's conquer targets in a virtualized list, with two count labels, and keeps them
 * in step with the guild dialog's data. The constructor sizes the panel from the manual screen
 * size, binds the list view to the targets collection, wires the help and conquer buttons, and
 * calls Refresh once. After that, a PropertyChanged event on the dialog's data naming any of three
 * watched properties calls Refresh again, which refills the targets and recolors the labels.
 * Selecting a row and pressing conquer act only while the homeland is under guild war. Disposal
 * unsubscribes the handler and destroys the list view.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

public sealed class GuildWarPanel : UIControl
{
	private GuildDialog guildDialog;
	private UILabel regionCountLabel;
	private UILabel targetCountLabel;
	private VirtualizedListView listView;
	private ObservableList<MapCellRecord> targets;

	public GuildWarPanel(GameObject root, UIDialog dialog) : base(StringTable.Get(-474642815), root)
	{
		// The dialog must be a GuildDialog: the as-cast gives null otherwise, and the next line
		// would throw.
		guildDialog = dialog as GuildDialog;
		guildDialog.Data.PropertyChanged += new PropertyChangedEventHandler(OnDataPropertyChanged);
		targets = new ObservableList<MapCellRecord>();

		Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		UIWidget panel = UIObject.GetChild<UIWidget>(StringTable.Get(-474624897));
		// The panel is 580 narrower than the screen. Example: on a 1920x1080 screen with a
		// 600-high panel, the width is 1340 and y is (1080 - 600 - 128) / 2 - 86 = 90.
		panel.width = (int)(screenSize.x - 580f);
		panel.transform.localPosition = new Vector3(0f, (screenSize.y - panel.height - 128f) / 2f - 86f, 0f);

		listView = panel.GetChild<VirtualizedListView>(StringTable.Get(-474642589), StringTable.Get(-474639868));
		// The view size uses the same 580 horizontal margin as the panel width, and a 128 vertical
		// one.
		listView.ViewSize = screenSize - new Vector2(580f, 128f);
		listView.Factory = new LordItemFactory(new ValueCallback<MapCellListItem>(OnItemSelected));
		// Refresh clears and refills this same instance in place, so the list view never needs to
		// be given a new collection.
		listView.Data = targets;

		regionCountLabel = panel.GetChild<UILabel>(StringTable.Get(-474642563), StringTable.Get(-474639961));
		targetCountLabel = panel.GetChild<UILabel>(StringTable.Get(-474642623), StringTable.Get(-474639961));

		panel.GetChild(StringTable.Get(-474642645), StringTable.Get(-474633488), StringTable.Get(-474636089))
			.GetEventListener().onClick = new UIEventListener.VoidDelegate(OnHelpClicked);
		panel.GetChild(StringTable.Get(-474642623), StringTable.Get(-474636088))
			.GetEventListener().onClick = new UIEventListener.VoidDelegate(OnConquerClicked);

		Refresh();
	}

	private void OnItemSelected(MapCellListItem item)
	{
		if (item != null)
		{
			if (guildDialog.Data.Homeland.IsUnderGuildWar)
			{
				MapCellRecord record = item.Data as MapCellRecord;
				if (item.Data != null)
				{
					// Converts the row's world position to screen pixels, then divides by the
					// manual scale to get UI units.
					Vector3 position = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
					// The rect is as wide as the list minus 40 on each side and is centred on the
					// row. Example: with ViewSize.x 1340 and the row at x 960, the rect starts at
					// 960 - 670 + 40 = 330 and is 1260 wide.
					ConfirmRelocateDialog.Open(new Rect(position.x - listView.ViewSize.x / 2f + 40f, position.y - listView.ItemHeight / 2f, listView.ViewSize.x - 80f, listView.ItemHeight), record);
				}
			}
			else
			{
				MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474642652)));
			}
		}
	}

	private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Events that arrive after disposal are ignored.
		if (!IsDisposed)
		{
			PropertyNameCollection names = new PropertyNameCollection(e);
			if (names.Contains(StringTable.Get(-474642685), StringTable.Get(-474642454), StringTable.Get(-474632219)))
			{
				Refresh();
			}
		}
	}

	private void Refresh()
	{
		if (!IsDisposed && !guildDialog.IsDisposed)
		{
			// When ComplexToConquer is null, the list stays empty and the target label shows 0.
			targets.Clear();
			if (guildDialog.Data.ComplexToConquer != null)
			{
				targets.AddRange(guildDialog.Data.ComplexToConquer);
			}

			// Both labels use the same format string, filled with a count and its cap.
			regionCountLabel.text = string.Format(StringTable.Get(-474635017), guildDialog.Data.GuildRegionCount, guildDialog.Data.GuildRegionCap);
			targetCountLabel.text = string.Format(StringTable.Get(-474635017), targets.Count, guildDialog.Data.GuildTargetCap);

			// Pale yellow while under the cap, orange at or above it. Example: 3 of 5 is pale
			// yellow and 5 of 5 is orange.
			regionCountLabel.color = guildDialog.Data.GuildRegionCount < guildDialog.Data.GuildRegionCap
				? GameViewHelper.GetPaleYellowColor()
				: GameViewHelper.GetOrangeColor();
			targetCountLabel.color = targets.Count < guildDialog.Data.GuildTargetCap
				? GameViewHelper.GetPaleYellowColor()
				: GameViewHelper.GetOrangeColor();
		}
	}

	protected override void _DisposeInternal()
	{
		// Removing a newly built delegate works because delegates compare equal by target and
		// method.
		guildDialog.Data.PropertyChanged -= new PropertyChangedEventHandler(OnDataPropertyChanged);
		ResourceHelper.DestroyAndClear<VirtualizedListView>(ref listView);
		base._DisposeInternal();
	}

	private static void OnHelpClicked(GameObject go)
	{
		MessageDialog4.Create(Localization.Get(StringTable.Get(-474642435)), Localization.Get(StringTable.Get(-474642470)));
	}

	private void OnConquerClicked(GameObject go)
	{
		if (guildDialog.Data.Homeland.IsUnderGuildWar)
		{
			// A free target opens the mark dialog. Otherwise the error reports the target limit
			// while regions are under their cap, and the region limit once they are not.
			if (guildDialog.Data.AvailableConquerTargetCount > 0)
			{
				GuildMarkDialog.Create(guildDialog.Data.Homeland);
			}
			else
			{
				MessageDialog2.ShowErrorCode(guildDialog.Data.GuildRegionCount < guildDialog.Data.GuildRegionCap
					? ServerError.ERROR_GUILD_TARGET_LIMIT
					: ServerError.ERROR_GUILD_REGION_LIMIT);
			}
		}
		else
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474642652)));
		}
	}
}
