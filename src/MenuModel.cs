public sealed partial class MenuModel : Mineria.Data.ObservableEntity
{
    /// <summary>
    /// Which ring the current drag started on: the outer menu ring or the inner zoom ring; None
    /// between drags.
    /// </summary>
    private enum GestureMode
    {
        None,
        Menu,
        Zoom
    }

    public enum MenuCategory
    {
        REPORT 		= 0,
        KINGDOM 	= 1,
        ALLIANCE 	= 2,
        SETTING 	= 3,
        HELP 		= 4,
        RANK 		= 5,
        FRIENDS     = 6,
        ACHIEVEMENT = 7,
        BAG = 8,
        MARK = 9,
        CHAT = 10,
        MAIL = 11,
    }

    public delegate void ItemSelectedHandler(MenuCategory _index);

    /// <summary>
    /// True from a drag Start inside either ring until Stop; OnDrag reports its entry value to
    /// consume the gesture.
    /// </summary>
    private bool isDragging;

    /// <summary>
    /// Screen height over the UIRoot's minimum or maximum height when outside that range, else 1;
    /// scales every hit radius.
    /// </summary>
    private float uiScale;

    private UnityEngine.GameObject handleArrow;

    private UnityEngine.GameObject menuRoot;

    private UnityEngine.GameObject zoomDial;

    private UnityEngine.GameObject zoomKnob;

    private System.Collections.Generic.List<MenuControl> menus;

    /// <summary>
    /// Time of the last handle press, reset to 0 on release so a pending CheckLongPress does
    /// nothing.
    /// </summary>
    private float pressTime;

    /// <summary>
    /// Set by CheckLongPress and cleared on the next press; while true, a handle click does not
    /// toggle the menu.
    /// </summary>
    private bool isLongPressed;

    private GestureMode gestureMode;

    private Mineria.GUI.RotateToStop rotator;

    /// <summary>
    /// Last five menu angles and their times, used on release to compute fling speed.
    /// </summary>
    private Mineria.Data.CircularBuffer<float> angleSamples;

    private Mineria.Data.CircularBuffer<float> timeSamples;

    private Mineria.Data.DisposableEvent itemSelectedEvent = new Mineria.Data.DisposableEvent();

    private Mineria.Data.DisposableEvent longPressEvent = new Mineria.Data.DisposableEvent();

    private bool isExpanded;
    private float zoom;
    /// <summary>
    /// Menu angle and touch angle at drag Start; Progress applies the touch's angle change to the
    /// start menu angle.
    /// </summary>
    private float dragStartMenuAngle;
    private float dragStartTouchAngle;

    /// <summary>
    /// Builds one menu item per category in _menuList order, wires the handle and rotator events,
    /// and registers the drag and tap handlers that _DisposeInternal later unregisters.
    /// </summary>
    public MenuModel(UnityEngine.GameObject _UIObject, MenuModel.MenuCategory[] _menuList)
    {
        gestureMode = GestureMode.None;
        isExpanded = false;
        isDragging = false;
        menus = new System.Collections.Generic.List<MenuControl>();
        timeSamples = new Mineria.Data.CircularBuffer<float>(5);
        angleSamples = new Mineria.Data.CircularBuffer<float>(5);

        menuRoot = MineriaExtensions.FindChildByName(_UIObject, StringTable.GetString(-474628355));
        zoomDial = MineriaExtensions.FindChildByName(_UIObject, StringTable.GetString(-474652272));
        zoomKnob = MineriaExtensions.FindChildByName(zoomDial, StringTable.GetString(-474652058));
        handleArrow = MineriaExtensions.FindChildByName(_UIObject, StringTable.GetString(-474652042));

        // The arrow starts at -90 degrees, the collapsed pose that the IsExpanded setter tweens
        // from and back to.
        handleArrow.transform.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, -90.0f);

        rotator = menuRoot.GetComponent<Mineria.GUI.RotateToStop>();
        rotator.OnRotationChanged += HandleRotationChanged;
        rotator.OnRotateStopped += HandleRotateStopped;

        UIEventListener imgHandleEventListener = MineriaExtensions.GetEventListener(_UIObject, StringTable.GetString(-474624505));
        imgHandleEventListener.onClick = OnHandleClicked;
        imgHandleEventListener.onPress = OnHandlePressed;

        Mineria.HumanInput.TouchGestureListener.RegisterDragHandler(100, OnDrag);
        Mineria.HumanInput.TouchGestureListener.RegisterTapHandler(100, OnTap);

        for (int i = 0; i < _menuList.Length; ++i)
        {
            AddMenu(_menuList[i]);
        }

        uiScale = 1.0f;
        UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(_UIObject);
        if (uiRoot != null)
        {
            // For example a 540-pixel screen with minimum height 720 gives uiScale 0.75, so the
            // 40-pixel icon radius becomes 30.
            if (UnityEngine.Screen.height < uiRoot.minimumHeight)
            {
                uiScale = (float)UnityEngine.Screen.height / (float)uiRoot.minimumHeight;
            }
            else if (UnityEngine.Screen.height > uiRoot.maximumHeight)
            {
                uiScale = (float)UnityEngine.Screen.height / (float)uiRoot.maximumHeight;
            }
        }
    }

    public void AddItemSelectedListener(MenuModel.ItemSelectedHandler _listener)
    {
        itemSelectedEvent.Register(_listener);
    }

    public void RemoveItemSelectedListener(MenuModel.ItemSelectedHandler _listener)
    {
        itemSelectedEvent.Unregister(_listener);
    }

    public void AddLongPressListener(System.EventHandler _listener)
    {
        longPressEvent.Register(_listener);
    }

    public void RemoveLongPressListener(System.EventHandler _listener)
    {
        longPressEvent.Unregister(_listener);
    }

    public bool IsExpanded
    {
        get
        {
            return isExpanded;
        }
        set
        {
            // Only real changes act, so setting the same value neither tweens the arrow nor
            // touches the items.
            if (isExpanded != value)
            {
                this._SetProperty(StringTable.GetString(-474652083), ref isExpanded, value);

                if (isExpanded)
                {
                    TweenRotation.Begin(handleArrow, 0.1f, UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f)).from =
                        new UnityEngine.Vector3(0.0f, 0.0f, -90.0f);
                }
                else
                {
                    TweenRotation.Begin(handleArrow, 0.1f, UnityEngine.Quaternion.Euler(0.0f, 0.0f, -90.0f)).from =
                        new UnityEngine.Vector3(0.0f, 0.0f, 0.0f);
                }

                // Items are hidden or shown with the menu and re-snapped to pixels.
                foreach (MenuControl menu in menus)
                {
                    menu.UIObject.SetActive(isExpanded);
                    MineriaExtensions.MakePixelPerfect(menu.UIObject);
                }
            }
        }
    }

    public float MenuAngle
    {
        get
        {
            // Returns Unity's Euler z, which lies in 0 to 360, so a slight negative rotation reads
            // near 360.
            return menuRoot.transform.localRotation.eulerAngles.z;
        }
        set
        {
            // Writing rotates the whole root and then passes the new angle to each item through
            // UpdateMenuRotation.
            menuRoot.transform.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, value);
            UpdateMenuRotation();
        }
    }

    public float Zoom
    {
        get
        {
            return zoom;
        }
        set
        {
            if (zoom != value)
            {
                this._SetProperty(StringTable.GetString(-474627195), ref zoom, value);

                UpdateZoomDial();
            }
        }
    }

    /// <summary>
    /// Unlike the Zoom setter this skips _SetProperty and sets the field directly; both redraw the
    /// dial.
    /// </summary>
    public void SetZoomSilently(float _zoom)
    {
        if (zoom != _zoom)
        {
            zoom = _zoom;
            UpdateZoomDial();
        }
    }

    protected override void _DisposeInternal()
    {
        handleArrow	= null;
        menuRoot	= null;
        zoomDial	= null;
        zoomKnob	= null;

        // Rotator handlers are detached and items disposed before the touch handlers are
        // unregistered and the base disposes.
        if (rotator != null)
        {
            rotator.OnRotationChanged -= HandleRotationChanged;
            rotator.OnRotateStopped -= HandleRotateStopped;
        }

        if (menus != null)
        {
            foreach (MenuControl item in menus)
            {
                item.Dispose();
            }
            menus.Clear();
        }
        itemSelectedEvent.Dispose();

        Mineria.HumanInput.TouchGestureListener.UnregisterDragHandler(OnDrag);
        Mineria.HumanInput.TouchGestureListener.UnregisterTapHandler(OnTap);

        base._DisposeInternal();
    }

    private void HandleRotateStopped(object _sender, System.EventArgs _e)
    {
        // After a spin ends, a negative regulated angle springs back to 0 and one past the last
        // item's limit springs back to that limit, each over 0.2.
        float lCurrentAngle = MineriaExtensions.RegulateAngle(MenuAngle);
        if (lCurrentAngle < 0)
        {
            rotator.StartRotateWithTarget(UnityEngine.Vector3.zero, 0.2f);
        }
        else
        {
            float lMaxMenuAngle;
            // The limit is 19 per item minus 89.5: 8 items give 62.5; with 4 items it is -13.5 and
            // no upper limit applies.
            lMaxMenuAngle = 19.0f * menus.Count - 80.0f - 9.5f;
            if (lMaxMenuAngle > 0 && lCurrentAngle > lMaxMenuAngle)
            {
                rotator.StartRotateWithTarget(new UnityEngine.Vector3(0.0f, 0.0f, lMaxMenuAngle), 0.2f);
            }
        }

        foreach (MenuControl menu in menus)
        {
            MineriaExtensions.MakePixelPerfect(menu.UIObject);
        }
    }

    private void HandleRotationChanged(object _sender, System.EventArgs _e)
    {
        UpdateMenuRotation();
    }

    private void UpdateMenuRotation()
    {
        // Each item receives the root angle via SetRotation and is re-snapped to pixels.
        foreach (MenuControl menu in menus)
        {
            menu.SetRotation(MenuAngle);
            MineriaExtensions.MakePixelPerfect(menu.UIObject);
        }
    }

    private void AddMenu(MenuModel.MenuCategory _index)
    {
        MenuControl lNewMenu = new MenuControl(menuRoot);
        lNewMenu.SetCategory(_index);

        // Items sit on a 568-unit circle, the first at 80 degrees and each next one 19 degrees
        // less; the factor converts degrees to radians.
        float lMenuAngle = 80.0f - 19.0f * menus.Count;
        // For example index 0 at 80 degrees lands near (-559, 99), and index 4 at 4 degrees near
        // (-40, 567).
        lNewMenu.UIObject.transform.localPosition = new UnityEngine.Vector3(
            (-568.0f * UnityEngine.Mathf.Sin(0.017453292f * lMenuAngle)),
            (568.0f * UnityEngine.Mathf.Cos(0.017453292f * lMenuAngle)),
            0.0f);
        MineriaExtensions.MakePixelPerfect(lNewMenu.UIObject);

        lNewMenu.SetSelected(false);
        menus.Add(lNewMenu);
    }

    /// <summary>
    /// Maps a dial angle to zoom 1 at 7 degrees and 0 at 83; angles of 270 or more are treated as
    /// 7, giving 1. For example 45 gives 38/76 = 0.5.
    /// </summary>
    private float AngleToZoom(float _angle)
    {
        if (_angle >= 270.0f)
        {
            _angle = 7.0f;
        }
        else
        {
            _angle = UnityEngine.Mathf.Max(7.0f, UnityEngine.Mathf.Min(83.0f, _angle));
        }

        return (83.0f - _angle) / 76.0f;
    }

    private float ZoomToAngle(float _zoom)
    {
        // Inverse mapping: zoom 0.5 gives 7 + 38 = 45 degrees.
        return 7.0f + ((1 - zoom) * 76.0f);
    }

    private void UpdateZoomDial()
    {
        float lAngle = ZoomToAngle(zoom);
        zoomDial.transform.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, lAngle);
        // The knob is turned by the negative angle to cancel the dial's rotation.
        zoomKnob.transform.localRotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, -lAngle);
    }

    private bool OnDrag(Mineria.HumanInput.TouchGesturePhase _phase, UnityEngine.Vector3 _initPosition, UnityEngine.Vector3 _currPosition)
    {
        // Returns isDragging as it was on entry, so the Start that begins a drag is not consumed
        // but later phases of that drag are.
        bool lShouldEat = isDragging;
        if (IsExpanded)
        {
            float lDeltaAngle;

            // Both rings are centred on the screen's bottom-right corner.
            UnityEngine.Vector3 lRotationCenter = new UnityEngine.Vector3((float)UnityEngine.Screen.width, 0.0f, _currPosition.z);
            switch (_phase)
            {
                case Mineria.HumanInput.TouchGesturePhase.Start:
                    // A new touch stops any spin and clears the fling samples.
                    rotator.StopRotate();
                    timeSamples.Clear();
                    angleSamples.Clear();

                    double lDistance = UnityEngine.Vector3.Distance(_currPosition, lRotationCenter);
                    // Distance 460–680 (scaled) starts a menu drag and 320–460 a zoom drag; other
                    // touches start nothing. For example uiScale 0.75 makes the menu ring 345–510.
                    if (lDistance > 460.0f * uiScale && lDistance < 680.0f * uiScale)
                    {
                        isDragging = true;
                        dragStartMenuAngle = MenuAngle;
                        dragStartTouchAngle = UnityEngine.Quaternion
                            .FromToRotation(UnityEngine.Vector3.up, _currPosition - lRotationCenter)
                            .eulerAngles.z;

                        timeSamples.Push(UnityEngine.Time.time);
                        angleSamples.Push(MenuAngle);

                        // Highlights the first item within 40 scaled pixels of the touch, if any.
                        foreach (MenuControl menu in menus)
                        {
                            float lMenuIconDistance = UnityEngine.Vector3.Distance(
                                _currPosition,
                                UICamera.mainCamera.WorldToScreenPoint(menu.UIObject.transform.position));
                            if (lMenuIconDistance < 40.0f * uiScale)
                            {
                                menu.SetSelected(true);
                                break;
                            }
                        }

                        gestureMode = GestureMode.Menu;
                    }
                    else if (lDistance > 320.0f * uiScale && lDistance < 460.0f * uiScale)
                    {
                        isDragging = true;
                        gestureMode = GestureMode.Zoom;
                    }

                    break;

                case Mineria.HumanInput.TouchGesturePhase.Progress:
                    rotator.StopRotate();

                    if (isDragging)
                    {
                        switch (gestureMode)
                        {
                            case GestureMode.Zoom:
                                // The angle between the knob's local position and the touch
                                // direction becomes the new Zoom through AngleToZoom.
                                Zoom = AngleToZoom(
                                    UnityEngine.Quaternion.FromToRotation(
                                        zoomKnob.transform.localPosition,
                                        _currPosition - lRotationCenter).eulerAngles.z);
                                break;

                            case GestureMode.Menu:
                                lDeltaAngle = UnityEngine.Quaternion.FromToRotation(
                                    UnityEngine.Vector3.up,
                                    _currPosition - lRotationCenter).eulerAngles.z;
                                // For example start menu 20, start touch 300 and touch now 310
                                // give MenuAngle 30.
                                MenuAngle = dragStartMenuAngle + lDeltaAngle - dragStartTouchAngle;

                                timeSamples.Push(UnityEngine.Time.time);
                                angleSamples.Push(MenuAngle);
                                break;
                        }
                    }

                    break;

                case Mineria.HumanInput.TouchGesturePhase.Stop:
                    if (isDragging)
                    {
                        switch (gestureMode)
                        {
                            case GestureMode.Menu:
                                timeSamples.Push(UnityEngine.Time.time);
                                angleSamples.Push(MenuAngle);

                                // Every item's highlight is cleared on release.
                                foreach (MenuControl menu in menus)
                                {
                                    menu.SetSelected(false);
                                }

                                // Fling: the regulated angle change between the First and Last
                                // samples must exceed 5 degrees, then a per-second speed above 1
                                // spins the rotator, capped at ±100.
                                float lAngleDistance = MineriaExtensions.RegulateAngle(angleSamples.Last - angleSamples.First);
                                if (UnityEngine.Mathf.Abs(lAngleDistance) > 5.0f)
                                {
                                    // For example 30 degrees over 0.2 s gives 150 per second,
                                    // capped to 100; anything slower snaps via
                                    // HandleRotateStopped.
                                    lAngleDistance /= timeSamples.Last - timeSamples.First;
                                    if (UnityEngine.Mathf.Abs(lAngleDistance) > 1.0f)
                                    {
                                        if (UnityEngine.Mathf.Abs(lAngleDistance) > 100.0f)
                                        {
                                            lAngleDistance = 100.0f * UnityEngine.Mathf.Sign(lAngleDistance);
                                        }

                                        rotator.StartRotateWithSpeed(
                                            new UnityEngine.Vector3(0.0f, 0.0f, lAngleDistance),
                                            0.5f);
                                    }
                                    else
                                    {
                                        HandleRotateStopped(this, null);
                                    }
                                }
                                else
                                {
                                    HandleRotateStopped(this, null);
                                }
                                break;
                        }
                    }

                    // Cleared on every Stop, also for zoom drags and touches outside the rings.
                    isDragging = false;
                    gestureMode = GestureMode.None;
                    break;
            }
        }
        return lShouldEat;
    }

    private bool OnTap(UnityEngine.Vector3 _screenPosition)
    {
        bool lShouldEat = false;

        foreach (MenuControl menu in menus)
        {
            float lMenuIconDistance = UnityEngine.Vector3.Distance(
                _screenPosition,
                UICamera.mainCamera.WorldToScreenPoint(menu.UIObject.transform.position));

            // Only while expanded; the first item in list order within 80 scaled pixels is
            // selected and the tap consumed.
            if (isExpanded && lMenuIconDistance < 80.0f * uiScale)
            {
                Mineria.Audio.AudioManager.PlaySound(StringTable.GetString(-474652078));
                itemSelectedEvent.Invoke(menu.Category());
                lShouldEat = true;
                break;
            }
        }

        return lShouldEat;
    }

    private void OnHandleClicked(UnityEngine.GameObject _gameObject)
    {
        // A click that ends a long press does not toggle the menu.
        if (!isLongPressed)
        {
            IsExpanded = !IsExpanded;
            Mineria.Audio.AudioManager.PlaySound(StringTable.GetString(-474647665));
        }
    }

    private void OnHandlePressed(UnityEngine.GameObject _gameObject, bool _isPressed)
    {
        // Written on both press and release; the release branch below overwrites it with 0.
        pressTime = UnityEngine.Time.time;

        if (_isPressed)
        {
            isLongPressed = false;
            // Checks after 0.5 s whether the press is still held.
            Mineria.Utils.UpdateManager.BeginInvoke(CheckLongPress, 0.5f);
        }
        else
        {
            pressTime = 0.0f;
        }
    }

    private void CheckLongPress()
    {
        // The 0.1 slack accepts a check that runs slightly early: any press held over 0.4 s at
        // check time counts as long.
        if (pressTime > 0 && UnityEngine.Time.time - pressTime + 0.1f > 0.5f)
        {
            longPressEvent.Invoke(this, null);
            isLongPressed = true;
        }
    }
}
