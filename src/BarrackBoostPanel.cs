/*
 * Barrack-dialog area that either counts down a running troop boost or offers one for purchase.
 * CanActivate decides whether the area shows, fills the labels for the active or purchase layout,
 * and registers the per-second update while a boost runs. OnUpdate refreshes the countdown until
 * the boost ends or the panel is disposed. It then unregisters and reruns CanActivate to switch
 * layouts. Clicking with no boost active opens a cost message whose dismissal buys the boost.
 */
using System;
using UnityEngine;
using Mineria.Utils;

/// <summary>
/// Barrack training boost area.
/// </summary>
public sealed class BarrackBoostPanel : ClickableControl, IUpdatable
{
	UILabel m_LabelRemainingTime;
	UILabel m_LabelRebate;
	UISprite m_Sprite;

	/// <summary>
	/// Initializes a new instance of the <see cref="BarrackBoostPanel"/> class.
	/// </summary>
	/// <param name="container">Container.</param>
	/// <param name="barrackContainer">Barrack container.</param>
	public BarrackBoostPanel(GameObject container, BuildingDialog barrackContainer)
		: base("PFB_TrainTroopBoostArea", container, barrackContainer)
	{
		this.m_LabelRemainingTime = this.UIObject.GetChild<UILabel>("txt_speed_time");
		this.m_LabelRebate = this.UIObject.GetChild<UILabel>("txt_gem");
		this.m_Sprite = this.UIObject.GetChild<UISprite>("sprite_Discount");
	}

	/// <summary>
	/// Label positions: v1 for the countdown while a boost runs, v2 for the duration text in the
	/// purchase layout.
	/// </summary>
	static readonly Vector3 v1 = new Vector3(0f, -36f, 0f);
	static readonly Vector3 v2 = new Vector3(0f, 50f, 0f);

	/// <summary>
	/// Updates the remaining boost time.
	/// </summary>
	public void OnUpdate()
	{
		DateTime wUtcTime = ServerClock.GetServerNow();
		// IsDisposed is tested first so a disposed panel never reads its source data.
		if (!this.IsDisposed && this.GetSourceData() != null && this.GetSourceData().IsTroopBoostActive(wUtcTime))
		{
			this.m_LabelRemainingTime.text = TextHelper.FormatDurationAs(this.GetSourceData().TroopBoostEnd - wUtcTime, TextHelper.DurationFormat.Compact);
		}
		else
		{
			// Stops the per-second calls; CanActivate then rebuilds the purchase layout only if
			// the panel is still alive.
			UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			if (!this.IsDisposed)
			{
				this.CanActivate();
			}
		}
	}

	/// <summary>
	/// Update the widget.
	/// </summary>
	/// <returns><c>true</c>, if widget was updated, <c>false</c> otherwise.</returns>
	protected override bool CanActivate()
	{
		// Shown only when the source building is in State 1, the target is in state 0 and barrack
		// boost is enabled for the player.
		bool wResult = this.GetSourceData() != null && this.GetSourceData().State == 1L && this.ResolveTarget().state == 0 && Player.Current.IsBarrackBoostEnabled;
		if (wResult)
		{
			long wLongValue = this.GetSourceData().BuildingType;
			// Only building types 7 and 8 carry the boost; any other type hides the area by
			// returning false.
			if ((wLongValue == 7L) || (wLongValue == 8L))
			{
				DateTime wUtcTime = ServerClock.GetServerNow();
				if (this.GetSourceData().IsTroopBoostActive(wUtcTime))
				{

					this.m_LabelRemainingTime.text = TextHelper.FormatDurationAs(this.GetSourceData().TroopBoostEnd - wUtcTime, TextHelper.DurationFormat.Compact);
					this.m_LabelRemainingTime.transform.localPosition = v1;
					this.m_LabelRebate.gameObject.SetActive(false);
					this.m_Sprite.gameObject.SetActive(false);

					// While a boost runs, the area is grayed and the rebate and discount widgets
					// are hidden.
					this.UIObject.Grayscale(true);

					UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
				}
				else
				{
					// The purchase layout shows the full boost length from LongCooldownSeconds and
					// the target's BarrackBoostCost.
					this.m_LabelRemainingTime.text = TextHelper.FormatSecondsAs(GameSettings2.Current.LongCooldownSeconds, TextHelper.DurationFormat.Full);
					this.m_LabelRemainingTime.transform.localPosition = v2;

					this.m_LabelRebate.text = this.ResolveTarget().BarrackBoostCost.ToString(StringTable.igx(-474631807));
					this.m_LabelRebate.gameObject.SetActive(true);
					this.m_Sprite.gameObject.SetActive(true);

					this.UIObject.Grayscale(false);
				}
			}
			else
			{
				wResult = false;
			}
		}
		return wResult;
	}

	/// <summary>
	/// Handles activation of the boost area.
	/// </summary>
	protected override void OnActivated()
	{
		if (!GetSourceData().IsTroopBoostActive(ServerClock.GetServerNow()))
		{

			var lDialog = MessageDialog.CreateMessage(Localization.Get(StringTable.igx(-474630924)),
																				TextHelper.FormatLocalized("BarrackBoostDesc", ResolveTarget().BarrackBoostRatio, TextHelper.FormatSecondsAs(GameSettings2.Current.LongCooldownSeconds, TextHelper.DurationFormat.Full)),
																				ResolveTarget().BarrackBoostCost);

			lDialog.DialogObject.GetChild<UILocalize>(new string[] { "background", "txt_warning", "Header" }).key = "Lables_Gem";
			// The purchase is tied to the message's dismiss listener rather than to a button of
			// its own.
			lDialog.AddDismissListener(new System.Action(OnBoostConfirmed));
		}
		else
		{
			MessageDialog2.ShowMessage(Localization.Get("BarrackBoostOwned"));
		}
	}

	/// <summary>
	/// Destroys this instance.
	/// </summary>
	protected override void _DisposeInternal()
	{
		// Unregistering before base disposal keeps the update manager from calling OnUpdate on a
		// disposed panel.
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		base._DisposeInternal();
	}

	void OnBoostConfirmed()
	{
		this.ResolveTarget().PurchaseTroopBoost(Player.Current, this.GetSourceData());
		Mineria.GUI.UIDialog.ClearLightDismissDialogs();
	}
}
