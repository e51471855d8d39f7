/*
 * Renders one reused list row for an item, showing its icon, name and amount as "x5". Rows are
 * reused, so the name label's font size and color, captured at construction, are restored on every
 * update. Resource items whose attribute 19 equals 3 are then given size 40 and the gold color.
 */
using UnityEngine;

using SH.Model;

public sealed class GuildListItem : Mineria.GUI.VirtualizedListItemBase
{
	private ItemSlotView	_icon;
	private UILabel _nameLabel;
	private UILabel _infoLabel;
	private int _defaultFontSize;
	private Color _defaultColor;

	public GuildListItem(string name, GameObject uiObject): base(name, uiObject)
	{
        _icon  = new ItemSlotView(UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("PH_Icon"), null, null);
		_nameLabel	= UIObject.GetChild<UILabel>("Text_Name");
		_infoLabel	= UIObject.GetChild<UILabel>("Text_Info");


		_defaultFontSize 		     = _nameLabel.fontSize;
		_defaultColor 		     = _nameLabel.color;
	}

	protected override void _UpdateButton()
	{}
	protected override void _UpdateItem()
	{
		// Data that is not an Item leaves the row as it was.
		if(Data is SH.Model.Item)
		{
			SH.Model.Item tItem	= Data as SH.Model.Item;

            _icon.SetItem(tItem.Info);
			_nameLabel.text			= tItem.Info.NameInPackage;
			_nameLabel.fontSize		= _defaultFontSize;
			_nameLabel.color		= _defaultColor;
			_infoLabel.text			= string.Format("x{0}", tItem.Amount);

			if(tItem.Info.IsResource && tItem.Info.FindAttribute(19).Value == 3)
			{
				_nameLabel.fontSize		= 40;
				_nameLabel.color		= GameViewHelper.GetGoldColor();
			}

		}
	}
}
