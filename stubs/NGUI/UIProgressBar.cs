// Stand-in for the UI toolkit's UIProgressBar: a value from 0 to 1 with its change event.
using System.Collections.Generic;

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mFill;

	/// <summary>Kept within 0 to 1; a change runs onChange.</summary>
	public float value
	{
		get { return mFill; }
		set
		{
			float v = value < 0f ? 0f : (value > 1f ? 1f : value);
			if (v != mFill)
			{
				mFill = v;
				EventDelegate.Execute(onChange);
			}
		}
	}
}
