/*
 * UI control that shows who would march to a map cell, with a name, a troop count and a travel
 * time, and opens troop deployment when it is clicked. Each constructor sets either a source city
 * or a source army, leaves the other null, and renders at once. CanMarch drives the rest: travel
 * time, distance, the grayed look and the result of a click all branch on it. When the source
 * cannot reach the destination, travel time and distance are measured across the whole map from
 * corner to corner instead.
 */
using Mineria.GUI;
using SH.Model;
using SH.Scene;
using System;
using UnityEngine;

/// <summary>
/// Displays simple travel information for an army marching from source to destination
/// </summary>
public sealed class MarchTargetControl : UIControl
{

    private CityBase mSourceKingdom;
    private Army mSourceArmy;
    private MapCell mDestinationCell;
    /// <summary>
    /// Passed to GetTravelTime negated, and to TroopDeployDialog unchanged.
    /// </summary>
    private bool mIsSourceKingdom;
    /// <summary>
    /// Only passed on to TroopDeployDialog.
    /// </summary>
    private bool mIsPassThrough;
    /// <summary>
    /// Status icon child that _UpdateDisplay creates for a camping army; it is destroyed and
    /// rebuilt on each update.
    /// </summary>
    private GameObject mArmyStatusObject;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="gameObject">TravelInfo GameObject</param>
    /// <param name="sourceKingdom">Source Kingdom</param>
    /// <param name="destination">Destination Cell</param>
    /// <param name="isSourceKingdom">Whether to calculate through source kingdom</param>
    public MarchTargetControl(GameObject gameObject, CityBase sourceKingdom, MapCell destination, bool isSourceKingdom, bool isPassThrough)
      : base("TravelInfo", gameObject)
    {
        this.mSourceKingdom = sourceKingdom;
        this.mDestinationCell = destination;
        this.mIsSourceKingdom = isSourceKingdom;
        this.mIsPassThrough = isPassThrough;

        // Renders immediately; mSourceArmy stays null, and that is what selects the city branches
        // in the methods below.
        this._UpdateDisplay();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="gameObject">TravelInfo GameObject</param>
    /// <param name="sourceArmy">Source Army</param>
    /// <param name="destination">Destination Cell</param>
    /// <param name="isSourceKingdom">Whether to calculate through source kingdom</param>
    public MarchTargetControl(GameObject gameObject, Army sourceArmy, MapCell destination, bool isSourceKingdom, bool isPassThrough)
      : base("TravelInfo_Index", gameObject)
    {
        this.mSourceArmy = sourceArmy;
        this.mDestinationCell = destination;
        this.mIsSourceKingdom = isSourceKingdom;
        this.mIsPassThrough = isPassThrough;

        // Renders immediately with mSourceKingdom null, so the army branches are taken everywhere.
        this._UpdateDisplay();
    }

    /// <summary>
    /// Whether the source and destination are currently on the same continent.
    /// </summary>
    public bool CanMarch()
    {
        bool isSame = false;
        // The result is false when there is no destination or no source; the city source is
        // checked before the army source.
        if (mDestinationCell != null)
        {
            if (mSourceKingdom != null)
            {
                // True when both are on the same continent, or when the destination is open for
                // war while cross-kingdom army operations are enabled in GameSettings2.
                isSame = mDestinationCell.Continent.IsSameContinent(mSourceKingdom.Continent) || (mDestinationCell.Continent.IsCurrentlyOpenForWar && GameSettings2.Current.CrossKingdomArmyOperationEnabled);
            } 
            else if (mSourceArmy != null)
            {
                isSame = mDestinationCell.Continent.IsSameContinent(mSourceArmy.Continent) || (mDestinationCell.Continent.IsCurrentlyOpenForWar && GameSettings2.Current.CrossKingdomArmyOperationEnabled);
            }
        }
        return isSame;
    }

    /// <summary>
    /// Retrieves the travel time in seconds
    /// </summary>
    /// <returns>seconds</returns>
    public float GetTravelSeconds()
    {
        float seconds = 0;
        if (CanMarch())
        {
            if (mDestinationCell != null)
            {
                if (mSourceKingdom != null)
                {
                    // Travel is measured from the destination's centre to the city's map point;
                    // the third argument is the inverse of mIsSourceKingdom.
                    seconds = (float)Player.Current.GetTravelTime(mDestinationCell.CenterMapPoint, mSourceKingdom.MapPoint, !mIsSourceKingdom).TotalSeconds;
                }
                else if (mSourceArmy != null)
                {
                    seconds = (float)Player.Current.GetTravelTime(mDestinationCell.CenterMapPoint, mSourceArmy.CurrentDisplayMapPoint, !mIsSourceKingdom).TotalSeconds;
                }
            }
        } 
        else
        {
            // Fallback when marching is not possible: the time from corner (0, 0) to corner
            // (mapWidth, mapHeight) on the default map.
            MapPoint origin = new MapPoint { X = 0, Y = 0, mapService = WorldMap.Current.Default };
            MapPoint farCorner = new MapPoint { X = WorldMap.Current.mapWidth, Y = WorldMap.Current.mapHeight, mapService = WorldMap.Current.Default };

            seconds = (float)Player.Current.GetTravelTime(origin, farCorner, !mIsSourceKingdom).TotalSeconds;
        }

        return seconds;
    }

    /// <summary>
    /// Calculates the distance between source and destination
    /// </summary>
    /// <returns>Distance in map coords</returns>
    public float GetDistance()
    {
        float distance = 0;
        if (CanMarch())
        {
            if (mDestinationCell != null)
            {
                if (mSourceKingdom != null)
                {
                    distance = (float)GeometryUtil.PointDistance(mDestinationCell.CenterMapLocation, mSourceKingdom.MapLocation);
                }
                else if (mSourceArmy != null)
                {
                    distance = (float)GeometryUtil.PointDistance(mDestinationCell.CenterMapLocation, mSourceArmy.CurrentDisplayLocation);
                    // For a mark cell, an army less than one unit away counts as already there, so
                    // a distance of 0.6 becomes 0.
                    if (mDestinationCell.Type == MapCell.MAP_CELL_TYPE_MARK && distance < 1)
                        distance = 0;
                }
            }
        }
        else
        {
            // Uses the same corner-to-corner points as the fallback in GetTravelSeconds.
            distance = (float)GeometryUtil.PointDistance(new Mineria.Data.PointF(0, 0), new Mineria.Data.PointF(WorldMap.Current.mapWidth, WorldMap.Current.mapHeight));
        }
        return distance;
    }

    /// <summary>
    /// Updates the display
    /// </summary>
    private void _UpdateDisplay()
    {
        // Without a city, mSourceArmy is read with no null check, so one of the two sources must
        // be set.
        if (mSourceKingdom != null)
        {
            this.UIObject.GetChild<UILabel>("Label_Name").text = mSourceKingdom.DisplayName;
            this.UIObject.GetChild<UILabel>("Label_TroopCount").text = String.Format(Localization.Get("UNITS_UNITS_N"), mSourceKingdom.TotalTroopCount);
        } 
        else
        {
            this.UIObject.GetChild<UILabel>("Label_Name").text = mSourceArmy.Name;
            this.UIObject.GetChild<UILabel>("Label_TroopCount").text = String.Format(Localization.Get("UNITS_UNITS_N"), mSourceArmy.TotalUnitCount);
            // Loads the army's icon prefab; whether the army has a hero picks the background
            // sprite.
            this.UIObject.GetComponent<UIPrefabLoader>().Prefab = mSourceArmy.ArmyIcon;

            UISprite backgroundSprite = this.UIObject.GetComponent<UISprite>();
            backgroundSprite.spriteName = mSourceArmy.Hero != null ? "icon_hero_campaign_1" : "icon_troops_background0";
        }
 
        UILabel travelTimeLabel = this.UIObject.GetChild<UILabel>("Label_TravelTime");
        if (CanMarch())
        {
            float travelTimeSeconds = GetTravelSeconds();

            // A time of 0 or less shows the already-there text instead of a duration.
            travelTimeLabel.text = travelTimeSeconds > 0 ? TextHelper.FormatDuration(TimeSpan.FromSeconds(travelTimeSeconds)) : Localization.Get("TRAVEL_ALREADY_THERE");
            travelTimeLabel.color = Color.white;
        } 
        else
        {
            travelTimeLabel.text = Localization.Get("TRAVEL_UNKNOWN");
            travelTimeLabel.color = GameViewHelper.GetOrangeColor();
            // Grays out the whole control; nothing in this class turns grayscale back off.
            UIObject.Grayscale(true);
        }

        // Cleared first so that a repeated update never leaves an old status icon behind.
        ResourceHelper.DestroyAndClear(ref mArmyStatusObject);
        // Only a camping army with a target gets an icon; any cell type other than the four below
        // leaves it null.
        if ((mSourceArmy != null) && (mSourceArmy.IsCamping) && (mSourceArmy.Target != null))
        {
            switch (mSourceArmy.Target.Type)
            {
                case MapCell.MAP_CELL_TYPE_NPC_MINE:
                    mArmyStatusObject = ResourceHelper.AddResourceChild("armystatus_exploring", this.UIObject);
                    mArmyStatusObject.transform.localPosition = new Vector3(-50f, 50f, 0f);
                    break;
                case MapCell.MAP_CELL_TYPE_NPC_BARRACK:
                    mArmyStatusObject = ResourceHelper.AddResourceChild("armystatus_pvecamping", this.UIObject);
                    mArmyStatusObject.transform.localPosition = new Vector3(-45f, 50f, 0f);
                    break;
                case MapCell.MAP_CELL_TYPE_NPC_HUT:
                    mArmyStatusObject = ResourceHelper.AddResourceChild("armystatus_scouting", this.UIObject);
                    mArmyStatusObject.transform.localPosition = new Vector3(-40f, 50f, 0f);
                    break;
                case MapCell.MAP_CELL_TYPE_DESTROYED:
                    mArmyStatusObject = ResourceHelper.AddResourceChild("armystatus_ruins", this.UIObject);
                    mArmyStatusObject.transform.localPosition = new Vector3(-50f, 46f, 0f);
                    break;
            }
            if (mArmyStatusObject != null)
            {
                UISprite armyStatusSprite = mArmyStatusObject.GetComponent<UISprite>();
                // Checked because the loaded resource may have no UISprite.
                if (armyStatusSprite != null)
                    armyStatusSprite.depth = 30;
            }
        }

        // Assigned on each update, so it replaces the previous click handler rather than adding
        // another.
        this.UIObject.GetEventListener().onClick = this._HandleOnClick;
    }

    /// <summary>
    /// Callback for when the source is clicked on
    /// </summary>
    /// <param name="gameObject">Sender</param>
    private void _HandleOnClick(GameObject gameObject)
    {
        // Checks run in this order: reachability, then whether the source is under attack, then,
        // for a city only, its troop count.
        if (CanMarch())
        {
            if (mSourceKingdom != null)
            {
                if (mSourceKingdom.IsUnderAttack)
                {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
                } 
                else if (mSourceKingdom.TotalTroopCount <= 0)
                {
                    MessageDialog2.ShowNotice(Localization.Get("TROOPS_NO_TROOPS"));
                }
                else
                {
                    // Light-dismiss popups are cleared before the deploy dialog opens.
                    UIDialog.ClearLightDismissDialogs();
                    TroopDeployDialog.OpenDialog(this.mDestinationCell, mSourceKingdom, this.mIsSourceKingdom, this.mIsPassThrough);
                }
            } 
            else if (mSourceArmy != null)
            {
                // An army source has no troop-count check; only its cell being under attack blocks
                // it.
                if (ContinentManager.Instance.IsArmyCellUnderAttack(this.mSourceArmy))
                {
                    MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
                } 
                else  
                {
                    UIDialog.ClearLightDismissDialogs();
                    TroopDeployDialog.OpenDialog(this.mDestinationCell, mSourceArmy, this.mIsSourceKingdom, this.mIsPassThrough);
                }
            }
        } 
        else
        {
            // An unreachable destination always ends here, whatever the source.
            MessageDialog2.ShowErrorCode(ServerError.ERROR_ARMY_CROSS_KINGDOM);
        }
    }
}
