/*
 * A panel control with a title, a description and a button whose enabled state can be set, working
 * on its own background widget and two child labels found by name. Each text setter resizes the
 * background to fit the taller label.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed class TeleportCostPanel : UIControl
{
	private UILabel titleLabel;
	private UILabel descriptionLabel;
	private UIWidget background;

	public TeleportCostPanel(GameObject uiObject)
		: base(StringTable.igx(-474651094), uiObject)
	{
		background = UIObject.GetComponent<UIWidget>();
		titleLabel = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.igx(-474642339));
		descriptionLabel = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.igx(-474633469));
	}

	public UIWidget GetBackground()
	{
		return background;
	}

	public string GetTitle()
	{
		return titleLabel.text;
	}

	public void SetTitle(string title)
	{
		titleLabel.text = title;
		UpdateHeight();
	}

	public string GetDescription()
	{
		return descriptionLabel.text;
	}

	public void SetDescription(string description)
	{
		descriptionLabel.text = description;
		UpdateHeight();
	}

	public bool IsButtonDisabled()
	{
		// Disabled is stored as the inverse of UIButton.isEnabled.
		return !UIObject.GetComponent<UIButton>().isEnabled;
	}

	public void SetButtonDisabled(bool disabled)
	{
		UIObject.GetComponent<UIButton>().isEnabled = !disabled;
	}

	private void UpdateHeight()
	{
		// The height is the taller printed label plus 24, but at least 128. For example, heights
		// 90 and 140 give 164, while 60 and 80 give 104, which is raised to 128.
		background.height = (int)Math.Max(128f, Math.Max(titleLabel.printedSize.y, descriptionLabel.printedSize.y) + 24f);
	}
}
