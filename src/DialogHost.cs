#nullable disable

using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Represents a simple dialog box which displays a text input box to collect a
/// short answer from the player, a second input box to confirm it, a label to
/// convey how many characters they've typed into the input box, and an OK
/// button to submit their input.
/// </summary>
public sealed partial class DialogHost : UIDialog
{

    // --- User Interface Object References ------------------------------
    //
    // Used to capture references to certain UI objects so we don't need to
    // query the dialog for them every time we want to manipulate them.
    //
    // -------------------------------------------------------------------

    /// <summary>
    /// A cached reference to our input box and its status indicator.
    /// </summary>
    private InputStatusIndicator _shortAnswerInput;

    /// <summary>
    /// A cached reference to our confirmation input box and its status indicator.
    /// </summary>
    private InputStatusIndicator _confirmAnswerInput;

    /// <summary>
    /// A cached reference to our label for displaying the character limit.
    /// </summary>
    private UILabel _charLimitLabel;

    // --- Object References ---------------------------------------------

    /// <summary>
    /// The player this dialog was opened for.
    /// </summary>
    private Player _player;

    /// <summary>
    /// Reads DialogObject, so it must run after the dialog object exists; CreateDialog passes the
    /// player through to here.
    /// </summary>
    protected void _InitializeDialog(Player player)
    {
        // Set base UIDialog properties.
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _position = DefaultPosition.Upper;

        // Cache references.
        _player = player;
        // Child lookups use the prefab's object names; renaming a child in the prefab breaks these
        // lookups.
        _charLimitLabel = DialogObject.GetChild<UILabel>("OCID_LABEL");
        _shortAnswerInput = new InputStatusIndicator(
            DialogObject.GetChild<UIInput>("OCID_INPUT_1"));
        // When the player types in the primary input box, check whether it
        // matches the confirmation input box and refresh the label.
        _shortAnswerInput.GetInput().onChange.Add(
            new EventDelegate(() =>
            {
                OnPrimaryInputChanged();
                UpdateLabelForInput();
            }));
        // The indicator's own listener also re-runs the match check, so a state change on the
        // primary box is mirrored to the confirmation box.
        _shortAnswerInput.AddListener((j) => OnPrimaryInputChanged());

        _confirmAnswerInput = new InputStatusIndicator(
            DialogObject.GetChild<UIInput>("OCID_INPUT_2"));
        // The confirmation box starts hidden and only shows a state once either input
        // changes.
        _confirmAnswerInput.SetState(InputStatusIndicator.IndicatorState.Disabled);
        _confirmAnswerInput.AddListener((j) => UpdateLabelForInput());
        // Re-run the match check when the player types in the confirmation box.
        _confirmAnswerInput.GetInput().onChange.Add(
            new EventDelegate(() => OnPrimaryInputChanged()));

        DialogObject.GetEventListener("OCID_BUTTON_SUBMIT").onClick =
            OnSubmitInputAttempt;
        // Sets the label once at open so it shows the count before any typing.
        UpdateLabelForInput();
    }

    /// <summary>
    /// Checks whether the short answer input field matches the confirmation
    /// input field and updates the state of the confirmation input field.
    /// </summary>
    private void OnPrimaryInputChanged()
    {
        // Equal text copies the primary box's state, so a matching but invalid answer still shows
        // as invalid.
        if (_confirmAnswerInput.GetInput().value == _shortAnswerInput.GetInput().value)
        {
            _confirmAnswerInput.SetState(_shortAnswerInput.GetState());
        }
        else
        {
            _confirmAnswerInput.SetState(InputStatusIndicator.IndicatorState.Error);
        }
    }

    /// <summary>
    /// Updates the character count limit label with the current length of the
    /// short answer and its character limit.
    /// </summary>
    private void UpdateLabelForInput()
    {
        // An empty or null value counts as 0; the count is measured against the primary box's
        // characterLimit, e.g. "abc" with limit 12 gives 3 and 12.
        _charLimitLabel.text = string.Format(Localization.Get("AlphaNameInput_Label_Format"),
            string.IsNullOrEmpty(_shortAnswerInput.GetInput().value) ? 0 : _shortAnswerInput.GetInput().value.Length, _shortAnswerInput.GetInput().characterLimit);
    }

    /// <summary>
    /// Sends the new lord name once the answer is valid and confirmed; otherwise the player is told
    /// which box to fix.
    /// </summary>
    private void OnSubmitInputAttempt(GameObject go)
    {
        string value = _shortAnswerInput.GetInput().value;
        if (string.IsNullOrEmpty(value) || _shortAnswerInput.GetState() == InputStatusIndicator.IndicatorState.Error)
        {
            _shortAnswerInput.SetState(InputStatusIndicator.IndicatorState.Error);
        }
        else if (_confirmAnswerInput.GetInput().value != value)
        {
            _confirmAnswerInput.SetState(InputStatusIndicator.IndicatorState.Error);
        }
        else
        {
            AccountRequestBody body = new AccountRequestBody();
            body.SetPlayerName(value.Trim());
            new FlagRequestHandler().WithRequest(body);
            CloseDialog();
        }
    }

    /// <summary>
    /// Creates an instance of the input dialog.
    /// </summary>
    /// <param name="player">
    /// The player the dialog is opened for.
    /// </param>
    /// <returns>
    /// A reference to the created dialog.
    /// </returns>
    public static DialogHost Open(Player player)
    {
        // The player argument is forwarded to _InitializeDialog through CreateDialog.
        return CreateDialog<DialogHost>(GameViewHelper.GetRootObject(), "NB_Prefab_Input",
            player);
    }
}
