/*
 * Keeps the map overlay in step with the view position. SetViewOffset stores a new position, and
 * when it changed, _UpdatePosition rewrites the region and faction labels, refreshes markers and
 * aims the main-city arrow. OnUpdate, registered with UpdateManager, moves and prunes markers and
 * fades the region label after a second without interaction. Markers live in m_alignerList, keyed
 * by the army, continent, city or map section they point to, and are added only for targets within
 * 50 world units on each axis. The show/hide sprite name doubles as the toggled state.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mineria.Data;
using Mineria.Utils;
using SH;
using UnityEngine;
using SH.Model;

/// <summary>
/// Controls the map view overlay with its markers, region label and buttons.
/// </summary>
public sealed class MapViewController : DisposableObject, IUpdatable
{
    /// <summary>
    /// View position in world units. Marker and arrow distances are measured from it and scaled by
    /// 4.
    /// </summary>
    private Vector2 m_worldPosition;
    private GameObject m_root;
    private GameObject m_missionDirector;
    private GameObject m_scriptExecutorButton;
    private GameObject m_continentKeystone;
    private GameObject m_mainCityKeystone;
    private GameObject m_mainKeystone;
    private UISprite m_showHideSprite;
    private UISprite m_toogleGlowSprite;
    private UILabel m_regionLabel;
    private UILabel m_iridiumLabel;
    /// <summary>
    /// Set by SetViewOffset. OnUpdate fades the region label once more than a second has passed
    /// since this time.
    /// </summary>
    private DateTime m_lastInteraction;
    private DisposableEvent m_visibilityChanged;
    private Player m_player;
    /// <summary>
    /// Holds one marker per tracked object, with Army, Continent, CityBase or map section keys. The
    /// ContainsKey checks before adding keep a target from getting a second marker.
    /// </summary>
    private Dictionary<object, RotatedMarker> m_alignerList;
    /// <summary>
    /// Scratch list of keys to drop after the foreach in _CheckStructures ends, because removing
    /// from a dictionary during enumeration throws.
    /// </summary>
    private List<object> m_deleteList;

    /// <summary>
    /// Cached once for the static click handlers and shared by every controller.
    /// </summary>
    private static UIEventListener.VoidDelegate m_showMissionDirectorDelegate;
    private static UIEventListener.VoidDelegate m_moveToMainCityDelegate;

    public MapViewController(GameObject a_root, Player a_player)
    {
        m_visibilityChanged = new DisposableEvent();
        m_root = a_root;
        m_regionLabel = a_root.GetChild<UILabel>("Region");
        m_iridiumLabel = a_root.GetChild<UILabel>("IridiumTitleOverlay");
        m_showHideSprite = a_root.GetChild<UISprite>("ShowHide");
        m_missionDirector = a_root.GetChild("MissionDirector");
        m_scriptExecutorButton = a_root.GetChild("ScriptExecutorBtn");
        m_continentKeystone = a_root.GetChild("ContinentKeystone");
        m_mainCityKeystone = a_root.GetChild("MainKeystone", "MainCityKeystone");
        m_toogleGlowSprite = a_root.GetChild<UISprite>("MainKeystone", "ToggleHighlight");
        m_mainKeystone = a_root.GetChild("MainKeystone");
        m_lastInteraction = DateTime.UtcNow;
        m_player = a_player;
        m_alignerList = new Dictionary<object, RotatedMarker>();
        m_deleteList = new List<object>();
        a_root.GetEventListener("MainKeystone").onClick = _BadgeClicked;
        m_showHideSprite.GetEventListener().onClick = _ShowHideClicked;
        var showMissionDirectorListener = m_missionDirector.GetEventListener();
        if(m_showMissionDirectorDelegate == null)
        {
            m_showMissionDirectorDelegate = new UIEventListener.VoidDelegate(_ShowMissionDirectorClicked);
        }
        showMissionDirectorListener.onClick = m_showMissionDirectorDelegate;

        m_scriptExecutorButton.GetEventListener().onClick = _ShowScriptExecutorClicked;
        var moveToMainCityListener = m_continentKeystone.GetEventListener();
        if (m_moveToMainCityDelegate == null)
        {
            m_moveToMainCityDelegate = new UIEventListener.VoidDelegate(_MoveToMainCityClicked);
        }
        moveToMainCityListener.onClick = m_moveToMainCityDelegate;
        // Lets the unread indicator follow changes to the marks; _DisposeInternal removes this
        // handler.
        m_player.Marks.marks.PropertyChanged += _MarksChanged;
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        // Called once so the indicator is right before any change event fires.
        _MarksChanged();
    }

    public void OnUpdate()
    {
        _CheckStructures();
        _ToggleGlowSprite(true);

        // An exact 1 is what SetViewOffset writes. Once a tween has lowered the alpha, this test
        // stops starting new fades until the view moves again.
        if(m_regionLabel.alpha == 1f)
        {
            if((DateTime.UtcNow - m_lastInteraction).TotalSeconds > 1)
            {
                TweenAlpha.Begin(m_regionLabel.gameObject, 0.3f, 0f);
            }
        }
    }

    public Vector2 GetViewOffset()
    {
        return m_worldPosition;
    }

    /// <summary>
    /// Only a real change recomputes labels and markers. Every call still counts as interaction,
    /// showing the region label at full alpha and restarting the fade delay.
    /// </summary>
    public void SetViewOffset(Vector2 a_position)
    {
        if(m_worldPosition != a_position)
        {
            m_worldPosition = a_position;
            _UpdatePosition();
        }

        m_lastInteraction = DateTime.UtcNow;
        m_regionLabel.alpha = 1f;
    }

    public Vector2 GetFrameSize()
    {
        // Returns the size as stored, which SetFrameSize scaled by 4, so SetFrameSize(10, 5) reads
        // back as (40, 20).
        return new Vector2(m_toogleGlowSprite.width, m_toogleGlowSprite.height);
    }

    public void SetFrameSize(Vector2 a_size)
    {
        // Rounds up: a width of 12.3 becomes 49.2 and then 50.
        m_toogleGlowSprite.width = Mathf.CeilToInt(a_size.x * 4);
        m_toogleGlowSprite.height = Mathf.CeilToInt(a_size.y * 4);
    }


    public void AddToggledHandler(EventHandler a_handler)
    {
        m_visibilityChanged.Register(a_handler);
    }

    public void RemoveToggledHandler(EventHandler a_handler)
    {
        m_visibilityChanged.Unregister(a_handler);
    }

    public bool IsToggled()
    {
        // The toggled state is the sprite name itself, so anything that changes this sprite also
        // changes the result.
        return m_showHideSprite.spriteName == KnightSpiritResources.EyeShow;
    }

    public void SetToggled(bool a_isvisible)
    {
        // Raises the visibility event only when the state really changes. A click, by contrast,
        // always raises it.
        if(IsToggled() != a_isvisible)
        {
            m_showHideSprite.spriteName = a_isvisible ? KnightSpiritResources.EyeShow : KnightSpiritResources.EyeHide;
            m_visibilityChanged.Invoke(this, null);
        }
    }

    public GameObject GetRoot()
    {
        return m_root;
    }

    /// <summary>
    /// Every marker is disposed before the map is cleared. The marks handler is removed through
    /// m_player before that reference is nulled, so those last two lines must keep their order.
    /// </summary>
    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        m_visibilityChanged.Dispose();
        if(m_alignerList != null)
        {
            foreach(var value in m_alignerList.Values)
            {
                value.Dispose();
            }
            m_alignerList.Clear();
        }
        m_player.Marks.marks.PropertyChanged -= _MarksChanged;
        m_player = null;
    }

    private void _MarksChanged(object sender, PropertyChangedEventArgs e)
    {
        _MarksChanged();
    }

    /// <summary>
    /// Shows the indicator if at least one mark is unread, stopping at the first one found. An
    /// empty marks list hides it.
    /// </summary>
    private void _MarksChanged()
    {
        bool hasUnread = false;
        for(int i = 0; i < Player.Current.Marks.marks.Count; ++i)
        {
            if(!Player.Current.Marks.marks[i].IsRead)
            {
                hasUnread = true;
                break;
            }
        }

        m_missionDirector.GetChild("Indicator").SetActive(hasUnread);
        ContinentManager.Instance.AfterUpdate();
    }

    /// <summary>
    /// Refreshes each marker's target point according to its key type. An army must still be in the
    /// report's armies, a continent must still have Details.jpm, and a city is always kept and
    /// moved. Surviving markers then run UpdatePosition, and a false result removes them too.
    /// Removed markers are disposed at once and their keys are dropped after the loop.
    /// </summary>
    private void _CheckStructures()
    {
        bool isValid;
        Army structureArmy;
        foreach(KeyValuePair<object, RotatedMarker> item in m_alignerList)
        {
            isValid = true;
            structureArmy = item.Key as Army;
            if(structureArmy != null)
            {
                isValid = Player.Current.Report.Armies.Contains(structureArmy);
                if(isValid)
                {
                    item.Value.SetOffset(structureArmy.CurrentDisplayLocation);
                }
            }

            Continent tmp_continent = item.Key as Continent;
            if(tmp_continent != null)
            {
                if(tmp_continent.Details != null && tmp_continent.Details.jpm != null)
                {
                    item.Value.SetOffset(tmp_continent.ToWorldPosition(new Vector2(tmp_continent.Details.jpm.X, tmp_continent.Details.jpm.Y)));
                }
                else
                {
                    isValid = false;
                }
            }

            CityBase tmp_city = item.Key as CityBase;
            if(tmp_city != null)
            {
                item.Value.SetOffset(tmp_city.Continent.ToWorldPosition(new Vector2(tmp_city.PosX, tmp_city.PosY)));
            }

            if(isValid)
            {
                isValid = item.Value.UpdatePosition(m_worldPosition);
            }

            if(!isValid)
            {
                m_deleteList.Add(item.Key);
                item.Value.Dispose();
            }
        }

        for(var i = 0; i < m_deleteList.Count; i++)
        {
            m_alignerList.Remove(m_deleteList[i]);
        }
        m_deleteList.Clear();
    }

    private void _CheckStructure(string a_spritename, object a_item, Vector2 a_location)
    {
        // The offset is scaled by 4 and compared with 200, so a target is tracked only within 50
        // world units on each axis. At 30 units the scaled offset is 120 and a marker is added; at
        // 60 it is 240 and none is.
        float delta_x = (a_location.x - m_worldPosition.x) * 4;
        float delta_y = (a_location.y - m_worldPosition.y) * 4;
        
        if(Math.Abs(delta_x) < 200 && Math.Abs(delta_y) < 200)
        {
            var aligner = new RotatedMarker(a_spritename, m_mainKeystone, a_location);
            aligner.UpdatePosition(m_worldPosition);
            m_alignerList.Add(a_item, aligner);
        }
    }

    private void _CheckTileItem(Continent a_continent, long a_x, long a_y, Vector2 a_worldposition, string a_spritename)
    {
        // Checks both bounds of the jagged array before indexing, and skips a section that already
        // has a marker.
        if(a_x < a_continent.MapGrid.sections.Length && a_y < a_continent.MapGrid.sections[a_x].Length && !m_alignerList.ContainsKey(a_continent.MapGrid.sections[a_x][a_y]))
        {
            _CheckStructure(a_spritename, a_continent.MapGrid.sections[a_x][a_y], a_worldposition);
        }
    }

    /// <summary>
    /// Adds markers for each new nearby army, the main city and the continent under the view;
    /// existing keys are left to _CheckStructures. Passing false, as _UpdatePosition does, also
    /// considers the map area under the view.
    /// </summary>
    private void _ToggleGlowSprite(bool a_smooth)
    {
        foreach(Army army in (IEnumerable<Army>)Player.Current.Report.Armies)
        {
            if(!m_alignerList.ContainsKey(army))
            {
                _CheckStructure(KnightSpiritResources.DialogueNormal, army, army.CurrentDisplayLocation);
            }
        }

        if(!m_alignerList.ContainsKey(Player.Current.MainCity))
        {
            _CheckStructure(KnightSpiritResources.UserProfile, Player.Current.MainCity, Player.Current.MainCity.Continent.ToWorldPosition(new Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY)));
        }

        Continent currentLand = WorldMap.Current.GetContinentAt((int)m_worldPosition.x, (int)m_worldPosition.y);
        if(currentLand != null && currentLand.Details != null && currentLand.Details.jpm != null && !m_alignerList.ContainsKey(currentLand))
        {
            _CheckStructure(KnightSpiritResources.Archive, currentLand, currentLand.ToWorldPosition(new Vector2(currentLand.Details.jpm.X, currentLand.Details.jpm.Y)));
        }


        if(!a_smooth && currentLand != null && currentLand.MapGrid != null)
        {
            Vector2 sectionPosition = currentLand.ToLocalPosition(m_worldPosition);
            // Local coordinates become section indices by truncating division: local (250, 130)
            // with 100 by 50 sections gives (2, 2).
            sectionPosition.x = (int)(sectionPosition.x / currentLand.SectionWidth);
            sectionPosition.y = (int)(sectionPosition.y / currentLand.SectionHeight);
            Mineria.Data.Rectangle tileArea = currentLand.GetAreaAt((int)sectionPosition.x, (int)sectionPosition.y);

            MapObject tileType = currentLand.GetCellDefinitionAt((int)sectionPosition.x, (int)sectionPosition.y);
            if(tileType != null && tileArea != null)
            {
                // Levels 1 and 2 give Garrison, 3 gives Circle, and any other level gives
                // DialogBox. The marker point is the area's centre scaled back to local units and
                // then to world units.
                switch(tileType.Level)
                {
                    case 1:
                    case 2:
                        _CheckTileItem(currentLand, tileArea.X, tileArea.Y, currentLand.ToWorldPosition(new Vector2(tileArea.CenterF.X * currentLand.SectionWidth, tileArea.CenterF.Y * currentLand.SectionHeight)), KnightSpiritResources.Garrison);
                        break;
                    case 3:
                        _CheckTileItem(currentLand, tileArea.X, tileArea.Y, currentLand.ToWorldPosition(new Vector2(tileArea.CenterF.X * currentLand.SectionWidth, tileArea.CenterF.Y * currentLand.SectionHeight)), KnightSpiritResources.Circle);
                        break;
                    default:
                        _CheckTileItem(currentLand, tileArea.X, tileArea.Y, currentLand.ToWorldPosition(new Vector2(tileArea.CenterF.X * currentLand.SectionWidth, tileArea.CenterF.Y * currentLand.SectionHeight)), KnightSpiritResources.DialogBox);
                        break;
                }
            }
        }
    }

    private void _UpdatePosition()
    {
        // Stays -1 over ocean or where the continent has no map grid, and that value is what the
        // faction label receives.
        int regionId = -1;
        Continent currentLand = WorldMap.Current.GetContinentAt((int)m_worldPosition.x, (int)m_worldPosition.y);
        if(currentLand != null)
        {
            Vector2 sectionPosition = currentLand.ToLocalPosition(m_worldPosition);
            m_regionLabel.text = string.Format(Localization.Get("GUI_CONTINENTPREFIX_X_Y_FORMAT"), currentLand.KingdomId, (int)sectionPosition.x, (int)sectionPosition.y);

            if(currentLand.MapGrid != null)
            {
                regionId = currentLand.MapGrid.GetSectionAt((int)sectionPosition.x, (int)sectionPosition.y).OwnerFaction;
            }
        }
        else
        {
            m_regionLabel.text = Localization.Get("GUI_IN_OCEAN");
        }

        m_iridiumLabel.text = Player.GetFactionName(regionId);
        // Existing markers are moved and pruned first, then new nearby targets and the area under
        // the view are added.
        _CheckStructures();
        _ToggleGlowSprite(false);

        // Draw arrow pointing at main city
        Vector2 mainCityWorldPosition = Player.Current.MainCity.Continent.ToWorldPosition(new Vector2(Player.Current.MainCity.PosX, Player.Current.MainCity.PosY));
        float delta_x = (mainCityWorldPosition.x - m_worldPosition.x) * 4;
        float delta_y = (mainCityWorldPosition.y - m_worldPosition.y) * 4;
        // Uses the same 200-unit scaled range as the markers. A nearby main city hides the arrow;
        // a distant one shows it, rotated from the right axis toward the offset, so a city
        // straight along +y turns it 90 degrees.
        if(Math.Abs(delta_x) < 200 && Math.Abs(delta_y) < 200)
        {
            m_mainCityKeystone.SetActive(false);
        }
        else
        {
            m_mainCityKeystone.SetActive(true);
            m_mainCityKeystone.transform.localRotation = Quaternion.FromToRotation(Vector3.right, new Vector3(delta_x, delta_y, 0f));
        }
    }

    private void _BadgeClicked(GameObject a_gameobject)
    {
        // Nothing opens while the view is over ocean.
        Continent currentContinent = WorldMap.Current.GetContinentAt((int)m_worldPosition.x, (int)m_worldPosition.y);
        if(currentContinent != null)
        {
            TerritoryDialog.ShowFor(currentContinent, null);
        }
    }
    
    private void _ShowHideClicked(GameObject a_gameobject)
    {
        // Flips between the two eye sprites and always raises the visibility event.
        if(m_showHideSprite.spriteName == KnightSpiritResources.EyeHide)
        {
            m_showHideSprite.spriteName = KnightSpiritResources.EyeShow;
        }
        else
        {
            m_showHideSprite.spriteName = KnightSpiritResources.EyeHide;
        }
        m_visibilityChanged.Invoke(this, null);
    }

    private static void _ShowMissionDirectorClicked(GameObject a_gameobject)
    {
        MarksDialog.Show(Player.Current);
    }

    private void _ShowScriptExecutorClicked(GameObject gameObject)
    {
        var currentLand = WorldMap.Current.GetContinentAt((int)m_worldPosition.x, (int)m_worldPosition.y);
        Continent currentCont;
        // Falls back to the player's continent when the view is over ocean.
        if (currentLand != null)
        {
            currentCont = currentLand;
        }
        else
        {
            currentCont = Player.Current.Continent;
        }
        
        DebugTeleportDialog.Show(currentCont);
    }

    private static void _MoveToMainCityClicked(GameObject gameObject)
    {
        var mainCity = Player.Current.MainCity;
        SH.Scene.MainScene.ToggleTileAt(mainCity.Continent, new Vector2(mainCity.PosX, mainCity.PosY));
    }
}
