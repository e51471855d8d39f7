/*
 * Wraps a GameObject as a control with two labelled children and exposes its widget. Each getter
 * and setter finds its label again by path on every call instead of caching it.
 */
using Mineria.GUI;
using System;
using UnityEngine;

public sealed class LabeledControl2 : UIControl
{
	public LabeledControl2(GameObject gameObject): base(StringTable.igx(-474632420), gameObject)
	{
		return;
	}

	public UIWidget GetWidget()
	{
		return this.UIObject.GetComponent<UIWidget>();
	}

	public String GetPrimaryText()
	{
		return MineriaExtensions.GetChild<UILabel>(this.UIObject, StringTable.igx(-474632219)).text;
	}
	public void SetPrimaryText(String text)
	{
		MineriaExtensions.GetChild<UILabel>(this.UIObject, StringTable.igx(-474632219)).text = text;
	}

	public String GetSecondaryText()
	{
		return MineriaExtensions.GetChild<UILabel>(this.UIObject, StringTable.igx(-474622391)).text;
	}
	public void SetSecondaryText(String text)
	{
		MineriaExtensions.GetChild<UILabel>(this.UIObject, StringTable.igx(-474622391)).text = text;
	}
}
