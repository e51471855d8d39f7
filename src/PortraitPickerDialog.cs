/*
 * Lets the player pick one of eight card pictures. Clicking a picture moves a selection mark, with
 * a 0.15 second tween, to 40 units above it. The dialog dismisses on outside tap and closes from
 * its close button. The initial selection comes from the player's Portrait value.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class PortraitPickerDialog : UIDialog
{
    private UISprite selectedMark;
    private Player data;
    private GameObject[] pictures;
    /// <summary>
    /// -1 means no picture is selected. It stays -1 if the player's Portrait value is outside 0 to
    /// 7.
    /// </summary>
    private int currentIndex = -1;
    /// <summary>
    /// 获取当前索引
    /// </summary>
    /// <returns></returns>
    public int GetSelectedIndex()
    {
        return currentIndex;
    }
    /// <summary>
    /// 设置当前索引
    /// </summary>
    /// <param name="index"></param>
    public void SetSelectedIndex(int index)
    {
        // Reselecting the current index, or any index outside the picture array, changes nothing
        // and starts no tween.
        if ((currentIndex != index) && (0 <= index && index < pictures.Length))
        {
            this.currentIndex = index;
            TweenPosition.Begin(selectedMark.gameObject, 0.15f, pictures[currentIndex].transform.localPosition + Vector3.up * 40);
        }
    }
    protected void _InitializeDialog(Player data)
    {
        this._backgroundMode = BackgroundMode.LightDismiss;
        this._fullScreenEffect = FullScreenEffect.Disabled;
        this._position = DefaultPosition.Upper;
        this.data = data;
        this.pictures = new GameObject[]{
        		DialogObject.GetChild("card_picture_1"),
		DialogObject.GetChild("card_picture_2"),
		DialogObject.GetChild("card_picture_3"),
		DialogObject.GetChild("card_picture_4"),
		DialogObject.GetChild("card_picture_5"),
		DialogObject.GetChild("card_picture_6"),
		DialogObject.GetChild("card_picture_7"),
		DialogObject.GetChild("card_picture_8"),
		
        };
        for (int i = 0; i < this.pictures.Length; i++)
        {
            // A per-iteration copy is needed because a C# for-loop variable is shared by every
            // closure. Without it, each picture would select index 8.
            int finalI = i;
            MineriaExtensions.GetEventListener(pictures[i]).onClick = delegate { SetSelectedIndex(finalI); };
        }
        this.selectedMark = DialogObject.GetChild<UISprite>("select_mark");
        // Must run after selectedMark is assigned, because a valid index starts a tween on that
        // mark.
        SetSelectedIndex(this.data.Portrait);
        DialogObject.GetEventListener("btn_close").onClick = delegate { this.CloseDialog(); };
    }

    /// <summary>
    /// 显示此弹出窗体
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static PortraitPickerDialog Open(Player data)
    {
        return UIDialog.CreateDialog<PortraitPickerDialog>(GameViewHelper.GetRootObject(), "popup_card", data as object);
    }
}
