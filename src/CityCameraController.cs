using System;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Utils;
using SH.Controller;

/// <summary>
/// Moves and zooms an orthographic camera over a scaled map in response to drag, pinch and
/// scroll-wheel gestures, and keeps the view inside the map. The constructor scales the map holder
/// and subscribes to position events of the optional drift and shake components on the target
/// model. It also registers the three gesture handlers, and _DisposeInternal removes them.
/// One-finger drags pan the target model from the position captured at touch down and may hand off
/// to a drift; two-finger gestures are classified as pinch or drag before acting. Every position or
/// zoom change runs _HandleBounds, which pushes the target back so the map covers the screen and
/// then refreshes UI followers.
/// </summary>
public sealed class CityCameraController : ObservableEntity, IZoomable, INotifyPropertyChanged
{
    /// <summary>
    /// How a two-finger gesture is read: it starts Undecided, and _HandlePinchTouchPhaseProgress
    /// moves it to Pinch or Drag from the direction score of the two touches.
    /// </summary>
    private enum GestureMode
    {
        Undecided,
        Pinch,
        Drag,
    }

    private GestureMode controlState;
    private Camera cam;
    private GameObject targetModel;
    private GameObject mapHolder;

    /// <summary>
    /// Orthographic size captured when a pinch or scroll starts; zoom steps are applied relative to
    /// this value, not to the current size.
    /// </summary>
    private float onTouchZoom;
    private float mapScale;

    /// <summary>
    /// Target position at drag start; each progress step sets Position from this plus the total
    /// finger offset, so small steps do not accumulate error.
    /// </summary>
    private Vector3 onTouchCamPosition;
    private Vector3 cameraRight;
    private Vector3 cameraUp;

    /// <summary>
    /// Unscaled map half-extent; _GetMapSize multiplies it by mapScale for the zoom limits, while
    /// _TransformRect uses it in the map holder's local space, where TransformPoint applies the
    /// holder's scale.
    /// </summary>
    private Vector3 mapSize;

    private float zoomMax;
    private float zoomMin;

    private DriftToStop driftToStop;
    private CameraControllerShake cameraControllerShake;

    /// <summary>
    /// Recent touch samples during a drag, pushed in step with recentTimes so matching entries
    /// belong together; _HandleTouchPhaseStop derives the release velocity from the First and Last
    /// entries.
    /// </summary>
    private CircularBuffer<Vector3> recentPositions;
    private CircularBuffer<float> recentTimes;

    private bool _isEnabled = false;
    public bool IsEnabled {
      get {return this._isEnabled;}
      set {this._isEnabled = value;}
    }

    /// <summary>
    /// Finger positions that the pinch spread is measured against; re-based when a drag turns into
    /// a pinch so the zoom starts from that moment.
    /// </summary>
    private Vector3 onStartDragOnePosition;
    private Vector3 onStartDragTwoPosition;

    public CityCameraController(GameObject targetModel, Camera cam, GameObject MapHolder, float scale)
    {
        this.targetModel = targetModel;
        this.cam = cam;
        this.mapScale = scale;
        this.mapHolder = MapHolder;
        // Multiplies rather than sets the scale, so the holder's existing scale is kept and
        // multiplied by mapScale.
        this.mapHolder.transform.localScale *= mapScale;
        // Both components are optional; every use below is guarded by a null check.
        driftToStop = targetModel.GetComponent<DriftToStop>();
        cameraControllerShake = targetModel.GetComponent<CameraControllerShake>();

        recentPositions = new CircularBuffer<Vector3>(5);
        recentTimes = new CircularBuffer<float>(5);

        IsEnabled = true;

        if (!object.Equals(driftToStop, null))
        {
            driftToStop.OnPositionChanged += _OnPositionChanged;
        }

        if (!object.Equals(cameraControllerShake, null))
        {
            cameraControllerShake.OnPositionChanged += _OnShakePositionChanged;
        }

        TouchGestureListener.RegisterDragHandler(TouchTargets.Everything, _HandleDrag);
        TouchGestureListener.RegisterPinchHandler(TouchTargets.Everything, _HandlePinch);
        TouchGestureListener.RegisterScrollWheelHandler(TouchTargets.Everything, _HandleScrollWheel);

        // Map half-extent before scaling; the zoom limits below are derived from it.
        mapSize = new Vector3(10.24f, 7.68f, 0.1f);
        zoomMin = GameSettings2.Current.ZoomMultiplier;
        // Orthographic size is half the visible height, so the cap starts at the map's half
        // height; if the screen aspect then shows more than the map's half width, the cap is
        // lowered. E.g. scale 1 on 1920x1080: 7.68/1080*1920 = 13.65 > 10.24, so zoomMax becomes
        // 10.24/1920*1080 = 5.76.
        zoomMax = _GetMapSize().y;
        if (zoomMax / Screen.height * Screen.width > _GetMapSize().x)
        {
            zoomMax = _GetMapSize().x / Screen.width * Screen.height;
        }

        // Goes through the setter, so the default is clamped to the limits and bounds are applied
        // right away.
        ZoomValue = GameSettings.CityViewDefaultZoom;
    }

    private Vector3 _GetMapSize()
    {
        return mapSize * mapScale;
    }

    /// <summary>
    /// Removes every subscription made in the constructor so the listener and components stop
    /// calling this instance, then clears targetModel before the base cleanup.
    /// </summary>
    protected override void _DisposeInternal()
    {
        TouchGestureListener.UnregisterDragHandler(_HandleDrag);
        TouchGestureListener.UnregisterPinchHandler(_HandlePinch);
        TouchGestureListener.UnregisterScrollWheelHandler(_HandleScrollWheel);

        if (!object.Equals(driftToStop, null))
        {
            driftToStop.OnPositionChanged -= _OnPositionChanged;
        }

        if (!object.Equals(cameraControllerShake, null))
        {
            cameraControllerShake.OnPositionChanged -= _OnShakePositionChanged;
        }
        targetModel = null;

        base._DisposeInternal();
    }

    /// <summary>
    /// Runs when the drift component moves the target: clamps it to the map, notifies listeners,
    /// then re-bases the shake origin on the clamped position.
    /// </summary>
    private void _OnPositionChanged(object sender, EventArgs e)
    {
        _HandleBounds();
        _NotifyPropertyChanged("Position");

        if(this.cameraControllerShake != null)
            this.cameraControllerShake.OriginPosition = this.targetModel.transform.position;
    }
    /// <summary>
    /// Same clamping and notification as the drift case, but leaves the shake origin unchanged.
    /// </summary>
    private void _OnShakePositionChanged(object sender, EventArgs e)
    {
        _HandleBounds();
        _NotifyPropertyChanged("Position");
    }

    public Vector3 Position
    {
        get
        {
            return targetModel.transform.position;
        }
        set
        {
            // Assigning the current position is a no-op: no clamping, notification or shake
            // update.
            if (targetModel.transform.position != value)
            {
                targetModel.transform.position = value;
                // Clamping runs after the assignment, so Position may read back different from the
                // value set.
                _HandleBounds();
                _NotifyPropertyChanged("Position");

                if (cameraControllerShake != null) {
                    cameraControllerShake.OriginPosition = targetModel.transform.position;
                }
            }
        }
    }

    public float ZoomValue
    {
        get
        {
            return cam.orthographicSize;
        }
        set
        {
            // E.g. with limits 2 and 5.76, setting 9 stores 5.76. Bounds run afterwards because a
            // larger view may now reach past the map.
            cam.orthographicSize = Mathf.Clamp(value, zoomMin, zoomMax);
            _NotifyPropertyChanged("ZoomValue");
            _HandleBounds();
        }
    }

    public float ZoomMax
    {
        get
        {
            return zoomMax;
        }
    }

    public float ZoomMin
    {
        get
        {
            return zoomMin;
        }
    }

    public float Zoom
    {
        get
        {
            // Normalized zoom, 0 at ZoomMin and 1 at ZoomMax; e.g. limits 2 and 6 with size 3 give
            // 0.25.
            return (ZoomValue - ZoomMin) / (ZoomMax - ZoomMin);
        }
        set
        {
            // Inverse of the getter; results outside the limits are clamped by ZoomValue.
            ZoomValue = ZoomMin + (ZoomMax - ZoomMin) * value;
        }
    }

    public void Refresh()
    {
        _HandleBounds();
    }

    /// <summary>
    /// For a camera moved from outside, such as by a tween: clamps it like a drift move does.
    /// </summary>
    public void NotifyPositionChanged()
    {
        _OnPositionChanged(this, EventArgs.Empty);
    }

    #region Gesture Handlers

    /// <summary>
    /// Zoom step shared by pinch and scroll: sets the size from onTouchZoom, so a positive delta
    /// zooms in. E.g. onTouchZoom 5 and delta 0.01 give 4.8.
    /// </summary>
    private void _HandleDrag(float delta)
    {
        ZoomValue = onTouchZoom - delta * 20;
    }

    #region _HandleDrag Components
    /// <summary>
    /// Any drag first cancels a running drift, then dispatches by phase; returns false on every
    /// path.
    /// </summary>
    private bool _HandleDrag(TouchGesturePhase phase, Vector3 start, Vector3 end)
    {
        if (IsEnabled)
        {
            if (!object.Equals(driftToStop, null))
            {
                driftToStop.StopDrift();
            }

            switch (phase)
            {
                case TouchGesturePhase.Start:
                    _HandleTouchPhaseStart(end);
                    break;

                case TouchGesturePhase.Progress:
                    _HandleTouchPhaseProgress(start, end);
                    break;

                case TouchGesturePhase.Stop:
                    _HandleTouchPhaseStop(end);
                    break;
            }
        }
        return false;
    }

    private void _HandleTouchPhaseStart(Vector3 lastPoint)
    {
        // initialize variables;
        recentPositions.Clear();
        recentTimes.Clear();
        // Seeds the buffers with the touch point so a later stop has a starting sample.
        recentPositions.Push(lastPoint);
        recentTimes.Push(Time.time);

        // Captures the pan origin and the screen-aligned world axes once, so the whole drag uses
        // the axes in effect at touch down.
        onTouchCamPosition = Position;
        cameraUp = ScreenGeometry.GetVerticalScreenVector(cam);
        cameraRight = ScreenGeometry.GetHorizontalScreenVector(cam);
    }

    private void _HandleTouchPhaseProgress(Vector3 start, Vector3 end)
    {
        recentPositions.Push(end);
        recentTimes.Push(Time.time);

        // Offset is the total finger travel since start divided by screen size, so a full-screen
        // swipe moves by one whole axis vector; the Position setter then clamps and notifies.
        Position = onTouchCamPosition + cameraUp * (end.x - start.x) / Screen.width + cameraRight * (end.y - start.y) / Screen.height;
    }

    private void _HandleTouchPhaseStop(Vector3 lastPoint)
    {
        // Drift starts only when the drift component exists and more than three samples were
        // recorded.
        if (!object.Equals(driftToStop, null) &&
            recentPositions.Length > 3)
        {
            recentPositions.Push(lastPoint);
            recentTimes.Push(Time.time);

            // Ground-space difference between the First and Last samples over their time span, in
            // ground units per second.
            Vector3 speed = (ScreenGeometry.ScreenToGround(cam, recentPositions.First) - 
                ScreenGeometry.ScreenToGround(cam, recentPositions.Last)) / (recentTimes.Last - recentTimes.First);
            // Dividing by the zoom makes the threshold scale with the view: speed 3 at size 5
            // gives 0.6 and drifts, at size 10 it gives 0.3 and does not.
            if ((speed.magnitude / cam.orthographicSize) > 0.5f)
            {
                driftToStop.StartDrift(speed, 0.75f);
            }

            // Cleared only in this branch; otherwise the next touch start clears them.
            recentPositions.Clear();
            recentTimes.Clear();
        }
    }
    #endregion _HandleDrag Components

    /// <summary>
    /// Returns the map's on-screen rectangle in pixels by taking its corners at plus and minus
    /// mapSize in holder-local space, moving them to world space with the holder transform, then
    /// projecting them with the camera.
    /// </summary>
    private Rect _TransformRect()
    {
        Vector3 lowerLeft = new Vector3(mapSize.x * -1.0f, mapSize.y, 0.0f);
        Vector3 upperRight = new Vector3(mapSize.x, mapSize.y * -1.0f, 0.0f);

        lowerLeft = cam.WorldToScreenPoint(mapHolder.transform.TransformPoint(lowerLeft));
        upperRight = cam.WorldToScreenPoint(mapHolder.transform.TransformPoint(upperRight));

        return new Rect(lowerLeft.x, upperRight.y, upperRight.x - lowerLeft.x, lowerLeft.y - upperRight.y);
    }

    private void _RecordInformationForLog()
    {
        // Writes target position and zoom as one string under a fixed log key.
        DebugLog.Write("TouchInformation2", string.Format("{0}.{1}", targetModel.transform.position.ToString(), cam.orthographicSize));
    }

    /// <summary>
    /// Clamp the camera view port into the map.  Or the map is smaller than the view
    /// center the map.
    /// </summary>
    private void _HandleBounds()
    {
        // calculate boundaries.
        Rect viewPort = _TransformRect();
        // Starts at the screen center; each edge gap shifts this point, and the shifted point's
        // ground position becomes the new target.
        Vector3 cameraTargetModel = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        bool isOut = false;
        // Map's left edge lies right of the screen's left edge: shift right by the gap. E.g. map
        // spanning x 40 to 1960 on a 1920 screen gives gap 40, moving the point to 1000. Only one
        // branch of each pair runs.
        if (viewPort.center.x - viewPort.width / 2 > 0)
        {
            cameraTargetModel.x += viewPort.center.x - viewPort.width / 2;
            isOut = true;
        }
        else if (viewPort.center.x + viewPort.width / 2 < Screen.width)
        {
            // Map's right edge lies left of the screen's right edge: shift left by the gap.
            cameraTargetModel.x -= Screen.width - viewPort.center.x - viewPort.width / 2;
            isOut = true;
        }
        // Same correction on the vertical axis, checking the lower edge first.
        if (viewPort.center.y - viewPort.height / 2 > 0)
        {
            cameraTargetModel.y += viewPort.center.y - viewPort.height / 2;
            isOut = true;
        }
        else if (viewPort.center.y + viewPort.height / 2 < Screen.height)
        {
            cameraTargetModel.y -= Screen.height - viewPort.center.y - viewPort.height / 2;
            isOut = true;
        }
        // Moves only when a gap was found, keeping the model's own y and taking x and z from the
        // ground point. Writes the transform directly, so no Position notification or shake update
        // happens here.
        if (isOut)
        {
            cameraTargetModel = ScreenGeometry.ScreenToGround(cam, cameraTargetModel);
            targetModel.transform.position = new Vector3(
                cameraTargetModel.x, 
                targetModel.transform.position.y, 
                cameraTargetModel.z);
        }
        // Runs on every call, even without a correction, so UI followers track each pan and zoom.
        UIFollowTarget.UpdateTargets();
    }
    #endregion

    #region Pinch Components
    /// <summary>
    /// Two-finger entry: cancels drift and dispatches by phase like the one-finger handler,
    /// returning false.
    /// </summary>
    private bool _HandlePinch(TouchGesturePhase phase, Vector3 startOne, Vector3 startTwo, Vector3 endOne, Vector3 endTwo)
    {
        if (IsEnabled)
        {
            if (!object.Equals(driftToStop, null))
            {
                driftToStop.StopDrift();
            }

            switch (phase)
            {
                case TouchGesturePhase.Start:
                    _HandlePinchTouchPhaseStart(startOne, startTwo);
                    break;

                case TouchGesturePhase.Progress:
                    _HandlePinchTouchPhaseProgress(startOne, startTwo, endOne, endTwo);
                    break;

                case TouchGesturePhase.Stop:
                    _HandlePinchTouchPhaseStop(endOne, endTwo);
                    break;
            }
        }
        return false;
    }

    private void _HandlePinchTouchPhaseStart(Vector3 startOne, Vector3 startTwo)
    {
        // initiatize variables;
        onTouchCamPosition = cam.transform.localPosition;
        // Zoom base for the pinch, while the start finger positions become the spread reference.
        onTouchZoom = cam.orthographicSize;
        controlState = GestureMode.Undecided;
        onStartDragOnePosition = startOne;
        onStartDragTwoPosition = startTwo;

    }

    private void _HandlePinchTouchPhaseProgress(Vector3 startOne, Vector3 startTwo, Vector3 lastOne, Vector3 lastTwo)
    {
        // The mode is chosen from this score: above 0.9 becomes Drag, below 0 becomes Pinch,
        // anything between waits for more movement.
        float status = GeometryUtil.DirectionSimilarity(startOne, startTwo, lastOne, lastTwo);
        switch (controlState)
        {
            // ignore stage;
            case GestureMode.Undecided:
                if (status > 0.9f)
                {
                    controlState = GestureMode.Drag;
                    // Starts a one-finger drag at the fingers' midpoint so the pan uses the same
                    // origin and buffers as a single touch.
                    _HandleTouchPhaseStart((startOne + startTwo) / 2);
                }
                else if (status < 0f)
                {
                    controlState = GestureMode.Pinch;
                }
                break;

            // pinch stage;
            case GestureMode.Pinch:
                // Change in finger spread since the reference, as a fraction of screen width. E.g.
                // spread 200 to 400 px on a 1000 px screen gives 0.2, so the size drops by 4 below
                // onTouchZoom.
                _HandleDrag((Vector3.Distance(lastTwo, lastOne) - Vector3.Distance(onStartDragTwoPosition, onStartDragOnePosition)) / Screen.width);
                break;

            // drag stage
            case GestureMode.Drag:
                // Spreading to more than twice the starting distance switches to Pinch, re-basing
                // the reference on the current points so the first zoom step starts at zero.
                if (Vector3.Distance(lastOne, lastTwo) > Vector3.Distance(startOne, startTwo) * 2f)
                {
                    onStartDragOnePosition = lastOne;
                    onStartDragTwoPosition = lastTwo;
                    controlState = GestureMode.Pinch;
                }
                else
                {
                    // Pans by the travel of the fingers' midpoint.
                    _HandleTouchPhaseProgress((startOne + startTwo) / 2, (lastOne + lastTwo) /2);
                }
                break;
        }
    }

    private void _HandlePinchTouchPhaseStop(Vector3 lastOne, Vector3 lastTwo)
    {
        // If still in drag mode, allow it to drift to stop.
        if (controlState == GestureMode.Drag)
        {
            // Uses the midpoint, matching the point the drag panned with.
            _HandleTouchPhaseStop((lastOne + lastTwo) / 2);
        }
    }
    #endregion Pinch Components

    #region Scroll-Whell Handler Components
    /// <summary>
    /// Each wheel event is one fixed step, so only the sign of amount matters; the base is
    /// re-captured first, so steps compound: 5 becomes 4.8, then 4.6. Returns false.
    /// </summary>
    private bool _HandleScrollWheel(float amount)
    {
        // Only when scroll-wheel is allowed to control current camera.
        if (IsEnabled && !GameViewHelper.HasFullScreenDialog())
        {
            onTouchCamPosition = cam.transform.localPosition;
            onTouchZoom = cam.orthographicSize;
            float multi;
            if (amount > 0)
            {
                multi = 0.01f;
            }
            else
            {
                multi = -0.01f;
            }
            _HandleDrag(multi);
        }
        return false;
    }
    #endregion Scroll-Whell Handler Components
}
