/*
 * Shows a guild dialog's members grouped by guild rank, with header rows, in a virtualized list.
 * The control subscribes to the dialog data's property and member-collection events and rebuilds
 * its own ObservableList on each relevant change. A server request started at construction writes
 * the reply into that dialog data. Clicking a row selects it and opens a member dialog positioned
 * over the row. Disposal removes the subscriptions and destroys the list.
 */
using UnityEngine;
using System.ComponentModel;
using Mineria.Data;
using SH.GUI.Dialog;
using Mineria.Network;
using Mineria.GUI;
using System.Collections.Generic;

public sealed class GuildMemberListControl : UIControl
{
    const string kChildNameWidget = "widget";
    const string kChildNameNoMemberWarning = "NoMemberWarningLabel";

    /// <summary>
    /// Only a change to this property name triggers a rebuild.
    /// </summary>
    const string kWorkDataProperty = "WorkData";

    //refs
    private SH.GUI.Dialog.GuildDialog mMailArmySelectionDialog;
    private VirtualizedListView mList;
    private UISprite warning;
    private ObservableList<GuildMember> mData;
 
    public GuildMemberListControl(GameObject uiObject, UIDialog dialog)
        : base("", uiObject)
    {
        // The dialog must be a GuildDialog, otherwise the cast gives null and the next line
        // throws.
        mMailArmySelectionDialog = dialog as GuildDialog;
        mMailArmySelectionDialog.Data.PropertyChanged += GuildDialog_DataChangedListener;
		this.mMailArmySelectionDialog.Data.members.CollectionChanged += Refresh;

        Vector2 uiRoot = AppEnvironment.GetManualScreenSize();
        UIWidget panel = UIObject.GetChild<UIWidget>(StringTable.igx(-474624897));
        // Width is the screen width minus 580, so 1334 gives 754. The y offset is (height - 128) /
        // 2 - 12, so a height of 750 gives 299.
        panel.width = (int)(uiRoot.x - 580f);
        panel.transform.localPosition = new Vector3(0f, (uiRoot.y - 128f) / 2f - 12f, 0);

        mData = new ObservableList<GuildMember>();
        mList = UIObject.GetChild<VirtualizedListView>(kChildNameWidget, StringTable.igx(-474624897));
        // ShowMenu becomes the click callback for rows made by the factory.
        mList.Factory = new ArmyListItemFactory(ShowMenu);
        mList.Data = mData;

        warning = mList.GetChild<UISprite>(kChildNameNoMemberWarning);

        // The warning is shown only if the dialog has no members at construction, and is hidden
        // again when the server replies successfully.
        if (mMailArmySelectionDialog.Data.members.Count == 0)
        {
            warning.gameObject.SetActive(true);
        }

        UpdateDataFromServer();
        // The list is filled from the current data right away, without waiting for the server.
        Refresh();
    }

    protected override void _DisposeInternal()
    {
        // Unsubscribing keeps the dialog data from calling into a disposed control.
        mMailArmySelectionDialog.Data.PropertyChanged -= GuildDialog_DataChangedListener;
		this.mMailArmySelectionDialog.Data.members.CollectionChanged -= Refresh;
        ResourceHelper.DestroyAndClear(ref mList);

        base._DisposeInternal();
    }

    private void GuildDialog_DataChangedListener(object sender, PropertyChangedEventArgs e) 
	{
        var propList = new PropertyNameCollection(e);

        if (propList.Contains(kWorkDataProperty))
        {
            Refresh(); 
        }
    }

    private void ShowMenu(GuildMemberListItem2 iconEntry)
    {
        // Enforces a single selection: other selected members are cleared before the clicked one
        // is marked. Data that is not a GuildMember skips selection and reaches the member dialog
        // as null.
        GuildMember selectedItem = iconEntry.Data as GuildMember;

        if (selectedItem != null)
        {
            foreach (var item in mData)
            {
                if (item.IsSelected && item != selectedItem)
                {
                    item.IsSelected = false;
                }
            }

            selectedItem.IsSelected = true;
        }

        // The screen point is divided by the manual scale to get UI units. The rect is centred on
        // the row, so x 400 with width 200 gives a left edge of 300, and integer halving turns 201
        // into 100.
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(iconEntry.UIObject.transform.position) / AppEnvironment.GetManualScale();

        GuildMemberDialog.Show(new Rect(pos.x - iconEntry.Item.width / 2, pos.y - iconEntry.Item.height / 2, iconEntry.Item.width, iconEntry.Item.height), iconEntry.Data as GuildMember, mMailArmySelectionDialog);
    }

    private void Refresh(object sender, CollectionChangedEventArgs e)
    {
        Refresh();
    }

    void UpdateDataFromServer()
    {
        GuildMembersRequest3 cmd = new GuildMembersRequest3();
        cmd.WithRequest(new ProfileUpdateRequest
        {
            Build = mMailArmySelectionDialog.Data.Id
        }).SetDeferredHandler(ProcessUpdateDataFromServer);
    }

    void ProcessUpdateDataFromServer(PlayerSyncResponse response, ManagedSocket cb) 
	{
        // Failed replies and replies that arrive after disposal are ignored.
        if (Mineria.Network.BaseResponse.SUCCESS(response) && !this._isDisposed)
        {
            warning.gameObject.SetActive(false);
            mMailArmySelectionDialog.Data.MembersArray = response.Troops.MembersArray;
        }
    }

    void Refresh()
    {
        if (!_isDisposed)
        {
            List<GuildMember> data = new List<GuildMember>();
            
            if (mMailArmySelectionDialog.Data.members.Count > 0)
            {
                // Members are bucketed by GuildRank and keep their original order within each
                // bucket. GuildRank values outside 0 to 5 are not shown.
                Dictionary<int, List<GuildMember>> leaderList = new Dictionary<int, List<GuildMember>>();

                for (int i = 0; i < mMailArmySelectionDialog.Data.members.Count; i++)
                {
                    GuildMember gmi = mMailArmySelectionDialog.Data.members[i];
                    List<GuildMember> gmiList;

                    if (leaderList.ContainsKey(gmi.GuildRank))
                    {
                        gmiList = leaderList[gmi.GuildRank];
                    }
                    else
                    {
                        gmiList = new List<GuildMember>();
                        leaderList[gmi.GuildRank] = gmiList;
                    }

                    gmiList.Add(gmi);
                }

                if (leaderList.ContainsKey(5))
                {
                    // Ranks 5 and 4 share one group, led by a header row with rank 2.
                    data.Add(new GuildMember { rank = 2 });
                    data.AddRange(leaderList[5]);
                }

                if (leaderList.ContainsKey(4))
                {
                    data.AddRange(leaderList[4]);
                }

                // Marks the last row so far with rank 1 as the group's end. With no rank 5 or 4
                // members this marks nothing from those ranks; if the list is still empty,
                // nothing is marked.
                if (data.Count > 0)
                {
                    data[data.Count - 1].rank = 1;
                }

                if (leaderList.ContainsKey(3))
                {
                    // Ranks 3 down to 0 each get a header row with rank 3 and that GuildRank, and
                    // the last row of each group gets rank 1. Example: members with GuildRank 5, 4
                    // and 0 give header, m5, m4 (rank 1), header, m0 (rank 1).
                    data.Add(new GuildMember { rank = 3, GuildRank = 3 });
                    data.AddRange(leaderList[3]);
                    // The rank field is written on the member objects shared with the dialog data.
                    data[data.Count - 1].rank = 1;
                }

                if (leaderList.ContainsKey(2))
                {
                    data.Add(new GuildMember { rank = 3, GuildRank = 2 });
                    data.AddRange(leaderList[2]);
                    data[data.Count - 1].rank = 1;
                }

                if (leaderList.ContainsKey(1))
                {
                    data.Add(new GuildMember { rank = 3, GuildRank = 1 });
                    data.AddRange(leaderList[1]);
                    data[data.Count - 1].rank = 1;
                }

                if (leaderList.ContainsKey(0))
                {
                    data.Add(new GuildMember { rank = 3, GuildRank = 0 });
                    data.AddRange(leaderList[0]);
                    data[data.Count - 1].rank = 1;
                }
            }

            // The list is replaced as a whole on every rebuild.
            mData.Clear();
            mData.AddRange(data);
        }
    }
}
