/*
 * Builds and runs a building popup with four modes: information, upgrade, single repair and repair
 * of every damaged defense. A static factory creates the dialog with a mode, city, building and
 * dismiss layer. _InitializeDialog stores them, subscribes to change events on the city and
 * building, and calls BuildContent, which stacks mode-specific widgets under the background sprite
 * and sizes it to fit. Stat rows are filled through SetStatRow, and later property changes re-fill
 * them through RefreshStats. Button clicks go through small capture objects that hold the dialog
 * and a gem price, then through an optional confirmation, then to a city call that upgrades,
 * repairs or buys, after which the dialog closes.
 */
using System;
using UnityEngine;

public sealed partial class BuildingDialog2 : Mineria.GUI.UIDialog
{
    private sealed partial class RepairCostCapture
    {
        /// <summary>
        /// Gem price rounded up in AddRepairCostWidget. It is assigned after the click handlers are
        /// wired, but it is only read when the gem button is clicked, so the handler sees the final
        /// rounded value.
        /// </summary>
        internal long repairCost;

        /// <summary>
        /// Dialog whose city, building and CloseDialog every handler in this capture uses; assigned
        /// right after the capture is created.
        /// </summary>
        internal BuildingDialog2 owner;

        /// <summary>
        /// Without a building the dialog repairs the whole city.
        /// </summary>
        internal void OnRepairClicked(UnityEngine.GameObject target)
        {
            // Only CreateRepairAllDialog passes a null building, so that factory is the one way
            // into RepairAll here. AddRepairCostWidget hides the time button in that mode, but
            // this handler still keeps both branches.
            if (owner._building != null)
                owner._city.Repair(Player.Current, owner._building);
            else
                owner._city.RepairAll(Player.Current);
            owner.CloseDialog();
        }

        /// <summary>
        /// Like the gem upgrade, the price shown on the button is confirmed before the gems are
        /// spent.
        /// </summary>
        internal void OnGemRepairClicked(UnityEngine.GameObject target)
        {
            // The amount shown in the message is the same rounded repairCost the gem button
            // displays. BuyRepair is attached as the dismiss listener, so the purchase runs only
            // from this message.
            MessageDialog.CreateMessageWithLabel(Localization.Get(StringTable.Get(-474654838)), Localization.Get(StringTable.Get(-474654831)), StringTable.Get(-474654593), repairCost).AddDismissListener(new System.Action(BuyRepair));
        }

        /// <summary>
        /// Same building-or-whole-city split as OnRepairClicked, but through the city's buy calls,
        /// then closes the dialog.
        /// </summary>
        private void BuyRepair()
        {
            if (owner._building != null)
                owner._city.BuyRepair(Player.Current, owner._building);
            else
                owner._city.BuyRepairAll(Player.Current);
            owner.CloseDialog();
        }
    }

    private sealed partial class UpgradeCostCapture
    {
        /// <summary>
        /// Gem price from Building.GetNextLevelGemCost, kept so the gem button handler can hand it
        /// to ConfirmGemUpgrade.
        /// </summary>
        internal long upgradeCost;

        internal BuildingDialog2 owner;

        /// <summary>
        /// Time-based path. It goes through ConfirmUpgrade, which may insert a confirmation step
        /// before the upgrade happens.
        /// </summary>
        internal void OnUpgradeClicked(UnityEngine.GameObject target)
        {
            owner.ConfirmUpgrade();
        }

        internal void OnGemUpgradeClicked(UnityEngine.GameObject target)
        {
            owner.ConfirmGemUpgrade(upgradeCost);
        }
    }

    private sealed partial class ReferralCapture
    {
        /// <summary>
        /// Holds the gem cost given to ConfirmGemUpgrade and keeps it across the confirmation
        /// dialog, so ShowGemUpgradeMessage can still show it.
        /// </summary>
        internal long referralCode;

        internal BuildingDialog2 owner;

        /// <summary>
        /// Only a result of 0 goes on to the gem message.
        /// </summary>
        internal void OnConfirmResult(int result)
        {
            if (result == 0)
                owner.ShowGemUpgradeMessage(referralCode);
        }
    }

    /// <summary>
    /// Chooses which widgets BuildContent adds and how SetStatRow formats rows. Info, Upgrade and
    /// Repair all read the building; RepairAll runs with a null building.
    /// </summary>
    public enum DialogMode
    {
        Info,
        Upgrade,
        Repair,
        RepairAll
    }

    /// <summary>
    /// Fixed for the dialog's lifetime. BuildContent, RefreshStats, AddStatsWidget and SetStatRow
    /// all branch on it.
    /// </summary>
    private BuildingDialog2.DialogMode _mode;

    /// <summary>
    /// Source of resources, buildings, troop counts and level data. Every action button ends in a
    /// call on it.
    /// </summary>
    private CityBase _city;

    /// <summary>
    /// Null only in RepairAll mode. Code reached in the other modes reads it without a null check,
    /// and _DestroyDialog clears it after unsubscribing.
    /// </summary>
    private Building _building;

    /// <summary>
    /// Sprite found by name under the dialog object. Every widget is added as its child, and
    /// BuildContent grows its height to fit them.
    /// </summary>
    private UISprite _background;

    /// <summary>
    /// Widgets added by BuildContent in display order. Their order sets the vertical layout, and
    /// ClearWidgets destroys them.
    /// </summary>
    private System.Collections.Generic.List<UIWidget> _widgets;

    /// <summary>
    /// Shared click handler for the requirement info button. It is created on first use and then
    /// reused by every dialog instance.
    /// </summary>
    private static UIEventListener.VoidDelegate _requirementInfoHandler;

    public BuildingDialog2()
    {
    }

    /// <summary>
    /// Receives the four values the factories pass. It must finish setup of _background and
    /// _widgets before BuildContent runs.
    /// </summary>
    protected void _InitializeDialog(BuildingDialog2.DialogMode mode, CityBase city, Building building, int lightDismissLayer)
    {
        // Base dialog settings: no animation, a tap outside dismisses the dialog, and no
        // full-screen effect.
        base._animation = Mineria.GUI.UIDialog.AnimationType.None;
        base._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        base._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        // A layer of 0 or less leaves the base class's light-dismiss layer as it was.
        if (lightDismissLayer > 0)
        {
            base._lightDismissLayer = lightDismissLayer;
        }
        this._mode = mode;
        this._city = city;
        this._building = building;
        // Subscribed in every mode. _DestroyDialog removes this handler, so the city no longer
        // calls into a closed dialog.
        this._city.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnCityPropertyChanged);
        // Must be found before BuildContent, because every widget is parented to it.
        this._background = base.DialogObject.GetChild<UISprite>(StringTable.Get(-474631528));
        this._widgets = new System.Collections.Generic.List<UIWidget>();
        if (this._building != null)
        {
            // Only subscribed when there is a building, matching the null check in _DestroyDialog.
            this._building.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnBuildingPropertyChanged);
            // Only categories 0, 2 and 6 can show the info button, and within them building types
            // 56, 57 and 10 never do.
            switch (this._building.Info.Category)
            {
                case 0:
                case 2:
                case 6:
                    if (this._building.BuildingType != 56L && this._building.BuildingType != 57L && this._building.BuildingType != 10L)
                    {
                        this.ShowInfoButton();
                    }
                    break;
            }
        }
        // Runs last, because it needs _background, _widgets and the stored mode and building.
        this.BuildContent();
    }

    private void ShowInfoButton()
    {
        // The button is found by name under the dialog object, made visible, and wired to
        // OnInfoClicked.
        UnityEngine.GameObject child = base.DialogObject.GetChild(StringTable.Get(-474639601));
        child.SetActive(true);
        child.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnInfoClicked);
    }

    /// <summary>
    /// Each reference is unsubscribed before it is cleared. The null checks make a repeat call skip
    /// those steps.
    /// </summary>
    protected override void _DestroyDialog()
    {
        if (this._city != null)
        {
            this._city.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnCityPropertyChanged);
            this._city = null;
        }
        if (this._building != null)
        {
            this._building.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnBuildingPropertyChanged);
            this._building = null;
        }
        this.ClearWidgets();
    }

    private void OnCityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Reacts only while the dialog is alive and has a building. A change set containing the
        // listed property name re-fills the stat rows in place.
        if (!base._isDisposed && this._building != null && new Mineria.Data.PropertyNameCollection(e).Contains(new object[]
		{
			StringTable.Get(-474654664)
		}))
        {
            this.RefreshStats();
        }
    }

    private void OnBuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The second and third names are the same table entries RefreshStats uses as its health
        // and energy row names. A change to any of the three re-fills the rows without rebuilding
        // the widgets.
        if (!base._isDisposed && new Mineria.Data.PropertyNameCollection(e).Contains(new object[]
		{
			StringTable.Get(-474654718),
			StringTable.Get(-474654488),
			StringTable.Get(-474654491)
		}))
        {
            this.RefreshStats();
        }
    }

    private void ClearWidgets()
    {
        // Destroys each widget's game object and then empties the list, so BuildContent starts
        // from an empty stack. Unity's Destroy takes effect at the end of the frame.
        for (int i = 0; i < this._widgets.Count; i++)
        {
            UnityEngine.Object.Destroy(this._widgets[i].gameObject);
        }
        this._widgets.Clear();
    }

    private void BuildContent()
    {
        // Removes any widgets from an earlier build before new ones are added.
        this.ClearWidgets();
        switch (this._mode)
        {
            case BuildingDialog2.DialogMode.Info:
                {
                    // The title label is a child of the background. Each mode writes its own
                    // localized heading into it.
                    this._background.GetChild<UILabel>(StringTable.Get(-474642339)).text = string.Format(Localization.Get(StringTable.Get(-474651298)), this._building.Info.Name, this._building.Level);
                    this._widgets.Add(this.AddStatsWidget());
                    long buildingType = this._building.BuildingType;
                    // Type 9 gets the troop widget. Type 0 gets loot, and types 10, 56, 57 and 62
                    // get a description. Any other type shows only the stats widget.
                    if (buildingType == 9L)
                    {
                        this._widgets.Add(this.AddTroopWidget());
                    }
                    else
                    {
                        switch (buildingType)
                        {
                            case 0L:
                                this._widgets.Add(this.AddLootWidget());
                                break;
                            case 10L:
                            case 56L:
                            case 57L:
                            case 62L:
                                this._widgets.Add(this.AddDescriptionWidget());
                                break;
                        }
                    }
                    break;
                }
            case BuildingDialog2.DialogMode.Upgrade:
                {
                    this._background.GetChild<UILabel>(StringTable.Get(-474642339)).text = string.Format(Localization.Get(StringTable.Get(-474654474)), this._building.NextLevel);
                    this._widgets.Add(this.AddStatsWidget());
                    // AddUnlockWidget returns null when no unlock count rises, so the row is added
                    // only when it has content.
                    if (this._building.BuildingType == 0L)
                    {
                        UIWidget unlockWidget = this.AddUnlockWidget();
                        if (unlockWidget != null)
                        {
                            this._widgets.Add(unlockWidget);
                        }
                    }
                    this._widgets.Add(this.AddUpgradeCostWidget());
                    break;
                }
            case BuildingDialog2.DialogMode.Repair:
                {
                    this._background.GetChild<UILabel>(StringTable.Get(-474642339)).text = string.Format(Localization.Get(StringTable.Get(-474654507)), this._building.Info.Name, this._building.Level);
                    // The health widget compares current health with the footprint maximum. The
                    // cost widget uses the building's own repair cost calculation.
                    this._widgets.Add(this.AddHealthWidget(StringTable.Get(-474654581), this._building.Health, (float)this._building.Info.Footprint.Health));
                    this._widgets.Add(this.AddRepairCostWidget(this._building.CalculateRepairCost()));
                    break;
                }
            case BuildingDialog2.DialogMode.RepairAll:
                {
                    // Totals across all damaged defenses. They start at zero, so with nothing
                    // damaged the widgets show zero health and an empty cost.
                    float health = 0f;
                    float maxHealth = 0f;
                    ResourceCost totalCost = new ResourceCost();
                    System.Collections.Generic.Dictionary<long, int> counts = new System.Collections.Generic.Dictionary<long, int>();
                    System.Collections.Generic.IEnumerator<Building> enumerator = this._city.buildings.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            Building current = enumerator.Current;
                            // A building counts only when State is 1, it is a defense, and its
                            // health is below its footprint health. Example: two damaged buildings
                            // of one type at 50 of 100 and 30 of 100 give health 80, maxHealth 200
                            // and a count of 2 for that type.
                            if (current.State == 1L && current.Info.IsDefense && current.Health < (float)current.Info.Footprint.Health)
                            {
                                health += current.Health;
                                maxHealth += (float)current.Info.Footprint.Health;
                                ResourceCost repairCost = current.CalculateRepairCost();
                                // Costs add up field by field, Tokens included. The Tokens total
                                // becomes the time label on the time button, which
                                // AddRepairCostWidget hides in this mode.
                                totalCost.Crystal += repairCost.Crystal;
                                totalCost.Mithril += repairCost.Mithril;
                                totalCost.Gold += repairCost.Gold;
                                totalCost.Tokens += repairCost.Tokens;
                                if (counts.ContainsKey(current.BuildingType))
                                {
                                    counts[current.BuildingType]++;
                                }
                                else
                                {
                                    counts[current.BuildingType] = 1;
                                }
                            }
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                    this._background.GetChild<UILabel>(StringTable.Get(-474642339)).text = Localization.Get(StringTable.Get(-474654353));
                    this._widgets.Add(this.AddHealthWidget(StringTable.Get(-474654386), health, maxHealth));
                    // With nothing damaged the counts widget is left out, but the health and cost
                    // widgets are still added.
                    if (counts.Count > 0)
                    {
                        this._widgets.Add(this.AddBuildingCountWidget(counts));
                    }
                    this._widgets.Add(this.AddRepairCostWidget(totalCost));
                    break;
                }
        }
        // The layout starts from a fixed background height of 140, with the first widget at y
        // -100.
        this._background.height = 140;
        int offset = -100;
        for (int i = 0; i < this._widgets.Count; i++)
        {
            UnityEngine.Vector3 localPosition = this._widgets[i].transform.localPosition;
            localPosition.y = (float)offset;
            this._widgets[i].transform.localPosition = localPosition;
            // Each widget is placed directly below the previous one, and its height is added to
            // the background. Example: widgets 200 and 150 tall sit at y -100 and -300, and the
            // background grows to 490.
            offset -= this._widgets[i].height;
            this._background.height += this._widgets[i].height;
        }
        // Moves the dialog up by the background height from a point 220 above the bottom of the
        // manual screen size. With a screen 1080 high and a background of 490, y becomes -540 +
        // 220 + 490 = 170.
        base.DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 220f + (float)this._background.height, base.DialogObject.transform.localPosition.z);
    }

    /// <summary>
    /// Instantiates the given prefab under the background. It then fills the row found by name from
    /// the dialog object with health over maxHealth, and sets the bar to health divided by
    /// maxHealth, so 75 of 100 gives 0.75.
    /// </summary>
    private UIWidget AddHealthWidget(string prefab, float health, float maxHealth)
    {
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(prefab, this._background.gameObject);
        this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474654488)), string.Format(Localization.Get(StringTable.Get(-474654426)), health.ToString(StringTable.Get(-474631807)), maxHealth.ToString(StringTable.Get(-474631807))), 0f, health / maxHealth, null, null);
        // The new prefab's widget is returned so BuildContent can use its height for layout.
        return gameObject.GetComponent<UIWidget>();
    }

    private UIWidget AddRepairCostWidget(ResourceCost cost)
    {
        // A fresh capture for each widget holds the dialog and the gem price that the button
        // handlers need.
        BuildingDialog2.RepairCostCapture capture = new BuildingDialog2.RepairCostCapture();
        capture.owner = this;
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474654433), this._background.gameObject);
        UnityEngine.GameObject costGroup = gameObject.GetChild(StringTable.Get(-474654220));
        UnityEngine.GameObject timeButton = gameObject.GetChild(StringTable.Get(-474654268));
        UnityEngine.GameObject gemButton = gameObject.GetChild(StringTable.Get(-474628401));
        // Repair time on the time button comes from the cost's Tokens, formatted as seconds.
        timeButton.GetChild<UILabel>(StringTable.Get(-474636078)).text = TextHelper.FormatSeconds((float)cost.Tokens);
        timeButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(capture.OnRepairClicked);
        // Rounded up to whole gems, so a total value of 12.2 becomes 13. The same long is shown on
        // the button and later shown again by OnGemRepairClicked.
        capture.repairCost = (long)Math.Ceiling((double)cost.ComputeTotalValue(this._city));
        gemButton.GetChild<UILabel>(StringTable.Get(-474636078)).text = capture.repairCost.ToString(StringTable.Get(-474631807));
        gemButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(capture.OnGemRepairClicked);
        // Repair-all has no time-based option. Its button is hidden and the gem button moves to x
        // 0.
        if (this._building == null)
        {
            timeButton.SetActive(false);
            UnityEngine.Vector3 localPosition = gemButton.transform.localPosition;
            localPosition.x = 0f;
            gemButton.transform.localPosition = localPosition;
        }
        // Each resource is checked against what the city has. A shortfall turns that label orange
        // and grays out the time button. The gem button is never grayed here.
        bool affordable = true;
        // Each cost label is reached by a two-name path: the resource group, then its label child.
        UILabel uILabel = costGroup.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474627738),
			StringTable.Get(-474636078)
		});
        uILabel.text = cost.Crystal.ToString(StringTable.Get(-474631807));
        if (cost.Crystal > this._city.CrystalAvailable)
        {
            uILabel.color = GameViewHelper.GetOrangeColor();
            affordable = false;
        }
        uILabel = costGroup.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474627762),
			StringTable.Get(-474636078)
		});
        uILabel.text = cost.Mithril.ToString(StringTable.Get(-474631807));
        if (cost.Mithril > this._city.MithrilAvailable)
        {
            uILabel.color = GameViewHelper.GetOrangeColor();
            affordable = false;
        }
        uILabel = costGroup.GetChild<UILabel>(new object[]
		{
			StringTable.Get(-474627752),
			StringTable.Get(-474636078)
		});
        uILabel.text = cost.Gold.ToString(StringTable.Get(-474631807));
        if (cost.Gold > this._city.GoldAvailable)
        {
            uILabel.color = GameViewHelper.GetOrangeColor();
            affordable = false;
        }
        timeButton.Grayscale(!affordable);
        return gameObject.GetComponent<UIWidget>();
    }

    private UIWidget AddBuildingCountWidget(System.Collections.Generic.Dictionary<long, int> counts)
    {
        // Reuses the grid prefab that AddUnlockWidget also builds on.
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474654250), this._background.gameObject);
        UIGrid grid = gameObject.GetChild<UIGrid>(StringTable.Get(-474618076));
        System.Collections.Generic.Dictionary<long, int>.Enumerator enumerator = counts.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                System.Collections.Generic.KeyValuePair<long, int> current = enumerator.Current;
                UnityEngine.GameObject item = ResourceHelper.AddResourceChild(StringTable.Get(-474654326), grid.gameObject);
                // Each building type gets one item. Its icon prefab comes from that type's level-1
                // cell data, and its label shows the count through a format string.
                MapObjectData data = this._city.GetCell(current.Key, 1L);
                item.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = data.Stats.PrefabForCurrentVersion;
                item.GetChild<UILabel>(StringTable.Get(-474631756)).text = string.Format(StringTable.Get(-474641899), current.Value);
                // The item's two extra children are hidden here. AddUnlockWidget fills them for
                // its special rows instead.
                item.GetChild(StringTable.Get(-474654316)).SetActive(false);
                item.GetChild(StringTable.Get(-474636089)).SetActive(false);
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        // Reposition runs once, after all items exist, so the grid lays them out together.
        grid.Reposition();
        return gameObject.GetComponent<UIWidget>();
    }

    private UIWidget AddUnlockWidget()
    {
        bool hasUnlocks = false;
        MapObjectData info = this._building.Info;
        // Both levels are needed because a row is made only where the next level's High rises
        // above the current one.
        MapObjectData nextLevelInfo = this._building.NextLevelInfo;
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474654250), this._background.gameObject);
        UIGrid grid = gameObject.GetChild<UIGrid>(StringTable.Get(-474618076));
        for (int i = 0; i < nextLevelInfo.Levels.Length; i++)
        {
            // Unlock levels are compared by index between the current and next level data. This
            // assumes the current level's Levels array is at least as long as the next level's
            // array. Only entries whose High rises produce a row, and that row shows the
            // increase, for example 2 going to 3 shows 1.
            if (nextLevelInfo.Levels[i].High > info.Levels[i].High)
            {
                UnityEngine.GameObject item = ResourceHelper.AddResourceChild(StringTable.Get(-474654326), grid.gameObject);
                // Low picks the row kind. Values 1 and 11 use fixed prefab and sprite names and an
                // info button for the resource or defense limit message. Any other value is looked
                // up as a building type at level 1.
                switch (nextLevelInfo.Levels[i].Low)
                {
                    case 1:
                        item.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = StringTable.Get(-474654124);
                        // The label shows the rise, not the new total.
                        item.GetChild<UILabel>(StringTable.Get(-474631756)).text = string.Format(StringTable.Get(-474654119), nextLevelInfo.Levels[i].High - info.Levels[i].High);
                        item.GetChild<UISprite>(StringTable.Get(-474654316)).spriteName = StringTable.Get(-474654200);
                        item.GetChild(StringTable.Get(-474636089)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnResourceLimitInfoClicked);
                        break;
                    case 11:
                        item.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = StringTable.Get(-474654086);
                        item.GetChild<UILabel>(StringTable.Get(-474631756)).text = string.Format(StringTable.Get(-474654119), nextLevelInfo.Levels[i].High - info.Levels[i].High);
                        item.GetChild<UISprite>(StringTable.Get(-474654316)).spriteName = StringTable.Get(-474651381);
                        item.GetChild(StringTable.Get(-474636089)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnDefenseLimitInfoClicked);
                        break;
                    default:
                        {
                            MapObjectData unlocked = this._city.GetCell(nextLevelInfo.Levels[i].Low, 1L);
                            item.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = unlocked.Stats.PrefabForCurrentVersion;
                            item.GetChild<UILabel>(StringTable.Get(-474631756)).text = string.Format(StringTable.Get(-474654119), nextLevelInfo.Levels[i].High - info.Levels[i].High);
                            item.GetChild(StringTable.Get(-474654316)).SetActive(false);
                            item.GetChild(StringTable.Get(-474636089)).SetActive(false);
                            break;
                        }
                }
                // Set for any row made, so one rising entry is enough to keep the widget.
                hasUnlocks = true;
            }
        }
        grid.Reposition();
        UIWidget result;
        // An empty grid is destroyed and null is returned, which BuildContent checks before
        // adding.
        if (hasUnlocks)
        {
            result = gameObject.GetComponent<UIWidget>();
        }
        else
        {
            ResourceHelper.DestroyAndClear<UnityEngine.GameObject>(ref gameObject);
            result = null;
        }
        return result;
    }

    private void OnDefenseLimitInfoClicked(UnityEngine.GameObject target)
    {
        // Header plus three lines, each wrapped in the same line format. The lines show the
        // current level's value for key 11, the count of kind 2, and the city's defense building
        // space.
        string text = Localization.Get(StringTable.Get(-474654178));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474653961)), this._building.Info.GetLevelValue(11)));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474653995)), this._city.CountBuildingsOfKind(2)));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474654070)), this._city.DefenseBuildingSpace));
        MessageDialog2.ShowMessage(text);
    }

    private void OnResourceLimitInfoClicked(UnityEngine.GameObject target)
    {
        // Same layout as the defense message, but with key 1, kind 1 and the city's resource
        // building space. Opened from unlock rows with Low 1 and from the stats widget's second
        // limit row.
        string text = Localization.Get(StringTable.Get(-474653844));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474653961)), this._building.Info.GetLevelValue(1)));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474653995)), this._city.CountBuildingsOfKind(1)));
        text += string.Format(StringTable.Get(-474653957), string.Format(Localization.Get(StringTable.Get(-474654070)), this._city.ResourceBuildingSpace));
        MessageDialog2.ShowMessage(text);
    }

    private UIWidget AddLootWidget()
    {
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474653874), this._background.gameObject);
        UnityEngine.GameObject child = gameObject.GetChild(StringTable.Get(-474654220));
        // The group is shown in all cases. With no loot, its three labels keep the prefab's text.
        child.SetActive(true);
        if (this._building.Loot != null)
        {
            // Each label is reached by a two-name path under the group: the resource, then the
            // label child.
            child.GetChild(new string[]
			{
				StringTable.Get(-474627738),
				StringTable.Get(-474636078)
			}).GetComponent<UILabel>().text = this._building.Loot.Crystal.ToString(StringTable.Get(-474631807));
            child.GetChild(new string[]
			{
				StringTable.Get(-474627762),
				StringTable.Get(-474636078)
			}).GetComponent<UILabel>().text = this._building.Loot.Mithril.ToString(StringTable.Get(-474631807));
            child.GetChild(new string[]
			{
				StringTable.Get(-474627752),
				StringTable.Get(-474636078)
			}).GetComponent<UILabel>().text = this._building.Loot.Gold.ToString(StringTable.Get(-474631807));
        }
        return gameObject.GetComponent<UIWidget>();
    }

    private UIWidget AddDescriptionWidget()
    {
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474653920), this._background.gameObject);
        UILabel uILabel = gameObject.GetChild<UILabel>(StringTable.Get(-474642339));
        uILabel.text = this._building.Info.Description;
        UIWidget component = gameObject.GetComponent<UIWidget>();
        // The height follows the label's printed text plus 36, so a printed height of 84.6 gives
        // 120. BuildContent uses this height to place the next widget and to grow the background.
        component.height = (int)uILabel.printedSize.y + 36;
        return component;
    }

    private void ConfirmUpgrade()
    {
        // An extra confirmation appears when the flag is on, the building type is 0, and its level
        // equals MaxDiscountTiers. OnReferralCapResult upgrades only on result 0. In all other
        // cases the upgrade runs at once.
        if (GameSettings2.Current.EnableCityLevelAsReferralCodeCap && this._building.BuildingType == 0L && this._building.Level == GameSettings2.Current.MaxDiscountTiers)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), TextHelper.FormatLocalized(StringTable.Get(-474653946), new object[]
			{
				GameSettings2.Current.MaxDiscountTiers
			})).AddSelectionHandler(new ConfirmDialog2.DialogCallback(this.OnReferralCapResult));
        }
        else
        {
            this.UpgradeBuilding();
        }
    }

    private void UpgradeBuilding()
    {
        // Shared end of both upgrade paths: a city upgrade for the current player, then close.
        this._city.Upgrade(Player.Current, this._building);
        base.CloseDialog();
    }

    private void ConfirmGemUpgrade(long gemCost)
    {
        BuildingDialog2.ReferralCapture capture = new BuildingDialog2.ReferralCapture();
        capture.referralCode = gemCost;
        capture.owner = this;
        // Same condition as ConfirmUpgrade. Here the capture's OnConfirmResult receives the
        // result, so the gem cost survives the wait for the user.
        if (GameSettings2.Current.EnableCityLevelAsReferralCodeCap && this._building.BuildingType == 0L && this._building.Level == GameSettings2.Current.MaxDiscountTiers)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.Get(-474630924)), TextHelper.FormatLocalized(StringTable.Get(-474653946), new object[]
			{
				GameSettings2.Current.MaxDiscountTiers
			})).AddSelectionHandler(new ConfirmDialog2.DialogCallback(capture.OnConfirmResult));
        }
        else
        {
            this.ShowGemUpgradeMessage(capture.referralCode);
        }
    }

    private void ShowGemUpgradeMessage(long gemCost)
    {
        // InstantUpgrade runs as this message's dismiss listener, so the gem purchase follows the
        // message.
        MessageDialog.CreateMessageWithLabel(Localization.Get(StringTable.Get(-474654838)), Localization.Get(StringTable.Get(-474654831)), StringTable.Get(-474654593), gemCost).AddDismissListener(new System.Action(this.InstantUpgrade));
    }

    private UIWidget AddUpgradeCostWidget()
    {
        BuildingDialog2.UpgradeCostCapture capture = new BuildingDialog2.UpgradeCostCapture();
        capture.owner = this;
        // Everything in this widget describes the next level: its time, resource costs and
        // requirement come from NextLevelInfo.
        MapObjectData next = this._building.NextLevelInfo;
        bool requirementsMet = true;
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474653723), this._background.gameObject);
        UnityEngine.GameObject costGroup = gameObject.GetChild(StringTable.Get(-474654220));
        UnityEngine.GameObject timeButton = gameObject.GetChild(StringTable.Get(-474654268));
        UnityEngine.GameObject gemButton = gameObject.GetChild(StringTable.Get(-474628401));
        // Upgrade time comes from the next level's Sprite.Tokens.
        timeButton.GetChild<UILabel>(StringTable.Get(-474636078)).text = TextHelper.FormatSeconds((float)next.Sprite.Tokens);
        timeButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(capture.OnUpgradeClicked);
        // The gem price is fixed when the widget is built. OnGemUpgradeClicked later passes this
        // stored value on.
        capture.upgradeCost = this._building.GetNextLevelGemCost();
        gemButton.GetChild<UILabel>(StringTable.Get(-474636078)).text = capture.upgradeCost.ToString(StringTable.Get(-474631807));
        gemButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(capture.OnGemUpgradeClicked);
        bool affordable = true;
        // CheckSelfCondition with the next level's Bonus and Reward decides between a cost view
        // and a requirement view.
        if (this._city.CheckSelfCondition(next.Sprite.Bonus, next.Sprite.Reward))
        {
            UILabel uILabel = costGroup.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474627738),
				StringTable.Get(-474636078)
			});
            uILabel.text = next.Sprite.Crystal.ToString(StringTable.Get(-474631807));
            if (next.Sprite.Crystal > this._city.CrystalAvailable)
            {
                uILabel.color = GameViewHelper.GetOrangeColor();
                affordable = false;
            }
            uILabel = costGroup.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474627762),
				StringTable.Get(-474636078)
			});
            uILabel.text = next.Sprite.Mithril.ToString(StringTable.Get(-474631807));
            if (next.Sprite.Mithril > this._city.MithrilAvailable)
            {
                uILabel.color = GameViewHelper.GetOrangeColor();
                affordable = false;
            }
            uILabel = costGroup.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474627752),
				StringTable.Get(-474636078)
			});
            uILabel.text = next.Sprite.Gold.ToString(StringTable.Get(-474631807));
            if (next.Sprite.Gold > this._city.GoldAvailable)
            {
                uILabel.color = GameViewHelper.GetOrangeColor();
                affordable = false;
            }
        }
        else
        {
            // The requirement view replaces the cost group, so no resource labels are filled or
            // checked on this path.
            UnityEngine.GameObject requirementGroup = gameObject.GetChild(StringTable.Get(-474653730));
            requirementGroup.SetActive(true);
            costGroup.SetActive(false);
            UILabel uILabel = requirementGroup.GetChild<UILabel>(StringTable.Get(-474635657));
            uILabel.gameObject.SetActive(true);
            // Default requirement text: the name of the cell for Bonus at level Reward, followed
            // by Reward itself.
            uILabel.text = string.Format(
                Localization.Get(StringTable.Get(-474653783)),
                this._city.GetCell(
                    next.Sprite.Bonus,
                    next.Sprite.Reward).Name,
                next.Sprite.Reward);
            // A Bonus of -1 replaces that text. It shows a level group with Reward in two labels
            // and an info button, and moves the label to y 40 and the group to y -30.
            if (next.Sprite.Bonus == -1L)
            {
                uILabel.text = Localization.Get(StringTable.Get(-474653823));
                UnityEngine.GameObject levelGroup = requirementGroup.GetChild(StringTable.Get(-474639924));
                levelGroup.SetActive(true);
                levelGroup.GetChild<UILabel>(StringTable.Get(-474636078)).text = TextHelper.FormatLocalized(StringTable.Get(-474648574), new object[]
				{
					next.Sprite.Reward
				});
                levelGroup.GetChild(new string[]
				{
					StringTable.Get(-474622568),
					StringTable.Get(-474624785)
				}).GetComponent<UILabel>().text = next.Sprite.Reward.ToString();
                UIEventListener infoListener = levelGroup.GetChild(StringTable.Get(-474636089)).GetEventListener();
                // The static delegate is created once, so every dialog assigns the same handler
                // instance.
                if (BuildingDialog2._requirementInfoHandler == null)
                {
                    BuildingDialog2._requirementInfoHandler = new UIEventListener.VoidDelegate(BuildingDialog2.ShowRequirementInfo);
                }
                infoListener.onClick = BuildingDialog2._requirementInfoHandler;
                levelGroup.transform.localPosition = new UnityEngine.Vector3(0f, -30f, 0f);
                uILabel.transform.localPosition = new UnityEngine.Vector3(0f, 40f, 0f);
            }
            // An unmet requirement grays both buttons. A met requirement with a resource shortfall
            // grays only the time button.
            affordable = false;
            requirementsMet = false;
        }
        timeButton.Grayscale(!affordable);
        gemButton.Grayscale(!requirementsMet);
        return gameObject.GetComponent<UIWidget>();
    }

    private void RefreshStats()
    {
        // Re-fills rows that AddStatsWidget or AddTroopWidget already built, looked up by name
        // from the dialog object. No widgets are created or removed, so heights stay as
        // BuildContent set them.
        MapObjectData info = this._building.Info;
        MapObjectData next = this._building.NextLevelInfo;
        UnityEngine.GameObject child = base.DialogObject.GetChild(StringTable.Get(-474654488));
        string health;
        // Upgrade mode shows the base value only. The other modes show current over maximum with
        // the shared format.
        if (this._mode == BuildingDialog2.DialogMode.Upgrade)
        {
            health = info.Footprint.Health.ToString(StringTable.Get(-474631807));
        }
        else
        {
            health = string.Format(Localization.Get(StringTable.Get(-474654426)), this._building.Health.ToString(StringTable.Get(-474631807)), this._building.Info.Footprint.Health.ToString(StringTable.Get(-474631807)));
        }
        // Bar: current health over current maximum, so 30 of 120 gives 0.25. The delta is the next
        // level's gain, which SetStatRow shows only in Upgrade mode.
        this.SetStatRow(child, health, (float)(next.Footprint.Health - info.Footprint.Health), this._building.Health / info.Footprint.Health, null, null);
        // Cases mirror AddStatsWidget's per-type rows, so a type added there needs a matching case
        // here to stay updated.
        switch (this._building.BuildingType)
        {
            case 0L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, info.CreatedAt);
                    }
                    // Accumulated resource over the current level's CreatedAt fills the bar. The
                    // last two arguments set the row icon and the bar sprite for this resource.
                    this.SetStatRow(storageRow, stored, (float)(next.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / info.CreatedAt, StringTable.Get(-474651170), StringTable.Get(-474652368));
                    break;
                }
            case 1L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, info.CreatedAt);
                    }
                    this.SetStatRow(storageRow, stored, (float)(next.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / info.CreatedAt, StringTable.Get(-474651160), StringTable.Get(-474652351));
                    break;
                }
            case 2L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, info.CreatedAt);
                    }
                    this.SetStatRow(storageRow, stored, (float)(next.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / info.CreatedAt, StringTable.Get(-474651151), StringTable.Get(-474652383));
                    break;
                }
            case 58L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity);
                    }
                    // Math.Max keeps the divisor at least 1, so a capacity of 0 divides by 1
                    // instead of zero.
                    this.SetStatRow(storageRow, stored, 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651160), StringTable.Get(-474652351));
                    break;
                }
            case 59L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity);
                    }
                    this.SetStatRow(storageRow, stored, 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651151), StringTable.Get(-474652383));
                    break;
                }
            case 61L:
                {
                    UnityEngine.GameObject storageRow = base.DialogObject.GetChild(StringTable.Get(-474648826));
                    string stored;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        stored = info.CreatedAt.ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        stored = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity);
                    }
                    this.SetStatRow(storageRow, stored, 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651170), StringTable.Get(-474652368));
                    break;
                }
            case 7L:
            case 17L:
                // The energy row is refreshed only for buildings with an energy cap. Values are
                // divided by TimeToEnergyRatio, so a capacity of 600 with a ratio of 60 shows 10.
                // The bar uses raw Energy over raw Capacity.
                if (this._building.HasEnergyCap)
                {
                    UnityEngine.GameObject energyRow = base.DialogObject.GetChild(StringTable.Get(-474654491));
                    string energy;
                    if (this._mode == BuildingDialog2.DialogMode.Upgrade)
                    {
                        energy = (info.Capacity / GameSettings.TimeToEnergyRatio).ToString(StringTable.Get(-474631807));
                    }
                    else
                    {
                        energy = string.Format(Localization.Get(StringTable.Get(-474654426)), (int)(this._building.Energy / GameSettings.TimeToEnergyRatio), info.Capacity / GameSettings.TimeToEnergyRatio);
                    }
                    this.SetStatRow(energyRow, energy, (float)((next.Capacity - info.Capacity) / GameSettings.TimeToEnergyRatio), (float)this._building.Energy / (float)info.Capacity, null, null);
                }
                break;
            case 9L:
                // Troop rows are refreshed only in Info mode, the only mode in which BuildContent
                // adds the troop widget.
                if (this._mode == BuildingDialog2.DialogMode.Info)
                {
                    if (this._city.state == CityBase.CityState.Normal)
                    {
                        // The bar sprite depends on whether available troops are below total
                        // capacity.
                        this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474653593)), string.Format(Localization.Get(StringTable.Get(-474654426)), Player.Current.AvailableTroopCount, this._city.TotalTroopCapacity), 0f, (float)Player.Current.AvailableTroopCount / (float)this._city.TotalTroopCapacity, null, (Player.Current.AvailableTroopCount < this._city.TotalTroopCapacity) ? StringTable.Get(-474652383) : StringTable.Get(-474635821));
                    }
                    else
                    {
                        this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474653593)), this._city.TotalTroopCapacity.ToString(StringTable.Get(-474631807)), 0f, 0f, null, null);
                    }
                    // In spy state, troop space goes through FormatSpyAmount and the wounded line
                    // becomes a fixed localized text.
                    if (this._city.state != CityBase.CityState.Spy)
                    {
                        base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653622), StringTable.Get(-474636078)).text = string.Format(StringTable.Get(-474653605), this._city.TotalTroopSpace, Localization.Format(StringTable.Get(-474653659), this._city.TotalTroopCount));
                        // While troops are healing, both the wounded total and the healing count
                        // are shown; otherwise only the total.
                        string wounded = (this._city.TroopsInHealing > 0L) ? string.Format(StringTable.Get(-474653462), this._city.TotalWoundedTroop, this._city.TroopsInHealing) : this._city.TotalWoundedTroop.ToString(StringTable.Get(-474631807));
                        base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653690), StringTable.Get(-474636078)).text = string.Format(StringTable.Get(-474653605), this._city.TotalWoundedTroopSpace, Localization.Format(StringTable.Get(-474653659), wounded));
                    }
                    else
                    {
                        base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653622), StringTable.Get(-474636078)).text = Player.Current.FormatSpyAmount(this._city.TotalTroopSpace);
                        base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653690), StringTable.Get(-474636078)).text = Localization.Get(StringTable.Get(-474652514));
                    }
                }
                break;
            default:
                // Army stations show the city's troop count, masked through FormatSpyAmount in spy
                // state, and relabel the row.
                if (this._building.Info.Footprint.IsArmyStation)
                {
                    if (this._city.state == CityBase.CityState.Spy)
                    {
                        this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474653444)), Player.Current.FormatSpyAmount(this._city.TotalTroopCount), 0f, 0f, null, null);
                    }
                    else
                    {
                        this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474653444)), this._city.TotalTroopCount.ToString(StringTable.Get(-474631807)), 0f, 0f, null, null);
                    }
                    base.DialogObject.GetChild(StringTable.Get(-474653444)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474653504);
                }
                break;
        }
    }

    private UIWidget AddTroopWidget()
    {
        // Only BuildContent's Info branch for type 9 calls this, after the stats widget.
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474653509), this._background.gameObject);
        UIWidget component = gameObject.GetComponent<UIWidget>();
        // Normal state shows available space against total capacity plus the player's owned army.
        // Any other state shows one fixed localized text in both rows.
        if (this._city.state == CityBase.CityState.Normal)
        {
            this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653593)), string.Format(Localization.Get(StringTable.Get(-474654426)), Player.Current.AvailableTroopSpace, this._city.TotalTroopCapacity), 0f, (float)Player.Current.AvailableTroopSpace / (float)this._city.TotalTroopCapacity, null, Player.Current.AvailableTroopSpace < this._city.TotalTroopCapacity ? StringTable.Get(-474652383) : StringTable.Get(-474635821));
            gameObject.GetChild<UILabel>(StringTable.Get(-474653552), StringTable.Get(-474636078)).text = string.Format(StringTable.Get(-474653605), Player.Current.Report.OwnedArmyUnitSpace, Localization.Format(StringTable.Get(-474653659), Player.Current.Report.OwnedArmyUnitCount));
        }
        else
        {
            this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653593)), Localization.Get(StringTable.Get(-474652514)), 0f, 0f, null, null);
            gameObject.GetChild<UILabel>(StringTable.Get(-474653552), StringTable.Get(-474636078)).text = Localization.Get(StringTable.Get(-474652514));
        }
        // The troop space and wounded labels are looked up from the dialog object and filled with
        // the same rules RefreshStats uses.
        if (this._city.state != CityBase.CityState.Spy)
        {
            base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653622), StringTable.Get(-474636078)).text = string.Format(StringTable.Get(-474653605), this._city.TotalTroopSpace, Localization.Format(StringTable.Get(-474653659), this._city.TotalTroopCount));
            string wounded = (this._city.TroopsInHealing > 0L) ? string.Format(StringTable.Get(-474653462), this._city.TotalWoundedTroop, this._city.TroopsInHealing) : this._city.TotalWoundedTroop.ToString(StringTable.Get(-474631807));
            base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653690), StringTable.Get(-474636078)).text = string.Format(StringTable.Get(-474653605), this._city.TotalWoundedTroopSpace, Localization.Format(StringTable.Get(-474653659), wounded));
        }
        else
        {
            base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653622), StringTable.Get(-474636078)).text = Player.Current.FormatSpyAmount(this._city.TotalTroopSpace);
            base.DialogObject.GetChild<UILabel>(StringTable.Get(-474653690), StringTable.Get(-474636078)).text = Localization.Get(StringTable.Get(-474652514));
        }
        return component;
    }

    private UIWidget AddStatsWidget()
    {
        UnityEngine.GameObject gameObject = ResourceHelper.AddResourceChild(StringTable.Get(-474653338), this._background.gameObject);
        UIWidget component = gameObject.GetComponent<UIWidget>();
        System.Collections.Generic.List<UnityEngine.GameObject> list = new System.Collections.Generic.List<UnityEngine.GameObject>();
        MapObjectData info = this._building.Info;
        MapObjectData nextLevelInfo = this._building.NextLevelInfo;
        // The health row is left out only in Upgrade mode when the next level does not raise
        // health. Other modes always include it.
        if (this._mode != BuildingDialog2.DialogMode.Upgrade || nextLevelInfo.Footprint.Health > info.Footprint.Health)
        {
            string health;
            if (this._mode == BuildingDialog2.DialogMode.Upgrade)
            {
                health = info.Footprint.Health.ToString(StringTable.Get(-474631807));
            }
            else
            {
                health = string.Format(Localization.Get(StringTable.Get(-474654426)), this._building.Health.ToString(StringTable.Get(-474631807)), this._building.Info.Footprint.Health.ToString(StringTable.Get(-474631807)));
            }
            // Each row SetStatRow fills goes into list. The layout loop at the end places only
            // these rows.
            list.Add(this.SetStatRow(base.DialogObject.GetChild(StringTable.Get(-474654488)), health, (float)(nextLevelInfo.Footprint.Health - info.Footprint.Health), this._building.Health / info.Footprint.Health, null, null));
        }
        switch (this._building.BuildingType)
        {
            case 0L:
                {
                    // Type 0 adds storage and rate rows and relabels the storage row. In Info mode
                    // it also adds two limit rows, for level keys 11 and 1 with counts of kinds 2
                    // and 1, each with an info button.
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / this._building.EffectiveCapacity, StringTable.Get(-474651170), StringTable.Get(-474652368)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653371)), string.Format(Localization.Get(StringTable.Get(-474653393)), info.UpdatedAt), (float)(nextLevelInfo.UpdatedAt - info.UpdatedAt), 0f, StringTable.Get(-474651170), null));
                    gameObject.GetChild(StringTable.Get(-474648826)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474653418);
                    if (this._mode == BuildingDialog2.DialogMode.Info)
                    {
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653239)), string.Format(Localization.Get(StringTable.Get(-474654426)), this._city.CountBuildingsOfKind(2), info.GetLevelValue(11)), (float)(nextLevelInfo.GetLevelValue(11) - info.GetLevelValue(11)), (float)this._city.CountBuildingsOfKind(2) / (float)info.GetLevelValue(11), null, null));
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653232)), string.Format(Localization.Get(StringTable.Get(-474654426)), this._city.CountBuildingsOfKind(1), info.GetLevelValue(1)), (float)(nextLevelInfo.GetLevelValue(1) - info.GetLevelValue(1)), (float)this._city.CountBuildingsOfKind(1) / (float)info.GetLevelValue(1), null, null));
                        gameObject.GetChild(StringTable.Get(-474653239)).GetChild(StringTable.Get(-474636089)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnDefenseLimitInfoClicked);
                        gameObject.GetChild(StringTable.Get(-474653232)).GetChild(StringTable.Get(-474636089)).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnResourceLimitInfoClicked);
                    }
                    break;
                }
            case 1L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / info.CreatedAt, StringTable.Get(-474651160), StringTable.Get(-474652351)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653371)), string.Format(Localization.Get(StringTable.Get(-474653393)), info.UpdatedAt), (float)(nextLevelInfo.UpdatedAt - info.UpdatedAt), 0f, StringTable.Get(-474651160), null));
                    break;
                }
            case 2L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), this._building.AccumulatedResource / info.CreatedAt, StringTable.Get(-474651151), StringTable.Get(-474652383)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653371)), string.Format(Localization.Get(StringTable.Get(-474653393)), info.UpdatedAt), (float)(nextLevelInfo.UpdatedAt - info.UpdatedAt), 0f, StringTable.Get(-474651151), null));
                    break;
                }
            case 3L:
                {
                    // Types 3, 4 and 18 fill the bar from Inventory over CreatedAt, so 250 of 1000
                    // gives 0.25, and add a Duration row. They differ only in icon and bar
                    // sprites.
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.Inventory, info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), (float)this._building.Inventory / (float)info.CreatedAt, StringTable.Get(-474651160), StringTable.Get(-474652351)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653433)), info.Duration.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Duration - info.Duration), 0f, StringTable.Get(-474651160), null));
                    break;
                }
            case 4L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.Inventory, info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), (float)this._building.Inventory / (float)info.CreatedAt, StringTable.Get(-474651151), StringTable.Get(-474652383)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653433)), info.Duration.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Duration - info.Duration), 0f, StringTable.Get(-474651151), null));
                    break;
                }
            case 18L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.Inventory, info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), (float)this._building.Inventory / (float)info.CreatedAt, StringTable.Get(-474651170), StringTable.Get(-474652368)));
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653433)), info.Duration.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Duration - info.Duration), 0f, StringTable.Get(-474651170), null));
                    break;
                }
            case 58L:
                {
                    // Types 58, 59 and 61 pass a delta of 0, so no gain is shown in Upgrade mode.
                    // Math.Max guards a zero capacity.
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity), 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651160), StringTable.Get(-474652351)));
                    break;
                }
            case 59L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity), 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651151), StringTable.Get(-474652383)));
                    break;
                }
            case 61L:
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474648826)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? info.CreatedAt.ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)this._building.AccumulatedResource, this._building.EffectiveCapacity), 0f, this._building.AccumulatedResource / Math.Max(1L, this._building.EffectiveCapacity), StringTable.Get(-474651170), StringTable.Get(-474652368)));
                    break;
                }
            case 7L:
                // Type 7 adds the energy row only with an energy cap. The CreatedAt and Duration
                // rows are always added and relabeled.
                if (this._building.HasEnergyCap)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474654491)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? (info.Capacity / GameSettings.TimeToEnergyRatio).ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)(this._building.Energy / GameSettings.TimeToEnergyRatio), info.Capacity / GameSettings.TimeToEnergyRatio), (float)((nextLevelInfo.Capacity - info.Capacity) / GameSettings.TimeToEnergyRatio), (float)this._building.Energy / (float)info.Capacity, null, null));
                }
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653444)), string.Format(StringTable.Get(-474646318), info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), 0f, null, null));
                gameObject.GetChild(StringTable.Get(-474653444)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474652814);
                // += adds OnEnergyInfoClicked to whatever handler the button already has, instead
                // of replacing it.
                gameObject.GetChild(StringTable.Get(-474654491)).GetChild(StringTable.Get(-474636089)).GetEventListener().onClick += new UIEventListener.VoidDelegate(this.OnEnergyInfoClicked);
                // The TotalTroopCapacity text is added only for a normal city in Info mode;
                // otherwise Duration is shown alone.
                if (this._city.state == CityBase.CityState.Normal && this._mode == BuildingDialog2.DialogMode.Info)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652964)), string.Format(StringTable.Get(-474652886), info.Duration, TextHelper.FormatLocalized(StringTable.Get(-474653961), new object[]
					{
						this._city.TotalTroopCapacity
					})), (float)(nextLevelInfo.Duration - info.Duration), 0f, null, null));
                }
                else
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652964)), string.Format(StringTable.Get(-474630258), info.Duration), (float)(nextLevelInfo.Duration - info.Duration), 0f, null, null));
                }
                gameObject.GetChild(StringTable.Get(-474652964)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474652875);
                break;
            case 9L:
                // Each type 9 row appears in Info and Repair modes. In Upgrade mode it appears
                // only if its stat rises. Range and its gain are both shown halved.
                if (this._mode != BuildingDialog2.DialogMode.Upgrade || nextLevelInfo.Footprint.DefaultAttackInfo.Range > info.Footprint.DefaultAttackInfo.Range)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653256)), string.Format(Localization.Get(StringTable.Get(-474653297)), (info.Footprint.DefaultAttackInfo.Range / 2).ToString(StringTable.Get(-474631807))), (float)((nextLevelInfo.Footprint.DefaultAttackInfo.Range - info.Footprint.DefaultAttackInfo.Range) / 2), 0f, null, null));
                    gameObject.GetChild(StringTable.Get(-474653256)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474653079);
                }
                if (this._mode != BuildingDialog2.DialogMode.Upgrade || nextLevelInfo.UpdatedAt > info.UpdatedAt)
                {
                    string production = TextHelper.FormatLocalized(StringTable.Get(-474653120), new object[]
					{
						info.UpdatedAt
					});
                    if (this._mode == BuildingDialog2.DialogMode.Info)
                    {
                        long maxLevel = this._building.MaxLevel;
                        // Info mode scans later levels for the first one whose UpdatedAt is above
                        // the current value, and appends it with its level. Example: at level 3 of
                        // 6, if levels 4 and 5 match the current value and level 6 is higher,
                        // level 6 is shown and the scan stops.
                        for (long level = this._building.Level + 1L; level <= maxLevel; level++)
                        {
                            MapObjectData levelInfo = this._city.GetCell(this._building.BuildingType, level);
                            if (levelInfo != null && levelInfo.UpdatedAt > info.UpdatedAt)
                            {
                                production += string.Format(StringTable.Get(-474653128), TextHelper.FormatLocalized(StringTable.Get(-474653184), new object[]
								{
									levelInfo.UpdatedAt,
									level
								}));
                                break;
                            }
                        }
                    }
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653444)), production, (float)(nextLevelInfo.UpdatedAt - info.UpdatedAt), 0f, null, null));
                    gameObject.GetChild(StringTable.Get(-474653444)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474652956);
                }
                if (this._mode != BuildingDialog2.DialogMode.Upgrade || nextLevelInfo.CreatedAt > info.CreatedAt)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652964)), TextHelper.FormatLocalized(StringTable.Get(-474653023), new object[]
					{
						info.CreatedAt
					}), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), 0f, null, null));
                    gameObject.GetChild(StringTable.Get(-474652964)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474653029);
                }
                break;
            case 17L:
                if (this._building.HasEnergyCap)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474654491)), (this._mode == BuildingDialog2.DialogMode.Upgrade) ? (info.Capacity / GameSettings.TimeToEnergyRatio).ToString(StringTable.Get(-474631807)) : string.Format(Localization.Get(StringTable.Get(-474654426)), (int)(this._building.Energy / GameSettings.TimeToEnergyRatio), info.Capacity / GameSettings.TimeToEnergyRatio), (float)((nextLevelInfo.Capacity - info.Capacity) / GameSettings.TimeToEnergyRatio), (float)this._building.Energy / (float)info.Capacity, null, null));
                }
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653444)), string.Format(StringTable.Get(-474646318), info.CreatedAt), (float)(nextLevelInfo.CreatedAt - info.CreatedAt), 0f, null, null));
                gameObject.GetChild(StringTable.Get(-474653444)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474652697);
                gameObject.GetChild(StringTable.Get(-474654491)).GetChild(StringTable.Get(-474636089)).GetEventListener().onClick += new UIEventListener.VoidDelegate(this.OnEnergyRegenInfoClicked);
                // Duration and its gain are divided by 1000 for display, so 2500 becomes 2.5.
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652964)), string.Format(StringTable.Get(-474641905), info.Duration / 1000f), (nextLevelInfo.Duration - info.Duration) / 1000f, 0f, null, null));
                gameObject.GetChild(StringTable.Get(-474652964)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474652706);
                break;
            case 28L:
                // Type 28 always shows DPS, attack type and range rows, in every mode.
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652740)), info.Footprint.DPS.ToString(StringTable.Get(-474652790)), (float)(nextLevelInfo.Footprint.DPS - info.Footprint.DPS), 0f, null, null));
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652797)), info.Footprint.AttackType_String, 0f, 0f, null, null));
                list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653256)), string.Format(Localization.Get(StringTable.Get(-474652783)), info.Footprint.AttackTarget_String, (info.Footprint.DefaultAttackInfo.Range / 2).ToString(StringTable.Get(-474631807))), (float)((nextLevelInfo.Footprint.DefaultAttackInfo.Range - info.Footprint.DefaultAttackInfo.Range) / 2), 0f, null, null));
                // The attack preference row is added only when the attack info's Health is
                // non-zero.
                if (info.Footprint.DefaultAttackInfo.Health != 0)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474660798)), info.Footprint.AttackPreference_String, 0f, 0f, null, null));
                }
                break;
            default:
                if (this._building.Info.Footprint.IsArmyStation)
                {
                    if (this._city.state == CityBase.CityState.Spy)
                    {
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653444)), Player.Current.FormatSpyAmount(this._city.TotalTroopCount), 0f, 0f, null, null));
                    }
                    else
                    {
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653444)), this._city.TotalTroopCount.ToString(StringTable.Get(-474631807)), 0f, 0f, null, null));
                    }
                    gameObject.GetChild(StringTable.Get(-474653444)).GetChild<UILocalize>(StringTable.Get(-474642339)).key = StringTable.Get(-474653504);
                }
                break;
        }
        // Category rows come after the type rows. Only categories 1 and 2 add any.
        switch (info.Category)
        {
            case 1:
                switch (this._mode)
                {
                    case BuildingDialog2.DialogMode.Info:
                        // Category 1 adds the minimum level row in Info mode only.
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474660783)), info.Sprite.MinimumLevel.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Sprite.MinimumLevel - info.Sprite.MinimumLevel), 0f, StringTable.Get(-474654200), StringTable.Get(-474635837)));
                        break;
                }
                break;
            case 2:
                // Category 2 defenses add DPS in every mode. The attack details follow only in
                // Info mode.
                if (info.IsDefense)
                {
                    list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652740)), info.Footprint.DPS.ToString(StringTable.Get(-474652790)), (float)(nextLevelInfo.Footprint.DPS - info.Footprint.DPS), 0f, null, null));
                    if (this._mode == BuildingDialog2.DialogMode.Info)
                    {
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474652797)), info.Footprint.AttackType_String, 0f, 0f, null, null));
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474653256)), string.Format(Localization.Get(StringTable.Get(-474652783)), info.Footprint.AttackTarget_String, (info.Footprint.DefaultAttackInfo.Range / 2).ToString(StringTable.Get(-474631807))), (float)((nextLevelInfo.Footprint.DefaultAttackInfo.Range - info.Footprint.DefaultAttackInfo.Range) / 2), 0f, null, null));
                        if (info.Footprint.DefaultAttackInfo.Health != 0)
                        {
                            list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474660798)), info.Footprint.AttackPreference_String, 0f, 0f, null, null));
                        }
                    }
                }
                switch (this._mode)
                {
                    case BuildingDialog2.DialogMode.Info:
                        list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474660783)), info.Sprite.MinimumLevel.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Sprite.MinimumLevel - info.Sprite.MinimumLevel), 0f, StringTable.Get(-474651381), StringTable.Get(-474652368)));
                        break;
                }
                break;
        }
        // The Height row is shown in Upgrade mode only, and only when the current or next value is
        // non-zero.
        if (this._mode == BuildingDialog2.DialogMode.Upgrade && (info.Height != 0 || nextLevelInfo.Height != 0))
        {
            list.Add(this.SetStatRow(gameObject.GetChild(StringTable.Get(-474643746)), info.Height.ToString(StringTable.Get(-474631807)), (float)(nextLevelInfo.Height - info.Height), 0f, null, null));
        }
        // The first row sits at y -48, and each row moves the next one down.
        int offset = -48;
        for (int i = 0; i < list.Count; i++)
        {
            UnityEngine.Vector3 localPosition = list[i].transform.localPosition;
            localPosition.y = (float)offset;
            list[i].transform.localPosition = localPosition;
            string name = list[i].name;
            // The two limit rows and the group with this name take 80 units; every other row takes
            // 68.
            if (name == StringTable.Get(-474653239) || name == StringTable.Get(-474653232) || name == StringTable.Get(-474654220))
            {
                offset -= 80;
            }
            else
            {
                offset -= 68;
            }
        }
        // The widget height covers all rows plus a margin. Three 68-unit rows sit at -48, -116 and
        // -184, leaving offset -252 and a height of 240.
        component.height = -12 - offset;
        return component;
    }

    private UnityEngine.GameObject SetStatRow(UnityEngine.GameObject row, string text, float delta, float progress, string iconSprite, string barSprite)
    {
        // Activates the row first, so any row this method fills becomes visible.
        row.SetActive(true);
        UILabel label = row.GetChild<UILabel>(StringTable.Get(-474636078));
        UISlider slider = row.GetChild<UISlider>(StringTable.Get(-474624496));
        if (!string.IsNullOrEmpty(iconSprite))
        {
            // The icon goes on the row's own sprite if it has one, otherwise on a named child. A
            // null or empty iconSprite leaves the icon alone.
            UISprite sprite = row.GetComponent<UISprite>();
            if (sprite == null)
            {
                sprite = row.GetChild<UISprite>(StringTable.Get(-474635681));
            }
            if (sprite != null)
            {
                sprite.spriteName = iconSprite;
            }
        }
        if (slider != null)
        {
            // Clamped to 0..1, so a progress of 1.4 fills the bar and a negative one empties it.
            slider.value = UnityEngine.Mathf.Clamp01(progress);
            if (!string.IsNullOrEmpty(barSprite))
            {
                UISprite sprite = slider.foregroundWidget.GetComponent<UISprite>();
                if (sprite != null)
                {
                    sprite.spriteName = barSprite;
                }
            }
            // The bar fill is hidden in Upgrade mode, where rows show level values and gains
            // instead of a current amount.
            slider.foregroundWidget.gameObject.SetActive(this._mode != BuildingDialog2.DialogMode.Upgrade);
        }
        if (label != null)
        {
            // The gain is appended only for a positive delta in Upgrade mode. Otherwise the text
            // stands alone.
            if (delta > 0f && this._mode == BuildingDialog2.DialogMode.Upgrade)
            {
                // A delta within 0.0001 of its floor counts as whole. For example, 5.0 uses the
                // whole-number format, while 0.5 uses a fractional format chosen by whether the
                // building type is 17.
                if (Math.Abs((double)delta - Math.Floor((double)delta)) < 9.999999747378752E-05)
                {
                    label.text = string.Format(StringTable.Get(-474635994), text, delta);
                }
                else
                {
                    if (this._building.BuildingType == 17L)
                    {
                        label.text = string.Format(StringTable.Get(-474660806), text, delta);
                    }
                    else
                    {
                        label.text = string.Format(StringTable.Get(-474660857), text, delta);
                    }
                }
            }
            else
            {
                label.text = text;
            }
        }
        return row;
    }

    public static BuildingDialog2 CreateInfoDialog(CityBase city, Building building, int lightDismissLayer)
    {
        // Each factory passes mode, city, building and dismiss layer in the order
        // _InitializeDialog takes them, and all four use the same dialog prefab name.
        return Mineria.GUI.UIDialog.CreateDialog<BuildingDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474648890), new object[]
		{
			BuildingDialog2.DialogMode.Info,
			city,
			building,
			lightDismissLayer
		});
    }

    public static BuildingDialog2 CreateUpgradeDialog(CityBase city, Building building, int lightDismissLayer)
    {
        return Mineria.GUI.UIDialog.CreateDialog<BuildingDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474648890), new object[]
		{
			BuildingDialog2.DialogMode.Upgrade,
			city,
			building,
			lightDismissLayer
		});
    }

    public static BuildingDialog2 CreateRepairDialog(CityBase city, Building building, int lightDismissLayer)
    {
        return Mineria.GUI.UIDialog.CreateDialog<BuildingDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474648890), new object[]
		{
			BuildingDialog2.DialogMode.Repair,
			city,
			building,
			lightDismissLayer
		});
    }

    public static BuildingDialog2 CreateRepairAllDialog(CityBase city, int lightDismissLayer)
    {
        // The only factory that passes a null building, which selects the repair-all paths in the
        // capture handlers and cost widget.
        return Mineria.GUI.UIDialog.CreateDialog<BuildingDialog2>(GameViewHelper.GetRootObject(), StringTable.Get(-474648890), new object[]
		{
			BuildingDialog2.DialogMode.RepairAll,
			city,
			null,
			lightDismissLayer
		});
    }

    private void OnInfoClicked(UnityEngine.GameObject target)
    {
        // Opened by the info button that _InitializeDialog shows for some categories. It shows the
        // building's name and description.
        MessageDialog4.Create(this._building.Info.Name, this._building.Info.Description);
    }

    private void OnReferralCapResult(int result)
    {
        // Handler for ConfirmUpgrade's dialog. Any result other than 0 leaves the dialog open
        // without upgrading.
        if (result == 0)
        {
            this.UpgradeBuilding();
        }
    }

    private void InstantUpgrade()
    {
        // Runs when the gem message is dismissed. It buys the upgrade for the current player, then
        // closes.
        this._city.PurchaseUpgrade(Player.Current, this._building);
        base.CloseDialog();
    }

    private static void ShowRequirementInfo(UnityEngine.GameObject target)
    {
        // Static, so the cached delegate in _requirementInfoHandler is not tied to any one dialog
        // instance.
        MessageDialog4.Create(Localization.Get(StringTable.Get(-474643101)), Localization.Get(StringTable.Get(-474648424)));
    }

    private void OnEnergyInfoClicked(UnityEngine.GameObject target)
    {
        // Opened from the energy row's info button on type 7 buildings.
        MessageDialog4.Create(this._building.Info.Name, Localization.Get(StringTable.Get(-474660640)));
    }

    private void OnEnergyRegenInfoClicked(UnityEngine.GameObject target)
    {
        // Opened from the energy row's info button on type 17 buildings.
        MessageDialog4.Create(this._building.Info.Name, Localization.Get(StringTable.Get(-474660668)));
    }
}
