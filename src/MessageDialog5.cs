/*
 * Modal dialog with a title, message text, an input field and a row of buttons. Every static Show
 * method ends in ShowDialogWithButtonsInParent, which creates the dialog through
 * UIDialog.CreateDialog. _InitializeDialog binds the labels, builds the buttons and centres them.
 * A button click closes the dialog and passes the input text and the button index to registered
 * listeners.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed partial class MessageDialog5 : UIDialog
{
    private UILabel _titleLabel;
    private UILabel _messageLabel;
    private UIInput _input;
    private BadgeControl[] _buttons;
    private DisposableEvent _buttonPressedEvent = new DisposableEvent();

    public void AddButtonListener(DialogButtonPressedHandler handler)
    {
        _buttonPressedEvent.Register(handler);
    }

    public void RemoveButtonListener(DialogButtonPressedHandler handler)
    {
        _buttonPressedEvent.Unregister(handler);
    }

    protected void _InitializeDialog(string title, string message, BadgeControl.BadgeOptions[] buttons)
    {
        _messageLabel = this.GetChildComponent<UILabel>(StringTable.Get(-474624448));
        _messageLabel.text = message;
        _titleLabel = this.GetChildComponent<UILabel>(StringTable.Get(-474642339));
        _titleLabel.text = title;
        _input = this.GetChildComponent<UIInput>(StringTable.Get(-474655102));

        int totalWidth = 0;
        GameObject buttonRoot = MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474628355));
        _buttons = new BadgeControl[buttons.Length];

        for (int i = 0; i < buttons.Length; i++)
        {
            // Each button gets its own context object holding its index, so the shared handler
            // knows which button was pressed.
            var context = new DialogButtonContext();
            context.dialog = this;
            context.buttonIndex = i;
            _buttons[i] = BadgeControl.Create(buttons[i], buttonRoot);
            MineriaExtensions.GetEventListener(_buttons[i].UIObject).onClick = new UIEventListener.VoidDelegate(context.OnClick);
            totalWidth += _buttons[i].GetWidth();
        }

        // The row width is the sum of the button widths plus 20 per gap. With no buttons this
        // comes to -20, so the label is not widened.
        totalWidth += 20 * (buttons.Length - 1);

        if (_messageLabel.width < totalWidth)
        {
            _messageLabel.width = totalWidth;
        }

        // The input label is kept 40 narrower than the message label, which may just have been
        // widened.
        _input.label.width = _messageLabel.width - 40;

        // Buttons are centred around x = 0. Widths 100 and 140 give a total of 260 and a start of
        // -130, putting the centres at -80 and 60. Odd widths lose half a unit to integer
        // division.
        int x = totalWidth / -2;
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].UIObject.transform.localPosition = new Vector3(x + _buttons[i].GetWidth() / 2, 0f, 0f);
            x += _buttons[i].GetWidth() + 20;
        }
    }

    protected override void _DestroyDialog()
    {
        base._DestroyDialog();

        // Buttons are disposed after the base teardown has run.
        foreach (BadgeControl button in _buttons)
        {
            button.Dispose();
        }
    }

    public static MessageDialog5 ShowDialog(string title, string message)
    {
        // Shows a single button labelled with a localized default string.
        return ShowDialogInParent(GameViewHelper.GetRootObject(), title, message, new string[] { Localization.Get(StringTable.Get(-474661462)) });
    }

    public static MessageDialog5 ShowDialogWithButton(string title, string message, string button)
    {
        return ShowDialogInParent(GameViewHelper.GetRootObject(), title, message, new string[] { button });
    }

    public static MessageDialog5 ShowDialogWithButtons(string title, string message, string[] buttons)
    {
        return ShowDialogInParent(GameViewHelper.GetRootObject(), title, message, buttons);
    }

    public static MessageDialog5 ShowDialogInParent(GameObject parent, string title, string message, string[] buttons)
    {
        return ShowDialogWithButtonsInParent(parent, title, message, BadgeControl.CreateOptions(buttons, BadgeControl.BadgeKind.Normal));
    }

    public static MessageDialog5 ShowDialogWithButtonsInParent(GameObject parent, string title, string message, BadgeControl.BadgeOptions[] buttons)
    {
        return UIDialog.CreateDialog<MessageDialog5>(parent, StringTable.Get(-474661446), title, message, buttons);
    }

    private sealed partial class DialogButtonContext
    {
        internal int buttonIndex;
        internal MessageDialog5 dialog;

        /// <summary>
        /// Closes the dialog and reports the input text and which button was pressed.
        /// </summary>
        internal void OnClick(GameObject go)
        {
            // Listeners run after the dialog is closed and still receive the input's value.
            dialog.CloseDialog();
            dialog._buttonPressedEvent.Invoke(dialog._input.value, buttonIndex);
        }
    }

    public delegate void DialogButtonPressedHandler(string text, int buttonIndex);
}
