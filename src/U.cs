public sealed partial class ItemCatalog {
    [StringKey("A")]
    public string Code;
    [Singleton]
    private ItemData[] info;
    [Singleton]
    private System.Collections.Generic.Dictionary<int, ItemData> infoByType = new System.Collections.Generic.Dictionary<int, ItemData>();
    [Singleton]
    private static ItemCatalog current;
    public ItemCatalog() : base() {
    }
    /// <summary>
    /// Setting the array rebuilds infoByType from it; a repeated ItemType makes Dictionary.Add
    /// throw, and null leaves the previous lookup in place while Info becomes null.
    /// </summary>
    [StringKey("B")]
    public ItemData[] Info {
        get {
            return info;
        }
        set {
            info = value;
            if (value != null) {
                infoByType.Clear();
                for (int i = 0; i < value.Length; i++) {
                    infoByType.Add(value[i].ItemType, value[i]);
                }
            }
        }
    }
    /// <summary>
    /// Returns null for an unknown type. On lookup of an unmerged item whose attribute 8 names an
    /// existing ItemInfo, attribute 14 is replaced by that item's Cost and attribute 15 is added
    /// from its MaxStack when missing; IsDirty then marks the shared ItemData so later lookups
    /// return it untouched. If the linked item is not found, nothing is marked and the merge is
    /// tried again next time.
    /// </summary>
    public ItemData FindItem(int type) {
        ItemData item = null;
        if (infoByType.TryGetValue(type, out item) && !item.IsDirty) {
            ItemEffect linkEffect = item.FindAttribute(8);
            if (linkEffect != null) {
                ItemInfo linked = ItemInfo.GetById(linkEffect.Value);
                if (linked != null) {
                    System.Collections.Generic.List<ItemEffect> effects = new System.Collections.Generic.List<ItemEffect>();
                    for (int i = 0; i < item.Attributes.Length; i++) {
                        int effectType = item.Attributes[i].Kind;
                        if (effectType == 14) {
                            continue;
                        }
                        effects.Add(item.Attributes[i]);
                    }
                    effects.Add(new ItemEffect(14, linked.Cost));
                    if (!item.HasAttribute(15)) {
                        effects.Add(new ItemEffect(15, linked.MaxStack));
                    }
                    item.Attributes = effects.ToArray();
                    item.IsDirty = true;
                }
            }
        }
        return item;
    }
    public System.Collections.Generic.List<SH.Model.Item> GetShopItemsAsItems(int attribute) {
        System.Collections.Generic.List<SH.Model.Item> result = new System.Collections.Generic.List<SH.Model.Item>();
        // Keeps catalogue order without sorting; a null Info throws here.
        for (int i = 0; i < Info.Length; i++) {
            if (Info[i].IsShopItem && Info[i].HasAttribute(attribute)) {
                result.Add(new SH.Model.Item() {Type = Info[i].ItemType, Amount = 0});
            }
        }
        return result;
    }
    /// <summary>
    /// Loaded lazily from persistent storage on first read; setting a non-null catalogue replaces
    /// and saves it, while null is ignored.
    /// </summary>
    [Singleton]
    public static ItemCatalog Current {
        get {
            if (current == null) {
                current = AppEnvironment.LoadPersistent<ItemCatalog>(StringTable.Get(-474682779));
            }
            return current;
        }
        set {
            if (value != null) {
                current = value;
                AppEnvironment.SavePersistent(current, StringTable.Get(-474682779));
            }
        }
    }
    /// <summary>
    /// Shop items carrying the attribute, sorted ascending by its value through RankComparer.
    /// </summary>
    public System.Collections.Generic.List<ItemData> GetShopItems(int attribute) {
        System.Collections.Generic.List<ItemData> result = new System.Collections.Generic.List<ItemData>();
        for (int i = 0; i < Info.Length; i++) {
            if (Info[i].IsShopItem && Info[i].HasAttribute(attribute)) {
                result.Add(Info[i]);
            }
        }
        SortByRank(result, attribute);
        return result;
    }
    public void SortByRank(System.Collections.Generic.List<ItemData> items, int attribute) {
        ItemCatalog.RankComparer comparer = new ItemCatalog.RankComparer();
        comparer.rank = attribute;
        items.Sort(new System.Comparison<ItemData>(comparer.Compare));
    }
    /// <summary>
    /// Walks the shop items sorted by attribute 17, moving to the next one while amount exceeds the
    /// capacity chosen so far, then multiplies when even that is too small. With capacities 10, 50,
    /// 100 and prices 5, 20, 35, amount 30 gives 20, and amount 250 reaches capacity 100 and gives
    /// 35 × (250 / 100 + 1) = 105. With no shop items int.MaxValue is returned.
    /// </summary>
    public long GetPrice(long amount) {
        System.Collections.Generic.List<ItemData> shopItems = GetShopItems(17);
        int capacity = 0;
        long price = int.MaxValue;
        if (shopItems.Count > 0) {
            price = shopItems[0].Price;
            capacity = shopItems[0].GetAttributeValue(17);
        }
        for (int i = 1; i < shopItems.Count; i++) {
            int itemCapacity = shopItems[i].GetAttributeValue(17);
            if (amount > capacity) {
                price = shopItems[i].Price;
                capacity = itemCapacity;
            }
        }
        if (0 < capacity && capacity < amount) {
            price *= amount / capacity + 1;
        }
        return price;
    }
    private sealed partial class RankComparer {
        /// <summary>
        /// Attribute kind whose value decides the order.
        /// </summary>
        internal int rank;
        public RankComparer() {
        }
        /// <summary>
        /// Ascending by the value of the rank attribute.
        /// </summary>
        internal int Compare(ItemData a, ItemData b) {
            return a.GetAttributeValue(rank).CompareTo(b.GetAttributeValue(rank));
        }
    }
}
public sealed class HeroRecruitRequest : ServerRequest<KeyValueRequest, BatchResponse> {
    public HeroRecruitRequest() : base(1302, StringTable.Get(-474687133)) {
    }
}
public sealed class ProfileQueryRequest2 : ServerRequest<PlayerActionRequest, CityOverviewResponse> {
    public ProfileQueryRequest2() : base(104, StringTable.Get(-474693625)) {
    }
}
public sealed class MapSearchRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> {
    public MapSearchRequest() : base(120, StringTable.Get(-474691231)) {
        // Errors from this request are not shown by the base request handling.
        SetShowErrors(false);
    }
}
