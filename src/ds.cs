/*
 * Game-side UI and entity code: a purchase receipt record, a defense repair button, the guild
 * donation popup, a server clock label, a debug teleport dialog, a quit-on-error helper and an
 * abstract map unit. The donation popup builds a button for each requirement of guild technology 0
 * whose kind is 0 to 3; each press deducts resources locally and adds to running totals, and
 * disposing the popup commits the pressed ids to the server, rolling the local changes back if the
 * reply fails. MapUnit finds a grid path shifted by the view offset, then walks it one waypoint at
 * a time, with OnArrive triggering each next leg.
 */
using System;
using System.Collections.Generic;

using SH.Scene;

using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;

public sealed class PurchaseReceipt3
{
    [StringKey("productIdentifier")] public string ProductId;
    [StringKey("transactionIdentifier")] public string TransactionId;
    [StringKey("base64EncodedTransactionReceipt")] public string ReceiptData;
    /// <summary>
    /// Starts at 1 unless another value is assigned.
    /// </summary>
    [StringKey("quantity")] public int Quantity = 1;
}

public class DefenseRepairButton : ClickableControl
{
    public DefenseRepairButton(UnityEngine.GameObject bt, BuildingDialog dialog) : base("GUI_NewPurchaseGrid", bt, dialog) { }

    protected override bool CanActivate()
    {
        // Enabled only for a defense building whose source data has State 1, whose target has
        // state 0, and whose current health is below the footprint's full health.
        return GetSourceData() != null && GetSourceData().State == 1L && GetSourceData().Info.IsDefense && ResolveTarget().state == 0 && GetSourceData().Health < GetSourceData().Info.Footprint.Health;
    }

    protected override void OnActivated()
    {
        // Opens the repair dialog on the controller's light-dismiss layer with the same target and
        // source data that CanActivate checked.
        controller.ShowDialog(BuildingDialog2.CreateRepairDialog(ResolveTarget(), GetSourceData(), controller.LightDismissLayer));
    }
}

public sealed class DonationDialog : AnchoredPopupDialog
{
    private GuildData guildDonation;
    private List<int> selectedDonation;
    /// <summary>
    /// Running totals of crystal, mithril, gold and gems deducted by presses in this popup;
    /// UpdateModel refunds them if the server rejects the batch.
    /// </summary>
    private long selectureDonate;
    private long selectureMith;
    private long selectureGold;
    private long selectureGem;
    /// <summary>
    /// Donation value moved into the technology's experience on dispose, kept so UpdateModel can
    /// subtract it again.
    /// </summary>
    private long currentGuildDonation;
    private Guild currentGuild;
    private SkillProgress guildSelf;
    /// <summary>
    /// LastGuildDonation as it was on open, restored on failure.
    /// </summary>
    private DateTime lastGuildDonation;
    /// <summary>
    /// Presses left; each successful press takes one, and at 0 Donate shows the cooldown error
    /// instead.
    /// </summary>
    private int donationCap;

    public DonationDialog() { }

    protected void _InitializeDialog(UnityEngine.Rect rect, GuildData target)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        guildDonation = target;
        lastGuildDonation = Player.Current.LastGuildDonation;
        // One entry per successful press, duplicates included; its count drives both the server
        // request and the cooldown time math on dispose.
        selectedDonation = new List<int>();
        currentGuild = guildDonation.OwningGuild();
        donationCap = Player.Current.GuildDonationCap;

        var temp = currentGuild.GetTechnology(0);
        var template = temp.Info;
        var itemList = new List<AnchoredPopupDialog.ButtonSpec>();
        // Requirement kinds 0 to 3 map to crystal, mithril, gold and gem buttons; any other kind
        // hits the default continue and gets no button. Each lambda captures the loop-local info,
        // so every button fills and donates its own record.
        for (int i = 0; i < template.Requirements.Length; ++i)
        {
            var info = template.Requirements[i];
            switch (info.secondValue)
            {
                case 0:
                    {
                        itemList.Add(new AnchoredPopupDialog.ButtonSpec()
                        {
                            ObjectPath = "Crystal_DonateButton",
                            OnFound = new ValueCallback<UnityEngine.GameObject>(go => FillDonation(go, info)),
                            OnPressed = () => Donate(info)
                        });
                        break;
                    }
                case 1:
                    {
                        itemList.Add(new AnchoredPopupDialog.ButtonSpec()
                        {
                            ObjectPath = "Mith_DonateButton",
                            OnFound = new ValueCallback<UnityEngine.GameObject>(go => FillDonation(go, info)),
                            OnPressed = () => Donate(info)
                        });
                        break;
                    }
                case 2:
                    {
                        itemList.Add(new AnchoredPopupDialog.ButtonSpec()
                        {
                            ObjectPath = "Gold_DonateButton",
                            OnFound = new ValueCallback<UnityEngine.GameObject>(go => FillDonation(go, info)),
                            OnPressed = () => Donate(info)
                        });
                        break;
                    }
                case 3:
                    {
                        itemList.Add(new AnchoredPopupDialog.ButtonSpec()
                        {
                            ObjectPath = "Gem_DonateButton",
                            OnFound = new ValueCallback<UnityEngine.GameObject>(go => FillDonation(go, info)),
                            OnPressed = () => Donate(info)
                        });
                        break;
                    }
                default:
                    continue;
            }
        }
        // Lays out the created buttons with the arrow on the left; UpdateDonation then shows the
        // starting cap message.
        LayoutPopup(rect, CreateButtons(DialogObject, itemList.ToArray()), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Left);
        UpdateDonation();
    }

    private void Donate(CounterRecord info)
    {
        // A press with no cap left only shows the cooldown error and changes nothing.
        if (donationCap > 0)
        {
            switch (info.secondValue)
            {
                case 0:
                    // An unaffordable press returns before the cap is spent, e.g. cap 3, cost
                    // 1000, 2500 crystal available: two presses leave 500 and cap 1, the third
                    // shows the resource error and cap stays 1.
                    if (Player.Current.MainCity.CrystalAvailable >= info.thirdValue)
                    {
                        Player.Current.MainCity.Crystal -= info.thirdValue;
                        selectureDonate += info.thirdValue;
                    }
                    else
                    {
                        MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
                        return;
                    }
                    break;
                case 1:
                    if (Player.Current.MainCity.MithrilAvailable >= info.thirdValue)
                    {
                        Player.Current.MainCity.Mithril -= info.thirdValue;
                        selectureMith += info.thirdValue;
                    }
                    else
                    {
                        MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
                        return;
                    }
                    break;
                case 2:
                    if (Player.Current.MainCity.GoldAvailable >= info.thirdValue)
                    {
                        Player.Current.MainCity.Gold -= info.thirdValue;
                        selectureGold += info.thirdValue;
                    }
                    else
                    {
                        MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_RESOURCE);
                        return;
                    }
                    break;
                case 3:
                    // Gems are checked on the player rather than the main city and report a
                    // gem-specific error.
                    if (Player.Current.Gem >= info.thirdValue)
                    {
                        Player.Current.Gem -= info.thirdValue;
                        selectureGem += info.thirdValue;
                    }
                    else
                    {
                        MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
                        return;
                    }
                    break;
            }
            // Reached only after a successful deduction: spends one press, raises the guild's
            // pending donation by fourthValue and records firstValue as the donated id.
            donationCap -= 1;
            guildDonation.CurrentDonation(guildDonation.DonationValue() + info.fourthValue);
            selectedDonation.Add(info.firstValue);
            UpdateDonation();
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_DONATION_IN_COOLDOWN);
        }
    }

    private void FillDonation(UnityEngine.GameObject gameObject, CounterRecord info)
    {
        // Cost is shown with thousands separators, e.g. 12500 becomes "12,500"; the star label
        // shows fourthValue.
        gameObject.GetChild<UILabel>("Cost").text = info.thirdValue.ToString("#,##0");
        gameObject.GetChild<UILabel>("Star_Num").text = Localization.Format("Gift_Donate_Dialog_Crystal_Mith_Num", new object[] { info.fourthValue });

        // Adds a press-and-hold component targeting the button itself, with threshold 0.5 and
        // interval 0.1.
        var press = gameObject.AddComponent<Mineria.GUI.PressAndHold>();
        press.Target = gameObject;
        press.Threshold = 0.5f;
        press.Interval = 0.1f;
    }

    private void UpdateDonation()
    {
        // Shows the remaining cap against MaxNotifications, then hands the same text to the guild
        // data's string overload of CurrentDonation.
        SetMessage(Localization.Format("Donate_Cooldown", new object[] { donationCap, GameSettings2.Current.MaxNotifications }));
        guildDonation.CurrentDonation(GetMessage());
    }

    private void UpdateModel()
    {
        // Undoes the local effects of the batch: removes the experience added on dispose
        // (guildSelf is set only when something was donated), refunds all four totals and restores
        // the donation time captured on open.
        if (guildSelf != null)
            guildSelf.experience -= currentGuildDonation;
        Player.Current.Gem += selectureGem;
        Player.Current.MainCity.Crystal += selectureDonate;
        Player.Current.MainCity.Mithril += selectureMith;
        Player.Current.MainCity.Gold += selectureGold;
        Player.Current.LastGuildDonation = lastGuildDonation;
    }

    private void ShowMessageBox()
    {
        List<string> contributionsList = new List<string>();
        // Collects one phrase per nonzero total in the order gem, crystal, mithril, gold;
        // Java-style placeholders are converted before string.Format.
        if (selectureGem > 0)
        {
            contributionsList.Add(string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_GEM")), selectureGem));
        }
        if (selectureDonate > 0)
        {
            contributionsList.Add(string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_CRYSTAL")), selectureDonate));
        }
        if (selectureMith > 0)
        {
            contributionsList.Add(string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_MITH")), selectureMith));
        }
        if (selectureGold > 0)
        {
            contributionsList.Add(string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_GOLD")), selectureGold));
        }
        // One phrase is used as is; two or three are first joined through the double or triple
        // template, and the result fills the success message.
        switch (contributionsList.Count)
        {
            case 1:
                MessageDialog2.ShowMessage(Localization.Format("GUILD_DONATE_SUCCESS", new object[] { contributionsList[0] }));
                break;
            case 2:
                MessageDialog2.ShowMessage(Localization.Format("GUILD_DONATE_SUCCESS", new object[]
                {
                    string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_SUCCESS_DOUBLE")), contributionsList[0], contributionsList[1])
                }));
                break;
            case 3:
                MessageDialog2.ShowMessage(Localization.Format("GUILD_DONATE_SUCCESS", new object[]
                {
                    string.Format(Mineria.GUI.LocalizedStringPhrase.JavaFormatToCSharp(Localization.Get("GUILD_DONATE_SUCCESS_TRIPLE")), contributionsList[0], contributionsList[1], contributionsList[2])
                }));
                break;
        }
    }

    protected override void _DisposeInternal()
    {
        // Commits only if at least one press succeeded; closing without presses sends nothing.
        if (selectedDonation.Count > 0)
        {
            guildSelf = currentGuild.GetTechnology(0);
            // Moves the pending donation value into technology 0's experience and zeroes the
            // pending value, keeping the amount for rollback.
            currentGuildDonation = guildDonation.DonationValue();
            guildSelf.experience += currentGuildDonation;
            guildDonation.CurrentDonation(0);
            // The new donation time is LastGuildDonation plus one poll interval per press, but
            // never earlier than now minus the unused presses' worth of intervals. E.g.
            // MaxNotifications 5, interval 600, 2 presses: the floor is now minus 1800 s, the
            // candidate is last plus 1200 s, and a donation a day old is lifted to the floor.
            var beginTime = ServerClock.GetServerNow().AddSeconds((GameSettings2.Current.MaxNotifications - selectedDonation.Count) * GameSettings2.Current.PollIntervalSeconds * -1);
            var donationTime = Player.Current.LastGuildDonation.AddSeconds(GameSettings2.Current.PollIntervalSeconds * selectedDonation.Count);
            if (donationTime < beginTime)
            {
                donationTime = beginTime;
            }
            Player.Current.LastGuildDonation = donationTime;
            // Sends the pressed ids with version 0 and routes the reply to Response through a
            // deferred handler.
            new ResourceRequest938().WithRequest(new ProfileUpdateRequest()
            {
                Version = 0,
                Ids = selectedDonation.ToArray(),
            }).SetDeferredHandler(Response);
        }
        // The cast selects the string overload and clears the message text on every close, whether
        // or not anything was sent.
        guildDonation.CurrentDonation((string)null);
        base._DisposeInternal();
    }

    public static DonationDialog Open(UnityEngine.Rect rect, GuildData target)
    {
        // Creates the dialog under the game view's root object, passing rect and target along with
        // the dialog name.
        return UIDialog.CreateDialog<DonationDialog>(GameViewHelper.GetRootObject(), "Guild Donation", rect, target);
    }

    private void Response(PlayerSyncResponse pu, ManagedSocket req)
    {
        // On success the server's time replaces the locally computed donation time and the summary
        // is shown; on failure UpdateModel reverts resources, experience and time.
        if (BaseResponse.SUCCESS(pu))
        {
            Player.Current.LastGuildDonation = pu.ServerTime;
            ShowMessageBox();
        }
        else
        {
            UpdateModel();
        }
    }
}

////////////////////////////////////////////////////////////////////////////////
// Server Time
public sealed class ServerTimeLabel : DisposableObject, IUpdatable
{
    private UILabel timeDisplay;

    public ServerTimeLabel(UILabel display)
    {
        timeDisplay = display;
        // Fills the label once right away so it is not blank until the first per-second callback.
        OnUpdate();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
    }

    public void OnUpdate()
    {
        // Shows server now converted to UTC and shifted by GameSettings.LogLevel hours.
        timeDisplay.text = TextHelper.FormatLocalized("Var_Server_Time", new object[] { ServerClock.GetServerNow().ToUniversalTime().AddHours(GameSettings.LogLevel) });
    }

    protected override void _DisposeInternal()
    {
        // Unregisters from the same Second stage used at construction.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
    }
}

public sealed class DebugTeleportDialog : UIDialog
{
    private UIInput mapIndex;
    private UIInput mapX;
    private UIInput mapY;

    public DebugTeleportDialog() { }

    protected void _InitializeDialog(Continent data)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        _position = Mineria.GUI.UIDialog.DefaultPosition.Upper;
        mapIndex = DialogObject.GetChild<UIInput>("Map ID");
        mapX = DialogObject.GetChild<UIInput>("X");
        mapY = DialogObject.GetChild<UIInput>("Y");
        // X and Y come back from PlayerPrefs, empty if never saved; the map id starts at the given
        // continent's KingdomId.
        mapX.value = UnityEngine.PlayerPrefs.GetString("DEBUG_MAP_X", string.Empty);
        mapY.value = UnityEngine.PlayerPrefs.GetString("DEBUG_MAP_Y", string.Empty);
        mapIndex.value = data.KingdomId.ToString();
        DialogObject.GetEventListener("goto").onClick = SetLocation;
    }

    protected override void _DestroyDialog()
    {
        // Saves the typed X and Y before the base teardown so the next open shows them again.
        UnityEngine.PlayerPrefs.SetString("DEBUG_MAP_X", mapX.value);
        UnityEngine.PlayerPrefs.SetString("DEBUG_MAP_Y", mapY.value);
        UnityEngine.PlayerPrefs.Save();
        base._DestroyDialog();
    }

    public static DebugTeleportDialog Show(Continent data)
    {
        return CreateDialog<DebugTeleportDialog>(GameViewHelper.GetRootObject(), "Goto Location", data);
    }

    private void SetLocation(UnityEngine.GameObject button)
    {
        int mapNum;
        int x;
        int y;
        // All three fields must parse as integers; then the first non-system continent with that
        // KingdomId and a coordinate inside 0 to width-1 and 0 to height-1 gets focus, e.g. width
        // 512 accepts x 511 but not 512. A parse failure or no match ends in the invalid-values
        // notice.
        if (int.TryParse(mapX.value, out x) && int.TryParse(mapY.value, out y) && int.TryParse(mapIndex.value, out mapNum))
        {
            for (int i = 0; i < WorldMap.Current.Continents.Length; i++)
            {
                if (!WorldMap.Current.Continents[i].IsSystem && WorldMap.Current.Continents[i].KingdomId == mapNum && 0 <= x && x < WorldMap.Current.Continents[i].ContinentWidth && 0 <= y && y < WorldMap.Current.Continents[i].ContinentHeight)
                {
                    MainScene.FocusTileAt(WorldMap.Current.Continents[i], new UnityEngine.Vector2(x, y));
                    return;
                }
            }
        }
        MessageDialog2.ShowNotice(Localization.Get("Error_Invalid_Map_Values"));
    }
}

////////////////////////////////////////////////////////////////////////////////
// Hard Stops
public sealed partial class ErrorDialogHelper
{
    public static void ShowErrorAndQuit(string title, string description)
    {
        var context = new ErrorDialogContext();
        // Offers a single exit button; pressing it closes the dialog, and the close handler then
        // quits the application.
        context.dialog = ConfirmDialog2.CreateDialog(GameViewHelper.GetRootObject(), title, description, BadgeControl.CreateOptions(new string[] { Localization.Get("HardStop_Exit") }, BadgeControl.BadgeKind.Button), UIDialog.BackgroundMode.BlockedAndTopLevel);
        context.dialog.AddSelectionHandler(new ConfirmDialog2.DialogCallback(context.OnDialogResult));
        context.dialog.OnDialogClosed += QuitApplication;
    }

    private static void QuitApplication(UIDialog dialog)
    {
        UnityEngine.Application.Quit();
    }

    private sealed partial class ErrorDialogContext
    {
        /// <summary>
        /// Held so OnDialogResult can close the dialog it was registered on.
        /// </summary>
        internal ConfirmDialog2 dialog;

        /// <summary>
        /// The only button closes the dialog, which quits.
        /// </summary>
        internal void OnDialogResult(int buttonIndex)
        {
            dialog.CloseDialog();
        }
    }
}

////////////////////////////////////////////////////////////////////////////////
// Entities
////////////////////////////////////////////////////////////////////////////////
public abstract class MapUnit : ObservableEntity, IArmyUnit, System.ComponentModel.INotifyPropertyChanged, IPositionable
{
    protected int UnitTypeId;
    protected PrefabEntry MapViewInfo;
    protected UnitStats UnitInfo;
    protected CityBase MapView;
    protected System.DateTime LastActionTime;
    protected bool SelectedFlag;
    protected Fix64 HealthValue;
    protected UnitAction CurrentAction;
    protected IPositionable CurrentTarget;
    protected float ArrivalTimestamp;
    protected Fix64Point CurrentPosition;
    protected System.Collections.Generic.List<Fix64Point> Waypoints;
    protected int SpeedOverride;

    public abstract bool CanMove();

    /// <summary>
    /// Subscribers to this unit's events; disposed together with the unit.
    /// </summary>
    protected DisposableEvent Listeners = new DisposableEvent();

    public MapUnit(CityBase arena, int sideIndex)
    {
        // Reads visual and hero template from the arena tile at (sideIndex, 0); the unit starts
        // idle with zero health and no target, and has no waypoints until FindPath succeeds.
        var army = arena.GetTile(sideIndex, 0);
        UnitTypeId = sideIndex;
        MapViewInfo = army.visual;
        UnitInfo = army.heroTemplate;
        MapView = arena;

        SelectedFlag = false;
        CurrentAction = UnitAction.Idle;
        HealthValue = Fix64.Zero;
        CurrentTarget = null;
        ArrivalTimestamp = 0f;
        LastActionTime = System.DateTime.UtcNow;
    }

    public void Subscribe(UnitEventHandler handler)
    {
        Listeners.Register(handler);
    }

    public void Unsubscribe(UnitEventHandler handler)
    {
        Listeners.Unregister(handler);
    }

    #region IArmyUnit
    /// <summary>
    /// The name is built from the object's hash code; level, amounts and most flags are fixed
    /// values.
    /// </summary>
    public string UnitName { get { return string.Format("Unit_Temp_Merc_{0}", GetHashCode()); } }
    public int UnitType { get { return MarchCommandFactory.ToEnemyUnitId(UnitTypeId); } }
    public int UnitLevel { get { return 1; } }
    public int UnitAmount { get { return 0; } }
    public int AliveUnitAmount { get { return 0; } }
    public OwnerKind OwnerType { get { return OwnerKind.Defender; } }
    public PrefabEntry ArmyViewInfo { get { return MapViewInfo; } }
    public UnitStats ArmyUnitInfo { get { return UnitInfo; } }
    public bool IsInvincible { get { return false; } }
    public bool IsUpgrading { get { return false; } }
    public bool HasStationedUnits { get { return false; } }
    public IArmyUnit Opponent { get { return null; } }
    /// <summary>
    /// The setter ignores the value, so selection cannot be changed through this property.
    /// </summary>
    public bool IsSelected { get { return SelectedFlag; } set { return; } }
    public bool IsShielded { get { return false; } }
    public Fix64 Health { get { return HealthValue; } }
    public long Capacity { get { return 0; } }
    public float Honor { get { return 0; } }
    public bool ShowArmyCampOnIdle { get { return false; } }
    public bool ShowLoadingCircle { get { return false; } }
    public LootRecord BuildingData { get { return null; } }
    public Emblem GuildCoA { get { return null; } }
    public UnitAction Action { get { return CurrentAction; } }
    public IPositionable Target { get { return CurrentTarget; } }
    public float ArrivalTime { get { return ArrivalTimestamp; } }
    public void ApplyDamage(Fix64 damage, int fromSlot) { }
    public void OnArrive()
    {
        // Advances only while walking and once the game clock has reached the computed arrival
        // time.
        if (Action == UnitAction.Walk && ArrivalTime <= ServerClock.GetGameTime())
        {
            AdvanceWaypoint();
        }
    }
    #endregion IArmyUnit

    #region IPositionable
    public Fix64Point Position { get { return CurrentPosition; } }
    #endregion IPositionable

    protected bool FindPath(Point point, IPathRoute mask)
    {
        var result = false;
        IPathFinder pathFinder = new AsyncRequestRunner<AsyncPathSearch>();
        pathFinder.SetMask(mask);

        // The start cell is the truncated current position clamped to within 6 of the view offset
        // on each side, e.g. ViewOffsetX 40 keeps X in -34 to 34, so 50 becomes 34.
        var startPoint = new Point() { X = (int)CurrentPosition.X, Y = (int)CurrentPosition.Y };
        startPoint.X = Math.Max((long)(MapView.ViewOffsetX * -1 + 6), Math.Min((long)(MapView.ViewOffsetX - 6), startPoint.X));
        startPoint.Y = Math.Max((long)(MapView.ViewOffsetY * -1 + 6), Math.Min((long)(MapView.ViewOffsetY - 6), startPoint.Y));

        // Start and goal are shifted by the view offsets into the mask's coordinates and the
        // returned points are shifted back; with offset 40, X -34 becomes 6 in the mask.
        var pair = pathFinder.CheckObstructionBlocking((int)startPoint.X + MapView.ViewOffsetX, (int)startPoint.Y + MapView.ViewOffsetY,
                                                       (int)point.X + MapView.ViewOffsetX, (int)point.Y + MapView.ViewOffsetY, 1, 1);
        // A null or empty result returns false and leaves the previous waypoints in place.
        if (pair != null && pair.Count > 0)
        {
            Waypoints = new System.Collections.Generic.List<Fix64Point>();
            for (int i = 0; i < pair.Count; i++)
            {
                Waypoints.Add(new Fix64Point(pair[i].X - MapView.ViewOffsetX, pair[i].Y - MapView.ViewOffsetY));
            }
            // Drops the first point when it equals the unit's current position, so the first leg
            // actually moves.
            if (Waypoints[0].X == CurrentPosition.X && Waypoints[0].Y == CurrentPosition.Y)
            {
                Waypoints.RemoveAt(0);
            }
            result = true;
        }
        return result;
    }

    protected void AdvanceWaypoint()
    {
        if (Target != null && Action == UnitAction.Walk)
        {
            // Snaps the unit onto the target it was walking to before taking the next leg.
            CurrentPosition = Target.Position;
        }

        if (Waypoints != null && Waypoints.Count > 0)
        {
            var nextPosition = Waypoints[0];
            Waypoints.RemoveAt(0);

            // Action, target and arrival time change inside one begin/end update pair; with no
            // waypoints left the unit goes idle instead.
            BeginUpdate();
            _SetProperty("Action", ref CurrentAction, UnitAction.Walk);
            _SetProperty<IPositionable>("Target", ref CurrentTarget, new PositionedEntry(nextPosition));
            UpdateArrivalTime();
            EndUpdate();
        }
        else
        {
            StopMoving();
        }
    }
    protected void RepathTo(Building building)
    {
        // A null building or a failed search leaves the unit as it was; otherwise it starts
        // walking toward a random edge point using the map grid.
        if (building != null && FindPath(building.GetRandomEdgePoint(), MapView.Grid))
        {
            AdvanceWaypoint();
        }
    }

    protected void UpdateArrivalTime()
    {
        if (UnitInfo.Cooldown > 0 && Target != null)
        {
            // Cooldown serves as speed unless SpeedOverride is positive; arrival is game time plus
            // distance over speed, e.g. distance 10 at speed 5 from time 100 gives 102. With no
            // target, or Cooldown 0 or below, the old arrival time stays.
            var speed = SpeedOverride > 0 ? SpeedOverride : UnitInfo.Cooldown;
            var distance = Fix64Point.Distance(Position, Target.Position);
            _SetProperty("ArrivalTime", ref ArrivalTimestamp, ServerClock.GetGameTime() + (float)distance / speed);
        }
    }

    protected void StopMoving()
    {
        // Only the action and LastActionTime change; target and waypoints are left as they are.
        _SetProperty("Action", ref CurrentAction, UnitAction.Idle);
        LastActionTime = System.DateTime.UtcNow;
    }

    protected override void _DisposeInternal()
    {
        Listeners.Dispose();
        base._DisposeInternal();
    }
}
