/*
 * Wraps a UI object that has a title label, a value label and a UIWidget, found once by
 * FindChildren from either constructor. The getters and setters read and write the label text and
 * color directly. The single-argument constructor passes Local.ShopItem as the control name.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class LabeledTextControl : UIControl
{
	private UIWidget _widget;
	private UILabel _titleLabel;
	private UILabel _valueLabel;
	
	public LabeledTextControl(string a, GameObject b) : base(a, b)
	{
		FindChildren();
	}
	
	public LabeledTextControl(GameObject a) : base(Local.ShopItem, a)
	{
		FindChildren();
	}
	
	public UIWidget GetWidget()
	{
		return _widget;
	}

	public string GetTitle()
	{
		return _titleLabel.text;
	}

	public void SetTitle(string a)
	{
		_titleLabel.text = a;
	}
	
	public string GetValue()
	{
		return _valueLabel.text;
	}

	public void SetValue(string a)
	{
		_valueLabel.text = a;
	}
	
	public Color GetValueColor()
	{
		return _valueLabel.color;
	}

	public void SetValueColor(Color a)
	{
		_valueLabel.color = a;
	}
	
	/// <summary>
	/// The children are looked up only once, so labels created or replaced later are not seen.
	/// </summary>
	private void FindChildren()
	{
		_titleLabel = UIObject.GetChild<UILabel>(Local.ItemName);
		_valueLabel = UIObject.GetChild<UILabel>(Local.ItemPrice);
		_widget = UIObject.GetComponent<UIWidget>();
	}
}
