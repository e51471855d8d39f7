/*
 * Holds one guild member's profile for display. Each stored value sits in a private field, and its
 * property setter passes the change through _SetProperty with a name string from StringTable,
 * which is how observers hear of it. The public fields continentId, rank and guild change without
 * any such notice. Portrait prefab, faction name and icon, lord info and continent are computed
 * from the stored fields on every read, not kept. OnlineState turns the time since the last login
 * into a localized label, using the current server config's rules.
 */
using System;

using Mineria.Data;
using SH.Model;

/// <summary>
/// Model class for a guild member.
/// </summary>
public sealed class GuildMember : ObservableEntity
{
    #region Private Fields
    [Singleton] string _name;

    /// <summary>
    /// A plain field: both Continent and UserId read it, but setting it raises no change notice.
    /// </summary>
    [StringKey("B")]
    public string continentId;

    [Singleton] int _portrait;
    [Singleton] int _guildRank;
    [Singleton] long _honor;
    [Singleton] int _faction;
    [Singleton] long _timeHelped;
    [Singleton] long _power;
    [Singleton] long _statsValue;
    /// <summary>
    /// OnlineState measures the time from this value to the server clock.
    /// </summary>
    [Singleton] DateTime _lastLogin;
    [Singleton] DateTime _lastJoin;
    [Singleton] string _portraitId;
    [Singleton] long _arenaPoints;

    [Singleton]
    bool _isSelected;

    [Singleton]
    public int rank;

    [Singleton]
    public Guild guild;
    #endregion Private Fields

    #region Public Properties
    [StringKey("A")]
    public string Name {
        get { return _name; }
        // Like every setter here, it hands the field to _SetProperty with its own StringTable key
        // rather than assigning it directly.
        set { _SetProperty(StringTable.igx(-474622391), ref _name, value); }
    }

    [StringKey("C")]
    public int Portrait {
        get { return _portrait; }
        set { _SetProperty(StringTable.igx(-474633062), ref _portrait, value); }
    }

    /// <summary>
    /// Recomputed on each read from both _portrait and _portraitId, so it changes whenever either
    /// one does.
    /// </summary>
    [Singleton]
    public string PortraitPrefab => Player.GetPortraitPath(_portrait, _portraitId);

    [StringKey("D")]
    public int GuildRank {
        get { return _guildRank; }
        set { _SetProperty(StringTable.igx(-474683069), ref _guildRank, value); }
    }

    [StringKey("E")]
    public long Honor {
        get { return _honor; }
        set { _SetProperty(StringTable.igx(-474628072), ref _honor, value); }
    }

    [StringKey("F")]
    public int Faction {
        get { return _faction; }
        set { _SetProperty(StringTable.igx(-474636442), ref _faction, value); }
    }

    /// <summary>
    /// Derived from _faction on each read; setting Faction notifies only under Faction's key, not
    /// under this property's.
    /// </summary>
    [Singleton]
    public string FactionName => Player.GetFactionName(_faction);

    [Singleton]
    public string FactionIcon => Player.GetFactionIconName(_faction);

    [StringKey("H")]
    public long TimeHelped {
        get { return _timeHelped; }
        set { _SetProperty(StringTable.igx(-474643384), ref _timeHelped, value); }
    }

    [StringKey("I")]
    public long Power {
        get { return _power; }
        set { _SetProperty(StringTable.igx(-474643746), ref _power, value); }
    }

    [StringKey("J")]
    public long StatsValue {
        get { return _statsValue; }
        set { _SetProperty(StringTable.igx(-474683053), ref _statsValue, value); }
    }

    [StringKey("K")]
    public DateTime LastLogin {
        get { return _lastLogin; }
        set { _SetProperty(StringTable.igx(-474683104), ref _lastLogin, value); }
    }

    [StringKey("L")]
    public DateTime LastJoin {
        get { return _lastJoin; }
        set { _SetProperty(StringTable.igx(-474683088), ref _lastJoin, value); }
    }

    [StringKey("M")]
    public string PortraitID {
        get { return _portraitId; }
        set {
            _SetProperty(StringTable.igx(-474646527), ref _portraitId, value);
            // A second notice under the key Portrait's setter uses, because PortraitPrefab depends
            // on the id as well as on Portrait.
            _NotifyPropertyChanged(StringTable.igx(-474633062));
        }
    }

    [StringKey("N")]
    public long ArenaPoints {
        get { return _arenaPoints; }
        set { _SetProperty(StringTable.igx(-474643367), ref _arenaPoints, value); }
    }

    [Singleton]
    public bool IsSelected {
        get { return _isSelected; }
        set { _SetProperty(StringTable.igx(-474680665), ref _isSelected, value); }
    }

    /// <summary>
    /// Gets the equivalent <see cref="LordInfo"/> structure.
    /// </summary>
    /// <value>The <see cref="LordInfo"/> structure.</value>
    [Singleton]
    public LordInfo Lord => LordInfo.FromGuildMember(this);

    /// <summary>
    /// Gets a localized string that indicates the current online status. 
    /// </summary>
    /// <value>A localized string.</value>
    [Singleton]
    public string OnlineState {
        get {
            var ret = string.Empty;

            // With no rules configured, the label stays an empty string.
            if (ServerConfig.Current.rules != null) {
                // Elapsed time is server now minus LastLogin; a login later than server now gives
                // negative days, which match the first rule.
                var devTime = ServerClock.GetServerNow() - LastLogin;

                // The first rule whose Code is at or above the elapsed days wins. For example,
                // with Codes 1, 7 and 30 and a last login 3.5 days ago, the rule with Code 7 is
                // chosen.
                for (var i = 0; i < ServerConfig.Current.rules.Length; i++) {
                    if (devTime.TotalDays <= ServerConfig.Current.rules[i].Code) {
                        ret = Localization.Get(ServerConfig.Current.rules[i].Description);
                        break;
                    }
                }

                // Falls back to the last rule when no Code reaches the elapsed days, such as 45
                // days with the Codes above. It also falls back when the matched description
                // localizes to an empty string.
                if (string.IsNullOrEmpty(ret)) {
                    ret = Localization.Get(ServerConfig.Current.rules[ServerConfig.Current.rules.Length - 1].Description);
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Gets the continent where the member is located.
    /// </summary>
    [Singleton]
    public Continent Continent => WorldMap.Current.GetContinentById(continentId);

    /// <summary>
    /// The member's user id (continentId holds it; its prefix names the continent).
    /// </summary>
    [Singleton]
    public string UserId => continentId;
    #endregion Public Properties
}
