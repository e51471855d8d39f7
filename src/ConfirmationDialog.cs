/*
 * A popup anchored to a rect that offers two actions for a player in a list: open their profile or
 * remove them. Show creates the dialog, and _InitializeDialog receives the anchor, player and
 * list. Each button closes the dialog before acting.
 */
using Mineria.Data;
using Mineria.GUI;

using UnityEngine;

public sealed class ConfirmationDialog : AnchoredPopupDialog
{
    private Player target;
    private ObservableList<Player> targetList;

    protected void _InitializeDialog(Rect anchor, Player player, ObservableList<Player> players)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        target = player;
        targetList = players;

        ButtonSpec[] buttons = new ButtonSpec[]
        {
            new ButtonSpec() { ObjectPath = StringTable.igx(-474649117), OnPressed = OnShowProfile },
            new ButtonSpec() { ObjectPath = StringTable.igx(-474655228), OnPressed = OnRemove }
        };
        SetMessage(Localization.Get(StringTable.igx(-474624730)));
        // The popup is placed at the anchor with its arrow on the top side.
        LayoutPopup(anchor, CreateButtons(DialogObject, buttons), 16f, 12f, 20f, 6f, ArrowSide.Top);
    }

    private void OnShowProfile()
    {
        CloseDialog();
        LordProfileDialog.ShowInHostForPlayer(null, target);
    }

    private void OnRemove()
    {
        CloseDialog();
        // Removal updates both the displayed list and the current player's ignored users, by name
        // and id.
        targetList.Remove(target);
        Player.Current.RemoveIgnoredUser(target.Name, target.Id);
    }

    public static ConfirmationDialog Show(Rect anchor, Player player, ObservableList<Player> players)
    {
        return CreateDialog<ConfirmationDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), anchor, player, players);
    }
}
