/// <summary>
/// Turns battle-field gestures into troop commands and shows the game's short toast messages,
/// alongside a set of small request, UI, analytics and data types. TroopDeployController receives
/// drag and tap callbacks. A tap deploys the selected troop, or in micro control orders the
/// selected units to attack a base unit. A drag draws a lasso that selects own units. A still press
/// re-deploys on each tick of a check that reschedules itself every 0.1 s. MessageDialog2 keeps the
/// current toast in a static field guarded by a lock, and the controller and KingdomListPanel
/// report their notices and errors through it. KingdomListPanel lists the player's other accounts
/// and, after a kingdom is picked, asks the server for a new account behind a BlockingDialog.
/// </summary>
public sealed class RecallSoldiersRequest : ServerRequest<TroopTransferRequest, Mineria.Network.BaseResponse>
{
    /// <summary>
    /// Passes request id 519 and a name from the string table to the generic request base; the body
    /// is a TroopTransferRequest and the reply a plain BaseResponse.
    /// </summary>
    public RecallSoldiersRequest() : base(519, StringTable.Get(-474690062))
    {
    }
}

/// <summary>
/// Exception with the usual three constructors, each handing its arguments straight to
/// GameException; it adds no state of its own.
/// </summary>
public sealed class ClientFailureException : GameException
{
    public ClientFailureException()
    {
    }

    public ClientFailureException(string message) : base(message)
    {
    }

    public ClientFailureException(string message, System.Exception innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// Turns gestures on the battle field into deploy, attack and selection commands for the side named
/// by unitTag. Drag and tap handlers are registered on construction and removed in
/// _DisposeInternal, so an instance keeps receiving input until it is disposed. Touch state carries
/// across callbacks in the press fields and in pathPoints.
/// </summary>
public sealed class TroopDeployController : Mineria.Data.ObservableEntity
{
    /// <summary>
    /// Side this controller acts for: OnTap branches on 1 and 2, SelectUnitsInPath only selects
    /// units with this tag, and AttackTargetAt searches the flipped tag for targets.
    /// </summary>
    private int unitTag;
    private IBattleContext battle;
    private BattleFieldView fieldView;
    private UnityEngine.Camera battleCamera;
    private UnityEngine.LineRenderer pathLine;
    /// <summary>
    /// World-space lasso points, non-empty only between a drag Start and Stop in the lasso branch
    /// of OnDrag; a non-empty list also lets a started lasso finish after micro control is switched
    /// off.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Vector3> pathPoints;
    /// <summary>
    /// Used only for the one-cell jitter in DeployTroopAt.
    /// </summary>
    private System.Random random;
    /// <summary>
    /// True while a press that may become a hold deploy is down; CheckHoldDeploy keeps rescheduling
    /// itself only while this stays true.
    /// </summary>
    private bool isPressing;
    /// <summary>
    /// Set by CheckHoldDeploy once a press has lasted past 0.1 s without moving; while true, each
    /// check tries another deploy and drag Progress events are reported as handled.
    /// </summary>
    private bool isHoldDeploying;
    /// <summary>
    /// Lets DeployTroopAt show its limit or no-troop notice once per press instead of on every tick
    /// of the hold loop; taps and press starts or stops turn it back on.
    /// </summary>
    private bool canShowWarning;
    /// <summary>
    /// Press start time and the start and current positions in screen coordinates, compared by
    /// CheckHoldDeploy to tell a hold from a drag.
    /// </summary>
    private System.DateTime pressStartTime;
    private UnityEngine.Vector3 pressStartPosition;
    private UnityEngine.Vector3 pressPosition;
    private SH.Model.Troop selectedTroop;
    /// <summary>
    /// When true, taps attack and drags draw selection lassos instead of deploying.
    /// </summary>
    private bool enableMicroControl;

    public TroopDeployController(IBattleContext battle, BattleFieldView fieldView, CityBase city, UnityEngine.LineRenderer pathLine, int unitTag, UnityEngine.Camera battleCamera)
    {
        this.unitTag = unitTag;
        this.battle = battle;
        this.battleCamera = battleCamera;
        this.fieldView = fieldView;
        this.pathLine = pathLine;
        this.pathPoints = new System.Collections.Generic.List<UnityEngine.Vector3>();
        this.random = new System.Random();
        Mineria.HumanInput.TouchGestureListener.RegisterDragHandler(10, new Mineria.HumanInput.TouchGestureListener.DragHandler(this.OnDrag));
        Mineria.HumanInput.TouchGestureListener.RegisterTapHandler(10, new Mineria.HumanInput.TouchGestureListener.TapHandler(this.OnTap));
    }

    public SH.Model.Troop SelectedTroop
    {
        get
        {
            return this.selectedTroop;
        }
        set
        {
            // Changing the troop clears the selection flag on every unit view, so a selection made
            // for attacks does not carry over to the new troop.
            this.selectedTroop = value;
            foreach (ArmyUnitView view in this.fieldView.GetUnits())
            {
                view.GetUnit().IsSelected = false;
            }
        }
    }

    public bool EnableMicroControl
    {
        get
        {
            return this.enableMicroControl;
        }
        set
        {
            this.enableMicroControl = value;
        }
    }

    protected override void _DisposeInternal()
    {
        // Removal builds new delegate objects; they compare equal to the registered ones because
        // delegate equality checks both target and method, and both wrap this instance's OnDrag
        // and OnTap.
        Mineria.HumanInput.TouchGestureListener.UnregisterDragHandler(new Mineria.HumanInput.TouchGestureListener.DragHandler(this.OnDrag));
        Mineria.HumanInput.TouchGestureListener.UnregisterTapHandler(new Mineria.HumanInput.TouchGestureListener.TapHandler(this.OnTap));
        this.battle = null;
        this.fieldView = null;
        this.pathLine = null;
        base._DisposeInternal();
    }

    /// <summary>
    /// Selects own non-base units whose screen position lies inside the lasso. Both the lasso
    /// points and each unit's root position are projected to screen space, so the test runs in the
    /// 2D plane the player drew in. A path of three points or fewer is ignored and leaves selection
    /// as it was; units of other tags are never touched, while own units outside the polygon are
    /// deselected.
    /// </summary>
    private void SelectUnitsInPath()
    {
        if (this.pathPoints.Count > 3)
        {
            UnityEngine.Vector2[] polygon = new UnityEngine.Vector2[this.pathPoints.Count];
            for (int i = 0; i < this.pathPoints.Count; i++)
            {
                // The Vector3 from WorldToScreenPoint is narrowed to a Vector2, dropping its
                // depth.
                polygon[i] = this.battleCamera.WorldToScreenPoint(this.pathPoints[i]);
            }
            foreach (ArmyUnitView view in this.fieldView.GetUnits())
            {
                IUnitState state = view.GetUnit() as IUnitState;
                if (state.UnitTag == this.unitTag && !MarchCommandFactory.IsBaseUnit(view.GetUnit()))
                {
                    UnityEngine.Vector2 screenPosition = this.battleCamera.WorldToScreenPoint(view.GetRootObject().transform.position);
                    view.GetUnit().IsSelected = GeometryUtil.IsPointInPolygon(polygon, screenPosition);
                }
            }
        }
    }

    /// <summary>
    /// Returns whether the gesture was consumed. The lasso branch runs when micro control is on or
    /// a lasso is already in progress, and it consumes every event it handles. Otherwise the
    /// press-and-hold branch claims only Progress events, and only once a hold deploy has begun.
    /// </summary>
    private bool OnDrag(Mineria.HumanInput.TouchGesturePhase phase, UnityEngine.Vector3 startPosition, UnityEngine.Vector3 position)
    {
        bool handled = false;
        if (this.EnableMicroControl || this.pathPoints.Count > 0)
        {
            // A drag that was already underway when micro control turned on has no start point, so
            // it is passed on instead of beginning a path mid-gesture.
            if (this.pathPoints.Count == 0 && phase != Mineria.HumanInput.TouchGesturePhase.Start)
            {
                return false;
            }
            // The screen position becomes a world point, then moves forward by the near clip
            // distance along the camera's view, which places the line vertices in front of the
            // camera.
            position = this.battleCamera.ScreenToWorldPoint(position);
            position += this.battleCamera.transform.forward * this.battleCamera.nearClipPlane;
            // Any lasso event cancels a pending hold deploy, which also ends the CheckHoldDeploy
            // loop at its next tick.
            this.isPressing = false;
            this.isHoldDeploying = false;
            switch (phase)
            {
                case Mineria.HumanInput.TouchGesturePhase.Start:
                    this.pathPoints.Clear();
                    this.pathPoints.Add(position);
                    break;
                case Mineria.HumanInput.TouchGesturePhase.Progress:
                    // Points within 0.01 world units of the previous one are dropped, so a resting
                    // finger does not grow the list; each accepted point rewrites every vertex of
                    // the line from the list.
                    if (UnityEngine.Vector3.Distance(position, this.pathPoints[this.pathPoints.Count - 1]) > 0.01f)
                    {
                        this.pathPoints.Add(position);
                        this.pathLine.SetWidth(0.08f, 0.08f);
                        this.pathLine.SetVertexCount(this.pathPoints.Count);
                        for (int i = 0; i < this.pathPoints.Count; i++)
                        {
                            this.pathLine.SetPosition(i, this.pathPoints[i]);
                        }
                    }
                    break;
                case Mineria.HumanInput.TouchGesturePhase.Stop:
                    // The line is hidden and the selection made before the list is cleared,
                    // because SelectUnitsInPath reads pathPoints.
                    this.pathLine.SetVertexCount(0);
                    this.SelectUnitsInPath();
                    this.pathPoints.Clear();
                    break;
            }
            handled = true;
        }
        else
        {
            switch (phase)
            {
                // A new press records where and when it began and starts the 0.1 s hold-check
                // loop.
                case Mineria.HumanInput.TouchGesturePhase.Start:
                    this.canShowWarning = true;
                    this.isPressing = true;
                    this.isHoldDeploying = false;
                    this.pressStartTime = System.DateTime.UtcNow;
                    this.pressStartPosition = startPosition;
                    this.pressPosition = position;
                    this.ScheduleHoldCheck();
                    break;
                case Mineria.HumanInput.TouchGesturePhase.Progress:
                    this.pressPosition = position;
                    // Movement is claimed only after a hold deploy has begun, so ordinary drags
                    // stay unhandled here.
                    handled = this.isHoldDeploying;
                    break;
                case Mineria.HumanInput.TouchGesturePhase.Stop:
                    this.isPressing = false;
                    this.isHoldDeploying = false;
                    this.canShowWarning = true;
                    break;
            }
        }
        return handled;
    }

    private void ScheduleHoldCheck()
    {
        // Runs CheckHoldDeploy once, after 0.1 s, through the update manager; the loop continues
        // only because CheckHoldDeploy calls this method again.
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(this.CheckHoldDeploy), 0.1f);
    }

    /// <summary>
    /// Always returns true, so taps are consumed even when the engine is not ready and nothing
    /// happens. The tap is turned into grid coordinates, any hold state is reset and the warning
    /// gate reopened before branching on the side tag. Tag 1 attacks in micro control and deploys
    /// otherwise, tag 2 goes to HandleDefenderTap, and any other tag does nothing.
    /// </summary>
    private bool OnTap(UnityEngine.Vector3 position)
    {
        if (this.battle.Engine.IsReady())
        {
            UnityEngine.Vector2 gridPosition = ScreenGeometry.ScreenToGridPosition(this.battleCamera, position);
            this.isPressing = false;
            this.isHoldDeploying = false;
            this.canShowWarning = true;
            switch (this.unitTag)
            {
                case 1:
                    if (this.EnableMicroControl)
                    {
                        this.AttackTargetAt(gridPosition);
                    }
                    else
                    {
                        this.DeployTroopAt(gridPosition);
                    }
                    break;
                case 2:
                    this.HandleDefenderTap(gridPosition);
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first base unit, traps excluded, whose square footprint contains the point. The
    /// square is centred on the unit's grid position with a half-size of Price / 2 plus margin: a
    /// unit at (10, 10) with Price 3 and margin -1 spans 9.5 to 10.5 on both axes. Entries that are
    /// not IArmyUnit are skipped, the dictionary's enumeration order decides between several
    /// matches, and null means nothing was hit.
    /// </summary>
    private IArmyUnit FindBaseUnitAt(System.Collections.Generic.Dictionary<int, IUnitState> units, UnityEngine.Vector2 point, float margin)
    {
        IArmyUnit found = null;
        foreach (IUnitState state in units.Values)
        {
            IArmyUnit unit = state as IArmyUnit;
            if (unit != null && !unit.ArmyUnitInfo.IsTrap && MarchCommandFactory.IsBaseUnit(unit) && ((float)unit.Position.X - unit.ArmyUnitInfo.Price / 2f - margin <= point.x && point.x <= (float)unit.Position.X + unit.ArmyUnitInfo.Price / 2f + margin) && ((float)unit.Position.Y - unit.ArmyUnitInfo.Price / 2f - margin <= point.y && point.y <= (float)unit.Position.Y + unit.ArmyUnitInfo.Price / 2f + margin))
            {
                found = unit;
                break;
            }
        }
        return found;
    }

    private void AttackTargetAt(UnityEngine.Vector2 point)
    {
        // Targets come from the opposing side's units, and the negative margin shrinks each hit
        // box by one cell on every side.
        IArmyUnit target = this.FindBaseUnitAt(this.battle.Engine.GetUnits(ClientConstants._FlipUnitTag(this.unitTag)), point, -1f);
        if (target != null)
        {
            bool commanded = false;
            // Each selected view receives its own single-target command with the battle's command
            // delay; the selection is not cleared afterwards.
            foreach (ArmyUnitView view in this.fieldView.GetUnits())
            {
                if (view.GetUnit().IsSelected)
                {
                    IUnitState unit = (view.GetUnit() as IUnitState);
                    BattleReport2 command = MarchCommandFactory.CreateSingleCommand((target as IUnitState).UnitID);
                    this.battle.Engine.SendUnitCommand(unit.UnitID, MineriaExtensions.ToJson(command), this.battle.CommandDelay);
                    commanded = true;
                }
            }
            // With nothing selected a notice is shown, yet the explosion below still plays on the
            // target.
            if (!commanded)
            {
                MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474625676)));
            }
            this.fieldView.ShowExplosion(ScreenGeometry.GridToWorld((UnityEngine.Vector2)target.Position));
        }
        else
        {
            // A miss only plays smoke at the tapped grid cell.
            this.fieldView.PlaySmokeEffect(ScreenGeometry.GridToWorld(point));
        }
    }

    /// <summary>
    /// Deploys one batch of the selected troop at a grid point after three checks in order: a troop
    /// with a positive amount, room under the battle's unit limit, then a deployable cell. Failing
    /// either of the first two shows a notice, but only while canShowWarning is set. An
    /// undeployable cell plays smoke and refreshes the grid display.
    /// </summary>
    private void DeployTroopAt(UnityEngine.Vector2 point)
    {
        if (this.selectedTroop != null && this.selectedTroop.Amount > 0L)
        {
            if (this.battle.CountUnits(this.unitTag) < this.battle.MaxUnitsOnBattleField)
            {
                if (this.battle.IsDeployable((int)point.x, (int)point.y))
                {
                    // Next(-1, 1) yields -1 or 0, so the jittered cell is the tapped one or one
                    // step lower on each axis; it replaces the tapped cell only when it is
                    // deployable too.
                    int x = (int)(point.x + (float)this.random.Next(-1, 1));
                    int y = (int)(point.y + (float)this.random.Next(-1, 1));
                    if (this.battle.IsDeployable(x, y))
                    {
                        point.x = (float)x;
                        point.y = (float)y;
                    }
                    UnitData unitData = this.battle.GetUnitData(this.selectedTroop.Type, this.selectedTroop.Level, this.unitTag);
                    // Batch size is the side's capacity divided by the unit's space, at least 1
                    // and at most what remains. Capacity 50 with space 8 gives 6, capped to 4 if
                    // only 4 remain; capacity 5 with space 8 gives 0, raised to 1.
                    int amount = (int)System.Math.Min((long)System.Math.Max(1, this.battle.GetSideCapacity(this.unitTag) / unitData.UnitSpace), this.selectedTroop.Amount);
                    BattleReport2 command = MarchCommandFactory.CreateDeployCommand(this.selectedTroop.Type, this.selectedTroop.Level, amount, this.unitTag, (int)point.x, (int)point.y);
                    this.battle.Engine.SendCommand(MineriaExtensions.ToJson(command), this.battle.CommandDelay);
                    // The local amount drops as soon as the command is sent, so the next tap or
                    // hold tick sees the remainder and hits the no-troop branch at zero.
                    this.selectedTroop.Amount -= amount;
                    this.fieldView.PlayHitEffect(ScreenGeometry.GridToWorld(point));
                    this.fieldView.SetGridVisible(false);
                    // The deploy sound plays only when visual data exists and names a non-empty
                    // sound.
                    if (unitData != null && (unitData.visual != null) && (!string.IsNullOrEmpty(unitData.visual.deploySound)))
                    {
                        Mineria.Audio.AudioManager.PlaySound(unitData.visual.deploySound);
                    }
                }
                else
                {
                    this.fieldView.PlaySmokeEffect(ScreenGeometry.GridToWorld(point));
                    this.fieldView.UpdateGridVisibility();
                }
            }
            else if (this.canShowWarning)
            {
                MessageDialog2.ShowNotice(string.Format(Localization.Get(StringTable.Get(-474625752)), this.battle.MaxUnitsOnBattleField));
                this.canShowWarning = false;
            }
        }
        else if (this.canShowWarning)
        {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474625777)));
            this.canShowWarning = false;
        }
    }

    private void HandleDefenderTap(UnityEngine.Vector2 point)
    {
    }

    /// <summary>
    /// One tick of the hold-to-deploy loop, run every 0.1 s while isPressing is set. A press older
    /// than 0.1 s that stayed within 10 screen units of its start becomes a hold; a press that
    /// moved further ends the loop. While holding, each tick tries a deploy at the current press
    /// position, so a held finger keeps sending batches until the press ends.
    /// </summary>
    private void CheckHoldDeploy()
    {
        if (this.isPressing && !this.isHoldDeploying)
        {
            if ((System.DateTime.UtcNow - this.pressStartTime).TotalSeconds > 0.10000000149011612D)
            {
                if (UnityEngine.Vector2.Distance(this.pressStartPosition, this.pressPosition) < 10D)
                {
                    this.isHoldDeploying = true;
                }
                else
                {
                    this.isPressing = this.isHoldDeploying = false;
                }
            }
        }
        if (this.isHoldDeploying)
        {
            this.DeployTroopAt(ScreenGeometry.ScreenToGridPosition(this.battleCamera, this.pressPosition));
        }
        if (this.isPressing)
        {
            this.ScheduleHoldCheck();
        }
    }
}

/// <summary>
/// Factory for a virtualized list: each pooled item object it receives is wrapped in a new
/// MessageListItem, and every item shares the one callback given here.
/// </summary>
public sealed class ItemViewFactory : Mineria.GUI.IVirtualizedItemFactory2
{
    private ValueCallback<MessageListItem> itemCallback;

    public ItemViewFactory(ValueCallback<MessageListItem> itemCallback)
    {
        this.itemCallback = itemCallback;
    }

    public Mineria.GUI.IVirtualizedListItem2 Create(UnityEngine.GameObject itemObject)
    {
        return new MessageListItem(itemObject, this.itemCallback);
    }
}

/// <summary>
/// Shows a number on a badge object and hides the badge when the number is zero or negative.
/// </summary>
public sealed class BadgeCounter : Mineria.Data.DisposableObject
{
    private UnityEngine.GameObject badgeObject;
    private int badgeCount;

    public BadgeCounter(UnityEngine.GameObject badgeObject)
    {
        this.badgeObject = badgeObject;
    }

    public int GetBadgeCount()
    {
        return this.badgeCount;
    }

    /// <summary>
    /// Stores the count and writes it into the badge's label with a format string from the table.
    /// The badge is then shown only for counts above zero, and its anchors are reset only while it
    /// is active.
    /// </summary>
    public void SetBadgeCount(int count)
    {
        this.badgeCount = count;
        MineriaExtensions.GetChild<UILabel>(this.badgeObject, StringTable.Get(-474624785)).text = count.ToString(StringTable.Get(-474631807));
        this.badgeObject.SetActive(count > 0);
        if (this.badgeObject.activeSelf)
        {
            WidgetLayoutHelper.ResetAnchors(this.badgeObject);
        }
    }

    protected override void _DisposeInternal()
    {
        this.badgeObject = null;
    }
}

public sealed partial class MessageDialog2 : Mineria.GUI.UIDialog
{
    /// <summary>
    /// Callbacks run only when the toast is tapped, through OnBackgroundClicked; they are disposed
    /// with the dialog in _DestroyDialog.
    /// </summary>
    private Mineria.Data.DisposableEvent closeCallbacks = new Mineria.Data.DisposableEvent();
    /// <summary>
    /// The toast currently on screen, shared by every static show method and read or written only
    /// under syncRoot.
    /// </summary>
    private static Mineria.GUI.UIDialog activeDialog;
    /// <summary>
    /// Seconds the toast stays fully visible before its fade, set in _InitializeDialog.
    /// </summary>
    private float displayDuration;
    private static object syncRoot = new object();

    public MessageDialog2()
    {
    }

    /// <summary>
    /// Registering a callback enables the background collider that _InitializeDialog disabled, so
    /// only toasts with a close callback react to taps.
    /// </summary>
    protected void AddCloseCallback(System.Action callback)
    {
        UnityEngine.BoxCollider collider = MineriaExtensions.GetChild<UnityEngine.BoxCollider>(this.DialogObject, StringTable.Get(-474631528));
        if (collider != null)
        {
            collider.enabled = true;
        }
        this.closeCallbacks.Register(callback);
    }

    protected void RemoveCloseCallback(System.Action callback)
    {
        this.closeCallbacks.Unregister(callback);
    }

    /// <summary>
    /// Sets up a toast with a light-dismiss background and no full-screen effect, puts the message
    /// and colour on the label, and hooks up the background tap. Display time is the UTF-8 byte
    /// length divided by 12, with a floor of 2 seconds: 60 bytes stay 5 s, and 12 bytes stay 2 s.
    /// The toast starts at two eighths of the screen height and slides to 3.1 eighths in 0.15 s
    /// while fading in from transparent.
    /// </summary>
    private void _InitializeDialog(string message, UnityEngine.Color color)
    {
        UnityEngine.BoxCollider collider;
        UILabel label;
        MessageDialog2.DialogAnimationState state;
        state = new MessageDialog2.DialogAnimationState();
        state.dialog = this;
        this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        this._ignoreLightDismissLayer = true;
        this._resetAnchors = false;
        label = this.GetChildComponent<UILabel>(StringTable.Get(-474624785));
        label.text = message;
        label.color = color;
        // The click handler lives on a state object that holds this dialog, so it can still reach
        // the dialog after this method returns.
        MineriaExtensions.GetEventListener(this.DialogObject, StringTable.Get(-474631528)).onClick = new UIEventListener.VoidDelegate(state.OnBackgroundClicked);
        collider = MineriaExtensions.GetChild<UnityEngine.BoxCollider>(this.DialogObject, StringTable.Get(-474631528));
        if (collider != null)
        {
            collider.enabled = false;
        }
        this.displayDuration = UnityEngine.Mathf.Max(2f, System.Text.Encoding.UTF8.GetBytes(message).Length / 12f);
        // The fade-out coroutine runs on the label's component, so Unity stops it if that object
        // is destroyed or deactivated.
        label.StartCoroutine(this.FadeOutAndClose());
        // Screen size and the layout's own position are kept so OnSlideInFinished can pin the
        // final spot with the original depth.
        state.screenSize = AppEnvironment.GetManualScreenSize();
        state.originalPosition = this.DialogObject.transform.localPosition;
        this.DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, state.screenSize.y / 8f * 2f, state.originalPosition.z);
        TweenPosition.Begin(this.DialogObject, 0.15f, new UnityEngine.Vector3(0f, state.screenSize.y / 8f * 3.1f, state.originalPosition.z)).AddOnFinished(new EventDelegate.Callback(state.OnSlideInFinished));
        TweenAlpha.Begin(this.DialogObject, 0.15f, 1f).from = 0f;
    }

    protected override void _DestroyDialog()
    {
        this.closeCallbacks.Dispose();
        base._DestroyDialog();
    }

    /// <summary>
    /// Waits out the display time, fades to transparent over 0.5 s if the dialog still exists, then
    /// closes after the fade. The final close runs even when the fade was skipped because the
    /// dialog was already gone.
    /// </summary>
    private System.Collections.IEnumerator FadeOutAndClose()
    {
        yield return new UnityEngine.WaitForSeconds(this.displayDuration);
        if (!this.IsDisposed && this.DialogObject)
        {
            TweenAlpha.Begin(this.DialogObject, 0.5f, 0f);
        }
        yield return new UnityEngine.WaitForSeconds(0.5f);
        this.CloseDialog();
    }

    public static void ShowErrorCode(ServerError error)
    {
        MessageDialog2.ShowErrorCodeOn(GameViewHelper.GetRootObject(), error);
    }

    public static void ShowErrorMessage(Mineria.Network.ErrorMessage error)
    {
        MessageDialog2.ShowErrorMessageOn(GameViewHelper.GetRootObject(), error);
    }

    /// <summary>
    /// Shows the error, if there is one. What the two further arguments meant is not known; they
    /// are not used.
    /// </summary>
    public static void ShowErrorIfAny(Mineria.Network.ErrorMessage error, long unused, bool unused2)
    {
        if (error != null)
        {
            MessageDialog2.ShowErrorMessage(error);
        }
    }

    /// <summary>
    /// The one-argument helpers all parent to the root object and differ only in colour: white
    /// here, orange for notices and errors, green for warnings, gold for success and purple for
    /// alerts.
    /// </summary>
    public static void ShowMessage(string message)
    {
        MessageDialog2.ShowMessageOn(GameViewHelper.GetRootObject(), message, UnityEngine.Color.white);
    }

    public static void ShowNotice(string message)
    {
        MessageDialog2.ShowMessageOn(GameViewHelper.GetRootObject(), message, GameViewHelper.GetOrangeColor());
    }

    /// <summary>
    /// Uses the normal toast layout; the callback makes the toast tappable and runs only when the
    /// player taps it, not when it times out.
    /// </summary>
    public static void ShowMessageWithCallback(string message, System.Action onClosed)
    {
        MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648626), GameViewHelper.GetOrangeColor(), onClosed);
    }

    public static void ShowWarning(string message)
    {
        MessageDialog2.ShowMessageOn(GameViewHelper.GetRootObject(), message, GameViewHelper.GetGreenColor());
    }

    /// <summary>
    /// Opens the current player's profile.
    /// </summary>
    public static void OpenProfilePage()
    {
        LordProfileDialog.ShowForPlayer(Player.Current);
    }

    public static void ShowNoticeWithCallback(string message, System.Action onClosed)
    {
        MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648626), GameViewHelper.GetGreenColor(), onClosed);
    }

    public static void ShowSuccess(string message)
    {
        MessageDialog2.ShowMessageOn(GameViewHelper.GetRootObject(), message, GameViewHelper.GetGoldColor());
    }

    public static void ShowAlert(string message)
    {
        MessageDialog2.ShowMessageOn(GameViewHelper.GetRootObject(), message, GameViewHelper.GetPurpleColor());
    }

    public static void ShowErrorCodeOn(UnityEngine.GameObject parent, ServerError error)
    {
        MessageDialog2.ShowMessageOn(parent, ErrorCodes.GetLocalizedError(error), GameViewHelper.GetOrangeColor());
    }

    public static void ShowErrorMessageOn(UnityEngine.GameObject parent, Mineria.Network.ErrorMessage error)
    {
        MessageDialog2.ShowMessageOn(parent, ErrorCodes.GetErrorMessage(error), GameViewHelper.GetOrangeColor());
    }

    public static void ShowMessageOn(UnityEngine.GameObject parent, string message, UnityEngine.Color color)
    {
        MessageDialog2.CreateMessageDialog(parent, message, StringTable.Get(-474648626), color);
    }

    public static void ShowBlockingMessage(string message)
    {
        MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648663), UnityEngine.Color.white);
    }

    /// <summary>
    /// The four panel variants share one layout and enable a different named child once the dialog
    /// exists; during a blocking scene no dialog is created and the panel step is skipped.
    /// </summary>
    public static void ShowWithPrimaryPanel(string message)
    {
        MessageDialog2 dialog = MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648650), UnityEngine.Color.white);
        if (dialog != null)
        {
            MineriaExtensions.GetChild(dialog.DialogObject, StringTable.Get(-474648681)).SetActive(true);
        }
    }

    public static void ShowWithSecondaryPanel(string message)
    {
        MessageDialog2 dialog = MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648650), UnityEngine.Color.white);
        if (dialog != null)
        {
            MineriaExtensions.GetChild(dialog.DialogObject, StringTable.Get(-474656672)).SetActive(true);
        }
    }

    public static void ShowWithTertiaryPanel(string message)
    {
        MessageDialog2 dialog = MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648650), UnityEngine.Color.white);
        if (dialog != null)
        {
            MineriaExtensions.GetChild(dialog.DialogObject, StringTable.Get(-474656654)).SetActive(true);
        }
    }

    public static void ShowWithQuaternaryPanel(string message)
    {
        MessageDialog2 dialog = MessageDialog2.CreateMessageDialog(GameViewHelper.GetRootObject(), message, StringTable.Get(-474648650), UnityEngine.Color.white);
        if (dialog != null)
        {
            MineriaExtensions.GetChild(dialog.DialogObject, StringTable.Get(-474656689)).SetActive(true);
        }
    }

    private static MessageDialog2 CreateMessageDialog(UnityEngine.GameObject parent, string message, string layout, UnityEngine.Color color)
    {
        return MessageDialog2.CreateMessageDialog(parent, message, layout, color, null);
    }

    /// <summary>
    /// Creates nothing during a blocking scene, returning null and dropping the callback. Under the
    /// lock, any previous toast is closed and the new one is recorded, so a later message replaces
    /// an earlier one instead of stacking. HandleDialogClosed is attached so the record is cleared
    /// when this toast closes.
    /// </summary>
    private static MessageDialog2 CreateMessageDialog(UnityEngine.GameObject parent, string message, string layout, UnityEngine.Color color, System.Action onClosed)
    {
        MessageDialog2 dialog = null;
        if (!GameViewHelper.IsBlockingScene())
        {
            lock (MessageDialog2.syncRoot)
            {
                if (MessageDialog2.activeDialog != null)
                {
                    MessageDialog2.activeDialog.CloseDialog();
                }
                dialog = Mineria.GUI.UIDialog.CreateDialog<MessageDialog2>(parent, layout, message, color);
                MessageDialog2.activeDialog = dialog;
            }
            if (onClosed != null)
            {
                dialog.AddCloseCallback(onClosed);
            }
            dialog.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler(MessageDialog2.HandleDialogClosed);
        }
        return dialog;
    }

    /// <summary>
    /// Clears the record whether or not the close raises a closed event.
    /// </summary>
    public static void CloseActiveDialog()
    {
        lock (MessageDialog2.syncRoot)
        {
            if (MessageDialog2.activeDialog != null)
            {
                MessageDialog2.activeDialog.CloseDialog();
            }
            MessageDialog2.activeDialog = null;
        }
    }

    /// <summary>
    /// A toast replaced by a newer one may report its close later; comparing with activeDialog
    /// keeps that late event from clearing the newer record.
    /// </summary>
    private static void HandleDialogClosed(Mineria.GUI.UIDialog closedDialog)
    {
        lock (MessageDialog2.syncRoot)
        {
            if (MessageDialog2.activeDialog == closedDialog)
            {
                MessageDialog2.activeDialog = null;
            }
        }
    }

    private sealed partial class DialogAnimationState
    {
        /// <summary>
        /// Captured once in _InitializeDialog and read when the slide ends.
        /// </summary>
        internal UnityEngine.Vector2 screenSize;
        internal UnityEngine.Vector3 originalPosition;
        internal MessageDialog2 dialog;

        public DialogAnimationState()
        {
        }

        /// <summary>
        /// A tap on a toast with close callbacks closes it and runs them.
        /// </summary>
        internal void OnBackgroundClicked(UnityEngine.GameObject sender)
        {
            this.dialog.closeCallbacks.Invoke();
            this.dialog.CloseDialog();
        }

        /// <summary>
        /// The toast rests where the slide ended.
        /// </summary>
        internal void OnSlideInFinished()
        {
            if (!this.dialog.IsDisposed && this.dialog.DialogObject)
            {
                this.dialog.DialogObject.transform.localPosition = new UnityEngine.Vector3(0f, this.screenSize.y / 8f * 3.1f, this.originalPosition.z);
            }
        }
    }
}

/// <summary>
/// Dialog with a blocked background and no full-screen effect, built from its own layout on the
/// root object; KingdomListPanel shows one while its account request is pending and destroys it on
/// reply.
/// </summary>
public sealed class BlockingDialog : Mineria.GUI.UIDialog
{
    public BlockingDialog()
    {
    }

    protected void _InitializeDialog()
    {
        this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.Blocked;
        this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
    }

    protected override bool _OnBackButtonPressed()
    {
        return false;
    }

    /// <summary>
    /// Closes the dialog, then runs what waited for it.
    /// </summary>
    public void OnComplete(System.Action action)
    {
        CloseDialog();
        action();
    }

    public static BlockingDialog CreateBlockingDialog()
    {
        return Mineria.GUI.UIDialog.CreateDialog<BlockingDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474668993));
    }

    /// <summary>
    /// Only builds a Question; no dialog exists until Show is called.
    /// </summary>
    public static BlockingDialog.Question CreateQuestion()
    {
        return new BlockingDialog.Question();
    }

    /// <summary>
    /// A yes/no question built in steps: SetTexts sets its texts, SetHandler its handler, Show
    /// shows it. The handler gets the chosen button and this question; success() is true for the
    /// first button.
    /// </summary>
    public sealed class Question
    {
        private string title;
        private string message;
        private System.Action<int, BlockingDialog.Question> handler;
        /// <summary>
        /// Stays -1 until a button is picked, so success() is false before any answer.
        /// </summary>
        private int chosen = -1;

        public BlockingDialog.Question SetTexts(string title, string message)
        {
            this.title = title;
            this.message = message;
            return this;
        }

        public BlockingDialog.Question SetHandler(System.Action<int, BlockingDialog.Question> handler)
        {
            this.handler = handler;
            return this;
        }

        /// <summary>
        /// Opens a confirm dialog with the stored texts. The handler is invoked without a null
        /// check, so SetHandler must run before the player picks a button. chosen is stored first,
        /// so the handler can call success() on the question it receives.
        /// </summary>
        public void Show()
        {
            ConfirmDialog2.CreateConfirmDialog(this.title, this.message).AddSelectionHandler(delegate (int buttonIndex)
            {
                this.chosen = buttonIndex;
                this.handler(buttonIndex, this);
            });
        }

        public bool success()
        {
            return this.chosen == 0;
        }

        /// <summary>
        /// A question gets no server error; declining it has nothing to show.
        /// </summary>
        public Mineria.Network.ErrorMessage error()
        {
            return null;
        }
    }
}

/// <summary>
/// Adds nothing to StatisticsRecord.
/// </summary>
public sealed class ScreenPlaceholder : StatisticsRecord
{
    public ScreenPlaceholder()
    {
    }
}

/// <summary>
/// Request id 1201, with a LookupRequest body and a plain BaseResponse reply.
/// </summary>
public sealed class ServerRequest1201 : ServerRequest<LookupRequest, Mineria.Network.BaseResponse>
{
    public ServerRequest1201() : base(1201, StringTable.Get(-474687450))
    {
    }
}

/// <summary>
/// Request id 161, pairing a PlayerActionRequest body with a CityOverviewResponse reply, the same
/// pairing whose callback type KingdomListPanel uses.
/// </summary>
public sealed class ServerRequest161 : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public ServerRequest161() : base(161, StringTable.Get(-474685668))
    {
    }
}

/// <summary>
/// Request id 145; every instance is built with SetShowErrors(false).
/// </summary>
public sealed class ServerRequest145 : ServerRequest<AccountRequestBody, Mineria.Network.BaseResponse>
{
    public ServerRequest145() : base(145, StringTable.Get(-474691474))
    {
        this.SetShowErrors(false);
    }
}

/// <summary>
/// Request id 510 with a MarchRequest2 body and a ResultResponse reply; like 145, it is built with
/// SetShowErrors(false).
/// </summary>
public sealed class ServerRequest510 : ServerRequest<MarchRequest2, ResultResponse>
{
    public ServerRequest510() : base(510, StringTable.Get(-474689965))
    {
        this.SetShowErrors(false);
    }
}

/// <summary>
/// Lazy singleton facade over an AndroidBridge2. The bridge is created together with the instance
/// in GetInstance, and the constructor is private, so the methods work only on an instance obtained
/// there. Each instance method forwards to one bridge call, and that call's name, not the
/// wrapper's, tells what is sent.
/// </summary>
public sealed class AnalyticsTracker
{
    private static AnalyticsTracker instance;
    private static AndroidBridge2 bridge;

    private AnalyticsTracker()
    {
    }

    static AnalyticsTracker()
    {
    }

    public static AnalyticsTracker GetInstance()
    {
        if (AnalyticsTracker.instance == null)
        {
            AnalyticsTracker.instance = new AnalyticsTracker();
            AnalyticsTracker.bridge = new AndroidBridge2();
        }
        return AnalyticsTracker.instance;
    }

    public void LogEventWithDetails(string category, string action, string label, System.Collections.Generic.Dictionary<string, string> parameters)
    {
        AnalyticsTracker.bridge.TrackEventWithParams(category, action, label, parameters);
    }

    public void LogEvent(string category, string action, string label)
    {
        // Sends an empty parameter dictionary, not null.
        this.LogEventWithDetails(category, action, label, new System.Collections.Generic.Dictionary<string, string>());
    }

    public void FlushEvents()
    {
        AnalyticsTracker.bridge.FlushEvents();
    }

    /// <summary>
    /// Returns the bridge's QueryFlag result unchanged.
    /// </summary>
    public int CountEvents(bool flag)
    {
        return AnalyticsTracker.bridge.QueryFlag(flag);
    }

    public void LogEventValue(string key, string value)
    {
        AnalyticsTracker.bridge.SetUserProperty(key, value);
    }

    public void LogMessage(string value)
    {
        AnalyticsTracker.bridge.SetUserId(value);
    }

    public void LogTagged(string category, string action, string label)
    {
        AnalyticsTracker.bridge.TrackEventWithLabel(category, action, label);
    }

    public void StartTimer()
    {
        AnalyticsTracker.bridge.EndSession();
    }

    public void StartNamedTimer(string name)
    {
        AnalyticsTracker.bridge.TrackScreen(name);
    }

    public void StopNamedTimer(string name)
    {
        AnalyticsTracker.bridge.TrackSimpleEvent(name);
    }

    public void ClearEvents()
    {
        AnalyticsTracker.bridge.StartSession();
    }

    public void SetGlobalProperties(System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackPurchase(properties);
    }

    public void StopTimer()
    {
        AnalyticsTracker.bridge.ResetSession();
    }

    public void StartTimerWithProperties(System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackRevenueDetails(properties);
    }

    public void LogEventWithProperties(string name, System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackEventWithAttributes(name, properties);
    }

    public void ResetNamedTimer(string name)
    {
        AnalyticsTracker.bridge.SetCustomParam(name);
    }

    public void StartNamedTimerWithProperties(string name, System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackNamedRevenue(name, properties);
    }

    public void LogMessageWithProperties(string name, System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.SetUserAttributes(name, properties);
    }

    public void SetUserProperty(string name)
    {
        AnalyticsTracker.bridge.RemoveCustomParam(name);
    }

    public void StopNamedTimerWithProperties(string name, System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackNamedEvent(name, properties);
    }

    public void SetUserProperties(System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.SetGlobalAttributes(properties);
    }

    public void ResetTimer()
    {
        AnalyticsTracker.bridge.ClearAllParams();
    }

    public void StopTimerWithProperties(System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.TrackRawEvent(properties);
    }

    public void ResetTimerWithProperties(System.Collections.Generic.Dictionary<string, object> properties)
    {
        AnalyticsTracker.bridge.SendJsonPayload(properties);
    }

    public void IncrementCounter(string value)
    {
        AnalyticsTracker.bridge.SetPushToken(value);
    }

    public void DecrementCounter(string value)
    {
        AnalyticsTracker.bridge.SetLanguage(value);
    }

    public void ClearUserProperties()
    {
        AnalyticsTracker.bridge.RequestPermissions();
    }

    public void SetUserId(string value)
    {
        AnalyticsTracker.bridge.OpenDeepLink(value);
    }
}

public sealed class BinaryPayload : BinaryBase
{
    private readonly byte[] data;

    /// <summary>
    /// Keeps its own clone, so later changes to the caller's array do not reach the payload.
    /// </summary>
    public BinaryPayload(byte[] source)
    {
        if (source == null)
        {
            throw new System.ArgumentNullException(StringTable.Get(-474616739));
        }
        this.data = (byte[])source.Clone();
    }

    public BinaryPayload(byte[] source, int offset, int count)
    {
        if (source == null)
        {
            throw new System.ArgumentNullException(StringTable.Get(-474616792));
        }
        // offset may equal the length, which allows an empty slice at the very end.
        if (offset < 0 || offset > source.Length)
        {
            throw new System.ArgumentOutOfRangeException(StringTable.Get(-474616793));
        }
        // With a source of length 10 and offset 8, count 2 is accepted and count 3 rejected, since
        // 8 + 3 exceeds 10.
        if (count < 0 || offset + count > source.Length)
        {
            throw new System.ArgumentOutOfRangeException(StringTable.Get(-474616782));
        }
        this.data = new byte[count];
        System.Array.Copy(source, offset, this.data, 0, count);
    }

    /// <summary>
    /// Returns a fresh clone on each call, so callers cannot alter the stored bytes.
    /// </summary>
    public byte[] CopyBytes()
    {
        return (byte[])this.data.Clone();
    }
}

public sealed partial class KingdomListPanel : Mineria.GUI.UIControl
{
    private Mineria.GUI.VirtualizedListView listView;
    private Mineria.Data.ObservableList<Player> players;
    private UISprite loadingSprite;
    private UISprite addAccountButton;

    /// <summary>
    /// Lays out the list for the current screen, then fills it. With a secondary id set, it shows a
    /// loading sprite and waits for the server's list of other players; without one, the list holds
    /// only the current player. For a 1280 by 720 manual screen size, the container is 700 wide and
    /// sits at y = (720 - 128) / 2 - 360 = -64.
    /// </summary>
    public KingdomListPanel(UnityEngine.GameObject parent, MainMenuDialog menu) : base(StringTable.Get(-474624618), parent)
    {
        UnityEngine.Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        UIWidget container = MineriaExtensions.GetChild<UIWidget>(this.UIObject, StringTable.Get(-474624897));
        container.width = (int)(screenSize.x - 580f);
        container.transform.localPosition = new UnityEngine.Vector3(0f, (screenSize.y - 128f) / 2f - 360f, 0f);
        MineriaExtensions.GetChild<UILabel>(this.UIObject, StringTable.Get(-474624394), StringTable.Get(-474624448)).text = TextHelper.FormatLocalized(StringTable.Get(-474624430), GameSettings2.Current.MaxLoginAttempts);
        this.players = new Mineria.Data.ObservableList<Player>();
        this.listView = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView>(this.UIObject, StringTable.Get(-474624463), StringTable.Get(-474624897));
        this.listView.Factory = new ListItemFactory7(new LordListItem.ItemCallback(this.OnItemClicked));
        this.listView.Data = this.players;
        this.addAccountButton = MineriaExtensions.GetChild<UISprite>(this.UIObject, StringTable.Get(-474624394), StringTable.Get(-474624505));
        // The add button's sprite depends on whether a secondary id exists, the same condition
        // OnAddAccountClicked checks.
        this.addAccountButton.spriteName = (Player.Current.secondaryId != null ? StringTable.Get(-474624671) : StringTable.Get(-474624883));
        MineriaExtensions.GetEventListener(this.addAccountButton).onClick = new UIEventListener.VoidDelegate(this.OnAddAccountClicked);
        this.loadingSprite = MineriaExtensions.GetChild<UISprite>(this.listView, StringTable.Get(-474624496));
        this.loadingSprite.gameObject.SetActive(!(Player.Current.secondaryId == null));
        if (Player.Current.secondaryId != null)
        {
            // OnPlayersLoaded is given as the deferred handler and is the only callback attached.
            // It ignores non-success responses, so the loading sprite stays visible then.
            new AjRequest().WithRequest(new PlayerActionRequest()).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(this.OnPlayersLoaded));
        }
        else
        {
            this.SetPlayers(new Player[] { Player.Current });
        }
    }

    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref this.listView);
        base._DisposeInternal();
    }

    /// <summary>
    /// Makes the clicked player the only selected one. For any player other than the current one,
    /// the item's world position is converted to screen pixels and divided by the manual scale.
    /// SpyOperationDialog then opens over a rectangle of the item's size centred on that point.
    /// </summary>
    private void OnItemClicked(LordListItem item)
    {
        Player player = item.Data as Player;
        if (player != null)
        {
            player.IsSelected = true;
            for (int i = 0; i < this.players.Count; i++)
            {
                if (this.players[i].IsSelected && this.players[i] != player)
                {
                    this.players[i].IsSelected = false;
                }
            }
            if (player.Id != Player.Current.Id)
            {
                UnityEngine.Vector3 screenPoint = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
                SpyOperationDialog.Open(new UnityEngine.Rect(screenPoint.x - item.Item.width / 2, screenPoint.y - item.Item.height / 2, (float)item.Item.width, (float)item.Item.height), item.Data as Player);
            }
        }
    }

    private sealed partial class KingdomPickerState
    {
        internal ChoiceDialog picker;
        /// <summary>
        /// Display names, index-aligned with candidates.availableKingdoms so the picked index maps
        /// back to its continent.
        /// </summary>
        internal string[] kingdomNames;
        internal KingdomListPanel.KingdomCandidateList candidates;

        public KingdomPickerState()
        {
        }

        /// <summary>
        /// A picked kingdom asks for an account there (the kingdom's id as the token, with the
        /// device), behind a blocking dialog. Nothing is picked on a negative index.
        /// </summary>
        internal void OnPickerClosed(Mineria.GUI.UIDialog dialog)
        {
            int index = this.picker.GetSelectedIndex();
            if (index >= 0)
            {
                KingdomPickerCloseState state = new KingdomPickerCloseState();
                state.candidateState = this.candidates;
                state.pickerState = this;
                state.dialog = BlockingDialog.CreateBlockingDialog();
                new ApiClient().WithRequest(new PlayerActionRequest { Token = this.candidates.availableKingdoms[index].Id, Key = AppEnvironment.GetDeviceId(), Filter = DeviceInfo.Collect() }).SetDeferredHandler(new ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback(state.OnResponse));
            }
        }

        private sealed class KingdomPickerCloseState
        {
            internal BlockingDialog dialog;
            internal KingdomListPanel.KingdomCandidateList candidateState;
            internal KingdomListPanel.KingdomPickerState pickerState;

            public KingdomPickerCloseState()
            {
            }

            /// <summary>
            /// The reply's player is the new account, which the game switches to.
            /// </summary>
            internal void OnResponse(CityOverviewResponse response, ManagedSocket socket)
            {
                // The blocking dialog is removed before the result is checked, so it also closes
                // on failure; a failed reply leaves the player where they are.
                ResourceHelper.DestroyAndClear(ref this.dialog);
                if (Mineria.Network.BaseResponse.SUCCESS(response))
                {
                    SH.Scene.SplashScene.OpenWithPlayer(response.Player);
                }
            }
        }
    }

    /// <summary>
    /// Without a secondary id, shows the no-registered-email error. With one but an empty player
    /// list, as while loading or after a failed load, nothing happens. Otherwise it offers each
    /// kingdom that is ready, not under maintenance and not already home to a listed player, and
    /// shows the max-accounts error if none remain.
    /// </summary>
    private void OnAddAccountClicked(UnityEngine.GameObject sender)
    {
        if (Player.Current.secondaryId != null)
        {
            if (this.players.Count > 0)
            {
                KingdomListPanel.KingdomCandidateList candidates;
                candidates = new KingdomListPanel.KingdomCandidateList();
                candidates.availableKingdoms = new System.Collections.Generic.List<Continent>();
                foreach (Continent continent in WorldMap.Current.Continents)
                {
                    if (continent.IsKingdom && !continent.IsUnderMaintenance && continent.IsReady)
                    {
                        bool alreadyJoined = false;
                        // A kingdom counts as joined when any listed player's continent has its
                        // id.
                        foreach (Player player in this.players)
                        {
                            if (player.Continent.Id == continent.Id)
                            {
                                alreadyJoined = true;
                                break;
                            }
                        }
                        if (!alreadyJoined)
                        {
                            candidates.availableKingdoms.Add(continent);
                        }
                    }
                }
                if (candidates.availableKingdoms.Count > 0)
                {
                    KingdomListPanel.KingdomPickerState pickerState;
                    pickerState = new KingdomListPanel.KingdomPickerState();
                    pickerState.candidates = candidates;
                    pickerState.kingdomNames = new string[candidates.availableKingdoms.Count];
                    for (int i = 0; i < candidates.availableKingdoms.Count; i++)
                    {
                        pickerState.kingdomNames[i] = candidates.availableKingdoms[i].KingdomNameWithID;
                    }
                    // The choice is read when the picker closes, in OnPickerClosed.
                    pickerState.picker = ChoiceDialog.Show(Localization.Get(StringTable.Get(-474624285)), pickerState.kingdomNames, 800, 128, -1);
                    pickerState.picker.OnDialogClosed += new Mineria.GUI.UIDialog.OnDialogClosedHandler(pickerState.OnPickerClosed);
                }
                else
                {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_MAX_ACCOUNTS_PER_EMAIL);
                }
            }
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_USER_NO_REGISTERED_EMAIL);
        }
    }

    /// <summary>
    /// Holds the filtered kingdoms, shared by the picker state and the request state.
    /// </summary>
    private sealed class KingdomCandidateList
    {
        internal System.Collections.Generic.List<Continent> availableKingdoms;

        public KingdomCandidateList()
        {
        }
    }

    /// <summary>
    /// Replaces the list contents and hides the loading sprite, but does nothing after disposal,
    /// since a server reply can arrive once the panel is gone. A null list leaves the list empty.
    /// </summary>
    private void SetPlayers(Player[] list)
    {
        if (!this._isDisposed)
        {
            this.loadingSprite.gameObject.SetActive(false);
            this.players.Clear();
            if (list != null)
            {
                this.players.AddRange(list);
            }
        }
    }

    private void OnPlayersLoaded(CityOverviewResponse response, ManagedSocket socket)
    {
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            this.SetPlayers(response.OtherPlayers);
        }
    }
}

/// <summary>
/// Stacks one labelled row per key and value pair inside a container widget and grows the container
/// to fit them.
/// </summary>
public sealed class EntryListLayout : Mineria.Data.DisposableObject
{
    private System.Collections.Generic.List<LabeledControl2> entries;
    private UIWidget container;

    public EntryListLayout(UIWidget container)
    {
        this.container = container;
        this.entries = new System.Collections.Generic.List<LabeledControl2>();
    }

    public UIWidget GetContainer()
    {
        return this.container;
    }

    /// <summary>
    /// Rebuilds all rows: old ones are destroyed, then each pair becomes a row with the key as
    /// secondary and the value as primary text, in dictionary enumeration order. Rows run downward
    /// from y = -98, each centred on its slot and stretched to the container width, and the
    /// container height becomes 16 minus the final offset. Heights 40 and 60 place rows at -118 and
    /// -168, end at -198 and give a height of 214.
    /// </summary>
    public void SetEntries(System.Collections.Generic.Dictionary<string, string> values)
    {
        this.ClearEntries();
        int index;
        int offset;
        LabeledControl2 entry;
        foreach (System.Collections.Generic.KeyValuePair<string, string> pair in values)
        {
            entry = new LabeledControl2(this.container.gameObject);
            entry.SetSecondaryText(pair.Key);
            entry.SetPrimaryText(pair.Value);
            this.entries.Add(entry);
        }
        offset = -98;
        for (index = 0; index < this.entries.Count; index++)
        {
            // Integer division halves the height, so a row of height 41 is centred 20 below its
            // slot top.
            this.entries[index].UIObject.transform.localPosition = new UnityEngine.Vector3(0f, (float)(offset - this.entries[index].GetWidget().height / 2), 0f);
            this.entries[index].GetWidget().width = this.container.width;
            offset -= this.entries[index].GetWidget().height;
        }
        this.container.height = 16 - offset;
    }

    protected override void _DisposeInternal()
    {
        this.ClearEntries();
    }

    /// <summary>
    /// Destroys each row's objects, then empties the list; also runs on dispose.
    /// </summary>
    private void ClearEntries()
    {
        for (int i = 0; i < this.entries.Count; i++)
        {
            ResourceHelper.DestroyObject(this.entries[i]);
        }
        this.entries.Clear();
    }
}
