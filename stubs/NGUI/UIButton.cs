// Stand-in for the UI toolkit's UIButton: the sprites of a button's states and whether it takes clicks.
public class UIButton : UIButtonColor
{
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	string mNormalSprite;
	bool mIsEnabled = true;

	/// <summary>Shown by the object's sprite while the button is enabled.</summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			if (mIsEnabled)
			{
				ShowSprite(value);
			}
		}
	}

	/// <summary>A disabled button shows its disabled sprite.</summary>
	public bool isEnabled
	{
		get { return mIsEnabled; }
		set
		{
			mIsEnabled = value;
			ShowSprite(value ? mNormalSprite : disabledSprite);
		}
	}

	void ShowSprite(string name)
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(name))
		{
			sprite.spriteName = name;
		}
	}
}
