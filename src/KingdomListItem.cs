using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Row of a timed event's kingdom list (KingdomItemFactory); a prize row shows its tags, any
/// other row stays blank.
/// </summary>
public sealed class KingdomListItem : VirtualizedListItem2Base
{
	private UILabel _label;

	// The prefab's name is not in the sources; it is named after the class's old name, acm.
	public KingdomListItem(GameObject parent) : base("acm", parent)
	{
		_label = UIObject.GetChild<UILabel>("Label");
	}

	public override void MeasureSize(object data)
	{
		_UpdateData(data as RecordData);
	}

	public override int Width
	{
		get { return Item.width; }
		set
		{
			Item.width = value;
			_UpdateItem();
		}
	}

	// Height is fixed by the prefab; setting it does nothing.
	public override int Height
	{
		get { return Item.height; }
		set { }
	}

	protected override void _UpdateButton()
	{
	}

	protected override void _UpdateItem()
	{
		_UpdateData(Data as RecordData);
	}

	private void _UpdateData(RecordData record)
	{
		_label.text = record != null && record.Tags != null ? string.Join(", ", record.Tags) : string.Empty;
	}
}
