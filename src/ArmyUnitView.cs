/*
 * Builds and maintains the scene objects for one army unit. The constructor loads the unit's
 * prefab under a parent transform, attaches the optional parts (upgrade beam, level indicator,
 * camp head, animator references), places the root from the unit's grid position and runs the
 * initial refresh steps. Property changes on the unit are merged into a queue under a lock. A
 * deferred call through UpdateManager.BeginInvoke then drains the queue in RefreshView, which
 * sends each changed property group to its own refresh. The unit's action drives RefreshDrawOrder,
 * which switches between the idle camp display, walking through a MoveTowards component, attack
 * and hidden spying. Pending attacks are deferred to ViewCallbackClosure.Run, and disposal
 * destroys the created objects and removes both event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.View;
using UnityEngine;

public sealed partial class ArmyUnitView : DisposableObject, IVectorProvider
{
    /// <summary>
    /// parentTransform becomes the prefab's parent. isoPosition is added to the spawn offset only
    /// for non-base units. isAttacker flips the unit tag and swaps the Own and Enemy marker
    /// colours. unitLocator is kept so that attack targets can be resolved to other views.
    /// </summary>
    public ArmyUnitView(IArmyUnit source, Transform parentTransform, IUnitLocator unitLocator, Vector3 isoPosition, bool isAttacker)
    {
        m_root = ResourceHelper.LoadInstance(source.ArmyViewInfo.PrefabForCurrentVersion);
        m_root.transform.parent = parentTransform;
        m_root.transform.localScale *= source.ArmyViewInfo.Scale;
        // Scale and local position are both multiplied by the view scale. A prefab offset of
        // (0,1,0) with Scale 2 becomes (0,2,0), and this scaled offset is later kept as
        // m_spawnPosition.
        m_root.transform.localPosition *= source.ArmyViewInfo.Scale;
        // Base units, as decided by MarchCommandFactory.IsBaseUnit, get their name from
        // FormationTable and may get a resource sprite array, an upgrade beam and a level
        // indicator. Other units are named after a player tile.
        if (MarchCommandFactory.IsBaseUnit(source))
        {
            IUnitState unitState = source as IUnitState;
            if (unitState != null)
            {
                m_root.name = string.Format(StringTable.Get(-474625167), FormationTable.Current.GetCell((long)source.UnitType, 1L).Name, unitState.UnitID);
            }
            // For unit types 3, 4 and 18 the root's UISpriteArray is kept. UpdateResourceImage
            // later picks its frame from the Crystal, Mithril or Gold loot of the same types.
            switch (source.UnitType)
            {
            case 3:
            case 4:
            case 18:
                m_resourceArray = m_root.GetComponentInChildren<UISpriteArray>();
                break;
            }
            if (source.IsUpgrading)
            {
                // The beam prefab is chosen by ArmyUnitInfo.Price, with one prefab for 8 or 10,
                // one for 6 and one for 2 or 4.
                if (source.ArmyUnitInfo.Price == 8 || source.ArmyUnitInfo.Price == 10)
                {
                    m_upgradingBeam0 = ResourceHelper.LoadInstance(StringTable.Get(-474697071));
                }
                else if (source.ArmyUnitInfo.Price == 6)
                {
                    m_upgradingBeam0 = ResourceHelper.LoadInstance(StringTable.Get(-474696886));
                }
                else if (source.ArmyUnitInfo.Price == 2 || source.ArmyUnitInfo.Price == 4)
                {
                    m_upgradingBeam0 = ResourceHelper.LoadInstance(StringTable.Get(-474696913));
                }
                MineriaExtensions.FindChildByName(m_upgradingBeam0, StringTable.Get(-474624897)).SetActive(false);
                // The beam is parented to parentTransform, not to the root, so it stays visible
                // when RefreshDrawOrder hides the root. It is positioned separately in
                // CheckUnitOffset.
                m_upgradingBeam0.transform.parent = parentTransform;
                // The beam's prefab local position is stored as an offset. CheckUnitOffset adds
                // the grid position to it, the same scheme used for the root with m_spawnPosition.
                m_upgradingBeamPos0 = m_upgradingBeam0.transform.localPosition;
            }
            // Traps get no level indicator.
            if (!source.ArmyUnitInfo.IsTrap)
            {
                BuildingView.CreateLevelIndicator(m_root.transform, FormationTable.Current.GetCell((long)source.UnitType, (long)source.UnitLevel), (long)source.UnitLevel);
            }
        }
        else
        {
            IUnitState unitState = source as IUnitState;
            if (unitState != null)
            {
                // Non-base units take the name of the tile that belongs to the base unit type
                // their own type maps to through ToBaseUnitId.
                m_root.name = string.Format(StringTable.Get(-474625167), Player.Current.GetTile(MarchCommandFactory.ToBaseUnitId(source.UnitType), 0).Name, unitState.UnitID);
            }
        }
        // When the named rotator child exists, the code makes sure it has a SmoothRotate (a
        // missing one is added disabled). The camp head sprite is attached beneath it at twice its
        // scale and sorting order 5, and stays hidden until RefreshDrawOrder shows it.
        GameObject child = MineriaExtensions.GetChild(m_root, StringTable.Get(-474640567));
        if (child != null)
        {
            m_unitSmoothRotate = child.GetComponent<SmoothRotate>();
            if (m_unitSmoothRotate == null)
            {
                m_unitSmoothRotate = child.AddComponent<SmoothRotate>();
                m_unitSmoothRotate.enabled = false;
            }
            m_campHead = ResourceHelper.LoadInstance(StringTable.Get(-474696960));
            m_campHead.transform.parent = m_unitSmoothRotate.transform;
            m_campHead.transform.localRotation = Quaternion.identity;
            m_campHead.transform.localScale = Vector3.one * 2f;
            m_campHead.transform.localPosition = new Vector3(0f, 1f, -0.1f);
            m_campHead.GetComponent<Renderer>().sortingOrder = 5;
            m_campHead.SetActive(false);
        }
        // m_spawnPosition holds the prefab's scaled local offset, plus isoPosition for non-base
        // units. Every later placement adds it to the world point of a grid position, in
        // CheckUnitOffset and in the MoveTowards target of RefreshWalkingState.
        m_spawnPosition = m_root.transform.localPosition;
        if (!MarchCommandFactory.IsBaseUnit(source))
        {
            m_spawnPosition += isoPosition;
        }
        m_isAttacker = isAttacker;
        m_unitLocator = unitLocator;
        // The same tag is used to find the sprite renderer in GetSpriteRenderer and
        // CreateGhostView. m_unitOrigPosition keeps the animator's authored local position so that
        // ApplyFacing can reset it before applying a mirror offset.
        m_unitAnimator = MineriaExtensions.FindChildComponentByTag<Animator>(m_root, StringTable.Get(-474696721));
        if (m_unitAnimator != null)
        {
            m_unitAnimator.enabled = true;
            m_unitOrigPosition = m_unitAnimator.transform.localPosition;
            m_unitAmmoEmitter = m_unitAnimator.GetComponent<AmmoEmitter>();
            m_chargingProjectile = MineriaExtensions.GetChild(m_unitAnimator.gameObject, StringTable.Get(-474680676));
            // Traps move to another sorting layer and start with alpha 0, so they are drawn fully
            // transparent.
            if (source.ArmyUnitInfo.IsTrap)
            {
                this.GetSpriteRenderer().sortingLayerName = StringTable.Get(-474647965);
                Color color = this.GetSpriteRenderer().color;
                color.a = 0f;
                this.GetSpriteRenderer().color = color;
            }
        }
        m_effectHead = MineriaExtensions.GetChild(m_root, StringTable.Get(-474696720));
        // The queue starts empty (null). The first PropertyChanged event creates it.
        m_notifyPropertyQueue = null;
        m_unitData = source;
        // Both handlers only post work through UpdateManager.BeginInvoke, and the view changes
        // themselves run later. Both subscriptions are removed in _DisposeInternal.
        m_unitData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnUnitDataPropertyChanged);
        m_unitData.Subscribe(new UnitEventHandler(this.OnPendingAttack));
        // InitSpriteModel creates the world label through SetCaption, for tags 1 and 2, before any
        // health refresh can touch it.
        this.InitSpriteModel();
        this.ShowDamagePopup();
        int initialFacing;
        // UnityEngine.Random.Range with int arguments excludes the upper bound, so this yields 0
        // or 1: a coin flip between facing -135 and 135 degrees.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            initialFacing = -135;
        }
        else
        {
            initialFacing = 135;
        }
        this.ApplyFacing((float)initialFacing);
        // CheckUnitOffset places the root before CheckPosition turns the grid position into the
        // root's local space. In the reverse order, m_campPosition would be relative to the
        // unplaced prefab.
        this.CheckUnitOffset();
        this.CheckPosition();
        // RefreshDrawOrder may create the nameplate through GetNameplateIndex when the unit is
        // idle and shows its army camp.
        this.RefreshDrawOrder();
        this.RefreshSelected();
        this.UpdateOwnerColor();
        this.UpdateResourceImage();
        this.LoadingCircle();
    }

    /// <summary>
    /// Returns null when no rotator child was found at construction. Unity's bool conversion also
    /// treats a destroyed component as false.
    /// </summary>
    public GameObject GetRotatorObject()
    {
        return m_unitSmoothRotate ? m_unitSmoothRotate.gameObject : null;
    }

    protected string GetCaption()
    {
        return m_currentPrefabID;
    }

    /// <summary>
    /// The caption is the prefab path of the world label. The label is rebuilt only when the path
    /// changes, so RefreshDamagePopupHealth can call InitSpriteModel on every health change without
    /// recreating the label.
    /// </summary>
    protected void SetCaption(string value)
    {
        if (m_currentPrefabID != value)
        {
            m_currentPrefabID = value;
            this.UpdateSpriteModel(m_currentPrefabID);
        }
    }

    public bool IsAnimationPaused()
    {
        return m_isAnimationPaused;
    }

    /// <summary>
    /// The flag is read only in RefreshDrawOrder, which disables the animator while the unit is
    /// idle. A change takes effect at the next draw-order refresh.
    /// </summary>
    public void SetAnimationPaused(bool value)
    {
        m_isAnimationPaused = value;
    }

    /// <summary>
    /// While the view is alive, m_campPosition is local to the root and is turned into a world
    /// point. _DisposeInternal converts it to world space before destroying the root, so after
    /// disposal it is returned as it is.
    /// </summary>
    public Vector3 GetOrigin()
    {
        if (IsDisposed)
        {
            return m_campPosition;
        }
        return m_root.transform.TransformPoint(m_campPosition);
    }

    /// <summary>
    /// Returns the world point of the unit's grid position, not a normalized direction.
    /// </summary>
    public Vector3 GetDirection()
    {
        return ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position);
    }

    /// <summary>
    /// Created on the first call to any nameplate accessor. After it is reparented under the root,
    /// it is lifted 1.6 units, offset against the camera's forward vector and scaled to 0.11.
    /// RefreshDrawOrder shows the camp head only once this object exists.
    /// </summary>
    private FloatingLabel Nameplate
    {
        get
        {
            if (m_nameplate == null)
            {
                m_nameplate = new FloatingLabel(StringTable.Get(-474696755), m_root.transform.parent);
                m_nameplate.Padding(10f);
                m_nameplate.GetRoot().transform.localPosition = MineriaExtensions.GetOutermostRendererBounds(m_root).center;
                m_nameplate.GetRoot().transform.parent = m_root.transform;
                m_nameplate.GetRoot().transform.localPosition += Vector3.up * 1.6f - GameViewHelper.GetCameraForward();
                m_nameplate.GetRoot().transform.localScale = Vector3.one * 0.11f;
            }
            return m_nameplate;
        }
    }

    public string GetNameplateText()
    {
        return this.Nameplate.Text();
    }

    public void SetNameplateText(string value)
    {
        this.Nameplate.Text(value);
    }

    public int GetNameplateIndex()
    {
        return this.Nameplate.GetFrames().Index;
    }

    /// <summary>
    /// The index is also copied into the camp object and camp head sprites by RefreshDrawOrder, so
    /// the draw order is refreshed here. A guild coat of arms, when present, is anchored to the
    /// nameplate.
    /// </summary>
    public void SetNameplateIndex(int value)
    {
        this.Nameplate.GetFrames().Index = value;
        if (m_unitData.GuildCoA != null)
        {
            this.Nameplate.Anchor(m_unitData.GuildCoA);
        }
        this.RefreshDrawOrder();
    }

    public IArmyUnit GetUnit()
    {
        return m_unitData;
    }

    public GameObject GetRootObject()
    {
        return m_root;
    }

    public bool IsAmmoEmitterEnabled()
    {
        return this.m_unitAmmoEmitter != null && this.m_unitAmmoEmitter.enabled;
    }

    public void SetAmmoEmitterEnabled(bool isEnabled)
    {
        if (this.m_unitAmmoEmitter != null)
        {
            this.m_unitAmmoEmitter.enabled = isEnabled;
        }
    }

    /// <summary>
    /// Searches for the tagged child on every call and returns null when no child carries the tag.
    /// </summary>
    public SpriteRenderer GetSpriteRenderer()
    {
        SpriteRenderer result = null;
        GameObject gameObject = MineriaExtensions.FindChildByTag(this.m_root, StringTable.Get(-474696721));
        if (gameObject != null)
        {
            result = gameObject.GetComponent<SpriteRenderer>();
        }
        return result;
    }

    /// <summary>
    /// Undoes the mirroring done by ApplyFacing. With spriteDirection 0 and angle 135, the animator
    /// float is -135 and the x scale is negative, so this returns 135. With angle -135, the float
    /// is -135 and the scale positive, so it returns -135.
    /// </summary>
    public float GetFacingValue()
    {
        float result = 0f;
        if (this.m_unitAnimator != null)
        {
            result = this.m_unitAnimator.GetFloat(StringTable.Get(-474696791));
            if (this.m_unitAnimator.transform.localScale.x < 0f)
            {
                result *= -1f;
            }
        }
        return result;
    }

    /// <summary>
    /// With spriteDirection -1 the animator receives the full signed angle. With 0 or 1 it receives
    /// only the magnitude, negative for 0 and positive for 1, and the other half of the circle
    /// comes from flipping the animator's x scale. Unlisted spriteDirection values change nothing
    /// but the rotator.
    /// </summary>
    public void ApplyFacing(float angle)
    {
        if (this.m_unitAnimator != null)
        {
            switch (this.m_unitData.ArmyViewInfo.spriteDirection)
            {
            case -1:
                this.m_unitAnimator.SetFloat(StringTable.Get(-474696791), angle);
                break;
            case 0:
                this.m_unitAnimator.SetFloat(StringTable.Get(-474696791), Math.Abs(angle) * -1f);
                this.m_unitAnimator.transform.localScale = new Vector3(Math.Abs(this.m_unitAnimator.transform.localScale.x) * ((angle < 0f) ? 1 : -1), this.m_unitAnimator.transform.localScale.y, this.m_unitAnimator.transform.localScale.z);
                this.m_unitAnimator.transform.localPosition = this.m_unitOrigPosition;
                // When mirrored, the animator's offset from the root is applied again with x and z
                // swapped, for example (0.2, 0.5, 0) becomes (0, 0.5, 0.2). The reset to
                // m_unitOrigPosition just above keeps repeated calls from adding up.
                if (angle >= 0f)
                {
                    Vector3 position = m_root.transform.position;
                    Vector3 vector = this.m_unitAnimator.transform.position - position;
                    this.m_unitAnimator.transform.position = new Vector3(position.x + vector.z, position.y + vector.y, position.z + vector.x);
                }
                break;
            case 1:
                this.m_unitAnimator.SetFloat(StringTable.Get(-474696791), Math.Abs(angle));
                this.m_unitAnimator.transform.localScale = new Vector3(Math.Abs(this.m_unitAnimator.transform.localScale.x) * ((angle >= 0f) ? 1 : -1), this.m_unitAnimator.transform.localScale.y, this.m_unitAnimator.transform.localScale.z);
                this.m_unitAnimator.transform.localPosition = this.m_unitOrigPosition;
                if (angle < 0f)
                {
                    Vector3 position2 = m_root.transform.position;
                    Vector3 vector2 = this.m_unitAnimator.transform.position - position2;
                    this.m_unitAnimator.transform.position = new Vector3(position2.x + vector2.z, position2.y + vector2.y, position2.z + vector2.x);
                }
                break;
            }
            if (m_unitSmoothRotate)
            {
                // The rotator gets the un-mirrored facing plus 45 degrees, so a facing of -135
                // gives -90.
                m_unitSmoothRotate.Rotation = this.GetFacingValue() + 45f;
            }
        }
    }

    /// <summary>
    /// Defaults to tag 4 when the unit is not an IUnitState. For attackers the tag passes through
    /// ClientConstants._FlipUnitTag. InitSpriteModel sets a caption only for tags 1 and 2.
    /// </summary>
    protected int GetUnitTag()
    {
        int result = 4;
        IUnitState unitState = this.m_unitData as IUnitState;
        if (unitState != null)
        {
            result = unitState.UnitTag;
        }
        int result2;
        if (this.m_isAttacker)
        {
            result2 = ClientConstants._FlipUnitTag(result);
        }
        else
        {
            result2 = result;
        }
        return result2;
    }

    /// <summary>
    /// Each prefab is instantiated, kept for one frame by yield return null, and then destroyed.
    /// Progress starts at the larger of Progress and Target, so it never moves backwards. With 4
    /// units, a start of 0.2 and a limit of 0.6, it reports 0.2, 0.3, 0.4 and 0.5. An empty list
    /// only sets the start value.
    /// </summary>
    public static IEnumerator CreateLoadingProgressRoutine(List<UnitData> units, ILoadingProgress loadingProgress, float loadingProgressLimit)
    {
        float startProgress = Math.Max(loadingProgress.Progress, loadingProgress.Target);
        loadingProgress.Progress = loadingProgress.Target = startProgress;
        for (int i = 0; i < units.Count; i++)
        {
            GameObject instance = ResourceHelper.LoadInstance(units[i].visual.PrefabForCurrentVersion);
            loadingProgress.Progress = Mathf.Lerp(startProgress, loadingProgressLimit, (float)i / (float)units.Count);
            yield return null;
            ResourceHelper.DestroyAndClear(ref instance);
        }
    }

    /// <summary>
    /// Uses the constructor's scaling multiplied by modelScale and disables the animator. The
    /// tagged sprite is set to half alpha and the owner marker child is tinted spriteColor. Nothing
    /// is subscribed, so the caller owns the returned object and must destroy it.
    /// </summary>
    public static GameObject CreateGhostView(UnitData unitData, Transform parentTransform, float modelScale, Color spriteColor)
    {
        GameObject gameObject = ResourceHelper.LoadInstance(unitData.visual.PrefabForCurrentVersion);
        gameObject.transform.parent = parentTransform;
        gameObject.transform.localScale *= unitData.visual.Scale * modelScale;
        gameObject.transform.localPosition *= unitData.visual.Scale * modelScale;
        Animator component = MineriaExtensions.FindChildComponentByTag<Animator>(gameObject, StringTable.Get(-474696721));
        if (component != null)
        {
            component.enabled = false;
        }
        SpriteRenderer spriteRenderer = MineriaExtensions.FindChildComponentByTag<SpriteRenderer>(gameObject, StringTable.Get(-474696721));
        if (spriteRenderer != null)
        {
            Color color = spriteRenderer.color;
            color.a = 0.5f;
            spriteRenderer.color = color;
        }
        spriteRenderer = MineriaExtensions.GetChild<SpriteRenderer>(gameObject, StringTable.Get(-474640567));
        if (spriteRenderer != null)
        {
            spriteRenderer.color = spriteColor;
        }
        return gameObject;
    }

    /// <summary>
    /// Does nothing until the nameplate has been created. Besides the owner colour, its visibility
    /// follows the action, and it is hidden while the unit is Idle.
    /// </summary>
    public void RefreshNameplate()
    {
        if (m_nameplate != null)
        {
            if (m_unitData.OwnerType == OwnerKind.Own)
            {
                m_nameplate.LabelColor(GameViewHelper.GetGreenColor());
            }
            else if (m_unitData.OwnerType == OwnerKind.Ally)
            {
                m_nameplate.LabelColor(GameViewHelper.GetBlueColor());
            }
            else if (m_unitData.OwnerType == OwnerKind.Enemy)
            {
                m_nameplate.LabelColor(GameViewHelper.GetRedColor());
            }
            else
            {
                m_nameplate.LabelColor(GameViewHelper.GetPaleYellowColor());
            }
            m_nameplate.GetRoot().SetActive(m_unitData != null && m_unitData.Action != UnitAction.Idle);
        }
    }

    /// <summary>
    /// Loaded once and then cached, so the prefab reflects the owner type at first use. Owner types
    /// other than Own, Ally and Enemy use the default path. The object is parented to the root's
    /// parent so that hiding the root leaves it visible.
    /// </summary>
    private void GetArmyCampObject()
    {
        if (m_armyCampObject == null)
        {
            string prefabPath = StringTable.Get(-474696775);
            switch (m_unitData.OwnerType)
            {
            case OwnerKind.Own:
                prefabPath = StringTable.Get(-474696808);
                break;
            case OwnerKind.Ally:
                prefabPath = StringTable.Get(-474696589);
                break;
            case OwnerKind.Enemy:
                prefabPath = StringTable.Get(-474696619);
                break;
            }
            m_armyCampObject = ResourceHelper.LoadInstance(prefabPath);
            m_armyCampObject.transform.parent = m_root.transform.parent;
            m_armyCampObject.SetActive(false);
        }
    }

    /// <summary>
    /// m_campPosition is stored in the root's local space. Base units use their grid point. Other
    /// units use the centre of the top-level renderer's bounds when such a renderer exists.
    /// GetOrigin turns this into the starting point of shots.
    /// </summary>
    private void CheckPosition()
    {
        m_campPosition = m_root.transform.InverseTransformPoint(ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position));
        if (!MarchCommandFactory.IsBaseUnit(m_unitData))
        {
            Renderer topLevelRenderer = MineriaExtensions.GetTopLevelRenderer(m_root);
            if (topLevelRenderer != null)
            {
                m_campPosition = m_root.transform.InverseTransformPoint(topLevelRenderer.bounds.center);
            }
        }
    }

    /// <summary>
    /// Only non-base units with a positive amount get the popup. It is placed 2 × 0.9 = 1.8 tile
    /// sizes along +x and +z from the root, at the top of the outermost renderer bounds. Its world
    /// position is set before parenting so that it is kept. DoUpdateTextDamage removes it after 1.5
    /// seconds, and RefreshDamagePopupHealth removes it earlier.
    /// </summary>
    private void ShowDamagePopup()
    {
        if (!MarchCommandFactory.IsBaseUnit(m_unitData) && m_unitData.UnitAmount > 0)
        {
            int num = 2;
            m_damagePopup = ResourceHelper.LoadInstance(StringTable.Get(-474696690));
            m_damagePopup.transform.position = new Vector3(m_root.transform.position.x + ScreenGeometry.tileSize * num * 0.9f, MineriaExtensions.GetOutermostRendererBounds(m_root).max.y, m_root.transform.position.z + ScreenGeometry.tileSize * num * 0.9f);
            m_damagePopup.transform.parent = m_root.transform;
            m_damagePopup.GetComponent<TextMesh>().text = string.Format(StringTable.Get(-474641899), m_unitData.UnitAmount);
            MineriaExtensions.GetChild<TextMesh>(m_damagePopup, StringTable.Get(-474634506)).text = string.Format(StringTable.Get(-474641899), m_unitData.UnitAmount);
            UpdateManager.BeginInvoke(new Action(this.DoUpdateTextDamage), 1.5f);
        }
    }

    /// <summary>
    /// Tags other than 1 and 2 leave the caption as it is. RefreshDamagePopupHealth calls this when
    /// health is at or above 30% to restore the normal caption after the wounded one.
    /// </summary>
    private void InitSpriteModel()
    {
        switch (this.GetUnitTag())
        {
        case 1:
            this.SetCaption(StringTable.Get(-474641989));
            break;
        case 2:
            this.SetCaption(StringTable.Get(-474696472));
            break;
        }
    }

    /// <summary>
    /// Only tag 1 has a wounded caption, so units with tag 2 keep their caption at low health.
    /// </summary>
    private void ApplyWoundedCaption()
    {
        if (this.GetUnitTag() == 1 && !IsDisposed)
        {
            this.SetCaption(StringTable.Get(-474696502));
        }
    }

    /// <summary>
    /// The first label takes its row argument from ArmyUnitInfo.Price for base units and 2
    /// otherwise. A replacement reuses the previous label's offset, so it keeps its placement. The
    /// new label starts hidden until RefreshDamagePopupHealth activates it, and the old one is
    /// destroyed only after the new one exists.
    /// </summary>
    private void UpdateSpriteModel(string prefabPath)
    {
        if (!IsDisposed)
        {
            WorldLabel previousLabel = this.m_worldLabel;
            if (prefabPath != null)
            {
                if (previousLabel == null)
                {
                    int gridSize;
                    if (MarchCommandFactory.IsBaseUnit(m_unitData))
                    {
                        gridSize = m_unitData.ArmyUnitInfo.Price;
                    }
                    else
                    {
                        gridSize = 2;
                    }
                    int spriteMatAdderRow = gridSize;
                    m_worldLabel = new WorldLabel(m_root, prefabPath, spriteMatAdderRow);
                }
                else
                {
                    m_worldLabel = new WorldLabel(m_root, prefabPath, previousLabel.GetOffset());
                }
                m_worldLabel.GetLabelObject().SetActive(false);
            }
            ResourceHelper.DestroyAndClear(ref previousLabel);
            if (!MarchCommandFactory.IsBaseUnit(m_unitData) && m_worldLabel != null)
            {
                // The count is clamped to at least 1, so a unit with 0 alive members still shows
                // 1.
                m_worldLabel.SetText(string.Format(StringTable.Get(-474641899), Math.Max(1, m_unitData.AliveUnitAmount).ToString()));
            }
        }
    }

    /// <summary>
    /// Worked example: loot 500 with capacity 1000 gives 0.5, which lands in [0.45, 0.78) and
    /// selects index 1. Below 0.12 selects -1, and 1.0 or more selects 3. Nothing changes when the
    /// type is not 3, 4 or 18 (value stays -1) or when capacity is 0, which also keeps the division
    /// from dividing by zero.
    /// </summary>
    private void UpdateResourceImage()
    {
        if (this.m_resourceArray != null && MarchCommandFactory.IsBaseUnit(m_unitData) && m_unitData.BuildingData != null && m_unitData.BuildingData.Loot != null)
        {
            long value = -1L;
            switch (m_unitData.UnitType)
            {
            case 3:
                value = m_unitData.BuildingData.Loot.Crystal;
                break;
            case 4:
                value = m_unitData.BuildingData.Loot.Mithril;
                break;
            case 18:
                value = m_unitData.BuildingData.Loot.Gold;
                break;
            }
            if (value >= 0L && m_unitData.Capacity > 0L)
            {
                float num = (float)value / (float)m_unitData.Capacity;
                if (num < 0.12f)
                {
                    this.m_resourceArray.Index = -1;
                }
                else if (num < 0.45f)
                {
                    this.m_resourceArray.Index = 0;
                }
                else if (num < 0.78f)
                {
                    this.m_resourceArray.Index = 1;
                }
                else if (num < 1f)
                {
                    this.m_resourceArray.Index = 2;
                }
                else
                {
                    this.m_resourceArray.Index = 3;
                }
            }
        }
    }

    /// <summary>
    /// Brings the circle in line with ShowLoadingCircle by creating or destroying it, so repeated
    /// calls with the same flag change nothing.
    /// </summary>
    private void LoadingCircle()
    {
        if (!this._isDisposed && this.m_unitData != null)
        {
            if (this.m_unitData.ShowLoadingCircle && this.m_loadingCircle == null)
            {
                this.m_loadingCircle = ResourceHelper.LoadInstance(StringTable.Get(-474696495));
                this.m_loadingCircle.transform.parent = this.m_root.transform;
                this.m_loadingCircle.transform.localPosition = new Vector3(0f, 0f, 0.01f);
                this.m_loadingCircle.transform.localScale = Vector3.one * 1.5f;
            }
            else if (!this.m_unitData.ShowLoadingCircle && this.m_loadingCircle != null)
            {
                ResourceHelper.DestroyAndClear(ref this.m_loadingCircle);
            }
        }
    }

    /// <summary>
    /// The marker is activated first so it reappears when the owner leaves Hidden. Own is green and
    /// Enemy is red, and the two swap when this view is the attacker. Neutral is pale yellow at
    /// alpha 180 of 255. Hidden deactivates the marker, and unlisted owner types leave its colour
    /// unchanged.
    /// </summary>
    public void UpdateOwnerColor()
    {
        SpriteRenderer child = MineriaExtensions.GetChild<SpriteRenderer>(this.m_root, StringTable.Get(-474640567));
        if (child != null)
        {
            child.gameObject.SetActive(true);
            switch (this.m_unitData.OwnerType)
            {
            case OwnerKind.Neutral:
            {
                Color32 color = (Color32)GameViewHelper.GetPaleYellowColor();
                color.a = 180;
                child.color = color;
                return;
            }
            case OwnerKind.Own:
                child.color = ((!m_isAttacker) ? new Color32(100, 225, 60, byte.MaxValue) : new Color32(164, 0, 0, byte.MaxValue));
                return;
            case OwnerKind.Ally:
                child.color = new Color32(100, 200, byte.MaxValue, byte.MaxValue);
                return;
            case OwnerKind.Enemy:
                child.color = ((!m_isAttacker) ? new Color32(164, 0, 0, byte.MaxValue) : new Color32(100, 225, 60, byte.MaxValue));
                return;
            case OwnerKind.Hidden:
                break;
            default:
                return;
            }
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The closure captures the attack and this view. Run checks IsDisposed again because disposal
    /// can happen before the deferred call runs.
    /// </summary>
    private void OnPendingAttack(IArmyUnit unit, IPendingAttack attack)
    {
        UpdateManager.BeginInvoke(new Action(new ViewCallbackClosure { attack = attack, view = this }.Run));
    }

    /// <summary>
    /// m_campPosition is converted to world space while the root still exists, so GetOrigin keeps
    /// answering. MoveTowards is unhooked and disabled before the root is destroyed, so no arrival
    /// reaches the unit data from a dying view.
    /// </summary>
    protected override void _DisposeInternal()
    {
        if (m_root != null)
        {
            m_campPosition = m_root.transform.TransformPoint(m_campPosition);
            MoveTowards component = m_root.GetComponent<MoveTowards>();
            if (component != null)
            {
                component.OnArrival -= this.EventMoveTowardsCallback_OnArrival;
                component.enabled = false;
            }
            ResourceHelper.DestroyAndClear(ref this.m_root);
        }
        ResourceHelper.DestroyAndClear(ref this.m_campHead);
        ResourceHelper.DestroyAndClear(ref this.m_damagePopup);
        ResourceHelper.DestroyAndClear(ref this.m_upgradingBeam0);
        ResourceHelper.DestroyAndClear(ref this.m_selectionIndicator);
        ResourceHelper.DestroyAndClear(ref this.m_worldLabel);
        ResourceHelper.DestroyAndClear(ref this.m_nameplate);
        ResourceHelper.DestroyAndClear(ref this.m_armyCampObject);
        ResourceHelper.DestroyAndClear(ref this.m_loadingCircle);
        if (m_unitData != null)
        {
            m_unitData.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnUnitDataPropertyChanged);
            m_unitData.Unsubscribe(new UnitEventHandler(this.OnPendingAttack));
        }
        m_chargingProjectile = null;
        m_notifyPropertyQueue = null;
        m_unitLocator = null;
        m_campHeadMarker = null;
        m_campObjectMarker = null;
    }

    private void ShowShield()
    {
        if (m_unitData.IsShielded)
        {
            this.PlayShield();
        }
        else
        {
            this.HideShield();
        }
    }

    /// <summary>
    /// Runs only through InvokeUpdateView, which OnUnitDataPropertyChanged posts once per event.
    /// Because names are merged, the first deferred call handles every change queued so far, and
    /// later calls find the queue null and return. One pass can trigger several refreshes.
    /// </summary>
    private void RefreshView()
    {
        if (!IsDisposed)
        {
            Mineria.Data.PropertyNameCollection propertyNameCollection = this.RetrieveNextPropertyQueue();
            if (propertyNameCollection != null)
            {
                if (propertyNameCollection.Contains(StringTable.Get(-474680269)))
                {
                    this.ShowShield();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474640013), StringTable.Get(-474680730)))
                {
                    this.RefreshDrawOrder();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474680665)))
                {
                    this.RefreshSelected();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474654488)))
                {
                    this.RefreshDamagePopupHealth();
                }
                // The label flashes red for 0.2 seconds. HideTextFlash then calls
                // RefreshDamagePopupHealth, which sets the colour back to white. This applies only
                // to non-base units whose label is visible.
                if (propertyNameCollection.Contains(StringTable.Get(-474680320)) && this.m_worldLabel != null && this.m_worldLabel.GetLabelObject().activeSelf && !MarchCommandFactory.IsBaseUnit(m_unitData))
                {
                    this.m_worldLabel.SetColor(Color.red);
                    UpdateManager.BeginInvoke(new Action(this.HideTextFlash), 0.2f);
                }
                // Each of these three properties plays its own effect index (TriggerExplosion acts
                // only for base units) and updates the resource frame.
                if (propertyNameCollection.Contains(StringTable.Get(-474628076)))
                {
                    this.TriggerExplosion(12);
                    this.UpdateResourceImage();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474627846)))
                {
                    this.TriggerExplosion(13);
                    this.UpdateResourceImage();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474627896)))
                {
                    this.TriggerExplosion(14);
                    this.UpdateResourceImage();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474644580)))
                {
                    this.ShowOpponentExplosion();
                }
                if (propertyNameCollection.Contains(StringTable.Get(-474680588)))
                {
                    this.LoadingCircle();
                }
            }
        }
    }

    /// <summary>
    /// The null check outside the lock is a fast path. The take-and-clear happens under the same
    /// lock as the merge, so each name set ends up either in the returned collection or in a new
    /// one created afterwards.
    /// </summary>
    private Mineria.Data.PropertyNameCollection RetrieveNextPropertyQueue()
    {
        Mineria.Data.PropertyNameCollection result = null;
        if (m_notifyPropertyQueue != null)
        {
            lock (this)
            {
                result = m_notifyPropertyQueue;
                m_notifyPropertyQueue = null;
            }
        }
        return result;
    }

    /// <summary>
    /// The event is wrapped as a name collection and merged into any pending one under the lock. A
    /// deferred InvokeUpdateView is posted for every event.
    /// </summary>
    private void OnUnitDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Mineria.Data.PropertyNameCollection propertyNameCollection = new Mineria.Data.PropertyNameCollection(e);
        lock (this)
        {
            if (this.m_notifyPropertyQueue != null)
            {
                this.m_notifyPropertyQueue.Merge(propertyNameCollection);
            }
            else
            {
                this.m_notifyPropertyQueue = propertyNameCollection;
            }
        }
        UpdateManager.BeginInvoke(new Action(this.InvokeUpdateView));
    }

    /// <summary>
    /// Needs the world label, and removes the initial damage popup at once. The health ratio stays
    /// 0 when no members are alive. The caption change can replace m_worldLabel with a hidden new
    /// label, so the slider and activation below always work on the current label.
    /// </summary>
    private void RefreshDamagePopupHealth()
    {
        if (!this._isDisposed && this.m_worldLabel != null)
        {
            ResourceHelper.DestroyAndClear(ref this.m_damagePopup);
            float healthRatio = 0f;
            if (m_unitData.AliveUnitAmount > 0)
            {
                healthRatio = (float)(m_unitData.Health / m_unitData.ArmyUnitInfo.UnitHealth);
            }
            if (healthRatio < 0.3f)
            {
                this.ApplyWoundedCaption();
            }
            else
            {
                this.InitSpriteModel();
            }
            this.m_worldLabel.GetSlider().Value = healthRatio;
            this.m_worldLabel.GetLabelObject().SetActive(true);
            if (!MarchCommandFactory.IsBaseUnit(m_unitData))
            {
                this.m_worldLabel.SetText(string.Format(StringTable.Get(-474641899), Math.Max(1, m_unitData.AliveUnitAmount).ToString()));
                this.m_worldLabel.SetColor(Color.white);
            }
        }
    }

    /// <summary>
    /// isAlreadyHit is set before checking the opponent's kind, so this fires at most once per view
    /// even when the first opponent is not a base unit. The effect plays at the opponent's grid
    /// position.
    /// </summary>
    private void ShowOpponentExplosion()
    {
        if (!isAlreadyHit && m_unitData.Opponent != null)
        {
            isAlreadyHit = true;
            if (MarchCommandFactory.IsBaseUnit(m_unitData.Opponent))
            {
                ExplosionView.NotifyExplosion(ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData.Opponent).Position), Formation.Current.GetItem(16), AmmoEmitter.AmmoPool, m_root.transform.parent);
            }
        }
    }

    /// <summary>
    /// Only base units play the effect, 2.5 units above the root in root-local space.
    /// </summary>
    private void TriggerExplosion(int animationIndex)
    {
        if (MarchCommandFactory.IsBaseUnit(m_unitData))
        {
            ExplosionView.NotifyExplosion(m_root.transform.TransformPoint(new Vector3(0f, 2.5f, 0f)), Formation.Current.GetItem(animationIndex), AmmoEmitter.AmmoPool, m_root.transform.parent);
        }
    }

    /// <summary>
    /// The indicator is created on first selection and only toggled afterwards. The sound plays on
    /// every refresh that finds IsSelected true, including the one run by the constructor.
    /// </summary>
    private void RefreshSelected()
    {
        if (m_unitData.IsSelected)
        {
            if (m_selectionIndicator == null)
            {
                m_selectionIndicator = new SelectionHighlight(m_root.transform);
            }
            m_selectionIndicator.GetGameObject().SetActive(true);
            Mineria.Audio.AudioManager.PlaySound(StringTable.Get(-474696518));
        }
        else if (m_selectionIndicator != null)
        {
            m_selectionIndicator.GetGameObject().SetActive(false);
        }
    }

    /// <summary>
    /// The root goes to the world point of the grid position plus m_spawnPosition. The upgrade beam
    /// gets the same grid point plus its own stored offset.
    /// </summary>
    private void CheckUnitOffset()
    {
        m_root.transform.localPosition = ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position) + m_spawnPosition;
        if (m_upgradingBeam0 != null)
        {
            m_upgradingBeam0.transform.localPosition = ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position) + m_upgradingBeamPos0;
        }
    }

    /// <summary>
    /// Plays the effect on the effect child and tints the tagged sprite deep orange. HideShield
    /// resets the tint to white.
    /// </summary>
    private void PlayShield()
    {
        if (!this.IsDisposed && this.m_effectHead != null)
        {
            this.m_effectHead.SetActive(true);
            this.m_effectHead.GetComponent<Animator>().Play(StringTable.Get(-474696720));
            this.GetSpriteRenderer().color = GameViewHelper.GetDeepOrangeColor();
        }
    }

    private void HideShield()
    {
        if (!this.IsDisposed && this.m_effectHead != null)
        {
            // The single-shot effect plays only when the shield was visible, so hiding an already
            // hidden shield shows nothing.
            if (this.m_effectHead.activeSelf)
            {
                ExplosionView.SingleShot(ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position), Formation.Current.GetItem(26), m_root.transform.parent);
            }
            this.m_effectHead.SetActive(false);
            this.GetSpriteRenderer().color = Color.white;
        }
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive returns only active renderers, so inactive
    /// children keep their sorting order.
    /// </summary>
    private void ChangeRenderLayerOrder(GameObject root, int sortingOrder)
    {
        SpriteRenderer[] componentsInChildren = root.GetComponentsInChildren<SpriteRenderer>();
        if (componentsInChildren != null)
        {
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                componentsInChildren[i].sortingOrder = sortingOrder;
            }
        }
    }

    /// <summary>
    /// The camp object and camp head are hidden first, and each action then shows what it needs.
    /// Idle with ShowArmyCampOnIdle hides the root and shows the camp object 0.1 tile off the grid
    /// point. Plain Idle shows the root and, once the nameplate exists, the camp head. Walk starts
    /// movement, Attack stops it, Spying hides the root, and unlisted actions leave the root as it
    /// is.
    /// </summary>
    private void RefreshDrawOrder()
    {
        if (this.m_armyCampObject != null)
        {
            this.m_armyCampObject.SetActive(false);
        }
        if (this.m_campHead != null)
        {
            this.m_campHead.SetActive(false);
        }
        UnitAction action = m_unitData.Action;
        if (action == UnitAction.Idle)
        {
            if (this.m_unitData.ShowArmyCampOnIdle)
            {
                this.m_root.SetActive(false);
                this.GetArmyCampObject();
                this.m_armyCampObject.SetActive(true);
                this.m_armyCampObject.transform.localScale = this.m_root.transform.localScale;
                this.m_armyCampObject.transform.localPosition = ScreenGeometry.GridToWorld((Vector2)((IPositionable)m_unitData).Position) + new Vector3(0.1f * ScreenGeometry.tileSize, 0f, 0.1f * ScreenGeometry.tileSize);
                // With a guild coat of arms, the camp sprite is replaced by a marker at 0.3 scale
                // with sorting order 5. Otherwise the sprite frame follows the nameplate index.
                UISpriteArray child = MineriaExtensions.GetChild<UISpriteArray>(this.m_armyCampObject, StringTable.Get(-474635681));
                ((Component)child).gameObject.SetActive(true);
                if (m_unitData.GuildCoA != null)
                {
                    ((Component)child).GetComponent<SpriteRenderer>().enabled = false;
                    if (m_campObjectMarker == null)
                    {
                        m_campObjectMarker = new MarkerPrefabHost(((Component)child).transform);
                    }
                    m_campObjectMarker.GetRootObject().transform.localScale = Vector3.one * 0.3f;
                    m_campObjectMarker.SetStyle(m_unitData.GuildCoA);
                    this.ChangeRenderLayerOrder(((Component)child).gameObject, 5);
                }
                else
                {
                    ((Component)child).GetComponent<SpriteRenderer>().enabled = true;
                    child.Index = this.GetNameplateIndex();
                }
            }
            else
            {
                this.m_root.SetActive(true);
                if (this.m_campHead != null && this.m_nameplate != null)
                {
                    this.m_campHead.SetActive(true);
                    if (m_unitData.GuildCoA != null)
                    {
                        this.m_campHead.GetComponent<SpriteRenderer>().enabled = false;
                        if (this.m_campHeadMarker == null)
                        {
                            m_campHeadMarker = new MarkerPrefabHost(m_campHead.transform);
                        }
                        m_campHeadMarker.GetRootObject().transform.localScale = Vector3.one * 0.3f;
                        m_campHeadMarker.SetStyle(m_unitData.GuildCoA);
                        this.ChangeRenderLayerOrder(this.m_campHead.gameObject, 5);
                    }
                    else
                    {
                        this.m_campHead.GetComponent<SpriteRenderer>().enabled = true;
                        this.m_campHead.GetComponent<UISpriteArray>().Index = this.GetNameplateIndex();
                    }
                }
            }
            this.RefreshIdleState();
        }
        else if (action == UnitAction.Walk)
        {
            this.m_root.SetActive(true);
            this.RefreshWalkingState();
        }
        else if (action == UnitAction.Attack)
        {
            this.m_root.SetActive(true);
            this.RefreshIdleState();
        }
        else if (action == UnitAction.Spying)
        {
            this.m_root.SetActive(false);
        }
        this.RefreshNameplate();
        // The action enum value is passed to the animator only while the root is active in the
        // hierarchy. The pause flag disables the animator only during Idle.
        if (this.m_unitAnimator != null && this.m_root.activeInHierarchy)
        {
            this.m_unitAnimator.SetInteger(StringTable.Get(-474640013), (int)this.m_unitData.Action);
            if (this.m_unitData.Action == UnitAction.Idle && this.m_isAnimationPaused)
            {
                this.m_unitAnimator.enabled = false;
            }
            else
            {
                this.m_unitAnimator.enabled = true;
            }
            // On Attack, the charging projectile is switched after 0.5 seconds.
            // SwitchProjectileCharging checks the action again, so a quick change away from Attack
            // leaves it hidden.
            if (this.m_chargingProjectile != null)
            {
                if (this.m_unitData.Action == UnitAction.Attack)
                {
                    UpdateManager.BeginInvoke(new Action(this.SwitchProjectileCharging), 0.5f);
                }
                else
                {
                    this.m_chargingProjectile.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Movement is stopped by disabling the component, not by removing it. RefreshWalkingState then
    /// reuses the component and its OnArrival subscription without subscribing twice.
    /// </summary>
    private void RefreshIdleState()
    {
        MoveTowards component = this.m_root.GetComponent<MoveTowards>();
        if (component != null)
        {
            component.enabled = false;
        }
    }

    /// <summary>
    /// The destination uses the same scheme as CheckUnitOffset (spawn offset plus the world point
    /// of the target's grid position) and must be reached by ArrivalTime. The unit then turns
    /// toward the target.
    /// </summary>
    private void RefreshWalkingState()
    {
        MoveTowards moveTowards = this.m_root.GetComponent<MoveTowards>();
        if (moveTowards == null)
        {
            moveTowards = this.m_root.AddComponent<MoveTowards>();
            moveTowards.OnArrival += this.EventMoveTowardsCallback_OnArrival;
        }
        moveTowards.MoveTo(m_spawnPosition + ScreenGeometry.GridToWorld((Vector2)m_unitData.Target.Position), m_unitData.ArrivalTime);
        this.GroundAngleOrientationWithTarget();
    }

    private void EventMoveTowardsCallback_OnArrival()
    {
        m_unitData.OnArrive();
    }

    private void GroundAngleOrientationWithTarget()
    {
        this.ApplyFacing((Vector2)m_unitData.Target.Position);
    }

    /// <summary>
    /// The vector points from the target to the unit. A zero vector, with the unit already at its
    /// target, leaves the facing unchanged.
    /// </summary>
    private void ApplyFacing(Vector2 target)
    {
        Vector2 vector = (Vector2)((IPositionable)m_unitData).Position - target;
        if (vector != Vector2.zero)
        {
            this.ApplyFacing(GeometryUtil.SignedAngle(vector));
        }
    }

    /// <summary>
    /// Runs 1.5 seconds after ShowDamagePopup and checks disposal because the view may be gone by
    /// then.
    /// </summary>
    private void DoUpdateTextDamage()
    {
        if (!this._isDisposed)
        {
            ResourceHelper.DestroyAndClear(ref this.m_damagePopup);
        }
    }

    private void HideTextFlash()
    {
        this.RefreshDamagePopupHealth();
    }

    private void InvokeUpdateView()
    {
        this.RefreshView();
    }

    private void SwitchProjectileCharging()
    {
        if (!this._isDisposed && this.m_chargingProjectile)
        {
            this.m_chargingProjectile.SetActive(m_unitData.Action == UnitAction.Attack);
        }
    }

    /// <summary>
    /// Holds the property names waiting for RefreshView, guarded by lock(this). Null means nothing
    /// is pending.
    /// </summary>
    private Mineria.Data.PropertyNameCollection m_notifyPropertyQueue;

    /// <summary>
    /// The scaled prefab offset, plus isoPosition for non-base units, that is added to every
    /// grid-derived placement of the root.
    /// </summary>
    private Vector3 m_spawnPosition;

    private Vector3 m_upgradingBeamPos0;

    private Vector3 m_unitOrigPosition;

    private Animator m_unitAnimator;

    private AmmoEmitter m_unitAmmoEmitter;

    private SelectionHighlight m_selectionIndicator;

    private MarkerPrefabHost m_campHeadMarker;

    private MarkerPrefabHost m_campObjectMarker;

    /// <summary>
    /// Swaps the Own and Enemy marker colours and flips the unit tag.
    /// </summary>
    private bool m_isAttacker;

    private WorldLabel m_worldLabel;

    private IUnitLocator m_unitLocator;

    private FloatingLabel m_nameplate;

    private GameObject m_upgradingBeam0;

    private GameObject m_armyCampObject;

    private GameObject m_chargingProjectile;

    private UISpriteArray m_resourceArray;

    private GameObject m_damagePopup;

    private GameObject m_loadingCircle;

    private GameObject m_campHead;

    private GameObject m_effectHead;

    private SmoothRotate m_unitSmoothRotate;

    /// <summary>
    /// The world label's prefab path, which SetCaption compares against before rebuilding.
    /// </summary>
    private string m_currentPrefabID;

    private bool m_isAnimationPaused;

    /// <summary>
    /// Local to the root while the view is alive, and a world point after _DisposeInternal.
    /// </summary>
    private Vector3 m_campPosition;

    private IArmyUnit m_unitData;

    private GameObject m_root;

    /// <summary>
    /// Limits ShowOpponentExplosion to a single effect for the life of the view.
    /// </summary>
    private bool isAlreadyHit = false;

    private sealed partial class ViewCallbackClosure
    {
        /// <summary>
        /// The attack to launch when Run executes on the deferred update.
        /// </summary>
        internal IPendingAttack attack;

        internal ArmyUnitView view;

        /// <summary>
        /// Turns the unit toward the attack's target and hands the shot to the unit's ammo
        /// emitter, which fires it on the animation's emit event. Units without an emitter fire at
        /// once from their origin. The target is the target unit's view when it has one, otherwise
        /// its grid position.
        /// </summary>
        internal void Run()
        {
            if (view.IsDisposed || attack == null || attack.Target == null)
            {
                return;
            }
            NestedClosureState state = new NestedClosureState();
            state.parent = this;
            IUnitState targetState = attack.Target as IUnitState;
            if (targetState != null && view.m_unitLocator != null)
            {
                state.target = view.m_unitLocator.LookupUnit(targetState.UnitID);
            }
            if (state.target == null)
            {
                state.target = new WorldPositionProvider(attack.Target);
            }
            // The origin comes from m_campPosition: the grid point for base units, otherwise the
            // renderer centre captured in CheckPosition.
            state.position = view.GetOrigin();
            view.ApplyFacing((Vector2)attack.Target.Position);
            Transform parent = view.m_root.transform.parent;
            if (view.IsAmmoEmitterEnabled())
            {
                // The emitter receives the facing after ApplyFacing has turned the unit, so the
                // shot uses the new orientation. Both launch paths pass a zero offset.
                view.m_unitAmmoEmitter.SetAmmoInfo(parent, view, state.target, attack, view.GetFacingValue(), Vector3.zero);
            }
            else
            {
                AmmoView.CreateAmmo(AmmoEmitter.AmmoPool, parent, state.position, Vector3.zero, view, state.target, attack);
            }
        }

        /// <summary>
        /// Holds the resolved target and origin for a single Run call.
        /// </summary>
        private sealed class NestedClosureState
        {
            internal IVectorProvider target;

            internal Vector3 position;

            internal ViewCallbackClosure parent;
        }
    }
}
