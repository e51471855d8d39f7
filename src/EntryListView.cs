/*
 * Shows a dictionary of bonus ids and values as a vertical stack of label controls inside an owner
 * widget. SetEntries destroys the old controls and makes one per pair from the prefab. It lets
 * registered handlers adjust each new control, sorts the controls by their bonus Priority, then
 * calls LayoutEntries to place the rows and resize the owner. Disposing releases the handlers and
 * destroys the controls.
 */
using Mineria.Data;
using System;
using System.Collections.Generic;

public sealed class EntryListView : DisposableObject
{
    public delegate void EntryHandler(MapLabelControl arg0, int arg1);

    List<MapLabelControl> entries;
    UIWidget ownerWidget;
    string prefabName = "RESOURCE_LINE";

    DisposableEvent changeEvent = new DisposableEvent();

    public EntryListView(UIWidget widget)
    {
        ownerWidget = widget;
        entries = new List<MapLabelControl>();
    }

    public EntryListView(UIWidget widget, string prefab)
    {
        ownerWidget = widget;
        entries = new List<MapLabelControl>();
        prefabName = prefab;
    }

    public List<MapLabelControl> GetEntries()
    {
        return entries;
    }

    public void AddChangeHandler(EntryListView.EntryHandler handler)
    {
        changeEvent.Register(handler);
    }

    public void RemoveChangeHandler(EntryListView.EntryHandler handler)
    {
        changeEvent.Unregister(handler);
    }

    public UIWidget GetOwner()
    {
        return ownerWidget;
    }

    /// <summary>
    /// Handlers run before the sort, so they see entries in dictionary enumeration order. An empty
    /// dictionary leaves no rows and an owner height of 114.
    /// </summary>
    public void SetEntries(Dictionary<int, int> cost)
    {
        ClearEntries();
        foreach (var item in cost)
        {
            var b = CityBonus.GetBonus(item.Key);
            var res = CreateEntry();
            res.SetTarget(b);
            res.SetSubLabelText(b.Name);
            res.SetLabelText(b.GetValueText(item.Value));

            changeEvent.Invoke(res, item.Value);

            entries.Add(res);
        }
        entries.Sort(CompareByPriority);
        LayoutEntries();
    }

    public MapLabelControl CreateEntry()
    {
        return new MapLabelControl(prefabName, ownerWidget.gameObject);
    }

    /// <summary>
    /// Rows stack downward from -98. Each row is centred on its own height (integer half) and
    /// stretched to the owner's width, and the owner grows to cover them plus 16. For example, two
    /// rows of height 40 sit at -118 and -158, top ends at -178, and the owner height becomes 194.
    /// </summary>
    public void LayoutEntries()
    {
        int top = -98;
        for (int i = 0; i < entries.Count; ++i)
        {
            entries[i].UIObject.transform.localPosition = new UnityEngine.Vector3(0.0f, top - entries[i].GetWidget().height / 2, 0.0f);
            entries[i].GetWidget().width = ownerWidget.width;
            top -= entries[i].GetWidget().height;
        }

        ownerWidget.height = 16 - top;

	}

    protected override void _DisposeInternal()
    {
        changeEvent.Dispose();
        ClearEntries();
    }

    void ClearEntries()
    {
        for (int i = 0; i < entries.Count; ++i)
        {
            ResourceHelper.DestroyObject<MapLabelControl>(entries[i]);
        }

        entries.Clear();
    }

    static int CompareByPriority(MapLabelControl T1, MapLabelControl T2)
    {
        return T1.GetTarget().Priority.CompareTo(T2.GetTarget().Priority);
    }
}
