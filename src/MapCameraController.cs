using Mineria.Data;
using SH.Model;
using UnityEngine;

/// <summary>
/// The world map's camera: it keeps the camera over GridPosition (tile units), gives the tiles in
/// view as ViewRect, and holds the selected tile and cell and the attack and teleport area
/// switches. Each change raises PropertyChanged under the property's name.
/// </summary>
public sealed class MapCameraController : ObservableEntity
{
	private Camera mCamera;
	private Transform mContainer;
	private Vector3 mCameraOffset;
	private Vector2 mGridPosition;
	private Vector2 mSelectedGrid;
	private MapCell mSelectedMapCell;
	private Rectangle mViewRect = new Rectangle();
	private bool mShowAttackArea;
	private bool mShowTeleportArea;
	private bool mIsEnabled = true;

	public MapCameraController(GameObject root, Camera camera, Transform container)
	{
		mCamera = camera;
		mContainer = container;
		// The camera keeps its height and tilt; only the ground point under the screen centre
		// moves.
		mCameraOffset = mCamera.transform.position - ScreenGeometry.GetScreenCenter(mCamera);
	}

	public Vector2 GridPosition
	{
		get
		{
			return mGridPosition;
		}
		set
		{
			mCamera.transform.position = ScreenGeometry.GridToWorld(value) + mCameraOffset;
			Rect bounds = ScreenGeometry.GetScreenBoundsRect(mCamera);
			BeginUpdate();
			_SetProperty(ref mGridPosition, value);
			_SetProperty("ViewRect", ref mViewRect, new Rectangle((long)bounds.x, (long)bounds.y, (long)Mathf.Ceil(bounds.width), (long)Mathf.Ceil(bounds.height)));
			EndUpdate();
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
			_SetProperty(ref mSelectedGrid, value);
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
			_SetProperty(ref mSelectedMapCell, value);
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
}
