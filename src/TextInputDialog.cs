/// <summary>
/// Shows a modal text editor with a title, an input field and a live length counter.
/// _InitializeDialog must run first: it finds the labels, the input and the buttons under
/// DialogObject, fills in the text, records the starting text and wires every handler. Close and
/// cancel share TryClose, which closes at once when nothing changed and otherwise asks for
/// confirmation. Confirm only raises the changed event to listeners added through
/// AddChangedListener and leaves the dialog open.
/// </summary>
public sealed class TextInputDialog : Mineria.GUI.UIDialog
{
    private UIInput input;
    private UnityEngine.GameObject inputArea;
    private UILabel titleLabel;
    private UILabel counterLabel;
    private string initialText;
    private Mineria.Data.DisposableEvent changedEvent = new Mineria.Data.DisposableEvent();
    public TextInputDialog()
    {
        
    }
    public void AddChangedListener(ValueCallback<TextInputDialog> listener)
    {
        changedEvent.Register(listener);
    }
    public void RemoveChangedListener(ValueCallback<TextInputDialog> listener)
    {
        changedEvent.Unregister(listener);
    }
    public string GetText()
    {
        return input.value;
    }
    public void SetText(string text)
    {
        input.value = text;
    }
    public int GetCharacterLimit()
    {
        return input.characterLimit;
    }
    public void SetCharacterLimit(int limit)
    {
        input.characterLimit = limit;
        // Refreshes the counter so the shown limit matches the new one right away, not only after
        // the next edit.
        UpdateCounter();
    }
    private void UpdateCounter()
    {
        // Passes the current length and the limit to the format string. For example, 12 typed
        // characters with a limit of 50 give the arguments 12 and 50.
        counterLabel.text = string.Format(StringTable.Get(-474635017), input.value.Length, input.characterLimit);
    }
    protected void _InitializeDialog(string title, string text)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.Blocked;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        MessageDialog3.AdjustBottomAnchor(DialogObject);
        titleLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.Get(-474633488),
            StringTable.Get(-474624785)
        });
        counterLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.Get(-474628355),
            StringTable.Get(-474655066)
        });
        inputArea = MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474624448));
        input = MineriaExtensions.GetChild<UIInput>(inputArea, StringTable.Get(-474655102));
        titleLabel.text = title;
        input.value = text;
        // Kept so that TryClose can tell whether the user changed anything.
        initialText = text;
        UpdateCounter();
        MineriaExtensions.GetEventListener(inputArea).onClick = new UIEventListener.VoidDelegate(OnInputAreaClick);
        MineriaExtensions.GetEventListener((UnityEngine.MonoBehaviour)input).onSelect = new UIEventListener.BoolDelegate(OnInputSelect);
        input.onChange.Add(new EventDelegate(new EventDelegate.Callback(OnInputChange)));
        MineriaExtensions.GetEventListener(DialogObject, StringTable.Get(-474655074)).onClick = new UIEventListener.VoidDelegate(OnCloseClick);
        MineriaExtensions.GetEventListener(DialogObject, StringTable.Get(-474654870)).onClick = new UIEventListener.VoidDelegate(OnCancelClick);
        MineriaExtensions.GetEventListener(DialogObject, StringTable.Get(-474657013)).onClick = new UIEventListener.VoidDelegate(OnConfirmClick);
    }
    private void TryClose()
    {
        // Because && binds tighter than ||, this is true when the text equals the starting text,
        // or when both are null or empty. Null and "" therefore count as the same.
        if(input.value == initialText || string.IsNullOrEmpty(input.value) && string.IsNullOrEmpty(initialText))
        {
            CloseDialog();
        }
        else
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), Localization.Get(StringTable.Get(-474657018))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnDiscardConfirmed));
        }
    }
    private void OnInputAreaClick(UnityEngine.GameObject sender)
    {
        // Re-enables the input, which OnInputSelect turns off on deselect, and puts focus back in
        // the field.
        input.enabled = true;
        input.isSelected = true;
    }
    private void OnInputSelect(UnityEngine.GameObject sender, bool selected)
    {
        if(!selected)
        {
            input.enabled = false;
        }
        // Idle handling is suspended while the field has focus and resumed when the field loses
        // it.
        SH.Controller.ApplicationEvent.SetIdleSuspended(selected);
    }
    private void OnInputChange()
    {
        UpdateCounter();
    }
    private void OnCloseClick(UnityEngine.GameObject sender)
    {
        TryClose();
    }
    private void OnCancelClick(UnityEngine.GameObject sender)
    {
        TryClose();
    }
    private void OnConfirmClick(UnityEngine.GameObject sender)
    {
        changedEvent.Invoke(this);
    }
    private void OnDiscardConfirmed(int result)
    {
        // Only a result of 0 from the confirm dialog discards the edit and closes; any other
        // result keeps the dialog open.
        if(result == 0)
        {
            CloseDialog();
        }
    }
}
