/*
 * Defines two data records whose fields carry single-letter string keys, two server request types
 * that are each bound to a numeric id and a method name, and a controller that keeps on-screen
 * views in step with a city model. The controller subscribes to the city's property events and
 * building collection events, and to the citizen changes reported by the effects manager. It
 * creates one BuildingView per building id and one ArmyUnitView per unit, and disposes them when
 * the model removes the matching items. It fills the views either at once or one per frame through
 * a coroutine that drives a loading progress value. Update callbacks for the city and the effects
 * are registered only after their views exist, and disposal unregisters them together with the
 * event handlers.
 */
using System;
using System.Collections;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;

public sealed class ProgressRecord {
	[StringKey( "A" )] public long Duration;
	[StringKey( "B" )] public int Category;
	[StringKey( "C" )] public int Quantity;
	[StringKey( "D" )] public int Slot;
	[StringKey( "E" )] public int Tier;
	[StringKey( "F" )] public int Flags;
	/// <summary>
	/// Power and BonusRate return Duration and Category under other names; BonusRate converts the
	/// int to a float.
	/// </summary>
	[Singleton] public long Power { get { return Duration; } }
	[Singleton] public float BonusRate { get { return Category; } }
}

public sealed class BattleReportData {
	
	[StringKey( "A" )] public string Name;
	[StringKey( "B" )] public long Timestamp;
	[StringKey( "C" )] public long Cost;
	[StringKey( "D" )] public long Reward;
	[StringKey( "E" )] public long Elapsed;
	[StringKey( "F" )] public SH.Model.Troop LeadTroop;
	[StringKey( "G" )] public int Level;
	[StringKey( "H" )] public int Count;
	[StringKey( "I" )] public SH.Model.ResourceLoot Loot;
	[StringKey( "J" )] public SH.Model.Troop[] Troops;
}

public sealed class TroopRecordDefinition : ServerRequest<PlayerActionRequest, CityOverviewResponse> {
	/// <summary>
	/// Binds this request type to id 155 and the given method name; the generic arguments fix its
	/// request and response types.
	/// </summary>
	public TroopRecordDefinition() : base( 155, "Trade.dropTradeRoute" ) {
	}
}

public sealed class MapRecordDefinition : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> {
	public MapRecordDefinition() : base( 148, "Salesman.Call" ) {
	}
}

public sealed class CityObjectsController : Mineria.Data.DisposableObject
{
	/// <summary>
	/// When this is null, _FillData builds every view synchronously; otherwise it builds them in a
	/// coroutine that reports progress here.
	/// </summary>
	ILoadingProgress _ldProgress;
	CityBase _city;
	CombatEffectsManager _effects;
	GameObject _parentObject;
	RandomTileBackground _instabilityMap;
	TileMap _placementMap;
	/// <summary>
	/// The view currently marked as selected, kept so it can be deselected when the city's
	/// selection moves elsewhere.
	/// </summary>
	BuildingView _selectedView;

	public CityObjectsController( CityBase city, CombatEffectsManager effects, GameObject go, ILoadingProgress ldProgress, Material mat )
	{
		_parentObject = go;
		_ldProgress = ldProgress;
		_city = city;
		// This runs before the handlers are attached, so anything it raises does not reach this
		// controller.
		_city.OnUpdate();

		_city.PropertyChanged += _OnUpdate;
		_city.buildings.CollectionChanged += _OnBuildingsChanged;
		
		foreach( Building b in (System.Collections.Generic.IEnumerable<Building>)_city.buildings )
		{
			b.StorePosition( b.X, b.Y );
		}
		
		_effects = effects;
		if( _effects != null )
		{
			_effects.RegisterChangeHandler( _OnCitizensChanged );
		}

		// The instability overlay is built only with a material, in Spy state, and when spy
		// level is below 2; its grid is half the city size per side.
		if( mat != null && city.state == CityBase.CityState.Spy && Player.Current.SpyLevel < 2 )
		{
			_instabilityMap = new RandomTileBackground( go.transform, new BitGrid( city.Size / 2, city.Size / 2 ), mat );
		}
		
		_FillData();
	}

	/// <summary>
	/// Building views are keyed by BuildingId and citizen views by the unit object itself; both
	/// lookups make a repeated add of the same item a no-op.
	/// </summary>
	System.Collections.Generic.Dictionary<long, BuildingView> _buildingViews = new System.Collections.Generic.Dictionary<long, BuildingView>();
	System.Collections.Generic.Dictionary<MapUnit, ArmyUnitView> _citizens =
		new System.Collections.Generic.Dictionary<MapUnit, ArmyUnitView>();
	
	public CityBase GetCity() {
		return _city ;
	}

	public System.Collections.Generic.ICollection<BuildingView> GetBuildingViews() {
		return _buildingViews.Values ;
	}

	void _FillData()
	{
		if( _ldProgress == null )
		{
			_Add( (System.Collections.Generic.IList<Building>)_city.buildings );
			
			Mineria.Utils.UpdateManager.RegisterCallback( _city, Mineria.Utils.UpdateManager.UpdateStage.Second );
			
			if( _effects != null )
			{
				_Add( (System.Collections.Generic.IList<MapUnit>)_effects.Citizen );
				Mineria.Utils.UpdateManager.RegisterCallback( _effects, Mineria.Utils.UpdateManager.UpdateStage.Decisecond );
			}
			return ;
		}
		else
		{
			Mineria.Utils.UpdateManager.BeginCoroutine( _FillDataCo() );
			return ;
		}
	}

	System.Collections.IEnumerator _FillDataCo()
	{
		// Progress is split over buildings plus citizens. Example: start at 0.5 with 3 buildings
		// and 1 citizen gives iCount 4, so the steps report 0.5, 0.625, 0.75 and 0.875 before
		// FinishLoading. With no items the loops never run, so there is no division.
		int iCount = _city.buildings.Count + (_effects == null ? 0 : _effects.Citizen.Count);
		float fInitialProgress = _ldProgress.Progress;
		
		for( int i = 0; i < _city.buildings.Count; ++i )
		{
			_Add( _city.buildings[ i ] );
			
			_ldProgress.Progress = fInitialProgress + (1.0f - fInitialProgress) * ((float)i / (float)iCount);
			
			// Yielding null spreads the view creation over frames, one view per frame.
			yield return null;
		}
		
		// The city's once-per-second callback starts only after all building views exist.
		Mineria.Utils.UpdateManager.RegisterCallback( _city, Mineria.Utils.UpdateManager.UpdateStage.Second );
		
		if( _effects != null )
		{
			for( int j = 0; j < _effects.Citizen.Count; ++j )
			{
				_Add( _effects.Citizen[ j ] );
				
				// The citizen index is offset by the building count, so progress continues from
				// where the building loop stopped.
				_ldProgress.Progress = fInitialProgress + (1.0f - fInitialProgress) * ((float)(j + _city.buildings.Count) / (float)iCount);
				
				yield return null;
			}
			
			Mineria.Utils.UpdateManager.RegisterCallback( _effects, Mineria.Utils.UpdateManager.UpdateStage.Decisecond );
		}
		
		_ldProgress.FinishLoading();
	}	
	
	/// <summary>
	/// Only Add and Remove are handled for citizens; any other action leaves the views unchanged.
	/// </summary>
	void _OnCitizensChanged( object sender, CollectionChangedEventArgs e )
	{
		switch( e.Action )
		{
		case NotifyCollectionChangedAction.Add : _Add( e.NewItems as System.Collections.Generic.IList<MapUnit> ); break;
		case NotifyCollectionChangedAction.Remove : _Remove( e.OldItems as System.Collections.Generic.IList<MapUnit> ); break;
		}
	}

	/// <summary>
	/// Detaches the update callbacks and event handlers, disposes every view, nulls both
	/// dictionaries and destroys the placement and instability overlays; each step is guarded, so
	/// calling it after partial teardown is harmless.
	/// </summary>
	protected override void _DisposeInternal()
	{
		if( _city != null )
		{
			Mineria.Utils.UpdateManager.UnregisterCallback( _city, Mineria.Utils.UpdateManager.UpdateStage.Second );
			
			_city.buildings.CollectionChanged -= _OnBuildingsChanged;
			_city.PropertyChanged -= _OnUpdate;
			_city = null;
		}
		
		if( _effects != null )
		{
			Mineria.Utils.UpdateManager.UnregisterCallback( _effects, Mineria.Utils.UpdateManager.UpdateStage.Decisecond );
			
			_effects.UnregisterChangeHandler( _OnCitizensChanged );
			_effects = null;
		}
		
		if( _buildingViews != null )
		{
			foreach( BuildingView _view in _buildingViews.Values )
			{
				_view.Dispose();
			}
			
			_buildingViews.Clear();
			_buildingViews = null;
		}
		
		if( _citizens != null ) {
			foreach( ArmyUnitView tmp in _citizens.Values ) {
				tmp.Dispose();
			}
			
			_citizens.Clear();
			_citizens = null;
		}
		
		ResourceHelper.DestroyAndClear( ref _instabilityMap );
		ResourceHelper.DestroyAndClear( ref _placementMap );
	}

	void _OnUpdate( object sender, System.ComponentModel.PropertyChangedEventArgs e )
	{
		// Each property name is tested separately, so one notification can update both the
		// selection and the placement overlay.
		PropertyNameCollection _p = new PropertyNameCollection(e);
		
		if( _p.Contains( "SelectedBuilding" ) )
		{
			_UpdateSelection();
			
			// The building dialog opens only outside layout mode and only for a building whose
			// State is not -1; light-dismiss dialogs are cleared first.
			if( !_city.IsLayoutMode && _city.SelectedBuilding != null && _city.SelectedBuilding.State != -1L )
			{
				UIDialog.ClearLightDismissDialogs();
				BuildingDialog.OpenBuildingDialog( _city, _city.SelectedBuilding );
			}
		}
		
		if( _p.Contains( "IsMovingBuilding" ) )
		{
			_UpdateTileMap();
		}
	}
	
	void _UpdateTileMap()
	{
		// The overlay is rebuilt only in the Normal or Protected states; in any other state an
		// existing overlay stays as it is.
		if( _city.state == CityBase.CityState.Normal || _city.state == CityBase.CityState.Protected )
		{
			// The old overlay is always destroyed first, so when moving stops no overlay remains.
			ResourceHelper.DestroyAndClear( ref _placementMap );
			
			if( _city.IsMovingBuilding )
			{
				_placementMap = new TileMap( _parentObject.transform, GameViewHelper.SharedMaterial, 4, 4,
					                        _city.Size / 2, _city.Size / 2,
					                        ScreenGeometry.tileSize * 2f,
					                        ScreenGeometry.tileSize * 2f );
				
				foreach( Building b in (System.Collections.Generic.IEnumerable<Building>)_city.buildings )
				{
					if( _city.SelectedBuilding != b )
					{
						// Overlay tiles are half the city resolution per side. Example: footprint
						// Price 4 gives size 2; with city Size 40 and X 10, x = (10 + 20 - 2) / 2
						// = 14, so tiles 14 and 15 are marked.
						int size = b.Info.Footprint.Price / 2;
						int x = (int)((b.X + _city.Size / 2 - size) / 2L);
						int y = (int)((b.Y + _city.Size / 2 - size) / 2L);
						
						for( int i = 0; i < size; ++i )
						{
							for( int j = 0; j < size; ++j )
							{
								// Footprints that fall partly outside the overlay are clipped tile
								// by tile.
								if( 0 <= x + i && x + i < _placementMap.Width && 0 <= y + j && y + j < _placementMap.Height )
								{
									// Every tile under another building gets TileID 5; the
									// selected building is skipped, so its own footprint is not
									// marked.
									_placementMap.Tiles[ x + i, y + j ] = new Tile() { TileID = 5 };
								}
							}
						}
					}
				}
				
				_placementMap.UpdateTileMap();
				_placementMap.TileObject.GetComponent<Renderer>().sortingLayerName = "Overlay";
				_placementMap.TileObject.transform.localPosition = Vector3.zero;
			}
		}
	}

	void _UpdateSelection()
	{
		// The old view is deselected only when it no longer shows the selected building, so
		// reselecting the same one keeps it selected.
		if( _selectedView != null && _selectedView.GetBuilding() != _city.SelectedBuilding )
		{
			_selectedView.SetSelected( false );
			_selectedView = null;
		}
		
		// A selected building that has no view yet ends up with nothing highlighted.
		if( _city.SelectedBuilding != null && _buildingViews.ContainsKey( _city.SelectedBuilding.BuildingId ) )
		{
			_selectedView = _buildingViews[ _city.SelectedBuilding.BuildingId ];
			_selectedView.SetSelected( true );
		}
	}

	void _Add( System.Collections.Generic.IList<Building> buildings )
	{
		foreach( Building _building in buildings ) {
			_Add( _building );
		}
	}

	void _Add( Building building )
	{
		if( ! _buildingViews.ContainsKey( building.BuildingId ) )
		{
			BuildingView _object = 
				new BuildingView( building, _city, _parentObject.transform, GetBuildingViews() );
			_buildingViews.Add( building.BuildingId, _object );
		}
	}

	void _Remove( System.Collections.Generic.IList<Building> buildings )
	{
		foreach( Building _building in buildings )
		{
			if( _buildingViews.ContainsKey( _building.BuildingId ) )
			{
				BuildingView _view = _buildingViews[ _building.BuildingId ];
				_buildingViews.Remove( _building.BuildingId );
				
				// If the removed building was the selected one, the city's selection is cleared
				// before the view goes away.
				if( _city.SelectedBuilding == _view.GetBuilding() )
				{
					_city.SelectedBuilding = null;
				}
				
				// Destroyed buildings play an effect and a sound before their view is disposed.
				if( _building.IsDestroyed )
				{
					_view.SpawnEffect( "BuildingDestroyed" );
					Mineria.Audio.AudioManager.PlaySound( "building_destroyed" );
				}
				
				_view.Dispose();
			}
		}
	}

	void _OnBuildingsChanged( object sender, CollectionChangedEventArgs e )
	{
		switch( e.Action )
		{
		case NotifyCollectionChangedAction.Add : _Add( e.NewItems as System.Collections.Generic.IList<Building> ); break;
		case NotifyCollectionChangedAction.Remove : _Remove( e.OldItems as System.Collections.Generic.IList<Building> ); break;
		// Replace runs as a remove followed by an add, so a building that keeps its id still gets
		// a fresh view.
		case NotifyCollectionChangedAction.Replace :
			_Remove( e.OldItems as System.Collections.Generic.IList<Building> );
			_Add( e.NewItems as System.Collections.Generic.IList<Building> );
			break;
		}
	}
	
	void _Add( System.Collections.Generic.IList<MapUnit> units )
	{
		foreach( MapUnit _unit in units )
		{
			_Add( _unit );
		}
	}
	
	void _Add( MapUnit unit )
	{
		if( ! _citizens.ContainsKey( unit ) )
		{
			// Each citizen view is offset 1.5 tile sizes against the camera's forward direction.
			ArmyUnitView tmp = new ArmyUnitView( unit, _parentObject.transform, null, GameViewHelper.GetCameraForward() * ScreenGeometry.tileSize * -1.5f, false );
			_citizens.Add( unit, tmp );
		}
	}	

	void _Remove( System.Collections.Generic.IList<MapUnit> units )
	{
		foreach( MapUnit _unit in units )
		{
			if( _citizens.ContainsKey( _unit ) )
			{
				ArmyUnitView tmp = _citizens[ _unit ];
				_citizens.Remove( _unit );
				tmp.Dispose();
			}
		}
	}
}
