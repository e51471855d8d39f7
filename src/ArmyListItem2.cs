using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using SH.Scene;
using System;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// This class represents a list entry that shows an army.
/// </summary>
public sealed class ArmyListItem2 : UIControl, IUpdatable
{
    #region FIELDS

	/// <summary>
	/// Holds the Sh.Model.Army object for this control.
	/// </summary>
	private Army army;

    /// <summary>
    /// Holds the icon of the camping target.
    /// </summary>
    private GameObject targetIcon;

    /// <summary>
    /// Holds the marker shown for unread armies.
    /// </summary>
    private UISprite unreadMarker;

    /// <summary>
    /// Holds the label of the army name.
    /// </summary>
    private UILabel nameArmyText;

    /// <summary>
    /// Holds the label for the position or remaining time.
    /// </summary>
    private UILabel distanceText;

    /// <summary>
    /// Holds the label of the unit count while marching.
    /// </summary>
    private UILabel amountOfUnitText;

    /// <summary>
    /// Holds the label of the unit count while not marching.
    /// </summary>
    private UILabel amountText;

    /// <summary>
    /// Holds the army slider progress bar.
    /// </summary>
    private UIProgressBar sliderProgress;

    /// <summary>
    /// Holds the prefab loader.
    /// </summary>
    private UIPrefabLoader prefabLoader;

    /// <summary>
    /// Holds a boolean to indicate if the label text
    /// is supposed to be refreshed for slider adjustments.
    /// </summary>
    private bool isRefreshSlider;

    /// <summary>
    /// Holds the handlers for the click event.
    /// </summary>
    private DisposableEvent nameClickedHandler = new DisposableEvent();

    #endregion
    #region CONSTRUCTORS
    
    /// <summary>
    /// Initializes control for UI scene.
    /// </summary>
    /// <param name="gameObject">The gameobject, the control is associated with.</param>
	public ArmyListItem2(GameObject gameObject)
		: base(StringTable.igx(-474636029), gameObject)
	{
        prefabLoader = UIObject.GetComponent<UIPrefabLoader>();
        nameArmyText = UIObject.GetChild<UILabel>(StringTable.igx(-474622391));
        distanceText = UIObject.GetChild<UILabel>(StringTable.igx(-474636089));
        amountOfUnitText = UIObject.GetChild<UILabel>(StringTable.igx(-474635800));
        amountText = UIObject.GetChild<UILabel>(StringTable.igx(-474628152));
        sliderProgress = UIObject.GetChild<UIProgressBar>(StringTable.igx(-474624496));
        unreadMarker = UIObject.GetChild<UISprite>(StringTable.igx(-474635804));

        UIScrollView scrollView = gameObject.GetComponent<UIScrollView>();

        if (scrollView != null)
        {
            // Only set when the given object has a scroll view; this assumes a UIDragScrollView is
            // present on the control.
            UIObject.GetComponent<UIDragScrollView>().scrollView = scrollView;
        }
        
        var listener = UIObject.GetEventListener();
        listener.onClick = HandleClicked;
        this.isRefreshSlider = false;
        // Register the update call back with the manager.
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
	}

    #endregion
    #region PROPERTIES
    
	/// <summary>
	/// Returns the Sh.Model.Army object for this control.
	/// </summary>
	public Army GetArmy()
	{
		return this.army;
	}

	/// <summary>
	/// Sets the Sh.Model.Army object for this control.
	/// </summary>
	public void SetArmy(Army army)
	{
        // Unsubscribing from the old army first keeps a reused row from reacting to changes of an
        // army it no longer shows.
        if (this.army != null)
        {
            this.army.PropertyChanged -= HandleArmyProperties;
        }

        this.army = army;

        if (this.army != null)
        {
            this.army.PropertyChanged += HandleArmyProperties;
        }

        this.UpdateArmyView();
	}

	/// <summary>
	/// Register for handling the click event of the control.
	/// </summary>
	public void AddClickListener(ValueCallback<ArmyListItem2> successHandler)
	{
	    this.nameClickedHandler.Register(successHandler);
	}

	/// <summary>
	/// Unregister from handling the click event of the control.
	/// </summary>
	public void RemoveClickListener(ValueCallback<ArmyListItem2> successHandler)
	{
		this.nameClickedHandler.Unregister(successHandler);
	}

    #endregion
    #region METHODS

	/// <summary>
	/// Called when the update manager think it is a good time to process events.
	/// </summary>
	public void OnUpdate()
	{
	    this.RefreshSlider();
	}

	/// <summary>
	/// Disposes the control.
	/// </summary>
	protected override void _DisposeInternal()
	{
        // SetArmy(null) also detaches the army change handler, and it runs before the update
        // callback is removed.
        nameClickedHandler.Dispose();
        SetArmy(null);
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        base._DisposeInternal();
	}

    /// <summary>
    /// Update the information on the army icon
    /// </summary>
    private void UpdateArmyView()
    {
        if (army != null)
        {
            // Set the name of the army
            nameArmyText.text = this.army.Name;

            // Set the icon of the army
            this.prefabLoader.Prefab = this.army.ArmyIcon;

            // Show the marker for unread armies
            unreadMarker.gameObject.SetActive(!army.IsRead || army.IsHarvestReady);

            UISprite background = UIObject.GetComponent<UISprite>();

            if (army.Hero != null)
            {
                background.spriteName = StringTable.igx(-474628138);
            }
            else
            {
                background.spriteName = StringTable.igx(-474628164);
            }

            if (this.army.IsMarching)
            {
                // Display progress
                sliderProgress.gameObject.SetActive(true);
                // The unit count is shown only for the player's own army; for other armies the
                // label stays hidden.
                amountOfUnitText.gameObject.SetActive(army.IsOwnedBy(Player.Current));
                amountOfUnitText.text = string.Format(StringTable.igx(-474628156), army.TotalUnitCount);
                amountText.gameObject.SetActive(false);

                // Own armies not in state 1 use one bar sprite; all other armies use the other.
                if (army.IsOwnedBy(Player.Current) && army.State != 1)
                {
                    sliderProgress.GetChild<UISprite>(StringTable.igx(-474635790)).spriteName = StringTable.igx(-474635837);
                }
                else
                {
                    sliderProgress.GetChild<UISprite>(StringTable.igx(-474635790)).spriteName = StringTable.igx(-474635821);
                }

                // The flag lets OnUpdate keep the time and bar current every frame while the march
                // lasts.
                this.isRefreshSlider = true;
                RefreshSlider();
            }
            else
            {
                // Display Position
                sliderProgress.gameObject.SetActive(false);
                amountOfUnitText.gameObject.SetActive(false);
                amountText.gameObject.SetActive(army.IsOwnedBy(Player.Current));
                amountText.text = string.Format(StringTable.igx(-474628156), army.TotalUnitCount);

                MapPoint currentMapPoint = this.army.CurrentMapPoint;
                this.distanceText.text = String.Format(Localization.Get(StringTable.igx(-474635859)), currentMapPoint.mapService.KingdomId, (int)currentMapPoint.X, (int)currentMapPoint.Y);
                // Orange marks a position on a different continent from the player's; pale yellow
                // marks the same continent.
                distanceText.color = currentMapPoint.mapService.Id != Player.Current.Continent.Id ? GameViewHelper.GetOrangeColor() : GameViewHelper.GetPaleYellowColor();
            }

            // Show the icon of the camping target
            ResourceHelper.DestroyAndClear(ref targetIcon);

            if (army.IsCamping && army.Target != null)
            {
                switch (army.Target.Type)
                {
                    // Only these target types get an icon; other types leave targetIcon null.
                    case 6:
                        targetIcon = ResourceHelper.AddResourceChild(StringTable.igx(-474628203), UIObject);
                        targetIcon.transform.localPosition = new Vector3(-50f, 50f, 0f);
                        break;
                    case 7:
                        targetIcon = ResourceHelper.AddResourceChild(StringTable.igx(-474636175), UIObject);
                        targetIcon.transform.localPosition = new Vector3(-45f, 50f, 0f);
                        break;
                    case 17:
                        targetIcon = ResourceHelper.AddResourceChild(StringTable.igx(-474636195), UIObject);
                        targetIcon.transform.localPosition = new Vector3(-40f, 50f, 0f);
                        break;
                    case 19:
                        targetIcon = ResourceHelper.AddResourceChild(StringTable.igx(-474636230), UIObject);
                        targetIcon.transform.localPosition = new Vector3(-50f, 46f, 0f);
                        break;
                }

                if (targetIcon != null)
                {
                    UISprite sprite = targetIcon.GetComponent<UISprite>();

                    if (sprite != null)
                    {
                        // A fixed depth keeps the icon drawn above the row's other sprites.
                        sprite.depth = 30;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Refreshes the slider when the army is currently marching
	/// </summary>
	private void RefreshSlider()
	{
        if (this.army != null && this.isRefreshSlider)
        {
            if (this.army.IsMarching)
            {
                MapPoint currentMapPoint = this.army.CurrentMapPoint;
                this.distanceText.text = TextHelper.FormatSecondsAs(
                    (float)(int)this.army.RemainingTime, TextHelper.DurationFormat.Shortened);
                distanceText.color = currentMapPoint.mapService.Id != Player.Current.Continent.Id ? GameViewHelper.GetOrangeColor() : GameViewHelper.GetPaleYellowColor();

                // The bar fills as the march goes on, for example 30 seconds left of 120 gives
                // 0.75; a total of zero is not guarded.
                this.sliderProgress.value = 1 - (this.army.RemainingTime / this.army.TotalTime);
            }
            else
            {
                // Once the march ends, the per-frame refresh stops and the full view is rebuilt to
                // show the position.
                this.isRefreshSlider = false;
                this.UpdateArmyView();
            }
        }
	}

    /// <summary>
    /// Raised when the army changes.
    /// </summary>
    private void HandleArmyProperties(object sender, PropertyChangedEventArgs e)
    {
        this.UpdateArmyView();
    }
    
    /// <summary>
    /// Handles a click.
    /// </summary>
    /// <param name="sender">The button that was clicked.</param>
    private void HandleClicked(GameObject sender)
    {
        Army army = this.army;

        // Uses the army without a null check, so a click before SetArmy would throw.
        MainScene.FocusArmy(army);

        if (army.IsOwnedBy(Player.Current))
        {
            army.MarkAsRead();
        }

        if (!army.IsCamping)
        {
            // The action dialog opens only for armies that are not camping.
            SH.GUI.Dialog.MapActionDialog.Show(army);
        }
        
        // External listeners are notified after the focus, read and dialog handling are done.
        this.nameClickedHandler.Invoke(this); 
    }

    #endregion
}
