/*
 * Dialog that shows a continent's maintenance state and refreshes on every tick of update stage
 * Second. Near maintenance, it shows a tall layout with a timer to info.igl and, unless info.ign
 * is set, the span from igl to igm. Under maintenance, it shows a short layout with a timer to
 * igm. When the continent is in neither state, the dialog closes and the game returns to the
 * splash scene.
 */
using System;
using Mineria.GUI;
using Mineria.Utils;
using SH.Scene;
using UnityEngine;

public sealed class MaintenanceDialog : UIDialog, IUpdatable
{
	private UIWidget m_Background;
	private UILabel m_LabelTitle;
	private UILabel m_LabelTimerCaption;
	private UILabel m_LabelTimer;
	private UILabel m_LabelDateCaption;
	private UILabel m_LabelDate;
	private Continent m_Continent;

	public MaintenanceDialog()
	{
	}

	protected void _InitializeDialog(Continent continent, Vector3 position, Boolean lightDismiss)
	{
		_backgroundMode = lightDismiss ? BackgroundMode.LightDismiss : BackgroundMode.None;
		_fullScreenEffect = FullScreenEffect.Disabled;

		m_Background = DialogObject.GetChild<UIWidget>(StringTable.Get(-474631528));
		m_LabelTitle = DialogObject.GetChild<UILabel>(StringTable.Get(-474642339));
		m_LabelTimerCaption = DialogObject.GetChild<UILabel>(StringTable.Get(-474667683));
		m_LabelTimer = DialogObject.GetChild<UILabel>(StringTable.Get(-474667735));
		m_LabelDateCaption = DialogObject.GetChild<UILabel>(StringTable.Get(-474667739));
		m_LabelDate = DialogObject.GetChild<UILabel>(StringTable.Get(-474667727));

		// Only the background widget is moved to the caller's position.
		m_Background.transform.localPosition = position;

		m_Continent = continent;

		// Make sure the dialog updates.
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);

		// Runs once now so the labels are filled before the first tick; if the continent is in
		// neither state, this call already closes the dialog.
		_UpdateGui();
	}

	protected override Boolean _OnBackButtonPressed()
	{
		return false;
	}

	public void OnUpdate()
	{
		_UpdateGui();
	}

	private void _UpdateGui()
	{
		if (m_Continent.IsNearMaintenance)
		{
			// Height 400 leaves room for the date rows, which the 260-high layout below hides.
			m_Background.height = 400;
			m_LabelDateCaption.gameObject.SetActive(true);
			m_LabelDate.gameObject.SetActive(true);

			m_LabelTitle.text = Localization.Get(StringTable.Get(-474667763));
			m_LabelTimerCaption.text = Localization.Get(StringTable.Get(-474667541));
			// These texts remain as placeholders when no catalog entry exists for the continent.
			m_LabelTimer.text = Localization.Get(StringTable.Get(-474667524));
			m_LabelDateCaption.text = Localization.Get(StringTable.Get(-474667577));
			m_LabelDate.text = Localization.Get(StringTable.Get(-474667524));

			MaintenanceInfo info = CatalogData.FindEntry(m_Continent.Id);
			if (info != null)
			{
				// The timer shows igl minus server now; the date label shows igm minus igl in long
				// format and keeps its placeholder when ign is set.
				m_LabelTimer.text = TextHelper.FormatDuration(info.igl - ServerClock.GetServerNow());
				if (!info.ign)
				{
					m_LabelDate.text = TextHelper.FormatDurationAs(info.igm - info.igl, TextHelper.DurationFormat.Long);
				}
			}
		}
		else if (m_Continent.IsUnderMaintenance)
		{
			m_Background.height = 260;
			m_LabelDateCaption.gameObject.SetActive(false);
			m_LabelDate.gameObject.SetActive(false);

			m_LabelTitle.text = Localization.Get(StringTable.Get(-474667608));
			m_LabelTimerCaption.text = Localization.Get(StringTable.Get(-474667599));
			m_LabelTimer.text = Localization.Get(StringTable.Get(-474667524));

			MaintenanceInfo info = CatalogData.FindEntry(m_Continent.Id);
			if (info != null && !info.ign)
			{
				// Counts down to igm; when ign is set or there is no entry, the placeholder text
				// stays.
				m_LabelTimer.text = TextHelper.FormatDuration(info.igm - ServerClock.GetServerNow());
			}
		}
		else
		{
			CloseDialog();
			SplashScene.ReturnToSplash();
		}
	}

	protected override void _DestroyDialog()
	{
		// Matches the registration in _InitializeDialog, so OnUpdate stops being called once the
		// dialog is destroyed.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		base._DestroyDialog();
	}

	public static MaintenanceDialog ShowMaintenanceDialog(Continent continent, Vector3 position, Boolean lightDismiss)
	{
		return UIDialog.CreateDialog<MaintenanceDialog>(
			GameViewHelper.GetRootObject(),
			StringTable.Get(-474667643),
			continent,
			position,
			lightDismiss);
	}
}
