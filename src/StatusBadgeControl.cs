/*
 * Wraps a search result view with a text label, a selection sprite and a lock sprite used as a
 * badge. The badge can be shown or hidden and switched between two sprite names with fixed sizes,
 * and IsBadgeLarge reads the size back from the current sprite name.
 */
using UnityEngine;

public sealed class StatusBadgeControl : Mineria.GUI.UIControl 
{
	private UISprite _SelectionBox;
	private UILabel _GuildLabel;
	private UISprite _LockImage;

	public StatusBadgeControl(GameObject search) : base("GuildNameView", search)
	{
		_SelectionBox = UIObject.GetChild<UISprite>("selected");
		_GuildLabel = UIObject.GetChild<UILabel>("text");
		_LockImage = UIObject.GetChild<UISprite>("Lock");
	}

	public string GetValueText()
	{
		return _GuildLabel.text;
	}

	public void SetValueText(string aName)
	{
		_GuildLabel.text = aName;
	}

	public bool IsBadgeVisible()
	{
		return _LockImage.gameObject.activeSelf;
	}

	public void SetBadgeVisible(bool aActive)
	{
		_LockImage.gameObject.SetActive(aActive);
	}

	public bool IsBadgeLarge()
	{
		return _LockImage.spriteName == "pc_gd_search_result_middle2";
	}

	public void SetBadgeLarge(bool aUse)
	{
		// Large uses 90 by 88, small 70 by 70.
		if (aUse)
		{
			_LockImage.spriteName = "pc_gd_search_result_middle2";
			_LockImage.width = 90;
			_LockImage.height = 88;
		}
		else
		{
			_LockImage.spriteName = "pc_gd_search_result_middle";
			_LockImage.width = 70;
			_LockImage.height = 70;
		}
	}

	/// <summary>
	/// Returns the selection sprite, not the lock sprite used as the badge.
	/// </summary>
	public UISprite GetIconSprite()
	{
		return _SelectionBox;
	}
}
