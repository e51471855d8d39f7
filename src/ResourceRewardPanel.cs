/*
 * Builds a vertical stack of LordListEntry rows inside a container widget from a UnitData and
 * resizes the container to fit them. SetRewardData stores the data and calls Rebuild. Rebuild
 * destroys the existing rows, adds the qualifying ones, then lays them out from the top down.
 * Disposal destroys the rows the same way.
 */
using System.Collections.Generic;
using Mineria.Data;
using UnityEngine;

/// <summary>
/// Lists a unit's costs, one row each for crystal, mithril, gold, train time and space that are above
/// zero.
/// </summary>
public sealed class ResourceRewardPanel : DisposableObject
{
	private List<LordListEntry> entries;
	private UIWidget container;
	private UnitData rewardData;

	public ResourceRewardPanel(UIWidget container)
	{
		this.container = container;
		entries = new List<LordListEntry>();
	}

	public UIWidget GetContainer()
	{
		return container;
	}

	public UnitData GetRewardData()
	{
		return rewardData;
	}

	public void SetRewardData(UnitData data)
	{
		// The data must not be null, because Rebuild reads rewardData.unitTemplate straight away.
		rewardData = data;
		Rebuild();
	}

	protected override void _DisposeInternal()
	{
		ClearEntries();
	}

	private void Rebuild()
	{
		ClearEntries();
		LordListEntry entry = null;
		if (rewardData.unitTemplate.Crystal > 0L)
		{
			entry = new LordListEntry(container.gameObject);
			entry.SetName(Localization.Get(StringTable.Get(-474650743)) + StringTable.Get(-474651054));
			entry.SetDescription(rewardData.unitTemplate.Crystal.ToString(StringTable.Get(-474631807)));
			entry.GetIcon().spriteName = StringTable.Get(-474651160);
			// The three currency rows use 88x84 icons, the time row 48x68 and the space row 60x60.
			entry.GetIcon().width = 88;
			entry.GetIcon().height = 84;
			entries.Add(entry);
		}
		if (rewardData.unitTemplate.Mithril > 0L)
		{
			entry = new LordListEntry(container.gameObject);
			entry.SetName(Localization.Get(StringTable.Get(-474650736)) + StringTable.Get(-474651054));
			entry.SetDescription(rewardData.unitTemplate.Mithril.ToString(StringTable.Get(-474631807)));
			entry.GetIcon().spriteName = StringTable.Get(-474651151);
			entry.GetIcon().width = 88;
			entry.GetIcon().height = 84;
			entries.Add(entry);
		}
		if (rewardData.unitTemplate.Gold > 0L)
		{
			entry = new LordListEntry(container.gameObject);
			entry.SetName(Localization.Get(StringTable.Get(-474650501)) + StringTable.Get(-474651054));
			entry.SetDescription(rewardData.unitTemplate.Gold.ToString(StringTable.Get(-474631807)));
			entry.GetIcon().spriteName = StringTable.Get(-474651170);
			entry.GetIcon().width = 88;
			entry.GetIcon().height = 84;
			entries.Add(entry);
		}
		if (rewardData.unitTemplate.Tokens > 0L)
		{
			entry = new LordListEntry(container.gameObject);
			entry.SetName(Localization.Get(StringTable.Get(-474650583)));
			// Tokens is converted to float and shown as a formatted duration in seconds.
			entry.SetDescription(TextHelper.FormatSeconds((float)rewardData.unitTemplate.Tokens));
			entry.GetIcon().spriteName = StringTable.Get(-474650573);
			entry.GetIcon().width = 48;
			entry.GetIcon().height = 68;
			entries.Add(entry);
		}
		if (rewardData.UnitSpace > 0)
		{
			entry = new LordListEntry(container.gameObject);
			entry.SetName(Localization.Get(StringTable.Get(-474650624)));
			entry.SetDescription(rewardData.UnitSpace.ToString(StringTable.Get(-474631807)));
			entry.GetIcon().spriteName = StringTable.Get(-474650389);
			entry.GetIcon().width = 60;
			entry.GetIcon().height = 60;
			entries.Add(entry);
		}

		// Each row is centred at offset minus half its height, then offset drops by that height.
		// Example: two rows 100 high land at -148 and -248, and offset ends at -298. Odd heights
		// round toward zero in the halving.
		int offset = -98;
		for (int i = 0; i < entries.Count; i++)
		{
			entries[i].UIObject.transform.localPosition = new Vector3(0f, offset - entries[i].GetWidget().height / 2, 0f);
			offset -= entries[i].GetWidget().height;
		}
		// Example: the two rows above give a container height of 32 + 298 = 330. With no rows, the
		// height is 130.
		container.height = 32 - offset;
	}

	private void ClearEntries()
	{
		for (int i = 0; i < entries.Count; i++)
		{
			ResourceHelper.DestroyObject<LordListEntry>(entries[i]);
		}
		// The list is emptied after the objects are destroyed, so Rebuild always starts from zero
		// rows.
		entries.Clear();
	}
}
