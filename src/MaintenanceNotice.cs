/*
 * Polls every decisecond to show or hide a maintenance banner with a countdown, and opens the
 * maintenance dialog when the banner is clicked.
 */
using UnityEngine;

using Mineria.Data;

using SH.GUI;
using SH.Model;

public sealed class MaintenanceNotice : DisposableObject, IUpdatable
{
	#region Fields
	private GameObject mDialog;
	#endregion

	#region Constructors and Destructor
	public MaintenanceNotice(GameObject pDialog)
	{
		mDialog = pDialog;
		UIEventListener uIEventListener = pDialog.GetEventListener();
		uIEventListener.onClick = BoardClick;

		Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Decisecond);
	}

	/// <summary>
	/// Stops polling here in case OnUpdate has not already done so.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Decisecond);
	}

	public void OnUpdate()
	{
		// Once the continent is under maintenance, polling stops and the support dialog is shown;
		// the banner keeps its last state.
		if (Player.Current.ContinentUnderMaintenance != null)
		{
			Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Decisecond);

			SupportTicketHelper.ShowSupportDialog(Localization.Get("ProtectionBusy"), Localization.Get("ProtectionNotOver"), false, false);
			return;
		}

		if (Player.Current.ContinentNearMaintenance != null)
		{
			MaintenanceInfo manager = CatalogData.FindEntry(Player.Current.ContinentNearMaintenance.Id);

			// With no catalog entry for the continent, the banner is hidden rather than showing a
			// countdown with no target.
			if (manager != null)
			{
				mDialog.SetActive(true);
				// Counts down to the start of maintenance, as MaintenanceDialog does.
				mDialog.GetChild<UILabel>("Countdown").text = TextHelper.FormatDuration(manager.igl - ServerClock.GetServerNow());
			}
			else
			{
				mDialog.SetActive(false);
			}
		}
		else
		{
			mDialog.SetActive(false);
		}
	}
	#endregion

	#region static methods
	private static void BoardClick(GameObject pSender)
	{
		if (Player.Current.ContinentNearMaintenance != null)
		{
			// Places the dialog 200 units below the top of the screen; a 720 high screen gives y =
			// 160.
			MaintenanceDialog.ShowMaintenanceDialog(Player.Current.ContinentNearMaintenance, new Vector3(0, AppEnvironment.GetManualScreenSize().y / 2 - 200f, 0), true);
		}
	}
	#endregion
}
