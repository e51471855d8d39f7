using Mineria.Data;
using Mineria.Network;
using UnityEngine;

/// <summary>
/// Connects to the game server, logs in and loads the player and the game data, reporting its
/// progress and then whether it succeeded.
/// </summary>
public sealed class StartupController : DisposableObject
{
	public delegate void ProgressCallback(float progress, float target);

	private ProgressCallback _progressListeners;
	private ValueCallback<bool> _stateListeners;

	public void AddProgressListener(ProgressCallback listener)
	{
		_progressListeners += listener;
	}

	public void RemoveProgressListener(ProgressCallback listener)
	{
		_progressListeners -= listener;
	}

	public void AddStateListener(ValueCallback<bool> listener)
	{
		_stateListeners += listener;
	}

	public void RemoveStateListener(ValueCallback<bool> listener)
	{
		_stateListeners -= listener;
	}

	public static void ShowContinentMaintenance(Continent continent)
	{
		MaintenanceDialog.ShowMaintenanceDialog(continent, Vector3.zero, false);
	}

	/// <summary>
	/// Opens a new socket at the address that ServerSettings builds (a second start drops the one
	/// before, with its handlers), registers the handlers of the server's pushes and of the
	/// socket's own events, then logs in.
	/// </summary>
	public void Start(bool tutorialFinished)
	{
		_ReportProgress(0.2f, 0.4f);
		ManagedSocket.RemoveAll(true);
		string url = ServerSettings.BuildLoginUrl();
		ManagedSocket socket = ManagedSocket.GetOrCreate(url, url);
		socket.RegisterHandler(-1, () => new ResponseHandler());
		socket.RegisterHandler(-3, () => new ZoneOverlay());
		socket.RegisterHandler(-4, () => new BattleSceneEntry());
		socket.RegisterHandler(700, () => new ReportRequest());
		socket.RegisterHandler(701, () => new MapUpdateRequest());
		socket.RegisterHandler(702, () => new SyncResponseHandler());
		socket.RegisterHandler(703, () => new GuildUpdateRequest());
		socket.RegisterHandler(704, () => new ChatHistoryRequest2());
		socket.RegisterHandler(705, () => new ProfileSyncRequest());
		socket.RegisterHandler(706, () => new LoginRequest());

		Player player = Player.Current;
		new ConnectRequest()
			.WithRequest(new PlayerActionRequest { Session = player != null ? player.Id : null, Key = AppEnvironment.GetDeviceId(), Filter = DeviceInfo.Collect() })
			.SetDeferredHandler(_OnLoggedIn);
	}

	private void _OnLoggedIn(CityOverviewResponse response, ManagedSocket socket)
	{
		if (_isDisposed)
		{
			return;
		}
		if (!BaseResponse.SUCCESS(response) || response.Player == null)
		{
			_RaiseState(false);
			return;
		}
		Player.Current = response.Player;
		RewardBundle.Current = response.Reward;
		_ReportProgress(0.4f, 0.8f);

		// The cached tables are named so that the server sends only what changed.
		DeviceInfoRequest request = new DeviceInfoRequest();
		if (GameSettings.IsVersionValid)
		{
			request.AdvertisingId = FormationTable.Current != null ? FormationTable.Current.Code : null;
			request.Resolution = LevelTable2.Current != null ? LevelTable2.Current.Name : null;
			request.Hardware = UnitLayoutData.Current != null ? UnitLayoutData.Current.Name : null;
		}
		new ShopInitRequest().WithRequest(request).SetDeferredHandler(_OnGameDataLoaded);
	}

	private void _OnGameDataLoaded(FullSyncResponse response, ManagedSocket socket)
	{
		if (_isDisposed)
		{
			return;
		}
		bool success = BaseResponse.SUCCESS(response);
		if (success)
		{
			WorldMap.Current = response.Heroes;
			GameSettings2.Current = response.GameState;
			FormationTable.Current = response.Troops;
			LevelTable2.Current = response.Map;
			UnitLayoutData.Current = response.Stats;
			ProfileInfo.Current = response.Buildings;
			TerrainLookup.Current = response.Alliance;
			Formation.Current = response.Quests;
			ConfigTable.Current = response.Shop;
			BonusCatalog.Current = response.Rankings;
			if (response.Flags != null)
			{
				Player.Current.Bonus = response.Flags;
			}
			_ReportProgress(1f, 1f);
		}
		_RaiseState(success);
	}

	private void _ReportProgress(float progress, float target)
	{
		if (_progressListeners != null)
		{
			_progressListeners(progress, target);
		}
	}

	private void _RaiseState(bool success)
	{
		if (_stateListeners != null)
		{
			_stateListeners(success);
		}
	}

	protected override void _DisposeInternal()
	{
		_progressListeners = null;
		_stateListeners = null;
	}
}
