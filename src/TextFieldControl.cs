/*
 * Wraps the "InputN" control, exposing its UIInput value and its "Naem" child label's text through
 * overloaded get and set methods.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class TextFieldControl : UIControl
{
    UIInput input;
    UILabel label;
	
	public TextFieldControl (GameObject parent) : base("InputN", parent)
	{
		input = UIObject.GetComponent<UIInput>();
		label = UIObject.GetChild<UILabel>("Naem");
	}
	
	public string InputText ()
	{
		return input.value;
	}
	
	public void InputText (string value)
	{
		input.value = value;
	}
	
	public string LabelText ()
	{
		return label.text;
	}
	
	public void LabelText (string value)
	{
		label.text = value;
	}
}
