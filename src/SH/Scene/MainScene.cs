/*
 * Drives the main game scene, switching between a city view and a world map view, binding the
 * top-level buttons and badge counters, and raising alerts when armies head for the player. Start
 * picks one of two setups: the full interface when a player exists outside a tutorial continent,
 * otherwise a reduced tutorial setup. When a loading screen is visible, the final steps wait for
 * FinishLoading; otherwise they run at the end of setup. A static instance lets static helpers
 * steer the map from elsewhere, and each helper does nothing while no scene is live. A static
 * pending view carries the city or map mode and position across a scene reload, so CompleteStartup
 * can restore it.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Audio;
using Mineria.Data;
using Mineria.Network;
using System;
using System.ComponentModel;
using SH.Model;
using SH.Controller;
namespace SH.Scene
{
	public sealed partial class MainScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress
	{
		/// <summary>
		/// Hint strings a caller can attach to the pending view through SetPendingView; this class
		/// only stores the hint on the view and never reads it back.
		/// </summary>
		public const string VIEW_HINT_SHOP = "Shop";
		public const string VIEW_HINT_GUILD_CHAT = "Guild.Chat";
		public const string VIEW_HINT_REPORT_ALL = "Report.All";
		public const string VIEW_HINT_REPORT_ATTACK = "Report.Attack";
		public const string VIEW_HINT_REPORT_DEFENSE = "Report.Defense";
		public const string VIEW_HINT_REPORT_SPY = "Report.Spy";
		public const string VIEW_HINT_REPORT_STARRED = "Report.Starred";

		/// <summary>
		/// Scene objects set in the inspector; the setup methods hand them to the city scene and
		/// map controller, and GridTile becomes the shared material of GameViewHelper.
		/// </summary>
		public GameObject CityRoot;
		public GameObject CityCamera;
		public GameObject MapRoot;
		public GameObject MapCamera;
		public Material MapHomelandTile;
		public Material MapWarzoneTile;
		public Material GridTile;
		public Material CityGridOverlay;

		protected override void Start( )
		{
			base.Start( );
			{
				// The static instance is published right after the base start, so static helpers
				// can reach this scene from here on.
				instance = this;
				mSceneState = new SceneState( );
			}
			{
				GameViewHelper.SharedMaterial = GridTile;
				GameViewHelper.SetRootObject( this.FindChildByName( StringTable.Get( -474689908 ) ) );
				// The scene state is the startup action; its Refresh stores the current view in
				// sPendingView and navigates back to this scene.
				GameViewHelper.SetStartupAction( mSceneState );
			}
			// A missing player also takes the tutorial path, so the full interface is built only
			// for a player whose continent is not a tutorial one.
			if (( Player.Current != null ) && ( Player.Current.Continent.IsTutorial == false ))
			{
				SetupUI( );
				StartMainView( );
				Player.Current.CheckCrossKingdomTeleport( );
			}
			else
			{
				SetupTutorial( );
			}
		}

		private void StartMainView( )
		{
			// Attribution is sent only while the player is not marked as reported and the data is
			// neither null nor empty; the data travels in the Region field of the request.
			if (Player.Current.IsAttributionReported == false)
			{
				string attribution = AppsFlyerController.AttributionData;
				if (string.IsNullOrEmpty( attribution ) == false)
				{
					ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new TalentWindow( ).WithRequest( new PlayerActionRequest( )
					{
						Region = attribution
					} );

					// Only the deferred handler is registered here. The flag bit is set in
					// ReportAttributionCallback, and only when the response counts as a success.
					request.SetDeferredHandler( ReportAttributionCallback );
				}
			}
		}

		private void SetupUI( )
		{
			{
				// This block only triggers refreshes and requests; none of their results is
				// awaited before the widgets below are bound.
				Player.Current.RequestStatsRefresh( );
				// A relocation token is used only when the main city hall level is strictly
				// greater than the MaxSelectedUnits setting; equal values do not trigger it.
				if (Player.Current.MainCity.CityHall.Level > GameSettings2.Current.MaxSelectedUnits)
					Player.Current.UseRelocationToken( );
				// Both chat lists are emptied before the chat history request is sent.
				ChatMessage.WorldChat.Clear( );
				ChatMessage.GuildChatOrigin.Clear( );
				new ChatHistoryRequest2( ).WithRequest(
					new SettingsRequest( )
					{
						Value = Player.Current.FactionRecruitChannel,
						Enabled = true
					} );

				if (Player.Current.CurrentGuild != null)
					Player.Current.CurrentGuild.LoadConstructionContributionInfos( true );

				ContinentManager.Instance.Refresh( );
				LoginRequest loginRequest = new LoginRequest( ) { IsSilent = true };
				loginRequest.WithRequest( new SettingsRequest( ) { Enabled = true } );
				EventStatCache.Instance.RequestData( );
			}
			// Every widget below is found under the same main root, and each badge counter wraps a
			// child with the same second name under its own button.
			GameObject mainRoot = this.FindChildByName( StringTable.Get( -474627968 ) );
			mCityPanel = new CityPanel( Player.Current, mainRoot );
			mMenuIndicator = new BadgeCounter( mainRoot.GetChild( StringTable.Get( -474697594 ), StringTable.Get( -474635757 ) ) );
			mLordIndicator = new BadgeCounter( mainRoot.GetChild( StringTable.Get( -474674257 ), StringTable.Get( -474635757 ) ) );
			mItemIndicator = new BadgeCounter( mainRoot.GetChild( StringTable.Get( -474634626 ), StringTable.Get( -474635757 ) ) );
			mQuestIndicator = new BadgeCounter( mainRoot.GetChild( StringTable.Get( -474697580 ), StringTable.Get( -474635757 ) ) );
			mEventIndicator = new BadgeCounter( mainRoot.GetChild( StringTable.Get( -474697349 ), StringTable.Get( -474635757 ) ) );
			mArmyProgress = new ArmyProgressBar( this.GetChild( StringTable.Get( -474697394 ) ) );
			mInvading = this.GetChild( StringTable.Get( -474674166 ) );
			mItemButton = mainRoot.GetChild( StringTable.Get( -474634626 ) );
			mItemButton.GetEventListener( ).onClick = OnItemClick;
			mLordButton = mainRoot.GetChild( StringTable.Get( -474674257 ) );
			mLordButton.GetEventListener( ).onClick = OnLordClick;
			mQuestButton = mainRoot.GetChild( StringTable.Get( -474697580 ) );
			mQuestButton.GetEventListener( ).onClick = OnQuestClick;
			mEventButton = mainRoot.GetChild( StringTable.Get( -474697349 ) );
			mEventButton.GetEventListener( ).onClick = OnEventClick;
			// The event button and its banner exist only when events are enabled in settings;
			// otherwise mEventBanner stays null.
			mEventButton.SetActive( GameSettings2.Current.EnableEvent );
			if (GameSettings2.Current.EnableEvent)
				mEventBanner = new EventBanner( mEventButton );
			this.GetEventListener( StringTable.Get( -474697594 ) ).onClick = OnMenuClick;
			mHomelandButton = mainRoot.GetChild( StringTable.Get( -474674582 ) );
			mHomelandButton.GetEventListener( ).onClick = OnLocateHomeland;
			mCityButton = mainRoot.GetChild( StringTable.Get( -474673046 ) );
			mCityButton.GetEventListener( ).onClick = OnCityClick;
			mJailButton = mainRoot.GetChild( StringTable.Get( -474697392 ) );
			mJailButton.GetEventListener( ).onClick = OnJailClick;
			mainRoot.GetChild( StringTable.Get( -474626988 ), StringTable.Get( -474697435 ) ).GetEventListener( ).onClick = OnHomelandClick;
			mainRoot.GetChild( StringTable.Get( -474626988 ), StringTable.Get( -474697457 ) ).GetEventListener( ).onClick = OnWorldMapClick;
			// The city scene gets this scene as its loading-progress target only while the loading
			// screen shows; otherwise it gets null.
			mRootScene = new CityScene( CityRoot, CityCamera, gameObject, CityGridOverlay, IsLoadingVisible ? this : null );
			mMapScene = new MapController( MapRoot, MapCamera, MapHomelandTile, MapWarzoneTile, gameObject );
			// These subscriptions are removed in _DisposeInternal, and every count handler funnels
			// into the parameterless UpdateDataCount.
			Player.Current.PropertyChanged += UpdateData;
			Player.Current.Counts.PropertyChanged += UpdateDataCount;
			ResourceStock.Current.AddListener( UpdateDataCount );

			// Badges and the quest button are set once here rather than waiting for the first
			// change event.
			UpdateDataCount( );
			UpdateQuestButton( );

			WidgetLayoutHelper.SetAnchorUpdateMode( gameObject, UIRect.AnchorUpdate.OnEnable );

			AudioManager.PlayMusic( StringTable.Get( -474647454 ) );

			// The field is passed by ref, which lets the helper clear it after releasing any model
			// variant held from before.
			ResourceHelper.DestroyAndClear( ref mModelVariant );

			mCityPanel.GetContent( ).GetEventListener( ).onClick = OnInvadingClick;

			mGuildChatPreview = new GuildChatPreview( mainRoot.GetChild( StringTable.Get( -474646783 ), StringTable.Get( -474697450 ) ) );
			Player.Current.Report.InvadingArmies.CollectionChanged += OnInvadingArmiesChanged;
			// With a loading screen up, CompleteStartup is deferred to FinishLoading, so pending
			// transactions and a pending view are handled only after loading ends.
			if (IsLoadingVisible == false)
			{
				CompleteStartup( );
			}
		}

		private void CompleteStartup( )
		{
			PendingTransactionChecker.CheckPendingTransactions( );
			// Consumes the pending view once: a stored map view (mode 1) moves the map to the
			// stored position and enters the map, any other mode stays in the city, and the field
			// is cleared either way so a later start does not replay it.
			if (sPendingView != null)
			{
				if (sPendingView.Mode == 1)
				{
					instance.mMapScene.SetGridPosition( sPendingView.Position );
					instance.GoIntoMap( );
				}
				sPendingView = null;
			}
		}

		private void OnMenuDialogClosed( UIDialog sender )
		{
			// The menu dialog can close after this scene is disposed; the flag keeps the badge
			// refresh from running then.
			if (!_isDisposed)
			{
				UpdateDataCount( );
			}
		}

		protected override void _DisposeInternal( )
		{
			// Clearing the instance first turns every static helper into a no-op from here on.
			instance = null;

			// Player handlers are removed only while a player still exists, but the ResourceStock
			// listener is removed in every case.
			if (Player.Current != null)
			{
				Player.Current.PropertyChanged -= UpdateData;
				Player.Current.Counts.PropertyChanged -= UpdateDataCount;
				Player.Current.Report.InvadingArmies.CollectionChanged -= OnInvadingArmiesChanged;
			}
			ResourceStock.Current.RemoveListener( UpdateDataCount );
			ResourceHelper.DestroyAndClear( ref mEventBanner );
			ResourceHelper.DestroyAndClear( ref mArmyProgress );
			ResourceHelper.DestroyAndClear( ref mGuildChatPreview );
			ResourceHelper.DestroyAndClear( ref mModelVariant );
			ResourceHelper.DestroyAndClear( ref mMenuIndicator );
			ResourceHelper.DestroyAndClear( ref mLordIndicator );
			ResourceHelper.DestroyAndClear( ref mItemIndicator );
			ResourceHelper.DestroyAndClear( ref mEventIndicator );
			ResourceHelper.DestroyAndClear( ref mCityPanel );
			ResourceHelper.DestroyAndClear( ref mRootScene );
			ResourceHelper.DestroyAndClear( ref mMapScene );

			base._DisposeInternal( );
		}

		private void UpdateDataCount( )
		{
			// Each badge is null-checked because the tutorial setup never creates them; the lord
			// badge counts resource stock in the main city and the item badge counts inventory
			// items.
			if (mMenuIndicator != null)
				mMenuIndicator.SetBadgeCount( Player.Current.Counts.TotalCount );
			if (mLordIndicator != null)
				mLordIndicator.SetBadgeCount( ResourceStock.Current.GetTotalCount( Player.Current.MainCity ) );
			if (mItemIndicator != null)
				mItemIndicator.SetBadgeCount( ResourceStock.Current.CountInventoryItems( Player.Current ) );
			if (mQuestIndicator != null)
				mQuestIndicator.SetBadgeCount( Player.Current.Counts.QuestCount );
			if (mEventIndicator != null)
				mEventIndicator.SetBadgeCount( Player.Current.Counts.EventCount );
		}

		/// <summary>
		/// The two overloads adapt the parameterless refresh to the property-change and plain event
		/// handler signatures, so one method serves every subscription.
		/// </summary>
		private void UpdateDataCount( object sender, PropertyChangedEventArgs e )
		{
			UpdateDataCount( );
		}

		private void UpdateDataCount( object sender, EventArgs e )
		{
			UpdateDataCount( );
		}

		private void UpdateData( object sender, PropertyChangedEventArgs e )
		{
			PropertyNameCollection names = new PropertyNameCollection( e );
			// The quest button is refreshed only when the change names one particular property and
			// the city view is active; on the map, GoIntoMap keeps that button hidden.
			if (names.Contains( StringTable.Get( -474671756 ) ) && mRootScene != null && mRootScene.IsActive( ))
				UpdateQuestButton( );
		}

		private void OnInvadingArmiesChanged( object sender, CollectionChangedEventArgs e )
		{
			// The panel content shows when any army is invading, while the mInvading marker shows
			// only if at least one of them is not a spy; for example, two spies alone show the
			// panel but not the marker.
			mCityPanel.GetContent( ).SetActive( Player.Current.Report.InvadingArmies.Count > 0 );

			bool isThereButNotSpy = false;
			foreach (Army army in Player.Current.Report.InvadingArmies.Values)
			{
				if (army.IsSpy == false)
				{
					isThereButNotSpy = true;
					break;
				}
			}
			mInvading.SetActive( isThereButNotSpy );

			// Only additions raise a message, and at most one per change, because the loop stops
			// at the first new army whose target is set. A target owned by the player gives a
			// message with its name that opens the invading list; any other target gives one with
			// coordinates that focuses the army on the map.
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				for (int i = 0; i < e.NewItems.Count; i++)
				{
					// A fresh context per army captures that army for the dialog callback.
					ArmyAlertContext context = new ArmyAlertContext( );
					context.TargetArmy = e.NewItems[ i ] as Army;
					if (context.TargetArmy != null && context.TargetArmy.Target != null)
					{
						if (context.TargetArmy.Target.IsOwnedBy( Player.Current ))
						{
							MessageDialog2.ShowMessageWithCallback( TextHelper.FormatLocalized( StringTable.Get( -474674151 ), new object[ ] { context.TargetArmy.Target.NameWithRegion } ), context.OpenAttackAlert );
						}
						else
						{
							MessageDialog2.ShowMessageWithCallback( TextHelper.FormatLocalized( StringTable.Get( -474679459 ), new object[ ] { context.TargetArmy.Target.Coords } ), context.OpenSpyAlert );
						}
						break;
					}
				}
			}
		}

		internal void RefreshCurrentView( )
		{
			GoIntoCity( );
		}

		private void UpdateQuestButton( )
		{
			{
				if (mQuestButton != null)
					mQuestButton.SetActive( ( Player.Current != null ) && ( Player.Current.HasQuests ) );
			}
		}

		private void GoIntoCity( )
		{
			// Open dialogs are cleared before the switch; the city view records mode 0, which
			// CompleteStartup treats as staying in the city.
			UIDialog.ClearAllDialogs( );

			mMapScene.SetVisible( false );

			mHomelandButton.SetActive( true );
			mJailButton.SetActive( false );

			mRootScene.IsActive( true );
			mCityButton.SetActive( false );
			mLordButton.SetActive( true );
			mItemButton.SetActive( true );
			// The event button follows the settings flag again because GoIntoMap hides it.
			mEventButton.SetActive( GameSettings2.Current.EnableEvent );

			UpdateQuestButton( );

			mSceneState.View.Mode = 0;
			mCityPanel.SetGuildMode( false );
			mCityPanel.OnUpdate( );
			AudioManager.PlayMusic( StringTable.Get( -474647454 ) );
		}

		private void GoIntoMap( )
		{
			// Entering the map also flushes the dialog manager before clearing dialogs, which the
			// city path does not do.
			DialogManager.GetInstance( ).Flush( );
			UIDialog.ClearAllDialogs( );

			mRootScene.IsActive( false );
			mCityButton.SetActive( true );
			mMapScene.SetVisible( true );
			mHomelandButton.SetActive( false );
			mJailButton.SetActive( true );
			mLordButton.SetActive( false );
			mItemButton.SetActive( false );
			mQuestButton.SetActive( false );
			mEventButton.SetActive( false );

			// Mode 1 is the value CompleteStartup checks to return to the map after a reload.
			mSceneState.View.Mode = 1;
			mCityPanel.SetGuildMode( true );
			mCityPanel.OnUpdate( );
			AudioManager.PlayMusic( StringTable.Get( -474674786 ) );
		}

		private void SetupTutorial( )
		{
			TrackingEvent.TrackEvent( StringTable.Get( -474697235 ) );

			// The tutorial builds only the progress bar, city panel and both scenes, with no
			// buttons, badges or subscriptions, so those fields stay null.
			GameObject mainRoot = this.FindChildByName( StringTable.Get( -474627968 ) );

			mArmyProgress = new ArmyProgressBar( this.GetChild( StringTable.Get( -474697394 ) ) );
			mCityPanel = new CityPanel( Player.Current, mainRoot );

			mRootScene = new CityScene( CityRoot, CityCamera, gameObject, CityGridOverlay, IsLoadingVisible ? this : null );
			mMapScene = new MapController( MapRoot, MapCamera, MapHomelandTile, MapWarzoneTile, gameObject );

			// A tutorial start discards any pending view; the tutorial dialog opens now, or from
			// FinishLoading when a loading screen is showing.
			sPendingView = null;
			if (IsLoadingVisible == false)
			{
				TutorialDialog.Create( mRootScene, mMapScene, mainRoot );
			}
		}

		#region UIEVent
		public static Vector2 GetMapPosition( )
		{
			// Returns (-1, -1) when no scene or map controller exists.
			Vector2 pos = Vector2.one * ( -1 );
			if (instance != null && instance.mMapScene != null)
			{
				pos = instance.mMapScene.GetGridPosition( );
			}
			return pos;
		}

		public static bool IsCityViewActive( )
		{
			return instance != null && instance.mRootScene != null && instance.mRootScene.IsActive( );
		}

		public static bool IsMapInteractive( )
		{
			// This pair reports and sets whether the map shows its attack area, and the following
			// pair does the same for the teleport area; without a live map the getters return
			// false and the setters do nothing.
			bool isPicked = false;

			if (instance != null && instance.mMapScene != null)
			{
				isPicked = instance.mMapScene.IsAttackAreaShown( );
			}

			return isPicked;
		}

		public static void SetMapInteractive( bool picked )
		{
			if (instance != null && instance.mMapScene != null)
			{
				instance.mMapScene.SetShowAttackArea( picked );
			}
		}

		public static bool IsMapFollowing( )
		{
			bool isPicked = false;

			if (instance != null && instance.mMapScene != null)
			{
				isPicked = instance.mMapScene.IsTeleportAreaShown( );
			}

			return isPicked;
		}

		public static void SetMapFollowing( bool picked )
		{
			if (instance != null && instance.mMapScene != null)
			{
				instance.mMapScene.SetShowTeleportArea( picked );
			}
		}

		public static void SetMapAutoScroll( bool value )
		{
			if (instance != null && instance.mMapScene != null)
			{
				instance.mMapScene.Refresh( value );
			}
		}

		public static void FocusTileAt( Continent continent, Vector2 location )
		{
			if (instance != null && instance.mMapScene != null)
			{
				// Converts the continent-local location to a map grid position, moves the map
				// there and switches to map view, which also clears open dialogs.
				instance.mMapScene.SetGridPosition( continent.ToWorldPosition( location ) );
				instance.GoIntoMap( );
			}
		}

		/// <summary>
		/// Focuses the tile packed as x in the high and y in the low 32 bits.
		/// </summary>
		public static void IntoScene( long cell )
		{
			// For example, cell = (5L << 32) | 7 gives x = 5 from the shift and y = 7 from the
			// cast to int, which keeps only the low 32 bits as a signed value.
			FocusTileAt( Player.Current.Continent, new Vector2( (float)(int)( cell >> 32 ), (float)(int)cell ) );
		}

		public static void FocusArmy( Army army )
		{
			if (instance != null && instance.mMapScene != null)
			{
				// The army is shown first, and the view switches only when the map is hidden, so
				// an open map keeps its dialogs.
				instance.mMapScene.ShowArmy( army );
				if (!instance.mMapScene.IsShown( ))
				{
					instance.GoIntoMap( );
				}
			}
		}

		public static void ToggleTileAt( Continent continent, Vector2 location )
		{
			if (instance != null && instance.mMapScene != null)
			{
				// When the map is already shown, only the position moves; otherwise FocusTileAt
				// also enters the map.
				if (instance.mMapScene.IsShown( ))
				{
					instance.mMapScene.SetGridPosition( continent.ToWorldPosition( location ) );
				}
				else
				{
					FocusTileAt( continent, location );
				}
			}
		}

		public static void SetMapViewPosition( Vector2 view )
		{
			if (instance != null && instance.mSceneState != null)
			{
				// Writes the current view's position, which SceneState.Refresh and SetPendingView
				// carry into a reload.
				instance.mSceneState.View.Position = view;
			}
		}

		public static void SelectTileAtPoint( Vector2 view )
		{
			if (instance != null)
			{
				// The point is recorded as the world map return position only when it lies on a
				// continent that is not a system continent; OnWorldMapClick reopens the map there.
				Continent c = WorldMap.Current.GetContinentAt( (int)view.x, (int)view.y );
				if (( c != null ) && !c.IsSystem)
					instance.mapViewPos = view;
			}
		}

		public static void SetPendingView( string hint )
		{
			if (instance != null)
			{
				// Stores a reference to the live view rather than a copy, so setting Hint also
				// changes mSceneState.View, and later view changes reach the pending view.
				sPendingView = instance.mSceneState.View;
				sPendingView.Hint = hint;
			}
		}

		protected SH.GUI.Control.FullScreenEffect GetFullScreenEffectView( )
		{
			// The effect view is looked up once with FindObjectOfType and cached; a lookup that
			// finds nothing is repeated on the next call.
			if (mFullScreenEffect == null)
			{
				mFullScreenEffect = FindObjectOfType<SH.GUI.Control.FullScreenEffect>( );
			}
			return mFullScreenEffect;
		}

		public UIDialog.FullScreenEffect Effect
		{
			get
			{
				return GetFullScreenEffectView( ).Effect;
			}
			set
			{
				GetFullScreenEffectView( ).Effect = value;
				// The setter mirrors the effect onto the map controller when one exists.
				if (mMapScene != null)
				{
					mMapScene.Effect = value;
				}
			}
		}

		#endregion

		#region ILoadingProgress Members

		public void FinishLoading( )
		{
			// Hides the loading screen, then runs the step deferred at setup: CompleteStartup for
			// a normal player, or the tutorial dialog otherwise.
			HideLoading( );

			if (( Player.Current != null ) && ( Player.Current.Continent.IsTutorial == false ))
			{
				CompleteStartup( );
			}
			else
			{
				TutorialDialog.Create( mRootScene, mMapScene, this.FindChildByName( StringTable.Get( -474627968 ) ) );
			}
		}

		public float Progress
		{
			get
			{
				// The loading bar is looked up on each access; without one, the getters return 0
				// and the setters do nothing.
				SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
				return ( bar != null ) ? bar.Progress : 0f;
			}
			set
			{
				SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
				if (( bar != null ))
					bar.Progress = value;
			}
		}

		public float Target
		{
			get
			{
				SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
				return ( bar != null ) ? bar.Target : 0f;
			}
			set
			{
				SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
				if (( bar != null ))
					bar.Target = value;
			}
		}

		#endregion

		#region UI Click
		private static void ReportAttributionCallback( CityOverviewResponse response, ManagedSocket socket )
		{
			if (BaseResponse.SUCCESS( response ))
			{
				// Sets one flag bit with OR, leaving the other bits of UserFlag as they were.
				Player.Current.UserFlag |= 67108864;
			}
		}

		static void OnItemClick( GameObject go )
		{
			ItemCategoryDialog.ShowFullScreen( );
		}

		void OnLordClick( GameObject go )
		{
			// Passes one of two fixed mode values to the lord dialog, depending on whether the
			// city view is active.
			int mode = mRootScene.IsActive( ) ? 255 : 248;
			LordActionDialog.ShowFullScreen( mode, null );
		}

		static void OnQuestClick( GameObject go )
		{
			QuestDialog.OpenInFullScreen( );
		}

		static void OnEventClick( GameObject go )
		{
			EventsDialog.ShowDefault( );
		}

		void OnMenuClick( GameObject go )
		{
			// Subscribing to the close makes the badges recount once the menu is dismissed.
			MainMenuDialog2.Show( ).OnDialogClosed += OnMenuDialogClosed;
		}

		static void OnLocateHomeland( GameObject go )
		{
			// Focuses the main city's tile on its own continent and switches to the map.
			FocusTileAt( Player.Current.MainCity.Continent, new Vector2( (float)Player.Current.MainCity.PosX, (float)Player.Current.MainCity.PosY ) );
		}

		void OnCityClick( GameObject go )
		{
			GoIntoCity( );
			// After returning to the city, the hidden map is recentred on the main city.
			mMapScene.SetGridPosition( Player.Current.MainCity.MapLocation );
		}

		static void OnJailClick( GameObject v )
		{
			// Saves the current map position as the return point, then focuses the centre of the
			// player's continent on the map continent; for example, DisplayX 2, DisplayY 3 and a
			// zone Dimension of 100 give (250, 350).
			MapObject zone = MapObject.FindByIndex( 16, 1 );
			SelectTileAtPoint( GetMapPosition( ) );
			FocusTileAt( WorldMap.Current.MapContinent, new Vector2( ( Player.Current.Continent.DisplayX + 0.5f ) * zone.Dimension, ( Player.Current.Continent.DisplayY + 0.5f ) * zone.Dimension ) );
		}

		void OnHomelandClick( GameObject go )
		{
			// Takes the same steps as OnCityClick.
			GoIntoCity( );
			mMapScene.SetGridPosition( Player.Current.MainCity.MapLocation );
		}

		void OnWorldMapClick( GameObject go )
		{
			// Reopens the map at the last point recorded by SelectTileAtPoint, which is the zero
			// vector before anything is recorded.
			mMapScene.SetGridPosition( mapViewPos );
			GoIntoMap( );
		}

		static void OnInvadingClick( GameObject go )
		{
			InvadingArmiesDialog.ShowInvadingArmies( Player.Current );
		}

		#endregion

		/// <summary>
		/// These fields are set in SetupUI or SetupTutorial; the tutorial path leaves the button,
		/// badge, banner, chat preview and mInvading fields null.
		/// </summary>
		CityScene mRootScene;
		MapController mMapScene;
		SceneState mSceneState;
		ModelVariant mModelVariant;
		GameObject mInvading;
		ArmyProgressBar mArmyProgress;
		/// <summary>
		/// Being static, a pending view outlives the scene and is read by the next MainScene's
		/// CompleteStartup.
		/// </summary>
		static ViewState sPendingView;
		/// <summary>
		/// The single live scene used by the static helpers, set in Start and cleared in
		/// _DisposeInternal.
		/// </summary>
		static MainScene instance;
		SH.GUI.Control.FullScreenEffect mFullScreenEffect;
		GameObject mCityButton;
		GameObject mHomelandButton;
		GameObject mLordButton;
		GameObject mItemButton;
		GameObject mQuestButton;
		GameObject mJailButton;
		GameObject mEventButton;
		CityPanel mCityPanel;
		BadgeCounter mMenuIndicator, mLordIndicator, mItemIndicator, mQuestIndicator, mEventIndicator;
		GuildChatPreview mGuildChatPreview;
		Vector2 mapViewPos;
		EventBanner mEventBanner;

		private sealed partial class ArmyAlertContext
		{
			/// <summary>
			/// Holds one army for a dialog callback: the attack callback opens the invading list,
			/// and the spy callback focuses this army on the map.
			/// </summary>
			internal Army TargetArmy;

			internal void OpenAttackAlert( )
			{
				InvadingArmiesDialog.ShowInvadingArmies( Player.Current );
			}

			internal void OpenSpyAlert( )
			{
				FocusArmy( TargetArmy );
			}
		}

		private sealed class SceneState : IRefreshable2
		{
			/// <summary>
			/// Holds the current mode and position, updated by GoIntoCity, GoIntoMap and
			/// SetMapViewPosition.
			/// </summary>
			public ViewState View;

			public SceneState( )
			{
				View = new ViewState( );
			}

			/// <summary>
			/// Returns to the main scene, which restores this view when it completes its start.
			/// </summary>
			public void Refresh( )
			{
				sPendingView = View;
				Mineria.GUI.SceneManager.NavigateTo( Constants.SCENE_NAME_MAIN );
			}
		}

		private sealed class ViewState
		{
			/// <summary>
			/// Set to 0 by GoIntoCity and to 1 by GoIntoMap; only 1 changes what CompleteStartup
			/// does.
			/// </summary>
			public int Mode;
			public Vector2 Position;
			public string Hint;
		}
	}

}
