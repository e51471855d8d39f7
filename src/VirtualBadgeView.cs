/*
 * Wraps an item slot as a badge for a virtualized list. Item exposes the slot's UIWidget, Index
 * and Total are plain stored values, and Data forwards to the slot's item info.
 */
using Mineria.GUI;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// Represents a virtualized item badge.
/// </summary>
public sealed class VirtualBadgeView : ItemSlotControl, IVirtualizedBadge
{
    #region Fields

    private UIWidget _Widget;

    #endregion

    #region Constructors

    public VirtualBadgeView(GameObject thisObject)
        : base(thisObject)
    {
        _Widget = UIObject.GetComponent<UIWidget>();
    }

    #endregion

    #region Properties

    /// <see cref="IVirtualizedBadge.Item"/>
    public UIWidget Item
    {
        get { return _Widget; }
    }

    /// <see cref="IVirtualizedBadge.Index"/>
    public int Index { get; set; }

    /// <see cref="IVirtualizedBadge.Total"/>
    public int Total { get; set; }

    /// <see cref="IVirtualizedBadge.Data"/>
    public object Data
    {
        get { return GetInfo(); }
        set
        {
            // Only ItemData or Item values are applied, and any other value keeps the current
            // info. If the slot holds info, the label is then refreshed from it, using attribute 8
            // as the ItemInfo id.
            if (value is ItemData)
                SetInfo(value as ItemData);
            else if (value is SH.Model.Item)
                SetItem(value as SH.Model.Item);
            if (GetInfo() != null)
                SetLabelText(ItemInfo.GetById(GetInfo().GetAttributeValue(8)).Name);
        }
    }

    #endregion
}
