using Mineria.GUI;

/// <summary>
/// The arena dialog that a tap on the main screen's arena panel opens while the player's faction
/// may enter the arena; it closes on a tap outside it.
/// </summary>
public sealed class ChoiceDialog2 : UIDialog
{
	protected void _InitializeDialog()
	{
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
	}

	// The prefab's name is not in the sources; it is named after the class.
	public static ChoiceDialog2 Open()
	{
		return UIDialog.CreateDialog<ChoiceDialog2>(GameViewHelper.GetRootObject(), "ChoiceDialog2");
	}
}
