/*
 * A blocking dialog that collects a player name and a note and sends both in one request. Both
 * texts are read from PlayerPrefs when the dialog is built and written back when it is destroyed,
 * so unsent input survives a close. The note input stays disabled until its area is clicked, and
 * it disables itself again when it loses focus. After a send, a blocking dialog covers the screen
 * until NameSaveContext.OnResponse closes it. Only a successful reply closes this dialog as well.
 */
using Mineria.GUI;
using UnityEngine;
using UnityEngine.Store;

public sealed partial class PlayerNameDialog : UIDialog
{
    private UILabel noteLengthLabel;
    private UILabel playerIdLabel;
    private UIInput nameInput;
    private UIInput noteInput;
    private GameObject noteArea;

    public PlayerNameDialog()
    {
    }

    protected void _InitializeDialog()
    {
        this._backgroundMode = UIDialog.BackgroundMode.Blocked;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        MessageDialog3.AdjustBottomAnchor(this.DialogObject);
        this.DialogObject.GetEventListener(StringTable.igx(-474655074)).onClick = new UIEventListener.VoidDelegate(this.OnCloseClicked);
        this.DialogObject.GetEventListener(StringTable.igx(-474654870)).onClick = new UIEventListener.VoidDelegate(this.OnCancelClicked);
        this.DialogObject.GetEventListener(StringTable.igx(-474654873)).onClick = new UIEventListener.VoidDelegate(this.OnSendClicked);
        this.nameInput = this.DialogObject.GetChild<UIInput>(StringTable.igx(-474655043));
        this.noteLengthLabel = this.DialogObject.GetChild<UILabel>(StringTable.igx(-474655066));
        this.playerIdLabel = this.DialogObject.GetChild<UILabel>(StringTable.igx(-474657313));
        this.noteArea = this.DialogObject.GetChild(StringTable.igx(-474624448));
        this.noteInput = this.noteArea.GetChild<UIInput>(StringTable.igx(-474655102));
        // Restores the last typed name, or empty text on first use. _DestroyDialog writes it back
        // under the same key.
        this.nameInput.value = PlayerPrefs.GetString(StringTable.igx(-474657474), string.Empty);
        this.noteInput.defaultText = Localization.Get(StringTable.igx(-474657366));
        this.noteInput.value = PlayerPrefs.GetString(StringTable.igx(-474657508), string.Empty);
        // The counter is formatted from the current length and the input's character limit, for
        // example 12 and 140. UpdateNoteLength repeats this on every change.
        this.noteLengthLabel.text = string.Format(StringTable.igx(-474635017), this.noteInput.value.Length, this.noteInput.characterLimit);
        // Shows Player.Current.secondaryId next to a localized caption.
        this.playerIdLabel.text = string.Format(StringTable.igx(-474641738), Localization.Get(StringTable.igx(-474657360)), Player.Current.secondaryId);
        this.noteArea.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnNoteAreaClicked);
        this.noteInput.GetEventListener().onSelect = new UIEventListener.BoolDelegate(this.OnNoteSelected);
        this.noteInput.onChange.Add(new EventDelegate(new EventDelegate.Callback(this.UpdateNoteLength)));
    }

    protected override void _DestroyDialog()
    {
        // Saved on every destroy, whether or not a send went through.
        PlayerPrefs.SetString(StringTable.igx(-474657474), this.nameInput.value);
        PlayerPrefs.SetString(StringTable.igx(-474657508), this.noteInput.value);
        base._DestroyDialog();
    }

    private void Send()
    {
        // The name is checked before the note, and each empty field gets its own notice. Nothing
        // is sent until both are filled.
        if (!string.IsNullOrEmpty(this.nameInput.value))
        {
            if (!string.IsNullOrEmpty(this.noteInput.value))
            {
                PlayerNameDialog.NameSaveContext saveContext = new PlayerNameDialog.NameSaveContext();
                saveContext.owner = this;
                // Stays up until the reply arrives.
                saveContext.context = BlockingDialog.CreateBlockingDialog();
                FlagRequestHandler request = new FlagRequestHandler();
                AccountRequestBody body = new AccountRequestBody();
                body.SetPlayerName(this.nameInput.value);
                body.SetNote(this.noteInput.value);
                request.WithRequest(body).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(saveContext.OnResponse));
            }
            else
            {
                MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474654887)));
            }
        }
        else
        {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474654939)));
        }
    }

    public static PlayerNameDialog Open()
    {
        return UIDialog.CreateDialog<PlayerNameDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474657384));
    }

    private void OnCloseClicked(GameObject sender)
    {
        this.CloseDialog();
    }

    private void OnCancelClicked(GameObject sender)
    {
        this.CloseDialog();
    }

    private void OnSendClicked(GameObject sender)
    {
        this.Send();
    }

    private void OnNoteAreaClicked(GameObject sender)
    {
        this.noteInput.enabled = true;
        // Enabling first lets the input take focus. OnNoteSelected turns it off again when focus
        // leaves.
        this.noteInput.isSelected = true;
    }

    private void OnNoteSelected(GameObject sender, bool selected)
    {
        if (!selected)
        {
            this.noteInput.enabled = false;
        }
        // Idle suspension follows the focus: it is on while the note is being edited and off once
        // the note is left.
        SH.Controller.ApplicationEvent.SetIdleSuspended(selected);
    }

    private void UpdateNoteLength()
    {
        this.noteLengthLabel.text = string.Format(StringTable.igx(-474635017), this.noteInput.value.Length, this.noteInput.characterLimit);
    }
    private sealed partial class NameSaveContext
    {
        internal BlockingDialog context;
        internal PlayerNameDialog owner;
        public NameSaveContext()
        {
        }

        internal void OnResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
        {
            // Closed before the outcome check so the screen unblocks either way. On failure this
            // dialog stays open with its text.
            this.context.CloseDialog();
            if (Mineria.Network.BaseResponse.SUCCESS(response))
            {
                this.owner.CloseDialog();
            }
        }
    }
}
