/*
 * Builds a modal list dialog that stacks one button per option inside a scroll view, disables the
 * button of the current selection, and records the tapped option's index before closing. Show
 * passes its arguments to UIDialog.CreateDialog with the width raised to at least 300.
 * GetSelectedIndex then reports the tapped index, or the starting index if the dialog was
 * dismissed without a pick.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class ChoiceDialog : UIDialog
{
	int selectedIndex = 0; 
	
	public int GetSelectedIndex()
	{
		return this.selectedIndex;
	}
	
	protected void _InitializeDialog (string title, string[] options, int width, int height, int selectedValue)
	{
		base._backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		base._fullScreenEffect = FullScreenEffect.Disabled;
		base._position = DefaultPosition.Upper;
		selectedIndex = selectedValue;
		UISprite body = DialogObject.GetChild<UISprite>("background");
		body.width = width + 10;
		// Height fits every option plus 128 pixels, capped at screen height minus 80; for example,
		// 5 options of 60 give 428.
		body.height = (int)Mathf.Min(AppEnvironment.GetManualScreenSize().y - 80, height * options.Length + 128); // 128 pixels for title and footer
		body.GetChild<UILabel>("Label").text = title;
		int view = body.height - 128;
		UIScrollView container = DialogObject.GetChild<UIScrollView>("ScrollView");
		for (int x = 0; x < options.Length; ++x)
		{
			// Each click handler captures its own copy, because the for variable is shared;
			// without the copy every click would record options.Length.
			int damnit = x;
			GameObject b = ResourceHelper.AddResourceChild("qb", container.gameObject);
			// Rows run down from the top of the visible area: with view 300 and height 60, row 0
			// sits at y 120 and row 4 at -120.
			b.transform.localPosition = new Vector3(-2, view / 2 - height / 2 - (height * x), 0);
			b.GetChild<UILabel>("Label").text = options[x];
			if (x == selectedIndex)
				b.GetComponent<UIButton>().isEnabled = false;
			UIWidget bg = b.GetComponent<UIWidget>();
			if (bg != null)
			{
				bg.width = width;
				bg.height = height;
			}
			
			b.GetEventListener().onClick = delegate(GameObject arg1) {
				this.selectedIndex = damnit;
				this.CloseDialog();
				return;
			};
		}
		// A selected row beyond the visible height is scrolled into view; for example, selected 6,
		// height 60 and view 300 shift by 420 - 300 = 120.
		if (height * selectedIndex > view)
			container.MoveRelative(new Vector3(0, height * (selectedIndex + 1) - view, 0));
	}
	
	public static ChoiceDialog Show (string lblTitle, string[] options, int width, int height, int selectedValue)
	{
		return UIDialog.CreateDialog<ChoiceDialog>(GameViewHelper.GetRootObject(), "DIALOG_CLASSIC", lblTitle, options, Mathf.Max(300, width), height, selectedValue);
	}
}
