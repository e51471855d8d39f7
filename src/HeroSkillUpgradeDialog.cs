/*
 * Popup with one upgrade button for a hero talent, laid out against the given bounds, with a
 * LevelBonusDialog opened beside it. UpgradeContext carries the talent, the owner and the laid-out
 * bounds into the button callbacks and into AfterLayout, which runs deferred after layout.
 * Pressing the button runs _TryUpgrade, which closes the popup and checks level and points. It
 * asks for confirmation when the cost is above 1, then calls _SendUpgrade. _SendUpgrade raises the
 * level locally before sending, and _OnUpgradeResponse undoes that on failure.
 */
using System;
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using Mineria.Network;
using SH.Model;
using UnityEngine;
public sealed partial class HeroSkillUpgradeDialog : AnchoredPopupDialog
{
    private LevelBonusDialog _bonusDialog;
    private CityData _city;
    private Talent _talent;
    /// <summary>
    /// A value of 1 checks PvP points and 2 checks monster points; any other value skips the points
    /// check.
    /// </summary>
    private int _pointType;
    public HeroSkillUpgradeDialog()
    {
    }
    protected void _InitializeDialog(Rect bounds, CityData city, Talent talent, int pointType)
    {
        UpgradeContext context = new UpgradeContext();
        context.Hero = talent;
        context.Owner = this;
        this._backgroundMode = BackgroundMode.LightDismiss;
        this._fullScreenEffect = FullScreenEffect.Disabled;
        this._animation = AnimationType.Expand;
        this._city = city;
        this._talent = context.Hero;
        this._pointType = pointType;
        this.SetMessage(Localization.Get(StringTable.Get(-474624730)));
        UIWidget[] buttons = AnchoredPopupDialog.CreateButtons(DialogObject, new ButtonSpec[] {
            new ButtonSpec() {
                ObjectPath = StringTable.Get(-474662116),
                OnFound = new ValueCallback<GameObject>(context.OnButtonFound),
                OnPressed = new Action(context.OnButtonPressed)
            }
        });
        // Bounds is stored before the deferred AfterLayout is queued, because AfterLayout reads
        // it.
        context.Bounds = this.LayoutPopup(bounds, buttons, 16f, 12f, 16f, 6f, ArrowSide.Auto);
        UpdateManager.BeginInvoke(new Action(context.AfterLayout));
    }
    protected override void _DestroyDialog()
    {
        // The bonus dialog is separate from the popup and is closed here along with it.
        if (this._bonusDialog != null)
        {
            this._bonusDialog.CloseDialog();
            this._bonusDialog = null;
        }
        base._DestroyDialog();
    }
    private void _TryUpgrade()
    {
        // The popup closes before the checks, so a failed check leaves only the error message.
        CloseDialog();
        if (this._talent.Level >= this._talent.MaxLevel)
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_HERO_MAX_SKILL_LEVEL);
            return;
        }
        switch (this._pointType)
        {
            case 1:
                // NextLevelInfo.SortOrder is used as the cost; e.g. a cost of 3 with 2 PvP points
                // shows the not-enough-points error.
                if (this._city.PvPPoints < this._talent.NextLevelInfo.SortOrder)
                {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_HERO_NOT_ENOUGH_POINTS);
                    return;
                }
                break;
            case 2:
                if (this._city.MonsterPoints < this._talent.NextLevelInfo.SortOrder)
                {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_HERO_NOT_ENOUGH_POINTS);
                    return;
                }
                break;
        }
        // A cost of 1 or less is sent without confirmation.
        if (this._talent.NextLevelInfo.SortOrder > 1)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), Localization.Format(StringTable.Get(-474661898), this._talent.NextLevelInfo.SortOrder)).AddSelectionHandler(new ConfirmDialog2.DialogCallback(this._OnConfirm));
        }
        else
        {
            this._SendUpgrade();
        }
    }
    private void _SendUpgrade()
    {
        // The level is raised before the request is sent; _OnUpgradeResponse lowers it again if
        // the reply fails.
        this._talent.Level++;
        new TerritoryRequest().WithRequest(new GiftRequest() { GiftId = this._talent.TalentId }).SetDeferredHandler(new ServerRequest<GiftRequest, HeroLevelUpResponse>.ResponseCallback(this._OnUpgradeResponse));
    }
    public static HeroSkillUpgradeDialog Show(Rect bounds, CityData city, Talent talent, int pointType)
    {
        return UIDialog.CreateDialog<HeroSkillUpgradeDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474624522), bounds, city, talent, pointType);
    }
    private void _OnConfirm(int result)
    {
        // Only result 0 sends the upgrade; any other result leaves the talent unchanged.
        if (result == 0)
        {
            this._SendUpgrade();
        }
    }
    private void _OnUpgradeResponse(HeroLevelUpResponse response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            // On success, the returned heroes are copied into the city and a bonus refresh is
            // started with 5.
            this._city.CopyStationLevels(response.Heroes);
            Player.Current.StartBonusRefresh(5);
        }
        else
        {
            this._talent.Level--;
        }
    }
    private sealed partial class UpgradeContext
    {
        /// <summary>
        /// Set from LayoutPopup's result; AfterLayout uses it to place the bonus dialog.
        /// </summary>
        internal Rect Bounds;
        internal Talent Hero;
        internal HeroSkillUpgradeDialog Owner;

        /// <summary>
        /// A talent at its maximum level shows the upgrade button greyed.
        /// </summary>
        internal void OnButtonFound(GameObject button)
        {
            button.Grayscale(Hero.Level >= Hero.MaxLevel);
        }

        internal void OnButtonPressed()
        {
            Owner._TryUpgrade();
        }

        /// <summary>
        /// Once the popup is laid out, the bonus of the talent is shown next to it on a layer above.
        /// </summary>
        internal void AfterLayout()
        {
            if (!Owner.IsDisposed)
            {
                Owner._bonusDialog = LevelBonusDialog.CreateBonusDialog(Bounds, Hero, Owner._lightDismissLayer + 1);
            }
        }
    }
}
