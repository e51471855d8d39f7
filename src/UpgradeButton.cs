/// <summary>
/// Building-dialog button that opens the upgrade dialog for the selected building. Its cost label
/// is gold when the next level's gold, crystal and mithril costs are all within what the target has
/// and CheckSelfCondition passes, and orange otherwise; the colour is set on construction and
/// refreshed on every CanActivate. The button is active only when the source data exists, has State
/// 1 and is below MaxLevel, its Info.Category is neither 3 nor 4, and the city is Normal. Troops in
/// training, or BuildingType 10 while a technology is in research, also disable it.
/// </summary>
public sealed class UpgradeButton : ClickableControl
{
    #region Constructors
    public UpgradeButton(UnityEngine.GameObject uiObject, BuildingDialog dialog) :
        base(StringTable.Get(-474628232), uiObject, dialog)
    {
        UpdateCostColor();
    }
    #endregion

    private void UpdateCostColor()
    {
        if(this.GetSourceData() != null && this.GetSourceData().Level < this.GetSourceData().MaxLevel)
        {
            MapObjectData nextLevelInfo = this.GetSourceData().NextLevelInfo;
            if(nextLevelInfo.Sprite.Gold <= this.ResolveTarget().GoldAvailable && nextLevelInfo.Sprite.Crystal <= this.ResolveTarget().CrystalAvailable && nextLevelInfo.Sprite.Mithril <= this.ResolveTarget().MithrilAvailable && this.ResolveTarget().CheckSelfCondition(nextLevelInfo.Sprite.Bonus, nextLevelInfo.Sprite.Reward))
            {
                this.UIObject.GetChild<UILabel>(StringTable.Get(-474624785)).color = GameViewHelper.GetGoldColor();
            }
            else
            {
                this.UIObject.GetChild<UILabel>(StringTable.Get(-474624785)).color = GameViewHelper.GetOrangeColor();
            }
        }
    }

    protected override bool CanActivate()
    {
        this.UpdateCostColor();
        bool flag = this.GetSourceData() != null && this.GetSourceData().State == 1L && this.GetSourceData().Level < this.GetSourceData().MaxLevel && this.GetSourceData().Info.Category != 3 && this.GetSourceData().Info.Category != 4 && this.ResolveTarget().state == CityBase.CityState.Normal;
        if(flag && this.GetSourceData().TotalTroopsInTraining > 0L)
        {
            flag = false;
        }
        if(flag && this.GetSourceData().BuildingType == 10L && Player.Current.TechnologyInResearch != null)
        {
            flag = false;
        }
        return flag;
    }

    protected override void OnActivated()
    {
        this.controller.ShowDialog(BuildingDialog2.CreateUpgradeDialog(this.ResolveTarget(), this.GetSourceData(), this.controller.LightDismissLayer));
    }
}
