/// <summary>
/// Fills one row of a virtualized list from the Player set as Data, and refreshes whenever that
/// object raises PropertyChanged. Setting Data moves the subscription from the old object to the
/// new one. Disposal sets Data to null so no handler stays attached. Clicks reach the constructor's
/// ItemCallback through a context object that holds the callback and this row.
/// </summary>
public sealed class LordListItem : Mineria.GUI.UIControl, Mineria.GUI.IVirtualizedListItem {
    private UIWidget item;

    private object data;

    private int index;

    private int total;

    private LordNameplate nameplate;

    private UIButton button;

    private UILabel guildLabel;

    private UILabel levelLabel;

    private UILabel honorLabel;

    private UILabel kingdomLabel;

    private Mineria.GUI.UIPrefabLoader portraitLoader;

    private Mineria.GUI.UIPrefabLoader factionLoader;

    private UISprite currentPlayerMarker;

    public LordListItem(UnityEngine.GameObject gameObject, ItemCallback callback) : base(gameObject) {
        // The context captures the callback and this row so OnClick can hand the row back.
        LordListItemContext context = new LordListItemContext();
        context.callback = callback;
        context.owner = this;
        item = UIObject.GetComponent<UIWidget>();
        button = UIObject.GetComponent<UIButton>();
        nameplate = new LordNameplate(UIObject.GetChild("Player Info"));
        guildLabel = UIObject.GetChild<UILabel>("Guild");
        levelLabel = UIObject.GetChild<UILabel>("Level");
        honorLabel = UIObject.GetChild<UILabel>("Honor");
        kingdomLabel = UIObject.GetChild<UILabel>("Kingdom");
        portraitLoader = UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("Portrait");
        factionLoader = UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("Faction");
        currentPlayerMarker = UIObject.GetChild<UISprite>("Current");
        UIObject.GetEventListener().onClick = context.OnClick;
    }

    public UIWidget Item {
        get {
            return item;
        }
    }

    public object Data {
        get {
            return data;
        }
        set {
            // Reference comparison: assigning the same object again does nothing, so the handler
            // is not added twice. Unsubscribe runs before the field changes, so it detaches from
            // the old object.
            if (data != value) {
                Unsubscribe();
                data = value;
                Subscribe();
                Refresh();
            }
        }
    }

    public int Index {
        get {
            return index;
        }
        set {
            index = value;
        }
    }

    public int Total {
        get {
            return total;
        }
        set {
            total = value;
        }
    }

    protected override void _DisposeInternal() {
        Data = null;
        base._DisposeInternal();
    }

    private void Subscribe() {
        // Data that is not an ObservableEntity is drawn once but not watched.
        Mineria.Data.ObservableEntity entity = data as Mineria.Data.ObservableEntity;
        if (entity != null) {
            entity.PropertyChanged += OnDataPropertyChanged;
        }
    }

    private void Unsubscribe() {
        Mineria.Data.ObservableEntity entity = data as Mineria.Data.ObservableEntity;
        if (entity != null) {
            entity.PropertyChanged -= OnDataPropertyChanged;
        }
    }

    private void OnDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        Refresh();
    }

    private void Refresh() {
        // Only Player data is drawn; any other value leaves the widgets as they were.
        if (data is Player) {
            Player player = data as Player;
            nameplate.SetLordInfo(SH.Model.LordInfo.FromUser(player));
            honorLabel.text = player.Honor.ToString(StringTable.igx(-474631807));
            levelLabel.text = player.Level.ToString();
            kingdomLabel.text = player.Continent.KingdomName;
            portraitLoader.Prefab = player.PortraitPrefab;
            factionLoader.Prefab = player.FactionIcon;
            // The marker shows only when Player.Current exists and has the same Id.
            currentPlayerMarker.gameObject.SetActive(Player.Current != null && Player.Current.Id == player.Id);
            if (player.GuildInfo != null) {
                // With a guild, the label is formatted from the guild name, short code and kingdom
                // id; without one, from the kingdom id alone.
                guildLabel.text = string.Format(StringTable.igx(-474646868), player.GuildInfo.GuildName, player.GuildInfo.GuildShortCode, player.Continent.KingdomId);
            } else {
                guildLabel.text = string.Format(StringTable.igx(-474646857), player.Continent.KingdomId);
            }
            if (player.IsSelected) {
                // A selected row uses its pressed sprite for the normal and hover states too.
                button.normalSprite = button.hoverSprite = button.pressedSprite;
            } else {
                button.normalSprite = button.hoverSprite = StringTable.igx(-474632732);
            }
        }
    }

    private sealed class LordListItemContext {
        internal LordListItem.ItemCallback callback;

        internal LordListItem owner;

        public LordListItemContext() {
        }

        /// <summary>
        /// Passes the row to the callback given to the constructor.
        /// </summary>
        internal void OnClick(UnityEngine.GameObject go) {
            callback(owner);
        }
    }

    public delegate void ItemCallback(LordListItem item);
}
