/*
 * Builds a grid of panels, one for each building whose first level belongs to the category passed
 * as the dialog tag. Each panel shows name, prefab, build time, up to two cost slots, and a space
 * or count limit. Panels the main city cannot build are grayed, and the grid is sorted by
 * MaxLevel. Clicking a panel asks the main city to construct the building near the screen centre
 * and closes the host dialog on success; clicking the badge shows the building description. On
 * close, pending stock for the category is turned into city items, and the back action rebuilds
 * the dialog with the same category.
 */
using System;

using UnityEngine;

using Mineria.GUI;

/// <summary>
/// Dialog that lists the buildings of one category that the main city can build.
/// </summary>
public sealed partial class CityBuildingDialog : ControlGridDialog
{
    /// <summary>
    /// Category index taken from the creation tag. It selects the title, the badge behaviour, the
    /// limit rule and which stock _DestroyDialog converts.
    /// </summary>
    int _category;
    /// <summary>
    /// Counter on a header child. In categories 1, 2 and 4 every panel overwrites its count, so the
    /// value from the last panel stands.
    /// </summary>
    BadgeCounter _badgeCounter;

    public override IHostedDialogBackAction BackAction
    {
        get
        {
            // A new back action is built on each access; it rebuilds this dialog through
            // _RecreateDialog.
            return new SimpleGoBackAction(_RecreateDialog, GetType());
        }
    }

    /// <summary>
    /// Returns the panel that shows the building with the given id, or null.
    /// </summary>
    public ContinentInfoPanel FindControlByBuildingId(int buildingId)
    {
        ContinentInfoPanel result = null;
        // Linear scan over the grid controls: the first panel whose selection has this id wins,
        // and panels without a selection are skipped.
        for (int i = 0; i < controls.Count; i++)
        {
            ContinentInfoPanel panel = controls[i] as ContinentInfoPanel;
            if (panel != null && panel.GetSelection() != null && panel.GetSelection().Id == buildingId)
            {
                result = panel;
                break;
            }
        }
        return result;
    }

    protected override void _InitializeBadges(GameObject prefab, object tag)
    {
        cellSize = new Vector2(576f, 576f);
        stretchCells = true;
        isLocked = true;
        hasResourceHeader = true;
        layoutMode = GridLayoutMode.Grid;

        _badgeCounter = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, new object[] { StringTable.igx(-474628087), StringTable.igx(-474635332), StringTable.igx(-474635757) }));
        // The tag must be a boxed int; a tag of any other type makes this cast throw.
        _category = (int)tag;

        // Categories other than 0, 1, 2 and 4 keep the default title.
        switch (_category)
        {
            case 0:
                SetTitle(Localization.Get(StringTable.igx(-474660680)));
                break;
            case 2:
                SetTitle(Localization.Get(StringTable.igx(-474660729)));
                break;
            case 1:
                SetTitle(Localization.Get(StringTable.igx(-474632360)));
                break;
            case 4:
                SetTitle(Localization.Get(StringTable.igx(-474660511)));
                break;
        }

        string numberFormat = StringTable.igx(-474631807);

        // Only the first level of each table entry is considered, and its Category decides whether
        // a panel is made.
        for (int i = 0; i < FormationTable.Current.Levels.Length; i++)
        {
            // A new context per panel lets each click handler capture that panel's building info.
            BuildingClickContext context = new BuildingClickContext();
            context.owner = this;
            context.buildingInfo = FormationTable.Current.Levels[i][0];
            if (context.buildingInfo.Category != _category)
            {
                continue;
            }

            MapObjectData info = context.buildingInfo;
            CityBase city = Player.Current.MainCity;

            ContinentInfoPanel panel = new ContinentInfoPanel(prefab);
            panel.SetSelection(info);
            panel.SetLabelText(info.Name);
            panel.SetPrefab(info.Stats.PrefabForCurrentVersion);
            panel.GetSubtitleLabel().text = TextHelper.FormatSeconds((float)info.Sprite.Tokens);
            MineriaExtensions.GetEventListener(panel.UIObject).onClick = context.OnBuildingClicked;

            // Categories 1 and 4 hide the info badge; all other categories make it open the
            // description.
            switch (_category)
            {
                case 4:
                case 1:
                    panel.GetBadge().SetActive(false);
                    break;
                default:
                    MineriaExtensions.GetEventListener(panel.GetBadge()).onClick = context.OnInfoBadgeClicked;
                    break;
            }

            // Only category 0 sets a header badge count. A non-zero count later keeps the
            // count/limit title hidden.
            if (_category == 0)
            {
                panel.header.SetBadgeCount(ResourceStock.Current.GetCityCount(city, info.Id));
            }

            // The gem cost defaults to the building's fixed cost. Ids 56 and 57 use the city's
            // next builder or sage cost instead.
            long gemCost = info.Sprite.FixedCost;
            switch (info.Id)
            {
                case 56:
                    gemCost = city.NextBuilderCost;
                    break;
                case 57:
                    gemCost = city.NextSageCost;
                    break;
            }

            // Costs fill slots in the order gems, gold, crystal, mithril; zero costs take no slot
            // and a cost beyond the last slot is dropped. Example: gem 0, gold 500 and crystal 200
            // put gold in slot 0 and crystal in slot 1, giving slotCount 2.
            int slotCount = 0;
            slotCount = _AddCostSlot(panel, slotCount, gemCost, Player.Current.Gem, StringTable.igx(-474646382));
            slotCount = _AddCostSlot(panel, slotCount, info.Sprite.Gold, city.GoldAvailable, StringTable.igx(-474651170));
            slotCount = _AddCostSlot(panel, slotCount, info.Sprite.Crystal, city.CrystalAvailable, StringTable.igx(-474651160));
            slotCount = _AddCostSlot(panel, slotCount, info.Sprite.Mithril, city.MithrilAvailable, StringTable.igx(-474651151));

            var slots = panel.GetSlots();
            // A single cost is placed at x 40; two costs are spread to x −80 and 160. Any other
            // count leaves the slots as they are.
            switch (slotCount)
            {
                case 0:
                    slots[0].GetGameObject().SetActive(false);
                    slots[1].GetGameObject().SetActive(false);
                    break;
                case 1:
                    slots[0].GetGameObject().SetActive(true);
                    slots[0].GetGameObject().transform.localPosition = new Vector3(40f, 24f, 0f);
                    slots[1].GetGameObject().SetActive(false);
                    break;
                case 2:
                    slots[0].GetGameObject().SetActive(true);
                    slots[0].GetGameObject().transform.localPosition = new Vector3(-80f, 24f, 0f);
                    slots[1].GetGameObject().SetActive(true);
                    slots[1].GetGameObject().transform.localPosition = new Vector3(160f, 24f, 0f);
                    break;
            }

            // Hidden by default; only the default-category branch below may show it again.
            panel.GetTitleLabel().gameObject.SetActive(false);

            int count;
            int limit;
            // For categories 4, 2 and 1, count is the space the building takes and limit is the
            // city's space of that kind. Other categories compare active buildings of this id,
            // plus one, with the city hall's limit for the id.
            switch (info.Category)
            {
                case 4:
                    count = info.Sprite.MinimumLevel;
                    limit = city.DecorationBuildingSpace;
                    _ShowBuildingSpace(panel, count, limit, StringTable.igx(-474660538), numberFormat);
                    _badgeCounter.SetBadgeCount(ResourceStock.Current.GetTokenCount(city));
                    break;
                case 2:
                    count = info.Sprite.MinimumLevel;
                    limit = city.DefenseBuildingSpace;
                    _ShowBuildingSpace(panel, count, limit, StringTable.igx(-474651381), numberFormat);
                    _badgeCounter.SetBadgeCount(ResourceStock.Current.GetGemCount(city));
                    break;
                case 1:
                    count = info.Sprite.MinimumLevel;
                    limit = city.ResourceBuildingSpace;
                    _ShowBuildingSpace(panel, count, limit, StringTable.igx(-474654200), numberFormat);
                    _badgeCounter.SetBadgeCount(ResourceStock.Current.GetCoinCount(city));
                    break;
                default:
                    count = city.CountActiveBuildings(info.Id);
                    limit = city.CityHall.Info.GetLevelValue(info.Id);
                    // The count/limit text appears only when a limit exists and the header badge
                    // count is zero, and it shows the count before the increment.
                    if (limit > 0 && panel.header.GetBadgeCount() == 0)
                    {
                        panel.GetTitleLabel().gameObject.SetActive(true);
                        panel.GetTitleLabel().text = string.Format(StringTable.igx(-474635017), count, limit);
                    }
                    // Incremented so the check below asks whether one more building fits. Example:
                    // 3 built with limit 3 gives count 4, so the panel is grayed and its count
                    // label turns red.
                    count++;
                    // The header space indicator is hidden for these categories.
                    MineriaExtensions.GetChild(DialogObject, new object[] { StringTable.igx(-474628087), StringTable.igx(-474635332) }).SetActive(false);
                    break;
            }

            // Within the limit, the city's own condition check decides; over the limit, the count
            // label turns red. In both cases a failed check grays the panel.
            bool canBuild = count <= limit;
            if (canBuild)
            {
                canBuild = city.CheckSelfCondition(info.Sprite.Bonus, info.Sprite.Reward);
            }
            else
            {
                panel.GetCountLabel().color = Color.red;
            }
            MineriaExtensions.Grayscale(panel.UIObject, !canBuild);
            controls.Add(panel);
        }

        // Sorting runs after every panel is added and orders them by ascending MaxLevel.
        controls.Sort(_CompareByMaxLevel);
    }

    /// <summary>
    /// Shows a cost in the next free slot of the panel and returns the new slot count.
    /// </summary>
    private static int _AddCostSlot(ContinentInfoPanel panel, int slot, long amount, long available, string spriteName)
    {
        // Non-positive amounts and a full panel return the slot index unchanged, so the caller's
        // counter does not advance.
        if (amount <= 0L || slot >= panel.GetSlots().Length)
        {
            return slot;
        }

        UILabel label = panel.GetSlots()[slot].GetLabel();
        label.text = amount.ToString(StringTable.igx(-474631807));
        // An amount above what is available turns the label orange; this method never sets the
        // colour back.
        if (amount > available)
        {
            label.color = GameViewHelper.GetOrangeColor();
        }
        panel.GetSlots()[slot].GetSprite().spriteName = spriteName;
        return slot + 1;
    }

    /// <summary>
    /// Shows the space a building takes and the space the city has left.
    /// </summary>
    private void _ShowBuildingSpace(ContinentInfoPanel panel, int size, int space, string spriteName, string numberFormat)
    {
        // A size of zero leaves the count label and icon untouched, but the header indicator is
        // still shown with the city's space.
        if (size > 0)
        {
            panel.GetCountLabel().text = size.ToString(numberFormat);
            panel.GetIcon().spriteName = spriteName;
            panel.GetIcon().gameObject.SetActive(true);
        }
        MineriaExtensions.GetChild(DialogObject, new object[] { StringTable.igx(-474628087), StringTable.igx(-474635332) }).SetActive(true);
        MineriaExtensions.GetChild<UISprite>(DialogObject, new object[] { StringTable.igx(-474628087), StringTable.igx(-474635332), StringTable.igx(-474635681) }).spriteName = spriteName;
        MineriaExtensions.GetChild<UILabel>(DialogObject, new object[] { StringTable.igx(-474628087), StringTable.igx(-474635332), StringTable.igx(-474624785) }).text = space.ToString(numberFormat);
    }

    protected override void _DestroyDialog()
    {
        // Before teardown, a positive pending count for the category is converted. Category 0
        // converts other items, category 2 item 11, category 1 item 1 and category 4 item 30. The
        // badge counter is destroyed before the base teardown runs.
        switch (_category)
        {
            case 0:
                if (ResourceStock.Current.GetOtherCount(Player.Current.MainCity) > 0)
                {
                    ResourceStock.Current.AddOtherItems(Player.Current.MainCity);
                }
                break;
            case 2:
                if (ResourceStock.Current.GetGemCount(Player.Current.MainCity) > 0)
                {
                    ResourceStock.Current.AddCityItem(Player.Current.MainCity, 11);
                }
                break;
            case 1:
                if (ResourceStock.Current.GetCoinCount(Player.Current.MainCity) > 0)
                {
                    ResourceStock.Current.AddCityItem(Player.Current.MainCity, 1);
                }
                break;
            case 4:
                if (ResourceStock.Current.GetTokenCount(Player.Current.MainCity) > 0)
                {
                    ResourceStock.Current.AddCityItem(Player.Current.MainCity, 30);
                }
                break;
        }
        ResourceHelper.DestroyAndClear<BadgeCounter>(ref _badgeCounter);
        base._DestroyDialog();
    }

    /// <summary>
    /// Creates the dialog for the given building category and hosts it.
    /// </summary>
    public static CityBuildingDialog ShowDialog(IHostingDialog parentDialog, int category)
    {
        // The category travels as the creation tag and reaches _InitializeBadges.
        CityBuildingDialog dialog = UIDialog.CreateDialog<CityBuildingDialog>(parentDialog, StringTable.igx(-474656287), category);
        parentDialog.HostDialog(dialog);
        return dialog;
    }

    /// <summary>
    /// Creates this dialog again with the same category.
    /// </summary>
    private IHostedDialog _RecreateDialog(IHostingDialog parentDialog, IHostedDialog previous)
    {
        // Unlike ShowDialog, this returns the new dialog without calling HostDialog.
        return UIDialog.CreateDialog<CityBuildingDialog>(parentDialog, StringTable.igx(-474656287), _category);
    }

    private static int _CompareByMaxLevel(UIControl first, UIControl second)
    {
        // Both controls are cast without null checks, so every grid control must be a
        // ContinentInfoPanel that has a selection.
        ContinentInfoPanel firstPanel = first as ContinentInfoPanel;
        ContinentInfoPanel secondPanel = second as ContinentInfoPanel;
        return firstPanel.GetSelection().MaxLevel.CompareTo(secondPanel.GetSelection().MaxLevel);
    }

    private sealed partial class BuildingClickContext
    {
        /// <summary>
        /// Set once per panel in _InitializeBadges; owner is used to reach the host dialog for
        /// closing.
        /// </summary>
        internal MapObjectData buildingInfo;
        internal CityBuildingDialog owner;

        /// <summary>
        /// Places the building at the grid point under the screen centre (the city searches
        /// outward from there for a free spot) and closes the dialog once it is placed.
        /// </summary>
        internal void OnBuildingClicked(GameObject target)
        {
            // Screen centre in pixels, for example (960, 540) on a 1920×1080 screen, converted to
            // grid coordinates and floored to whole cells.
            Vector2 centre = ScreenGeometry.ScreenToGridPosition(GameViewHelper.GetCamera(), new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            if (Player.Current.MainCity.Construct(buildingInfo.Id, Mathf.FloorToInt(centre.x), Mathf.FloorToInt(centre.y)))
            {
                // If Construct returns false, the dialog stays open.
                owner.Host.Dialog.CloseDialog();
            }
        }

        internal void OnInfoBadgeClicked(GameObject target)
        {
            // Shows the building's name and description in a message dialog.
            MessageDialog4.Create(buildingInfo.Name, buildingInfo.Description);
        }
    }
}
