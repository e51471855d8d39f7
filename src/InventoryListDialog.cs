/*
 * Dialog that slides in from the right edge and lists the items of the progress tier that a given
 * value reaches in a TimedEvent. _InitializeDialog sets the background, slider and label from the
 * event's progress table, fills an ObservableList sorted by Index then Type, and schedules the
 * slide-in. InitializeContext carries the values that the deferred slide-in and the close handler
 * need.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;

public sealed partial class InventoryListDialog : UIDialog {

	protected VirtualizedListView listView;
	protected ObservableList<Item> items;


	protected void _InitializeDialog(TimedEvent source, long value) {
		InitializeContext context = new InitializeContext();
		context.source = source;
		context.owner = this;
		ProgressTable table = context.source.TimeOffsets.Rules;

		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		context.screenSize = AppEnvironment.GetManualScreenSize();
		context.background = DialogObject.GetChild<UISprite>(StringTable.igx(-474631528));
		context.background.height = (int)context.screenSize.y;
		context.background.width = 720;
		// Starts off screen to the right: x is half the screen plus half the 720-wide panel, e.g.
		// 960+360 = 1320 on a 1920-wide screen.
		DialogObject.transform.localPosition = new Vector3(context.screenSize.x / 2f + context.background.width / 2, 0f, DialogObject.transform.localPosition.z);

		items = new ObservableList<Item>();
		UIScrollView scrollView = DialogObject.GetChild<UIScrollView>(StringTable.igx(-474624463));
		listView = scrollView.GetChild<VirtualizedListView>(StringTable.igx(-474624897));
		listView.transform.localPosition = new Vector3(0f, context.screenSize.y / 2f - 256f, 0f);
		listView.Data = items;
		listView.Factory = new GuildListItemFactory();

		DialogObject.GetChild<UISlider>(StringTable.igx(-474633488), StringTable.igx(-474639433)).value = table.GetProgressRatio(value);
		DialogObject.GetChild<UILabel>(StringTable.igx(-474633488), StringTable.igx(-474622391)).text = context.source.TimeOffsets.Name;
		DialogObject.GetEventListener(StringTable.igx(-474624505)).onClick = new UIEventListener.VoidDelegate(context.OnCloseClicked);

		int tier = table.FindTierIndexAt(value);
		// Items are added, and the slide-in scheduled, only for a tier index inside Thresholds;
		// otherwise the dialog stays off screen with an empty list.
		if (table.Thresholds != null && 0 <= tier && tier < table.Thresholds.Length) {
			items.AddRange(table.Thresholds[tier].Category.Items);
			items.Sort(CompareItems);
			UpdateManager.BeginInvoke(new System.Action(context.SlideIn));
		}
	}


	protected override void _DestroyDialog() {
		ResourceHelper.DestroyAndClear(ref listView);
		ResourceHelper.DestroyAndClear(ref items);
		base._DestroyDialog();
	}


	public static InventoryListDialog Open(TimedEvent source, long value) {
		return UIDialog.CreateDialog<InventoryListDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474664931), source, value);
	}


	/// <summary>
	/// Orders by Index, then by Type when indexes are equal, e.g. (1,5) comes before (2,0).
	/// </summary>
	private static int CompareItems(Item a, Item b) {
		if (a.Index != b.Index)
			return a.Index.CompareTo(b.Index);
		return a.Type.CompareTo(b.Type);
	}


	private sealed partial class InitializeContext {
		internal TimedEvent source;
		internal Vector2 screenSize;
		internal UISprite background;
		internal InventoryListDialog owner;

		internal void SlideIn() {
			// Slides over 0.3 seconds to the right-aligned position, e.g. 960-360 = 600 on a
			// 1920-wide screen.
			TweenPosition.Begin(owner.DialogObject, 0.3f, new Vector3(screenSize.x / 2f - background.width / 2, 0f, owner.DialogObject.transform.localPosition.z));
		}

		internal void OnCloseClicked(GameObject go) {
			owner.CloseDialog();
		}
	}
}
