/// <summary>
/// Holds one battle's figures for attacker and defender, each public field carrying a short
/// StringKey that GetMemberAccessors uses as its key, and derives views for whoever reads it.
/// Outcome is stored from the defender's side: OutcomeForUser mirrors it through GetOpposingSide
/// for anyone not matching DefenderLord. The result text, and the choice of troop list in
/// IsRevivable and RevivableTroops, follow the current player's side. RevivableTroops builds on
/// IsRevivable and TakeCarryableTroops. The static helpers map outcome, kind, mode and side codes
/// to text, colours and icons, and CompareTo sorts newest first.
/// </summary>
public sealed class BattleReport : Mineria.Data.ObservableEntity, System.IComparable<BattleReport>
{
    [StringKey("A")]
    public SH.Model.MapCell Cell;
    [StringKey("B")]
    public int Kind;
    [StringKey("C")]
    public long AttackerBaseHonor;
    [StringKey("D")]
    public SH.Model.LordInfo DefenderLord;
    [StringKey("E")]
    public int Outcome;
    [StringKey("F")]
    public System.DateTime BattleTime;
    [StringKey("G")]
    public long AttackerGold;
    [StringKey("H")]
    public long DefenderGold;
    [StringKey("I")]
    public long LootGold;
    [StringKey("J")]
    public long DefenderBaseHonor;
    [StringKey("K")]
    public string AttackerName;
    [StringKey("L")]
    public string DefenderName;
    [StringKey("M")]
    public SH.Model.Troop[] AttackerSentTroops;
    [StringKey("N")]
    public SH.Model.Troop[] DefenderSentTroops;
    [StringKey("O")]
    public string ReportSummary;
    [StringKey("P")]
    public long AttackerArmyPower;
    [StringKey("Q")]
    public long DefenderArmyPower;
    [StringKey("R")]
    public int[] AttackerHeroIds;
    [StringKey("S")]
    public int[] DefenderHeroIds;
    [StringKey("T")]
    public LootRecord[] BattleEvents;
    [StringKey("U")]
    public SH.Model.MapCell AttackerCell;
    [StringKey("V")]
    public SH.Model.Troop[] DefenderRemainingTroops;
    [StringKey("W")]
    public SH.Model.Troop[] AttackerRemainingTroops;
    [StringKey("X")]
    public string AttackerAlliance;
    [StringKey("Y")]
    public int AttackerBonusHonor;
    [StringKey("Z")]
    public string DefenderAlliance;
    [StringKey("AA")]
    public MarchData AttackerGeneral;
    [StringKey("AB")]
    public MarchData DefenderGeneral;
    [StringKey("AC")]
    public int PointsMode;
    [StringKey("AD")]
    public int AttackerSpecialPoints;
    [StringKey("AE")]
    public int DefenderSpecialPoints;
    /// <summary>
    /// Backing field for IsRead; being private it falls outside the public field scan in
    /// GetMemberAccessors, so the flag is listed only through the property's "Read" key.
    /// </summary>
    [Singleton]
    private bool isRead;

    /// <summary>
    /// Reads the lord from Cell, not DefenderLord, which the defender checks below use; a null Cell
    /// throws NullReferenceException here.
    /// </summary>
    [Singleton]
    public SH.Model.LordInfo Defender
    {
        get
        {
            return Cell.Lord;
        }
    }

    [Singleton]
    public bool IsVictory
    {
        get
        {
            // True for every Outcome except 2, including codes outside the four that
            // GetOpposingSide knows.
            return !(Outcome == 2);
        }
    }

    [Singleton]
    public string CurrentUserReportResultString
    {
        get
        {
            return GetResultText(this.OutcomeForUser(Player.Current.Id));
        }
    }

    /// <summary>
    /// The stored Outcome is taken as the defender's view; any other user gets the mirrored code,
    /// so a stored 1 becomes 2 for the attacker. When DefenderLord is null every user gets the
    /// mirrored code.
    /// </summary>
    public int OutcomeForUser(string userId)
    {
        int outcome;
        if (IsUserDefender(userId))
        {
            outcome = Outcome;
        }
        else
        {
            outcome = GetOpposingSide(Outcome);
        }

        return outcome;
    }

    [Singleton]
    public long AttackerTotalHonor
    {
        get
        {
            // Only the attacker has bonus honor; base 100 plus bonus 20 gives 120.
            return AttackerBaseHonor + AttackerBonusHonor;
        }
    }

    [Singleton]
    public long AttackerPoints
    {
        get
        {
            long points;
            // Mode 1 switches to the special points; any other mode uses honor, so mode 0 with
            // base 100 and bonus 20 gives 120.
            if (PointsMode == 1)
            {
                points = AttackerSpecialPoints;
            }
            else
            {
                points = AttackerTotalHonor;
            }

            return points;
        }
    }

    [Singleton]
    public long DefenderPoints
    {
        get
        {
            long points;
            // Same mode switch as AttackerPoints, but the honor side uses only the defender's base
            // honor since the defender has no bonus field.
            if (PointsMode == 1)
            {
                points = DefenderSpecialPoints;
            }
            else
            {
                points = DefenderBaseHonor;
            }

            return points;
        }
    }

    [Singleton]
    public string BattlePointsIcon
    {
        get
        {
            return GetPointsIcon(PointsMode);
        }
    }

    [StringKey("Read")]
    public bool IsRead
    {
        get
        {
            return isRead;
        }

        set
        {
            this._SetProperty<bool>(StringTable.igx(-474680750), ref isRead, value);
        }
    }

    [Singleton]
    public bool IsReplayExpired
    {
        get
        {
            // Expires once the retention days have passed since the battle by server time: a
            // battle at noon on day 10 with 7 retention days counts as expired just after noon on
            // day 17.
            return BattleTime.AddDays(GameSettings2.Current.ReportRetentionDays) < ServerClock.GetServerNow();
        }
    }

    [Singleton]
    public bool IsRevivable
    {
        get
        {
            bool revivable = false;
            // Only kind 1 battles can be revivable. Seen as defender, it needs the defender left
            // with no units while the attacker sent some; seen as attacker, the two sides swap.
            if (Kind == 1)
            {
                if (this.IsPlayerDefender(Player.Current))
                {
                    revivable = SH.Model.Troop.CalculateUnitCount(DefenderRemainingTroops) == 0L && SH.Model.Troop.CalculateUnitCount(AttackerSentTroops) > 0L;
                }
                else
                {
                    revivable = SH.Model.Troop.CalculateUnitCount(AttackerRemainingTroops) == 0L && SH.Model.Troop.CalculateUnitCount(DefenderSentTroops) > 0L;
                }
            }

            return revivable;
        }
    }

    [Singleton]
    public SH.Model.Troop[] RevivableTroops
    {
        get
        {
            SH.Model.Troop[] troops = null;
            if (IsRevivable)
            {
                if (this.IsPlayerDefender(Player.Current))
                {
                    // TakeCarryableTroops lowers the Amount of each troop in the array it
                    // receives, so it is handed the array built from CopyTroops rather than
                    // AttackerSentTroops itself.
                    troops = TakeCarryableTroops(SH.Model.Troop.CopyTroops(AttackerSentTroops).ToArray());
                }
                else
                {
                    troops = TakeCarryableTroops(SH.Model.Troop.CopyTroops(DefenderSentTroops).ToArray());
                }
            }

            return troops;
        }
    }

    /// <summary>
    /// Moves units out of troops into a new array one unit at a time, round-robin over the stacks,
    /// up to a limit from bonus 39 of the current player. The amounts in the given array are
    /// lowered in place; null input gives an empty array.
    /// </summary>
    public static SH.Model.Troop[] TakeCarryableTroops(SH.Model.Troop[] troops)
    {
        long remaining;
        int index;
        System.Collections.Generic.List<SH.Model.Troop> result = new System.Collections.Generic.List<SH.Model.Troop>();
        if (troops != null)
        {
            long limit;
            foreach (SH.Model.Troop troop in troops)
            {
                // Result starts with one empty entry per input troop so each index lines up with
                // the same stack in troops during the loop.
                result.Add(new SH.Model.Troop() { Type = troop.Type, Level = troop.Level });
            }

            remaining = SH.Model.Troop.CalculateUnitCount(troops);
            long baseAmount = 0L;
            // baseAmount is 0, so the limit is the unit count times the bonus, truncated: 5 units
            // with bonus 0.5 gives 2.
            limit = baseAmount + (long)(System.Math.Max(0L, remaining - baseAmount) * CityBonus.GetBonusValue(39, Player.Current.Bonus));
            // A zero bonus still leaves a limit of 1, so one unit is taken whenever the count is
            // positive.
            limit = System.Math.Max(1L, limit);
            index = 0;
            remaining = System.Math.Min(remaining, limit);
            // Stacks of 3 and 1 with a limit of 2 give one unit from each, 1 and 1 rather than 2
            // and 0; empty stacks are passed over and the index wraps to 0.
            while (remaining > 0L)
            {
                if (troops[index].Amount > 0L)
                {
                    troops[index].Amount--;
                    result[index].Amount++;
                    remaining--;
                }

                index = (index + 1) % troops.Length;
            }

            // Drops entries that received no units, so the returned array no longer lines up with
            // troops by index.
            SH.Model.Troop.RemoveZeroTroops(result);
        }

        return result.ToArray();
    }

    public bool IsPlayerDefender(Player player)
    {
        return IsUserDefender(player.Id);
    }

    public bool IsUserDefender(string userId)
    {
        // A null DefenderLord makes every user count as attacker.
        return DefenderLord != null && DefenderLord.UserID == userId;
    }

    /// <summary>
    /// Mirrors 1 with 2 and 3 with 4; any other code comes back unchanged.
    /// </summary>
    public static int GetOpposingSide(int outcome)
    {
        switch (outcome)
        {
            case 3:
                outcome = 4;
                break;
            case 1:
                outcome = 2;
                break;
            case 2:
                outcome = 1;
                break;
            case 4:
                outcome = 3;
                break;
        }

        return outcome;
    }

    public static string GetResultText(int outcome)
    {
        string text = string.Empty;
        // Codes outside 1 to 4 give an empty string.
        switch (outcome)
        {
            case 1:
                text = Localization.Get(StringTable.igx(-474679859));
                break;
            case 2:
                text = Localization.Get(StringTable.igx(-474679892));
                break;
            case 3:
                text = Localization.Get(StringTable.igx(-474679924));
                break;
            case 4:
                text = Localization.Get(StringTable.igx(-474679705));
                break;
        }

        return text;
    }

    public static string GetBattleTypeName(int kind)
    {
        string text = string.Empty;
        // Kinds other than 1, 2 and 3 give an empty string.
        switch (kind)
        {
            case 1:
                text = Localization.Get(StringTable.igx(-474679713));
                break;
            case 2:
                text = Localization.Get(StringTable.igx(-474679776));
                break;
            case 3:
                text = Localization.Get(StringTable.igx(-474679798));
                break;
        }

        return text;
    }

    public static UnityEngine.Color GetResultColor(int outcome)
    {
        UnityEngine.Color color = GameViewHelper.GetPaleYellowColor();
        // Outcome 4 and unknown codes keep the pale yellow default.
        switch (outcome)
        {
            case 1:
                color = GameViewHelper.GetPaleYellowColor();
                break;
            case 2:
                color = GameViewHelper.GetOrangeColor();
                break;
            case 3:
                color = GameViewHelper.GetGoldColor();
                break;
        }

        return color;
    }

    public static string GetPointsIcon(int mode)
    {
        string icon = StringTable.igx(-474643409);
        // Modes other than 0 and 1 keep the mode 0 icon.
        switch (mode)
        {
            case 0:
                icon = StringTable.igx(-474643409);
                break;
            case 1:
                icon = GameSettings2.Current.PrivacyUrl;
                break;
        }

        return icon;
    }

    public static string GetSideIcon(int side)
    {
        string icon = StringTable.igx(-474648407);
        // Side 1 has its own icon; side 0 and any other value share the default.
        switch (side)
        {
            case 0:
                icon = StringTable.igx(-474648407);
                break;
            case 1:
                icon = StringTable.igx(-474671840);
                break;
        }

        return icon;
    }

    public int CompareTo(BattleReport other)
    {
        // Arguments are reversed so a later BattleTime sorts first; a null other throws
        // NullReferenceException.
        return other.BattleTime.CompareTo(BattleTime);
    }
}
