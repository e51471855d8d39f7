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
        // The label shows the language string localized as a key.
        this.DialogObject.GetChild<UILabel>(StringTable.Get(-474637834), "Label_Name").text = Localization.Get(this.mLanguage);
    }

    protected void _InitializeDialog(Guild kingdom)
    {
        _backgroundMode = UIDialog.BackgroundMode.Blocked;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        UIWidget container = this.DialogObject.GetChild<UIWidget>(StringTable.Get(-474624897));
        // Centers the container vertically, then shifts it down by 176. For example, screen height
        // 1136 and container height 600 give (1136 - 600) / 2 - 176 = 92.
        container.transform.localPosition = new Vector3(0f, (screenSize.y - container.height) / 2f - 176f, 0f);

        container.GetChild<UILabel>(StringTable.Get(-474638036), StringTable.Get(-474624505), StringTable.Get(-474638029)).text = GameSettings2.Current.SearchResultLimit.ToString(StringTable.Get(-474631807));

        this.mEmblemView = new EmblemView(container.GetChild(StringTable.Get(-474638066), StringTable.Get(-474624505), StringTable.Get(-474639909)));
        // The kingdom's CoA integer is unpacked into shape, symbol and color bytes.
        this.mEmblemView.SetEmblem(Emblem.FromPacked(kingdom.CoA));
        container.GetChild(StringTable.Get(-474638066), StringTable.Get(-474624505)).GetEventListener().onClick = go => this._OnEmblemClick(go, kingdom);

        this.mNameInput = new InputStatusIndicator(container.GetChild<UIInput>(StringTable.Get(-474638050)));
        this.mNameInput.GetInput().value = kingdom.Name;
        // Both inputs start in the Valid state, because they are prefilled with the kingdom's
        // current values. The listener is added after SetState, so this initial state does not
        // raise a change.
        this.mNameInput.SetState(InputStatusIndicator.IndicatorState.Valid);
        this.mNameInput.AddListener(new InputStatusIndicator.StateListener(this._OnNameStateChanged));

        this.mShortCodeInput = new InputStatusIndicator(container.GetChild<UIInput>(StringTable.Get(-474637841)));
        this.mShortCodeInput.GetInput().value = kingdom.ShortCode;
        this.mShortCodeInput.SetState(InputStatusIndicator.IndicatorState.Valid);
        this.mShortCodeInput.AddListener(new InputStatusIndicator.StateListener(this._OnShortCodeStateChanged));

        container.GetChild(StringTable.Get(-474637834)).GetEventListener().onClick = go => this._OnLanguageClick(go, kingdom);
        // Sets the field and updates the label together, which keeps GetLanguage consistent with
        // what is shown.
        this.SetLanguage(kingdom.Language);

        this.GetEventListner(StringTable.Get(-474655074)).onClick = go => this._OnSaveClick(go, kingdom);
        container.GetChild(StringTable.Get(-474638036), StringTable.Get(-474624505)).GetEventListener().onClick = go => this._OnSearchLimitClick(go, kingdom);
    }

    public static KingdomEditDialog Open(Guild kingdom)
    {
        return UIDialog.CreateDialog<KingdomEditDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474662891), kingdom);
    }

    #endregion
}
