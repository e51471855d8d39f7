// Stand-in for the UI toolkit's UIProgressBar: a value from 0 to 1 with its change event.
using System.Collections.Generic;

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 1f;

	/// <summary>Kept within 0 to 1; a change runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = value < 0f ? 0f : (value > 1f ? 1f : value);
			if (v != mValue)
			{
				mValue = v;
				EventDelegate.Execute(onChange);
			}
		}
	}
}
