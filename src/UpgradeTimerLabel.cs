/*
 * Building dialog button that shows the time left on an upgrade and offers items to speed it up.
 * CanActivate both decides availability and shows or hides the time label. OnUpdate runs it every
 * frame through UpdateManager so the controller is reset once the button stops applying.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH;
using SH.GUI.Dialog;
using SH.Model;
using System;
using UnityEngine;

public sealed class UpgradeTimerLabel : ClickableControl, IUpdatable
{
	private UILabel timeLabel;

	public UpgradeTimerLabel(GameObject A_0, BuildingDialog A_1)
		: base("/System/GUI/City/BtnInstantBuilding", A_0, A_1)
	{
		timeLabel = MineriaExtensions.GetChild<UILabel>(UIObject, new object[]
		{
			"Time"
		});
		UpdateManager.RegisterCallback(this, default(UpdateManager.UpdateStage));
	}

	public void OnUpdate()
	{
		if (!IsDisposed)
		{
			bool activeSelf = timeLabel.gameObject.activeSelf;
			// An active label means the button applied last time, so a change to unavailable
			// triggers one reset, after which CanActivate has hidden the label.
			if (activeSelf && !CanActivate() && (controller != null && !controller.IsDisposed))
			{
				controller.Reset();
			}
		}
	}

	protected override bool CanActivate()
	{
		// Applies only with no free upgrade or guild help offered, a state of 0 or 2, and the
		// target city in its default state.
		bool flag = GetSourceData() != null && ResolveTarget() != null && !GetSourceData().IsFreeUpgradeAvailable && !GetSourceData().IsGuildHelpAvailable && (GetSourceData().State == 0L || GetSourceData().State == 2L) && ResolveTarget().state == default(CityBase.CityState);
		if (timeLabel != null)
		{
			if (flag)
			{
				timeLabel.gameObject.SetActive(true);
				timeLabel.text = TextHelper.FormatDuration(GetSourceData().BuildingTime);
				WidgetLayoutHelper.ResetAnchors(UIObject);
			}
			else
			{
				timeLabel.gameObject.SetActive(false);
			}
		}
		return flag;
	}

	protected override void OnActivated()
	{
		OptionsDialog a_ = OptionsDialog.ShowForItems(default(OptionsDialog.DialogMode), controller.LightDismissLayer, default(Rect));
		a_.AddItemListener(OnItemSelected);
		controller.ShowDialog(a_);
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, default(UpdateManager.UpdateStage));
		base._DisposeInternal();
	}

	private void OnItemSelected(Item A_0)
	{
		// Without at least one of the chosen item, a gem error is shown instead.
		if (Player.Current.CanAfford(A_0.Type, 1))
		{
			Player.Current.MainCity.SpeedUpBuildingWithItem(Player.Current, GetSourceData(), A_0.Type);
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
		}
	}
}
