/*
 * Builds a light-dismiss popup showing troops in a grid of 160-pixel slots, five per row. Rows are
 * padded with empty slots. When an army is given, three load bars are added below the grid. The
 * background height is built up step by step: first from the row count, then grown for the bar
 * section. That final height also sets where the dialog sits on screen. Troop controls are kept in
 * troopItems so that _DestroyDialog can dispose them.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI;
using SH.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ArmyTroopDialog : UIDialog
{
	private UISprite background;
	private List<TroopItemControl> troopItems;

	public ArmyTroopDialog()
	{
		return;
	}

	/// <summary>
	/// Arguments arrive in the order Open packs them. A null or empty title falls back to a
	/// localized default.
	/// </summary>
	protected void _InitializeDialog(string title, Troop[] troops, ITileProvider tileProvider, int lightDismissLayer, int offsetY, Army army, bool isSpyReport)
	{
		base._animation = Mineria.GUI.UIDialog.AnimationType.None;
		base._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		base._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		base._lightDismissLayer = lightDismissLayer;
		UISprite backgroundSprite = MineriaExtensions.GetChild<UISprite>(this.DialogObject, StringTable.igx(-474631528));
		this.background = backgroundSprite;
		UILabel titleLabel = MineriaExtensions.GetChild<UILabel>(this.background, new object[] { StringTable.igx(-474642339) });
		String text = (!string.IsNullOrEmpty(title) ? title : Localization.Get(StringTable.igx(-474631622)));
		String labelText = text;
		titleLabel.text = labelText;
		GameObject section = ResourceHelper.AddResourceChild(StringTable.igx(-474649033), this.background.gameObject);
		Vector3 position = new Vector3(0f, -100f, 0f);
		section.transform.localPosition = position;
		this.troopItems = new List<TroopItemControl>();
		// With 7 troops this returns 2, so the height below becomes 170 + 360 = 530. With no
		// troops it still returns 1, giving 350.
		int rowCount = ArmyTroopDialog.LayoutTroopSlots(section, this.troopItems, troops, tileProvider);
		this.background.height = 170 + 180 * rowCount;
		// Spy reports gate what each slot reveals by the viewer's spy level. Below 8 shows neither
		// detail nor amount, 8 shows detail only, and 9 or more shows both. The empty padding
		// slots are included in the loop.
		if (isSpyReport)
		{
			int spyLevel = Player.Current.SpyLevel;
			for (int i = 0; i < this.troopItems.Count; i++)
			{
				if (spyLevel >= 8)
				{
					if (spyLevel >= 9)
					{
						this.troopItems[i].ShowDetail = true;
						this.troopItems[i].ShowAmount = true;
					}
					else
					{
						this.troopItems[i].ShowDetail = true;
						this.troopItems[i].ShowAmount = false;
					}
				}
				else
				{
					this.troopItems[i].ShowDetail = false;
					this.troopItems[i].ShowAmount = false;
				}
			}
		}
		if (army != null)
		{
			section = ResourceHelper.AddResourceChild(StringTable.igx(-474648853), this.background.gameObject);
			// The section is placed by the current height before it grows. At height 530 its top
			// is at y = -500, then the height becomes 660.
			position = new Vector3(0f, (float)(30 - this.background.height), 0f);
			section.transform.localPosition = position;
			this.background.height = this.background.height + 130;
			UIProgressBar progressBar = MineriaExtensions.GetChild<UISlider>(section, StringTable.igx(-474627738));
			// Fill is the carried amount over the carrying capacity, clamped to 0..1. For example,
			// 500 crystal against a load of 1000 gives 0.5. Crystal and mithril share
			// GetArmyResourceLoad, while gold uses GetArmyGoldLoad.
			progressBar.value = Mathf.Clamp01((float)army.Crystal / (float)army.GetArmyResourceLoad(tileProvider));
			UILabel crystalLabel = MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474636078) });
			text = army.Crystal.ToString(StringTable.igx(-474631807));
			labelText = text;
			crystalLabel.text = labelText;
			MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474627728) }).text = TextHelper.FormatLocalized(StringTable.igx(-474652278), new object[] { army.GetArmyResourceLoad(tileProvider) });
			progressBar = MineriaExtensions.GetChild<UISlider>(section, StringTable.igx(-474627762));
			progressBar.value = Mathf.Clamp01((float)army.Mithril / (float)army.GetArmyResourceLoad(tileProvider));
			UILabel mithrilLabel = MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474636078) });
			String mithrilText = army.Mithril.ToString(StringTable.igx(-474631807));
			String mithrilLabelText = mithrilText;
			mithrilLabel.text = mithrilLabelText;
			MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474627728) }).text = TextHelper.FormatLocalized(StringTable.igx(-474652278), new object[] { army.GetArmyResourceLoad(tileProvider) });
			progressBar = MineriaExtensions.GetChild<UISlider>(section, StringTable.igx(-474627752));
			progressBar.value = Mathf.Clamp01((float)army.Gold / (float)army.GetArmyGoldLoad(tileProvider));
			UILabel goldLabel = MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474636078) });
			text = army.Gold.ToString(StringTable.igx(-474631807));
			labelText = text;
			goldLabel.text = labelText;
			MineriaExtensions.GetChild<UILabel>(progressBar, new object[] { StringTable.igx(-474627728) }).text = TextHelper.FormatLocalized(StringTable.igx(-474652278), new object[] { army.GetArmyGoldLoad(tileProvider) });
			// In spy reports the capacity label under each of the three bars is blanked. At spy
			// level 1 or lower, the gold bar's amount label is also replaced with a localized
			// string.
			if (isSpyReport)
			{
				text = string.Empty;
				labelText = string.Empty;
				MineriaExtensions.GetChild<UILabel>(section, new object[] { StringTable.igx(-474627738), StringTable.igx(-474627728) }).text = string.Empty;
				MineriaExtensions.GetChild<UILabel>(section, new object[] { StringTable.igx(-474627762), StringTable.igx(-474627728) }).text = labelText;
				MineriaExtensions.GetChild<UILabel>(section, new object[] { StringTable.igx(-474627752), StringTable.igx(-474627728) }).text = labelText;
				int currentSpyLevel = Player.Current.SpyLevel;
				if (currentSpyLevel <= 1)
				{
					MineriaExtensions.GetChild<UILabel>(section, new object[] { StringTable.igx(-474627752), StringTable.igx(-474636078) }).text = Localization.Get(StringTable.igx(-474652514));
				}
			}
		}
		// Lifts the dialog from the bottom edge of the screen by 220 plus its final height plus
		// offsetY, so taller grids rise higher. Anchors are reset only after this move.
		this.DialogObject.transform.localPosition = new Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 220f + this.background.height + offsetY, this.DialogObject.transform.localPosition.z);
		WidgetLayoutHelper.ResetAnchors(this.DialogObject);
		return;
	}

	protected override void _DestroyDialog()
	{
		// Each control is disposed before the list is cleared and before the base teardown runs.
		for (int i = 0; i < this.troopItems.Count; i++)
		{
			this.troopItems[i].Dispose();
		}
		this.troopItems.Clear();
		base._DestroyDialog();
		return;
	}

	/// <summary>
	/// Adds one control per troop, then empty controls until the last row is full. Returns the row
	/// count, which is at least 1.
	/// </summary>
	public static int LayoutTroopSlots(GameObject parent, List<TroopItemControl> items, Troop[] troops, ITileProvider tileProvider)
	{
		for (int i = 0; i < (int)troops.Length; i++)
		{
			TroopItemControl troopItem = new TroopItemControl(parent, tileProvider);
			troopItem.ShowBadge = false;
			troopItem.GetBackground().width = 160;
			troopItem.GetBackground().height = 160;
			troopItem.Troop = troops[i];
			TroopItemControl filledSlot = troopItem;
			Transform slotTransform = filledSlot.UIObject.transform;
			// The column is i % 5 and the row is i / 5. Index 6, for example, lands at x = -180, y
			// = -290.
			Vector3 slotPosition = new Vector3((float)(-360 + 180 * (i % 5)), (float)(-180 * (i / 5) - 110), 0f);
			slotTransform.localPosition = slotPosition;
			items.Add(filledSlot);
		}
		// Rows are the troop count divided by 5, rounded up. For example, 7 troops give 2 rows, so
		// this loop adds empty slots at indexes 7 to 9.
		int rows = (int)Math.Max(1, Math.Ceiling((double)((float)troops.Length / 5f)));
		for (int j = (int)troops.Length; j < rows * 5; j++)
		{
			TroopItemControl emptyItem = new TroopItemControl(parent, tileProvider);
			emptyItem.ShowBadge = false;
			emptyItem.GetBackground().width = 160;
			emptyItem.GetBackground().height = 160;
			TroopItemControl emptySlot = emptyItem;
			Transform emptyTransform = emptySlot.UIObject.transform;
			Vector3 emptyPosition = new Vector3((float)(-360 + 180 * (j % 5)), (float)(-180 * (j / 5) - 110), 0f);
			emptyTransform.localPosition = emptyPosition;
			items.Add(emptySlot);
		}
		return rows;
	}

	/// <summary>
	/// The argument array must keep the same order as the _InitializeDialog parameters.
	/// </summary>
	public static ArmyTroopDialog Open(String title, Troop[] troops, ITileProvider tileProvider, int lightDismissLayer, int offsetY, Army army, bool isSpyReport)
	{
		return UIDialog.CreateDialog<ArmyTroopDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474648890), new object[] { title, troops, tileProvider, lightDismissLayer, offsetY, army, isSpyReport });
	}
}
