/*
 * Drives one row of a virtualized list that shows a Player. The constructor caches the row's child
 * widgets and routes clicks on the row to the callback. Setting Data moves the PropertyChanged
 * subscription from the old ObservableEntity to the new one and redraws, and every later change
 * notification also redraws. _Refresh switches the row's children and texts on the player's
 * placeholderKind, then picks button sprites from the selection state. Setting Index or Total only
 * resets the button sprites, and disposal clears Data so the entity stops calling into the row.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed class LordListItem3 : UIControl, IVirtualizedListItem
{
    UIWidget
        _widget;

    UIButton
        _button;

    object
        _data;

    int
        _index;

    int
        _total;

    UILabel
        _indexLabel;

    UISprite
        _arrowSprite;

    LordNameplate
        _modelProvider;

    UIPrefabLoader
        _soldierPortrait;

    UILabel
        _userName;

    UILabel
        _userStatsValue;

    GameObject
        _userStatsStarsParent;

    public LordListItem3(GameObject root, ValueCallback<LordListItem3> callback) : base(root)
    {
        _widget = UIObject.GetComponent<UIWidget>();
        _button = UIObject.GetComponent<UIButton>();
        _indexLabel = UIObject.GetChild<UILabel>("Index");
        _arrowSprite = UIObject.GetChild<UISprite>("Arrow");
        _modelProvider = new LordNameplate(UIObject.GetChild("Player Info"));
        _soldierPortrait = UIObject.GetChild<UIPrefabLoader>("Portrait");
        _userName = UIObject.GetChild<UILabel>("Name");
        _userStatsValue = UIObject.GetChild<UILabel>("Value");
        _userStatsStarsParent = UIObject.GetChild("Stars");
        // The handler passes the row itself, not its data, so the callback reads Data and Index
        // from the item at click time.
        UIObject.GetEventListener().onClick = go => callback(this);
    }

    public UIWidget Item
    {
        get { return _widget; }
    }

    public object Data
    {
        get { return _data; }

        set
        {
            // Both sides are typed object, so this is a reference comparison: assigning the same
            // instance again neither resubscribes nor redraws.
            if (_data != value)
            {
                if (_data != null)
                {
                    // Unsubscribing before the swap stops the previous entity from redrawing a row
                    // that now shows something else.
                    ObservableEntity oe = _data as ObservableEntity;
                    if (oe != null)
                        oe.PropertyChanged -= _OnPropertyChanged;
                }

                _data = value;

                if (_data != null)
                {
                    ObservableEntity oe = _data as ObservableEntity;
                    if (oe != null)
                        oe.PropertyChanged += _OnPropertyChanged;
                }

                // This also runs when value is null, but _Refresh then returns without changes, so
                // the widgets keep their previous content.
                _Refresh();
            }
        }
    }

    public int Index
    {
        get { return _index; }
        set
        {
            // The index label is only rewritten by _Refresh, so a new index appears after the next
            // Data change or property notification.
            if (_index != value)
            {
                _index = value;
                _SetupHand();
            }
        }
    }

    public int Total
    {
        get { return _total; }
        set
        {
            if (_total != value)
            {
                _total = value;
                _SetupHand();
            }
        }
    }

    protected override void _DisposeInternal()
    {
        // Going through the setter detaches the PropertyChanged handler before the base class
        // tears the control down.
        Data = null;
        base._DisposeInternal();
    }

    void _OnPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Every notification redraws the whole row, whatever property name the event carries.
        _Refresh();
    }

    void _SetupHand()
    {
        _button.normalSprite = _button.hoverSprite = "ui card new frame";
        _button.pressedSprite = _button.disabledSprite = "ui card new frame plus";
    }

    void _Refresh()
    {
        Player cid = _data as Player;
        if (cid != null)
        {
            UISprite sprBG = UIObject.GetComponent<UISprite>();
            // Only the Available branch keeps the selection state; NotFound and Locked force it
            // false, and any other kind leaves it unchanged.
            bool btnPressable = cid.IsSelected;

            switch (cid.placeholderKind)
            {
                case(Player.eState.Available):
                    sprBG.enabled = true;
                    UIObject.GetChild("DescBox").SetActive(true);
                    UIObject.GetChild("Value").SetActive(true);
                    UIObject.GetChild("CostParent").SetActive(true);
                    UIObject.GetChild("Portrait").SetActive(true);
                    UIObject.GetChild("KeepClickingArea").SetActive(false);
                    UIObject.GetChild("Btn_New_Card_Plus").SetActive(false);

                    // The label is one-based, so index 0 shows "1".
                    _indexLabel.text = string.Format("{0}", _index + 1);
                    // The arrow shows for indices 0 to 98; index 99 and above hide it.
                    _arrowSprite.enabled = (_index < 99);

                    _modelProvider.SetLordInfo(
                        LordInfo.FromUser(cid));

                    _soldierPortrait.Prefab = cid.PortraitPrefab;
                    _userStatsValue.text = cid.UserStatsValue.ToString(StringTable.Get(-474631807));

                    // Both star groups are hidden first, so labels other than the matched cases
                    // below show no stars.
                    _userStatsStarsParent.GetChild("OneStarIcons").SetActive(false);
                    _userStatsStarsParent.GetChild("SpriteStars").SetActive(false);

                    switch (cid.placeholderLabel)
                    {
                        case ("OneStarIcons"):
                            _userStatsStarsParent.GetChild("OneStarIcons").SetActive(true);
                            _userStatsStarsParent.GetChild("SpriteStars").SetActive(false);
                            break;
                        case ("SpriteStars"):
                            _userStatsStarsParent.GetChild("OneStarIcons").SetActive(false);
                            _userStatsStarsParent.GetChild("SpriteStars").SetActive(true);
                            _userStatsStarsParent.GetChild<UISprite>("SpriteStars").spriteName = "particle";
                            break;
                        case ("Result"):
                            _userStatsValue.text = TextHelper.FormatSeconds((float) cid.UserStatsValue);
                            break;
                        case ("GameWon"):
                            _userStatsStarsParent.GetChild("OneStarIcons").SetActive(false);
                            _userStatsStarsParent.GetChild("SpriteStars").SetActive(true);
                            _userStatsStarsParent.GetChild<UISprite>("SpriteStars").spriteName = GameSettings2.Current.PrivacyUrl;
                            break;
                    }

                    // With a guild the name line gets the level and guild name; otherwise only the
                    // level.
                    if (cid.GuildInfo != null)
                    {
                        _userName.text = TextHelper.FormatLocalized(StringTable.Get(-474638792), new object[] { cid.Level, cid.GuildInfo.GuildName });
                    }
                    else
                    {
                        _userName.text = TextHelper.FormatLocalized(StringTable.Get(-474638818), new object[] { cid.Level });
                    }

                    // The portrait's anchors are reset after it was activated and given a new
                    // prefab above.
                    WidgetLayoutHelper.ResetAnchors(UIObject.GetChild("Portrait"));
                    break;

                case(Player.eState.NotFound):
                    // NotFound hides the content and shows only the keep-clicking area.
                    sprBG.enabled = false;
                    UIObject.GetChild("DescBox").SetActive(false);
                    UIObject.GetChild("Value").SetActive(false);
                    UIObject.GetChild("CostParent").SetActive(false);
                    UIObject.GetChild("Portrait").SetActive(false);
                    UIObject.GetChild("KeepClickingArea").SetActive(true);
                    UIObject.GetChild("Btn_New_Card_Plus").SetActive(false);
                    btnPressable = false;
                    break;

                case(Player.eState.Locked):
                    // Locked hides the content and shows only the plus button.
                    sprBG.enabled = false;
                    UIObject.GetChild("DescBox").SetActive(false);
                    UIObject.GetChild("Value").SetActive(false);
                    UIObject.GetChild("CostParent").SetActive(false);
                    UIObject.GetChild("Portrait").SetActive(false);
                    UIObject.GetChild("KeepClickingArea").SetActive(false);
                    UIObject.GetChild("Btn_New_Card_Plus").SetActive(true);
                    btnPressable = false;
                    break;
            }

            // Copying the pressed sprite into normal and hover makes a selected row look pressed
            // at all times. The else branch puts the defaults back, because sprites persist when
            // the row gets new data.
            if (btnPressable)
            {
                _button.normalSprite = _button.hoverSprite = _button.pressedSprite;
            }
            else
            {
                _SetupHand();
            }
        }
    }
}
