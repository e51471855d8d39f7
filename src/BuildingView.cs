/*
 * Draws one building on a city map and keeps its scene objects in step with the building's data
 * and with the city's state. The constructor subscribes to the building's property-change event
 * and its change listener, then calls UpdateView, which builds the model, foundation, level
 * indicator, aura and 3D buttons. Later property changes rebuild or adjust only the pieces they
 * touch. The overlays (move buttons, loading bar, status label, damage bar) replace one another
 * through ReleaseChildren, and the harvest, repair and exit buttons share one prefab-loader slot
 * and one button field. A failed harvest can block harvesting on every view of the same type
 * through the shared view collection.
 */
using Mineria.Audio;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using CityState = CityBase.CityState;
using UpdateStage = Mineria.Utils.UpdateManager.UpdateStage;

/// <summary>
/// Owns every GameObject it creates for one building and releases them in _DisposeInternal; it also
/// takes part in the per-second update stage while a troop boost is training troops.
/// </summary>
public sealed class BuildingView : DisposableObject, IUpdatable
{
    /// <summary>
    /// Building model this view mirrors; set to null on disposal, after its handlers are detached.
    /// </summary>
    private Building _data;
    /// <summary>
    /// Local offset of the loaded model prefab after scaling, captured before any tile offset is
    /// applied; UpdateTransform adds it to the tile position, and SetSelected and SpawnEffect
    /// subtract it to recover the bare tile offset.
    /// </summary>
    private Vector3 _viewPosition;
    private GameObject _view;
    /// <summary>
    /// Prefab offset of the foundation object, used the same way as _viewPosition when the
    /// foundation is placed on its tile.
    /// </summary>
    private Vector3 _viewStatusPosition;
    private GameObject _foundation;
    private GameObject _worldBuildingEffect;
    private GameObject _status;
    private GameObject _numberInfo;
    private GameObject _aura;
    private Transform _spatialMatrix;
    private CityBase _worldState;
    /// <summary>
    /// Collection of views supplied by the owner; FeedbackResourcesCollected walks it to block
    /// harvesting on other buildings of the same type.
    /// </summary>
    private ICollection<BuildingView> _worldBuildings;
    private Animator _animator;
    private UISpriteArray _statusSprite;
    /// <summary>
    /// Child objects shown or hidden by working status; cleared and refilled on each view rebuild
    /// so no references to destroyed children remain.
    /// </summary>
    private List<GameObject> _animationNodes;
    /// <summary>
    /// Single 3D button shared by the harvest, repair and exit actions; whichever update sets the
    /// loader's prefab last replaces the others.
    /// </summary>
    private UI3DButton _button;
    private UIPrefabLoader _prefabLoader;
    /// <summary>
    /// Set when a harvest found no room in storage; while true UpdateWorldEar shows no harvest
    /// button, until a storage property change reports space again.
    /// </summary>
    private bool _harvestBlocked;
    private ToggleButtonPair _moveButtons;
    private LabeledSlider _worldLoadingBar;
    private TextMeshLabel _statusLabel;
    private WorldLabel _worldDamageBar;
    /// <summary>
    /// Non-null exactly while the building is selected, as IsSelected reports.
    /// </summary>
    private MoveHighlight _moveHighlight;

    /// <summary>
    /// Subscribes to both building notifications before building the scene objects, so no change
    /// raised during or after UpdateView is missed.
    /// </summary>
    public BuildingView(Building data, CityBase worldState, Transform spatialMatrix, ICollection<BuildingView> managedWorldBuildings)
    {
        _data = data;
        _data.PropertyChanged += OnBuildingPropertyChanged;
        _data.AddChangeListener(this.FeedbackResourcesCollected);

        _worldState = worldState;
        _spatialMatrix = spatialMatrix;
        _worldBuildings = managedWorldBuildings;

        _animationNodes = new List<GameObject>();

        UpdateView();
    }

    public Building GetBuilding()
    {
        return _data;
    }

    /// <summary>
    /// Destroys each of the four overlay objects except the one passed as context, so a newly
    /// created overlay is the only one left; passing null destroys all four. The casts to object
    /// make the comparisons plain reference checks.
    /// </summary>
    protected void ReleaseChildren(DisposableObject context)
    {
        if ((object)_moveButtons != (object)context)
            ResourceHelper.DestroyAndClear(ref _moveButtons);
        if ((object)_worldLoadingBar != (object)context)
            ResourceHelper.DestroyAndClear(ref _worldLoadingBar);
        if ((object)_statusLabel != (object)context)
            ResourceHelper.DestroyAndClear(ref _statusLabel);
        if ((object)_worldDamageBar != (object)context)
            ResourceHelper.DestroyAndClear(ref _worldDamageBar);
    }

    /// <summary>
    /// Builds the level badge for a building, or returns null when its category and id get none.
    /// Categories 0, 1, 2 and 5, and category 6 with id 0 or 9, qualify; ids 56 and 57 are then
    /// excluded. Id 10 picks its prefab by level, for example level 11 gives Altar_1_11 and level
    /// 12 gives Altar_12_18; the others fall back to a prefab chosen by footprint price, and prices
    /// other than 4, 6, 8 and 10 give no badge.
    /// </summary>
    public static GameObject CreateLevelIndicator(Transform parent, MapObjectData info, long buildingLevel)
    {
        GameObject view = null;

        bool optionalView = false;

        switch (info.Category)
        {
            case 0:
            case 1:
            case 2:
            case 5:
                optionalView = true;
                break;
            case 6:
                switch (info.Id)
                {
                    case 0:
                    case 9:
                        optionalView = true;
                        break;
                }
                break;
        }

        if (optionalView)
        {
            switch (info.Id)
            {
                case 57:
                case 56:
                    optionalView = false;
                    break;
                case 10:
                {
                    string prefab;

                    if (buildingLevel < 12)
                        prefab = @"Prefabs/Village/Altar_1_11";
                    else
                        prefab = @"Prefabs/Village/Altar_12_18";

                    view = ResourceHelper.LoadInstance(prefab);
                }
                break;
            }
        }

        if (optionalView)
        {
            // Only reached without a prefab when the id was not 10, so the footprint price picks
            // the badge.
            if (view == null)
            {
                switch (info.Footprint.Price)
                {
                    case 4:
                        view = ResourceHelper.LoadInstance(StringTable.Get(-474696448));
                        break;
                    case 6:
                        view = ResourceHelper.LoadInstance(@"Prefabs/Village/Altar_1_11");
                        break;
                    case 8:
                    case 10:
                        view = ResourceHelper.LoadInstance(@"Prefabs/Village/Altar_12_18");
                        break;
                }
            }

            if (view != null)
            {
                // Scales and offsets the badge while it is a child of the grandparent, then moves
                // it under the target; assigning transform.parent in Unity keeps world placement,
                // so the zoom adjustment survives the reparenting.
                view.transform.parent = parent.parent;
                view.transform.localScale *= GameSettings2.Current.ZoomMultiplier;
                view.transform.localPosition *= GameSettings2.Current.ZoomMultiplier;

                view.transform.parent = parent;
                // Writes the level number into the badge's text child.
                view.GetChild<TextMesh>(StringTable.Get(-474622568)).text = buildingLevel.ToString();
            }
        }

        return view;
    }

    /// <summary>
    /// Builds the placeholder shown instead of a building that is hidden by damage, chosen by the
    /// value passed in (UpdateView passes the footprint price); values other than 4, 6, 8 and 10
    /// return null.
    /// </summary>
    public static GameObject CreateStatusIcon(Transform parent, int id)
    {
        GameObject view = null;

        switch (id)
        {
            case 4:
                view = ResourceHelper.LoadInstance(@"Prefabs/Village/Building_Bricks");
                break;
            case 6:
                view = ResourceHelper.LoadInstance(@"Prefabs/Village/Altar_DG");
                break;
            case 8:
            case 10:
                view = ResourceHelper.LoadInstance(@"Prefabs/Village/Foundation_Rocks");
                break;
        }

        if (view != null)
        {
            view.transform.parent = parent;
            view.transform.localScale *= GameSettings2.Current.ZoomMultiplier;
            view.transform.localPosition *= GameSettings2.Current.ZoomMultiplier;
        }

        return view;
    }

    public bool IsSelected()
    {
        return _moveHighlight != null;
    }

    /// <summary>
    /// Creates or removes the selection highlight. Calls that do not change the selection state
    /// fall through both branches and do nothing.
    /// </summary>
    public void SetSelected(bool visible)
    {
        if (visible && _moveHighlight == null)
        {
            // The highlight is parented to the view's parent rather than to the view, so it
            // survives UpdateView rebuilding the model.
            _moveHighlight = MoveHighlight.Create(_data.Info.Footprint.Price, _view.transform.parent);
            _moveHighlight.SetIsValid(_worldState.IsPlacementValid(_data));
            _moveHighlight.SetMoving(_data.IsMoving);

            MoveHighlight moveHighlight = _moveHighlight;

            int range;

            // The ring radius is half the default attack range in integer steps, for example range
            // 9 gives 4; building type 60 always gets no ring.
            if (_data.BuildingType != 60)
                range = _data.Info.Footprint.DefaultAttackInfo.Range / 2;
            else
                range = 0;

            moveHighlight.SetRange(range);
            // Places the ring at the bare tile offset: the view's local position minus the prefab
            // offset recorded when it was loaded.
            _moveHighlight.GetRingObject().transform.localPosition = new Vector3(_view.transform.localPosition.x - _viewPosition.x, 0, _view.transform.localPosition.z - _viewPosition.z);

            BumpSelection.Bump(_view, 0.3f);

            AudioManager.PlaySound(_data.Info.Stats.SelectSound);

            // Refreshes overlays so selection-dependent positions are recomputed; skipped for
            // hidden buildings, which have no overlays.
            if (!IsHiddenByDamage())
                UpdateOutlineStatus();
        }
        else if (!visible && _moveHighlight != null)
        {
            // Deselecting while the placement is invalid puts the building back to the position it
            // had stored, so it never stays where it does not fit.
            if (!_moveHighlight.GetIsValid())
                _data.ApplyStoredPosition();

            ResourceHelper.DestroyAndClear(ref _moveHighlight);

            if (!IsHiddenByDamage())
                UpdateOutlineStatus();
        }
    }

    public string GetDisplayName()
    {
        return _data.Info.Stats.Name;
    }

    /// <summary>
    /// True only while the city is viewed in spy mode and this building is damaged; such buildings
    /// show only a placeholder and ignore property changes.
    /// </summary>
    public bool IsHiddenByDamage()
    {
        return  _worldState.state == CityState.Spy &&
                _data.IsDamaged;
    }

    /// <summary>
    /// Per-second callback registered while troop boosting may apply. It keeps training time
    /// current while the boost is active and troops are queued, and unregisters itself once any of
    /// those stops being true or the view is disposed.
    /// </summary>
    public void OnUpdate()
    {
        DateTime now = ServerClock.GetServerNow();

        if (!this.IsDisposed && _data != null && _data.IsTroopBoostActive(now) && _data.TotalTroopsInTraining > 0)
        {
            _data.RefreshTraining(now);
        }
        else
        {
            UpdateManager.UnregisterCallback(this, UpdateStage.Second);
        }
    }

    /// <summary>
    /// Rebuilds every scene object for the building from scratch. Called by the constructor and on
    /// level-type property changes.
    /// </summary>
    void UpdateView()
    {
        if (_worldState != null)
        {
            // Detaches the world-state handler first because several building types attach it
            // again below; without this each rebuild would add one more subscription.
            _worldState.PropertyChanged -= OnWorldStatePropertyChanged;
        }

        DestroyObjects();

        if (!IsHiddenByDamage())
        {
            // The building's display name is used as the resource path of its model prefab.
            _view = ResourceHelper.LoadInstance(GetDisplayName());

            _view.transform.parent = _spatialMatrix;
            // Scaling the local position along with the scale keeps the prefab's built-in offset
            // proportional to the model size.
            _view.transform.localScale *= _data.Info.ViewScale;
            _view.transform.localPosition *= _data.Info.ViewScale;

            _viewPosition = _view.transform.localPosition;

            // Spy views get a level badge only when the level is visible to spies.
            if (_worldState.state != CityState.Spy || _data.IsLevelInfoAvailableToSpy)
                _numberInfo = CreateLevelIndicator(_view.transform, _data.Info, _data.Level);

            _animationNodes.Clear();

            // Each building type picks up the components its prefab provides: animators, status
            // sprite arrays, animation nodes and a prefab loader for 3D buttons. Types whose
            // buttons depend on city-wide storage or wounded troops also subscribe to world-state
            // changes.
            switch (_data.BuildingType)
            {
                case 0:
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();

                    if (_worldState != null)
                    {
                        _worldState.PropertyChanged += OnWorldStatePropertyChanged;
                    }
                    break;
                case 1:
                    _animator = _view.GetChild<Animator>(StringTable.Get(-474696305));
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();

                    if (_worldState != null)
                    {
                        _worldState.PropertyChanged += OnWorldStatePropertyChanged;
                    }
                    break;
                case 2:
                    _animator = _view.GetChild<Animator>(StringTable.Get(-474696293));
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();

                    if (_worldState != null)
                    {
                        _worldState.PropertyChanged += OnWorldStatePropertyChanged;
                    }
                    break;
                case 3:
                case 4:
                case 18:
                    _statusSprite = _view.GetComponentInChildren<UISpriteArray>();
                    break;
                case 7:
                case 10:
                    _statusSprite = _view.GetComponent<UISpriteArray>();
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696298)));
                    break;
                case 9:
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696091)));
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696118)));
                    break;
                case 11:
                case 13:
                case 15:
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();
                    _animator = _view.FindChildComponentByTag<Animator>(StringTable.Get(-474696721));
                    // Animators found by tag for these types are switched on explicitly here.
                    _animator.enabled = true;
                    break;
                case 12:
                case 14:
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();
                    break;
                case 17:
                    _statusSprite = _view.GetComponent<UISpriteArray>();
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696298)));
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();

                    if (_worldState != null)
                    {
                        _worldState.PropertyChanged += OnWorldStatePropertyChanged;
                    }
                    break;
                case 31:
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();
                    _statusSprite = _view.GetComponentInChildren<UISpriteArray>();
                    break;
                case 56:
                case 57:
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696104)));
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696152)));
                    _animationNodes.Add(_view.GetChild(StringTable.Get(-474696136)));
                    break;
                case 58:
                case 59:
                case 61:
                    _prefabLoader = _view.GetComponent<UIPrefabLoader>();
                    if (_worldState != null)
                    {
                        _worldState.PropertyChanged += OnWorldStatePropertyChanged;
                    }
                    break;
            }

            if (_foundation != null)
            {
                _foundation.FindChildByName(StringTable.Get(-474696140)).SetActive(false);
                _foundation.AddComponent<ShrinkAndDestroy>();
                _foundation = null;
            }

            // States 0 and 2 both show a foundation chosen by footprint price, for example 8 or 10
            // give the refinement plate and 2 or 4 the plain foundation.
            if (_data.State == 0 || _data.State == 2)
            {
                switch (_data.Info.Footprint.Price)
                {
                    case 8:
                    case 10:
                        _foundation = ResourceHelper.LoadInstance(@"Prefabs/Village/RefinementPlate");
                        break;
                    case 6:
                        _foundation = ResourceHelper.LoadInstance(@"Prefabs/Village/Dyke");
                        break;
                    case 2:
                    case 4:
                        _foundation = ResourceHelper.LoadInstance(@"Prefabs/Village/Foundation");
                        break;
                }

                _foundation.transform.parent = _spatialMatrix;
                _viewStatusPosition = _foundation.transform.localPosition;

                // At level 0 only the foundation is visible and the model stays hidden; otherwise
                // the foundation's aura child is turned off.
                if (_data.Level == 0)
                {
                    this._view.SetActive(false);
                }
                else
                {
                    _foundation.FindChildByName(@"Aura_001").SetActive(false);
                }
            }

            // Order matters: UpdateStatusSprite ends in UpdateOutlineStatus, which ends in
            // UpdateTransform, so objects created by earlier calls get placed on the tile; later
            // calls add buttons and the aura relative to that placement.
            UpdateWorldBuildingEffectPosition();
            UpdateWorldBuildingEffect();
            UpdateStatusSprite();
            UpdateWorldEar();
            UpdateWorldBuilingArrow();
            UpdateRepairButton();
            UpdateAnimationStatus();
            UpdateClanLevel();
            UpdateAura();
        }
        else
        {
            // Hidden buildings get only the placeholder from CreateStatusIcon, positioned without
            // animation.
            _view = CreateStatusIcon(_spatialMatrix, _data.Info.Footprint.Price);

            UpdateTransform(false);
        }
    }

    /// <summary>
    /// Creates the boost aura once when a boost starts and removes it when it ends. It is offset by
    /// the tile position under the spatial matrix, then reparented to the model; since Unity keeps
    /// world placement on reparenting, the aura then follows the model.
    /// </summary>
    void UpdateAura()
    {
        if (_data.IsUnderBoost)
        {
            if (_aura == null)
            {
                _aura = ResourceHelper.LoadInstance(@"Prefabs/Village/Building_Aura");

                _aura.transform.parent = _spatialMatrix;
                _aura.transform.localPosition += new Vector3(_data.X * ScreenGeometry.tileSize, 0, _data.Y * ScreenGeometry.tileSize);
                _aura.transform.parent = _view.transform;
            }
        }
        else
        {
            ResourceHelper.DestroyAndClear(ref _aura);
        }
    }

    void UpdateClanLevel()
    {
        if (_numberInfo != null)
        {
            // Toggles the badge child that signals the next level is ready; buildings without a
            // badge are skipped.
            _numberInfo.GetChild(StringTable.Get(-474695960)).SetActive(_data.IsNextLevelReady);
        }
    }

    void UpdateWorldBuildingEffectPosition()
    {
    }

    /// <summary>
    /// Always destroys the previous effect first, so repeated calls never leave duplicates; a new
    /// one is created only in a spied city and only for building type 0.
    /// </summary>
    void UpdateWorldBuildingEffect()
    {
        ResourceHelper.DestroyAndClear(ref _worldBuildingEffect);

        if (_worldState.IsUnderSpy && _data.BuildingType == 0)
        {
            _worldBuildingEffect = ResourceHelper.LoadInstance(@"Prefabs/Village/Building_WIP");

            _worldBuildingEffect.transform.parent = _spatialMatrix;
        }
    }

    /// <summary>
    /// Drives the weapon-facing animation. Mode -1 passes the signed direction. Mode 1 passes its
    /// magnitude and mirrors the animator through the sign of its x scale, for example direction
    /// -0.5 gives parameter 0.5 and a negative x scale. Mode 0 passes the negated magnitude and
    /// mirrors the other way, so -0.5 gives -0.5 and a positive x scale.
    /// </summary>
    void UpdateAnimations()
    {
        // Skipped when there is no animator or it is inactive, so types without one ignore
        // direction changes.
        if (_animator != null && _animator.gameObject.activeInHierarchy)
        {
            switch (_data.Info.Stats.DirectionMode)
            {
                case -1:
                    _animator.SetFloat(@"UIDirectionHorz", _data.WeaponDirection);
                    break;
                case 1:

                    _animator.SetFloat(@"UIDirectionHorz", Math.Abs(_data.WeaponDirection));
                    _animator.transform.localScale = new Vector3(Math.Abs(_animator.transform.localScale.x) * (_data.WeaponDirection >= 0 ? 1 : -1), _animator.transform.localScale.y, _animator.transform.localScale.z);
                    break;
                case 0:
                    _animator.SetFloat(@"UIDirectionHorz", (Math.Abs(_data.WeaponDirection) * -1));
                    _animator.transform.localScale = new Vector3(Math.Abs(_animator.transform.localScale.x) * (_data.WeaponDirection >= 0 ? -1 : 1), _animator.transform.localScale.y, _animator.transform.localScale.z);
                    break;
            }

            switch (_data.BuildingType)
            {
                case 11:
                case 13:
                    _animator.SetTrigger(@"UIClaim");
                    break;
            }
        }
    }

    /// <summary>
    /// Slides an object from its old position to the one just assigned. It jumps back to pos (the
    /// old position) and tweens over 0.1 s toward prevPos, which at entry holds the newly assigned
    /// position; from is set explicitly so the tween starts exactly at the old spot.
    /// </summary>
    void TransformMessage(Vector3 pos, GameObject message)
    {
        Vector3 prevPos = message.transform.localPosition;

        message.transform.localPosition = pos;

        TweenPosition tween = TweenPosition.Begin(message, 0.1f, prevPos);

        tween.from = pos;
    }

    /// <summary>
    /// Places every scene object on the building's tile and, when asked, animates the move. Tile
    /// coordinates become local coordinates by multiplying by the tile size, and each object adds
    /// its own recorded prefab offset.
    /// </summary>
    void UpdateTransform(bool withAnimation = false)
    {
        Vector3 prevPos;

        float x = _data.X * ScreenGeometry.tileSize;
        float y = _data.Y * ScreenGeometry.tileSize;

        if (_foundation != null)
        {
            prevPos = _foundation.transform.localPosition;
            _foundation.transform.localPosition = new Vector3(x + _viewStatusPosition.x, _viewStatusPosition.y, y + _viewStatusPosition.z);
        
            if (withAnimation)
                TransformMessage(prevPos, _foundation);
        }
        
        if (_view != null)
        {
            prevPos = _view.transform.localPosition;
            _view.transform.localPosition = new Vector3(x + _viewPosition.x, _viewPosition.y, y + _viewPosition.z);

            if (withAnimation)
                TransformMessage(prevPos, _view);

            if (_worldBuildingEffect != null)
            {
                prevPos = _worldBuildingEffect.transform.localPosition;
                _worldBuildingEffect.transform.localPosition = _view.transform.localPosition;
            
                if (withAnimation)
                    TransformMessage(prevPos, _worldBuildingEffect);
            }

            if (_status != null)
            {
                prevPos = _status.transform.localPosition;
                // The status object sits at the bare tile origin with no prefab offset.
                _status.transform.localPosition = new Vector3(x, 0, y);

                if (withAnimation)
                    TransformMessage(prevPos, _status);
            }
        }

        if (_moveButtons != null)
        {
            prevPos = _moveButtons.GetRoot().transform.localPosition;
            // Move buttons go to the tile's far corner: with footprint price 4 the offset on each
            // axis is 2.5 tiles. They are then pulled 5 units back along their own forward axis.
            _moveButtons.GetRoot().transform.localPosition = new Vector3(
                x + (_data.Info.Footprint.Price + 1) * ScreenGeometry.tileSize / 2f,
                0, 
                y + (_data.Info.Footprint.Price + 1) * ScreenGeometry.tileSize / 2f);
            _moveButtons.GetRoot().transform.localPosition -= _moveButtons.GetRoot().transform.forward * 5;

            if (withAnimation)
                TransformMessage(prevPos, _moveButtons.GetRoot());
        }

        if (_worldLoadingBar != null)
        {
            prevPos = _worldLoadingBar.GetRoot().transform.localPosition;
            // The loading bar uses a slightly smaller offset than the move buttons, for example
            // 2.25 tiles for price 4, with the same pull back along forward.
            _worldLoadingBar.GetRoot().transform.localPosition = new Vector3(
                    x + (_data.Info.Footprint.Price + 0.5f) * ScreenGeometry.tileSize / 2f,
                    0, 
                    y + (_data.Info.Footprint.Price + 0.5f) * ScreenGeometry.tileSize / 2f);
            _worldLoadingBar.GetRoot().transform.localPosition -= _worldLoadingBar.GetRoot().transform.forward * 5;

            // Type 10 below level 12 uses the smaller altar model, so its bar is lowered 0.35
            // units.
            if (_data.BuildingType == 10 && _data.Level < 12)
                _worldLoadingBar.GetRoot().transform.localPosition -= Vector3.up * 0.35f;

            if (withAnimation)
                TransformMessage(prevPos, _worldLoadingBar.GetRoot());
        }

        if (_moveHighlight != null)
        {
            prevPos = _moveHighlight.GetRingObject().transform.localPosition;
            _moveHighlight.GetRingObject().transform.localPosition = new Vector3(x, _moveHighlight.GetRingObject().transform.position.y, y);
            // Each position change re-checks placement validity, so the highlight reports whether
            // the new tile fits.
            _moveHighlight.SetIsValid(_worldState.IsPlacementValid(_data));
            _moveHighlight.SetMoving(_data.IsMoving);

            if (withAnimation)
            {
                TransformMessage(prevPos, _moveHighlight.GetRingObject());
                string sfxId;

                // Animated moves play a different sound for valid and invalid positions.
                if (_moveHighlight.GetIsValid())
                    sfxId = "ua_sword_legacy_08";
                else
                    sfxId = "ua_sword_legacy_09";
                AudioManager.PlaySound(sfxId);
            }
        }
    }

    /// <summary>
    /// Updates the bar value while the building is damaged and a bar already exists. In any other
    /// case the overlays are re-evaluated, which creates the bar on first damage or removes it once
    /// health is full.
    /// </summary>
    void UpdateDamageBarHP()
    {
        if (_worldDamageBar != null && _data.Health < _data.Info.Footprint.Health)
            _worldDamageBar.GetSlider().Value = _data.Health / _data.Info.Footprint.Health;
        else
            UpdateOutlineStatus();
    }

    /// <summary>
    /// Recomputes the active countdown bar from the building's current timers. Progress is 1 minus
    /// remaining over total: with 30 s left of 120 the bar starts at 0.75 and counts down the
    /// remaining 30 s.
    /// </summary>
    void UpdateWorldLoadingBar()
    {
        if (_worldLoadingBar != null)
        {
            switch (_data.State)
            {
                case 0:
                    // State 0 divides by the destroy time while destroying, otherwise by the next
                    // level's Sprite.Tokens.
                    _worldLoadingBar.GetSlider().EnableCountdown((float)(1 - (_data.BuildingTime.TotalSeconds / (_data.IsDestroying ? _data.TimeToDestroy : _data.NextLevelInfo.Sprite.Tokens))), 1, (float)_data.BuildingTime.TotalSeconds);
                    _worldLoadingBar.SetText(TextHelper.FormatDuration(_data.BuildingTime));
                    break;
                case 2:
                    // State 2 uses the span from LastHarvest to UpgradeReady as the total.
                    _worldLoadingBar.GetSlider().EnableCountdown(((float)(1 - (_data.BuildingTime.TotalSeconds / (_data.UpgradeReady - _data.LastHarvest).TotalSeconds))), 1, (float)_data.BuildingTime.TotalSeconds);
                    _worldLoadingBar.SetText(TextHelper.FormatDuration(_data.BuildingTime));
                    break;
                case 1:
                    if (_data.IsWorking)
                    {
                        switch (_data.BuildingType)
                        {
                            case 10:
                            {
                                // Type 10 shows the player's current research instead of its own
                                // timers and leaves the bar untouched when nothing is being
                                // researched.
                                BuildingSlot technologyInResearch = Player.Current.TechnologyInResearch;

                                if (technologyInResearch != null)
                                {
                                    _worldLoadingBar.GetSlider().EnableCountdown(technologyInResearch.ResearchProgress, 1, (float)technologyInResearch.ResearchTime.TotalSeconds);
                                    _worldLoadingBar.SetText(TextHelper.FormatDuration(technologyInResearch.ResearchTime));
                                }
                            }
                            break;
                            case 7:
                            case 17:
                                _worldLoadingBar.GetSlider().EnableCountdown(1 - (float)(_data.TotalTrainingTime.TotalSeconds / _data.TotalWorkTime.TotalSeconds), 1, (float)_data.TotalTrainingTime.TotalSeconds);
                                _worldLoadingBar.SetText(TextHelper.FormatDuration(_data.TotalTrainingTime));
                                break;
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Creates the damage bar once and removes the other overlays at that moment; later calls only
    /// refresh its value.
    /// </summary>
    void ShowDamageBar()
    {
        if (_worldDamageBar == null)
        {
            _worldDamageBar = new WorldLabel(_view, _data.Info.Footprint.Price);
            ReleaseChildren(_worldDamageBar);
        }

        _worldDamageBar.GetSlider().Value = _data.Health / _data.Info.Footprint.Health;
    }

    /// <summary>
    /// Chooses the overlay for the current state. State -1 shows the confirm/cancel pair, states 0
    /// and 2 the construction bar, and state 1 shows a damage bar, a working bar, an idle label or
    /// nothing, depending on health and type. It always ends by placing objects without animation.
    /// </summary>
    void UpdateOutlineStatus()
    {
        switch (_data.State)
        {
            case -1:
            {
                if (_moveButtons == null)
                {
                    _moveButtons = new ToggleButtonPair(_spatialMatrix);
                    _moveButtons.AddListener(new ToggleButtonPair.SelectionHandler(OnMoveConfirmed));
                    ReleaseChildren(_moveButtons);
                }
            }
            break;
            case 0:
            case 2:
            {
                if (_worldLoadingBar == null)
                {
                    // The slider label depends on which of the two states is active.
                    _worldLoadingBar = new LabeledSlider(_data.State == 0 ? @"New_Building + " : @"Upgrade_Building + ", _spatialMatrix);

                    ReleaseChildren(_worldLoadingBar);
                }

                // Starts the countdown with the next level's total; UpdateWorldLoadingBar then
                // replaces it with the total that fits the state, such as the destroy time.
                _worldLoadingBar.GetSlider().EnableCountdown((float)(1 - (_data.BuildingTime.TotalSeconds / _data.NextLevelInfo.Sprite.Tokens)), 1, (float)_data.BuildingTime.TotalSeconds);

                UpdateWorldLoadingBar();
            }
            break;
            case 1:
            {
                if (_data.Health < _data.Info.Footprint.Health)
                {
                    // A damaged building shows no bar in category 3. In a spied city the bar needs
                    // spy-visible health; in a normal view defensive buildings get no bar, since
                    // they get the repair button instead.
                    if (_data.Info.Category != 3)
                    {
                        if (_worldState.state == CityState.Spy)
                        {
                            if (_data.IsHealthAvailableToSpy)
                            {
                                ShowDamageBar();
                            }
                        }
                        else if (!_data.Info.IsDefense)
                        {
                            ShowDamageBar();
                        }
                    }
                }
                else
                {
                    switch (_data.BuildingType)
                    {
                        case 17:
                        {
                            if (_data.IsWorking)
                            {
                                // A type 17 building that is working with no troops keeps whatever
                                // overlay it already had.
                                if (_data.Troops.Count > 0)
                                {
                                    if (_worldLoadingBar == null)
                                    {
                                        _worldLoadingBar = new LabeledSlider(@"ResearchIcon", _spatialMatrix);
                                        ReleaseChildren(_worldLoadingBar);
                                    }

                                    _worldLoadingBar.GetSlider().EnableCountdown(1 - (float)(_data.TotalTrainingTime.TotalSeconds / _data.TotalWorkTime.TotalSeconds), 1, (float)_data.TotalTrainingTime.TotalSeconds);

                                    UpdateWorldLoadingBar();

                                    UpdateWorldBuilingArrow();
                                }
                            }
                            else
                            {
                                // Once type 17 stops working all overlays go, and the exit-button
                                // check runs again because idle is one of its conditions.
                                ReleaseChildren(null);
                                UpdateWorldBuilingArrow();
                            }
                        }
                        break;
                        case 7:
                        {
                            if (!_data.IsWorking)
                            {
                                if (_statusLabel == null)
                                {
                                    // An idle type 7 building shows a localized status label above
                                    // the model with fixed offset, rotation and scale.
                                    _statusLabel = new TextMeshLabel(_view.transform);
                                    _statusLabel.SetText(Localization.Get(StringTable.Get(-474660002)));
                                    _statusLabel.GetRootObject().transform.localPosition = new Vector3(0, 3.3f, -0.1f);
                                    _statusLabel.GetRootObject().transform.localRotation = Quaternion.identity;
                                    _statusLabel.GetRootObject().transform.localScale = Vector3.one * 0.08f;

                                    ReleaseChildren(_statusLabel);
                                }
                            }
                            else if (_data.Troops.Count > 0)
                            {
                                if (_worldLoadingBar == null)
                                {
                                    _worldLoadingBar = new LabeledSlider(@"TrainingIcon_Rotating", _spatialMatrix);
                                    ReleaseChildren(_worldLoadingBar);
                                }

                                _worldLoadingBar.GetSlider().EnableCountdown(1 - (float)(_data.TotalTrainingTime.TotalSeconds / _data.TotalWorkTime.TotalSeconds), 1, (float)_data.TotalTrainingTime.TotalSeconds);

                                UpdateWorldLoadingBar();

                                // Working type 7 buildings join the per-second stage; OnUpdate
                                // unregisters them again once the boost or training ends.
                                UpdateManager.RegisterCallback(this, UpdateStage.Second);
                            }
                        }
                        break;
                        case 10:
                        {
                            if (!_data.IsWorking)
                            {
                                if (_statusLabel == null)
                                {
                                    _statusLabel = new TextMeshLabel(_view.transform);
                                    _statusLabel.SetText(Localization.Get(StringTable.Get(-474669796)));

                                    // Buildings at level 10 or below are shorter, so the label
                                    // sits lower.
                                    if (_data.Level <= 10)
                                        _statusLabel.GetRootObject().transform.localPosition = new Vector3(0, 3.2f, -0.1f);
                                    else
                                        _statusLabel.GetRootObject().transform.localPosition = new Vector3(0, 3.5f, -0.1f);

                                    _statusLabel.GetRootObject().transform.localRotation = Quaternion.identity;
                                    _statusLabel.GetRootObject().transform.localScale = Vector3.one * 0.08f;

                                    ReleaseChildren(_statusLabel);
                                }
                            }
                            else
                            {
                                BuildingSlot technologyInResearch = Player.Current.TechnologyInResearch;

                                if (technologyInResearch != null)
                                {
                                    if (_worldLoadingBar == null)
                                    {
                                        _worldLoadingBar = new LabeledSlider(@"ArcherIcon", _spatialMatrix);

                                        ReleaseChildren(_worldLoadingBar);
                                    }

                                    _worldLoadingBar.GetSlider().EnableCountdown(technologyInResearch.ResearchProgress, 1, (float)technologyInResearch.ResearchTime.TotalSeconds);

                                    UpdateWorldLoadingBar();
                                }
                                else
                                    ReleaseChildren(null);
                            }
                        }
                        break;
                        default:
                            ReleaseChildren(null);
                            break;
                    }
                }
            }
            break;
        }

        // Type 31 switches its sprite to frame 1 while damaged and back to 0 at full health.
        if (_data.BuildingType == 31 && _statusSprite != null)
        {
            _statusSprite.Index = _data.Health < _data.Info.Footprint.Health ? 1 : 0;
        }

        UpdateTransform(false);
    }

    /// <summary>
    /// Shows the repair button on a damaged, finished defensive building in a normal city view.
    /// Comparing the loader's current prefab avoids rebuilding the button on every health change;
    /// repairing to full health removes it.
    /// </summary>
    void UpdateRepairButton()
    {
        if (_data.Info.IsDefense && _worldState.state == CityState.Normal && _prefabLoader != null)
        {
            if (_data.State == 1 && _data.Health < _data.Info.Footprint.Health)
            {
                string repairButton = StringTable.Get(-474695712);

                if (_prefabLoader.Prefab != repairButton)
                {
                    ResourceHelper.DestroyAndClear(ref _button);
                    _prefabLoader.Prefab = repairButton;

                    if (_prefabLoader.LoadedObject != null)
                    {
                        // Shrinks the loaded button by 0.45 over the loader's x scale, so its size
                        // does not depend on the loader's scale: a loader at 0.9 halves the
                        // button.
                        _prefabLoader.LoadedObject.transform.localScale *= 0.45f / _prefabLoader.transform.localScale.x;
                        _button = new UI3DButton(_prefabLoader.LoadedObject, 95);
                        _button.OnClick += OnClickRepair;
                    }
                }
            }
            else
            {
                ResourceHelper.DestroyAndClear(ref _button);
                _prefabLoader.Prefab = null;
            }
        }
    }

    /// <summary>
    /// Shows the exit button on a finished type 17 building while it is idle and the city has
    /// wounded troops; clicking opens the troop training dialog. Any other condition for that
    /// building clears the shared button.
    /// </summary>
    void UpdateWorldBuilingArrow()
    {
        if (_data.State == 1 && _data.BuildingType == 17 && _prefabLoader != null)
        {
            if (_worldState.TotalWoundedTroop > 0 && !_data.IsWorking)
            {
                string exitButton = @"Prefabs/UI/3DButtons/Exit_Button";

                if (_prefabLoader.Prefab != exitButton)
                {
                    ResourceHelper.DestroyAndClear(ref _button);
                    _prefabLoader.Prefab = exitButton;

                    if (_prefabLoader.LoadedObject != null)
                    {
                        _button = new UI3DButton(_prefabLoader.LoadedObject, 95);
                        _button.OnClick += OnClickReviveRefine;
                    }
                }
            }
            else
            {
                ResourceHelper.DestroyAndClear(ref _button);
                _prefabLoader.Prefab = null;
            }
        }
    }

    /// <summary>
    /// Shows the harvest button on resource-producing types once enough time has passed since the
    /// last harvest for the building's level. Nothing happens while upgrading, pending, disposed or
    /// blocked, or outside normal and tutorial city states.
    /// </summary>
    void UpdateWorldEar()
    {
        if (_data.IsUpgrading == false && _data.IsPending == false && !this.IsDisposed)
        {
            if (_data.BuildingType == 1 
                || _data.BuildingType == 2
                || _data.BuildingType == 58
                || _data.BuildingType == 59
                || _data.BuildingType == 61
                || _data.BuildingType == 0)
            {
                if (_prefabLoader != null && _harvestBlocked == false)
                {
                    if (_data.Parent.state == CityState.Normal || _data.Parent.state == CityState.Tutorial)
                    {
                        if (GameSettings2.Current.HasElapsedSince(_data.LastHarvest, (int)_data.Level))
                        {
                            string sprite = null;

                            switch (_data.BuildingType)
                            {
                                case 1:
                                case 58:

                                    // A storage with no room left gets the full-storage variant of
                                    // the button, otherwise the available variant.
                                    sprite = (_data.Parent.CrystalStorageAvailable <= 0) ? @"Prefabs/UI/3DButtons/Crystal_Full_Button" : @"Prefabs/UI/3DButtons/Crystal_Available_Button";

                                    break;
                                case 2:
                                case 59:

                                    sprite = (_data.Parent.MithrilStorageAvailable <= 0) ? @"Prefabs/UI/3DButtons/Mithril_Full_Button" : @"Prefabs/UI/3DButtons/Mithril_Available_Button";

                                    break;
                                case 0:
                                case 61:

                                    sprite = (_data.Parent.GoldStorageAvailable <= 0) ? @"Prefabs/UI/3DButtons/Gold_Full_Button" : @"Prefabs/UI/3DButtons/Gold_Available_Button";

                                    break;
                            }

                            // The button is rebuilt only when the chosen prefab differs from the
                            // loaded one, so repeated calls keep the same button.
                            if (_prefabLoader.Prefab != sprite)
                            {
                                ResourceHelper.DestroyAndClear(ref _button);
                                _prefabLoader.Prefab = sprite;

                                if (_prefabLoader.LoadedObject != null)
                                {
                                    _button = new UI3DButton(_prefabLoader.LoadedObject, 95);
                                    _button.OnClick += OnClickHarvest;
                                }
                            }
                        }
                        else
                        {
                            ResourceHelper.DestroyAndClear(ref _button);
                            _prefabLoader.Prefab = null;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies working status to animations and nodes per type. Types 7, 10 and 17 also re-evaluate
    /// overlays, because working status decides between their idle label and their progress bar.
    /// </summary>
    void UpdateAnimationStatus()
    {
        switch (_data.BuildingType)
        {
            case 1:
            case 2:
                if (_animator != null)
                {
                    _animator.enabled = _data.IsWorking;
                }
                break;
            case 7:
                if (_statusSprite != null)
                {
                    _statusSprite.Index = _data.IsWorking ? 1 : 0;
                }

                SetStatusObject();
                UpdateOutlineStatus();
                break;
            case 9:
                SetStatusObject();
                break;
            case 56:
            case 57:
                SetBackupStatus();
                break;
            case 10:
            case 17:
                SetStatusObject();
                UpdateOutlineStatus();
                break;
        }
    }

    /// <summary>
    /// Shows the animation nodes while the building works and hides them when idle.
    /// </summary>
    void SetStatusObject()
    {
        for (int i = 0; i < _animationNodes.Count; i++)
        {
            _animationNodes[i].SetActive(_data.IsWorking);
        }
    }

    /// <summary>
    /// Inverse of SetStatusObject: the nodes show only while the building is idle.
    /// </summary>
    void SetBackupStatus()
    {
        for (int i = 0; i < _animationNodes.Count; i++)
        {
            _animationNodes[i].SetActive(!_data.IsWorking);
        }     
    }

    /// <summary>
    /// Picks a fill frame for storage-type buildings from the ratio of inventory to capacity. For
    /// example 50 of 100 gives 0.5 and frame 1, 10 of 100 gives -1 (no frame), and a full or
    /// overfull store gives frame 3. The CreatedAt check avoids a division by zero. Overlays are
    /// always re-evaluated afterwards.
    /// </summary>
    void UpdateStatusSprite()
    {
        switch (_data.BuildingType)
        {
            case 3:
            case 4:
            case 18:
                if (_data.Info.CreatedAt > 0 && _statusSprite != null)
                {
                    float rate = (float)_data.Inventory / (float)_data.Info.CreatedAt;

                    if (rate < 0.12f)
                    {
                        _statusSprite.Index = -1;
                    }
                    else if (rate < 0.45f)
                    {
                        _statusSprite.Index = 0;
                    }
                    else if (rate < 0.78f)
                    {
                        _statusSprite.Index = 1;
                    }
                    else if (rate < 1)
                    {
                        _statusSprite.Index = 2;
                    }
                    else
                    {
                        _statusSprite.Index = 3;
                    }
                }
                break;
        }

        UpdateOutlineStatus();
    }

    /// <summary>
    /// Reacts to city-wide changes for the types that subscribed in UpdateView. Hidden buildings
    /// ignore them. Besides the effect and placement refresh, a storage-change notice lifts a
    /// harvest block once that storage is no longer full, and then shows the harvest button again.
    /// </summary>
    void OnWorldStatePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (IsHiddenByDamage())
            return;

        PropertyNameCollection properties = new PropertyNameCollection(e);

        if (properties.Contains(StringTable.Get(-474678123)))
        {
            UpdateWorldBuildingEffect();
            UpdateTransform();
        }

        if (properties.Contains(StringTable.Get(-474677894)))
        {
            UpdateWorldBuildingEffectPosition();
            UpdateTransform();
        }

        if (properties.Contains(StringTable.Get(-474678227)))
        {
            UpdateWorldBuilingArrow();
        }

        switch (_data.BuildingType)
        {
            case 1:
            case 58:
                if (_harvestBlocked && properties.Contains(StringTable.Get(-474678056)))
                {
                    _harvestBlocked = _data.Parent.IsCrystalStorageFull;

                    if (!_harvestBlocked)
                        UpdateWorldEar();
                }
                break;
            case 2:
            case 59:
                if (_harvestBlocked && properties.Contains(StringTable.Get(-474678105)))
                {
                    _harvestBlocked = _data.Parent.IsMithrilStorageFull;

                    if (!_harvestBlocked)
                        UpdateWorldEar();
                }
                break;
            case 0:
            case 61:
                if (_harvestBlocked && properties.Contains(StringTable.Get(-474678032)))
                {
                    _harvestBlocked = _data.Parent.IsGoldStorageFull;

                    if (!_harvestBlocked)
                        UpdateWorldEar();
                }
                break;
        }
    }

    /// <summary>
    /// Applies the sorting layer to the target and to all its descendants, depth first, so the
    /// whole model draws in one layer.
    /// </summary>
    void SetSortingLayer(Transform target, string layerName)
    {
        if (target.GetComponent<Renderer>() != null)
        {
            target.GetComponent<Renderer>().sortingLayerName = layerName;
        }

        for (int i = 0; i < target.childCount; i++)
        {
            SetSortingLayer(target.GetChild(i), layerName);
        }
    }

    /// <summary>
    /// Dispatches each changed building property to the update it affects, in a fixed order; hidden
    /// buildings ignore every change. A position change animates the move, the moving flag switches
    /// sorting layers, and level-type changes rebuild the whole view.
    /// </summary>
    void OnBuildingPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (IsHiddenByDamage())
            return;

        PropertyNameCollection properties = new PropertyNameCollection(e);
        if (properties.Contains(StringTable.Get(-474620922), StringTable.Get(-474657154)))
        {
            UpdateTransform(true);
        }

        if (properties.Contains(StringTable.Get(-474678821)))
        {
            if (_data.BuildingType == 31)
            {
                // Type 31 uses its own sorting layer at rest, while every moving building shares
                // one layer.
                SetSortingLayer(_view.transform, _data.IsMoving ? StringTable.Get(-474648054) : StringTable.Get(-474647965));
            }
            else
            {
                SetSortingLayer(_view.transform, _data.IsMoving ? StringTable.Get(-474648054) : StringTable.Get(-474695657));
            }

            if (_moveHighlight != null && _data != null)
            {
                // The highlight stays in moving mode while the spot is invalid even after dragging
                // stops.
                _moveHighlight.SetMoving(!_moveHighlight.GetIsValid() || _data.IsMoving);
            }
        }
        
        if (properties.Contains(StringTable.Get(-474678912)))
        {
            UpdateAura();
        }

        if (properties.Contains(StringTable.Get(-474678870)))
        {
            UpdateClanLevel();
        }

        if (properties.Contains(StringTable.Get(-474654488)))
        {
            UpdateDamageBarHP();
            UpdateRepairButton();
        }

        if (properties.Contains(StringTable.Get(-474622568), StringTable.Get(-474635800)))
        {
            // Either key rebuilds the view, but only the first also plays the level-up effect,
            // after the rebuild so it attaches to the new model.
            UpdateView();

            if (properties.Contains(StringTable.Get(-474622568)))
            {
                ShowLevelUpEffect();
            }
        }

        if (properties.Contains(StringTable.Get(-474678851), StringTable.Get(-474651134), StringTable.Get(-474659772)))
        {
            UpdateWorldLoadingBar();
        }

        if (properties.Contains(StringTable.Get(-474654718)))
        {
            UpdateWorldEar();
        }

        if (properties.Contains(StringTable.Get(-474654752)))
        {
            UpdateAnimationStatus();

            // Finishing work on types 7, 10 and 17 plays a completion sound; becoming busy plays
            // none.
            if (!_data.IsWorking)
            {
                switch (_data.BuildingType)
                {
                    case 10:
                        AudioManager.PlaySound(@"ua_sword_legacy_10");
                        break;
                    case 7:
                        AudioManager.PlaySound(@"ua_sword_legacy_07");
                        break;
                    case 17:
                        AudioManager.PlaySound(@"ua_sword_legacy_07");
                        break;
                }
            }
        }

        if (properties.Contains(StringTable.Get(-474678793)) && _data.IsTroopBoostActive(ServerClock.GetServerNow()))
        {
            // Registration here only starts the per-second loop; OnUpdate stops it when the boost
            // or training ends.
            UpdateManager.RegisterCallback(this, UpdateStage.Second);
        }

        if (properties.Contains(StringTable.Get(-474665757)))
        {
            UpdateStatusSprite();
        }

        if (properties.Contains(StringTable.Get(-474678651)))
        {
            UpdateAnimations();
        }
    }

    /// <summary>
    /// Feedback after a harvest changes the building. Amounts above 1 are clamped to free storage
    /// and shown as floating text plus a pickup sized by share of capacity. A clamp to zero blocks
    /// harvesting here and on same-type siblings. Amounts of 1 or less only play a sound, and block
    /// harvesting if storage is full.
    /// </summary>
    void FeedbackResourcesCollected(object sender, System.EventArgs e )
    {
        if (IsHiddenByDamage() )
            return;

        GameObject resourceObject = null;

        int toDisplay;

        bool maxStorage = false;

        // Records whether the matching city storage is already full before any feedback is chosen.
        switch (_data.BuildingType)
        {
            case 1:
            case 58:
                maxStorage = _data.Parent.IsCrystalStorageFull;
                break;
            case 2:
            case 59:
                maxStorage = _data.Parent.IsMithrilStorageFull;
                break;
            case 0:
            case 61:
                maxStorage = _data.Parent.IsGoldStorageFull;
                break;
        }

        if (_data.AccumulatedResource > 1)
        {
            string feedback = @"add-gold";
            toDisplay = (int)_data.AccumulatedResource;

            switch (_data.BuildingType)
            {
                case 1:
                case 58:

                    // Clamping to free storage means a harvest of 500 with 200 free shows 200, and
                    // with nothing free it shows 0 and takes the blocked path below.
                    toDisplay = (int)Mathf.Min(_data.Parent.CrystalStorageAvailable, toDisplay);

                    if (!maxStorage)
                    {
                        // Pickup size is a share of effective capacity: with capacity 10000, an
                        // amount of 50 is under 1% and gives the small pickup, 1500 is under 20%
                        // and gives the medium one, and 3000 gives the large one.
                        if (toDisplay < _data.EffectiveCapacity * 0.01f)
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Crystal_small");
                        else if (toDisplay < _data.EffectiveCapacity * 0.2f)
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Crystal_medium");
                        else 
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Crystal_large");
                    }

                    AudioManager.PlaySound(@"rs_ui_sword_legacy_08");

                    feedback = @"add-gem";

                    break;
                case 2:
                case 59:

                    toDisplay = (int)Mathf.Min(_data.Parent.MithrilStorageAvailable, toDisplay);

                    if (!maxStorage)
                    {
                        if (toDisplay < _data.EffectiveCapacity * 0.01f)
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Mithril_small");
                        else if (toDisplay < _data.EffectiveCapacity * 0.2f)
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Mithril_medium");
                        else 
                            resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Mithril_large");
                    }

                    AudioManager.PlaySound(@"rs_ui_sword_legacy_09");

                    feedback = @"add-mithril";

                    break;
                case 0:
                case 61:

                    toDisplay = (int)Mathf.Min(_data.Parent.GoldStorageAvailable, toDisplay);

                    if (!maxStorage)
                    {
                        // Gold always uses the small pickup regardless of amount.
                        resourceObject = ResourceHelper.LoadInstance(@"Prefabs/Pickups/Gold_small");
                    }

                    AudioManager.PlaySound(@"rs_ui_sword_legacy_08");

                    feedback = @"add-gold";
                    break;
            }

            if (resourceObject != null)
            {
                resourceObject.GetComponent<Renderer>().sortingLayerName = StringTable.Get(-474623896);
                resourceObject.transform.parent = _view.transform.parent;
                // The pickup appears two units above the model's origin and is shifted one unit
                // against the camera's forward direction.
                resourceObject.transform.localPosition = _view.transform.TransformPoint(new Vector3(0, 2, 0)) - GameViewHelper.GetCameraForward();
            }
            
            if (toDisplay > 0)
            {
                FloatingText.Show(
                    feedback,
                    toDisplay.ToString(StringTable.Get(-474631807)),
                    _view.transform,
                    new Vector3(0f, 3f, -1f), 
                    new Vector3(0f, 4f, -1f),
                    Vector3.zero, Vector3.one * 0.2f, 1f);
            }
            else
            {
                // Nothing fit into storage: the message is shown, and harvesting is blocked on
                // this view and on every other view of the same type, until a storage change in
                // OnWorldStatePropertyChanged lifts the block.
                MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474695217)));
                ResourceHelper.DestroyAndClear(ref _button);
                _harvestBlocked = true;
                _prefabLoader.Prefab = null;

                foreach (BuildingView building in _worldBuildings)
                {
                    if (building.GetBuilding().BuildingType == this.GetBuilding().BuildingType && building != this )
                    {
                        ResourceHelper.DestroyAndClear(ref building._button);
                        building._prefabLoader.Prefab = null;
                        building._harvestBlocked = true;
                    }
                }
            }

            // Re-checks the harvest button on a later update through OnHarvestCoolDown.
            UpdateManager.BeginInvoke(new Action(OnHarvestCoolDown));
        }
        else
        {
            if (maxStorage)
            {
                MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474695217)));

                ResourceHelper.DestroyAndClear(ref _button);
                _harvestBlocked = true;
                _prefabLoader.Prefab = null;
            }

            AudioManager.PlaySound(@"rs_ui_sword_legacy_13");
        }
    }

    /// <summary>
    /// Places an effect at the bare tile offset, which is the model position minus its prefab
    /// offset, under the model's parent so it does not follow later model changes.
    /// </summary>
    public void SpawnEffect(string effectPrefab)
    {
        GameObject effectObject = ResourceHelper.LoadInstance(effectPrefab);  
        effectObject.transform.parent = _view.transform.parent;
        effectObject.transform.localPosition = new Vector3(_view.transform.localPosition.x - _viewPosition.x, 0, _view.transform.localPosition.z - _viewPosition.z);   
    }

    /// <summary>
    /// Chooses the level-up effect by footprint price; prices not listed keep the first effect.
    /// </summary>
    void ShowLevelUpEffect()
    {
        string prefab = @"Prefabs/VFX/Clan_Introduction_01";

        switch (_data.Info.Footprint.Price)
        {
            case 10:
                prefab = @"Prefabs/VFX/Clan_Introduction_03";
                
                break;
            case 8:
                prefab = @"Prefabs/VFX/Clan_Introduction_04";
                
                break;
            case 6:
                prefab = @"Prefabs/VFX/Clan_Introduction_01";
                
                break;
            case 2:
            case 4:
                prefab = @"Prefabs/VFX/Clan_Introduction_02";
                
                break;
        }

        SpawnEffect(prefab);

        AudioManager.PlaySound(@"ua_sword_legacy_10");
    }

    /// <summary>
    /// Destroys every object UpdateView creates and all overlays. The move highlight is left alone
    /// so a selection survives a rebuild.
    /// </summary>
    void DestroyObjects()
    {
        ResourceHelper.DestroyAndClear(ref _view);
        ResourceHelper.DestroyAndClear(ref _foundation);
        ResourceHelper.DestroyAndClear(ref _button);
        ResourceHelper.DestroyAndClear(ref _worldBuildingEffect);
        ResourceHelper.DestroyAndClear(ref _status);
        ResourceHelper.DestroyAndClear(ref _numberInfo);
        ResourceHelper.DestroyAndClear(ref _aura);
        ReleaseChildren(null);
    }

    /// <summary>
    /// Stops the per-second callback, destroys every owned object including the highlight, and
    /// detaches from both event sources before dropping references. The disposed flag set by the
    /// base class also makes OnUpdate and UpdateWorldEar stop early.
    /// </summary>
    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateStage.Second);
        DestroyObjects();
        ResourceHelper.DestroyAndClear(ref _moveHighlight);

        if (_data != null)
        {
            _data.PropertyChanged -= OnBuildingPropertyChanged;
            _data.RemoveChangeListener(this.FeedbackResourcesCollected);
            _data = null;
        }

        if (_worldState != null)
        {
            _worldState.PropertyChanged -= OnWorldStatePropertyChanged;
            _worldState = null;
        }

        _spatialMatrix = null;
        _worldBuildings = null;
    }

    /// <summary>
    /// Handles the answer from the move buttons. Confirming needs a valid highlighted position;
    /// cancelling is always passed on. The buttons are removed only when the world state accepts
    /// the answer, and an invalid confirm shows the invalid-position error.
    /// </summary>
    void OnMoveConfirmed(bool confirmed)
    {
        if (_moveButtons != null)
        {
            if ((_moveHighlight != null && _moveHighlight.GetIsValid()) || !confirmed)
            {
                if (_worldState.ConfirmConstruction(Player.Current, _data, confirmed))
                    ResourceHelper.DestroyAndClear(ref _moveButtons);
            }
            else
            {
                MessageDialog2.ShowErrorCode(ServerError.ERROR_BUILDING_INVALID_POSITION);
            }
        }
    }

    /// <summary>
    /// Closes dismissible dialogs, opens the building dialog, then shows the repair dialog inside
    /// that dialog's dismiss layer.
    /// </summary>
    void OnClickRepair(object sender, System.EventArgs e)
    {
        UIDialog.ClearLightDismissDialogs();

        BuildingDialog buildingDialog = BuildingDialog.OpenBuildingDialogDeferred(_worldState, _data, false);

        buildingDialog.ShowDialog(BuildingDialog2.CreateRepairDialog(_worldState, _data, buildingDialog.LightDismissLayer));
    }

    void OnClickReviveRefine(object sender, System.EventArgs e)
    {
        TroopTrainingDialog2.Create(_worldState, _data);
    }

    /// <summary>
    /// Removes the button before asking the world state to harvest, so a second tap finds no button
    /// to press.
    /// </summary>
    void OnClickHarvest(object sender, System.EventArgs e)
    {
        ResourceHelper.DestroyAndClear(ref _button);
        _prefabLoader.Prefab = null;

        _worldState.Harvest(_data);
    }

    /// <summary>
    /// Deferred by FeedbackResourcesCollected; this re-evaluates whether the harvest button should
    /// reappear.
    /// </summary>
    void OnHarvestCoolDown()
    {
        UpdateWorldEar();
    }
}
