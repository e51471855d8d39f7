/*
 * A small labelled badge widget built from a prefab. Create picks the background sprite from the
 * badge kind, sets the label text and sets the width. CreateOption and CreateOptions build the
 * option structs that Create consumes, so callers usually turn strings into options first and then
 * create one control per option.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed class BadgeControl : UIControl
{
	private UILabel _Label;
    public BadgeControl(string prefabName, GameObject parent) : base(prefabName, parent)
    {
		// The label is looked up once here and cached, so GetText and SetText depend on the prefab
		// having that child.
		_Label = MineriaExtensions.FindChildComponentByName<UILabel>(UIObject, StringTable.Get(-474624785));
    }

	public static BadgeControl Create(BadgeOptions item, GameObject parent)
	{
		BadgeControl widget = new BadgeControl(StringTable.Get(-474651680), parent);
        // Only the first four kinds change the sprite; any other kind keeps whatever sprite the
        // prefab already has.
        switch (item.Kind)
        {

            case BadgeKind.OWN:
				widget.UIObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474624671);
                break;
            case BadgeKind.ATTENTIONABLE:
				widget.UIObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474631849);
                break;
            case BadgeKind.ENABLED:
				widget.UIObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474624883);
                break;
            case BadgeKind.DISABLED:
				widget.UIObject.GetComponent<UISprite>().spriteName = StringTable.Get(-474624649);
                break;
        }
        
		widget.SetText(item.Text);
		// A width of zero or less falls back to 360: Width 0 gives 360, while Width 500 gives 500.
		int itemWidth = 360;
		if(item.Width > 0)
		{
			itemWidth = item.Width;
		}
        widget.SetWidth(itemWidth);
		return widget;
	}

    public static BadgeOptions CreateOption(string key, BadgeKind type)
    {
        // Options built here always carry the 360 default width explicitly.
        return new BadgeOptions { Kind = type, Text = key, Width = 360};
    }

    public static BadgeOptions[] CreateOptions(string[] key, BadgeKind type)
    {
        // Produces one option per key, in the same order, all sharing the one kind; an empty array
        // yields an empty result.
        BadgeOptions[] items = new BadgeOptions[key.Length];
        for (int index = 0; index < key.Length; index++)
        {
            items[index] = CreateOption(key[index], type);
        }
        return items;
    }

	public Int32 GetWidth()
	{
		return this.UIObject.GetComponent<UIWidget>().width;
	}

	public void SetWidth(Int32 textWidth)
	{
		this.UIObject.GetComponent<UIWidget>().width = textWidth;
	}

	public String GetText()
	{
		return _Label.text;
	}


	public void SetText(String text)
	{
		_Label.text = text;
	}

    public enum BadgeKind
    {
        OWN,
        ATTENTIONABLE,
        ENABLED,
        DISABLED,
        Confirm,
        Normal,
        Primary,
        Button,
        Secondary
    }

    public struct BadgeOptions
    {
        public BadgeKind Kind;
        public string Text;
        public Int32 Width;
    }
}
