using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Common message dialog: a title, a message and buttons that stay hidden until a subclass shows
/// and binds them. Children are looked up on first use.
/// </summary>
public class DialogBase : UIDialog
{
	private UILabel _title;
	private UILabel _message;
	private UIButton _button0;
	private UIButton _button1;
	private UIButton _button2;

	public void SetTitle(string text)
	{
		if (_title == null)
		{
			_title = DialogObject.GetChild<UILabel>("Title");
		}
		_title.text = text;
	}

	public void SetMessage(string text)
	{
		if (_message == null)
		{
			_message = DialogObject.GetChild<UILabel>("Message");
		}
		_message.text = text;
	}

	/// <summary>
	/// The single action button (the first button).
	/// </summary>
	protected UIButton _actionButton
	{
		get { return _GetButton(ref _button0, "Button0"); }
	}

	protected UIButton _ratingButton0
	{
		get { return _GetButton(ref _button1, "Button1"); }
	}

	protected UIButton _ratingButton1
	{
		get { return _GetButton(ref _button2, "Button2"); }
	}

	protected UIButton MessageBar
	{
		get { return _actionButton; }
	}

	private UIButton _GetButton(ref UIButton button, string name)
	{
		if (button == null)
		{
			button = DialogObject.GetChild<UIButton>(name);
		}
		return button;
	}
}
