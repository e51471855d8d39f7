/*
 * Shows one continent's map in a dialog over a blocked, blurred background, which the player can
 * drag, pinch, scroll and tap. The dialog switches between three zoom states as the scale crosses
 * thresholds worked out at start. _InitializeDialog builds the ContinentMap, sets the fit, min,
 * max and overview zooms, wires the buttons through an InitContext and registers the gesture
 * handlers; _DestroyDialog undoes those registrations. Every scale change, whether from gestures,
 * the zoom coroutine or buttons, goes through SetZoom, which picks the map's detail level,
 * rescales the position, updates the state and keeps the section overlay aligned. While server
 * time is before jpc or jpd, a decisecond update shows a countdown flag.
 */
using System;
using System.Collections;

using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Utils;

using UnityEngine;


public sealed partial class TerritoryDialog : UIDialog, IUpdatable
{
    /// <summary>
    /// SetZoom picks the state from the scale: below _overviewZoom it is Overview, up to and
    /// including _fitZoom it is Normal, and above that it is ZoomedIn.
    /// </summary>
    enum DialogState
    {
        Normal,
        Overview,
        ZoomedIn
    }

    #region Private Fields
    /// <summary>
    /// StringTable keys of the six controls that _FadeControls tweens together. The guild war and
    /// element mode methods also show or hide several of them, and a fade does not change which
    /// ones are active.
    /// </summary>
    static readonly int[] _fadedControlKeys = { -474661209, -474663308, -474661194, -474643674, -474661244, -474661226 };

    ContinentMap _continentMap;
    MapSectionControl _sectionControl;
    Action _onClose;
    /// <summary>
    /// The scale below which the dialog is in Overview, set once to halfway between fit zoom and
    /// min zoom.
    /// </summary>
    float _overviewZoom;
    /// <summary>
    /// The scale at which the map's height fills the manual screen height; Normal spans every scale
    /// up to it.
    /// </summary>
    float _fitZoom;
    DialogState _state;
    /// <summary>
    /// True while _AnimateZoom runs; _OnTap ignores taps for that time.
    /// </summary>
    bool _isAnimating;
    /// <summary>
    /// The manual scale captured at drag start; finger movement is divided by it.
    /// </summary>
    float _dragScale;
    Vector3 _dragStartPosition;
    float _pinchStartZoom;
    GameObject _flagIntro;
    UILabel _flagTimer;
    UI2DSprite _flagImage;
    UISpriteArray _flagSprites;
    #endregion Private Fields

    #region Private Properties
    DialogState _GetState() => _state;

    void _SetState(DialogState value) {
        // The early return means repeated SetZoom calls within one band do nothing here.
        // _InitializeDialog relies on this by writing _state directly.
        if (_state == value) return;

        _state = value;

        switch (_state) {
        case DialogState.ZoomedIn:
        case DialogState.Normal:
            if (_sectionControl != null) {
                // Leaving Overview fades the overlay out over 0.5 s; the overlay object is kept
                // for reuse.
                TweenAlpha.Begin(_sectionControl.UIObject, 0.5f, 0f);

                // The dialog's own origin, carried into the section child's local space, is the
                // point whose section becomes the new territory.
                var center = DialogObject.transform.TransformPoint(Vector3.zero);
                center = _sectionControl.UIObject.GetChild(StringTable.igx(-474641470)).transform.InverseTransformPoint(center);

                SetTerritory(_sectionControl.FindSectionAt(center));
            }

            // Normal brings the controls back to full alpha, while ZoomedIn keeps them hidden.
            _FadeControls(_state == DialogState.Normal ? 1f : 0f);
            break;

        case DialogState.Overview:
            if (_sectionControl == null) {
                // Created on the first entry into Overview and reused after that. Its 0.75 y scale
                // matches the map's, so sections line up with tiles.
                _sectionControl = new MapSectionControl(DialogObject, _continentMap.GetContinent());
                _sectionControl.UIObject.transform.localScale = new Vector3(1, 0.75f, 1);
                _sectionControl.AddScaleListener(_OnSectionSelected);
            }

            // Re-centred on the current continent every time Overview is entered, then faded in
            // from 0 to 1.
            _sectionControl.SetCenterSection(_continentMap.GetContinent());
            TweenAlpha.Begin(_sectionControl.UIObject, 0.5f, 1f).from = 0f;

            _FadeControls(0f);
            break;
        }
    }
    #endregion Private Properties

    #region Private Methods
    protected override void _DestroyDialog() {
        // Each handler registered in _InitializeDialog is removed here, before the map and overlay
        // they read are destroyed.
        TouchGestureListener.UnregisterDragHandler(_OnDrag);
        TouchGestureListener.UnregisterPinchHandler(_OnPinch);
        TouchGestureListener.UnregisterScrollWheelHandler(_OnScrollWheel);
        TouchGestureListener.UnregisterTapHandler(_OnTap);

        ResourceHelper.DestroyAndClear(ref _continentMap);
        ResourceHelper.DestroyAndClear(ref _sectionControl);

        // Also stops the flag countdown if it is still registered.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);

        base._DestroyDialog();
    }

    void _FadeControls(float alpha) {
        foreach (var key in _fadedControlKeys) {
            // Each keyed control gets its own 0.5 s alpha tween toward the same target.
            TweenAlpha.Begin(DialogObject.GetChild(StringTable.igx(key)), 0.5f, alpha);
        }
    }

    /// <summary>
    /// Runs in five steps 0.02 s apart. Each step lerps the zoom from start to target and the map
    /// position from start to the origin. For example, going from 1 to 2 gives the zooms 1.2, 1.4,
    /// 1.6, 1.8 and 2.0.
    /// </summary>
    IEnumerator _AnimateZoom(float a) {
        _isAnimating = true;
        var b = CurrentZoom();

        // The start position is captured once, so every step lerps from the same point.
        var c = _continentMap.UIObject.transform.localPosition;

        for (var i = 1; i <= 5; i++) {
            SetZoom(Mathf.Lerp(b, a, i / 5f));

            _continentMap.UIObject.transform.localPosition = Vector3.Lerp(c, Vector3.zero, i / 5f);
            // Keeps the overlay on the map after every step.
            _SyncSectionControl();

            yield return new WaitForSeconds(0.02f);
        }

        _isAnimating = false;
    }

    bool _OnDrag(TouchGesturePhase a, Vector3 b, Vector3 c) {
        // After disposal the handler returns false; otherwise it returns !_isDisposed, as the
        // other gesture handlers do.
        if (_isDisposed) return false;

        switch (a) {
        case TouchGesturePhase.Start:
            // Start records the map position and manual scale, so Progress can move the map
            // relative to the gesture start.
            _dragStartPosition = _continentMap.UIObject.transform.localPosition;
            _dragScale = AppEnvironment.GetManualScale();

            // The screen point goes through the UI camera into world space, then into the map
            // child's local space.
            var d = _continentMap.UIObject.GetChild(StringTable.igx(-474615824)).transform.InverseTransformPoint(UICamera.currentCamera.ScreenToWorldPoint(b));
            // The tile lookup takes the local z coordinate as its y; _OnTap does the same.
            d.y = d.z;

            _continentMap.EnlargeTileAt(d);
            break;

        case TouchGesturePhase.Progress:
            // New position = start + (c - b) / manual scale; for example, a finger move of 100 px
            // with a manual scale of 2 moves the map 50 units.
            _continentMap.UIObject.transform.localPosition = _dragStartPosition + (c - b) / _dragScale;

            _continentMap.RefreshMarkers(false);
            _SyncSectionControl();
            break;

        case TouchGesturePhase.Stop:
            // Stop clears the tile that Start enlarged.
            _continentMap.ResetHoveredTile();
            break;
        }

        return !_isDisposed;
    }

    bool _OnPinch(TouchGesturePhase a, Vector3 b, Vector3 c, Vector3 d, Vector3 e) {
        if (_isDisposed) return false;

        switch (a) {
        case TouchGesturePhase.Stop:
            break;
        case TouchGesturePhase.Start:
            // Start remembers the zoom, so Progress scales from it rather than compounding each
            // update.
            _pinchStartZoom = CurrentZoom();
            break;
        case TouchGesturePhase.Progress:
            // Zoom = start zoom × distance(e, d) / distance(c, b); for example, a start zoom of 1
            // with distances of 150 and 100 gives 1.5.
            SetZoom(_pinchStartZoom * Vector3.Distance(e, d) / Vector3.Distance(c, b));
            break;
        }

        return !_isDisposed;
    }

    bool _OnTap(Vector3 a) {
        // Taps during a zoom animation are dropped, but the handler still reports !_isDisposed.
        if (_isDisposed || _isAnimating) return !_isDisposed;

        var b = _continentMap.UIObject.GetChild(StringTable.igx(-474615824)).transform.InverseTransformPoint(UICamera.currentCamera.ScreenToWorldPoint(a));
        b.y = b.z;

        _continentMap.HandleTileClick(b);

        return !_isDisposed;
    }

    bool _OnScrollWheel(float a) {
        if (_isDisposed) return false;

        var b = CurrentZoom();
        float c;
        // A fixed step: any positive delta zooms in by 0.05 and anything else zooms out by 0.05,
        // whatever the delta's size.
        if (a > 0) c = 0.05f; else c = -0.05f;

        SetZoom(b + c);

        return !_isDisposed;
    }

    void _SyncSectionControl() {
        // The overlay exists only after the first entry into Overview.
        if (_sectionControl == null) return;

        // The overlay copies the map's position and scale, so sections stay over the matching
        // tiles.
        _sectionControl.UIObject.transform.localPosition = _continentMap.UIObject.transform.localPosition;
        _sectionControl.SetScale(_continentMap.GetCurrentScale());
    }

    void _OnSectionSelected(Continent continent) {
        SetTerritory(continent);
        // The target equals the current zoom, so SetZoom returns early at each step; only the
        // position glides from where SetTerritory placed the map to the origin.
        UpdateManager.BeginCoroutine(_AnimateZoom(CurrentZoom()));
    }

    void _OnFlagClicked(GameObject go) {
        // Before jpc, the message shows the time left to jpc; between jpc and jpd, the time left
        // to jpd; after both, nothing is shown.
        var now = ServerClock.GetServerNow();

        if (_continentMap.GetContinent() != null && _continentMap.GetContinent().Details != null) {
            if (now < _continentMap.GetContinent().Details.jpc) {
                MessageDialog2.ShowMessage(Localization.Format(StringTable.igx(-474660899), TextHelper.FormatDuration(_continentMap.GetContinent().Details.jpc - now)));
            } else if (now < _continentMap.GetContinent().Details.jpd) {
                MessageDialog2.ShowMessage(Localization.Format(StringTable.igx(-474660942), TextHelper.FormatDuration(_continentMap.GetContinent().Details.jpd - now)));
            }
        }
    }
    #endregion Private Methods

    #region Public Methods
    public static TerritoryDialog ShowFor(Continent territory, Action onClose) {
        // The territory, the shared material and onClose are forwarded to CreateDialog.
        return CreateDialog<TerritoryDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474660877), territory, GameViewHelper.SharedMaterial, onClose);
    }

    public float CurrentZoom() => _continentMap.GetCurrentScale();

    public void SetZoom(float a) {
        // An unchanged scale returns at once, leaving detail level, position and state as they
        // are.
        if (_continentMap.GetCurrentScale() == a) return;

        // Detail level 0 is below _overviewZoom, level 1 is below 20% of the way from fit to max,
        // and level 2 is above that. For example, with fit 1 and max 3 the bounds are 0.75 and
        // 1.4, so 0.7 gives 0, 1.2 gives 1 and 1.5 gives 2.
        if (a < _overviewZoom) {
            _continentMap.SetDetailLevel(0);
        } else if (a < Mathf.Lerp(_fitZoom, _continentMap.GetMaxScale(), .2f)) {
            _continentMap.SetDetailLevel(1);
        } else {
            _continentMap.SetDetailLevel(2);
        }

        var b = _continentMap.GetCurrentScale();

        _continentMap.ApplyScale(a);
        // The position is multiplied by the scale after ApplyScale over the scale before it; for
        // example, (100, 0) going from scale 1 to 2 becomes (200, 0).
        _continentMap.UIObject.transform.localPosition *= _continentMap.GetCurrentScale() / b;

        // The state is chosen after scaling, so _SetState's section lookup sees the new layout.
        if (a < _overviewZoom) {
            _SetState(DialogState.Overview);
        } else if (a <= _fitZoom) {
            _SetState(DialogState.Normal);
        } else {
            _SetState(DialogState.ZoomedIn);
        }

        _SyncSectionControl();
    }

    public Continent GetTerritory() => _continentMap.GetContinent();

    public void SetTerritory(Continent value) {
        // Null and the already shown continent are both ignored.
        if (_continentMap.GetContinent() == value || value == null) return;

        // A section spans 128 units per unit of the default section width or height.
        var a = WorldMap.Current.DefaultContinentSectionWidth * 128;
        var b = WorldMap.Current.DefaultContinentSectionHeight * 128;

        // Requires _sectionControl. The map is placed at the new continent's grid offset from the
        // overlay's current centre; for example, one column right with a section width of 3 puts
        // it 384 units along x in the child's space.
        _continentMap.UIObject.transform.position = _sectionControl.UIObject.GetChild(StringTable.igx(-474641470)).transform.TransformPoint((value.GridX - _sectionControl.GetCenterSection().GridX) * a, (value.GridY - _sectionControl.GetCenterSection().GridY) * b, 0);

        _continentMap.SetContinent(value);
        // The centre is moved only after the offset above was measured against the old one.
        _sectionControl.SetCenterSection(value);

        _SyncSectionControl();

        // The guild war buttons follow the newly shown continent.
        _UpdateGuildWarControls();
    }

    public ContinentMap GetContinentMap() => _continentMap;

    public bool AreGuildWarTilesShown() => _continentMap.AreGuildWarTilesShown();

    public void SetGuildWarTilesShown(bool value) {
        // Unchanged values do nothing; a change refreshes the element mode controls.
        if (_continentMap.AreGuildWarTilesShown() == value) return;

        _continentMap.SetGuildWarTilesShown(value);

        _UpdateElementModeControls();
    }

    void _UpdateGuildWarControls() {
        // With no continent, the controls are left as they are.
        if (_continentMap.GetContinent() != null) {
            // Under guild war, the first two keyed controls are hidden and the other two shown.
            // The element mode button appears only in element resource mode.
            if (_continentMap.GetContinent().IsUnderGuildWar) {
                DialogObject.GetChild(StringTable.igx(-474661209)).SetActive(false);
                DialogObject.GetChild(StringTable.igx(-474663308)).SetActive(false);

                DialogObject.GetChild(StringTable.igx(-474643674)).SetActive(true);
                DialogObject.GetChild(StringTable.igx(-474661194)).SetActive(true);

                if (_continentMap.GetContinent().Details.IsElementResourceMode) {
                    DialogObject.GetChild(StringTable.igx(-474661226)).SetActive(true);
                } else {
                    DialogObject.GetChild(StringTable.igx(-474661226)).SetActive(false);
                }

                // The element mode code may then hide the war panel again while guild war tiles
                // are shown.
                _UpdateElementModeControls();
            } else {
                DialogObject.GetChild(StringTable.igx(-474661209)).SetActive(true);
                DialogObject.GetChild(StringTable.igx(-474663308)).SetActive(true);

                DialogObject.GetChild(StringTable.igx(-474643674)).SetActive(false);
                DialogObject.GetChild(StringTable.igx(-474661194)).SetActive(false);
            }
        }
    }

    void _UpdateElementModeControls() {
        // Does nothing unless the continent has Details in element resource mode.
        if (_continentMap.GetContinent() == null || _continentMap.GetContinent().Details == null || !_continentMap.GetContinent().Details.IsElementResourceMode) return;

        // With tiles shown, one panel and one icon appear, the other icon hides, the label turns
        // left-pivoted with new text, and the war or normal panel is hidden. The else branch
        // reverses each step.
        if (AreGuildWarTilesShown()) {
            DialogObject.GetChild(StringTable.igx(-474661244)).SetActive(true);
            DialogObject.GetChild(StringTable.igx(-474661226), StringTable.igx(-474647002)).SetActive(true);
            DialogObject.GetChild(StringTable.igx(-474661226), StringTable.igx(-474661021)).SetActive(false);
            DialogObject.GetChild<UILabel>(StringTable.igx(-474661226), StringTable.igx(-474622391)).pivot = UIWidget.Pivot.Left;
            DialogObject.GetChild<UILabel>(StringTable.igx(-474661226), StringTable.igx(-474622391)).text = Localization.Get(StringTable.igx(-474660995));

            if (_continentMap.GetContinent().IsUnderGuildWar) {
                DialogObject.GetChild(StringTable.igx(-474643674)).SetActive(false);
            } else {
                DialogObject.GetChild(StringTable.igx(-474661209)).SetActive(false);
            }
        } else {
            DialogObject.GetChild(StringTable.igx(-474661244)).SetActive(false);
            DialogObject.GetChild(StringTable.igx(-474661226), StringTable.igx(-474647002)).SetActive(false);
            DialogObject.GetChild(StringTable.igx(-474661226), StringTable.igx(-474661021)).SetActive(true);
            DialogObject.GetChild<UILabel>(StringTable.igx(-474661226), StringTable.igx(-474622391)).pivot = UIWidget.Pivot.Right;
            DialogObject.GetChild<UILabel>(StringTable.igx(-474661226), StringTable.igx(-474622391)).text = Localization.Get(StringTable.igx(-474641936));

            if (_continentMap.GetContinent().IsUnderGuildWar) {
                DialogObject.GetChild(StringTable.igx(-474643674)).SetActive(true);
            } else {
                DialogObject.GetChild(StringTable.igx(-474661209)).SetActive(true);
            }
        }
    }

    protected void _InitializeDialog(Continent continent, Material a, Action b) {
        // The InitContext carries the territory, onClose and this dialog; every button click goes
        // to its methods, which call back in here.
        var context = new InitContext { territory = continent, onClose = b, owner = this };

        _backgroundMode = BackgroundMode.Blocked;
        _fullScreenEffect = FullScreenEffect.Blur;

        _onClose = context.onClose;
        // The map gets a 0.75 y scale, which the section overlay later copies.
        _continentMap = new ContinentMap(DialogObject, a) { UIObject = { transform = { localScale = new Vector3(1, 0.75f, 1) } } };

        _continentMap.SetContinent(continent);

        // Runs before any zoom set-up, because it depends only on the continent.
        _UpdateGuildWarControls();

        var nameOfContinent = DialogObject.GetChild<UILabel>(StringTable.igx(-474642339), StringTable.igx(-474624785));

        // A system continent shows a formatted name with localized text; any other continent also
        // includes its KingdomId.
        if (continent.IsSystem) {
            nameOfContinent.text = string.Format(StringTable.igx(-474661052), Localization.Get(StringTable.igx(-474661036)), continent.Name);
        } else {
            nameOfContinent.text = string.Format(Localization.Get(StringTable.igx(-474661083)), continent.Name, continent.KingdomId, Localization.Get(StringTable.igx(-474661036)));
        }

        UILabel r = nameOfContinent;
        Color s;
        // Pale yellow marks the player's own continent, and orange marks any other.
        if (continent.IsSameContinent(Player.Current.Continent)) {
            s = GameViewHelper.GetPaleYellowColor();
        } else {
            s = GameViewHelper.GetOrangeColor();
        }
        r.color = s;

        DialogObject.GetEventListener(StringTable.igx(-474655074)).onClick = context.OnCloseClicked;
        DialogObject.GetEventListener(StringTable.igx(-474661119)).onClick = context.OnOverviewClicked;
        DialogObject.GetChild(StringTable.igx(-474661209), StringTable.igx(-474636089)).GetEventListener().onClick = context.OnFlagOwnersClicked;
        DialogObject.GetChild(StringTable.igx(-474663308), StringTable.igx(-474656654), StringTable.igx(-474636089)).GetEventListener().onClick = context.OnZoomClicked;
        DialogObject.GetChild(StringTable.igx(-474642339), StringTable.igx(-474664281)).GetEventListener().onClick = context.OnTitleClicked;
        DialogObject.GetChild(StringTable.igx(-474661226)).GetEventListener().onClick = context.OnElementModeClicked;

        // For example, a manual screen height of 720 and a map of 1440 px give a fit zoom of 0.5.
        _fitZoom = AppEnvironment.GetManualScreenSize().y / _continentMap.GetMapHeightPixels();

        // Max = fit × (columns + rows) / 4, so 4 columns and 4 rows give twice fit; min is half of
        // fit.
        _continentMap.SetMaxScale(_fitZoom * (_continentMap.GetSectionColumns() + _continentMap.GetSectionRows()) / 4f);
        _continentMap.SetMinScale(_fitZoom * .5f);

        // Halfway from fit to min, that is 0.75 × fit, such as 0.375 for a fit of 0.5.
        var max = Mathf.Lerp(_fitZoom, _continentMap.GetMinScale(), .5f);

        _overviewZoom = max;

        // _state is written directly so that _SetState's early return skips its work, since the
        // overlay does not exist yet; SetZoom(fit) then lands in Normal.
        _state = DialogState.Normal;
        SetZoom(_fitZoom);

        // Centres the map horizontally: (screen width − map width) / 2, such as 140 for 1280 and
        // 1000.
        _continentMap.UIObject.transform.localPosition = new Vector3((AppEnvironment.GetManualScreenSize().x - _continentMap.GetMapWidthPixels()) / 2f, 0, 0);

        if (continent.SectionArea != null) {
            // f = min(columns / area width, rows / area height) × (1 − section width / (area width
            // × 10)). For example, 4 columns, 4 rows, a 2 × 2 area and a section width of 2 give 2
            // × 0.9 = 1.8. Any f above 1 moves the zoom past fit into ZoomedIn, which fades the
            // controls out.
            var f = Math.Min(_continentMap.GetSectionColumns() / (float)continent.SectionArea.Width, _continentMap.GetSectionRows() / (float)continent.SectionArea.Height) * (1 - continent.ContinentSectionWidth / (continent.SectionArea.Width * 10f));

            SetZoom(CurrentZoom() * f);

            // Min scale grows by the same factor as the zoom.
            _continentMap.SetMinScale(_continentMap.GetMinScale() * f);
        }

        // Each handler is registered at priority 100 and removed again in _DestroyDialog.
        TouchGestureListener.RegisterDragHandler(100, _OnDrag);
        TouchGestureListener.RegisterPinchHandler(100, _OnPinch);
        TouchGestureListener.RegisterScrollWheelHandler(100, _OnScrollWheel);
        TouchGestureListener.RegisterTapHandler(100, _OnTap);
        TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.DragHandler(_OnDrag), true);
        TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.PinchHandler(_OnPinch), true);
        // Deferred, so markers are placed once the layout has settled.
        UpdateManager.BeginInvoke(context.RefreshMarkersAfterLayout);

        // Captions inits

        DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664713), StringTable.igx(-474622391)).color = GameViewHelper.GetOrangeColor();
        // All four faction captions start orange, and the player's own caption is recoloured
        // below.
        DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664744), StringTable.igx(-474622391)).color = GameViewHelper.GetOrangeColor();
        DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664755), StringTable.igx(-474622391)).color = GameViewHelper.GetOrangeColor();
        DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664748), StringTable.igx(-474622391)).color = GameViewHelper.GetOrangeColor();

        UILabel nameOfTheFlagOwner = null;

        // Picks the player's caption: faction 0 takes the first label, 2 the second, 1 the third
        // and 3 the fourth.
        switch (Player.Current.Faction) {
        case 0:
            nameOfTheFlagOwner = DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664713), StringTable.igx(-474622391));
            break;
        case 2:
            nameOfTheFlagOwner = DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664744), StringTable.igx(-474622391));
            break;
        case 1:
            nameOfTheFlagOwner = DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664755), StringTable.igx(-474622391));
            break;
        case 3:
            nameOfTheFlagOwner = DialogObject.GetChild<UILabel>(StringTable.igx(-474661209), StringTable.igx(-474664748), StringTable.igx(-474622391));
            break;
        }

        // On the player's own continent, UILocalize is disabled so its key no longer drives the
        // text, and the caption turns green with the faction name; elsewhere it is pale yellow.
        if (continent.Id == Player.Current.Continent.Id) {
            ((MonoBehaviour)nameOfTheFlagOwner.GetComponent<UILocalize>()).enabled = false;
            nameOfTheFlagOwner.text = string.Format(StringTable.igx(-474631778), Player.Current.FactionName, Localization.Get(StringTable.igx(-474661104)));
            nameOfTheFlagOwner.color = GameViewHelper.GetGreenColor();
        } else {
            nameOfTheFlagOwner.color = GameViewHelper.GetPaleYellowColor();
        }

        var now = ServerClock.GetServerNow();

        if (continent.Details != null) {
            // The countdown starts only while a time is still ahead; OnUpdate unregisters itself
            // once both have passed.
            if (now < continent.Details.jpc || now < continent.Details.jpd) {
                _RegisterUpdateCallback();
            }
        }
    }
    #endregion Public Methods

    #region Destroying and Update
    void _RegisterUpdateCallback() {
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Decisecond);
        // Runs once straight away, so the flag shows without waiting for the first tick.
        OnUpdate();
    }

    public void OnUpdate() {
        // A disposed dialog removes its own callback and does nothing more.
        if (IsDisposed) {
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);
            return;
        }

        // The flag controls are looked up once, on the first tick, and the flag click is hooked up
        // at the same time.
        if (_flagIntro == null) {
            _flagIntro = DialogObject.GetChild(StringTable.igx(-474660890));
            _flagTimer = _flagIntro.GetChild<UILabel>(StringTable.igx(-474622543));
            _flagImage = _flagIntro.GetChild<UI2DSprite>(StringTable.igx(-474640553));
            _flagSprites = _flagImage.GetComponent<UISpriteArray>();

            _flagIntro.GetEventListener().onClick = _OnFlagClicked;
        }

        var now = ServerClock.GetServerNow();

        if (_continentMap.GetContinent() != null && _continentMap.GetContinent().Details != null) {
            // Before jpc, the flag uses Sprites[1] and counts to jpc; before jpd, it uses
            // Sprites[0] and counts to jpd; after both, it hides and stops updating.
            if (now < _continentMap.GetContinent().Details.jpc) {
                _flagIntro.SetActive(true);
                _flagTimer.text = TextHelper.FormatDuration(_continentMap.GetContinent().Details.jpc - now);
                _flagImage.sprite2D = _flagSprites.Sprites[1];
            } else if (now < _continentMap.GetContinent().Details.jpd) {
                _flagIntro.SetActive(true);
                _flagTimer.text = TextHelper.FormatDuration(_continentMap.GetContinent().Details.jpd - now);
                _flagImage.sprite2D = _flagSprites.Sprites[0];
            } else {
                _flagIntro.SetActive(false);
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Decisecond);
            }
        }
    }
    #endregion Destroying and Update

    #region Nested Types
    sealed partial class InitContext
    {
        internal Continent territory;
        internal Action onClose;
        internal TerritoryDialog owner;

        /// <summary>
        /// The close button: the dialog closes, then whoever opened it hears of it.
        /// </summary>
        internal void OnCloseClicked(GameObject go)
        {
            owner.CloseDialog();
            if (onClose != null)
            {
                onClose();
            }
        }

        /// <summary>
        /// Once the first layout has settled, the markers are placed for it.
        /// </summary>
        internal void RefreshMarkersAfterLayout()
        {
            // Skipped if the dialog was disposed before the deferred call ran.
            if (!owner.IsDisposed)
            {
                owner._continentMap.RefreshMarkers(true);
            }
        }

        /// <summary>
        /// The overview button: from Normal the map zooms out to the overview, from any other
        /// state back to fit zoom.
        /// </summary>
        internal void OnOverviewClicked(GameObject go)
        {
            // The state is read at click time. With no SectionArea factor, min scale is half of
            // fit, below the 0.75 × fit overview bound, so the animation ends in Overview.
            UpdateManager.BeginCoroutine(owner._AnimateZoom(owner._GetState() == DialogState.Normal ? owner._continentMap.GetMinScale() : owner._fitZoom));
        }

        /// <summary>
        /// The flag owners' panel tells how long until the flag times, as the flag itself does.
        /// </summary>
        internal void OnFlagOwnersClicked(GameObject go)
        {
            owner._OnFlagClicked(go);
        }

        /// <summary>
        /// The zoom button: zooms in to the most detail, or from there back to fit zoom.
        /// </summary>
        internal void OnZoomClicked(GameObject go)
        {
            // Any state other than ZoomedIn, including Overview, animates to max scale.
            UpdateManager.BeginCoroutine(owner._AnimateZoom(owner._GetState() == DialogState.ZoomedIn ? owner._fitZoom : owner._continentMap.GetMaxScale()));
        }

        /// <summary>
        /// The title brings back the whole territory: fit zoom, centred.
        /// </summary>
        internal void OnTitleClicked(GameObject go)
        {
            // The zoom goes to fit while the position glides to the origin.
            UpdateManager.BeginCoroutine(owner._AnimateZoom(owner._fitZoom));
        }

        /// <summary>
        /// The element mode button shows or hides the guild war tiles.
        /// </summary>
        internal void OnElementModeClicked(GameObject go)
        {
            owner.SetGuildWarTilesShown(!owner.AreGuildWarTilesShown());
        }
    }
    #endregion Nested Types
}
