/*
 * Popup that lets the player pick, with a slider, how many of one troop to use, placed above or
 * below an anchor rect with an icon pointing at it. Moving the slider recomputes the amount from
 * the slider fraction and updates the amount / total label, and SetSelectedAmount goes the other
 * way. The add-troop button asks for confirmation, and a confirmed choice raises the
 * amount-changed event and closes the dialog. Destroying the dialog releases the event handlers
 * and clears the slider's change list.
 */
using System;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;
using SH.Model;

public sealed class TroopAmountDialog : UIDialog
{
    private UISprite BaseGroup;
    private UISlider QuantitySlider;
    private UILabel QuantityLabel;
    private UISprite TargetIcon;

    bool m_IsUpdating = false;
    Troop m_Troop;
    long m_Amount;

    DisposableEvent m_Event = new DisposableEvent();

    public TroopAmountDialog() : base()
    {

    }

    public Troop GetTroop()
    {
        return m_Troop;
    }

    public long GetSelectedAmount()
    {
        return m_Amount;
    }

    public void SetSelectedAmount(long value)
    {
        // The amount is clamped to the range 0 to Amount. The flag stops Refresh, if the slider's
        // change handler runs it here, from replacing this exact amount with one recomputed
        // through the float slider value.
        m_Amount = Math.Min(m_Troop.Amount, Math.Max(0L, value));
        m_IsUpdating = true;
        QuantitySlider.value = (float)m_Amount / (float)m_Troop.Amount;
        m_IsUpdating = false;
    }

    public void AddAmountChangedHandler(EventHandler handler)
    {
        m_Event.Register(handler);
    }

    public void RemoveAmountChangedHandler(EventHandler handler)
    {
        m_Event.Unregister(handler);
    }

    #region [Overrides]



    protected void _InitializeDialog(Rect anchorRect, SliderPlacement targetType, Troop troop)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

        m_Troop = troop;

        BaseGroup = DialogObject.GetChild<UISprite>("base_group");
        QuantitySlider = BaseGroup.GetChild<UISlider>("slider");
        QuantityLabel = BaseGroup.GetChild<UILabel>("currentTroopLabel");
        TargetIcon = BaseGroup.GetChild<UISprite>("gotoLine");

        QuantitySlider.onChange.Add(new EventDelegate(OnSliderChange));
        QuantitySlider.value = 0;

        DialogObject.GetChild("troops_group_qaq").GetEventListener().onClick = OnAddTroop;


        Vector2 screenSize = AppEnvironment.GetManualScreenSize();

        // Subtracting half the screen size moves the rect's origin to the screen centre; on a 1280
        // wide screen, x 100 becomes -540.
        anchorRect.x -= screenSize.x / 2.0f;
        anchorRect.y -= screenSize.y / 2.0f;

        Vector2 groupPosition = anchorRect.center;
        Vector2 iconPosition = anchorRect.center;

        switch (targetType)
        {
            case SliderPlacement.SLIDER_BOTTOM:
                // Below the rect, the group's centre sits half the group height plus the icon
                // height under the rect's bottom edge, and the flipped icon sits at y 74 within
                // the group.
                groupPosition.y = anchorRect.yMin - BaseGroup.height / 2 - TargetIcon.height;
                iconPosition.y = 74;
                TargetIcon.flip = UIBasicSprite.Flip.Vertically;
                break;
            case SliderPlacement.SLIDER_TOP:
                groupPosition.y = anchorRect.yMax + BaseGroup.height / 2 + TargetIcon.height;
                iconPosition.y = -56;
                TargetIcon.flip = UIBasicSprite.Flip.Nothing;
                break;
        }

        // Keeps the group on screen: with a 1280 wide screen, a 400 wide group centred at -500
        // would start at -700, so its centre moves to -440.
        if (groupPosition.x - BaseGroup.width / 2 < screenSize.x / -2.0f)
            groupPosition.x = screenSize.x / -2.0f + BaseGroup.width / 2;

        if (groupPosition.x + BaseGroup.width / 2 > screenSize.x / 2.0f)
            groupPosition.x = screenSize.x / 2.0f - BaseGroup.width / 2;

        // The icon's offset follows the clamped group so the icon stays over the anchor's centre;
        // in the example above, -500 minus -440 puts it at -60.
        iconPosition.x = anchorRect.center.x - groupPosition.x;

        BaseGroup.transform.localPosition = groupPosition;
        TargetIcon.transform.localPosition = iconPosition;

    }

    protected override void _DestroyDialog()
    {
        m_Event.Dispose();
        QuantitySlider.onChange.Clear();

        base._DestroyDialog();
    }

    #endregion

    #region [Private Functions]

    void Refresh()
    {
        if (m_IsUpdating == false)
        {
            // The product is truncated toward zero, so a slider at 0.5 over 7 troops gives 3.
            m_Amount = (long)(m_Troop.Amount * QuantitySlider.value);
        }

        QuantityLabel.text = String.Format("{0} / {1}", m_Amount, m_Troop.Amount);
    }

    #endregion

    #region [Event Handlers]

    /// <summary>
    /// Change number by using slider bar.
    /// </summary>
    void OnSliderChange()
    {
        Refresh();
    }

    void OnAddTroop(GameObject ui)
    {
        // The confirmation text uses the amount derived from the slider, not m_Amount.
        long cur_amount = (long)(m_Troop.Amount * QuantitySlider.value);
        var troop_info = LevelTable2.Current.GetLevel(m_Troop.Type, m_Troop.Level);

        ConfirmDialog2.CreateConfirmDialog(Localization.Get("Army_Add_Title"),
        TextHelper.FormatLocalized("Army_Add_Message", new object[] { cur_amount, troop_info.Name }))
            .AddSelectionHandler(new ConfirmDialog2.DialogCallback(OnVerifyResult));


    }

    void OnVerifyResult(int result)
    {
        // Only a selection result of 0 raises the event and closes the dialog; any other result
        // leaves it open.
        if (result == 0)
        {
            m_Event.Invoke(this, null);
            CloseDialog();
        }
    }

    #endregion

    #region [Factory Methods]

    public static TroopAmountDialog CreateTroopDialog(Rect anchorRect, SliderPlacement targetType, Troop troop)
    {
        return UIDialog.CreateDialog<TroopAmountDialog>(GameViewHelper.GetRootObject(), "NodeNumberDialog", anchorRect, targetType, troop);
    }

    #endregion

    #region [Constant Definitions]

    public enum SliderPlacement
    {
        /// <summary>
        /// Displays the slider bar above the anchor rect's top edge.
        /// </summary>
        SLIDER_TOP = 0,
        /// <summary>
        /// Displays the slider bar below the anchor rect's bottom edge
        /// </summary>
        SLIDER_BOTTOM = 1,
    }

    #endregion
}
