/*
 * Wraps a prefab button whose look is driven by a TileInfo and two flags. SetState stores the
 * tile, and _Refresh copies its text, limit, icon and icon size onto child widgets. SetSelected
 * and SetGrayed then choose the button's sprites and enabled state. SetSelected reads
 * pressedSprite, which SetGrayed writes, so the grayed choice must already be made for the
 * selected look to use it.
 */
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
public sealed class ActionButtonControl : UIControl
{
    private TileInfo _state;
    private UIButton _button;
    private bool _selected;
    public ActionButtonControl(string prefabName, GameObject parent) : base(prefabName, parent)
    {
        this._button = UIObject.GetComponent<UIButton>();
    }
    public TileInfo GetState()
    {
        return this._state;
    }
    public void SetState(TileInfo state)
    {
        this._state = state;
        this._Refresh();
    }
    public UIButton GetButton()
    {
        return this._button;
    }
    public bool IsSelected()
    {
        return this._selected;
    }
    public void SetSelected(bool selected)
    {
        // Nothing happens when the value is unchanged, so a later SetState or SetGrayed is not
        // reflected in these sprites until the selection flips.
        if (this._selected != selected)
        {
            this._selected = selected;
            bool highlighted = false;
            if (this._state != null)
            {
                highlighted = this._state.OptionalBool;
            }
            // When the tile's OptionalBool is set, the button stays enabled and shows its pressed
            // sprite while selected. Otherwise it keeps the fixed sprite and is disabled while
            // selected. A null state counts as not set.
            if (highlighted)
            {
                this._button.normalSprite = this._selected ? this._button.pressedSprite : StringTable.Get(-474640744);
                this._button.hoverSprite = this._button.normalSprite;
                this._button.isEnabled = true;
            }
            else
            {
                string sprite = StringTable.Get(-474640744);
                this._button.normalSprite = sprite;
                this._button.hoverSprite = sprite;
                this._button.isEnabled = !this._selected;
            }
        }
    }
    public bool IsBadgeHidden()
    {
        return !UIObject.GetChild(StringTable.Get(-474635600)).activeSelf;
    }
    public void SetBadgeHidden(bool hidden)
    {
        UIObject.GetChild(StringTable.Get(-474635600)).SetActive(!hidden);
    }
    public bool IsGrayed()
    {
        // Grayed is not stored; it is read back by comparing disabledSprite with the grayed sprite
        // name.
        return this._button.disabledSprite == StringTable.Get(-474640530);
    }
    public void SetGrayed(bool grayed)
    {
        this._button.disabledSprite = grayed ? StringTable.Get(-474640530) : StringTable.Get(-474632763);
        this._button.pressedSprite = grayed ? StringTable.Get(-474640530) : StringTable.Get(-474632763);
    }
    private void _Refresh()
    {
        // With no state, the child widgets keep whatever they showed before.
        if (this._state != null)
        {
            UIObject.GetChild<UILabel>(StringTable.Get(-474622391)).text = this._state.OptionalString;
            // A limit of zero or less hides the limit child. A positive limit is written into its
            // label with a table format string.
            if (this._state.Optional2DLimit > 0)
            {
                UIObject.GetChild<UILabel>(StringTable.Get(-474635804), StringTable.Get(-474624785)).text = this._state.Optional2DLimit.ToString(StringTable.Get(-474631807));
                UIObject.GetChild(StringTable.Get(-474635804)).SetActive(true);
            }
            else
            {
                UIObject.GetChild(StringTable.Get(-474635804)).SetActive(false);
            }
            UISprite icon = UIObject.GetChild<UISprite>(StringTable.Get(-474635681));
            icon.spriteName = this._state.IconName;
            // Icon size comes from Optional2DVector truncated to int, e.g. (48.7, 32.2) gives 48
            // by 32.
            icon.width = (int)this._state.Optional2DVector.x;
            icon.height = (int)this._state.Optional2DVector.y;
            UIObject.GetChild(StringTable.Get(-474640567)).SetActive(this._state.OptionalBool);
            // Anchors are reset after the sizes change so that anchored widgets follow them.
            WidgetLayoutHelper.ResetAnchors(UIObject);
        }
    }
}
