/*
 * Dialog that edits an existing kingdom's name, short code, emblem and language, and sends the
 * changes for a gold cost. _InitializeDialog fills the controls from the Guild passed to Open and
 * wires the buttons. Each edit to the name or the short code is checked against the server, and
 * the result sets that input's indicator state. The cost button reads those states, the gold and
 * the chosen values only when it is clicked, so the emblem view, both inputs and mLanguage are the
 * shared state the handlers work from.
 */
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Dialog for editing a kingdom's name, short code, emblem and language
/// </summary>
public sealed partial class KingdomEditDialog : UIDialog
{
    #region Fields

    private EmblemView mEmblemView;
    private InputStatusIndicator mNameInput;
    private InputStatusIndicator mShortCodeInput;
    /// <summary>
    /// Language key as listed in Guild.Languages; the label shows its localized text.
    /// </summary>
    private string mLanguage;

    #endregion

    #region Methods

    public string GetLanguage()
    {
        return this.mLanguage;
    }

    public void SetLanguage(string language)
    {
        this.mLanguage = language;
        // Keeps the label in step with the stored key; the label is found under the language
        // button's child.
        this.DialogObject.GetChild<UILabel>(StringTable.Get(-474637834), "Label_Name").text = Localization.Get(this.mLanguage);
    }

    protected void _InitializeDialog(Guild kingdom)
    {
        _backgroundMode = UIDialog.BackgroundMode.Blocked;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        UIWidget container = this.DialogObject.GetChild<UIWidget>(StringTable.Get(-474624897));
        // Places the container near the top of the screen: a screen height of 1136 and a container
        // height of 600 give (1136 - 600) / 2 - 176 = 92.
        container.transform.localPosition = new Vector3(0f, (screenSize.y - container.height) / 2f - 176f, 0f);

        // Shows the cost, which is the same GameSettings2 value the cost button compares the gold
        // against.
        container.GetChild<UILabel>(StringTable.Get(-474638036), StringTable.Get(-474624505), StringTable.Get(-474638029)).text = GameSettings2.Current.SearchResultLimit.ToString(StringTable.Get(-474631807));

        this.mEmblemView = new EmblemView(container.GetChild(StringTable.Get(-474638066), StringTable.Get(-474624505), StringTable.Get(-474639909)));
        // Unpacks the kingdom's stored CoA integer into shape, symbol and color for the view.
        this.mEmblemView.SetEmblem(Emblem.FromPacked(kingdom.CoA));
        container.GetChild(StringTable.Get(-474638066), StringTable.Get(-474624505)).GetEventListener().onClick = go => this._OnEmblemClick(go, kingdom);

        this.mNameInput = new InputStatusIndicator(container.GetChild<UIInput>(StringTable.Get(-474638050)));
        this.mNameInput.GetInput().value = kingdom.Name;
        // Starts as Correct because the value is the kingdom's own; the listener is added only
        // afterwards, so the prefilled value is not sent to the server for a check.
        this.mNameInput.SetState(InputStatusIndicator.IndicatorState.Correct);
        this.mNameInput.AddListener(new InputStatusIndicator.StateListener(this._OnNameStateChanged));

        this.mShortCodeInput = new InputStatusIndicator(container.GetChild<UIInput>(StringTable.Get(-474637841)));
        this.mShortCodeInput.GetInput().value = kingdom.ShortCode;
        this.mShortCodeInput.SetState(InputStatusIndicator.IndicatorState.Correct);
        this.mShortCodeInput.AddListener(new InputStatusIndicator.StateListener(this._OnShortCodeStateChanged));

        container.GetChild(StringTable.Get(-474637834)).GetEventListener().onClick = go => this._OnLanguageClick(go, kingdom);
        this.SetLanguage(kingdom.Language);

        // This button only closes the dialog; the cost button wired on the next line sends the
        // request.
        this.GetEventListner(StringTable.Get(-474655074)).onClick = go => this._OnSaveClick(go, kingdom);
        container.GetChild(StringTable.Get(-474638036), StringTable.Get(-474624505)).GetEventListener().onClick = go => this._OnSearchLimitClick(go, kingdom);
    }

    // The handlers below work as their counterparts in GuildCreatePanel, whose children these are.

    private void _OnEmblemClick(GameObject sender, Guild kingdom)
    {
        // Opens the selector preset with the current emblem; the view changes only when that
        // dialog closes, and then takes whatever result it returns.
        EmblemSelectDialog.Open(this.mEmblemView.GetEmblem().ToPacked()).OnDialogClosed += dialog => this.mEmblemView.SetEmblem((dialog as EmblemSelectDialog).GetResult());
    }

    /// <summary>
    /// The server answers success while the name is still free.
    /// </summary>
    private void _OnNameStateChanged(InputStatusIndicator input)
    {
        // The name must be non-empty and at least GameSettings2.Current.MaxSquadCount characters
        // long; with that value at 3, "ab" goes straight to Error and no request is sent.
        if (!string.IsNullOrEmpty(input.GetInput().value) && input.GetInput().value.Length >= GameSettings2.Current.MaxSquadCount)
        {
            // The input stays Verifying until the deferred handler sets Correct or Error, so a
            // click on the cost button in the meantime is refused.
            input.SetState(InputStatusIndicator.IndicatorState.Verifying);
            new TroopListPanel().WithRequest(new ProfileUpdateRequest { Token = input.GetInput().value })
                .SetDeferredHandler((response, socket) => input.SetState(Mineria.Network.BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error));
        }
        else
        {
            input.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }

    /// <summary>
    /// The server answers success while the short code is still free.
    /// </summary>
    private void _OnShortCodeStateChanged(InputStatusIndicator input)
    {
        // Only emptiness is checked before the server is asked; the short code travels in the
        // DeviceId field.
        if (!string.IsNullOrEmpty(input.GetInput().value))
        {
            input.SetState(InputStatusIndicator.IndicatorState.Verifying);
            new KingdomInfoRequest().WithRequest(new ProfileUpdateRequest { DeviceId = input.GetInput().value })
                .SetDeferredHandler((response, socket) => input.SetState(Mineria.Network.BaseResponse.SUCCESS(response) ? InputStatusIndicator.IndicatorState.Correct : InputStatusIndicator.IndicatorState.Error));
        }
        else
        {
            input.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }

    private void _OnLanguageClick(GameObject sender, Guild kingdom)
    {
        // Names are built index for index with Guild.Languages, so a chosen index maps straight
        // back to a key.
        string[] names = new string[Guild.Languages.Length];
        for (int i = 0; i < Guild.Languages.Length; i++)
        {
            names[i] = Localization.Get(Guild.Languages[i]);
        }
        // Preselects the current language; IndexOf gives -1 when the language is not in the list.
        ChoiceDialog.Show(Localization.Get(StringTable.igx(-474637704)), names, 600, 128, System.Array.IndexOf<string>(Guild.Languages, this.GetLanguage())).OnDialogClosed += dialog =>
        {
            ChoiceDialog choiceDialog = dialog as ChoiceDialog;
            // A negative index means nothing was picked, and the language stays as it was.
            if (choiceDialog.GetSelectedIndex() >= 0)
            {
                this.SetLanguage(Guild.Languages[choiceDialog.GetSelectedIndex()]);
            }
        };
    }

    /// <summary>
    /// The close button.
    /// </summary>
    private void _OnSaveClick(GameObject sender, Guild kingdom)
    {
        this.CloseDialog();
    }

    /// <summary>
    /// The button with the cost: when the gold covers it and both inputs are valid, sends the
    /// kingdom's new name, short code, emblem and language; a success closes the dialog.
    /// </summary>
    private void _OnSearchLimitClick(GameObject sender, Guild kingdom)
    {
        // Checks run in the order gold, name, short code; only the first failure is reported, and
        // nothing is sent.
        if (Player.Current.MainCity.GoldAvailable < GameSettings2.Current.SearchResultLimit)
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
        }
        else if (this.mNameInput.GetState() != InputStatusIndicator.IndicatorState.Correct)
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NAME_ALREADY_EXISTS);
        }
        else if (this.mShortCodeInput.GetState() != InputStatusIndicator.IndicatorState.Correct)
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_SHORT_CODE_ALREADY_EXISTS);
        }
        else
        {
            BlockingDialog blocker = BlockingDialog.CreateBlockingDialog();
            // Field mapping: Build carries the kingdom id, Token the name, DeviceId the short
            // code, Version the packed emblem and Locale the language key.
            new ItemCatalog2().WithRequest(new ProfileUpdateRequest
            {
                Build = kingdom.Id,
                Token = this.mNameInput.GetInput().value,
                DeviceId = this.mShortCodeInput.GetInput().value,
                Version = this.mEmblemView.GetEmblem().ToPacked(),
                Locale = this.mLanguage
            }).SetDeferredHandler((response, socket) =>
            {
                // The blocker closes on every response, but the dialog closes only on success, so
                // after a failure the user can edit and try again.
                blocker.CloseDialog();
                if (Mineria.Network.BaseResponse.SUCCESS(response))
                {
                    this.CloseDialog();
                }
            });
        }
    }

    public static KingdomEditDialog Open(Guild kingdom)
    {
        // The kingdom is passed through to _InitializeDialog.
        return UIDialog.CreateDialog<KingdomEditDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474662891), kingdom);
    }

    #endregion
}
