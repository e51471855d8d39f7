/*
 * Lays out a row of lord badges inside a card object: VIP level, guild or system icon, faction
 * icon, name, user name and guild name. The constructor finds the card's direct children by their
 * exact names, caches their widgets and saves the guild icon's size and y position and the name
 * label's colour. SetLordInfo stores a lord and calls UpdateLord. UpdateLord shows, hides and
 * fills each badge, then UpdateSpacing places the visible children from left to right. Widths come
 * from each widget's scaled width, with fixed per-badge adjustments.
 */
using System.Collections.Generic;
using SH.Model;
using UnityEngine;

#region LordNameplate

public sealed class LordNameplate
{
    #region Variables
    private UILabel _vipIndicator;
    private UISprite _guildIcon;
    private UISprite _factionIcon;
    private UILabel _nameLabel;
    private UILabel _userName;
    private UILabel _guildName;
    private Color _nameLabelColor;
    private Vector2 _guildIconSize;
    private float _guildIconY;
    private List<GameObject> _objects;
    private GameObject _card;
    private LordInfo _lord;
    private bool _showContinentName;
    #endregion
    #region Constructors
    /// <summary>
    /// Every direct child goes into _objects in child order, including unrecognised ones, so all of
    /// them take part in horizontal layout. Only the named ones get cached components.
    /// </summary>
    public LordNameplate(GameObject card)
    {
        _card = card;
        _objects = new List<GameObject>();
        for (int i = 0; i < card.transform.childCount; i++)
        {
            GameObject go = card.transform.GetChild(i).gameObject;
            switch (go.name)
            {
                case "VIPIndicator": _vipIndicator = go.GetChild<UILabel>("VIP Level Text"); _objects.Add(go); break;
                case "Guild Icon":
                    _guildIcon = go.GetComponent<UISprite>();
                    // The original size and y position are saved so that UpdateLord can restore
                    // them after a system-account lord has resized and moved the icon.
                    _guildIconSize = new Vector2(_guildIcon.width, _guildIcon.height);
                    _guildIconY = _guildIcon.transform.localPosition.y; _objects.Add(go);
                    break;
                case "Name": _nameLabel = go.GetComponent<UILabel>(); _nameLabelColor = _nameLabel.color; _objects.Add(go); break;
                case "UserName": _userName = go.GetComponent<UILabel>(); _objects.Add(go); break;
                // Matching is exact, so the trailing space in "Faction " must also be present in
                // the child's name. GetPreSpacing and GetWidth use the same string.
                case "Faction ": _factionIcon = go.GetComponent<UISprite>(); _objects.Add(go); break;
                default:
                    // The guild name label is recognised by a StringTable name. It is still added
                    // to the layout list like every other default child.
                    if (go.name == StringTable.Get(-474646145)) { _guildName = go.GetComponent<UILabel>(); }
                    _objects.Add(go);
                    break;
            }
        }
        // Lays the children out once with their prefab visibility, before any lord is set.
        UpdateSpacing();
    }
    #endregion

    #region Properties
    public GameObject GetRootObject()
    {
        return _card;
    }
    public LordInfo GetLordInfo()
    {
        return _lord;
    }
    public void SetLordInfo(LordInfo lord)
    {
        _lord = lord;
        UpdateLord();
    }
    public bool GetShowContinentName()
    {
        return _showContinentName;
    }
    /// <summary>
    /// Only stores the flag. It affects the user name at the next SetLordInfo call, not the current
    /// text.
    /// </summary>
    public void SetShowContinentName(bool show)
    {
        _showContinentName = show;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Each badge is updated only if its child was found. A null lord hides the VIP, guild,
    /// faction, user name and guild name badges. The name label stays visible and shows the
    /// localized "UnknownLord" text. Spacing is recomputed at the end because visibility and widths
    /// may have changed.
    /// </summary>
    private void UpdateLord()
    {
        if (_vipIndicator != null)
        {
            // The VIP badge appears only for VIP level 4 and above. The label's parent object is
            // what gets toggled, and the level is shown in Roman numerals.
            if (_lord != null && _lord.VIPLevel > 3)
            {
                _vipIndicator.transform.parent.gameObject.SetActive(true);
                _vipIndicator.text = _lord.VIPLevel.ToRomanString();
            }
            else { _vipIndicator.transform.parent.gameObject.SetActive(false); }
        }
        if (_guildIcon != null)
        {
            // System accounts get a fixed sprite sized 60 by 58 at y = -14. This check runs before
            // the guild check, so it wins even when the lord also has a guild.
            if (_lord != null && _lord.IsSystemAccount)
            {
                _guildIcon.gameObject.SetActive(true);
                _guildIcon.spriteName = StringTable.Get(-474646213);
                _guildIcon.width = 60;
                _guildIcon.height = 58;
                Vector3 position = _guildIcon.transform.localPosition;
                position.y = -14;
                _guildIcon.transform.localPosition = position;
            }
            else if (_lord != null && _lord.GuildInfo != null ) {
                _guildIcon.gameObject.SetActive(true);
                _guildIcon.spriteName = _lord.GuildInfo.GuildRankIcon;
                _guildIcon.width = (int)_guildIconSize.x;
                _guildIcon.height = (int)_guildIconSize.y;
                Vector3 position = _guildIcon.transform.localPosition;
                position.y = _guildIconY;
                _guildIcon.transform.localPosition = position;
            }
            else { _guildIcon.gameObject.SetActive(false); }
        }
        if (_factionIcon != null)
        {
            if (_lord != null && !_lord.IsSystemAccount)
            {
                _factionIcon.spriteName = _lord.FactionSymbol;
                _factionIcon.gameObject.SetActive(true);
            }
            else { _factionIcon.gameObject.SetActive(false); }
        }
        if (_nameLabel != null)
        {
            _nameLabel.gameObject.SetActive(true);
            // The colour is reset to the prefab colour first, so a blue colour set for a system
            // account does not carry over to the next lord.
            _nameLabel.color = _nameLabelColor;
            if (_lord != null)
            {
                _nameLabel.text = _lord.NameWithShortCode;
                if (_lord.IsSystemAccount)
                {
                    _nameLabel.color = GameViewHelper.GetBlueColor();
                }
            }
            else { _nameLabel.text = Localization.Get("UnknownLord"); }
        }
        if (_userName != null)
        {
            if (_lord != null)
            {
                _userName.gameObject.SetActive(true);
                _userName.text = _lord.Name;
                // Adds a "[kingdom id] " prefix only when the flag is on and the lord's continent
                // is a different object from the current player's. The comparison is by reference,
                // not by value.
                if (GetShowContinentName() && _lord.Continent != null && (object)_lord.Continent != (object)Player.Current.Continent)
                {
                    _userName.text = string.Format("[{0}] {1}", _lord.Continent.KingdomId, _userName.text);
                }
            }
            else { _userName.gameObject.SetActive(false); }
        }
        if (_guildName != null)
        {
            if (_lord != null)
            {
                _guildName.gameObject.SetActive(true);
                _guildName.text = _lord.NameWithGuild;
            }
            else { _guildName.gameObject.SetActive(false); }
        }
        UpdateSpacing();
    }
    /// <summary>
    /// Only children with activeSelf set take part. Each is placed at the running x plus its
    /// pre-spacing, then x advances by its width plus a 16 gap. For example, a VIP label 40 wide at
    /// scale 1 is 122 wide, so the next child starts at 138, minus its own pre-spacing.
    /// </summary>
    private void UpdateSpacing()
    {
        int posX = 0;
        for (int i = 0; i < _objects.Count; i++)
        {
            if (_objects[i].activeSelf)
            {
                Vector3 position = _objects[i].transform.localPosition;
                position.x = posX + GetPreSpacing(_objects[i]);
                _objects[i].transform.localPosition = position;
                posX += GetWidth(_objects[i]) + 16;
            }
        }
    }
    /// <summary>
    /// The guild icon is pulled 16 to the left unless the lord is a system account. The faction
    /// icon is always pulled 16 to the left. Other children get no offset.
    /// </summary>
    private int GetPreSpacing(GameObject gameobject)
    {
        int spacing = 0;
        switch (gameobject.name)
        {
            case "Guild Icon":
                {
                    if (_lord != null && _lord.IsSystemAccount)
                    {
                        spacing = 0;
                    }
                    else
                    {
                        spacing = -16;
                    }
                } break;
            case "Faction ":
                {
                    spacing = -16;
                } break;
            default: break;
        }
        return spacing;
    }
    /// <summary>
    /// The VIP badge is its label's scaled width plus 82. The faction icon and a non-system guild
    /// icon take 32 off their scaled width. Everything else uses its scaled widget width as is.
    /// </summary>
    private int GetWidth(GameObject gameobject)
    {
        int width = 0;
        switch (gameobject.name)
        {
            case "VIPIndicator":
                {
                    width = (int)((float)_vipIndicator.width * _vipIndicator.transform.localScale.x) + 82;
                } break;
            case "Faction ":
                {
                    width = GetMaxWidth(gameobject) - 32;
                }
                break;
            case "Guild Icon":
                {
                    if (_lord != null && _lord.IsSystemAccount)
                    {
                        width = GetMaxWidth(gameobject);
                    }
                    else
                    {
                        width = GetMaxWidth(gameobject) - 32;
                    }
                } break;
            default: { width = GetMaxWidth(gameobject); } break;
        }
        return width;
    }
    private int GetMaxWidth(GameObject gameObject)
    {
        int width = 0;
        UILocalize locale = gameObject.GetComponent<UILocalize>();
        // Calling Start on a UILocalize object makes NGUI reapply the localized text, so the width
        // read next reflects the current language. A child without a UIWidget measures 0.
        if (locale != null) { gameObject.SendMessage("Start"); }
        UIWidget widget = gameObject.GetComponent<UIWidget>();
        if (widget != null) { width = (int)((float)widget.width * widget.transform.localScale.x); }
        return width;
    }
    #endregion
}
#endregion
