/*
 * Shows a small popup of actions for one battle report, anchored to a rectangle. OpenReportDialog
 * creates the dialog, and _InitializeDialog chooses the buttons from the report's Kind and
 * defender status. CreateActionButton loads one resource per action and binds its click through a
 * ReportButtonCapture. Every click returns to HandleAction, which replays the battle, compares
 * armies, shows a profile, focuses the map tile, deletes the report or asks to share it.
 * pendingView is kept so that a replay can pass it to MainScene before the scene changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;
using SH.Model;
using SH.Scene;

public sealed partial class BattleReportDialog : AnchoredPopupDialog
{
	private string pendingView;
	private GameObject CreateActionButton(GameObject parent, MailMessage report, ReportAction action)
	{
		// Each button gets its own capture object holding the report and action, so the shared
		// click handler knows which action to run.
		ReportButtonCapture capture = new ReportButtonCapture();
		capture.report = report;
		capture.action = action;
		capture.owner = this;
		string resource = null;
		switch (capture.action)
		{
			case ReportAction.Replay:
				resource = StringTable.igx(-474656165);
				break;
			case ReportAction.Compare:
				resource = StringTable.igx(-474656196);
				break;
			case ReportAction.Profile:
				resource = StringTable.igx(-474649117);
				break;
			case ReportAction.Locate:
				resource = StringTable.igx(-474642906);
				break;
			case ReportAction.Delete:
				resource = StringTable.igx(-474656239);
				break;
			case ReportAction.Share:
				resource = StringTable.igx(-474656054);
				break;
		}
		// Stays null for an action with no resource. The callers call GetComponent on the result,
		// so every action they pass appears in the switch above.
		GameObject button = null;
		if (!string.IsNullOrEmpty(resource))
		{
			button = ResourceHelper.AddResourceChild(resource, parent);
			button.GetEventListener().onClick = capture.OnButtonClicked;
			if (capture.action == ReportAction.Replay)
			{
				// An expired replay still gets a button, with a different sprite; HandleAction
				// then shows a notice instead of replaying.
				if (capture.report.Sender.IsReplayExpired)
				{
					button.GetComponent<UISprite>().spriteName = StringTable.igx(-474624883);
				}
			}
			else if (capture.action == ReportAction.Share)
			{
				// Share takes the same sprite when the player has no guild.
				if (capture.report.Sender.IsReplayExpired || Player.Current.GuildInfo == null)
				{
					button.GetComponent<UISprite>().spriteName = StringTable.igx(-474624883);
				}
			}
		}
		return button;
	}
	private void HandleAction(MailMessage report, ReportAction action)
	{
		ReportActionCapture capture = new ReportActionCapture();
		capture.report = report;
		capture.owner = this;
		switch (action)
		{
			case ReportAction.Replay:
				if (!capture.report.Sender.IsReplayExpired)
				{
					// The pending view is stored before either scene is shown. A Kind other than 1
					// or 0 stores it but shows nothing.
					MainScene.SetPendingView(pendingView);
					switch (capture.report.Sender.Kind)
					{
						case 1:
							ReplayScene.Show(capture.report.Sender, LordInfo.FromUser(Player.Current));
							break;
						case 0:
							SpyScene.NavigateToRequest(capture.report.Sender);
							break;
					}
				}
				else
				{
					CloseDialog();
					MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474656082)));
				}
				break;
			case ReportAction.Share:
				if (!capture.report.Sender.IsReplayExpired)
				{
					if (Player.Current.GuildInfo != null)
					{
						// Sharing needs confirmation. OnShareConfirmed sends the request and
						// closes the popup only for button index 0.
						ConfirmDialog2.CreateAlternateDialog(Localization.Get(StringTable.igx(-474656127)), Localization.Get(StringTable.igx(-474656108))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(capture.OnShareConfirmed));
					}
					else
					{
						CloseDialog();
						MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474639581)));
					}
				}
				else
				{
					CloseDialog();
					MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474656082)));
				}
				break;
			case ReportAction.Compare:
				CloseDialog();
				// The current player's id is passed along with the report and its sender.
				ArmyCompareDialog.OpenInDialog(null, capture.report.Sender, capture.report, Player.Current.Id);
				break;
			case ReportAction.Profile:
				// Uses Cell.Lord when IsPlayerDefender is true for the current player, and DefenderLord otherwise. The
				// dialog closes either way.
				if (capture.report.Sender.IsPlayerDefender(Player.Current))
				{
					if (capture.report.Sender.Cell.Lord != null)
					{
						LordProfileDialog.ShowInHostForLord(null, capture.report.Sender.Cell.Lord);
					}
				}
				else if (capture.report.Sender.DefenderLord != null)
				{
					LordProfileDialog.ShowInHostForLord(null, capture.report.Sender.DefenderLord);
				}
				CloseDialog();
				break;
			case ReportAction.Locate:
				// Locate leaves the popup open, unlike Compare, Profile and Delete.
				MainScene.FocusTileAt(capture.report.Sender.Cell.Continent, new Vector2(capture.report.Sender.Cell.X, capture.report.Sender.Cell.Y));
				break;
			case ReportAction.Delete:
				DeleteReport(capture.report);
				break;
		}
	}
	private void DeleteReport(MailMessage report)
	{
		// Removes the report from the player's report store, then closes this popup.
		Player.Current.Report.RemoveReport(report);
		CloseDialog();
	}
	protected void _InitializeDialog(Rect anchor, MailMessage report, string pendingView)
	{
		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		this.pendingView = pendingView;
		List<UIWidget> buttons = new List<UIWidget>();
		// Button order decides the popup layout: Replay/Compare, then Share, Profile, Locate and
		// Delete. Only Kind values 1 and 0 add the first buttons.
		switch (report.Sender.Kind)
		{
			case 1:
				buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Replay).GetComponent<UIWidget>());
				buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Compare).GetComponent<UIWidget>());
				break;
			case 0:
				// For Kind 0, the Replay button appears only when the current player is the
				// defender.
				if (report.Sender.IsPlayerDefender(Player.Current))
				{
					buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Replay).GetComponent<UIWidget>());
				}
				break;
		}
		if (report.Sender.Kind == 1)
		{
			buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Share).GetComponent<UIWidget>());
		}
		// Profile is added when the cell has an owner or the player is not the defender. Locate
		// and Delete are always added, so the popup never has fewer than two buttons.
		if (report.Sender.Cell.HasOwner || !report.Sender.IsPlayerDefender(Player.Current))
		{
			buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Profile).GetComponent<UIWidget>());
		}
		buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Locate).GetComponent<UIWidget>());
		buttons.Add(CreateActionButton(DialogObject, report, ReportAction.Delete).GetComponent<UIWidget>());
		SetMessage(Localization.Get(StringTable.igx(-474649053)));
		// The buttons are passed in list order, with the arrow on the top side.
		LayoutPopup(anchor, buttons.ToArray(), 16, 12, 20, 6, AnchoredPopupDialog.ArrowSide.Top);
	}
	public static BattleReportDialog OpenReportDialog(Rect anchor, MailMessage report, string pendingView)
	{
		return UIDialog.CreateDialog<BattleReportDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), anchor, report, pendingView);
	}
	/// <summary>
	/// The values are the button kinds that CreateActionButton and HandleAction switch on.
	/// </summary>
	private enum ReportAction
	{
		Replay = 0,
		Compare = 1,
		Profile = 2,
		Locate = 3,
		Delete = 4,
		Share = 5
	}
	private sealed partial class ReportButtonCapture
	{
		internal MailMessage report;
		internal ReportAction action;
		internal BattleReportDialog owner;

		internal void OnButtonClicked(GameObject go)
		{
			owner.HandleAction(report, action);
		}
	}
	private sealed partial class ReportActionCapture
	{
		internal MailMessage report;
		internal BattleReportDialog owner;

		/// <summary>
		/// On confirm the report goes to the guild chat by its id (1203, the chat range's unused
		/// LookupRequest request).
		/// </summary>
		internal void OnShareConfirmed(int buttonIndex)
		{
			// Any other button index does nothing and leaves the popup open.
			if (buttonIndex == 0)
			{
				new LordQueryRequest().WithRequest(new LookupRequest { firstText = report.Id });
				owner.CloseDialog();
			}
		}
	}
}
