/*
 * Drives the world minimap by building the material states, the army marker layer, the camera
 * controller, a 16 by 16 tile grid and the zoom pad, and wiring the guild panel buttons. The tile
 * grid is given this object as its ITileGrid, and the two Query methods pick first a material and
 * then a tile ID for a cell. Camera property changes flow through miniMap_PropertyChanged into
 * ContinentManager's view rect, the grid bounds, the current continent and the main scene's view
 * position. Showing and hiding go through ChangeActive, and the Effect setter decides whether the
 * zoom pad or the control button is visible.
 */
#region using
using System;
using System.ComponentModel;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;

using SH.Model;
using SH.Scene;
using SH.GUI.Dialog;
#endregion

public sealed class MapController:DisposableObject,
				  UIDialog.IFullScreenEffect,
				  ITileGrid
{
	#region Fields
	private GameObject mMiniMapObject;
	private GameObject mDialogObject;
	private GameObject mControlPanel;
	private GameObject mControlButton;
	private Camera mMiniMapCamera;

	private bool mIsActive;

	private Continent mCurrentContinent;

	private ArmyMarkerManager mRenderTextures;

	private MapCameraController mMiniMap;
	private TileMapGrid mAttackRange;

	private MapViewController mMiniMapPad;

	private UIDialog.FullScreenEffect mEffect;

	private MaterialState mNormalState;
	private MaterialState mClosedState;
	private MaterialState mOverlayState;
	private MaterialState mClosedOverlayState;
	private MaterialState mWorldOverlayState;
	#endregion

	#region Constructor
	public MapController(GameObject pDisplay,
				   GameObject pDialog,
				   Material pDefaultMaterial,
				   Material pGuildMaterial,
				   GameObject pUIGuild)
	{
		mMiniMapObject = pDisplay;
		mDialogObject = pDialog;

		mMiniMapCamera = mDialogObject.GetChild<Camera>("CScrollCamera");

		ContinentManager.Instance.Initialize();

		// Order 0 states are base layers and Order 1 states are overlays; the second Query reads
		// Order to choose tile IDs.
		mNormalState = new MaterialState()
		{
			Surface = pDefaultMaterial,
			Rows = 2,
			Columns = 2,
			Scale = 2f,
			Rotation = 2f,
			Order = 0,
		};

		// The closed state copies the shared material, so greying the copy to 200/255 does not
		// tint the normal state, which uses the original.
		mClosedState = new MaterialState()
		{
			Surface = new Material(pDefaultMaterial),
			Rows = 2,
			Columns = 2,
			Scale = 2f,
			Rotation = 2f,
			Order = 0,
		};
		mClosedState.Surface.color = new Color32(200, 200, 200, 255);

		mOverlayState = new MaterialState()
		{
			Surface = pGuildMaterial,
			Rows = 2,
			Columns = 2,
			Scale = 2f,
			Rotation = 2f,
			Animated = true,
			Flipped = true,
			Order = 1,
		};

		// Copied for the same reason as the closed base state.
		mClosedOverlayState = new MaterialState()
		{
			Surface = new Material(pGuildMaterial),
			Rows = 2,
			Columns = 2,
			Scale = 2f,
			Rotation = 2f,
			Animated = true,
			Flipped = true,
			Order = 1,
		};
		mClosedOverlayState.Surface.color = new Color32(200, 200, 200, 255);

		// Uses the same shared guild material as the open overlay, but at scale and rotation 1,
		// for world-map continents.
		mWorldOverlayState = new MaterialState()
		{
			Surface = pGuildMaterial,
			Rows = 2,
			Columns = 2,
			Scale = 1f,
			Rotation = 1f,
			Animated = true,
			Flipped = true,
			Order = 1,
		};

		mRenderTextures = new ArmyMarkerManager(mMiniMapObject);

		// The camera starts on the player's main city, converted to world coordinates.
		mMiniMap = new MapCameraController(mDialogObject, mMiniMapCamera, mRenderTextures.GetContainer().transform)
		{
			GridPosition = Player.Current.MainCity.Continent.ToWorldPosition(new Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY))
		};
		mMiniMap.PropertyChanged += miniMap_PropertyChanged;

		mAttackRange = new TileMapGrid(16, 16, this, mRenderTextures.GetContainer().transform);

		mAttackRange.SetBounds(mMiniMap.ViewRect);

		mControlPanel = pUIGuild.FindChildByName("Back");
		mControlButton = mControlPanel.GetChild("BtnControl");
		UIEventListener uIEventListener = mControlPanel.GetChild("BtnExpand", "Expand").GetEventListener();
		uIEventListener.onClick = ContinentJump_OnClick;

		UIEventListener uIEventListener2 = mControlPanel.GetChild("BtnExpand", "Close").GetEventListener();
		uIEventListener2.onClick = CityCurrent_OnChangeActive;


		mMiniMapPad = new MapViewController(pUIGuild.GetChild("CZoomButton"), Player.Current);
		mMiniMapPad.SetViewOffset(mMiniMap.GridPosition);

		mMiniMapPad.AddToggledHandler(new EventHandler(m_ZoomButton_OnChangeActive));

		UpdateZoomButtonPosition();

		Player.Current.PropertyChanged += player_PropertyChanged;

		// Called directly rather than through SetVisible, so it runs even when the states already
		// match, bringing every part in line with the display object's current active state.
		ChangeActive(mMiniMapObject.activeSelf);

		ContinentManager.Instance.ViewRect = mMiniMap.ViewRect;
	}
	#endregion

	#region Properties
	public bool IsShown()
	{
		return mIsActive;
	}

	public void SetVisible(bool value)
	{
		if (mIsActive != value)
		{
			ChangeActive(value);
		}
		// Runs even when visibility did not change, so showing an already shown world-map view
		// re-applies the guild panel layout.
		if(mIsActive && GetCurrentCell() != null && GetCurrentCell().IsWorldMap)
		{
			DisplayGuildDialog(true);
		}
	}

	protected Continent GetCurrentCell()
	{
		return mCurrentContinent;
	}

	public Vector2 GetGridPosition()
	{
		return mMiniMap != null ? mMiniMap.GridPosition : Vector2.zero;
	}

	public void SetGridPosition(Vector2 value)
	{
		if (mMiniMap != null)
		{
			mMiniMap.GridPosition = value;
		}
	}

	public Vector2 GetSelectedGrid()
	{
		return mMiniMap != null ? mMiniMap.SelectedGrid : Vector2.zero;
	}

	public void SetSelectedGrid(Vector2 value)
	{
		if (mMiniMap != null)
		{
			mMiniMap.SelectedGrid = value;
		}
	}

	public MapCell GetSelectedMapCell()
	{
		return mMiniMap != null ? mMiniMap.SelectedMapCell : null;
	}

	public void SetSelectedMapCell(MapCell value)
	{
		if (mMiniMap != null)
		{
			mMiniMap.SelectedMapCell = value;
		}
	}

	public bool IsAttackAreaShown()
	{
		return mMiniMap != null && mMiniMap.ShowAttackArea;
	}

	public void SetShowAttackArea(bool value)
	{
		if (mMiniMap != null)
		{
			mMiniMap.ShowAttackArea = value;
		}
	}

	public bool IsTeleportAreaShown()
	{
		return mMiniMap != null && mMiniMap.ShowTeleportArea;
	}

	public void SetShowTeleportArea(bool value)
	{
		if (mMiniMap != null)
		{
			mMiniMap.ShowTeleportArea = value;
		}
	}

	public GameObject GetViewRoot()
	{
		return mDialogObject;
	}

	public GameObject GetMapRoot()
	{
		return mMiniMapObject;
	}

	public UIDialog.FullScreenEffect Effect
	{
		get
		{
			return mEffect;
		}
		set
		{
			mEffect = value;


			// While hidden, the value is only stored. The control button is hidden first, and only
			// BottomHalf shows it again, and then only off the world map.
			if (IsShown())
			{
				mControlButton.SetActive(false);
				switch (mEffect)
				{
					case UIDialog.FullScreenEffect.Disabled:
						if (GetCurrentCell() == null || !GetCurrentCell().IsWorldMap)
						{
							mMiniMapPad.GetRoot().SetActive(true);
						}

						break;
					case UIDialog.FullScreenEffect.BottomHalf:
						mMiniMapPad.GetRoot().SetActive(false);

						if (GetCurrentCell() == null || !GetCurrentCell().IsWorldMap)
						{
							mControlButton.SetActive(true);
						}
						break;
					default:
						mMiniMapPad.GetRoot().SetActive(false);
						break;
				}
			}
		}
	}
	#endregion

	#region Public methods

	/// <summary>
	/// Picks a material by layered overrides. A missing continent is closed; an arena, or a
	/// continent not open for war, starts from a closed state; a world-map continent overrides
	/// that. Per-tile checks may then switch to an overlay, or back to normal for a homeland tile
	/// during guild war. For example, a wall tile on a continent closed for war gets the closed
	/// overlay.
	/// </summary>
	public MaterialState Query(Rectangle Rect)
	{

		MaterialState render = mNormalState;

		Continent continent = WorldMap.Current.GetContinentAt((int)Rect.X, (int)Rect.Y);
		if (continent != null)
		{
			if (continent.IsArena)
			{
				render = mClosedOverlayState;
			}
			else if (!continent.IsCurrentlyOpenForWar)
			{
				render = mClosedState;
			}

			if (continent.IsWorldMap)
			{
				render = mWorldOverlayState;
			}
			else if (continent.MapGrid != null)
			{
				Vector2 v2 = continent.ToLocalPosition(new Vector2(Rect.X, Rect.Y));

				if (continent.IsArena)
				{
					if (continent.IsArenaOpenAt(v2))
					{
						render = mOverlayState;
					}
				}
				else
				{
					if (continent.MapGrid.IsWall((int)v2.x, (int)v2.y))
					{
						render = continent.IsCurrentlyOpenForWar ? mOverlayState : mClosedOverlayState;
					}

					if (continent.IsUnderGuildWar && continent.MapGrid.IsHomelandTile((int)v2.x, (int)v2.y))
					{
						render = mNormalState;
					}
				}
			}

		}
		else
		{
			render = mClosedState;
		}

		return render;
	}

	/// <summary>
	/// Tile IDs are 0 outside any continent or near the area centre, 3 inside the cell rect, 3 or 2
	/// by order in target range, and random elsewhere. With the int Random.Range excluding its
	/// maximum, Order 0 picks 0 two-thirds of the time (half directly plus a third of the other
	/// half) and 1 or 2 a sixth each. Order 1 picks 0 or 1 evenly, and other orders leave 0.
	/// </summary>
	public byte Query(int pX, int pY, MaterialState render)
	{

		byte tileID = 0;

		Continent continent = WorldMap.Current.GetContinentAt(pX, pY);
		if (continent != null)
		{
			if (continent.IsWorldMap)
			{
				switch (render.Order)
				{
					case 0:
						tileID = (UnityEngine.Random.Range(0, 2) == 0) ? (byte)0 : (byte)UnityEngine.Random.Range(0, 3);
						break;
					case 1:
						tileID = (byte)UnityEngine.Random.Range(0, 2);
						break;
				}
			}
			else
			{
				Vector2 vCoord = continent.ToLocalPosition(new Vector2(pX, pY));

				if (continent.IsNearAreaCenter((int)vCoord.x, (int)vCoord.y))
				{
					tileID = 0;
				}
				else if (continent.IsInsideCellRect((int)vCoord.x, (int)vCoord.y))
				{
					tileID = 3;
				}
				else if (continent.IsInTargetRange((int)vCoord.x, (int)vCoord.y))
				{
					switch (render.Order)
					{
						case 0:
							tileID = 3;
							break;
						case 1:
							tileID = 2;
							break;
					}
				}
				else
				{
					switch (render.Order)
					{
						case 0:
							tileID = (UnityEngine.Random.Range(0, 2) == 0) ? (byte)0 : (byte)UnityEngine.Random.Range(0, 3);
							break;
						case 1:
							tileID = (byte)UnityEngine.Random.Range(0, 2);
							break;
					}
				}
			}
		}

		return tileID;
	}

	public void ShowArmy(Army pArmy)
	{
		mMiniMap.FocusArmy(pArmy);
	}

	public void Refresh(bool updateRenderLayer)
	{
		// Does nothing once disposed, since the grid and marker layer are destroyed then.
		if (!_isDisposed)
		{
			mAttackRange.SetBounds(mMiniMap.ViewRect);

			if (updateRenderLayer)
			{
				mAttackRange.Refresh();
			}

			mRenderTextures.RefreshMapCellViews();

		}
	}

	#endregion

	#region Private methods

	private void ChangeActive(bool pActive)
	{
		// Resets the guild panel layout first; the zoom pad root is then set directly to the new
		// state.
		DisplayGuildDialog(false);
		// Set before ShowCellInfo, which only shows a welcome message while active.
		mIsActive = pActive;
		mMiniMapObject.SetActive(mIsActive);
		mDialogObject.SetActive(mIsActive);
		mMiniMapPad.GetRoot().SetActive(mIsActive);
		mMiniMap.IsEnabled = mIsActive;
		ContinentManager.Instance.IsEnabled = mIsActive;
		if (pActive)
		{
			// Setting the camera's ViewRect again makes the manager apply it now that it has been
			// enabled.
			ContinentManager.Instance.ViewRect = mMiniMap.ViewRect;
			mAttackRange.SetBounds(mMiniMap.ViewRect);
			UpdateZoomButtonPosition();
			Vector2 v2 = mMiniMap.GridPosition;
			ShowCellInfo(WorldMap.Current.GetContinentAt((int)v2.x, (int)v2.y));
			MainScene.SetMapViewPosition(GetGridPosition());
		}
		else
		{
			// Clearing the continent while inactive shows nothing, and makes the next show treat
			// the same continent as new, so its welcome appears again.
			ShowCellInfo(null);
		}
	}

	/// <summary>
	/// On true, untoggles the zoom pad and swaps the pad and three control children for the expand
	/// button; false reverses this.
	/// </summary>
	private void DisplayGuildDialog(bool pShow)
	{
		if (pShow)
		{
			mMiniMapPad.SetToggled(false);
		}
		mMiniMapPad.GetRoot().SetActive(!pShow);
		mControlPanel.GetChild(StringTable.Get(-474626834)).SetActive(!pShow);
		mControlPanel.GetChild(StringTable.Get(-474626818)).SetActive(!pShow);
		mControlPanel.GetChild(StringTable.Get(-474626865)).SetActive(!pShow);
		mControlPanel.GetChild("BtnExpand").SetActive(pShow);
	}

	protected void ShowCellInfo(Continent pContinent)
	{
		// Only a change of continent triggers messages. System continents skip the welcome text
		// but still set the guild panel layout.
		if (mCurrentContinent != pContinent)
		{
			mCurrentContinent = pContinent;
			if (mIsActive)
			{
				if (mCurrentContinent != null)
				{
					if (!mCurrentContinent.IsSystem)
					{
						if (mCurrentContinent.IsReady)
						{
							WelcomeDialog.Show(string.Format(Localization.Get(StringTable.Get(-474626864)), mCurrentContinent.Name, mCurrentContinent.KingdomId));
						}
						else
						{
							WelcomeDialog.Show(Localization.Get(StringTable.Get(-474626894)));
						}
					}
					DisplayGuildDialog(mCurrentContinent.IsWorldMap);
				}
				else
				{
					WelcomeDialog.Show(Localization.Get(StringTable.Get(-474626926)));
					DisplayGuildDialog(false);
				}
			}
		}
	}

	private void player_PropertyChanged(object pSender, PropertyChangedEventArgs e)
	{
		PropertyNameCollection pname = new PropertyNameCollection(e);

		// Any change naming the watched property redraws all army markers.
		if (pname.Contains(StringTable.Get(-474626695)))
		{
			mRenderTextures.RefreshAll();
		}

	}

	private void UpdateZoomButtonPosition()
	{
		// Sizes the pad's frame to the camera's screen bounds, and shows the pad except on a
		// world-map continent.
		Rect screenBounds = ScreenGeometry.GetScreenBoundsRect(mMiniMapCamera);
		if (GetCurrentCell() == null || !GetCurrentCell().IsWorldMap)
		{
			mMiniMapPad.GetRoot().SetActive(true);
		}
		mMiniMapPad.SetFrameSize(new Vector2(screenBounds.width, screenBounds.height));
	}

	/// <summary>
	/// Each block checks one property name, so one event naming several properties runs several
	/// blocks.
	/// </summary>
	private void miniMap_PropertyChanged(object pSender, PropertyChangedEventArgs e)
	{
		PropertyNameCollection pname = new PropertyNameCollection(e);
		if (pname.Contains(StringTable.Get(-474626969)))
		{
			ContinentManager.Instance.ViewRect = mMiniMap.ViewRect;
			mAttackRange.SetBounds(mMiniMap.ViewRect);
		}

		if (pname.Contains(StringTable.Get(-474627190)))
		{
			// A position change re-detects the continent under the camera, moves the pad offset,
			// rebounds the grid and syncs the main scene.
			Vector2 v2 = mMiniMap.GridPosition;
			ShowCellInfo(WorldMap.Current.GetContinentAt((int)v2.x, (int)v2.y));
			mMiniMapPad.SetViewOffset(v2);
			mAttackRange.SetBounds(mMiniMap.ViewRect);
			MainScene.SetMapViewPosition(GetGridPosition());
		}

		if (pname.Contains(StringTable.Get(-474627195)))
		{
			UpdateZoomButtonPosition();
		}

		// Shows the action dialog only when a map cell is selected, after clearing light-dismiss
		// dialogs.
		if (pname.Contains(StringTable.Get(-474627184)) && ContinentManager.Instance.SelectedMapCell != null)
		{
			UIDialog.ClearLightDismissDialogs();
			MapActionDialog.Show(null);
		}
	}

	/// <summary>
	/// Unsubscribes before destroying the parts; the camera's handler is removed while the camera
	/// still exists, and the field is then cleared.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Player.Current.PropertyChanged -= player_PropertyChanged;

		ResourceHelper.DestroyAndClear<ArmyMarkerManager>(ref this.mRenderTextures);
		ResourceHelper.DestroyAndClear<TileMapGrid>(ref this.mAttackRange);
		ResourceHelper.DestroyAndClear<MapViewController>(ref this.mMiniMapPad);

		if (mMiniMap != null)
		{
			mMiniMap.PropertyChanged -= miniMap_PropertyChanged;
			ResourceHelper.DestroyAndClear<MapCameraController>(ref this.mMiniMap);
		}
	}

	private static void ContinentJump_OnClick(GameObject pSender)
	{
		ContinentJumpDialog.Open(Continent.Current);
	}

	private static void CityCurrent_OnChangeActive(GameObject pSender)
	{
		MapObject mapObject = MapObject.FindByIndex(16, 1);
		// Focuses the centre of the player's continent: DisplayX 3 with a dimension of 100 gives x
		// = 350.
		MainScene.FocusTileAt(WorldMap.Current.MapContinent, new Vector2((Player.Current.Continent.DisplayX + 0.5f) * mapObject.Dimension, (Player.Current.Continent.DisplayY + 0.5f) * mapObject.Dimension));
	}

	private void m_ZoomButton_OnChangeActive(object pSender, EventArgs e)
	{
		// While the zoom pad is toggled, the control panel fades out; untoggling fades it back in.
		if (mMiniMapPad.IsToggled())
		{
			mControlPanel.FadeOut();
		}
		else
		{
			mControlPanel.FadeIn();
		}
	}

	#endregion

}
