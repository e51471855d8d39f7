/*
 * Shows a read-only view of another player's city built from spy data, either fresh from a spy
 * action on a map cell or loaded again for a stored battle report. A static navigation method
 * stores its input in static fields and switches scenes. Start takes those fields, clears them,
 * and chains requests: the spy data is saved, and when a follow-up request succeeds the player's
 * bonus flags are set and the LoadContents coroutine starts. That coroutine builds the city
 * graphics, controllers and the resource and guild panels in steps while moving the loading bar.
 * Failures end in a dialog that returns to the startup action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Utils;
using Mineria.GUI;
using Mineria.Network;
using SH.GUI.Control;

namespace SH.Scene
{
  // Scene for viewing SPY reports
  public sealed class SpyScene : BaseScene, UIDialog.IFullScreenEffect, ILoadingProgress, IUpdatable
  {
    /// <summary>
    /// ViewRoot receives the city model and the objects controller, and ViewCamera must have a
    /// child camera named City Camera; CityCloudOverlay goes to the objects controller.
    /// </summary>
    public GameObject ViewRoot;
    public GameObject ViewCamera;
    public Material CityCloudOverlay;

    /// <summary>
    /// Hand-off from the static navigate methods to the next instance's Start, where each field is
    /// read once and set back to null.
    /// </summary>
    private static Model.MapCell _sShowingCell;
    private static ResultResponse _sReportResponse;
    private static BattleReport _sBattleReport;

    private FullScreenEffect _mFullScreenEffect;
    
    private ModelVariant _mCityGraphics;
    private CityCameraController _mPanoramaController;
    private CombatEffectsManager _mEnemyCity;
    private BuildingDragController _mTargetFinder;
    private CityObjectsController _mTrapsView;
    private UILabel _mTimeLabel;
    private ResourceDisplay _mResourceDisplay;
    private GuildInfoCard _mGuildInfo;
    private CityPanel _mSoulShrine;

    /// <summary>
    /// True when viewing a stored battle report; it selects a fixed elapsed-time label instead of
    /// the countdown and skips the request sent on dispose.
    /// </summary>
    bool _mReport = false;
    Model.MapCell _mShowingCell;
    PlayerSaveData _mResponse;
    /// <summary>
    /// Starts as the spy data's LastUpdated time; for a live spy FinishLoading replaces it with the
    /// current time, which starts the countdown.
    /// </summary>
    DateTime _mReportTime;

    /// <summary>
    /// Centres the main map on the cell and keeps a clone of it, with X and Y set explicitly from
    /// the source, for Start to read.
    /// </summary>
    public static void NavigateToCell(Model.MapCell cell, ResultResponse response)
    {
      MainScene.SetMapViewPosition(cell.CenterMapLocation);
      _sShowingCell = (Model.MapCell)cell.Clone();
      _sShowingCell.X = cell.X;
      _sShowingCell.Y = cell.Y;
      _sReportResponse = response;
      SceneManager.NavigateTo(Constants.SCENE_NAME_MAIN, Constants.SCENE_NAME_DB_SPY);
    }

    /// <summary>
    /// Start uses the report's AttackerName as the key for the saved spy data and its Cell as the
    /// shown cell.
    /// </summary>
    public static void NavigateToRequest(BattleReport report)
    {
      _sBattleReport = report;
      SceneManager.NavigateTo(Constants.SCENE_NAME_MAIN, Constants.SCENE_NAME_DB_SPY);
    }
    
    /// <summary>
    /// Runs once per second while registered. The deadline is the report time plus
    /// GameSettings2.Current.PanelFadeSeconds added as minutes; with a value of 5 and a report time
    /// of 12:00:00, at 12:04:55 the label shows 5 seconds left and turns orange. Once the deadline
    /// passes, the callback is removed so the dialog opens only once, and any choice in it runs the
    /// startup action.
    /// </summary>
    public void OnUpdate()
    {
      var time = _mReportTime.AddMinutes(GameSettings2.Current.PanelFadeSeconds) - DateTime.UtcNow;
      if (time.TotalMinutes > 0)
      {
        _mTimeLabel.text = TextHelper.FormatDuration(time);
        if (time.TotalSeconds < 10)
        {
          _mTimeLabel.color = GameViewHelper.GetOrangeColor();
        }
      }
      else
      {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        var dlg = ConfirmDialog2.CreateConfirmDialog(Localization.Get("Error_FeatureNotAllowed_Title"), Localization.Get("Error_FeatureNotAllowed_Spy"));
        dlg.AddSelectionHandler(result => GameViewHelper.RunStartupAction());
      }
    }

    private void GoBack()
    {
      GameViewHelper.RunStartupAction();
    }

    /// <summary>
    /// Hides the loading overlay; for a live spy it restarts the report time at the current UTC
    /// time, paints the label at once instead of a second later, and starts the per-second
    /// countdown.
    /// </summary>
    public void FinishLoading()
    {
      HideLoading();
      if (!_mReport)
      {
        _mReportTime = DateTime.UtcNow;
        OnUpdate();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
      }
    }

    // Implement ILoadingProgress
    public float Progress
    {
      // Both loading properties look up the LoadingBar child on every access; without one, reads
      // give 0 and writes do nothing.
      get { var bar = GetComponentInChildren<LoadingBar>(); return bar != null ? bar.Progress : 0f; }
      set { var bar = GetComponentInChildren<LoadingBar>(); if (bar != null) bar.Progress = value; }
    }
    public float Target
    {
      get { var bar = GetComponentInChildren<LoadingBar>(); return bar != null ? bar.Target : 0f; }
      set { var bar = GetComponentInChildren<LoadingBar>(); if (bar != null) bar.Target = value; }
    }
    
    // Implement IFullScreenEffect
    public UIDialog.FullScreenEffect Effect
    {
      // Forwards to the FullScreenEffect that Start finds, so it needs Start to have run.
      get { return _mFullScreenEffect.Effect; }
      set { _mFullScreenEffect.Effect = value; }
    }

    protected override void Start()
    {
      base.Start();   
      _mFullScreenEffect = FindObjectOfType<FullScreenEffect>();
      GameViewHelper.SetRootObject(this.FindChildByName("OverlayTop_BG"));

      // Clears the selected building in the player's own city, then starts the loading bar at 0
      // with a first target of 0.2; later stages raise both.
      Player.Current.MainCity.SelectedBuilding = null;
      Progress = 0;
      Target = 0.2f;
      // Three entry paths: fresh spy data from NavigateToCell, a stored report from
      // NavigateToRequest, or neither, which only shows the connection error dialog.
      if (_sShowingCell != null)
      {
        _mShowingCell = _sShowingCell;
        _mReport = false;
        _sShowingCell = null;
        var response = _sReportResponse;
        _sReportResponse = null;
        // Only a successful response with details calls BuyAndConsume(45, 1) and goes on;
        // otherwise the response's error code picks the dialog text.
        if (BaseResponse.SUCCESS(response) && response.Details != null)
        {
          Player.Current.BuyAndConsume(45, 1);
          OnSpyReportHandler(response.Details);
        }
        else
        {
          OnSpyReportHandler((BaseResponse)response);
        }
      }
      else if (_sBattleReport != null)
      {
        // If the locally saved copy is missing or has no buildings, it is requested from the
        // server with the same key as label, and OnSpyReportLoaded handles the reply.
        var uuid = _sBattleReport.AttackerName;
        _mShowingCell = _sBattleReport.Cell;
        _mReport = true;
        _sBattleReport = null;
        var report = PlayerSaveData.Load(uuid);
        if (report != null && report.Buildings != null)
        {
          OnSpyReportHandler(report);
        }
        else
        {
          new ToggleRequest().WithRequest(new MarchRequest2() { label = uuid }).SetDeferredHandler(OnSpyReportLoaded);
        }
      }
      else
      {
        OnProfileHandler();
      }
    }

    /// <summary>
    /// Needs buildings in the details; any other result, failed or partial, shows the generic
    /// connection error.
    /// </summary>
    private void OnSpyReportLoaded(ResultResponse response, ManagedSocket socket)
    {
      if (BaseResponse.SUCCESS(response) && response.Details != null && response.Details.Buildings != null)
      {
        OnSpyReportHandler(response.Details);
      }
      else
      {
        OnProfileHandler();
      }
    }

    /// <summary>
    /// The message defaults to the generic error and is replaced by the code's text when the
    /// response carries one; a null response keeps the default. Closing the dialog leaves the
    /// scene.
    /// </summary>
    private void OnSpyReportHandler(BaseResponse response)
    {
      var errorMsg = Localization.Get("Error_Generic"); 
      if (response != null && response.Error != null)
      {
        errorMsg = ErrorCodes.GetErrorMessage(response.Error);
      }

      var dlg = ConfirmDialog2.CreateConfirmDialog(Localization.Get("Error_ConnectFailed_Title"), errorMsg);
      dlg.OnDialogClosed += OnSpyReportFailed;
      MoveDialogOverLoading(dlg);   
    }

    /// <summary>
    /// Saves the data locally, keeps it for LoadContents, takes its LastUpdated as the report time,
    /// then sends the follow-up request whose reply reaches the FullSyncResponse overload below.
    /// </summary>
    private void OnSpyReportHandler(PlayerSaveData response)
    {   
      Progress = 0.2f;
      Target = 0.3f;
      response.Save();
      _mResponse = response;
      _mReportTime = response.LastUpdated;
      new GuildLogRequest().WithRequest(new DeviceInfoRequest()).SetDeferredHandler(OnProfileHandler);
    }

    /// <summary>
    /// On success stores the response's Flags as the player's Bonus and builds the view in a
    /// coroutine; a failure reuses the error-code dialog.
    /// </summary>
    private void OnProfileHandler(FullSyncResponse response, ManagedSocket socket)
    {
      if (BaseResponse.SUCCESS(response))
      {
        Player.Current.Bonus = response.Flags;
        StartCoroutine(LoadContents());
      }
      else
      {
        OnSpyReportHandler((BaseResponse)response);
      }
    }

    /// <summary>
    /// The parameterless overload shows the generic connection error; closing it returns to the
    /// startup action.
    /// </summary>
    private void OnProfileHandler()
    {
      var dlg = ConfirmDialog2.CreateConfirmDialog(Localization.Get("Error_ConnectFailed_Title"), Localization.Get("Error_ConnectFailed_Generic"));
      dlg.OnDialogClosed += OnProfileFailed;
      MoveDialogOverLoading(dlg);
    }

    /// <summary>
    /// The return is queued through UpdateManager.BeginInvoke instead of running inside the
    /// dialog's close event.
    /// </summary>
    private static void OnSpyReportFailed(UIDialog dialog)
    {
      UpdateManager.BeginInvoke(() => GameViewHelper.RunStartupAction());
    }

    private static void OnProfileFailed(UIDialog dialog)
    {
      UpdateManager.BeginInvoke(() => GameViewHelper.RunStartupAction());
    }

    /// <summary>
    /// For a live spy, sends a request built from the cell's continent id and its X and Y before
    /// teardown; report views skip it. The per-second callback is removed before the views and
    /// controllers are destroyed and their fields cleared.
    /// </summary>
    protected override void _DisposeInternal()
    {
      if (!_mReport)
      {
        new CityBuildingsRequest().WithRequest(new LordInfoRequest() { PlayerName = _mShowingCell.Continent.Id, Season = _mShowingCell.X, Count = _mShowingCell.Y });
      }
      UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
      ResourceHelper.DestroyAndClear(ref _mResourceDisplay);
      ResourceHelper.DestroyAndClear(ref _mCityGraphics);
      ResourceHelper.DestroyAndClear(ref _mPanoramaController);
      ResourceHelper.DestroyAndClear(ref _mTargetFinder);
      ResourceHelper.DestroyAndClear(ref _mEnemyCity);
      ResourceHelper.DestroyAndClear(ref _mTrapsView);
      ResourceHelper.DestroyAndClear(ref _mSoulShrine);
      ResourceHelper.DestroyAndClear(ref _mGuildInfo);
      base._DisposeInternal();
    }

    /// <summary>
    /// Builds the view in three stages split by yield return null, so each stage runs in a later
    /// frame and the loading bar moves from 0.3 to 0.4 to 1.0 between them.
    /// </summary>
    private IEnumerator LoadContents()
    {
      _mTimeLabel = this.GetChild<UILabel>("TimerInfoLabel", "TimerLable");
      // Report views widen the label to 640 and show a fixed time elapsed since the report,
      // measured on the server clock in seconds format; live views get the countdown from OnUpdate
      // instead.
      if (_mReport)
      {
        this.GetChild<UIWidget>("TimerInfoLabel").width = 640;
        _mTimeLabel.text = String.Format(Localization.Get("Label_SpyReportViewingTime"), TextHelper.FormatDurationAs(ServerClock.GetServerNow() - _mReportTime, TextHelper.DurationFormat.SHOW_IN_SECONDS));
      }
      this.GetEventListener("OnClickClose").onClick = delegate(GameObject go) { GoBack(); };

      // Remove traps (for display on enemy city graphics)
      var eligibleBuildings = new List<Building>();
      // Traps are removed from the buildings array before any view is built, so neither the city
      // graphics nor the target finder see them; this changes the stored response itself.
      for (int i = 0; i < _mResponse.Buildings.Route.buildings.Count; i++)
      {
        if (!_mResponse.Buildings.Route.buildings[i].Info.Footprint.IsTrap)
        {
          eligibleBuildings.Add(_mResponse.Buildings.Route.buildings[i]);
        }
      }
      _mResponse.Buildings.Route.BuildingsArray = eligibleBuildings.ToArray();
      Progress = 0.3f;
      Target = 0.4f;

      yield return null;

      // Show the city graphics
      _mCityGraphics = new ModelVariant(ViewRoot, _mResponse.Wood);
      // The camera controller gets the response's Gold divided by 90 as its last argument; it and
      // the drag controller both use the City Camera child.
      _mPanoramaController = new CityCameraController(ViewCamera, ViewCamera.GetChild<Camera>("City Camera"), _mCityGraphics.GetInstance(), _mResponse.Gold / 90f);
      _mTargetFinder = new BuildingDragController(_mResponse.Buildings.Route, ViewCamera.GetChild<Camera>("City Camera"));

      Progress = 0.4f;
      Target = 1.0f;

      yield return null;

      // Show enemy city and info
      _mResponse.Buildings.Route.state = CityBase.CityState.Spy;
      // The route is set to the Spy state and given the response's queue as troop source and a
      // level lookup from Destination and Garrison before the effects manager and objects
      // controller are built from it.
      _mResponse.Buildings.Route.troopSource = _mResponse.Queue;
      _mResponse.Buildings.Route.cityStorage = new LevelLookup(_mResponse.Destination, _mResponse.Garrison);
      // On resource cells the route's army is rebuilt from its own TroopsArray.
      if (_mShowingCell.IsResource)
      {
        _mResponse.Buildings.Route.army = new Model.Army() { Troops = _mResponse.Buildings.Route.TroopsArray };
      }
      
      _mEnemyCity = new CombatEffectsManager(_mResponse.Buildings.Route);
      _mTrapsView = new CityObjectsController(_mResponse.Buildings.Route, null, ViewRoot, this, CityCloudOverlay);

      // Crystal and mithril are always shown; gold needs SpyLevel above 1 or a village cell, and
      // the army amount needs SpyLevel above 2, with -1 passed otherwise. At SpyLevel 2 on a
      // non-village cell, gold is shown and the army amount gets -1.
      var loot = _mResponse.Buildings.Route.GetTotalLoot();
      var resourcePanelObject = this.GetChild("Resource");
      _mResourceDisplay = new ResourceDisplay(resourcePanelObject);
      _mResourceDisplay.SetFirstValue(loot.Crystal);
      _mResourceDisplay.SetSecondValue(loot.Mithril);
      _mResourceDisplay.SetUseShortNumbers(true);
      if(Player.Current.SpyLevel > 1 || _mShowingCell.IsVillage)
        _mResourceDisplay.SetThirdValue(loot.Gold);
      else
        _mResourceDisplay.SetThirdValue(-1);
      if(Player.Current.SpyLevel > 2)
        _mResourceDisplay.SetFourthValue(_mResponse.Buildings.Army.Amount);
      else
        _mResourceDisplay.SetFourthValue(-1);

      if (_mResponse.Buildings.Player != null)
      {
        // When the cell type is 8 and the player has guild info, the guild card takes the resource
        // panel's place and the shrine sliders fill as units over capacity: 500 units against a
        // TempleTroopCap of 2000 gives 0.25.
        if (_mShowingCell.Type == 8 && _mResponse.Buildings.Player.GuildInfo != null)
        {
          _mGuildInfo = new GuildInfoCard(this.GetChild("GuildInfo", "GuildCastle"));
          _mGuildInfo.SetGuildInfo(_mResponse.Buildings.Player.GuildInfo);
          resourcePanelObject.SetActive(false);

          var soulShrine = this.GetChild("GuildInfo", "SoulShrine");
          var totalCap = Model.Troop.CalculateUnitCount(_mResponse.Buildings.Route.troops);
          soulShrine.GetChild<UILabel>("Human", "hpLabel").text = Player.Current.FormatSpyAmount(totalCap);
          soulShrine.GetChild<UISlider>("Human").value = (float)totalCap / (float)_mShowingCell.Info.TempleTroopCap;
          soulShrine.GetChild("Human", "maxCap").SetActive(false);
          soulShrine.SetActive(true);
          // The undead row appears only when skeletons are stationed, and its fill uses the
          // route's FortressSkeletonCap.
          if (_mResponse.Buildings.Route.TotalStationedSkeletion > 0)
          {
            totalCap = (long)_mResponse.Buildings.Route.TotalStationedSkeletion;
            soulShrine.GetChild<UILabel>("Undead", "hpLabel").text = Player.Current.FormatSpyAmount(totalCap);
            soulShrine.GetChild<UISlider>("Undead").value = (float)totalCap / (float)_mResponse.Buildings.Route.FortressSkeletonCap;
            soulShrine.GetChild("Undead", "maxCap").SetActive(false);
          }
          else
          {
            soulShrine.GetChild("Undead").SetActive(false);
          }
        }
        else
        {
          // Any other cell with player data uses CityPanel on the GuildInfo object.
          _mSoulShrine = new CityPanel(_mResponse.Buildings.Player, this.GetChild("GuildInfo"));
        }

        // With player data shown, the resource panel is anchored to the top of its target with
        // offsets of -240 and -244, and its anchors are reset.
        var panel = resourcePanelObject.GetComponent<UIWidget>();
        panel.topAnchor.Set(1, -240);
        panel.bottomAnchor.Set(1, -244);
        WidgetLayoutHelper.ResetAnchors(panel.gameObject);
      }
      else
      {
        // Without player data the guild castle object is hidden and the resource counts are turned
        // off.
        this.GetChild("GuildCastle").SetActive(false);
        _mResourceDisplay.SetCountVisible(false);
      }
      // Anchors then update only when enabled, not every frame.
      WidgetLayoutHelper.SetAnchorUpdateMode(this.gameObject, UIRect.AnchorUpdate.OnEnable);
    }
  }
}
