/*
 * Panel inside a lord profile dialog that requests that lord's stats and lists them as seven rows,
 * each with a name and two values. The constructor sizes the backdrop from the screen, binds the
 * list to _records holding one null row, then sends the request. _OnStatsResponse passes
 * successful replies to _ShowStats, which replaces the rows. Replies arriving after disposal are
 * ignored.
 */
using System.Collections.Generic;
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using Mineria.Network;
using SH.Model;
using UnityEngine;
public sealed class BattleStatsPanel : UIControl
{
    private LordProfileDialog _dialog;
    private VirtualizedListView _list;
    private ObservableList<ServerRecord> _records;
    public BattleStatsPanel(GameObject parent, UIDialog dialog) : base(StringTable.Get(-474643265), parent)
    {
        // dialog must be a LordProfileDialog. Otherwise _dialog is null and the request sent from
        // this constructor throws on GetLordInfo.
        this._dialog = dialog as LordProfileDialog;
        Vector2 screen = AppEnvironment.GetManualScreenSize();
        UIWidget backdrop = UIObject.GetChild<UIWidget>("Backdrop");
        backdrop.width = (int)(screen.x - 580f);
        // e.g. a 768-high screen places the backdrop at y (768-128)/2-156 = 164.
        backdrop.transform.localPosition = new Vector3(0f, (screen.y - 128f) / 2f - 156f, 0f);
        this._records = new ObservableList<ServerRecord>();
        // One null row gives the list a single item until a reply arrives. A failed reply leaves
        // it there.
        this._records.Add(null);
        this._list = UIObject.GetChild<VirtualizedListView>("Controls", "Backdrop");
        this._list.Factory = new ListItemFactory4(null);
        this._list.Data = this._records;
        this._RequestStats();
    }
    private void _RequestStats()
    {
        // The reply is delivered later to _OnStatsResponse rather than awaited here.
        new ConfigSyncHandler().WithRequest(new AccountRequestBody() { UserId = this._dialog.GetLordInfo().UserID }).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(this._OnStatsResponse));
    }
    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear<VirtualizedListView>(ref this._list);
        base._DisposeInternal();
    }
    private void _ShowStats(EmptyHandler kingdom, DialogPanelBase events)
    {
        if (!_isDisposed)
        {
            // Clearing removes the null row before the real rows are added in one AddRange.
            this._records.Clear();
            List<ServerRecord> rows = new List<ServerRecord>();
            // Each row pairs a kingdom counter (as CreatedAt) with the same-numbered events
            // counter (as LastSeen). Counters 1, 14, 4, 5, 6, 7 and 15 are used, in that order.
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474643301)), CreatedAt = kingdom.Counter1, LastSeen = events.Counter1 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474643101)), CreatedAt = kingdom.Counter14, LastSeen = events.Counter14 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474643114)), CreatedAt = kingdom.Counter4, LastSeen = events.Counter4 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474643152)), CreatedAt = kingdom.Counter5, LastSeen = events.Counter5 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474642975)), CreatedAt = kingdom.Counter6, LastSeen = events.Counter6 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474642990)), CreatedAt = kingdom.Counter7, LastSeen = events.Counter7 });
            rows.Add(new ServerRecord() { Name = Localization.Get(StringTable.Get(-474643059)), CreatedAt = kingdom.Counter15, LastSeen = events.Counter15 });
            this._records.AddRange(rows);
            UIObject.GetChild<UILabel>(StringTable.Get(-474642819), StringTable.Get(-474624785)).text = Localization.Get(StringTable.Get(-474649802));
            WidgetLayoutHelper.ResetAnchors(UIObject);
        }
    }
    private void _OnStatsResponse(BuildingUpgradeCompletedTask response, ManagedSocket socket)
    {
        if (BaseResponse.SUCCESS(response))
        {
            this._ShowStats(response.Kingdom, response.Events);
        }
    }
}
