/*
 * Shows a modal dialog with a title, a message and a row of buttons, and tells registered handlers
 * which button was pressed by its index. The static factories fill in button styles, labels and
 * background mode, and all of them end in CreateDialog, which names the prefab through
 * StringTable. _InitializeDialog finds the labels, creates one BadgeControl per option and lays
 * the buttons out centred. Each button gets its own ButtonClickHandler, which closes the dialog
 * and then raises selectionEvent with that button's index, so handlers must be added before any
 * click.
 */
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI.Dialog;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class ConfirmDialog2 : Mineria.GUI.UIDialog
{
    private UILabel titleLabel;

    private UILabel messageLabel;

    /// <summary>
    /// One entry per option, in option order. The array index is the number reported to handlers,
    /// even after ReverseButtonOrder moves the buttons on screen.
    /// </summary>
    private BadgeControl[] buttons;

    /// <summary>
    /// When true, the back button does nothing and the base back handling is not run.
    /// </summary>
    public bool IsBackLocked = false;

    /// <summary>
    /// Raised with the pressed button's index. It is filled by AddSelectionHandler and by the
    /// AddConfirmHandler wrappers.
    /// </summary>
    private Mineria.Data.DisposableEvent selectionEvent = new Mineria.Data.DisposableEvent();

    public bool IsDismissable = true;

    public ConfirmDialog2()
    {
    }

    public void AddSelectionHandler(ConfirmDialog2.DialogCallback handler) {
        selectionEvent.Register(handler);
    }

    public void RemoveSelectionHandler(ConfirmDialog2.DialogCallback handler) {
        selectionEvent.Unregister(handler);
    }

    public int GetMessageWidth() {
        return messageLabel.width;
    }

    /// <summary>
    /// Changes the label width, then calls WidgetLayoutHelper.ResetAnchors on the whole dialog.
    /// Width set straight on messageLabel in _InitializeDialog does not get that step.
    /// </summary>
    public void SetMessageWidth(int width) {
        messageLabel.width = width;
        WidgetLayoutHelper.ResetAnchors(DialogObject);
    }

    protected override bool _OnBackButtonPressed()
    {
        // Short-circuits: while the dialog is locked the base method is never called, so its back
        // handling is skipped and false is returned.
        return !IsBackLocked && base._OnBackButtonPressed();
    }

    /// <summary>
    /// Swaps positions, not array entries. Inserting each position at the front builds the list in
    /// reverse, and then each button takes the position at its own index. With three buttons at x =
    /// -100, 0 and 100, button 0 moves to 100 and button 2 to -100, while button 0 is still
    /// reported as index 0. Returns this so the factories can chain it.
    /// </summary>
    protected ConfirmDialog2 ReverseButtonOrder() {
        System.Collections.Generic.List<UnityEngine.Vector3> positions = new System.Collections.Generic.List<UnityEngine.Vector3>();
        for (int i = 0; i < buttons.Length; i++) {
            positions.Insert(0, buttons[i].UIObject.transform.localPosition);
        }
        for (int j = 0; j < buttons.Length; j++) {
            buttons[j].UIObject.transform.localPosition = positions[j];
        }
        return this;
    }

    /// <summary>
    /// Sets background mode and upper position, and finds the title and message labels by child
    /// name. It then creates one button per option under the button root and gives each button a
    /// click handler holding its index.
    /// </summary>
    protected void _InitializeDialog(string title, string message, BadgeControl.BadgeOptions[] options, Mineria.GUI.UIDialog.BackgroundMode backgroundMode) {
        _backgroundMode = backgroundMode;
        _position = Mineria.GUI.UIDialog.DefaultPosition.Upper;
        titleLabel = this.GetChildComponent<UILabel>(StringTable.GetString(-474642339));
        titleLabel.text = title;
        messageLabel = this.GetChildComponent<UILabel>(StringTable.GetString(-474624785));
        messageLabel.text = message;
        int offset = 0;
        int i, j;
        ConfirmDialog2.ButtonClickHandler handler;
        UnityEngine.GameObject buttonRoot = MineriaExtensions.GetChild(DialogObject, StringTable.GetString(-474628355));
        buttons = new BadgeControl[options.Length];
        for (i = 0; i < options.Length; i++) {
            handler = new ConfirmDialog2.ButtonClickHandler();
            handler.Owner = this;
            handler.ButtonIndex = i;
            buttons[i] = BadgeControl.Create(options[i], buttonRoot);
            MineriaExtensions.GetEventListener(buttons[i].UIObject).onClick = new UIEventListener.VoidDelegate(handler.OnButtonClicked);
            // The total row width is every button's width plus a 10-unit gap between neighbours,
            // so n buttons get n - 1 gaps. With no options the total is -10 and no button is
            // placed.
            offset += buttons[i].GetWidth();
        }
        offset += 10 * (options.Length - 1);
        // The message label is widened to the row width if it is narrower; it is never narrowed.
        if (messageLabel.width < offset) {
            messageLabel.width = offset;
        }
        // Starts at the left edge of a row centred on 0, using integer division. Example: widths
        // 100 and 120 give 230 and a start of -115. The first centre is -115 + 50 = -65, the
        // offset then moves to -5, and the second centre is -5 + 60 = 55, which leaves a 10-unit
        // gap between the two buttons.
        offset /= -2;
        for (j = 0; j < buttons.Length; j++) {
            buttons[j].UIObject.transform.localPosition = new UnityEngine.Vector3(offset + buttons[j].GetWidth() / 2, 0f, 0f);
            offset += buttons[j].GetWidth() + 10;
        }
    }

    /// <summary>
    /// Base teardown runs before the badge controls are disposed.
    /// </summary>
    protected override void _DestroyDialog()
    {
        base._DestroyDialog();
        foreach (BadgeControl button in buttons)
        {
            button.Dispose();
        }
    }

    /// <summary>
    /// Puts this dialog above every UIPanel under the same parent, including panels nested in
    /// sibling dialogs. Depth becomes the highest depth found plus one, but only if some panel is
    /// higher than this one. Own depth 5 with others at 3 and 7 gives 8. Own depth 5 that ties or
    /// beats every other panel stays 5.
    /// </summary>
    public void RaiseDepth()
    {
        UIPanel[] panels = DialogObject.transform.parent.GetComponentsInChildren<UIPanel>();
        UIPanel panel = DialogObject.GetComponent<UIPanel>();
        int depth = panel.depth;
        for (int i = 0; i < panels.Length; i++)
        {
            depth = System.Math.Max(depth, panels[i].depth);
        }
        if (depth > panel.depth)
        {
            panel.depth = depth + 1;
        }
    }

    /// <summary>
    /// Two options: a Confirm-kind button first and a Normal one second, with a tap-to-dismiss
    /// background. ReverseButtonOrder then draws them in reverse, so index 0, the confirmation, is
    /// the rightmost button.
    /// </summary>
    public static ConfirmDialog2 CreateConfirmDialog(string title, string message) {
        return CreateDialog(GameViewHelper.GetRootObject(), title, message, new BadgeControl.BadgeOptions[]{
            new BadgeControl.BadgeOptions() {
                Kind = BadgeControl.BadgeKind.Confirm, Text = Localization.Get(StringTable.GetString(-474672355))
            }, new BadgeControl.BadgeOptions() {
                Kind = BadgeControl.BadgeKind.Normal, Text = Localization.Get(StringTable.GetString(-474672158))
            }
        }, Mineria.GUI.UIDialog.BackgroundMode.BlockedAndTapToDismiss).ReverseButtonOrder();
    }

    /// <summary>
    /// Same as CreateConfirmDialog, except that the first button uses the Primary kind.
    /// </summary>
    public static ConfirmDialog2 CreateAlternateDialog(string title, string message) {
        return CreateDialog(GameViewHelper.GetRootObject(), title, message, new BadgeControl.BadgeOptions[]{
            new BadgeControl.BadgeOptions() {
                Kind = BadgeControl.BadgeKind.Primary, Text = Localization.Get(StringTable.GetString(-474672355))
            }, new BadgeControl.BadgeOptions() {
                Kind = BadgeControl.BadgeKind.Normal, Text = Localization.Get(StringTable.GetString(-474672158))
            }
        }, Mineria.GUI.UIDialog.BackgroundMode.BlockedAndTapToDismiss).ReverseButtonOrder();
    }

    /// <summary>
    /// One Primary button with a localized label and a Blocked background, built through
    /// CreateWithLabels.
    /// </summary>
    public static ConfirmDialog2 CreateMessageDialog(string title, string message) {
        return CreateWithLabels(GameViewHelper.GetRootObject(), title, message, new string[]{
            Localization.Get(StringTable.GetString(-474661462))
        });
    }

    public static ConfirmDialog2 CreateSingleButtonDialog(string title, string message, string buttonLabel) {
        return CreateWithLabels(GameViewHelper.GetRootObject(), title, message, new string[]{
            buttonLabel
        });
    }

    public static ConfirmDialog2 CreateWithButtons(string title, string message, string[] buttonLabels) {
        return CreateWithLabels(GameViewHelper.GetRootObject(), title, message, buttonLabels);
    }

    /// <summary>
    /// Every label becomes a Primary-kind option through BadgeControl.CreateOptions.
    /// </summary>
    public static ConfirmDialog2 CreateWithLabels(UnityEngine.GameObject parent, string title, string message, string[] buttonLabels) {
        return CreateWithActions(parent, title, message, BadgeControl.CreateOptions(buttonLabels, BadgeControl.BadgeKind.Primary));
    }

    /// <summary>
    /// Uses the Blocked background, unlike the confirm factories, which use BlockedAndTapToDismiss.
    /// </summary>
    public static ConfirmDialog2 CreateWithActions(UnityEngine.GameObject parent, string title, string message, BadgeControl.BadgeOptions[] options) {
        return CreateDialog(parent, title, message, options, Mineria.GUI.UIDialog.BackgroundMode.Blocked);
    }

    public static ConfirmDialog2 CreateDialog(UnityEngine.GameObject parent, string title, string message, BadgeControl.BadgeOptions[] options, Mineria.GUI.UIDialog.BackgroundMode backgroundMode) {
        return Mineria.GUI.UIDialog.CreateDialog<ConfirmDialog2>(parent, StringTable.GetString(-474672142), title, message, options, backgroundMode);
    }

    /// <summary>
    /// An action run when the first button (the confirmation) is chosen.
    /// </summary>
    public void AddConfirmHandler(System.Action onConfirmed) {
        // The wrapper delegate is not kept anywhere, so RemoveSelectionHandler cannot take it off
        // again.
        AddSelectionHandler(delegate (int buttonIndex) { if (buttonIndex == 0) { onConfirmed(); } });
    }

    /// <summary>
    /// A handler that also gets this dialog, run when the first button (the confirmation) is
    /// chosen.
    /// </summary>
    public void AddConfirmHandler(ConfirmDialog2.DialogWindowCallback handler) {
        AddSelectionHandler(delegate (int buttonIndex) { if (buttonIndex == 0) { handler(buttonIndex, this); } });
    }

    /// <summary>
    /// Only raises the depth; this method does not show or animate the dialog itself.
    /// </summary>
    public void ShowPrompt() {
        RaiseDepth();
    }

    private sealed partial class ButtonClickHandler
    {
        /// <summary>
        /// Fixed when _InitializeDialog creates the handler. Each button has its own handler, so
        /// buttons do not share an index.
        /// </summary>
        internal int ButtonIndex;

        internal ConfirmDialog2 Owner;

        public ButtonClickHandler()
        {
        }

        /// <summary>
        /// Closes the dialog and reports which button was pressed.
        /// </summary>
        internal void OnButtonClicked(UnityEngine.GameObject go)
        {
            // The dialog is closed before the handlers run, so anything a handler opens appears
            // after this dialog has closed.
            Owner.CloseDialog();
            Owner.selectionEvent.Invoke(ButtonIndex);
        }
    }

    /// <summary>
    /// buttonIndex is the index into the options array passed at creation.
    /// </summary>
    public delegate void DialogCallback(int buttonIndex);

    public delegate void DialogWindowCallback(int buttonIndex, ConfirmDialog2 dialog);
}
