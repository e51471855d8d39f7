/*
 * Dialog listing the members reported for a guild building. On opening it binds an empty
 * observable list to a virtualized list view and sends a server request with the given building
 * data and page. When the reply arrives, the list's contents are replaced, and the view follows
 * through its data binding. Closing the dialog destroys the view and the list.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed partial class GuildRegionListDialog : UIDialog
{
    VirtualizedListView light_list;
    ObservableList<GuildMember> _data;
    
    public GuildRegionListDialog() : base()
    {
    }

    /// <summary>
    /// 初始化窗体
    /// </summary>
    protected void _InitializeDialog(string data, int bid, long villageid)
    {
        // Taps on the blocked background close the dialog.
        _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;

        DialogObject.GetChild<UILabel>("star_sprite", "Label").text = Localization.Get("G079");

        this._data = new ObservableList<GuildMember>();
        this.light_list = this.DialogObject.GetChild<VirtualizedListView>("panel", "showinfo");
        this.light_list.Factory = new ListItemFactory3(false);

        // The list is bound while still empty, so filling it later in OnRegionListLoaded updates
        // the view.
        this.light_list.Data = _data;
        var widget = this.light_list.GetComponent<UIWidget>();
        // Vertical offset from the manual screen height: a height of 768 gives (768 - 208) / 2 -
        // 48 = 232.
        widget.transform.localPosition = new Vector3(4, (AppEnvironment.GetManualScreenSize().y - 208f) / 2f - 48, 0);

        // The dialog's data and bid go into the request's Build and Page; villageid is handed on
        // to the reply handler.
        new GuildCreateEndpoint().WithRequest(new ProfileUpdateRequest() { Build = data, Page = bid }).SetDeferredHandler((response, status) =>
        {
            this.OnRegionListLoaded(villageid, response, status);
        });
    }

    /// <summary>
    /// Fills the list with the members the server reports for the building; a reply after the
    /// dialog closed is dropped.
    /// </summary>
    private void OnRegionListLoaded(long villageid, PlayerSyncResponse response, ManagedSocket status)
    {
        // Failed replies or replies without troop data leave the current list as it is; a good
        // reply clears the list first, so it replaces rather than appends.
        if (!IsDisposed && Mineria.Network.BaseResponse.SUCCESS(response) && response.Troops != null)
        {
            _data.Clear();
            _data.AddRange(response.Troops.MembersArray);
        }
    }

    /// <summary>
    /// Destroies this instance.
    /// </summary>
    protected override void _DestroyDialog()
    {
        // Both references are destroyed and cleared before the base teardown runs.
        ResourceHelper.DestroyAndClear(ref this.light_list);
        ResourceHelper.DestroyAndClear(ref this._data);

        base._DestroyDialog();
    }

    /// <summary>
    /// Show the specified data, bid and villageid.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="bid">Bid.</param>
    /// <param name="villageid">Villageid.</param>
    public static GuildRegionListDialog Open(string data, int bid, long villageid)
    {
        // Creates the dialog under the root object from the "GuildBuildingRecordsDialog" prefab
        // and passes data, bid and villageid along.
        return UIDialog.CreateDialog<GuildRegionListDialog>(GameViewHelper.GetRootObject(), "GuildBuildingRecordsDialog", data, bid, villageid);
    }
}
