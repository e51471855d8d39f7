/*
 * Dialog for writing a message to another lord. The player fills in a recipient name, a sign and a
 * message, and the name is looked up on the server whenever it is edited. The three fields are
 * restored from PlayerPrefs when the dialog opens and saved back when it closes, and values passed
 * to Create replace the restored ones. Network idle detection stays on while the dialog is open.
 */
using System.Text;
using System.ComponentModel;
using SH.Controller; // ApplicationEvent
using SH.Model;
using Mineria.GUI;
using Mineria.Network; // BaseResponse
using UnityEngine;

public sealed class LordMessageDialog : UIDialog {
#pragma warning disable 0169, 0414
  /// <summary>
  /// Its text is sent as the Title of the message.
  /// </summary>
  private UIInput signInput; // Sign
  private UIInput messageInput;
  private GameObject messageContainer;
  private InputStatusIndicator recipientIndicator;
  private UILabel counterLabel;
  /// <summary>
  /// Send needs this to be non-null, and it is set either by the caller or by a successful name
  /// lookup.
  /// </summary>
  private LordInfo recipient;
#pragma warning restore 0169, 0414
  public LordMessageDialog() {
  }
  /// <summary>
  /// The arguments are the preset recipient, sign and message, and a null argument keeps the value
  /// restored from PlayerPrefs.
  /// </summary>
  protected void _InitializeDialog(LordInfo a, string b, string c) {
    ManagedSocket.SetIdleDetectionEnabled(true);
    _backgroundMode = BackgroundMode.Blocked;
    _fullScreenEffect = FullScreenEffect.Disabled;
    MessageDialog3.AdjustBottomAnchor(DialogObject);
    MineriaExtensions.GetEventListener(DialogObject, "Container/Top/Close").onClick = OnCloseClicked;
    MineriaExtensions.GetEventListener(DialogObject, "Container/Bottom/Button").onClick = OnCancelClicked;
    MineriaExtensions.GetEventListener(DialogObject, "Container/Bottom/ButtonClear").onClick = OnSendClicked;
    counterLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, "Container/Content/Bottom/TextCounter");
    signInput = MineriaExtensions.GetChild<UIInput>(DialogObject, "Container/Content/Bottom/TextSign");
    messageContainer = MineriaExtensions.GetChild(DialogObject, "Container/Content/Top/Male");
    messageInput = MineriaExtensions.GetChild<UIInput>(messageContainer, "TextMessage");
    // Shows length against limit, so 12 characters against a limit of 200 reads "12 / 200", and
    // after this UpdateCounter refreshes it on every change.
    counterLabel.text = string.Format("{0} / {1}", messageInput.value.Length, messageInput.characterLimit);

    recipientIndicator = new InputStatusIndicator(MineriaExtensions.GetChild<UIInput>(DialogObject, "Container/Content/Male")); // Only name input
    recipientIndicator.LabelMode = InputStatusIndicator.LabelDisplayMode.Advanced;
    recipientIndicator.ColorMode = InputStatusIndicator.ColorDisplayMode.Inactive;
    recipientIndicator.GetInput().value = PlayerPrefs.GetString("NCMD_NAME", string.Empty);
    signInput.value = PlayerPrefs.GetString("NCMD_SIGN", string.Empty);
    messageInput.value = PlayerPrefs.GetString("NCMD_MSG", string.Empty);
    recipient = a;
    if (recipient != null) {
      // We got a name cached, so set the name and automatically start checking the name.
      recipientIndicator.GetInput().value = recipient.Name;
      // The recipient is already known here, so no lookup is started.
      recipientIndicator.SetState(InputStatusIndicator.IndicatorState.Verifying);
    }
    if (b != null) {
      signInput.value = b;
    }
    if (c != null) {
      messageInput.value = c;
    }

    // The listener is added only after the fields are filled, so filling them does not clear
    // recipient or start a lookup.
    recipientIndicator.AddListener(OnRecipientChanged);
    MineriaExtensions.GetEventListener(messageContainer).onClick = OnMessageAreaClicked;
    MineriaExtensions.GetEventListener(messageInput).onSelect = OnMessageSelected;
    messageInput.onChange.Add(new EventDelegate(UpdateCounter));
  }

  /// <summary>
  /// The current field values are saved as a draft, and this also happens after Send closes the
  /// dialog and before the server answers.
  /// </summary>
  protected override void _DestroyDialog() {
    ManagedSocket.SetIdleDetectionEnabled(false);
    PlayerPrefs.SetString("NCMD_NAME", recipientIndicator.GetInput().value);
    PlayerPrefs.SetString("NCMD_SIGN", signInput.value);
    PlayerPrefs.SetString("NCMD_MSG", messageInput.value);
    ResourceHelper.DestroyAndClear(ref recipientIndicator);
    base._DestroyDialog();
  }
  private void Cancel() {
    CloseDialog();
  }
  /// <summary>
  /// Checks run in the order sign, message, recipient, and only the notice for the first missing
  /// item is shown. On success the dialog closes at once without waiting for the reply.
  /// </summary>
  private void Send() {
    if (!string.IsNullOrEmpty(signInput.value)) {
      if (!string.IsNullOrEmpty(messageInput.value)) {
        if (recipient != null) {
          // The sign becomes Title, the message becomes Content and the recipient goes in Sender.
          new ReportSubmitRequest().WithRequest(new MailActionRequest(){Target=new ArmyData(){Title=signInput.value,Content=messageInput.value,Sender=recipient}}).SetDeferredHandler(OnMessageSent);
          CloseDialog();
        } else {
          MessageDialog2.ShowNotice(Localization.Get("PLEASE_SELECT_RECEIVER"));
        }
      } else {
        MessageDialog2.ShowNotice(Localization.Get("WARNING_CMD_MESSAGE_EMPTY"));
      }
    } else {
      MessageDialog2.ShowNotice(Localization.Get("WARNING_CMD_SIGN_EMPTY"));
    }
  }

  /// <summary>
  /// Passing null for the sign or the message keeps the saved draft text.
  /// </summary>
  public static LordMessageDialog Create(LordInfo a, string b, string c) {
    return CreateDialog<LordMessageDialog>(GameViewHelper.GetRootObject(), "Dialog/NCMDDialog", a, b, c);
  }
  public static LordMessageDialog Create(LordInfo a) {
    return Create(a, null, null);
  }
  /// <summary>
  /// Opens with no recipient, so the name field shows only the saved draft name and no lookup has
  /// been done.
  /// </summary>
  public static LordMessageDialog CreateEmpty() {
    return Create(null);
  }
  // Events
  private void OnCloseClicked(GameObject a) {
    Cancel();
  }
  private void OnCancelClicked(GameObject a) {
    Cancel();
  }
  private void OnSendClicked(GameObject a) {
    Send();
  }
  /// <summary>
  /// Each edit drops the recipient and starts a server lookup of the name. The reply sets the
  /// recipient only for the two matching status kinds, and any other reply leaves none.
  /// </summary>
  private void OnRecipientChanged(InputStatusIndicator a) {
    recipient = null;
    if (!string.IsNullOrEmpty(a.GetInput().value)) {
      // Change button status to validating
      a.SetState(InputStatusIndicator.IndicatorState.Verifying);
      var b = new ClaimRewardRequest();
      b.WithRequest(new AccountRequestBody(){Name=a.GetInput().value}).SetDeferredHandler((c, d) => {
        // Update button status
        a.SetState(c.StatusCode.ToIndicatorState());
        recipient = (LordLookupStatus.IsSuccess(c.StatusCode) || LordLookupStatus.IsNameTaken(c.StatusCode)) ? c.Lord : null;
      });
    } else {
      // With an empty name there is no lookup, and recipient stays null.
      a.SetState(InputStatusIndicator.IndicatorState.Disabled);
    }
  }
  /// <summary>
  /// A click on the message area enables the input and focuses it, and OnMessageSelected turns it
  /// off again when focus is lost.
  /// </summary>
  private void OnMessageAreaClicked(GameObject a) {
    messageInput.enabled = true;
    messageInput.isSelected = true;
  }
  private void OnMessageSelected(GameObject a, bool b) {
    if (!b) {
      messageInput.enabled = false;
    }
    // The idle state is suspended for as long as the message input keeps focus.
    ApplicationEvent.SetIdleSuspended(b);
  }
  // Update counter
  private void UpdateCounter() {
    counterLabel.text = string.Format("{0} / {1}", messageInput.value.Length, messageInput.characterLimit);
  }

  // Callback
  private static void OnMessageSent(BaseResponse a, ManagedSocket b) {
    if (BaseResponse.SUCCESS(a)) {
      MessageDialog2.ShowMessage(Localization.Get("NCMD_SENT"));
      PlayerPrefs.SetString("NCMD_NAME", string.Empty);
      PlayerPrefs.SetString("NCMD_SIGN", string.Empty);
      PlayerPrefs.SetString("NCMD_MSG", string.Empty);
    }
  }
}
