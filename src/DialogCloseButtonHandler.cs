/*
 * Wires a named child button of the given root so each click opens the slot panel dialog for one
 * player. The handler keeps the opened dialog so that a later click, CloseDialog or disposal
 * closes it first.
 */
using Mineria.Data;
using UnityEngine;

public sealed partial class DialogCloseButtonHandler : DisposableObject
{
    private GameObject _button;
    private SlotPanelDialog _dialog;

    public DialogCloseButtonHandler(Player player, GameObject root)
    {
        // The click context holds both the player and this handler, so OnClick can replace _dialog
        // on the owner.
        var context = new ButtonClickContext();
        context.playerState = player;
        context.owner = this;
        _button = MineriaExtensions.GetChild(root, StringTable.Get(-474634626));
        _dialog = null;
        MineriaExtensions.GetEventListener(_button).onClick = new UIEventListener.VoidDelegate(context.OnClick);
    }

    public void CloseDialog()
    {
        // Repeated calls do nothing once _dialog has been cleared.
        if (_dialog != null)
        {
            _dialog.CloseDialog();
            _dialog = null;
        }
    }

    protected override void _DisposeInternal()
    {
        CloseDialog();
        _button = null;
    }

    private sealed partial class ButtonClickContext
    {
        internal Player playerState;
        internal DialogCloseButtonHandler owner;

        /// <summary>
        /// Opens the slot panel for the player, closing the one this handler opened before.
        /// </summary>
        internal void OnClick(GameObject sender)
        {
            owner.CloseDialog();
            owner._dialog = SlotPanelDialog.OpenDialog(playerState);
        }
    }
}
