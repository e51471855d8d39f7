using Mineria.GUI;
using System;
using UnityEngine;

/// <summary>
/// This class lets the user modify the
/// various game preferences
/// </summary>
public sealed class AudioSettingsDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IDisposable
{
    private UIButton mGamePreferencesSelection;
    private GameObject mPanels;
    private UIControl mGamePreferencesForm;
    #region Methods

    #region IHostedDialogBackAction Methods

    #region IHostedDialog

    /// <summary>
    /// Handles the back operation
    /// </summary>
    /// <param name="hostingDialog">Host</param>
    /// <returns>Always true</returns>
    public bool OnBack(IHostingDialog hostingDialog) { return true; }

    /// <summary>
    /// Unloads IHostedDialog Things
    /// </summary>
    /// <param name="host">Host</param>
    /// <param name="child">Child</param>
    public void OnRemoved(IHostingDialog host, IHostedDialog child)
    {
        // A non-null child means another dialog is now shown on top, so this one is only hidden. A
        // null child means this dialog itself was removed, so it is disposed.
        if (child != null)
        {
            this.DialogObject.SetActive(false);
        }
        else
        {
            this.Dispose();
        }
    }

    /// <summary>
    /// Gets the preferences dialog
    /// </summary>
    public UIDialog Dialog { get { return this; } }

    /// <summary>
    /// Gets this as a back operation
    /// </summary>
    public IHostedDialogBackAction BackAction { get { return this; } }

    /// <summary>
    /// Events to process when the back operation
    /// is clicked in the host dialog
    /// </summary>
    /// <param name="hostDialog">Host</param>
    /// <param name="childDialog">Child</param>
    /// <returns>This</returns>
    public IHostedDialog GoBack(IHostingDialog hostDialog, IHostedDialog childDialog)
    {
        // The title is restored because a child dialog may have replaced it while this one was
        // hidden.
        this.DialogObject.SetActive(true);
        this._host.Title = Localization.Get("GAME_PREFERENCES_TITLE");
        return this;
    }

    public System.Type DialogType
    {
        get { return GetType(); }
    }

    #endregion

    #endregion

    #region Open/Close Methods

    /// <summary>
    /// Setup all the programatic logic
    /// </summary>
    private void _InitializeDialog()
    {
        this._host.Title = Localization.Get("GAME_PREFERENCES_TITLE");

        this.mGamePreferencesSelection = null;

        this.mGamePreferencesForm = null;
        this.mPanels = this.DialogObject.GetChild("Clipping", "Panels");

        this.GetEventListner("Button_Log_Out").onClick = this.LogOutCallback;

        this.GetEventListner("Button_EnableMusic").onClick = this.EnableMusicCallback;
        this.GetEventListner("Button_EnableSound").onClick = this.EnableSoundCallBack;

        GetEventListner("Button_Low").onClick = this.SwitchToLowResolution;
        GetEventListner("Button_Medium").onClick = this.SwitchToMedResolution;
        GetEventListner("Button_High").onClick = this.SwitchToHighResolution;

        // The stored preference picks the initially selected button and panel. Values 1 to 3 map
        // to the three buttons, and 0 or any unknown value falls back to the default branch.
        switch (PlayerPrefs.GetInt("TEXTURE_PREF", 0))
        {
            case 1: this._SetInternalSelection(this.DialogObject.GetChild<UIButton>("Button_Low"), new NotificationToggle(this.mPanels)); break;
            case 2: this._SetInternalSelection(this.DialogObject.GetChild<UIButton>("Button_Medium"), new SettingsPanel(this.mPanels)); break;
            case 3: this._SetInternalSelection(this.DialogObject.GetChild<UIButton>("Button_High"), new LinkButtonsControl(this.mPanels)); break;
            default: this._SetInternalSelection(this.DialogObject.GetChild<UIButton>("Button_Log_Out"), new LanguagePanel(this.mPanels)); break;
        }

        // The indicators are drawn from the current audio state, not from a stored preference.
        this._SetIndicator(this.DialogObject.GetChild("Button_EnableMusic"), Mineria.Audio.AudioManager.EnableMusic);
        this._SetIndicator(this.DialogObject.GetChild("Button_EnableSound"), Mineria.Audio.AudioManager.EnableSound);

        UIWidget title = this.DialogObject.GetChild<UIWidget>("Sprite_Prefs_Back_Title", "Container");
        title.transform.localPosition = new UnityEngine.Vector3(0, _host.ViewRect.height / 2 - 58, 0);
    }

    /// <summary>
    /// Shows the notification panel
    /// </summary>
    void SwitchToLowResolution(GameObject go)
    {
        this._SetInternalSelection(go.GetComponent<UIButton>(), new NotificationToggle(this.mPanels));
        PlayerPrefs.SetInt("TEXTURE_PREF", 1);
    }

    /// <summary>
    /// Shows the settings panel
    /// </summary>
    void SwitchToMedResolution(GameObject go)
    {
        this._SetInternalSelection(go.GetComponent<UIButton>(), new SettingsPanel(this.mPanels));
        PlayerPrefs.SetInt("TEXTURE_PREF", 2);
    }

    /// <summary>
    /// Shows the link buttons panel
    /// </summary>
    void SwitchToHighResolution(GameObject go)
    {
        this._SetInternalSelection(go.GetComponent<UIButton>(), new LinkButtonsControl(this.mPanels));
        PlayerPrefs.SetInt("TEXTURE_PREF", 3);
    }

    /// <summary>
    /// Sets the value of a checkbox
    /// </summary>
    /// <param name="mgo">Button</param>
    /// <param name="status">enabled?</param>
    void _SetIndicator(GameObject mgo, bool status)
    {
        UISprite spr = mgo.GetChild<UISprite>("Indicator");
        spr.spriteName = status ? "CheckBoxButton_Checked" : "CheckBoxButton_Unchecked";
        // The indicator sits at x = +40 when checked and at x = -40 when unchecked. y and z are
        // kept.
        spr.transform.localPosition = new Vector3(status ? 40 : -40, spr.transform.localPosition.y, spr.transform.localPosition.z);
    }

    /// <summary>
    /// Sets all the relevant things
    /// </summary>
    /// <param name="a">Selected button</param>
    /// <param name="control">Selected form</param>
    void _SetInternalSelection(UIButton a, UIControl control)
    {
        // The previously selected button is re-enabled. The new one is disabled so it reads as the
        // active tab and cannot be clicked again.
        if (this.mGamePreferencesSelection != null)
        {
            this.mGamePreferencesSelection.isEnabled = true;
            this.mGamePreferencesSelection = null;
        }

        this.mGamePreferencesSelection = a;
        if (this.mGamePreferencesSelection != null)
            this.mGamePreferencesSelection.isEnabled = false;

        // The old form is destroyed before the new one is stored, so only one panel exists at a
        // time.
        ResourceHelper.DestroyAndClear(ref this.mGamePreferencesForm);
        this.mGamePreferencesForm = control;

        if (this.mGamePreferencesForm != null)
        {
            UIWidget panel = this.mGamePreferencesForm.UIObject.GetComponent<UIWidget>();
            if (panel != null)
            {
                panel.bottomAnchor.target = this.mPanels.transform;
                panel.leftAnchor.target = this.mPanels.transform;
                panel.rightAnchor.target = this.mPanels.transform;
                panel.topAnchor.target = this.mPanels.transform;

                // The anchors stretch the form to fill the panel area exactly, with zero offsets
                // on every side.
                panel.bottomAnchor.Set(0, 0);
                panel.leftAnchor.Set(0, 0);
                panel.rightAnchor.Set(1, 0);
                panel.topAnchor.Set(1, 0);
            }

            //adjust PanelContainer to only allow scrolling if there are enough panels to be cut off.
            this.mPanels.GetComponent<UIScrollView>().RestrictWithinBounds(true);

            //set depth on the sub control to just behind the current panel
            AdjustPanelDepth(mPanels.GetComponent<UIPanel>(), this.mGamePreferencesForm.UIObject);

            // The anchors are reset after reparenting and depth changes, so the layout picks up
            // the new targets.
            WidgetLayoutHelper.ResetAnchors(this.mGamePreferencesForm.UIObject);
        }
    }

    /// <summary>
    /// Destroys this dialog
    /// </summary>
    protected override void _DestroyDialog()
    {
        ResourceHelper.DestroyAndClear(ref this.mGamePreferencesForm);

        base._DestroyDialog();
    }

    /// <summary>
    /// Creates this dialog
    /// </summary>
    /// <param name="hostingDialog"></param>
    /// <returns></returns>
    public static AudioSettingsDialog Open(IHostingDialog hostingDialog)
    {
        // The dialog is created under the host and then registered with it, so the host can drive
        // its back and remove callbacks.
        AudioSettingsDialog dialog = UIDialog.CreateDialog<AudioSettingsDialog>(hostingDialog, StringTable.Get(-474676901));
        hostingDialog.HostDialog(dialog);
        return dialog;
    }

    #endregion

    #region OnClick Methods

    /// <summary>
    /// Shows the language panel
    /// </summary>
    /// <param name="go">The language button</param>
    private void LogOutCallback(GameObject go)
    {
        this._SetInternalSelection(go.GetComponent<UIButton>(), new LanguagePanel(this.mPanels));
        // Selecting this panel stores 0, which the default branch in initialization maps back to
        // the same panel.
        PlayerPrefs.SetInt("TEXTURE_PREF", 0);
    }

    /// <summary>
    /// toggles music indicator
    /// </summary>
    /// <param name="go">The music button</param>
    private void EnableMusicCallback(GameObject go)
    {
        Mineria.Audio.AudioManager.EnableMusic = !Mineria.Audio.AudioManager.EnableMusic;
        this._SetIndicator(go, Mineria.Audio.AudioManager.EnableMusic);
    }

    /// <summary>
    /// Toggles sound indicator
    /// </summary>
    /// <param name="go">The sound button</param>
    private void EnableSoundCallBack(GameObject go)
    {
        // The indicator shows the toggled value immediately. The actual sound flag flips 0.2
        // seconds later in GameSounds.
        this._SetIndicator(go, !Mineria.Audio.AudioManager.EnableSound);
        Mineria.Utils.UpdateManager.BeginInvoke(GameSounds, 0.2f);
    }

    private static void GameSounds()
    {
        Mineria.Audio.AudioManager.EnableSound = !Mineria.Audio.AudioManager.EnableSound;
    }
    #endregion
    #endregion
}
