using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A dialog which shows the remaining time of a building together with a count.
/// </summary>
public sealed partial class TimedMessageDialog : UIDialog
{
    #region Constructors

    /// <summary>
    /// Builds the dialog state, sets light-dismiss behaviour, fills the labels and wires both
    /// buttons to the state object.
    /// </summary>
    protected void _InitializeDialog(Building pBuilding, int pLightDismissLayer)
    {
        TimedDialogState lState = new TimedDialogState();
        lState.dialogData = pBuilding;

        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;

        // Tapping outside the dialog dismisses it on this layer.
        _lightDismissLayer = pLightDismissLayer;

        // The remaining time is formatted from the building's TimeToDestroy in seconds.
        UILabel lLifetime = DialogObject.GetChild<UILabel>("YesBtn", "Text");
        lLifetime.text = TextHelper.FormatSeconds((float)lState.dialogData.TimeToDestroy);

        UILabel lSubtitle = DialogObject.GetChild<UILabel>("NoBtn", "SubtitleLbl", "Text");
        // The subtitle always starts at zero seconds.
        lSubtitle.text = TextHelper.FormatSeconds(0f);

        // Setup the buttons.
        GetEventListner("YesBtn").onClick = lState.OnYesClicked;

        GetEventListner("NoBtn").onClick = lState.OnNoClicked;

        // Zero items turns the count label red so the player sees there is nothing to spend.
        int lNumNotifications = Player.Current.CountItems(87);
        UILabel lNumLbl = DialogObject.GetChild<UILabel>("NoBtn", "NumLbl");
        lNumLbl.text = string.Format("({0})", lNumNotifications);

        if (lNumNotifications == 0)
        {
            lNumLbl.color = Color.red;
        }

        // Adjust the positioning of the Dialog based on the screen.
        Vector2 lScreenDim = AppEnvironment.GetManualScreenSize();
        // The dialog sits a fixed 480 units above the bottom edge; with a screen height of 1080
        // the y position is -540 + 480 = -60.
        DialogObject.transform.localPosition = new Vector3(0.0f, (lScreenDim.y / -2.0f) + 480, DialogObject.transform.localPosition.z);
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Generates and attempts to show a TimedMessageDialog.
    /// </summary>
    /// <param name="pBuilding">The building whose remaining time is shown.</param>
    /// <param name="pLightDismissLayer">The light dismiss layer of the dialog.</param>
    /// <returns>The created dialog.</returns>
    public static TimedMessageDialog Create(Building pBuilding, int pLightDismissLayer)
    {
        // The building and layer are passed through to the dialog initialization.
        return CreateDialog<TimedMessageDialog>(GameViewHelper.GetRootObject(), "Dialogs/TimedMessageDialog", pBuilding, pLightDismissLayer);
    }

    #endregion Public Methods

    private sealed partial class TimedDialogState
    {
        internal Building dialogData;

        /// <summary>
        /// Yes demolishes over the building's time; No spends one item 87 to demolish at once.
        /// </summary>
        internal void OnYesClicked(GameObject target)
        {
            UIDialog.ClearLightDismissDialogs();
            dialogData.Parent.StartDemolition(dialogData);
        }

        internal void OnNoClicked(GameObject target)
        {
            UIDialog.ClearLightDismissDialogs();
            if (Player.Current.CanAfford(87, 1))
                dialogData.Parent.InstantDemolish(dialogData);
            else
                MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
        }
    }
}
