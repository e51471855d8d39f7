/*
 * List item that shows a ResultRecord as a localized title and description, with placeholder text
 * when there is no record.
 */
using Mineria.GUI;
using UnityEngine;
using System.Resources;
using Mineria;

public sealed class TwoLabelListItem : VirtualizedListItem2Base
{
	private UILabel _labelName;
	
	private UILabel _labelDescription;
	
	/// <param name="container">コンテナ</param>
	public TwoLabelListItem(GameObject container)
		: base(StringTable.igx(-474640226), container)
	{
		_labelName = UIObject.GetChild<UILabel>(StringTable.igx(-474640013));
		_labelDescription = UIObject.GetChild<UILabel>(StringTable.igx(-474640052));
	}
	
	#region public override void MeasureSize(object data)
	
	/// <summary>
	/// Measuring just fills the labels with the data passed in.
	/// </summary>
	public override void MeasureSize(object data)
	{
		_UpdateData(data as ResultRecord);
	}
	#endregion
	
	#region public override int Width { get; set; }

	/// <summary>
	/// Setting the width resizes the item and then refills the labels.
	/// </summary>
	public override int Width
	{
		get
		{
			return (int)Item.width;
		}
		set
		{
			Item.width = value;
			_UpdateItem();
		}
	}
	#endregion
	
	#region public override int Height { get; set; }
	
	public override int Height
	{
		get
		{
			return (int)Item.height;
		}
		// The setter ignores the value, so the height comes only from the item.
		set
		{
		}
	}
	#endregion
	
	#region protected override void _UpdateButton()
	
	protected override void _UpdateButton()
	{
	}
	#endregion

	
	#region protected override void _UpdateItem()
	
	protected override void _UpdateItem()
	{
		_UpdateData(Data as ResultRecord);
	}
	#endregion
	
	#region private void _UpdateData(ResultRecord data)
	
	private void _UpdateData(ResultRecord data)
	{
		// Data that is null or not a ResultRecord shows a localized title and a fixed table
		// string.
		if (data != null)
		{
			_labelName.text = data.Title.Localize();
			_labelDescription.text = data.Description.Localize();
			return;
		}

		_labelName.text = Localization.Get(StringTable.igx(-474629967));
		_labelDescription.text = StringTable.igx(-474640039);
	}
	#endregion
}
