/*
 * Renders one ranked lord entry in a virtualized list. The constructor looks up the child widgets
 * once. Measuring and item refresh both go through UpdateContent, which fills the rank, nameplate,
 * portrait, expiry time and level or guild text from a LordInfoExtended.
 */
using UnityEngine;

public sealed class LordListItem2 : Mineria.GUI.VirtualizedListItem2Base {
    private UILabel _rankLabel;
    private LordNameplate _nameplate;
    private Mineria.GUI.UIPrefabLoader _portrait;
    private UILabel _infoLabel;
    private UILabel _timeLabel;
    private GameObject _container;

    public LordListItem2(GameObject parent, System.Action<LordListItem2> onSelected) : base("LordListItem2", parent) {
        _rankLabel = UIObject.GetChild<UILabel>("Rank");
        _nameplate = new LordNameplate(UIObject.GetChild("Player Info"));
        _portrait = UIObject.GetChild<Mineria.GUI.UIPrefabLoader>("Portrait");
        _infoLabel = UIObject.GetChild<UILabel>("Info");
        _timeLabel = UIObject.GetChild<UILabel>("Time");
        _container = UIObject.GetChild("Content");
        // A click passes the item itself, not its data, to onSelected.
        UIObject.GetEventListener().onClick = go => onSelected(this);
    }

    /// <summary>
    /// Measuring only fills the widgets with the given data, so the size is whatever the layout
    /// takes once filled.
    /// </summary>
    public override void MeasureSize(object data) {
        UpdateContent(data);
    }

    public override int Width {
        get {
            return Item.width;
        }
        // A new width refills the content so text and anchors lay out against it.
        set {
            Item.width = value;
            _UpdateItem();
        }
    }

    public override int Height {
        get {
            return Item.height;
        }
        set {
        }
    }

    protected override void _UpdateButton() {
    }

    protected override void _UpdateItem() {
        UpdateContent(Data);
    }

    private void UpdateContent(object data) {
        // Data of any other type leaves the widgets unchanged.
        if (data is LordInfoExtended) {
            LordInfoExtended lord = data as LordInfoExtended;
            // Rank is one-based: Index 0 shows as rank 1.
            _rankLabel.text = string.Format(StringTable.igx(-474621606), Index + 1);
            _nameplate.SetLordInfo(lord);
            _portrait.Prefab = lord.PortraitPrefab;
            _timeLabel.text = lord.ExpiresAt.ToString(StringTable.igx(-474631807));
            // The guild name joins the text only when the lord has a guild; otherwise only the
            // level is formatted.
            if (lord.GuildInfo != null) {
                _infoLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474638792), new object[] { lord.Level, lord.GuildInfo.GuildName });
            } else {
                _infoLabel.text = TextHelper.FormatLocalized(StringTable.igx(-474638818), new object[] { lord.Level });
            }
            WidgetLayoutHelper.ResetAnchors(MineriaExtensions.GetChild(UIObject, StringTable.igx(-474639957)));
        }
    }
}
