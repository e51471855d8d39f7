using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH.GUI.Dialog;

using UnityEngine;

/// <summary>
/// The ranking list shown inside the guild dialog.
/// </summary>
public sealed class GuildRankingControl : UIControl
{
    /// <summary>
    /// The guild dialog.
    /// </summary>
    private GuildDialog parent;

    /// <summary>
    /// The list view.
    /// </summary>
    private VirtualizedListView list;

    /// <summary>
    /// The data model containing the ranking records.
    /// </summary>
    private ObservableList<ServerRecord> data;

    /// <summary>
    /// Instantiates a new instance of the GuildRankingControl.
    /// </summary>
    /// <param name="UIObject">The game object.</param>
    /// <param name="dialog">The parent dialog.</param>
    public GuildRankingControl(GameObject UIObject, UIDialog dialog) : base("GuildViewDialog", UIObject)
    {
        parent = dialog as GuildDialog;

        Vector2 bounds = AppEnvironment.GetManualScreenSize();
        var abilitiesList = UIObject.GetChild<UIWidget>("AbilitiesList");
        // The list width is the manual screen width minus 580 side pixels. For example, 1280 wide
        // gives 700.
        abilitiesList.width = (int)(bounds.x - 580); // Remove all the stuff on the sides.
        // For example, a 768 height gives (768 - 128) / 2 - 156 = 164 as the vertical offset.
        abilitiesList.transform.localPosition = new Vector3(0.0f, (bounds.y - 128.0f) / 2 - 156, 0.0f); // Remove the height of the banner.

        data = new ObservableList<ServerRecord>();
        // A single null entry fills the list until the rankings arrive. ShowRankings clears it.
        data.Add(null);

        list = UIObject.GetChild<VirtualizedListView>("Group", "AbilitiesList");
        // A selected row opens the ranking dialog through OnItemSelected.
        list.Factory = new ListItemFactory4(OnItemSelected);
        list.Data = data;

        RequestRankings();
    }

    /// <summary>
    /// Opens the ranking dialog for the selected item.
    /// </summary>
    /// <param name="item">The selected list item.</param>
    private void OnItemSelected(ResourceListItem item)
    {
        if (item != null)
        {
            ServerRecord model = item.Data as ServerRecord;
            // Rows without an address, such as the third record built in ShowRankings, do nothing
            // when tapped.
            if ((model != null) && !string.IsNullOrEmpty(model.Address))
            {
                RankingDialog2.Show(parent.Data.Id, model.Address, model.Name, model.IsOnline);
            }
        }
    }

    /// <summary>
    /// Requests the ranking values of the guild.
    /// </summary>
    private void RequestRankings()
    {
        // The response is delivered through the handler set here, and OnRankingsReceived checks it
        // for success.
        new ArmyRequest().WithRequest(new ProfileUpdateRequest() { Build = parent.Data.Id })
            .SetDeferredHandler(new ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>.ResponseCallback(OnRankingsReceived));
    }

    /// <summary>
    /// #seealso Mineria.Data.EventDispatcher.Dispose
    /// </summary>
    protected override void _DisposeInternal()
    {
        // The list is destroyed before base disposal, and ShowRankings skips its work once
        // disposed.
        ResourceHelper.DestroyAndClear<VirtualizedListView>(ref list);
        base._DisposeInternal();
    } // End of method: _DisposeInternal

    /// <summary>
    /// Fills the list with the ranking values.
    /// </summary>
    /// <param name="first">The first set of values.</param>
    /// <param name="second">The second set of values.</param>
    private void ShowRankings(ScreenPlaceholder first, StubRequest second)
    {
        // A response can arrive after the dialog closes. This guard keeps it from touching
        // destroyed widgets.
        if (!_isDisposed)
        {
            data.Clear();
            List<ServerRecord> temp = new List<ServerRecord>();
            // Each record pairs matching counters from the two response parts, for example
            // Counter1 with Counter1.
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643301)), Address = StringTable.igx(-474628072), CreatedAt = first.Counter1, LastSeen = second.Counter1 });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643101)), Address = StringTable.igx(-474643746), CreatedAt = first.Counter14, LastSeen = second.Counter14 });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643084)), CreatedAt = first.Counter2, LastSeen = second.Counter2, IsOnline = true });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643114)), Address = StringTable.igx(-474643384), CreatedAt = first.Counter4, LastSeen = second.Counter4, IsOnline = true });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643152)), Address = StringTable.igx(-474643181), CreatedAt = first.Counter5, LastSeen = second.Counter5 });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474642975)), Address = StringTable.igx(-474643006), CreatedAt = first.Counter6, LastSeen = second.Counter6 });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474642990)), Address = StringTable.igx(-474643012), CreatedAt = first.Counter7, LastSeen = second.Counter7 });
            temp.Add(new ServerRecord() { Name = Localization.Get(StringTable.igx(-474643059)), Address = StringTable.igx(-474642840), CreatedAt = first.Counter15, LastSeen = second.Counter15 });
            // The rows are built in a temporary list and added in one AddRange.
            data.AddRange(temp);

            UIObject.GetChild<UILabel>("Agenda", "Description").text = Localization.Get("GUILD_DIALOG_AGENDA_DESCRIPTION");
            // Anchors are reset after the label text changes so the layout picks up the new size.
            WidgetLayoutHelper.ResetAnchors(UIObject);
        }
    }

    /// <summary>
    /// Handles the ranking response.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <param name="socket">The socket.</param>
    private void OnRankingsReceived(PlayerSyncResponse response, ManagedSocket socket)
    {
        // Failed responses are ignored, and the placeholder row stays.
        if (BaseResponse.SUCCESS(response)) ShowRankings(response.Rewards, response.Notice);
    }
} // End of class: GuildRankingControl
