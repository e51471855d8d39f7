#nullable disable

  /// <summary>
  /// This class is used to import bonus information from the master data.
  /// </summary>
  public sealed class BonusEntry
  {
    [StringKey("A")] public int ItemId;

    [StringKey("B")] public int BonusId;

    [StringKey("C")] public int Rank;

    /// <summary>
    /// Localization key of the name.
    /// </summary>
    [StringKey("D")] public string NameKey;

    /// <summary>
    /// Localization key of the description.
    /// </summary>
    [StringKey("E")] public string DescriptionKey;

    [StringKey("F")] public string Tag;

    [StringKey("G")] public IntPair[] Requirements;

    [StringKey("H")] public int BaseValue;

    [StringKey("I")] public int SortOrder;

    /// <summary>
    /// The icon prefab of a talent level (F).
    /// </summary>
    [Singleton] public string IconPrefab { get { return Tag; } }

    [Singleton]
    public CityBonus BonusInfo
    {
      get { return CityBonus.GetBonus(BonusId); }
    }

    [Singleton]
    public float BonusValue
    {
      // Values are stored in thousandths, e.g. base 1500 plus amount 250 gives 1.75.
      get { return (BaseValue + CityBonus.GetBonus(BonusId).Amount) / 1000f; }
    }

    [Singleton]
    public float BonusValueDelta
    {
      get
      {
        float r = BonusValue;
        // Rank 1 has no previous level, so its delta is the full value; higher ranks subtract the
        // value of rank minus one.
        if (Rank > 1)
          r -= LevelTable.Current.GetEntry(ItemId, Rank - 1).BonusValue;
        return r;
      }
    }

    [Singleton]
    public string Name
    {
      get { return Localization.Get(NameKey); }
    }

    [Singleton]
    public string Description
    {
      get
      {
        // BonusValue is passed twice, so the localized format may use either {1} or {2}.
        return string.Format(Localization.Get(DescriptionKey), CityBonus.GetBonus(BonusId).Name, BonusValue, BonusValue);
      }
    }
  }
