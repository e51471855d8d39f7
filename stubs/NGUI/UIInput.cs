// Stand-in for the UI toolkit's UIInput: an editable text field shown by its label.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public string defaultText;
	/// <summary>The most characters the value takes; 0 is no limit.</summary>
	public int characterLimit;
	public bool isSelected;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = string.Empty;

	/// <summary>Cut to the character limit; a change shows on the label and runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? string.Empty;
			if (characterLimit > 0 && v.Length > characterLimit)
			{
				v = v.Substring(0, characterLimit);
			}
			if (v != mValue)
			{
				mValue = v;
				if (label != null)
				{
					label.text = v;
				}
				EventDelegate.Execute(onChange);
			}
		}
	}
}
