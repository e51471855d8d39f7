/*
 * Builds the 3D objects, floating labels and buttons that show one map cell, and rebuilds them
 * whenever the cell reports a relevant change. The constructor subscribes to the cell's
 * PropertyChanged event and calls CheckForChanges. CheckForChanges first clears everything through
 * DestroyObjects. It then loads a prefab chosen from the cell type, the owner and the continent
 * state, adds markers, timed effects and buttons for that type, and last runs Destructor to play a
 * one-off effect for the cell's ChangeType. Timed redraws are scheduled through UpdateManager
 * invokes. Cells with live countdowns or a pending harvest button register for a per-second
 * OnUpdate. Disposal detaches the event handlers and destroys every object the view owns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using SH.Model;
using Mineria.Utils;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Audio;
using SH.GUI.Control;
using SH.GUI;
using Mineria;

public sealed partial class MapCellView
     : Mineria.Data.DisposableObject, IUpdatable
{
    #region Cell Types
    /// <summary>
    /// Codes compared with _view.Type to choose how a cell is drawn. Other codes (0, 2, 3, 5, 9,
    /// 10, 11 and 19) appear as bare numbers in the switches below.
    /// </summary>
    private const int CellTypeCity = 1;
    private const int CellTypeHomeland = 4;
    private const int CellTypeResource = 6;
    private const int CellTypeResourceTwo = 7;
    private const int CellTypeHeroTemple = 8;
    private const int CellTypeNeutralMonster = 12;
    private const int CellTypeMarchDirection = 13;
    private const int CellTypeSignalCenter = 14;
    private const int CellTypeLandmark = 15;
    private const int CellTypeKingdom = 16;
    private const int CellTypeGold = 17;
    private const int CellTypeHiddenKingdom = 18;
    private const int CellTypeGift = 21;
    #endregion

    #region Private Members
    /// <summary>
    /// The model cell being drawn. Its PropertyChanged event drives every redraw, and it is set to
    /// null on disposal.
    /// </summary>
    private MapCell _view;
    /// <summary>
    /// Main prefab instance for the cell. Most other objects are placed relative to its
    /// localPosition, so it must exist before they are positioned.
    /// </summary>
    private GameObject _gameObject;
    /// <summary>
    /// Container transform that the main object and the free-standing effects are parented to.
    /// </summary>
    private Transform _parent;
    /// <summary>
    /// MarchDirection component of a march cell's prefab, kept so that ViewDataChanged can update
    /// its ViewRect later.
    /// </summary>
    private MarchDirection _array;
    private FloatingLabel _medal1;
    private GameObject _medal;
    private GameObject _throneShine;
    private GameObject _resBuild;
    private GameObject _armyIcon;
    /// <summary>
    /// Attack wave effect placed by CheckAttacked. _spyObj and _protectObj below are the spy wave
    /// and protection effects from CheckSpy and CheckProtections.
    /// </summary>
    private GameObject _shine;
    private GameObject _spyObj;
    private GameObject _protectObj;
    #endregion

    #region Private Members
    /// <summary>
    /// Handles returned by UpdateManager.BeginInvoke for the timed redraws of the attack, spy and
    /// protection effects. DestroyObjects cancels all three so that an old timer does not trigger a
    /// redraw after the effect has been rebuilt.
    /// </summary>
    private object _callbackShine;
    private object _callbackSpy;
    private object _callbackProtect;
    /// <summary>
    /// Holds the result of the last MapRules.Harvest call. While it is true, DrawResBuild adds no
    /// harvest button. It is cleared only when a redraw finds the resource cell not owned by the
    /// current player.
    /// </summary>
    private bool _ctrlDown;
    /// <summary>
    /// Time.time value before which CheckForChanges does nothing. ThroneV sets it 1.5 s ahead so
    /// that a redraw cannot destroy the main object while the throne animation is running.
    /// </summary>
    private float _guardTime;
    /// <summary>
    /// Button field shared by the gift marker (DrawGuardButton) and the signal-center collect
    /// marker (SuchHero). The two belong to different cell types, so a cell uses only one of them.
    /// </summary>
    private UI3DButton _protectBut;
    private UI3DButton _harvestBut;
    private GameObject _flag;
    private GameObject _occupyingMedal1;
    private FloatingLabel _kingdomIdLabel;
    private FloatingLabel _nameLabel;
    private FloatingLabel _ownerLabel;
    private FloatingLabel _guildLabel;
    /// <summary>
    /// Countdown or kingdom-age label under kingdom and hero-temple badges. OnUpdate refreshes it
    /// each second while the view is registered.
    /// </summary>
    private FloatingLabel _countdownHC;
    #endregion

    #region Ctor & Public Methods
    /// <summary>
    /// Subscribing before the first draw means every later change to a watched property reaches
    /// PropertyChanged and redraws the cell.
    /// </summary>
    public MapCellView(MapCell view, Transform parent)
    {
        _parent = parent;
        _view = view;
        _view.PropertyChanged += PropertyChanged;

        CheckForChanges();
    }

    public MapCell GetMapCell()
    {
        return _view;
    }

    public GameObject GetCellObject()
    {
        return _gameObject;
    }
    #endregion

    /// <summary>
    /// The checks run in order, so a cell owned by the current player is green even if a later test
    /// would also match. A cell that matches none of them stays white.
    /// </summary>
    private Color GetGuildRelationColor()
    {
        Color color = Color.white;
        if (_view.IsOwnedBy(Player.Current))
        {
            color = GameViewHelper.GetGreenColor();
        }
        else if (_view.IsOwnedByGuildMember(Player.Current))
        {
            color = GameViewHelper.GetBlueColor();
        }
        else if (_view.IsOwnedByOtherFaction(Player.Current))
        {
            color = GameViewHelper.GetRedColor();
        }
        return color;
    }

    /// <summary>
    /// The relation color is computed once for each label. Labels that were not created for this
    /// cell type are skipped.
    /// </summary>
    public void RefreshLabelColors()
    {
        if (_medal1 != null)
            _medal1.LabelColor(GetGuildRelationColor());
        if (_ownerLabel != null)
            _ownerLabel.TextColor(GetGuildRelationColor());
        if (_guildLabel != null)
            _guildLabel.TextColor(GetGuildRelationColor());
    }

    /// <summary>
    /// Redraw request from outside. It goes through the same guard-time check as a property change,
    /// so it is ignored during a throne animation.
    /// </summary>
    public void OnCellChanged()
    {
        CheckForChanges();
    }

    /// <summary>
    /// Destructor runs while the cell and the main object still exist, so a pending ChangeType
    /// effect can still be placed before DestroyObjects clears everything. The ContinentManager
    /// handler is attached only for march cells, so only they detach it.
    /// </summary>
    protected override void _DisposeInternal()
    {
        if (_view != null)
        {
            Destructor();
            if (_view.Type == CellTypeMarchDirection)
            {
                ContinentManager.Instance.PropertyChanged -= ViewDataChanged;
            }
            _view.PropertyChanged -= PropertyChanged;
            _view = null;
        }
        _parent = null;
        DestroyObjects();
    }

    #region Destroy/Refresh/Init & etc.
    /// <summary>
    /// Destroys and nulls every owned object, cancels the three timed redraws and drops the
    /// per-second registration. CheckForChanges calls this first, so each redraw starts empty and
    /// re-registers only when its conditions still hold. Effects spawned by Destructor and ThroneV
    /// are not held in fields and are not removed here.
    /// </summary>
    private void DestroyObjects()
    {
        ResourceHelper.DestroyAndClear(ref _gameObject);
        ResourceHelper.DestroyAndClear(ref _throneShine);
        UpdateManager.CancelInvoke(_callbackShine);
        UpdateManager.CancelInvoke(_callbackProtect);
        UpdateManager.CancelInvoke(_callbackSpy);
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);

        _callbackShine = null;
        _callbackProtect = null;
        _callbackSpy = null;

        ResourceHelper.DestroyAndClear(ref _kingdomIdLabel);
        ResourceHelper.DestroyAndClear(ref _nameLabel);
        ResourceHelper.DestroyAndClear(ref _ownerLabel);
        ResourceHelper.DestroyAndClear(ref _guildLabel);
        ResourceHelper.DestroyAndClear(ref _countdownHC);

        ResourceHelper.DestroyAndClear(ref _flag);
        ResourceHelper.DestroyAndClear(ref _occupyingMedal1);

        ResourceHelper.DestroyAndClear(ref _medal1);

        ResourceHelper.DestroyAndClear(ref _armyIcon);
        ResourceHelper.DestroyAndClear(ref _shine);
        ResourceHelper.DestroyAndClear(ref _spyObj);
        ResourceHelper.DestroyAndClear(ref _protectObj);

        ResourceHelper.DestroyAndClear(ref _protectBut);
        ResourceHelper.DestroyAndClear(ref _resBuild);
        ResourceHelper.DestroyAndClear(ref _harvestBut);
        ResourceHelper.DestroyAndClear(ref _medal);
    }
    #endregion

    #region Animations
    /// <summary>
    /// Darkens the sprites by subtracting delta from each color channel, clamped at zero, and
    /// leaves alpha untouched. With delta 0.4, a white sprite (1, 1, 1) becomes (0.6, 0.6, 0.6),
    /// and a channel at 0.3 drops to 0. A null array does nothing.
    /// </summary>
    private void SetColor(SpriteRenderer[] renderers, float delta)
    {
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                var c = renderers[i].color;
                c.r = Math.Max(0.0f, c.r - delta);
                c.g = Math.Max(0.0f, c.g - delta);
                c.b = Math.Max(0.0f, c.b - delta);
                renderers[i].color = c;
            }
        }
    }

    /// <summary>
    /// Full redraw. Everything is torn down and rebuilt from the cell's current state, so every
    /// drawing step below can assume its fields start out null.
    /// </summary>
    private void CheckForChanges()
    {
        // During a throne animation this skips the redraw entirely and keeps the old objects. The
        // change is not queued, so it shows only at the next change or timer after the guard time.
        if (UnityEngine.Time.time < _guardTime)
        {
            return;
        }
        DestroyObjects();
        // When the cell has no prefab name, nothing is drawn, but Destructor at the end still runs
        // and resets ChangeType.
        if (!string.IsNullOrEmpty(_view.Info.ViewInfo.PrefabForCurrentVersion))
        {
            var name = _view.Info.ViewInfo.PrefabForCurrentVersion;

            // Chooses a prefab variant for cities. For a lord on the player's own continent, "_b"
            // is appended when the faction differs, or during a guild war when the city belongs to
            // neither the player nor a guild member. For a lord on another continent, "_r" is
            // appended when that continent IsKvKOpponent; otherwise the same "_b" tests apply. An
            // emperor replaces the name outright, whatever suffix was added.
            switch (_view.Type)
            {
                case CellTypeCity:
                    if (_view.Lord != null)
                    {
                        if (_view.Lord.Continent == Player.Current.Continent)
                        {
                            if (_view.Lord.Faction != Player.Current.Faction)
                            {
                                name += "_b";
                            }
                            else if (_view.Continent.IsUnderGuildWar && !_view.IsOwnedBy(Player.Current) && !_view.IsOwnedByGuildMember(Player.Current))
                            {
                                name += "_b";
                            }
                        }
                        else if (_view.Lord.Continent.IsKvKOpponent)
                        {
                            name += "_r";
                        }
                        else if (_view.Lord.Faction != Player.Current.Faction)
                        {
                            name += "_b";
                        }
                        else if (_view.Continent.IsUnderGuildWar && !_view.IsOwnedBy(Player.Current) && !_view.IsOwnedByGuildMember(Player.Current))
                        {
                            name += "_b";
                        }

                        if (_view.Lord.IsEmperor)
                        {
                            name = "DH_GUI_HomelandEmperor";
                        }
                    }
                    break;
                // Homeland cells inside a temple area use the alternate prefab Name_2.
                case CellTypeHomeland:
                    if (_view.IsInsideTempleArea)
                    {
                        name = _view.Info.ViewInfo.Name_2;
                    }
                    break;
            }
            _gameObject = ResourceHelper.LoadInstance(name);
            // Scaling both localScale and localPosition by ViewScale keeps the prefab's own offset
            // in proportion. The grid position added next is not scaled.
            _gameObject.transform.parent = _parent;
            _gameObject.transform.localScale *= _view.Info.ViewScale;
            _gameObject.transform.localPosition *= _view.Info.ViewScale;
            // The offset shifts the object by half its footprint on both x and z. For example,
            // Info.Dimension = 2 moves it one tileSize along each axis, so a multi-tile object sits
            // centred on its cells.
            _gameObject.transform.localPosition += ScreenGeometry.GridToWorld(_view.MapLocation) + new Vector3(_view.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0.0f, _view.Info.Dimension * 0.5f * ScreenGeometry.tileSize);

            // Selectable cells that are not in open play are darkened by 0.4. Inside an arena this
            // happens unless the arena is open. Elsewhere it happens unless the cell is a
            // homeland, or its continent is currently open for war, or the continent is a system
            // continent.
            if (_view.IsInsideArena)
            {
                if (_view.Info.IsSelectable && !_view.IsInsideOpenArena)
                {
                    SetColor(_gameObject.GetComponents<SpriteRenderer>(), 0.4f);
                    SetColor(_gameObject.GetComponentsInChildren<SpriteRenderer>(), 0.4f);
                }
            }
            else if (!_view.IsHomeland && !_view.Continent.IsCurrentlyOpenForWar && _view.Info.IsSelectable && !_view.Continent.IsSystem)
            {
                SetColor(_gameObject.GetComponents<SpriteRenderer>(), 0.4f);
                SetColor(_gameObject.GetComponentsInChildren<SpriteRenderer>(), 0.4f);
            }

            // Adds the extras for each type. Types not listed here (city, hero temple, kingdom,
            // hidden kingdom and any other code) fall to default, which also runs the attack, spy
            // and protection checks. Listed types get only the work in their own case.
            switch (_view.Type)
            {
                case CellTypeMarchDirection:
                    DrawMarchDirection();
                    break;
                case CellTypeLandmark:
                    // Landmarks are enlarged by 1.6 on the world map only, on top of ViewScale.
                    if (_view.Continent.IsWorldMap)
                    {
                        _gameObject.transform.localScale *= 1.6f;
                    }
                    break;
                case 2:
                case 3:
                case CellTypeHomeland:
                case 11:
                    break;
                // During a guild war with the guild homeland border down, monster cells whose id
                // contains "gch_02" are flattened to a fifth of their height. The x and z scale
                // are kept.
                case CellTypeNeutralMonster:
                    Continent refcont = _view.Continent;
                    if (refcont.IsUnderGuildWar && refcont.Details.IsGuildHomelandBorderDown)
                    {
                        if (_view.MapCellID.Contains("gch_02"))
                        {
                            _gameObject.transform.localScale = new Vector3(_gameObject.transform.localScale.x, _gameObject.transform.localScale.y * 0.2f, _gameObject.transform.localScale.z);
                        }
                    }
                    break;
                case 0:
                case 19:
                    break;
                case CellTypeResource:
                case CellTypeResourceTwo:
                case CellTypeGold:
                    // The owner gets a harvest button and a per-second OnUpdate, which retries
                    // DrawResBuild until a button shows. For any other viewer the harvest block
                    // flag is cleared.
                    if (_view.IsOwnedBy(Player.Current))
                    {
                        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
                        DrawResBuild();
                    }
                    else
                    {
                        _ctrlDown = false;
                    }
                    break;
                case CellTypeSignalCenter:
                    // Only the owner gets the collect button, but every viewer gets the attack
                    // effect.
                    if (_view.IsOwnedBy(Player.Current))
                    {
                        SuchHero();
                    }
                    CheckAttacked();
                    break;
                case CellTypeGift:
                    // The gift button is drawn only for a player who is inside this cell's
                    // continent.
                    if (Player.Current.IsInContinent(_view.Continent))
                    {
                        DrawGuardButton();
                    }
                    break;
                default:
                    // Nested switch so that these types share the attack, spy and protection
                    // checks run after it.
                    switch (_view.Type)
                    {
                        case CellTypeCity:
                            // With animations off, the three named animators on the city prefab
                            // are stopped. A child the prefab lacks is skipped.
                            if (!GameSettings.EnableAnimations)
                            {
                                Animator animator = null;
                                animator = MineriaExtensions.GetChild<Animator>(_gameObject, "Runame");
                                if (animator != null)
                                {
                                    animator.enabled = false;
                                }
                                animator = MineriaExtensions.GetChild<Animator>(_gameObject, "BaseShining");
                                if (animator != null)
                                {
                                    animator.enabled = false;
                                }
                                animator = MineriaExtensions.GetChild<Animator>(_gameObject, "MiddleDown");
                                if (animator != null)
                                {
                                    animator.enabled = false;
                                }
                            }

                            // Throne cities get a separate shine effect that copies the city's
                            // position and is 5.5 percent larger. Its BaseShining and MiddleDown
                            // parts are switched on only for viewers who are neither the owner nor
                            // a guild member.
                            if (_view.IsThrone)
                            {
                                _throneShine = ResourceHelper.LoadInstance("DH_VFX_throneShining");
                                _throneShine.transform.parent = _parent;
                                _throneShine.transform.localPosition = _gameObject.transform.localPosition;
                                _throneShine.transform.localScale = _gameObject.transform.localScale * 1.055f;
                                if (!_view.IsOwnedByGuildMember(Player.Current) && !_view.IsOwnedBy(Player.Current))
                                {
                                    MineriaExtensions.GetChild(_throneShine, "BaseShining").SetActive(true);
                                    MineriaExtensions.GetChild(_throneShine, "MiddleDown").SetActive(true);
                                }
                            }
                            break;
                        case CellTypeHeroTemple:
                            DrawHeroTemple();
                            // A contested temple registers for per-second updates so that its
                            // countdown ticks. The first call fills the label at once instead of
                            // after a second.
                            if (_view.IsTempleContested)
                            {
                                UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
                                UpdateHeroTempleContestTime();
                            }
                            break;
                        case CellTypeKingdom:
                            {
                                DrawKingdomMarker();
                                Continent refContinent = _view.Kingdom;
                                if (refContinent != null)
                                {
                                    // Any of these three cross-kingdom war states needs a
                                    // countdown that changes every second, so the view registers
                                    // and fills the label immediately.
                                    if (refContinent.IsHostingCrossKingdomGuildWar ||
                                        refContinent.CrossKingdomWarEndCountdown ||
                                        refContinent.CrossKingdomWarStartCountdown)
                                    {
                                        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
                                        UpdateKvKCaptureProtection();
                                    }
                                }
                            }
                            break;
                        case CellTypeHiddenKingdom:
                            DrawHomeland();
                            break;
                    }
                    CheckAttacked();
                    CheckSpy();
                    CheckProtections();
                    break;
            }

            // The level is written to the prefab's BaseText child when it has one. Tutorial
            // continents hide that child.
            TextMesh text = MineriaExtensions.GetChild<TextMesh>(_gameObject, "BaseText", ".text");
            if (text != null)
            {
                text.text = _view.Level.ToString();
            }
            if (_view.Continent.IsTutorial)
            {
                GameObject level = MineriaExtensions.GetChild(_gameObject, "BaseText");
                if (level != null)
                {
                    level.SetActive(false);
                }
            }

            // The shine and spy effects are pulled 0.2 toward the camera, and the distance grows
            // with the footprint size Info.Dimension, so larger objects do not cover them.
            SetObjPosition(_shine, GameViewHelper.GetCameraForward() * -0.2f * (1 + (_view.Info.Dimension / 4)));
            SetObjPosition(_spyObj, GameViewHelper.GetCameraForward() * -0.2f * (1 + (_view.Info.Dimension / 4)));

            // This branch reads _view.Lord, so like the prefab switch above it runs only when a lord is set.
            if (_view.Type == CellTypeCity && _view.Lord != null)
            {
                // The name plate is first placed at the city's position under _parent and then
                // reparented to the city. Assigning transform.parent keeps the world position, so
                // the plate ends at the city's origin. It is then pulled one unit toward the
                // camera and down by 0.3 of the camera's up vector.
                _medal1 = new FloatingLabel("medal", _parent);
                _medal1.Text(_view.Lord.NameWithShortCode);
                _medal1.GetRoot().transform.localPosition = _gameObject.transform.localPosition;
                _medal1.GetRoot().transform.parent = _gameObject.transform;
                _medal1.GetRoot().transform.localPosition -= GameViewHelper.GetCameraForward() + GameViewHelper.GetCameraUp() * 0.3f;
                _medal1.GetRoot().transform.localScale = Vector3.one * 0.04f;

                // When the continent details ask for coats of arms and the lord has a guild, the
                // plate shows the guild's emblem. Otherwise its frame index is set to the lord's
                // faction.
                if (_view.Continent.Details != null && _view.Continent.Details.ShowCoAInstead && _view.Lord.GuildInfo != null)
                {
                    _medal1.Anchor(Emblem.FromPacked(_view.Lord.GuildInfo.CoA));
                }
                else
                {
                    _medal1.GetFrames().Index = _view.Lord.Faction;
                }

                RefreshLabelColors();

                // The medal sits beside the prefab's Runame child, 4 units up and at scale 0.6.
                // Its UIPrefabLoader loads the lord's own medal prefab.
                if (_view.Lord.IsMedalVisible)
                {
                    _medal = ResourceHelper.LoadInstance("DH_NameTitle");
                    _medal.transform.parent = MineriaExtensions.GetChild(_gameObject, "Runame").transform.parent;
                    _medal.transform.localPosition = new Vector3(0.0f, 4f, -0.1f);
                    _medal.transform.localRotation = Quaternion.identity;
                    _medal.transform.localScale = Vector3.one * 0.6f;

                    UIPrefabLoader prefab = _medal.GetComponent<UIPrefabLoader>();
                    prefab.Prefab = _view.Lord.Medal;
                }

                // A title item with an icon supplies the badge. A non-zero tier replaces any medal
                // already shown. With tier 0, an existing medal is kept and the icon only fills
                // the slot when it is empty.
                if (!String.IsNullOrEmpty(_view.Lord.Title))
                {
                    ItemInfo2 titleGeneral = ItemInfo2.Find(_view.Lord.Title);
                    if (titleGeneral != null)
                    {
                        if (!String.IsNullOrEmpty(titleGeneral.Icon))
                        {
                            if (_medal != null && titleGeneral.tier != 0)
                            {
                                ResourceHelper.DestroyAndClear(ref _medal);
                            }
                            if (_medal == null)
                            {
                                _medal = ResourceHelper.LoadInstance(titleGeneral.Icon);
                                _medal.transform.parent = MineriaExtensions.GetChild(_gameObject, "Runame").transform.parent;
                                _medal.transform.localPosition = new Vector3(0.0f, 4f, -0.1f);
                                _medal.transform.localRotation = Quaternion.identity;
                                _medal.transform.localScale = Vector3.one * 0.6f;
                            }
                        }
                    }
                }
            }
        }
        // Runs last so that the one-off change effects are placed on the freshly built object. It
        // also resets ChangeType so that they play only once.
        Destructor();
    }

    /// <summary>
    /// Hidden-kingdom marker: a single white placeholder label on the OpenCircle child. Level 1
    /// moves it to (0.3, 3.0). Every other level uses (0, 4.5). A prefab without OpenCircle gets no
    /// label.
    /// </summary>
    private void DrawHomeland()
    {
        GameObject objOpenCircle = _gameObject.GetChild("OpenCircle");
        if (objOpenCircle != null)
        {
            float bottomShift = 1.6f;
            Vector3 medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
            switch (_view.Level)
            {
                case 1:
                    medalLocalPos = new Vector3(0.3f, 3.0f, -0.1f);
                    break;
                case 2:
                    medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
                    break;
            }

            _ownerLabel = new FloatingLabel("MapMedal", objOpenCircle.transform);
            _ownerLabel.Text(Localization.Get(StringTable.Get(-474659654)));
            _ownerLabel.TextColor(Color.white);
            _ownerLabel.GetRoot().transform.localPosition = medalLocalPos;
            _ownerLabel.GetRoot().transform.localRotation = UnityEngine.Quaternion.identity;
            // Label scale is 0.05 × 1.6 = 0.08.
            _ownerLabel.GetRoot().transform.localScale = Vector3.one * 0.05f * bottomShift;
        }
    }

    /// <summary>
    /// Draws the kingdom badge on the OpenCircle child. It can hold an optional kingdom id, the
    /// name, a faction or guild flag, owner and guild lines, and a countdown, stacked downward from
    /// medalLocalPos. A prefab without OpenCircle gets none of this.
    /// </summary>
    private void DrawKingdomMarker()
    {
        GameObject objKingdomIcon = _gameObject.GetChild("OpenCircle");
        if (objKingdomIcon == null)
        {
            return;
        }

        // num scales the labels and their vertical spacing, bottomShift scales the flag, and
        // medalWSLocalPos is the flag's position. Levels outside 1 to 6 keep these defaults.
        float num = 1.2f;
        float bottomShift = 1.2f;
        Vector3 medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
        Vector3 medalWSLocalPos = new Vector3(0.0f, 6.5f, -0.1f);

        switch (_view.Level)
        {
            case 1:
                medalLocalPos = new Vector3(0.3f, 3.0f, -0.1f);
                num = 1.6f;
                medalWSLocalPos = new Vector3(0.35f, 6.0f, -0.1f);
                bottomShift = 1.5f;
                break;
            case 2:
                medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
                medalWSLocalPos = new Vector3(0.0f, 7.0f, -0.1f);
                break;
            case 3:
            case 4:
                medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
                medalWSLocalPos = new Vector3(0.0f, 6.8f, -0.1f);
                break;
            case 5:
                medalLocalPos = new Vector3(0.3f, 3.3f, -0.1f);
                medalWSLocalPos = new Vector3(0.25f, 5.2f, -0.1f);
                bottomShift = 1.33f;
                break;
            case 6:
                medalLocalPos = new Vector3(0.0f, 4.0f, -0.1f);
                break;
        }

        // Without kingdom data, only the placeholder name is shown.
        Continent kingdom = _view.Kingdom;
        if (kingdom == null)
        {
            ShowKingdomPlaceholder(StringTable.Get(-474659654), objKingdomIcon.transform, medalLocalPos, num);
            return;
        }

        // Opponent kingdoms pulse between dark and light red, and team members pulse between cyan
        // and near white. Both ping-pong over 1.2 s.
        if (kingdom.IsKvKOpponent)
        {
            TweenColor tween = TweenColor.Begin(objKingdomIcon, 1.2f, new Color32(255, 150, 150, 255));
            tween.from = new Color32(100, 0, 0, 255);
            tween.style = UITweener.Style.PingPong;
        }
        else if (kingdom.IsKvKTeamMember)
        {
            TweenColor tween = TweenColor.Begin(objKingdomIcon, 1.2f, new Color32(240, 240, 255, 255));
            tween.from = new Color32(50, 220, 255, 255);
            tween.style = UITweener.Style.PingPong;
        }

        if (kingdom.Details != null && kingdom.Details.IsKingdomSemiTransparent)
        {
            objKingdomIcon.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
        }

        // A kingdom that is not ready shows only a placeholder name. Details.jow is used when set,
        // otherwise the default key.
        if (!kingdom.IsReady)
        {
            string nameKey = StringTable.Get(-474659654);
            if (kingdom.Details != null && !string.IsNullOrEmpty(kingdom.Details.jow))
            {
                nameKey = kingdom.Details.jow;
            }
            ShowKingdomPlaceholder(nameKey, objKingdomIcon.transform, medalLocalPos, num);
            return;
        }

        // With level 1 (num 1.6, medalLocalPos.y 3.0) the stack is: id at 3.48, name at 3.0, owner
        // at 2.52, guild at about 2.17 and countdown at about 1.82. Each label is scaled 0.05 ×
        // 1.6 = 0.08. Arena kingdoms and unnamed ones get no id line.
        if (kingdom.IsNamed && !kingdom.IsArena)
        {
            _kingdomIdLabel = new FloatingLabel(StringTable.Get(-474694540), objKingdomIcon.transform);
            _kingdomIdLabel.Text(string.Format(StringTable.Get(-474646857), kingdom.KingdomId));
            _kingdomIdLabel.TextColor(Color.white);
            PlaceLabel(_kingdomIdLabel, medalLocalPos + Vector3.up * 0.3f * num, num);
        }

        _nameLabel = new FloatingLabel("MapMedal", objKingdomIcon.transform);
        _nameLabel.Text(kingdom.IsNamed ? kingdom.Name : kingdom.KingdomNameWithID);
        // Green marks the player's own continent, gold any other. Unnamed kingdoms show
        // KingdomNameWithID instead of Name.
        _nameLabel.TextColor(Player.Current.Continent.IsSameContinent(kingdom) ? GameViewHelper.GetGreenColor() : GameViewHelper.GetGoldColor());
        PlaceLabel(_nameLabel, medalLocalPos, num);

        // Without a current section there is no flag, no owner lines and no countdown.
        var section = kingdom.CurrentSection;
        if (section == null)
        {
            return;
        }

        // During a guild war the flag is the section guild's emblem, drawn twice as large.
        // Otherwise it is the border prefab of the section's owner faction, which can be empty, in
        // which case no flag is drawn.
        if (kingdom.IsUnderGuildWar)
        {
            MarkerPrefabHost flagHost = null;
            if (section.sectionGuild != null)
            {
                flagHost = new MarkerPrefabHost(objKingdomIcon.transform);
                flagHost.SetStyle(Emblem.FromPacked(section.sectionGuild.CoA));
            }
            if (flagHost != null)
            {
                _flag = flagHost.GetRootObject();
                bottomShift *= 2f;
            }
        }
        else
        {
            string flagName = Player.GetFactionBorder(section.ownerFaction);
            if (!string.IsNullOrEmpty(flagName))
            {
                _flag = ResourceHelper.LoadInstance(flagName);
                _flag.transform.parent = objKingdomIcon.transform;
            }
        }

        // Flag scale is 0.3 × bottomShift. At level 1 during a guild war that gives 0.3 × 1.5 × 2
        // = 0.9.
        if (_flag != null)
        {
            _flag.transform.localPosition = medalWSLocalPos;
            _flag.transform.localRotation = Quaternion.identity;
            _flag.transform.localScale = Vector3.one * 0.3f * bottomShift;
        }

        // The countdown goes below the last line drawn: 0.3 × num below the name when there are no
        // owner lines, 0.52 × num after one line, and 0.74 × num after two.
        float countdownOffset = 0.3f;
        if (!string.IsNullOrEmpty(section.ownerName) && section.ownerGuild != null)
        {
            _ownerLabel = new FloatingLabel("GuildWarFlag", objKingdomIcon.transform);
            // When the section's two faction values match, the owner line (guild short code and
            // name) and the guild-name line are both shown. Otherwise a single localized line
            // takes the owner's place.
            if (section.OwnerFaction == section.ownerFaction)
            {
                _ownerLabel.Text(string.Format(Localization.Get(StringTable.Get(-474641706)), section.ownerGuild.GuildShortCode, section.ownerName));
                _ownerLabel.TextColor(Color.white);
                PlaceLabel(_ownerLabel, medalLocalPos - Vector3.up * 0.3f * num, num);

                _guildLabel = new FloatingLabel("GuildWarFlag", objKingdomIcon.transform);
                _guildLabel.Text(string.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641792)), section.ownerGuild.GuildName));
                _guildLabel.TextColor(Color.white);
                PlaceLabel(_guildLabel, medalLocalPos - Vector3.up * 0.52f * num, num);

                countdownOffset = 0.74f;
            }
            else
            {
                _ownerLabel.Text(Localization.Get(StringTable.Get(-474641022)));
                _ownerLabel.TextColor(Color.white);
                PlaceLabel(_ownerLabel, medalLocalPos - Vector3.up * 0.3f * num, num);

                countdownOffset = 0.52f;
            }
        }

        CreateKingdomCountdown(kingdom, objKingdomIcon.transform, medalLocalPos - Vector3.up * countdownOffset * num, num);
    }

    /// <summary>
    /// Placeholder name label shared by the no-kingdom and not-ready cases of DrawKingdomMarker.
    /// The key is localized here, so callers pass a key, not text.
    /// </summary>
    private void ShowKingdomPlaceholder(string nameKey, Transform parent, Vector3 position, float scale)
    {
        _nameLabel = new FloatingLabel("GuildWarFlag", parent);
        _nameLabel.Text(Localization.Get(nameKey));
        _nameLabel.TextColor(Color.white);
        PlaceLabel(_nameLabel, position, scale);
    }

    /// <summary>
    /// Picks one text in priority order. First is the kingdom's age (now minus Details.jos),
    /// skipped when settings hide it. Next is the time left until jpi while the war start countdown
    /// runs. Last is the time left until jpl while hosting or ending. If none applies, no label is
    /// created.
    /// </summary>
    private void CreateKingdomCountdown(Continent kingdom, Transform parent, Vector3 position, float scale)
    {
        if (kingdom.IsKingdom)
        {
            if (!GameSettings2.Current.HideKingdomAge)
            {
                _countdownHC = new FloatingLabel("GuildWarFlag", parent);
                _countdownHC.Text(string.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641555)), TextHelper.FormatDuration(ServerClock.GetServerNow() - kingdom.Details.jos)));
                _countdownHC.TextColor(Color.white);
            }
        }
        else if (kingdom.CrossKingdomWarStartCountdown)
        {
            _countdownHC = new FloatingLabel("GuildWarFlag", parent);
            _countdownHC.Text(Localization.Format(StringTable.Get(-474639383), new object[] { TextHelper.FormatDuration(kingdom.Details.jpi - ServerClock.GetServerNow()) }));
            _countdownHC.TextColor(GameViewHelper.GetBlueColor());
        }
        else if (kingdom.IsHostingCrossKingdomGuildWar || kingdom.CrossKingdomWarEndCountdown)
        {
            _countdownHC = new FloatingLabel("GuildWarFlag", parent);
            _countdownHC.Text(Localization.Format(StringTable.Get(-474639409), new object[] { TextHelper.FormatDuration(kingdom.Details.jpl - ServerClock.GetServerNow()) }));
            _countdownHC.TextColor(GameViewHelper.GetBlueColor());
        }

        if (_countdownHC != null)
        {
            PlaceLabel(_countdownHC, position, scale);
        }
    }

    /// <summary>
    /// Shared placement for badge labels: local position, no rotation, and a uniform scale of 0.05
    /// × scale.
    /// </summary>
    private static void PlaceLabel(FloatingLabel label, Vector3 position, float scale)
    {
        label.GetRoot().transform.localPosition = position;
        label.GetRoot().transform.localRotation = Quaternion.identity;
        label.GetRoot().transform.localScale = Vector3.one * 0.05f * scale;
    }

    /// <summary>
    /// Hero-temple badge, built like the kingdom badge but with its own level table. For example,
    /// level 3 gives num 1.2, bottomShift 1.3 and a flag at y 4.4. Levels outside 1 to 8 keep num
    /// 1.0 and the default positions.
    /// </summary>
    private void DrawHeroTemple()
    {
        float num;
        GameObject objTempleIcon = _gameObject.GetChild("OpenCircle");
        if (objTempleIcon != null)
        {
            num = 1.0f;
            float bottomShift = 1.2f;

            Vector3 medalLocalPos = new Vector3(0.1f, 2.1f, -0.1f);
            Vector3 medalWSLocalPos = new Vector3(0.1f, 4.5f, -0.1f);

            switch (_view.Level)
            {
                case 1:
                case 2:
                    {
                        medalLocalPos = new Vector3(0.1f, 2.1f, -0.1f);
                        num = 1.4f;
                        medalWSLocalPos = new Vector3(0.1f, 4.5f, -0.1f);
                        bottomShift = 1.5f;
                        break;
                    }
                case 3:
                    {
                        medalLocalPos = new Vector3(0.1f, 2.1f, -0.1f);
                        num = 1.2f;
                        medalWSLocalPos = new Vector3(0.1f, 4.4f, -0.1f);
                        bottomShift = 1.3f;
                        break;
                    }
                case 4:
                    {
                        medalLocalPos = new Vector3(0.3f, 3.0f, -0.1f);
                        num = 1.4f;
                        medalWSLocalPos = new Vector3(0.35f, 6.0f, -0.1f);
                        bottomShift = 1.5f;
                        break;
                    }
                case 5:
                    {
                        medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
                        medalWSLocalPos = new Vector3(0.0f, 7.0f, -0.1f);
                        break;
                    }
                case 6:
                case 7:
                    {
                        medalLocalPos = new Vector3(0.0f, 4.5f, -0.1f);
                        medalWSLocalPos = new Vector3(0.0f, 6.8f, -0.1f);
                        break;
                    }
                case 8:
                    {
                        medalLocalPos = new Vector3(0.25f, 3.3f, -0.1f);
                        medalWSLocalPos = new Vector3(0.25f, 5.2f, -0.1f);
                        break;
                    }
            }

            // Temples owned by a rival kingdom are tinted red while IsTempleOpenForKvK holds, and
            // fortresses or citadels while IsFortressOpenForKvK holds.
            if (_view.IsOwnedByRivalKingdom && _view.Continent != null)
            {
                if ((_view.Info.IsTemple && _view.Continent.IsTempleOpenForKvK)
                 || ((_view.Info.IsFortress || _view.Info.IsCitadel) && _view.Continent.IsFortressOpenForKvK))
                {
                    var spriteRenderer = objTempleIcon.GetComponent<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.color = new Color32(255, 150, 150, 255);
                    }
                }
            }

            // During a guild war the lord's guild emblem becomes the flag, with its scale doubled,
            // and a war icon marks a temple that the player's guild targets. The icon is sized
            // before the doubling. At level 3 it is 0.8 × 1.3 = 1.04, while the flag becomes 0.3 ×
            // 2.6 = 0.78.
            if (_view.Continent.IsUnderGuildWar)
            {
                MarkerPrefabHost _myFlag2 = null;
                if (_view.Lord != null && _view.Lord.GuildInfo != null)
                {
                    _myFlag2 = new MarkerPrefabHost(objTempleIcon.transform);
                    _myFlag2.SetStyle(Emblem.FromPacked(_view.Lord.GuildInfo.CoA));
                }
                // HasConquerTarget returns an int, and only the value 1 shows the war icon.
                if (Player.Current.CurrentGuild != null && Player.Current.CurrentGuild.HasConquerTarget(_view.MapCellID) == 1)
                {
                    _occupyingMedal1 = ResourceHelper.LoadInstance("DH_GUI_icon_guildwar");
                    _occupyingMedal1.transform.parent = objTempleIcon.transform;
                    _occupyingMedal1.transform.localPosition = medalWSLocalPos + new Vector3(0.0f, -1.3f, 0.0f);
                    _occupyingMedal1.transform.localRotation = Quaternion.identity;
                    _occupyingMedal1.transform.localScale = Vector3.one * 0.8f * bottomShift;
                }

                if (_myFlag2 != null)
                {
                    _flag = _myFlag2.GetRootObject();
                    bottomShift = bottomShift * 2;
                }
            }
            else
            {
                // Outside a guild war the flag is the border prefab of the temple owner's faction,
                // or none when that name is empty.
                string name = Player.GetFactionBorder(_view.TempleOwnerFaction);
                if (!string.IsNullOrEmpty(name))
                {
                    _flag = ResourceHelper.LoadInstance(name);
                    _flag.transform.parent = objTempleIcon.transform;
                }
            }

            if (_flag != null)
            {
                _flag.transform.localPosition = medalWSLocalPos;
                _flag.transform.localRotation = Quaternion.identity;
                _flag.transform.localScale = Vector3.one * 0.3f * bottomShift;
            }

            _nameLabel = new FloatingLabel("MapMedal", objTempleIcon.transform);
            _nameLabel.Text(_view.NameWithRegion);
            _nameLabel.TextColor(GameViewHelper.GetGoldColor());
            _nameLabel.GetRoot().transform.localPosition = medalLocalPos;
            _nameLabel.GetRoot().transform.localRotation = Quaternion.identity;
            _nameLabel.GetRoot().transform.localScale = Vector3.one * 0.05f * num;

            // The owner, guild and countdown lines exist only when the temple has a lord. The
            // countdown starts hidden. UpdateHeroTempleContestTime shows it while the temple is
            // contested.
            if (_view.Lord != null)
            {
                _ownerLabel = new FloatingLabel("GuildWarFlag", objTempleIcon.transform);
                _ownerLabel.Text(string.Format(StringTable.Get(-474638089), _view.Info.TempleOwnerTitle, _view.Lord.NameWithShortCode));
                _ownerLabel.TextColor(Color.white);
                _ownerLabel.GetRoot().transform.localPosition = medalLocalPos - Vector3.up * 0.3f * num;
                _ownerLabel.GetRoot().transform.localRotation = UnityEngine.Quaternion.identity;
                _ownerLabel.GetRoot().transform.localScale = Vector3.one * 0.05f * num;

                if (_view.Lord.GuildInfo != null)
                {
                    _guildLabel = new FloatingLabel("GuildWarFlag", objTempleIcon.transform);
                    _guildLabel.Text(string.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641792)), _view.Lord.GuildInfo.GuildName));
                    _guildLabel.TextColor(Color.white);
                    _guildLabel.GetRoot().transform.localPosition = medalLocalPos - Vector3.up * 0.52f * num;
                    _guildLabel.GetRoot().transform.localRotation = UnityEngine.Quaternion.identity;
                    _guildLabel.GetRoot().transform.localScale = Vector3.one * 0.05f * num;
                }

                _countdownHC = new FloatingLabel("GuildWarFlag", objTempleIcon.transform);
                _countdownHC.TextColor(Color.white);
                _countdownHC.GetRoot().transform.localPosition = medalLocalPos - Vector3.up * 0.74f * num;
                _countdownHC.GetRoot().transform.localRotation = UnityEngine.Quaternion.identity;
                _countdownHC.GetRoot().transform.localScale = Vector3.one * 0.05f * num;
                _countdownHC.GetRoot().SetActive(false);
            }

            // Colors the owner and guild labels by their relation to the current player.
            RefreshLabelColors();
        }
    }

    /// <summary>
    /// While the temple is contested, shows the remaining contest seconds in red. Once the contest
    /// ends it hides the label and stops the per-second updates. Without a countdown label it does
    /// nothing.
    /// </summary>
    private void UpdateHeroTempleContestTime()
    {
        if (_countdownHC != null)
        {
            if (_view.IsTempleContested)
            {
                _countdownHC.Text(TextHelper.FormatSeconds((float)_view.ContestPeriodRemaining));
                _countdownHC.TextColor(GameViewHelper.GetRedColor());
                _countdownHC.GetRoot().SetActive(true);
            }
            else
            {
                _countdownHC.GetRoot().SetActive(false);
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            }
        }
    }

    /// <summary>
    /// Per-second refresh of the kingdom countdown, using the same start and end rules as
    /// CreateKingdomCountdown but without the age case. When no war state remains, it hides the
    /// label and unregisters.
    /// </summary>
    private void UpdateKvKCaptureProtection()
    {
        if (_countdownHC != null)
        {
            Continent refContinent = _view.Kingdom;
            if (refContinent != null && refContinent.CrossKingdomWarStartCountdown)
            {
                _countdownHC.Text(Localization.Format(StringTable.Get(-474639383), new object[] { TextHelper.FormatDuration(refContinent.Details.jpi - ServerClock.GetServerNow()) }));
                _countdownHC.TextColor(GameViewHelper.GetBlueColor());
            }
            else if (refContinent != null && (refContinent.IsHostingCrossKingdomGuildWar || refContinent.CrossKingdomWarEndCountdown))
            {
                _countdownHC.Text(Localization.Format(StringTable.Get(-474639409), new object[] { TextHelper.FormatDuration(refContinent.Details.jpl - ServerClock.GetServerNow()) }));
                _countdownHC.TextColor(GameViewHelper.GetBlueColor());
            }
            else
            {
                _countdownHC.GetRoot().SetActive(false);
                UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            }
        }
    }

    /// <summary>
    /// Called each second by UpdateManager while the view is registered. Resource cells are checked
    /// first via IsResource. Hero temples are refreshed only while they have an owner.
    /// </summary>
    public void OnUpdate()
    {
        if (_view.IsResource)
        {
            DrawResBuild();
        }
        else if (_view.Type == CellTypeHeroTemple && _view.HasOwner)
        {
            UpdateHeroTempleContestTime();
        }
        else if (_view.Type == CellTypeKingdom)
        {
            UpdateKvKCaptureProtection();
        }
    }

    /// <summary>
    /// Shows the harvest button once the owner's army report says enough time has passed since the
    /// last harvest. Nothing is drawn if the cell has no resource, a button already exists,
    /// _ctrlDown is set, or no report is found. In those cases OnUpdate tries again a second later.
    /// </summary>
    private void DrawResBuild()
    {
        if (_view.Resource != null && _resBuild == null && !_ctrlDown)
        {
            var report = Player.Current
                .Report
                .GetArmy(
                    _view.Continent.Id,
                    _view.X,
                    _view.Y,
                    true);
            if (report != null)
            {
                report.IsHarvestReady = GameSettings2.Current.HasElapsedSince(_view.Resource.LastHarvest, _view.Level);
                // For crystal, a load of 500 against report.Crystal 600 gives -100, which selects
                // the Ready prefab. With Crystal 400 the difference is 100, which selects the Bad
                // prefab. Gold compares the gold load instead.
                if (report.IsHarvestReady)
                {
                    var load = report.GetArmyResourceLoad(Player.Current);
                    string prefabName = null;
                    switch (_view.Type)
                    {
                        case CellTypeResource:
                            prefabName = "DH_GUI_TroopHarvestBad";
                            if (load - report.Crystal <= 0)
                            {
                                prefabName = "DH_GUI_TroopHarvestReady";
                            }
                            break;
                        case CellTypeResourceTwo:
                            prefabName = "DH_GUI_TroopHarvestTwoBad";
                            if (load - report.Mithril <= 0)
                            {
                                prefabName = "DH_GUI_TroopHarvestTwoReady";
                            }
                            break;
                        case CellTypeGold:
                            load = report.GetArmyGoldLoad(Player.Current);
                            prefabName = "DH_GUI_TroopHarvestThreeBad";
                            if (load - report.Gold <= 0)
                            {
                                prefabName = "DH_GUI_TroopHarvestThreeReady";
                            }
                            break;
                        // Type 19 is grouped with the resource types in Destructor, but it never
                        // gets a harvest button.
                        case 19:
                            {
                                return;
                            }
                    }

                    // The button hangs one unit toward the camera and 0.2 up from the cell, at a
                    // fixed tilt and scale 0.15. A tap goes to Harvest.
                    _resBuild = ResourceHelper.LoadInstance(prefabName);
                    _resBuild.transform.parent = _gameObject.transform;
                    _resBuild.transform.localPosition = GameViewHelper.GetCameraForward() * -1 + GameViewHelper.GetCameraUp() * 0.2f;
                    _resBuild.transform.localRotation = Quaternion.Euler(48.5f, 45.0f, 0);
                    _resBuild.transform.localScale = Vector3.one * 0.15f;

                    _harvestBut = new UI3DButton(_resBuild, 95);
                    _harvestBut.OnClick += Harvest;
                }
            }
        }
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription. This method runs on
    /// every redraw of a march cell, and DestroyObjects does not detach the handler.
    /// </summary>
    private void DrawMarchDirection()
    {
        ContinentManager.Instance.PropertyChanged -= ViewDataChanged;
        ContinentManager.Instance.PropertyChanged += ViewDataChanged;
        _array = _gameObject.GetComponent<MarchDirection>();
        if (_array != null && _view.Army != null)
        {
            // Trail color by relation, all at alpha 175: green for the player's own army, blue for
            // a guild member's, red for a lord of another faction, white otherwise.
            Color color = new Color32(255, 255, 255, 175);
            if (_view.Army.IsOwnedBy(Player.Current))
            {
                color = new Color32(0, 200, 0, 175);
            }
            else if (_view.Army.IsOwnedByGuildMember(Player.Current))
            {
                color = new Color32(0, 170, 240, 175);
            }
            else if (_view.Army.Lord != null && _view.Army.Lord.Faction != Player.Current.Faction)
            {
                color = new Color32(240, 0, 0, 175);
            }
            if (_view.Army.Lord != null)
            {
                if (_view.Continent.Details != null && _view.Continent.Details.ShowCoAInstead && _view.Army.Lord.GuildInfo != null)
                {
                    _array.CoA = Emblem.FromPacked(_view.Army.Lord.GuildInfo.CoA);
                }
                else
                {
                    _array.Faction = _view.Army.Lord.Faction;
                }
            }
            _array.ViewRect = ContinentManager.Instance.ViewRect;
            const int degreeFor2D = 20;
            // Levels 1 to 3 each set Alpha and a bend of 0, +20 or -20 degrees between the army's
            // source and target. Other levels leave the trail unset.
            switch (_view.Level)
            {
                case 1:
                    _array.Alpha = Vector2.one;
                    _array.TrailColor = color;
                    _array.SetDirection(_view.Army.SourceDisplayLocation, _view.Army.TargetDisplayLocation, 0);
                    break;
                case 2:
                    _array.Alpha = Vector2.right;
                    _array.TrailColor = color;
                    _array.SetDirection(_view.Army.SourceDisplayLocation, _view.Army.TargetDisplayLocation, degreeFor2D);
                    break;
                case 3:
                    _array.Alpha = Vector2.up;
                    _array.TrailColor = color;
                    _array.SetDirection(_view.Army.SourceDisplayLocation, _view.Army.TargetDisplayLocation, -degreeFor2D);
                    break;
            }
            // A ghost of the leading troop marks where the march started. It is placed at the
            // source while attacking or spying and at the target while returning, offset to the
            // centre of the footprint like the main object.
            switch (_view.Army.State)
            {
                case Army.ARMY_STATE_ATTACK:
                case Army.ARMY_STATE_SPY:
                    {
                        _armyIcon = ArmyUnitView.CreateGhostView(Troop.GetLeadingTroop(_view.Army.Troops), _parent, 0.2f, color);
                        _armyIcon.transform.localPosition = ScreenGeometry.GridToWorld(_view.Army.SourceDisplayLocation) + new Vector3(_view.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0.0f, _view.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
                        break;
                    }
                case Army.ARMY_STATE_RETURN:
                    {
                        _armyIcon = ArmyUnitView.CreateGhostView(Troop.GetLeadingTroop(_view.Army.Troops), _parent, 0.2f, color);
                        _armyIcon.transform.localPosition = ScreenGeometry.GridToWorld(_view.Army.TargetDisplayLocation) + new Vector3(_view.Info.Dimension * 0.5f * ScreenGeometry.tileSize, 0.0f, _view.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Keeps the trail's visible rect in step with the continent manager whenever that property
    /// changes.
    /// </summary>
    private void ViewDataChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection properties = new PropertyNameCollection(e);
        if (properties.Contains(StringTable.Get(-474626969)) && _array != null)
        {
            _array.ViewRect = ContinentManager.Instance.ViewRect;
        }
    }

    /// <summary>
    /// Plays the one-off effect for the cell's ChangeType, then resets it to 0 so that the same
    /// change is not shown twice. Types without a case here only get the reset.
    /// </summary>
    private void Destructor()
    {
        switch (_view.Type)
        {
            case CellTypeCity:
                TerritoryOutputChanged();
                break;
            case CellTypeSignalCenter:
                SignalCenterOutputChanged();
                break;
            case CellTypeResource:
            case CellTypeResourceTwo:
            case CellTypeGold:
            case 19:
                HarvestableResourceChanged();
                break;
            case 5:
            case 9:
            case 10:
                BoughtResourcesOutputChanged();
                break;
            case CellTypeGift:
                CoraliteCaravanResOutputChanged();
                break;
        }
        _view.ChangeType = 0;
    }

    /// <summary>
    /// Reacts to change code 1 only. The effect is not kept in a field, so later redraws do not
    /// remove it. The three handlers below work the same way and differ only in the prefab.
    /// </summary>
    private void CoraliteCaravanResOutputChanged()
    {
        GameObject obj = null;
        int change = _view.ChangeType;
        if (change != 1)
        {
            return;
        }

        obj = ResourceHelper.LoadInstance("RingFlame_2");
        obj.transform.parent = _parent;
        obj.transform.localPosition = _gameObject.transform.localPosition + new Vector3(0.0f, 0.001f, 0.0f);
    }

    private void BoughtResourcesOutputChanged()
    {
        GameObject obj = null;
        int change = _view.ChangeType;
        if (change != 1)
        {
            return;
        }

        obj = ResourceHelper.LoadInstance("BaseRing_3");
        obj.transform.parent = _parent;
        obj.transform.localPosition = _gameObject.transform.localPosition + new Vector3(0.0f, 0.001f, 0.0f);
    }

    private void HarvestableResourceChanged()
    {
        GameObject obj = null;
        int change = _view.ChangeType;
        if (change != 1)
        {
            return;
        }

        obj = ResourceHelper.LoadInstance("RingFlame_2");
        obj.transform.parent = _parent;
        obj.transform.localPosition = _gameObject.transform.localPosition + new Vector3(0.0f, 0.001f, 0.0f);
    }

    private void SignalCenterOutputChanged()
    {
        GameObject obj = null;
        int change = _view.ChangeType;
        if (change != 1)
        {
            return;
        }

        obj = ResourceHelper.LoadInstance(StringTable.Get(-474694400));
        obj.transform.parent = _parent;
        obj.transform.localPosition = _gameObject.transform.localPosition + new Vector3(0.0f, 0.001f, 0.0f);
    }

    /// <summary>
    /// City changes: code 1 plays the throne sequence for a throne or a ring flame otherwise, and
    /// code 3 plays a completion effect at the city's scale. Other codes show nothing.
    /// </summary>
    private void TerritoryOutputChanged()
    {
        GameObject obj = null;
        switch (_view.ChangeType)
        {
            case 1:
                if (_view.IsThrone)
                {
                    ThroneV();
                }
                else
                {
                    obj = ResourceHelper.LoadInstance("RingFlame_2");
                }
                break;
            case 3:
                obj = ResourceHelper.LoadInstance("Complete_1");
                obj.transform.localScale = _gameObject.transform.localScale;
                break;
        }

        if (obj != null)
        {
            obj.transform.parent = _parent;
            obj.transform.localPosition = _gameObject.transform.localPosition + new Vector3(0.0f, 0.001f, 0.0f);
        }
    }

    /// <summary>
    /// Throne capture timeline. ThroneDrop moves the object first, then the scepter shows at 0.5 s,
    /// the fire at 0.7 s and the landing at 0.9 s, and the shine is reset at 2.0 s. The target
    /// position is read once here and shared by every step.
    /// </summary>
    private void ThroneV()
    {
        var obj = _gameObject.AddComponent<ThroneDrop>();
        obj.Prologue = 0.3f;
        obj.Duration = 0.4f;
        obj.Acceleration = 10;
        var desire = _gameObject.transform.localPosition;
        UpdateManager.BeginInvoke(delegate
        {
            ShowThroneScepter(desire);
        }, 0.5f);
        UpdateManager.BeginInvoke(delegate
        {
            ShowThroneFire(desire);
        }, 0.7f);
        UpdateManager.BeginInvoke(delegate
        {
            LandThrone(desire);
        }, 0.9f);
        // Redraws are blocked until 1.5 s, after the landing at 0.9 s. The invokes are not kept in
        // fields, so DestroyObjects cannot cancel them.
        _guardTime = UnityEngine.Time.time + 1.5f;
        UpdateManager.BeginInvoke(delegate
        {
            LiftThroneScepter(desire);
        }, 2.0f);
    }

    /// <summary>
    /// No scepter effect of its own exists, so the throne shine's middle part stands for it while
    /// the throne falls.
    /// </summary>
    private void ShowThroneScepter(Vector3 pos)
    {
        if (_throneShine != null)
        {
            _throneShine.transform.localPosition = pos;
            MineriaExtensions.GetChild(_throneShine, "MiddleDown").SetActive(true);
        }
    }

    /// <summary>
    /// The ring flame that other cities get for the same change bursts where the throne lands.
    /// </summary>
    private void ShowThroneFire(Vector3 pos)
    {
        var obj = ResourceHelper.LoadInstance("RingFlame_2");
        obj.transform.parent = _parent;
        obj.transform.localPosition = pos + new Vector3(0.0f, 0.001f, 0.0f);
    }

    /// <summary>
    /// The throne rests at the captured position and the shine's base lights up under it.
    /// </summary>
    private void LandThrone(Vector3 pos)
    {
        if (_gameObject != null)
        {
            _gameObject.transform.localPosition = pos;
        }
        if (_throneShine != null)
        {
            MineriaExtensions.GetChild(_throneShine, "BaseShining").SetActive(true);
        }
    }

    /// <summary>
    /// The shine goes back to what a redraw shows: its extra parts stay on only for viewers who
    /// are not the owner or a guild member.
    /// </summary>
    private void LiftThroneScepter(Vector3 pos)
    {
        if (_throneShine != null && (_view.IsOwnedByGuildMember(Player.Current) || _view.IsOwnedBy(Player.Current)))
        {
            MineriaExtensions.GetChild(_throneShine, "MiddleDown").SetActive(false);
            MineriaExtensions.GetChild(_throneShine, "BaseShining").SetActive(false);
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Only the eight listed property names trigger a full redraw. Any other change is ignored.
    /// </summary>
    private void PropertyChanged(object obj, PropertyChangedEventArgs e)
    {
        PropertyNameCollection properties = new PropertyNameCollection(e);
        if (properties.Contains(
            StringTable.Get(-474622362),
            StringTable.Get(-474622568),
            StringTable.Get(-474682469),
            StringTable.Get(-474682442),
            StringTable.Get(-474682264),
            StringTable.Get(-474640949),
            StringTable.Get(-474682324),
            StringTable.Get(-474646694)))
        {
            CheckForChanges();
        }
    }

    /// <summary>
    /// The button and its model are removed first so that they cannot be tapped twice. The result
    /// of MapRules.Harvest, stored in _ctrlDown, decides whether DrawResBuild may draw them again.
    /// </summary>
    private void Harvest(object sender, System.EventArgs e)
    {
        ResourceHelper.DestroyAndClear(ref _harvestBut);
        ResourceHelper.DestroyAndClear(ref _resBuild);
        _ctrlDown = MapRules.Harvest(ContinentManager.Instance.GetMapCellAtWorldPosition(_view.MapLocation));
    }

    /// <summary>
    /// Fortress temples use their own protection effect, other temples use DH_VFX_Protection_1, and
    /// all other types use DH_VFX_Protection_03. A timer redraws the cell when protection ends. For
    /// example, protection ending 90 s from now schedules a redraw in 90 s. The _isDisposed test
    /// stops a timer that outlives the view from redrawing.
    /// </summary>
    private void CheckProtections()
    {
        if (_view.IsProtected)
        {
            if (_protectObj == null)
            {
                UpdateManager.CancelInvoke(_callbackProtect);
                _callbackProtect = null;
                if (_view.Type == CellTypeHeroTemple)
                {
                    if (_view.Info.IsFortress)
                    {
                        _protectObj = ResourceHelper.LoadInstance(StringTable.Get(-474694639));
                    }
                    else
                    {
                        _protectObj = ResourceHelper.LoadInstance("DH_VFX_Protection_1");
                    }
                }
                else
                {
                    _protectObj = ResourceHelper.LoadInstance("DH_VFX_Protection_03");
                }
                _callbackProtect = UpdateManager.BeginInvoke(delegate
                {
                    if (!_isDisposed)
                        CheckForChanges();
                }, (float)(_view.ProtectedUntil - ServerClock.GetServerNow()).TotalSeconds);
                SetObjPosition(_protectObj, Vector3.zero);
            }
        }
        else
        {
            ResourceHelper.DestroyAndClear(ref _protectObj);
        }
    }

    /// <summary>
    /// Shows the spy wave while fewer minutes have passed since LastSpy than the PanelFadeSeconds
    /// value. A redraw is scheduled for the moment that window closes. For example, with a value of
    /// 10 and a spy 4 minutes ago, the effect shows and the cell redraws in 360 s.
    /// </summary>
    private void CheckSpy()
    {
        UpdateManager.CancelInvoke(_callbackSpy);
        _callbackSpy = null;
        if ((ServerClock.GetServerNow() - _view.LastSpy).TotalMinutes < GameSettings2.Current.PanelFadeSeconds)
        {
            _spyObj = ResourceHelper.LoadInstance("DH_VFX_BaseDetectedWave_02");
            _callbackSpy = UpdateManager.BeginInvoke(delegate
            {
                if (!_isDisposed)
                    CheckForChanges();
            }, (float)(_view.LastSpy.AddMinutes(GameSettings2.Current.PanelFadeSeconds) - ServerClock.GetServerNow()).TotalSeconds);
        }
    }

    /// <summary>
    /// Two stages, shown only with animations on. Within half the TooltipDelaySeconds value in
    /// minutes, wave 04 shows and a redraw is set for the half-way mark. After that and within the
    /// full value, wave 03 shows until the end. For example, with a value of 20 and an attack 4
    /// minutes ago, wave 04 shows and the redraw comes in 6 minutes. At 12 minutes, wave 03 shows
    /// with a redraw 8 minutes later.
    /// </summary>
    private void CheckAttacked()
    {
        UpdateManager.CancelInvoke(_callbackShine);
        _callbackShine = null;
        if (GameSettings.EnableAnimations)
        {
            if ((ServerClock.GetServerNow() - _view.LastAttack).TotalMinutes < GameSettings2.Current.TooltipDelaySeconds / 2.0f)
            {
                _shine = ResourceHelper.LoadInstance("DH_VFX_BaseDetectedWave_04");
                _callbackShine = UpdateManager.BeginInvoke(delegate
                {
                    if (!_isDisposed)
                        CheckForChanges();
                }, (float)(_view.LastAttack.AddMinutes(GameSettings2.Current.TooltipDelaySeconds / 2.0f) - ServerClock.GetServerNow()).TotalSeconds);
            }
            else if ((ServerClock.GetServerNow() - _view.LastAttack).TotalMinutes < GameSettings2.Current.TooltipDelaySeconds)
            {
                _shine = ResourceHelper.LoadInstance("DH_VFX_BaseDetectedWave_03");
                _callbackShine = UpdateManager.BeginInvoke(delegate
                {
                    if (!_isDisposed)
                        CheckForChanges();
                }, (float)(_view.LastAttack.AddMinutes(GameSettings2.Current.TooltipDelaySeconds) - ServerClock.GetServerNow()).TotalSeconds);
            }
        }
    }

    /// <summary>
    /// Gift marker. The guild gift takes precedence over the common gift. The common gift is
    /// offered only while fewer than DailyQuestLimit have been collected. Nothing is drawn when the
    /// chosen reward is null.
    /// </summary>
    private void DrawGuardButton()
    {
        ResourceHelper.DestroyAndClear(ref _protectBut);
        if (_view.Gift != null)
        {
            var stamp = Player.Current.Gifts.GetMapCellGiftTime(_view.MapCellID);

            // Skip showing the gift if the refresh period has started and
            // only the cooldown is left.
            if ((_view.Gift.NextRefresh - stamp).TotalSeconds > _view.Gift.Cooldown)
            {
                bool isGuildGfit = _view.Gift.IsGuildGiftAvailable(Player.Current.Id);
                if (isGuildGfit || _view.Gift.CommonGiftCollected < GameSettings2.Current.DailyQuestLimit)
                {
                    var reward = isGuildGfit ? _view.Gift.GuildGiftItem : _view.Gift.CommonGiftItem;
                    if (reward != null)
                    {
                        var obj = ResourceHelper.LoadInstance(isGuildGfit ? "__1_gild_1" : "__1_change_1");
                        obj.transform.parent = _gameObject.transform;
                        var bottomShift = _view.Info.ViewInfo.OffsetY;
                        // Decal types 1 and 2 raise the marker by 0.53 and types 3 and 4 by 0.28.
                        // Other types keep the prefab's OffsetY.
                        switch (_view.Info.DecalType)
                        {
                            case 1:
                            case 2:
                                {
                                    bottomShift = 0.53f;
                                    break;
                                }
                            case 3:
                            case 4:
                                {
                                    bottomShift = 0.28f;
                                    break;
                                }
                        }

                        obj.transform.localPosition = GameViewHelper.GetCameraForward() * -1 + GameViewHelper.GetCameraUp() * bottomShift;
                        obj.transform.localScale = Vector3.one * 0.15f;
                        _protectBut = new UI3DButton(obj, 95);
                        _protectBut.OnClick += (sender, e) => ShowGiftDialog(reward);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collect button for the signal center. It is created only when the shared button field is
    /// empty, and a tap calls the SuchHero overload, which opens the collect dialog.
    /// </summary>
    private void SuchHero()
    {
        if (_protectBut == null)
        {
            GameObject obj = ResourceHelper.LoadInstance("__1_change_1");
            obj.transform.parent = _gameObject.transform;
            obj.transform.localPosition = (GameViewHelper.GetCameraForward() * -1 + GameViewHelper.GetCameraUp() * 0.15f);
            obj.transform.localScale = Vector3.one * 0.15f;
            _protectBut = new UI3DButton(obj, 95);
            _protectBut.OnClick += SuchHero;
        }
    }

    /// <summary>
    /// Null objects are skipped. Others are moved under _parent, at the main object's local
    /// position plus pos.
    /// </summary>
    private void SetObjPosition(GameObject obj, Vector3 pos)
    {
        if (obj != null)
        {
            obj.transform.parent = _parent;
            obj.transform.localPosition = _gameObject.transform.localPosition + pos;
        }
    }

    /// <summary>
    /// Lists the cell's gift; tapping it opens the claim popup over the slot.
    /// </summary>
    private void ShowGiftDialog(Item reward)
    {
        // The cell is copied to a local so that the slot handler keeps its cell even after
        // disposal sets _view to null.
        MapCell cell = _view;
        ItemsDialog dialog = ItemsDialog.Create();
        dialog.AddItemHandler(slot => MapCellDialog2.ShowDialog(GetSlotRect(slot), slot.SlotItem(), dialog, cell));
        ObservableList<Item> items = new ObservableList<Item>();
        items.Add(reward);
        dialog.SetItems(items);
    }

    /// <summary>
    /// A tapped item opens the collect popup over its slot.
    /// </summary>
    private ItemsDialog.ItemActionHandler CreateCollectItemHandler(ItemsDialog dialog)
    {
        // The cell is copied to a local for the same reason as in ShowGiftDialog.
        MapCell cell = _view;
        return slot => MapCellActionDialog.Create(GetSlotRect(slot), slot.SlotItem(), dialog, cell);
    }

    /// <summary>
    /// Fills the list with the cell's items; an empty answer closes it.
    /// </summary>
    private ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback CreateCollectResponseCallback(ItemsDialog dialog)
    {
        return (response, socket) =>
        {
            // The response arrives later, so a dialog closed in the meantime is left alone.
            if (!dialog.IsDisposed)
            {
                if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Army != null && response.Army.Items != null && response.Army.Items.Length > 0)
                {
                    ObservableList<Item> items = new ObservableList<Item>();
                    items.AddRange(response.Army.Items);
                    dialog.SetItems(items);
                }
                else
                {
                    dialog.CloseDialog();
                }
            }
        };
    }

    /// <summary>
    /// The slot's rect in unscaled screen units, as the popups take their anchor.
    /// </summary>
    private static Rect GetSlotRect(InventorySlot slot)
    {
        // The slot's world position is projected to the screen and divided by the manual scale,
        // then turned into a rect centred there. For example, a widget of 80 × 40 centred at (300,
        // 200) gives Rect(260, 180, 80, 40).
        UIWidget widget = slot.UIObject.GetComponent<UIWidget>();
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(slot.UIObject.transform.position) / AppEnvironment.GetManualScale();
        return new Rect(pos.x - widget.width / 2, pos.y - widget.height / 2, widget.width, widget.height);
    }

    /// <summary>
    /// Opens an empty collect dialog right away and then asks the server for the cell's items. The
    /// cell's X, Y and continent id go into the request's Season, Count and PlayerName fields. The
    /// deferred callback fills the dialog or closes it.
    /// </summary>
    private void SuchHero(object sender, System.EventArgs e)
    {
        AudioManager.PlaySound(StringTable.Get(-474652078));
        ItemsDialog dialog = ItemsDialog.Create();
        dialog.SetHeaderText(Localization.Get(StringTable.Get(-474694159)));
        dialog.SetSubtitle(Localization.Get(StringTable.Get(-474694186)));
        dialog.AddItemHandler(CreateCollectItemHandler(dialog));
        new ResearchStartRequest()
            .WithRequest(new LordInfoRequest()
            {
                Season = _view.X,
                Count = _view.Y,
                PlayerName = _view.Continent.Id
            })
            .SetDeferredHandler(CreateCollectResponseCallback(dialog));
    }
    #endregion
}
