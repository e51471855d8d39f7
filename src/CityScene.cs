using System;
using System.Collections;
using System.ComponentModel;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI;
using SH.GUI.Dialog;
using UnityEngine;
using Mineria.Utils;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Represents the city view page.
/// </summary>
public sealed class CityScene : DisposableObject
{
    #region Fields

    // The root GameObject and Transform this page is attached to.
    private GameObject mCityRootObject;
    private GameObject mScenceRootObject;
    private GameObject mUnitRootObject;
    private GameObject mWhiteListMask;
    private bool mIsVisible;

    // The scene objects.
    private CityCameraController mScene;
    private BuildingDragController mTapHandler;
    private CityUnitOverlay mBlob;
    private ModelVariant mBackground;
    private CombatEffectsManager mSelectedBuildingInfo;
    private CityObjectsController mBattleIndicator;
    private GridHighlight mWhiteList;
    private MaintenanceNotice mPopulationIndicator;
    private ArenaStatusLabel mImportantActionIndicator;
    private PushNotificationService mDailyRechargeScheduler;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CityScene"/> class.
    /// </summary>
    public CityScene(GameObject uiRootObject, GameObject sceneRootObject, GameObject rootUiPage, Material overlayMaterial, ILoadingProgress progressTracker)
    {
        mCityRootObject = uiRootObject;
        mScenceRootObject = sceneRootObject;
        mUnitRootObject = rootUiPage.FindChildByName(StringTable.Get(-474627968));
        mWhiteListMask = mUnitRootObject.GetChild(StringTable.Get(-474627938));
        // mUnitRootObject must resolve before this, because the overlay and every later child
        // lookup depend on it.
        mBlob = new CityUnitOverlay(Player.Current.MainCity, mUnitRootObject);

        mWhiteListMask.GetChild(StringTable.Get(-474627738), StringTable.Get(-474627728)).SetActive(false);
        mWhiteListMask.GetChild(StringTable.Get(-474627762), StringTable.Get(-474627728)).SetActive(false);
        mWhiteListMask.GetChild(StringTable.Get(-474627752), StringTable.Get(-474627728)).SetActive(false);

        mWhiteListMask.GetChild(StringTable.Get(-474627738), StringTable.Get(-474627753)).SetActive(true);
        mWhiteListMask.GetChild(StringTable.Get(-474627762), StringTable.Get(-474627753)).SetActive(true);
        mWhiteListMask.GetChild(StringTable.Get(-474627752), StringTable.Get(-474627753)).SetActive(true);

        // Create the grid highlight.
        mWhiteList = new GridHighlight(mCityRootObject.transform, overlayMaterial);
        mWhiteList.SetTileSize(ScreenGeometry.tileSize);
        mWhiteList.SetMiddleAlpha(0.2f);
        // Moves the highlight 5 units toward the camera so it draws above the ground. It also
        // shifts it back half a tile on x and z to line up with tile edges.
        mWhiteList.GetHighlightObject().transform.localPosition += -GameViewHelper.GetCameraForward() * 5f - new Vector3(ScreenGeometry.tileSize / 2f, 0f, ScreenGeometry.tileSize / 2f);
        GameViewHelper.SetCamera(sceneRootObject.GetChild<Camera>(StringTable.Get(-474627877)));

        // Create the remaining scene objects.
        UpdateManager.BeginCoroutine(Initialize(progressTracker));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets whether the page is currently being viewed.
    /// </summary>
    public bool IsActive()
    {
        return mIsVisible;
    }

    /// <summary>
    /// Sets whether the page is currently being viewed.
    /// </summary>
    /// <param name="value">The new value to set.</param>
    public void IsActive(bool value)
    {
        // Only a real change is applied. The first application after setup is forced from
        // Initialize.
        if (mIsVisible != value)
        {
            InternalSetVisible(value);
        }
    }

    /// <summary>
    /// Sets whether the page is currently being viewed.
    /// </summary>
    /// <param name="value">The new value to set.</param>
    private void InternalSetVisible(bool value)
    {
        mIsVisible = value;
        mCityRootObject.SetActive(mIsVisible);
        mScenceRootObject.SetActive(mIsVisible);
        mWhiteListMask.SetActive(mIsVisible);
        mScene.IsEnabled = mIsVisible;
        mTapHandler.IsEnabled(mIsVisible);
        mSelectedBuildingInfo.IsEnabled = mIsVisible;

        // Ignore rating dialogue in Tutorial continent
        if (mIsVisible)
        {
            if (Player.Current != null && !Player.Current.Continent.IsTutorial)
            {
                RatingDialog.CheckRatingRewards();
            }
        }
    }

    /// <summary>
    /// Gets the combat effects manager for this page.
    /// </summary>
    public CombatEffectsManager GetQuestController()
    {
        return mSelectedBuildingInfo;
    }

    /// <summary>
    /// Gets the scene root object for this page.
    /// </summary>
    public GameObject GetCameraObject()
    {
        return mScenceRootObject;
    }

    /// <summary>
    /// Gets the camera controller for this page.
    /// </summary>
    public CityCameraController GetMapView()
    {
        return mScene;
    }

    /// <summary>
    /// Gets the root object.
    /// </summary>
    public GameObject GetCityObject()
    {
        return mCityRootObject;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Initializes the city.
    /// </summary>
    /// <returns>An <see cref="IEnumerator"/>.</returns>
    /// <param name="progressTracker">The <see cref="ILoadingProgress"/> object for progress tracking, or null if progress should not be displayed.</param>
    private IEnumerator Initialize(ILoadingProgress progressTracker)
    {
        if (progressTracker != null)
        {
            // Bumps progress by 0.2 past the larger of current and target, capped at 1. Example:
            // progress 0.5, target 0.7 gives 0.9.
            progressTracker.Progress = Mathf.Min(1f, Mathf.Max(progressTracker.Progress, progressTracker.Target) + (0.4f / 2));
            // Yields one frame so the progress display can refresh before the heavier creation
            // below.
            yield return null;
        }

        // Create the background
        mBackground = new ModelVariant(mCityRootObject, Player.Current.MainCity.Background);

        // Create the camera controller
        mScene = new CityCameraController(mScenceRootObject, mScenceRootObject.GetChild<Camera>(StringTable.Get(-474627877)), mBackground.GetInstance(), Player.Current.MainCity.Size / 90f);

        // Create the tap handler
        mTapHandler = new BuildingDragController(Player.Current.MainCity, mScenceRootObject.GetChild<Camera>(StringTable.Get(-474627877)));

        // Create the notice
        mPopulationIndicator = new MaintenanceNotice(mUnitRootObject.GetChild(StringTable.Get(-474627927)));

        // Create the status label
        mImportantActionIndicator = new ArenaStatusLabel(mUnitRootObject.GetChild(StringTable.Get(-474627905)));

        // Create the combat effects manager
        mSelectedBuildingInfo = new CombatEffectsManager(Player.Current.MainCity);

        // Create the city objects controller
        mBattleIndicator = new CityObjectsController(Player.Current.MainCity, mSelectedBuildingInfo, mCityRootObject, progressTracker, null);

        // Create the notification service
        mDailyRechargeScheduler = new PushNotificationService(Player.Current);

        // Hook to events.
        Player.Current.MainCity.PropertyChanged += OnPropertyChanged;
        Player.Current.MainCity.RegisterLayoutChanged(OnTownHallUpgraded);
        Player.Current.Report.RegisterArmyListener(OnNewMessageReceived);

        // Force a reevaluation of the interaction logic provided we are supposed to be visible
        InternalSetVisible(mCityRootObject.activeSelf);
    }

    /// <summary>
    /// Called when an army changes.
    /// </summary>
    /// <param name="army">The army.</param>
    void OnNewMessageReceived(SH.Model.Army army)
    {
        mSelectedBuildingInfo.StartArmyAnimation(army);
    }

    /// <summary>
    /// Called when the main city is upgraded.
    /// </summary>
    private void OnTownHallUpgraded(object sender, EventArgs e)
    {
        mWhiteList.SetGridData(Player.Current.MainCity.GridWithBorder);
    }

    /// <summary>
    /// Called when the main city experiences a property change.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var changed = new PropertyNameCollection(e);
        if (changed.Contains(StringTable.Get(-474627807)))
        {
            if (Player.Current.MainCity.HasPendingBuilding)
            {
                // The unit overlay is faded out while a building is pending, and faded back in
                // once none is.
                mUnitRootObject.FadeOut();
            }
            else
            {
                mUnitRootObject.FadeIn();
            }
        }
    }
    #endregion

    #region IDisposable Methods

    /// <see cref="DisposableObject._DisposeInternal"/>.
    protected override void _DisposeInternal()
    {
        // Remove events.
        Player.Current.MainCity.PropertyChanged -= OnPropertyChanged;
        Player.Current.MainCity.UnregisterLayoutChanged(OnTownHallUpgraded);
        Player.Current.Report.UnregisterArmyListener(OnNewMessageReceived);

        // Dispose of controls.
        ResourceHelper.DestroyAndClear(ref mDailyRechargeScheduler);
        ResourceHelper.DestroyAndClear(ref mBattleIndicator);
        ResourceHelper.DestroyAndClear(ref mBlob);
        ResourceHelper.DestroyAndClear(ref mTapHandler);
        ResourceHelper.DestroyAndClear(ref mScene);

        ResourceHelper.DestroyAndClear(ref mSelectedBuildingInfo);
        ResourceHelper.DestroyAndClear(ref mBackground);
        ResourceHelper.DestroyAndClear(ref mWhiteList);
        ResourceHelper.DestroyAndClear(ref mPopulationIndicator);
        ResourceHelper.DestroyAndClear(ref mImportantActionIndicator);

        // Pairs with the SetCamera call in the constructor.
        GameViewHelper.SetCamera((Camera)null);
    }

    #endregion
}
