using System;
using Mineria;
using Mineria.Audio;
using Mineria.Data;
using Mineria.HumanInput;
using SH.GUI.Dialog;
using SH.Model;
using SH.Protocol;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Handles tapping and dragging of particular buildings.
/// </summary>
public sealed class BuildingDragController : DisposableObject
{
    #region Fields

    /// <summary>
    /// Drag state lives across gesture phases. Start sets it, Progress reads it, and Stop always
    /// clears it.
    /// </summary>
    private bool mIsDragging;
    private bool mIsMove;
    private Vector2 mStartPosition;
    private Vector2 mWorldPosition;
    private CityBase bfsDirector;
    private Camera mMainCamera;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildingDragController"/> class.
    /// </summary>
    /// <param name="scape">The city that this object should manipulate.</param>
    /// <param name="normalCamera">The normal camera.</param>
    public BuildingDragController(CityBase scape, Camera normalCamera)
    {
        mIsDragging = false;

        bfsDirector = scape;
        mMainCamera = normalCamera;

        // Enable the tap handler
        IsEnabled(true);

        // Register to drag events.
        TouchGestureListener.RegisterDragHandler(10, OnDrag);
        TouchGestureListener.RegisterPinchHandler(10, OnPinch);
        TouchGestureListener.RegisterTapHandler(10, OnTap);
    }

    #endregion

    #region Protected Methods

    /// <see cref="DisposableObject._DisposeInternal"/>.
    protected override void _DisposeInternal()
    {
        TouchGestureListener.UnregisterDragHandler(OnDrag);
        TouchGestureListener.UnregisterPinchHandler(OnPinch);
        TouchGestureListener.UnregisterTapHandler(OnTap);
        // Drops the city reference. Handlers were already removed, so no gesture reaches the null
        // field.
        bfsDirector = null;
    }

    #endregion

    #region Private Methods

    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool enabledByInstance;

    /// <summary>
    /// Gets a value indicating whether the tap and drag handler is enabled.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the tap and drag handler is enabled; otherwise, <c>false</c>.
    /// </returns>
    public bool IsEnabled() { return enabledByInstance; }

    /// <summary>
    /// Sets a value indicating whether the tap and drag handler is enabled.
    /// </summary>
    public void IsEnabled(bool value) { enabledByInstance = value; }

    /// <summary>
    /// Called when a drag input is detected
    /// </summary>
    /// <param name="phase">Phase.</param>
    /// <param name="originalPosition">Original position.</param>
    /// <param name="currentPosition">Current position.</param>
    /// <returns><c>true</c>, if the source object is currently being used, <c>false</c> otherwise.</returns>
    private bool OnDrag(TouchGesturePhase phase, Vector3 originalPosition, Vector3 currentPosition)
    {
        if (IsEnabled())
        {
            // Dragging is only handled in normal state or layout mode. In other states all phases
            // are ignored, except Stop for a drag already in progress.
            if (bfsDirector.state == CityBase.CityState.Normal || bfsDirector.IsLayoutMode || (phase == TouchGesturePhase.Stop && mIsDragging))
            {
                switch (phase)
                {
                    // Drag Start: Detect if we are selecting the building.
                    case TouchGesturePhase.Start:
                        // Find the point we touched
                        mWorldPosition = ScreenGeometry.ScreenToGridPosition(mMainCamera, originalPosition);
                        // If we have a selected building and it has been in the box.
                        if (bfsDirector.SelectedBuilding != null && bfsDirector.SelectedBuilding.DraggingBox.Contains(mWorldPosition))
                        {
                            // In normal state, buildings with property type 3 are not draggable.
                            // Layout mode allows them.
                            if (bfsDirector.SelectedBuilding.Info.Category != 3 || bfsDirector.IsLayoutMode)
                            {
                                mIsDragging = true;
                                mIsMove = false;
                                mStartPosition = new Vector2(bfsDirector.SelectedBuilding.X, bfsDirector.SelectedBuilding.Y);
                                bfsDirector.SelectedBuilding.IsMoving = true;
                            }
                        }
                        break;

                    // Drag Continue: If we are dragging a building, move.
                    case TouchGesturePhase.Progress:
                        if (mIsDragging && bfsDirector.SelectedBuilding != null)
                        {
                            Vector2 tempWorldPosition = ScreenGeometry.ScreenToGridPosition(mMainCamera, currentPosition);
                            // Keeps the offset between the touch point and the building origin, so
                            // the building does not jump to the finger.
                            tempWorldPosition += mStartPosition - mWorldPosition;
                            // GetBuildingPoint may change the wanted cell. Only the returned point
                            // is applied.
                            Point tempPosition = bfsDirector.GetBuildingPoint(bfsDirector.SelectedBuilding, Mathf.FloorToInt(tempWorldPosition.x), Mathf.FloorToInt(tempWorldPosition.y));

                            // determine if we have moved.
                            if (!mIsMove)
                            {
                                // mIsMove becomes true on the first cell change and then stays set
                                // until Stop.
                                mIsMove = bfsDirector.SelectedBuilding.X != tempPosition.X || bfsDirector.SelectedBuilding.Y != tempPosition.Y;

                                // First time moving. 
                                if (mIsMove)
                                {
                                    bfsDirector.IsMovingBuilding = true;
                                }
                            }

                            // BeginUpdate and EndUpdate group X and Y so listeners see one move,
                            // not two.
                            bfsDirector.SelectedBuilding.BeginUpdate();
                            bfsDirector.SelectedBuilding.X = tempPosition.X;
                            bfsDirector.SelectedBuilding.Y = tempPosition.Y;
                            bfsDirector.SelectedBuilding.EndUpdate();
                        }
                        break;

                    // Drag Stop: Force the city to be recalculated before resuming.
                    case TouchGesturePhase.Stop:
                        if (mIsDragging && bfsDirector.SelectedBuilding != null)
                        {
                            AudioManager.PlaySound(bfsDirector.IsPlacementValid(bfsDirector.SelectedBuilding) ? StringTable.Get(-474626743) : StringTable.Get(-474626736));
                            // Placement is validated twice: once for the sound and once for
                            // committing. A building in state -1 is never committed.
                            if (bfsDirector.SelectedBuilding.State != -1L && bfsDirector.IsPlacementValid(bfsDirector.SelectedBuilding))
                            {
                                // A real change of cell is stored and the grids are rebuilt. Only
                                // in normal state is the move also sent to the server; layout mode
                                // keeps it local.
                                if (bfsDirector.SelectedBuilding.X != (long)mStartPosition.x || (bfsDirector.SelectedBuilding.Y != (long)mStartPosition.y))
                                {
                                    bfsDirector.SelectedBuilding.StorePosition(bfsDirector.SelectedBuilding.X, bfsDirector.SelectedBuilding.Y);
                                    bfsDirector.RebuildGrids();
                                    if (bfsDirector.state == CityBase.CityState.Normal)
                                    {
                                        UserBatchCommand.Execute(
                                            204,
                                            new BattleReportData()
                                            {
                                                Name = bfsDirector.Id,
                                                Timestamp = bfsDirector.SelectedBuilding.BuildingId,
                                                Reward = bfsDirector.SelectedBuilding.X,
                                                Elapsed = bfsDirector.SelectedBuilding.Y
                                            },
                                            ServerClock.GetServerNow());
                                    }
                                }
                                else if (mIsMove)
                                {
                                    // Just needs to be recalculated
                                    bfsDirector.RebuildGrids();
                                }
                            }
                        }
                        // Prevent continued moving.
                        if (bfsDirector.SelectedBuilding != null)
                        {
                            bfsDirector.SelectedBuilding.IsMoving = false;
                        }
                        bfsDirector.IsMovingBuilding = false;
                        mIsDragging = false;
                        mIsMove = false;
                        break;
                }
            }
        }
        return mIsDragging;
    }

    /// <summary>
    /// Called when a pinch input is detected
    /// </summary>
    /// <param name="phase">Phase.</param>
    /// <param name="originalPositionLeft">Original position left.</param>
    /// <param name="originalPositionRight">Original position right.</param>
    /// <param name="currentPositionLeft">Current position left.</param>
    /// <param name="currentPositionRight">Current position right.</param>
    /// <returns><c>true</c>, if the source object is currently being used, <c>false</c> otherwise.</returns>
    private bool OnPinch(TouchGesturePhase phase, Vector3 originalPositionLeft, Vector3 originalPositionRight, Vector3 currentPositionLeft, Vector3 currentPositionRight)
    {
        // Pinch is reported as handled while a building is being dragged, so the camera does not
        // zoom mid-drag.
        return mIsDragging;
    }

    #endregion

    /// <summary>
    /// Called when a tap input is detected
    /// </summary>
    /// <param name="screenPosition">The screen position of the object.</param>
    /// <returns><c>true</c>, if the source object is currently being used, <c>false</c> otherwise.</returns>
    private bool OnTap(Vector3 screenPosition)
    {
        // Process the taps.
        if (IsEnabled())
        {
            // Taps are ignored while a building is pending. The selection is left as it is.
            if (!bfsDirector.HasPendingBuilding)
            {
                Building newBuilding = null;
                Vector3 worldPosition = ScreenGeometry.ScreenToGridPosition(mMainCamera, screenPosition);
                foreach (Building bfsObject in bfsDirector.buildings)
                {
                    // The first building in list order whose box contains the point wins when
                    // boxes overlap.
                    if (bfsObject.BoundingBox.Contains(worldPosition))
                    {
                        newBuilding = bfsObject;
                        break;
                    }
                }
                // When scouting, spy level 1 or lower can select nothing. Higher levels can only
                // select buildings whose level info is visible to spies.
                if (bfsDirector.state == CityBase.CityState.Spy)
                {
                    if (Player.Current.SpyLevel > 1)
                    {
                        if (newBuilding != null && !newBuilding.IsLevelInfoAvailableToSpy)
                        {
                            newBuilding = null;
                            MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474626777)));
                        }
                    }
                    else
                    {
                        newBuilding = null;
                        MessageDialog2.ShowMessage(Localization.Get(StringTable.Get(-474626777)));
                    }
                }
                // A tap on empty ground clears the selection.
                bfsDirector.SelectedBuilding = newBuilding;
            }
        }
        return mIsDragging;
    }
}
