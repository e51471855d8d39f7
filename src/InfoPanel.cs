/// <summary>
/// Fills a panel with the player's grouped invite code, two localized texts built from chat
/// retention and referral counts, and two buttons: one opens an info message, the other shows a
/// toast with the code and a message dialog. The constructor does all the binding. UpdateLayout
/// then sizes the retention label, places the info button under it and fits the widget height.
/// </summary>
internal sealed class InfoPanel : Mineria.Data.DisposableObject {
    private UIWidget widget;
    private UILabel retentionLabel;
    private UILabel referralLabel;
    private UnityEngine.GameObject infoButton;
    /// <summary>
    /// The two click handlers are static and built only on first use, so every panel shares them.
    /// They read Player.Current when clicked, not when the panel is built.
    /// </summary>
    private static UIEventListener.VoidDelegate infoClickHandler;
    private static UIEventListener.VoidDelegate copyClickHandler;
    public InfoPanel(UIWidget root) {
        widget = root;
        // The same first-child name is used for all three labels, so they are found under a common
        // parent.
        MineriaExtensions.GetChild<UILabel>(widget, StringTable.igx(-474624897), StringTable.igx(-474645841), StringTable.igx(-474624785)).text = BuildInviteCodeText();
        infoButton = MineriaExtensions.GetChild(widget, StringTable.igx(-474645401));
        UIEventListener eventListener = MineriaExtensions.GetEventListener(infoButton);
        if (infoClickHandler == null) {
            infoClickHandler = delegate {
                MessageDialog4.Create(Localization.Get(StringTable.igx(-474645481)), Localization.Get(StringTable.igx(-474645251)));
            };
        }
        eventListener.onClick = infoClickHandler;
        retentionLabel = MineriaExtensions.GetChild<UILabel>(root, StringTable.igx(-474624897), StringTable.igx(-474635409));
        retentionLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474645379), GameSettings2.Current.MaxChatRetention);
        UIEventListener eventListener2 = MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(root, StringTable.igx(-474645424)));
        if (copyClickHandler == null) {
            copyClickHandler = delegate {
                // The toast shows the raw locale code, not the grouped form built for the label.
                NativeToast.ShowNativeToast(Player.Current.localeCode);
                MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474645284)));
            };
        }
        eventListener2.onClick = copyClickHandler;
        referralLabel = MineriaExtensions.GetChild<UILabel>(root, StringTable.igx(-474624897), StringTable.igx(-474645457));
        referralLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474645456), Player.Current.ReferredUserCount, GameSettings2.Current.MaxChatRetention);
    }
    public UIWidget GetOwnerWidget() {
        return widget;
    }
    public string BuildInviteCodeText() {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        string code = Player.Current.localeCode;
        // The code is split into groups of three with spaces between, and the trailing space is
        // trimmed: "ABCDEFGH" becomes "ABC DEF GH". An empty code gives an empty string.
        for (int i = 0; i < code.Length; i += 3) {
            stringBuilder.Append(code, i, UnityEngine.Mathf.Min(3, code.Length - i));
            stringBuilder.Append(' ');
        }
        return stringBuilder.ToString().Trim();
    }
    public void UpdateLayout() {
        // The label width is narrowed first, so printedSize below reflects the wrapped text.
        retentionLabel.width = widget.width - 200;
        UnityEngine.Vector3 localPosition = retentionLabel.transform.localPosition;
        // The button goes 100 units below the label's printed bottom: a label at y -50 with a
        // printed height of 60 puts the button at -210.
        localPosition.y -= retentionLabel.printedSize.y + 100f;
        infoButton.transform.localPosition = localPosition;
        // The height grows to the button's depth plus 100, so 310 in the example; the anchors are
        // reset afterwards to match the new size.
        widget.height = (int) UnityEngine.Mathf.Abs(localPosition.y) + 100;
        WidgetLayoutHelper.ResetAnchors(widget.gameObject);
    }
    protected override void _DisposeInternal() {}
}
