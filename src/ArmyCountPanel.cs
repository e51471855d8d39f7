/*
 * A building panel that shows, under a gold title, the sum of Troop.CalculateUnitCount over every
 * army in the current player's report. Pressing it opens the army report dialog when there is at
 * least one army, and otherwise shows an error message.
 */
using UnityEngine;
using SH.Model;
using Mineria.GUI;

public sealed class ArmyCountPanel : ClickableControl
{
    /// <summary>
    /// 
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="dialog"></param>
    public ArmyCountPanel(GameObject parent, BuildingDialog dialog)
        : base("attackRepGoldWidget", parent, dialog)
    {
        UILocalize local = UIObject.GetChild<UILocalize>("title");
        local.key = "report_gold_title";
        UIObject.GetChild("gold_icon").SetActive(true);
        UIObject.GetChild("widget_costs_icon").SetActive(true);
        long gold = 0;
        foreach (Army atkTmp in Player.Current.Report.Armies)
        {
            gold += Troop.CalculateUnitCount(atkTmp.Troops);
        }
        // The "#,0" format groups thousands, e.g. 12345 becomes "12,345".
        UIObject.GetChild<UILabel>("widget_costs_icon").text = gold.ToString("#,0");
    }
    protected override bool CanActivate()
    {
        // Activation requires source data whose BuildingType is 9 and a resolved target city in
        // the Normal state. A null source data is rejected before BuildingType is read.
        return GetSourceData() != null && GetSourceData().BuildingType == 9 && ResolveTarget().state == CityBase.CityState.Normal;
    }
    protected override void OnActivated()
    {
        if (Player.Current.Report.Armies.Count  > 0)
        {
            ArmyReportDialog.ShowDialog(Player.Current);
        }
        else
        {
            MessageDialog2.ShowMessage(Localization.Get("error_no_gold_items"));
        }
    }
}
