using Mineria.GUI;
using UnityEngine;

public sealed class ReportListFactory : IVirtualizedItemFactory
{
    private ValueCallback<ReportListItem> callback;

    public ReportListFactory(ValueCallback<ReportListItem> argCallback)
    {
        callback = argCallback;
    }

    public IVirtualizedListItem Create(GameObject argParent)
    {
        return new ReportListItem(argParent, callback);
    }
}
