using Mineria.GUI;
using UnityEngine;

public sealed class ColorDialog : UIDialog
{
    private UIColorPicker colorPicker;
    private UI2DSprite sprite;
    private Color ChosenColor;
    private bool ChosenUserData;

    public ColorDialog()
        : base()
    {
    }

    public Color GetColor()
    {
        return ChosenColor;
    }

    public bool IsConfirmed()
    {
        return ChosenUserData;
    }

    protected void _InitializeDialog(Color argStartColor, int theIndex)
    {
        _backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        colorPicker = DialogObject.GetChild<UIColorPicker>(StringTable.igx(-474631528), StringTable.igx(-474659233));
        sprite = DialogObject.GetChild<UI2DSprite>(StringTable.igx(-474631528), StringTable.igx(-474659294));
        this.ChosenColor = argStartColor;
        colorPicker.value = argStartColor;
        DialogObject.GetChild<UILabel>(StringTable.igx(-474631528), StringTable.igx(-474633755), StringTable.igx(-474638029)).text = string.Format(StringTable.igx(-474646318), theIndex);
        DialogObject.GetChild(StringTable.igx(-474631528), StringTable.igx(-474633755)).GetEventListener().onClick = OnConfirmButton;
        EventDelegate.Add(colorPicker.onChange, _OnColorSelectChanged);
    }

    static public ColorDialog ShowDialog(Color argStartColor, int theIndex)
    {
        return UIDialog.CreateDialog<ColorDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474659277), argStartColor, theIndex);
    }

    private void OnConfirmButton(GameObject obj)
    {
        ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474659305))).AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnConfirmButtonClick));
    }

    private void _OnColorSelectChanged()
    {
        this.sprite.color = colorPicker.value;
        this.ChosenColor = colorPicker.value;
    }

    private void OnConfirmButtonClick(int ButtonIndex)
    {
        if (ButtonIndex == 0)
        {
            ChosenUserData = true;
            this.CloseDialog();
        }
    }
}
