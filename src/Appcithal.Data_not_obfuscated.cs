/*
 * Holds a unit record and derives read-only values from it: classFlags is split into a class part
 * and a flag part, localized strings come from stored keys, and the disabled state is looked up in
 * the current unit layout. Clone copies the record memberwise, then swaps its three nested objects
 * for the results of ResourceHelper.CloneValue. The three request classes pass a number and a
 * short string to the ServerRequest base. GuildUpdateRequest also installs a shared deferred
 * handler that copies selected reply fields into the player's current guild.
 */
using System;

public sealed class UnitData : ICloneable {
    /// <summary>
    /// Each field carries its own letter, A through T in declaration order, and no two fields share
    /// a letter.
    /// </summary>
    [StringKey("A")]
    public int unitId;
    [StringKey("B")]
    public int level;
    [StringKey("C")]
    public string nameKey;
    [StringKey("D")]
    public ResourceCost unitTemplate;
    [StringKey("E")]
    public UnitStats heroTemplate;
    [StringKey("F")]
    public PrefabEntry visual;
    [StringKey("G")]
    public long experience;
    [StringKey("H")]
    public string descriptionKey;
    [StringKey("I")]
    public int stateId;
    [StringKey("J")]
    public int count;
    [StringKey("K")]
    public int health;
    /// <summary>
    /// Packs two values: bits 12 to 23 (mask 0xFFF000) are read by Flag, IsHero and IsEliteUnit,
    /// and every other bit belongs to Class.
    /// </summary>
    [StringKey("L")]
    public int classFlags;
    [StringKey("M")]
    public long cost;
    [StringKey("N")]
    public int rank;
    [StringKey("O")]
    public float attack;
    [StringKey("P")]
    public float defense;
    [StringKey("Q")]
    public float speed;
    [StringKey("R")]
    public float range;
    [StringKey("S")]
    public float morale;
    [StringKey("T")]
    public float stamina;
    public UnitData() {

    }

    [Singleton]
    public int UnitSpace {
        get {
            int result = 1;
            // The result is never below 1. A null unitTemplate gives 1, a MinimumLevel of 0 or
            // less is raised to 1, and MinimumLevel 3 gives 3.
            int value = unitTemplate != null ? unitTemplate.MinimumLevel : 1;
            return Math.Max(result, value);
        }
    }

    [Singleton]
    public int Class {
        get {
            // For example, classFlags 0x1002 gives Class 2 and Flag 0x1000, so that unit is a hero
            // whose class label comes from unit_Tag_2.
            return classFlags & ~0xFFF000;
        }
    }

    [Singleton]
    public int Flag {
        get {
            return classFlags & 0xFFF000;
        }
    }

    [Singleton]
    public bool IsHero {
        get {
            // Flag is masked to bits 12 to 23, so it is never negative and the > 0 test equals
            // "bit set".
            return (this.Flag & 0x1000) > 0;
        }
    }

    [Singleton]
    public bool IsEliteUnit {
        get {
            return (this.Flag & 0x2000) > 0;
        }
    }

    public object Clone() {
        // The memberwise copy shares the reference fields, so those three fields are replaced. The
        // strings need no swap.
        var result = (UnitData)this.MemberwiseClone();
        result.unitTemplate = ResourceHelper.CloneValue(unitTemplate);
        result.visual = ResourceHelper.CloneValue(visual);
        result.heroTemplate = ResourceHelper.CloneValue(heroTemplate);
        return result;
    }

    [Singleton]
    public string Name {
        get {
            return Localization.Get(this.nameKey);
        }
    }

    [Singleton]
    public string Description {
        get {
            return Localization.Get(this.descriptionKey);
        }
    }

    [Singleton]
    public float ViewScale {
        get {
            // Needs visual to be set. The result is the prefab's own Scale times the current
            // ZoomMultiplier.
            return this.visual.Scale * GameSettings2.Current.ZoomMultiplier;
        }
    }

    [Singleton]
    public string ClassString {
        get {
            // Any Class other than 1 or 2 keeps this default label.
            string result = Localization.Get("unit_Bubble_3");
            switch (Class) {
                case 1:
                    result = Localization.Get("unit_Tag_1");
                    break;
                case 2:
                    result = Localization.Get("unit_Tag_2");
                    break;
            }
            return result;
        }
    }

    [Singleton]
    public bool IsDisabled {
        get {
            bool result = false;
            // With no current layout the unit counts as enabled. Otherwise it is disabled only
            // when FindUnit(stateId, 1) returns an entry whose IsDisabled is set.
            if (null != UnitLayoutData.Current) {
                var info = UnitLayoutData.Current.FindUnit(stateId, 1);
                result = null != info && info.IsDisabled;
            }
            return result;
        }
    }

    private int GetBonus(int index) {
        int result = 0;
        // Gives 0 when the player's Bonus array is null or when index is not below its length.
        if(null != Player.Current.Bonus && index < Player.Current.Bonus.Length) {
            result = Player.Current.Bonus[index];
        }
        return result;
    }
}
public sealed class GuildInfoRequest :  ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
    public GuildInfoRequest() : base(910, "rs") {

    }
}
public sealed class GuildUpdateRequest :  ServerRequest<SettingsRequest, GiftResponse> {
    public GuildUpdateRequest() : base(703, "ff") {
        // Errors are not shown to the user. Replies go to the static handler below, which is
        // shared by every instance.
        this.SetShowErrors(false);
        this.SetDeferredHandler(responseHandler);
    }

    /// <summary>
    /// Acts only on a successful reply while the player has a guild. Remaining is a bitmask: each
    /// set bit names one guild property that this reply refreshes. ResultCode and Message feed
    /// several bits, so Remaining 0x22 (2 | 32) stores the same ResultCode as both ApplicantCount
    /// and GuildRegionCount.
    /// </summary>
    private static ServerRequest<SettingsRequest, GiftResponse>.ResponseCallback responseHandler = delegate (GiftResponse res, ManagedSocket socket) {
        if(Mineria.Network.BaseResponse.SUCCESS(res) && Player.Current.CurrentGuild != null) {
            if ((res.Remaining & 1L) > 0) {
                Player.Current.CurrentGuild.NotifyGuildChanged();
            }
            if ((res.Remaining & 32L) > 0) {
                Player.Current.CurrentGuild.GuildRegionCount = res.ResultCode;
            }
            if ((res.Remaining & 2L) > 0) {
                Player.Current.CurrentGuild.ApplicantCount = res.ResultCode;
                Player.Current.CurrentGuild.NotifyMembersChanged();
            }
            if ((res.Remaining & 4L) > 0) {
                Player.Current.CurrentGuild.MarkMembersDirty();
            }
            if ((res.Remaining & 64L) > 0) {
                // Bit 64 also turns off map auto-scroll once the conquest list is stored.
                Player.Current.CurrentGuild.ComplexToConquer = res.Entries;
                SH.Scene.MainScene.SetMapAutoScroll(false);
            }
            if ((res.Remaining & 256L) > 0) {
                Player.Current.CurrentGuild.NextComplexReset = res.ServerTime;
            }
            if ((res.Remaining & 512L) > 0) {
                Player.Current.CurrentGuild.Bonus = res.ClaimedIds;
            }
            if ((res.Remaining & 1024L) > 0) {
                Player.Current.CurrentGuild.Technology = res.Items;
            }
            if ((res.Remaining & 16384L) > 0) {
                Player.Current.CurrentGuild.Medals = res.Logs;
            }
            if ((res.Remaining & 128L) > 0) {
                // Bit 128 takes the colour from Message and the change count from ResultCode.
                Player.Current.CurrentGuild.GuildColor = res.Message;
                Player.Current.CurrentGuild.GuildColorChangeCout = res.ResultCode;
            }
            if ((res.Remaining & 16L) > 0) {
                // Bit 16 writes to Player.Current.GuildInfo, not to CurrentGuild.
                Player.Current.GuildInfo.GuildName = res.Guild.GuildName;
                Player.Current.GuildInfo.GuildShortCode = res.Guild.GuildShortCode;
                Player.Current.GuildInfo.CoA = res.Guild.CoA;
            }
            if ((res.Remaining & 2048L) > 0) {
                Player.Current.CurrentGuild.ArenaSignupDate = res.Message;
            }
            if ((res.Remaining & 4096L) > 0) {
                Player.Current.CurrentGuild.CurrentContinentID = res.Message;
            }
            if ((res.Remaining & 8192L) > 0) {
                Player.Current.CurrentGuild.Faction = res.ResultCode;
            }
            if (res.MapCell != null) {
                // Bit 8 picks which notice to show; the map cell position goes in a single long,
                // X in the high 32 bits and Y in the low.
                if ((res.Remaining & 8L) > 0) {
                    string msg = string.Format(Localization.Get("guild_formulateStrategy_hint_4"), res.Message, res.MapCell.NameWithRegion);
                    Action proc = delegate () {
                        // For example, X 3 and Y 5 give (3 << 32) | 5 = 12884901893.
                        SH.Scene.MainScene.IntoScene((long)res.MapCell.X << 32 | res.MapCell.Y);
                    };
                    MessageDialog2.ShowMessageWithCallback(msg, proc);
                } else {
                    string msg = string.Format(Localization.Get("guild_formulateStrategy_hint_5"), res.Message, res.MapCell.NameWithRegion);
                    Action proc = delegate () {
                        // The continent id is stored only when the notice's callback runs, not
                        // when the reply arrives.
                        Player.Current.CurrentGuild.CurrentContinentID = res.Message;
                    };
                    MessageDialog2.ShowNoticeWithCallback(msg, proc);
                }
            }
            if (res.Rewards != null) {
                // The count is read before the gifts are replaced, so the hint appears only when
                // RefreshGiftCounts changes it.
                int counter = Player.Current.GuildGiftCount;
                Player.Current.CurrentGuild.Gifts = res.Rewards;
                Player.Current.RefreshGiftCounts();
                if (Player.Current.GuildGiftCount != counter) {
                    MessageDialog2.ShowMessage(Localization.Get("guild_pickUpGifts_hint_2"));
                }
            }
            if(null != res.Profile) {
                // Passes the profile record to the event stat cache, which stores it under its
                // Label and notifies its listeners.
                EventStatCache.Instance.AddStatCache(res.Profile);
            }
        }
    };
}
public sealed class GuildQueryRequest :  ServerRequest<TroopTransferRequest, ArmyBattleResponse> {
    public GuildQueryRequest() : base(504, "ayh") {
        this.SetShowErrors(false);
    }
}
