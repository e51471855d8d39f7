/*
 * Shows one bookmark entry in a list row: a status icon chosen by the entry's type, its
 * description text, and a marker while the entry is unread. UpdateInfo redraws the row from the
 * held entry, both at construction with an entry and on each SetNotice.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;

public sealed class NoticeItemControl : UIControl
{
    private UISprite _statusSprite;
    
    private UILabel _descriptionLabel;
    
    private UISprite _newSprite;
    
    private MapBookmark _info;
    
    /// <summary>
    /// This constructor passes a name to the base and leaves the entry unset, so nothing is drawn
    /// until SetNotice is called.
    /// </summary>
    public NoticeItemControl(GameObject uiObject) : base(StringTable.Get(-474647972), uiObject)
    {
        _statusSprite = this.UIObject.GetChild<UISprite>(new string[]
        {
            StringTable.Get(-474648006),
            StringTable.Get(-474648054)
        });
        _descriptionLabel = this.UIObject.GetChild<UILabel>(StringTable.Get(-474622391));
        _newSprite = this.UIObject.GetChild<UISprite>(StringTable.Get(-474635804));
    }
    
    public NoticeItemControl(GameObject uiObject, MapBookmark info) : base(uiObject)
    {
        _statusSprite = this.UIObject.GetChild<UISprite>(new string[]
        {
            StringTable.Get(-474648006),
            StringTable.Get(-474648054)
        });
        _descriptionLabel = this.UIObject.GetChild<UILabel>(StringTable.Get(-474622391));
        _newSprite = this.UIObject.GetChild<UISprite>(StringTable.Get(-474635804));
        _info = info;
        UpdateInfo();
    }
    
    public MapBookmark GetNotice()
    {
        return _info;
    }
    
    public void SetNotice(MapBookmark value)
    {
        _info = value;
        UpdateInfo();
    }
    
    private void UpdateInfo()
    {
        // A null entry leaves the row showing whatever it showed before.
        if (_info != null)
        {
            // Types 1 and 2 show the icon with different sprites, type 0 hides it, and any other
            // type leaves the icon as it was.
            switch (_info.Type)
            {
                case 1:
                    this._statusSprite.gameObject.SetActive(true);
                    this._statusSprite.spriteName = StringTable.Get(-474648060);
                    break;
                case 2:
                    this._statusSprite.gameObject.SetActive(true);
                    this._statusSprite.spriteName = StringTable.Get(-474648043);
                    break;
                case 0:
                    this._statusSprite.gameObject.SetActive(false);
                    break;
            }
            // Rows without a label or marker still draw the rest.
            if (this._descriptionLabel != null)
            {
                this._descriptionLabel.text = _info.Description;
            }
            if (this._newSprite != null)
            {
                // The marker is visible exactly while the entry is unread.
                this._newSprite.gameObject.SetActive(!_info.IsRead);
            }
        }
    }
}
