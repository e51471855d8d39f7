/*
 * Mirrors the continent's map cells and armies as scene views. Handlers registered on
 * ContinentManager create a MapCellView for each added cell, and an ArmyView plus an ArmyUnitView
 * for each added army, keyed by cell key or army ID; removal events destroy them again. Armies
 * inside a temple are skipped unless they show the temple attack animation. Such armies set a flag
 * that the second-stage update polls until their animation ends, and then their views are removed.
 * Selecting a cell may bump its object and plays a sound. Disposal unregisters every handler and
 * the update callback, disposes all views and destroys the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;

using Mineria.Data;
using Mineria.Utils;

/// <summary>
/// Keeps the views of map cells and armies of the current continent.
/// </summary>
public sealed class ArmyMarkerManager : DisposableObject, IUpdatable
{
    /// <summary>
    /// Parent object for every cell and unit view. It is destroyed in _DisposeInternal, so
    /// GetContainer's result is not usable after disposal.
    /// </summary>
    private GameObject _container;
    /// <summary>
    /// True while at least one army inside a temple may still be playing its attack animation;
    /// OnUpdate rescans the armies only while this is set.
    /// </summary>
    private bool _checkTempleArmies;
    /// <summary>
    /// Keyed by MapCell.Key; the removal handler looks cells up by the same key.
    /// </summary>
    private Dictionary<string, MapCellView> _cellViews;
    /// <summary>
    /// The unit and army maps share army IDs as keys, so _RemoveArmy can drop both entries for one
    /// army together.
    /// </summary>
    private Dictionary<string, ArmyUnitView> _unitViews;
    private Dictionary<string, ArmyView> _armyViews;

    public ArmyMarkerManager(GameObject container)
    {
        // All three handlers and the update callback registered here are removed again in
        // _DisposeInternal.
        ContinentManager.Instance.PropertyChanged += _OnContinentPropertyChanged;
        ContinentManager.Instance.AddMapCellsChangedHandler(_OnMapCellsChanged);
        ContinentManager.Instance.AddArmiesChangedHandler(_OnArmiesChanged);
        _cellViews = new Dictionary<string, MapCellView>();
        _unitViews = new Dictionary<string, ArmyUnitView>();
        _armyViews = new Dictionary<string, ArmyView>();
        _container = container;
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
    }

    public GameObject GetContainer()
    {
        return _container;
    }

    public void OnUpdate()
    {
        // The flag is cleared first and set again only if some temple army is still animating. The
        // scan therefore repeats every tick until no such army is left, and it stops once the
        // manager is disposed.
        if (!_isDisposed && _checkTempleArmies)
        {
            _checkTempleArmies = false;
            // Removal is collected into a separate list because _RemoveArmy changes _armyViews,
            // which cannot change while it is being enumerated.
            List<string> armiesToRemove = new List<string>();
            foreach (KeyValuePair<string, ArmyView> pair in _armyViews)
            {
                // Example: with two temple armies, one animating and one not, the first keeps the
                // flag true and the second is removed now. The first is removed on a later tick,
                // once its ShowAttackAnimOnTemple turns false.
                if (pair.Value != null && pair.Value.Data.IsInsideTemple)
                {
                    if (pair.Value.Data.ShowAttackAnimOnTemple)
                    {
                        _checkTempleArmies = true;
                    }
                    else
                    {
                        armiesToRemove.Add(pair.Value.Data.ArmyID);
                    }
                }
            }
            for (int i = 0; i < armiesToRemove.Count; i++)
            {
                _RemoveArmy(armiesToRemove[i]);
            }
        }
    }

    /// <summary>
    /// Re-applies cell label colours and unit nameplates and owner colours without rebuilding any
    /// view.
    /// </summary>
    public void RefreshAll()
    {
        foreach (MapCellView cellView in _cellViews.Values)
        {
            cellView.RefreshLabelColors();
        }
        foreach (ArmyUnitView unitView in _unitViews.Values)
        {
            unitView.RefreshNameplate();
            unitView.UpdateOwnerColor();
        }
    }

    /// <summary>
    /// Sends a change notice to every cell view so each one redraws from its own cell.
    /// </summary>
    public void RefreshMapCellViews()
    {
        foreach (MapCellView cellView in _cellViews.Values)
        {
            cellView.OnCellChanged();
        }
    }

    /// <summary>
    /// Only Add and Remove are handled; any other collection action leaves the views as they are.
    /// </summary>
    private void _OnArmiesChanged(object sender, CollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                List<SH.Model.Army> addedArmies = e.NewItems as List<SH.Model.Army>;
                foreach (SH.Model.Army army in addedArmies)
                {
                    // An army already inside a temple gets a view only if it is animating its
                    // attack. In that case it also sets the flag, so OnUpdate removes the view
                    // once the animation is over.
                    if (army.IsInsideTemple)
                    {
                        if (army.ShowAttackAnimOnTemple)
                        {
                            _checkTempleArmies = true;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    ArmyView armyView = new ArmyView(army);
                    // Dictionary.Add throws on a duplicate army ID, so the same army cannot be
                    // added twice without a Remove in between.
                    _armyViews.Add(army.ArmyID, armyView);

                    // Example offset: with tileSize 1 and camera forward (0,0,1), the result is
                    // (0.55,0,0.55) − (0,0,1.5) = (0.55,0,−0.95). The marker sits about half a
                    // tile across and is pulled back along the camera's view.
                    Vector3 offset = new Vector3(0.55f * ScreenGeometry.tileSize, 0f, 0.55f * ScreenGeometry.tileSize)
                        - GameViewHelper.GetCameraForward() * ScreenGeometry.tileSize * 1.5f;
                    ArmyUnitView unitView = new ArmyUnitView(armyView, _container.transform, null, offset, false);
                    unitView.SetAmmoEmitterEnabled(false);
                    unitView.SetAnimationPaused(!GameSettings.EnableAnimations);
                    // No nameplate is set for armies without a lord or for armies on a tutorial
                    // continent.
                    if (army.Lord != null && !army.Lord.Continent.IsTutorial)
                    {
                        unitView.SetNameplateText(army.Lord.NameWithShortCode);
                        unitView.SetNameplateIndex(army.Lord.Faction);
                        unitView.RefreshNameplate();
                    }
                    _unitViews.Add(army.ArmyID, unitView);

                    // The unit sprite sorts at 5 and the rotator sprite at 4, so the rotator draws
                    // beneath the unit.
                    SpriteRenderer renderer = unitView.GetSpriteRenderer();
                    if (renderer != null)
                    {
                        renderer.sortingOrder = 5;
                    }
                    GameObject rotator = unitView.GetRotatorObject();
                    if (rotator != null)
                    {
                        renderer = rotator.GetComponent<SpriteRenderer>();
                        if (renderer != null)
                        {
                            renderer.sortingOrder = 4;
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // Removal goes by army ID; _RemoveArmy ignores IDs that have no view, such as
                // temple armies that were skipped.
                List<SH.Model.Army> removedArmies = e.OldItems as List<SH.Model.Army>;
                foreach (SH.Model.Army army in removedArmies)
                {
                    _RemoveArmy(army.ArmyID);
                }
                break;
        }
    }

    /// <summary>
    /// Each map is checked on its own, so an army with only one of the two views is still cleaned
    /// up. The entry is removed before DestroyAndClear clears the local reference.
    /// </summary>
    private void _RemoveArmy(string armyId)
    {
        ArmyUnitView unitView;
        if (_unitViews.TryGetValue(armyId, out unitView))
        {
            _unitViews.Remove(armyId);
            ResourceHelper.DestroyAndClear<ArmyUnitView>(ref unitView);
        }
        ArmyView armyView;
        if (_armyViews.TryGetValue(armyId, out armyView))
        {
            _armyViews.Remove(armyId);
            ResourceHelper.DestroyAndClear<ArmyView>(ref armyView);
        }
    }

    /// <summary>
    /// Stops the update callback first, then disposes cell, unit and army views in that order,
    /// detaches from ContinentManager and finally destroys the container.
    /// </summary>
    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        foreach (MapCellView cellView in _cellViews.Values)
        {
            cellView.Dispose();
        }
        _cellViews.Clear();
        foreach (ArmyUnitView unitView in _unitViews.Values)
        {
            unitView.Dispose();
        }
        _unitViews.Clear();
        foreach (ArmyView armyView in _armyViews.Values)
        {
            armyView.Dispose();
        }
        _armyViews.Clear();
        ContinentManager.Instance.PropertyChanged -= _OnContinentPropertyChanged;
        ContinentManager.Instance.RemoveMapCellsChangedHandler(_OnMapCellsChanged);
        ContinentManager.Instance.RemoveArmiesChangedHandler(_OnArmiesChanged);
        ResourceHelper.DestroyAndClear<GameObject>(ref _container);
    }

    /// <summary>
    /// Acts only when the changed-property set contains one specific name and a cell is selected.
    /// </summary>
    private void _OnContinentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyNameCollection names = new PropertyNameCollection(e);
        var selected = ContinentManager.Instance.SelectedMapCell;
        if (names.Contains(new object[] { StringTable.igx(-474667425) }) && selected != null)
        {
            MapCellView cellView;
            // ReferenceEquals makes sure the view still shows this exact cell object, and not
            // merely another cell with the same key.
            if (_cellViews.TryGetValue(selected.Key, out cellView) && object.ReferenceEquals(selected, cellView.GetMapCell()))
            {
                bool bump = true;
                // Types 2 and 11, owned resource cells, thrones and type 22 are not bumped. Any
                // other selected cell with a scene object bumps by 0.1.
                switch (selected.Type)
                {
                    case 2:
                    case 11:
                        bump = false;
                        break;
                    default:
                        if (selected.IsResource && selected.HasOwner)
                        {
                            bump = false;
                        }
                        if (selected.IsThrone || selected.Type == 22)
                        {
                            bump = false;
                        }
                        break;
                }
                if (bump && cellView.GetCellObject() != null)
                {
                    BumpSelection.Bump(cellView.GetCellObject(), 0.1f);
                }
            }
            // The sound plays whenever the container is active, even when no matching view was
            // found or the bump was skipped.
            if (_container.activeSelf)
            {
                Mineria.Audio.AudioManager.PlaySound(selected.Info.ViewInfo.Variant);
            }
        }
    }

    /// <summary>
    /// Only Add and Remove are handled. On Add, Dictionary.Add throws if a cell key is already
    /// present.
    /// </summary>
    private void _OnMapCellsChanged(object sender, CollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                List<SH.Model.MapCell> addedCells = e.NewItems as List<SH.Model.MapCell>;
                foreach (SH.Model.MapCell cell in addedCells)
                {
                    MapCellView cellView = new MapCellView(cell, _container.transform);
                    _cellViews.Add(cell.Key, cellView);
                    if (cell.Type == 1 && cell.Lord != null)
                    {
                        cell.Lord.IsCached = false;
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                List<SH.Model.MapCell> removedCells = e.OldItems as List<SH.Model.MapCell>;
                foreach (SH.Model.MapCell cell in removedCells)
                {
                    MapCellView cellView;
                    // Keys without a view are ignored, so removing the same cell twice does
                    // nothing the second time.
                    if (_cellViews.TryGetValue(cell.Key, out cellView))
                    {
                        _cellViews.Remove(cell.Key);
                        ResourceHelper.DestroyAndClear<MapCellView>(ref cellView);
                    }
                }
                break;
        }
    }
}
