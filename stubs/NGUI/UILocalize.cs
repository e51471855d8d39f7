// Stand-in for the UI toolkit's UILocalize: puts the localized text of its key on the label.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	string mKey;

	public string key
	{
		get { return mKey; }
		set
		{
			mKey = value;
			UILabel label = GetComponent<UILabel>();
			if (label != null)
			{
				label.text = Localization.Get(value);
			}
		}
	}
}
