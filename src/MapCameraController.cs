using Mineria.Data;
using Mineria.HumanInput;
using SH.Model;
using UnityEngine;

/// <summary>
/// The world map's camera: it keeps the root, with the camera under it, on GridPosition (tile
/// units), gives the tiles in view as ViewRect, and holds the selected tile and cell and the
/// attack and teleport area switches. Each change raises PropertyChanged under the property's
/// name. While enabled, a drag moves the map, a pinch or the wheel zooms and a tap selects the
/// tile.
/// </summary>
public sealed class MapCameraController : ObservableEntity
{
	private Transform mRoot;
	private Camera mCamera;
	private Transform mContainer;
	private float mZoomMin;
	private float mZoomMax;
	private Vector2 mGridPosition;
	private Vector2 mSelectedGrid;
	private MapCell mSelectedMapCell;
	private Rectangle mViewRect = new Rectangle();
	private bool mShowAttackArea;
	private bool mShowTeleportArea;
	private bool mIsEnabled = true;
	private float mOnTouchZoom;
	private Vector2 mOnTouchGridPosition;

	public MapCameraController(GameObject root, Camera camera, Transform container)
	{
		mRoot = root.transform;
		mCamera = camera;
		mContainer = container;
		// The camera keeps its height and tilt under the root, which stands on the ground point
		// under the screen centre; moving the root (the tutorial tweens it) moves the view.
		mCamera.transform.position = mRoot.position + mCamera.transform.position - ScreenGeometry.GetScreenCenter(mCamera);
		mZoomMin = GameSettings.MapViewMinScale;
		mZoomMax = GameSettings.MapViewMaxScale;
		mCamera.orthographicSize = Mathf.Clamp(GameSettings.MapViewDefaultZoom, mZoomMin, mZoomMax);

		TouchGestureListener.RegisterDragHandler(TouchTargets.Everything, _HandleDrag);
		TouchGestureListener.RegisterPinchHandler(TouchTargets.Everything, _HandlePinch);
		TouchGestureListener.RegisterScrollWheelHandler(TouchTargets.Everything, _HandleScrollWheel);
		TouchGestureListener.RegisterTapHandler(TouchTargets.Everything, _HandleTap);
	}

	protected override void _DisposeInternal()
	{
		TouchGestureListener.UnregisterDragHandler(_HandleDrag);
		TouchGestureListener.UnregisterPinchHandler(_HandlePinch);
		TouchGestureListener.UnregisterScrollWheelHandler(_HandleScrollWheel);
		TouchGestureListener.UnregisterTapHandler(_HandleTap);
		base._DisposeInternal();
	}

	public Vector2 GridPosition
	{
		get
		{
			return mGridPosition;
		}
		set
		{
			mRoot.position = ScreenGeometry.GridToWorld(value);
			Rect bounds = ScreenGeometry.GetScreenBoundsRect(mCamera);
			// Raised one by one, ViewRect first, so that a move is not taken for a change of every
			// property (a new selection among them).
			_SetProperty("ViewRect", ref mViewRect, new Rectangle((long)bounds.x, (long)bounds.y, (long)Mathf.Ceil(bounds.width), (long)Mathf.Ceil(bounds.height)));
			_SetProperty(ref mGridPosition, value);
		}
	}

	/// <summary>
	/// The camera's orthographic size normalised between GameSettings.MapViewMinScale (0) and
	/// MapViewMaxScale (1).
	/// </summary>
	public float Zoom
	{
		get
		{
			return (mCamera.orthographicSize - mZoomMin) / (mZoomMax - mZoomMin);
		}
		set
		{
			value = Mathf.Clamp(mZoomMin + (mZoomMax - mZoomMin) * value, mZoomMin, mZoomMax);
			if (mCamera.orthographicSize != value)
			{
				mCamera.orthographicSize = value;
				GridPosition = mGridPosition;
				_NotifyPropertyChanged("Zoom");
			}
		}
	}

	/// <summary>
	/// The tiles in view, the bounding box of the four screen corners on the ground.
	/// </summary>
	public Rectangle ViewRect
	{
		get
		{
			return mViewRect;
		}
	}

	public Vector2 SelectedGrid
	{
		get
		{
			return mSelectedGrid;
		}
		set
		{
			// ContinentManager selects the known cell there, which MapController and MapActionDialog
			// read; this camera keeps the same cell.
			ContinentManager.Instance.SelectMapCellAt(value);
			_SetProperty(ref mSelectedGrid, value);
			// Raised on every selection, so that tapping the selected cell again reopens its
			// action dialog.
			mSelectedMapCell = ContinentManager.Instance.SelectedMapCell;
			_NotifyPropertyChanged("SelectedMapCell");
		}
	}

	public MapCell SelectedMapCell
	{
		get
		{
			return mSelectedMapCell;
		}
		set
		{
			SelectedGrid = value.MapLocation;
		}
	}

	public bool ShowAttackArea
	{
		get
		{
			return mShowAttackArea;
		}
		set
		{
			_SetProperty(ref mShowAttackArea, value);
		}
	}

	public bool ShowTeleportArea
	{
		get
		{
			return mShowTeleportArea;
		}
		set
		{
			_SetProperty(ref mShowTeleportArea, value);
		}
	}

	/// <summary>
	/// The camera and the container of the map's markers show only while enabled.
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			return mIsEnabled;
		}
		set
		{
			mCamera.enabled = value;
			mContainer.gameObject.SetActive(value);
			_SetProperty(ref mIsEnabled, value);
		}
	}

	/// <summary>
	/// Centres the view on the army and selects the tile under it.
	/// </summary>
	public void FocusArmy(Army army)
	{
		BeginUpdate();
		GridPosition = army.CurrentDisplayLocation;
		SelectedGrid = army.CurrentDisplayLocation;
		EndUpdate();
	}

	/// <summary>
	/// Called each frame while an army is followed: keeps the view centred on it.
	/// </summary>
	public void FollowArmy(Army army)
	{
		GridPosition = army.CurrentDisplayLocation;
	}

	/// <summary>
	/// The ground point under the finger stays under it: the view moves back by the grid distance
	/// the finger has gone since the drag started.
	/// </summary>
	private bool _HandleDrag(TouchGesturePhase phase, Vector3 start, Vector3 end)
	{
		if (mIsEnabled)
		{
			if (phase == TouchGesturePhase.Start)
			{
				mOnTouchGridPosition = mGridPosition;
			}
			GridPosition = mOnTouchGridPosition + ScreenGeometry.ScreenToGridFloat(mCamera, start) - ScreenGeometry.ScreenToGridFloat(mCamera, end);
		}
		return false;
	}

	/// <summary>
	/// Spreading the fingers zooms in: a spread grown by the screen's width goes from the farthest
	/// view to the nearest.
	/// </summary>
	private bool _HandlePinch(TouchGesturePhase phase, Vector3 startOne, Vector3 startTwo, Vector3 endOne, Vector3 endTwo)
	{
		if (mIsEnabled)
		{
			if (phase == TouchGesturePhase.Start)
			{
				mOnTouchZoom = Zoom;
			}
			Zoom = mOnTouchZoom - (Vector3.Distance(endOne, endTwo) - Vector3.Distance(startOne, startTwo)) / Screen.width;
		}
		return false;
	}

	/// <summary>
	/// As in the city, only when no full-screen dialog covers the map; the wheel forward zooms in.
	/// </summary>
	private bool _HandleScrollWheel(float amount)
	{
		if (mIsEnabled && !GameViewHelper.HasFullScreenDialog())
		{
			Zoom = Zoom - (amount > 0 ? 0.05f : -0.05f);
		}
		return false;
	}

	private bool _HandleTap(Vector3 point)
	{
		if (mIsEnabled)
		{
			SelectedGrid = ScreenGeometry.ScreenToGridPosition(mCamera, point);
		}
		return false;
	}
}
