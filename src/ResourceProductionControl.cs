/*
 * Builds a panel of four entry lists from the current player's main city, sized to the screen
 * width and stacked top to bottom. dataLayout shows city hall loot, productLayout crystal,
 * buildingLayout mithril and battleLayout gold, each with production rate, storage and protected
 * amounts. The main widget's height is then set to fit the stacked lists. All four layouts are
 * destroyed on dispose.
 */
using System.Collections.Generic;
using Mineria.GUI;

public sealed class ResourceProductionControl : UIControl
{
    private EntryListLayout dataLayout;
    private EntryListLayout productLayout;
    private EntryListLayout buildingLayout;
    private EntryListLayout battleLayout;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="dialog"></param>
    public ResourceProductionControl(UnityEngine.GameObject parent, UIDialog dialog)
        : base("lordDisplay", parent)
    {
        int currentPosY = -56;

        UnityEngine.Vector2 area = AppEnvironment.GetManualScreenSize();
        UIWidget mainWidget = UIObject.GetChild<UIWidget>("mainWidget");
        // The main widget is 580 narrower than the manual screen width and is placed (area.y -
        // 128)/2 above the centre. Its four containers are 70 narrower again.
        mainWidget.width = (int)(area.x - 580);
        mainWidget.transform.localPosition = new UnityEngine.Vector3(0, (area.y - 128) / 2);

        dataLayout = new EntryListLayout(mainWidget.GetChild<UIWidget>("dataWidget"));
        productLayout = new EntryListLayout(mainWidget.GetChild<UIWidget>("productWidget"));

        buildingLayout = new EntryListLayout(mainWidget.GetChild<UIWidget>("buildingWidget"));
        battleLayout = new EntryListLayout(mainWidget.GetChild<UIWidget>("battleWidget"));


        UIWidget temp1 = dataLayout.GetContainer();

        int width = mainWidget.width - 70;
        battleLayout.GetContainer().width = width;
        buildingLayout.GetContainer().width = width;
        productLayout.GetContainer().width = width;
        temp1.width = width;
        UIEventListener temp2 = dataLayout.GetContainer().GetChild("button_help").GetEventListener();
        temp2.onClick = delegate { MessageDialog4.Create(Localization.Get("information"), Localization.Get("lord_profit")); };

        long crystal = 0;
        long mithril = 0;
        long coins = 0;

        CityBase temp7 = Player.Current.MainCity;
        // With no Loot on the city hall, the loot list shows three zeros.
        if (temp7.CityHall.Loot != null)
        {
            crystal = temp7.CityHall.Loot.Crystal;
            mithril = temp7.CityHall.Loot.Mithril;
            coins = temp7.CityHall.Loot.Gold;
        }

        // One dictionary is refilled for each list and cleared in between. Add throws if two
        // localized labels in a group come out as the same text.
        Dictionary<string, string> temp3 = new Dictionary<string, string>();
        temp3.Add(Localization.Get("productionrate1"), temp7.CrystalProductionRate.ToString("#,0"));
        temp3.Add(Localization.Get("storage1"), temp7.CrystalStorage.ToString("#,0"));
        temp3.Add(Localization.Get("protected"), temp7.CrystalStorageProtected.ToString("#,0"));
        productLayout.SetEntries(temp3);
        temp3.Clear();
        temp3.Add(Localization.Get("productionrate1"), temp7.MithrilProductionRate.ToString("#,0"));
        temp3.Add(Localization.Get("storage1"), temp7.MithrilStorage.ToString("#,0"));
        temp3.Add(Localization.Get("protected"), temp7.MithrilStorageProtected.ToString("#,0"));
        buildingLayout.SetEntries(temp3);
        temp3.Clear();
        temp3.Add(Localization.Get("productionrate1"), temp7.GoldProductionRate.ToString("#,0"));
        temp3.Add(Localization.Get("storage1"), temp7.GoldStorage.ToString("#,0"));
        temp3.Add(Localization.Get("protected"), temp7.GoldStorageProtected.ToString("#,0"));
        battleLayout.SetEntries(temp3);
        temp3.Clear();
        temp3.Add(Localization.Get("loot1"), crystal.ToString("#,0"));
        temp3.Add(Localization.Get("loot2"), mithril.ToString("#,0"));
        temp3.Add(Localization.Get("loot4"), coins.ToString("#,0"));
        dataLayout.SetEntries(temp3);
        // Stacking starts at y -56, and each container lowers the cursor by its height plus a 20
        // gap. Example: four 100-high containers sit at -56, -176, -296 and -416, leaving the
        // cursor at -536.
        dataLayout.GetContainer().transform.localPosition = new UnityEngine.Vector3(0, currentPosY);

        currentPosY -= dataLayout.GetContainer().height +20;
        productLayout.GetContainer().transform.localPosition = new UnityEngine.Vector3(0, currentPosY);

        currentPosY -= productLayout.GetContainer().height + 20;
        
        buildingLayout.GetContainer().transform.localPosition = new UnityEngine.Vector3(0, currentPosY);
        currentPosY -= buildingLayout.GetContainer().height + 20;

        battleLayout.GetContainer().transform.localPosition = new UnityEngine.Vector3(0, currentPosY);
        currentPosY -= battleLayout.GetContainer().height + 20;

        // Continuing the example, the height is 32 + 536 = 568, so the widget covers every
        // container plus a 32 margin.
        mainWidget.height = 32 -currentPosY;
    }
    /// <summary>
    /// 释放资源
    /// </summary>
    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref dataLayout);
        ResourceHelper.DestroyAndClear(ref productLayout);
        ResourceHelper.DestroyAndClear(ref buildingLayout);
        ResourceHelper.DestroyAndClear(ref battleLayout);
        base._DisposeInternal();
    }
}
