/*
 * Fills a widget with a vertical list of labeled rows describing one unit. Assigning Unit destroys
 * the previous rows and rebuilds them from the unit and Player.Current. The rows show the total
 * count of this unit across the main city's troops and the armies in the player's report, then
 * level, class, attack type and three stat rows. The rows are then stacked downward and the
 * widget's height is set to fit them. Disposing destroys the rows.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using SH.Model;
using UnityEngine;

//=======================================================================================
public sealed class StatsPanel : DisposableObject
{
	//===================================================================================
	private List<LabeledTextControl> mRows;
	private UIWidget mWidget;
	private UnitData mUnit;
	//===================================================================================
	public StatsPanel(UIWidget aWidget)
	{
		mWidget = aWidget;
		mRows = new List<LabeledTextControl>();
	}
	//===================================================================================
	public UIWidget Widget()
	{
		return mWidget;
	}
	//===================================================================================
	public void Unit(UnitData value)
	{
		// The value must not be null, because _Refresh reads the unit's id, level and other fields
		// without checks.
		mUnit = value;
		_Refresh();
	}
	//===================================================================================
	protected override void _DisposeInternal()
	{
		_ClearRows();
	}
	//===================================================================================
	private void _ClearRows()
	{
		for (int i = 0; i < mRows.Count; i++)
		{
			// Every row object is destroyed before the list is emptied, so a rebuild leaves no
			// leftover rows under the widget.
			ResourceHelper.DestroyObject<LabeledTextControl>(mRows[i]);
		}
		mRows.Clear();
	}
	//===================================================================================
	private LabeledTextControl _AddRow(string aTitle, string aValue)
	{
		LabeledTextControl row = new LabeledTextControl(mWidget.gameObject);
		row.SetTitle(aTitle);
		row.SetValue(aValue);
		mRows.Add(row);
		return row;
	}
	//===================================================================================
	private void _Refresh()
	{
		_ClearRows();

		// A long accumulator holds the sum of city and army amounts for this unit id.
		long total = 0L;
		for (int i = 0; i < Player.Current.MainCity.troops.Count; i++)
		{
			if (Player.Current.MainCity.troops[i].Type == mUnit.unitId)
			{
				total += Player.Current.MainCity.troops[i].Amount;
			}
		}
		for (int i = 0; i < Player.Current.Report.Armies.Count; i++)
		{
			// Armies that are null or have no troop array are skipped.
			if (Player.Current.Report.Armies[i] != null && Player.Current.Report.Armies[i].Troops != null)
			{
				for (int j = 0; j < Player.Current.Report.Armies[i].Troops.Length; j++)
				{
					if (Player.Current.Report.Armies[i].Troops[j].Type == mUnit.unitId)
					{
						total += Player.Current.Report.Armies[i].Troops[j].Amount;
					}
				}
			}
		}

		string separator = StringTable.Get(-474651054);
		string numberFormat = StringTable.Get(-474631807);
		string pairFormat = StringTable.Get(-474650666);
		string statTitle = Localization.Get(StringTable.Get(-474650713));

		// The first three titles end with the separator; the fourth has none, and the last three
		// combine statTitle with a name through pairFormat.
		_AddRow(Localization.Get(StringTable.Get(-474650788)) + separator, total.ToString(numberFormat));
		_AddRow(Localization.Get(StringTable.Get(-474650823)) + separator, TextHelper.FormatLocalized(StringTable.Get(-474650868), new object[] { mUnit.level }));
		_AddRow(Localization.Get(StringTable.Get(-474650642)) + separator, mUnit.ClassString);
		_AddRow(Localization.Get(StringTable.Get(-474650627)), mUnit.heroTemplate.AttackType_String);
		_AddRow(string.Format(pairFormat, statTitle, Localization.Get(StringTable.Get(-474650743))), mUnit.experience.ToString(numberFormat));
		_AddRow(string.Format(pairFormat, statTitle, Localization.Get(StringTable.Get(-474650736))), mUnit.experience.ToString(numberFormat));
		_AddRow(string.Format(pairFormat, statTitle, Localization.Get(StringTable.Get(-474650501))), mUnit.cost.ToString(numberFormat));

		// Rows stack downward from -98, each centered on its slot: with rows 30 high, the first
		// sits at -113 and y moves to -128, and the second sits at -143.
		int y = -98;
		for (int i = 0; i < mRows.Count; i++)
		{
			mRows[i].UIObject.transform.localPosition = new Vector3(0f, y - mRows[i].GetWidget().height / 2, 0f);
			y -= mRows[i].GetWidget().height;
		}
		// The widget's height covers the stacked rows plus 32; seven rows 30 high end at y = -308,
		// giving a height of 340.
		mWidget.height = 32 - y;
	}
	//===================================================================================
}
//=======================================================================================
