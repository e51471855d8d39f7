/// <summary>
/// A continent's details from the server (Continent.Details): war state and times, throne, naming,
/// the flags of its special rules and a schedule for each faction.
/// </summary>
public sealed class ContinentDetails {
    [StringKey("M")] public int jpa = 4;
    [StringKey("N")]
    public int jpb = 1;
    [StringKey("A")] public string jor;
    [StringKey("B")] public System.DateTime jos;
    [StringKey("C")] public int jot;
    [StringKey("D")] public string[] flagNames;
    [StringKey("E")] public string title;
    [StringKey("F")] public string jow;
    /// <summary>
    /// Bit set read by the properties below. The bits used are 1, 2, 4, 256, 512, 2048, 4096, 8192,
    /// 16384, 32768, 65536 and 262144 through 67108864.
    /// </summary>
    [StringKey("J")] public int flags;
    [StringKey("K")] public string[] scheduleTimes;
    [StringKey("L")] public string region;
    [StringKey("S")] public System.DateTime jpc;
    [StringKey("T")] public System.DateTime jpd;
    [StringKey("U")] public int level;
    [StringKey("V")] public string jpf;
    [StringKey("X")] public string url;
    [StringKey("Y")] public string iconName;
    [StringKey("Z")] public System.DateTime jpi;
    [StringKey("AA")] public int jpj = -1;
    [StringKey("AB")] public int jpk;
    [StringKey("AF")] public System.DateTime jpl;
    [StringKey("AG")] public Mineria.Data.Point jpm;
    [StringKey("AH")] public SH.Model.LordInfo jpn;
    [StringKey("AI")] public string[] jpo;

    [Singleton]
    public bool NoCollisionOnResource {
        get {
            // Every bit tested here is below the sign bit, so "> 0" behaves the same as "!= 0".
            return (flags & 1) > 0;
        }
    }

    [Singleton]
    public bool TeleportCityAfterMassiveDefeatInForeignSection {
        get {
            return (flags & 2) > 0;
        }
    }

    [Singleton]
    public bool TempleRequiredToPushBorder {
        get {
            return (flags & 4) > 0;
        }
    }

    [Singleton]
    public bool NoShieldNearTemple {
        get {
            return (flags & 256) > 0;
        }
    }

    [Singleton]
    public bool IsElementResourceMode {
        get {
            return (flags & 2048) > 0;
        }
    }

    [Singleton]
    public bool IsKingdomSemiTransparent {
        get {
            return (flags & 4096) > 0;
        }
    }

    [Singleton]
    public bool PopMessageOnTap {
        get {
            return (flags & 8192) > 0;
        }
    }
    
    [Singleton]
    public bool IsKingdomHidden {
        get {
            return (flags & 32768) > 0;
        }
    }
    
    [Singleton]
    public bool HideCities {
        get {
            return (flags & 16384) > 0;
        }
    }
    
    [Singleton]
    public bool ShowCoAInstead {
        get {
            return (flags & 65536) > 0;
        }
    }

    [Singleton]
    public bool TeleportCooldownAfterAttack {
        get {
            return (flags & 512) > 0;
        }
    }

    [Singleton]
    public bool OverrideGlobalHospitalEnergyCap {
        get {
            return (flags & 262144) > 0;
        }
    }
    
    [Singleton]
    public bool EnableHospitalEnergyCap {
        get {
            return (flags & 524288) > 0;
        }
    }
    
    [Singleton]
    public bool CrossKingdomWarStartCountdown {
        get {
            return (flags & 1048576) > 0;
        }
    }
    
    [Singleton]
    public bool CrossKingdomWarEndCountdown {
        get {
            return (flags & 2097152) > 0;
        }
    }
    
    [Singleton]
    public bool OverrideGlobalBarrackBoost {
        get {
            return (flags & 4194304) > 0;
        }
    }
    
    [Singleton]
    public bool EnableBarrackBoost {
        get {
            return (flags & 8388608) > 0;
        }
    }
    
    [Singleton]
    public bool CheckFactionWarTechnology {
        get {
            return (flags & 16777216) > 0;
        }
    }
    
    [Singleton]
    public bool HideTempleOnMiniMap {
        get {
            return (flags & 67108864) > 0;
        }
    }
    
    /// <summary>
    /// True only strictly between jpc and jpd in server time. Unset default
    /// dates always give false.
    /// </summary>
    [Singleton]
    public bool IsGuildHomelandBorderDown {
        get {
            System.DateTime now = ServerClock.GetServerNow();
            return this.jpc < now && now < this.jpd;
        }
    }

    /// <summary>
    /// Returns null for a missing array, an index out of range or an empty entry, and never throws
    /// for a bad index.
    /// </summary>
    public System.Nullable<System.DateTime> GetScheduledTime(int index) {
        System.Nullable<System.DateTime> ret;
        ret = default(System.Nullable<System.DateTime>);
        if (scheduleTimes != null && 0 <= index && index < scheduleTimes.Length && !string.IsNullOrEmpty(scheduleTimes[index])) {
            ret = JsonHelper.GetInstance().ParseDateTime(scheduleTimes[index]);
        }
        return ret;
    }

    public bool IsNotScheduled(int index) {
        return !GetScheduledTime(index).HasValue;
    }

    public bool IsScheduledAhead(int index) {
        System.Nullable<System.DateTime> scheduled = GetScheduledTime(index);
        return (scheduled.HasValue && scheduled.Value > ServerClock.GetServerNow());
    }

    /// <summary>
    /// True only when the scheduled time is at least WeekSeconds ahead. A time in the past is
    /// neither cooling down nor within cooldown.
    /// </summary>
    public bool IsCoolingDown(int index) {
        System.Nullable<System.DateTime> scheduled = GetScheduledTime(index);
        return (scheduled.HasValue && scheduled.Value > ServerClock.GetServerNow() && (scheduled.Value - ServerClock.GetServerNow()).TotalSeconds >= GameSettings2.Current.WeekSeconds);
    }

    /// <summary>
    /// True when the scheduled time is ahead by less than WeekSeconds. This is the complement of
    /// IsCoolingDown for future times.
    /// </summary>
    public bool IsWithinCooldown(int index) {
        System.Nullable<System.DateTime> scheduled = GetScheduledTime(index);
        return (scheduled.HasValue && scheduled.Value > ServerClock.GetServerNow() && (scheduled.Value - ServerClock.GetServerNow()).TotalSeconds < GameSettings2.Current.WeekSeconds);
    }

    /// <summary>
    /// Seconds left beyond the last week. With WeekSeconds 604800 and a schedule 700000 seconds
    /// ahead, the result is 95200; in every other state it is 0.
    /// </summary>
    public double GetRemainingCooldown(int index) {
        double ret = 0d;
        if (IsCoolingDown(index)) {
            System.Nullable<System.DateTime> scheduled = GetScheduledTime(index);
            if (scheduled.HasValue) {
                ret = (scheduled.Value - ServerClock.GetServerNow()).TotalSeconds - GameSettings2.Current.WeekSeconds;
            }
        }
        return ret;
    }

    /// <summary>
    /// Seconds until the scheduled time while within the final week, for example 3600 for an hour
    /// ahead. In every other state it is 0.
    /// </summary>
    public double GetElapsedCooldown(int index) {
        double ret = 0d;
        if (IsWithinCooldown(index)) {
            System.Nullable<System.DateTime> scheduled = GetScheduledTime(index);
            if (scheduled.HasValue) {
                ret = (scheduled.Value - ServerClock.GetServerNow()).TotalSeconds;
            }
        }
        return ret;
    }

    /// <summary>
    /// Exact, case-sensitive comparison. A null flagNames array gives false.
    /// </summary>
    public bool HasFlag(string name) {
        bool ret = false;
        if (flagNames != null) {
            for (int i = 0; i < flagNames.Length; i++) {
                if (name == flagNames[i]) {
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }

    [Singleton] public string MessageKey { get { return title; } }
    [Singleton] public int ArenaFactionId { get { return level; } }
    [Singleton] public RegionType RegionType { get { RegionType type; return System.Enum.TryParse(region, out type) ? type : RegionType.None; } }
}
